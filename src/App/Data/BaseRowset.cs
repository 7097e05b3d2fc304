/*
 * Manages a rowset: a bindable list of row wrappers over a DataTable-based storage table, together
 * with its columns, relations, links and constraints. A rowset either owns its storage or forwards
 * column creation to the rowset given by StorageRowset; Attach builds the table through
 * CreateStorage for the owning rowset, and AcceptEdits, RejectEdits and Rebuild act on storage
 * only when this rowset is the owner. Attach registers the rowset with a session and sets up
 * constraints, Validate prepares rows and checks key fields, and AddNew, CommitRow and DeleteCore
 * keep storage rows, wrapper indexes and linked relations in step. Change notifications go to the
 * session's action context queue when one is active, or are fired on the row list directly.
 * ColumnCollection, RelationCollection2 and DataRelationLink provide field lookup, relation lookup
 * by name, and row-index mapping over an ADO.NET DataRelation.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using C1.Data.SchemaObjects;
using C1.Data.Internal;

namespace App.Data
{
	/// <summary>
	/// Base for rowsets that expose rows through IListSource and IInternalRowset; subclasses supply
	/// row preparation, wrapping and slot removal.
	/// </summary>
	internal abstract class BaseRowset :
		IListSource,
		IInternalRowset
    {
		/// <summary>
		/// RowsetRelation links that CommitRow, ResetRows, HasErrors, ResetChildLinks,
		/// CollectRequiredLinks and GetReferenceFields walk.
		/// </summary>
		protected ArrayList ChildLinks = new ArrayList ();
		/// <summary>
		/// Links whose ColumnRelation entries get reference maps in DeleteCore and whose EntityLink
		/// entries are accepted in AcceptEdits; RegisterValueLink keeps it free of duplicates.
		/// </summary>
		protected ArrayList ValueLinks = new ArrayList ();
		protected ArrayList RowsetLinks = new ArrayList ();
		/// <summary>
		/// Derived rowsets told about edited and removed rows through NotifyEdited and
		/// NotifyRowRemoved.
		/// </summary>
		protected ArrayList Listeners = new ArrayList ();
		/// <summary>
		/// Relations in which this rowset is the child; ChildRelations holds those in which it is
		/// the parent.
		/// </summary>
		protected RelationCollection2 Relations = new RelationCollection2 ();
		protected RelationCollection2 ChildRelations = new RelationCollection2 ();
		/// <summary>
		/// ColumnTypes and ColumnNames are parallel lists filled by AddColumn; position i in both
		/// describes storage column i built in CreateStorage.
		/// </summary>
		protected ArrayList ColumnTypes = new ArrayList ();
		protected ArrayList ColumnNames = new ArrayList ();
		protected BaseField[] FieldArray;
		protected BaseTable TableEntity;
		protected string Name;
        protected C1DataTable RowsetTable;
        protected RowsetSession Session;

		protected ColumnCollection ColumnList;

		protected RowTable StorageTable;
		protected BindingRowList RowList;
        
        /// <summary>
        /// Session version copied in SyncSession and zeroed in ResetRows; exposed as Timestamp.
        /// </summary>
        protected long SessionVersion;
        /// <summary>
        /// Rows currently in edit; AcceptEdits and RejectEdits end or cancel every one of them.
        /// </summary>
        protected ArrayList EditingRows = new ArrayList ();

		protected ConstraintValidatorCollection RecordConstraints;
		protected ConstraintValidatorCollection FieldConstraints;

		/// <summary>
		/// Rows with a row error or constraint errors; created lazily by UpdateErrorState and set
		/// back to null when that method is given a null row.
		/// </summary>
		protected ArrayList ErrorRows;

		/// <summary>
		/// Created on the first AddEventSink call, so it stays null until a sink is added.
		/// </summary>
		protected ArrayList EventSinks;

		protected bool SuppressEvents;

		protected VirtualRowsetSource DiagramLink;

		/// <summary>
		/// CurrentRow, PendingRow and ListChangePending work together: ShouldRaise marks a pending
		/// Reset and EndPendingEdit moves the edit from CurrentRow to PendingRow.
		/// </summary>
		protected RowProxy CurrentRow;
		protected RowProxy PendingRow;
		protected bool ListChangePending;
		protected bool RowsChanged;
        /// <summary>
        /// Prefix for generated reference column names; AddRefColumn appends the column's ordinal
        /// to it.
        /// </summary>
        internal const string RefColumnPrefix = "_C1Data_RefColumn";

		/// <summary>
		/// The schema entity gets an empty user data row if it has none, and the column, row and
		/// table helpers are created with a back reference to this rowset.
		/// </summary>
		internal BaseRowset (string name, BaseTable entity) 
        {
            TableEntity = entity;
            Name = name;

            if (TableEntity.UserDataRow == null)
            {
                TableEntity.UserDataRow = new C1DataRow ();
            }

            ColumnList = new ColumnCollection (this);
            RowList = new BindingRowList (this);
            RowsetTable = new C1DataTable (this);
	    }
        /// <summary>
        /// Rowset that owns the storage table; when it is this instance, the rowset builds and
        /// manages storage itself.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute (System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable (false)]
        public abstract BaseRowset StorageRowset { get;}
        DataTable IInternalRowset.Storage { 
            get {return StorageTable;}
        }
        IInternalRowset IInternalRowset.StorageRowset { 
            get { return StorageRowset;}
        }
        /// <summary>
        /// Registers the rowset with the session, copies the dataset's case sensitivity to the
        /// table, initializes field rules and builds both constraint collections from the schema
        /// entity's lists. Only the owning rowset creates storage here, and a table view with a
        /// nonzero cached segment size gets a virtual source linked to the diagram session.
        /// </summary>
        internal virtual void Attach 
            (RowsetSession session,
            DataSet dataSet)
        {
            Session = session;
            if (Session != null)
            {
                Session.AddRowset (this);
            }
            if(Session.DataSet != null)
                RowsetTable.CaseSensitive = Session.DataSet.CaseSensitive;


            ColumnList.NotifyAttach ();
            if (TableEntity.ConstraintsRecordLevel != null)
            {
                // Record-level validators are built with the last argument false and field-level
                // ones with true; RebuildValidators runs once after all infos are added.
                RecordConstraints = new ConstraintValidatorCollection(this, null, false);
                foreach (ConstraintInfo info in TableEntity.ConstraintsRecordLevel)
                {
                    RecordConstraints.AddInfo (info);
                }

                RecordConstraints.RebuildValidators ();
            }

            if (TableEntity.ConstraintsFieldLevel != null)
            {
                FieldConstraints = new ConstraintValidatorCollection(this, null, true);
                foreach (ConstraintInfo info in TableEntity.ConstraintsFieldLevel)
                {
                    FieldConstraints.AddInfo (info);
                }

                FieldConstraints.RebuildValidators ();
            }

            if (object.ReferenceEquals (this.StorageRowset, this))
            {
                this.CreateStorage (dataSet);
            }

            if (Session.DataSet != null)
            {
                TableView tableView = this.TableEntity as TableView;

                if (tableView != null && tableView.CachedSegmentSize != 0)
                {
                    DiagramLink = new VirtualRowsetSource (session.DataSet.DiagramSession, this);
                }
            }
        }
        /// <summary>
        /// Resets each child relation, drops the stored session version and changed flag, and
        /// clears the sort index of the row list.
        /// </summary>
        internal void ResetRows () 
        {
            foreach (RowsetRelation link in ChildLinks)
            {
                link.ResetRelation ();
            }

            SessionVersion = 0;
            RowsChanged = false;

            RowList.ResetSortIndex ();
        }
        /// <summary>
        /// PrepareRows runs first so fields and rows are ready before the checks. A rowset with a
        /// virtual source needs key fields even when full is false; a full check also applies field
        /// rules, requires key fields unless the entity is read-only, and prepares both constraint
        /// sets.
        /// </summary>
        internal virtual void Validate (bool full) 
        {
            PrepareRows ();
            if (this.DiagramLink != null)
            {
                if (this.FieldArray == null || this.FieldArray.Length == 0)
                {
                    throw new SchemaException (MessageStrings.VirtualPrimaryKeyUndefined, this.TableEntity.Name, this.TableEntity.GetType ());
                }
            }

            if (full)
            {
                this.ColumnList.NotifyDetach ();
                if (this.FieldArray == null || this.FieldArray.Length == 0)
                {
                    if (!this.IsReadOnly)
                    {
                        throw new SchemaException (MessageStrings.PrimaryKeyUndefinedOrInvalid, this.TableEntity.Name, this.TableEntity.GetType ());	
                    }
                }

                if (this.RecordConstraints != null)
                {
                    this.RecordConstraints.PrepareAll ();
                }

                if (this.FieldConstraints != null)
                {
                    this.FieldConstraints.PrepareAll ();
                }
	        }
        }
        internal abstract void PrepareRows ();
        internal abstract RowProxy WrapRow (StorageRow row);
        internal abstract void RemoveSlot (int index);
        internal virtual void OnRowAdded (int index)
        {
        }
        /// <summary>
        /// Writes each column's schema default into the row at index through SetRawValue; null and
        /// DBNull defaults are skipped, so those columns keep whatever the new storage row holds.
        /// </summary>
        internal virtual void ApplyDefaults (int index) 
        {
            RowProxy row = (RowProxy)this.Rows[index];
            for (int i = 0; i < this.ColumnList.Count; i++)
            {
                object defVal = this.ColumnList[i].SchemaField.DefaultValue;
                if (defVal != null && defVal != Convert.DBNull) 
                {
                    this.ColumnList[i].SetRawValue(row, defVal);
                }
            }
        }
        /// <summary>
        /// Finishes adding the row at index: every non-nullable field must be non-empty, no linked
        /// parent row may still be in add-new, referenced rows of child links are committed first
        /// by recursion, and a detached storage row is then added to the storage table. A row from
        /// AddNew is detached until this point because DataTable.NewRow does not add it to the
        /// table.
        /// </summary>
        internal virtual void CommitRow (int index) 
        {
            RowProxy row = (RowProxy)this.Rows[index];
            for (int i = 0; i < this.ColumnList.Count; i++)
            {
                BaseField field = this.ColumnList[i];
                if (!field.AllowsDbNull && DefaultValues.IsEmptyValue (row[i]))
                {
                    throw new InvalidDataOperationException(MessageStrings.FieldCannotBeNullOrEmpty, row.Rowset2.Table, field.DataField, row.UserRow2);
                }
            }

            if (row.AddNewLinks != null)
            {
                foreach (ProxyRowChange change in row.AddNewLinks)
                {
                    RowProxy parentRow = change.ProxyRowset.ParentRow;
                    if (parentRow != null && parentRow.IsAddingNew)
                    {
                        throw new InvalidDataOperationException(MessageStrings.ChildAddNewParentNotEnded, this.RowsetTable);
                    }
                }
            }

            // GetReferencedRowNo returns -1 when the link has no referenced row, in which case
            // nothing is committed for that link.
            foreach (RowsetRelation detail in this.ChildLinks)
            {
                int rowIndex = detail.GetReferencedRowNo(index);
                if (rowIndex != -1)
                {
                    detail.ReferencedRowset.CommitRow(rowIndex);
                }
            }
            
            if (row.StorageRow.RowState == DataRowState.Detached)
            {
                this.StorageTable.Rows.Add(row.StorageRow);
            }

            row.EndAddNew ();
            row.ClearExtensions ();
        }
        /// <summary>
        /// Wraps DeleteCore in an action-context frame; the finally block pops the frame even when
        /// the delete throws, so frames stay balanced.
        /// </summary>
        internal virtual void DeleteInTransaction (BaseRowset source, int index, bool remove, bool notify) 
        {
            ActionContext context = this.Session.GetActionContext ();
            if (context != null)
            {
                context.PushFrame (this);
            }

            try 
            {
                this.DeleteCore (source, index, remove, notify);

            } 
            finally 
            {
                if (context != null) 
                {
                    context.PopFrame ();
                }
            }
	    }
        /// <summary>
        /// Sets the new position on both the wrapper and its storage row so the two indexes match.
        /// </summary>
        internal virtual void SetRowIndex (int index, int newIndex)
        {
            RowProxy row = (RowProxy) this.Rows[index];
            row.RowIndex2 = newIndex;
            row.StorageRow.RowIndex = newIndex;
        }
        /// <summary>
        /// Base mapping covers only this rowset itself; any other rowset gives -1.
        /// </summary>
        internal virtual int MapIndex (BaseRowset rowset, int index)
        {
            if (rowset == this)
            {
                return index;
            }

            return -1;
        }
        /// <summary>
        /// Clears the wrappers first, then the storage table.
        /// </summary>
        internal virtual void Clear ()
        {
            this.ClearRows ();
            this.StorageTable.Clear ();
        }
        /// <summary>
        /// Base rowsets have no key lookup and report -1 for any keys.
        /// </summary>
        internal virtual int FindRow (object[] keys)
        {
            return -1;
        }
        /// <summary>
        /// Spawns the item three times for the same target, once for each of the WhereCurrent,
        /// WhereOldchanged and WhereNewchanged phases. Row actions target the row's own rowset,
        /// other actions target this rowset, and the field index is -1 unless the item is a field
        /// action.
        /// </summary>
        internal virtual void Visit (ActionItem item)
        {
            RowAction rowAction = item as RowAction;
            FieldAction fieldAction = item as FieldAction;
            RowProxy row = (rowAction == null) ? null : rowAction.ActionRow;
            BaseRowset rowset = (row == null) ? this : row.Rowset2;
            int fieldIndex = (fieldAction == null) ? -1 : fieldAction.FieldIndex;
            item.Spawn (rowset, row, fieldIndex, ActionPhase.WhereCurrent, true, false);
            item.Spawn (rowset, row, fieldIndex, ActionPhase.WhereOldchanged, true, false);
            item.Spawn (rowset, row, fieldIndex, ActionPhase.WhereNewchanged, true, false);
        }
        internal StorageRow GetDataRow (int index)
        {
            RowProxy row = (RowProxy)this.RowList[index];
            return row.StorageRow;
        }
        /// <summary>
        /// Adds the values as a row and accepts it, so its state is Unchanged rather than Added.
        /// </summary>
        internal RowProxy AddRow (object[] values)
        {
            return this.AddRowCore (values, true);
        }
        /// <summary>
        /// The new storage row is numbered RowList.Count, placing it after the existing wrappers,
        /// before WrapRow builds its wrapper.
        /// </summary>
        internal RowProxy AddRowCore (object[] values, bool accept)
        {
            StorageRow row = (StorageRow)this.StorageTable.Rows.Add (values);
            if (accept)
            {
                row.AcceptChanges ();
            }

            row.RowIndex = this.RowList.Count;
            row.ViewIndex = row.RowIndex;
            return this.WrapRow (row);
        }
        /// <summary>
        /// Starts a new row at the end of the list. Sources first commit the row they are leaving;
        /// the storage row stays detached until CommitRow; child links get the row; then the
        /// wrapper is marked as adding-new, gets defaults, and enters edit before
        /// CommitAddNewIfValid runs and ItemAdded is raised.
        /// </summary>
        internal RowProxy AddNew ()
        {
            if (!this.AllowAddNew)
            {
                throw new DisabledOperationException(RowsetTable, OperationEnum.AddNew);
            }

            foreach (BaseDataTableSource source in this.RowsetTable.Sources)
            {
                source.CommitLeavingRow ();
            }

            StorageRow row = (StorageRow)this.StorageTable.NewRow ();
            row.RowIndex = this.RowList.Count;
            row.ViewIndex = row.RowIndex;
            
            foreach (RowsetRelation detail in this.ChildLinks)
            {
                detail.AssignNewRow (row);
            }

            // The wrapper is read back from Rows at the storage row's index, so WrapRow must leave
            // it at that position.
            this.WrapRow (row);
            RowProxy newRow = (RowProxy)this.Rows[row.RowIndex];
            newRow.IsAddingNew = true;
            this.ApplyDefaults (newRow.RowIndex2);
            this.SyncSession ();
            this.OnRowAdded (newRow.RowIndex2);
            newRow.EnterEdit ();
            newRow.CommitAddNewIfValid ();
            RowsChanged = true;
            this.RaiseListChanged (ListChangedType.ItemAdded, newRow.RowIndex2, DependencyState.all, null, null, null, null);
            return newRow;
        }
        /// <summary>
        /// Runs a parent-row-link action right away with no edit mode and returns the row that
        /// action produced.
        /// </summary>
        internal RowProxy CreateRecordEditor ()
        {
            ParentRowLinkAction recordCommand = new ParentRowLinkAction (this, ActionPhase.Immediate);
            recordCommand.ExecuteIn (false, EditMode.None);
            return recordCommand.ActionRow;
        }
        /// <summary>
        /// Adds a row and returns the last entry of the row list.
        /// </summary>
        internal RowProxy AppendRow ()
        {
            this.AddNew ();
            int index = this.RowList.Count - 1;
            return (RowProxy)this.RowList[index];
        }
        /// <summary>
        /// Removes the row from storage without queued notification, acting as its own source.
        /// </summary>
        internal void DeleteAt (int index)
        {
            this.DeleteCore (this, index, true, false);
        }
        /// <summary>
        /// Deletes the row at index. With remove, the storage row is removed only when it sits at
        /// the same position in the storage table; if not, storage and value links are left alone.
        /// Without remove the storage row is marked deleted. In both paths the slot is then removed
        /// and later rows are renumbered.
        /// </summary>
        internal void DeleteCore (BaseRowset source, int index, bool remove, bool notify)
        {
            RowProxy row = (RowProxy)this.RowList[index];
            ActionContext context = this.Session.GetActionContext ();
            bool skipLinks = false;
            // A context frame is pushed only when notify is set; PopAndNotify in the finally block
            // then reports the change to source even if removal throws.
            if (remove)
            {
                if (index < this.StorageTable.Rows.Count && (object)this.StorageTable.Rows[index] == (object)row.StorageRow)
                {
                    if (notify)
                    {
                        if (context != null)
                        {
                            context.PushFrame (this);
                        }
                    }

                    try 
                    {
                        this.StorageTable.Rows.RemoveAt (index);
                    } 
                    finally 
                    {
                        if (notify && context != null)
                        {
                            context.PopAndNotify (source);
                        }
                    }
                } 
                else 
                {
                    skipLinks = true;
                }
            } 
            else 
            {
                if (context != null)
                {
                    context.PushFrame (this);
                }

                try 
                {
                    row.StorageRow.Delete ();
                } 
                finally 
                {
                    if (context != null)
                    {
                        context.PopAndNotify (source);
                    }
                }
            }

            // Each ColumnRelation value link gets a reference map that records the deletion now
            // and compacts only after the slot is removed and indexes are renumbered.
            ArrayList maps = new ArrayList ();
            if (!skipLinks)
            {
                for (int i = 0; i < this.ValueLinks.Count; i++)
                {
                    ColumnRelation relation = this.ValueLinks[i] as ColumnRelation;
                    if (relation != null)
                    {
                        RowReferenceMap map = new RowReferenceMap (relation, source);
                        maps.Add (map);
                        map.DeleteRow (index);
                    }
                }
            }

            this.RemoveSlot (index);
            
            // Every row from index to the end has its index lowered by one; for example a row
            // numbered 4 becomes 3 after deleting index 2.
            for (int k = index; k < this.RowList.Count; k++)
            {
                RowProxy nextRow = (RowProxy)this.RowList[k];
                this.SetRowIndex (k, nextRow.RowIndex2 - 1);
            }
            for (int l = 0; l < maps.Count; l++)
            {
                RowReferenceMap pending = (RowReferenceMap)maps[l];
                pending.CompactAfterDelete ();
            }
        }
        /// <summary>
        /// Runs a row-change notifier for this rowset immediately.
        /// </summary>
        internal void Synchronize ()
        {
            ActionItem action = new RowChangeNotifier (this, ActionPhase.Immediate);
            action.Execute ();
        }
        /// <summary>
        /// The owning rowset ends every open edit and then accepts storage changes. EditingRows is
        /// copied first so ending an edit can change that list without breaking the loop.
        /// </summary>
        internal void AcceptEdits (bool acceptLinks)
        {
            if (object.ReferenceEquals (this.StorageRowset, this))
            {
                ArrayList editing = new ArrayList (this.EditingRows);
                foreach (RowProxy record in editing)
                {
                    ((System.ComponentModel.IEditableObject)record).EndEdit ();
                }

                this.StorageTable.AcceptChanges ();
            }

            // With acceptLinks, storage tables of rowsets behind EntityLink value links are
            // accepted as well; other link types are skipped.
            if (acceptLinks)
            {
                foreach (RowsetRelation link in this.ValueLinks)
                {
                    EntityLink entityLink = link as EntityLink;
                    if (entityLink != null)
                    {
                        entityLink.OwnerRowset.Storage2.AcceptChanges ();
                    }
                }
            }
        }
        /// <summary>
        /// Only the owning rowset acts: it syncs with the session, cancels every open edit on a
        /// copy of EditingRows, and rejects storage changes.
        /// </summary>
        internal void RejectEdits (bool acceptLinks)
        {
            if (object.ReferenceEquals (this.StorageRowset, this))
            {
                this.SyncSession ();
                ArrayList editing = new ArrayList (this.EditingRows);
                foreach (RowProxy record in editing)
                {
                    ((System.ComponentModel.IEditableObject)record).CancelEdit ();
                }

                this.StorageTable.RejectChanges ();
                if (acceptLinks)
                {
                    foreach (RowsetRelation link in this.ValueLinks)
                    {
                        EntityLink entityLink = link as EntityLink;
                        if (entityLink != null)
                        {
                            entityLink.OwnerRowset.Storage2.AcceptChanges ();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears editing rows, error rows if any, and the row wrappers; the storage table is left
        /// untouched.
        /// </summary>
        internal void ClearRows ()
        {
            this.EditingRows.Clear ();
            if (this.ErrorRows != null)
            {
                this.ErrorRows.Clear ();
            }

            this.RowList.Clear ();
        }
        /// <summary>
        /// Renumbers storage rows for the owning rowset and wraps each one again, rebuilding the
        /// error list from scratch. Deleted rows are skipped unless includeDeleted is set, so
        /// states Unchanged, Deleted, Added give indexes 0 and 1 for the first and third rows.
        /// </summary>
        internal void Rebuild (bool includeDeleted)
        {
            if (!object.ReferenceEquals (this.StorageRowset, this))
            {
                return;
            }

            this.UpdateErrorState (null, true);
            int index = 0;
            for (int i = 0; i < this.StorageTable.Rows.Count; i++)
            {
                StorageRow storageRow = (StorageRow)this.StorageTable.Rows[i];
                if (includeDeleted || storageRow.RowState != DataRowState.Deleted)
                {
                    storageRow.RowIndex = index++;
                    storageRow.ViewIndex = storageRow.RowIndex;
                    RowProxy row = this.WrapRow (storageRow);
                    this.UpdateErrorState (row, false);
                }
            }
        }
        /// <summary>
        /// Points storage at the table of the same name in the given dataset and sets that table's
        /// back reference to the owning rowset.
        /// </summary>
        internal void BindDataSet (DataSet dataSet)
        {
            this.StorageTable = (RowTable)dataSet.Tables[this.StorageTable.TableName];
            this.StorageTable.Rowset = this.StorageRowset;
        }
        internal void SetTable (RowTable table)
        {
            this.StorageTable = table;
        }
        /// <summary>
        /// Returns the current value of each field for the row at index, or null when no fields are
        /// defined.
        /// </summary>
        internal object[] GetValues (int index)
        {
            BaseField[] fields = this.Fields;
            if (fields == null)
            {
                return null;
            }

            object[] values = new object[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                values[i] = fields[i].GetCurrentValue (index);
            }

            return values;
        }
        internal void RaiseListChanged(ListChangedType changeType,int index,DependencyState state,BaseRowset rowset,RowProxy row,BaseField field,RowsetRelation relation)
        {
            this.RaiseListChangedCore(changeType, index, state, rowset, row, field, relation, true);
        }
        /// <summary>
        /// When queue is true and the session has an action context, the change is queued as a
        /// RowChange, with no row when index is -1, and nothing is fired now. Otherwise the row
        /// list fires the change immediately.
        /// </summary>
        internal void RaiseListChangedCore (ListChangedType changeType, int index, DependencyState state, BaseRowset rowset, RowProxy row, BaseField field, RowsetRelation relation, bool queue)
        {
            if (queue)   
            {
                ActionContext context = this.Session.GetActionContext ();
                if (context != null)
                {
                    context.CurrentQueue.AddChange (new RowChange (this, (index == -1) ? null : (RowProxy)this.RowList[index], state, changeType, rowset, row, field, relation));
                    return;
                }
            }


            this.Rows.FireListChanged (state, changeType, index);
        }
        /// <summary>
        /// Non-Reset changes always pass. The first Reset passes and marks a pending change with no
        /// pending row; further Resets are dropped until EndPendingEdit clears the flag.
        /// </summary>
        internal bool ShouldRaise (ListChangedEventArgs args)
        {
            if (args.ListChangedType != ListChangedType.Reset)
            {
                return true;
            }

            if (this.ListChangePending)
            {
                return false;
            }

            this.PendingRow = null;
            this.ListChangePending = true;
            return true;
        }
        /// <summary>
        /// Reads and clears the pending state before acting. Nothing happens when no change was
        /// pending, the pending row is missing or locked, or the unlocked current row shares its
        /// storage row; otherwise an unlocked current row ends its edit and the pending row begins
        /// one.
        /// </summary>
        internal void EndPendingEdit ()
        {
            RowProxy row = this.PendingRow;
            bool pending = this.ListChangePending;
            this.PendingRow = null;
            this.ListChangePending = false;
            if (!pending)
            {
                return;
            }

            if (row == null || row.IsLocked)
            {
                return;
            }

            if (this.CurrentRow != null && !this.CurrentRow.IsLocked && this.CurrentRow.StorageRow == row.StorageRow)
            {
                return;
            }

            if (this.CurrentRow != null && !this.CurrentRow.IsLocked)
            {
                ((System.ComponentModel.IEditableObject)this.CurrentRow).EndEdit ();
            }

            ((System.ComponentModel.IEditableObject)row).BeginEdit ();
        }
        internal void ResetTableState ()
        {
            this.RowsetTable.NotifySourcesChanged ();
        }
        bool IListSource.ContainsListCollection 
        { 
            get 
            {
                return false;
            }
        }

        /// <summary>
        /// Binding consumers get the row list itself.
        /// </summary>
        System.Collections.IList IListSource.GetList ()
        {
            return this.RowList;
        }

        internal void RegisterValueLink (RowsetRelation link)
        {
            if (this.ValueLinks.IndexOf (link) < 0)
            {
                this.ValueLinks.Add (link);
            }
        }
        /// <summary>
        /// Adds the rowset once; the count test is just a shortcut for an empty list.
        /// </summary>
        internal void RegisterRowset (BaseRowset rowset)
        {
            if(this.RowsetLinks.Count == 0 || this.RowsetLinks.IndexOf (rowset) < 0)
            {
                this.RowsetLinks.Add (rowset);
            }
        }
        internal void RegisterListener (DerivedRowset listener)
        {
            if (this.Listeners.Count == 0 || this.Listeners.IndexOf (listener) < 0)
            {
                this.Listeners.Add (listener);
            }
        }
        /// <summary>
        /// A relation whose parent and child are both this rowset is added to both collections.
        /// </summary>
        internal void RegisterRelation (RowRelation relation)
        {
            if (object.Equals (relation.Parent, this))
            {
                this.ChildRelations.AddRelation (relation);
            }

            if (object.Equals (relation.Child, this))
            {
                this.Relations.AddRelation (relation);
            }
        }
        /// <summary>
        /// An empty name selects the first relation; the range check returns null when the
        /// collection is empty or the name is unknown.
        /// </summary>
        internal RowRelation FindRelationByName (string name)
        {
            int index = (name == "") ? 0 : this.Relations.IndexOfName (name);
            if (index < 0 || index >= this.Relations.Count)
            {
                return null;
            }

            return this.Relations[index];
        }
        internal RowRelation FindChildRelation (string name)
        {
            int index = (name == "") ? 0 : this.ChildRelations.IndexOfName (name);
            if (index < 0 || index >= this.ChildRelations.Count)
            {
                return null;
            }

            return this.ChildRelations[index];
        }
        /// <summary>
        /// Looks first in Relations, where this rowset is the child, and returns that relation's
        /// Parent; failing that it searches ChildRelations by name and returns the Child. With an
        /// empty name and no Relations, the second search looks for an empty relation name.
        /// </summary>
        internal BaseRowset FindRelatedRowset (string name)
        {
            int position = (name == "") ? 0 : this.Relations.IndexOfName (name);
            if (position != -1 && position < this.Relations.Count)
            {
                return this.Relations[position].Parent;
            }

            position = this.ChildRelations.IndexOfName (name);
            if (position != -1)
            {
                return this.ChildRelations[position].Child;
            }

            return null;
        }
        /// <summary>
        /// Searches in the reverse order of FindRelatedRowset: ChildRelations first, returning the
        /// Child, then Relations, returning the Parent.
        /// </summary>
        internal BaseRowset FindParentRowset (string name)
        {
            int position = (name == "") ? 0 : this.ChildRelations.IndexOfName (name);
            if (position != -1 && position < this.ChildRelations.Count)
            {
                return this.ChildRelations[position].Child;
            }

            position = this.Relations.IndexOfName (name);
            if (position != -1)
            {
                return this.Relations[position].Parent;
            }

            return null;
        }
        /// <summary>
        /// A match in Relations maps index through GetParentIndex; a match in ChildRelations gives
        /// the first related index; anything else gives -1.
        /// </summary>
        internal int ResolveRowIndex (string name, int index)
        {
            int position = (name == "") ? 0 : this.Relations.IndexOfName (name);
            if (position != -1 && position < this.Relations.Count)
            {
                return this.Relations[position].GetParentIndex (index);
            }

            position = this.ChildRelations.IndexOfName (name);
            if (position != -1)
            {
                int[] indexes = this.ChildRelations[position].GetRelatedIndexes (index);
                if (indexes != null && indexes.Length != 0)
                {
                    return indexes[0];
                }
            }

            return -1;
        }
        /// <summary>
        /// Checks ChildRelations first and then Relations; with no match it returns an empty array
        /// rather than null.
        /// </summary>
        internal int[] ResolveRowIndexes (string name, int index)
        {
            int position = (name == "") ? 0 : this.ChildRelations.IndexOfName (name);
            if (position != -1 && position < this.ChildRelations.Count)
            {
                return this.ChildRelations[position].GetRelatedIndexes (index);
            }

            position = this.Relations.IndexOfName (name);
            if (position != -1)
            {
                return this.Relations[position].GetChildIndexes (index);
            }

            return new int[0];
        }
        /// <summary>
        /// Refreshes the session and records its version, which Timestamp then exposes.
        /// </summary>
        internal void SyncSession ()
        {
            this.Session.Refresh ();
            this.SessionVersion = this.Session.Version;
        }
        /// <summary>
        /// Reads a long from the storage row; DBNull comes back as -2, and any other value must be
        /// a boxed long or the cast throws.
        /// </summary>
        internal long GetLongValue (int index, int column)
        {
            object value = this.GetDataRow (index)[column];
            if (value == Convert.DBNull)
            {
                return -2;
            }

            return (long)value;
        }
        /// <summary>
        /// Calls on a non-owning rowset are forwarded to the owner. The returned value is the new
        /// column's ordinal, so the third added column gives 2; columns exist in storage only after
        /// CreateStorage.
        /// </summary>
        internal int AddColumn (string name, Type type)
        {
            if (!object.ReferenceEquals (this.StorageRowset, this))
            {
                return this.StorageRowset.AddColumn (name, type);
            }
            this.ColumnNames.Add(name);
            this.ColumnTypes.Add(type);
            return this.ColumnTypes.Count - 1;
        }
        /// <summary>
        /// The name uses the ordinal the column is about to get, so with four columns already added
        /// it is the prefix followed by 4 and the method returns 4.
        /// </summary>
        internal int AddRefColumn (Type type)
        {
            if (!object.ReferenceEquals (this.StorageRowset, this))
            {
                return this.StorageRowset.AddRefColumn (type);
            }
            
            int count = this.ColumnTypes.Count;
            return this.AddColumn (BaseRowset.RefColumnPrefix + count.ToString (), type);
        }
        /// <summary>
        /// Builds the storage table from the collected columns and adds it to the dataset. Column
        /// names are made unique ignoring case by adding "_" and a counter, and the table name gets
        /// "_1", "_2" and so on until the dataset has no table of that name.
        /// </summary>
        internal void CreateStorage (DataSet dataSet)
        {
            for (int i = 0; i < this.ColumnNames.Count; i++)
            {
                string baseName = (string)this.ColumnNames[i];
                int suffix = 0;
                // Each rename is checked again against earlier names. For names Id, ID, id: the
                // second becomes ID_0; the third becomes id_0, which clashes with ID_0, then id_1.
                while (true)
                {
                    string upperName = ((string)this.ColumnNames[i]).ToUpper ();
                    bool duplicate = false;
                    for (int j = 0; j < i; j++)
                    {
                        if (upperName == ((string)this.ColumnNames[j]).ToUpper ())
                        {
                            this.ColumnNames[i] = (baseName + "_" + suffix.ToString ());
                            duplicate = true;
                            break;
                        }
                    }

                    if (!duplicate)
                    {
                        break;
                    }

                    suffix++;
                }
            }
            string tableName = this.Name;
            int k = 1;
            while (dataSet.Tables.IndexOf (tableName) != -1)
            {
                tableName = this.Name + "_" + k.ToString ();
                k++;
            }

            this.StorageTable = new RowTable(tableName, this);
            for (int l = 0; l < this.ColumnTypes.Count; l++)
            {
                this.StorageTable.Columns.Add ((string)this.ColumnNames[l], (Type)this.ColumnTypes[l]);
            }

            // Storage-backed fields pass their uniqueness flag to the column, and client-side
            // auto-increment settings are applied for Client and ClientAndServer only.
            foreach (BaseField field in this.ColumnList)
            {
                StorageField storageField = field as StorageField;
                if (storageField != null)
                {
                    DataColumn dataColumn = this.StorageTable.Columns[storageField.StorageOrdinal];
                    
                    dataColumn.Unique = storageField.IsUnique; 
                    AutoIncrementEnum autoIncrement = storageField.SchemaField.AutoIncrement;
                    if (autoIncrement == AutoIncrementEnum.Client || autoIncrement == AutoIncrementEnum.ClientAndServer)
                    {
                        dataColumn.AutoIncrement = true;
                        dataColumn.AutoIncrementSeed = storageField.SchemaField.AutoIncrementSeed;
                        dataColumn.AutoIncrementStep = storageField.SchemaField.AutoIncrementStep;
                    }
                }
            }

            dataSet.Tables.Add (this.StorageTable);
            // An empty rowset name takes the final table name.
            if (this.Name == "")
            {
                this.Name = this.StorageTable.TableName;
            }
        }
        /// <summary>
        /// Each listener is handed the storage row to add.
        /// </summary>
        internal void NotifyEdited (StorageRow row)
        {
            foreach (DerivedRowset listener in this.Listeners)
            {
                listener.AddRow (row);
            }
        }
        internal void NotifyRowRemoved (int index)
        {
            foreach (DerivedRowset listener in this.Listeners)
            {
                listener.RemoveRow (index);
            }
        }
        /// <summary>
        /// Adds the sink once, creating the list on first use.
        /// </summary>
        internal void AddEventSink (EventSink sink)
        {
            if (this.EventSinks == null)
            {
                this.EventSinks = new ArrayList ();
            }

            if (this.EventSinks.IndexOf (sink) == -1)
            {
                this.EventSinks.Add (sink);
            }
        }
        /// <summary>
        /// Does nothing when the list was never created or the sink is absent.
        /// </summary>
        internal void RemoveEventSink (EventSink sink)
        {
            if (this.EventSinks == null)
            {
                return;
            }

            int index = this.EventSinks.IndexOf (sink);
            if (index != -1)
            {
                this.EventSinks.RemoveAt (index);
            }
        }
        /// <summary>
        /// A Table gives only a table name; a TableView gives its name and its diagram's name when
        /// it has one; any other entity leaves both empty.
        /// </summary>
        internal void GetNames (out string diagramName, out string tableName)
        {
            diagramName = "";
            tableName = "";
            if (this.TableEntity is C1.Data.SchemaObjects.Table)
            {
                tableName = ((C1.Data.SchemaObjects.Table)this.TableEntity).Name;
                return;
            }
            if (this.TableEntity is TableView)
            {
                TableView tableView = (TableView)this.TableEntity;
                C1.Data.SchemaObjects.Diagram diag = tableView.Diagram;
                if (diag != null)
                {
                    diagramName = diag.Name;
                }
                tableName = tableView.Name;
            }
        }
        /// <summary>
        /// A null row drops the whole error list. A row with clear set, or with no row error and no
        /// constraint errors, is removed from the list if present; any other row is added once,
        /// creating the list if needed.
        /// </summary>
        internal void UpdateErrorState (RowProxy row, bool clear)
        {
            if (row == null)
            {
                this.ErrorRows = null;
                return;
            }
            
            string rowError = row.StorageRow.RowError;
            ArrayList constraintErrors = row.ErrorList;
            if (clear || ((rowError == null || rowError == "") && (constraintErrors == null || constraintErrors.Count == 0)))
            {
                if (this.ErrorRows != null)
                {
                    int index = this.ErrorRows.IndexOf (row);
                    if (index != -1)
                    {
                        this.ErrorRows.RemoveAt (index);
                        return;
                    }
                }
            }
            else
            {
                if (this.ErrorRows == null)
                {
                    this.ErrorRows = new ArrayList ();
                }

                if (this.ErrorRows.IndexOf (row) == -1)
                {
                    this.ErrorRows.Add (row);
                }
            }
        }
        /// <summary>
        /// Returns true when any child link reports changes; every link is checked without stopping
        /// early.
        /// </summary>
        internal bool HasErrors ()
        {
            bool result = false;
            foreach (RowsetRelation detail in this.ChildLinks)
            {
                if (detail.HasChanges ())
                {
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Tells each child link that its rows of interest changed, passing -1.
        /// </summary>
        internal void ResetChildLinks ()
        {
            foreach (RowsetRelation detail in this.ChildLinks)
            {
                detail.InterestingRowNosChanged (-1);
            }
        }
        /// <summary>
        /// Walks child links depth first: ColumnRelation links are added, only required ones when
        /// requiredOnly is set, and every link's referenced rowset is visited in turn.
        /// </summary>
        internal void CollectRequiredLinks (ArrayList links, bool requiredOnly)
        {
            foreach (RowsetRelation detail in this.ChildLinks)
            {
                if (detail is ColumnRelation)
                {
                    if (!requiredOnly || detail.Required)
                    {
                        links.Add (detail);
                    }
                }

                detail.ReferencedRowset.CollectRequiredLinks (links, requiredOnly);
            }
        }
        /// <summary>
        /// Returns null rather than an empty list when no child link is a ReferenceField.
        /// </summary>
        internal IList GetReferenceFields () 
        {
            IList list = null;
            foreach (RowsetRelation detail in this.ChildLinks)
            {
                if (detail is ReferenceField)
                {
                    if (list == null)
                    {
                        list = new ArrayList ();
                    }
                    list.Add (detail);
                }
            }

            return list;
        }
        internal string RowsetName
        {
            get 
            {
                return this.Name;
            }
        }
        internal BaseTable Entity
        {
            get 
            {
                return this.TableEntity;
            }
        }
        internal RowsetSession CurrentSession
        {
            get 
            {
                return this.Session;
            }
        }
        internal RowTable Storage2
        {
            get 
            {
                return this.StorageTable;
            }
        }
        internal BaseField[] Fields
        {
            get 
            {
                return this.FieldArray;
            }
        }
        internal BindingRowList Rows
        {
            get 
            {
                return this.RowList;
            }
        }
        internal ColumnCollection Columns
        {
            get 
            {
                return this.ColumnList;
            }
        }
        internal VirtualRowsetSource Diagram
        {
            get 
            {
                return this.DiagramLink;
            }
        }
        /// <summary>
        /// Session version recorded by SyncSession and zeroed by ResetRows.
        /// </summary>
        internal long Timestamp
        {
            get 
            {
                return this.SessionVersion;
            }
            set 
            {
                this.SessionVersion = value;
            }
        }
        internal ArrayList EditingRowsView
        {
            get 
            {
                return this.EditingRows;
            }
        }
        internal ArrayList ErrorRowsView
        {
            get 
            {
                return this.ErrorRows;
            }
        }
        internal ArrayList ChildLinkList
        {
            get 
            {
                return this.ChildLinks;
            }
        }
        internal ArrayList ValueLinkList
        {
            get 
            {
                return this.ValueLinks;
            }
        }
        internal ArrayList RowsetLinkList
        {
            get 
            {
                return this.RowsetLinks;
            }
        }
        internal ArrayList ListenerList
        {
            get 
            {
                return this.Listeners;
            }
        }
        internal ArrayList EventSinkList
        {
            get 
            {
                return this.EventSinks;
            }
        }
        internal bool SuppressEventsFlag
        {
            get 
            {
                return this.SuppressEvents;
            }
            set 
            {
                this.SuppressEvents = value;
            }
        }
        internal C1DataTable Table
        {
            get 
            {
                return this.RowsetTable;
            }
        }
        internal ConstraintValidatorCollection FieldConstraintSet
        {
            get 
            {
                return this.FieldConstraints;
            }
        }
        internal ConstraintValidatorCollection RecordConstraintSet
        {
            get 
            {
                return this.RecordConstraints;
            }
        }
        internal bool AutoEndAddNew 
        {
            get 
            {
                return this.TableEntity.EffectiveAutoEndAddNew;
            }
        }
        internal bool IsReadOnly
        {
            get
            {
                return this.TableEntity.EffectiveReadOnly;
            }
        }
        internal virtual bool AllowAddNew
        {
            get 
            {
                return this.TableEntity.EffectiveAllowAddNew;
            }
        }
        internal virtual bool AllowDelete
        {
            get 
            {
                return this.TableEntity.EffectiveAllowDelete;
            }
        }
        internal bool ListChangePendingFlag
        {
            get 
            {
                return this.ListChangePending;
            }
        }
        internal bool RowsChangedFlag
        {
            get 
            {
                return this.RowsChanged;
            }
            set 
            {
                this.RowsChanged = value;
            }
        }
        internal RowProxy CurrentRowRef
        {
            get 
            {
                return this.CurrentRow;
            }
            set 
            {
                this.CurrentRow = value;
            }
        }
        internal RowProxy PendingRowRef
        {
            get 
            {
                return this.PendingRow;
            }
            set 
            {
                this.PendingRow = value;
            }
        }
        /// <summary>
        /// Uses the table locale when set, otherwise the dataset locale, and null when there is no
        /// dataset.
        /// </summary>
        internal System.Globalization.CultureInfo Culture
        {
            get
            {
                if (this.RowsetTable.Locale != null)
                    return this.RowsetTable.Locale;
                if (this.Session.DataSet == null)
                    return null;
                return this.Session.DataSet.Locale;
            }
        }
        /// <summary>
        /// Without a dataset, comparisons are case-sensitive.
        /// </summary>
        internal bool CaseSensitive 
        {
            get
            {
                if(this.Session.DataSet == null)
                    return true;
                return this.Session.DataSet.CaseSensitive;
            }
        }

        internal static Type IntType = typeof (int);

        internal static Type LongType = typeof (long);

    }


    /// <summary>
    /// Ordered list of a rowset's fields with case-insensitive name lookup; the owner is used when
    /// a new field's name is made unique.
    /// </summary>
    internal class ColumnCollection : CollectionBase 
	{
		private BaseRowset owner;

		internal ColumnCollection (BaseRowset rowset)
		{
			this.owner = rowset;
		}
        [System.Runtime.CompilerServices.IndexerName("Item")]
        internal BaseField this[int index]
        {
            get { return (BaseField)this.List[index]; }
            set { this.List[index] = value; }

        }

        /// <summary>
        /// An unknown name gives index -1, which the underlying list rejects as out of range.
        /// </summary>
        internal BaseField this[string name]
        {
            get { return (BaseField)this.List[IndexOfName (name)]; }
            set { this.List[IndexOfName (name)] = value; }
        }
        /// <summary>
        /// Returns the first field whose name matches ignoring case, or -1.
        /// </summary>
        internal int IndexOfName (string name)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (string.Compare (this[i].Name, name, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// The field is added before EnsureUniqueName so it can be given its own position.
        /// </summary>
        internal void AddField (BaseField field)
        {
            this.List.Add (field);
            field.EnsureUniqueName (this.owner, this.List.Count - 1);
        }
        /// <summary>
        /// Attach calls this to initialize rules on every field; NotifyDetach applies them during a
        /// full Validate.
        /// </summary>
        internal void NotifyAttach ()
        {
            foreach (BaseField field in this)
            {
                field.InitializeRules ();
            }
        }
        internal void NotifyDetach ()
        {
            foreach (BaseField field in this)
            {
                field.ApplyRules ();
            }
        }
        internal void ResetFields (int index)
        {
            foreach (BaseField field in this)
            {
                field.InterestingRowNosChanged (index);
            }
        }
        /// <summary>
        /// Returns the first RelatedField pointing at field; a null relation accepts any relation,
        /// otherwise the relation must match.
        /// </summary>
        internal RelatedField FindLink (BaseField field, RowsetRelation relation)
        {
            foreach (BaseField candidate in this)
            {
                RelatedField related = candidate as RelatedField;

                if (related != null && related.ReferencedField == field)
                {
                    if(relation == null || related.Relation == relation)
                        return related;
                }
            }
            return null;
        }
        /// <summary>
        /// Null or empty input gives null; otherwise each slot holds the related field found for
        /// the field at the same position, or null.
        /// </summary>
        internal RelatedField[] FindLinks (BaseField[] fields, RowsetRelation relation)
        {
            if (fields == null || fields.Length == 0)
            {
                return null;
            }

            RelatedField[] links = new RelatedField[fields.Length];
            int found = 0;
            for (int i = 0; i < fields.Length; i++)
            {
                RelatedField link = this.FindLink (fields[i], relation);
                if (link != null)
                {
                    found++;
                }
                links[i] = link;
            }
            if (links.Length == 0)
            {
                return null;
            }
            if (links.Length < fields.Length)
            {
                RelatedField[] resized = new RelatedField[links.Length];
                Array.Copy (resized, links, links.Length);
                links = resized;
            }
            return links;
        }
    }
    /// <summary>
    /// Relations of one rowset, looked up by position or by relation name ignoring case.
    /// </summary>
    internal class RelationCollection2 : CollectionBase 
	{
        [System.Runtime.CompilerServices.IndexerName("Item")]
        internal RowRelation this[int index]
        {
            get { return (RowRelation)this.List[index]; }
            set { this.List[index] = value; }

        }
        internal RowRelation this[string name]
        {
            get { return (RowRelation)this.List[IndexOfName (name)]; }
            set { this.List[IndexOfName (name)] = value; }
        }
        /// <summary>
        /// Returns the first relation whose name matches ignoring case, or -1.
        /// </summary>
        internal int IndexOfName (string name)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (string.Compare (this[i].RelationName, name, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        internal void AddRelation (RowRelation relation)
        {
            this.List.Add (relation);
        }

    }
	/// <summary>
	/// Relation between a parent and a child rowset under a name; subclasses map row indexes
	/// between the two sides and copy key values.
	/// </summary>
	internal abstract class RowRelation 
	{
		protected BaseRowset ParentRowset;

		protected BaseRowset ChildRowset;

		protected string LinkName;
        internal abstract void Initialize ();
        internal abstract int GetParentIndex (int index);
        internal abstract int[] GetChildIndexes (int index);
        internal abstract int[] GetRelatedIndexes (int index);
        internal abstract void CopyKeys (RowProxy source, RowProxy target);
        internal abstract ICollection GetChildRecords ();
        internal abstract ICollection GetParentRecords ();

        internal RowRelation (BaseRowset parent, BaseRowset child, string relationName)
        {
            this.ParentRowset = parent;
            this.ChildRowset = child;
            this.LinkName = relationName;
        }
        internal BaseRowset Parent 
        {
            get 
            {
                return this.ParentRowset;
            }
        }
        internal BaseRowset Child
        {
            get 
            {
                return this.ChildRowset;
            }
        }
        internal string RelationName
        {
            get 
            {
                return this.LinkName;
            }
        }

	}

    /// <summary>
    /// Maps rows across an ADO.NET DataRelation. When inverse is set the DataRelation's parent and
    /// child roles are swapped relative to this link's parent and child rowsets.
    /// </summary>
    internal class DataRelationLink : RowRelation 
	{
		private DataRelation relation;

		private bool inverse;
        internal DataRelationLink (SimpleRowset parent, SimpleRowset child, string relName, DataRelation dataRelation, bool inverse) 
            : base (parent, child, relName)
        {
            this.relation = dataRelation;
            this.inverse = inverse;
        }

        internal override void Initialize ()
        {
        }
        /// <summary>
        /// Finds the related row of the child-rowset row at index: its parent row, or with inverse
        /// the first of its child rows. Missing or non-live related rows give -1; otherwise the
        /// related storage row's index is returned.
        /// </summary>
        internal override int GetParentIndex (int index)
        {
            DataRow row = this.ChildRowset.GetDataRow (index);
            DataRow relatedRow = null;
            if (this.inverse)
            {
                DataRow[] childRows = row.GetChildRows (this.relation);
                if (childRows != null && childRows.Length > 0)
                {
                    relatedRow = childRows[0];
                }
            }
            else
            {
                relatedRow = row.GetParentRow (this.relation);
            }

            if (relatedRow == null)
            {
                return -1;
            }

            StorageRow storageRow = (StorageRow)relatedRow;
            if (!storageRow.IsLive)
            {
                return -1;
            }

            return storageRow.RowIndex;
        }
        /// <summary>
        /// Reads the child-rowset row at index. With inverse it returns the indexes of all its
        /// child rows, live or not; otherwise it returns the single live parent's index, or an
        /// empty array.
        /// </summary>
        internal override int[] GetChildIndexes (int index)
        {
            DataRow row = this.ChildRowset.GetDataRow (index);
            int[] indexes;
            if (this.inverse)
            {
                DataRow[] childRows = row.GetChildRows (this.relation);
                if (childRows == null)
                {
                    return new int[0];
                }

                indexes = new int[childRows.Length];
                for (int i = 0; i < childRows.Length; i++)
                {
                    StorageRow childRow = (StorageRow)childRows[i];
                    indexes[i] = childRow.RowIndex;
                }

                return indexes;
            }

            DataRow parentRow = row.GetParentRow (this.relation);
            if (parentRow == null)
            {
                return new int[0];
            }

            StorageRow parentStorageRow = (StorageRow)parentRow;
            if (!parentStorageRow.IsLive)
            {
                return new int[0];
            }

            indexes = new int[1];
            indexes[0] = parentStorageRow.RowIndex;

            return indexes;
        }
        /// <summary>
        /// Reads the parent-rowset row at index and collects indexes of its related rows that are
        /// live. With three related rows where the middle one is not live, the array is trimmed to
        /// two entries.
        /// </summary>
        internal override int[] GetRelatedIndexes (int index)
        {
            DataRow row = this.ParentRowset.GetDataRow (index);
            DataRow[] childRows = this.inverse ? row.GetParentRows (this.relation) : row.GetChildRows (this.relation);
            if (childRows == null)
            {
                return new int[0];
            }

            int[] indexes = new int[childRows.Length];
            int k = 0;
            for (int i = 0; i < childRows.Length; i++)
            {
                StorageRow childRow = (StorageRow)childRows[i];
                if (childRow.IsLive)
                {
                    indexes[k++] = childRow.RowIndex;
                }
            }


            if (k == childRows.Length)
            {
                return indexes;
            }

            int[] trimmed = new int[k];
            Array.Copy (indexes, trimmed, k);

            return trimmed;
        }
        /// <summary>
        /// Copies key values pair by pair: normally source parent columns into target child
        /// columns, with inverse source child columns into target parent columns. The child rowset
        /// is synced with the session afterwards.
        /// </summary>
        internal override void CopyKeys (RowProxy source, RowProxy target)
        {
            for (int i = 0; i < this.relation.ParentColumns.Length; i++)
            {
                target.StorageRow[this.inverse ? this.relation.ParentColumns[i] : this.relation.ChildColumns[i]] = source.StorageRow[this.inverse ? this.relation.ChildColumns[i] : this.relation.ParentColumns[i]];
            }

            this.ChildRowset.SyncSession ();
        }
        internal override ICollection GetChildRecords ()
        {
            return DataRelationLink.GetMatchingFields (this.relation, true, this.inverse);
        }
        internal override ICollection GetParentRecords ()
        {
            return DataRelationLink.GetMatchingFields (this.relation, false, this.inverse);
        }
        /// <summary>
        /// Inverse flips the side asked for. The result lists, in the rowset's column order, the
        /// storage-backed fields whose storage column is one of the relation's columns on that
        /// side.
        /// </summary>
        internal static ICollection GetMatchingFields(DataRelation dataRelation, bool parentSide, bool inverse)
		{
			ArrayList result = new ArrayList();
			if (inverse){
				parentSide = !parentSide;
			}
            RowTable table = (RowTable)(parentSide ? dataRelation.ParentTable : dataRelation.ChildTable);
			DataColumn[] columns = parentSide ? dataRelation.ParentColumns : dataRelation.ChildColumns;
			BaseRowset rowset = table.Rowset;
			foreach (BaseField field in rowset.Columns)
			{
				StorageField storageField = field as StorageField;
				if (storageField == null)
				{
					continue;
				}
				DataColumn dataColumn = table.Columns[storageField.StorageOrdinal];
				foreach (DataColumn column in columns)
				{
					if (column == dataColumn)
					{
						result.Add(storageField);
						break;
					}
				}
			}
			return result;
		}
	}
}
