using System;
using System.Collections;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.IO;
using C1.Util.Xml.Serialization;
using C1.Data.SchemaObjects;


namespace App.Data
{
	/// <summary>
	/// Specifies a filter condition used to select rows of a table view.
	/// </summary>
	[Serializable]
	public class FilterCondition: System.Runtime.Serialization.ISerializable
	{
		private TableView					_tableView					= null;
		private string						_tableViewName				= "";
		private string						_conditionText;
		private bool						_isCustom					= false;
		private string						_fillSort					= "";
		internal bool						isResolved;
		internal bool						isBound;

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterCondition"/> class.
		/// </summary>
		/// <param name="tableView">The table view.</param>
		/// <param name="conditionText">An SQL string that defines the filter condition.</param>
		public FilterCondition(TableView tableView, string conditionText)
		{
			_tableView		= tableView;
			_conditionText	= conditionText;
			if (_tableView == null)
				throw(new ArgumentNullException("tableView"));
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="FilterCondition"/> class.
		/// </summary>
		/// <param name="tableView">The table view.</param>
		/// <param name="conditionText">An SQL string that defines the filter condition.</param>
		/// <param name="isCustom">Whether the condition is custom.</param>
		public FilterCondition(TableView tableView, string conditionText, bool isCustom)
		{
			_tableView		= tableView;
			_conditionText	= conditionText;
			_isCustom		= isCustom;
			// Custom conditions may have no table view; every other condition requires one.
			if (!_isCustom && _tableView == null)
				throw(new ArgumentNullException("tableView"));
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="FilterCondition"/> class.
		/// </summary>
		/// <param name="dataSet">Thedata set to use.</param>
		/// <param name="tableViewName">The name of the table view.</param>
		/// <param name="conditionText">An SQL string that defines the filter condition.</param>
		/// <param name="isCustom">Whether the condition is custom.</param>
		public FilterCondition(C1DataSet dataSet, string tableViewName, string conditionText, bool isCustom)
		{
			if (dataSet.Schema == null)
				throw(new ArgumentException(MessageStrings.OperationNotAllowedWhenClosed));
			DataSetDef dataSetDef = dataSet.Schema.DataSetDefs[dataSet.DataSetDef];
			if (dataSetDef == null)
				throw(new ArgumentException(MessageStrings.OperationNotAllowedWhenClosed));
			_tableView = dataSetDef.TableViews[tableViewName];
			if (_tableView == null)
				throw(new ArgumentOutOfRangeException("tableViewName"));

			_conditionText = conditionText;
			_isCustom	   = isCustom;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="FilterCondition"/> class.
		/// </summary>
		/// <param name="dataSet">Thedata set to use.</param>
		/// <param name="tableViewName">The name of the table view.</param>
		/// <param name="conditionText">An SQL string that defines the filter condition.</param>
		public FilterCondition(C1DataSet dataSet, string tableViewName, string conditionText):this(dataSet, tableViewName, conditionText, false)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterCondition"/> class.
		/// </summary>
		public FilterCondition()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterCondition"/> class.
		/// </summary>
		/// <param name="info">
		/// The serialization info.
		/// </param>
		/// <param name="context">
		/// The straming context.
		/// </param>
		private FilterCondition(SerializationInfo info, StreamingContext context)
		{
    		this.Deserialize(info, context);    
		}

		/// <summary>
		/// Serializes the data.
		/// </summary>
		/// <param name="info">
		/// The serialization info.
		/// </param>
		/// <param name="context">
		/// The straming context.
		/// </param>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			this.Serialize(info, context);
		}
		/// <summary>
		/// Serializes the object to the serilaiztion info.
		/// </summary>
		/// <param name="info">
		/// The serializarion info.
		/// </param>
		/// <param name="context">
		/// The streaming context.
		/// </param>
		protected virtual void Serialize(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("TableViewName"	, this.TableViewName);
			info.AddValue("ConditionText"	, this.ConditionText);
			info.AddValue("IsCustom"		, this.IsCustom);
			info.AddValue("FillSort"		, this.FillSort);
			
		}
		/// <summary>
		/// De-serializes from the serilaiztion info.
		/// </summary>
		/// <param name="info">
		/// The serializarion info.
		/// </param>
		/// <param name="context">
		/// The streaming context.
		/// </param>
		protected virtual void Deserialize(SerializationInfo info, StreamingContext context)
		{
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				SerializationEntry entry = enumerator.Current;
				switch (entry.Name)
				{
					case "TableViewName":
						this.TableViewName = (string)entry.Value;
						break;
					case "ConditionText":
						this.ConditionText = (string)entry.Value;
						break;
					case "IsCustom":
						this.IsCustom = (bool)entry.Value;
						break;
					case "FillSort":
						this.FillSort = (string)entry.Value;
						break;
				}
			}			
		}

		internal void ResolveTableView(Diagram diagram)
		{
			// If no view has that name, _tableView stays unset and only the name is kept.
			if (diagram.TableViews.IndexOf(_tableViewName) != -1)
				_tableView = diagram.TableViews[_tableViewName];
		}
		
		/// <summary>
		/// A table view to which the filter condition is applied.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TableView TableView
		{
			get
			{
				return _tableView;
			}
		}
		/// <summary>
		/// A name of table view to which the filter condition is applied.
		/// </summary>
		/// <remarks>
		/// <para>This is used for serialization.</para>
		/// </remarks>
		[XmlAttribute, Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public string TableViewName
		{
			get
			{
				// Until ResolveTableView succeeds, the name read from serialized data is returned.
				if (_tableView == null)
					return _tableViewName;
				else
					return _tableView.Name;
			}
			set
			{
				_tableViewName = value != null ? value : "";
			}
		}
		/// <summary>
		/// Gets or sets a filter condition as an SQL string, for example [GrossTotal] &gt; 1000.
		/// </summary>
		[XmlAttribute]
		public string ConditionText
		{
			get
			{
				return _conditionText;
			}
			set
			{
				_conditionText = value;
	
			}
		}

		/// <summary>
		/// Gets or sets whether the <see cref="FilterCondition"/> is custom.
		/// </summary>
		[XmlAttribute]
		public bool IsCustom{
			get{
				return _isCustom;
			}
			set{
				_isCustom = value;
			}
		}
		/// <summary>
		/// Gets or sets the sorting for the fill operation.
		/// </summary>
		[XmlAttribute]
		public virtual string FillSort
		{
			get
			{
				return _fillSort;
			}
			set
			{
				if (value == null)
					value = "";
				// FillSort is always non-null and trimmed, so callers can test Length for
				// emptiness.
				_fillSort = value.Trim();
			}
		}  

		
	}
	
	/// <summary>
	/// Represents a collection of <see cref="FilterCondition"/> objects.
	/// </summary>
	[Serializable]
	public class FilterConditions:System.Collections.CollectionBase, IMemberTypeEncoder
	{
		/// <summary>
		/// Both the short tag and the full type name map to FilterCondition, so XML written with
		/// either name can be read.
		/// </summary>
		private static MemberTypeEncoderHelper _encoder = new MemberTypeEncoderHelper(new object[,]{
																																										{typeof(FilterCondition), "sql"},
																																										{typeof(FilterCondition), "C1.Data.FilterCondition"}});
		#region Implementation of the IMemberTypeEncoder
		/// <summary>
		/// Converts an instance of the specified member type to a string.
		/// </summary>
		/// <param name="o">
		/// An instance of the specified type.
		/// </param>
		/// <returns>
		/// A string that represents the specified instance.
		/// </returns>
		public string TypeToString(object o)
		{
			return _encoder.TypeToString(o);
		}
		/// <summary>
		/// Converts a string to an instance of a specified member type.
		/// </summary>
		/// <param name="str">
		/// A string that represents an instance of a specified type
		/// </param>
		/// <returns>
		/// An instance of a specified member type.
		/// </returns>
		public Type StringToType(string str)
		{
			return _encoder.StringToType(str);
		}
		#endregion Implementation of the IMemberTypeEncoder

		public FilterConditions(){}

		/// <summary>
		/// Gets a <see cref="FilterCondition"/> for a specified index.
		/// </summary>
		public FilterCondition this[int index]
		{
			get{return(FilterCondition)List[index];}
		}
		/// <summary>
		/// Adds the <see cref="FilterCondition"/> to the collection.
		/// </summary>
		/// <param name="obj">New filter condition.</param>
		public void Add(FilterCondition obj)
		{
			List.Add(obj);
		}

		internal static string GetFillSort(FilterConditions filters, TableView tableView)
		{
			if (tableView == null)
				return "";
			string sort = "";
			for(int i = 0; (filters != null) && (i < filters.Count); i++)
			{
				FilterCondition fc = filters[i];

				// The first condition for the view with a non-empty FillSort wins; otherwise the
				// view's own FillSort is used.
				if ((fc.TableView != null) && (fc.TableView.Name == tableView.Name) && (fc.FillSort.Length != 0))
				{
					sort = fc.FillSort;
					break;
				}
			}
			if (sort.Length == 0)
				sort = tableView.FillSort;
			return sort;
		}
	}
	/// <summary>
	/// Represents a serializable filter conditions.
	/// </summary>
	public class SerializableFilterConditions
	{
// ReSharper disable InconsistentNaming
		/// <summary>
		/// Gets or sets the filter conditions.
		/// </summary>
		public FilterConditions FilterConditions;
// ReSharper restore InconsistentNaming
		/// <summary>
		/// Initializes a new instance of the <see cref="SerializableFilterConditions"/> class.
		/// </summary>
		/// <param name="filters">
		/// The <see cref="FilterConditions"/> to use.
		/// </param>
		public SerializableFilterConditions(FilterConditions filters)
		{
			FilterConditions = filters;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="SerializableFilterConditions"/> class.
		/// </summary>
		public SerializableFilterConditions()
		{
			FilterConditions = new FilterConditions();
		}
		/// <summary>
		/// Serializes the filter conditions.
		/// </summary>
		/// <returns>
		/// The serialized filter conditions.
		/// </returns>
		internal string ToXml()
		{
			MemoryStream stream = new MemoryStream();
			Serializer serializer = new Serializer();
			serializer.Serialize(stream, this, null);
			MemoryStream convStream = new MemoryStream(stream.GetBuffer()); 
			stream.Close();

			// Take to string
			StreamReader sr = new StreamReader(convStream);
			string outputString = sr.ReadToEnd();
			// GetBuffer returns the whole buffer including its unused capacity, so the trailing
			// NUL padding is trimmed off.
			outputString = outputString.TrimEnd("\0".ToCharArray());
			sr.Close();
			convStream.Close();
			return outputString;
		}

		/// <summary>
		/// Deserializes <see cref="FilterConditions"/>.
		/// </summary>
		/// <param name="serializedFilterConditions">
		/// The string with serialized <see cref="FilterConditions"/>.
		/// </param>
		/// <param name="diagram">
		/// The <see cref="Diagram"/> to use.
		/// </param>
		/// <returns>
		/// The deserialized filter conditions.
		/// </returns>
		internal static FilterConditions FromXml(string serializedFilterConditions, Diagram diagram)
		{
			// Put string to stream
			var stream = new MemoryStream();
			var sw = new StreamWriter(stream);
			sw.Write(serializedFilterConditions);
			sw.Close();

			// The buffer may carry NUL padding past the written text; the deserializer reads the
			// whole buffer.
			MemoryStream newStream = new MemoryStream(stream.GetBuffer());
			stream.Close();

			var serializer = new Serializer();
			var legacyStuff = (SerializableFilterConditions)serializer.Deserialize(
															newStream, typeof(SerializableFilterConditions));
			newStream.Close();
			if (legacyStuff == null)
				return new FilterConditions();
			foreach (FilterCondition filter in legacyStuff.FilterConditions)
				filter.ResolveTableView(diagram);
			return legacyStuff.FilterConditions;
		}

	}




	internal abstract class RowsetFetcher
	    {
	        protected C1.Data.Internal.DiagramSession diagramSession;
	        protected TableView tableView;
	        protected BaseRowset rowset;
	        protected DataReader reader;
	        protected C1.Data.SchemaObjects.Connection connection;
	
	        protected ArrayList collectedRows;
	        protected ArrayList rawRows;
	
	        internal abstract void PrepareFetch(FilterConditions filters,VirtualFetchInfo virtualFetchStartRange, int rowsLimit, int byVirtual);
	        internal abstract int  FetchRows(DataReader reader, bool beginLoading);
	
	        internal RowsetFetcher(C1.Data.Internal.DiagramSession diagramSession, TableView diagEntity, BaseRowset rowset, C1.Data.SchemaObjects.Connection connection)
	        {
	            this.diagramSession  = diagramSession;
	            tableView            = diagEntity;
	            this.rowset          = rowset;
	            this.connection      = connection;
	        }
	

	internal virtual int Fetch(FilterConditions filters, VirtualFetchInfo virtualFetchStartRange, int rowsLimit, int byVirtual)
	        {
	            PrepareFetch(filters, virtualFetchStartRange, rowsLimit, byVirtual);
	            OpenReader();

	            // A negative limit means fetch backward; only its magnitude counts rows, and 0
	            // means no limit.
	            int absValRowsLimit = rowsLimit < 0 ? -rowsLimit : rowsLimit;
	            int rowsCount = 0;
	            try
	            {
	                while (((rowsLimit == 0) || (rowsCount < absValRowsLimit)) && ReadNext(rowsCount == 0))
	                {
	                    rowsCount++;
	                    if (rawRows != null)
	                        ReadRawRows(reader);
	                    else
	                        FetchRows(reader, rowsLimit != 0);
	                }
	            }
            finally
	            {
	                CloseReader();
	            }
	            return rowsCount;
	        }
	

	internal virtual void OpenReader()
	        {
	            if (reader != null)
	                reader.BeginRead();
	        }
	

	internal virtual void CloseReader()
	        {
	            if (reader != null)
	                reader.Close();
	            reader = null;
	        }
	

	internal virtual bool ReadNext(bool isFirst)
	        {
	            return reader.ReadLoadData(isFirst);
	        }
	

	internal virtual void SaveRows(IList loadableRowSet, bool fetchAhead)
	        {
	
	            foreach (object[] rowsArr in loadableRowSet)
	            {
	                RowProxy row = rowset.AddRow(rowsArr);
	
	                if (!fetchAhead)
	                    row.SuspendNotifications();
	            }
	        }
	

	internal virtual void ReadRawRows(DataReader dataReader)
	        {
	            // Create an array of records.
	            object[] rowItems = new object[reader.FieldCount];

	            // Move across the records in this line of the query results.
	            for (int dataField = 0; dataField < reader.FieldCount; dataField++)
	            {
	                // Copy the source data to the target array. 
	                rowItems[dataField] = reader[dataField];
	            }
	            rawRows.Add(rowItems);
	        }
	

	internal void FetchPage(FilterConditions filters, ref VirtualFetchInfo virtualFetchStartRange)
	        {
	            // The segment is rounded up to an even size so it splits into two equal halves
	            // around the key; for example, 7 becomes 8, giving 4 rows before and 4 after.
	            int segmentSize = virtualFetchStartRange == null ? tableView.CachedSegmentSize : virtualFetchStartRange.SegmentSize;
	            if (segmentSize % 2 != 0)
	                segmentSize++; //If odd, then increase by 1
	
	            if (segmentSize == 0)
	            {
	                Fetch(filters, null, 0, 0);
	                return;
	            }
	
	            collectedRows            = null;
	            rawRows                  = null;
	
	            if (virtualFetchStartRange == null)
	            {
	                string fillSort = FilterConditions.GetFillSort(filters, tableView);
	                virtualFetchStartRange = new VirtualFetchInfo(tableView.Name, tableView.CachedSegmentSize, new KeyValue(true, false, rowset), fillSort);
	            }
	            // define page to fetch aligned by half (force fetch-ahead) 
	            int rowsToFetchForEachParts = virtualFetchStartRange.KeyValue.BOF || virtualFetchStartRange.KeyValue.EOF ? segmentSize : segmentSize / 2;
	
	
	            virtualFetchStartRange.BOF = virtualFetchStartRange.KeyValue.BOF;
	            virtualFetchStartRange.EOF = virtualFetchStartRange.KeyValue.EOF;

	            ArrayList rowCollectionBefore = new ArrayList();
	            ArrayList rowCollectionAfter  = new ArrayList();
	
	
	            int rowsFetchedPartsSum = 0;
	            int rowsFetchedPartAfter = 0;
	            // step 1: fetch before current one
            if (!virtualFetchStartRange.KeyValue.BOF)
	            {
	                rowsFetchedPartsSum += LoadVirtualParts(rowCollectionBefore, filters, virtualFetchStartRange, -rowsToFetchForEachParts);
	
	                if (rowsFetchedPartsSum < rowsToFetchForEachParts)
	                    virtualFetchStartRange.BOF = true;
	            }
	
	            // step 2: fetch after current one
	            if (!virtualFetchStartRange.KeyValue.EOF)
	            {
	                // The after-part gets whatever the before-part left unused; with a segment of
	                // 8 and 3 rows found before the key, up to 5 rows are fetched after it.
	                int rowsLimit = segmentSize - rowsFetchedPartsSum;
					rowsFetchedPartAfter = LoadVirtualParts(rowCollectionAfter, filters, virtualFetchStartRange, rowsLimit);
					rowsFetchedPartsSum += rowsFetchedPartAfter;

	                if (rowsFetchedPartAfter < rowsLimit)
	                    virtualFetchStartRange.EOF = true;
	            }

	            // step 3: fetch before current one, because of end-of-result-set
	            if ((rowsFetchedPartsSum < segmentSize) && (!virtualFetchStartRange.BOF))
	            {
	                rowCollectionBefore.Clear();
	
	                int rowsLimit = segmentSize - rowsFetchedPartAfter; 
	                int rowsFetchedPartBefore = LoadVirtualParts(rowCollectionBefore, filters, virtualFetchStartRange, -rowsLimit);
	                if (rowsFetchedPartBefore < rowsLimit)
	                    virtualFetchStartRange.BOF = true;
	            }
	            // Backward fetches return rows nearest-first, so they are reversed to restore
	            // ascending order before saving.
	            rowCollectionBefore.Reverse();
	            SaveRows(rowCollectionBefore, true);
	            SaveRows(rowCollectionAfter, true);
	        }
	

	private int LoadVirtualParts(ArrayList rowCollection, FilterConditions filters, VirtualFetchInfo virtualFetchStartRange, int rowsToFetch)
	        {
	            int rowsFetchedSum = 0;
	            int columnsCount = virtualFetchStartRange.KeyValue.Count;
	
	            collectedRows = rowCollection;
	
	            if (columnsCount == 0)
	            {
	                rowsFetchedSum = Fetch(filters, null, rowsToFetch, 0);
	            }
	            else
	            {
	                int absRowsToFetch = rowsToFetch < 0 ? -rowsToFetch : rowsToFetch;
	                int curRowsToFetch = rowsToFetch;
	
	                // The key is widened one column at a time, from all columns down to 1, until
	                // enough rows arrive; for each pass the sign of the limit keeps the direction.
	                for (int segColumn = columnsCount; (segColumn > 0) && (absRowsToFetch > 0); segColumn--)
	                {
	                    int rowsFetched = Fetch(filters, virtualFetchStartRange, curRowsToFetch, segColumn);
	
	                    // add to rowsFetchedSum
	                    rowsFetchedSum += rowsFetched;
	
	                    absRowsToFetch -= rowsFetched;
	
	                    curRowsToFetch = rowsToFetch < 0 ? -absRowsToFetch : absRowsToFetch;
	
	
	                }
	            }
	            collectedRows = null;
	            return rowsFetchedSum;
	        }

	        internal C1.Data.Internal.DiagramSession DiagramSession
	        {
	            get
	            {
	                return diagramSession;
	            }
	        }

	        internal TableView TableView
	        {
	            get
	            {
	                return tableView;
	            }
	        }

	        internal BaseRowset Rowset
	        {
	            get
	            {
	                return rowset;
	            }
	        }

	        internal C1.Data.SchemaObjects.Connection Connection
	        {
	            get
	            {
	                return connection;
	            }
	        }

	        internal DataReader Reader
	        {
	            get
	            {
	                return reader;
	            }
	        }
	
    }
}
