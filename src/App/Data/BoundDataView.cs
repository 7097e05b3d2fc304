using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using C1.Data.SchemaObjects;
using C1.Data.Internal;

namespace App.Data
{
	// provides a bindable view over a rowset that can be sorted and filtered.
	internal class BoundDataView : EventSink, IC1GetDataSource, IC1DataView, ITypedList, IBindingList
	{
		// infrastructure
		private C1DataSet	_dataSet;
		private TableView	_tableView;
		private Table		_table;
		// default view of our table view, from which we take the filter and the sort
		private C1DataView  _sourceView;
		// the view that receives our change notifications
		private C1DataView  _dependentView;
		// flag: true = we are the root view of a diagram => we can expand
		private bool		_expandable;
		// the rowset of our table and the relation from the parent row to us
		private BaseRowset	_diagTable;
		private RowRelation	_diagRelation;
		private string		_relationName = "";
		// the row that makes UP our view (master) (in case we have a relation), or null in case we are the full view
		private RowProxy	_parentRow;
		// table properties
		private System.Collections.IList _rows;
		private int	_fieldCount = 0;			// the amount of field-properties we return as GetItemProperties
		private int	_childrenCount = 0;			// the amount of children-relation properties we return as GetItemProperties
		// flag: the row list is filled
		private bool _rowsLoaded = false;
		// flag: we are initialized
		private bool _isInitialized	= false;
		// is the AddNew method to be allowed?
		private bool _efAllowNew = true;
		// is the Remove method to be allowed?
		private bool _efAllowDelete = true;
		// properties
		private System.String	_rowFilter	= "";	// the assigned rowfilter
		private SortColumnCollection	_sortClauses;	// the assigned sortclauses (multi-field)
		// internal properties
		private System.String	_rowFilter2	= "";	// the rowfilter taken from the default view
		private bool _IsReadOnlySet = false;

		private ArrayList _parentRowFilterColumns = new ArrayList();
		private DataViewRowStateEnum _dataViewRowState = DataViewRowStateEnum.CurrentRows;
		// true: the view holds its own list of rows instead of sharing the list of the rowset
		private bool _ownRows = false;
		// field-properties cached
		private ArrayList _fieldProps = new ArrayList();
		// comparer used for sorting and searching the rows
		private RowComparer _bookmarkComparer;
		// list of added-rows which are not yet committed to the underlying storage.
		private System.Collections.ArrayList	_addedRows = new ArrayList();
		// list of data rows that became deleted
		private System.Collections.ArrayList	_deletedRows;
		// flag: original row versions (deleted or modified-original) are requested
		private bool _originalRowsRequested = false;
		// filter-support
		private RowExpressionEvaluator _rowFilterFilterObject = null;
		private RowExpressionEvaluator _sourceFilterObject = null;

		// events
		private System.ComponentModel.ListChangedEventHandler	_ListChanged = null;
		private bool	_emptyTable = false;
		internal bool isParentPositionRow;
		private string _filter_ = "";
		private string _sort_ = "";

		#region constructor

		internal BoundDataView(C1DataSet dataSet, TableView diagEntity, Table entity, bool expandable, RowProxy parentRow, ViewRelation diagRel):this(dataSet, diagEntity, entity, expandable, parentRow, diagRel, false) {
		}
		
		internal BoundDataView(C1DataSet dataSet, TableView diagEntity, Table entity, bool expandable, RowProxy parentRow, ViewRelation diagRel, bool empty) {
			_dataSet = dataSet;
			_tableView = diagEntity;
			_table = entity;
			_expandable = expandable;
			_parentRow = parentRow;
			_emptyTable = empty;

			if(_dataSet.InDesignMode) {
				// Some things are not to be done at design time...
				_rows = new ArrayList();
				_rowsLoaded = true;
			} else {
				DiagramSession ds = _dataSet.DiagramSession;
				if (ds == null) {
					_dataSet.RefreshDiagramSession();
				}
				ds = _dataSet.DiagramSession;
				if (ds != null) {
					if (_tableView != null) {
						_diagTable = ds.FindTableViewRowset(_tableView);
						if (_diagTable != null && diagRel != null) {
							_relationName = diagRel.Name;
							_diagRelation = _diagTable.FindRelationByName(diagRel.Name);
							if (_tableView.DataAccessMode != DataAccessModeEnum.Static)
								throw new InvalidDataOperationException(MessageStrings.VirtualModeNotAllowedInChild, _diagTable.Table);
						}
					} else if (_table != null) {
						_diagTable = ds.FindTableRowset(_table);
					}
					if (_diagTable != null && _diagTable.CurrentSession == null)
						_diagTable = null;
				}
			}
			_sortClauses = new SortColumnCollection(_diagTable);
			PropertyDescriptorCollection newProps = null;
			if (_tableView != null) {
				newProps = BuildPropertyDescriptors(this, _dataSet, _tableView, null, true, null);
			} else if (_table != null) {
				newProps = BuildPropertyDescriptors(this, _dataSet, null, _table, true, null);
			}
				
			_fieldCount = 0;
			_childrenCount = 0;
			if (newProps != null) {
				// store them for caching
				foreach (PropertyDescriptor p in newProps) {
					_fieldProps.Add(p);
					if (p is RelationPropertyDescriptor)
						_childrenCount++;
					else
						_fieldCount++;
				}
			}

			// Local Culture
			System.Globalization.CultureInfo culture = (_diagTable == null ? null : _diagTable.Culture);
			// whether or not to use a case senstive string comparer
			bool caseSensitive = (_diagTable != null && _diagTable.CaseSensitive);

			_bookmarkComparer = new RowComparer(_sortClauses, culture, caseSensitive);
		}

		#endregion

		internal void EnsureLoaded() {
			if (_isInitialized || _diagTable == null) 
				return;

			// take filter and sort from the default view of our table view
			if (_dependentView == null && _tableView != null) {
				_sourceView = _dataSet.FindDefaultView(_tableView);
				if (_sourceView != null) {
					_rowFilter2 = _sourceView.RowFilter;
					// A sort already set on this view wins over the sort of the default view.
					if (_sortClauses.Count == 0) {// avoid overwriting of local Sort values
						_sortClauses.Parse(_sourceView.Sort);
					}
					_sourceView.RegisterChildView(this);
				}
			}

			// support storing a dataview of current records
			if (_dataViewRowState == 0) {
				_dataViewRowState = DataViewRowStateEnum.CurrentRows;
			}
			// deleted rows are kept in a list of their own
			if ((_dataViewRowState & DataViewRowStateEnum.Deleted) != 0) {
				_deletedRows = new ArrayList();
			}
			// we throw an exception if original and current versions are requested together
			_originalRowsRequested = (_dataViewRowState & (DataViewRowStateEnum.Deleted | DataViewRowStateEnum.ModifiedOriginal)) != 0;
			bool isModifiedCurrentSet = (_dataViewRowState & DataViewRowStateEnum.ModifiedCurrent) != 0;
			if (_originalRowsRequested) {
				if (isModifiedCurrentSet) 
					throw new InvalidDataOperationException(MessageStrings.RowStateFilterModifiedConflict);
			}
			// Any non-default row state clears both filters and the sort, so a view showing row
			// states is never filtered or sorted.
			if (_dataViewRowState != DataViewRowStateEnum.CurrentRows) {
				// we're in detail so throw exception
				if (_parentRow != null)
					throw new InvalidDataOperationException(MessageStrings.RowStateFilterChildModifiedOriginal);
				
				// only simple rowsets accept a row state.
				if (!(_diagTable is SimpleRowset)) 
					throw new InvalidDataOperationException(MessageStrings.RowStateFilterSimpleTableOnly);

				// These are cleared before the filter objects are built below, so a filter set
				// earlier has no effect in this mode.
				_rowFilter = "";
				_rowFilter2 = "";
				_sortClauses.Clear();
			}

			// build the row filter
			if (_rowFilter != "") {
				DataExpression expression = new DataExpression(_rowFilter, typeof(System.Boolean));
				_rowFilterFilterObject = new RowExpressionEvaluator(expression, _diagTable);
				_rowFilterFilterObject.Resolve();
				foreach(ExpressionTermBase term in _rowFilterFilterObject.Terms) {
					AggregateTermResolver resolver = term as AggregateTermResolver;
					if (resolver != null && _parentRowFilterColumns.IndexOf(resolver.ColumnField.TargetField) == -1) {
						_parentRowFilterColumns.Add(resolver.ColumnField.TargetField);
					}
				}
			}
			// build the filter of the default view
			if (_rowFilter2 != "") {
				DataExpression sourceExpression = new DataExpression(_rowFilter2, typeof(System.Boolean));
				_sourceFilterObject = new RowExpressionEvaluator(sourceExpression, _diagTable);
				_sourceFilterObject.Resolve();
				foreach(ExpressionTermBase term in _sourceFilterObject.Terms) {
					AggregateTermResolver resolver = term as AggregateTermResolver;
					if (resolver != null && _parentRowFilterColumns.IndexOf(resolver.ColumnField.TargetField) == -1) {
						_parentRowFilterColumns.Add(resolver.ColumnField.TargetField);
					}
				}
			}
			// watch the sort fields
			foreach(SortColumn sc in _sortClauses) {
				if (sc.FieldIndex == -1) {
					throw new InvalidDataOperationException(MessageStrings.InvalidSortVariable + sc.FieldName);
				} else {
					BaseField field = _diagTable.Columns[sc.FieldIndex];
					_parentRowFilterColumns.Add(field.TargetField);
				}
			}
			//
			// build the actual data rows
			bool sharedRows =
				(_rowFilterFilterObject == null) && (_sourceFilterObject == null) // no filters
				&& _sortClauses.Count == 0 // no sort
				&& _parentRow == null // not detail
				&& _dataViewRowState == DataViewRowStateEnum.CurrentRows // default state
				&& _emptyTable == false // we have rows
				&& (ActiveChildView == null || !ActiveChildView.HasGetRowsHandlers);
			// Only an unfiltered, unsorted top-level view with default row state and no GetRows
			// handlers shares the rowset's own list; any of these conditions forces a private list
			// that LoadRows fills on first use.
			if (sharedRows) {
				// reuse structure in most simple case.
				_rows = _diagTable.Rows;
				_ownRows = false;
				_rowsLoaded = true;
			} else {
				// create a new structure, filled on first use
				_rows = new ArrayList();
				_ownRows = true;
				// Key fields on both sides of the relation are watched so that a key change on
				// either side notifies this view.
				if (_diagRelation != null) {
					foreach (BaseField childField in _diagRelation.GetChildRecords()) {
						StorageField storageField = childField as StorageField;
						if (storageField != null && _parentRowFilterColumns.IndexOf(storageField) == -1) {
							_parentRowFilterColumns.Add(storageField);
						}
					}
					foreach (BaseField parentField in _diagRelation.GetParentRecords()) {
						StorageField storageField = parentField as StorageField;
						if (storageField != null && _parentRowFilterColumns.IndexOf(storageField) == -1) {
							_parentRowFilterColumns.Add(storageField);
						}
					}
				}
			}
			// An empty view never subscribes to the rowset or its columns, so it receives no row
			// notifications at all.
			if (!_emptyTable)
			{
				_diagTable.AddEventSink(this);
				foreach (StorageField dataField in _parentRowFilterColumns) {
					dataField.AddRowView(this);
				}
			}
			_isInitialized = true;
		}

		internal void Unload() {
			_isInitialized = false;
			DiscardPendingRows();
			_rowsLoaded = false;
			_rows = null;
			_deletedRows = null;
			_rowFilterFilterObject = null;
			_sourceFilterObject = null;
			if (_diagTable != null) {
				_diagTable.RemoveEventSink(this);
			}
			foreach (StorageField dataField in _parentRowFilterColumns) {
				dataField.RemoveRowView(this);
			}
			_parentRowFilterColumns.Clear();
		}

		internal void Dispose() {
			Unload();
			// detach from the default view so that it does not keep
			// any references to this view (for gc/finalization)
			if (_sourceView != null) {
				_sourceView.UnregisterChildView(this);
			}
			_sourceView = null;
		}

		// fires a change notification on the rowset of this view. 
		public void FireChangeNotification(System.ComponentModel.ListChangedType changeType, int rowNo)
		{
			if (_diagTable == null)
				return;
			// Added rows that have finished adding or got locked are dropped before the event is
			// raised, so the indexes bound controls see no longer count them.
			if (_addedRows.Count != 0) {
				if (rowNo == -1 || changeType == System.ComponentModel.ListChangedType.Reset) {
					RemoveFinishedAddedRows(null);
				} else {
					RemoveFinishedAddedRows((RowProxy) this[rowNo]);
				}
			}
			if (!_diagTable.SuppressEventsFlag) {
				if (_ListChanged != null) {
					// An ItemChanged for the whole list on an expandable view with child relations
					// is sent as one ItemChanged per row, so each row's child lists get refreshed
					// too; other whole-list ItemChanged events become a Reset.
					if (changeType == ListChangedType.ItemChanged && rowNo == -1 && _expandable && _tableView.Children.Count > 0) {
						DiscardPendingRows();
						// Count is read once, and reading it loads the rows again after the
						// discard just above.
						for (int i = Count,j=0; j < i; j++) {
							ListChangedEventArgs ex = new ListChangedEventArgs(ListChangedType.ItemChanged, j);
							_ListChanged(this, ex);
						}
					}  else {
						ListChangedType newtype = changeType;
						if (newtype == ListChangedType.ItemChanged && rowNo == -1) {
							newtype = ListChangedType.Reset;
						}
						ListChangedEventArgs e = new ListChangedEventArgs(newtype, rowNo);
						// EndPendingEdit runs even when a handler throws.
						try {
							if (_diagTable.ShouldRaise(e)) {
								_ListChanged(this, e);
							}
						} finally {
							_diagTable.EndPendingEdit();
						}
					}
				}
				// The dependent view is notified even when this view has no listeners.
				if (_dependentView != null) {
					_dependentView.RaiseListChanged(changeType, rowNo);
				}
			}
		}

		public void FireChangeNotification(System.ComponentModel.ListChangedType changeType, RowProxy row)
		{
			if (_diagTable.SuppressEventsFlag)
				return;
			int rowNo = -1;
			// Any change other than ItemChanged can move or drop rows, so it is turned into a full
			// Reset with the cached rows discarded.
			if (changeType != ListChangedType.ItemChanged) {
				DiscardPendingRows();
				changeType = ListChangedType.Reset;
				rowNo = -1;
			} else {
				if (row != null) {
					// A row that is not in the list gives -1, which the overload above treats as a
					// whole-list change.
					rowNo = _rows.IndexOf(row);
				}
			}
			FireChangeNotification(changeType, rowNo);
		}

		public bool HasIdenticalRows {
			get {
				return !_ownRows;
			}
		}

		public RowProxy ParentRow {
			get {
				return _parentRow;
			}
		}

		public void ResetAddNew(RowProxy row, int rowNo) {
			int foundRow = _addedRows.IndexOf(row);
			if (foundRow != -1) {
				_addedRows.RemoveAt(foundRow);
			}
			DiscardPendingRows();
		}

		#region IC1DataView

		public void Refresh(bool defer) {
			if (defer) {
				// Inside an action context the refresh is queued on the context instead of run
				// now; with no context a deferred refresh does nothing.
				ActionContext context = _diagTable.CurrentSession.GetCurrentContext();
				if (context != null) {
					context.CurrentQueue.AddRefresher(this);
					return;
				}
			} else {
				DiscardPendingRows();
				FireChangeNotification(ListChangedType.Reset, -1);
			}
		}

		public IC1DataSource GetDataSource() {
			return null;
		}

		public IC1DataView GetDataView() {
			return this;
		}
		#endregion
		#region IC1SortableFilteredView implementation

		public void SetRowFilter(string value) {
			//  we can't set the filter without refreshing the view, so just store the value until we get a Refresh() call.
			_filter_ = value;
		}

		public void SetSort(string value) {
			// we can't set the sort without refreshing the view, so just store the value until we get a Refresh() call.
			_sort_ = value;
		}

		public void Refresh() {
			_rowFilter = _filter_;
			_sortClauses.Parse(_sort_);
			InternalRebuildData();
		}
		#endregion

		internal void DiscardPendingRows() {
			// A shared list belongs to the rowset and must not be cleared here.
			if (!_ownRows)
				return;
			// if this view was initialized then flush its data.
			if (_rows != null) {
				foreach (RowProxy dr in _rows) {
					// Each cached row drops its link to this view before the list is emptied.
					dr.UnregisterAddNewLink(this);
				}
				_rows.Clear();
			}

			_rowsLoaded = false;

			RemoveFinishedAddedRows(null);
		}

		private void LoadRows() {
			if (!_isInitialized) {
				EnsureLoaded();
			}
			// Reached from Count, the indexer and GetEnumerator, so rows are collected only once
			// until DiscardPendingRows clears _rowsLoaded.
			if (_rowsLoaded || _diagTable == null || !_ownRows || _emptyTable)
				return;

			_rows.Clear();

			// Set before collecting so that a detail view whose master row is locked, deleted or
			// detached stays empty instead of being reloaded on every access.
			_rowsLoaded = true;

			// recollect structure from the rowset
			System.Collections.ArrayList rows = new System.Collections.ArrayList();
			if (_parentRow != null) {
				DataRowStateEnum state = _parentRow.RowState;
				if (_parentRow.IsLocked || state == DataRowStateEnum.Deleted || state == DataRowStateEnum.Detached) {
					return;
				}
				int[] childRows = _diagRelation.GetRelatedIndexes(_parentRow.RowIndex2);
				if (childRows != null) {
					for (int i = 0; i < childRows.Length; i++) {
						RowProxy dr = (RowProxy) _diagTable.Rows[childRows[i]];
						AddUsableDataRow(rows, dr);
					}
				}
			} else {
				foreach (RowProxy row in _diagTable.Rows)
				{
					AddUsableDataRow(rows, row);
				}
			}

			// GetRows handlers may replace the collected list; each returned item must be a
			// C1DataRow of this view's rowset or an exception is thrown.
			if (ActiveChildView != null) {
				ActiveChildView.FireGetRows(ref rows, (_parentRow == null ? null : _parentRow.UserRow2), _relationName);
			}

			foreach (object aRow in rows) {
				C1DataRow row = aRow as C1DataRow;
				if (row == null) 
					throw new C1DataException(MessageStrings.GetRowsInvalidRow, _diagTable.Table);
				if (row.InnerRow.Rowset2 != _diagTable)
					throw new C1DataException(MessageStrings.GetRowsRowNotInView, _diagTable.Table, null, null, row);

				// Rows still being added are kept in _addedRows and stay out of the main list.
				if (_addedRows == null || _addedRows.IndexOf(row.InnerRow) == -1) {
					AddUsableRow(row.InnerRow);
				}
			}

			// Sorting happens after filtering; FindRowIndexByKey and FindRowIndexByKeys
			// binary-search this sorted list.
			if (_sortClauses.Count != 0) {
				((ArrayList)_rows).Sort(_bookmarkComparer);
			}

			// inject deleted records
			if (_deletedRows != null) {
				_deletedRows.Clear();
				// Deleted rows come straight from storage and are wrapped in new proxies, after
				// the sorted rows, and are not sorted.
				foreach(StorageRow row in _diagTable.Storage2.Rows) {
					if (row.RowState == System.Data.DataRowState.Deleted) {
						_deletedRows.Add(new RowProxy(_diagTable, row, null));
					}
				}
			}
		}

		// link all added rows of this view to the parent row.
		internal void LinkAddedRows() {
			// Copies the master row's key values into each pending added row so it belongs to that
			// master.
			if (_diagTable == null || _parentRow == null || _diagRelation == null || _addedRows.Count == 0)
				return;
			foreach(RowProxy row in _addedRows) {
				_diagRelation.CopyKeys(_parentRow, row);
				_diagTable.RaiseListChanged(ListChangedType.ItemChanged, row.RowIndex2, DependencyState.Changed, null, null, null, null);
			}
		}

		/// <summary>
		/// Fields with an empty name are skipped. Child relations are added only when
		/// includeChildren is set, the relation is exposed for binding and named, and its child is
		/// not in visited.
		/// </summary>
		internal static PropertyDescriptorCollection BuildPropertyDescriptors(BoundDataView fdv, C1DataSet dataSet, TableView entity, Table table, bool includeChildren, ArrayList visited) {
			if (entity == null && table == null) {
				return new PropertyDescriptorCollection(new PropertyDescriptor[0]);
			}
			ArrayList arrList = new ArrayList();
			// first, the fields
			int fieldsCount = (entity != null) ? entity.Fields.Count : table.Fields.Count;
			for (int i=0;i<fieldsCount;i++) {
				Field fieldss;
				if (entity == null) {
					fieldss = (Field)table.Fields[i];
				} else {
					fieldss = (Field)entity.Fields[i];
				}
				BaseField innerField = null;
				if (dataSet.DiagramSession != null) {
					if (entity != null) {
						innerField = dataSet.DiagramSession.FindViewRowsetField(entity, fieldss);
					} else {
						innerField = dataSet.DiagramSession.FindTableRowsetField(table, fieldss);
					}
				}
				if (fieldss.Name != "") {
					arrList.Add(new FieldPropertyDescriptor3(fdv, fieldss, innerField));
				}
			}
			// A plain table has no child relations, so only a table view can return relation
			// properties.
			int childrenCount = (entity == null) ? 0 : ((includeChildren) ? entity.Children.Count : 0);
			for (int i = 0; i < childrenCount; i++) {
				ViewRelation child = entity.Children[i];
				if (child.Child != null && child.Name != "" && child.ExposedInBinding) {
					if (visited == null || visited.IndexOf(child.Child) == -1) {
						arrList.Add(new RelationPropertyDescriptor(dataSet, child));
					}
				}
			}
			return new PropertyDescriptorCollection((PropertyDescriptor[])arrList.ToArray(typeof(PropertyDescriptor)));
		}

		#region ITypedList

		// interface ITypedList, aka windows forms databinding contract and individual column information
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) {
			if (_table != null) {
				return BuildPropertyDescriptors(this, _dataSet, null, _table, false, null);
			}
			// The cached list holds the fields first and the relations after them, so taking the
			// first _fieldCount (plus _childrenCount when expandable) items returns fields with or
			// without relations.
			if (listAccessors == null || listAccessors.Length == 0) {
				// return all properties of this entity together with all children-relationship-properties 
				int count = _fieldCount + (_expandable ? _childrenCount : 0);
				PropertyDescriptor[] ret = new PropertyDescriptor[count];
				for(int i = 0; i < count; i++) {
					ret[i] = (PropertyDescriptor)_fieldProps[i];
				}
				return new PropertyDescriptorCollection(ret);
			}
			return DataSetTypedList.GetChildDescriptors(this, _dataSet, listAccessors, _tableView);
		}

		// interface ITypedList, aka windows forms databinding contract and global dataview information
		public string GetListName(PropertyDescriptor[] listAccessors) {
			if (_table != null) {
				return _table.Name;
			}
			// Expandable views get a leading underscore, so their list name differs from a
			// non-expandable view over the same path.
			string listname = (_expandable ? "_" : "") + DataSetTypedList.BuildPathName(_dataSet, listAccessors, _tableView);
			return listname;
		}

		#endregion

		#region IBindingList
		#region implementation of visible properties

		// interface specific
		public bool IsFixedSize {
			get {
				return false;
			}
		}

		// interface specific..
		public bool IsReadOnly {
			get {
				if (_diagTable != null) {
					// Views that show original or deleted rows are always read-only.
					return _IsReadOnlySet || _diagTable.IsReadOnly || _originalRowsRequested || _deletedRows != null;
				} else if (_tableView != null) {
					return _tableView.EffectiveReadOnly;
				}
				// empty table
				return _table == null || _table.EffectiveReadOnly;
			}
		}

		// interface specific
		public object this[int index] {
			get {
				if (index < 0 && _dataSet.InDesignMode) {
					return null;
				}
				
				// While the parent-position placeholder is active, every index returns a new
				// descriptor of the view instead of a row.
				if (isParentPositionRow)
					return new RowTypeDescriptor(this);
				object row;
				if (TryGetRow(index, out row))
					return row;
				// this lazy initialization is necessary when users
				// iterate over the default view.
				LoadRows();
				if (TryGetRow(index, out row))
					return row;
				throw new IndexOutOfRangeException();
			}
			set {
				// noop
			}
		}

		/// <summary>
		/// Index layout is loaded rows, then pending added rows, then deleted rows. Example: 5
		/// rows, 2 added and 1 deleted make indexes 0-4, 5-6 and 7.
		/// </summary>
		private bool TryGetRow(int index, out object row) {
			row = null;
			if (_rows == null)
				return false;
			if (index < _rows.Count) {
				row = _rows[index];
				return true;
			}
			// Negative indexes are not caught by these checks; rows[index] throws for them.
			if (index < _rows.Count + _addedRows.Count) {
				row = _addedRows[index - _rows.Count];
				return true;
			}
			if (_deletedRows != null && index < _rows.Count + _addedRows.Count + _deletedRows.Count) {
				row = _deletedRows[index - _rows.Count - _addedRows.Count];
				return true;
			}
			return false;
		}

		// interface specific..
		public int Add(object value) {
			return -1;
		}

		// interface specific..
		public void Clear() {
		}

		// interface specific..
		public bool Contains(object value) {
			if (_rows.Contains(value))
				return true;
			if (_addedRows.Contains(value))
				return true;
			if (_deletedRows != null && _deletedRows.Contains(value))
				return true;
			return false;
		}

		// interface specific..
		public int IndexOf(object value) {
			// Returns positions in the same three-part layout as the indexer.
			int t = _rows.IndexOf(value);
			if (t != -1) {
				return t;
			}
			t = _addedRows.IndexOf(value);
			if (t != -1) {
				return t + _rows.Count;
			}
			if (_deletedRows != null) {
				t = _deletedRows.IndexOf(value);
				if (t == -1) {
					return -1;
				}
				return t + _rows.Count + _addedRows.Count;
			}
			return -1;
		}

		// interface specific..
		public void Insert(int index, object value) {
		}

		// interface specific..
		public void Remove(object value) {
			int index = IndexOf(value);
			if (index >= 0) {
				RemoveAt(index);
			}
		}

		// interface specific..
		public void RemoveAt(int index) {
			try {
				if (_diagTable == null)
					return;
				// Errors, including this one, are passed to the data set's error event and not
				// thrown to the caller.
				if (!AllowRemoveOverride || IsReadOnly) {
					throw new DisabledOperationException(DataTableRef, OperationEnum.Delete);
				}
				RowProxy row = (RowProxy) this[index];
				row.ApplyDelete();
			} catch (Exception ex) {
				HandleException(ex);
			}
		}

		// interface specific..
		public int Count {
			get {
				if (isParentPositionRow)
					return 1;
				if (_parentRow != null && _parentRow.IsLocked) {
					return 0;
				}
				// Reading Count loads the rows.
				LoadRows();
				// this happens when no metatable exist (when adding controls in the designer)
				if (_rows == null)
					return 0;
				return _rows.Count + _addedRows.Count + (_deletedRows == null ? 0 : _deletedRows.Count); // rows+addedrows+deletedrows
			}
		}

		// interface specific..
		public bool IsSynchronized {
			get {
				return false;
			}
		}

		// interface specific..
		public object SyncRoot {
			get {
				return this;
			}
		}

		// interface specific..
		public void CopyTo(System.Array array, int index) {
			// Throws if the array has fewer free slots than Count starting at index.
			System.Collections.IEnumerator items = GetEnumerator();
			while (items.MoveNext()) {
				array.SetValue(items.Current, index++);
			}
		}

		// GetEnumerator specific..
		public System.Collections.IEnumerator GetEnumerator() {
			LoadRows();
			return new ViewEnumerator(this);
		}
		#endregion

		#region IBindingList members

		public void AddIndex(PropertyDescriptor property) {
		}

		public object AddNew() {
			try {
				if (_dataSet.InDesignMode) {
					ListCustomTypeDescriptor row = new ListCustomTypeDescriptor(this, _rows);
					_rows.Add(row);
					return row;
				}
				isParentPositionRow = false;
				// The call stack is read to spot a CurrencyManager AddNew called from
				// RelatedCurrencyManager.ParentManager_CurrentChanged. That call gets a
				// placeholder row and no real row is added. Any failure while reading the stack
				// just leaves the flag false.
				StackFrame sf;
				MethodBase mb;
				try {
					sf = new StackFrame(1);
					mb = sf.GetMethod();
					if (mb.Name == "AddNew" && mb.DeclaringType.FullName == "System.Windows.Forms.CurrencyManager") {
						sf = new StackFrame(2);
						mb = sf.GetMethod();
						if (mb.Name == "ParentManager_CurrentChanged" && mb.DeclaringType.FullName == "System.Windows.Forms.RelatedCurrencyManager") {
							isParentPositionRow = true;
						}
					}
				} catch {
				}
				if (isParentPositionRow) {
					FireChangeNotification(ListChangedType.Reset, -1);
					return this[0];
				}
				// Errors here reach the data set's error event, and the method then returns null.
				if (_diagTable == null || !AllowNewOverride || IsReadOnly) {
					throw new DisabledOperationException(DataTableRef, OperationEnum.AddNew);
				}
				// A view sharing the rowset's list lets the rowset make the record editor itself.
				if (!_ownRows) {
					return _diagTable.CreateRecordEditor();
				}
				_rowsLoaded = false;
				bool suppressEvents = _diagTable.SuppressEventsFlag;
				// Events are turned off while the row is created and turned back to their earlier
				// setting in finally, followed by one Reset.
				_diagTable.SuppressEventsFlag = true;
				ViewParentRowAction action;
				try {
					action = new ViewParentRowAction(this, _parentRow, _diagTable, ActionPhase.Suggested);
					action.ExecuteIn(false, EditMode.None);
					return action.ActionRow;
				} finally {
					_diagTable.SuppressEventsFlag = suppressEvents;
					FireChangeNotification(ListChangedType.Reset, -1);
				}
			} catch (Exception ex) {
				HandleException(ex);
				return null;
			}
		}

		internal void TrackNewRow(RowProxy tr) {
			// Only rows still being added and not locked are tracked; the link index is the row's
			// position after the loaded rows, matching the indexer layout.
			if (tr.IsAddingNew && !tr.IsLocked) {
				_addedRows.Add(tr);
				tr.RegisterAddNewLink(this, _rows.Count + _addedRows.Count - 1);
				if (_diagRelation != null) {
					// Keys are copied from the master even when there is no master row; only a
					// locked master blocks it.
					if (_parentRow == null || !_parentRow.IsLocked) {
						_diagRelation.CopyKeys(_parentRow, tr);
						_diagTable.OnRowAdded(tr.RowIndex2);
					}
				}
			}
		}
		
		public void ApplySort(PropertyDescriptor property, ListSortDirection direction) {
			try {
				string origsort = Sort2;
				// remove all potential elements
				_sortClauses.Clear();
				// enforce the sorting
				_sortClauses.AddColumn(property.Name, (direction == ListSortDirection.Descending));
				// A property that is not a column of the rowset leaves the view unsorted instead
				// of failing.
				if (_sortClauses[0].FieldIndex == -1) {
					_sortClauses.RemoveAt(0);
				}
				// if the sort has changed, apply it.
				if (_isInitialized && Sort2 != origsort) {
					InternalRebuildData();
				}
			} catch (Exception ex) {
				HandleException(ex);
			}
		}

		public int Find(PropertyDescriptor property, object key) {
			try {
				// Binary search is used only when the property is the first sort column; otherwise
				// a linear scan over all rows, added ones included, compares with Equals.
				if (_sortClauses.Count == 0 || (property.Name != _sortClauses[0].FieldName)) {
					int rowCount = Count;
					for(int i = 0; i < rowCount; i++) {
						RowProxy row = (RowProxy) this[i];
						object value = property.GetValue(row);
						// A null property value throws here, and the error goes to the data set's
						// error event, making the method return -1.
						if (value.Equals(key)) {
							return i;
						}
					}
					return -1;
				} else {
					return FindRowIndexByKey(key); // the index to this view's rowset
				}
			} catch (Exception ex) {
				HandleException(ex);
				return -1;
			}
		}

		internal int FindRowIndexByKey(object value) {
			if (_diagTable == null || _sortClauses.Count == 0) {
				throw new NotSupportedException();
			}
			int NthField = _sortClauses[0].FieldIndex;
			if (NthField < 0) {
				throw new NotSupportedException();
			}
			BaseField field = _diagTable.Columns[NthField];
			// The key is converted to the column type with the rowset's culture so that
			// comparisons inside the binary search match.
			if (!value.GetType().Equals(field.DataType)) {
				value = Convert.ChangeType(value, field.DataType, _diagTable.Culture);
			}
			int index = ((ArrayList)_rows).BinarySearch(value, _bookmarkComparer);
			if (index >= 0) {
				// Check
				if (!((RowProxy)this[index])[NthField].Equals(value)) { // invalid key found
					// A hit whose value differs gives ~Count, which is always negative, to mean
					// not found.
					return ~Count;
				} else {
					if (index == 0) { // no previous to check
						return index;
					} else {
						// We found a one record, now make sure it's the first of that value
						index--;
						while(index >= 0 && ((RowProxy)this[index])[NthField].Equals(value))
							index--;
						
						return index + 1;
					}					
				}
			} else {
				// Check added rows
				for(int i=0;i < _addedRows.Count;i++) {
					if (((RowProxy)_addedRows[i])[NthField].Equals(value)) {
						return _rows.Count+i;
					}
				}
				// A miss returns BinarySearch's complement of the insertion point, so it is
				// negative.
				return index;
			}
		}

		internal int FindRowIndexByKeys(object[] key) {
			// keys is the same array as key, so converted values overwrite the caller's array.
			object[] keys = key;
			if (_diagTable == null || _sortClauses.Count != keys.Length) {
				throw new NotSupportedException();
			}
			for(int i = 0; i < _sortClauses.Count; i++) {
				if (_sortClauses[i].FieldIndex < 0) {
					throw new NotSupportedException();
				}
			}

			// A null key has already thrown on keys.Length above.
			if (key == null || _sortClauses.Count != key.Length) {
				throw new ArgumentException();
			}
			int[] fieldNos = new int[_sortClauses.Count];
			for(int i = 0; i < _sortClauses.Count; i++) {
				fieldNos[i] = _sortClauses[i].FieldIndex;
				BaseField field = _diagTable.Columns[fieldNos[i]];
				if (!key[i].GetType().Equals(field.DataType)) {
					keys[i] = Convert.ChangeType(key[i], field.DataType, _diagTable.Culture);
				}
			}

			int index = ((ArrayList)_rows).BinarySearch(keys, _bookmarkComparer);

			if (index >= 0) {
				int comparison = -1;
				comparison = _bookmarkComparer.Compare(this[index], keys);
				// Check
				if (comparison != 0) { // invalid key found
					return ~Count;
				} else {
					if (index == 0) { // no previous to check
						return 0;
					} else {
						// We found a one record, now make sure it's the first of that value
						index--;
						comparison = _bookmarkComparer.Compare(this[index], keys);
						// Walks back to the first row whose sort keys all match, and checks the
						// index before each read so index -1 is never used.
						while(index >= 0 && comparison == 0) {
							--index;
							if (index >= 0) // avoid invalid index evaluation on the last move
								comparison = _bookmarkComparer.Compare(this[index], keys);
						}
						return index + 1;
					}					
				}
			} else {
				// Check added rows
				for(int i=0;i < _addedRows.Count;i++) {
					if (_bookmarkComparer.Compare(_addedRows[i], keys) == 0) {
						return _rows.Count+i;
					}
				}
				return index;
			}
		}

		public void RemoveIndex(PropertyDescriptor property) {
		}

		public void RemoveSort() {
			try {
				// The view is rebuilt only if a sort was set before.
				bool rebuildDataView = _sortClauses.Count != 0;
				_sortClauses.Clear();
				if (_isInitialized) {
					if (rebuildDataView)
						InternalRebuildData();
				}
			} catch (Exception ex) {
				HandleException(ex);
			}
		}

		#endregion
		
		#region IBindingList : implementation of visible properties

		/// <summary>
		/// Gets a value indicating whether you can update items in the list.
		/// </summary>
		/// <returns>true if you can update the items in the list; otherwise, false.</returns>
		public bool AllowEdit {
			get {
				return !IsReadOnly;
			}
		}
		/// <summary>
		/// Gets a value indicating whether you can add items to the list using AddNew.
		/// </summary>
		/// <returns>true if you can add items to the list using AddNew; otherwise, false.</returns>
		public bool AllowNew {
			get {
				if (_efAllowNew == false || IsReadOnly) {
					return false;
				} else {
					if (_parentRow != null && _parentRow.IsLocked) {
						return false;
					} else {
						if (_diagTable != null)
							return _diagTable.AllowAddNew;
						else if (_tableView != null)
							return _tableView.EffectiveAllowAddNew;
						else if (_table != null)
							return _table.EffectiveAllowAddNew;
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether you can remove items from the list, using Remove or RemoveAt.
		/// </summary>
		/// <returns>true if you can remove items from the list; otherwise, false.</returns>
		public bool AllowRemove {
			get {
				if (_efAllowDelete == false || IsReadOnly) {
					return false;
				} else {
					if (_diagTable != null)
						return _diagTable.AllowDelete;
					else if (_tableView != null)
						return _tableView.EffectiveAllowDelete;
					else if (_table != null)
						return _table.EffectiveAllowDelete;
					return false;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the list is sorted.
		/// </summary>
		/// <returns>true if the list is sorted; otherwise, false.</returns>
		public bool IsSorted {
			get {
				return _sortClauses.Count != 0;
			}
		}

		/// <summary>
		/// Gets the direction of the sort.
		/// </summary>
		/// <returns>One of the <see cref="T:System.ComponentModel.ListSortDirection"></see> values.</returns>
		public ListSortDirection SortDirection {
			get {
				if (_sortClauses.Count == 0) {
					return ListSortDirection.Ascending;
				} else {
					SortColumn sc = _sortClauses[0];
					if (!sc.Descending) {
						return ListSortDirection.Ascending;
					} else {
						return ListSortDirection.Descending;
					}
				}
			}
		}

		/// <summary>
		/// Gets the property descriptor that is used for sorting the list; otherwise, returns null.
		/// </summary>
		/// <returns>The <see cref="T:System.ComponentModel.PropertyDescriptor"></see> used for sorting the list.</returns>
		public PropertyDescriptor SortProperty {
			get {
				if (_sortClauses.Count == 0) {
					return null;
				}
				SortColumn sc = _sortClauses[0];
				// find out what field this clause belongs to..
				for(int i = 0; i < _fieldCount; i++) {
					FieldPropertyDescriptor3 field = (FieldPropertyDescriptor3)_fieldProps[i];
					if (field.Name == sc.FieldName) {
						return field;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the list supports notifications.
		/// </summary>
		/// <returns>true if the list supports notifications; otherwise, false.</returns>
		public bool SupportsChangeNotification {
			get { 
				return true;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether the list supports searching.
		/// </summary>
		/// <returns>true if the list supports searching; otherwise, false.</returns>
		public bool SupportsSearching {
			get { 
				return true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the list supports sorting.
		/// </summary>
		/// <returns>true if the list supports sorting; otherwise, false.</returns>
		public bool SupportsSorting {
			get {
				return true;
			}
		}
		#endregion

		public event ListChangedEventHandler ListChanged {
			add {
				_ListChanged += value;
			}
			remove {
				_ListChanged -= value;
			}
		}
		// .. end of interface IBindingList

		#endregion
		
		#region Private Helper Functions
		private void InternalRebuildData() {
			// Does nothing before the view is loaded, so property changes then wait for the first
			// EnsureLoaded.
			if (_isInitialized) {
				DiscardPendingRows();
				_rowsLoaded = false;
				// Unload drops the filter objects and the watched columns, so EnsureLoaded builds
				// them again from the current filter, row state and sort.
				Unload();
				EnsureLoaded();
				FireChangeNotification(ListChangedType.Reset, -1);
			}
		}

		private void RemoveFinishedAddedRows(RowProxy del) {
			if (_addedRows.Count == 0) {
				return;
			}
			if (del == null) {
				// Goes backwards so RemoveAt does not shift indexes still to be checked.
				for (int i = _addedRows.Count-1; i >= 0; i--) {
					RowProxy row = (RowProxy) _addedRows[i];
					if (!row.IsAddingNew || row.IsLocked) {
						_addedRows.RemoveAt(i);
					}
				}
				return;
			}
			if (!del.IsAddingNew || del.IsLocked) {
				int index = _addedRows.IndexOf(del);
				if (index != -1) {
					_addedRows.RemoveAt(index);
				}
			}
		}

		private void AddUsableDataRow(System.Collections.ArrayList rows, RowProxy row) {
			// do not automatically recollect added rows.
			if (_addedRows != null && _addedRows.IndexOf(row) != -1) {
				return;
			}
			DataRowStateEnum rowState = row.RowState;
			// Deleted rows never join the main list; with a Deleted row state they are added to
			// _deletedRows in LoadRows instead.
			if (row.IsLocked || rowState == DataRowStateEnum.Deleted) {
				return;
			}
			// Each set row-state flag lets in rows of that state; a row matching none of the set
			// flags is skipped.
			if (_dataViewRowState != DataViewRowStateEnum.CurrentRows) {
				bool modeOk = false;
				// test for inserted state
				if (!modeOk && (_dataViewRowState & DataViewRowStateEnum.Added) != 0) {
					modeOk = rowState == DataRowStateEnum.Added;
				}
				// test for updated states 
				if (!modeOk) {
					if ((_dataViewRowState & DataViewRowStateEnum.ModifiedCurrent) != 0
						|| (_dataViewRowState & DataViewRowStateEnum.ModifiedOriginal) != 0) {
						modeOk = rowState == DataRowStateEnum.Modified;
					}
				}
				// test for unchanged state
				if (!modeOk && (_dataViewRowState & DataViewRowStateEnum.Unchanged) != 0) {
					modeOk = rowState == DataRowStateEnum.Unchanged;
				}
				if (!modeOk) {
					return;
				}
			}
			rows.Add(row.UserRow2);
		}

		private void AddUsableRow(RowProxy row) {
			// Both the default view's filter and this view's filter must pass for a row to show.
			if (_sourceFilterObject != null && !_sourceFilterObject.ComputeBool(row.RowIndex2))
				return;
			if (_rowFilterFilterObject != null && !_rowFilterFilterObject.ComputeBool(row.RowIndex2))
				return;
			int foundIndex = _rows.Add(row);
			// Each row records its position in this view's list.
			row.RegisterAddNewLink(this, foundIndex);
		}

		private void HandleException(System.Exception ex) {
			_dataSet.RaiseError(DataSetEventStatusEnum.ErrorsOccured, ex);
		}
		#endregion

		#region Internal Properties
		internal C1DataSet DataSetRef {
			get {
				return _dataSet;
			}
		}

		internal TableView TableViewSchema {
			get {
				return _tableView;
			}
		}

		internal C1DataTable DataTableRef {
			get {
				if (_diagTable != null) {
					return _diagTable.Table;
				} else {
					return null;
				}
			}
		}

		internal BaseRowset DiagramTableRef {
			get {
				return _diagTable;
			}
		}

		internal C1DataView ParentView {
			get {
				return _dependentView;
			}
			set {
				_dependentView = value;
			}
		}

		internal bool IsLoaded {
			get {
				return _isInitialized;
			}
		}

		internal bool HasAddedOrDeletedRows {
			// True for both the Deleted and ModifiedOriginal row states, not only when rows were
			// added or deleted.
			get {
				return _originalRowsRequested;
			}
		}

		internal String RowFilter {
			get {
				return _rowFilter;
			}
			set {
				bool callRebuild = (_rowFilter != value);
				_rowFilter = value;
				if (_isInitialized) {
					if (callRebuild) {
						// if the filter has changed, apply it.
						InternalRebuildData();
					}
				}
			}
		}

		internal DataViewRowStateEnum RowStateFilter {
			get {
				return _dataViewRowState;
			}
			set {
				bool callRebuild = _dataViewRowState != value;
				_dataViewRowState = value;
				if (_isInitialized) {
					// if the row state filter has changed, apply it.
					if (callRebuild) {
						InternalRebuildData();
					}
				}
			}
		}

		internal string Sort2 {
			get {
				return _sortClauses.ToString();
			}
			set {
				String oldSort = Sort2;
				_sortClauses.Parse(value);
				// Comparing the text form rebuilds only when the parsed sort actually changes.
				if (_isInitialized && Sort2 != oldSort) {
					// if the sort has changed, apply it.
					InternalRebuildData();
				}
			}
		}

		internal bool ReadOnlyOverride {
			get {
				return IsReadOnly;
			}
			set {
				_IsReadOnlySet = value;
			}
		}

		internal bool AllowNewOverride {
			get {
				// The getter returns the effective AllowNew value, while the setter sets only this
				// view's own flag, so setting true never overrides a read-only or locked state.
				return AllowNew;
			}
			set {
				_efAllowNew = value;
			}
		}

		internal bool AllowRemoveOverride {
			get {
				return AllowRemove;
			}
			set {
				_efAllowDelete = value;
			}
		}

		internal C1DataView ActiveChildView {
			get {
				// The dependent view comes first; the default view is used only when there is
				// none.
				if (_dependentView != null) {
					return _dependentView;
				} else {
					return _sourceView;
				}
			}
		}
		#endregion
	}
}
