/*
 * Event argument classes that carry table, row, session and SQL state from the code that raises an
 * event to its handlers, and in several cases back again. Properties with setters, such as
 * NewValue, Status, Error, Command, Sql, Reader and List, are how handlers return results: the
 * raising methods in C1DataSetLogic build an instance, invoke the handlers, then read those
 * properties back. For example, OnBeforeGenerateSql copies Command, Sql and Status out after its
 * handlers run. Table and table-view collections over a DiagramSession are built on first access
 * and cached per instance, so repeated reads within one event return the same collection object.
 */
using System;
using System.Data;
using System.Collections;
using System.Windows.Forms;
using C1.Data.SchemaObjects;
using C1.Util;
using C1.Data.Internal;

namespace App.Data
{
	/// <include file='Doc/FieldChangeEventArgs.uex' path='docs/doc[@for="FieldChangeEventArgs"]'/>
	public class FieldChangeEventArgs : EventArgs
	{
		/// <summary>
		/// Only _newVal can change after construction, through NewValue; the table, row, field and
		/// old value stay as they were captured when the event was raised.
		/// </summary>
		private C1DataTable	_table;
		private C1DataRow	_row;
		private DataField	_field;
		private	object		_newVal;
		private object		_oldVal;

		/// <summary>
		/// Hidden from editor IntelliSense because instances are built by the raising code, not by
		/// users; the arguments are stored without checks, so any of them may be null.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public FieldChangeEventArgs(C1DataTable table, C1DataRow row, DataField field, object newVal, object oldVal)
		{
			_table = table;
			_row   = row;
			_field = field;
			_newVal = newVal;
			_oldVal = oldVal;
		}

		/// <include file='Doc/FieldChangeEventArgs.uex' path='docs/doc[@for="FieldChangeEventArgs.DataTable"]'/>
		public C1DataTable DataTable
		{
			get { return _table; }
		}

		/// <include file='Doc/FieldChangeEventArgs.uex' path='docs/doc[@for="FieldChangeEventArgs.Row"]'/>
		public C1DataRow Row
		{
			get { return _row; }
		}

		/// <include file='Doc/FieldChangeEventArgs.uex' path='docs/doc[@for="FieldChangeEventArgs.Field"]'/>
		public DataField Field
		{
			get { return _field; }
		}

		/// <include file='Doc/FieldChangeEventArgs.uex' path='docs/doc[@for="FieldChangeEventArgs.NewValue"]'/>
		public object NewValue
		{
			get { return _newVal; }
			// This is the only setter in the class, so the new value is the one thing a handler
			// can replace; OldValue keeps the captured prior value for comparison.
			set { _newVal = value; }
		}

		/// <include file='Doc/FieldChangeEventArgs.uex' path='docs/doc[@for="FieldChangeEventArgs.OldValue"]'/>
		public object OldValue
		{
			get { return _oldVal; }
		}
	}

	/// <include file='Doc/RowChangeEventArgs.uex' path='docs/doc[@for="RowChangeEventArgs"]'/>
	public class RowChangeEventArgs : EventArgs
	{
		/// <summary>
		/// The three constructors fill different subsets of these fields: only the first sets
		/// _itemArray and only the third sets _parentRow, so each of those two stays null under the
		/// other constructors.
		/// </summary>
		private C1DataTable	_table;
		private C1DataRow   _row;
		private C1DataRow	_parentRow;
		private object[]	_itemArray;
		private DataRowActionEnum _action;
		private bool _modified;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public RowChangeEventArgs(C1DataTable rowset, C1DataRow row, object[] values, DataRowActionEnum action, bool modified)
		{
			_table = rowset;
			_row   = row;
			// The array reference is kept as passed, not copied, so later writes to the caller's
			// array show through ItemArray.
			_itemArray = values;
			_action = action;
			_modified = modified;
		}

		/// <summary>
		/// Leaves _itemArray and _parentRow null, so ItemArray falls back to the row's own values
		/// and ParentRow returns null.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public RowChangeEventArgs(C1DataTable rowset, C1DataRow row, DataRowActionEnum action, bool modified)
		{
			_table = rowset;
			_row   = row;
			_action = action;
			_modified = modified;
		}

		/// <summary>
		/// Leaves _itemArray null, so ItemArray reads the row's current values on each access.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public RowChangeEventArgs(C1DataTable rowset, C1DataRow row, C1DataRow parentRow, DataRowActionEnum action, bool modified)
		{
			_table = rowset;
			_row   = row;
			_parentRow = parentRow;
			_action = action;
			_modified = modified;
		}

		/// <include file='Doc/RowChangeEventArgs.uex' path='docs/doc[@for="RowChangeEventArgs.DataTable"]'/>
		public C1DataTable DataTable
		{
			get { return _table; }
		}
		
		/// <include file='Doc/RowChangeEventArgs.uex' path='docs/doc[@for="RowChangeEventArgs.Row"]'/>
		public C1DataRow Row
		{
			get { return _row; }
		}

		/// <include file='Doc/RowChangeEventArgs.uex' path='docs/doc[@for="RowChangeEventArgs.ParentRow"]'/>
		public C1DataRow ParentRow
		{
			get { return _parentRow; }
		}

		/// <include file='Doc/RowChangeEventArgs.uex' path='docs/doc[@for="RowChangeEventArgs.ItemArray"]'/>
		public object[] ItemArray
		{
			// An explicit array from the first constructor takes priority; otherwise each read
			// returns the row's ItemArray at the time of the read, and with neither an array nor a
			// row the result is null.
			get { 
				if (_itemArray == null) {
					if (_row != null)
						return _row.ItemArray;
					return null;
				}
				else
					return _itemArray; 
			}
		}

		/// <include file='Doc/RowChangeEventArgs.uex' path='docs/doc[@for="RowChangeEventArgs.Modified"]'/>
		public bool Modified
		{
			get { return _modified; }
		}

		/// <include file='Doc/RowChangeEventArgs.uex' path='docs/doc[@for="RowChangeEventArgs.Action"]'/>
		public DataRowActionEnum Action
		{
			get { return _action; }
		}
	}

	/// <include file='Doc/FillEventArgs.uex' path='docs/doc[@for="FillEventArgs"]'/>
	public class FillEventArgs : EventArgs
	{
		/// <summary>
		/// All three fields are read-only after construction, so handlers of this event can inspect
		/// the fill but cannot redirect it through these arguments.
		/// </summary>
		private C1DataSet	_dataSet;
		private FilterConditions _filter;
		private string[] _tableViewNames;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public FillEventArgs(C1DataSet dataSet, FilterConditions filter, string[] tableViewNames)
		{
			_dataSet = dataSet;
			_filter = filter;
			_tableViewNames = tableViewNames;
		}

		/// <include file='Doc/FillEventArgs.uex' path='docs/doc[@for="FillEventArgs.DataSet"]'/>
		public C1DataSet DataSet
		{
			get { return _dataSet; }
		}
		
		/// <include file='Doc/FillEventArgs.uex' path='docs/doc[@for="FillEventArgs.Filter"]'/>
		public FilterConditions Filter
		{
			get { return _filter; }
		}

		/// <include file='Doc/FillEventArgs.uex' path='docs/doc[@for="FillEventArgs.TableViewNames"]'/>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] TableViewNames
		{
			// Returns the caller's array itself, so writing into its elements changes the array
			// the raising code holds.
			get { return _tableViewNames; }
		}
	}

	/// <include file='Doc/DataSetEventArgs.uex' path='docs/doc[@for="DataSetEventArgs"]'/>
	public class DataSetEventArgs : EventArgs
	{
		/// <summary>
		/// _tables and _tableViews are lazy caches that are used only when _dataSet is null; with a
		/// data set, its own collections are returned instead.
		/// </summary>
		private C1DataSet	_dataSet;
		private	DiagramSession _diagramSession;
		private C1DataTableCollection _tables;
		private C1DataTableCollection _tableViews;
		private DataSetEventStatusEnum _status;
		private Exception _error;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public DataSetEventArgs(C1DataSet dataSet, DataSetEventStatusEnum status, Exception error)
		{
			_dataSet = dataSet;
			_status = status;
			_error = error;
		}

		/// <summary>
		/// Dereferences diagramSession straight away, so a null session throws
		/// NullReferenceException here. OnBeforeUpdate and OnAfterUpdate both use this constructor.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public DataSetEventArgs(DiagramSession diagramSession, DataSetEventStatusEnum status, Exception error)
		{
			_diagramSession = diagramSession;
			_dataSet = _diagramSession.DataSet;
			_status = status;
			_error = error;
		}

		/// <include file='Doc/DataSetEventArgs.uex' path='docs/doc[@for="DataSetEventArgs.DataSet"]'/>
		public C1DataSet DataSet
		{
			get { return _dataSet; }
		}

		/// <include file='Doc/DataSetEventArgs.uex' path='docs/doc[@for="DataSetEventArgs.Status"]'/>
		public DataSetEventStatusEnum Status
		{
			// OnBeforeUpdate and OnAfterUpdate return this value after the handlers run, so
			// assigning it is how a handler changes the outcome of the update.
			get { return _status; }
			set { _status = value; }
		}

		/// <include file='Doc/DataSetEventArgs.uex' path='docs/doc[@for="DataSetEventArgs.Error"]'/>
		public Exception Error
		{
			get { return _error; }
			set { _error = value; }
		}
			
		/// <include file='Doc/DataSetEventArgs.uex' path='docs/doc[@for="DataSetEventArgs.Tables"]'/>
		public C1DataTableCollection Tables
		{
			// When a data set is known, its Tables are returned directly. Otherwise a collection
			// over _diagramSession is built once and cached. That session is null when the first
			// constructor was given a null data set, because only the second constructor sets it.
			get 
			{
				if (_dataSet != null)
					return _dataSet.Tables;

				if (_tables == null)
					_tables = new C1DataTableCollection(_diagramSession, false);

				return _tables;
			}
		}

		/// <include file='Doc/DataSetEventArgs.uex' path='docs/doc[@for="DataSetEventArgs.TableViews"]'/>
		public C1DataTableCollection TableViews
		{
			// Same scheme as Tables; the only difference is that true is passed to the collection
			// constructor instead of false.
			get 
			{
				if (_dataSet != null)
					return _dataSet.TableViews;

				if (_tableViews == null)
					_tableViews = new C1DataTableCollection(_diagramSession, true);

				return _tableViews;
			}
		}
	}

	/// <include file='Doc/GenerateSqlEventArgs.uex' path='docs/doc[@for="GenerateSqlEventArgs"]'/>
	public class GenerateSqlEventArgs : EventArgs
	{
		/// <summary>
		/// The four clause fields are set only by the second constructor. OnBeforeGenerateSql uses
		/// the first, so ClauseSelect, ClauseFrom, ClauseWhere and ClauseOrderBy are null before
		/// generation and filled only in OnAfterGenerateSql.
		/// </summary>
		private	TableView _diagEntity;
		private	FilterConditions _filter;
		private	object _command;
		private string _sql;
		private DataSetEventStatusEnum _status;
		private string _clauseSelect;
		private string _clauseFrom;
		private string _clauseWhere;
		private string _clauseOrderBy;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public GenerateSqlEventArgs(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, object command, string sql)
		{
			_diagEntity = diagEntity;
			_filter = filter;
			_command = command;
			_sql = sql;
			_status = status;
		}

		/// <summary>
		/// The parameter clauseFields is stored in _clauseSelect and exposed as ClauseSelect.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public GenerateSqlEventArgs(TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, object command, string sql, string clauseFields, string clauseFrom, string clauseWhere, string clauseOrderBy)
		{
			_diagEntity = diagEntity;
			_filter = filter;
			_command = command;
			_sql = sql;
			_clauseSelect = clauseFields;
			_clauseFrom = clauseFrom;
			_clauseWhere = clauseWhere;
			_clauseOrderBy = clauseOrderBy;
			_status = status;
		}

		/// <include file='Doc/GenerateSqlEventArgs.uex' path='docs/doc[@for="GenerateSqlEventArgs.TableView"]'/>
		public virtual TableView TableView
		{
			get { return _diagEntity; }
		}

		/// <include file='Doc/GenerateSqlEventArgs.uex' path='docs/doc[@for="GenerateSqlEventArgs.Filter"]'/>
		public FilterConditions Filter
		{
			get { return _filter; }
		}

		/// <include file='Doc/GenerateSqlEventArgs.uex' path='docs/doc[@for="GenerateSqlEventArgs.Command"]'/>
		public object Command
		{
			// Writable because OnBeforeGenerateSql and OnAfterGenerateSql copy Command back into
			// their ref parameter once the handlers return.
			get { return _command; }
			set { _command = value; }
		}

		/// <include file='Doc/GenerateSqlEventArgs.uex' path='docs/doc[@for="GenerateSqlEventArgs.Sql"]'/>
		public string Sql
		{
			// Copied back to the caller's ref sql in the same way as Command. The clause
			// properties below have no setters, so a handler changes the query only through Sql.
			get { return _sql; }
			set { _sql = value; }
		}

		/// <include file='Doc/GenerateSqlEventArgs.uex' path='docs/doc[@for="GenerateSqlEventArgs.ClauseSelect"]'/>
		public string ClauseSelect
		{
			get { return _clauseSelect; }
		}

		/// <include file='Doc/GenerateSqlEventArgs.uex' path='docs/doc[@for="GenerateSqlEventArgs.ClauseFrom"]'/>
		public string ClauseFrom
		{
			get { return _clauseFrom; }
		}

		/// <include file='Doc/GenerateSqlEventArgs.uex' path='docs/doc[@for="GenerateSqlEventArgs.ClauseWhere"]'/>
		public string ClauseWhere
		{
			get { return _clauseWhere; }
		}

		/// <include file='Doc/GenerateSqlEventArgs.uex' path='docs/doc[@for="GenerateSqlEventArgs.ClauseOrderBy"]'/>
		public string ClauseOrderBy
		{
			get { return _clauseOrderBy; }
		}

		/// <include file='Doc/GenerateSqlEventArgs.uex' path='docs/doc[@for="GenerateSqlEventArgs.Status"]'/>
		public DataSetEventStatusEnum Status
		{
			// Both SQL-generation raisers return this after their handlers run. Without handlers,
			// OnBeforeGenerateSql returns the incoming status but OnAfterGenerateSql returns
			// Continue.
			get { return _status; }
			set { _status = value; }
		}
	}

	/// <include file='Doc/FetchEventArgs.uex' path='docs/doc[@for="FetchEventArgs"]'/>
	public class FetchEventArgs : EventArgs
	{
		/// <summary>
		/// Command and Sql are read-only here, unlike in GenerateSqlEventArgs; at fetch time only
		/// Reader and Status can be changed by a handler.
		/// </summary>
		private DiagramSession _diagramSession;
		private	TableView _diagEntity;
		private	FilterConditions _filter;
		private	object _command;
		private string _sql;
		private IDataReader _reader;
		private DataSetEventStatusEnum _status;
		private C1DataTableCollection _tables;
		private C1DataTableCollection _tableViews;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public FetchEventArgs(DiagramSession diagramSession, TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, object command, string sql, IDataReader reader)
		{
			_diagramSession = diagramSession;
			_diagEntity = diagEntity;
			_filter = filter;
			_command = command;
			_sql = sql;
			_reader = reader;
			_status = status;
		}

		/// <include file='Doc/FetchEventArgs.uex' path='docs/doc[@for="FetchEventArgs.TableView"]'/>
		public TableView TableView
		{
			get { return _diagEntity; }
		}

		/// <include file='Doc/FetchEventArgs.uex' path='docs/doc[@for="FetchEventArgs.Filter"]'/>
		public FilterConditions Filter
		{
			get { return _filter; }
		}

		/// <include file='Doc/FetchEventArgs.uex' path='docs/doc[@for="FetchEventArgs.Command"]'/>
		public object Command
		{
			get { return _command; }
		}

		/// <include file='Doc/FetchEventArgs.uex' path='docs/doc[@for="FetchEventArgs.Sql"]'/>
		public string Sql
		{
			get { return _sql; }
		}

		/// <include file='Doc/FetchEventArgs.uex' path='docs/doc[@for="FetchEventArgs.Reader"]'/>
		public IDataReader Reader
		{
			// OnBeforeFetch copies Reader back into its ref parameter, so a handler can supply its
			// own reader. OnAfterFetch never reads it back, so a reader set there has no effect
			// through that method.
			get { return _reader; }
			set { _reader = value; }
		}

		/// <include file='Doc/FetchEventArgs.uex' path='docs/doc[@for="FetchEventArgs.Status"]'/>
		public DataSetEventStatusEnum Status
		{
			get { return _status; }
			set { _status = value; }
		}

		/// <include file='Doc/FetchEventArgs.uex' path='docs/doc[@for="FetchEventArgs.Tables"]'/>
		public C1DataTableCollection Tables
		{
			get 
			{
				// Built from the session on first read and cached, so a handler that reads Tables
				// twice gets the same collection.
				if (_tables == null)
					_tables = new C1DataTableCollection(_diagramSession, false);

				return _tables;
			}
		}

		/// <include file='Doc/FetchEventArgs.uex' path='docs/doc[@for="FetchEventArgs.TableViews"]'/>
		public C1DataTableCollection TableViews
		{
			get 
			{
				if (_tableViews == null)
					_tableViews = new C1DataTableCollection(_diagramSession, true);

				return _tableViews;
			}
		}
	}

	/// <include file='Doc/RowUpdateEventArgs.uex' path='docs/doc[@for="RowUpdateEventArgs"]'/>
	public class RowUpdateEventArgs : EventArgs
	{
		/// <summary>
		/// The four command fields are all settable, unlike FetchEventArgs, so a row-update handler
		/// can swap the insert, delete, update or select command object.
		/// </summary>
		private DiagramSession _diagramSession;
		private	C1DataRow _row;
		private RowEventStatusEnum _status;
		private Exception _error;
		private	SqlResultStatusEnum _sqlStatus;
		private	object _insertCommand;
		private	object _deleteCommand;
		private object _updateCommand;
		private object _selectCommand;
		private C1DataTableCollection _tables;
		private C1DataTableCollection _tableViews;

		/// <summary>
		/// Stores every argument as given, with no null checks; the table collections are left null
		/// until first requested.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public RowUpdateEventArgs(DiagramSession diagramSession, C1DataRow row, RowEventStatusEnum status, Exception error, SqlResultStatusEnum sqlStatus,
			object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			_diagramSession = diagramSession;
			_row = row;
			_status = status;
			_error = error;
			_sqlStatus = sqlStatus;
			_insertCommand = insertCommand;
			_deleteCommand = deleteCommand;
			_updateCommand	= updateCommand;
			_selectCommand = selectCommand;
		}

		/// <include file='Doc/RowUpdateEventArgs.uex' path='docs/doc[@for="RowUpdateEventArgs.Tables"]'/>
		public C1DataTableCollection Tables
		{
			get 
			{
				// Built lazily from _diagramSession with false, like the other event arguments in
				// this file, and kept for later reads.
				if (_tables == null)
					_tables = new C1DataTableCollection(_diagramSession, false);

				return _tables;
			}
		}

		/// <include file='Doc/RowUpdateEventArgs.uex' path='docs/doc[@for="RowUpdateEventArgs.TableViews"]'/>
		public C1DataTableCollection TableViews
		{
			get 
			{
				// Built lazily from _diagramSession with true, and kept for later reads.
				if (_tableViews == null)
					_tableViews = new C1DataTableCollection(_diagramSession, true);

				return _tableViews;
			}
		}

		/// <include file='Doc/RowUpdateEventArgs.uex' path='docs/doc[@for="RowUpdateEventArgs.Row"]'/>
		public C1DataRow Row
		{
			get { return _row; }
		}

		/// <include file='Doc/RowUpdateEventArgs.uex' path='docs/doc[@for="RowUpdateEventArgs.Status"]'/>
		public RowEventStatusEnum Status
		{
			get { return _status; }
			set { _status = value; }
		}

		/// <include file='Doc/RowUpdateEventArgs.uex' path='docs/doc[@for="RowUpdateEventArgs.Error"]'/>
		public Exception Error
		{
			get { return _error; }
			set { _error = value; }
		}

		/// <include file='Doc/RowUpdateEventArgs.uex' path='docs/doc[@for="RowUpdateEventArgs.SqlStatus"]'/>
		public SqlResultStatusEnum SqlStatus
		{
			get { return _sqlStatus; }
			set { _sqlStatus = value; }
		}

		/// <include file='Doc/RowUpdateEventArgs.uex' path='docs/doc[@for="RowUpdateEventArgs.InsertCommand"]'/>
		public object InsertCommand
		{
			get { return _insertCommand; }
			set { _insertCommand = value; }
		}

		/// <include file='Doc/RowUpdateEventArgs.uex' path='docs/doc[@for="RowUpdateEventArgs.DeleteCommand"]'/>
		public object DeleteCommand
		{
			get { return _deleteCommand; }
			set { _deleteCommand = value; }
		}

		/// <include file='Doc/RowUpdateEventArgs.uex' path='docs/doc[@for="RowUpdateEventArgs.UpdateCommand"]'/>
		public object UpdateCommand
		{
			get { return _updateCommand; }
			set { _updateCommand = value; }
		}

		/// <include file='Doc/RowUpdateEventArgs.uex' path='docs/doc[@for="RowUpdateEventArgs.SelectCommand"]'/>
		public object SelectCommand
		{
			get { return _selectCommand; }
			set { _selectCommand = value; }
		}
	}

	/// <include file='Doc/PositionChangeEventArgs.uex' path='docs/doc[@for="PositionChangeEventArgs"]'/>
	public class PositionChangeEventArgs : EventArgs
	{
		/// <summary>
		/// _newRowNo is a snapshot of the currency manager's position taken in the constructor, not
		/// a live value.
		/// </summary>
		private int _oldRowNo;
		private int _newRowNo;
		private string _dataMember;
		private CurrencyManager _currencyManager;

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public PositionChangeEventArgs(int oldRowNo, CurrencyManager currencyManager, string dataMember)
		{
			_oldRowNo = oldRowNo;
			_currencyManager = currencyManager;
			// Reads Position at construction, so a null currencyManager throws here, and later
			// moves of the manager do not change NewPosition or Row.
			_newRowNo = currencyManager.Position;
			_dataMember = dataMember;
		}

		/// <include file='Doc/PositionChangeEventArgs.uex' path='docs/doc[@for="PositionChangeEventArgs.OldPosition"]'/>
		public int OldPosition
		{
			get { return _oldRowNo; }
		}

		/// <include file='Doc/PositionChangeEventArgs.uex' path='docs/doc[@for="PositionChangeEventArgs.NewPosition"]'/>
		public int NewPosition
		{
			get { return _newRowNo; }
		}

		/// <include file='Doc/PositionChangeEventArgs.uex' path='docs/doc[@for="PositionChangeEventArgs.DataMember"]'/>
		public string DataMember
		{
			get { return _dataMember; }
		}

		/// <include file='Doc/PositionChangeEventArgs.uex' path='docs/doc[@for="PositionChangeEventArgs.CurrencyManager"]'/>
		public CurrencyManager CurrencyManager
		{
			get { return _currencyManager; }
		}

		/// <include file='Doc/PositionChangeEventArgs.uex' path='docs/doc[@for="PositionChangeEventArgs.Row"]'/>
		public C1DataRow Row
		{
			get 
			{   
				// Each failure returns null rather than throwing. Position -1, common on an empty
				// list, fails the range check, and so does position 5 in a list of 5 items. An
				// item that is not a RowProxy also yields null; otherwise the proxy's UserRow2 is
				// returned.
				if (_currencyManager == null)
					return null;
				IList list = _currencyManager.List;
				if (list == null || _newRowNo < 0 || (_newRowNo >= list.Count))
					return null;
				RowProxy rv = list[_newRowNo] as RowProxy;
				if (rv == null)
					return null;
				return rv.UserRow2;
			}
		}
	}

	/// <include file='Doc/ErrorEventArgs.uex' path='docs/doc[@for="ErrorEventArgs"]'/>
	public class ErrorEventArgs : EventArgs
	{
		/// <summary>
		/// Defaults to true, so a handler must clear ShowMessage explicitly to stop the message
		/// from being shown.
		/// </summary>
		private bool _showMessage = true;
		private Exception _exception;
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public ErrorEventArgs(Exception error)
		{
			_exception = error;
		}

		/// <include file='Doc/ErrorEventArgs.uex' path='docs/doc[@for="ErrorEventArgs.ShowMessage"]'/>
		public bool ShowMessage
		{
			get { return _showMessage; }
			set { _showMessage = value; }
		}

		/// <include file='Doc/ErrorEventArgs.uex' path='docs/doc[@for="ErrorEventArgs.Error"]'/>
		public Exception Error
		{
			get { return _exception; }
		}
	}

	/// <include file='Doc/GetListEventArgs.uex' path='docs/doc[@for="GetListEventArgs"]'/>
	public class GetListEventArgs : EventArgs
	{
		/// <summary>
		/// OnGetChildRows reads List back after its handlers run, so replacing it works there.
		/// OnGetParentRow checks its own local list instead, so a parent-row handler must add to
		/// the passed list, not assign a new one. The first item must be a C1DataRow, or
		/// C1DataException is thrown.
		/// </summary>
		private	ArrayList _list;
		private	C1DataRow _row;
		private string _relName;
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public GetListEventArgs(ArrayList list, C1DataRow row, string relName)
		{
			_list = list;
			_row = row;
			_relName = relName;
		}

		/// <include file='Doc/GetListEventArgs.uex' path='docs/doc[@for="GetListEventArgs.List"]'/>
		public ArrayList List
		{
			get { return _list; }
			set { _list = value; }
		}

		/// <include file='Doc/GetListEventArgs.uex' path='docs/doc[@for="GetListEventArgs.Row"]'/>
		public C1DataRow Row
		{
			get { return _row; }
		}

		/// <include file='Doc/GetListEventArgs.uex' path='docs/doc[@for="GetListEventArgs.RelationName"]'/>
		public string RelationName
		{
			get { return _relName; }
		}
	}
}
