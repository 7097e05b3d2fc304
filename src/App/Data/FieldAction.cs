/*
 * Row action tied to one field number, where -1 means no field: FieldCount is then 0, otherwise 1.
 * GetField ignores its index and returns the target rowset's column at that number.
 */
namespace App.Data {
	internal abstract class FieldAction : RowAction {
		protected int FieldNo;
		
		internal FieldAction(RowProxy row, int fieldNo, ActionPhase phase)
			: base(row, phase) {
			FieldNo = fieldNo;
		}

		internal FieldAction(BaseRowset rowset, int fieldNo, ActionPhase phase)
			: base(rowset, phase) {
			FieldNo = fieldNo;
		}

		internal override int FieldCount {
			get  {
				if (FieldNo != -1) {
					return 1; 
				}
				else {
					return 0; 
				}
			}
		}

		internal override BaseField GetField(int index) {
			return RowsetTarget.Columns[FieldNo];
		}

		internal int FieldIndex {
			get  {
				return FieldNo;
			}
		}
	}
}
