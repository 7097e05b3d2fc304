using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Threading;
using App.Data;

namespace C1.Data.Internal
{
	/// <summary>
	/// The rowsets of one data set session: their storage, the action contexts of the threads
	/// that change them, the execution mode and the notifications.
	/// </summary>
	public class RowsetSession
	{
		internal C1DataSet _dataSet;
		internal bool _enforceConstraints;
		/// <summary>Cleared while a virtual segment is copied into the session.</summary>
		internal bool m_asyncMode;
		/// <summary>Set while a fill writes rows into the storage.</summary>
		internal bool _WriteToNotification;
		private DataSet _exposedDataSet;
		private DataSet _internalDataSet;
		private ListChangedFlags _notificationMode;

		// The rowsets attached to the session, in the order they were attached.
		private ArrayList _rowsets = new ArrayList();
		// The action context of each thread that runs an action (see RegisterContext, RemoveContext).
		private Hashtable _contexts = new Hashtable();
		// Storage rows being written between BeginRowEdit and EndRowEdit, innermost on top.
		private Stack _editRows = new Stack();
		private Stack _executionModes = new Stack();
		private long _version;
		// Depth of the Preventing/AllowingObjectToStorageMovement brackets.
		private int _preventDepth;
		private bool _storageToObjectsAllowed = true;
		private bool _suppressNotifications;
		private bool _changeInProgress;
		// Field sets collected while ChangeInProgress is set; they are run when it is cleared.
		private RowFieldSetCollection _pendingFieldSets;

		internal RowsetSession(C1DataSet dataSet, DataSet exposedDataSet, DataSet internalDataSet)
		{
			_dataSet = dataSet;
			_exposedDataSet = exposedDataSet;
			_internalDataSet = internalDataSet;
		}

		#region rowsets and storage

		internal void AddRowset(BaseRowset rowset)
		{
			if (_rowsets.IndexOf(rowset) == -1)
			{
				_rowsets.Add(rowset);
			}
		}

		/// <summary>All rowsets attached to the session.</summary>
		internal IEnumerable Tables
		{
			get { return _rowsets; }
		}

		/// <summary>
		/// Builds the row objects of every rowset again from the rows of its storage table, deleted
		/// rows included when includeDeleted is set (an update needs them).
		/// </summary>
		internal void RestoreObjectsFromStorage(bool includeDeleted)
		{
			// All lists are emptied before any is rebuilt, because wrapping a storage row also adds
			// rows to the rowsets that share or follow that storage.
			foreach (BaseRowset rowset in _rowsets)
			{
				rowset.ClearRows();
			}
			foreach (BaseRowset rowset in _rowsets)
			{
				rowset.Rebuild(includeDeleted);
			}
			foreach (BaseRowset rowset in _rowsets)
			{
				rowset.ResetRows();
			}
		}

		/// <summary>Rebuilds the row objects of a session whose storage was filled elsewhere and tells the bound lists.</summary>
		internal void ExposeObjects()
		{
			RestoreObjectsFromStorage(false);
			OnDataSetChanged();
		}

		/// <summary>
		/// Puts every storage table and data relation back into the session's data sets when they
		/// are missing, and sets the constraint checking of both data sets.
		/// </summary>
		internal void EnsureTablesAndRelations(bool enforceConstraints)
		{
			foreach (BaseRowset rowset in _rowsets)
			{
				if (object.ReferenceEquals(rowset.StorageRowset, rowset) && rowset.Storage2 != null && rowset.Storage2.DataSet == null)
				{
					(rowset is SimpleRowset ? _exposedDataSet : _internalDataSet).Tables.Add(rowset.Storage2);
				}
			}
			_exposedDataSet.EnforceConstraints = enforceConstraints && _enforceConstraints;
			_internalDataSet.EnforceConstraints = enforceConstraints && _enforceConstraints;
		}

		/// <summary>
		/// Points every rowset at the tables of the same names in the new data sets and builds its
		/// row objects again from their rows.
		/// </summary>
		internal void MovingDataInDataSets(DataSet exposedDataSet, DataSet internalDataSet)
		{
			foreach (BaseRowset rowset in _rowsets)
			{
				if (rowset.Storage2 == null)
				{
					continue;
				}
				DataSet target = object.ReferenceEquals(rowset.Storage2.DataSet, _exposedDataSet) ? exposedDataSet : internalDataSet;
				if (target.Tables.IndexOf(rowset.Storage2.TableName) != -1)
				{
					rowset.BindDataSet(target);
				}
			}
			_exposedDataSet = exposedDataSet;
			_internalDataSet = internalDataSet;
			RestoreObjectsFromStorage(false);
		}

		/// <summary>Drops the rows of every rowset and releases the data sets; the session is not used after this.</summary>
		internal void ReleaseDataSets()
		{
			DeleteServiceConnections();
			foreach (BaseRowset rowset in _rowsets)
			{
				rowset.ClearRows();
			}
			_exposedDataSet.Dispose();
			_internalDataSet.Dispose();
		}

		/// <summary>While a fill or merge writes the storage, no list change is raised (see NotificationsBlocked).</summary>
		internal void PreventingObjectToStorageMovement()
		{
			_preventDepth++;
		}

		/// <summary>Ends PreventingObjectToStorageMovement; the outermost end tells the bound lists to reset.</summary>
		internal void AllowingObjectToStorageMovement()
		{
			if (--_preventDepth == 0)
			{
				OnDataSetChanged();
			}
		}

		/// <summary>
		/// Called once the rowsets are built: prepares their key fields and rules (a full check when
		/// the rows are shown to a data set, false on a server or scratch session) and tells whether
		/// the bound lists are notified.
		/// </summary>
		internal void _StorageToObjectsMovementAllowed(bool allowed)
		{
			_storageToObjectsAllowed = allowed;
			foreach (BaseRowset rowset in _rowsets)
			{
				rowset.Validate(allowed);
			}
		}

		/// <summary>Tells the lists bound to every rowset that all their rows changed.</summary>
		internal void OnDataSetChanged()
		{
			if (!_storageToObjectsAllowed || NotificationsBlocked)
			{
				return;
			}
			foreach (BaseRowset rowset in _rowsets)
			{
				rowset.Rows.FireListChanged(DependencyState.None, ListChangedType.Reset, -1);
			}
		}

		internal void AcceptChanges()
		{
			foreach (BaseRowset rowset in _rowsets)
			{
				rowset.AcceptEdits(false);
			}
		}

		internal void RejectChanges()
		{
			foreach (BaseRowset rowset in _rowsets)
			{
				rowset.RejectEdits(false);
			}
			// Rejecting drops added rows from the storage, so the row objects are built again.
			RestoreObjectsFromStorage(false);
			OnDataSetChanged();
		}

		/// <summary>Stops the background fetches and timers of the virtual rowsets.</summary>
		internal void DeleteServiceConnections()
		{
			foreach (BaseRowset rowset in _rowsets)
			{
				if (rowset.Diagram != null)
				{
					rowset.Diagram.ResetState();
				}
			}
		}

		/// <summary>Lets each virtual rowset that is not consolidated check whether it must fetch more rows.</summary>
		internal void CheckInterValService()
		{
			foreach (BaseRowset rowset in _rowsets)
			{
				if (rowset.Diagram != null && !rowset.Diagram.IsSuspended)
				{
					rowset.Diagram.CheckFetchThreshold();
				}
			}
		}

		/// <summary>Brings the session up to date; Version then tells its state.</summary>
		internal void Refresh()
		{
			System.Threading.Interlocked.Increment(ref _version);
		}

		internal long Version
		{
			get { return System.Threading.Interlocked.Read(ref _version); }
		}

		#endregion

		#region reading and row edits

		internal void EnterRead()
		{
			Monitor.Enter(this);
		}

		internal void ExitRead()
		{
			Monitor.Exit(this);
		}

		/// <summary>Marks the storage row being written until EndRowEdit; see CurrentEditRow.</summary>
		internal void BeginRowEdit(StorageRow row)
		{
			_editRows.Push(row);
		}

		internal void EndRowEdit()
		{
			_editRows.Pop();
		}

		/// <summary>The storage row between BeginRowEdit and EndRowEdit; null outside.</summary>
		internal StorageRow CurrentEditRow
		{
			get { return _editRows.Count == 0 ? null : (StorageRow)_editRows.Peek(); }
		}

		/// <summary>Reports a change of a storage row that is not the row being edited.</summary>
		internal void DescendantStoreRowChanged(BaseRowset rowset, ListChangedType changeType, int rowNo, DependencyState state, BaseRowset sourceRowset, RowProxy sourceRow, BaseField sourceField, RowsetRelation sourceRef)
		{
			rowset.RaiseListChanged(changeType, rowNo, state, sourceRowset, sourceRow, sourceField, sourceRef);
		}

		/// <summary>Enters the session for a change; paired with ExitChange.</summary>
		internal void EnterChange()
		{
			Monitor.Enter(this);
		}

		internal void ExitChange()
		{
			Monitor.Exit(this);
		}

		#endregion

		#region action contexts and execution mode

		/// <summary>The action context of the running action; null when none runs.</summary>
		internal ActionContext GetActionContext()
		{
			lock (_contexts)
			{
				return (ActionContext)_contexts[Thread.CurrentThread];
			}
		}

		internal ActionContext GetCurrentContext()
		{
			return GetActionContext();
		}

		/// <summary>Registers a new action context (see RemoveContext).</summary>
		internal void RegisterContext(ActionContext context)
		{
			lock (_contexts)
			{
				_contexts[Thread.CurrentThread] = context;
			}
		}

		/// <summary>Removes an action context when its top-level run ends.</summary>
		internal void RemoveContext(ActionContext context)
		{
			lock (_contexts)
			{
				if (_contexts[context.OwnerThread] == context)
				{
					_contexts.Remove(context.OwnerThread);
				}
			}
		}

		/// <summary>While ChangeInProgress is set, field sets collected by a finished run come here.</summary>
		internal void AddPendingFieldSets(RowFieldSetCollection fieldSets)
		{
			if (_pendingFieldSets == null)
			{
				_pendingFieldSets = new RowFieldSetCollection();
			}
			_pendingFieldSets.AddAll(fieldSets);
		}

		/// <summary>Sets how actions started by a running action are queued: Immediate runs them nested, Deferred after the running one.</summary>
		internal void PushExecutionMode(EditMode mode)
		{
			_executionModes.Push(mode);
			ApplyExecutionMode();
		}

		internal void PopExecutionMode()
		{
			_executionModes.Pop();
			ApplyExecutionMode();
		}

		internal EditMode CurrentExecutionMode
		{
			get { return _executionModes.Count == 0 ? EditMode.Immediate : (EditMode)_executionModes.Peek(); }
		}

		private void ApplyExecutionMode()
		{
			ActionContext context = GetActionContext();
			if (context != null)
			{
				context.ExecutionMode = CurrentExecutionMode;
			}
		}

		#endregion

		#region notifications

		internal ListChangedFlags NotificationMode
		{
			get { return _notificationMode; }
			set { _notificationMode = value; }
		}

		/// <summary>While set, no list change is raised.</summary>
		internal bool NotificationsBlocked
		{
			get { return _suppressNotifications || _preventDepth > 0 || _WriteToNotification; }
		}

		/// <summary>Stops list change notifications; clearing it resets the bound lists.</summary>
		internal bool SuppressNotifications
		{
			get { return _suppressNotifications; }
			set
			{
				bool wasSuppressed = _suppressNotifications;
				_suppressNotifications = value;
				if (wasSuppressed && !value)
				{
					OnDataSetChanged();
				}
			}
		}

		/// <summary>Defers the row updates (AfterChanges) of finished actions; clearing it runs them.</summary>
		internal bool ChangeInProgress
		{
			get { return _changeInProgress; }
			set
			{
				_changeInProgress = value;
				if (!value && _pendingFieldSets != null)
				{
					RowFieldSetCollection fieldSets = _pendingFieldSets;
					_pendingFieldSets = null;
					new RowUpdateBatch(this, fieldSets, ActionPhase.Default).Execute();
				}
			}
		}

		/// <summary>Ends a write of rows by code (see RowsetFiller): the rowsets are reset and the bound lists told.</summary>
		internal void ClearNotificationObjects()
		{
			foreach (BaseRowset rowset in _rowsets)
			{
				rowset.ResetRows();
			}
			OnDataSetChanged();
		}

		#endregion

		internal C1DataSet DataSet
		{
			get { return _dataSet; }
		}

		internal bool EnforceConstraints
		{
			get { return _enforceConstraints; }
			set
			{
				// The relation constraints live in the session's data sets, which follow the flag.
				_enforceConstraints = value;
				_exposedDataSet.EnforceConstraints = value;
				_internalDataSet.EnforceConstraints = value;
			}
		}
	}
}
