using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using C1.Util.Localization;
using System.Data;

namespace App.Data
{
	/// <summary>
	/// Represents a row of data in a <b>C1DataTable</b>.
	/// </summary>
	/// <seealso cref="C1DataTable" />
	public class C1DataRow : ICustomTypeDescriptor, System.ComponentModel.IEditableObject, IDataErrorInfo
	{
		/// <summary>
		/// The row that every member of this class reads, writes and forwards to. Until InnerRow is
		/// set, any member that touches it throws NullReferenceException.
		/// </summary>
		RowProxy rowProxy;
		object extendedData;
		
		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone shares the same rowProxy and the same
		/// extendedData reference as this row.
		/// </summary>
		internal virtual C1DataRow CloneRow()
		{
			return (C1DataRow)MemberwiseClone();
		}

		#region shadowing

		/// <summary>
		/// Returns null for any item that is not a RowProxy, including a null item. Otherwise it
		/// returns the user row that the proxy exposes.
		/// </summary>
		public static C1DataRow FromDataItem(object dataItem)
		{
			RowProxy r = dataItem as RowProxy;

			if (r == null)
				return null;
			return r.UserRow2;
		}
		#endregion shadowing

		#region ** implementation of ICustomTypeDescriptor

		/// <summary>
		/// Reports no attributes. Most other descriptor members return null, so TypeDescriptor
		/// falls back to its defaults for them.
		/// </summary>
		AttributeCollection ICustomTypeDescriptor.GetAttributes()
		{
			return new AttributeCollection(new Attribute[0]);
		}

		string ICustomTypeDescriptor.GetClassName()
		{
			return null;
		}

		string ICustomTypeDescriptor.GetComponentName()
		{
			return null;
		}

		TypeConverter ICustomTypeDescriptor.GetConverter()
		{
			return null;
		}

		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
		{
			return null;
		}

		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
		{
			return null;
		}

		object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
		{
			return null;
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return null;
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
		{
			return null;
		}

		/// <summary>
		/// The field descriptors come from the owning rows collection, so a bound view sees one
		/// property for each field of the table.
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			return rowProxy.Rowset2.Rows.GetItemProperties(null);
		}

		/// <summary>
		/// The attribute filter is ignored and the same full collection is returned as in the
		/// overload without attributes.
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
		{
			return rowProxy.Rowset2.Rows.GetItemProperties(null);
		}

		/// <summary>
		/// Descriptors obtained above are evaluated against this row object rather than against the
		/// proxy.
		/// </summary>
		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}
		#endregion

		#region ** implementation of IEditableObject

		void IEditableObject.BeginEdit()
		{
			BeginEdit();
		}

		void IEditableObject.EndEdit()
		{
			EndEdit();
		}

		void IEditableObject.CancelEdit()
		{
			CancelEdit();
		}
		#endregion

		#region ** implementation of IDataErrorInfo
		string IDataErrorInfo.Error
		{
			get { return ((IDataErrorInfo)rowProxy).Error; }
		}

		string IDataErrorInfo.this[string columnName]
		{
			get { return ((IDataErrorInfo)rowProxy)[columnName]; }
		}
		#endregion

		/// <summary>
		/// Gets a value indicating whether a specified row version exists.
		/// </summary>
		/// <param name="version">One of the <b>DataRowVersionEnum</b> values.</param>
		/// <seealso cref="DataRowVersionEnum" />
		[LocalizedDescription("C1DataRow.HasVersion", "Gets a value indicating whether a specified row version exists.")]
		public bool HasVersion(DataRowVersionEnum version)
		{
			return rowProxy.HasVersionRecursive(version);
		}

		/// <summary>
		/// Begins an edit operation on the row.
		/// </summary>
		/// <seealso cref="EndEdit" />
		[LocalizedDescription("C1DataRow.BeginEdit", "Begins an edit operation on the row.")]
		public void BeginEdit()
		{
			// BeginEdit passes false to the proxy. EndEdit and CancelEdit below go through the
			// proxy's IEditableObject implementation instead.
			rowProxy.BeginEditCore(false);
		}

		/// <summary>
		/// Ends the edit on the row
		/// </summary>
		/// <seealso cref="BeginEdit" />
		[LocalizedDescription("C1DataRow.EndEdit", "Ends the edit on the row")]
		public void EndEdit()
		{
			((IEditableObject)rowProxy).EndEdit();
		}

		/// <summary>
		/// Cancels the current edit on the row.
		/// </summary>
		/// <seealso cref="BeginEdit" />
		[LocalizedDescription("C1DataRow.CancelEdit", "Cancels the current edit on the row.")]
		public void CancelEdit()
		{
			((IEditableObject)rowProxy).CancelEdit();
		}

		/// <summary>
		/// Deletes the row.
		/// </summary>
		[LocalizedDescription("C1DataRow.Delete", "Deletes the row.")]
		public void Delete()
		{
			rowProxy.ApplyDelete();
		}

		/// <summary>
		/// Refreshes field values in the row.
		/// </summary>
		[LocalizedDescription("C1DataRow.Refresh", "Refreshes field values in the row.")]
		public void Refresh()
		{
			rowProxy.RefreshOperation();
		}

		/// <summary>
		/// Gets the parent row of this C1DataRow using the specified relation.
		/// </summary>
		[LocalizedDescription("C1DataRow.GetParentRow", "Gets the parent row of this C1DataRow using the specified relation.")]
		public C1DataRow GetParentRow(string relationName)
		{
			// An unknown relation throws ArgumentException with no message. A resolved index
			// outside the related rowset returns null instead of throwing.
			var ptr = rowProxy.Rowset2.FindRelatedRowset(relationName);
			if (ptr == null)
				throw new ArgumentException();

			var ptrPos = rowProxy.Rowset2.ResolveRowIndex(relationName, rowProxy.RowIndex2);
			// Both bounds are checked, so a negative index from ResolveRowIndex means there is no
			// parent.
			if (ptrPos < 0 || ptrPos >= ptr.Rows.Count)
				return null;
			RowProxy trPtr = (RowProxy)ptr.Rows[ptrPos];
			return trPtr.UserRow2;
		}

		/// <summary>
		/// Gets the parent row of this C1DataRow using the specified relation.
		/// </summary>
		[LocalizedDescription("C1DataRow.GetParentRow", "Gets the parent row of this C1DataRow using the specified relation.")]
		public C1DataRow GetParentRow()
		{
			// Passes an empty relation name through unchanged, and the rowset lookup decides what
			// it resolves to.
			return GetParentRow("");
		}

		/// <summary>
		/// Gets the child rows of this C1DataRow using the specified relation.
		/// </summary>
		[LocalizedDescription("C1DataRow.GetChildRows", "Gets the child rows of this C1DataRow using the specified relation.")]
		public C1DataRow[] GetChildRows(string relationName)
		{
			// An unknown relation throws ArgumentException. A null index list gives an empty
			// array, so callers never receive null from here.
			var ptr = rowProxy.Rowset2.FindParentRowset(relationName);
			if (ptr == null)
				throw new ArgumentException();

			var poss = rowProxy.Rowset2.ResolveRowIndexes(relationName, rowProxy.RowIndex2);
			if (poss == null) return new C1DataRow[] {};

			var result = new C1DataRow[poss.Length];
			for (int i = 0; i < poss.Length; i++)
				result[i] = ((RowProxy)ptr.Rows[poss[i]]).UserRow2;
			return result;
		}

		/// <summary>
		/// Gets the child rows of this C1DataRow using the specified relation.
		/// </summary>
		[LocalizedDescription("C1DataRow.GetChildRows", "Gets the child rows of this C1DataRow using the specified relation.")]
		public C1DataRow[] GetChildRows()
		{
			return GetChildRows("");
		}

		/// <summary>
		/// Gets a value indicating whether the specified field contains a null value in this row.
		/// </summary>
		/// <param name="fieldIndex">Field index.</param>
		[LocalizedDescription("C1DataRow.IsNull", "Gets a value indicating whether the specified field contains a null value in this row.")]
		public bool IsNull(int fieldIndex)
		{
			// Compares against DBNull.Value, so a field that holds a C# null does not count as
			// null here.
			return (rowProxy[fieldIndex] == Convert.DBNull);
		}

		/// <summary>
		/// Gets a value indicating whether the specified field contains a null value in this row.
		/// </summary>
		/// <param name="fieldName">Field name.</param>
		[LocalizedDescription("C1DataRow.IsNull", "Gets a value indicating whether the specified field contains a null value in this row.")]
		public bool IsNull(string fieldName)
		{
			return (rowProxy[fieldName] == Convert.DBNull);
		}

		/// <summary>
		/// Sets the value of the specified field to null.
		/// </summary>
		/// <param name="field">DataField.</param>
		[LocalizedDescription("C1DataRow.SetNull", "Sets the value of the specified field to null.")]
		public void SetNull(DataField field)
		{
			// Writes DBNull straight through SetValueInternal, addressed by the field's ordinal.
			rowProxy.SetValueInternal(field.Ordinal, Convert.DBNull);
		}

		/// <summary>
		/// Clears the errors for the row, including the RowError and errors set with SetFieldError.
		/// </summary>
		[LocalizedDescription("C1DataRow.ClearErrors", "Clears the errors for the row, including the RowError and errors set with SetFieldError.")]
		public void ClearErrors()
		{
			// Field errors are cleared first, then the row error is reset to an empty string.
			// Together these cover everything HasErrors checks.
			rowProxy.ClearErrors();
			rowProxy.RowError = "";
		}

		/// <summary>
		/// Gets an array of fields that have errors in this row.
		/// </summary>
		[LocalizedDescription("C1DataRow.GetFieldsInError", "Gets an array of fields that have errors in this row.")]
		public DataField[] GetFieldsInError()
		{
			// A field counts as in error when its error text for this row is non-empty. With no
			// such field the result is an empty DataField array.
			var ar = new ArrayList();
			foreach (BaseField f in rowProxy.Rowset2.Columns)
				if (f.GetText(InnerRow) != "")
					ar.Add(f.DataField);
			return (DataField[])ar.ToArray(typeof(DataField));
		}

		/// <summary>
		/// Gets the error description for a field.
		/// </summary>
		/// <param name="fieldIndex">Field index.</param>
		[LocalizedDescription("C1DataRow.GetFieldError", "Gets the error description for a field.")]
		public string GetFieldError(int fieldIndex)
		{
			// Bad indexes are turned into ArgumentException before the Columns indexer can throw
			// its own exception.
			if (fieldIndex < 0 || fieldIndex >= rowProxy.Rowset2.Columns.Count)
				throw new ArgumentException();
			var f = rowProxy.Rowset2.Columns[fieldIndex].DataField;
			return GetFieldError(f);
		}

		/// <summary>
		/// Gets the error description for a field.
		/// </summary>
		/// <param name="fieldName">Field name.</param>
		[LocalizedDescription("C1DataRow.GetFieldError", "Gets the error description for a field.")]
		public string GetFieldError(string fieldName)
		{
			// IndexOfName returns -1 for an unknown name, and that becomes ArgumentException.
			int ind = rowProxy.Rowset2.Columns.IndexOfName(fieldName);
			if (ind == -1)
				throw new ArgumentException();
			return GetFieldError(ind);
		}

		/// <summary>
		/// Gets the error description for a field.
		/// </summary>
		/// <param name="field">DataField.</param>
		[LocalizedDescription("C1DataRow.GetFieldError", "Gets the error description for a field.")]
		public string GetFieldError(DataField field)
		{
			// A field is rejected unless its DataTable is the same table this row belongs to.
			if (field.DataTable != DataTable)
				throw new ArgumentException(MessageStrings.DataFieldNotInTable);
			return field.Field.GetText(InnerRow);
		}

		/// <summary>
		/// Sets the error description for a field in the row.
		/// </summary>
		/// <param name="fieldIndex">Field index.</param>
		/// <param name="error">Error message.</param>
		[LocalizedDescription("C1DataRow.SetFieldError", "Sets the error description for a field in the row.")]
		public void SetFieldError(int fieldIndex, string error)
		{
			// This overload passes the index on with no range check of its own.
			rowProxy.SetColumnError(fieldIndex, error);
		}

		/// <summary>
		/// Sets the error description for a field in the row.
		/// </summary>
		/// <param name="fieldName">Field name.</param>
		/// <param name="error">Error text.</param>
		[LocalizedDescription("C1DataRow.SetFieldError", "Sets the error description for a field in the row.")]
		public void SetFieldError(string fieldName, string error)
		{
			int ind = rowProxy.Rowset2.Columns.IndexOfName(fieldName);
			if (ind == -1)
				throw new ArgumentException();
			rowProxy.SetColumnError(ind, error);
		}

		/// <summary>
		/// Sets the error description for a field in the row.
		/// </summary>
		/// <param name="field">DataField.</param>
		/// <param name="error">Error text.</param>
		[LocalizedDescription("C1DataRow.SetFieldError", "Sets the error description for a field in the row.")]
		public void SetFieldError(DataField field, string error)
		{
			if (field.DataTable != DataTable)
				throw new ArgumentException(MessageStrings.DataFieldNotInTable);
			rowProxy.SetColumnError(field.Ordinal, error);
		}

		/// <summary>
		/// Gets the C1DataTable to which the row belongs.
		/// </summary>
		/// <seealso cref="C1DataTable" />
		[LocalizedDescription("C1DataRow.DataTable", "Gets the C1DataTable to which the row belongs.")]
		public C1DataTable DataTable
		{
			get { return rowProxy.Rowset2.Table; }
		}

		/// <summary>
		/// Gets or sets the data stored in the row in one of the fields. 
		/// </summary>
		/// <param name="fieldIndex">Field index.</param>
		/// <value>Specifies the index of the field.</value>
		[LocalizedDescription("C1DataRow.Item", "Gets or sets the data stored in the row in one of the fields.")]
		public object this[int fieldIndex]
		{
			get { return rowProxy[fieldIndex]; }
			set { rowProxy[fieldIndex] = value; }
		}

		/// <summary>
		/// Gets or sets the data stored in the row in one of the fields. 
		/// </summary>
		/// <param name="fieldName">Field name.</param>
		/// <value>Data stored in the row.</value>
		[LocalizedDescription("C1DataRow.Item", "Gets or sets the data stored in the row in one of the fields.")]
		public object this[string fieldName]
		{
			get
			{
				return rowProxy[fieldName];
			}
			set
			{
				rowProxy[fieldName] = value;
			}
		}

		/// <summary>
		/// Gets or sets the data stored in the row in one of the fields. 
		/// </summary>
		/// <param name="field">DataField.</param>
		/// <value>Data stored in the row.</value>
		[LocalizedDescription("C1DataRow.Item", "Gets or sets the data stored in the row in one of the fields.")]
		public object this[DataField field]
		{
			get
			{
				// Both the getter and the setter check the field's table, then forward to the int
				// indexer, so they share its notifications.
				if (field.DataTable != DataTable)
					throw new ArgumentException(MessageStrings.DataFieldNotInTable);
				return this[field.Ordinal];
			}
			set
			{
				if (field.DataTable != DataTable)
					throw new ArgumentException(MessageStrings.DataFieldNotInTable);
				this[field.Ordinal] = value;
			}
		}

		/// <summary>
		/// Gets or sets the data stored in the row in one of the fields. 
		/// </summary>
		/// <param name="fieldIndex">Field index.</param>
		/// <param name="version">One of the <b>DataRowVersionEnum</b> values.</param>
		/// <value>Specifies the index of the field.</value>
		/// <seealso cref="DataRowVersionEnum" />
		[LocalizedDescription("C1DataRow.Item", "Gets or sets the data stored in the row in one of the fields.")]
		public object this[int fieldIndex, DataRowVersionEnum version]
		{
			// The indexers that take a version have only a getter, so older versions can be read
			// but not written.
			get
			{
				return rowProxy[fieldIndex, version];
			}
		}

		/// <summary>
		/// Gets or sets the data stored in the row in one of the fields. 
		/// </summary>
		/// <param name="fieldName">Field name.</param>
		/// <param name="version">One of the <b>DataRowVersionEnum</b> values.</param>
		/// <value>Specifies the name of the field.</value>
		/// <seealso cref="DataRowVersionEnum" />
		[LocalizedDescription("C1DataRow.Item", "Gets or sets the data stored in the row in one of the fields.")]
		public object this[string fieldName, DataRowVersionEnum version]
		{
			get
			{
				return rowProxy[fieldName, version];
			}
		}

		/// <summary>
		/// Gets or sets the data stored in the row in one of the fields. 
		/// </summary>
		/// <param name="field">DataField.</param>
		/// <param name="version">One of the <b>DataRowVersionEnum</b> values.</param>
		/// <value>Specifies the field.</value>
		/// <seealso cref="DataRowVersionEnum" />
		[LocalizedDescription("C1DataRow.Item", "Gets or sets the data stored in the row in one of the fields.")]
		public object this[DataField field, DataRowVersionEnum version]
		{
			get
			{
				if (field.DataTable != DataTable)
					throw new ArgumentException(MessageStrings.DataFieldNotInTable);
				return rowProxy[field.Ordinal, version];
			}
		}

		/// <summary>
		/// Gets or sets all of the field values for this row through an array.
		/// </summary>
		[LocalizedDescription("C1DataRow.ItemArray", "Gets or sets all of the field values for this row through an array.")]
		public object[] ItemArray
		{
			get
			{
				// The array length always equals the current column count.
				object[] result = new object[rowProxy.Rowset2.Columns.Count];
				for (int i = 0; i < rowProxy.Rowset2.Columns.Count; i++)
					result[i] = this[i];
				return result;
			}
			set
			{
				// Copies min(column count, value.Length) items. With 5 fields and 3 values, fields
				// 0 to 2 are set and fields 3 and 4 keep their values. Surplus values are ignored.
				// Each item goes through the indexer, so every field raises its own change
				// notifications.
				for (int i = 0; i < rowProxy.Rowset2.Columns.Count && i < value.Length; i++)
					this[i] = value[i];
			}
		}

		/// <summary>
		/// Gets the current state of the row.
		/// </summary>
		/// <seealso cref="DataRowStateEnum" />
		[LocalizedDescription("C1DataRow.RowState", "Gets the current state of the row.")]
		public DataRowStateEnum RowState
		{
			get { return rowProxy.RowState; }
		}

		/// <summary>
		/// Gets a value indicating whether there are errors in some of the row field values.
		/// </summary>
		[LocalizedDescription("C1DataRow.HasErrors", "Gets a value indicating whether there are errors in some of the row field values.")]
		public bool HasErrors
		{
			get
			{
				// The row error is checked first and the method returns early. Field errors are
				// scanned only when the row error is empty.
				if (rowProxy.RowError != "")
					return true;
				foreach (BaseField field in rowProxy.Rowset2.Columns)
					if (field.GetText(InnerRow) != "")
						return true;
				return false;
			}
		}

		/// <summary>
		/// Gets or sets the custom error description for a row.
		/// </summary>
		[LocalizedDescription("C1DataRow.RowError", "Gets or sets the custom error description for a row.")]
		public string RowError
		{
			get { return rowProxy.RowError; }
			set { rowProxy.RowError = value; }
		}

		/// <summary>
		/// For a row in edit mode, gets a value indicating whether at least one of row values has been changed.
		/// </summary>
		[LocalizedDescription("C1DataRow.Modified", "For a row in edit mode, gets a value indicating whether at least one of row values has been changed.")]
		public bool Modified
		{
			// False when no change set exists yet or when it is empty.
			get { return rowProxy.ChangedChildIndexes != null && rowProxy.ChangedChildIndexes.Count != 0; }
		}

		/// <summary>
		/// Every source attached to the table is called in turn. Because val is passed by ref, each
		/// source sees the value left by the one before it.
		/// </summary>
		internal virtual void NotifyBeforeSetField(int index, ref object val)
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseBeforeFieldChange(this, index, ref val);
		}

		internal virtual void NotifySetField(int index, object val, object rawValue)
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseAfterFieldChange(this, index, val, rawValue);
		}

		internal virtual void NotifyBeginEdit()
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseAfterChanges(this);
		}

		internal virtual void NotifyEndEdit()
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseBeforeBeginEdit(this);
		}

		internal virtual void NotifyCancelEdit()
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseAfterBeginEdit(this);
		}

		internal virtual void NotifyBeforeEndEdit(bool needViewOrEdited)
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseBeforeEndEdit(this, needViewOrEdited);
		}

		internal virtual void NotifySetModified(bool yesnoValue)
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseAfterEndEdit(this, yesnoValue);
		}

		internal virtual void NotifyDelete()
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseBeforeCancelEdit(this);
		}

		internal virtual void NotifyRefresh()
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseAfterCancelEdit(this);
		}

		internal virtual void NotifyClearErrors()
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseBeforeEndAddNew(this);
		}

		internal virtual void NotifySetRowError()
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseAfterEndAddNew(this);
		}

		internal virtual void NotifyRowErrorsChanged()
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseBeforeFirstChange(this);
		}

		internal virtual void NotifyAfterFirstChange()
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseAfterFirstChange(this);
		}

		internal virtual void NotifyParentRowChanged(RowProxy row1)
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseAfterAddNewRow(this, row1 == null ? null : row1.UserRow2);
		}

		internal virtual void NotifyRowReset()
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseBeforeDelete(this);
		}

		internal virtual void NotifyItemArraySet(object[] values)
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.RaiseAfterDelete(this, values);
		}

		internal virtual void NotifyGetChildRows(ref ArrayList rowCollection, string relationName)
		{
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.OnGetChildRows(this, ref rowCollection, relationName);
		}

		/// <summary>
		/// row starts out null, and each source overwrites it in turn. The last source wins, and
		/// with no sources the result is null.
		/// </summary>
		internal virtual void NotifyGetParentRow(out C1DataRow row, string relationName)
		{
			row = null;
			foreach (BaseDataTableSource dv in DataTable.Sources)
				dv.OnGetParentRow(this, out row, relationName);
		}

		///<remarks> For technical use only.</remarks>
		///<param name="fieldIndex">The <see cref="DataField"/> Ordinal.</param>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public object GetFieldValueNotNull(int fieldIndex)
		{
			// Always reads the Current version. The true flag is what separates this call from a
			// plain indexer read.
			return rowProxy.GetConvertedValue(fieldIndex, false, DataRowVersionEnum.Current, true);
		}

		///<remarks> For technical use only.</remarks>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public void SetFieldValue(int fieldIndex, object val)
		{
			this[fieldIndex] = val;
		}

		///<remarks> For technical use only.</remarks>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public bool IsFieldValueNull(int fieldIndex)
		{
			// Same DBNull reference test as IsNull, so C# null counts as not null.
			return this.IsNull(fieldIndex);
		}

		///<remarks> For technical use only.</remarks>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public void SetFieldValueNull(int fieldIndex)
		{
			// The index is not range checked here, and the Columns indexer decides what an invalid
			// index does.
			BaseField df = rowProxy.Rowset2.Columns[fieldIndex];
			SetNull(df.DataField);
		}

		///<remarks> For technical use only.</remarks>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public bool CheckFullRowsetName(string diagramName, string entityName)
		{
			string dn, en;
			// Both names must match exactly, using ordinal string equality.
			this.rowProxy.Rowset2.GetNames(out dn, out en);
			return diagramName == dn && entityName == en;
		}

		/// <summary>
		/// Gets the position of the row in the C1DataRowCollection.
		/// </summary>
		[LocalizedDescription("C1DataRow.Ordinal", "Gets the position of the row in the C1DataRowCollection.")]
		public int Ordinal
		{
			// The index held by the proxy, so it follows whatever the rowset assigns.
			get { return rowProxy.RowIndex2; }
		}

		/// <summary>
		/// Gets a collection of custom user information associated with the row.
		/// </summary>
		[LocalizedDescription("C1DataRow.ExtendedData", "Gets a collection of custom user information associated with the row.")]
		public object ExtendedData
		{
			// Stored only on this object. Copies made by CloneRow share the same reference.
			get { return this.extendedData; }
			set { this.extendedData = value; }
		}

		internal RowProxy InnerRow
		{
			// Rebinding this property points every member of the row at a different proxy.
			get { return rowProxy; }
			set { rowProxy = value; }
		}
	}
}
