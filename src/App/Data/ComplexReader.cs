/*
 * Fetch-side readers that fill rowsets from a SelectExecutor. SimpleTableReader finds or adds a
 * row in a table rowset by its key values. ParentTableReader wraps a SimpleTableReader and stores
 * the resulting row index in an owner rowset. A composite table is read by a CompositeReader that
 * owns one ComplexSegmentReader per segment. Each segment joins its RelatedRowReaders into one
 * query, optionally chained to a parent reader from an earlier segment, and FillRow writes each
 * related row index into one composite row. ReaderField and ReaderFieldCollection expose a node's
 * fields, with values pulled from the node's reader.
 */
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using C1.Data.Internal;
using C1.Data.SchemaObjects;

namespace App.Data
{
	/// <summary>
	/// Reads the rows of a simple table
	/// </summary>
	internal class SimpleTableReader : RowsetFetcher
	{
		private SimpleTable _entity;
		/// <summary>
		/// Ordinals of the rowset's key fields, in rowset.Fields order. Null when the rowset has no
		/// fields, and then every FetchRows call inserts a new row.
		/// </summary>
		private int [] _keys;
		/// <summary>
		/// Starts true. FetchRows sets it to false when a lookup matches an existing row.
		/// RelatedRowReader reads it through IsNew.
		/// </summary>
		private bool _newRow = true;


		internal SimpleTableReader(DiagramSession diagramSession, TableView diagEntity, BaseRowset rowset, Connection connection) 
			: base(diagramSession, diagEntity, rowset, connection)
		{
			_entity = diagEntity.Table as SimpleTable;
			SetKeyInfo ();
		}


		internal SimpleTableReader(DiagramSession diagramSession, TableView diagEntity, SimpleTable entity, BaseRowset rowset, Connection connection) 
			: base(diagramSession, diagEntity, rowset, connection)
		{
			_entity = entity;
			SetKeyInfo ();
		}
		#region Row fetching and updating framework
		/// <summary>
		/// This reader fetches no rows by itself.
		/// </summary>
		/// <param name="filterConditions">An object defining all search conditions</param>
		/// <param name="virtInfo">An object containing specific parameters for virtual scrolling</param>
		/// <param name="firstRow">The absolute index of the first row to fetch, counting from the start of the rowset</param>
		/// <param name="numberOfRows">The number of rows that need to be fetched</param>
		/// <returns>Always 0.</returns>
		internal override int Fetch (FilterConditions filterConditions, VirtualFetchInfo virtInfo, int firstRow, int numberOfRows)
		{
			// The rows of this reader come only through FetchRows calls made by the
			// ParentTableReader or RelatedRowReader that owns it.
			return 0;								// tell the world that we fetched no rows
		}
	
		internal override void PrepareFetch (FilterConditions filterConditions, VirtualFetchInfo virtInfo, int firstRow, int numberOfRows)
		{
		}

		/// <summary>
		/// Tells whether another row could be read
		/// </summary>
		/// <param name="position">The reading direction</param>
		/// <returns>Always false.</returns>
		internal override bool ReadNext (bool position)
		{
			return false;							// because we fetch no rows, this reader never has any
		}

		/// <summary>
		/// Finds the rowset row that has the key values of the current reader row,
		/// or adds the current reader row to the rowset.
		/// </summary>
		/// <param name="reader">The reader providing the field values</param>
		/// <param name="isUpdating">true if the rowset is being updated</param>
		/// <returns>The index of the row in the rowset, or -1 if a key field has no value</returns>
		internal override int FetchRows (DataReader reader, bool isUpdating)
		{
			int userDataSetKey = -1;
			TableReaderNode node = reader.GetNode (tableView);
			object[] keyValues;

			// Every key value must be present. For example, with key ordinals {0, 2}, an empty
			// value in field 2 returns -1 without touching the rowset.
			if (_keys != null)
			{
				keyValues = new object[_keys.Length];
				for (int i = 0; i < _keys.Length; i++)
				{
					keyValues[i] = node.Fields [_keys[i]].Value;
					if (DefaultValues.IsEmptyValue(keyValues [i]))
					{
						return -1;							// check if we have value in all key fields
					}
				}
				userDataSetKey = rowset.FindRow (keyValues);	// find a corresponding row
			}

			RowProxy dsRow;

			if (userDataSetKey != -1)						// check if a row was found to apply to
			{
				// UPDATE situation
				dsRow = (RowProxy)rowset.Rows[userDataSetKey];
				if (!isUpdating)
				{
					// Notifications are suspended on both found and new rows, unless the rowset is
					// being updated.
					dsRow.SuspendNotifications();
				}
				_newRow = false;
				return userDataSetKey;
			}

			// INSERT situation
			//
			object [] fieldValues = new object [node.Fields.Count];

			ReaderFieldCollection entityFieldSequence = node.Fields;
			for (int i = 0; i < entityFieldSequence.Count; i++)
			{
				ReaderField entityField = entityFieldSequence[i];
				if (entityField.HasValue)
				{
					fieldValues [i] = entityField.Value;
				}
			}

			RowProxy newRow = rowset.AddRow (fieldValues);
			if (!isUpdating)
			{
				newRow.SuspendNotifications();
			}
			return newRow.RowIndex2;					// return the rowset position
		}

		private void SetKeyInfo ()
		{
			_keys = null;
			BaseField[] keyFields = rowset.Fields;
			// The key ordinals come from rowset.Fields, so the key is whatever field set the
			// rowset exposes.
			if (keyFields != null && keyFields.Length != 0)
			{
				_keys = new int[keyFields.Length];
				for (int i = 0; i < keyFields.Length; i++)
				{
					_keys[i] = keyFields[i].Ordinal;
				}
			}
		}

 		internal bool IsNew
		{
			get
			{
				return _newRow;
			}
		}
		#endregion
	}

	/// <summary>
	/// Reads the rows of a table and stores the row numbers in the owner rowset
	/// </summary>
	internal class ParentTableReader : RowsetFetcher
	{
		/// <summary>
		/// Reads the table rowset found by FindTableRowset, not the rowset this reader fills.
		/// </summary>
		protected SimpleTableReader simpleReader;
		/// <summary>
		/// Describes the owner rowset. RowNoOrdinal is the slot in each owner row that receives the
		/// table row index.
		/// </summary>
		protected ColumnRelation ownerRowset;

		internal ParentTableReader (DiagramSession diagramSession, TableView diagEntity, BaseRowset rowset, Connection connection, ColumnRelation rowsetRef)
			: base (diagramSession, diagEntity, rowset, connection)
		{
			ownerRowset = rowsetRef;
			SimpleTable table = (SimpleTable)diagEntity.Table;
			BaseRowset tableRowset = this.diagramSession.FindTableRowset (table);
			simpleReader = new SimpleTableReader (this.diagramSession, diagEntity, table, tableRowset, connection);
		}

		internal override void PrepareFetch (FilterConditions filterConditions, VirtualFetchInfo virtInfo, int firstRow, int numberOfRows)
		{
			// One SelectExecutor with a single table view and no parent reader. It becomes the
			// reader used by OpenReader and FetchRows.
			SelectBuilder builder = new SelectExecutor (this, null, filterConditions, virtInfo, firstRow, numberOfRows);
			reader = builder;
			builder.AddTableView (tableView, null, null);
		}

		internal override void OpenReader ()
		{
			// Both the base opening and the executor's OpenReader run, in this order.
			base.OpenReader ();
			reader.OpenReader ();
		}

		internal override int FetchRows (DataReader dataReader, bool isUpdating)
		{
			// The table row is found or added first. Its index, which is -1 if a key field is
			// empty, goes into the owner row, and the other slots stay null.
			int rowIndex = simpleReader.FetchRows (dataReader, isUpdating);
			object[] values = new object[rowset.Storage2.Columns.Count];
			values[ownerRowset.RowNoOrdinal] = rowIndex;
			// When collectedRows is set, rows are buffered instead of added, and -1 tells the
			// caller that no rowset position exists yet.
			if (collectedRows != null)
			{
				collectedRows.Add (values);
				return -1;
			}
			RowProxy row = rowset.AddRow (values);
			if (!isUpdating)
			{
				row.SuspendNotifications ();
			}
			return row.RowIndex2;
		}
	}

	/// <summary>
	/// Reads all segments of a composite table
	/// </summary>
	internal class CompositeReader : RowsetFetcher
	{
		/// <summary>
		/// The segment index that ReadNext walks back from. Fetch resets it to 0 before each fetch.
		/// </summary>
		private int _currentSegment;

		/// <summary>
		/// ComplexSegmentReader instances in segment order. GetSegment(i) and
		/// ComplexSegmentReader.PrepareFetch rely on earlier indexes holding the earlier segments.
		/// </summary>
		private System.Collections.ArrayList _segmentReaders = new ArrayList ();

		/// <summary>
		/// Constructor to the composite reader
		/// </summary>
		internal CompositeReader (DiagramSession diagramSession, TableView diagEntity, BaseRowset rowset)
			:base (diagramSession, diagEntity, rowset, null)
		{
		}

		/// <summary>
		/// Adds a segment reader
		/// </summary>
		/// <param name="segmentReader">The segment reader to add</param>
		internal void AddSegment (ComplexSegmentReader segmentReader)
		{
			_segmentReaders.Add (segmentReader);
		}

		/// <summary>
		/// Prepares all segments for fetching
		/// </summary>
		internal override void PrepareFetch (FilterConditions c, VirtualFetchInfo d, int e, int f)
		{
			//verifies if virtual mode is allowed
			if (d != null)
				if (_segmentReaders.Count != 1)
					throw new SchemaException (MessageStrings.VirtualCompositeSingleConnection,
						tableView.Table.Name, tableView.Table.GetType ());
			foreach (ComplexSegmentReader h in _segmentReaders) 
			{
				h.PrepareFetch (c, d, e, f);
			}
		}

		/// <summary>
		/// Opens the segment readers until one of them has reached its end
		/// </summary>
		internal override void OpenReader ()
		{
 			// Segments are opened in order. The loop stops at the first segment whose HasMore
 			// becomes true, so the later segments are not opened here.
 			foreach (ComplexSegmentReader h in _segmentReaders) 
			{
				h.OpenReader ();
				h.UpdateHasMore ();
				if (h.HasMore)
				{					
					break;
				}
			}
		}

		/// <summary>
		/// Close the connections
		/// </summary>
		internal override void CloseReader ()
		{
			foreach (ComplexSegmentReader segment in _segmentReaders) 
			{
				segment.CloseReader ();
			}
		}

		internal override int Fetch (FilterConditions conditions, 
			VirtualFetchInfo virtualInfo,
			int firstRow, int numberOfRows)
		{
			_currentSegment = 0;
			return base.Fetch (conditions, virtualInfo, firstRow, numberOfRows);
		}

		/// <summary>
		/// Reads the next row from the segments
		/// </summary>
		/// <param name="position">The reading direction</param>
		/// <returns>true if a row was read; false if no more rows exist</returns>
		internal override bool ReadNext (bool position)
		{
			// Starts at the last segment. GetComplexFileEnd walks toward segment 0 until a segment
			// reads a row.
			_currentSegment = _segmentReaders.Count - 1;
			if (!GetComplexFileEnd (position))
			{
				return false;
			}

			// Every segment after the one that just advanced is reopened through UpdateHasMore,
			// stopping at the first one that reports HasMore. For example, with 3 segments where
			// segment 1 advanced, segment 2 is reopened.
			for (int i = _currentSegment + 1; i < _segmentReaders.Count; i++)
			{
				ComplexSegmentReader segmentReader = GetSegment(i);
				segmentReader.UpdateHasMore ();
				if (segmentReader.HasMore)
				{					
					break;
				}
			}
			return true;
		}

		internal override int FetchRows (DataReader dataReader, bool isUpdating)
		{
			// One slot per composite storage column. Each segment writes its related row indexes
			// into its own slots.
			object[] values = new object[CompositeRowset.Storage2.Columns.Count];
			foreach (ComplexSegmentReader segment in _segmentReaders)
			{
				segment.FillRow (values, isUpdating);
			}
			// As in ParentTableReader, buffered rows return -1 and are added later by SaveRows.
			if (collectedRows != null)
			{
				collectedRows.Add (values);
				return -1;
			}
			RowProxy row = CompositeRowset.AddRow (values);
			if (!isUpdating)
			{
				row.SuspendNotifications ();
			}
			return row.RowIndex2;
		}

		/// <summary>
		/// Adds the buffered value arrays to the composite rowset in list order, suspending
		/// notifications unless the rowset is being updated.
		/// </summary>
		internal override void SaveRows (IList rows, bool isUpdating)
		{
			ComplexRowset targetRowset = CompositeRowset;
			RowProxy row;
			foreach (object[] values in rows)
			{
				row = targetRowset.AddRow (values);
				if (!isUpdating)
				{
					row.SuspendNotifications ();
				}
			}
		}

		/// <summary>
		/// Raw rows come only from the first segment's reader.
		/// </summary>
		internal override void ReadRawRows (DataReader dataReader)
		{
			((ComplexSegmentReader)_segmentReaders[0]).SaveRow (rawRows);
		}

		/// <summary>
		/// Recursive walk toward segment 0. A segment is used only when HasMore is false and its
		/// ReadNext succeeds. When segment 0 also fails, there are no more rows.
		/// </summary>
		private bool GetComplexFileEnd (bool position)
		{
			ComplexSegmentReader segmentReader = GetSegment(_currentSegment);
			if (!segmentReader.HasMore && segmentReader.ReadNext (position))
				return true;
			else
			{
				if (_currentSegment == 0)
					return false;
				_currentSegment--;
				return GetComplexFileEnd (position);
			}
		}

		internal ComplexSegmentReader GetSegment (int i)
		{
			return (ComplexSegmentReader)_segmentReaders [i];
		}

		/// <summary>
		/// Looked up on each access from the diagram session. It is null if the table view's rowset
		/// is not a ComplexRowset.
		/// </summary>
		private ComplexRowset CompositeRowset
		{
			get
			{
				ComplexRowset result = diagramSession.FindTableViewRowset (tableView) as ComplexRowset;
				return result;
			}
		}

		private ComplexEntityRowset ComplexEntity
		{
			get
			{
				return CompositeRowset.ComplexEntity;
			}
		}
	}

	/// <summary>
	/// Reads one segment of a composite table
	/// </summary>
	internal class ComplexSegmentReader : RowsetFetcher
	{
		private CompositeReader _compositeReader;
		/// <summary>
		/// The index of this segment within the composite reader. Only segments with a lower index
		/// are searched for a parent reader.
		/// </summary>
		private int _segmentLevel;
		/// <summary>
		/// RelatedRowReaders in join order. The first one may join to an earlier segment; each
		/// later one must join to a reader added before it in this list.
		/// </summary>
		private System.Collections.ArrayList _relatedReaders = new ArrayList ();
		/// <summary>
		/// Set from UpdateHasMore as the negation of the reader's OpenReader result. FillRow passes
		/// it as atEnd, so true makes every related slot -1.
		/// </summary>
		private bool _hasMore = true;

		internal ComplexSegmentReader (CompositeReader complexReader, int segmentLevel, Connection connection)
			: base (complexReader.DiagramSession, complexReader.TableView, complexReader.Rowset, connection)
		{
			_compositeReader = complexReader;
			_segmentLevel = segmentLevel;
		}

		internal void AddChildRelation (TableView diagEntity, ViewRelation rel, 
			TableView parentDiagramEntity, LinkRelation rowsetRef)
		{
			ChildRowReader childReader = new ChildRowReader (diagramSession, diagEntity, connection, rel, parentDiagramEntity, rowsetRef);
			_relatedReaders.Add (childReader);
		}

		internal void AddSubsetRelation (TableView diagEntity, ViewRelation rel, 
			TableView parentDiagramEntity, ChildRelation2 rowsetRef)
		{
			SubsetRowReader subsetReader = new SubsetRowReader (diagramSession, diagEntity, connection, rel, parentDiagramEntity, rowsetRef);
			_relatedReaders.Add (subsetReader);
		}

		internal override void PrepareFetch (FilterConditions filterConditions, VirtualFetchInfo virtInfo, int firstRow, int numberOfRows)
		{
			DataReader parentReader = null;
			// A segment without related readers has no fields to select.
			if (_relatedReaders.Count == 0)
			{
				throw new DbAccessException (MessageStrings.ObjectHasNoFields);
			}
			RelatedRowReader firstReader = (RelatedRowReader)_relatedReaders[0];
			if (firstReader.ParentEntity != null)
			{
				// look for the parent entity in the readers of the previous segments
				for (int i = 0; parentReader == null && i < _segmentLevel; i++)
				{
					ComplexSegmentReader segment = _compositeReader.GetSegment (i);
					foreach (TableReaderNode node in segment.Reader.Nodes)
					{
						if (node.DiagEntity == firstReader.ParentEntity)
						{
							parentReader = segment.Reader;
							break;
						}
					}
				}
			}

			SelectBuilder builder = new SelectExecutor (this, parentReader, filterConditions, virtInfo, firstRow, numberOfRows);
			reader = builder;
			foreach (RelatedRowReader relatedReader in _relatedReaders)
			{
				TableReaderNode parentNode = null;
				if (relatedReader.ParentEntity != null)
				{
					// Builder nodes hold only the readers already added in this loop, so a parent
					// must come before its child in _relatedReaders.
					foreach (TableReaderNode node in builder.Nodes)
					{
						if (node.DiagEntity == relatedReader.ParentEntity)
						{
							parentNode = node;
							break;
						}
					}
					if (parentNode == null)
					{
						// Only the first reader may find its parent outside this builder, in the
						// parent reader from an earlier segment. If that is not found either,
						// parentNode stays null.
						if (relatedReader != firstReader)
						{
							throw new DbAccessException (MessageStrings.IncorrectCompositeJoins);
						}
						if (parentReader != null)
						{
							foreach (TableReaderNode node in parentReader.Nodes)
							{
								if (node.DiagEntity == relatedReader.ParentEntity)
								{
									parentNode = node;
									break;
								}
							}
						}
					}
				}
				builder.AddTableView (relatedReader.TableView, parentNode, relatedReader.Relation);
			}
		}

		internal override int FetchRows (DataReader dataReader, bool isUpdating)
		{
			// Segments build no rows of their own. CompositeReader.FetchRows builds the composite
			// row by calling FillRow on each segment.
			return -1;
		}

		internal void UpdateHasMore ()
		{
			_hasMore = !reader.OpenReader ();
		}

		internal void FillRow (object[] values, bool isUpdating)
		{
			for (int i = 0; i < _relatedReaders.Count; i++)
			{
				GetRelatedReader (i).FillRelatedField (reader, values, HasMore, isUpdating);
			}
		}

		internal void SaveRow (ArrayList rows)
		{
			// Copies the current reader row by position into a new array and appends it to rows.
			object[] values = new object[reader.FieldCount];
			for (int i = 0; i < reader.FieldCount; i++)
			{
				values[i] = reader[i];
			}
			rows.Add (values);
		}

		private RelatedRowReader GetRelatedReader (int i)
		{
			return (RelatedRowReader)_relatedReaders[i];
		}

		internal bool HasMore
		{
			get
			{
				return _hasMore;
			}
		}
	}

	/// <summary>
	/// Reads a table that is related to a parent table within a composite table
	/// </summary>
	internal abstract class RelatedRowReader : ParentTableReader
	{
		private ViewRelation _rel;
		private TableView _parentDiagramEntity;

		internal RelatedRowReader (DiagramSession diagramSession, TableView diagEntity, 
			Connection connection,
			ViewRelation rel, TableView parentDiagramEntity, LinkNode rowsetRef) 
			:base (diagramSession, diagEntity, null, connection, rowsetRef)
		{
			_rel = rel;
			_parentDiagramEntity = parentDiagramEntity;
		}

		/// <summary>
		/// Stores the row number of the related row in the values of the composite row
		/// </summary>
		/// <param name="reader">the reader providing the field values</param>
		/// <param name="values">array with the row numbers</param> 
		/// <param name="atEnd">tells if the segment has no current row</param>
		/// <param name="isUpdating">true if the rowset is being updated</param>
		internal virtual void FillRelatedField (DataReader reader, object [] values, bool atEnd, bool isUpdating)
		{
			// When the segment has no current row, the slot gets -1 and the table rowset is not
			// touched.
			if (atEnd)
			{
				values [ownerRowset.RowNoOrdinal] = -1;
				return ;
			}

			int detailIndex = simpleReader.FetchRows (reader, isUpdating);
			values [ownerRowset.RowNoOrdinal] = detailIndex;
			// Once a related row matched an existing table row, the owner relation's Enabled is
			// set to false.
			if (!simpleReader.IsNew)
			{
				ownerRowset.Enabled = false;
			}
		}

		internal ViewRelation Relation
		{
			get
			{
				return _rel;
			}
		}

		internal TableView ParentEntity
		{
			get
			{
				return _parentDiagramEntity;
			}
		}

	}

	/// <summary>
	/// Reads a child table of a composite table
	/// </summary>
	internal class ChildRowReader : RelatedRowReader
	{
		internal ChildRowReader (DiagramSession diagramSession, TableView diagEntity, Connection connection,
			ViewRelation rel, TableView parentDiagramEntity, LinkRelation reowsetRef)
			: base (diagramSession, diagEntity, connection, rel, parentDiagramEntity, reowsetRef)
		{
		}
	}

	/// <summary>
	/// Reads a subset table of a composite table
	/// </summary>
	internal class SubsetRowReader : RelatedRowReader
	{
		private ChildRelation2 _segmentRowset;
		internal SubsetRowReader (DiagramSession diagramSession, TableView diagEntity, Connection connection,
			ViewRelation rel, TableView parentDiagramEntity, ChildRelation2 rowsetRef)
			: base (diagramSession, diagEntity, connection, rel, parentDiagramEntity, rowsetRef)
		{
			_segmentRowset = rowsetRef;
		}

		/// <summary>
		/// Stores the row number of the related row and resets the segment level
		/// </summary>
		/// <param name="reader">the reader providing the field values</param>
		/// <param name="values">array with the row numbers</param> 
		/// <param name="atEnd">tells if the segment has no current row</param>
		/// <param name="isUpdating">true if the rowset is being updated</param>
		internal override void FillRelatedField (DataReader reader, object [] values, bool atEnd, bool isUpdating)
		{
			base.FillRelatedField (reader, values, atEnd, isUpdating);
			// After the row index is stored, the slot at _segmentRowset.SegmentLevel is set to 0,
			// whatever atEnd was.
			values [_segmentRowset.SegmentLevel] = 0;
		}
	}

	/// <summary>
	/// Class representing a field of a Reader node
	/// </summary>
	internal class ReaderField
	{
		/// <summary>
		/// The node to which this field belongs.
		/// </summary>
		protected TableReaderNode ownerNode;
		/// <summary>
		/// Order number of the field within the node.
		/// </summary>
		protected int fieldNo;
		/// <summary>
		/// The field within the diagram table.
		/// </summary>
		protected TableField entityField;
		/// <summary>
		/// The alias of the field.
		/// </summary>
		protected string alias;
		/// <summary>
		/// The ordinal of the field.
		/// </summary>
		protected int ordinal = -1;

		/// <summary>
		/// Constructor to the ReaderField
		/// </summary>
		/// <param name="rowReaderNode">The Reader node to which this field belongs</param>
		/// <param name="fieldNo">Order number of the field within the reader node</param>
		/// <param name="entityField">The field within the diagram table</param>
		internal ReaderField (TableReaderNode rowReaderNode, int fieldNo, TableField entityField)
		{
			ownerNode = rowReaderNode;
			this.fieldNo = fieldNo;
			this.entityField = entityField;
		}

		/// <summary>
		/// Returns order number of the field within the reader node
		/// </summary>
		internal int FieldNo
		{
			get
			{
				return fieldNo;
			}
		}

		/// <summary>
		/// Returns a reference to the field within the diagram table
		/// </summary>
		internal TableField EntityField
		{
			get
			{
				return entityField;
			}
		}

		/// <summary>
		/// Gets or sets the alias of the field
		/// </summary>
		internal string Alias
		{
			get
			{
				return alias;
			}
			set
			{
				alias = value;
			}
		}
		/// <summary>
		/// Gets or sets the ordinal of the field
		/// </summary>
		internal int Ordinal
		{
			get
			{
				return ordinal;
			}
			set
			{
				ordinal = value;
			}
		}

		/// <summary>
		/// Returns the database field name of the diagram field
		/// </summary>
		internal string DbName 
		{
			get
			{
				// Returns an empty string when there is no table field or it is not a
				// DbTableField.
				if (entityField == null)
				{
					return "";
				}
				DbTableField fieldReference = entityField as DbTableField;
				if (fieldReference != null)
				{
					return fieldReference.DbFieldName;
				}
				return "";
			}
		}

		/// <summary>
		/// Returns the current value of the field, as provided by the reader.
		/// </summary>
		internal object Value 
		{
			get
			{
				// Delegates to the reader of the owner node, so the value follows that reader's
				// current row.
				return ownerNode.RowReader.GetFieldValue (this);
			}
		}

		/// <summary>
		/// Returns true if the field is selected by the reader
		/// </summary>
		internal bool HasValue
		{
			get
			{
				return ownerNode.RowReader.IsSelectedField (this);
			}
		}

		internal TableReaderNode OwnerNode
		{
			get
			{
				return ownerNode;
			}
		}
	}

	/// <summary>
	/// This class is a collection holding a sequence of ReaderField objects.
	/// </summary>
	internal class ReaderFieldCollection : System.Collections.CollectionBase 
	{
		internal ReaderFieldCollection ()
		{
		}

		/// <summary>
		/// Returns the field at the given index
		/// </summary>
		internal ReaderField this[int index]
		{
			get
			{
				return (ReaderField) this.List[index];
			}
		}

		/// <summary>
		/// FieldNo values line up with collection indexes only if fields are added in order, as
		/// TableReaderNode.InitializeFields does.
		/// </summary>
		internal void AddField (ReaderField entityField)
		{
			this.List.Add (entityField);
		}
	}
}
