/*
 * Ordered list of column bindings, looked up by position or by the schema field's Name;
 * IndexOfField returns the first match or -1.
 */
namespace App.Data {
	internal class ColumnBindings : System.Collections.CollectionBase {
		[System.Runtime.CompilerServices.IndexerName("Binding")]
		internal ColumnBinding this[int Index] {
			get {
				return (ColumnBinding)List[Index];
			}
		}

		internal void AddBinding(ColumnBinding entityField) {
			List.Add(entityField);
		}

		public int IndexOfField(string ppName) {
			for (int i = 0; i < Count; i++) { 
				if (this[i].DbField.Name == ppName) {
					return i;
				}
			}
			return -1;
		}
	}
}
