/*
 * The fields touched on one row, kept in insertion order without duplicates. AddField ignores a
 * field already present, found with IndexOf.
 */
using System;
using System.Collections;

namespace App.Data {
	internal class RowFieldSet {
		internal RowProxy Row;

		private System.Collections.ArrayList fields = new System.Collections.ArrayList();
		internal RowFieldSet() { } // default constructor

		internal RowFieldSet(RowProxy row) {
			Row = row;
		}

		internal int FieldCount {
			get  {
				return fields.Count;
			}
		}

		internal BaseField FieldAt(int index) {
			return (BaseField)fields[index];
		}

		internal bool Contains(BaseField field) {
			return (fields.IndexOf(field) != -1);
		}

		internal void AddField(BaseField field) {

			if (fields.IndexOf(field) == -1) { 
				fields.Add(field);
			}
		}

		internal void ClearFields() {
			fields.Clear();
		}
	}
}
