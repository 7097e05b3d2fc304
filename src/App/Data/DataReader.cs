using System;
using System.Collections;
using C1.Data.SchemaObjects;

namespace App.Data
{
	/// <summary>
	/// Reads the rows of a table view and of the table views joined to it: the tree of table
	/// nodes, their fields and filters. SelectBuilder and SelectExecutor add the SQL.
	/// </summary>
	internal class DataReader
	{
		private RowsetFetcher rowsetReader;
		private DataReader parentReader;
		private FilterConditions tableFilters;
		private DataSetEventStatusEnum fetchStatus;

		internal DataReader(RowsetFetcher rowsetReader, DataReader parent, FilterConditions filter, VirtualFetchInfo virtInfo, int segmentSize, int depth)
		{
			throw new NotImplementedException();
		}

		internal virtual TableReaderNode CreateChildSet(TableView childTableView, TableReaderNode parentNode, ViewRelation viewRelation)
		{
			throw new NotImplementedException();
		}

		internal virtual bool IsSelectedField(ReaderField field)
		{
			throw new NotImplementedException();
		}

		internal virtual void GenerateSql()
		{
			throw new NotImplementedException();
		}

		internal virtual bool OpenReader()
		{
			throw new NotImplementedException();
		}

		internal virtual bool ReadRow(bool first)
		{
			throw new NotImplementedException();
		}

		internal virtual void Close()
		{
			throw new NotImplementedException();
		}

		internal virtual object GetFieldValue(ReaderField field)
		{
			throw new NotImplementedException();
		}

		internal virtual int FieldCount
		{
			get { throw new NotImplementedException(); }
		}

		internal virtual object this[int index]
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>Adds the node of a table view, joined to parentNode through relation (both null for the first node).</summary>
		internal void AddTableView(TableView tableView, TableReaderNode parentNode, ViewRelation relation)
		{
			throw new NotImplementedException();
		}

		/// <summary>Adds a node for the table and orders its fields as the rowset caches them.</summary>
		internal void RecursiveOrderFieldsToCache(SimpleTable table)
		{
			throw new NotImplementedException();
		}

		/// <summary>Prepares the reader and opens it before the first row is read.</summary>
		internal void BeginRead()
		{
			throw new NotImplementedException();
		}

		/// <summary>Reads the next row (the first when first is set) into the node fields; false at the end.</summary>
		internal bool ReadLoadData(bool first)
		{
			throw new NotImplementedException();
		}

		internal TableReaderNode GetNode(TableView tableView)
		{
			throw new NotImplementedException();
		}

		/// <summary>The field of a node of the given table view that reads the table field.</summary>
		internal ReaderField FindField(TableField field, TableView tableView)
		{
			throw new NotImplementedException();
		}

		/// <summary>The field of a node of the given table view that reads the table view field.</summary>
		internal ReaderField FindViewField(TableViewField field, TableView tableView)
		{
			throw new NotImplementedException();
		}

		/// <summary>The field of any node of this reader that reads the table view field; null when none.</summary>
		internal ReaderField GetQueryField(TableViewField field)
		{
			throw new NotImplementedException();
		}

		/// <summary>The fetcher that fills its rowset from this reader.</summary>
		internal RowsetFetcher RowsetReader
		{
			get { return rowsetReader; }
		}

		/// <summary>The reader of the parent rows when this one reads child rows; null otherwise.</summary>
		internal DataReader ParentReader
		{
			get { return parentReader; }
		}

		internal FilterConditions TableFilters
		{
			get { return tableFilters; }
		}

		/// <summary>Status of the fetch as returned by the before-fetch event.</summary>
		internal DataSetEventStatusEnum FetchStatus
		{
			get { return fetchStatus; }
			set { fetchStatus = value; }
		}

		/// <summary>The table nodes read by this reader, first node first (AliasedEntity in SelectBuilder).</summary>
		internal IList TableGenerators
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>The table nodes read by this reader.</summary>
		internal IList Nodes
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>The table nodes built by RecursiveOrderFieldsToCache.</summary>
		internal IList UpdateModeContainers
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>Number of rows to fetch; 0 for all, negative to fetch backward.</summary>
		internal int FetchLimit
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>The bookmark a virtual segment starts at; null when the fetch is not paged.</summary>
		internal VirtualFetchInfo FilterBySegmentStartBookmark
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>Number of bookmark key values the WHERE clause compares.</summary>
		internal int FilterByBookmarkNVC
		{
			get { throw new NotImplementedException(); }
		}
	}
}
