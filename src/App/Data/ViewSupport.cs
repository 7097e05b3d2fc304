/*
 * Supports list binding over BoundDataView rows. DefaultValues treats null, DBNull and "" alike
 * and supplies a typed default for a field type. SortColumnCollection parses a sort string into
 * SortColumn entries, each of which resolves its column index against a rowset. RowComparer walks
 * those entries to order RowProxy rows, key arrays or single values. FieldPropertyDescriptor3 and
 * RelationPropertyDescriptor expose a row's fields and child relations as bindable properties, and
 * send read and write failures to the owning dataset's error event. ViewEnumerator walks a view by
 * position, and RowTypeDescriptor describes a row through the view's item properties.
 */
using System;
using System.Data;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;

using C1.Data.SchemaObjects;
using C1.Data.Design;

using ADODB;

namespace App.Data
{
	/// <summary>
	/// Helpers for empty values and type defaults.
	/// </summary>
	
		internal class DefaultValues
	{

#region Null-value methods

		// Unified way to treat DBNull, null, and ""
		internal static bool IsEmptyValue(object c)
		{
			// A whitespace-only string is not empty here; only a zero-length one is.
			return (c == null || c == System.Convert.DBNull || (c is string && ((string)c).Length == 0));
		}

		/// <summary>
		/// Switches on the TypeCode, so each numeric case returns a boxed zero of that exact type:
		/// Int32 gives a boxed int 0, not a long. Enum types report their underlying type's code,
		/// so they get a boxed number rather than an enum value. DateTime gives today's date,
		/// String gives "", Guid gives Guid.Empty, and any other type or a null Type gives null.
		/// </summary>
		internal static object GetDefaultValue(Type c)
		{
			switch (System.Type.GetTypeCode(c))
			{
				case TypeCode.Boolean:
					// A new TypedDefaults is built on every call, so DateTimeValue is taken fresh
					// from the clock each time.
					return new TypedDefaults().BooleanValue;
				case TypeCode.Byte:
					return new TypedDefaults().ByteValue;
				case TypeCode.Char:
					return new TypedDefaults().CharValue;
				case TypeCode.DateTime:
					return new TypedDefaults().DateTimeValue;
				case TypeCode.Decimal:
					return new TypedDefaults().DecimalValue;
				case TypeCode.Double:
					return new TypedDefaults().DoubleValue;
				case TypeCode.Int16:
					return new TypedDefaults().Int16Value;
				case TypeCode.Int32:
					return new TypedDefaults().Int32Value;
				case TypeCode.Int64:
					return new TypedDefaults().Int64Value;
				case TypeCode.DBNull:
					return System.Convert.DBNull;
				case TypeCode.SByte:
					return new TypedDefaults().SByteValue;
				case TypeCode.Single:
					return new TypedDefaults().SingleValue;
				case TypeCode.String:
					return new TypedDefaults().StringValue;
				case TypeCode.UInt16:
					return new TypedDefaults().UInt16Value;
				case TypeCode.UInt32:
					return new TypedDefaults().UInt32Value;
				case TypeCode.UInt64:
					return new TypedDefaults().UInt64Value;
				default:
					if (c == typeof(Guid))
						return Guid.Empty;
					else
						return null;
			}			
		}
#endregion

		/// <summary>
		/// The numeric fields keep the language's zero defaults, so only DateTimeValue and
		/// StringValue need initializers.
		/// </summary>
		private class TypedDefaults
		{
			internal bool BooleanValue;
			internal byte ByteValue;
			internal char CharValue;
			internal decimal DecimalValue;
			internal double DoubleValue;
			internal short Int16Value;
			internal int Int32Value;
			internal long Int64Value;
			internal sbyte SByteValue;
			internal float SingleValue;
			internal ushort UInt16Value;
			internal uint UInt32Value;
			internal ulong UInt64Value;
			internal DateTime DateTimeValue = DateTime.Today;
			internal string StringValue = "";
		}

	}

#region other internal classes

        /// <summary>
        /// Starts at -1, before the first row, so MoveNext must be called before Current is read.
        /// </summary>
        internal class ViewEnumerator : IEnumerator
	{
		private BoundDataView _view;
		private int _index = -1;

		#region Constructor
		internal ViewEnumerator(BoundDataView collection)
		{
			_view = collection;
		}
		#endregion

		#region IEnumerator implementation

		public bool MoveNext()
		{
			_index = _index + 1;
            // Count is re-read on every step, so rows added or removed during enumeration change
            // where it stops.
            return _index < _view.Count;
		}
		public void Reset()
		{
			_index = -1;
		}

		public object Current
		{
			get
			{
				// Current does no bounds check of its own; it returns whatever the view's indexer
				// yields for the position.
				return _view[_index];
			}
		}
		#endregion

	}

	internal class SortColumn
	{
	#region Private data
		private BaseRowset _rowset;
		private string _fieldName = "";
		private bool _descending = false;
		private int _fieldIndex = -1;
	#endregion
	#region Constructor
		internal SortColumn(BaseRowset rowset, string fieldName, bool descending)
		{
			_rowset = rowset;
			_fieldName = fieldName;
			_descending = descending;
			// With a null rowset the index stays -1, and FieldIndex will retry the lookup later.
			if (_rowset != null)
				_fieldIndex = _rowset.Columns.IndexOfName(fieldName);
		}
	#endregion
		
	#region Internal interface

		internal string FieldName
		{
			get
			{
				return _fieldName;
			}
		}
		internal bool Descending
		{
			get
			{
				return _descending;
			}
		}
		/// <summary>
		/// A -1 result is not kept, so every call repeats the lookup until the name is found. Once
		/// found, the index is never looked up again.
		/// </summary>
		internal int FieldIndex
		{
			get
			{
				if (_fieldIndex != -1)
					return _fieldIndex;
				if (_rowset != null)
					_fieldIndex = _rowset.Columns.IndexOfName(_fieldName);
				return _fieldIndex;
			}
		}
	#endregion
	}

        internal class SortColumnCollection : CollectionBase
	{
	#region Constructor
		internal SortColumnCollection(BaseRowset rowset)
		{
			_rowset = rowset;
		}
	#endregion

	#region Overloaded Methods
		/// <summary>
		/// Builds text such as "Name, Date DESC" for an ascending Name and a descending Date;
		/// ascending columns get no suffix.
		/// </summary>
		public override string ToString()
		{
			string s = "";
			foreach (SortColumn i in this)
			{
				if (s != "")
					s += ", ";
				s += i.FieldName;
				if (i.Descending)
					s += " DESC";
			}
			return s;
		}
	#endregion

	#region Internal methods

		internal void AddColumn(string fieldName, bool descending)
		{
			SortColumn column = new SortColumn(_rowset, fieldName, descending);
			this.List.Add(column);
		}
		internal SortColumn this[int index]
		{
			get
			{
				return (SortColumn)List[index];
			}
		}
		/// <summary>
		/// Clears existing columns first. For "Name desc; Id" it adds Name descending, then Id
		/// ascending. An empty name from ReadName stops parsing, keeping the columns already added.
		/// </summary>
		internal void Parse(string items)
		{
			Clear();

			int pos = 0;
			pos = SortParser.SkipWhiteSpace(items, pos);
			while (pos < items.Length)
			{
				bool descending = false;
				string field = SortParser.ReadName(items, ref pos);
				if (field == "")
					return;
				pos = SortParser.SkipWhiteSpace(items, pos);
				// The length check keeps the four-character compare inside the string. The
				// ignoreCase flag makes "desc" and "Desc" match too.
				if (pos <= (items.Length - 4) && string.Compare(items, pos, "DESC", 0, 4, true) == 0)
				{
					descending = true;
					pos += 4;
					pos = SortParser.SkipWhiteSpace(items, pos);
				}
				else if (pos <= (items.Length - 3) && string.Compare(items, pos, "ASC", 0, 3, true) == 0)
				{
					pos += 3;
					pos = SortParser.SkipWhiteSpace(items, pos);
				}
				// At most one comma or semicolon is consumed. Without one, the next token is read
				// directly as the next field name.
				if (pos < items.Length)
				{
					if (items[pos] == ',' || items[pos] == ';')
					{
						pos++;
						pos = SortParser.SkipWhiteSpace(items, pos);
					}
				}
				AddColumn(field, descending);
			}
		}
	#endregion
	#region Private data
		private BaseRowset _rowset;
	#endregion
	}

        /// <summary>
        /// Binds one schema field of a view's rows. When _rowsetField is null, reads return the
        /// type default and writes are ignored.
        /// </summary>
        internal class FieldPropertyDescriptor3 : PropertyDescriptor
	{
		private BoundDataView _view;
		private C1.Data.SchemaObjects.Field _field;
		private BaseField _rowsetField;

		internal FieldPropertyDescriptor3(BoundDataView view, C1.Data.SchemaObjects.Field field, BaseField rowsetField)
			: base(field.Name, null)
		{
			_view = view;
			_field = field;
			_rowsetField = rowsetField;
		}

		public override Type ComponentType
		{
			get { return typeof(C1DataView); }
		}

		public override bool IsReadOnly
		{
			get { return (bool)(_field.EffectiveReadOnly); }
		}

		public override Type PropertyType
		{
			get 
			{
				// A byte[] field is reported as object.
				if (_field.Type == typeof(byte [])) // don't expose OleDb BLOBs directly
					return typeof(object); // can't return System.DBNull type
				return _field.Type; 
			}
		}

		public override TypeConverter Converter
		{
			get
			{
				// The converter comes from the field's real type, even when PropertyType reports
				// object.
				return TypeDescriptor.GetConverter(_field.Type);
			}
		}

		public override string DisplayName
		{
			// An empty caption falls back to the field name.
			get { return (_field.Caption != "") ? _field.Caption : _field.Name; }
		}

		/// <summary>
		/// Checks run in order: a missing rowset field returns the type default (0 for an int
		/// field); a non-RowProxy or locked row returns DBNull. When the view has added or deleted
		/// rows, a row version is read instead of the current value. Errors go to HandleError, and
		/// DBNull is returned if it does not throw.
		/// </summary>
		public override object GetValue(object obj)
        {
			if (_rowsetField == null)
				return DefaultValues.GetDefaultValue(_field.Type);

            RowProxy row = obj as RowProxy;
			if (row == null || row.IsLocked)
				return System.Convert.DBNull;
            try
            {
                if (_view != null && _view.HasAddedOrDeletedRows)
                {
                    // Added rows read the Default version; every other row state reads Original.
                    DataRowVersionEnum version = DataRowVersionEnum.Original;
                    if (row.RowState == DataRowStateEnum.Added)
                        version = DataRowVersionEnum.Default;

                    object versionValue = row.GetValueInternal(_rowsetField.Ordinal, true, version, false);
                    return versionValue;
                }
                else
                {
                    object currentValue = row.GetCurrentValue(_rowsetField.Ordinal);
                    return currentValue;
                }

            }
            catch (Exception error)
            {
                HandleError(error, row);
                return System.Convert.DBNull;
            }
		}

		public override void SetValue(object obj, object value)
        {
			if (_rowsetField == null)
				return;

			// The cast sits outside the try, so a component that is not a RowProxy raises
			// InvalidCastException straight to the caller.
			RowProxy row = (RowProxy) obj;
            try
            {
                // This throw is inside the try, so a read-only view reports through HandleError
                // like any other failed write.
                if (_view != null && _view.IsReadOnly)
                {
                    throw new DisabledOperationException(_view.DataTableRef, OperationEnum.Modify);
                }
                row.SetValueInternal(_rowsetField.Ordinal, value);
            }
            catch (Exception error)
            {
                HandleError(error, row);
            }
        }

		public override bool CanResetValue(object obj)
		{
			return false;
		}
		public override void ResetValue(object obj)
		{
		}
		public override bool ShouldSerializeValue(object obj)
		{
			return false;
		}
		/// <summary>
		/// With no dataset on the row's table the exception is rethrown. Otherwise it becomes an
		/// ErrorsOccured event and the caller carries on.
		/// </summary>
		private void HandleError(Exception error, RowProxy row)
		{
			C1DataSet ds = row.Rowset2.Table.DataSet;
			if (ds == null)
                throw error;
            ds.RaiseError(DataSetEventStatusEnum.ErrorsOccured, error);
		}
	}
        /// <summary>
        /// Exposes a child relation as a read-only IBindingList property.
        /// </summary>
        internal class RelationPropertyDescriptor : PropertyDescriptor
	{
		private C1DataSet _dataSet;
		private C1.Data.SchemaObjects.ViewRelation _relation;

		internal RelationPropertyDescriptor(C1DataSet dataSet, C1.Data.SchemaObjects.ViewRelation rel)
			: base(rel.Name, null)
		{
			_dataSet = dataSet;
			_relation = rel;
		}

		public override Type ComponentType
		{
			get { return typeof(C1DataView); }
		}

		public override bool IsReadOnly
		{
			get { return true; }
		}

		public override Type PropertyType
		{
			get { return typeof(IBindingList); }
		}

		/// <summary>
		/// The child view is stored on the row under the relation name, so repeated reads for one
		/// RowProxy return the same view. Without a RowProxy, a new view is built on each call and
		/// not stored.
		/// </summary>
		public override object GetValue(object component)
		{
			RowProxy row = component as RowProxy;
			BoundDataView v = (row != null) ? row.GetExtension(_relation.Name) : null;
			if (v == null)
			{
				 v = new BoundDataView(_dataSet, _relation.Child, null, true, row, _relation, component is RowTypeDescriptor);
				if (row != null)
					row.SetExtension(_relation.Name, v);
			}
			return v;
		}

		public override void SetValue(object component, object value)
		{
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}
		public override void ResetValue(object component)
		{
		}
		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}

		internal C1.Data.SchemaObjects.ViewRelation Relation
		{
            get { return _relation; }
		}
	}

        internal class RowComparer : IComparer
	{
		private SortColumnCollection _sort;
		private System.Globalization.CultureInfo _locale;
		private bool _caseSensitive;

		internal RowComparer(SortColumnCollection sort, System.Globalization.CultureInfo locale, bool caseSensitive)
		{
			_sort = sort;
			_locale = locale;
			_caseSensitive = caseSensitive;
		}

		#region IComparer Members

		/// <summary>
		/// Each operand can be a RowProxy, read at the column's resolved index; an object[], read
		/// at sort position i, so arrays must hold keys in sort order; or a single value, which is
		/// compared on the first sort column only. Example: sort "Name, Age DESC",
		/// case-insensitive, with row (Bob, 30) and array {"bob", 25]. The names tie, the ages give
		/// 1, and that is negated to -1.
		/// </summary>
		public int Compare(object x, object y)
		{
			RowProxy xrow = x as RowProxy;
			RowProxy yrow = y as RowProxy;
			bool x1yarray = false; // set when a single value is compared instead of a row or an array

			for (int i = 0; i < _sort.Count; i++)
			{
				SortColumn column = _sort[i];
				int values_index = column.FieldIndex;
				// An unresolved column makes the pair equal, and later columns are never
				// consulted.
				if (values_index == -1)
					return 0;
				object xValue;
				if (xrow != null)
					xValue = xrow[values_index];
				else if (x.GetType().IsArray)
					xValue = ((object[])x)[i];
				else
				{
					xValue = x;
					x1yarray = true;
				}

				object yValue;
				if (yrow != null)
					yValue = yrow[values_index];
				else if (y.GetType().IsArray)
					yValue = ((object[])y)[i];
				else
				{
					yValue = y;
					x1yarray = true;
				}

				// Returns -1 or 1 directly without the descending negation, so empty values sort
				// first in both directions. Two empty values move on to the next column.
				if (DefaultValues.IsEmptyValue(xValue))
				{
					if (DefaultValues.IsEmptyValue(yValue))
						continue;
					else
						return -1;
				}
				else if	(DefaultValues.IsEmptyValue(yValue))
				{
					if (DefaultValues.IsEmptyValue(xValue))
						continue;
					else
						return 1;
				}

				// Converts y to x's type with the locale, so int 5 against the string "7" compares
				// 5 with 7. This is outside the try, so a failed conversion throws from Compare.
				if (xValue.GetType() != yValue.GetType())
				{
					yValue = System.Convert.ChangeType(yValue, xValue.GetType(), _locale);
					// If the types still differ after conversion, the pair counts as equal.
					if (xValue.GetType() != yValue.GetType())
					{
						return 0;
					}
				}
				System.IComparable xComparable = xValue as IComparable;
				System.IComparable yComparable = yValue as IComparable;
				if (xComparable == null || yComparable == null)
					return 0;
				int cmp = 0;
				try
				{
					// Strings use the locale's CompareInfo, ignoring case unless _caseSensitive is
					// set. Without a locale, string.CompareTo applies the current culture and is
					// case-sensitive.
					if ((xValue.GetType() == typeof (string)) && (_locale != null))
					{
						 CompareOptions cs = (!_caseSensitive) ? CompareOptions.IgnoreCase : CompareOptions.None;
						 cmp = _locale.CompareInfo.Compare((string)xValue, (string)yValue, cs);
					}
					else
						cmp = xComparable.CompareTo(yComparable);
				}
				catch {}

				// Descending columns negate the result. On a tie, a single-value comparison stops
				// at the first column and returns 0, instead of reading further columns.
				if (cmp != 0)
				{
					if (!column.Descending)
						return cmp;
					else
						return -cmp;
				}
				else if (x1yarray)
					return 0;
			}
			return 0;
		}
		#endregion
	}

	/// <summary>
	/// Most descriptor members return null or empty. The property list is delegated to the view,
	/// and the descriptor itself is reported as every property's owner.
	/// </summary>
	[TypeConverter(typeof(UniversalNullValueConverter))]
    internal class RowTypeDescriptor : ICustomTypeDescriptor, IEditableObject
	{
		private BoundDataView _view;
		internal RowTypeDescriptor(BoundDataView intView)
		{
			_view = intView;
		}
		
		AttributeCollection ICustomTypeDescriptor.GetAttributes() { return new AttributeCollection(new Attribute[0]); }

		string ICustomTypeDescriptor.GetClassName() { return null; }

		string ICustomTypeDescriptor.GetComponentName() { return null; }

		TypeConverter ICustomTypeDescriptor.GetConverter() { return null; }

		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() { return null; }

		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() { return null; }

		object ICustomTypeDescriptor.GetEditor(Type c) { return null; }

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents() { return null; }

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] c) { return null; }

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() 
		{
			// Both overloads ignore the attribute filter and return the view's full item property
			// list.
			return ((ITypedList)_view).GetItemProperties(null);
		}

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] c)
		{
			return ((ITypedList)_view).GetItemProperties(null);
		}

		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor c) { return this; }

		void IEditableObject.BeginEdit() {}
		void IEditableObject.EndEdit() {}
		/// <summary>
		/// BeginEdit and EndEdit do nothing. Cancelling clears the view's parent-position flag and
		/// fires a Reset with index -1, so bound lists reload all rows.
		/// </summary>
		void IEditableObject.CancelEdit()
		{
			_view.isParentPositionRow = false;
			_view.FireChangeNotification(ListChangedType.Reset, -1);
		}
	}

#endregion
}
