/*
 * Declares two disposable caches keyed by C1DataSet. The first stores and returns CachedDataSet
 * objects by diagram name, filter and an integer stamp, and also loads, saves and locks its state.
 * The second keeps DataSetChanges for each C1DataSet.
 */
using System;
using App.Data;

namespace C1.Data.Internal
{
	public interface IC1DataCache : IDisposable
	{
		bool IsCached(C1DataSet dataSet);
		int GetUniqueStamp();
		CachedDataSet GetData(string diagramName, FilterConditions filter, string diagEntityName, int stamp);
		/// <summary>
		/// Stores the fetched entity names as an array next to the filter.
		/// </summary>
		void Add(string diagramName, FilterConditions filter, string[] fetchedDiagEntities, CachedDataSet cachedDataSet);
		void RemoveFromCache(C1DataSet dataSet);
		void LoadStateAndLock(int hashCode);
		void SaveState();
		void UnLockState();	

	}

	public interface IC1DataChangesCache : IDisposable
	{
		void CacheChanges(C1DataSet dataSet);
		DataSetChanges GetChanges(C1DataSet dataSet);
		void RemoveFromCache(C1DataSet dataSet);
	}
}
