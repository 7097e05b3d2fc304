/*
 * Maps, for one column relation, which driven rows point at each driving row, by reading each
 * driven row's row-number column once at construction. DeleteOrShift uses this map to delete or
 * renumber referrers when driving rows are removed. ShiftRowIndexes uses it to add one to
 * referrers of driving rows from a start index on. The map is not rebuilt, so it reflects the rows
 * as they were when it was made. CompactAfterDelete then compacts the driven rowset if any
 * referrer was deleted.
 */
using System.Collections;
using System.Data;

using App.Data;

namespace App.Data
{
	internal class RowReferenceMap
	{

		private ColumnRelation relation;
		private BaseRowset source;
		
		private ArrayList drivenRowsByDrivingRow;
		bool rowsDeleted;
		
		internal RowReferenceMap(ColumnRelation rowsetRef, BaseRowset source)
		{
			relation = rowsetRef;
			this.source = source;
			BaseRowset driving = rowsetRef.ReferencedRowset;
			BaseRowset driven = rowsetRef.OwnerRowset;

			int drivingCount = driving.Rows.Count;
			int drivenCount = driven.Rows.Count;

			drivenRowsByDrivingRow = new ArrayList();
			
			for (int i = 0; i < drivingCount; i ++) {
				drivenRowsByDrivingRow.Add(null);
			}

			// Row numbers outside the driving range, such as -1, are ignored; each driving slot
			// holds either null or a list of driven row indexes.
			for (int i = 0; i < drivenCount; i ++) {
				int drivenIndexToDrivingRow = (int) driven.GetDataRow(i)[rowsetRef.RowNoOrdinal];
				if (drivenIndexToDrivingRow >= 0 && drivenIndexToDrivingRow < drivingCount) {
					ArrayList drivenRows;
					if (drivenRowsByDrivingRow[drivenIndexToDrivingRow] == null) {
						drivenRows = new ArrayList();
						drivenRowsByDrivingRow[drivenIndexToDrivingRow] = drivenRows;
					}
					else {
						drivenRows = (ArrayList) drivenRowsByDrivingRow[drivenIndexToDrivingRow];
					}
					drivenRows.Add(i);
				}
			}
		}
		
		internal void ShiftRowIndexes(int startIndex)
		{
			int count = drivenRowsByDrivingRow.Count;
			if (startIndex < 0 || startIndex >= count) {
				return;
			}
			for (int i = startIndex; i < count; i ++) {
				ArrayList drivenRows = drivenRowsByDrivingRow[i] as ArrayList;
				if (drivenRows != null) {
					for (int j = 0; j < drivenRows.Count; j ++) {
						StorageRow drivenRow = relation.OwnerRowset.GetDataRow((int) drivenRows[j]);
						// A pending edit is ended before the write and reopened after it, so the
						// row number is written outside that edit.
						bool editing = drivenRow.HasVersion(DataRowVersion.Proposed);
						if (editing) {
							drivenRow.EndEdit();
						}
						// Referrers of the start row and later ones get i + 1.
						drivenRow[relation.RowNoOrdinal] = i + 1;
						if (editing) {
							drivenRow.BeginEdit();
						}
					}
				}
			}
		}

		/// <summary>
		/// deletedIndexes must be sorted ascending; droppedBefore counts the deleted rows passed
		/// before the current one. For deleted [2, 5], referrers of rows 2 and 5 are deleted or set
		/// to -1, referrers of rows 3 and 4 get 2 and 3, and referrers of rows 6 and 7 get 4 and 5.
		/// </summary>
		internal void DeleteOrShift(ArrayList deletedIndexes)
		{
			int count = drivenRowsByDrivingRow.Count;
			if (deletedIndexes.Count == 0 || count == 0) {
				return;
			}
			int firstDeleted = (int) deletedIndexes[0];
			int droppedBefore = 0;
			int lastDropped = firstDeleted;
			for (int i = firstDeleted; i < count; i ++) {
				if (i != firstDeleted && droppedBefore < deletedIndexes.Count - 1) {
					int nextRecordToDrop = (int) deletedIndexes[droppedBefore + 1];
					if (i == nextRecordToDrop) {
						droppedBefore ++;
						lastDropped = nextRecordToDrop;
					}
				}
				bool lastDroppedRecord = i == lastDropped;

				ArrayList drivenRows = drivenRowsByDrivingRow[i] as ArrayList;
				if (drivenRows != null) {
					for (int j = 0; j < drivenRows.Count; j ++) {
						int drivenIndex = (int) drivenRows[j];
						StorageRow drivenRow = relation.OwnerRowset.GetDataRow(drivenIndex);
						bool deleteRow = false;
						if (lastDroppedRecord) {
							// Referrers are deleted only when a SimpleTableRowset owns them or a
							// LinkRelation ties them; other referrers are unlinked with -1.
							if (relation.OwnerRowset is SimpleTableRowset) {
								deleteRow = true;
							}
							else if (relation is LinkRelation) {
								deleteRow = true;
							}
						}
						if (deleteRow) {
							// The delete runs inside an action frame for the owning rowset when a
							// context exists, and the frame is popped even if Delete throws.
							ActionContext context = relation.OwnerRowset.CurrentSession.GetActionContext();
							if (context != null) {
								context.PushFrame(relation.OwnerRowset);
							}
							try {
								drivenRow.Delete();
							}
							finally {
								if (context != null) {
									context.PopFrame();
								}
							}
							rowsDeleted = true;
						}
						else {
							bool editing = drivenRow.HasVersion(DataRowVersion.Proposed);
							if (editing) {
								drivenRow.EndEdit();
							}
							drivenRow[relation.RowNoOrdinal] = lastDroppedRecord ? -1 : (int) drivenRow[relation.RowNoOrdinal] - droppedBefore - 1;
							if (editing) {
								drivenRow.BeginEdit();
							}
						}
					}
				}
			}
		}

		internal void DeleteRow(int index)
		{
			ArrayList drivenIndexes = new ArrayList();
			drivenIndexes.Add(index);
			DeleteOrShift(drivenIndexes);
		}

		internal void CompactAfterDelete()
		{
			if (rowsDeleted) {
				RowsetCompactor referencingRowsetRemover = new RowsetCompactor(relation.OwnerRowset, source, false);
				referencingRowsetRemover.Compact();
			}
		}
	}
}
