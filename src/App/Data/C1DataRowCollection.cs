using System;
using System.Collections;

namespace App.Data
{
	/// <summary>The rows of a <see cref="C1DataTable"/>.</summary>
	public class C1DataRowCollection : ICollection
	{
		private BaseRowset _rowset;

		internal C1DataRowCollection(BaseRowset rowset)
		{
			_rowset = rowset;
		}

		/// <summary>
		///		Gets the number of rows in the collection.
		/// </summary>
		public int Count
		{
			get { return _rowset.Rows.Count; }
		}

		/// <summary>
		///		Gets the row at the given position of the data table.
		/// </summary>
		public C1DataRow this[int index]
		{
			get { return ((RowProxy)_rowset.Rows[index]).UserRow2; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		public void CopyTo(Array array, int index)
		{
			for (int i = 0; i < Count; i++)
				array.SetValue(this[i], index++);
		}

		public IEnumerator GetEnumerator()
		{
			// Enumerates a snapshot of the rows, so the rows may change while it runs.
			ArrayList rows = new ArrayList(Count);
			for (int i = 0; i < Count; i++)
				rows.Add(this[i]);
			return rows.GetEnumerator();
		}
	}
}
