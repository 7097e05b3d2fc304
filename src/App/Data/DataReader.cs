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
		private VirtualFetchInfo segmentStart;
		private int fetchLimit;
		private int bookmarkValueCount;
		// The table view nodes, first node first, and the table nodes ordered for the storage.
		private ArrayList nodes = new ArrayList();
		private ArrayList tableNodes = new ArrayList();

		/// <summary>
		/// segmentSize is the number of rows to fetch (0 for all, negative backward) and depth the
		/// number of bookmark key values of virtInfo the WHERE clause compares.
		/// </summary>
		internal DataReader(RowsetFetcher rowsetReader, DataReader parent, FilterConditions filter, VirtualFetchInfo virtInfo, int segmentSize, int depth)
		{
			this.rowsetReader = rowsetReader;
			parentReader = parent;
			// A missing filter set reads as an empty one, so the generators can always enumerate it.
			tableFilters = filter == null ? new FilterConditions() : filter;
			segmentStart = virtInfo;
			fetchLimit = segmentSize;
			bookmarkValueCount = depth;
		}

		internal virtual TableReaderNode CreateChildSet(TableView childTableView, TableReaderNode parentNode, ViewRelation viewRelation)
		{
			return new TableReaderNode(this, childTableView, parentNode, viewRelation);
		}

		/// <summary>The base reader selects no field; SelectBuilder tells which fields its SELECT reads.</summary>
		internal virtual bool IsSelectedField(ReaderField field)
		{
			return false;
		}

		internal virtual void GenerateSql()
		{
		}

		/// <summary>Runs the query and reads the first row; false when there is none. The base reader has no rows.</summary>
		internal virtual bool OpenReader()
		{
			return false;
		}

		internal virtual bool ReadRow(bool first)
		{
			return false;
		}

		internal virtual void Close()
		{
		}

		internal virtual object GetFieldValue(ReaderField field)
		{
			return Convert.DBNull;
		}

		internal virtual int FieldCount
		{
			get { return 0; }
		}

		internal virtual object this[int index]
		{
			get { throw new IndexOutOfRangeException(); }
		}

		/// <summary>Adds the node of a table view, joined to parentNode through relation (both null for the first node).</summary>
		internal void AddTableView(TableView tableView, TableReaderNode parentNode, ViewRelation relation)
		{
			nodes.Add(CreateChildSet(tableView, parentNode, relation));
		}

		/// <summary>Adds a node for the table and orders its fields as the rowset caches them.</summary>
		internal void RecursiveOrderFieldsToCache(SimpleTable table)
		{
			// The node takes the fields in the order of the table's field collection, which is the
			// order of the storage columns.
			tableNodes.Add(new TableReaderNode(this, table));
		}

		/// <summary>Prepares the reader (its SQL text and command) before it is opened and the first row is read.</summary>
		internal void BeginRead()
		{
			GenerateSql();
		}

		/// <summary>Reads the next row (the first when first is set) into the node fields; false at the end.</summary>
		internal bool ReadLoadData(bool first)
		{
			// The node fields read their values from the current row of the reader.
			return ReadRow(first);
		}

		/// <summary>The node of the table view, looked for in this reader and then in the parent readers; null when none.</summary>
		internal TableReaderNode GetNode(TableView tableView)
		{
			foreach (TableReaderNode node in nodes)
			{
				if (node.DiagEntity == tableView)
				{
					return node;
				}
			}
			return parentReader == null ? null : parentReader.GetNode(tableView);
		}

		/// <summary>The field of a node of the given table view that reads the table field.</summary>
		internal ReaderField FindField(TableField field, TableView tableView)
		{
			TableReaderNode node = GetNode(tableView);
			if (node == null)
			{
				return null;
			}
			foreach (ReaderField readerField in node.Fields)
			{
				if (readerField.EntityField == field)
				{
					return readerField;
				}
			}
			return null;
		}

		/// <summary>The field of a node of the given table view that reads the table view field.</summary>
		internal ReaderField FindViewField(TableViewField field, TableView tableView)
		{
			TableField tableField = field.TableField;
			if (field.TableView != tableView)
			{
				// A field of a composite table view reads the field of the inner table view that its
				// composite table field stands for.
				CompositeTableField compositeField = tableField as CompositeTableField;
				if (compositeField == null || compositeField.TableViewField == null || compositeField.TableViewField.TableView != tableView)
				{
					return null;
				}
				tableField = compositeField.TableViewField.TableField;
			}
			return tableField == null ? null : FindField(tableField, tableView);
		}

		/// <summary>The field of any node of this reader that reads the table view field; null when none.</summary>
		internal ReaderField GetQueryField(TableViewField field)
		{
			foreach (TableReaderNode node in nodes)
			{
				ReaderField readerField = FindViewField(field, node.DiagEntity);
				if (readerField != null)
				{
					return readerField;
				}
			}
			return null;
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
			get { return nodes; }
		}

		/// <summary>The table nodes read by this reader.</summary>
		internal IList Nodes
		{
			get { return nodes; }
		}

		/// <summary>The table nodes built by RecursiveOrderFieldsToCache.</summary>
		internal IList UpdateModeContainers
		{
			get { return tableNodes; }
		}

		/// <summary>Number of rows to fetch; 0 for all, negative to fetch backward.</summary>
		internal int FetchLimit
		{
			get { return fetchLimit; }
		}

		/// <summary>The bookmark a virtual segment starts at; null when the fetch is not paged.</summary>
		internal VirtualFetchInfo FilterBySegmentStartBookmark
		{
			get { return segmentStart; }
		}

		/// <summary>Number of bookmark key values the WHERE clause compares.</summary>
		internal int FilterByBookmarkNVC
		{
			get { return bookmarkValueCount; }
		}
	}
}
