using System;
using System.Collections;

namespace C1.Data.Internal
{
	/// <summary>Data of a data set definition kept in a data cache, with its description.</summary>
	public class CachedDataSet
	{
	}

	/// <summary>Describes the data of a <see cref="CachedDataSet"/>.</summary>
	public class CachedDataSetInfo
	{
	}
}
