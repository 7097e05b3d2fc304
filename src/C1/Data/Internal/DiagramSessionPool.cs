/*
 * Hands out and takes back DiagramSession objects, with one pool per data set definition kept by
 * DiagramSessionPools. Acquire reuses the most recently freed session, or creates one while the
 * active count is below PoolSize (0 means no cap). Otherwise it polls every 50 ms until a Release
 * frees a session or PoolTimeout seconds pass (0 waits indefinitely). Release moves a session back
 * to the free list, while Detach only forgets it. ClearMemoryResident clears the tables of idle
 * sessions at once, and those of checked-out sessions when they are released.
 */
using System;
using System.Collections;
using System.Threading;
using App.Data;

namespace C1.Data.Internal
{
	/// <summary>
	/// Holds the reusable diagram sessions of one data set definition.
	/// </summary>
	public class DiagramSessionPool
	{
		private DiagramSessionPools						_pools;
		private C1.Data.SchemaObjects.DataSetDef		_dataSetDef;
		private ArrayList								_snapshot;
		private ArrayList								_freeSessions	= new ArrayList();
		private ArrayList								_activeSessions	= new ArrayList();

		public DiagramSessionPool(DiagramSessionPools pools, C1.Data.SchemaObjects.DataSetDef dataSetDef)
		{
			_pools		= pools;
			_dataSetDef	= dataSetDef;
		}

		/// <summary>
		/// Locking _freeSessions lets only one caller acquire at a time. The _activeSessions lock,
		/// which guards both lists, is dropped before polling so that Release can run in the
		/// meantime. Example: a PoolTimeout of 5 gives a 5000 ms window on TickCount, about 100
		/// polls.
		/// </summary>
		internal DiagramSession Acquire(C1DataSet dataSet, C1SchemaDef schemaDef)
		{
			lock (_freeSessions)
			{
				bool activeLocked = true;
				Monitor.Enter(_activeSessions);
				try
				{
					DiagramSession session = TakeSession(dataSet, schemaDef, true);
					if (session != null)
						return session;
					Monitor.Exit(_activeSessions);
					activeLocked = false;

					int startTicks = Environment.TickCount;
					while ((_dataSetDef.CacheProperties.PoolTimeout == 0) || (Environment.TickCount - startTicks <= _dataSetDef.CacheProperties.PoolTimeout * 1000))
					{
						Thread.Sleep(50);
						lock (_activeSessions)
						{
							session = TakeSession(dataSet, schemaDef, false);
						}
						if (session != null)
							return session;
					}
					throw(new OperationFailureException(MessageStrings.ServerOperationTimedOut, OperationEnum.Fill));
				}
				finally
				{
					if (activeLocked)
						Monitor.Exit(_activeSessions);
				}
			}
		}

		internal void Release(DiagramSession session)
		{
			lock (_activeSessions)
			{
				session.Detach();
				int idx = _activeSessions.IndexOf(session);
				_activeSessions.RemoveAt(idx);
				_freeSessions.Add(session);
				// A session that was still checked out when the snapshot was taken has its tables
				// cleared now and is removed from the snapshot.
				if (_snapshot != null)
				{
					idx = _snapshot.IndexOf(session);
					if (idx != -1)
					{
						session.ClearTables(null, true);
						_snapshot.RemoveAt(idx);
					}
				}
			}
		}

		internal void Detach(DiagramSession session)
		{
			lock (_activeSessions)
			{
				int idx = _activeSessions.IndexOf(session);
				if (idx != -1)
					_activeSessions.RemoveAt(idx);
				if (_snapshot != null)
				{
					idx = _snapshot.IndexOf(session);
					if (idx != -1)
						_snapshot.RemoveAt(idx);
				}
			}
		}

		internal bool IsCheckedOut(DiagramSession session)
		{
			lock (_activeSessions)
			{
				return (_activeSessions.IndexOf(session) != -1);
			}
		}

		/// <summary>
		/// Copies the active list so that those sessions are cleared when they are released; idle
		/// sessions are cleared right away.
		/// </summary>
		internal void TakeSnapshot()
		{
			lock (_activeSessions)
			{
				_snapshot = new ArrayList(_activeSessions);
				foreach (DiagramSession session in _freeSessions)
					session.ClearTables(null, true);
			}
		}

		/// <summary>
		/// The caller holds the _activeSessions lock. A reused session is rebound to the caller's
		/// data set and schema; without allowCreate, only a free session can be taken.
		/// </summary>
		private DiagramSession TakeSession(C1DataSet dataSet, C1SchemaDef schemaDef, bool allowCreate)
		{
			DiagramSession session = null;
			if (_freeSessions.Count > 0)
			{
				session = (DiagramSession)_freeSessions[_freeSessions.Count - 1];
				session.SchemaDef	= schemaDef;
				session.DataSet		= dataSet;
				_freeSessions.RemoveAt(_freeSessions.Count - 1);
			}
			else if (allowCreate)
			{
				if ((_activeSessions.Count < _dataSetDef.CacheProperties.PoolSize) || (_dataSetDef.CacheProperties.PoolSize == 0))
					session = new DiagramSession(dataSet, schemaDef, _dataSetDef);
			}
			if (session != null)
				_activeSessions.Add(session);
			return session;
		}
	}

	/// <summary>
	/// Holds a <see cref="DiagramSessionPool"/> for each data set definition.
	/// </summary>
	public class DiagramSessionPools
	{
		private Hashtable _pools = new Hashtable();

		public DiagramSessionPools()
		{
		}

		/// <summary>
		/// The pool lookup is locked on this object, but Acquire runs outside that lock, so a
		/// waiting caller does not block callers for other definitions.
		/// </summary>
		public DiagramSession GetDiagramSessionFromPool(C1DataSet dataSet, C1SchemaDef schemaDef, C1.Data.SchemaObjects.DataSetDef dataSetDef)
		{
			DiagramSessionPool pool;
			lock (this)
			{
				pool = _pools[dataSetDef] as DiagramSessionPool;
				if (pool == null)
				{
					pool = new DiagramSessionPool(this, dataSetDef);
					_pools.Add(dataSetDef, pool);
				}
			}
			return pool.Acquire(dataSet, schemaDef);
		}

		public void ReturnDiagramSessionToPool(DiagramSession diagSession)
		{
			if (diagSession == null)
				return;
			DiagramSessionPool pool;
			lock (this)
			{
				pool = _pools[diagSession.OwnerDiagram] as DiagramSessionPool;
			}
			if (pool != null)
				pool.Release(diagSession);
		}

		public void DetachDiagramSessionFromPool(DiagramSession diagSession)
		{
			if (diagSession == null)
				return;
			DiagramSessionPool pool;
			lock (this)
			{
				pool = _pools[diagSession.OwnerDiagram] as DiagramSessionPool;
			}
			if (pool != null)
				pool.Detach(diagSession);
		}

		public bool IsActivePooledObject(DiagramSession diagSession)
		{
			if (diagSession == null)
				return false;
			DiagramSessionPool pool;
			lock (this)
			{
				pool = _pools[diagSession.OwnerDiagram] as DiagramSessionPool;
			}
			return (pool != null) && pool.IsCheckedOut(diagSession);
		}

		public void ClearMemoryResident()
		{
			lock (this)
			{
				IDictionaryEnumerator enumerator = _pools.GetEnumerator();
				while (enumerator.MoveNext())
					((DiagramSessionPool)enumerator.Value).TakeSnapshot();
			}
		}
	}
}
