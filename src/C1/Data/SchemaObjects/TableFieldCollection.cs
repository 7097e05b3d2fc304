namespace C1.Data.SchemaObjects
{
	using System;
	using System.ComponentModel;
	using C1.Util.Xml.Serialization;

	/// <summary>
	/// Field collection of one Table; each added field is bound to that table, and the type map
	/// lets stored XML use short names.
	/// </summary>
	public class TableFieldCollection : System.Collections.CollectionBase, IMemberTypeEncoder
	{
		#region MemberTypeEncoderHelper
		private static MemberTypeEncoderHelper _encoderHelper;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public string TypeToString(object o)
		{
			return _encoderHelper.TypeToString(o);
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Type StringToType(string str)
		{
			return _encoderHelper.StringToType(str);
		}
		#endregion

		private Table _table;
		
		/// <summary>Constructor of TableFieldCollection class.</summary>
		/// <remarks>Don't create an instance of the TableFieldCollection class at
		/// your source code.</remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TableFieldCollection(Table table)
		{
			this._table = table;
		}

		/// <summary> Return an index of a field which has <paramref name="name"/>. </summary>
		public int IndexOf(string name)
		{
			for (int i = 0; i < this.Count; ++ i)
			{
				// The third argument makes the name match case-insensitive, so "ID" finds a field
				// named "Id".
				if (string.Compare(this[i].Name, name, true ) == 0)
					return i;
			}
			return -1;
		}

		public int IndexOf(TableField field)
		{
			// Uses the list's own IndexOf, which compares with Equals rather than reference
			// identity.
			return this.List.IndexOf(field);
		}

		public TableField this[int index]
		{
			get
			{
				return (TableField)this.List[index];
			}
		}

		public TableField this[string name]
		{
			get
			{
				int index = this.IndexOf(name);
				if (index == -1)
					return null;
				return this[index];
			}
		}

		/// <summary> Add a DataBaseField to the collection.</summary>
		public void Add(TableField obj)
		{
			// The field is bound to the table before it enters the list, so the insert
			// notification already sees its owner.
			obj.SetEntity(this._table);
			this.List.Add(obj);
		}

		/// <summary>Insert a DataBaseField to the specified index.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Insert(int index, TableField field)
		{
			field.SetEntity(this._table);
			this.List.Insert(index, field);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Table Table
		{
			get
			{
				return this._table;
			}	
		}
		
		/// <summary>Called when insert process is completed.</summary>
		/// <remarks>
		/// Notifies the SchemaManager that a field was inserted.
		/// </remarks>
		protected override void OnInsertComplete(int index, object value)
		{
			TableField obj = (TableField) value;
			SchemaManager.NotifyFieldInserted(obj);
		}

		/// <summary>Called when the removal process is completed.</summary>
		/// <remarks>
		/// Notifies the SchemaManager that a field was removed.
		/// </remarks>
		protected override void OnRemoveComplete(int index, object value)
		{
			TableField obj = (TableField) value;
			SchemaManager.NotifyFieldRemoved(obj);
		}

		/// <summary>Called when all fields are removed.</summary>
		/// <remarks>
		/// Notifies the SchemaManager that the fields of the table were cleared.
		/// </remarks>
		protected override void OnClearComplete()
		{
			SchemaManager.NotifyFieldsCleared(this._table);
		}	
	
		/// <summary>Swaps the index1 and index2.</summary>
		///
		/// <param name="index1">The index of a field which is to swap.</param>
		/// <param name="index2">The counterpart of index1.</param>
		internal void SwapItems(int index1, int index2)
		{
			// Index assignment goes through OnSet, not the insert or remove hooks, so only the
			// dirty notification reports the reorder.
			object temp = this.List[index1];
			this.List[index1] = this.List[index2];
			this.List[index2] = temp;

			if (_table != null)
			{
				SchemaManager.NotifySchemaDirty(_table.Schema);
			}
		}

		/// <summary>
		/// Each type appears twice: the short name and the full type name both read back to the
		/// same type; which one is written depends on the helper.
		/// </summary>
		static TableFieldCollection()
		{
			_encoderHelper = new MemberTypeEncoderHelper(new object[,]{
					{typeof(DbTableField), "dbtable"},
					{typeof(DbTableField), "C1.Data.DbTableField"},
					{typeof(CompositeTableField), "complex"},
					{typeof(CompositeTableField), "C1.Data.CompositeTableField"}
			});
		}
	}
}
