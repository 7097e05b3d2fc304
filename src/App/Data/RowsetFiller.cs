/*
 * Loads and reorders the rows of a diagram session's rowsets in one batch, between BeginFill and
 * EndFill. The constructor forces the rowset session to write notifications and resets every
 * rowset timestamp. BeginFill clears and rebuilds the simple rowsets and, when asked to delete
 * data, also clears the stored ones. SetRows then adds rows to a table view from source rows.
 * After a clean start, EndFill fills every static view that SetRows did not touch, using GetRows,
 * and then restores the notification flag. GetRows walks the link chain of a composite view with a
 * tree of RelationCursor objects, one per link.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;

namespace App.Data
{
	/// <summary>
	/// Provides functionality for retrieving and updating data in batches.
	/// </summary>
	internal class RowsetFiller
	{
		private C1.Data.Internal.DiagramSession		_diagSession	 = null;
		private C1.Data.Internal.RowsetSession		_rowsSession	 = null;
		private	C1.Data.SchemaObjects.Diagram				_diagram		 = null;
		/// <summary>
		/// Notification flag as found when the filler was built; EndFill turns the flag back off
		/// only when this was false.
		/// </summary>
		private bool				_usingNotification = false;
		private bool				_batching		   = false;
		private bool				_updating		   = false;
		private bool				_isClean		   = false;
		/// <summary>
		/// Cursors in NextLink order, plus the deepest index whose cursors all hold a row; each
		/// GetRows call on a composite view rebuilds both.
		/// </summary>
		private RelationCursor[]	_traversers		   = null;
		private int					_startDepth		   = 0;
		/// <summary>
		/// Names of views passed to SetRows; after a clean BeginFill, EndFill refills only static
		/// views missing from this list.
		/// </summary>
		private StringCollection	_isFilledTables	   = new StringCollection();
		
		/// <summary>
		/// Walks one link of a composite view and keeps a current row in that link's rowset. A root
		/// cursor steps through all rows in order. A child steps through the rows its parent
		/// resolves for the child's relation, so the parent needs a current row first.
		/// </summary>
		private class RelationCursor
		{
			private LinkNode _curRelation;
			private BaseRowset _rowset;
			private BindingRowList _rows;
			private RelationCursor _parent;
			private RowProxy _curRow;
			private int[] _relatedRows;
			private ArrayList _children = new ArrayList();
			private int _relatedRowPtr = -1;

			internal RelationCursor(RelationCursor parent, LinkNode reference)
			{
				_parent = parent;
				_curRelation = reference;
				_rowset = _curRelation.ReferencedRowset;
				_rows = _rowset.Rows;

				int numberOfChildren = _curRelation.ChildLinkCount;
				for (int childIdx = 0; childIdx < numberOfChildren; childIdx++)
				{
					LinkNode childRelation = _curRelation.GetChildLink(childIdx);
					RelationCursor childInfo = new RelationCursor(this, childRelation);
					_children.Add(childInfo);
				}
			}
			
			/// <summary>
			/// A child asks its parent to resolve the related indexes for this relation and takes
			/// the first one; no match, or no parent row, gives a null row and false.
			/// </summary>
			internal bool TryMoveFirst()
			{   
				if (_parent != null)
				{
					_parent.NotifyRelation(_curRelation.Relation.RelationName);
					int relatedRowIdx = _parent.CurrentRelatedRowIdx;
					if (relatedRowIdx == -1)
						_curRow = null;
					else
						_curRow = (RowProxy)(_rows[relatedRowIdx]);
				}
				else
				{
					if (_rows.Count == 0)
						_curRow = null;
					else
						_curRow = (RowProxy)(_rows[0]);
				}
				if (_curRow != null)
					NotifyRelationChildren();
				return (_curRow != null);
			}
			/// <summary>
			/// Needs a prior successful TryMoveFirst or TryMoveNext: a root reads the index after
			/// its current row, while a child advances the parent's related-row pointer.
			/// </summary>
			internal bool TryMoveNext()
			{   
				if (_parent != null)
				{
					int relatedRowIdx = _parent.GetRelatedRowIdx();
					if (relatedRowIdx == -1)
						_curRow = null;
					else
						_curRow = (RowProxy)(_rows[relatedRowIdx]);
				}
				else
				{
					int curRowIdx = _curRow.RowIndex2 + 1;
					if (curRowIdx >= _rows.Count)
						_curRow = null;
					else
						_curRow = (RowProxy)(_rows[curRowIdx]);
				}
				if (_curRow != null)
					NotifyRelationChildren();
				return (_curRow != null);
			}
			/// <summary>
			/// Depth-first search by reference identity through this cursor and its descendants;
			/// null when no cursor wraps the link.
			/// </summary>
			internal RelationCursor FindNode(LinkNode rel)
			{
				if (object.ReferenceEquals(_curRelation, rel))
					return this;
				foreach (RelationCursor info in _children)
				{
					RelationCursor found = info.FindNode(rel);
					if (found != null)
						return found;
				}
				return null;
			}
			/// <summary>
			/// Stores the related indexes on this parent cursor with the pointer at 0, so
			/// CurrentRelatedRowIdx returns the first index and each GetRelatedRowIdx call returns
			/// the next one.
			/// </summary>
			private void NotifyRelation(string relationName)
			{
				if (_curRow == null)
				{
					_relatedRows = null;
					_relatedRowPtr = -1;
				}
				else
				{
					_relatedRows = _rowset.ResolveRowIndexes(relationName, _curRow.RowIndex2);
					if ((_relatedRows == null) || (_relatedRows.Length == 0))
						_relatedRowPtr = -1;
					else
						_relatedRowPtr = 0;
				}
			}
			/// <summary>
			/// Increments before reading, so the first call after NotifyRelation returns the second
			/// related index; returns -1 once past the end.
			/// </summary>
			private int GetRelatedRowIdx()
			{
				if (_relatedRows == null)
					return -1;
				_relatedRowPtr++;
				if (_relatedRowPtr >= _relatedRows.Length)
					return -1;
				return _relatedRows[_relatedRowPtr];
			}
			/// <summary>
			/// Children over a ChildRelation2 link resolve a single row at once, recursively down
			/// the tree; other children are positioned only by their own TryMoveFirst.
			/// </summary>
			private void NotifyRelationChildren()
			{
				foreach (RelationCursor child in _children)
				{
					if ((child._curRelation is ChildRelation2) && (_curRow != null))
					{
						int idx = _rowset.ResolveRowIndex(child._curRelation.Relation.RelationName, _curRow.RowIndex2);
						if (idx == -1)
							child._curRow = null;
						else
							child._curRow = (RowProxy)(child._rows[idx]);
						child.NotifyRelationChildren();
					}
				}
			}
			internal RowProxy CurrentRow
			{
				get
				{
					return _curRow;
				}
			}
			private int CurrentRelatedRowIdx
			{
				get
				{
					if ((_relatedRows == null) || (_relatedRowPtr < 0))
						return -1;
					return _relatedRows[_relatedRowPtr];
				}
			}
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="RowsetFiller"/> class using the sepcified <see cref="C1.Data.Internal.DiagramSession"/>.
		/// </summary>
		/// <param name="diagramSession">
		/// The <see cref="C1.Data.Internal.DiagramSession"/> to use.
		/// </param>
		internal RowsetFiller(C1.Data.Internal.DiagramSession diagramSession)
		{
			_diagSession = diagramSession;
			_diagram	 = _diagSession.OwnerDiagram;
			_rowsSession = diagramSession.RowsetSession;
			// Saves the session's notification flag before forcing it on; EndFill uses the saved
			// value to decide whether to switch it off again.
			_usingNotification = _rowsSession._WriteToNotification;
			_rowsSession._WriteToNotification = true;
			foreach (BaseRowset info in _rowsSession.Tables)
			{
				info.Timestamp = 0L;
			}
		}

		/// <summary>
		/// May be called once per filler, and only before EndFill. All simple rowsets are cleared
		/// before any of them is rebuilt. With deleteData, non-virtual rowsets (those with no
		/// Diagram) are cleared here, and _isClean makes SetRows skip its own per-view Clear.
		/// </summary>
		internal void BeginFill(bool deleteData)
		{
			if (_updating)
				throw(new InvalidOperationException(MessageStrings.StorageChangeEndAlreadyCalled));
			if (_batching)
				throw(new InvalidOperationException(MessageStrings.StorageChangedAlreadyCalled));
			_batching	 = true;
			foreach (BaseRowset rst in _rowsSession.Tables)
			{
				if (rst is SimpleRowset)
					rst.ClearRows();
			}
			foreach (BaseRowset rst in _rowsSession.Tables)
			{
				if (rst is SimpleRowset)
					rst.Rebuild(false);
			}
			if (deleteData)
			{
				foreach (BaseRowset rst in _rowsSession.Tables)
					if (!(rst is SimpleRowset) && (rst.Diagram == null))
						rst.Clear();
				_isClean = true;
			}

		}

		internal void EndFill()
		{
			if (!_batching)
				throw(new InvalidOperationException(MessageStrings.StorageChangedAlreadyCalled));
			if (_updating)
				throw(new InvalidOperationException(MessageStrings.StorageChangeEndAlreadyCalled));
			_updating = true;
			// After a clean start, each static view that was not filled explicitly is rebuilt from
			// its source rows, sorted by its FillSort or, when that is empty, by its primary key.
			if (_isClean)
			{
				foreach(C1.Data.SchemaObjects.TableView tv in _diagram.TableViews)
					if ((!_isFilledTables.Contains(tv.Name)) && (tv.DataAccessMode == C1.Data.SchemaObjects.DataAccessModeEnum.Static))
					{
						ArrayList rows = GetRows(tv.Name);
						string sort = tv.FillSort;
						if ((sort == null) || (sort.Length == 0))
							sort = tv.PrimaryKey;
						SetRows(tv.Name, rows, sort);
					}
			}


			// Restores the flag only if the constructor was the one that turned it on.
			if (_rowsSession._WriteToNotification && !_usingNotification)
				_rowsSession._WriteToNotification = false;
			_rowsSession.ClearNotificationObjects();
		}

		/// <summary>
		/// Returns the source rows behind a non-virtual table view. For a composite view this is
		/// one C1DataRow array per combination of related rows; for a single-table view it is the
		/// referenced table's rows; otherwise it is an empty list.
		/// </summary>
		internal ArrayList GetRows(string tableViewName)
		{
			C1.Data.SchemaObjects.TableView tableView = GetTableViewByName(tableViewName);
			BaseRowset rowset = GetRowsetByName(tableViewName);

			if (tableView == null)
				throw(new ArgumentOutOfRangeException());
			if ((tableView.Table == null) || (rowset == null))
				throw(new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed));
			if (rowset.Diagram != null)
				throw(new InvalidOperationException(MessageStrings.VirtualViewsNotAllowedDefaultRows));
			if (rowset is ComplexRowset)
			{
				ArrayList rowCollection = new ArrayList();

				LinkRelation vRowset = ((ComplexRowset)rowset).ComplexEntity.FirstLinkNode;
				RelationCursor rootTInfo = new RelationCursor(null, vRowset);

				// Counts the links so that each NextLink position gets its matching cursor from
				// the tree; later code indexes the cursors in this order.
				int totalRowsets = 0;
				LinkRelation rs = vRowset;
				while (rs != null)
				{
					totalRowsets++;
					rs = rs.NextLink();
				}

				_traversers = new RelationCursor[totalRowsets];
				rs = vRowset;
				int counter = 0;
				while (counter < totalRowsets)
				{
					_traversers[counter] = rootTInfo.FindNode(rs);
					counter++;
					rs = rs.NextLink();
				}
				

				// Positions the cursors from the first one onward; on a failure, _startDepth
				// becomes the last index that holds a row, or -1 when the root table is empty.
				_startDepth = totalRowsets - 1;
				for (int i = 0; i < totalRowsets; i++)
				{
					if (!_traversers[i].TryMoveFirst())
					{
						_startDepth = i - 1;
						break;
					}
				}

				if (_startDepth == totalRowsets - 1)
				{
					C1DataRow[] resultRows = new C1DataRow[totalRowsets];
					for (int i = 0; i < totalRowsets; i++)
						resultRows[i] = _traversers[i].CurrentRow.UserRow2;
					rowCollection.Add(resultRows);
				}

				// Odometer-style walk: advance the deepest positioned cursor, and if it runs out,
				// back up one level. Otherwise re-position every deeper cursor at its first
				// related row, and emit a tuple when all succeed. Example: root rows a1 and a2,
				// with children a1→{b1,b2} and a2→{}, yield [a1,b1] and [a1,b2]; a2 has no child
				// row, so no tuple holds it.
				while (_startDepth >= 0)
				{
					RelationCursor info = _traversers[_startDepth];
					if (!info.TryMoveNext())
						_startDepth--;
					else
					{
						bool allChildrenOk = true;
						for (int i = _startDepth + 1; i < totalRowsets; i++)
						{
							if (!_traversers[i].TryMoveFirst())
							{
								_startDepth = i - 1;
								allChildrenOk = false;
								break;
							}
						}
						if (allChildrenOk)
						{
							_startDepth = totalRowsets - 1;
							C1DataRow[] resultRows = new C1DataRow[totalRowsets];
							for (int i = 0; i < totalRowsets; i++)
								resultRows[i] = _traversers[i].CurrentRow.UserRow2;
							rowCollection.Add(resultRows);
						}
					}
				}
				return rowCollection;
			}
			// A single-table view copies the rows of the table its storage link refers to.
			if (rowset is SimpleTableRowset)
			{
				EntityLink entityLink = ((SimpleTableRowset)(rowset)).Storage3;
				BaseRowset tableRowset = entityLink.ReferencedRowset;

				ArrayList rowCollection = new ArrayList(tableRowset.Table.Rows);
				return rowCollection;
			}
			return new ArrayList();
		}
		/// <summary>
		/// Replaces a view's rows with rows built from source rows. Each element is a C1DataRow
		/// when the view needs one link, or a collection with one row per link in
		/// CollectRequiredLinks order; a wrong shape or count throws.
		/// </summary>
		internal void SetRows(string tableViewName, ICollection rowCollection, string sorting)
		{
			if (rowCollection == null)
				throw(new ArgumentOutOfRangeException());

			C1.Data.SchemaObjects.TableView tableView = GetTableViewByName(tableViewName);
			BaseRowset rowset						  = GetRowsetByName(tableViewName);

			if (tableView == null)
				throw(new ArgumentOutOfRangeException());
			if ((tableView.Table == null) || (rowset == null))
				throw(new InvalidOperationException(MessageStrings.OperationNotAllowedWhenClosed));
			_isFilledTables.Add(tableView.Name);

			if (rowset.Diagram != null)
				throw(new InvalidOperationException(MessageStrings.VirtualViewsNotAllowedSetRows));

			if (!_isClean)
				rowset.Clear();

			ArrayList rstsToSeek = new ArrayList();
			rowset.CollectRequiredLinks(rstsToSeek, true);
			RowProxy[] rowsInput  = new RowProxy[rstsToSeek.Count];
			C1DataRow[] inputArray = new C1DataRow[rstsToSeek.Count];
			DataTable dataTable		 = rowset.Storage2;
			// One key row sized to the storage table and reused for every input. Only each link's
			// RowNoOrdinal column is set, to the source row's RowIndex2; the other columns stay
			// DBNull.
			object[] keys			 = new object[dataTable.Columns.Count];
			for (int i = 0; i < keys.Length; i++)
				keys[i] = DBNull.Value;
			foreach(object RowObject in rowCollection)
			{
				bool inputIsArray = false;
				if (RowObject is C1DataRow)
				{
					if (rstsToSeek.Count != 1)
						throw(new InvalidOperationException(MessageStrings.CompositeViewRowsElementFormat));
					rowsInput[0] = ((C1DataRow)RowObject).InnerRow;
				}
				else
				{
					inputIsArray = true;
					ICollection rowCol = (RowObject as System.Collections.ICollection);
					if (rowCol == null)
						throw(new InvalidOperationException(MessageStrings.TableRowsElementInvalid));
					if (rstsToSeek.Count != rowCol.Count)
						throw(new InvalidOperationException(MessageStrings.TableRowsCollectionCountMismatch));
					rowCol.CopyTo(inputArray, 0);
					for (int i = 0; i < rstsToSeek.Count; i++)
					{
						rowsInput[i] = inputArray[i].InnerRow;
					}
				}

				for (int i = 0; i < rstsToSeek.Count; i++)
				{
					ColumnRelation ld = (ColumnRelation)(rstsToSeek[i]);

					keys[ld.RowNoOrdinal] = rowsInput[i].RowIndex2;
				}

				RowProxy row = rowset.AddRowCore(keys, true);
				if (inputIsArray)
					row.HasChildChanges();
			}

			// With a sort, the added rows are read back through a sorted BoundDataView and mapped
			// back to their source rows. The view is then refilled in that order by a recursive
			// call without sorting, which ends the recursion. Rows whose related row is missing on
			// any link are left out.
			if ((sorting != null) && (sorting.Length != 0))
			{
				ArrayList resultList = new ArrayList();
				BoundDataView diagFilter = new BoundDataView(_diagSession.DataSet, tableView, null, false, null, null);
				diagFilter.Sort2 = sorting;
				diagFilter.EnsureLoaded();
				int diagFilterCount = diagFilter.Count;

				for (int rowCount = 0; rowCount < diagFilterCount; rowCount++)
				{
					RowProxy row = (RowProxy)(diagFilter[rowCount]);

					C1DataRow[] rowsForArray = null;
					if (rstsToSeek.Count > 1)
						rowsForArray = new C1DataRow[rstsToSeek.Count];
					RowProxy foundRow = null;
					for (int i = 0; i < rstsToSeek.Count; i++) 
					{
						ColumnRelation ld = (ColumnRelation)(rstsToSeek[i]);
						foundRow = ld.GetRelatedRow(row);
						if (foundRow == null)
							break;
						if (rstsToSeek.Count > 1)
							rowsForArray[i] = foundRow.UserRow2;
					}
					if (foundRow != null)
					{
						if (rstsToSeek.Count == 1)
							resultList.Add(foundRow.UserRow2);
						else
							resultList.Add(rowsForArray);
					}
				}

				// Clearing before the recursive call keeps the unsorted rows from staying
				// alongside the sorted ones, even when _isClean makes the nested call skip its own
				// Clear.
				rowset.Clear();
				diagFilter.Dispose();
				SetRows(tableViewName, resultList, null);
			}
		}

		/// <summary>
		/// Returns null when the filler or the session has no owning diagram, so callers report the
		/// view as unknown.
		/// </summary>
		private C1.Data.SchemaObjects.TableView GetTableViewByName(string name)
		{
			if ((_diagram == null) || (_diagSession.OwnerDiagram == null))
				return null;
			return _diagSession.OwnerDiagram.TableViews[name];
		}
		private BaseRowset GetRowsetByName(string name)
		{
			C1.Data.SchemaObjects.TableView tableView = GetTableViewByName(name);
			if (tableView == null)
				return null;
			return (_diagSession.FindTableViewRowset(tableView));
		}
	}
}
