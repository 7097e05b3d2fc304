/*
 * Adapts one table or view of a C1DataSet, picked by entity name, into a Windows Forms binding
 * list by implementing IBindingList, ITypedList and IList. Calls are forwarded to an internal
 * BindingRowList, or to a BoundDataView rebuilt by Refresh while a sort or filter is set.
 * CheckInit attaches the row list lazily on first access, and changing DataSet or
 * DiagramEntityName detaches it and marks the source for re-initialization. While no list is
 * attached the source is disabled: most mutations return without effect, and schema and permission
 * queries fall back to TableView metadata. Navigation keeps a current row number in step with the
 * form's CurrencyManager and delegates to the rowset's virtual source when one exists, while row
 * and field notifications from the rowset reach subscribers through the Raise methods.
 */
using System;
using System.Collections;

using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using C1.Util.Localization;

using C1.Data.SchemaObjects;

namespace App.Data
{
/// <summary>
/// <para>
/// The <see cref="App.Data.BaseDataTableSource"/> component is a data source holding a 
/// collection of records, that comes from a single table or view in a database. 
/// It is typically used, but not limited to, in master-detail arrangements 
/// as the (detail) master-, child- or lookup collection rowset.
/// </para>
/// </summary>
	public abstract class BaseDataTableSource : BaseDataSourceComponent,
		IC1DataSource, ITypedList, IBindingList, IList, ICollection, IEnumerable, IC1GetDataSource, IC1DataView
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetBoundControl(object boundControl, string name)
		{
		}

		/// <summary>
		/// Returns the cached segment size of the table view found for the entity name, or 0 when
		/// none is found, for example before a data set is assigned.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int GetVirtualSegmentSize()
		{
			TableView t = CurrentTableView;
			if (t == null)
				return 0;
			return t.CachedSegmentSize;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetVisibleRowCount(int value, string name)
		{
			// Stored for VisibleRowLimit, which returns it unchanged.
			m_visibleRowCount = value;
		}

		/// <summary>
		/// Non-null while a deferred reposition scheduled by HandlePositionChanged is pending.
		/// StartTimerHandle disposes it and sets it back to null.
		/// </summary>
		private Timer m_startTimer;
		/// <summary>
		/// Row index that the pending timer will reapply; -1 until MoveToRow has produced one.
		/// </summary>
		private int m_startPosition = -1;
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void BoundControlScrolled()
		{
		}

		private int m_visibleRowCount = 0;
		/// <summary>
		/// True until SetDataView attaches a real row list. While it is set, most list members
		/// return early or answer from TableView metadata.
		/// </summary>
		private bool m_disabled = true;
		/// <summary>
		/// Backing field for UpdateLeavingRow; it is read on form close and in
		/// HandleNavigationChange.
		/// </summary>
		private bool m_updateLeavingRow = false;
		/// <summary>
		/// Set by CheckInit and cleared by ResetInit and by the DataSet and DiagramEntityName
		/// setters, so the next data access reattaches the row list and refreshes the structure.
		/// </summary>
		private bool m_initialized = false;
		/// <summary>
		/// The rowset's row list once attached, or the empty placeholder that SetDataView(null)
		/// creates while the source is disabled.
		/// </summary>
		private BindingRowList m_internalIList;
		/// <summary>
		/// Sorted or filtered view built by Refresh. Whenever it is non-null it takes precedence
		/// over m_internalIList for reads and for most edits.
		/// </summary>
		private BoundDataView m_currentView;
		/// <summary>
		/// Entity name used to look up both the C1DataTable and the TableView in the data set.
		/// </summary>
		protected string m_diagramEntityName = "";

		public BaseDataTableSource()
		{
		}

		/// <summary>
		/// Gets the shared data source
		/// </summary>
		/// <returns></returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public IC1DataSource GetDataSource()
		{
			// Runs lazy initialization first, so the answer reflects the current data set and
			// entity name. The rowset's Diagram is returned, or null when no rowset is attached.
			CheckInit(true);
			if (m_internalIList.Rowset != null)
				return m_internalIList.Rowset.Diagram;
			return null;
		}

		/// <summary>
		/// Gets C1DataView information
		/// </summary>
		/// <returns></returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public IC1DataView GetDataView()
		{
			return this;
		}

		/// <summary>
		/// Filter expression used by the next Refresh; an empty string means no filter.
		/// </summary>
		private string m_rowFilter = "";

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetRowFilter(string value)
		{
			// The value is stored only when IsDataAccessible holds, so a filter set on an
			// inaccessible source is dropped. A null value is stored as an empty string.
			if (IsDataAccessible())
				m_rowFilter = (value == null) ? "" : value;
		}

		/// <summary>
		/// Sort expression used by the next Refresh, for example "Name DESC"; an empty string means
		/// unsorted.
		/// </summary>
		private string m_sort = "";

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetSort(string value)
		{
			if (IsDataAccessible())
				m_sort = (value == null) ? "" : value;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Refresh()
		{
			// Rebuilds the view from the stored sort and filter and then resets bound controls.
			// When data is not accessible nothing changes and no event is raised.
			if (!IsDataAccessible())
				return;

			// The old view is disposed first, so that when both sort and filter are now empty,
			// reads fall back to m_internalIList.
			if (m_currentView != null)
			{
				m_currentView.Dispose();
				m_currentView = null;
			}

			CheckInit(true);

			TableView tableView = CurrentTableView;

			// A view is built only when there is something to sort or filter, a table view exists
			// and the data set is filled; otherwise m_currentView stays null.
			if ((m_sort != "" || m_rowFilter != ""))
			{
				if (tableView != null && DataSet != null && DataSet.Filled)
				{
					m_currentView = new BoundDataView(DataSet, tableView, null, false, null, null);
					m_currentView.RowFilter = m_rowFilter;
					m_currentView.Sort2 = m_sort; 
					m_currentView.EnsureLoaded();
				}
			} 
			// Reset is raised even when no view was built, so controls re-read the list after a
			// sort or filter has been cleared.
			NotifyListChanged(ListChangedType.Reset, -1);
		}

		/// <summary>
		/// Decides whether sort and filter may be applied. Static access mode qualifies once a
		/// rowset and table view exist. The only other mode accepted is VirtualAutomatic with
		/// VirtualConsolidateRows set, and then only while the rowset's Diagram is null or
		/// suspended. For example, VirtualAutomatic with consolidation on and an active,
		/// unsuspended Diagram gives false.
		/// </summary>
		internal bool IsDataAccessible()
		{
			if (m_disabled || m_internalIList.Rowset == null)
				return false;

			TableView tableView = CurrentTableView;
			if (tableView == null)
				return false;

			if (tableView.DataAccessMode != DataAccessModeEnum.Static)
			{
				if (tableView.DataAccessMode != DataAccessModeEnum.VirtualAutomatic
					|| !tableView.VirtualConsolidateRows)
					return false;
				if (m_internalIList.Rowset.Diagram != null
					&& !m_internalIList.Rowset.Diagram.IsSuspended)
					return false;
			}
			return true;
		}

		// view & sort implementation
#region

		// IList & IBindingList implementation

		/// <summary>
		/// Returns the property descriptors of the fields (ITypedList implementation)
		/// </summary>
		/// <returns></returns>
		PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] c)
		{
			// While disabled, descriptors are built straight from the TableView fields, so column
			// metadata is available before any rows are attached. Without a table view the
			// collection is empty.
			CheckInit(true);
			if (!m_disabled)
				return m_internalIList.GetItemProperties(c);
			else
			{
				TableView t = CurrentTableView;
				int count = (t == null) ? 0 : t.Fields.Count;
				FieldPropertyDescriptor[] pa = new FieldPropertyDescriptor[count];
				for (int i = 0; i < count; i++)
				{
					pa[i] = new FieldPropertyDescriptor(t.Fields[i]);
				}
				return new PropertyDescriptorCollection(pa);
			}
		}

		string ITypedList.GetListName(PropertyDescriptor[] c)
		{
			CheckInit(true);
			// While disabled, the name comes from the table view, or is an empty string when there
			// is none.
			if (!m_disabled)
				return m_internalIList.GetListName(c);
			else
			{
				TableView t = CurrentTableView;
				return (t != null) ? t.Name : "";
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		void IBindingList.AddIndex(PropertyDescriptor column)
		{
			if (m_disabled)
				return;

			// Index requests go to the active view when one exists, else to the base row list.
			if (m_currentView != null)
				m_currentView.AddIndex(column);
			else
				m_internalIList.AddIndex(column);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		object IBindingList.AddNew()
		{
			if (m_disabled)
				return null;

			if (m_currentView != null)
				return m_currentView.AddNew();
			else
				return m_internalIList.AddNew();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		void IBindingList.ApplySort(PropertyDescriptor column, ListSortDirection direction)
		{
			if (m_disabled)
				return;

			// Builds the sort string from the column name. For example, a column named Price
			// sorted Descending gives "Price DESC", and Ascending leaves just "Price". When data
			// is not accessible, both SetSort and Refresh do nothing.
			string s = column.Name;
			if (direction == ListSortDirection.Descending)
				s += " DESC";
			SetSort(s);
			Refresh();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		int IBindingList.Find(PropertyDescriptor column, object key)
		{
			// The active view is searched first, even while the source is disabled.
			if (m_currentView != null)
				return m_currentView.Find(column, key);

			if (m_disabled || m_internalIList.Rowset == null)
				return -1;

			bool exactMatch;
			int index;
			// Builds a one-value key over the single named column and searches without moving the
			// current row.
			KeyValue keyValue = new KeyValue(
				new object[]{key}, m_internalIList.Rowset);
			BaseField[] columns = new BaseField[]{m_internalIList.Rowset.Columns[column.Name]};
			// FindKeyPosition also succeeds on the nearest following row, so exactMatch has to be
			// checked. For example, searching for 7 among keys 5 and 8 gives index 1 without an
			// exact match, which becomes -1 here.
			if (!FindKeyPosition(keyValue, columns, false, out index, out exactMatch) || !exactMatch)
				return -1;
			return index;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		void IBindingList.RemoveIndex(PropertyDescriptor column)
		{
			if (m_disabled)
				return;
			
			if (m_currentView != null)
					m_currentView.RemoveIndex(column);
			else
					m_internalIList.RemoveIndex(column);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		void IBindingList.RemoveSort()
		{
			if (m_disabled)
					return;

			// The stored sort is cleared first. A view is rebuilt only if one exists, which keeps
			// any filter while dropping the order.
			SetSort("");
			if (m_currentView != null)
				Refresh();
		}

		bool IBindingList.AllowEdit
		{
			get
			{
				if (!m_disabled)
					return m_internalIList.AllowEdit;
				// While disabled, permissions come from the table view's effective settings;
				// without a table view the answer is false. AllowNew and AllowRemove follow the
				// same pattern.
				TableView tableView = CurrentTableView;
				return tableView != null && !tableView.EffectiveReadOnly;
			}
		}

		bool IBindingList.AllowNew
		{
			get
			{
				if (!m_disabled)
					return m_internalIList.AllowNew;
				TableView tableView = CurrentTableView;
				return tableView != null && tableView.EffectiveAllowAddNew;
			}
		}

		bool IBindingList.AllowRemove
		{
			get
			{
				if (!m_disabled)
					return m_internalIList.AllowRemove;
				TableView tableView = CurrentTableView;
				return tableView != null && tableView.EffectiveAllowDelete;
			}
		}

		bool IBindingList.IsSorted
		{
			get
			{
				// Sort state is read from whichever list is active. While disabled it reports
				// unsorted, Ascending and no sort property.
				if (m_disabled)
					return false;

				return 
					(m_currentView != null) ?
					m_currentView.IsSorted : 
					m_internalIList.IsSorted;
			}
		}

		ListSortDirection IBindingList.SortDirection
		{
			get
			{
				if (m_disabled)
					return ListSortDirection.Ascending;

				return 
					(m_currentView != null) ?
					m_currentView.SortDirection : 
					m_internalIList.SortDirection;
			}
		}

		PropertyDescriptor IBindingList.SortProperty
		{
			get
			{
				if (m_disabled)
					return null;

				return 
					(m_currentView != null) ?
					m_currentView.SortProperty :
					m_internalIList.SortProperty;
			}
		}

		bool IBindingList.SupportsChangeNotification
		{
			// Always true; the event is raised through NotifyListChanged.
			get {return true;}
		}

		bool IBindingList.SupportsSearching
		{
			get
			{
				if (m_disabled)
					return false;

				TableView t = CurrentTableView;
				if (t == null)
					return false;

				// Searching and sorting are refused in the Virtual and VirtualUnlimited access
				// modes, as well as while disabled or without a table view.
				if (t.DataAccessMode == DataAccessModeEnum.Virtual ||
					t.DataAccessMode == DataAccessModeEnum.VirtualUnlimited)
					return false;

				return true;
			}
		}

		bool IBindingList.SupportsSorting
		{
			get
			{
				if (m_disabled)
					return false;

				TableView t = CurrentTableView;
				if (t == null)
					return false;

				if (t.DataAccessMode == DataAccessModeEnum.Virtual ||
					t.DataAccessMode == DataAccessModeEnum.VirtualUnlimited)
					return false;
				return true;
			}
		}
		/// <summary>
		/// Backing delegate for the explicit IBindingList.ListChanged event; NotifyListChanged
		/// invokes it.
		/// </summary>
		ListChangedEventHandler m_ListChanged;

		event ListChangedEventHandler IBindingList.ListChanged
		{
			add
			{
				m_ListChanged += value;
			}
			remove
			{
				m_ListChanged -= value;
			}
		}

		/// <summary>
		/// Raises ListChanged to bound controls, gated by the rowset's ShouldRaise. Nothing happens
		/// without a rowset or without subscribers.
		/// </summary>
		internal void NotifyListChanged(ListChangedType type, int index)
		{
			if (m_internalIList.Rowset == null)
				return;

			if (m_ListChanged != null)
			{
				// An item change without a row index cannot name a row, so it is widened to a full
				// Reset.
				if (type == ListChangedType.ItemChanged && index == -1)
					type = ListChangedType.Reset;
				ListChangedEventArgs e = new ListChangedEventArgs(type, index);

				try
				{
					if (m_internalIList.Rowset.ShouldRaise(e))
						m_ListChanged(this, e);
				}
				finally
				{
					// EndPendingEdit runs in the finally block, so it still happens when a
					// subscriber throws.
					m_internalIList.Rowset.EndPendingEdit();
				}
				// After a delete or a reset, the virtual source, when present, checks its fetch
				// threshold.
				if (type == ListChangedType.ItemDeleted || type == ListChangedType.Reset)
				{
					VirtualRowsetSource view = CurrentRowIndex;
					if (view != null)
						view.CheckFetchThreshold();
				}
			}
		}

		// IList implementation
		
		bool IList.IsFixedSize
		{
			get {return false;}
		}

		bool IList.IsReadOnly
		{
			// Read-only exactly when edits are not allowed, so this follows AllowEdit, including
			// its disabled fallback.
			get {return !(this as IBindingList).AllowEdit;}
		}

		object IList.this[int index]
		{
			get
			{
				// Reads from the active view skip initialization; otherwise lazy initialization
				// runs before the row list is indexed.
				if (m_currentView != null)
					return m_currentView[index];
				CheckInit(true);
				return m_internalIList[index];
			}
			set
			{
				m_internalIList[index] = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		int IList.Add(object item)
		{
			// Mutations are ignored while disabled and otherwise go to the active view when one
			// exists, else to the base row list. Add reports -1 when the call is ignored.
			if (m_disabled)
					return -1;
			
			if (m_currentView != null)
					return m_currentView.Add(item);
			else
					return m_internalIList.Add(item);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		void IList.Clear()
		{
			if (m_disabled)
					return;
			
			if (m_currentView != null)
					m_currentView.Clear();
			else
					m_internalIList.Clear();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		bool IList.Contains(object value)
		{
			// Contains and IndexOf do not check m_disabled, so while disabled they query the
			// placeholder list.
			if (m_currentView != null)
				return m_currentView.Contains(value);
			else
				return m_internalIList.Contains(value);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		int IList.IndexOf(object value)
		{
			if (m_currentView != null)
				return m_currentView.IndexOf(value);
			else
				return m_internalIList.IndexOf(value);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		void IList.Insert(int index, object value)
		{
			if (m_disabled)
					return;
			
			if (m_currentView != null)
					m_currentView.Insert(index, value);
			else
					m_internalIList.Insert(index, value);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		void IList.Remove(object value)
		{	
			if (m_disabled)
					return;
			
			if (m_currentView != null)
					m_currentView.Remove(value);
			else
					m_internalIList.Remove(value);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		void IList.RemoveAt(int index)
		{	
			if (m_disabled)
					return;
			
			if (m_currentView != null)
					m_currentView.RemoveAt(index);
			else
					m_internalIList.RemoveAt(index);
		}

		int ICollection.Count
		{
			get
			{
				// Count comes from the active view when one exists; otherwise the row list is
				// initialized first. ChangePosition uses this count to bound navigation.
				if (m_currentView != null)
					return m_currentView.Count;
				CheckInit(true);
				return m_internalIList.Count;
			}
		}

		bool ICollection.IsSynchronized
		{
			get {return false;}
		}

		object ICollection.SyncRoot
		{
			// The source is not synchronized; the instance itself serves as the sync root.
			get {return this;}
		}

		void ICollection.CopyTo(Array array, int i)
		{
			if (m_currentView != null)
				m_currentView.CopyTo(array, i);
			else
			{
				CheckInit(true);			
				m_internalIList.CopyTo(array, i);
			}
		}

		/// <summary>
		///  IEnumerable implementation of the data source
		/// </summary>
		/// <returns>An iterator on the data source</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			if (m_currentView != null)
				return m_currentView.GetEnumerator();
			CheckInit(true);
			return m_internalIList.GetEnumerator();
		}
#endregion

		
		protected override void Dispose(bool disposing)
		{
			// Unregistration from the data set happens whether or not disposing is true, but the
			// view is disposed only when disposing is true.
			if (m_dataSet != null)
				m_dataSet.UnregisterTableSource(this);

			if (disposing && m_currentView != null)
			{
				m_currentView.Dispose();
				m_currentView = null;			
			}
			base.Dispose (disposing);
		}
		/// <summary>
		/// Asks the data set to refresh its structure. CheckInit calls this when passed true, and
		/// derived classes may override it.
		/// </summary>
		protected virtual void RefreshStructure()
		{
			if (m_dataSet != null)
				m_dataSet.RefreshStructure();
		}
		#region

		protected override void OnFormClosed(object sender, EventArgs e)
		{
			// With UpdateLeavingRow set, closing the form triggers an Update call.
			if (m_updateLeavingRow)
				Update(true, false, null, -1);
		}

		[
		LocalizedDescription("C1DataTableSource.MoveFirst", "Moves to the first row."),
		LocalizedCategory("Data")
		] 
		public bool MoveFirst()
		{
			// Navigation requires a filled data set that contains the named table; otherwise
			// InvalidOperationException is thrown.
			if (DataTable == null)
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);

			return ChangePosition(true, false);
		}

		[
		LocalizedDescription("C1DataTableSource.MoveLast", "Moves to the last row."),
		LocalizedCategory("Data")
		] 
		public bool MoveLast()
		{
			if (DataTable == null)
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);

			// The flag pair (false, true) selects the last row; MoveFirst passes (true, false).
			return ChangePosition(false, true);
		}

		[
		LocalizedDescription("C1DataTableSource.MoveNext", "Moves to the next row."),
		LocalizedCategory("Data")
		] 
		public bool MoveNext()
		{
			if (DataTable == null)
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);

			// Moves one row forward. At the end of the list ChangePosition returns false and
			// leaves the position unchanged.
			return ChangePosition(1);
		}

		[
		LocalizedDescription("C1DataTableSource.MovePrevious", "Moves to the previous row."),
		LocalizedCategory("Data")
		] 
		public bool MovePrevious()
		{
			if (DataTable == null)
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);

			return ChangePosition(-1);
		}

		[
		LocalizedDescription("C1DataTableSource.Seek", "Seeks a row by its primary key values."),
		LocalizedCategory("Data")
		]
		public bool Seek(object[] key, out bool exactMatch)
		{
			// Uses all fields of the rowset as key columns and moves the current row to the found
			// row, or to the nearest following row; exactMatch tells which of the two happened.
			C1DataTable dt = DataTable;
			if (dt == null)
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			int index;
			return FindKeyPosition(new KeyValue(key, dt.Rowset), 
				dt.Rowset.Fields, true, out index, out exactMatch);
		}

		/// <summary>
		/// After the base accepts a position change, and only when the table has a virtual source,
		/// asks that source to move to the currency manager's row. It then resets bound controls
		/// and schedules StartTimerHandle to reapply the returned position after 20 ms. Returns
		/// true whenever the base did.
		/// </summary>
		protected override bool HandlePositionChanged()
		{
			if (!base.HandlePositionChanged())
				return false;
			
			// A pending timer means a reposition is already scheduled, so this change is not
			// processed again.
			if (m_startTimer != null)
				return true;

			C1DataTable dt = DataTable;
			if (dt == null)
				return true;

			BaseRowset sw = dt.Rowset;

			VirtualRowsetSource view = sw.Diagram;

			if (view == null)
				return true;

			// MoveToRow gives the row index to reapply; -1 means no reposition is needed.
			m_startPosition = view.MoveToRow(m_currencyManager.Position);
			if (m_startPosition == -1)
				return true;

			// The currency manager may report its old position on the reset; that is not a move.
			m_internalChange++;
			try
			{
				sw.Rows.FireListChanged(DependencyState.None,
					ListChangedType.Reset, -1);
			}
			finally
			{
				m_internalChange--;
			}

			// Any other negative result also skips scheduling the timer.
			if (m_startPosition < 0)
				return true;
			// The position is reapplied from a later Windows Forms timer tick on the UI thread
			// rather than immediately.
			m_startTimer = new Timer();
			m_startTimer.Interval = 20;
			m_startTimer.Tick += new EventHandler(StartTimerHandle);
			m_startTimer.Enabled = true;
			return true;
		}
  
		/// <summary>
		/// Runs once per scheduled reposition. It stops the timer and reapplies m_startPosition if
		/// the currency manager and table still exist and the index is within the row count. In
		/// every case it disposes the timer, so HandlePositionChanged can schedule another.
		/// </summary>
		private void StartTimerHandle(object c, System.EventArgs e)
		{
			if (m_startTimer == null)
				return;
			m_startTimer.Enabled = false;
			C1DataTable dt = DataTable;
			if (m_currencyManager == null || dt == null
				|| m_startPosition < 0 || m_startPosition >= dt.Rows.Count)
			{
				m_startTimer.Dispose();
				m_startTimer = null;
				return;
			}
			// The counter marks this Position assignment as internal, in the same way as the Reset
			// raised in HandlePositionChanged.
			m_internalChange++;
			try
			{
				Position = m_startPosition;
			}
			finally
			{
				m_internalChange--;
				m_startTimer.Dispose();
				m_startTimer = null;
			}
		}

		/// <summary>
		/// Switches the list this source reads from. Leaving a different real list first
		/// unregisters this source from it. A non-null view is adopted and enables the source. Null
		/// installs an empty placeholder and disables the source, but an existing placeholder is
		/// kept when the source is already disabled.
		/// </summary>
		internal void SetDataView(BindingRowList view)
		{
			if (m_internalIList != null && m_internalIList.Rowset != null && view != m_internalIList)
			{
				m_internalIList.RemoveTableSource(this);
			}

			if (view != null)
			{
			    m_internalIList = view;
				m_internalIList.AddTableSource(this);
				m_disabled = false;
				return;
			}
			if (m_disabled && m_internalIList != null)
				return;

			m_internalIList = new BindingRowList(null);
			m_disabled = true;
		}

		/// <summary>
		/// Locates a key and, when changePosition is true, makes that row current. Returns false on
		/// an empty table, when the key sorts after the last row, or when the virtual source finds
		/// no row. Throws NotSupportedException when no table is available.
		/// </summary>
		internal bool FindKeyPosition(KeyValue value, BaseField[] columns, bool changePosition, out int index, out bool exactMatch)
		{
			index = -1;
			exactMatch = false;

			C1DataTable dt = DataTable;
			if (dt == null)
				throw new NotSupportedException();

			VirtualRowsetSource view = CurrentRowIndex;

			if (view == null)
			{
				if (dt.Rows.Count == 0)
					return false;

				// Without a virtual source the rows are searched by the given columns. A miss
				// comes back as the bitwise complement of the insertion point.
				int fr = dt.Rowset.Rows.FindSortedIndex(value.Values, columns, false);
				exactMatch = fr >= 0;
				// For example, fr = -3 means the key was not found and ~(-3) = 2, so row 2, the
				// nearest following row, is used with exactMatch false.
				int i = fr >= 0 ? fr : ~fr;
				if (i >= dt.Rowset.Rows.Count)
					return false;

				index = i;
			}
			else
			{
				if (view.KeyFields == null)
					throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed); 
				
				// With a virtual source, the key must supply exactly one value per key field;
				// otherwise ArgumentException is thrown.
				if (value.Values == null || value.Values.Length != view.KeyFields.Length)
					throw new ArgumentException("key");

				if (!view.FindRow(value, out exactMatch))
					return false;
				index = view.CurrentRow;
			}
			// Both the currency manager and the stored row number are updated, so CurrentRow and
			// the navigation methods agree with bound controls.
			if (changePosition)
			{
				if (m_currencyManager != null && m_currencyManager.Position != index)
				{
						m_currencyManager.Position = index;
				}
				m_currentRowNo = index;				
			}

			return true;
		}

		#endregion

		#region Support for async fetch

		/// <summary>
		/// Invoked by RaiseAsyncFetchComplete.
		/// </summary>
		private EventHandler m_fetchComplete;

		[
		LocalizedDescription("C1DataTableSource.AsyncFetchComplete", "Fired in DataAccessMode = VirtualAutomatic, when all rows are fetched."),
		LocalizedCategory("Data")
		]
		public event EventHandler AsyncFetchComplete
		{
			// Synchronized accessors lock on the instance while the delegate is combined or
			// removed; all event accessors below do the same.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_fetchComplete += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_fetchComplete -= value;}
		}

		#endregion

		#region Support for RowChange events

		/// <summary>
		/// Field-level handlers. The Before handler may replace the incoming value, and the After
		/// handler receives both the old and the new value.
		/// </summary>
		FieldChangeEventHandler m_beforeValueChanged;
		FieldChangeEventHandler m_afterValueChanged;

		[
		LocalizedDescription("C1DataTableSource.BeforeFieldChange", "Fired before a field value is set."),
		LocalizedCategory("Modification"),
		]
		public event FieldChangeEventHandler BeforeFieldChange
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_beforeValueChanged += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_beforeValueChanged -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.AfterFieldChange", "Fired after a field value is set."),
		LocalizedCategory("Modification"),
		]
		public event FieldChangeEventHandler AfterFieldChange
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_afterValueChanged += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_afterValueChanged -= value;}
		}

		/// <summary>
		/// Row-level handlers, each invoked by its matching Raise method further down.
		/// </summary>
		RowChangeEventHandler m_beforeAddNew;
		RowChangeEventHandler m_afterAddNew;

		RowChangeEventHandler m_afterChanges;
		RowChangeEventHandler m_beginEdit;
		RowChangeEventHandler m_afterBeginEdit;
		RowChangeEventHandler m_endEdit;
		RowChangeEventHandler m_afterEndEdit;
		RowChangeEventHandler m_cancelEdit;
		RowChangeEventHandler m_afterCancelEdit;
		RowChangeEventHandler m_endAddNew;
		RowChangeEventHandler m_afterEndAddNew;
		RowChangeEventHandler m_firstChange;
		RowChangeEventHandler m_afterFirstChange;
		RowChangeEventHandler m_delete;
		RowChangeEventHandler m_afterDelete;

		[
		LocalizedDescription("C1DataTableSource.BeforeAddNew", "Fired before a new (empty) row is added."),
		LocalizedCategory("AddNew"),
		]
		public event RowChangeEventHandler BeforeAddNew
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {m_beforeAddNew += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {m_beforeAddNew -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.AfterAddNew", "Fired after a new (empty) row is added."),
		LocalizedCategory("AddNew")
		]
		public event RowChangeEventHandler AfterAddNew
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {m_afterAddNew += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {m_afterAddNew -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.AfterChanges", "Fired when all changes initiated by a field change are done and handled by the business logic code."),
		LocalizedCategory("Modification"),
		]
		public event RowChangeEventHandler AfterChanges
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_afterChanges += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_afterChanges -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.BeforeBeginEdit", "Fired when the user starts editing a row, before the row enters edit mode."),
		LocalizedCategory("Edit")
		]
		public event RowChangeEventHandler BeforeBeginEdit
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_beginEdit += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_beginEdit -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.AfterBeginEdit", "Fired when the user starts editing a row, after the row enters edit mode."),
		LocalizedCategory("Edit")
		]
		public event RowChangeEventHandler AfterBeginEdit
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_afterBeginEdit += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_afterBeginEdit -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.BeforeEndEdit", "Fired when the user finishes editing a row, before the row leaves edit mode."),
		LocalizedCategory("Edit")
		]
		public event RowChangeEventHandler BeforeEndEdit
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_endEdit += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_endEdit -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.AfterEndEdit", "Fired when the user finishes editing a row, after the row leaves edit mode."),
		LocalizedCategory("Edit")
		]
		public event RowChangeEventHandler AfterEndEdit
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_afterEndEdit += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_afterEndEdit -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.BeforeCancelEdit", "Fired when the user cancels editing a row, before reverting the changes made to the row."),
		LocalizedCategory("Edit")
		]
		public event RowChangeEventHandler BeforeCancelEdit
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_cancelEdit += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_cancelEdit -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.AfterCancelEdit", "Fired when the user cancels editing a row, after reverting the changes made to the row."),
		LocalizedCategory("Edit")
		]
		public event RowChangeEventHandler AfterCancelEdit
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_afterCancelEdit += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_afterCancelEdit -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.BeforeEndAddNew", "Fired before a newly added row becomes a regular row in the rowset, that is, when its primary key and other required (AllowDbNull=false) fields are specified."),
		LocalizedCategory("AddNew")
		]
		public event RowChangeEventHandler BeforeEndAddNew
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_endAddNew += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_endAddNew -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.AfterEndAddNew", "Fired after a newly added row becomes a regular row in the rowset, that is, when its primary key and other required (AllowDbNull = False) fields are specified."),
		LocalizedCategory("AddNew")
		]
		public event RowChangeEventHandler AfterEndAddNew
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_afterEndAddNew += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_afterEndAddNew -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.BeforeFirstChange", "Fired before first change is made to a row (a field value changes) after the row last entered edit mode."),
		LocalizedCategory("Edit")
		]
		public event RowChangeEventHandler BeforeFirstChange
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_firstChange += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_firstChange -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.AfterFirstChange", "Fired after first change is made to a row (a field value changes) after the row last entered edit mode."),
		LocalizedCategory("Edit")
		]
		public event RowChangeEventHandler AfterFirstChange
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_afterFirstChange += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_afterFirstChange -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.BeforeDelete", "Fired before a row is deleted."),
		LocalizedCategory("Delete")
		]
		public event RowChangeEventHandler BeforeDelete
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_delete += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_delete -= value;}
		}

		[
		LocalizedDescription("C1DataTableSource.AfterDelete", "Fired after a row is deleted."),
		LocalizedCategory("Delete")
		]
		public event RowChangeEventHandler AfterDelete
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_afterDelete += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_afterDelete -= value;}
		}

		#endregion

		#region Override Diagnostics for Trace Messages

		// custom diagnostic event for trace messages
		// requires that TraceDataSetNavigation is true
		ErrorEventHandler m_customUpdateErrorEvent;
		/// <summary>
		/// Lets derived code supply a handler that replaces the base handling in OnUpdateError.
		/// </summary>
		protected event ErrorEventHandler UpdateErrorEventField
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add{m_customUpdateErrorEvent += value;}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove{m_customUpdateErrorEvent -= value;}
		}

		/// <summary>
		/// Active only when TraceDataSetNavigation is overridden to return true. It reports a real
		/// position change and then, with UpdateLeavingRow set and both positions non-negative,
		/// runs a PositionRestoreAction in batch-update mode for the row being left, unless that
		/// row is Unchanged or Detached. Always returns false.
		/// </summary>
		internal bool HandleNavigationChange(CurrencyManager cm, string t, int position)
		{
			if (!TraceDataSetNavigation)
				return false;
			int lastPosition = cm.Position;
			if (lastPosition == position)
				return false;
			TriggerPositionChanged(position, cm, t);

			// Forced update
			if (m_updateLeavingRow && position >= 0 && lastPosition >= 0)
			{
				C1DataTable dt = DataTable;
				// A previous index outside the row count also counts as not allowed, so the
				// restore action runs without a row state check.
				bool allow = lastPosition >= 0 && lastPosition < dt.Rows.Count;
				if (allow)
				{
					DataRowStateEnum state = dt.Rows[lastPosition].RowState;
					allow = state == DataRowStateEnum.Unchanged || state == DataRowStateEnum.Detached;
				}
				if (!allow)
				{
					PositionRestoreAction ur =
						new PositionRestoreAction(this, true, true, cm, position, ActionPhase.LeaveRow);
					ur.ExecuteIn(false, EditMode.BatchUpdate);
				}
			}
			return false;
		}

		protected internal override bool OnUpdateError(Exception ex)
		{
			// When a custom handler is attached, its ShowMessage value is returned and the base
			// handling is skipped.
			if (m_customUpdateErrorEvent != null)
			{
				ErrorEventArgs ee = new ErrorEventArgs(ex);
				m_customUpdateErrorEvent(this, ee);
				return ee.ShowMessage;
			}
			return base.OnUpdateError (ex);
		}

		#endregion

		#region Events raised by view

		// event message sent from datasource view after all I/O is completed
		internal void RaiseAsyncFetchComplete()
		{
			if (m_fetchComplete != null)
				m_fetchComplete(this, EventArgs.Empty);
		}

		// event message sent from datasource view
		internal void RaiseAddNew(C1DataTable dt)
		{
			// No row exists yet, so the args carry a null row; the table is the sender.
			if (m_beforeAddNew != null)
			{
				RowChangeEventArgs rc =
					new RowChangeEventArgs(dt, null, DataRowActionEnum.AddNew, false);
				m_beforeAddNew(dt, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseBeforeFieldChange(C1DataRow row, int column, ref object newValue)
		{
			if (m_beforeValueChanged == null)
				return;

			// The args start with the proposed value and a null second value.
			FieldChangeEventArgs rc = new FieldChangeEventArgs(
				row.DataTable, row, 
				row.DataTable.Fields[column], 
				newValue, null);

			m_beforeValueChanged(row.DataTable, rc);
			// A handler may replace NewValue; it is written back through the ref parameter, so the
			// caller sees the replaced value.
			newValue = rc.NewValue;
		}

		// event message sent from datasource view
		internal void RaiseAfterFieldChange(C1DataRow row, int column, object oldValue, object newValue)
		{
			if (m_afterValueChanged == null)
				return;

			FieldChangeEventArgs rc = new FieldChangeEventArgs(
				row.DataTable, row, 
				row.DataTable.Fields[column], 
				oldValue, newValue);
			m_afterValueChanged(row.DataTable, rc);
		}

		// event message sent from datasource view
		internal void RaiseAfterChanges(C1DataRow row)
		{
			if (m_afterChanges != null)
			{
				// Row events use the row's own table as sender and pass false for the flag that
				// the EndEdit events fill with commit.
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.AfterChanges, false);
				m_afterChanges(row.DataTable, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseBeforeBeginEdit(C1DataRow row)
		{
			if (m_beginEdit != null)
			{
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.BeginEdit, false);
				m_beginEdit(row.DataTable, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseAfterBeginEdit(C1DataRow row)
		{
			if (m_afterBeginEdit != null)
			{
				// The Before and After variants share the same action value; only the invoked
				// delegate differs.
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.BeginEdit, false);
				m_afterBeginEdit(row.DataTable, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseBeforeEndEdit(C1DataRow row, bool commit)
		{
			if (m_endEdit != null)
			{
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.EndEdit, commit);
				m_endEdit(row.DataTable, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseAfterEndEdit(C1DataRow row, bool commit)
		{
			if (m_afterEndEdit != null)
			{
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.EndEdit, commit);
				m_afterEndEdit(row.DataTable, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseBeforeCancelEdit(C1DataRow row)
		{
			if (m_cancelEdit != null)
			{
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.CancelEdit, false);
				m_cancelEdit(row.DataTable, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseAfterCancelEdit(C1DataRow row)
		{
			if (m_afterCancelEdit != null)
			{
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.CancelEdit, false);
				m_afterCancelEdit(row.DataTable, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseBeforeEndAddNew(C1DataRow row)
		{
			if (m_endAddNew != null)
			{
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.EndAddNew, false);
				m_endAddNew(row.DataTable, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseAfterEndAddNew(C1DataRow row)
		{
			if (m_afterEndAddNew != null)
			{
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.EndAddNew, false);
				m_afterEndAddNew(row.DataTable, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseBeforeFirstChange(C1DataRow row)
		{
			if (m_firstChange != null)
			{
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.FirstChange, false);
				m_firstChange(row.DataTable, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseAfterFirstChange(C1DataRow row)
		{
			if (m_afterFirstChange != null)
			{
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.FirstChange, false);
				m_afterFirstChange(row.DataTable, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseAfterAddNewRow(C1DataRow row, C1DataRow defaultRow)
		{
			if (m_afterAddNew != null)
			{
				// The default row is passed to handlers along with the new row.
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, defaultRow, DataRowActionEnum.AddNew, false);
				m_afterAddNew(row.DataTable, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseBeforeDelete(C1DataRow row)
		{
			if (m_delete != null)
			{
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.Delete, false);
				m_delete(row.DataTable, rc);
			}
		}

		// event message sent from datasource view
		internal void RaiseAfterDelete(C1DataRow row, object []values)
		{
			if (m_afterDelete != null)
			{
				// The given values are passed to handlers along with the deleted row.
				RowChangeEventArgs rc =
					new RowChangeEventArgs(row.DataTable, row, values, DataRowActionEnum.Delete, false);
				m_afterDelete(row.DataTable, rc);
			}
		}

		#endregion

		/// <summary>
		/// Hook for derived classes; the base class adds no child rows.
		/// </summary>
		protected internal virtual void OnGetChildRows(C1DataRow row, ref ArrayList list, string relationName)
		{
		}

		/// <summary>
		/// The base class reports no parent row.
		/// </summary>
		protected internal virtual void OnGetParentRow(C1DataRow row, out C1DataRow parentRow, string relationName)
		{
			parentRow = null;
		}

		/// <summary>
		/// Attaches the row list on first use. ResetInit detaches any previous table, the structure
		/// is refreshed if requested, and when the data set is filled the table named by
		/// m_diagramEntityName registers this source and supplies its rows. m_initialized is set
		/// even when no table was found, so later calls do nothing until a setter or ResetInit
		/// clears it.
		/// </summary>
		private void CheckInit(bool refreshStructure)
		{
			if (m_initialized)
				return;

			ResetInit();
			if (refreshStructure)
				RefreshStructure();

			if (m_dataSet != null && m_dataSet.Filled)
			{
				C1DataTable dt = m_dataSet.FindTable(m_diagramEntityName);
				if (dt != null)
				{
					dt.AddSource(this);
					SetDataView(dt.Rowset.Rows);
				}
			}
			m_initialized = true;
		}

		private void ResetInit()
		{
			m_initialized = false;
			// Unregisters from the table currently attached, then reverts to a disabled
			// placeholder list.
			if (m_internalIList != null && m_internalIList.Rowset != null)
				m_internalIList.Rowset.Table.RemoveSource(this);
			SetDataView(null);
		}

		/// <summary>
		/// Without a virtual source, first selects row 0 and otherwise the last row of the list the
		/// controls see; an empty list fails. With a virtual source the edge move is delegated.
		/// </summary>
		private bool ChangePosition(bool first, bool last)
		{
			int position = m_currentRowNo;
			VirtualRowsetSource view = CurrentRowIndex;
			if (view == null)
			{
				ICollection rows = this;
				if (rows.Count == 0)
					return false;
				// Count goes through this source, so a sort or filter view is respected. For
				// example, five visible rows give 0 for first and 4 for last.
				position = first ? 0 : rows.Count - 1;
			}
			else
			{
				if (!view.MoveToEdge(first, last))
					return false;
				position = view.CurrentRow;
			}
			// The currency manager is updated only when its position differs, and m_currentRowNo
			// always records the result.
			if (m_currencyManager != null && m_currencyManager.Position != position)
				m_currencyManager.Position = position;
			m_currentRowNo = position;
			return true;
		}

		private bool ChangePosition(int offset)
		{
			int position = m_currentRowNo;
			// Without a virtual source, only the sign of offset matters. For example, at row 3 of
			// a four-row list, +1 gives 4, which is out of range, so false is returned and nothing
			// moves.
			int step = offset > 0 ? 1 : -1;
			VirtualRowsetSource view = CurrentRowIndex;
			if (view == null)
			{
				ICollection rows = this;
				if (rows.Count == 0)
					return false;
				position += step;
				if (position < 0 || position >= rows.Count)
					return false;
			}
			else
			{
				// A virtual source receives the full offset and the starting row, and reports the
				// new current row.
				if (!view.MoveBy(offset, position))
					return false;
				position = view.CurrentRow;
			}
			if (m_currencyManager != null && m_currencyManager.Position != position)
				m_currencyManager.Position = position;
			m_currentRowNo = position;
			return true;
		}

		protected internal Diagram Diagram
		{
			get
			{
				// Null when no data set is assigned.
				if (m_dataSet == null)
					return null;
				return m_dataSet.Diagram;
			}
		}

		protected internal C1DataSet DataSet
		{
			get
			{
				return m_dataSet;
			}
			set
			{
				// Reassigning the same data set only re-registers it. A different set detaches the
				// row list, moves registration from the old set to the new one and attaches with
				// CheckInit(false), then clears m_initialized so the next access repeats
				// initialization with a structure refresh.
				bool changed = value != m_dataSet;
				if (changed)
					ResetInit();
				if (m_dataSet != null)
					m_dataSet.UnregisterTableSource(this);
				m_dataSet = value;
				if (m_dataSet != null)
				{
					m_dataSet.RegisterTableSource(this);
					if (changed)
					{
						CheckInit(false);
						m_initialized = false;
					}
				}
			}
		}

		internal string DiagramEntityName
		{
			get
			{
				return m_diagramEntityName;
			}
			set
			{
				// A changed name detaches the row list, reattaches under the new name without a
				// structure refresh, and then clears m_initialized so the next data access
				// initializes again with a refresh.
				bool changed = value != m_diagramEntityName;
				if (changed)
					ResetInit();
				m_diagramEntityName = value;
				if (changed)
				{
					CheckInit(false);
					m_initialized = false;
				}
			}
		}

		[
		DefaultValue(false),
		LocalizedCategory("Data"),
		LocalizedDescription("C1DataTableSource.UpdateLeavingRow", "Gets or sets a value indicating whether modified rows are immediately updated to the database when the end user leaves the row.")
		]
		public bool UpdateLeavingRow
		{
			get {return m_updateLeavingRow;}
			set {m_updateLeavingRow = value;}
		}

		protected internal override bool UpdatingLeavingRow
		{
			// Exposes the same flag to the base component.
			get {return m_updateLeavingRow;}
		}

		[
		Browsable(false),
		LocalizedCategory("Data"),
		LocalizedDescription("C1DataTableSource.DataTable", "Gets the data table object containing the data rows.")
		]
		public override C1DataTable DataTable
		{
			get
			{
				// Null until a filled data set is assigned, which is why navigation, Seek and
				// CurrentRow check for it.
				if (m_dataSet == null || !m_dataSet.Filled)
					return null;
				return m_dataSet.FindTable(m_diagramEntityName);
			}
		}

		[
		LocalizedCategory("Data"),
		LocalizedDescription("C1DataTableSource.CurrentRow", "Gets the C1DataRow object representing the current row."),
		Browsable(false)
		]
		public C1DataRow CurrentRow
		{
			// Returns null only when no table is available; otherwise the row at the stored row
			// number is returned, read from the sorted or filtered view when there is one.
			get
			{
				C1DataTable dt = DataTable;
				if (dt == null)
					return null;
				return m_currentView != null ? ((RowProxy)m_currentView[m_currentRowNo]).UserRow2 : dt.Rows[m_currentRowNo];
			}
		}

		internal TableView CurrentTableView
		{
			get
			{
				// Unlike DataTable, this lookup does not require the data set to be filled, so
				// table metadata is available earlier.
				if (m_dataSet != null)
					return m_dataSet.FindTableView(m_diagramEntityName);
				return null;
			}
		}

		internal VirtualRowsetSource CurrentRowIndex
		{
			get
			{
				// The rowset's Diagram; when it is null, navigation and key search work on row
				// indexes directly.
				C1DataTable dt = DataTable;
				if (dt == null)
					return null;
				BaseRowset rowset = dt.Rowset;
				return rowset.Diagram;
			}
		}

		internal int VisibleRowLimit
		{
			// Last value passed to SetVisibleRowCount; 0 until set.
			get {return m_visibleRowCount;}
		}

		protected internal virtual bool TraceDataSetNavigation
		{
			// False here, which keeps HandleNavigationChange inactive unless a derived class
			// overrides this property.
			get {return false;}
		}
	}
}
