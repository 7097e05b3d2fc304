/*
 * DataRow that also carries a row position and a view position, both -1 until set, and an IsLive
 * flag that is false for Deleted or Detached rows.
 */
using System.Data;

namespace App.Data
{
	internal class StorageRow : System.Data.DataRow
	{
		internal StorageRow(System.Data.DataRowBuilder rb) : base(rb)
		{
		}
		/// <summary>
		/// RowProxy copies this value when it is created, so later changes here do not reach an
		/// existing proxy.
		/// </summary>
		internal int RowIndex
		{
			get
			{
				return this.rowIndex;
			}
			set
			{
				this.rowIndex = value;
			}
		}
		internal int ViewIndex
		{
			get
			{
				return this.viewIndex;
			}
			set
			{
				this.viewIndex = value;
			}
		}
		internal bool IsLive
		{
			get
			{
				return base.RowState != System.Data.DataRowState.Deleted && !(base.RowState == System.Data.DataRowState.Detached);
			}
		}
		private int rowIndex = -1;
		private int viewIndex = -1;
	}
}
