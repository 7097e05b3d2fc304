using System;

namespace App.Data
{
	/// <summary>
	/// KeyValue represents value of the primary or sort key for
	/// the rowset field list.
	/// </summary>
	[Serializable]	
	public class KeyValue : IComparable
	{
		private object[] m_values;
		private bool m_bof;
		private bool m_eof;
		[NonSerialized]
		private System.Globalization.CultureInfo m_locale;
		[NonSerialized]
		private bool m_caseSensitive;
		[NonSerialized]
		private SortColumnCollection m_fields;

		/// <summary>
		/// BOF or EOF marker key with no column values; it compares below or above every ordinary
		/// key.
		/// </summary>
		internal KeyValue(bool bof, bool eof, System.Globalization.CultureInfo locale, bool caseSensitive)
		{
			m_bof             = bof;
			m_eof             = eof;
			m_locale          = locale;
			m_caseSensitive   = caseSensitive;
		}

		internal KeyValue(object[] values, System.Globalization.CultureInfo locale, bool caseSensitive)
		{
			m_bof             = false;
			m_eof             = false;
			m_locale          = locale;
			m_caseSensitive   = caseSensitive;
			if(values != null)
			{
				// Values are copied, so later changes to the caller's array do not affect the key.
				m_values = new object[values.Length];
				Array.Copy(values, m_values, values.Length);
			}
		}

		internal KeyValue(bool bof, bool eof, BaseRowset rowset)
		{
			m_bof = bof;
			m_eof = eof;
			m_locale = rowset.Culture;
			m_caseSensitive = rowset.CaseSensitive;
		}

		internal KeyValue(object[] values, BaseRowset rowset)
		{
			m_bof = false;
			m_eof = false;
			m_locale = rowset.Culture;
			m_caseSensitive = rowset.CaseSensitive;
			if(values != null)
			{
				m_values = new object[values.Length];
				Array.Copy(values, m_values, values.Length);
			}
		}

		internal KeyValue(RowProxy row, BaseField[] keyFields)
		{
			m_bof = false;
			m_eof = false;
			m_locale = row.Rowset2.Culture;
			// The case-sensitivity flag is taken from the row's rowset.
			m_caseSensitive = row.Rowset2.CaseSensitive;
			m_values = new object[keyFields.Length];
			for(int i = 0; i < keyFields.Length; i++)
				m_values[i] = keyFields[i].GetValue(row, false, DataRowVersionEnum.Current, false, false);
		}

		internal void UseSortIndex(SortColumnCollection fields)
		{
			m_fields = fields;
		}

		#region IComparable Members

		/// <summary>
		/// Compares two KeyValues.
		/// </summary>
		/// <param name="obj">The object to compare to; must be KeyValue</param>
		/// <returns>Negative if <B>this</B> is smaller.</returns>
		public int CompareTo(object obj)
		{
			KeyValue kv = obj as KeyValue;
			// A BOF key compares equal only to another BOF key; an EOF key likewise; so BOF <
			// values < EOF.
			if(m_bof)
				return kv.m_bof ? 0 : -1;
			if(m_eof)
				return kv.m_eof ? 0 : 1;
			if(kv.m_bof)
				return 1;
			if(kv.m_eof)
				return -1;
			// A key without values compares equal to any value key.
			if(m_values == null || kv.m_values == null)
				return 0;
			for(int i = 0; i < m_values.Length; i++)
			{
				int result = 0;
				object value0 = m_values[i];
				object value1 = kv.m_values[i];
				// DBNull sorts before any value; the empty value check that follows can overwrite
				// this result.
				if(value0 == Convert.DBNull)
					result = (value1 == Convert.DBNull) ? 0 : -1;
				else if(value1 == Convert.DBNull)
					result = (value0 == Convert.DBNull) ? 0 : 1;

				if(DefaultValues.IsEmptyValue(value0))
					result = DefaultValues.IsEmptyValue(value1) ? 0 : -1;
				else if(DefaultValues.IsEmptyValue(value1))
					result = DefaultValues.IsEmptyValue(value0) ? 0 : 1;

				else
				{
					IComparable v0 = value0 as IComparable;
					IComparable v1 = value1 as IComparable;
					try
					{
						// Strings use the key's culture and case setting; other types use their
						// own CompareTo.
						if(v0.GetType() == typeof(string) && m_locale != null)
						{
							System.Globalization.CompareOptions options = (m_caseSensitive) ?
								System.Globalization.CompareOptions.None :
								System.Globalization.CompareOptions.IgnoreCase;
							result = m_locale.CompareInfo.Compare((string)v0, (string)v1, options);
						}
						else
							result = v0.CompareTo(v1);
					}
					catch {}
				}
				if(result != 0)
				{
					// Descending sort columns reverse the column result, so the order matches the
					// sort expression.
					if(m_fields != null && m_fields[i].Descending)
						return -result;
					return result;
				}
			}
			return 0;
		}

		#endregion

		/// <summary>
		/// Returns the number of columns.
		/// </summary>
		public int Count
		{
			get
			{
				if(m_values != null)
					return m_values.Length;
				else
					return 0;
			}
		}

		/// <summary>
		/// Returns one column of the KeyValue.
		/// </summary>
		public object this[int index]
		{
			get
			{
				return m_values[index];
			}
		}

		/// <summary>
		/// Returns complete array of the columns.
		/// </summary>
		public object[] Values
		{
			get
			{
				return m_values;
			}
			set
			{
				// Copies into the existing array, so the key must already hold values and the new
				// array may not be longer.
				Array.Copy(value, m_values, value.Length);
			}
		}

		/// <summary>
		/// Returns true if <B>this</B> presents the first row of the rowset.
		/// </summary>
		public bool BOF
		{
			get
			{
				return m_bof;
			}
		}

		/// <summary>
		/// Returns true if <B>this</B> presents the last row of the rowset.
		/// </summary>
		public bool EOF
		{
			get
			{
				return m_eof;
			}
		}
	}

	/// <summary>
	/// VirtualFetchInfo describes the arguments of the virtual fetch of a rowset.
	/// </summary>
	[Serializable]
	public class VirtualFetchInfo
	{
		public VirtualFetchInfo(string tableViewName, int segmentSize, KeyValue keyValue, string sort)
		{
			TableViewName = tableViewName;
			SegmentSize = segmentSize;
			KeyValue = keyValue;
			Sort = sort;
		}
		public string TableViewName;
		public int    SegmentSize;
		public KeyValue KeyValue;
		/// <summary>
		/// BOF and EOF start false regardless of the key; a caller must set them for an edge
		/// segment.
		/// </summary>
		public bool BOF = false;
		public bool EOF = false;
		public string Sort = "";
	};
}
