using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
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

		internal RowsetSession(C1DataSet dataSet, DataSet exposedDataSet, DataSet internalDataSet)
		{
			_dataSet = dataSet;
			_exposedDataSet = exposedDataSet;
			_internalDataSet = internalDataSet;
		}

		#region rowsets and storage

		internal void AddRowset(BaseRowset rowset)
		{
			throw new NotImplementedException();
		}

		/// <summary>All rowsets attached to the session.</summary>
		internal IEnumerable Tables
		{
			get { throw new NotImplementedException(); }
		}

		internal void RestoreObjectsFromStorage(bool c)
		{
			throw new NotImplementedException();
		}

		internal void ExposeObjects()
		{
			throw new NotImplementedException();
		}

		internal void EnsureTablesAndRelations(bool c)
		{
			throw new NotImplementedException();
		}

		internal void MovingDataInDataSets(DataSet exposedDataSet, DataSet internalDataSet)
		{
			throw new NotImplementedException();
		}

		internal void ReleaseDataSets()
		{
			throw new NotImplementedException();
		}

		internal void PreventingObjectToStorageMovement()
		{
			throw new NotImplementedException();
		}

		internal void AllowingObjectToStorageMovement()
		{
			throw new NotImplementedException();
		}

		internal void _StorageToObjectsMovementAllowed(bool c)
		{
			throw new NotImplementedException();
		}

		internal void OnDataSetChanged()
		{
			throw new NotImplementedException();
		}

		internal void AcceptChanges()
		{
			throw new NotImplementedException();
		}

		internal void RejectChanges()
		{
			throw new NotImplementedException();
		}

		internal void DeleteServiceConnections()
		{
			throw new NotImplementedException();
		}

		internal void CheckInterValService()
		{
			throw new NotImplementedException();
		}

		/// <summary>Brings the session up to date; Version then tells its state.</summary>
		internal void Refresh()
		{
			throw new NotImplementedException();
		}

		internal long Version
		{
			get { throw new NotImplementedException(); }
		}

		#endregion

		#region reading and row edits

		internal void EnterRead()
		{
			throw new NotImplementedException();
		}

		internal void ExitRead()
		{
			throw new NotImplementedException();
		}

		/// <summary>Marks the storage row being written until EndRowEdit; see CurrentEditRow.</summary>
		internal void BeginRowEdit(StorageRow row)
		{
			throw new NotImplementedException();
		}

		internal void EndRowEdit()
		{
			throw new NotImplementedException();
		}

		/// <summary>The storage row between BeginRowEdit and EndRowEdit; null outside.</summary>
		internal StorageRow CurrentEditRow
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>Reports a change of a storage row that is not the row being edited.</summary>
		internal void DescendantStoreRowChanged(BaseRowset rowset, ListChangedType changeType, int rowNo, DependencyState state, BaseRowset sourceRowset, RowProxy sourceRow, BaseField sourceField, RowsetRelation sourceRef)
		{
			throw new NotImplementedException();
		}

		/// <summary>Enters the session for a change; paired with bzw.</summary>
		internal void bzv()
		{
			throw new NotImplementedException();
		}

		internal void bzw()
		{
			throw new NotImplementedException();
		}

		#endregion

		#region action contexts and execution mode

		internal ActionContext GetActionContext()
		{
			throw new NotImplementedException();
		}

		internal ActionContext GetCurrentContext()
		{
			throw new NotImplementedException();
		}

		/// <summary>The action context of the running action; null when none runs.</summary>
		internal ActionContext cae()
		{
			throw new NotImplementedException();
		}

		/// <summary>Registers a new action context (see cad).</summary>
		internal void cac(ActionContext context)
		{
			throw new NotImplementedException();
		}

		/// <summary>Removes an action context when its top-level run ends.</summary>
		internal void cad(ActionContext context)
		{
			throw new NotImplementedException();
		}

		/// <summary>When set, field sets collected by a finished run go to cai.</summary>
		internal bool dmf
		{
			get { throw new NotImplementedException(); }
		}

		internal void cai(RowFieldSetCollection fieldSets)
		{
			throw new NotImplementedException();
		}

		internal void PushExecutionMode(EditMode mode)
		{
			throw new NotImplementedException();
		}

		internal void PopExecutionMode()
		{
			throw new NotImplementedException();
		}

		internal EditMode CurrentExecutionMode
		{
			get { throw new NotImplementedException(); }
		}

		#endregion

		#region notifications

		internal ListChangedFlags NotificationMode
		{
			get { return _notificationMode; }
			set { _notificationMode = value; }
		}

		/// <summary>While set, no list change is raised.</summary>
		internal bool dmg
		{
			get { throw new NotImplementedException(); }
		}

		internal bool SuppressNotifications
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		internal bool ChangeInProgress
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		internal void ClearNotificationObjects()
		{
			throw new NotImplementedException();
		}

		#endregion

		internal C1DataSet DataSet
		{
			get { return _dataSet; }
		}

		internal bool EnforceConstraints
		{
			get { return _enforceConstraints; }
			set { _enforceConstraints = value; }
		}
	}
}
