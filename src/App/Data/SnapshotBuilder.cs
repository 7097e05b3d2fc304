/*
 * Builds a snapshot of a virtual rowset cache and later merges fetched data back into it. The
 * constructor copies the internal and exposed data sets, keeping rows only for the cache's own
 * rowset and for the tables its required links reference. It also records one KeyValue per diagram
 * row. RowAt, FilteredRowAt and FindNearestIndex read those keys, and the binary search relies on
 * them being in key order. ApplyChanges places each fetched row into its rowset, reusing free rows
 * where allowed, and then rebuilds the exposed rowset from the secondary session's rows.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;

namespace App.Data
{
    internal class SnapshotBuilder
    {
        #region fields

        /// <summary>
        /// Source cache; its Rowset, SortIndex, SortViews and sessions drive both building and
        /// merging.
        /// </summary>
        VirtualRowsetSource cache;
        BaseRowset exposedColumns;
        /// <summary>
        /// Filtered keys are built from the diagram's values and are created only when the cache
        /// has a sort index. Otherwise this stays null, and FilteredRowAt uses rowOrder without
        /// touching it.
        /// </summary>
        ArrayList rows;
        /// <summary>
        /// Passed in by the caller and only reported back through AtStart and AtEnd.
        /// </summary>
        bool bof;
        bool eof;
        /// <summary>
        /// Value of cache.ChangeCount taken right after the constructor's own increment.
        /// </summary>
        int cacheVersion;
        DataSet dsValues = new DataSet(); // exposed data set
        DataSet dsRowIndicators = new DataSet(); // storage rowset
        /// <summary>
        /// Holds one KeyValue per diagram row, in diagram row order. FindRowIndex binary-searches
        /// this list, so the rows must already arrive in key order.
        /// </summary>
        ArrayList rowOrder = new ArrayList();

        #endregion fields

        #region constructor

        /// <summary>
        /// A duplicate sort key throws before the cache's change count is incremented, so a failed
        /// build leaves the count unchanged.
        /// </summary>
        internal SnapshotBuilder(VirtualRowsetSource cache, C1.Data.Internal.DiagramSession diagramSession,
            DataSet exposedDataSet, DataSet internalDataSet, bool bof, bool eof)
        {
            this.cache = cache;
            this.exposedColumns = cache.Rowset;
            this.bof = bof;
            this.eof = eof;
            // Internal tables keep their rows only when they belong to the cache's own rowset;
            // every other table is copied as an empty clone with the same schema.
            foreach (DataTable dt in internalDataSet.Tables)
                CopyTable(internalDataSet, dsRowIndicators, dt.TableName, dt.TableName == exposedColumns.RowsetName);

            // Collects the names of the rowsets referenced by the exposed rowset's required links,
            // once each. Only these exposed tables get their rows copied, so ApplyChanges later
            // skips the rest as empty.
            StringCollection esTablesUsed = new StringCollection();
            ArrayList erList = new ArrayList();
            exposedColumns.CollectRequiredLinks(erList, false);
            foreach (RowsetRelation er in erList)
                if (!esTablesUsed.Contains(er.ReferencedRowset.RowsetName))
                    esTablesUsed.Add(er.ReferencedRowset.RowsetName);
            foreach (DataTable dt in exposedDataSet.Tables)
                CopyTable(exposedDataSet, dsValues, dt.TableName, esTablesUsed.Contains(dt.TableName));

            BaseRowset diagram = diagramSession.FindTableViewRowset(cache.TableView);
            if (cache.SortIndex != null)
                rows = new ArrayList();
            BaseField[] esValueDescriptions = cache.ResolveKeyFields(diagram);
            KeyValue kvOld = null;

            // Each diagram row's key goes into rowOrder. With a sort index, a second key is also
            // built from the row's values against the exposed columns and goes into rows.
            foreach (RowProxy row in diagram.Rows)
            {
                KeyValue kvNew = new KeyValue(row, esValueDescriptions);
                kvNew.UseSortIndex(cache.SortIndex);
                rowOrder.Add(kvNew);
                if (cache.SortIndex != null)
                {
                    KeyValue kvRowNumber = new KeyValue(diagram.GetValues(row.RowIndex2), exposedColumns);
                    rows.Add(kvRowNumber);
                    // Only each key and the one before it are compared. For example, keys 3, 5, 5
                    // throw on the third row, while the first row has no predecessor to compare
                    // with.
                    if (kvOld != null && kvNew.CompareTo(kvOld) == 0)
                        throw new SchemaException(MessageStrings.FillSortNotUnique, cache.TableView.Name, typeof(C1.Data.SchemaObjects.TableView));
                }
                kvOld = kvNew;
            }
            cache.IncrementChangeCount();
            cacheVersion = cache.ChangeCount;
        }

        /// <summary>
        /// Disposes both copied data sets; ExposedSet and InternalSet still return them afterwards.
        /// </summary>
        internal void ReleaseSets()
        {
            dsValues.Dispose();
            dsRowIndicators.Dispose();
        }

        #endregion constructor

        #region internal methods

        /// <summary>
        /// Indices past the end clamp to the last row: with 5 rows, RowAt(9) returns RowAt(4). An
        /// empty list gives null, and a negative index is not clamped, so ArrayList throws.
        /// </summary>
        internal KeyValue RowAt(int index)
        {
            if (index >= rowOrder.Count)
            {
                if (rowOrder.Count != 0)
                    return RowAt(rowOrder.Count - 1);
                return null;
            }
            return (KeyValue)rowOrder[index];
        }

        /// <summary>
        /// Reads rows when a sort index exists and rowOrder otherwise, with the same end clamping
        /// and null on empty.
        /// </summary>
        internal KeyValue FilteredRowAt(int index)
        {
            if (cache.SortIndex == null)
                return RowAt(index);
            if (index >= rows.Count)
            {
                if (rows.Count != 0)
                    return FilteredRowAt(rows.Count - 1);
                return null;
            }
            return (KeyValue)rows[index];
        }

        /// <summary>
        /// ArrayList.BinarySearch uses KeyValue's comparison; a miss returns the bitwise complement
        /// of the insertion point.
        /// </summary>
        internal int FindRowIndex(KeyValue key)
        {
            return rowOrder.BinarySearch(key);
        }

        /// <summary>
        /// exact is both input and output. Passing true accepts only an exact match, and on return
        /// it tells whether the key was found. The result is the distance of the found or insertion
        /// position from the middle row, not an index: with 10 rows and position 7 it is |5 - 7| =
        /// 2. An insertion point at the first slot or past the end yields -1.
        /// </summary>
        internal int FindNearestIndex(KeyValue key, ref bool exact)
        {
            bool exactOnly = exact;
            int index = FindRowIndex(key);
            if (index < 0)
            {
                exact = false;
                if (exactOnly)
                    return -1;
                index = ~index;
                if (index <= 0 || index >= rowOrder.Count)
                    return -1;
            }
            else
                exact = true;
            int distance = RowCount / 2 - index;
            if (distance >= 0)
                return distance;
            return -distance;
        }

        /// <summary>
        /// Merges the copied exposed tables into the session's rowsets, then rebuilds the exposed
        /// rowset from the secondary session. With refresh set, matched rows keep their values, the
        /// exposed rowset is not cleared and locally added rows are not re-added. A non-null
        /// boundaryKey limits rebuilding to rows whose key sorts after it.
        /// </summary>
        internal void ApplyChanges(bool refresh, KeyValue boundaryKey)
        {
            // With a segment limit, the descendants of added or modified rows may get their
            // notifications suspended by SetToNewRow. The reuse scan below skips any row with
            // suspended notifications.
            if (cache.MaxSegments != 0)
            {
                foreach (RowProxy row in exposedColumns.Rows)
                {
                    DataRowStateEnum state = row.RowState;
                    if (state == DataRowStateEnum.Added || state == DataRowStateEnum.Modified)
                        SetToNewRow(row, false);
                }
            }

            ListDictionary dataTables = new ListDictionary();

            // Orders tables children first. A table is taken once every table in its child
            // relations is already taken, and passes repeat until one adds nothing; tables in a
            // relation cycle are never taken.
            ArrayList orderedTables = new ArrayList();
            bool tableAdded = true;
            while (tableAdded)
            {
                tableAdded = false;
                foreach (DataTable table in cache.Session.ExposedDataSet.Tables)
                {
                    if (orderedTables.Contains(table))
                        continue;
                    bool hasPendingChild = false;
                    if (table.ChildRelations != null)
                    {
                        foreach (DataRelation relation in table.ChildRelations)
                        {
                            if (!orderedTables.Contains(relation.ChildTable))
                            {
                                hasPendingChild = true;
                                break;
                            }
                        }
                    }
                    if (!hasPendingChild)
                    {
                        orderedTables.Add(table);
                        tableAdded = true;
                    }
                }
            }
            int lastOrdered = orderedTables.Count - 1;

            DataTableCollection exposedTables = cache.Session.ExposedDataSet.Tables;
            // dsValues shares table names with the exposed set. Tables copied without rows in the
            // constructor are empty and skipped here.
            for (int tableIndex = 0; tableIndex < exposedTables.Count; tableIndex++)
            {
                RowTable exposedTable = (RowTable)exposedTables[tableIndex];
                DataTable dt = dsValues.Tables[exposedTable.TableName];
                if (dt.Rows.Count == 0)
                    continue;
                // Row reuse needs a nonzero segment limit and a table index within the count of
                // ordered tables.
                bool reuseRows = tableIndex <= lastOrdered && cache.MaxSegments != 0;
                SimpleRowset tableView = exposedTable.Rowset as SimpleRowset;
                DataView sortView = cache.SortViews == null ? null : (DataView)cache.SortViews[tableView.RowsetName];

                ArrayList marks = null;
                // Creates one mark per existing row, aligned with RowIndex2. A row that another
                // rowset with a diagram reaches through a link to this table is marked, which
                // keeps it from being overwritten.
                if (reuseRows)
                {
                    marks = new ArrayList();
                    for (int i = 0; i < tableView.Rows.Count; i++)
                    {
                        ColumnMark mark = new ColumnMark();
                        marks.Add(mark);
                        mark.Column = tableView.Rows[i] as RowProxy;
                    }
                    foreach (BaseRowset otherRowset in cache.Session.RowsetSession.Tables)
                    {
                        if ((object)otherRowset == (object)exposedColumns || otherRowset.Diagram == null)
                            continue;
                        ArrayList links = new ArrayList();
                        otherRowset.CollectRequiredLinks(links, true);
                        RowsetRelation link = null;
                        foreach (RowsetRelation candidate in links)
                        {
                            if ((object)candidate.ReferencedRowset == (object)tableView)
                            {
                                link = candidate;
                                break;
                            }
                        }
                        if (link == null)
                            continue;
                        foreach (RowProxy otherRow in otherRowset.Rows)
                        {
                            RowProxy usedRow = otherRow.FindChildRow(link);
                            if (usedRow != null)
                                ((ColumnMark)marks[usedRow.RowIndex2]).IsMarked = true;
                        }
                    }
                }

                // Slots follow dt's row order, so dataTables maps a table name and a copied row
                // index to where that row ended up in the rowset.
                ArrayList dataRows = new ArrayList();
                dataTables.Add(dt.TableName, dataRows);
                foreach (DataRow dataRow in dt.Rows)
                {
                    RowSlot urow = new RowSlot();
                    dataRows.Add(urow);
                    urow.Row = dataRow;
                    object[] keyValue = FindKeyValue(tableView, dataRow);
                    // A key found in the sort view skips matching and leaves the slot negative, so
                    // the row is placed as a new or reused row below.
                    if (sortView != null && sortView.Find(keyValue) >= 0)
                        urow.Position = -2;
                    else
                    {
                        int ri = tableView.FindRow(keyValue);
                        if (ri != -1)
                        {
                            urow.Position = ri;
                            // On refresh a matched row keeps its cached values and stays unmarked.
                            // Otherwise fetched values overwrite it only when it has no unaccepted
                            // changes, so local edits are kept.
                            if (!refresh)
                            {
                                RowProxy esRow = tableView.Rows[ri] as RowProxy;
                                if (reuseRows)
                                    ((ColumnMark)marks[ri]).IsMarked = true;
                                if (!esRow.HasUnacceptedChanges)
                                {
                                    esRow.StorageRow.ItemArray = dataRow.ItemArray;
                                    esRow.StorageRow.AcceptChanges();
                                }
                            }
                        }
                    }
                }

                // Unmatched rows fill free slots in ascending order, and lastReused only moves
                // forward. For example, with marks [set, free, set, free], two unmatched rows take
                // slots 1 and 3. A third row is appended, and lastReused becomes marks.Count, so
                // later rows append without scanning.
                int lastReused = -1;
                foreach (RowSlot urow in dataRows)
                {
                    if (urow.Position >= 0)
                        continue;
                    DataRow dataRow = urow.Row;
                    bool placed = false;
                    if (reuseRows)
                    {
                        for (int index = lastReused + 1; index < marks.Count; index++)
                        {
                            ColumnMark mark = (ColumnMark)marks[index];
                            if (mark.IsMarked)
                                continue;
                            RowProxy freeRow = mark.Column;
                            // A free slot must not be suspended, carry unaccepted edits or have
                            // child rows in any storage relation, because reuse replaces all of
                            // its values.
                            if (freeRow.NotificationSuspendCount > 0 || freeRow.HasUnacceptedChanges)
                                continue;
                            bool hasChildren = false;
                            foreach (DataRelation relation in tableView.Storage2.ChildRelations)
                            {
                                DataRow[] childRows = freeRow.StorageRow.GetChildRows(relation);
                                if (childRows != null && childRows.Length != 0)
                                {
                                    hasChildren = true;
                                    break;
                                }
                            }
                            if (!hasChildren)
                            {
                                freeRow.StorageRow.ItemArray = dataRow.ItemArray;
                                freeRow.StorageRow.AcceptChanges();
                                mark.IsMarked = true;
                                lastReused = index;
                                urow.Position = index;
                                placed = true;
                                break;
                            }
                        }
                    }
                    if (!placed)
                    {
                        if (reuseRows)
                            lastReused = marks.Count;
                        // No usable slot exists, so the values are appended and the new row's
                        // index is recorded.
                        urow.Position = tableView.AddRow(dataRow.ItemArray).RowIndex2;
                    }
                }
            }

            // Added rows are captured before the exposed rowset is cleared, so they can be
            // re-added at the end.
            DataTable addedRows = refresh ? null : exposedColumns.Storage2.GetChanges(DataRowState.Added);
            // Rows to rebuild come from the secondary session's rowset for the same table view.
            BaseRowset rowModified = cache.SecondarySession.FindTableViewRowset(cache.TableView);
            if (!refresh)
                exposedColumns.Clear();

            ArrayList otherEsRelations = new ArrayList();
            exposedColumns.CollectRequiredLinks(otherEsRelations, true);
            // Holds the resolved parent position for each required link of the row being
            // processed; the array is reused across rows.
            int[] foreginRows = new int[otherEsRelations.Count];
            BaseField[] keyFields = cache.ResolveKeyFields(rowModified);

            foreach (RowProxy row in rowModified.Rows)
            {
                // Rows with keys at or before boundaryKey are skipped.
                if (boundaryKey != null)
                {
                    KeyValue kv = new KeyValue(row, keyFields);
                    kv.UseSortIndex(cache.SortIndex);
                    if (kv.CompareTo(boundaryKey) <= 0)
                        continue;
                }
                bool routeFound = true;
                // Every link must resolve: the referenced rowset must be a SimpleRowset, the
                // parent row must exist, and its slot position must be non-negative. Otherwise the
                // row is dropped. The slot list is indexed by parentRow.RowIndex2, which must
                // match the copied table's row order.
                for (int i = 0; i < otherEsRelations.Count; i++)
                {
                    int fm = -1;
                    RowsetRelation eR = (RowsetRelation)otherEsRelations[i];
                    if (eR.ReferencedRowset is SimpleRowset)
                    {
                        string exposedParentTableName = eR.ReferencedRowset.RowsetName;
                        RowProxy parentRow = row.FindChildRow(eR);
                        if (parentRow != null)
                        {
                            ArrayList parentRows = (ArrayList)dataTables[exposedParentTableName];
                            fm = ((RowSlot)parentRows[parentRow.RowIndex2]).Position;
                        }
                    }
                    if (fm < 0)
                    {
                        routeFound = false;
                        break;
                    }
                    foreginRows[i] = fm;
                }

                if (routeFound)
                {
                    // The new row is linked to each resolved parent position and then accepted, so
                    // it does not count as a pending change.
                    RowProxy desRow = exposedColumns.AddRow(row.StorageRow.ItemArray);
                    for (int i = 0; i < otherEsRelations.Count; i++)
                        desRow.HasRelatedChanges((RowsetRelation)otherEsRelations[i], foreginRows[i]);
                    desRow.StorageRow.AcceptChanges();
                }
            }

            // Locally added rows captured earlier are appended again after the rebuilt rows.
            if (!refresh)
            {
                if (addedRows != null)
                {
                    foreach (DataRow dataRow in addedRows.Rows)
                        exposedColumns.AddRowCore(dataRow.ItemArray, false);
                }
                exposedColumns.HasErrors();
            }
        }

        #endregion internal methods

        #region private methods

        /// <summary>
        /// Builds a lookup key from the rowset's Fields in order, reading each one as a
        /// StorageField by its StorageOrdinal from the fetched row. The result feeds both
        /// DataView.Find and FindRow.
        /// </summary>
        private static object[] FindKeyValue(SimpleRowset tableView, DataRow dataRow)
        {
            // NOTE: FindKeyValue throws an exception if the PrimaryKey is not defined for the rowset
            BaseField[] keyColumns = tableView.Fields;
            if (keyColumns == null || keyColumns.Length == 0)
                throw new SchemaException(MessageStrings.VirtualPrimaryKeyUndefined, tableView.Entity.Name, tableView.Entity.GetType());
            object[] keyValue = new object[keyColumns.Length];
            for (int i = 0; i < keyColumns.Length; i++)
            {
                StorageField esValueColumn = keyColumns[i] as StorageField;
                keyValue[i] = dataRow[esValueColumn.StorageOrdinal];
            }
            return keyValue;
        }

        /// <summary>
        /// Copy brings the schema and rows, while Clone brings only the schema. Either way, the
        /// result must be a RowTable or the cast throws.
        /// </summary>
        private DataTable CopyTable(DataSet dsSource, DataSet dsDestination, string tableName, bool copyData)
        {
            DataTable source = dsSource.Tables[tableName];
            RowTable destination = (RowTable)(copyData ? source.Copy() : source.Clone());
            dsDestination.Tables.Add(destination);
            return destination;
        }

        /// <summary>
        /// Walks child links recursively from row. The starting row is not suspended when deleted
        /// is false. Each descendant is visited with deleted true and has its notifications
        /// suspended when its rowset is its own storage rowset.
        /// </summary>
        private void SetToNewRow(RowProxy row, bool deleted)
        {
            if (deleted && (object)row.Rowset2.StorageRowset == (object)row.Rowset2)
                row.SuspendNotifications();
            foreach (RowsetRelation er in row.Rowset2.ChildLinkList)
            {
                RowProxy childRow = er.GetRow(row.RowIndex2);
                if (childRow != null)
                    SetToNewRow(childRow, true);
            }
        }

        #endregion private methods

        #region internal properties

        internal DataSet ExposedSet
        {
            get { return dsValues; }
        }

        internal DataSet InternalSet
        {
            get { return dsRowIndicators; }
        }

        /// <summary>
        /// Counts every diagram row, independent of the filtered list.
        /// </summary>
        internal int RowCount
        {
            get { return rowOrder.Count; }
        }

        internal bool AtStart
        {
            get { return bof; }
        }

        internal bool AtEnd
        {
            get { return eof; }
        }

        /// <summary>
        /// Returns the live rowOrder list rather than a copy.
        /// </summary>
        internal ArrayList SortedRows
        {
            get { return rowOrder; }
        }

        internal int CacheVersion
        {
            get { return cacheVersion; }
        }

        #endregion internal properties

        /// <summary>
        /// Tracks one existing rowset row; IsMarked means the row is in use and cannot take fetched
        /// values.
        /// </summary>
        private class ColumnMark
        {
            internal RowProxy Column;
            internal bool IsMarked;
        }

        /// <summary>
        /// Position stays -1 until placed and is set to -2 for keys found in the sort view.
        /// Otherwise it holds the row's index in the table's rowset.
        /// </summary>
        private class RowSlot
        {
            internal DataRow Row;
            internal int Position = -1;
        }
    }
}
