/*
 * Presents a rowset's row proxies as a bindable list: column descriptors come from the rowset's
 * columns, permissions and errors go through the rowset and its data set, and FireListChanged
 * spreads each change to list subscribers, linked rowsets, row links, bindings and table sources.
 * FindSortedIndex searches the rows by key fields, using a sorted copy that is cached until the
 * keys or the rowset timestamp change. DependencyTracker keeps a per-row validation state in an
 * extra long column of its rowset. It compares that state with the newest timestamp of the rowsets
 * it depends on, and runs the registered calculations to bring a stale row up to date.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace App.Data{	// List binding helper datatype. In the original design a "DataGrid" requests IList
												// for a rowset and expects the rowset to have ITypedList and IBindingList  
												// so that the data grid gets notifications of changes. This class
												// provides a clean separation so the data can be usable w/o the list
												// interfaces

internal class BindingRowList : ITypedList, IBindingList 
{
	/// <summary>
	/// Supplies columns, permissions, session, linked rowsets and event sinks for every list
	/// operation.
	/// </summary>
	private BaseRowset sourceRowset;
	
	internal BindingRowList(BaseRowset rowset)
	{
		sourceRowset = rowset;
	}
	
	#region private members
	
	/// <summary>
	/// Row proxies in list order; positions here are the indices passed in list change events.
	/// </summary>
	private ArrayList items = new ArrayList();
	private ArrayList tableSources;
	/// <summary>
	/// Cache for FindSortedIndex: a copy of items sorted by sortKeys, reused while sortTimestamp
	/// equals the rowset's Timestamp.
	/// </summary>
	private ArrayList sortedItems;
	private BaseField[] sortKeys;
	private Int64 sortTimestamp;
	

	// ITypedList
	public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
	{
		// Column i of the rowset becomes descriptor i, so descriptor order follows column order.
		FieldPropertyDescriptor2[] PD = new FieldPropertyDescriptor2[sourceRowset.Columns.Count];
		
		for (int i = 0; i < sourceRowset.Columns.Count; i++)
		{
			PD[i] = new FieldPropertyDescriptor2(sourceRowset.Columns[i]);
		}
		
		return new PropertyDescriptorCollection(PD);
	}
	
	public string GetListName(PropertyDescriptor[] listAccessors)
	{
		return sourceRowset.RowsetName;
	}
	
	// IList

	public bool IsFixedSize{get{return false;}}
	public bool IsReadOnly{get{return sourceRowset.IsReadOnly;}}

	public object this[int index]{
		get{
			return items[index];
		}
		set{
			items[index] = value;
		}
	}
	
	public int Add(object value) 
	{
		return items.Add (value);
	}

	public void Clear() 
	{
		foreach(RowProxy r in this)
		{
			// Each proxy is locked before it is dropped; FireListChanged ignores ItemChanged for
			// locked rows, so detached proxies raise no item events.
			r.LockRow(true);
		}

		items.Clear();
	}

	public bool Contains(object value)
	{
		return items.Contains(value);
	}

	public int IndexOf(object value)
	{
		return items.IndexOf (value);
	}

	public void Insert(int index, Object value)
	{
		items.Insert (index, value);
	}

	public void Remove(Object value)
	{
		// Goes through RemoveAt, so AllowDelete and error reporting apply; a value not in the list
		// is ignored.
		int index = IndexOf(value);
		if(index >= 0)
		{
			RemoveAt(index);
		}
	}
	
	// internal api
	
	internal void AddTableSource(BaseDataTableSource Table)
	{
		if(tableSources == null)
		{
			tableSources = new ArrayList();
		}
		
		// Registering the same source twice keeps a single entry, so it is notified once per
		// change.
		if(tableSources.IndexOf(Table) == -1)
		{
			tableSources.Add(Table);
		}
	}
	
	internal void RemoveTableSource(BaseDataTableSource Table)
	{
		if(tableSources != null)
		{
			if(tableSources.Contains(Table))
			{
				tableSources.Remove(Table);
			}
		}
	}

	internal void FireListChanged(DependencyState scope, ListChangedType listChange, int indexChanged)
	{
		// While the session blocks notifications nothing happens here, not even the Reset clearing
		// of the editing rows view.
		if(sourceRowset.CurrentSession.NotificationsBlocked)
		{
			return;
		}
		
		RowProxy r = null;
		
		// An ItemChanged past the end is dropped; a real index loads the proxy so a locked row is
		// skipped; -1 means the whole list and leaves r null.
		if(listChange == ListChangedType.ItemChanged)		// subscribers can't access locked rows.
		{
			if(indexChanged >= items.Count)
			{
				return;
			}
			if(indexChanged >= 0)
			{	
				r = (RowProxy) items[indexChanged];
				if(r.IsLocked)
				{
					return;
				}
			}
		}
		
		if(listChange == ListChangedType.Reset)	// clear changed rows
		{
			sourceRowset.EditingRowsView.Clear();
		}

		// LocalRow scope skips direct ListChanged subscribers, but the later steps still run.
		if(listChanged != null && scope != DependencyState.LocalRow)
		{
			ListChangedType fireLC = listChange;
			// An ItemChanged with no specific row (-1) reaches subscribers as Reset.
			if(fireLC == ListChangedType.ItemChanged && indexChanged == -1)
			{
				fireLC = ListChangedType.Reset;
			}
					
			
			ListChangedEventArgs lce = new ListChangedEventArgs(fireLC, indexChanged);
			
			try{
			
			if(sourceRowset.ShouldRaise(lce))
				listChanged (this, lce);       
			
			} finally{
				// In finally, so the pending edit is ended even when ShouldRaise vetoes the event
				// or a handler throws.
				sourceRowset.EndPendingEdit();
			}
		}
	
		if(scope != DependencyState.None)	
		{
			// Each linked rowset receives ItemChanged -1 with the same scope, which its own
			// subscribers see as Reset.
			foreach(BaseRowset related in sourceRowset.RowsetLinkList)
			{
				related.Rows.FireListChanged(scope, ListChangedType.ItemChanged, -1);
			}
		}
		
		// Only a specific, unlocked row reaches here with r loaded above; its own links are told
		// about the change.
		if ( listChange == ListChangedType.ItemChanged && indexChanged != -1 && r.AddNewLinks != null )
		{
			r.AddNewLinks.NotifyAll( listChange );
		}

		{
			if(sourceRowset.EventSinkList != null)	// notify Bindings
			{
				// A snapshot lets sinks unsubscribe during callbacks; the Contains check skips
				// sinks removed by an earlier one.
				object[] array = sourceRowset.EventSinkList.ToArray();
				foreach(EventSink cmei in array)
				{
					if ( sourceRowset.EventSinkList.Contains( cmei ) )
					{
						// Sinks sharing identical rows get the exact change. Others get only
						// list-wide events: ItemChanged -1 stays ItemChanged, any other type
						// becomes Reset, and a per-row ItemChanged is dropped. For example,
						// ItemDeleted at 3 becomes Reset with null.
						if ( cmei.HasIdenticalRows )
							cmei.FireChangeNotification( listChange, indexChanged );
						else if ( listChange != ListChangedType.ItemChanged || indexChanged == -1 )
							cmei.FireChangeNotification( listChange == ListChangedType.ItemChanged ? ListChangedType.ItemChanged : ListChangedType.Reset, null );
					}
				}
			}
			if(tableSources != null)	// notify Data Sources
			{
				object[] array = tableSources.ToArray();
				foreach(BaseDataTableSource BTS in array)
				{
					BTS.NotifyListChanged (listChange, indexChanged);
				}
			}
		}
	}
	
	internal void RemoveItemAt(int index)
	{
		// Removes the row with no permission check and no events. The proxy leaves the changed
		// rows, is locked for local-only work and is taken out of items; then the session is
		// synced. When there is an action context, an ItemDeleted change is queued on it.
		RowProxy r = (RowProxy) items[index];
		var transaction = sourceRowset.CurrentSession.GetActionContext(); // only transactional event
		
		r.RemoveFromChangedRows();
		r.LockRow(false);	// change behavior to only local operation
		items.RemoveAt(index);

		sourceRowset.SyncSession();
		
		if(transaction != null)
		{
			transaction.CurrentQueue.AddChange(new RowChange(sourceRowset, r, DependencyState.OnlyLocal, ListChangedType.ItemDeleted, null, null, null, null)); 
		}
	}

	// used to handle unique index rowsets and joining over indexes
	// when identity field is specified, returns the position it would have been inserted
	// in case of failure the returned position is 
	//		System.Collections.ArrayList.BinarySearch convention for "not in list"

	internal int FindSortedIndex (object[] vals, BaseField[] KeyFields, bool allowDuplicates)	// vals and KeyFields have the same length
	{	
		// The result is ArrayList.BinarySearch's: an index, or the bitwise complement of the
		// insertion point. For example, -3 means insert at 2. When the sorted copy is used, the
		// index refers to sortedItems, not items.
		RowKeyComparer comparable = new RowKeyComparer(this, KeyFields);		// rows are comparable indirectly through values
		
		// With duplicates allowed and no rows changed, items must already be in key order, so they
		// are searched in place.
		if(allowDuplicates && !sourceRowset.RowsChangedFlag)
		{
			return items.BinarySearch(vals, comparable);
		}
		
		// have to create a copy of a collection sorted by KeyFields.
		// We use the copy because Add inserts at a particular location and never moves it again

		bool sortRowsetCopy = sortedItems == null || sortKeys == null || sortKeys.Length != KeyFields.Length || sortTimestamp != sourceRowset.Timestamp;
		
		// Keys are compared by reference. Cached [A,B] against requested [A,C] differs at i=1, so
		// the copy is rebuilt.
		for(int i = 0; !sortRowsetCopy && i < KeyFields.Length; i++)
		{
			if(sortKeys[i] != KeyFields[i])
			{
				sortRowsetCopy = true;
			}
		}
		
		if(sortRowsetCopy)
		{
			sortedItems = new ArrayList(items);
			sortedItems.Sort(comparable);
			sortKeys = new BaseField[KeyFields.Length];
			Array.Copy(KeyFields, sortKeys, KeyFields.Length);
		}

		// Recorded after any rebuild, so the copy stays valid until the rowset timestamp moves.
		sortTimestamp = sourceRowset.Timestamp;
		return sortedItems.BinarySearch(vals, new RowKeyComparer(this, KeyFields));
	}

	internal void ResetSortIndex()
	{
		// Forces the next FindSortedIndex that uses the copy to rebuild it.
		sortedItems = null;
		sortTimestamp = 0;
	}
	
	public void CopyTo(Array array, int index)
	{
		IEnumerator enumerator = GetEnumerator();
		while (enumerator.MoveNext())
		{
			// Writes in enumeration order from index onward; SetValue throws if array runs out of
			// room.
			array.SetValue(enumerator.Current, index++);
		}
	}
	
	public IEnumerator GetEnumerator()
	{
		return new RowEnumerator(this);
	}		

	public int Count
	{
		get
		{
			return items.Count;
		}
	}
	
	public bool IsSynchronized
	{
		get
		{
			return false;
		}
	}

	public object SyncRoot
	{
		get
		{	// This is CollectionBase's way of returning itself for synchronizing w/itself
			return this;
		}
	}

	
	public void AddIndex(PropertyDescriptor property)
	{
		// we only do ascending order
	}

	public object AddNew()
	{
		try{
		// A disabled add is passed to ReportError as an exception; with a data set present, the
		// error is raised there and null is returned.
		if(!sourceRowset.AllowAddNew)
		{
			throw new DisabledOperationException(sourceRowset.Table, OperationEnum.AddNew);
		}

		return sourceRowset.CreateRecordEditor();
		
		}catch(Exception x){
			ReportError(x);
			return null;	// ReportError has thrown exception already
		}
	}
	
	public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
	{
		// Sorting and searching are unsupported, matching SupportsSorting and SupportsSearching
		// returning false.
		System.Exception x = new System.NotSupportedException();
		ReportError(x);
	}
	
	public int Find(PropertyDescriptor property, object key)
	{
		System.Exception x = new System.NotSupportedException();
		ReportError(x);
		return -1;
	}
	
	public void RemoveIndex(PropertyDescriptor property)
	{
		// we only do ascending order
	}

	public void RemoveSort()
	{
		System.Exception x = new System.NotSupportedException();
		ReportError(x);
	}

	public void RemoveAt(int index)
	{
		try{
		if(!sourceRowset.AllowDelete)
		{
			throw new DisabledOperationException(sourceRowset.Table, OperationEnum.Delete);
		}

		RowProxy r = (RowProxy)this[index];
		// The proxy performs the delete itself; only the permission check and error routing happen
		// here.
		r.ApplyDelete();

		}catch(Exception x){	// ApplyDelete, CreateRecordEditor are invoked from the user in this case so they have to deal with exceptions
			ReportError(x);
		}
	}
	
	public bool AllowEdit
	{
		get
		{
			return !sourceRowset.IsReadOnly;
		}
	}

	public bool AllowNew
	{
		get
		{
			return sourceRowset.AllowAddNew;
		}
	}

	public bool AllowRemove
	{
		get
		{
			return sourceRowset.AllowDelete;
		}
	}

	public bool IsSorted
	{
		get
		{
			return false;
		}
	}

	public ListSortDirection SortDirection
	{
		get
		{
			return ListSortDirection.Ascending;
		}
	}
		
	public PropertyDescriptor SortProperty
	{
		get
		{
			return null;
		}
	}
	
	public bool SupportsChangeNotification
	{
		get
		{
			return true;
		}
	}

	public bool SupportsSearching
	{
		get
		{
			return false;
		}
	}

	public bool SupportsSorting
	{
		get
		{
			return false;
		}
	}
		
	private ListChangedEventHandler listChanged;

	public event ListChangedEventHandler ListChanged {
		// Synchronized accessors lock this instance, the same object SyncRoot returns.
		[MethodImpl(MethodImplOptions.Synchronized)]
		add {
			listChanged += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove {
			listChanged -= value;
		}
	}

	private void ReportError(Exception x)
	{
		// Without a data set the exception is thrown to the caller. Otherwise it is raised as a
		// data set error and the method returns normally, so callers supply a fallback result
		// (AddNew null, Find -1).
		C1DataSet DataSet = sourceRowset.Table.DataSet;
		
		if(DataSet == null)
		{
			throw x;
		}
		
		DataSet.RaiseError(DataSetEventStatusEnum.ErrorsOccured,  x);	
	}
	
	#endregion
	
	internal BaseRowset Rowset{	get{ return sourceRowset; }	}
	internal System.Collections.IList Items{	get{ return items; }	}
}	// BindingRowList


internal class DependencyTracker{

	internal DependencyTracker (BaseRowset dependentRowset)
	{
		this.dependentRowset = dependentRowset;
		// Reserves a long column in the dependent rowset to hold each row's state or
		// last-validated timestamp.
		rowsetColumnIndex = dependentRowset.AddRefColumn(BaseRowset.LongType);
	}
	
	internal void AddDependentRowset(BaseRowset drs)
	{
		if(dependentRowsets.IndexOf(drs) < 0)
		{
			dependentRowsets.Add(drs);
			if( drs != dependentRowset)
			{
				// Only other rowsets are told about the dependent rowset; its own entry needs no
				// registration.
				drs.RegisterRowset (dependentRowset);	// allow the parent rowset to refer to the child rowset and update his relational chains
			}
		}
	}

	internal void AddValidator(IRowCalculation remoteLink)
	{
		if(validators.IndexOf(remoteLink) < 0)
		{
			validators.Add(remoteLink);
		}
	}

	internal ValidationState GetRowState(int rowPosition)
	{
		// The stored value is either one of three states or a timestamp. A timestamp older than
		// the newest dependency marks the row stale: stored 40 against a maximum of 42 gives
		// WaitingUpdate, and stored 42 gives ValidValue.
		ValidationState status = (ValidationState) dependentRowset.GetLongValue(rowPosition, rowsetColumnIndex);
		switch(status)
		{
			case ValidationState.Initializing:
			case ValidationState.WaitingUpdate:
			case ValidationState.ValidValue:
				return status;
		}
		if(GetMaxTimestamp() > (long)status)
		{
			return ValidationState.WaitingUpdate;
		}
		return ValidationState.ValidValue;
	}

	internal void MarkRowPending(int rowPosition)
	{
		RowProxy r = (RowProxy)dependentRowset.Rows[rowPosition];

		StorageRow drc = r.StorageRow;

		// Writing the state column touches the row. Rows without unaccepted changes are accepted
		// again afterwards, and a row that had a proposed version is reopened with BeginEdit.
		bool wasNew = r.HasUnacceptedChanges;
		bool beingEdited = r.StorageRow.HasVersion(System.Data.DataRowVersion.Proposed);
		
		drc[rowsetColumnIndex] = ValidationState.WaitingUpdate;
		if(!wasNew)
		{
			drc.AcceptChanges();
			if(beingEdited)
			{
				drc.BeginEdit();
			}
		}

	}

	internal bool ValidateRow(int rowPosition)
	{
		ValidationState status = GetRowState(rowPosition);
		
		switch(status)
		{
			case ValidationState.ValidValue:
				return true;
			case ValidationState.Initializing:
				// Initializing means this row is already being validated further up the call
				// stack.
				throw new ExpressionException(MessageStrings.CircularCalculationDependencies);
		}
		
		RowProxy r = (RowProxy)dependentRowset.Rows[rowPosition];
		StorageRow drc = r.StorageRow;
		bool wasNew = r.HasUnacceptedChanges;
		bool beingEdited = r.StorageRow.HasVersion(System.Data.DataRowVersion.Proposed);
		
		// Marks the row as in progress so a re-entrant call for the same row detects the cycle.
		drc[rowsetColumnIndex] = ValidationState.Initializing;	// -This fixes a bug related to propagate-changes in Chain fails because 
									// -the field is not initialized and the chain thinks there was a modification.
		if(!isEnabled)
		{
			// When disabled, the row is stamped current first, so re-entrant calls see it as valid
			// instead of failing as circular.
			drc[rowsetColumnIndex] = GetMaxTimestamp();
		}
		bool needsUpdate = false;
		
		// Calculations run in order until one returns true. With three of them and the second
		// returning true, the third is not run.
		for(int i = 0; !needsUpdate && i < validators.Count; needsUpdate = ((IRowCalculation)validators[i]).CalculateRow(rowPosition), i++);
		
		// The row stays valid until some dependency's timestamp passes this value.
		drc[rowsetColumnIndex] = GetMaxTimestamp();
		if(!wasNew)
		{
			drc.AcceptChanges();
			if(beingEdited)
			{
				drc.BeginEdit();
			}
		}
		return needsUpdate;
	}

	private Int64 GetMaxTimestamp()
	{
		// Returns 0 when there are no dependent rowsets.
		Int64 cmid = 0;
		foreach(BaseRowset r in dependentRowsets)
		{
			if(r.Timestamp > cmid)
				cmid = r.Timestamp;
		}
		return cmid;

	}

	internal BaseRowset DependentRowset{	get{ return dependentRowset; }	}
	internal System.Collections.ArrayList DependentRowsets{	get{ return dependentRowsets; }	}
	internal bool Enabled{	
		get{ return isEnabled; }
		set{ isEnabled = value; }
	}
	internal int ColumnIndex{	get{ return rowsetColumnIndex; }	}

	protected BaseRowset dependentRowset;
	protected int rowsetColumnIndex;
	protected bool isEnabled = true;
	protected System.Collections.ArrayList dependentRowsets = new System.Collections.ArrayList();
	protected System.Collections.ArrayList validators = new System.Collections.ArrayList();

}
}
