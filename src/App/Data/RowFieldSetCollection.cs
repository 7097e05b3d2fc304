/*
 * Groups touched fields by row, with one RowFieldSet per row; rows are compared by reference and
 * kept in first-seen order. ActionContext fills it through AddField, and ActionQueue hands it on
 * to the session or to a RowUpdateBatch.
 */
using System;
using System.Collections;

namespace App.Data {
	internal class RowFieldSetCollection {
		private System.Collections.ArrayList sets = new System.Collections.ArrayList();
		internal RowFieldSetCollection() { } // default constructor

		/// <summary>
		/// Builds new RowFieldSet objects, so later changes to either collection's sets leave the
		/// other unchanged; the rows and fields themselves are shared by reference.
		/// </summary>
		internal RowFieldSetCollection(RowFieldSetCollection other) {

			sets = new System.Collections.ArrayList();
			for (int i = 0; i < other.SetCount; i++) { 
				RowFieldSet sourceRowDcol = other[i];
				RowFieldSet rowDcol = new RowFieldSet(sourceRowDcol.Row);
				sets.Add(rowDcol);
				for (int j = 0; j < sourceRowDcol.FieldCount; j++) { 
					rowDcol.AddField(sourceRowDcol.FieldAt(j));
				}
			}
		}

		internal int SetCount {
			get  {
				return sets.Count;
			}
		}

		[System.Runtime.CompilerServices.IndexerName("FieldSet")]
		internal RowFieldSet this[int index] {
			get  {
				return (RowFieldSet)sets[index];
			}
		}

		/// <summary>
		/// A null field asks only whether the row has a set. Only the first set for the row is
		/// checked.
		/// </summary>
		internal bool ContainsField(RowProxy row, BaseField field) {
			foreach (RowFieldSet rowDcol in sets) {
				if (object.ReferenceEquals(rowDcol.Row, row)) {
					if (field == null) { 
						return true;
					}
					else { 
						return rowDcol.Contains(field);
					}
				}
			}

			return false;
		}

		internal void AddField(RowProxy row, BaseField field) {

			foreach (RowFieldSet rowDcol in sets) {
				if (object.ReferenceEquals(rowDcol.Row, row)) {
					rowDcol.AddField(field);
					return;
				}
			}

			// reaching this point means row not found
			RowFieldSet rowDcolNew = new RowFieldSet(row);
			rowDcolNew.AddField(field);
			sets.Add(rowDcolNew);
		}

		/// <summary>
		/// Adds field by field, so rows already present get the other collection's fields merged in
		/// without duplicates.
		/// </summary>
		internal void AddAll(RowFieldSetCollection other) {
			for (int i = 0; i < other.SetCount; i++) { 
				RowFieldSet otherRow = other[i];

				for (int j = 0; j < otherRow.FieldCount; j++) { 
					this.AddField(otherRow.Row, otherRow.FieldAt(j));
				}
			}
		}

		internal void Clear() {
			sets.Clear();
		}
	}
}
