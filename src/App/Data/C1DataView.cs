using System;
using fp = App.Data.BoundDataView;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Data;
using System.Runtime.CompilerServices;

using C1.Data.SchemaObjects;
using C1.Util.Localization;

namespace App.Data
{
	/// <summary>
	/// Represents a flattened version of a <see cref="C1.Data.SchemaObjects.TableView">TableView
	/// </see> or a <see cref="C1.Data.SchemaObjects.Table">Table</see> from which it gets its data.
	/// </summary>
	[ToolboxBitmap(typeof (C1DataView))]
	public class C1DataView : BaseDataSourceComponent, ISupportInitialize, ITypedList, IBindingList, IList, IC1GetDataSource
	{
		// control properties
		private string m_tableViewName = "";
		private string m_tableName = "";
		private bool m_isDefault;
		private string m_rowFilter = "";
		private DataViewRowStateEnum m_rowStateFilter = DataViewRowStateEnum.CurrentRows;
		private string m_sort = "";
		private bool m_readOnly;
		private bool m_allowAddNew = true;
		private bool m_allowDelete = true;
		private bool m_autoRefresh = true;

		// internal view, rows are retrieved lazily
		private fp m_internalView;

		// list of relationship child views
		private ArrayList m_childViews;

		// data view needs initializing
		private bool m_initializing;

		// internal - for dynamic child views 
		private bool m_isDynamic;

		// design-time version stamp of the last schema refresh
		private long m_refreshVersion;

		// internal - notifying binding lists of changes
		private ListChangedEventHandler m_listChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="C1DataView"/> class.
		/// </summary>
		public C1DataView()
		{
		}

		/// <summary>
		/// Sets the <see cref="C1DataView.DataSet"/> property.
		/// </summary>
		/// <param name="dataSet">An instance of the component to be set as data set.</param>
		private C1DataView(C1DataSet dataSet)
		{
			m_dataSet = dataSet;
		}
#region ISupportInitialize implementation

		/// <summary>
		/// <b>BeginInit</b> provides the implementation of the <see cref="ISupportInitialize"/> 
		/// interface. Sets the initializing flag to <b>true</b> and 
		/// terminates access to the internal data view.
		/// </summary>
		void ISupportInitialize.BeginInit()
		{
			BeginInitImpl();
		}

		/// <summary>
		/// <b>EndInit</b> provides the implementation of the <see cref="ISupportInitialize"/> 
		/// interface. Sets the initializing flag to <b>false</b> and 
		/// throws an exception if a default data view has no table view name at run time.
		/// </summary>
		void ISupportInitialize.EndInit()
		{
			EndInitImpl();
		}

		/// <summary>
		/// Provides the implementation for the BeginInit method. 
		/// </summary>
		protected void BeginInitImpl()
		{
			// Any active internal view is disposed so that settings loaded during initialization
			// take effect on the next lazy rebuild.
			if (m_internalView != null)
			{
				// terminate the internal view if it is active
				m_internalView.Dispose();
			}
			// the internal view will be regenerated lazily
			m_internalView = null;
			// the data view is in the initializing state
			m_initializing = true;
		}

		/// <summary>
		/// Provides the implementation for the EndInit method. 
		/// </summary>
		protected void EndInitImpl()
		{
			// the initialization process is done, the internal view can be regenerated
			m_initializing = false;
			// A default view must name its table view at run time; the check is skipped in the
			// designer, where the name may still be empty.
			if (m_isDefault && !IsDesignMode && m_tableViewName.Length == 0)
			{
				throw new InvalidDataOperationException(MessageStrings.DataViewIsDefaultRequiresName);
			}
		}

#endregion

		// IC1GetDataSource
		/// <summary>
		/// Returns <strong>null</strong>.
		/// </summary>
		/// <returns></returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public IC1DataSource GetDataSource()
		{
			return null;
		}

		/// <summary>
		/// Returns the cached data view created from the source view or table.
		/// </summary>
		/// <returns>Cached data view created from the source view or table.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public IC1DataView GetDataView()
		{
			if (m_internalView == null)
			{
				return null;
			}
			return m_internalView;
		}

#region ITypedList implementation

		// get row descriptors
		// ITypedList and IBindingList methods simply forward work to the internal view
		PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] c)
		{
			// Grids ask for the properties before reading rows, so the view is built lazily here;
			// if it still cannot be built, an empty property set is returned instead of null.
			if (m_internalView == null)
			{
				RefreshView(false, false);
			}
			if (m_internalView == null)
			{
				return new PropertyDescriptorCollection(new PropertyDescriptor[0]);
			}
			return m_internalView.GetItemProperties(c);
		}


		String ITypedList.GetListName(PropertyDescriptor[] c)
		{
			if (m_internalView == null)
			{
				RefreshView(false, false);
			}
			if (m_internalView == null)
			{
				return "";
			}
			return m_internalView.GetListName(c);
		}
#endregion

#region IBindingList implementation
		/// <summary>
		/// These members forward to the internal view without building it first, so they need a
		/// view that has been created.
		/// </summary>
		void IBindingList.AddIndex(PropertyDescriptor c)
		{
			m_internalView.AddIndex(c);
		}

		object IBindingList.AddNew()
		{
			return m_internalView.AddNew();
		}

		void IBindingList.ApplySort(PropertyDescriptor c, ListSortDirection d)
		{
			m_internalView.ApplySort(c, d);
		}

		int IBindingList.Find(PropertyDescriptor c, object d)
		{
			return m_internalView.Find(c, d);
		}

		void IBindingList.RemoveIndex(PropertyDescriptor c)
		{
			m_internalView.RemoveIndex(c);
		}

		void IBindingList.RemoveSort()
		{
			m_internalView.RemoveSort();
		}

		bool IBindingList.AllowEdit
		{
			get { return m_internalView != null && m_internalView.AllowEdit; }
		}

		bool IBindingList.AllowNew
		{
			get { return m_internalView != null && m_internalView.AllowNew; }
		}

		bool IBindingList.AllowRemove
		{
			get { return m_internalView != null && m_internalView.AllowRemove; }
		}

		bool IBindingList.IsSorted
		{
			get { return m_internalView != null && m_internalView.IsSorted; }
		}

		ListSortDirection IBindingList.SortDirection
		{
			get
			{
				if (m_internalView != null)
				{
					return m_internalView.SortDirection;
				}
				return ListSortDirection.Ascending;
			}
		}

		PropertyDescriptor IBindingList.SortProperty
		{
			get
			{
				if (m_internalView != null)
				{
					return m_internalView.SortProperty;
				}
				return null;
			}
		}

		bool IBindingList.SupportsChangeNotification
		{
			get { return true; }
		}

		bool IBindingList.SupportsSearching
		{
			get { return m_internalView != null && m_internalView.SupportsSearching; }
		}

		bool IBindingList.SupportsSorting
		{
			get { return m_internalView != null && m_internalView.SupportsSorting; }
		}

		event ListChangedEventHandler IBindingList.ListChanged
		{
			add { m_listChanged += value; }
			remove { m_listChanged -= value; }
		}
#endregion
#region IList implementation
		bool IList.IsFixedSize
		{
			// With no internal view the list reports itself as fixed size and read only, so bound
			// controls do not try to edit it.
			get { return m_internalView == null || m_internalView.IsFixedSize; }
		}

		bool IList.IsReadOnly
		{
			get { return m_internalView == null || m_internalView.IsReadOnly; }
		}

		object IList.this[int index]
		{
			get
			{
				if (m_internalView == null)
				{
					RefreshView(false, false);
				}
				// RefreshView can return without a view, for example during a delayed fill, so
				// this access needs the view to exist.
				return m_internalView[index];
			}
			set { m_internalView[index] = value; }
		}

		int IList.Add(object c)
		{
			return m_internalView.Add(c);
		}

		void IList.Clear()
		{
			m_internalView.Clear();
		}

		bool IList.Contains(object c)
		{
			return m_internalView.Contains(c);
		}

		int IList.IndexOf(object c)
		{
			return m_internalView.IndexOf(c);
		}

		void IList.Insert(int c, object d)
		{
			m_internalView.Insert(c, d);
		}

		void IList.Remove(object c)
		{
			m_internalView.Remove(c);
		}

		void IList.RemoveAt(int c)
		{
			m_internalView.RemoveAt(c);
		}

#endregion
#region ICollection implementation
		int ICollection.Count
		{
			get
			{
				if (m_internalView == null)
				{
					RefreshView(false, false);
				}
				// After a refresh that could not build a view the count is 0, not an exception.
				if (m_internalView != null)
				{
					return m_internalView.Count;
				}
				return 0;
			}
		}

		bool ICollection.IsSynchronized
		{
			get { return m_internalView != null && m_internalView.IsSynchronized; }
		}

		object ICollection.SyncRoot
		{
			get
			{
				if (m_internalView != null)
				{
					return m_internalView.SyncRoot;
				}
				return null;
			}
		}

		void ICollection.CopyTo(Array c, int d)
		{
			m_internalView.CopyTo(c, d);
		}

#endregion
#region IEnumerable implementation
		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			if (m_internalView == null)
			{
				RefreshView(false, false);
			}
			if (m_internalView == null)
			{
				return new object[0].GetEnumerator();
			}
			return m_internalView.GetEnumerator();
		}
#endregion

		/// <summary>
		/// This method is used to free any unmanaged resources that are associated with the component.
		/// </summary>
		/// <param name="disposing">Set to false to avoid releasing managed objects</param>
		protected override void Dispose(bool disposing)
		{
			// The internal view is disposed only on an explicit Dispose, but the view always
			// leaves its data set's registry so the data set stops referring to it.
			if (disposing && m_internalView != null)
			{
				m_internalView.Dispose();
			}
			if (m_dataSet != null)
			{
				m_dataSet.UnregisterView(this);
			}
			base.Dispose(disposing);
		}

		// create a dependent view
		/// <summary>
		/// Used to retrieve the "child" rows for a given parent row (which is in parent view) 
		/// through the specified relationship. This method returns the result as a C1DataView.
		/// </summary>
		/// <param name="dataSet">Data set of the relation</param>
		/// <param name="relationName">The name of the relationship being used</param>
		/// <param name="parentRow">Parent row to evaluate the expression</param>
		[LocalizedDescription("C1DataView.CreateChildView", "Creates and returns a C1DataView object containing child rows of a parent row.")]
		public static C1DataView CreateChildView(C1DataSet dataSet, string relationName, C1DataRow parentRow)
		{
			// get the view relation from diagram linking related views 
			C1.Data.SchemaObjects.Diagram d = dataSet.DiagramSession.OwnerDiagram;
			// Child views need the diagram that owns the data set's session; without it the set
			// counts as closed.
			if (d == null)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}
			int ircix = d.ViewRelations.IndexOf(relationName);
			if (ircix == -1)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}
			C1.Data.SchemaObjects.ViewRelation re = d.ViewRelations[relationName];
			if (re.Child == null)
			{
				throw new InvalidOperationException(MessageStrings.InvalidRelationParentChild + re.Name);
			}
			// The parent row must come from the table the relation names as its parent; the two
			// are compared by reference, so an equal but separate schema object is rejected.
			if ((object)parentRow.DataTable.Rowset.Entity != (object)re.Parent)
			{
				throw new ArgumentException(MessageStrings.InvalidParentRow);
			}
			// The child view is built against the relation's child view and bound to this parent
			// row, so it holds only the rows related to that one parent.
			fp v = new fp(dataSet, re.Child, null, true, parentRow.InnerRow, re);
			C1DataView childDataView = new C1DataView(dataSet);
			// The owning component is set before the first refresh, so notifications raised while
			// loading already reach the new child component.
			v.ParentView = childDataView;
			// Marking the view dynamic makes Refresh keep this internal view instead of rebuilding
			// it from TableViewName or TableName, which a child view never sets.
			childDataView.m_isDynamic = true;
			childDataView.m_internalView = v;
			// Auto refresh is off so that setting filter or sort on a child view does not trigger
			// a refresh by itself.
			childDataView.m_autoRefresh = false;
			childDataView.RefreshView(false, true);
			return childDataView;
		}

		/// <include file="DataViewDoc.xml" path="members[@name='PaintValue']/NonFlickerRefresh/*" />
		protected internal virtual void RefreshView(bool recreate, bool fromMethodCall)
		{
			if (m_dataSet == null)
			{
				return;
			}
			if (recreate)
			{
				if (m_internalView != null)
				{
					m_internalView.Dispose();
				}
				m_internalView = null;
			}
            // At run time the data set may still be in a delayed fill state; if it has not been
            // filled after TryAutoFill, the refresh stops here and the internal view stays as it
            // was, possibly null.
            if (!m_dataSet.InDesignMode)
            {
                // notify data set that refresh is being issued - this is used to generate delayed 'fill'
                m_dataSet.RefreshStructure();
                m_dataSet.TryAutoFill(fromMethodCall);

                // this will cancel refresh if we are in 'delayed fill' state
                if (!m_dataSet.Filled)
                {
                    return;
                }
            }
			// refresh internal view
			if (m_internalView == null)
			{
				// make sure the schema is available
				m_dataSet.EnsureSchema();
                // view-based table
                if (m_tableViewName != "" &&
                    m_dataSet.Diagram != null &&
                    m_dataSet.Diagram.TableViews.IndexOf(m_tableViewName) != -1)
                {
                    C1.Data.SchemaObjects.TableView tableView = m_dataSet.Diagram.TableViews[m_tableViewName];
                    m_internalView = new fp(m_dataSet, tableView,
                        null, false, null, null);
                    m_internalView.ParentView = this;
                }
                    // table base
                else if (m_tableName != "" &&
                    m_dataSet.Schema != null &&
                    m_dataSet.Schema.Tables.IndexOf(m_tableName) != -1)
                {
                    C1.Data.SchemaObjects.Table table = m_dataSet.Schema.Tables[m_tableName];
                    m_internalView = new fp(m_dataSet, null, table,
                        false, null, null);
                    m_internalView.ParentView = this;
                }
            }
			// Filter and sort are only pushed into the internal view outside design mode, so the
			// designer never loads rows.
			if (m_internalView != null && !IsDesignMode)
			{
				if (m_internalView != null && m_internalView.TableViewSchema != null)
				{
					// Views over a table view in virtual data access mode are refused at run time,
					// even after the internal view was created.
					if (m_internalView.TableViewSchema.DataAccessMode == DataAccessModeEnum.Virtual ||
						m_internalView.TableViewSchema.DataAccessMode == DataAccessModeEnum.VirtualUnlimited)
					{
						throw new InvalidDataOperationException(MessageStrings.ViewsNotAllowedInVirtualMode, m_internalView.DataTableRef);
					}
				}

                // The view is unloaded first so that the new filter, state filter and sort apply
                // to a fresh load, not to rows already cached.
                if (m_internalView.IsLoaded)
                {
                    m_internalView.Unload();
                }
                // apply current filtering rule
                m_internalView.RowFilter = m_rowFilter;
				m_internalView.RowStateFilter = m_rowStateFilter;
				m_internalView.Sort2 = m_sort;
                m_internalView.EnsureLoaded();
            }
		}

		///<summary>
		/// <para>The Refresh method explicitly refreshes and regenerates the data 
		/// contained within the current data view.</para>
		/// <para>The Refresh method also requeries the current data view and repopulates it with the 
		/// latest data, which is useful in an environment where more than one application may add 
		/// rows to the same source table.</para>
		///</summary>
		[LocalizedDescription("C1DataView.Refresh", "Refreshes view data.")]
		public void Refresh()
		{
			// A dynamic child view keeps its internal view because it cannot be rebuilt from
			// names; any other view is disposed and rebuilt.
			RefreshView(!m_isDynamic, true);
			if (m_internalView != null && m_internalView.DiagramTableRef != null)
			{
				m_internalView.DiagramTableRef.Synchronize();
			}
			if (m_childViews != null)
			{
				// clone the list
				ArrayList allViews = new ArrayList(m_childViews);

				// unload all views
				foreach (fp cv in allViews)
				{
					cv.Unload();
				}

				// send notifications
				foreach (fp cv in allViews)
				{
					// A child whose parent row is locked is dropped from the list and gets no
					// Reset notification.
					if (cv.ParentRow != null && cv.ParentRow.IsLocked)
					{
						// this view's parent row is locked, so remove it from the list
						int k = m_childViews.IndexOf(cv);
						if (k != -1)
						{
							m_childViews.RemoveAt(k);
						}
					}
					else
					{
						cv.FireChangeNotification(ListChangedType.Reset, -1);
					}
				}
			}
		}

		/// <summary>
		/// Adds a new row to the current data view.
		/// </summary>
		/// <returns>A C1DataRow to which new data is added.</returns>
		[LocalizedDescription("C1DataView.AddNew", "Adds a new row to the data view.")]
		public C1DataRow AddNew()
		{
			// AllowAddNew is checked before the internal view, so a disabled operation reports
			// that reason even when no view exists.
			if (!AllowAddNew)
			{
				throw new DisabledOperationException(DataTable, OperationEnum.AddNew);
			}

			if (m_internalView == null)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}

			// The internal view returns a RowProxy, and callers get the user row it wraps.
			RowProxy dr = (RowProxy)m_internalView.AddNew();
			return dr.UserRow2;
		}

		/// <summary>
		/// Deletes a row in the table or tableview for this data view.
		/// </summary>
		/// <param name="index">The index of the row to delete in the table or tableview for this data view</param>
		[LocalizedDescription("C1DataView.Delete", "Deletes a row from the source table view or table.")]
		public void Delete(int index)
		{
			if (!AllowDelete)
			{
				throw new DisabledOperationException(DataTable, OperationEnum.Delete);
			}

			if (m_internalView == null)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}

			m_internalView.RemoveAt(index);
		}

		/// <include file="DataViewDoc.xml" path="members[@name='Find']/Single/*" />
		[LocalizedDescription("C1DataView.Find", "Finds a row in the data view by the specified sort key value.")]
		public int Find(Object key)
		{
			if (m_internalView == null)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}
			// The key is looked up through the internal view, which never refreshes here; without
			// a view this throws instead of returning -1.
			return m_internalView.FindRowIndexByKey(key);
		}

		/// <include file="DataViewDoc.xml" path="members[@name='Find']/Multiple/*" />
		[LocalizedDescription("C1DataView.Find", "Finds a row in the data view by the specified sort key value.")]
		public int Find(Object[] key)
		{
			if (m_internalView == null)
			{
				throw new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed);
			}
			return m_internalView.FindRowIndexByKeys(key);
		}

		internal void RegisterChildView(fp x)
		{
			if (m_childViews == null)
			{
				m_childViews = new ArrayList();
			}
			// Duplicates are ignored, so a view registered twice appears once and one unregister
			// removes it.
			if (!m_childViews.Contains(x))
			{
                m_childViews.Add(x);
			}
		}

		internal void UnregisterChildView(fp x)
		{
			if (m_childViews == null)
			{
				return;
			}
			int k = m_childViews.IndexOf(x);
			if (k != -1)
			{
				m_childViews.RemoveAt(k);
			}
		}

		// generate list changed events
		internal void RaiseListChanged(ListChangedType lct, int fi)
		{
			// Without an internal view tied to a diagram table there is nothing to report, so no
			// event is raised even if handlers exist.
			if (m_internalView == null || m_internalView.DiagramTableRef == null)
			{
				return;
			}
			if (m_listChanged != null)
			{
				// An item change with index -1 names no row, so it is widened to a Reset that
				// makes bound lists reload everything.
				if (lct == ListChangedType.ItemChanged && fi == -1)
				{
					lct = ListChangedType.Reset;
				}
				ListChangedEventArgs lce = new ListChangedEventArgs(lct, fi);
				try
				{
					// Both ShouldRaise and EndPendingEdit are called on the same object, and
					// EndPendingEdit runs in finally so it still runs when ShouldRaise or a
					// ListChanged handler throws.
					if (m_internalView.DiagramTableRef.ShouldRaise(lce))
					{
						m_listChanged(this, lce);
					}
				}
				finally
				{
					m_internalView.DiagramTableRef.EndPendingEdit();
				}
			}
		}

		internal bool TryAdvanceVersion()
		{
            // Runs at most once per design-time stamp: the stored stamp is updated before
            // resetting, so later calls with the same stamp return false until the stamp changes.
            if (m_refreshVersion == C1DataSet.DesignModeStamp || !IsDesignMode || m_dataSet == null)
            {
                return false;
            }
            m_refreshVersion = C1DataSet.DesignModeStamp;
            m_dataSet.TryResetOnDesignChange();
			return true;
		}

		////////////////////////////////////// public instance properties /////////////////////////

		/// <summary>
		/// Raised when the <see cref="C1DataView"/> needs to acquire the list of data rows, for example
		/// because <see cref="Refresh"/> was called.
		/// </summary>
		[LocalizedDescription("C1DataView.GetRows", "Used to programmatically specify the list of rows in a data view."), LocalizedCategory("Misc")]
		public event GetListEventHandler GetRows;

		// let handlers supply the list of rows
		internal void FireGetRows(ref ArrayList v, C1DataRow dr, string pe)
		{
			if (GetRows != null)
			{
				GetListEventArgs ga = new GetListEventArgs(v, dr, pe);
				GetRows(this, ga);
				// A handler may replace the list, so the caller's reference is taken from the
				// event arguments after all handlers ran.
				v = ga.List;
			}
		}

		/// <summary>
		/// Gets or sets the data set for the <see cref="C1DataView"/>.
		/// </summary>
		[LocalizedDescription("C1DataView.DataSet", "Gets the data set object to which the data view belongs."), LocalizedCategory("Schema")]
		public virtual C1DataSet DataSet
		{
			get { return m_dataSet; }
			set
			{
				// Assigning the same data set does nothing; otherwise the view leaves the old
				// set's registry before joining the new one, so it is never listed in both.
				if (value == m_dataSet)
				{
					return;
				}
				if (m_dataSet != null)
				{
					m_dataSet.UnregisterView(this);
				}
				m_dataSet = value;
				if (m_dataSet != null)
				{
					m_dataSet.RegisterView(this);
				}
			}
		}

		/// <summary>
		/// Gets or sets the Name of the table view for this control.
		/// </summary>
		/// <value>Type: String<br/>The name of the specified table view, or an empty string.</value>
		[Editor("C1.Data.Design.ViewDiagramEntityNameEditor, C1.Data.Design", typeof (UITypeEditor))]
		[LocalizedDescription("C1DataView.TableViewName", "Gets or sets the name of the source table view for this data view."), LocalizedCategory("Schema")]
		public virtual String TableViewName
		{
			get { return m_tableViewName; }
			set
			{
				// The change is detected before the store; an unchanged name causes no refresh.
				bool modified = (m_tableViewName != value);

				m_tableViewName = value;
				// Setting a table view name clears the table name; the two sources exclude each
				// other, while an empty value leaves the other one as it was.
				if (m_tableViewName != "")
				{
					m_tableName = "";
				}
				if (modified)
				{
					// Refresh only when auto refresh is on and a view is already tied to a table,
					// or in the designer outside BeginInit and EndInit, so the designer shows the
					// new source at once.
					if (m_autoRefresh && m_internalView != null && m_internalView.DiagramTableRef != null || !m_initializing && IsDesignMode)
					{
						Refresh();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the table used for this control.
		/// </summary>
		/// <value>Type: String<br/>The name of the specified table, or an empty string.</value>
		[LocalizedDescription("C1DataView.TableName", "Gets or sets the name of the source table for this data view."), LocalizedCategory("Schema")]
		[Editor("C1.Data.Design.ViewEntityNameEditor, C1.Data.Design", typeof (UITypeEditor))]
		public virtual String TableName
		{
			get { return m_tableName; }
			set
			{
				bool modified = (m_tableName != value);

				m_tableName = value;
				// Setting a table name clears the table view name, since RefreshView would
				// otherwise prefer the table view.
				if (m_tableName != "")
				{
					m_tableViewName = "";
				}
				if (modified)
				{
					if (m_autoRefresh && m_internalView != null && m_internalView.DiagramTableRef != null || !m_initializing && IsDesignMode)
					{
						Refresh();
					}
				}
			}
		}

		/// <summary>
		/// Returns the schema TableView used in the data view, if the TableViewName property is set.
		/// </summary>
		[LocalizedDescription("C1DataView.TableView", "Gets the schema TableView used in the data view, if the TableViewName property is set."), LocalizedCategory("Schema"),
		Browsable(false)]
		public virtual TableView TableView
		{
			get
			{
				if (m_tableViewName == "" || m_dataSet == null || m_dataSet.Diagram == null)
				{
					return null;
				}
				int i = m_dataSet.Diagram.TableViews.IndexOf(m_tableViewName);
				if (i == -1)
				{
					return null;
				}
				return m_dataSet.Diagram.TableViews[i];
			}
		}

		/// <summary>
		/// Returns the schema Table used in the data view, if the TableName property is set.
		/// </summary>
		[LocalizedDescription("C1DataView.Table", "Gets the schema Table used in the data view, if the TableName property is set."), LocalizedCategory("Schema"),
		Browsable(false)]
		public virtual Table Table
		{
			get
			{
				if (m_tableName == "" || m_dataSet == null || m_dataSet.Schema == null)
				{
					return null;
				}
				int i = m_dataSet.Schema.Tables.IndexOf(m_tableName);
				if (i == -1)
				{
					return null;
				}
				return m_dataSet.Schema.Tables[i];
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the row filter and sort
		/// settings are applied to any binding to the table view in the data set.
		/// </summary>
		[LocalizedDescription("C1DataView.IsDefault", "Gets or sets a value indicating whether this component's RowFilter and Sort settings are applied to any binding to the table view in the data set."), LocalizedCategory("Schema")]
		[DefaultValue(false)]
		public bool IsDefault
		{
			get { return m_isDefault; }
			set { m_isDefault = value; }
		}

		/// <summary>
		/// Gets or sets the RowFilter for the C1DataView.
		/// </summary>
		/// <remarks>You can set the RowFilter property to the empty string if required.</remarks>
		[LocalizedDescription("C1DataView.RowFilter", "Gets or sets the expression used to filter rows in the data view.")]
		[LocalizedCategory("Data")]
		[DefaultValue("")]
		public String RowFilter
		{
			get { return m_rowFilter; }
			set
			{
				bool modified = (m_rowFilter != value);

				m_rowFilter = value;
				if (modified && m_autoRefresh)
				{
					// A filter change refreshes only views that have been built or have children;
					// an unbuilt view picks up the filter on its first lazy refresh.
					if (m_internalView != null || m_childViews != null)
					{
						Refresh();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the RowStateFilter for the C1DataView.
		/// </summary>
		/// <remarks>You can set the RowStateFilter property.</remarks>
		[LocalizedDescription("C1DataView.RowStateFilter", "Gets or sets the row state filter used in the data view."), LocalizedCategory("Data")]
		[DefaultValue(DataViewRowStateEnum.CurrentRows)]
		public DataViewRowStateEnum RowStateFilter
		{
			get { return m_rowStateFilter; }
			set
			{
				bool modified = !(m_rowStateFilter == value);

				m_rowStateFilter = value;
				// A row state filter change refreshes only a view already tied to a table, unlike
				// RowFilter and Sort, which also refresh for child views.
				if (modified && m_autoRefresh && m_internalView != null
					&& m_internalView.DiagramTableRef != null)
				{
					Refresh();
				}
			}
		}

		/// <include file="DataViewDoc.xml" path="members[@name='Sort']/prop_Sort/*" />
		[LocalizedDescription("C1DataView.Sort", "Gets or sets the sort field or fields, and sort order for the data view."), LocalizedCategory("Data")]
		[DefaultValue("")]
		public String Sort
		{
			get { return m_sort; }
			set
			{
				bool modified = (m_sort != value);

				m_sort = value;
				// Child view sorts are cleared on every set, even when the value is unchanged, so
				// children do not keep a sort taken from the parent's previous settings.
				if (m_childViews != null)
				{
					foreach (fp cv in m_childViews)
					{
						cv.Sort2 = "";
					}
				}
				if (modified && m_autoRefresh)
				{
					if (m_internalView != null || m_childViews != null)
					{
						Refresh();
					}
				}
			}
		}

		/// <summary>
		/// Gets the DataTable object which is the source of this C1DataView object.
		/// </summary>
		[LocalizedDescription("C1DataView.DataTable", "Gets the data table object which is the source of this data view."), LocalizedCategory("Data")]
		[Browsable(false)]
		public override C1DataTable DataTable
		{
			get
			{
				if (m_internalView == null || m_internalView.DiagramTableRef == null)
				{
					return null;
				}
				return m_internalView.DiagramTableRef.Table;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the data view is
		/// refreshed when one of the following properties is set:
		/// TableViewName, TableName, RowFilter, RowStateFilter, or Sort.
		/// </summary>
		[LocalizedDescription("C1DataView.AutoRefresh", "Gets or sets a value indicating whether the data view is automatically refreshed when one of the following properties changes: TableViewName, TableName, RowFilter, RowStateFilter, Sort."), LocalizedCategory("Data")]
		[DefaultValue(true)]
		public bool AutoRefresh
		{
			get { return m_autoRefresh; }
			set { m_autoRefresh = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether changes to the rows of this data view are allowed.
		/// </summary>
		[LocalizedDescription("C1DataView.ReadOnly", "Gets or sets a value indicating whether changes to the rows of this data view are allowed."), LocalizedCategory("Data")]
		[DefaultValue(false)]
		public bool ReadOnly
		{
			get
			{
				// In the designer or without a data set only the stored flag counts; at run time
				// the internal view's override can also make the view read only.
				if (m_dataSet == null || m_dataSet.InDesignMode)
				{
					return m_readOnly;
				}
				if (m_readOnly)
				{
					return true;
				}
				if (m_internalView != null && m_internalView.ReadOnlyOverride)
				{
					return true;
				}
				return false;
			}
			set
			{
				m_readOnly = value;
				if (m_internalView != null)
				{
					m_internalView.ReadOnlyOverride = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a new row can be added to the source table through this C1DataView component.
		/// </summary>
		[LocalizedDescription("C1DataView.AllowAddNew", "Gets or sets a value indicating whether adding new rows to this data view is allowed."), LocalizedCategory("Data")]
		[DefaultValue(true)]
		public bool AllowAddNew
		{
			get
			{
				// At run time both this flag and the internal view's override must allow adding;
				// in the designer only the stored flag counts.
				if (m_dataSet == null || m_dataSet.InDesignMode)
				{
					return m_allowAddNew;
				}
				if (!m_allowAddNew)
				{
					return false;
				}
				if (m_internalView != null && !m_internalView.AllowNewOverride)
				{
					return false;
				}
				return true;
			}
			set
			{
				m_allowAddNew = value;
				if (m_internalView != null)
				{
					m_internalView.AllowNewOverride = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether rows can be deleted from the source table through this C1DataView component.
		/// </summary>
		[LocalizedDescription("C1DataView.AllowDelete", "Gets or sets a value indicating whether deleting rows from this data view is allowed."), LocalizedCategory("Data")]
		[DefaultValue(true)]
		public bool AllowDelete
		{
			get
			{
				// At run time both this flag and the internal view's override must allow deleting.
				if (m_dataSet == null || m_dataSet.InDesignMode)
				{
					return m_allowDelete;
				}
				if (!m_allowDelete)
				{
					return false;
				}
				if (m_internalView != null && !m_internalView.AllowRemoveOverride)
				{
					return false;
				}
				return true;
			}
			set
			{
				m_allowDelete = value;
				if (m_internalView != null)
				{
					m_internalView.AllowRemoveOverride = value;
				}
			}
		}

		/// <include file="DataViewDoc.xml" path="members[@name='Count']/prop_Count/*" />
		[LocalizedDescription("C1DataView.Count", "Gets the total number of rows in the data view."), LocalizedCategory("Data")]
		[Browsable(false)]
		public int Count
		{
			get
			{
				// Unlike ICollection.Count, this also reloads when the internal view exists but is
				// not loaded, and it counts as a method call for the auto fill.
				if (m_internalView == null || !m_internalView.IsLoaded)
				{
					RefreshView(false, true);
				}
				if (m_internalView != null)
				{
					return m_internalView.Count;
				}
				return 0;
			}
		}

		/// <include file="DataViewDoc.xml" path="members[@name='Item']/prop_Item/*" />
		[LocalizedDescription("C1DataView.Item", "Gets the row at the specified index in the data view."), LocalizedCategory("Data")]
		public C1DataRow this[int index]
		{
			get
			{
				if (m_internalView == null || !m_internalView.IsLoaded)
				{
					RefreshView(false, true);
				}
				// If the refresh left no internal view, for example during a delayed fill, this
				// line throws a NullReferenceException.
				RowProxy dr = (RowProxy)(m_internalView[index]);
				return dr.UserRow2;
			}
		}

		internal fp CurrentView
		{
			get { return m_internalView; }
		}

		internal bool IsDesignMode
		{
			get { return DesignMode; }
		}

		internal bool HasGetRowsHandlers
		{
			get { return GetRows != null; }
		}
	}
}
