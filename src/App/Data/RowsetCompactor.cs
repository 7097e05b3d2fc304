/*
 * Removes deleted rows from a rowset in a fixed order. First, referencing rowsets are renumbered
 * or trimmed through a RowReferenceMap per column relation. Then live rows get consecutive indexes
 * and dead slots are removed. Finally, referencing rowsets that lost rows are compacted in turn.
 */
using System;
using System.Collections;

using App.Data;

namespace App.Data
{
	internal class RowsetCompactor
	{
		private BaseRowset rowset;
		private BaseRowset source;
		bool withReferencingRowsets;
		
		internal RowsetCompactor(BaseRowset rowset, BaseRowset source, bool withReferencingRowsets)
		{
			this.rowset = rowset; this.source = source;
			this.withReferencingRowsets = withReferencingRowsets;
		}

		internal void Compact()
		{
			// If we have nothing to delete, return immediately
			bool hasDeleted = false;
			for (int i = 0; i < rowset.Rows.Count; i++) {
				RowProxy row = (RowProxy) rowset.Rows[i];
				StorageRow storageRow = row.StorageRow;
				if (!storageRow.IsLive) {
					hasDeleted = true;
					break;
				}
			}
			if (!hasDeleted) {
				return;
			}
			
			ArrayList referenceMaps = new ArrayList();

			if (withReferencingRowsets) {
				for (int i = 0; i < rowset.ValueLinkList.Count; i++) {
					ColumnRelation relation = rowset.ValueLinkList[i] as ColumnRelation;
					if (relation != null) {
						RowReferenceMap map = new RowReferenceMap(relation, source);
						referenceMaps.Add(map);

						// Maps are built before any renumbering, so they read the old row numbers.
						// Deleted indexes are storage row indexes and are sorted only when found
						// out of order.
						ArrayList deletedIndexes = new ArrayList();
						int lastIndex = -1;
						bool unsorted = false;
						for (int j = 0; j < rowset.Rows.Count; j++) {
							RowProxy row = (RowProxy) rowset.Rows[j];
							StorageRow storageRow = row.StorageRow;
							if (!storageRow.IsLive) {
								int rowIndex = storageRow.RowIndex;
								if (rowIndex > lastIndex) {
									lastIndex = rowIndex;
								} else {
									// The list is not sorted
									unsorted = true;
								}
								deletedIndexes.Add(rowIndex);
							}
						}
						if (unsorted) {
							deletedIndexes.Sort();
						}
						map.DeleteOrShift(deletedIndexes);
					}
				}
			}
			// Live rows are renumbered in list order: slots live, dead, live get 0 and 1.
			int newIndex = 0;
			for (int i = 0; i < rowset.Rows.Count; i++) {
				RowProxy row = (RowProxy) rowset.Rows[i];
				StorageRow storageRow = row.StorageRow;
				if (storageRow.IsLive) {
					rowset.SetRowIndex(i, newIndex);
					newIndex++;
				}
			}
			// Removing from the end keeps the positions of slots not yet visited valid.
			for (int i = rowset.Rows.Count - 1; i >= 0; i--) {
				RowProxy row = (RowProxy) rowset.Rows[i];
				StorageRow storageRow = row.StorageRow;
				if (!storageRow.IsLive) {
					rowset.RemoveSlot(i);
				}
			}

			if (withReferencingRowsets) {
				for (int i = 0; i < referenceMaps.Count; i ++) {
					RowReferenceMap map = (RowReferenceMap) referenceMaps[i];
					map.CompactAfterDelete();
				}
			}
		}
	}
}
