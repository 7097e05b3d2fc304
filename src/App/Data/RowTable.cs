/*
 * DataTable whose rows are always StorageRow, through the overrides of GetRowType and
 * NewRowFromBuilder, and which keeps a settable link back to its BaseRowset.
 */
using System;
using System.Data;

namespace App.Data
{
	internal class RowTable : System.Data.DataTable
	{
		internal RowTable(string name, BaseRowset rowset) : base(name)
		{
			this.rowset = rowset;
		}
		/// <summary>
		/// Leaves the rowset null until the Rowset setter is used.
		/// </summary>
		internal RowTable()
		{
		}
		protected override System.Type GetRowType()
		{
			return typeof(StorageRow);
		}
		protected override System.Data.DataRow NewRowFromBuilder(System.Data.DataRowBuilder builder)
		{
			return new StorageRow(builder);
		}
		internal BaseRowset Rowset
		{
			get
			{
				return rowset;
			}
			set
			{
				rowset = value;
			}
		}
		private BaseRowset rowset;
	}
}
