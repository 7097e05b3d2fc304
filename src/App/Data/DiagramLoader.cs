/*
 * Builds the in-memory rowset structure for a diagram and then fills it with data. The constructor
 * collects the diagram's schema tables and relations. LoadAll creates one storage rowset per
 * simple table and dataset relations for simple relations, then view rowsets, then composite join
 * plans, then relation resolvers between views, all registered in the shared session. Each step
 * finds what earlier steps registered, so the order matters. FetchViews builds a fetcher per view,
 * opens the needed connections, fills each rowset, and can read from and write to a shared data
 * cache under a lock, merging cached data and pending changes afterwards. ViewJoinNode and
 * CompositeViewPlan hold a composite view's ordered join tree.
 */
namespace App.Data {
    using System;
    using System.Collections;
    using System.Data;
    using System.Threading;
    using C1.Data.SchemaObjects;
    using C1.Data.Internal;
    using System.Collections.Specialized;


    /// <summary>
    /// Serves one session; the table and relation lists are filled once in the constructor and
    /// reused by every later LoadTables call.
    /// </summary>
    internal class DiagramLoader {
        /// <summary>
        /// Session that owns the diagram and the lookup maps (table rowsets, view rowsets, fields,
        /// relation maps and view plans) that this class fills and reads.
        /// </summary>
        private DiagramSession _diagramSession;
        /// <summary>
        /// Schema tables and relations gathered from the owner diagram at construction; later
        /// changes to the diagram are not reflected here.
        /// </summary>
        private ArrayList _tables = new ArrayList();
        private ArrayList _relations = new ArrayList();

        internal DiagramLoader(DiagramSession session) {
            _diagramSession = session;
            // Collection runs once here, so a loader sees the diagram's tables and relations as
            // they were when it was created.
            _diagramSession.OwnerDiagram.CollectTablesAndRelations(_tables, _relations);
        }

        /// <summary>
        /// Order is required: view rowsets look up the table rowsets made by LoadTables, composite
        /// plans need those rowsets and the relation maps, and view relations need the view rowsets
        /// and plans from both earlier loops. Every simple view is bound before any composite view,
        /// and all of them before any view relation.
        /// </summary>
        internal void LoadAll() {
            LoadTables(true);
            Diagram diagram = _diagramSession.OwnerDiagram;
            foreach (TableView t in diagram.TableViews)
                BindTableView(t);
            foreach (TableView t in diagram.TableViews)
                BindCompositeView(t);
            foreach (ViewRelation r in diagram.ViewRelations)
                BindViewRelation(r);
        }

        /// <summary>
        /// Creates the storage rowset of each simple table first, because BindDataRelation looks
        /// those rowsets up; wantConstraints is passed on as the applyConstraints flag of each
        /// relation.
        /// </summary>
        internal void LoadTables(bool wantConstraints) {
            foreach (Table table in _tables)
                BindContainerForTable(table);

            // Two passes over the relations. Non-overridable relations are bound in pass 0 so that
            // an overridable relation on the same columns, bound in pass 1, finds the existing
            // dataset relation and copies its rules instead of creating its own.
            for (int i = 0; i < 2; i++)
                foreach (Relation r in _relations) {
                    SimpleRelation sr = r as SimpleRelation;
                    // With i = 0 the test reduces to !Overridable, and with i = 1 it reduces to
                    // Overridable, so each simple relation is bound exactly once; relations that
                    // are not SimpleRelation are skipped.
                    if (sr != null && (!sr.Overridable || i != 0) && (sr.Overridable || i != 1))
                        BindDataRelation(sr, wantConstraints);
                }
        }

        /// <summary>
        /// Fills view rowsets from their sources. A null viewsToLoad means every view of the
        /// diagram. A non-null fetchInfo restricts the fetch to the view with that name and skips
        /// the reader events, the filter check and the diagram filter. connectionCollection can
        /// replace a schema connection with one of the same name.
        /// </summary>
        internal void FetchViews(FilterConditions filters, VirtualFetchInfo fetchInfo, IList viewsToLoad, ConnectionCollection connectionCollection) {
            Diagram diagram = _diagramSession.OwnerDiagram;

            if (viewsToLoad == null)
                viewsToLoad = diagram.TableViews;

            ListDictionary memResidentViewList = null;
            ArrayList tableViewNames = null;
            // When a data cache exists, its monitor is held across the whole fetch. The flag tells
            // the outer finally block whether the cache state must be unlocked and the monitor
            // released.
            bool mustUnlockState = _diagramSession.DataCache != null;
            if (mustUnlockState)
                Monitor.Enter(_diagramSession.DataCache);
            try {
                CachedDataSet ds;
                bool isPK;
                if (mustUnlockState) {
                    // The cache is only consulted when this session's dataset is registered in it;
                    // otherwise the lock is dropped at once in the else branch.
                    if (_diagramSession.DataCache.IsCached(_diagramSession.DataSet)) {
                        // Paired with UnLockState in the outer finally block; the hash of the
                        // diagram name identifies the state to load.
                        _diagramSession.DataCache.LoadStateAndLock(diagram.Name.GetHashCode());
                        // Caching requires each table of the diagram to have at least one primary
                        // key field; this is checked before any data is read, and the first table
                        // without one throws.
                        foreach (Table cachedTable in _tables) {
                            isPK = false;
                            foreach (Field f in cachedTable.Fields)
                                if (f.PrimaryKey) {
                                    isPK = true;
                                    break;
                                }
                            if (!isPK)
                                throw new SchemaException(MessageStrings.CachedTablesNeedPrimaryKeys, cachedTable.Name, cachedTable.GetType());
                        }

                        // Maps each view to the dataset found for it in the cache; these views are
                        // skipped by both fetch passes and merged into the real dataset at the
                        // end.
                        memResidentViewList = new ListDictionary();
                        // One stamp is taken per fetch and shared by every GetData call below.
                        int stamp = _diagramSession.DataCache.GetUniqueStamp();
                        foreach (TableView view in viewsToLoad) {
                            // Every view in the list must be Static once caching is active, even
                            // views that end up being fetched. Memory-resident views are not
                            // looked up in the cache, and a null result leaves the view to the
                            // normal fetch.
                            if (view.DataAccessMode != DataAccessModeEnum.Static)
                                throw new SchemaException(MessageStrings.CachedViewsMustBeStatic, view.Name, view.GetType());
                            if (IsEntityInMemory(view))
                                continue;
                            ds = _diagramSession.DataCache.GetData(diagram.Name, filters, view.Name, stamp);
                            if (ds != null) {
                                memResidentViewList.Add(view, ds);
                            }
                        }
                    }
                    else {
                        // Dataset not cached: the monitor is released early and the flag is
                        // cleared, so the finally block does not release it again and no cache
                        // write or merge happens later.
                        mustUnlockState = false;
                        Monitor.Exit(_diagramSession.DataCache);
                    }
                }

                SimpleTable table;
                SimpleTableRowset container;
                Connection connection, connectionRef;
                RowsetFetcher queryContext;
                CompositeTable compTable;
                ComplexRowset compLayer;
                CompositeReader compTableQueryCtx;
                CompositeViewPlan plan;
                ComplexSegmentReader handle;
                Connection connOfViewsInLevel;
                int startIndex, serie, i;
                ViewJoinNode handlei;
                Connection connFromLevel;
                DbTable dbTable;
                Connection externConn;
                LinkRelation masterLink;
                IDataReader dataReader;

                // Maps each rowset to its fetcher. ListDictionary enumerates in insertion order,
                // so simple views are filled before composite views. Add throws if the same view
                // appears twice in the list.
                ListDictionary mapTableView2Container = new ListDictionary();
                // Distinct connections needed by all fetchers. Each is opened once even when
                // several views share it.
                ArrayList openedConnections = new ArrayList();
                foreach (TableView view in viewsToLoad) {
                    // With no fetchInfo every view passes; otherwise only the view whose name
                    // equals fetchInfo.TableViewName.
                    if (fetchInfo == null || fetchInfo.TableViewName == view.Name) {
                        table = view.Table as SimpleTable;
                        if (table != null) {
                            // Views already served from the cache get no fetcher.
                            if (memResidentViewList == null || !memResidentViewList.Contains(view)) {
                                container = _diagramSession.FindTableViewRowset(view) as SimpleTableRowset;
                                // A memory-resident view must be read-only together with the
                                // rowsets it links to. If it already holds rows it is not fetched
                                // again; an empty one is fetched like any other view.
                                if (IsEntityInMemory(view)) {
                                    EnsureReadOnly(container);
                                    if (container.Rows.Count != 0)
                                        continue;
                                }
                                // get connection of the container
                                connection = null;
                                // Only DbTable carries a connection; for other simple tables the
                                // fetcher gets a null connection and none is opened.
                                if (table is DbTable)
                                    connection = ((DbTable)table).Connection;
                                // get reference connection
                                if (connection != null) {
                                    // A connection of the same name in the external collection
                                    // replaces the schema's own; if no such name is found, the
                                    // schema connection is kept.
                                    if (connectionCollection != null) {
                                        connectionRef = connectionCollection[connection.Name];
                                        if (connectionRef != null)
                                            connection = connectionRef;
                                    }
                                    if (!openedConnections.Contains(connection))
                                        openedConnections.Add(connection);
                                }

                                queryContext = new ParentTableReader(_diagramSession, view, container, connection, container.Storage3);
                                mapTableView2Container.Add(container, queryContext);
                                // View names are only recorded when a cache exists; they become
                                // the key of the cache entry written after the fetch.
                                if (_diagramSession.DataCache != null) {
                                    if (tableViewNames == null)
                                        tableViewNames = new ArrayList();
                                    tableViewNames.Add(view.Name);
                                }
                            }
                        }
                    }
                }

                StringCollection masterLabels = null;
                // Second pass, for composite views. It runs after the simple views so that their
                // fetchers come first in the map.
                foreach (TableView view in viewsToLoad) {
                    if (fetchInfo == null || fetchInfo.TableViewName == view.Name) {
                        compTable = view.Table as CompositeTable;
                        if (compTable != null) {
                            if (memResidentViewList == null || !memResidentViewList.Contains(view)) {
                                compLayer = _diagramSession.FindTableViewRowset(view) as ComplexRowset;
                                if (IsEntityInMemory(view)) {
                                    EnsureReadOnly(compLayer);
                                    if (compLayer.Rows.Count != 0)
                                        continue;
                                }

                                // The plan nodes, built by BindCompositeView in
                                // parent-before-child order, are grouped into segments.
                                // Consecutive nodes that share one non-null connection form one
                                // segment read by one ComplexSegmentReader.
                                compTableQueryCtx = new CompositeReader(_diagramSession, view, compLayer);
                                plan = _diagramSession.FindViewInfo(view);
                                // Tracks the current segment: its reader, its connection and its
                                // index. serie counts the segments created so far.
                                connOfViewsInLevel = null;
                                handle = null;
                                startIndex = 0;
                                serie = 0;
                                for (i = 0; i < plan.NodeCount; i++) {
                                    handlei = plan.NodeAt(i);
                                    connFromLevel = null;
                                    dbTable = handlei.tableView.Table as DbTable;
                                    if (dbTable != null)
                                        connFromLevel = dbTable.Connection;
                                    if (connFromLevel != null) {
                                        if (connectionCollection != null) {
                                            externConn = connectionCollection[connFromLevel.Name];
                                            if (externConn != null) {
                                                connFromLevel = externConn;
                                            }
                                        }
                                        if (!openedConnections.Contains(connFromLevel))
                                            openedConnections.Add(connFromLevel);
                                    }
                                    // A new segment starts at the first node, at any node without
                                    // a connection, or when the connection changes. Example: node
                                    // connections A, A, B give segments 0, 0, 1; A, null, A give
                                    // 0, 1, 2.
                                    if (handle == null || connFromLevel == null || connFromLevel != connOfViewsInLevel) {
                                        startIndex = serie++;
                                        // A second segment means more than one connection or
                                        // connection-less part, which the composite table must
                                        // explicitly allow.
                                        if (startIndex > 0 && !compTable.AllowMultipleConnections)
                                            throw new SchemaException(MessageStrings.CompositeMultipleConnectionsDisallowed,
                                                                      compTable.Name,
                                                                      typeof(CompositeTable)
                                                                      );

                                        // A view with a nonzero CachedSegmentSize must be read as
                                        // a single segment that has a real connection.
                                        if (startIndex > 0 || connFromLevel == null) {
                                            if (view.CachedSegmentSize != 0)
                                                throw new SchemaException(MessageStrings.VirtualCompositeSingleConnection,
                                                                          compTable.Name,
                                                                          typeof(CompositeTable)
                                                                          );
                                        }

                                        handle = new ComplexSegmentReader(compTableQueryCtx, startIndex, connFromLevel);
                                        compTableQueryCtx.AddSegment(handle);
                                        // Stores the segment index on the node so that later nodes
                                        // can check that their parent is in the same segment.
                                        handlei.order = startIndex;
                                        connOfViewsInLevel = connFromLevel;
                                    }
                                    else {
                                        handlei.order = startIndex;
                                        // A node joining the current segment must have its parent
                                        // in that segment. Example: connections A, B, A, where the
                                        // third node's parent is the first node: the third node is
                                        // placed in a new segment 2 by the branch above, not here.
                                        // This check fails only when the previous node shares the
                                        // connection but the parent is in an earlier segment.
                                        if (handlei.parentNode.order != startIndex)
                                            throw new SchemaException(MessageStrings.MultiConnectionJoinsRestricted,
                                                                      handlei.tableView.Name,
                                                                      typeof(TableView)
                                                                      );
                                    }

                                    // The runtime type of the node's fetch spec decides how it
                                    // joins the segment: a LinkRelation as a child relation, and
                                    // anything else is cast to ChildRelation2 as a subset
                                    // relation. The root has no parent view, so null is passed for
                                    // it.
                                    if (handlei.fetchSpec is LinkRelation) {
                                        handle.AddChildRelation(handlei.tableView,
                                                              handlei.parentRelation,
                                                              handlei.parentNode == null ? null : handlei.parentNode.tableView,
                                                              (LinkRelation)handlei.fetchSpec);
                                    }
                                    else {
                                        handle.AddSubsetRelation(handlei.tableView,
                                                              handlei.parentRelation,
                                                              handlei.parentNode == null ? null : handlei.parentNode.tableView,
                                                              (ChildRelation2)handlei.fetchSpec);
                                    }
                                }             // for each handle

                                // The fetcher is registered only after every node has been
                                // assigned to a segment.
                                mapTableView2Container.Add(compLayer, compTableQueryCtx);

                                if (_diagramSession.DataCache != null) {
                                    // The master relation's label is collected for the cache entry
                                    // info, but only when its IsMaster flag is set.
                                    masterLink = compLayer.ComplexEntity.GetMasterRelation();
                                    if (masterLink != null && masterLink.IsMaster) {
                                        if (masterLabels == null)
                                            masterLabels = new StringCollection();
                                        masterLabels.Add(masterLink.Label);
                                    }
                                    if (tableViewNames == null)
                                        tableViewNames = new ArrayList();
                                    tableViewNames.Add(view.Name);
                                }
                            }
                        }
                    }
                }

                // Only connections whose Open succeeded are added, so the finally block closes
                // exactly those. If the third Open throws, the first two are still closed.
                ArrayList closableConnections = new ArrayList();
                Exception ex = null;
                try {
                    try {
                        // open the connections
                        foreach (Connection c in openedConnections) {
                            c.Open();
                            closableConnections.Add(c);
                        }

                        dataReader = null;
                        // The before and after reader events fire only for a full fetch.
                        // dataReader is passed by ref so a handler can set it, and the result is
                        // handed to the after event.
                        if (fetchInfo == null)
                            _diagramSession.SchemaDef.RaiseBeforeExecuteReader(_diagramSession, _diagramSession.OwnerDiagram.Name, null, filters, DataSetEventStatusEnum.Continue, null, "", ref dataReader);

                        try {
                            IDictionaryEnumerator et = mapTableView2Container.GetEnumerator();
                            // Fills each rowset in map order, which puts simple views before
                            // composite views.
                            while (et.MoveNext())
                                this.FillDataContainer((BaseRowset)et.Key, (RowsetFetcher)et.Value, filters, fetchInfo);
                        }
                        finally {
                            if (fetchInfo == null)
                                _diagramSession.SchemaDef.RaiseAfterExecuteReader(_diagramSession, _diagramSession.OwnerDiagram.Name, null, filters, DataSetEventStatusEnum.Continue, null, "", dataReader);
                        }
                    }
                    catch (Exception exFetch) {
                        // The fetch error is kept instead of thrown, so every connection gets
                        // closed first. If the fetch itself did not fail, the first close error is
                        // reported instead. A provider error reaches the caller as DbAccessException.
                        ex = exFetch is C1DataException ? exFetch : new DbAccessException(exFetch.Message, exFetch);
                    }
                }
                finally {
                    // Every opened connection gets a Close attempt, even after a failed fetch or a
                    // failed close.
                    foreach (Connection c in closableConnections) {
                        try {
                            c.Close();
                        }
                        catch (Exception exClose) {
                            if (ex == null)
                                ex = exClose;
                        }
                    }
                    if (ex != null)
                        throw ex;
                }

                // After a full fetch, each non-custom filter aimed at a view that is not memory
                // resident must have been resolved and bound by some fetcher, unless its view came
                // from the cache; otherwise ArgumentException. Rows are already loaded when this
                // check throws.
                if (fetchInfo == null) {
                    foreach (FilterCondition filter in filters) {
                        if (!filter.IsCustom && filter.TableView != null && !IsEntityInMemory(filter.TableView)) {
                            if (!filter.isResolved || !filter.isBound) {
                                if (memResidentViewList == null || !memResidentViewList.Contains(filter.TableView))
                                    throw new ArgumentException(MessageStrings.FilterConditionsNotApplicable);
                            }
                        }
                    }
                }

                // cache the datasets
                if (mustUnlockState && tableViewNames != null) {
                    // Written only while the cache lock is held and at least one view was fetched.
                    // The entry holds the exposed and internal datasets plus the master labels,
                    // keyed by diagram name, filters and the fetched view names, and the state is
                    // saved before unlocking.
                    ds = new CachedDataSet(new SerializableDataSet(_diagramSession.ExposedDataSet, _diagramSession.InternalDataSet), new CachedDataSetInfo(masterLabels));
                    _diagramSession.DataCache.Add(diagram.Name, filters, (string[])tableViewNames.ToArray(typeof(string)), ds);
                    _diagramSession.DataCache.SaveState();
                }
            }
            finally {
                // Releases the cache state and the monitor taken at the start, whether the fetch
                // succeeded or threw.
                if (mustUnlockState) {
                    _diagramSession.DataCache.UnLockState();
                    Monitor.Exit(_diagramSession.DataCache);
                }
            }

            // merge the memory resident entities and pending changes into the real dataset
            if (mustUnlockState) {
                DataSetChanges ch = _diagramSession.ChangesCache.GetChanges(_diagramSession.DataSet);
                DataSetMerger dsUpdateConfig = null;
                if (memResidentViewList != null || ch != null)
                    dsUpdateConfig = new DataSetMerger(_diagramSession);
                if (memResidentViewList != null)
                    dsUpdateConfig.MergeChanges(memResidentViewList, ch);
                if (ch != null)
                    dsUpdateConfig.ApplyChanges(ch);
            }

        }   // of FetchViews

        /// <summary>
        /// Creates the storage rowset of one simple table and registers it and each of its fields
        /// in the session; other table kinds are ignored. The reader objects here only serve to
        /// produce the ordered field list. Key fields become the primary key, and the rowset is
        /// attached to the exposed dataset.
        /// </summary>
        private void BindContainerForTable(Table t) {
            SimpleTable table = t as SimpleTable;
            if (table == null)
                return;
            // create container for table
            SimpleRowset dbTable = new SimpleRowset(table.Name, table);
            _diagramSession.AddTableRowset(table, dbTable);
            SimpleTableReader rowset = new SimpleTableReader(_diagramSession, null, table, dbTable, null);
            DataReader layerK = new DataReader(rowset, null, null, null, 0, 0);
            // Orders the table's fields before they are read; storage fields are created in that
            // order.
            layerK.RecursiveOrderFieldsToCache(table);
            System.Collections.ArrayList keys = new System.Collections.ArrayList();
            // The fields of the first update-mode container decide which storage fields exist.
            // Each one is registered under the table that owns the entity field.
            foreach (ReaderField item in ((TableReaderNode)layerK.UpdateModeContainers[0]).Fields) {
                StorageField r = (StorageField)dbTable.CreateField(item.EntityField);
                _diagramSession.SetTableRowsetField(item.EntityField.Table, item.EntityField, r);

                if (item.EntityField.PrimaryKey)
                    keys.Add(r);
            }

            // A table without key fields gets no primary key; FetchViews rejects such tables only
            // when a data cache is in use.
            if (keys.Count > 0)
                dbTable.SetPrimaryKey((StorageField[])keys.ToArray(typeof(StorageField)));

            dbTable.Attach(_diagramSession.RowsetSession, _diagramSession.ExposedDataSet);
        }


        /// <summary>
        /// Builds a signature of a column set that does not depend on column order: each column
        /// becomes "Table.Column", and the items are sorted and joined with no separator. Example:
        /// Orders.CustId and Customers.Id give "Customers.IdOrders.CustId" in either input order.
        /// An empty array gives an empty string.
        /// </summary>
        private string GetDataColumnsAsString(DataColumn[] f) {
            ArrayList s = new ArrayList();
            for (int i = 0; i < f.Length; i++) {
                DataColumn col = f[i];
                s.Add(col.Table.TableName + "." + col.ColumnName);
            }
            s.Sort();

            string ret = "";
            for (int i = 0; i < s.Count; i++)
                ret += s[i];
            return ret;
        }


        /// <summary>
        /// Turns one simple schema relation into a dataset relation between the two table rowsets,
        /// or reuses an existing one over the same columns, then records the mapping and links the
        /// rowsets. The rowsets must already exist, which LoadTables ensures.
        /// </summary>
        private void BindDataRelation(SimpleRelation r, bool applyConstraints) {
            if (!(r.Parent is SimpleTable) || !(r.Child is SimpleTable))
                throw new SchemaException(MessageStrings.InvalidRelationParentChild + r.Name, r.Name, typeof(SimpleRelation));

            SimpleRowset parentCont = _diagramSession.FindTableRowset((SimpleTable)r.Parent) as SimpleRowset;
            SimpleRowset childCont = _diagramSession.FindTableRowset((SimpleTable)r.Child) as SimpleRowset;

            // A relation without join conditions is ignored in an express schema and is an error
            // otherwise.
            if (r.Joins.Count == 0) {
                if (r.Schema.IsExpress)
                    return;

                throw new SchemaException(MessageStrings.NoJoinConditionInRelation + r.Name, r.Name, typeof(SimpleRelation));
            }

            // define parent and child columns
            DataColumn[] pcols = new DataColumn[r.Joins.Count];
            DataColumn[] ccols = new DataColumn[r.Joins.Count];
            for (int i = 0; i < r.Joins.Count; i++) {
                JoinCondition join = r.Joins[i];
                StorageField parentField = _diagramSession.FindTableRowsetField((SimpleTable)join.ParentField.Table, join.ParentField) as StorageField;
                StorageField childField = _diagramSession.FindTableRowsetField((SimpleTable)join.ChildField.Table, join.ChildField) as StorageField;
                pcols[i] = parentCont.Storage2.Columns[parentField.StorageOrdinal];
                ccols[i] = childCont.Storage2.Columns[childField.StorageOrdinal];
            }

            // For many-to-one, the columns are swapped so the dataset relation's parent is the
            // schema child. Example: schema relation Order to Customer, many-to-one: Customer's
            // columns become the parent columns.
            if (r.Cardinality == RelationCardinalityEnum.ManyToOne) {
                DataColumn[] a = ccols;
                ccols = pcols;
                pcols = a;
            }

            // search relations - can not use different cardinality for the same columns
            SchemaRelationLink rel = null;
            bool isReverse = false;
            string pdstr = GetDataColumnsAsString(pcols);
            string cdstr = GetDataColumnsAsString(ccols);
            foreach (SchemaRelationLink item in _diagramSession.ExposedDataSet.Relations) {
                string ipdstr = GetDataColumnsAsString(item.ParentColumns);
                string icdstr = GetDataColumnsAsString(item.ChildColumns);

                if (pdstr == ipdstr && cdstr == icdstr) {
                    rel = item;
                    break;
                }

                if (pdstr == icdstr && cdstr == ipdstr) {
                    isReverse = true;
                    rel = item;
                    break;
                }
            }

            if (rel != null) {
                // check consistancy between relations
                SimpleRelation realrel = rel.SchemaRelation;
                if (isReverse)
                    throw new SchemaException(MessageStrings.ConflictingCardinality + r.Name + ", " + realrel.Name, "",
                        typeof(SimpleRelation));
                // An overridable relation takes all four rule settings from the existing one. A
                // non-overridable relation must match each setting exactly, checked in order, and
                // the first difference throws.
                if (r.Overridable) {
                    r.EnforceConstraints = realrel.EnforceConstraints;
                    r.DeleteCascadeRule = realrel.DeleteCascadeRule;
                    r.UpdateCascadeRule = realrel.UpdateCascadeRule;
                    r.UpdateCascadeServer = realrel.UpdateCascadeServer;
                }
                else// not overridable, then reject if theyre diff
                {
                    if (r.EnforceConstraints != realrel.EnforceConstraints)
                        throw new SchemaException(MessageStrings.ConflictingEnforceConstraints + r.Name + ", " + realrel.Name, "",
                            typeof(SimpleRelation));
                    if (r.DeleteCascadeRule != realrel.DeleteCascadeRule)
                        throw new SchemaException(MessageStrings.ConflictingDeleteCascadeRule + r.Name + ", " + realrel.Name, "",
                            typeof(SimpleRelation));
                    if (r.UpdateCascadeRule != realrel.UpdateCascadeRule)
                        throw new SchemaException(MessageStrings.ConflictingUpdateCascadeRule + r.Name + ", " + realrel.Name, "",
                            typeof(SimpleRelation));
                    if (r.UpdateCascadeServer != realrel.UpdateCascadeServer)
                        throw new SchemaException(MessageStrings.ConflictingUpdateCascadeServer + r.Name + ", " + realrel.Name, "",
                            typeof(SimpleRelation));
                }
            }
            else {
                isReverse = false;

                // When constraints are not wanted, the relation is still created with enforcement
                // but with both rules set to None. Otherwise the relation's own EnforceConstraints
                // decides.
                bool enforceConstr = r.EnforceConstraints || !applyConstraints;

                rel = new SchemaRelationLink(r, r.Name, pcols, ccols, enforceConstr);
                _diagramSession.ExposedDataSet.Relations.Add(rel);
                if (enforceConstr) {
                    ForeignKeyConstraint cConstraint = rel.ChildKeyConstraint;
                    if (!applyConstraints) {
                        cConstraint.UpdateRule = System.Data.Rule.None;
                        cConstraint.DeleteRule = System.Data.Rule.None;
                    }
                    else {
                        // configure the FK
                        switch (r.UpdateCascadeRule) {
                            case ReferentialIntegrityRuleEnum.Cascade:
                                cConstraint.UpdateRule = System.Data.Rule.Cascade;
                                break;
                            case ReferentialIntegrityRuleEnum.None:
                                cConstraint.UpdateRule = System.Data.Rule.None;
                                break;
                            case ReferentialIntegrityRuleEnum.SetDefault:
                                cConstraint.UpdateRule = System.Data.Rule.SetDefault;
                                break;
                            case ReferentialIntegrityRuleEnum.SetNull:
                                cConstraint.UpdateRule = System.Data.Rule.SetNull;
                                break;
                        }
                        switch (r.DeleteCascadeRule) {
                            case ReferentialIntegrityRuleEnum.Cascade:
                                cConstraint.DeleteRule = System.Data.Rule.Cascade;
                                break;
                            case ReferentialIntegrityRuleEnum.None:
                                cConstraint.DeleteRule = System.Data.Rule.None;
                                break;
                            case ReferentialIntegrityRuleEnum.SetDefault:
                                cConstraint.DeleteRule = System.Data.Rule.SetDefault;
                                break;
                            case ReferentialIntegrityRuleEnum.SetNull:
                                cConstraint.DeleteRule = System.Data.Rule.SetNull;
                                break;
                        }
                    }
                }
            }

            {
                // The inverse flag is set for many-to-one, whose dataset relation runs from the schema
                // child. It flips when the existing dataset relation was matched in
                // reverse. That case has already thrown above, so only a fresh or same-direction
                // match gets here.
                bool inverse = r.Cardinality == RelationCardinalityEnum.ManyToOne;
                if (isReverse)
                    inverse = !inverse;
                // Records the dataset relation and the direction flag so that FindDataRelation can
                // return them to BindViewRelation and BindCompositeView.
                _diagramSession.AddRelationMap(r, rel, inverse);

                // Both rowsets register the link before it is initialized.
                DataRelationLink dsetRel = new DataRelationLink(parentCont, childCont, r.Name, rel, inverse);
                parentCont.RegisterRelation(dsetRel);
                childCont.RegisterRelation(dsetRel);
                dsetRel.Initialize();
            }
        }

        /// <summary>
        /// Creates the rowset of a view over a simple table, on top of that table's rowset;
        /// composite views are left to BindCompositeView. A field bound to a table field proxies
        /// that table field's storage field, and other fields get their own definition. The rowset
        /// is attached to the internal dataset, while table rowsets belong to the exposed one.
        /// </summary>
        private void BindTableView(TableView t) {
            SimpleTable table = t.Table as SimpleTable;
            if (table == null)
                return;

            // get parent container for reference
            SimpleRowset parentContainer = _diagramSession.FindTableRowset(table) as SimpleRowset;

            // create container for entity
            SimpleTableRowset entCont = new SimpleTableRowset(parentContainer, t.Name, t);
            _diagramSession.AddTableViewRowset(t, entCont);

            BaseField field;
            StorageField vfield;
            foreach (TableViewField vf in t.Fields) {
                if (vf.TableField != null) {
                    // bind field of the entity
                    vfield = _diagramSession.FindTableRowsetField(table, vf.TableField) as StorageField;
                    field = entCont.CreateProxyField(vf, vfield);
                }
                else {
                    field = entCont.CreateFieldDefinition(vf);
                }
                _diagramSession.SetViewRowsetField(t, vf, field);
            }
            entCont.Attach(_diagramSession.RowsetSession, _diagramSession.InternalDataSet);
        }

        /// <summary>
        /// Links the rowsets of two views. An event-driven relation gets a resolver with no dataset
        /// relation and series -1 and then returns. Otherwise the resolver uses the mapped dataset
        /// relation, a direction flag and the connection ids of both sides. For composite
        /// relations, a second resolver also links the underlying rowsets.
        /// </summary>
        private void BindViewRelation(ViewRelation viewRelation) {
            TableView parent = viewRelation.Parent;
            TableView child = viewRelation.Child;

            BaseRowset parentContainer = _diagramSession.FindTableViewRowset(parent);
            BaseRowset childContainer = _diagramSession.FindTableViewRowset(child);

            RelationRowResolver dsetRel;
            if (viewRelation.GetRowsEvent) {
                dsetRel = new RelationRowResolver(parentContainer, childContainer, viewRelation.Name, null, -1, -1, false, true, viewRelation.OneWay);

                parentContainer.RegisterRelation(dsetRel);
                childContainer.RegisterRelation(dsetRel);

                dsetRel.Initialize();
                return;
            }

            // Past this point a schema relation and both end views are required.
            Relation schemaRel = viewRelation.Relation;

            if (schemaRel == null)
                throw new SchemaException(MessageStrings.InvalidViewRelation + viewRelation.Name, viewRelation.Name, typeof(ViewRelation));

            if (viewRelation.Parent == null || viewRelation.Child == null)
                throw new SchemaException(MessageStrings.InvalidRelationParentChild + viewRelation.Name, viewRelation.Name, typeof(ViewRelation));

            SimpleRelation simpleRel = schemaRel as SimpleRelation;
            CompositeRelation compRel = schemaRel as CompositeRelation;

            // A composite relation uses the dataset relation of its underlying simple relation.
            Relation relationToGet = compRel != null ? compRel.SimpleRelation : schemaRel;

            bool inverse;
            DataRelation relation = _diagramSession.FindDataRelation(relationToGet, out inverse);

            Table tableParent = parent.Table;
            Table tableChild = child.Table;

            // When the schema relation's parent table is the child view's table, the view relation
            // runs against the dataset relation and the direction flag is flipped. Example: the
            // mapped flag is false, the parent view is over Order, the child view is over
            // Customer, and the relation's parent is Customer, so inverse becomes true.
            bool thereIsReverseRelation = relationToGet.Parent == tableChild;

            if (thereIsReverseRelation)
                inverse = !inverse;

            // Connection ids tell the resolver which connection's rows each side comes from; -1
            // means none.
            int parentSerieId = -1, childSerieId = -1;
            if (simpleRel != null) {
                if (!(parentContainer is SimpleTableRowset) || !(childContainer is SimpleTableRowset))
                    throw new SchemaException(MessageStrings.InvalidRelationParentChild + viewRelation.Name, viewRelation.Name, typeof(ViewRelation));

                parentSerieId = ((SimpleTableRowset)parentContainer).Storage3.ConnectionId;
                childSerieId = ((SimpleTableRowset)childContainer).Storage3.ConnectionId;
            }
            else if (compRel != null) {
                // The composite relation's end views are swapped when the relation runs backwards.
                // A side with an end view reads the id from that view's node in the composite
                // plan, and a side without one must be a simple view rowset (the cast throws
                // otherwise).
                TableView tvParent = thereIsReverseRelation ? compRel.ChildTableView : compRel.ParentTableView;
                TableView tvChild = thereIsReverseRelation ? compRel.ParentTableView : compRel.ChildTableView;

                if (tvParent != null) {
                    CompositeViewPlan hParent = _diagramSession.FindViewInfo(parent);
                    ViewJoinNode rParent = hParent.FindNode(tvParent);
                    parentSerieId = rParent.fetchSpec.ConnectionId;
                }
                else {
                    parentSerieId = ((SimpleTableRowset)parentContainer).Storage3.ConnectionId;
                }

                if (tvChild != null) {
                    CompositeViewPlan hChild = _diagramSession.FindViewInfo(child);
                    ViewJoinNode rChild = hChild.FindNode(tvChild);
                    childSerieId = rChild.fetchSpec.ConnectionId;
                }
                else {
                    childSerieId = ((SimpleTableRowset)childContainer).Storage3.ConnectionId;
                }
            }

            // Normal resolver: it uses the dataset relation, both connection ids and the direction
            // flag, and neither the event nor the one-way option.
            dsetRel = new RelationRowResolver(parentContainer, childContainer, viewRelation.Name,
                relation, parentSerieId, childSerieId, inverse, false, false);
            parentContainer.RegisterRelation(dsetRel);
            childContainer.RegisterRelation(dsetRel);

            dsetRel.Initialize();

            // for composite relation, also relate the underlying rowsets
            if (compRel != null && !viewRelation.GetRowsEvent) {
                // The second resolver links the complex entity of a composite side, or the table
                // rowset of a simple side. A connection id is kept only for composite sides, and
                // nothing is added when neither side is composite.
                ComplexRowset cParentContainer = parentContainer as ComplexRowset;
                ComplexRowset cChildContainer = childContainer as ComplexRowset;

                BaseRowset parentC = (cParentContainer != null) ? cParentContainer.ComplexEntity : _diagramSession.FindTableRowset(tableParent);
                BaseRowset childC = (cChildContainer != null) ? cChildContainer.ComplexEntity : _diagramSession.FindTableRowset(tableChild);

                if (cParentContainer != null || cChildContainer != null) {
                    dsetRel = new RelationRowResolver(parentC, childC, compRel.Name, relation,
                        cParentContainer != null ? parentSerieId : -1,
                        cChildContainer != null ? childSerieId : -1,
                        inverse, false, false);

                    parentC.RegisterRelation(dsetRel);
                    childC.RegisterRelation(dsetRel);

                    dsetRel.Initialize();
                }
            }
        }

        /// <summary>
        /// Creates a composite view's rowset and join plan. It finds the single root of the
        /// composite's inner diagram and adds every inner view as a node below its parent through a
        /// link of the complex entity. It then binds the composite fields and the view fields, and
        /// attaches the rowset to the internal dataset.
        /// </summary>
        private void BindCompositeView(TableView t) {
            CompositeTable table = t.Table as CompositeTable;
            if (table == null)
                return;

            ComplexRowset parentContainer = new ComplexRowset(t.Name, t);
            _diagramSession.AddTableViewRowset(t, parentContainer);

            CompositeViewPlan handleCol = new CompositeViewPlan(t);
            _diagramSession.SetViewInfo(t, handleCol);

            Diagram cDiagram = table.CompositeTableDef;

            // A composite table without inner views is rejected.
            if (cDiagram.TableViews.Count == 0)
                throw new SchemaException(MessageStrings.NoTableViewsInComposite + table.Name, table.Name, typeof(CompositeTable));

            // ----------------- preprocessing -------------------
            // try to find the first relation
            TableView firstTableView = cDiagram.TableViews[0];
            // Walks up first parents to find a root. Reaching a view already visited stops the
            // loop, and a root that still has parents then means a loop.
            ArrayList visitedViews = new ArrayList();
            // Example: C's parent is B and B's parent is A, with A having no parent, so the root
            // is A. If A's parent were C, the walk visits C, B, A, stops on reaching C again, and
            // C still has parents, so the loop error is thrown.
            while (firstTableView.Parents.Count > 0) {
                visitedViews.Add(firstTableView);
                firstTableView = firstTableView.Parents[0].Parent;
                if (visitedViews.Contains(firstTableView))
                    break;
            }

            if (firstTableView.Parents.Count != 0)
                throw new SchemaException(MessageStrings.CompositeDiagramHasLoops + table.Name, table.Name, typeof(CompositeTable));

            // check if there are tablesviews with more that one parents (not accepted)
            foreach (TableView tv in cDiagram.TableViews) {
                // Every inner view may have at most one parent.
                if (tv.Parents.Count > 1)
                    throw new SchemaException(MessageStrings.CompositeTableMultipleParents + table.Name, table.Name, typeof(CompositeTable));
            }

            // ----------------- configuring the table views ------------------ //
            int _k = 0;
            // The root node has no parent node, relation or parent link. Link names are built from
            // a prefix, a counter and the view name; the counter rises with each node, so names
            // are unique within the composite.
            ViewJoinNode r = handleCol.AddNode();

            r.tableView = firstTableView;
            r.parentNode = null;
            SimpleRowset firstRowset = _diagramSession.FindTableRowset((SimpleTable)firstTableView.Table) as SimpleRowset;

            r.fetchSpec = parentContainer.ComplexEntity.CreateLink(firstRowset, null, firstTableView, null,
                MessageStrings.ComplexRefName + (_k++) + t.Name);
            r.parentRelation = null;

            // ----------- create the relation between table views ---------
            bool resolved = true;
            int relLevelType;
            // Many-to-one children (pass 0, dual key links) are attached repeatedly until none is
            // left, then one round of other children (pass 1, plain links) follows. The outer loop
            // repeats while that round attached anything. Example: root A, A-B many-to-one, B-C
            // one-to-many, C-D many-to-one gives the order A, B, C, D.
            while (resolved) {
                for (relLevelType = 0; relLevelType <= 1; relLevelType++) {
                    resolved = true;
                    while (resolved) {
                        resolved = false;
                        foreach (TableView tvView in cDiagram.TableViews) {
                            if (handleCol.FindNode(tvView) != null)
                                continue;

                            // Any view still unplaced must have exactly one parent. The root is
                            // skipped above, so a second view without a parent fails here.
                            if (tvView.Parents.Count != 1)
                                throw new SchemaException(MessageStrings.CompositeTableSingleParentRequired + table.Name, table.Name, typeof(CompositeTable));

                            ViewRelation viewRel = tvView.Parents[0];

                            if (viewRel == null || viewRel.Relation == null || !(viewRel.Relation is SimpleRelation))
                                throw new SchemaException(MessageStrings.InvalidCompositeViewRelation + tvView.Name, tvView.Name, typeof(TableView));

                            // Pass 0 takes only many-to-one view relations and pass 1 takes all
                            // others. A view is placed only once its parent's node exists, which
                            // keeps parents before children in the plan.
                            if ((relLevelType == 0) ==
                                (viewRel.Cardinality == RelationCardinalityEnum.ManyToOne)) {
                                TableView tParent = viewRel.Parent;
                                ViewJoinNode sourceRelCtx = handleCol.FindNode(tParent);
                                if (sourceRelCtx != null) {// parent info is resolved 
                                    ViewJoinNode relCtx = handleCol.AddNode();
                                    relCtx.tableView = tvView;
                                    relCtx.parentNode = sourceRelCtx;
                                    relCtx.parentRelation = viewRel;
                                    SimpleRowset entTableView = _diagramSession.FindTableRowset((SimpleTable)tvView.Table) as SimpleRowset;
                                    bool relParentToChild;
                                    DataRelation r3 = _diagramSession.FindDataRelation(viewRel.Relation, out relParentToChild);
                                    string relationName = MessageStrings.ComplexRefName + (_k++) + t.Name;
                                    if (relLevelType == 0) {
                                        relCtx.fetchSpec = parentContainer.ComplexEntity.CreateDualKeyLink(entTableView,
                                                                        sourceRelCtx.fetchSpec, tvView, r3,
                                                                        relationName);
                                    }
                                    else {
                                        relCtx.fetchSpec = parentContainer.ComplexEntity.CreateLink(entTableView,
                                                                        sourceRelCtx.fetchSpec, tvView, r3,
                                                                        relationName);
                                    }

                                    resolved = true;
                                }
                            }
                        }

                        // Pass 1 runs its round once. The outer loop checks whether that round
                        // placed anything.
                        if (relLevelType == 1)
                            break;
                    }
                }
            }   // for the relation

            // for the tableviews
            foreach (TableView tvView in cDiagram.TableViews) {
                // Views still unplaced were never reached from the root, for example a cycle that
                // does not include it.
                if (handleCol.FindNode(tvView) == null)
                    throw new SchemaException(MessageStrings.CompositeDiagramLoopsOrUnrelated + table.Name, table.Name, typeof(CompositeTable));
            }   // for the tableview

            // ----------------- end of configuring the table views ------------------ //

            // bind the table fields
            foreach (TableField tf in table.Fields) {
                CompositeTableField cTableField = tf as CompositeTableField;
                if (cTableField == null)
                    throw new SchemaException(MessageStrings.CompositeFieldsMustBeCompositeFields, table.Name + "." + tf.Name, typeof(TableField));
                if (cTableField.TableViewField != null) {
                    BaseField entTable = _diagramSession.FindTableRowsetField((SimpleTable)cTableField.TableViewField.TableField.Table, cTableField.TableViewField.TableField);
                    ViewJoinNode ctvRel = handleCol.FindNode(cTableField.TableViewField.TableView);
                    RowsetRelation entField = (ctvRel == null) ? null : ctvRel.fetchSpec;
                    parentContainer.ComplexEntity.CreateProxyField(cTableField, entTable, entField);
                }
                else
                    parentContainer.ComplexEntity.CreateFieldDefinition(cTableField);
            }

            // bind the table view fields
            BaseField efield;
            BaseField etfield;
            // A bound view field proxies the complex entity column whose schema field is its table
            // field, found by a linear search. If no column matches, null is passed.
            foreach (TableViewField tvf in t.Fields) {
                if (tvf.TableField != null) {
                    // get the table field
                    etfield = null;
                    foreach (BaseField erf in parentContainer.ComplexEntity.Columns)
                        if (erf.SchemaField == tvf.TableField) {
                            // bind table view fields with composite table fields
                            etfield = erf;
                            break;
                        }

                    efield = parentContainer.CreateProxyField(tvf, etfield);
                }
                else {
                    efield = parentContainer.CreateFieldDefinition(tvf);
                }
                _diagramSession.SetViewRowsetField(t, tvf, efield);
            }
            parentContainer.Attach(_diagramSession.RowsetSession, _diagramSession.InternalDataSet);
        }

        /// <summary>
        /// Fetches one page through the fetcher. info may be replaced by the fetch, and the
        /// diagram's filter and sort are applied from the returned info, but only for a full fetch
        /// of a rowset that belongs to a diagram.
        /// </summary>
        private void FillDataContainer(BaseRowset container, RowsetFetcher queryContext, FilterConditions filters, VirtualFetchInfo fetchInfo) {
            VirtualFetchInfo info = fetchInfo;
            bool applyToDiagram = container.Diagram != null && fetchInfo == null;
            queryContext.FetchPage(filters, ref info);
            if (applyToDiagram)
                container.Diagram.ApplyFilter(filters, info, info.Sort);
        }

        /// <summary>
        /// A session without a dataset has no memory-resident views.
        /// </summary>
        private bool IsEntityInMemory(TableView view) {
            if (_diagramSession.DataSet == null)
                return false;
            return _diagramSession.DataSet.IsMemoryResident(view);
        }

        /// <summary>
        /// Requires the rowset and each rowset it reaches through its required links to be
        /// read-only. Either failure is reported under the rowset's own entity name.
        /// </summary>
        private void EnsureReadOnly(BaseRowset container) {
            if (!container.IsReadOnly)
                throw new SchemaException(MessageStrings.MemoryResidentViewMustBeReadOnly, container.Entity.Name, container.Entity.GetType());

            ArrayList links = new ArrayList();
            container.CollectRequiredLinks(links, true);
            BaseRowset related;
            foreach (RowsetRelation link in links) {
                related = link.ReferencedRowset;
                if (!related.IsReadOnly)
                    throw new SchemaException(MessageStrings.MemoryResidentViewMustBeReadOnly, container.Entity.Name, container.Entity.GetType());
            }
        }

    }

    /// <summary>
    /// One node of a composite view's join plan for one inner view. parentNode and parentRelation
    /// are null for the root, and fetchSpec is the complex entity link that reads the view's rows.
    /// order is the segment index set by FetchViews; it stays -1 until then and is overwritten on
    /// each fetch.
    /// </summary>
    internal class ViewJoinNode {
        internal TableView tableView;
        internal LinkNode fetchSpec;
        internal ViewJoinNode parentNode;
        internal ViewRelation parentRelation;
        internal int order = -1;
        public ViewJoinNode() {
        }
    }

    /// <summary>
    /// Ordered list of join nodes for one composite view. BindCompositeView adds each node only
    /// after its parent, so a parent always comes before its children, and FetchViews walks the
    /// nodes in that order by index.
    /// </summary>
    internal class CompositeViewPlan {
        private TableView _diagEntity;
        private ArrayList _list = new ArrayList();

        internal CompositeViewPlan(TableView diagEntity) {
            _diagEntity = diagEntity;
        }

        internal ViewJoinNode AddNode() {
            ViewJoinNode c = new ViewJoinNode();
            _list.Add(c);
            return c;
        }

        internal ViewJoinNode NodeAt(int i) {
            return (ViewJoinNode)_list[i];
        }

        /// <summary>
        /// Linear search by reference that returns the first node for the view, or null when the
        /// view has no node yet.
        /// </summary>
        internal ViewJoinNode FindNode(TableView cDiagramTableView) {
            for (int i = 0; i < _list.Count; i++)
                if (NodeAt(i).tableView == cDiagramTableView)
                    return NodeAt(i);
            return null;
        }

        internal int NodeCount {
            get {
                return _list.Count;
            }
        }
    }

}
