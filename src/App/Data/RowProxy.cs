/*
 * Wraps one StorageRow of a BaseRowset so data binding can edit it, read its columns as properties
 * and read its errors. BeginEdit, EndEdit, CancelEdit and RequestModification each build an
 * ActionItem and run it, catching any exception and passing it to ReportError instead of throwing.
 * The internal steps (EnterEdit, CommitChanges, RejectEditCore, MarkForModification,
 * AcceptChangesRecursive, RejectChangesInternal) also apply themselves to the row that each
 * relation in Rowset.ChildLinkList returns for the same RowIndex. Edit state is shared with the
 * rowset through Rowset.EditingRowsView, and kept on the row in changedIndexes,
 * isModificationRequested and the add-new flags. The virtual members in the middle only forward to
 * hooks on UserRow.
 */
using System;
using System.ComponentModel;
using bx = App.Data.CommitStep;
using bz = App.Data.ChildLoadStep;
using ca = App.Data.SaveStep;

namespace App.Data
{
	internal class RowProxy : System.ComponentModel.IEditableObject, IC1EditableObject, System.ComponentModel.ICustomTypeDescriptor, System.ComponentModel.IDataErrorInfo
	{
		/// <summary>
		/// RowIndex is copied from the storage row once, here; later changes through RowIndex2 do
		/// not touch storageRow.RowIndex.
		/// </summary>
		internal RowProxy(BaseRowset rowset, StorageRow storageRow, C1DataRow userRowObj)
		{
			Rowset = rowset;
			RowIndex = storageRow.RowIndex;
			UserRow = userRowObj;
			this.storageRow = storageRow;
		}
		/// <summary>
		/// Apart from the two GetProperties overloads and GetPropertyOwner, the descriptor members
		/// return an empty attribute set or null.
		/// </summary>
		System.ComponentModel.AttributeCollection System.ComponentModel.ICustomTypeDescriptor.GetAttributes()
		{
			return new System.ComponentModel.AttributeCollection(new System.Attribute[]{});
		}
		string System.ComponentModel.ICustomTypeDescriptor.GetClassName()
		{
			return null;
		}
		string System.ComponentModel.ICustomTypeDescriptor.GetComponentName()
		{
			return null;
		}
		System.ComponentModel.TypeConverter System.ComponentModel.ICustomTypeDescriptor.GetConverter()
		{
			return null;
		}
		System.ComponentModel.EventDescriptor System.ComponentModel.ICustomTypeDescriptor.GetDefaultEvent()
		{
			return null;
		}
		System.ComponentModel.PropertyDescriptor System.ComponentModel.ICustomTypeDescriptor.GetDefaultProperty()
		{
			return null;
		}
		object System.ComponentModel.ICustomTypeDescriptor.GetEditor(System.Type c)
		{
			return null;
		}
		System.ComponentModel.EventDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetEvents()
		{
			return null;
		}
		System.ComponentModel.EventDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetEvents(System.Attribute[] c)
		{
			return null;
		}
		/// <summary>
		/// Properties come from the rowset's list, so binding sees the rowset's columns and not
		/// RowProxy's own members.
		/// </summary>
		System.ComponentModel.PropertyDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetProperties()
		{
			return Rowset.Rows.GetItemProperties(null);
		}
		/// <summary>
		/// The attribute filter is ignored; both overloads return the same collection.
		/// </summary>
		System.ComponentModel.PropertyDescriptorCollection System.ComponentModel.ICustomTypeDescriptor.GetProperties(System.Attribute[] c)
		{
			return Rowset.Rows.GetItemProperties(null);
		}
		/// <summary>
		/// Returning the proxy makes the descriptors from GetProperties act on this row.
		/// </summary>
		object System.ComponentModel.ICustomTypeDescriptor.GetPropertyOwner(System.ComponentModel.PropertyDescriptor c)
		{
			return this;
		}
		/// <summary>
		/// Binding always passes true, which lets the edit be deferred and makes this row current.
		/// </summary>
		void System.ComponentModel.IEditableObject.BeginEdit()
		{
			this.BeginEditCore(true);
		}
		internal void BeginEditCore(bool c)
		{
			// While the rowset has a list change pending, the row is only parked in PendingRowRef
			// and nothing else happens.
			if (c && Rowset.ListChangePendingFlag)
			{
				Rowset.PendingRowRef = this;
				return;
			}
			DataRowStateEnum d = this.RowState;
			// A row being added reports Detached from RowState, so it is skipped here too.
			if (this.IsLocked || d == DataRowStateEnum.Detached)
			{
				return;
			}
			if (d == DataRowStateEnum.Deleted)
			{
				return;
			}
			// An existing Proposed version means an edit is already open, so the step is not run
			// twice.
			if (storageRow.HasVersion(System.Data.DataRowVersion.Proposed))
			{
				return;
			}
			try
			{
				// A failure is reported, not thrown, and the code still goes on to make the row
				// current below.
				ActionItem e = new bx(this, ActionPhase.All);
				e.Execute();
			}
			catch (System.Exception f)
			{
				this.ReportError(f);
			}
			if (c)
			{
				Rowset.CurrentRowRef = this;
			}
		}
		/// <summary>
		/// Child rows enter edit before this row; the IndexOf check keeps the row in
		/// EditingRowsView once, and storageRow.BeginEdit runs only when no edit is open.
		/// </summary>
		internal void EnterEdit()
		{
			this.CheckDisposed();
			foreach (RowsetRelation c in Rowset.ChildLinkList)
			{
				RowProxy d = c.GetRow(RowIndex);
				if (d == null)
				{
					continue;
				}
				d.EnterEdit();
			}
			if (Rowset.EditingRowsView.IndexOf(this) == -1)
			{
				Rowset.EditingRowsView.Add(this);
			}
			if (!storageRow.HasVersion(System.Data.DataRowVersion.Proposed))
			{
				storageRow.BeginEdit();
			}
		}
		/// <summary>
		/// With no Proposed version there is no open edit, so the call does nothing. A new row is
		/// committed through CommitEdit; any other row runs a bz action.
		/// </summary>
		void System.ComponentModel.IEditableObject.EndEdit()
		{
			try
			{
				this.CheckDisposed();
				if (!storageRow.HasVersion(System.Data.DataRowVersion.Proposed))
				{
					return;
				}
				if (this.RowState == DataRowStateEnum.Deleted)
				{
					return;
				}
				if (isAddingNew)
				{
					this.CommitEdit();
				}
				else
				{
					ActionItem c = new bz(this, ActionPhase.All);
					c.Execute();
				}
			}
			catch (System.Exception d)
			{
				this.ReportError(d);
			}
		}
		internal void CommitEdit()
		{
			// The false flag and plain Execute set this apart from CommitAddNewIfValid, which
			// passes true and runs the action through ExecuteIn.
			ActionItem c = new AutoCommitRowAction(this, ActionPhase.All, false);
			c.Execute();
		}
		internal void ReEnterEdit()
		{
			this.CheckDisposed();
			// The open-edit state and the modification flag are captured before EndEdit. The row
			// re-enters edit only if it was editing, and it keeps its mark whatever EndEdit did to
			// the flag.
			bool c = storageRow.HasVersion(System.Data.DataRowVersion.Proposed);
			bool d = isModificationRequested;
			((System.ComponentModel.IEditableObject)this).EndEdit();
			if (c)
			{
				this.EnterEdit();
			}
			isModificationRequested = d;
		}
		internal void CommitChanges(BaseRowset c, RowProxy d, RowsetRelation e)
		{
			this.CheckDisposed();
			// Children are committed first with the same originator arguments and their own
			// relation.
			foreach (RowsetRelation f in Rowset.ChildLinkList)
			{
				RowProxy g = f.GetRow(RowIndex);
				if (g == null)
				{
					continue;
				}
				g.CommitChanges(c, d, f);
			}
			// The add-new-twice case is worked out before EndEdit, so that it can raise ItemAdded
			// below in place of ItemChanged.
			bool i = addNewPending && (Rowset.CurrentSession.NotificationMode & ListChangedFlags.NotifyAddNewTwice) != 0;
			if (storageRow.HasVersion(System.Data.DataRowVersion.Proposed))
			{
				// Read before EndEdit. A row that had nothing to accept, such as an Unchanged row
				// with no tracked columns, is accepted again after the commit.
				bool m = this.HasUnacceptedChanges;
				// Views of a changed column are refreshed only when Proposed and Current differ; a
				// column set from 5 back to 5 causes no refresh. Rows without a Current version
				// skip this.
				if (changedIndexes != null && storageRow.HasVersion(System.Data.DataRowVersion.Current))
				{
					foreach (int o in changedIndexes)
					{
						StorageField p = Rowset.Columns[o] as StorageField;
						if (p == null || p.RowViews == null)
						{
							continue;
						}
						foreach (EventSink r in p.RowViews)
						{
							if (storageRow[p.StorageOrdinal, System.Data.DataRowVersion.Proposed].Equals(storageRow[p.StorageOrdinal, System.Data.DataRowVersion.Current]))
							{
								continue;
							}
							r.Refresh(true);
						}
					}
				}
				// The session call pairs with EndRowEdit in the finally block, so it is undone even
				// if EndEdit throws.
				Rowset.CurrentSession.BeginRowEdit(storageRow);
				try
				{
					storageRow.EndEdit();
				}
				finally
				{
					Rowset.CurrentSession.EndRowEdit();
				}
				// ItemChanged needs the NotifyEndEdit mode and pending changes.
				if (!i && (Rowset.CurrentSession.NotificationMode & ListChangedFlags.NotifyEndEdit) != 0 && this.HasPendingChanges)
				{
					Rowset.RaiseListChanged(System.ComponentModel.ListChangedType.ItemChanged, RowIndex, DependencyState.Changed, c, d, null, e);
				}
				if (!m)
				{
					storageRow.AcceptChanges();
				}
			}
			// This runs even when no edit was open, and then refreshes every view of each tracked
			// column without comparing versions.
			if (i)
			{
				Rowset.RaiseListChanged(System.ComponentModel.ListChangedType.ItemAdded, RowIndex, DependencyState.Changed, c, d, null, e);
				if (changedIndexes != null)
				{
					foreach (int t in changedIndexes)
					{
						StorageField x = Rowset.Columns[t] as StorageField;
						if (x == null || x.RowViews == null)
						{
							continue;
						}
						foreach (EventSink y in x.RowViews)
						{
							y.Refresh(true);
						}
					}
				}
			}
			// This comes last because HasPendingChanges, read above, depends on the state that
			// RemoveFromChangedRows clears.
			addNewPending = false;
			this.RemoveFromChangedRows();
		}
		/// <summary>
		/// Takes the row out of the rowset's editing list and clears the tracked columns and the
		/// modification flag.
		/// </summary>
		internal void RemoveFromChangedRows()
		{
			int c = Rowset.EditingRowsView.IndexOf(this);
			if (c != -1)
			{
				Rowset.EditingRowsView.RemoveAt(c);
			}
			changedIndexes = null;
			isModificationRequested = false;
		}
		/// <summary>
		/// Deleted rows are ignored; otherwise a ca action runs and any failure is reported.
		/// </summary>
		void System.ComponentModel.IEditableObject.CancelEdit()
		{
			try
			{
				if (this.RowState == DataRowStateEnum.Deleted)
				{
					return;
				}
				ActionItem c = new ca(this, ActionPhase.All);
				c.Execute();
			}
			catch (System.Exception d)
			{
				this.ReportError(d);
			}
		}
		internal void RejectEditCore(BaseRowset c, RowProxy d, RowsetRelation e)
		{
			// Children are walked from the last relation to the first.
			for (int f = Rowset.ChildLinkList.Count - 1; f >= 0; f--)
			{
				RowsetRelation g = (RowsetRelation)Rowset.ChildLinkList[f];
				RowProxy i = g.GetRow(RowIndex);
				if (i == null)
				{
					continue;
				}
				i.RejectEditCore(c, d, g);
			}
			if (!isAddingNew)
			{
				this.ClearErrors();
			}
			// A rowset that is not its own StorageRowset only lets the originating row go past
			// this point.
			if (Rowset.StorageRowset != Rowset && d != this)
			{
				return;
			}
			// Cancelling a row that is still being added ends add-new and deletes it from the
			// rowset.
			if (isAddingNew)
			{
				this.EndAddNew();
				Rowset.DeleteAt(RowIndex);
				return;
			}
			this.CheckDisposed();
			if (Rowset.EditingRowsView.IndexOf(this) == -1)
			{
				return;
			}
			// Captured before RemoveFromChangedRows clears it, so ItemChanged is raised only when
			// something had been pending.
			bool m = this.HasPendingChanges;
			this.RemoveFromChangedRows();
			storageRow.CancelEdit();
			if (m)
			{
				Rowset.RaiseListChanged(System.ComponentModel.ListChangedType.ItemChanged, RowIndex, DependencyState.Changed, c, d, null, e);
			}
			// The row goes back into edit, so after a reject it is still editing, now with the
			// original values.
			this.EnterEdit();
		}
		/// <summary>
		/// Nesting counter read through NotificationSuspendCount; each call must be paired with
		/// ResumeNotifications.
		/// </summary>
		internal void SuspendNotifications()
		{
			notificationSuspendCount++;
		}
		internal void ResumeNotifications()
		{
			notificationSuspendCount--;
		}
		void IC1EditableObject.RequestModification()
		{
			try
			{
				// A second request is a no-op. The read-only exception below is caught and
				// reported, so callers never see it.
				if (isModificationRequested)
				{
					return;
				}
				if (Rowset.IsReadOnly)
				{
					throw new DisabledOperationException(Rowset.Table, OperationEnum.Modify);
				}
				if (!storageRow.HasVersion(System.Data.DataRowVersion.Proposed))
				{
					((System.ComponentModel.IEditableObject)this).BeginEdit();
				}
				ActionItem c = new TableAction(this, ActionPhase.All);
				c.Execute();
			}
			catch (System.Exception d)
			{
				this.ReportError(d);
			}
		}
		/// <summary>
		/// A read-only rowset makes this a silent no-op. The mark spreads to children except
		/// through relations flagged IsModifyDisabled.
		/// </summary>
		internal void MarkForModification()
		{
			if (Rowset.IsReadOnly)
			{
				return;
			}
			this.CheckDisposed();
			isModificationRequested = true;
			foreach (RowsetRelation c in Rowset.ChildLinkList)
			{
				if (c.IsModifyDisabled)
				{
					continue;
				}
				RowProxy d = c.GetRow(RowIndex);
				if (d != null)
				{
					d.MarkForModification();
				}
			}
		}
		string System.ComponentModel.IDataErrorInfo.Error
		{
			get
			{
				// RowError also takes in child row errors, so a child's error shows on the parent.
				return this.RowError;
			}
		}
		string System.ComponentModel.IDataErrorInfo.this[string columnName]
		{
			get
			{
				return this.UserRow2.GetFieldError(columnName);
			}
		}
		internal object GetValueInternal(int c, bool d, DataRowVersionEnum e, bool f)
		{
			this.CheckDisposed();
			BaseField g = Rowset.Columns[c];
			return g.GetValue(this, d, e, f, true);
		}
		/// <summary>
		/// A value whose type already matches is returned unchanged; DBNull becomes the
		/// DefaultValues default for the column type; anything else goes through Convert.ChangeType
		/// with the rowset culture.
		/// </summary>
		internal object GetConvertedValue(int c, bool d, DataRowVersionEnum e, bool f)
		{
			this.CheckDisposed();
			BaseField g = Rowset.Columns[c];
			object i = g.GetValue(this, d, e, f, true);
			if (i.GetType() == g.DataType)
			{
				return i;
			}
			if (i == System.Convert.DBNull)
			{
				return DefaultValues.GetDefaultValue(g.DataType);
			}
			return System.Convert.ChangeType(i, g.DataType, Rowset.Culture);
		}
		internal void SetValueInternal(int c, object d)
		{
			this.CheckDisposed();
			// Unlike the binding entry points, this throws straight to the caller.
			if (Rowset.IsReadOnly)
			{
				throw new DisabledOperationException(Rowset.Table, OperationEnum.Modify);
			}
			BaseField e = Rowset.Columns[c];
			// Trailing NUL characters are trimmed from string values, so "ab\0\0" is stored as
			// "ab".
			if (e.DataType == typeof(string) && d.GetType() == typeof(string))
			{
				string f = (string)d;
				if (f.Length != 0 && f[f.Length - 1] == '\0')
				{
					d = f.TrimEnd('\0');
				}
			}
			// A value of another type is converted with the rowset culture, for example "42" into
			// an Int32 column gives 42. If conversion fails, a value that
			// DefaultValues.IsEmptyValue accepts becomes DBNull, and anything else is rethrown.
			if (!d.GetType().Equals(e.DataType) && !d.Equals(System.Convert.DBNull))
			{
				try
				{
					d = System.Convert.ChangeType(d, e.DataType, Rowset.Culture);
				}
				catch (System.Exception g)
				{
					if (DefaultValues.IsEmptyValue(d))
					{
						d = System.Convert.DBNull;
					}
					else
					{
						throw g;
					}
				}
			}
			// Writing the current value again does nothing: no action and no notification. This
			// check comes before the read-only-unless-new test, so such a write never throws.
			if (this.GetCurrentValue(c).Equals(d))
			{
				return;
			}
			if (!isAddingNew && e.IsReadOnlyUnlessNew)
			{
				throw new DisabledOperationException(Rowset.Table, OperationEnum.Modify);
			}
			// The write itself goes through a FieldValueAction.
			ActionItem i = new FieldValueAction(this, c, d, ActionPhase.All);
			i.Execute();
		}
		internal object GetCurrentValue(int c)
		{
			return this.GetValueInternal(c, false, DataRowVersionEnum.Current, true);
		}
		/// <summary>
		/// Any old error on the column is cleared before the hook runs; the hook may replace the
		/// value through the ref argument.
		/// </summary>
		internal virtual void ColumnChanging(int c, ref object d)
		{
			this.CheckDisposed();
			this.SetColumnError(c, "");
			UserRow.NotifyBeforeSetField(c, ref d);
		}
		/// <summary>
		/// Each member from here to ValidateRow forwards to exactly one UserRow hook, for example
		/// ResetRow raises NotifyBeginEdit and SaveRow raises NotifyCancelEdit; being virtual, a
		/// subclass can intercept the call first.
		/// </summary>
		internal virtual void WriteFieldValues(int c, object d, object e)
		{
			this.CheckDisposed();
			UserRow.NotifySetField(c, d, e);
		}
		internal virtual void ResetRow()
		{
			this.CheckDisposed();
			UserRow.NotifyBeginEdit();
		}
		internal virtual void CalculateRow()
		{
			this.CheckDisposed();
			UserRow.NotifyEndEdit();
		}
		internal virtual void SaveRow()
		{
			this.CheckDisposed();
			UserRow.NotifyCancelEdit();
		}
		internal virtual void SetRowFlag(bool c)
		{
			this.CheckDisposed();
			UserRow.NotifyBeforeEndEdit(c);
		}
		internal virtual void SetReadOnly(bool c)
		{
			this.CheckDisposed();
			UserRow.NotifySetModified(c);
		}
		internal virtual void ClearData()
		{
			this.CheckDisposed();
			UserRow.NotifyDelete();
		}
		internal virtual void ReloadRow()
		{
			this.CheckDisposed();
			UserRow.NotifyRefresh();
		}
		internal virtual void LockUpdate()
		{
			this.CheckDisposed();
			UserRow.NotifyClearErrors();
		}
		internal virtual void MarkUnchanged()
		{
			this.CheckDisposed();
			UserRow.NotifySetRowError();
		}
		internal virtual void UnlinkRow()
		{
			this.CheckDisposed();
			UserRow.NotifyRowErrorsChanged();
		}
		internal virtual void NotifyRowChanged()
		{
			this.CheckDisposed();
			UserRow.NotifyAfterFirstChange();
		}
		internal virtual void AttachChildRow(RowProxy c)
		{
			this.CheckDisposed();
			UserRow.NotifyParentRowChanged(c);
		}
		internal virtual void ValidateRow()
		{
			this.CheckDisposed();
			UserRow.NotifyRowReset();
		}
		internal virtual void SetItemArray(object[] c)
		{
			UserRow.NotifyItemArraySet(c);
		}
		/// <summary>
		/// The list is passed by ref, so the hook may replace it and not just fill it.
		/// </summary>
		internal virtual void FillList(ref System.Collections.ArrayList c, string d)
		{
			UserRow.NotifyGetChildRows(ref c, d);
		}
		internal virtual void FindUserRow(out C1DataRow c, string d)
		{
			UserRow.NotifyGetParentRow(out c, d);
		}
		internal void RefreshOperation()
		{
			this.CheckDisposed();
			ActionItem c = new RowChangeNotifier(this, ActionPhase.All);
			c.Execute();
		}
		internal bool HasVersionOfColumn(DataRowVersionEnum c, int d)
		{
			this.CheckDisposed();
			BaseField e = Rowset.Columns[d];
			return e.HasVersion(RowIndex, c);
		}
		internal bool HasVersionOfColumnByName(DataRowVersionEnum c, string d)
		{
			this.CheckDisposed();
			BaseField e = Rowset.Columns[d];
			return e.HasVersion(RowIndex, c);
		}
		/// <summary>
		/// A rowset with no child links answers from its own storage row. Otherwise the answer is
		/// true only if every relation yields a child that has the version, and this row's own
		/// storage is not consulted. With two links where the second returns no row, the result is
		/// false.
		/// </summary>
		internal bool HasVersionRecursive(DataRowVersionEnum c)
		{
			this.CheckDisposed();
			if (Rowset.ChildLinkList.Count == 0)
			{
				return storageRow.HasVersion(DataEnumMapper.ToDataRowVersion(c));
			}
			foreach (RowsetRelation d in Rowset.ChildLinkList)
			{
				RowProxy e = d.GetRow(RowIndex);
				if (e != null && e.HasVersionRecursive(c))
				{
					continue;
				}
				return false;
			}
			return true;
		}
		internal void AcceptChangesRecursive()
		{
			// The finally block keeps EnterChange and ExitChange paired; each child opens its own
			// nested pair.
			Rowset.CurrentSession.EnterChange();
			try
			{
				this.CheckDisposed();
				storageRow.AcceptChanges();
				foreach (RowsetRelation c in Rowset.ChildLinkList)
				{
					RowProxy d = c.GetRow(RowIndex);
					if (d == null)
					{
						continue;
					}
					d.AcceptChangesRecursive();
				}
			}
			finally
			{
				Rowset.CurrentSession.ExitChange();
			}
		}
		internal void RejectRowChanges()
		{
			Rowset.CurrentSession.EnterChange();
			try
			{
				this.CheckDisposed();
				// Rows that are Added or Detached in storage are removed through
				// DeleteInTransaction rather than rejected.
				if (storageRow.RowState == System.Data.DataRowState.Detached || storageRow.RowState == System.Data.DataRowState.Added)
				{
					Rowset.DeleteInTransaction(Rowset, RowIndex, true, true);
				}
				else
				{
					this.RejectChangesInternal(Rowset, this, null);
				}
			}
			finally
			{
				Rowset.CurrentSession.ExitChange();
			}
		}
		/// <summary>
		/// Each child raises its ItemChanged before the parent raises its own, which comes last.
		/// </summary>
		internal void RejectChangesInternal(BaseRowset c, RowProxy d, RowsetRelation e)
		{
			storageRow.RejectChanges();
			foreach (RowsetRelation f in Rowset.ChildLinkList)
			{
				RowProxy g = f.GetRow(RowIndex);
				if (g == null)
				{
					continue;
				}
				g.RejectChangesInternal(c, d, f);
			}
			Rowset.RaiseListChanged(System.ComponentModel.ListChangedType.ItemChanged, RowIndex, DependencyState.Changed, c, d, null, e);
		}
		internal void ApplyDelete()
		{
			ActionItem c = new RowSnapshotAction(this, ActionPhase.All);
			c.Execute();
		}
		internal void DeleteRowChecked()
		{
			// The AllowDelete check throws before anything is changed; after the delete, every
			// source of the table is told to leave the row.
			if (!Rowset.AllowDelete)
			{
				throw new DisabledOperationException(Rowset.Table, OperationEnum.Delete);
			}
			this.CheckDisposed();
			Rowset.DeleteInTransaction(Rowset, RowIndex, false, false);
			foreach (BaseDataTableSource c in Rowset.Table.Sources)
			{
				c.PrepareLeavingRow();
			}
		}
		internal void SetColumnError(int c, string d)
		{
			// Null is treated as "", and clearing an error when no list exists returns without any
			// notification.
			if (d == null)
			{
				d = "";
			}
			if (errorList == null)
			{
				if (d.Length == 0)
				{
					return;
				}
				errorList = new System.Collections.ArrayList();
			}
			// The list grows with null slots up to the ordinal; setting column 3 on an empty list
			// adds four entries.
			while (c >= errorList.Count)
			{
				errorList.Add(null);
			}
			// A message equal to the one the user row already reports causes no update or event.
			if (d == UserRow.GetFieldError(c))
			{
				return;
			}
			errorList[c] = d;
			bool m = false;
			for (int n = 0; !m && n < errorList.Count; n++)
			{
				if (errorList[n] == null)
				{
					continue;
				}
				m = true;
			}
			if (!m)
			{
				errorList = null;
			}
			Rowset.UpdateErrorState(this, false);
			Rowset.RaiseListChanged(System.ComponentModel.ListChangedType.ItemChanged, RowIndex, DependencyState.Changed, Rowset, this, null, null);
		}
		/// <summary>
		/// ItemChanged is raised even when the row had no column errors.
		/// </summary>
		internal void ClearErrors()
		{
			errorList = null;
			Rowset.UpdateErrorState(this, true);
			Rowset.RaiseListChanged(System.ComponentModel.ListChangedType.ItemChanged, RowIndex, DependencyState.Changed, Rowset, this, null, null);
		}
		/// <summary>
		/// isLocked is set only here and nothing in this class clears it. Locked rows are skipped
		/// by BeginEditCore and CommitAddNewIfValid.
		/// </summary>
		internal void LockRow(bool c)
		{
			isLocked = true;
			if (!c)
			{
				Rowset.UpdateErrorState(this, true);
			}
		}
		internal void EndAddNew()
		{
			if (isAddingNew && addNewLinks != null)
			{
				// Always takes the first link; the loop ends only because UnregisterAddNewLink
				// removes that entry.
				while (addNewLinks.Count != 0)
				{
					ProxyRowChange c = (ProxyRowChange)addNewLinks[0];
					c.ProxyRowset.ResetAddNew(this, c.RowNumber);
					this.UnregisterAddNewLink(c.ProxyRowset);
				}
			}
			isAddingNew = false;
			isCommittingNew = false;
		}
		internal void CheckDisposed()
		{
		}
		/// <summary>
		/// Columns are recorded only while an edit is open, each ordinal once; the list drives view
		/// refreshes in CommitChanges and HasPendingChanges.
		/// </summary>
		internal void TrackChangedIndex(int c)
		{
			if (!storageRow.HasVersion(System.Data.DataRowVersion.Proposed))
			{
				return;
			}
			if (changedIndexes == null)
			{
				changedIndexes = new System.Collections.ArrayList();
			}
			if (changedIndexes.IndexOf(c) == -1)
			{
				changedIndexes.Add(c);
			}
		}
		internal void RegisterAddNewLink(EventSink c, int d)
		{
			if (addNewLinks == null)
			{
				addNewLinks = new NotifierList();
			}
			addNewLinks.AddNotifier(c, this, d);
		}
		/// <summary>
		/// Call this only after RegisterAddNewLink has created the list.
		/// </summary>
		internal void UnregisterAddNewLink(EventSink c)
		{
			addNewLinks.RemoveNotifier(c);
		}
		internal BoundDataView GetExtension(string c)
		{
			if (extensions == null)
			{
				return null;
			}
			return extensions[c] as BoundDataView;
		}
		internal void SetExtension(string c, BoundDataView d)
		{
			if (extensions == null)
			{
				extensions = new System.Collections.Specialized.ListDictionary();
			}
			// ListDictionary.Add throws on a duplicate key, so each name can be set once.
			extensions.Add(c, d);
		}
		internal void ClearExtensions()
		{
			if (extensions == null)
			{
				return;
			}
			// Links the added rows of every stored view, but keeps the dictionary.
			foreach (BoundDataView c in extensions.Values)
			{
				c.LinkAddedRows();
			}
		}
		internal RowProxy FindChildRow(RowsetRelation c)
		{
			foreach (RowsetRelation d in Rowset.ChildLinkList)
			{
				RowProxy e = d.FindRowVia(this, c);
				if (e == null)
				{
					continue;
				}
				return e;
			}
			return null;
		}
		internal RowProxy FindRowByName(string c, System.Type d)
		{
			// Matches on the exact runtime type and a case-sensitive name compare, then searches
			// down the child links in order.
			if (Rowset.GetType() == d && string.Compare(Rowset.RowsetName, c) == 0)
			{
				return this;
			}
			foreach (RowsetRelation e in Rowset.ChildLinkList)
			{
				RowProxy f = e.FindRowByTable(this, c, d);
				if (f == null)
				{
					continue;
				}
				return f;
			}
			return null;
		}
		/// <summary>
		/// Stops at the first relation that returns true, so later relations are not called.
		/// </summary>
		internal bool HasRelatedChanges(RowsetRelation c, int d)
		{
			foreach (RowsetRelation e in Rowset.ChildLinkList)
			{
				if (!e.SetRelatedRow(this, c, d))
				{
					continue;
				}
				return true;
			}
			return false;
		}
		internal bool HasRelatedField(string c, System.Type d, int e, bool f)
		{
			foreach (RowsetRelation g in Rowset.ChildLinkList)
			{
				if (!g.SetRelatedRowByName(this, c, d, e, f))
				{
					continue;
				}
				return true;
			}
			return false;
		}
		internal void CommitAddNewIfValid()
		{
			// Only an unlocked row that is being added, and not already committing, is considered,
			// and only if the rowset has AutoEndAddNew.
			if (isLocked || !isAddingNew || isCommittingNew || !Rowset.AutoEndAddNew)
			{
				return;
			}
			object[] values = Rowset.GetValues(RowIndex);
			bool canCommit = values != null && values.Length != 0;
			// A null or empty value array, or any empty value, blocks the commit; if the second of
			// three values is empty, checking stops at index 1.
			for (int valueIndex = 0; canCommit && valueIndex < values.Length; valueIndex++)
			{
				if (DefaultValues.IsEmptyValue(values[valueIndex]))
				{
					canCommit = false;
				}
			}
			for (int columnIndex = 0; canCommit && columnIndex < Rowset.Columns.Count; columnIndex++)
			{
				BaseField column = Rowset.Columns[columnIndex];
				if (!column.AllowsDbNull && DefaultValues.IsEmptyValue(this[columnIndex]))
				{
					canCommit = false;
				}
			}
			// A child waits while the parent row of any of its add-new links is itself still being
			// added.
			if (addNewLinks != null)
			{
				foreach (ProxyRowChange link in addNewLinks)
				{
					RowProxy parentRow = link.ProxyRowset.ParentRow;
					if (parentRow != null && parentRow.IsAddingNew)
					{
						canCommit = false;
					}
				}
			}
			if (canCommit)
			{
				ActionItem action = new AutoCommitRowAction(this, ActionPhase.All, true);
				action.ExecuteIn(false, EditMode.AutoCommit);
			}
		}
		internal bool HasChildChanges()
		{
			bool c = false;
			// Every relation is queried, with no early exit, and the result is true if any of them
			// reports changes.
			foreach (RowsetRelation d in Rowset.ChildLinkList)
			{
				if (!d.HasChildChanges(this))
				{
					continue;
				}
				c = true;
			}
			return c;
		}
		/// <summary>
		/// With no DataSet on the table, the error is dropped.
		/// </summary>
		private void ReportError(System.Exception c)
		{
			C1DataSet d = Rowset.Table.DataSet;
			if (d != null)
			{
				d.RaiseError(DataSetEventStatusEnum.ErrorsOccured, c);
			}
		}
		internal object this[int c]
		{
			get
			{
				return this.GetCurrentValue(c);
			}
			set
			{
				this.SetValueInternal(c, value);
			}
		}
		internal object this[string c]
		{
			get
			{
				BaseField d = Rowset.Columns[c];
				return this.GetCurrentValue(d.Ordinal);
			}
			set
			{
				BaseField d = Rowset.Columns[c];
				this.SetValueInternal(d.Ordinal, value);
			}
		}
		/// <summary>
		/// The versioned indexers are read-only and pass true where the plain indexers pass false.
		/// </summary>
		internal object this[int c, DataRowVersionEnum version]
		{
			get
			{
				return this.GetValueInternal(c, true, version, true);
			}
		}
		internal object this[string c, DataRowVersionEnum version]
		{
			get
			{
				BaseField d = Rowset.Columns[c];
				return this.GetValueInternal(d.Ordinal, true, version, true);
			}
		}
		internal DataRowStateEnum RowState
		{
			get
			{
				// A row being added reports Detached even if storage says Added, and storage
				// states Added, Deleted and Detached come before any child check.
				if (isAddingNew)
				{
					return DataRowStateEnum.Detached;
				}
				System.Data.DataRowState c = storageRow.RowState;
				if (c == System.Data.DataRowState.Added)
				{
					return DataRowStateEnum.Added;
				}
				if (c == System.Data.DataRowState.Deleted)
				{
					return DataRowStateEnum.Deleted;
				}
				if (c == System.Data.DataRowState.Detached)
				{
					return DataRowStateEnum.Detached;
				}
				// Once child links exist, this row's own Modified state does not count: Modified
				// is reported only if some child is Modified or has enum value 0, and otherwise
				// Unchanged.
				if (Rowset.ChildLinkList.Count == 0)
				{
					return DataEnumMapper.FromDataRowState(c);
				}
				foreach (RowsetRelation d in Rowset.ChildLinkList)
				{
					RowProxy e = d.GetRow(RowIndex);
					if (e == null)
					{
						continue;
					}
					DataRowStateEnum f = e.RowState;
					if (f != DataRowStateEnum.Modified && (int)f != 0)
					{
						continue;
					}
					return DataRowStateEnum.Modified;
				}
				return DataRowStateEnum.Unchanged;
			}
		}
		internal BaseRowset Rowset2
		{
			get
			{
				return Rowset;
			}
		}
		internal int RowIndex2
		{
			get
			{
				return RowIndex;
			}
			set
			{
				RowIndex = value;
			}
		}
		internal bool IsLocked
		{
			get
			{
				return isLocked;
			}
		}
		internal StorageRow StorageRow
		{
			get
			{
				return storageRow;
			}
		}
		internal C1DataRow UserRow2
		{
			get
			{
				return UserRow;
			}
		}
		internal bool IsAddingNew
		{
			get
			{
				return isAddingNew;
			}
			// Setting true also raises addNewPending, which stays set after this flag is cleared
			// until CommitChanges resets it.
			set
			{
				isAddingNew = value;
				if (isAddingNew)
				{
					addNewPending = true;
				}
			}
		}
		internal bool IsCommittingNew
		{
			get
			{
				return isCommittingNew;
			}
			set
			{
				isCommittingNew = value;
			}
		}
		internal string RowError
		{
			get
			{
				// The row's own error comes first, then the first non-empty child error in link
				// order, else "".
				string c = storageRow.RowError;
				if (c != null && c != "")
				{
					return c;
				}
				foreach (RowsetRelation d in Rowset.ChildLinkList)
				{
					RowProxy e = d.GetRow(RowIndex);
					if (e == null)
					{
						continue;
					}
					c = e.RowError;
					if (c == null || c == "")
					{
						continue;
					}
					string f = c;
					return f;
				}
				return "";
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				// Compared before assigning, so ItemChanged is raised only on a real change, while
				// the error state is always updated.
				bool c = value != storageRow.RowError;
				storageRow.RowError = value;
				Rowset.UpdateErrorState(this, false);
				if (c)
				{
					Rowset.RaiseListChanged(System.ComponentModel.ListChangedType.ItemChanged, RowIndex, DependencyState.Changed, Rowset, this, null, null);
				}
			}
		}
		internal System.Collections.ArrayList ErrorList
		{
			get
			{
				return errorList;
			}
		}
		internal System.Collections.ArrayList ChangedChildIndexes
		{
			get
			{
				return changedIndexes;
			}
		}
		internal bool HasPendingChanges
		{
			get
			{
				// Pending means explicitly requested or columns tracked. A freshly Added row with
				// no edits has unaccepted changes but none pending.
				return isModificationRequested || (changedIndexes != null && changedIndexes.Count != 0);
			}
		}
		internal bool HasUnacceptedChanges
		{
			get
			{
				return storageRow.RowState != System.Data.DataRowState.Unchanged || (changedIndexes != null && changedIndexes.Count != 0);
			}
		}
		internal NotifierList AddNewLinks
		{
			get
			{
				return addNewLinks;
			}
		}
		internal int NotificationSuspendCount
		{
			get
			{
				return notificationSuspendCount;
			}
		}
		protected BaseRowset Rowset;
		protected int RowIndex;
		protected C1DataRow UserRow;
		protected StorageRow storageRow;
		protected bool isAddingNew;
		protected bool addNewPending;
		protected bool isCommittingNew;
		protected bool isLocked;
		/// <summary>
		/// Indexed by column ordinal; null means the row has no column errors.
		/// </summary>
		protected System.Collections.ArrayList errorList;
		/// <summary>
		/// Ordinals of the columns written during the open edit, each once.
		/// </summary>
		protected System.Collections.ArrayList changedIndexes;
		protected bool isModificationRequested;
		protected int notificationSuspendCount;
		protected NotifierList addNewLinks;
		protected System.Collections.Specialized.ListDictionary extensions;
	}
}
