/*
 * SimpleRowset is a rowset backed directly by its own storage table. Each created field also
 * becomes a column of that table. An optional primary key is recorded by SetPrimaryKey and applied
 * to the storage table in Attach, so it must be set before attaching. After attaching, deletions
 * and changes of storage rows are passed on to the session. Key lookups use the storage table's
 * primary key and return the row index, or -1.
 */
namespace App.Data
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using C1.Data.Internal;
	using C1.Data.SchemaObjects;

	internal class SimpleRowset : BaseRowset
	{
		private StorageField[] _pkFields;

		internal SimpleRowset(string name, Table entity)
			: base(name, entity)
		{
		}

		internal BaseField CreateField(TableField field)
		{
			// The current column count is passed as the new field's position.
			StorageField ef = new StorageField(field, Columns.Count);
			Columns.AddField(ef);

			this.AddColumn(ef.Name, ef.DataType);
			return ef;
		}

		internal void SetPrimaryKey(StorageField[] keyFields)
		{
			// A null or empty key clears the key, and FindRow then always returns -1.
			if (keyFields == null || keyFields.Length == 0)
			{
				_pkFields = null;
				return;
			}
			_pkFields = keyFields;
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override BaseRowset StorageRowset
		{
			get
			{
				return this;
			}
		}

		internal override void Attach(RowsetSession session, DataSet ds)
		{
			base.Attach(session, ds);

			// set Primary key
			if (_pkFields != null)
			{
				DataColumn[] pkColumns = new DataColumn[_pkFields.Length];
				for (int i = 0; i < _pkFields.Length; i++)
				{
					// Each key field is mapped to its storage column by StorageOrdinal.
					pkColumns[i] = Storage2.Columns[_pkFields[i].StorageOrdinal];
				}
				Storage2.PrimaryKey = pkColumns;
			}

			StorageTable.RowDeleted += new DataRowChangeEventHandler(_table_RowDeleted);
			StorageTable.RowChanged += new DataRowChangeEventHandler(_table_RowDeleted);
		}

		/// <summary>
		/// Both RowDeleted and RowChanged come here. A delete is tracked by the current action
		/// context, if there is one. A change to any row other than the session's current edit row
		/// is reported with index -1.
		/// </summary>
		private void _table_RowDeleted(object sender, DataRowChangeEventArgs e)
		{
			if (e.Action == DataRowAction.Delete)
			{
				ActionContext context = Session.GetCurrentContext();
				if (context != null)
				{
					context.TrackRowset(this);
					return;
				}
			}
			else if (e.Action == DataRowAction.Change && Session.CurrentEditRow != null && (object)e.Row != (object)Session.CurrentEditRow)
			{
				Session.DescendantStoreRowChanged(this, ListChangedType.ItemChanged, -1, DependencyState.ModificationCanceled, null, null, null, null);
			}
		}

		internal override RowProxy WrapRow(StorageRow row)
		{
			C1DataRow userRowObj = TableEntity.UserDataRow.CloneRow();
			StorageRowsetRow sr = new StorageRowsetRow(this, row, userRowObj);
			
			userRowObj.InnerRow = sr;
			Rows.Add(sr);
			return sr;
		}

		internal override void RemoveSlot(int virtualStoreRowIndex)
		{
			Rows.RemoveItemAt(virtualStoreRowIndex);
		}

		internal override void PrepareRows()
		{
			// FieldArray is filled only once, and only when a key exists.
			if (_pkFields == null || FieldArray != null)
			{
				return;
			}
			FieldArray = new BaseField[_pkFields.Length];
			Array.Copy(_pkFields, FieldArray, _pkFields.Length);
		}

		internal override int FindRow(object[] keys)
		{
			if (_pkFields == null || keys.Length != _pkFields.Length)
			{
				return -1;
			}
			StorageRow row = Storage2.Rows.Find(keys) as StorageRow;
			if (row == null)
			{
				return -1;
			}
			// A row that is found but is not live counts as not found.
			if (!row.IsLive)
			{
				return -1;
			}
			return row.RowIndex;
		}
	}

}
