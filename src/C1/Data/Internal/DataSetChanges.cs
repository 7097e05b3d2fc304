/*
 * Carries one change set: a DataSet of added and modified rows, a DataSet of original values for
 * deleted rows, and new diagram-entity rows grouped by entity name, each holding key arrays for
 * its linked rows.
 */
using System.Collections;
using System.Data;
using System.Collections.Specialized;

namespace C1.Data.Internal
{
	public class DataSetChanges
	{
		public DataSetChanges(DataSet addsAndUpdates, DataSet deletes)
		{
			_addsAndUpdates = addsAndUpdates;
			_deletes = deletes;
		}
	
		/// <summary>
		/// The lookup stays null until the first add, so DiagEntityAdds is null when nothing was
		/// recorded; the first row for a name creates its list and later rows append in call order.
		/// </summary>
		internal void AddDiagEntityRow(string entityName, object[] mainEntityKeys, ListDictionary calcFieldValues)
		{
			if (_diagEntityAdds == null)
				_diagEntityAdds = new ListDictionary();

			DiagramEntityRow rec = new DiagramEntityRow();
			rec.MainEntityKeys = mainEntityKeys;
			rec.CalcFieldValues = calcFieldValues;

			IList list = (IList) _diagEntityAdds[entityName];
			if (list == null)
			{
				list = new ArrayList();
				_diagEntityAdds.Add(entityName, list);
			}

			list.Add(rec);		
		}

		public DataSet EntityAddsAndUpdates
		{
			get
			{
				return _addsAndUpdates;
			}
		}

		public DataSet EntityDeletes
		{
			get
			{
				return _deletes;
			}
		}

		public ListDictionary DiagEntityAdds
		{
			get
			{
				return _diagEntityAdds;
			}
			set
			{
				_diagEntityAdds = value;
			}
		}

		public class DiagramEntityRow
		{
			public object[] MainEntityKeys;
			public ListDictionary CalcFieldValues;
		}

		private DataSet _addsAndUpdates;
		private DataSet _deletes;
		private ListDictionary _diagEntityAdds;
	}
}
