using System;
using System.Collections;
using System.Collections.Specialized;
using App.Data;

namespace C1.Data.Internal
{
	/// <summary>Data of a data set definition kept in a data cache, with its description.</summary>
	[Serializable]
	public class CachedDataSet
	{
		private SerializableDataSet _data;
		private CachedDataSetInfo _info;

		internal CachedDataSet(SerializableDataSet data, CachedDataSetInfo info)
		{
			_data = data;
			_info = info;
		}

		internal SerializableDataSet Data
		{
			get { return _data; }
		}

		internal CachedDataSetInfo Info
		{
			get { return _info; }
		}
	}

	/// <summary>Describes the data of a <see cref="CachedDataSet"/>.</summary>
	[Serializable]
	public class CachedDataSetInfo
	{
		// Labels of the master relations whose rows were fetched with the data; null when none.
		private StringCollection _relationNames;

		internal CachedDataSetInfo(StringCollection relationNames)
		{
			_relationNames = relationNames;
		}

		internal StringCollection RelationNames
		{
			get { return _relationNames; }
		}
	}
}
