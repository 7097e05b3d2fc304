/*
 * Translates between this library's row enums and their ADO.NET counterparts, and supplies the
 * binding plumbing that lets bound controls read and write row values, walk a row list and sort
 * rows by key. DataEnumMapper is stateless. FieldPropertyDescriptor2 exposes one field of RowProxy
 * rows through the PropertyDescriptor model and sends any failure to the owning data set's error
 * event. RowEnumerator and RowKeyComparer both read from a BindingRowList, the first by index and
 * the second through the key values of its rows.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace App.Data {

	//--------------------------------------------------------------
	#region LowLevel Utility

	/// <summary>Static utility functions for converting between enums, and ADO.NET equivalents.</summary>
	internal class DataEnumMapper {
		#region ** DataRowVersionEnum, ADO.NET's DataRowVersion
		/// <summary>
		/// Each named ADO.NET version maps to the member of the same name; a value outside the four
		/// cases falls through to Current instead of throwing.
		/// </summary>
		internal static DataRowVersionEnum FromDataRowVersion(DataRowVersion v) {
			switch (v) {
				case DataRowVersion.Current: return DataRowVersionEnum.Current;
				case DataRowVersion.Default: return DataRowVersionEnum.Default;
				case DataRowVersion.Original: return DataRowVersionEnum.Original;
				case DataRowVersion.Proposed: return DataRowVersionEnum.Proposed;
			}
			return DataRowVersionEnum.Current;
		}
		/// <summary>
		/// Has the same fallback in the other direction, so any unmatched value comes back as
		/// DataRowVersion.Current.
		/// </summary>
		internal static DataRowVersion ToDataRowVersion(DataRowVersionEnum version) {
			switch (version) {
				case DataRowVersionEnum.Current: return DataRowVersion.Current;
				case DataRowVersionEnum.Default: return DataRowVersion.Default;
				case DataRowVersionEnum.Original: return DataRowVersion.Original;
				case DataRowVersionEnum.Proposed: return DataRowVersion.Proposed;
			}
			return DataRowVersion.Current;
		}
		#endregion
		
		#region ** DataRowStateEnum, ADO.NET's DataRowState
		/// <summary>
		/// Any state outside the five listed, such as a combined flag value, is reported as
		/// Unchanged.
		/// </summary>
		internal static DataRowStateEnum FromDataRowState(DataRowState state) {
			switch (state) {
				case DataRowState.Added: return DataRowStateEnum.Added;
				case DataRowState.Deleted: return DataRowStateEnum.Deleted;
				case DataRowState.Detached: return DataRowStateEnum.Detached;
				case DataRowState.Modified: return DataRowStateEnum.Modified;
				case DataRowState.Unchanged: return DataRowStateEnum.Unchanged;
			}
			return DataRowStateEnum.Unchanged;
		}
		internal static DataRowState ToDataRowState(DataRowStateEnum dataRowStateEnum) {
			switch (dataRowStateEnum) {
				case DataRowStateEnum.Added: return DataRowState.Added;
				case DataRowStateEnum.Deleted: return DataRowState.Deleted;
				case DataRowStateEnum.Detached: return DataRowState.Detached;
				case DataRowStateEnum.Modified: return DataRowState.Modified;
				case DataRowStateEnum.Unchanged: return DataRowState.Unchanged;
			}
			return DataRowState.Unchanged;
		}
		#endregion
		
		#region ** DataViewRowStateEnum, ADO.NET's DataViewRowState
		/// <summary>
		/// There is no switch here: the cast keeps the underlying number, so the mapping is right
		/// only while both enums use the same values, and any combination of bits passes through
		/// unchanged.
		/// </summary>
		internal static DataViewRowStateEnum FromDataViewRowState(DataViewRowState state) {
			return (DataViewRowStateEnum) state;
		}
		internal static DataViewRowState ToDataViewRowState(DataViewRowStateEnum state) {
			return (DataViewRowState) state;
		}
		#endregion
	}	//DataEnumMapper

	/// <summary>Represents a <see cref="ICustomTypeDescriptor"/> interface.</summary>
	/// <remarks>Used internally.</remarks>
	internal class FieldPropertyDescriptor2 : PropertyDescriptor {
		#region ** fields
		private BaseField field;
		private int ordinal;
		#endregion
		
		#region ** constructor
		/// <summary>
		/// The ordinal is read once here, so every later GetValue and SetValue uses the position
		/// the field had when the descriptor was built.
		/// </summary>
		internal FieldPropertyDescriptor2(BaseField fld) : base(fld.Name, null) {
			this.field = fld;
			this.ordinal = fld.Ordinal;
		}
		#endregion
		
		#region ** PropertyDescriptor overrides
		public override Type ComponentType { get {return typeof(C1DataRow);} }

		public override bool IsReadOnly { get {return this.field.IsReadOnly;} }

		public override Type PropertyType { get {return this.field.DataType;} }

		/// <summary>
		/// An empty schema caption falls back to the field name; for example, caption "" and name
		/// "Qty" displays "Qty".
		/// </summary>
		public override string DisplayName {
			get {
				if (field.SchemaField.Caption != "")
					return field.SchemaField.Caption;
				return field.Name;
			}
		}
 
		/// <summary>
		/// Returns DBNull.Value for a component that is not a RowProxy, for a locked row, and for a
		/// failed read once ReportError has handled it without rethrowing.
		/// </summary>
		public override object GetValue(object component) {
			try {
				var c1DataRow = component as RowProxy;
				if (c1DataRow == null || c1DataRow.IsLocked)
					return DBNull.Value;
				return c1DataRow.GetCurrentValue(ordinal);
				
			} catch(Exception e) {
				ReportError(e);
				return DBNull.Value;
			}
		}

		/// <summary>
		/// The direct cast means a component of another type raises InvalidCastException, which the
		/// catch hands to ReportError like any other write failure.
		/// </summary>
		public override void SetValue(object component, object value) {
			try {
				RowProxy row = (RowProxy) component;
				row.SetValueInternal(ordinal, value);
			} catch(Exception e) {
				ReportError(e);
			}
		}

		/// <summary>
		/// Values can never be reset or serialized through this descriptor, so ResetValue is left
		/// empty to match.
		/// </summary>
		public override bool CanResetValue(object component) {
			return false;
		}

		public override void ResetValue(object component) {
		}

		public override bool ShouldSerializeValue(object component) {
			return false;
		}
		#endregion
		
		#region ** private

		/// <summary>
		/// With a data set attached, the exception goes to its error event and is swallowed here;
		/// without one, it is thrown to the caller of GetValue or SetValue.
		/// </summary>
		private void ReportError(Exception e) {
			C1DataSet cs = field.Table.DataSet;
			if (cs != null)
				cs.RaiseError(DataSetEventStatusEnum.ErrorsOccured, e);
			else
				throw e;
		}
		#endregion
		
	}	//FieldPropertyDescriptor2


	/// <summary><see cref="IEnumerator"/> support for <see cref="BindingRowList"/></summary>
	internal class RowEnumerator : System.Collections.IEnumerator {
		#region ** fields
		private BindingRowList collection;
		private int pos;
		#endregion
		
		#region ** constructor		
		internal RowEnumerator(BindingRowList collection) {
			this.collection = collection;
			// Starts before the first row, so the first MoveNext lands on index 0.
			this.pos = -1;
		}
		#endregion
		
		#region ** IEnumerator methods

		/// <summary>
		/// Pre-increments: with Count 3 the calls return true for positions 0, 1 and 2 and false
		/// from then on; Count is read again on each call.
		/// </summary>
		public bool MoveNext() {
			return ++pos < collection.Count;
		}

		public void Reset() {
			pos = -1;
		}
  
		public object Current {
			get { return collection[pos]; }
		}
		#endregion
	}	//RowEnumerator


	/// <summary><see cref="IComparer"/> for sorting rows by their key fields.</summary>
    internal class RowKeyComparer : System.Collections.IComparer {
		#region ** fields
		private BindingRowList rows;
		private BaseField[] keyFields;
		#endregion
		
		#region ** constructor		
		internal RowKeyComparer(BindingRowList rows, BaseField[] keyFields) {
			this.rows = rows;
			this.keyFields = keyFields;
			// A null key list means rows are compared on every field of the rowset.
			if (this.keyFields == null)
				this.keyFields = this.rows.Rowset.Fields;
		}
		#endregion
		
		#region ** IComparer implementation
		/// <summary>
		/// Each side may be a RowProxy, keyed on keyFields, or a raw object[] of values keyed
		/// against the whole rowset; any other non-null type fails the object[] cast.
		/// </summary>
		public int Compare(Object x, Object y) {
			var dataRow = x as RowProxy;
			var dataRow1 = y as RowProxy;
			var sd = dataRow != null ? new KeyValue(dataRow, this.keyFields) : new KeyValue((object[])x, this.rows.Rowset);
			var ss = dataRow1 != null ? new KeyValue(dataRow1, this.keyFields) : new KeyValue((object[])y, this.rows.Rowset);
			// if data is missing, we can't sort this object, so we'll just return 0 indicating bottomline equal (stable sort)
			if (sd.Count == 0 || ss.Count != sd.Count) 
				return 0;

			// Reached only when both keys have the same non-zero count; the ordering itself comes
			// from KeyValue.CompareTo.
			return sd.CompareTo(ss);
		}
		#endregion
    }	//RowKeyComparer

	#endregion
}
