/*
 * Binds one diagram's tables, views and relations to rowsets that sit over two DataSets, the
 * exposed set and the internal set, and moves data between them and a store. Fetch fills the
 * rowsets in one of two ways. It uses a DiagramLoader directly, or, when IsRemote is false, it
 * asks the owning data set's remote service for serialized data and copies that in. SubmitChanges
 * collects pending rows, tags each one with the index of the exposed row it came from, sends them
 * to be updated and merges the returned rows back by that tag. Calls that refill storage are
 * bracketed by PreventingObjectToStorageMovement and AllowingObjectToStorageMovement on the shared
 * RowsetSession, with EnforceConstraints switched off meanwhile and restored afterwards. The map
 * classes at the end hold the lookup lists that the loader fills through the Add and Set methods.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Collections.Specialized;
using App.Data;
using C1.Data.SchemaObjects;

namespace C1.Data.Internal
{
	/// <summary>
	/// Owns the session state for one Diagram. The three map lists are filled by the loader through
	/// the Add and Set methods, and every lookup method searches them linearly, so the first
	/// registered entry for a table, view or relation wins.
	/// </summary>
	public class DiagramSession
	{
        #region FIELDS

        /// <summary>
        /// Owning data set. When it is null, IsDetached and IsRemote are true, HasDataSet is false,
        /// and DataCache and ChangesCache return null.
        /// </summary>
        private C1DataSet _dataSet;
        /// <summary>
        /// Used to drop stale table bindings and to bind rows after a schema load. The DataSet
        /// setter replaces it with the data set's own schema definition.
        /// </summary>
        private C1SchemaDef _schemaDef;
        private Diagram _diagram;

        /// <summary>
        /// TableRowsetMap entries, at most one per schema Table object, because AddTableRowset
        /// ignores a table that is already registered.
        /// </summary>
        private ArrayList _entities = new ArrayList();
        /// <summary>
        /// RelationMap entries. A schema relation is recorded once, together with the flag saying
        /// whether its DataRelation runs in the inverse direction.
        /// </summary>
        private ArrayList _relations = new ArrayList();
        /// <summary>
        /// TableViewRowsetMap entries in registration order. The positions in this list are the
        /// indexes used by FindTableViewRowsetIndex and GetTableViewRowsetAt.
        /// </summary>
        private ArrayList _diagEntities = new ArrayList();

        /// <summary>
        /// Exposed and internal sets start empty and are handed to the RowsetSession in the
        /// constructor. SetDataSets replaces both and tells the session; the property setters
        /// replace them without telling it.
        /// </summary>
        private DataSet _exposedDataSet = new DataSet();
        private DataSet _internalDataSet = new DataSet();

        private RowsetSession _session;
        /// <summary>
        /// Becomes true only after Fetch finishes without throwing, and is read back through
        /// HasLoaded.
        /// </summary>
        private bool _sessionOkForNextMove = false;

        /// <summary>
        /// Name of an int column added to change tables. It carries the index of the exposed row
        /// that each changed row came from, or -1 when no row matched.
        /// </summary>
        internal const string MarkColumnName = "_C1Data_MarkColumn";

		#endregion

        #region CTOR

        /// <summary>
        /// The RowsetSession is created over this session's own empty DataSets, so it starts with
        /// tables that the loader builds later.
        /// </summary>
        internal DiagramSession(C1DataSet dataSet, C1SchemaDef schemaDef, Diagram diagram)
		{
            _dataSet = dataSet;
            _schemaDef = schemaDef;
            _diagram = diagram;

            _session = new RowsetSession(_dataSet, _exposedDataSet, _internalDataSet);
            if (_dataSet != null)
            {
                // The session takes its constraint setting from the owning data set. With no data
                // set, the RowsetSession keeps its own default.
                _session.EnforceConstraints = _dataSet.EnforceConstraints;
            }
        }

		#endregion

        #region  PROTECTED METHODS

        /// <summary>
        /// Fetches with an empty filter set and no virtual fetch info, no view list and no
        /// connections, so every view that is not marked FillIgnore gets loaded.
        /// </summary>
        internal void LoadAll(bool handleSchemaChanges, bool fetchData)
        {
            FilterConditions filterConditions = new FilterConditions();
            Fetch(filterConditions, handleSchemaChanges, fetchData, null, null, null);
        }

        /// <summary>
        /// Same as LoadAll, but with the single given condition as the whole filter.
        /// </summary>
        internal void LoadWithFilter(FilterCondition filterCondition, bool handleSchemaChanges, bool fetchData)
        {
            FilterConditions filterConditions = new FilterConditions();
            filterConditions.Add(filterCondition);
            Fetch(filterConditions, handleSchemaChanges, fetchData, null, null, null);
        }

        /// <summary>
        /// Main load entry. handleSchemaChanges rebuilds the rowsets from the schema before
        /// loading, while fetchData controls whether rows are read at all. With a null view list,
        /// all views that are not marked FillIgnore are used; otherwise only the named views that
        /// exist are used.
        /// </summary>
        internal void Fetch(FilterConditions filterConditions, bool handleSchemaChanges, bool fetchData, VirtualFetchInfo virtualFetchInfo, string[] tableViewNames, ConnectionCollection connections)
        {
            if (filterConditions == null)
            {
                // A null filter is treated as "no conditions" so the loaders never see null.
                filterConditions = new FilterConditions();
            }

            if (handleSchemaChanges)
            {
                // Stale bindings are dropped before the rebuild below, so the new rowsets are
                // bound to the schema objects afresh.
                _schemaDef.ClearStaleTableBindings();
            }

            if (!IsRemote)
            {
                // When IsRemote is false, the fill goes through DoFillBoundSession and the data
                // set's remote service, and the local loader path below is skipped.
                DoFillBoundSession(filterConditions, handleSchemaChanges, fetchData, virtualFetchInfo, tableViewNames, connections);
                _sessionOkForNextMove = true;
                return;
            }

            // Paired with AllowingObjectToStorageMovement in the outer finally, so the flag is
            // restored even when loading or the constraint check throws.
            _session.PreventingObjectToStorageMovement();
            try
            {
                bool exposedEnforceConstraints = _exposedDataSet.EnforceConstraints;
                bool internalEnforceConstraints = _internalDataSet.EnforceConstraints;

                // Both sets load without constraint checks, so rows arriving in any order or
                // across partly loaded related tables do not fail midway. All checking happens
                // once, when the exposed flag is restored.
                _exposedDataSet.EnforceConstraints = false;
                _internalDataSet.EnforceConstraints = false;

                try
                {

                    ArrayList tableViews = new ArrayList();

                    if (tableViewNames == null)
                    {
                        foreach (TableView tableView in _diagram.TableViews)
                        {
                            if (!tableView.FillIgnore)
                            {
                                tableViews.Add(tableView);
                            }
                        }
                    }
                    else
                    {
                        foreach (string tableViewName in tableViewNames)
                        {
                            // Names that are not found in the diagram's views are skipped without
                            // an error.
                            int index = _diagram.TableViews.IndexOf(tableViewName);
                            if (index != -1)
                            {
                                tableViews.Add(_diagram.TableViews[index]);
                            }
                        }
                    }

                    DiagramLoader loader = new DiagramLoader(this);

                    if (handleSchemaChanges)
                    {
                        loader.LoadAll();
                        if (HasDataSet)
                        {
                            // Rows are bound only when an owning data set exists. The movement
                            // flag below is passed the same condition.
                            _schemaDef.BindDiagramSessionRows(this);
                        }
                        _session._StorageToObjectsMovementAllowed(HasDataSet);
                    }
                    else
                    {
                        // Without a schema rebuild, the existing rowsets are emptied first: only
                        // the named ones, or all of them when the list is null. Memory-resident
                        // views are kept, because fromUser is false.
                        ClearTables(tableViewNames, false);
                    }
                    if (fetchData)
                    {
                        // Reads rows for the selected views using the filters, the virtual fetch
                        // window and the connections given.
                        loader.FetchViews(filterConditions, virtualFetchInfo, tableViews, connections);
                    }
                }
                finally
                {
                    try
                    {
                        // Turning constraints back on validates every loaded row. A duplicate key
                        // or a broken relation throws here.
                        _exposedDataSet.EnforceConstraints = exposedEnforceConstraints;
                    }
                    catch (Exception x)
                    {
                        // e.g. duplicate data entry in table with unique constraint
                        string errorMessage = "";
                        // Collecting the names of failing tables is best effort. If it throws, the
                        // message keeps whatever names it already had.
                        try
                        {
                            foreach (DataTable internalTable in _exposedDataSet.Tables)
                            {
                                if (internalTable.HasErrors)
                                {
                                    if (errorMessage.Length != 0)
                                    {
                                        errorMessage += ", ";
                                    }
                                    errorMessage += internalTable.TableName;
                                }
                            }
                        }
                        catch
                        {
                        }
                        // For example, errors in two tables give the EnableConstraintsFailed text
                        // followed by "Orders, Customers".
                        errorMessage = MessageStrings.EnableConstraintsFailed + errorMessage;

                        throw new C1DataException(errorMessage, x);
                    }
                    // This runs only after the exposed set accepted its constraints. When that
                    // step throws, control leaves before this line.
                    _internalDataSet.EnforceConstraints = internalEnforceConstraints;
                }
            }
            finally
            {
                _session.AllowingObjectToStorageMovement();
            }
            // Reached only when no exception escaped, so HasLoaded stays false after a failed
            // first load.
            _sessionOkForNextMove = true;
        }

        /// <summary>
        /// Empties the rowsets while the data set is still attached, so memory-resident views keep
        /// their rows. It then releases the DataSets and nulls the data set and schema definition,
        /// which makes IsDetached and IsRemote true.
        /// </summary>
        internal void Detach()
        {
            ClearTables(null, false);
            _session.ReleaseDataSets();
            _dataSet = null;
            _schemaDef = null;
        }

        /// <summary>
        /// Public clear requested by the user. Because fromUser is true, clearing all tables with a
        /// null list does not spare memory-resident views.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Clear(string[] diagEntityNames)
        {
            ClearTables(diagEntityNames, true);
        }

        /// <summary>
        /// Empties rowsets with exposed constraints suspended and restored in finally. A named list
        /// clears each matching view's rowset unless that view is memory-resident. A null list
        /// clears every session table, except that a clear not made by the user keeps
        /// memory-resident views and the rowsets they depend on.
        /// </summary>
        internal void ClearTables(string[] diagEntityNames, bool fromUser)
        {
            // clear the real data
            bool exposedEnforceConstraints = _exposedDataSet.EnforceConstraints;
            _exposedDataSet.EnforceConstraints = false;
            try
            {
                if (diagEntityNames != null)
                {
                    foreach (string diagEntityName in diagEntityNames)
                    {
                        // View names are matched ignoring case. Unknown names are skipped.
                        int diagEntityIndex = FindTableViewRowsetIndex(diagEntityName, true);
                        if (diagEntityIndex != -1)
                        {
                            BaseRowset diagEntityRowset = GetTableViewRowsetAt(diagEntityIndex);

                            // With no data set there is no memory-resident view, so every named
                            // rowset is cleared.
                            if (_dataSet == null || !_dataSet.IsMemoryResident((TableView) diagEntityRowset.Entity))
                            {
                                diagEntityRowset.Clear();
                            }
                        }
                    }
                }
                else
                {
                    ArrayList clearAffectedRowsets = null;

                    // The protected set is built only when the clear is not from the user. When it
                    // stays null, the loop below clears everything.
                    if (!fromUser)
                    {
                        ArrayList handledRowsets = new ArrayList();

                        foreach (TableView diagEntity in _diagram.TableViews)
                        {
                            BaseRowset diagEntityRowset = FindTableViewRowset(diagEntity);
                            if (_dataSet != null && diagEntityRowset != null && _dataSet.IsMemoryResident(diagEntity))
                            {
                                if (clearAffectedRowsets == null)
                                {
                                    clearAffectedRowsets = new ArrayList();
                                }
                                clearAffectedRowsets.Add(diagEntityRowset);
                                diagEntityRowset.HasErrors();
                                handledRowsets.Clear();
                                // Gathers the owner links this rowset needs. For example, a
                                // memory-resident Orders view that points at Customers also keeps
                                // the Customers rowset, so its references stay resolvable.
                                diagEntityRowset.CollectRequiredLinks(handledRowsets, true);
                                foreach (RowsetRelation ownerLink in handledRowsets)
                                {
                                    if (!clearAffectedRowsets.Contains(ownerLink.ReferencedRowset))
                                    {
                                        clearAffectedRowsets.Add(ownerLink.ReferencedRowset);
                                    }
                                }
                            }
                        }
                    }

                    foreach (BaseRowset rowset in _session.Tables)
                    {
                        // A rowset is also kept when its StorageRowset is protected, so a view
                        // layered over a protected storage rowset is not emptied either.
                        if (clearAffectedRowsets == null || (!clearAffectedRowsets.Contains(rowset) && !clearAffectedRowsets.Contains(rowset.StorageRowset)))
                        {
                            rowset.Clear();
                        }
                    }
                }
            }
            finally
            {
                // Restored in finally, so a failing Clear still leaves the caller's constraint
                // setting in place.
                _exposedDataSet.EnforceConstraints = exposedEnforceConstraints;
            }
        }

        #region GET CHANGES

        /// <summary>
        /// Delegates to DataSetMerger, which reads this session's rowsets and returns their pending
        /// changes.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public DataSetChanges GetChanges()
        {
            DataSetMerger merger = new DataSetMerger(this);
            return merger.ExtractChanges();
        }

        #endregion

        #region FILL

        /// <summary>
        /// Fill through the owning data set's remote service. It optionally rebuilds the rowsets
        /// first, then requests serialized data for this diagram and copies it in. Afterwards it
        /// reapplies each view's fill filter and raises the data set changed notification.
        /// </summary>
        private void DoFillBoundSession(FilterConditions filterConditions, bool handleSchemaChanges, bool fetchData, VirtualFetchInfo virtualFetchInfo, string[] tableViewNames, ConnectionCollection connections)
        {
            if (handleSchemaChanges)
            {
                DiagramLoader loader = new DiagramLoader(this);
                loader.LoadAll();
                _schemaDef.BindDiagramSessionRows(this);

                // The flag is passed true because this path is reached only when _dataSet is
                // present.
                _session._StorageToObjectsMovementAllowed(true);
            }
            if (!fetchData)
            {
                // A schema-only load stops here without calling the service.
                return;
            }
            // Filters and connections are serialized to strings for the call, and the schema class
            // name together with the diagram name identifies what to load.
            SerializableDataSet serializableDataSet = _dataSet.GetRemoteService().GetDataRemote(_dataSet.SchemaClassFullName, _diagram.Name, new SerializableFilterConditions(filterConditions).ToXml(), virtualFetchInfo, tableViewNames, new SerializableConnections(connections).SerializeToString());
            if (virtualFetchInfo != null)
            {
                // The virtual window's start and end flags are copied back, so the caller can tell
                // whether more rows lie before or after the fetched page.
                virtualFetchInfo.BOF = serializableDataSet.BOF;
                virtualFetchInfo.EOF = serializableDataSet.EOF;
            }
            _session.PreventingObjectToStorageMovement();
            try
            {
                if (!handleSchemaChanges)
                {
                    // Public Clear passes fromUser as true, so with a null list this empties every
                    // rowset, memory-resident ones included.
                    Clear(tableViewNames);
                }
                DoFillBoundSessionFromData(serializableDataSet.ExposedDataSet, serializableDataSet.InternalDataSet, tableViewNames);
                // Rebuilds the row objects from the freshly filled storage while movement in the
                // other direction is blocked.
                _session.RestoreObjectsFromStorage(false);
            }
            finally
            {
                _session.AllowingObjectToStorageMovement();
            }
            foreach (TableViewRowsetMap info in _diagEntities)
            {
                BaseRowset diagEntityRowset = info.Rowset;
                // The filter and sort are reapplied only for ordinary fetches. A virtual fetch
                // keeps the window order returned by the service.
                if (diagEntityRowset.Diagram != null && virtualFetchInfo == null)
                {
                    string filterString = FilterConditions.GetFillSort(filterConditions, (TableView) diagEntityRowset.Entity);
                    diagEntityRowset.Diagram.ApplyFilter(filterConditions, null, filterString);
                }
            }
            _session.OnDataSetChanged();
        }
        /// <summary>
        /// Copies fetched DataSets into this session's sets with constraints suspended. Named views
        /// go through DataSetMerger one at a time; otherwise rows are appended table by table under
        /// matching names and then accepted.
        /// </summary>
        private void DoFillBoundSessionFromData(DataSet exposedDataSet, DataSet internalDataSet, string[] tableViewNames)
        {
            bool exposedEnforceConstraints = _exposedDataSet.EnforceConstraints;
            bool internalEnforceConstraints = _internalDataSet.EnforceConstraints;
            _exposedDataSet.EnforceConstraints = false;
            _internalDataSet.EnforceConstraints = false;
            try
            {
                if (tableViewNames != null)
                {
                    SerializableDataSet serializableDataSet = new SerializableDataSet(exposedDataSet, internalDataSet);
                    CachedDataSet cachedDataSet = new CachedDataSet(serializableDataSet, new CachedDataSetInfo(null));
                    foreach (string tableViewName in tableViewNames)
                    {
                        // A one-entry dictionary per view makes each merger handle only that
                        // view's data from the shared cached set.
                        ListDictionary oneDiagEntityInfo = new ListDictionary();
                        TableView tableView = _diagram.TableViews[tableViewName];
                        oneDiagEntityInfo.Add(tableView, cachedDataSet);
                        DataSetMerger merger = new DataSetMerger(this);
                        merger.MergeChanges(oneDiagEntityInfo, null);
                    }
                }
                else
                {
                    // Every incoming table is looked up by name in the local set, so the local set
                    // must already hold a table of each incoming name.
                    if (exposedDataSet != null)
                    {
                        foreach (DataTable internalTable in exposedDataSet.Tables)
                        {
                            DataTable exposedTable = _exposedDataSet.Tables[internalTable.TableName];
                            foreach (DataRow internalrow in internalTable.Rows)
                            {
                                // Adding the item array creates a new Added row with the same
                                // values.
                                exposedTable.Rows.Add(internalrow.ItemArray);
                            }
                        }
                    }
                    // Accepting the changes turns the appended rows into Unchanged ones, so
                    // fetched data does not count as pending edits.
                    _exposedDataSet.AcceptChanges();
                    if (internalDataSet != null)
                    {
                        foreach (DataTable internalTable in internalDataSet.Tables)
                        {
                            DataTable exposedTable = _internalDataSet.Tables[internalTable.TableName];
                            foreach (DataRow internalrow in internalTable.Rows)
                            {
                                exposedTable.Rows.Add(internalrow.ItemArray);
                            }
                        }
                    }
                    _internalDataSet.AcceptChanges();
                }
            }
            finally
            {
                _exposedDataSet.EnforceConstraints = exposedEnforceConstraints;
                _internalDataSet.EnforceConstraints = internalEnforceConstraints;
            }
        }

        #endregion

        #region UPDATE

        /// <summary>
        /// Sends pending changes and merges the results back, returning true only when every
        /// returned row merged without errors. A null view list sends all changes. A list restricts
        /// the update to the named simple tables, which must not be one-to-many.
        /// </summary>
        internal bool SubmitChanges(ref string errors, string[] tableViewNames, ConnectionCollection connections)
        {
            //
            // accept editing values for not committed CLR objects
            //
            bool success = true;
            // The proxies are collected first, so the same objects can be put back into edit mode
            // if nothing turns out to need sending.
            ArrayList oldValueObjects = new ArrayList();
            foreach (TableView diagEntity in _diagram.TableViews)
            {
                BaseRowset diagEntityRowset = FindTableViewRowset(diagEntity);
                foreach (RowProxy oldValueObject in diagEntityRowset.EditingRowsView)
                {
                    oldValueObjects.Add(oldValueObject);
                }
            }
            foreach (RowProxy oldValueObject in oldValueObjects)
            {
                IEditableObject oldValueEditableObject = oldValueObject;
                // Ending the edit commits the proxy's pending values, so they appear in the change
                // sets built below.
                oldValueEditableObject.EndEdit();
            }

            DataSet internalDataSet;
            ArrayList tableWasExplicitlyProcessed = null;
            if (tableViewNames == null)
            {
                // GetChanges returns null when nothing changed. The hasAnyChanges check below
                // handles that.
                internalDataSet = _exposedDataSet.GetChanges();
            }
            else
            {
                internalDataSet = new DataSet();
                tableWasExplicitlyProcessed = new ArrayList();
                foreach (string tableViewName in tableViewNames)
                {
                    Table table = _diagram.Schema.Tables[tableViewName];
                    // Each name must resolve to a schema table that is a simple table and has a
                    // rowset. Otherwise the whole submit is abandoned with an exception before
                    // anything is sent.
                    if (table == null)
                    {
                        throw new InvalidDataOperationException(MessageStrings.SimpleTableNotInDataSet + tableViewName);
                    }
                    if (!(table is SimpleTable))
                    {
                        throw new InvalidDataOperationException(MessageStrings.UpdateCompositeTableNotAllowed);
                    }
                    BaseRowset rowset = FindTableRowset(table);
                    if (rowset == null)
                    {
                        throw new InvalidDataOperationException(MessageStrings.SimpleTableNotInDataSet + tableViewName);
                    }
                    foreach (RowsetRelation link in rowset.ValueLinkList)
                    {
                        // A table carrying any LinkRelation value link is rejected, matching the
                        // one-to-many error text.
                        if (link is LinkRelation)
                        {
                            throw new InvalidDataOperationException(MessageStrings.UpdateOneToManyTableNotAllowed);
                        }
                    }
                    DataTable tableRowset = rowset.Storage2.GetChanges();
                    if (tableRowset != null && tableRowset.Rows.Count != 0)
                    {
                        internalDataSet.Tables.Add(tableRowset);
                        // Only tables that actually had changes are recorded, and only their edits
                        // are accepted after a successful merge.
                        tableWasExplicitlyProcessed.Add(rowset);
                    }
                }
            }
            {
                bool hasAnyChanges = false;
                if (internalDataSet != null)
                {
                    IEnumerator tablesEnum = internalDataSet.Tables.GetEnumerator();
                    while (tablesEnum.MoveNext())
                    {
                        DataTable table = (DataTable) tablesEnum.Current;
                        if (table.Rows.Count != 0)
                        {
                            hasAnyChanges = true;
                            break;
                        }
                    }
                }
                if (!hasAnyChanges)
                {
                    // Nothing to send: the edits ended above are reopened, so the objects return
                    // to their earlier editing state, and true is returned.
                    foreach (RowProxy oldValueObject in oldValueObjects)
                    {
                        IEditableObject oldValueEditableObject = oldValueObject;
                        oldValueEditableObject.BeginEdit();
                    }
                    return success;
                }
                // remove uncallable columns
                foreach (Table schemaTable in _diagram.Schema.Tables)
                {
                    if (schemaTable is SimpleTable)
                    {
                        BaseRowset tableRowset = FindTableRowset(schemaTable);
                        if (tableRowset != null)
                        {
                            if (internalDataSet.Tables.IndexOf(tableRowset.Storage2.TableName) != -1)
                            {
                                // Columns are walked from last to first. Removing column k shifts
                                // only the ordinals above it, which have already been checked, so
                                // the indexes still to be visited keep matching storage ordinals.
                                DataTable internalTable = internalDataSet.Tables[tableRowset.Storage2.TableName];
                                // we're going to remove some columns, but somewhere in the middle
                                for (int internalColumnIdx = internalTable.Columns.Count - 1; internalColumnIdx >= 0; internalColumnIdx--)
                                {
                                    // find out whether the column is a field we're sending
                                    bool field_found = false;
                                    // A column is kept only when some storage field maps to that
                                    // ordinal and is not marked update-ignored. For example, a
                                    // computed column with no storage field, or an update-ignored
                                    // one, is dropped from the outgoing table.
                                    foreach (BaseField item in tableRowset.Columns)
                                    {
                                        StorageField fld = item as StorageField;
                                        if (fld != null && fld.StorageOrdinal == internalColumnIdx && !fld.IsUpdateIgnored)
                                        {
                                            field_found = true;
                                            break;
                                        }
                                    }

                                    if (!field_found)
                                    {
                                        try
                                        {
                                            // A column that cannot be removed stays in the
                                            // outgoing table.
                                            internalTable.Columns.Remove(internalTable.Columns[internalColumnIdx]);
                                        }
                                        catch
                                        {
                                            // something bad going on with column, continue
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Tags each outgoing row with its exposed row index before sending, so MergeResult
                // can find the local row for each returned row.
                MarkRowChanges(internalDataSet);

                // modify the DATA on the server
                if (!IsRemote)
                {
                    // When IsRemote is false, the update goes through the data set's remote
                    // service, which returns the resulting DataSet and fills errors.
                    internalDataSet = _dataSet.GetRemoteService().UpdateDataRemote(_dataSet.SchemaClassFullName, _diagram.Name, internalDataSet, ref errors, new SerializableConnections(connections).SerializeToString());
                }
                else
                {
                    // Otherwise a temporary session with the same data set, schema and diagram
                    // takes in the changes, and an UpdateCoordinator writes them through the given
                    // connections.
                    DiagramSession localDiagramSession = new DiagramSession(_dataSet, _schemaDef, _diagram);
                    localDiagramSession.MergeChanges(internalDataSet);
                    UpdateCoordinator coordinator = new UpdateCoordinator(localDiagramSession);
                    try
                    {
                        coordinator.Update(connections, ref errors);
                    }
                    finally
                    {
                        // Writers are disposed even when the update throws.
                        coordinator.DisposeWriters();
                    }
                    // The result is the temporary session's exposed set. MergeChanges gave it the
                    // mark column, so the marks survive the round trip.
                    internalDataSet = localDiagramSession.ExposedDataSet;
                }

                // From here, success depends only on how the returned rows merge.
                success = false;
                _session.PreventingObjectToStorageMovement();
                try
                {

                    try
                    {
                        success = MergeResult(internalDataSet);
                    }
                    finally
                    {
                        // The returned set is disposed once merged, even when the merge throws.
                        internalDataSet.Dispose();
                    }

                    if (success)
                    {
                        if (tableWasExplicitlyProcessed == null)
                        {
                            // we processed everything, so we accept it all
                            _exposedDataSet.AcceptChanges();
                            // After a full submit, both sets are accepted, so no row stays
                            // pending. On failure nothing is accepted, and the edits remain for a
                            // retry.
                            _internalDataSet.AcceptChanges();
                        }
                        else
                        {
                            // just accept what's necessary
                            foreach (BaseRowset rowset in tableWasExplicitlyProcessed)
                            {
                                // After a partial submit, only the rowsets that were sent accept
                                // their edits, and other tables keep their pending changes.
                                rowset.AcceptEdits(true);
                            }
                        }
                    }
                    // Row objects are refreshed from storage whether or not the merge succeeded,
                    // so they show merged values and row errors.
                    _session.RestoreObjectsFromStorage(false);
                    _session.OnDataSetChanged();
                }
                finally
                {
                    _session.AllowingObjectToStorageMovement();
                }
                return success;
            }
        }

        /// <summary>
        /// Loads a change set into a fresh session before an update. It rebuilds the tables, merges
        /// the changes with constraints off and drops the relation rows that changed. It then
        /// prunes unchanged rows that no longer link to any other row. Update rules on relations
        /// with delete rules are suspended meanwhile and restored in finally.
        /// </summary>
        internal void MergeChanges(DataSet changes)
        {
            _schemaDef.ClearStaleTableBindings();
            DiagramLoader loader = new DiagramLoader(this);
            loader.LoadTables(true);
            _schemaDef.BindDiagramSessionRows(this);
            _session._StorageToObjectsMovementAllowed(false);

            foreach (DataTable internalDataTable in changes.Tables)
            {
                // A change table that carries the mark column gets the same column locally, so the
                // marks are merged along with the rows.
                if (internalDataTable.Columns.IndexOf(MarkColumnName) != -1)
                {
                    int localTableIndex = _exposedDataSet.Tables.IndexOf(internalDataTable.TableName);
                    DataTable localDataTable = _exposedDataSet.Tables[localTableIndex];
                    foreach (DataColumn col in localDataTable.Columns)
                    {
                        // Every local column first accepts null, since incoming rows may carry
                        // only the columns kept for sending.
                        col.AllowDBNull = true;
                    }
                    localDataTable.Columns.Add(MarkColumnName, typeof(int));
                }
            }
            // Constraints are switched off before the merge so the incoming rows are taken in
            // without validation.
            _exposedDataSet.EnforceConstraints = false;
            _internalDataSet.EnforceConstraints = false;
            _exposedDataSet.Merge(changes);
            // Rebuilds the row objects so the relation links below see the merged rows.
            _session.RestoreObjectsFromStorage(true);

            ArrayList modifiedRelations = new ArrayList();
            ArrayList updateRules = new ArrayList();
            // The two lists are parallel: entry i of updateRules is the original update rule of
            // relation i, restored in the finally block below.
            foreach (DataRelation dataRelation in _exposedDataSet.Relations)
            {
                if (dataRelation.ChildKeyConstraint != null && dataRelation.ChildKeyConstraint.DeleteRule != Rule.None)
                {
                    modifiedRelations.Add(dataRelation);
                    updateRules.Add(dataRelation.ChildKeyConstraint.UpdateRule);
                    dataRelation.ChildKeyConstraint.UpdateRule = Rule.None;
                }
            }
            bool doSecondRun;
            try
            {
                bool tablesChanged = false;
                foreach (Relation relation in _diagram.Schema.Relations)
                {
                    // Relations with no link in this session are skipped.
                    RelationLink relationLink = RelationLink.FindForRelation(this, relation);
                    if (relationLink != null)
                    {
                        foreach (RelationRow relationRow in relationLink.RelationRows)
                        {
                            if (!relationRow.IsUnmodified)
                            {
                                // Each relation row that is not unmodified has its storage row
                                // removed from the owner rowset.
                                relationLink.OwnerRowset.Storage2.Rows.Remove((DataRow) relationRow.Row.StorageRow);
                                tablesChanged = true;
                            }
                        }
                    }
                }

                if (tablesChanged)
                {
                    // remove unreferenced master table rows
                    doSecondRun = true;
                    // Pruning repeats until a pass removes nothing, because removing one row can
                    // leave another without links. For example, in a chain A-B-C, removing C can
                    // orphan B, and only the next pass removes B.
                    while (doSecondRun)
                    {
                        doSecondRun = false;
                        foreach (Table table in _diagram.Schema.Tables)
                        {
                            if (table is SimpleTable)
                            {
                                BaseRowset tableRowset = FindTableRowset(table);
                                if (tableRowset != null)
                                {
                                    foreach (RowProxy item in tableRowset.Rows)
                                    {
                                        // Only Unchanged rows are pruned. Added and modified rows
                                        // are what is being sent, so they always stay.
                                        if (item.RowState == DataRowStateEnum.Unchanged)
                                        {
                                            // are there any relations
                                            bool hasRelation = false;
                                            foreach (Relation relation in _diagram.Schema.Relations)
                                            {
                                                if (relation.Child == table)
                                                {
                                                    // As the child of a relation, the row needs a
                                                    // resolvable parent index. As the parent, it needs
                                                    // at least one child index. The first relation that
                                                    // finds a link ends the search.
                                                    int ptr = tableRowset.ResolveRowIndex(relation.Name, item.RowIndex2);
                                                    hasRelation = (ptr != -1);
                                                }
                                                else if (relation.Parent == table)
                                                {
                                                    int[] ptrs = tableRowset.ResolveRowIndexes(relation.Name, item.RowIndex2);
                                                    hasRelation = (ptrs != null && ptrs.Length != 0);
                                                }
                                                if (hasRelation)
                                                {
                                                    break;
                                                }
                                            }
                                            if (!hasRelation)
                                            {
                                                // A row with no link through any schema relation is
                                                // removed from storage, and another pass is
                                                // requested.
                                                tableRowset.Storage2.Rows.Remove((DataRow) item.StorageRow);
                                                doSecondRun = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (tablesChanged)
                {
                    // Row objects are rebuilt only when storage rows were actually removed.
                    _session.RestoreObjectsFromStorage(true);
                }
            }
            finally
            {
                for (int i = 0; i < modifiedRelations.Count; i++)
                {
                    DataRelation dataRelation = (DataRelation) modifiedRelations[i];
                    // The original update rules are put back by index, even if pruning threw.
                    dataRelation.ChildKeyConstraint.UpdateRule = (Rule) updateRules[i];
                }
            }
        }

        // marks each changed row with the index of its originating row, so it can be recognized later
        private void MarkRowChanges(DataSet changes)
        {
            // Marking works per table whose name exists in the exposed set. Each exposed Added or
            // Modified row is matched to a change row by comparing every rowset field, and the
            // first match gets that row's index in the mark column.
            foreach (DataTable changesTable in changes.Tables)
            {
                if (_exposedDataSet.Tables.IndexOf(changesTable.TableName) != -1)
                {
                    RowTable exposedTable = _exposedDataSet.Tables[changesTable.TableName] as RowTable;
                    BaseRowset rowset = exposedTable.Rowset;
                    int changedRowCount = 0;
                    foreach (DataRow changesRow in changesTable.Rows)
                    {
                        if (changesRow.RowState != DataRowState.Unchanged)
                        {
                            changedRowCount++;
                        }
                    }
                    // Tables with no Added, Modified or Deleted rows are left without a mark
                    // column.
                    if (changedRowCount != 0)
                    {
                        BaseField[] fields = rowset.Fields;
                        if (fields != null && fields.Length != 0)
                        {
                            StorageField[] storageFields = new StorageField[fields.Length];
                            int[] changesOrdinals = new int[fields.Length];
                            // The loop stops once storageFields becomes null. That happens when a
                            // field is not a StorageField, or when its column was removed from the
                            // change table, and marking is then skipped for the whole table.
                            for (int fieldIndex = 0; storageFields != null && fieldIndex < fields.Length; fieldIndex++)
                            {
                                storageFields[fieldIndex] = fields[fieldIndex] as StorageField;
                                if (storageFields[fieldIndex] == null)
                                {
                                    storageFields = null;
                                }
                                else
                                {
                                    int storageOrdinal = storageFields[fieldIndex].StorageOrdinal;
                                    string columnName = exposedTable.Columns[storageOrdinal].ColumnName;
                                    // Change-table columns are found by name, because column
                                    // removal in SubmitChanges shifted their ordinals.
                                    changesOrdinals[fieldIndex] = changesTable.Columns.IndexOf(columnName);
                                    if (changesOrdinals[fieldIndex] == -1)
                                    {
                                        storageFields = null;
                                    }
                                }
                            }
                            if (storageFields != null)
                            {
                                object[] keyValues = new object[fields.Length];
                                // Change rows start at -1, meaning "no local row". Deleted rows
                                // are skipped, since their current values cannot be written.
                                int markOrdinal = changesTable.Columns.Add(MarkColumnName, typeof(int)).Ordinal;
                                foreach (DataRow changesRow in changesTable.Rows)
                                {
                                    if (changesRow.RowState != DataRowState.Deleted)
                                    {
                                        changesRow[markOrdinal] = -1;
                                    }
                                }
                                for (int rowIndex = 0; rowIndex < exposedTable.Rows.Count; rowIndex++)
                                {
                                    DataRow exposedRow = exposedTable.Rows[rowIndex];
                                    if (exposedRow.RowState != DataRowState.Unchanged && exposedRow.RowState != DataRowState.Deleted)
                                    {
                                        // Modified rows are matched on their original values and
                                        // Added rows on their current values, because Added rows
                                        // have no original version.
                                        DataRowVersion version = DataRowVersion.Original;
                                        if (exposedRow.RowState == DataRowState.Added)
                                        {
                                            version = DataRowVersion.Default;
                                        }
                                        for (int fieldIndex = 0; fieldIndex < fields.Length; fieldIndex++)
                                        {
                                            keyValues[fieldIndex] = exposedRow[storageFields[fieldIndex].StorageOrdinal, version];
                                        }
                                        foreach (DataRow changesRow in changesTable.Rows)
                                        {
                                            // Change rows lacking the chosen version are skipped.
                                            // For example, an Added change row has no Original
                                            // version and is never matched against a Modified
                                            // exposed row.
                                            if (changesRow.HasVersion(version))
                                            {
                                                bool matches = true;
                                                for (int fieldIndex = 0; matches && fieldIndex < fields.Length; fieldIndex++)
                                                {
                                                    object changesValue = changesRow[changesOrdinals[fieldIndex], version];
                                                    // Values are compared with Equals on the boxed
                                                    // values, so two DBNull values match each other.
                                                    if (!changesValue.Equals(keyValues[fieldIndex]))
                                                    {
                                                        matches = false;
                                                    }
                                                }
                                                if (matches)
                                                {
                                                    // The first matching change row takes the index. If
                                                    // two change rows are equal in every field, the
                                                    // later one keeps -1.
                                                    changesRow[markOrdinal] = rowIndex;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // signals that all changes were merged, otherwise - no changes accepted.
        private bool MergeResult(DataSet dataSet)
        {
            // Applies returned rows that carry a valid mark directly to their exposed rows and
            // removes them from the result. Every remaining row is merged by the DataSet itself.
            // The method returns false when any row error appears, any assignment throws, or the
            // final merge or constraint restore fails.
            bool success = true;
            bool exposedEnforceConstraints = _exposedDataSet.EnforceConstraints;
            _exposedDataSet.EnforceConstraints = false;
            foreach (DataTable internalTable in dataSet.Tables)
            {
                if (_exposedDataSet.Tables.IndexOf(internalTable.TableName) != -1)
                {
                    DataTable exposedTable = _exposedDataSet.Tables[internalTable.TableName];
                    // Tables without a mark column skip the per-row pass, and all of their rows
                    // reach the final merge.
                    int markColIndex = internalTable.Columns.IndexOf(MarkColumnName);
                    if (markColIndex != -1)
                    {
                        foreach (DataRow internalRow in internalTable.Rows)
                        {
                            if (internalRow.RowState != DataRowState.Deleted && internalRow.RowState != DataRowState.Unchanged)
                            {
                                object markValue = internalRow[markColIndex];
                                // A mark that is not an int, such as DBNull, is reset to -1. The
                                // row then goes through the final merge instead of being applied
                                // directly.
                                if (!(markValue is int))
                                {
                                    internalRow[markColIndex] = -1;
                                    continue;
                                }

                                int exposedRowIdx = (int) markValue;
                                // An index outside the exposed table is treated the same way. For
                                // example, with 3 exposed rows, a mark of 3 is reset to -1.
                                if (exposedRowIdx < 0 || exposedRowIdx >= exposedTable.Rows.Count)
                                {
                                    internalRow[markColIndex] = -1;
                                    continue;
                                }
                                DataRow exposedRow = exposedTable.Rows[exposedRowIdx];
                                // The returned row error replaces the local one, and any non-empty
                                // error already makes the result a failure.
                                exposedRow.RowError = internalRow.RowError;
                                if (exposedRow.RowError != "")
                                {
                                    success = false;
                                }
                                try
                                {
                                    bool isAdded = (exposedRow.RowState == DataRowState.Added);
                                    foreach (DataColumn internalColumn in internalTable.Columns)
                                    {
                                        int exposedColumnIdx = exposedTable.Columns.IndexOf(internalColumn.ColumnName);
                                        if (exposedColumnIdx != -1)
                                        {
                                            DataColumn exposedColumn = exposedTable.Columns[exposedColumnIdx];
                                            object internalValue = internalRow[internalColumn];
                                            // For rows added locally, null returned values are
                                            // skipped so the local values stay. Other values, such
                                            // as generated keys, are written in. For other rows,
                                            // only values that differ from the local ones are
                                            // assigned.
                                            if (isAdded)
                                            {
                                                if (Convert.IsDBNull(internalValue))
                                                {
                                                    // due to insert
                                                    continue;
                                                }
                                            }
                                            else if (internalValue.Equals(exposedRow[exposedColumn]))
                                            {
                                                continue;
                                            }
                                            exposedRow[exposedColumn] = internalValue;
                                        }
                                    }
                                }
                                catch (Exception x)
                                {
                                    // A failed assignment marks the result a failure. Its message
                                    // becomes the row error only when no error was already set.
                                    success = false;
                                    if (exposedRow.RowError == "")
                                    {
                                        exposedRow.RowError = x.Message;
                                    }
                                }
                            }
                        }
                        // Rows that were applied directly are removed back to front, so RemoveAt
                        // does not shift the indexes still to be visited. The cast is valid
                        // because non-int marks on these rows were set to -1 above.
                        for (int i = internalTable.Rows.Count - 1; i >= 0; i--)
                        {
                            DataRow internalRow = internalTable.Rows[i];
                            if (internalRow.RowState != DataRowState.Unchanged && internalRow.RowState != DataRowState.Deleted && (int) internalRow[markColIndex] != -1)
                            {
                                internalTable.Rows.RemoveAt(i);
                            }
                        }
                    }
                }
            }
            try
            {
                // preserveChanges is false, so incoming values overwrite local ones.
                // MissingSchemaAction.Ignore keeps extra columns, the mark column included, out of
                // the exposed tables.
                _exposedDataSet.Merge(dataSet, false, MissingSchemaAction.Ignore);
                // Restoring constraints validates the merged rows. A violation throws and turns
                // the result into a failure.
                _exposedDataSet.EnforceConstraints = exposedEnforceConstraints;
            }
            catch
            {
                success = false;
            }
            if (success)
            {
                // A last scan fails the merge if any row left in the result still carries an
                // error.
                foreach (DataTable resultTable in dataSet.Tables)
                {
                    if (success)
                    {
                        foreach (DataRow resultRow in resultTable.Rows)
                        {
                            if (resultRow.RowError != "")
                            {
                                success = false;
                                break;
                            }
                        }
                    }
                }
            }

            return success;
        }

        #endregion
        #endregion

        #region INTERNAL METHODS

        /// <summary>
        /// Replaces both sets and tells the RowsetSession, so it works on the new sets from then
        /// on.
        /// </summary>
        internal void SetDataSets(DataSet exposedDataSet, DataSet internalDataSet)
        {
            _exposedDataSet = exposedDataSet;
            _internalDataSet = internalDataSet;

            _session.MovingDataInDataSets(_exposedDataSet, _internalDataSet);
        }

        /// <summary>
        /// Linear search by table name, ignoring case when asked. It returns the first match, or
        /// -1.
        /// </summary>
        internal int FindTableRowsetIndex(String entityName, bool ignoreCase)
        {
            for (int i = 0; i < _entities.Count; i++)
            {
                TableRowsetMap info = (TableRowsetMap) _entities[i];
                if (string.Compare(info.SourceTable.Name, entityName, ignoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// No bounds check. The index is expected to come from FindTableRowsetIndex.
        /// </summary>
        internal BaseRowset GetTableRowsetAt(int index)
        {
            TableRowsetMap tableRowsetMap = (TableRowsetMap) _entities[index];
            return tableRowsetMap.Rowset;
        }

        /// <summary>
        /// Matches by table object reference and returns null when the table has no rowset.
        /// </summary>
        internal BaseRowset FindTableRowset(Table entity)
        {
            foreach (TableRowsetMap tableRowsetMap in _entities)
            {
                BaseRowset rowset = tableRowsetMap.GetRowsetIfTable(entity);
                if (rowset != null) return rowset;
            }
            return null;
        }

        /// <summary>
        /// Linear search by view name, ignoring case when asked. It returns the first match, or -1.
        /// </summary>
        internal int FindTableViewRowsetIndex(string diagEntityName, bool ignoreCase)
        {
            for (int i = 0; i < _diagEntities.Count; i++)
            {
                TableViewRowsetMap info = (TableViewRowsetMap) _diagEntities[i];
                if (string.Compare(info.SourceView.Name, diagEntityName, ignoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        internal BaseRowset GetTableViewRowsetAt(int index)
        {
            TableViewRowsetMap tableViewRowsetMap = (TableViewRowsetMap) _diagEntities[index];
            return tableViewRowsetMap.Rowset;
        }

        /// <summary>
        /// Matches by view object reference and returns null when the view is not registered.
        /// </summary>
        internal BaseRowset FindTableViewRowset(TableView diagEntity)
        {
            foreach (TableViewRowsetMap tableViewRowsetMap in _diagEntities)
            {
                BaseRowset rowset = tableViewRowsetMap.GetRowsetIfView(diagEntity);
                if (rowset != null) return rowset;
            }
            return null;
        }

        /// <summary>
        /// Returns null both for an unknown view and for a view whose plan was never set.
        /// </summary>
        internal CompositeViewPlan FindViewInfo(TableView diagEntity)
        {
            foreach (TableViewRowsetMap tableViewRowsetMap in _diagEntities)
            {
                CompositeViewPlan viewInfo = tableViewRowsetMap.GetViewInfoIfView(diagEntity);
                if (viewInfo != null) return viewInfo;
            }
            return null;
        }

        /// <summary>
        /// Only the first map for the table is searched. The result is null when the table or the
        /// field is not mapped.
        /// </summary>
        internal BaseField FindTableRowsetField(Table entity, C1.Data.SchemaObjects.Field field)
        {
            foreach (TableRowsetMap tableRowsetMap in _entities)
            {
                if (tableRowsetMap.GetRowsetIfTable(entity) != null)
                {
                    return tableRowsetMap.FindRowsetField(field);
                }
            }
            return null;
        }
        internal BaseField FindViewRowsetField(TableView diagEntity, C1.Data.SchemaObjects.Field field)
        {
            foreach (TableViewRowsetMap tableViewRowsetMap in _diagEntities)
            {
                if (tableViewRowsetMap.GetRowsetIfView(diagEntity) != null)
                {
                    return tableViewRowsetMap.FindRowsetField(field);
                }
            }
            return null;
        }

        /// <summary>
        /// inverse is false whenever no map matches.
        /// </summary>
        internal DataRelation FindDataRelation(C1.Data.SchemaObjects.Relation relation, out bool inverse)
        {
            foreach (RelationMap relationMap in _relations)
            {
                DataRelation dataRelation = relationMap.GetDataRelationIfMatch(relation, out inverse);
                if (dataRelation != null) return dataRelation;
            }
            inverse = false;
            return null;
        }


        /// <summary>
        /// A second registration for the same table is ignored, so the first rowset stays bound.
        /// </summary>
        internal void AddTableRowset(Table entity, BaseRowset rowset)
        {
            if (FindTableRowset(entity) == null)
            {
                _entities.Add(new TableRowsetMap(entity, rowset));
            }
        }

        /// <summary>
        /// A second registration for the same view is ignored.
        /// </summary>
        internal void AddTableViewRowset(TableView diagEntity, BaseRowset rowset)
        {
            if (FindTableViewRowset(diagEntity) == null)
            {
                _diagEntities.Add(new TableViewRowsetMap(diagEntity, rowset));
            }
        }

        /// <summary>
        /// Adds the field mapping to the table's map. When the table has not been registered,
        /// nothing happens.
        /// </summary>
        internal void SetTableRowsetField(Table entity, C1.Data.SchemaObjects.Field field, BaseField rowsetField)
        {
            foreach (TableRowsetMap tableRowsetMap in _entities)
            {
                if (tableRowsetMap.GetRowsetIfTable(entity) != null)
                {
                    tableRowsetMap.AddFieldMap(field, rowsetField);
                    return;
                }
            }
        }
        internal void SetViewRowsetField(TableView diagEntity, C1.Data.SchemaObjects.Field field, BaseField rowsetField)
        {
            foreach (TableViewRowsetMap tableViewRowsetMap in _diagEntities)
            {
                if (tableViewRowsetMap.GetRowsetIfView(diagEntity) != null)
                {
                    tableViewRowsetMap.AddFieldMap(field, rowsetField);
                    return;
                }
            }
        }

        /// <summary>
        /// A relation that is already mapped keeps its first DataRelation and its inversion flag.
        /// </summary>
        internal void AddRelationMap(C1.Data.SchemaObjects.Relation relation, DataRelation dataRelation, bool inverted)
        {
            bool inverse;
            if (FindDataRelation(relation, out inverse) == null)
            {
                _relations.Add(new RelationMap(relation, dataRelation, inverted));
            }
        }

        /// <summary>
        /// Sets the plan on the view's map. For an unregistered view, nothing happens.
        /// </summary>
        internal void SetViewInfo(TableView diagEntity, CompositeViewPlan viewInfo)
        {
            foreach (TableViewRowsetMap tableViewRowsetMap in _diagEntities)
            {
                if (tableViewRowsetMap.GetRowsetIfView(diagEntity) != null)
                {
                    tableViewRowsetMap.SetViewInfo(viewInfo);
                    return;
                }
            }
        }
        #endregion

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Diagram OwnerDiagram 
        { 
            get { return _diagram;}
        }
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public C1DataSet DataSet
        {
            get
            {
                return _dataSet;
            }
            // Assigning a data set also updates the RowsetSession's reference, takes that data
            // set's schema definition and registers this session as its DiagramSession. Assigning
            // null only clears the references held here.
            set
            {
                _dataSet = value;
                if (_session != null)
                {
                    _session._dataSet = _dataSet;
                }
                if (_dataSet != null)
                {
                    _schemaDef = _dataSet.SchemaDefComp;
                    _dataSet.DiagramSession = this;
                }
            }
        }
        internal Schema Schema { get { return _diagram.Schema; } }
        internal C1SchemaDef SchemaDef 
        { 
            get { return _schemaDef;}
            set { _schemaDef = value;} 
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public RowsetSession RowsetSession
        {
            get
            {
                return _session;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DataSet ExposedDataSet
        {
            get
            {
                return _exposedDataSet;
            }
            // Unlike SetDataSets, this setter does not update the RowsetSession.
            set
            {
                _exposedDataSet = value;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DataSet InternalDataSet
        {
            get
            {
                return _internalDataSet;
            }
            set
            {
                _internalDataSet = value;
            }
        }

        internal int TableRowsetCount { get { return _entities.Count; } }
        internal int TableViewRowsetCount { get { return _diagEntities.Count; } }
        internal bool HasLoaded
        {
            // True after a Fetch has completed without throwing.
            get { return _sessionOkForNextMove; }
        }
        internal bool HasDataSet
        {
            get
            {
                return (_dataSet != null);
            }
        }
        internal bool IsDetached
        {
            get
            {
                return (_dataSet == null);
            }
        }
        internal bool IsRemote
        {
            get
            {
                // True when detached, or when the data set is a two-tier client. Fetch and
                // SubmitChanges use the data set's remote service only when this is false.
                return (_dataSet == null || _dataSet.IsTwoTierClient);
            }
        }
        internal IC1DataCache DataCache
        {
            get
            {
                // Both cache properties return null while the session is detached.
                if (_dataSet == null) return null;
                return _dataSet.Cache;
            }
        }
        internal IC1DataChangesCache ChangesCache
        {
            get
            {
                if (_dataSet == null) return null;
                return _dataSet.ChangesCache;
            }
        }

    }
}

namespace App.Data
{
    /// <summary>
    /// Shared field lookup for table and view maps. The list holds FieldRowsetMap entries, matched
    /// by schema field reference, and the first entry for a field wins.
    /// </summary>
    internal abstract class FieldRowsetMapBase
    {
        internal BaseField FindRowsetField(C1.Data.SchemaObjects.Field field)
        {
            foreach (FieldRowsetMap fieldRowsetMap in fieldMaps)
            {
                BaseField rowsetField = fieldRowsetMap.GetRowsetFieldIfMatch(field);
                if (rowsetField != null) return rowsetField;
            }
            return null;
        }
        internal void AddFieldMap(C1.Data.SchemaObjects.Field field, BaseField rowsetField)
        {
            // A field that is already mapped keeps its first rowset field.
            if (FindRowsetField(field) == null)
            {
                fieldMaps.Add(new FieldRowsetMap(field, rowsetField));
            }
        }

        protected ArrayList fieldMaps = new ArrayList();

        protected FieldRowsetMapBase() {}
    }

    /// <summary>
    /// Pairs one schema field with the rowset field that represents it.
    /// </summary>
    internal class FieldRowsetMap
    {
        protected C1.Data.SchemaObjects.Field field;
        protected BaseField rowsetField;

        internal FieldRowsetMap(C1.Data.SchemaObjects.Field field, BaseField rowsetField)
        {
            this.field = field;
            this.rowsetField = rowsetField;
        }
        internal BaseField GetRowsetFieldIfMatch(C1.Data.SchemaObjects.Field field)
        {
            // The comparison is by reference, so only the exact schema field object matches.
            if (this.field != field) return null;
            return rowsetField;
        }

    }

    /// <summary>
    /// Pairs a schema table with its rowset and that table's field mappings.
    /// </summary>
    internal class TableRowsetMap : FieldRowsetMapBase
    {
        protected Table sourceTable;

        protected BaseRowset rowset;
        internal TableRowsetMap(Table entity, BaseRowset rowset)
        {
            sourceTable = entity;
            this.rowset = rowset;
        }

        internal BaseRowset GetRowsetIfTable(Table entity)
        {
            if (sourceTable != entity) return null;
            return rowset;
        }

        internal Table SourceTable { get { return sourceTable; } }
        internal BaseRowset Rowset { get { return rowset; } }
    }
    /// <summary>
    /// Pairs a view with its rowset, its field mappings and an optional composite plan, which stays
    /// null until SetViewInfo is called.
    /// </summary>
    internal class TableViewRowsetMap : FieldRowsetMapBase
    {
        protected TableView sourceView;
        protected BaseRowset rowset;
        protected CompositeViewPlan viewInfo;

        internal TableViewRowsetMap(TableView diagEntity, BaseRowset rowset)
        {
            sourceView = diagEntity;
            this.rowset = rowset;
        }

        internal BaseRowset GetRowsetIfView(TableView diagEntity)
        {
            if (sourceView != diagEntity) return null;
            return rowset;
        }

        internal CompositeViewPlan GetViewInfoIfView(TableView diagEntity)
        {
            if (sourceView != diagEntity) return null;
            return viewInfo;
        }

        internal void SetViewInfo(CompositeViewPlan viewInfo)
        {
            this.viewInfo = viewInfo;
        }

        internal TableView SourceView { get { return sourceView; } }
        internal BaseRowset Rowset { get { return rowset; } }
    }


    /// <summary>
    /// Pairs a schema relation with its DataRelation and a flag telling whether the DataRelation
    /// runs in the opposite direction.
    /// </summary>
    internal class RelationMap
    {
        protected C1.Data.SchemaObjects.Relation relation;
        protected DataRelation dataRelation;
        protected bool inverse;

        internal RelationMap(C1.Data.SchemaObjects.Relation relationship, DataRelation dataRelation, bool inverse)
        {
            relation = relationship;
            this.dataRelation = dataRelation;
            this.inverse = inverse;
        }
        internal DataRelation GetDataRelationIfMatch(C1.Data.SchemaObjects.Relation relation, out bool inverse)
        {
            // The match is by relation reference. A miss returns null with inverse false.
            if (this.relation == relation)
            {
                inverse = this.inverse;
                return dataRelation;
            }
            inverse = false;
            return null;
        }


    }
}
