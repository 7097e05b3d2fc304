/*
 * Serves a rowset in virtual mode by caching segments of rows (SnapshotBuilder objects) fetched
 * around a key value through a secondary session, and by swapping one segment at a time into the
 * bound rowset through MigrateTo. MoveTo compares the first and last visible row indexes with the
 * segment-size thresholds, then reuses a cached segment, fetches one synchronously, or starts a
 * background fetch. Scroll notifications from the bound control are deferred to a 20 ms WinForms
 * timer. When consolidation is enabled in VirtualAutomatic mode, a background thread keeps
 * fetching the segments that follow the first one. Once that chain reaches the end of the data,
 * LazyConsolidate merges it into the rowset and switches to consolidated mode, where navigation is
 * plain index arithmetic. Most methods serialize on lock(this), and m_inUpdateTableViewState
 * suppresses moves that the manager's own list resets and scrolls would otherwise trigger.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using C1.Data.SchemaObjects;
using C1.Data.Internal;
using System.Threading;

namespace App.Data
{
	/// <summary>
	/// Represents complex data binding and virtual data mode manager
	/// for the rowset.
	/// </summary>
	internal class VirtualRowsetSource : IC1DataSource
	{
		// disposable fields
		private System.Windows.Forms.Timer m_asyncVirtualFetchTimer;
		/// <summary>
		/// Checks every 3000 ms whether consolidation can run. ApplyFilter creates it, and
		/// ResetState and LazyConsolidate dispose it.
		/// </summary>
		private System.Windows.Forms.Timer m_lazyConsolidateTimer;

		// other fields
		private string m_sort = "";
		private TableView m_tableView;
		/// <summary>
		/// The bound rowset whose rows are replaced each time a segment is migrated into it.
		/// </summary>
		private BaseRowset m_dataSet;
		private DiagramSession m_diagramSession;
		private SortColumnCollection m_sortColumns;
		/// <summary>
		/// The fields that form the key: either all rowset fields or the parsed sort columns. They
		/// build KeyValues and drive sorted lookups.
		/// </summary>
		private BaseField[] m_sortColumnFields;
		/// <summary>
		/// Secondary session that is created lazily and receives every virtual fetch. MigrateTo and
		/// LazyConsolidate point it at a segment's datasets only for the duration of the operation.
		/// </summary>
		private DiagramSession m_virtualFetchSession;
		/// <summary>
		/// Session used only by CreateConsolidatedDataSet, which runs on the background
		/// consolidation thread.
		/// </summary>
		private DiagramSession m_consolidatedSession;
		/// <summary>
		/// Every cached segment that has rows. CreateDataSet evicts the lowest CacheVersion when
		/// MaxSegments would be exceeded.
		/// </summary>
		private ArrayList m_allSegments = new ArrayList();
		/// <summary>
		/// The segment currently migrated into m_dataSet. It is null after ResetState, or when the
		/// filter returned no rows.
		/// </summary>
		private SnapshotBuilder m_dataSetManager;
		private FilterConditions m_filterConditions = null;
		/// <summary>
		/// Change counter exposed as ChangeCount. IncrementChangeCount wraps it to 0.
		/// </summary>
		private int m_virtualChunks = 0;
		/// <summary>
		/// The largest difference seen by CheckFetchThreshold between the segment's row count and
		/// the rowset's row count. It is added to EffectiveSegmentSize.
		/// </summary>
		private int m_changedRowsInConsolidatedMode = 0;
		private IC1ComplexBoundControl m_boundControl;
		/// <summary>
		/// Tells the next timer tick to rebuild through ForceMove instead of following the
		/// control's first visible row.
		/// </summary>
		private bool m_asyncVirtualFetch = false;
		/// <summary>
		/// Non-null while a ThreadFetchProc prefetch is pending, which keeps MoveTo from starting a
		/// second one.
		/// </summary>
		private VirtualFetchInfo m_virtualFetchInfo = null;
		/// <summary>
		/// Row indexes into m_dataSet. The value -1 means no current, first or last row.
		/// </summary>
		private int m_currentKey = -1;
		/// <summary>
		/// 0 means the visible row count is unknown, in which case UpdateCurrentRange collapses the
		/// range to the current row.
		/// </summary>
		private int m_visibleRowCount = 0;
		private int m_firstKey = -1;
		private int m_lastKey = -1;
		private ListDictionary m_dictionaryOfDataViews = null;
		/// <summary>
		/// The value of m_changedRowsInConsolidatedMode at the last threshold trigger, so that only
		/// growth beyond it counts.
		/// </summary>
		private int m_consolidateOverride = 0;
		private bool m_consolidatedMode = false;
		/// <summary>
		/// Chain of contiguous segments that starts with the one ApplyFilter created.
		/// DetermineOperationBounds extends it, and LazyConsolidate merges it.
		/// </summary>
		private ArrayList m_lastOperationSegments = null;
		private bool m_virtualConsolidationEnabled = false;
		private Thread m_consolidationThread = null;
		/// <summary>
		/// Nesting counter. While it is above zero, MoveToRow and BoundControlScrolled do nothing.
		/// </summary>
		private int m_inUpdateTableViewState = 0;
		
		internal VirtualRowsetSource(DiagramSession session, BaseRowset rowset)
		{
			m_diagramSession = session;
			m_dataSet = rowset;
			m_tableView = m_dataSet.Entity as TableView;
			// Null selects all rowset fields as the key. SetSort throws a SchemaException if the
			// rowset has no fields.
			SetSort(null);
			// Consolidation requires VirtualConsolidateRows together with the VirtualAutomatic or
			// VirtualUnlimited access mode.
			m_virtualConsolidationEnabled = m_tableView.VirtualConsolidateRows &&
				(m_tableView.DataAccessMode == DataAccessModeEnum.VirtualAutomatic
				|| m_tableView.DataAccessMode == DataAccessModeEnum.VirtualUnlimited);
			// The initial visible count is the largest VisibleRowLimit among table sources bound
			// to this entity. For example, limits of 20 and 35 give 35.
			int viewStateVersion = 0;
			C1DataSet dataSetObject = m_dataSet.CurrentSession.DataSet;
			if(dataSetObject != null)
			{
				foreach(BaseDataTableSource view in dataSetObject.TableSources)
				{
					if(view.DiagramEntityName == m_dataSet.Entity.Name && view.VisibleRowLimit > viewStateVersion)
						viewStateVersion = view.VisibleRowLimit;
				}
			}
			// A count of 0 leaves m_visibleRowCount at 0 and CachedSegmentSize unchanged.
			UpdateTableViewState(viewStateVersion, "");
		}
		
		/// <summary>
		/// Returns the current effective virtual segment size.
		/// </summary>
		/// <returns></returns>
		public int GetVirtualSegmentSize()
		{
			return EffectiveSegmentSize;
		}

		/// <summary>
		/// Sets the associated bound control.
		/// </summary>
		/// <param name="boundControl">Bound control that implements IC1ComplexBoundControl interface</param>
		/// <param name="name">The name of the associated control</param>
		public void SetBoundControl(object boundControl, string name)
		{
			// Controls that do not implement IC1ComplexBoundControl are wrapped in a late-binding
			// adapter.
			m_boundControl = boundControl as IC1ComplexBoundControl;
			if(boundControl != null && m_boundControl == null)
				m_boundControl = LateBindingIC1ComplexBoundControl.NewLateBindingIC1ComplexBoundControl(boundControl);
		}

		/// <summary>
		/// Sets the initial number of visible rows.
		/// </summary>
		/// <param name="value">The number of visible rows.</param>
		/// <param name="name">The associated control name.</param>
		public void SetVisibleRowCount(int value, string name)
		{
			// MoveTo runs only once a segment exists, which means after ApplyFilter found rows.
			UpdateTableViewState(value, name);
			if(m_dataSetManager != null)
				MoveTo();
		}

		/// <summary>
		/// The virtual manager is instructed by the bound control when it is scrolled.
		/// </summary>
		public void BoundControlScrolled()
		{
			// Scrolls are ignored while the manager is scrolling the control itself, and in
			// consolidated mode. Otherwise the work is deferred to the timer, which follows the
			// control's first visible row.
			if(m_boundControl == null || m_inUpdateTableViewState > 0)
				return;
			if(m_consolidatedMode)
				return;
			m_asyncVirtualFetch = false;
			StartTimer();
		}

		/// <summary>
		/// Resets the manager, releasing all cached segments.
		/// </summary>
		internal void ResetState()
		{
			// Disposes both timers, releases every cached segment, leaves consolidated mode and
			// stops the consolidation thread. After this, m_dataSetManager is null.
			lock(this)
			{
				if(m_asyncVirtualFetchTimer != null)
				{
					m_asyncVirtualFetchTimer.Dispose();
					m_asyncVirtualFetchTimer = null;
				}
				if(m_lazyConsolidateTimer != null)
				{
					m_lazyConsolidateTimer.Dispose();
					m_lazyConsolidateTimer = null;
				}
				m_dataSetManager = null;
				if(m_lastOperationSegments != null)
					m_lastOperationSegments.Clear();
				foreach(SnapshotBuilder segment in m_allSegments)
					segment.ReleaseSets();
				m_allSegments.Clear();
				m_consolidatedMode = false;
				m_virtualChunks = 0;
				if(m_consolidationThread != null)
				{
					// Join after Abort ensures the consolidation thread has ended before the state
					// is reused.
					m_consolidationThread.Abort();
					m_consolidationThread.Join();
					m_consolidationThread = null;
				}
			}
		}

		/// <summary>
		/// The method returns the fields of the given rowset, which are sort columns.
		/// </summary>
		/// <param name="rowset">The rowset whose fields are resolved</param>
		/// <returns></returns>
		internal BaseField[] ResolveKeyFields(BaseRowset rowset)
		{
			// Maps the key fields onto another rowset by ordinal. Returns null when no key fields
			// are set.
			if(m_sortColumnFields == null)
				return null;
			BaseField[] arr = new BaseField[m_sortColumnFields.Length];
			for(int i = 0; i < m_sortColumnFields.Length; i++)
				arr[i] = rowset.Columns[m_sortColumnFields[i].Ordinal];
			return arr;
		}

		/// <summary>
		/// The method creates a single filtered and ordered data source and initializes the rowset manager.
		/// </summary>
		/// <param name="filters">The WHERE condition of the SQL driver, to be used with this rowset.</param>
		/// <param name="virtualFetch">The virtual mode fetch information.</param>
		/// <param name="sort">The sort expression for the rowset.</param>
		internal void ApplyFilter(FilterConditions filters, VirtualFetchInfo virtualFetch, string sort)
		{
			// Resets all cached state, applies the sort, and builds the first segment from the
			// main session's own datasets.
			lock(this)
			{
				m_filterConditions = filters;
				ResetState();
				SetSort(sort);
				// The first segment counts as at the start. It counts as at the end when the
				// rowset holds fewer rows than the segment size; for example, 30 rows against a
				// size of 162.
				SnapshotBuilder mgr = new SnapshotBuilder(this, 
					m_diagramSession,
					m_diagramSession.ExposedDataSet, 
					m_diagramSession.InternalDataSet, 
					true, 
					m_dataSet.Rows.Count < EffectiveSegmentSize);
				// An empty result leaves m_dataSetManager null, so the navigation methods return
				// false or -1.
				if(mgr.RowCount != 0)
				{
					m_allSegments.Add(mgr);
					m_dataSetManager = mgr;
					m_currentKey = 0;
					if(m_lastOperationSegments == null)
						m_lastOperationSegments = new ArrayList();
					else
						m_lastOperationSegments.Clear();
					m_lastOperationSegments.Add(mgr);
					// Consolidation starts only in VirtualAutomatic mode. A background thread
					// fetches the following segments, and the timer tries to merge them every 3
					// seconds.
					if(ConsolidateRows && m_tableView.DataAccessMode == DataAccessModeEnum.VirtualAutomatic)
					{
						m_consolidationThread = new Thread(new ThreadStart(ThreadLazyConsolidateProc));
						m_consolidationThread.IsBackground = true;
						m_consolidationThread.Start();
						if(m_lazyConsolidateTimer == null)
						{
							m_lazyConsolidateTimer = new System.Windows.Forms.Timer();
							m_lazyConsolidateTimer.Tick += new EventHandler(LazyConsolidationTimer);
						}
						m_lazyConsolidateTimer.Interval = 3000;
						m_lazyConsolidateTimer.Enabled = true;
					}
				}
				if(m_boundControl != null)
					MoveTo();
			}
		}

		/// <summary>
		/// The method moves to the specific row in the rowset, keeping in mind the
		/// semantic of virtual scrolling.
		/// </summary>
		/// <param name="index">The new row index.</param>
		/// <returns>If nonnegative, the index at which the bound control should be scrolled to.
		/// -1 means that there is nothing to do and -2 means that the bound control 
		/// should be rebound.</returns>
		internal int MoveToRow(int index)
		{
			// Returns -1 (nothing to do) in consolidated mode and while the manager is resetting
			// or scrolling the control.
			if(m_consolidatedMode || m_inUpdateTableViewState > 0)
				return -1;
			m_currentKey = index;
			if(m_currentKey == -1)
				return -1;
			// With a known visible count, moves are driven by the scroll timer instead, so only a
			// count of 0 reaches MoveTo.
			if(m_visibleRowCount != 0)
				return -1;
			RowProxy row = (RowProxy)m_dataSet.Rows[index];
			// A row being added is not part of any fetched segment.
			if(row.IsAddingNew)
				return -1;
			return MoveTo();
		}

		/// <summary>
		/// The method is called by the bound control after its dummy scroll.
		/// </summary>
		internal void CheckFetchThreshold()
		{
			if(m_consolidatedMode)
				return;
			if(m_dataSetManager == null)
				return;

			// A positive delta means the rowset holds fewer rows than the current segment was
			// built with.
			int deltaOfChanged = m_dataSetManager.RowCount - m_dataSet.Rows.Count;
			if(deltaOfChanged != 0)
				UpdateDictionaryOfDataViews();
			if(deltaOfChanged > m_changedRowsInConsolidatedMode)
				m_changedRowsInConsolidatedMode = deltaOfChanged;
			// For example, 200 rows with VirtualAsyncThreshold 10 give a limit of 20, so a rebuild
			// is scheduled once the delta has grown by 20 since the last trigger. Below 100 for
			// Rows.Count * threshold, the limit is 0 and every call schedules one.
			if(m_changedRowsInConsolidatedMode - m_consolidateOverride >= m_dataSet.Rows.Count * m_tableView.VirtualAsyncThreshold / 100)
			{
				m_consolidateOverride = m_changedRowsInConsolidatedMode;
				m_asyncVirtualFetch = true;
				StartTimer();
			}
		}

		/// <summary>
		/// The method moves to the specific row in the rowset, keeping in mind the
		/// semantic of virtual scrolling.
		/// </summary>
		/// <param name="keyValue">The new row.</param>
		/// <param name="isEqual">Set to true if the row was found.</param>
		/// <returns></returns>
		internal bool FindRow(KeyValue keyValue, out bool isEqual)
		{
			// In consolidated mode this is a binary search of the rowset. Otherwise the nearest
			// cached segment is used, or a new segment is fetched around keyValue.
			isEqual = false;
			lock(this)
			{
				if(m_dataSet.Rows.Count == 0)
					return false;
				if(m_consolidatedMode)
				{
					int index = m_dataSet.Rows.FindSortedIndex(keyValue.Values, m_sortColumnFields, true);
					isEqual = (index >= 0);
					if(index < 0)
					{
						// The complement of a negative search result is the insertion point; for
						// example, ~(-4) is 3. An insertion point at 0 or past the last row counts
						// as not found.
						index = ~index;
						if(index <= 0 || index >= m_dataSet.Rows.Count)
							return false;
					}
					else
						isEqual = true;
					m_currentKey = index;
					return true;
				}
				bool preferEqual = isEqual;
				isEqual = false;
				SnapshotBuilder cur = m_dataSetManager;
				m_firstKey = m_currentKey;
				// isEqual is false here, so a nearest match is accepted and keyValue may be
				// rewritten to that row's values.
				SnapshotBuilder mgr = GetDetailDataSetByKeyValue(keyValue, ref isEqual);
				if(mgr != null)
				{
					if(mgr != m_dataSetManager)
					{
						MigrateTo(mgr);
						MoveTo();
					}
				}
				else
				{
					// No cached segment holds the key, so a new segment is fetched around it.
					VirtualFetchInfo fetchInfo = new VirtualFetchInfo(m_tableView.Name, this.EffectiveSegmentSize, keyValue, m_sort);
					mgr = CreateDataSet(fetchInfo);
					if(mgr.RowCount != 0)
					{
						MigrateTo(mgr);
						MoveTo();
						int ix = mgr.FindRowIndex(keyValue);
						if(ix >= 0)
							isEqual = true;
						else
						{
							isEqual = false;
							// keyValue takes the values of the row at the insertion point, so the
							// final lookup lands on an existing row.
							ix = ~ix;
							if(ix >= 0 && ix < mgr.RowCount)
								keyValue.Values = mgr.RowAt(ix).Values;
						}
					}
				}
				// The control is rebound only when the current segment changed.
				if(m_dataSetManager != cur)
					VectorizeDataRows();
				if(preferEqual && !isEqual)
					return false;
				// The final position is searched in the rowset by key, because migration renumbers
				// rows.
				m_currentKey = m_dataSet.Rows.FindSortedIndex(keyValue.Values, m_sortColumnFields, true);
				return (m_currentKey >= 0);
			}
		}

		/// <summary>
		/// The method performs non-current movement to BOF or EOF. For a virtual datasource,
		/// it may cause current segment to be replaced by segment at BOF or EOF.
		/// </summary>
		/// <param name="moveToBof">Move to BOF if true, EOF otherwise.</param>
		/// <param name="moveToEof">Look for the segment at EOF.</param>
		/// <returns>true on success</returns>
		internal bool MoveToEdge(bool moveToBof, bool moveToEof)
		{
			lock(this)
			{
				if(m_dataSet.Rows.Count == 0)
					return false;
				if(m_consolidatedMode)
				{
					// In consolidated mode all rows are already present, so the edge is simply
					// index 0 or the last row.
					m_currentKey = moveToBof ? 0 : m_dataSet.Rows.Count - 1;
					return true;
				}
				else
				{
					m_firstKey = m_currentKey;
					SnapshotBuilder cur = m_dataSetManager;
					SnapshotBuilder mgr = null;
					// A cached segment flagged AtStart or AtEnd is reused before anything is
					// fetched.
					foreach(SnapshotBuilder tmp in m_allSegments)
					{
						if((moveToBof && tmp.AtStart)
							|| (moveToEof && tmp.AtEnd))
						{
							mgr = tmp;
							break;
						}
					}
					if(mgr == null)
					{
						// A KeyValue with the BOF or EOF flag makes the fetch start at the
						// corresponding edge.
						VirtualFetchInfo fetchInfo = new VirtualFetchInfo(
							m_tableView.Name, 
							this.EffectiveSegmentSize, 
							new KeyValue(moveToBof, moveToEof, m_dataSet), 
							m_sort);
						mgr = CreateDataSet(fetchInfo);
					}
					// An empty fetch leaves the current segment in place.
					if(mgr != m_dataSetManager && mgr.RowCount != 0)
						MigrateTo(mgr);
					// At EOF the last page is shown. For example, 120 rows with 15 visible give a
					// first visible row of 105.
					m_firstKey = moveToBof ? 0 : m_dataSetManager.RowCount - m_visibleRowCount;
					m_currentKey = moveToBof ? 0 : m_dataSet.Rows.Count - 1 ;
					if(m_dataSetManager != cur)
						VectorizeDataRows();
					return true;
				}
			}
		}

		/// <summary>
		/// The method moves the current pointer by one row in the direction of
		/// the given delta. This provides a 'snapshoted' position thanks to
		/// the virtual concept.
		/// </summary>
		/// <param name="delta">The direction of the movement.</param>
		/// <param name="index">The current row index.</param>
		/// <returns></returns>
		internal bool MoveBy(int delta, int index)
		{
			lock(this)
			{
				if(index != -1)
					m_currentKey = index;
				// Only the sign of delta counts, so a delta of 5 still moves one row.
				int sign = (delta > 0) ? 1 : -1;
				if(m_dataSet.Rows.Count == 0)
					return false;
				if(m_consolidatedMode)
				{
					int ix = m_currentKey + sign;
					bool success = (ix >= 0 && ix < m_dataSet.Rows.Count);
					if(success)
						m_currentKey = ix;
					return success;
				}
				if(m_dataSetManager == null)
					return false;
				// Movement never leaves the current segment here. Fetching near the edges is left
				// to MoveTo.
				if(m_currentKey + sign >= m_dataSet.Rows.Count || m_currentKey + sign < 0)
					return false;

				SnapshotBuilder cur = m_dataSetManager;
				m_currentKey += sign;
				// The current row becomes the first visible row, so MoveTo measures its thresholds
				// from it.
				m_firstKey = m_currentKey;
				MoveTo();
				if(m_dataSetManager != cur)
					VectorizeDataRows();
				return true;
			}
		}

		/// <summary>
		/// Increments the change counter, wrapping around before it overflows.
		/// </summary>
		internal void IncrementChangeCount()
		{
			if(m_virtualChunks >= int.MaxValue - 1)
				m_virtualChunks = 0;
			else
				m_virtualChunks++;
		}

		/// <summary>
		/// Rebuilds the key fields from the sort expression. An empty or null expression selects
		/// all fields of the rowset.
		/// </summary>
		private void SetSort(string value)
		{
			if(value != null)
				value = value.Trim();
			if(value == null || value.Length == 0)
			{
				m_sort = "";
				m_sortColumns = null;
				// The rows are prepared before the field list is read.
				m_dataSet.PrepareRows();
				BaseField[] arr = m_dataSet.Fields;
				if(arr == null || arr.Length == 0)
					throw new SchemaException(MessageStrings.VirtualPrimaryKeyUndefined, 
						m_tableView.Name,
						typeof(TableView));
				m_sortColumnFields = new BaseField[arr.Length];
				System.Array.Copy(arr, m_sortColumnFields, arr.Length);
			}
			else
			{
				m_sort = value;
				m_sortColumns = new SortColumnCollection(m_dataSet);
				m_sortColumns.Parse(m_sort);
				m_sortColumnFields = new BaseField[m_sortColumns.Count];
				for(int i = 0; i < m_sortColumns.Count; i++)
				{
					SortColumn sc = m_sortColumns[i];
					// A sort column that did not resolve to a field has FieldIndex -1, and the
					// whole sort is rejected.
					if(sc.FieldIndex == -1)
						throw new SchemaException(MessageStrings.VirtualInvalidSortFields, 
							m_tableView.Name,
							typeof(TableView));
					m_sortColumnFields[i] = m_dataSet.Columns[sc.FieldIndex];
				}
			}
		}

		/// <summary>
		/// Stores the visible count and derives the segment size from it. Equal values and
		/// non-positive values leave CachedSegmentSize unchanged.
		/// </summary>
		private void UpdateTableViewState(int visibleRowCount, string name)
		{
			if(visibleRowCount == m_visibleRowCount)
				return;
			if(visibleRowCount <= 0)
			{
				m_visibleRowCount = 0;
				return;
			}
			m_visibleRowCount = visibleRowCount;
			// For example, 20 visible rows with VirtualSyncThreshold 25 give 20 * 100 / 25 * 2 + 2
			// = 162 rows per segment.
			m_tableView.CachedSegmentSize = m_visibleRowCount * 100 / m_tableView.VirtualSyncThreshold * 2 + 2;
		}

		/// <summary>
		/// Creates the secondary session once. The diagram is loaded and its tables and relations
		/// are ensured only when the first call passes true.
		/// </summary>
		private void CreateVirtualFetchSessionInternal(bool isInitial)
		{
			if(m_virtualFetchSession == null)
			{
				m_virtualFetchSession = new DiagramSession(m_diagramSession.DataSet, m_diagramSession.SchemaDef, m_diagramSession.OwnerDiagram);
				if(isInitial)
				{
					DiagramLoader loader = new DiagramLoader(m_virtualFetchSession);
					loader.LoadAll();
					m_virtualFetchSession.RowsetSession.EnsureTablesAndRelations(true);
				}
			}
		}

		private SnapshotBuilder CreateDataSet(VirtualFetchInfo fetchInfo)
		{
			// Whether the session is new is captured before it is created and passed to Fetch as
			// its initial flag.
			bool isInitial = m_virtualFetchSession == null;
			CreateVirtualFetchSessionInternal(false);
			m_virtualFetchSession.ExposedDataSet.EnforceConstraints = false;
			m_virtualFetchSession.InternalDataSet.EnforceConstraints = false;
			// Constraints are disabled on both datasets before the segment is fetched into them.
			m_virtualFetchSession.Fetch(m_filterConditions, isInitial, true, fetchInfo, null, m_virtualFetchSession.DataSet.DynamicConnections);
			SnapshotBuilder mgr = null;
			try
			{
				mgr = new SnapshotBuilder(this,
					m_virtualFetchSession, 
					m_virtualFetchSession.ExposedDataSet, 
					m_virtualFetchSession.InternalDataSet,
					fetchInfo.BOF,
					fetchInfo.EOF);
				if(mgr.RowCount != 0)
				{
					if(MaxSegments != 0)
					{
						// Before a segment is added, the one with the lowest CacheVersion other
						// than the current one is evicted until the cache fits. For example, with
						// MaxSegments 3 and 3 cached, one is dropped.
						while(m_allSegments.Count + 1 > MaxSegments && m_allSegments.Count > 1)
						{
							SnapshotBuilder oldestMgr = null;
							foreach(SnapshotBuilder tmp in m_allSegments)
							{
								if(tmp == m_dataSetManager)
									continue;
								if(oldestMgr == null || tmp.CacheVersion < oldestMgr.CacheVersion)
									oldestMgr = tmp;
							}
							if(oldestMgr != null)
							{
								m_allSegments.Remove(oldestMgr);
								oldestMgr.ReleaseSets();
							}
						}
					}
					// Only non-empty segments are cached. An empty one is still returned, and
					// callers check RowCount.
					m_allSegments.Add(mgr);
				}
			}
			finally
			{
				// Objects are re-exposed even if building the segment throws.
				m_virtualFetchSession.RowsetSession.ExposeObjects();
			}
			return mgr;
		}

		/// <summary>
		/// Fetches on the consolidation thread through its own session. It locks only to add to the
		/// cache and never evicts.
		/// </summary>
		private SnapshotBuilder CreateConsolidatedDataSet(VirtualFetchInfo fetchInfo)
		{
			bool isInitial = m_consolidatedSession == null;
			if(m_consolidatedSession == null)
				m_consolidatedSession = new DiagramSession(m_diagramSession.DataSet, m_diagramSession.SchemaDef, m_diagramSession.OwnerDiagram);

			m_consolidatedSession.ExposedDataSet.EnforceConstraints = false;
			m_consolidatedSession.InternalDataSet.EnforceConstraints = false;
			m_consolidatedSession.Fetch(m_filterConditions, isInitial, true, fetchInfo, null, m_consolidatedSession.DataSet.DynamicConnections);
			SnapshotBuilder mgr = null;
			try
			{
				mgr = new SnapshotBuilder(this, 
					m_consolidatedSession, 
					m_consolidatedSession.ExposedDataSet, 
					m_consolidatedSession.InternalDataSet,
					fetchInfo.BOF,
					fetchInfo.EOF);
				if(mgr.RowCount != 0)
					lock(this)
					{
						m_allSegments.Add(mgr);
					}
			}
			finally
			{
				m_consolidatedSession.RowsetSession.ExposeObjects();
			}
			return mgr;
		}

		/// <summary>
		/// Makes mgr the current segment by applying its rows to the main session. Afterwards the
		/// current and first indexes refer to the same rows in the new contents.
		/// </summary>
		private void MigrateTo(SnapshotBuilder mgr)
		{
			CreateVirtualFetchSessionInternal(true);
			DataSet pastExposedDataset = m_virtualFetchSession.ExposedDataSet;
			DataSet pastInternalDataset = m_virtualFetchSession.InternalDataSet;
			try
			{
				// Async mode is switched off during the migration and restored in the inner
				// finally.
				bool relationToken = m_diagramSession.RowsetSession.m_asyncMode;
				m_diagramSession.RowsetSession.m_asyncMode = false;
				ArrayList rules = new ArrayList();
				ArrayList storedRules = new ArrayList();
				// Cascading update rules on child key constraints are set to Rule.None while rows
				// are replaced, and restored afterwards in the same order.
				foreach(DataRelation relation in m_diagramSession.ExposedDataSet.Relations)
				{
					if(relation.ChildKeyConstraint == null || relation.ChildKeyConstraint.UpdateRule == Rule.None)
						continue;
					rules.Add(relation);
					storedRules.Add(relation.ChildKeyConstraint.UpdateRule);
					relation.ChildKeyConstraint.UpdateRule = Rule.None;
				}

				try
				{
					// The fetch session points at the segment's datasets only for the duration of
					// ApplyChanges. The outer finally restores its previous datasets.
					m_virtualFetchSession.SetDataSets(mgr.ExposedSet, mgr.InternalSet);
					mgr.ApplyChanges(false, null);
					m_diagramSession.RowsetSession.RestoreObjectsFromStorage(false);
					// The old indexes are translated through the old segment's rows before
					// m_dataSetManager is replaced. ForceMove depends on this order.
					if(m_dataSetManager != null)
					{
						if(m_currentKey != -1)
							m_currentKey = m_dataSet.FindRow(m_dataSetManager.FilteredRowAt(m_currentKey).Values);
						if(m_firstKey != -1)
							m_firstKey = m_dataSet.FindRow(m_dataSetManager.FilteredRowAt(m_firstKey).Values);
					}
					m_dataSetManager = mgr;
					UpdateCurrentRange();
				}
				finally
				{
					try
					{
						for(int i = 0; i < rules.Count; i++)
						{
							DataRelation relation = (DataRelation)rules[i];
							relation.ChildKeyConstraint.UpdateRule = (Rule)storedRules[i];
						}
						m_diagramSession.RowsetSession.m_asyncMode = relationToken;
					}
					catch(Exception exc)
					{
						throw exc;
					}
				}
			}
			finally
			{
				m_virtualFetchSession.SetDataSets(pastExposedDataset, pastInternalDataset);
			}
		}

		/// <summary>
		/// Derives the visible range and clamps it to both the segment and the rowset. For example,
		/// first 100, 15 visible and 110 rows give a last row of 109.
		/// </summary>
		private void UpdateCurrentRange()
		{
			if(m_dataSetManager == null)
				m_firstKey = m_lastKey = m_currentKey = -1;
			else if(m_visibleRowCount == 0 || m_firstKey < 0)
				m_lastKey = m_firstKey = m_currentKey;
			else
			{
				if(m_firstKey >= m_dataSetManager.RowCount)
					m_firstKey = m_dataSetManager.RowCount - 1;
				m_lastKey = m_firstKey + m_visibleRowCount;
			}
			int nRows    = (m_dataSetManager == null) ? 0 : m_dataSetManager.RowCount;
			int dsetRows = m_dataSet.Rows.Count;
			if(m_firstKey >= nRows)
				m_firstKey = nRows - 1;
			if(m_firstKey >= dsetRows)
				m_firstKey = dsetRows - 1;
			if(m_lastKey >= nRows)
				m_lastKey = nRows - 1;
			if(m_lastKey >= dsetRows)
				m_lastKey = dsetRows - 1;
		}

		/// <summary>
		/// Returns -1 when nothing moved, and -2 when the control should be rebound because the
		/// current row is unknown or unchanged. Otherwise it returns the new current index to
		/// scroll to.
		/// </summary>
		private int MoveTo()
		{
			lock(this)
			{
				UpdateCurrentRange();
				if(m_dataSetManager == null || m_firstKey == -1)
					return -1;
				int prevKey = m_currentKey;
				bool moved = false;

				// A visible page touching row 0 or the segment's last row triggers a switch to an
				// edge segment.
				bool bBOF = (m_firstKey == 0 && m_visibleRowCount != 0);
				bool bEOF = (m_lastKey == m_dataSetManager.RowCount - 1 && m_visibleRowCount != 0);
				if(bBOF || bEOF)
				{
					SnapshotBuilder mgr = null;
					foreach(SnapshotBuilder tmp in m_allSegments)
					{
						if(bBOF && tmp.AtStart || bEOF && tmp.AtEnd)
						{
							mgr = tmp;
							break;
						}
					}
					if(mgr == null)
					{
						VirtualFetchInfo fetchInfo = new VirtualFetchInfo(m_tableView.Name, this.EffectiveSegmentSize, 
							new KeyValue(bBOF, bEOF, m_dataSet), 
							m_sort);
						mgr = CreateDataSet(fetchInfo);
					}
					if(mgr != m_dataSetManager && mgr.RowCount != 0)
					{
						MigrateTo(mgr);
						moved = true;
						m_firstKey = bBOF ? 0 : m_dataSetManager.RowCount - m_visibleRowCount;
					}
				}
				else
				{
					// The key of the first visible row anchors every fetch in this branch.
					KeyValue keyValue = new KeyValue((RowProxy)m_dataSet.Rows[m_firstKey], m_sortColumnFields);
					// Inside the async threshold, a cached segment that holds the key exactly is
					// tried first. The key is then recomputed from the migrated rows.
					if(ForSmallerFetch())
					{
						bool exact = true;
						SnapshotBuilder mgr = GetDetailDataSetByKeyValue(keyValue, ref exact);
						if(mgr != m_dataSetManager)
						{
							MigrateTo(mgr);
							moved = true;
							keyValue = new KeyValue((RowProxy)m_dataSet.Rows[m_firstKey], m_sortColumnFields);
						}
					}
					// Inside the tighter sync threshold, a segment is fetched synchronously around
					// the key.
					if(ForLargerFetch())
					{
						VirtualFetchInfo fetchInfo = new VirtualFetchInfo(m_tableView.Name, this.EffectiveSegmentSize,
							keyValue, m_sort);
						SnapshotBuilder mgr = CreateDataSet(fetchInfo);
						if(mgr.RowCount != 0)
						{
							MigrateTo(mgr);
							moved = true;
						}
					}
					else if(ForSmallerFetch() && this.m_virtualFetchInfo == null && m_tableView.DataAccessMode != DataAccessModeEnum.VirtualAutomatic)
					{
						// Between the two thresholds, a background prefetch only fills the cache.
						// It is skipped in VirtualAutomatic mode and while another prefetch is
						// pending.
						this.m_virtualFetchInfo = new VirtualFetchInfo(m_tableView.Name, EffectiveSegmentSize,
							keyValue, m_sort);
						Thread thread = new Thread(new ThreadStart(ThreadFetchProc));
						thread.IsBackground = true;
						thread.Start();
					}
				}
				if(!moved)
					return -1;
				VectorizeDataRows();
				if(m_currentKey == -1 || m_currentKey == prevKey)
					return -2;
				return m_currentKey;
			}
		}

		/// <summary>
		/// Refreshes the control after a segment change: it may consolidate, then resets the list,
		/// refreshes the visible count and range, and scrolls the control to the first visible row.
		/// </summary>
		private void VectorizeDataRows()
		{
			if(ConsolidateRows && m_tableView.DataAccessMode == DataAccessModeEnum.VirtualAutomatic)
				LazyConsolidate();
			if(!m_consolidatedMode)
			{
				// A bound currency manager may report its old position on the reset; the guard
				// keeps MoveToRow from taking that for a move within the new segment.
				m_inUpdateTableViewState++;
				try
				{
					m_dataSet.Rows.FireListChanged(DependencyState.None, ListChangedType.Reset, -1);
				}
				finally
				{
					m_inUpdateTableViewState--;
				}
				if(m_boundControl != null)
				{
					int visibleRowCount = m_boundControl.GetVisibleRowCount();
					if(visibleRowCount != 0)
						UpdateTableViewState(visibleRowCount, "");
				}
				UpdateCurrentRange();
				if(m_boundControl != null && m_firstKey != -1)
				{
					// ScrollToRow is guarded the same way, so the resulting scroll events do not
					// start another move.
					m_inUpdateTableViewState++;
					try
					{
						m_boundControl.ScrollToRow(m_firstKey, m_dataSetManager.RowCount);
					}
					finally
					{
						m_inUpdateTableViewState--;
					}
				}
			}
		}

		/// <summary>
		/// Picks the cached segment with the smallest nearest index. Once any segment matches
		/// exactly, later ones must match exactly to replace it.
		/// </summary>
		private SnapshotBuilder GetDetailDataSetByKeyValue(KeyValue keyValue, ref bool exact)
		{
			bool requireExact = exact;
			int bestIndex = int.MaxValue;
			SnapshotBuilder best = null;
			foreach(SnapshotBuilder mgr in m_allSegments)
			{
				bool found = requireExact;
				int index = mgr.FindNearestIndex(keyValue, ref found);
				if(index >= 0)
				{
					if(best == null || index < bestIndex && (!exact || found))
					{
						best = mgr;
						bestIndex = index;
					}
					if(found)
						exact = true;
				}
			}
			if(best != null && !exact)
			{
				int index = best.FindRowIndex(keyValue);
				// The complement gives the nearest row; for example, -6 becomes 5. keyValue is
				// rewritten to that row.
				index = ~index;
				keyValue.Values = best.RowAt(index).Values;
			}
			return best;
		}

		/// <summary>
		/// Rebuilds the cache around the first visible row. Every segment is discarded and a single
		/// new one is fetched.
		/// </summary>
		private void ForceMove()
		{
			lock(this)
			{
				if(m_dataSetManager == null)
					return;
				UpdateCurrentRange();
				if(m_firstKey == -1)
					return;
				// The key is read before ResetState, which clears the segment it comes from.
				KeyValue keyValue = new KeyValue(m_dataSet.GetValues(m_firstKey), m_dataSet);
				SnapshotBuilder segmentLeft = m_dataSetManager;
				ResetState();
				VirtualFetchInfo fetchInfo = new VirtualFetchInfo(m_tableView.Name, EffectiveSegmentSize, keyValue, m_sort);
				SnapshotBuilder mgr = CreateDataSet(fetchInfo);
				if(mgr.RowCount != 0)
				{
					// MigrateTo translates the current and first rows through the segment left.
					m_dataSetManager = segmentLeft;
					MigrateTo(mgr);
				}
				// The list is reset even if the fetch returned no rows.
				m_dataSet.Rows.FireListChanged(DependencyState.None, ListChangedType.Reset, -1);
			}
		}

		/// <summary>
		/// Holds the lock for the whole fetch. The segment is only cached, and clearing
		/// m_virtualFetchInfo allows the next prefetch.
		/// </summary>
		private void ThreadFetchProc()
		{
			lock(this)
			{
				try
				{
					CreateDataSet(m_virtualFetchInfo);
				}
				finally
				{
					m_virtualFetchInfo = null;
				}
			}
		}

		/// <summary>
		/// Each second, extends the chain and fetches the segment after its last row. The fetch
		/// runs outside the lock.
		/// </summary>
		private void ThreadLazyConsolidateProc()
		{
			while(true)
			{
				System.Threading.Thread.Sleep(1000);
				VirtualFetchInfo fetchInfo;
				SnapshotBuilder mgr;
				KeyValue key;
				lock(this)
				{
					// The loop ends when ResetState has emptied the chain, when consolidation has
					// happened, or when the chain has reached the end of the data.
					if(m_lastOperationSegments.Count == 0)
						break;
					if(m_consolidatedMode)
						break;
					DetermineOperationBounds();
					mgr = (SnapshotBuilder)m_lastOperationSegments[m_lastOperationSegments.Count - 1];
					if(mgr.AtEnd)
						break;
					key = mgr.RowAt(mgr.RowCount - 1);
					fetchInfo = new VirtualFetchInfo(m_tableView.Name, 
						EffectiveSegmentSize, 
						key, 
						m_sort);
				}
				CreateConsolidatedDataSet(fetchInfo);
			}
		}

		/// <summary>
		/// Each call re-arms a 20 ms timer. The tick disposes it, so it fires once per arming.
		/// </summary>
		private void StartTimer()
		{
			if(m_asyncVirtualFetchTimer == null)
			{
				m_asyncVirtualFetchTimer = new System.Windows.Forms.Timer();
				m_asyncVirtualFetchTimer.Tick += new EventHandler(MoveToAsyncTimer);
			}
			m_asyncVirtualFetchTimer.Interval = 20;
			m_asyncVirtualFetchTimer.Enabled = true;
		}

		private void MoveToAsyncTimer(object sender, EventArgs e)
		{
			if(m_asyncVirtualFetchTimer == null || m_boundControl == null)
				return;
			try
			{
				if(m_asyncVirtualFetch)
					ForceMove();
				else
				{
					int visibleRowCount = m_boundControl.GetVisibleRowCount();
					if(visibleRowCount != 0)
						UpdateTableViewState(visibleRowCount, "");
					int firstKey = m_boundControl.GetFirstVisibleRow();
					// A move happens only if the control's first visible row differs from the
					// manager's.
					if(firstKey != m_firstKey)
					{
						m_firstKey = firstKey;
						MoveTo();
					}
				}
			}
			finally
			{
				// Always disarms, so a failing move does not repeat on the next tick.
				m_asyncVirtualFetch = false;
				if(m_asyncVirtualFetchTimer != null)
				{
					m_asyncVirtualFetchTimer.Enabled = false;
					m_asyncVirtualFetchTimer.Dispose();
					m_asyncVirtualFetchTimer = null;
				}
			}
		}

		/// <summary>
		/// For example, 200 rows with VirtualAsyncThreshold 25 give a margin of 50. Then a first
		/// visible row of 40 that is not at the start, or a last row of 170 that is not at the end,
		/// qualifies.
		/// </summary>
		private bool ForSmallerFetch()
		{
			int vb = m_dataSet.Rows.Count * m_tableView.VirtualAsyncThreshold / 100;
			return (!m_dataSetManager.AtStart && m_firstKey < vb)
				|| (!m_dataSetManager.AtEnd && m_dataSet.Rows.Count - m_lastKey < vb);
		}

		/// <summary>
		/// The same test as ForSmallerFetch, but against VirtualSyncThreshold.
		/// </summary>
		private bool ForLargerFetch()
		{
			int vb = m_dataSet.Rows.Count * m_tableView.VirtualSyncThreshold / 100;
			return (!m_dataSetManager.AtStart && m_firstKey < vb)
				|| (!m_dataSetManager.AtEnd && m_dataSet.Rows.Count - m_lastKey < vb);
		}

		/// <summary>
		/// Built once. For each distinct master rowset, a DataView of its deleted rows sorted by
		/// all of its fields, keyed by RowsetName and exposed as SortViews.
		/// </summary>
		private void UpdateDictionaryOfDataViews()
		{
			if(m_dictionaryOfDataViews != null)
				return;
			m_dictionaryOfDataViews = new ListDictionary();
			ArrayList listOfMasterRowsets = new ArrayList();
			m_dataSet.CollectRequiredLinks(listOfMasterRowsets, true);
			ArrayList rowsetsProcessed = new ArrayList();
			foreach(RowsetRelation mrows in listOfMasterRowsets)
			{
				BaseRowset rows = mrows.ReferencedRowset;
				if(rowsetsProcessed.Contains(rows))
					continue;
				rowsetsProcessed.Add(rows);
				DataView view = new DataView(rows.Storage2);
				view.RowStateFilter = DataViewRowState.Deleted;
				BaseField[] arr = rows.Fields;
				string sort = "";
				foreach(BaseField f in arr)
				{
					if(sort != "")
						sort += ", ";
					sort += f.Name;
				}
				view.Sort = sort;
				m_dictionaryOfDataViews.Add(rows.RowsetName, view);
			}
		}

		/// <summary>
		/// Repeatedly appends the segment outside the chain that starts within the range of the
		/// chain's last segment and reaches furthest. For example, from 1..100 it picks 90..190
		/// over 95..150.
		/// </summary>
		private void DetermineOperationBounds()
		{
			if(m_lastOperationSegments == null || m_lastOperationSegments.Count == 0)
				return;
			SnapshotBuilder mgr = null;
			bool repeat = true;
			while(repeat)
			{
				repeat = false;
				mgr = (SnapshotBuilder)m_lastOperationSegments[m_lastOperationSegments.Count - 1];
				KeyValue rangeMin = mgr.RowAt(0);
				KeyValue rangeMax = mgr.RowAt(mgr.RowCount - 1);
				SnapshotBuilder nextMgr = null;

				KeyValue nextMaxValue = null;
				foreach(SnapshotBuilder tmpMgr in m_allSegments)
				{
					if(m_lastOperationSegments.Contains(tmpMgr))
						continue;
					KeyValue tmpMin = tmpMgr.RowAt(0);
					KeyValue tmpMax = tmpMgr.RowAt(tmpMgr.RowCount - 1);
					if(tmpMin.CompareTo(rangeMin) >= 0 && tmpMin.CompareTo(rangeMax) <= 0)
					{
						if(nextMaxValue == null || tmpMax.CompareTo(nextMaxValue) > 0)
						{
							nextMgr = tmpMgr;
							nextMaxValue = tmpMax;
						}
					}
				}
				if(nextMgr != null)
				{
					m_lastOperationSegments.Add(nextMgr);
					repeat = true;
				}
			}
		}

		/// <summary>
		/// The method merges the contiguous segments into one, once
		/// the last of them reaches the end of the rowset.
		/// </summary>
		private void LazyConsolidate()
		{
			lock(this)
			{
				DetermineOperationBounds();
				if(m_lastOperationSegments == null || m_lastOperationSegments.Count == 0)
					return;
				SnapshotBuilder mgr = (SnapshotBuilder)m_lastOperationSegments[m_lastOperationSegments.Count - 1];

				// Merging happens only once the chain's last segment reaches the end of the data.
				if(!mgr.AtEnd)
					return;
				m_consolidatedMode = true;
				if(m_lazyConsolidateTimer != null)
				{
					m_lazyConsolidateTimer.Enabled = false;
					m_lazyConsolidateTimer.Dispose();
					m_lazyConsolidateTimer = null;
				}
				if(m_asyncVirtualFetchTimer != null)
				{
					m_asyncVirtualFetchTimer.Enabled = false;
					m_asyncVirtualFetchTimer.Dispose();
					m_asyncVirtualFetchTimer = null;
				}
				bool relToken = m_diagramSession.RowsetSession.m_asyncMode;
				m_diagramSession.RowsetSession.m_asyncMode = false;
				try
				{
					// Added rows are captured before Clear so they can be re-added after the
					// merge.
					DataTable changes = m_dataSet.Storage2.GetChanges(DataRowState.Added);
					m_dataSet.Clear();
					CreateVirtualFetchSessionInternal(true);
					KeyValue prevKeyValue = null;
					foreach(SnapshotBuilder mgrLocal in m_lastOperationSegments)
					{
						m_virtualFetchSession.SetDataSets(mgrLocal.ExposedSet, mgrLocal.InternalSet);
						// Segments are applied in chain order, each receiving the last key of the
						// previous segment.
						mgrLocal.ApplyChanges(true, prevKeyValue);
						prevKeyValue = mgrLocal.RowAt(mgrLocal.RowCount - 1);
					}
					// Reincorporate listed changes.
					if(changes != null)
					{
						foreach(DataRow row in changes.Rows)
							m_dataSet.AddRowCore(row.ItemArray, false);
					}
					m_dataSet.HasErrors();
					m_diagramSession.RowsetSession.RestoreObjectsFromStorage(false);
					// The indexes are translated through m_dataSetManager, which at this point is
					// still the pre-merge segment.
					if(m_currentKey != -1)
						m_currentKey = m_dataSet.FindRow(m_dataSetManager.FilteredRowAt(m_currentKey).Values);
					if(m_firstKey != -1)
						m_firstKey = m_dataSet.FindRow(m_dataSetManager.FilteredRowAt(m_firstKey).Values);
				}
				finally
				{
					m_diagramSession.RowsetSession.m_asyncMode = relToken;
				}
				// ResetState clears consolidated mode, so the flag is set again right after it.
				ResetState();
				m_consolidatedMode = true;
				m_dataSet.Rows.FireListChanged(DependencyState.None, ListChangedType.Reset, -1);
				if(m_boundControl != null && m_currentKey != -1)
					m_boundControl.ScrollToRow(m_currentKey, m_dataSet.Rows.Count);
				foreach(BaseDataTableSource source in m_dataSet.Table.Sources)
					source.RaiseAsyncFetchComplete();
			}
		}

		private void LazyConsolidationTimer(object sender, EventArgs e)
		{
			if(m_lazyConsolidateTimer == null)
				return;
			LazyConsolidate();
		}

		internal DiagramSession Session
		{
			get
			{
				return m_diagramSession;
			}
		}

		internal DiagramSession SecondarySession
		{
			get
			{
				return m_virtualFetchSession;
			}
		}

		internal BaseRowset Rowset
		{
			get
			{
				return m_dataSet;
			}
		}

		internal TableView TableView
		{
			get
			{
				return m_tableView;
			}
		}

		/// <summary>
		/// A zero cached size stays 0. Otherwise the changed-row count is added; for example, 162 +
		/// 7 gives 169.
		/// </summary>
		internal int EffectiveSegmentSize
		{
			get
			{
				int size = m_tableView.CachedSegmentSize;
				if(size == 0)
					return 0;
				size += m_changedRowsInConsolidatedMode;
				return size;
			}
		}

		/// <summary>
		/// A value of 0 disables eviction in CreateDataSet.
		/// </summary>
		internal int MaxSegments
		{
			get
			{
				return m_tableView.EffectiveSegmentCount;
			}
		}

		internal bool ConsolidateRows
		{
			get
			{
				return m_virtualConsolidationEnabled;
			}
		}

		internal ListDictionary SortViews
		{
			get
			{
				return m_dictionaryOfDataViews;
			}
		}

		internal int ChangeCount
		{
			get
			{
				return m_virtualChunks;
			}
		}

		internal int CurrentRow
		{
			get
			{
				return m_currentKey;
			}
		}

		/// <summary>
		/// True once LazyConsolidate has merged all rows, which means navigation no longer fetches.
		/// </summary>
		internal bool IsSuspended
		{
			get
			{
				return m_consolidatedMode;
			}
		}

		internal BaseField[] KeyFields
		{
			get
			{
				return m_sortColumnFields;
			}
		}

		internal SortColumnCollection SortIndex
		{
			get
			{
				return m_sortColumns;
			}
		}
	}
}
