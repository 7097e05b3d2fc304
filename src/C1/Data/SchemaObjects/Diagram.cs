namespace C1.Data.SchemaObjects
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.IO;
	using System.Drawing.Design;
	using System.Xml.Serialization;
	using App.Data;
	using C1.Util;
	using C1.Util.Localization;
	using C1.Util.Xml.Serialization;

	/// <summary>
	///		Diagram of tables and relations, shown on a diagram tab.
	///		This is the base class for DataSetDef and CompositeTableDef.
	/// </summary>
	public abstract class Diagram
	{
		//--------------------------------------------
		//----- fields -------------------------------

		/// <summary>
		/// For internal use only: the schema containing the diagram.
		/// </summary>
		protected Schema	m_schema;

		/// <summary>
		/// Starts empty rather than null, because ToString and GetHashCode use the name directly.
		/// </summary>
		private string	m_name			= "";
				
		private TableViewCollection m_tableViews;
		private ViewRelationCollection m_viewRelations;

		//---------------------------------------------
		//----- instance construction and destruction -

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="schema">Schema the diagram belongs to.</param>
		public Diagram(Schema schema)
		{
			m_schema = schema;
			m_tableViews = new TableViewCollection(this);
			m_viewRelations = new ViewRelationCollection(this);
		}

		/// <summary>
		///	Default constructor used by the designer to create diagram instances
		/// </summary>
		/// <remarks>
		///	This constructor always leaves the schema member set to null,
		/// the caller should attach the schema afterwards. <br/>
		/// This constructor is only required for the designer serializer to build a diagram,
		/// <i>regular users should never call this</i>, as it also builds the internal collections.
		/// </remarks>
		public Diagram() 
		{		
			// Unlike the other constructor, this one leaves m_schema null. SetSchema must run
			// before Schema-dependent calls such as CollectTablesAndRelations.
			m_tableViews = new TableViewCollection(this);
			m_viewRelations = new ViewRelationCollection(this);
		}

		//---------------------------------------------
		//----- element events/properties ------------

		/// <summary>
		/// String representation of the diagram.
		/// </summary>
		public override string ToString()
		{
			return m_name;
		}

		/// <summary>
		/// Hash function.
		/// </summary>
		public override int GetHashCode()
		{
			// The hash follows the name, so renaming a diagram that sits in a hashed collection
			// changes its hash.
			return m_name.GetHashCode();
		}
		
		/// <summary>
		/// Rebinds every table view and view relation to this diagram before refreshing, because
		/// RefreshTableViews reads relations through the newly attached schema. If the refresh ran
		/// first, views would resolve relations against the old or null schema.
		/// </summary>
		internal virtual void SetSchema(Schema schema)
		{
			m_schema = schema;

			foreach (TableView view in m_tableViews)
				view.RebindDiagram(this);

			foreach (ViewRelation viewRelation in m_viewRelations)
				viewRelation.RebindDiagram(this);

			// Runs last so each view recomputes its relations only after every view and view
			// relation has been rebound.
			RefreshTableViews();
		}

		/// <summary>
		/// Called after the schema changes so that each table view rebuilds its relation list. An
		/// empty diagram does nothing.
		/// </summary>
		internal void RefreshTableViews()
		{
			foreach (TableView tableView in m_tableViews)
				tableView.RefreshRelations();
		}

		/// <summary>
		/// Adds all tables and relations displayed in the diagram to the collection provided as parameters
		/// </summary>
		/// <remarks>
		/// It can be used to build a list of tables and relations used by a BindableDiagram
		/// </remarks>
		/// <param name="tables">collection that will be filled with the diagram tables</param>
		/// <param name="relations">collection that will be filled with the relations between those tables</param>
		internal void CollectTablesAndRelations(ArrayList tables, ArrayList relations)
		{
			// Tables are added without duplicates, so a table shown both here and inside a
			// composite table's diagram appears only once. The recursion into a composite table's
			// own diagram passes null for relations, so nested diagrams add only tables.
			foreach (TableView tableView in m_tableViews)
			{
				Table table = tableView.Table;
				if (!tables.Contains(table))
					tables.Add(table);
				// A composite table drags in all the tables from its own diagram. For example, a
				// view of composite C whose diagram shows A and B adds C, A and B.
				CompositeTable compTable = table as CompositeTable;
				if (compTable!=null)
					compTable.CompositeTableDef.CollectTablesAndRelations(tables,null);
			}
			// Relations are gathered once, after the full set of tables, nested ones included, is
			// known. A relation then qualifies even when one end is a table that only a nested
			// diagram shows. This pass needs m_schema to be set.
			if (relations!=null)
			{		
				foreach (Relation rel in m_schema.Relations)
				{
					// Relations with a missing end are skipped, as are relations to a table this
					// diagram does not reach.
					if (rel.Parent!=null && rel.Child!=null && 
						tables.Contains(rel.Parent) && 
						tables.Contains(rel.Child))
						relations.Add(rel);
				}
			}
		}

		//---------------------------------------------
		//----- table ADO.NET properties		--------

		/// <summary>
		/// Gets a reference to the containing schema object.
		/// </summary>
		[LocalizedDescription("Diagram.Schema", "Gets the schema the diagram belongs to.")]
		[LocalizedCategory("Schema")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Schema Schema
		{
			get
			{
				return m_schema;
			}
		}

		/// <summary>
		/// Gets or sets the name of the diagram object.
		/// </summary>
		[XmlAttribute()]
		[LocalizedCategory("Schema")]
		[LocalizedDescription("Diagram.Name", "Gets or sets the name of the diagram object.")]
		public virtual string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
				// The designer is told after the field changes, so a listener that reads Name sees
				// the new value.
				SchemaManager.NotifyDiagramRenamed(this);
			}
		}

		/// <summary>
		/// Gets the collection of table views.
		/// </summary>
		[CollectionElementType(typeof(TableView))]
		[LocalizedDescription("Diagram.TableViews", "Gets the collection of table views.")]
		[LocalizedCategory("Schema")]
		[Browsable(false)]
		public virtual TableViewCollection TableViews
		{
			get
			{
				return m_tableViews;	
			}
		}

		/// <summary>
		/// Gets the collection of view relations.
		/// </summary>
		[CollectionElementType(typeof(ViewRelation))]
		[LocalizedDescription("Diagram.ViewRelations", "Gets the collection of view relations.")]
		[LocalizedCategory("Schema")]
		[Browsable(false)]
		public virtual ViewRelationCollection ViewRelations
		{
			get
			{
				return m_viewRelations;	
			}
		}
	}


	/// <summary>
	/// Diagrams displaying tables and relations. Used to show table views and populate Dataset objects.
	/// </summary>
	public class DataSetDef: Diagram
	{
		/// <summary>
		/// Each data set gets its own settings objects. The setters below accept any value, null
		/// included.
		/// </summary>
		private CacheProperties m_cacheProperties = new CacheProperties();
		private FieldDefaults m_fieldDefaults = new FieldDefaults();

		/// <summary>
		/// Constructor (for the Schema Designer only).
		/// </summary>
		/// <param name="schema">Schema the DataSetDef belongs to.</param>
		public DataSetDef(Schema schema): base(schema)
		{
			// implicitly add the DataSetDef to the schema
			if (m_schema!=null)
				m_schema.DataSetDefs.Add(this);
		}

		///<summary>
		///	Default constructor used by the designer to create DataSetDef instances
		///</summary>
		/// <remarks>
		///	This constructor always leaves the schema member set to null,
		/// the caller should attach the schema afterwards. <br/>
		/// This constructor is only required for the designer serializer to build a diagram,
		/// <i>regular users should never call this</i>, as it also builds the internal collections.
		/// </remarks>
		public DataSetDef(): base()
		{
		}


		/// <summary>
		/// Access the XML element CacheSettings.
		/// </summary>
		[LocalizedDescription("DataSetDef.CacheProperties", "Gets the CacheProperties object containing cache settings.")]
		public CacheProperties CacheProperties
		{
			get
			{
				return m_cacheProperties;
			}
			set
			{
				m_cacheProperties = value;
			}
		}

		/// <summary>
		/// Access the XML element FieldDefaults.
		/// </summary>
		[LocalizedDescription("DataSetDef.FieldDefaults", "Gets the FieldDefaults object containing default settings used for fields accessed through this data set.")]
		public FieldDefaults FieldDefaults
		{
			get
			{
				return m_fieldDefaults;
			}
			set
			{
				m_fieldDefaults = value;
			}
		}
	}

	#region Settings

	/// <summary>
	/// Class used to hold all cache settings used in a DataSetDef.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class CacheProperties
	{
		/// <summary>
		/// The constants feed both the field initializers and the DefaultValue attributes. Keeping
		/// them in one place means a value equal to the default is treated as the default when the
		/// object is serialized or shown in a property grid.
		/// </summary>
		const int		m_defaultPoolSize = 10;
		/// <summary>
		/// Zero means the request waits indefinitely for a pooled object.
		/// </summary>
		const int		m_defaultPoolTimeout = 0;
		const CacheModeEnum	m_defaultCacheMode = CacheModeEnum.InWebForms;
		const CacheStorageEnum	m_defaultCacheStorage = CacheStorageEnum.File;
		const bool		m_defaultCacheCompressed = false;
		const string	m_defaultCacheStoragePath = "";
		const int		m_defaultMaxCount = 50;
		const CacheStorageEnum m_defaultChangesCacheStorage = CacheStorageEnum.File;
		const bool		m_defaultChangesCacheCompressed = false;
		const string	m_defaultChangesCacheStoragePath = "";

		private int		m_poolSize			= m_defaultPoolSize;
		private int		m_poolTimeout		= m_defaultPoolTimeout;
		private CacheModeEnum		m_cacheMode			= m_defaultCacheMode;
		private CacheStorageEnum	m_cacheStorage		= m_defaultCacheStorage;
		private bool				m_cacheCompressed	= m_defaultCacheCompressed;
		private string				m_cacheStoragePath	= m_defaultCacheStoragePath;
		private int					m_maxCount			= m_defaultMaxCount;
		private CacheStorageEnum	m_changesCacheStorage		= m_defaultChangesCacheStorage;
		private bool				m_changesCacheCompressed	= m_defaultChangesCacheCompressed;
		private string				m_changesCacheStoragePath	= m_defaultChangesCacheStoragePath;

		/// <summary>
		///	Default constructor
		/// </summary>
		public CacheProperties()
		{
		}

		/// <summary>
		/// Gets or sets the maximum number of data set objects that can be used simultaneously 
		/// for fetching data by different threads on a server.
		/// </summary>
		/// <remarks>
		/// If a thread requests a data set object while the pool is full, the request will be blocked
		/// until one of the data set objects becomes available or until a PoolTimeout interval has passed.
		/// Then an exception will be thrown.
		/// </remarks>					
		[DefaultValue(m_defaultPoolSize)]
		[XmlAttribute()]
		[LocalizedDescription("CacheProperties.PoolSize", "Gets or sets the maximum number of data set objects that can be used simultaneously for fetching data by different threads on a server.")]
		public int PoolSize
		{
			get	{ return m_poolSize; }
			set	{ m_poolSize = value; } 
		}

		/// <summary>
		/// Gets or sets the number of seconds to wait while all existing data set objects are busy serving 
		/// other threads on the server and a new object cannot be created because there the PoolSize limit is already reached. 
		/// PoolTimeout = 0 means wait indefinitely.
		/// </summary>					
		[DefaultValue(m_defaultPoolTimeout)]
		[XmlAttribute()]
		[LocalizedDescription("CacheProperties.PoolTimeout", "Gets or sets the number of seconds to wait while all existing data set objects are busy serving other threads on the server and a new object cannot be created because there the PoolSize limit is already reached. PoolTimeout = 0 means wait indefinitely.")]
		public int PoolTimeout
		{
			get	{ return m_poolTimeout; }
			set	{ m_poolTimeout = value; }
		}
		
		/// <summary>
		/// Gets or sets a value indicating under what conditions caching is enabled.
		/// </summary>					
		[XmlAttribute()]
		[DefaultValue(m_defaultCacheMode)]
		[LocalizedDescription("CacheProperties.CacheMode", "Gets or sets a value indicating under what conditions caching is enabled.")]
		public CacheModeEnum CacheMode
		{
			get	{ return m_cacheMode; }
			set	{ m_cacheMode = value; }
		}

		/// <summary>
		/// Gets or sets the storage medium used to cache data.
		/// </summary>					
		[XmlAttribute()]
		[DefaultValue(m_defaultCacheStorage)]
		[LocalizedDescription("CacheProperties.CacheStorage", "Gets or sets the storage medium used to cache data.")]
		public CacheStorageEnum CacheStorage
		{
			get	{ return m_cacheStorage; }
			set	{ m_cacheStorage = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the data in cache should be compressed.
		/// </summary>					
		[XmlAttribute()]
		[DefaultValue(m_defaultCacheCompressed)]
		[LocalizedDescription("SessionCacheProperties.CacheCompressed", "Gets or sets a value indicating whether the data in cache should be compressed.")]
		public bool CacheCompressed
		{
			get	{ return m_cacheCompressed; }
			set	{ m_cacheCompressed = value; }
		}

		/// <summary>
		/// Gets or sets the path for storing cache data files, if CacheStorage = File.
		/// </summary>					
		[XmlAttribute()]
		[DefaultValue(m_defaultCacheStoragePath)]
		[LocalizedDescription("CacheProperties.CacheStoragePath", "Gets or sets the path for storing cache data files, if CacheStorage = File.")]
		public string CacheStoragePath
		{
			get	{ return m_cacheStoragePath; }
			set	{ m_cacheStoragePath = value; }
		}

		/// <summary>
		/// Gets or sets the maximum number of data sets that can be stored in the cache for this DataSetDef.
		/// </summary>					
		[XmlAttribute()]
		[DefaultValue(m_defaultMaxCount)]
		[LocalizedDescription("CacheProperties.MaxCount", "Gets or sets the maximum number of data sets that can be stored in the cache for this DataSetDef.")]
		public int MaxCount
		{
			get	{ return m_maxCount; }
			set	{ m_maxCount = value; }
		}
		
		/// <summary>
		/// Gets or sets the storage medium used to cache changes made by the user.
		/// </summary>					
		[DefaultValue(m_defaultChangesCacheStorage)]
		[XmlAttribute()]
		[LocalizedDescription("CacheProperties.ChangesCacheStorage", "Gets or sets the storage medium used to cache changes made by the user.")]
		public CacheStorageEnum ChangesCacheStorage
		{
			get	{ return m_changesCacheStorage; }
			set	{ m_changesCacheStorage = value; }
		}

		/// <summary>
		/// Gets or sets a value indicationg whether the cached changes should be compressed.
		/// </summary>					
		[DefaultValue(m_defaultChangesCacheCompressed)]
		[XmlAttribute()]
		[LocalizedDescription("SessionCacheProperties.ChangesCacheCompressed", "Gets or sets a value indicationg whether the cached changes should be compressed.")]
		public bool ChangesCacheCompressed
		{
			get	{ return m_changesCacheCompressed; }
			set	{ m_changesCacheCompressed = value; }
		}

		/// <summary>
		/// Gets or sets the path for storing cached changes, if ChangesCacheMode = File.
		/// </summary>					
		[XmlAttribute()]
		[DefaultValue(m_defaultChangesCacheStoragePath)]
		[LocalizedDescription("CacheProperties.ChangesCacheStoragePath", "Gets or sets the path for storing cached changes, if ChangesCacheMode = File.")]
		public string ChangesCacheStoragePath
		{
			get	{ return m_changesCacheStoragePath; }
			set	{ m_changesCacheStoragePath = value; }
		}
	}

	/// <summary>
	/// Class used to hold default field settings.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class FieldDefaults
	{
		private bool m_convertNullToEmpty = false;
		private bool m_convertEmptyToNull = false;
		
		/// <summary>
		/// Access the XML element ConvertNullToEmpty.
		/// </summary>
		[XmlAttribute()]
		[DefaultValue(false)]
		[LocalizedDescription("FieldDefaults.ConvertNullToEmpty", "Gets or sets a value indicating whether DbNull values of string fields are returned as empty strings.")]
		public bool ConvertNullToEmpty
		{
			get
			{
				return m_convertNullToEmpty;
			}
			set
			{
				m_convertNullToEmpty = value;
			}
		}

		/// <summary>
		/// Access the XML element ConvertEmptyToNull.
		/// </summary>
		[XmlAttribute()]
		[DefaultValue(false)]
		[LocalizedDescription("FieldDefaults.ConvertEmptyToNull", "Gets or sets a value indicating whether empty strings are stored as DbNull values for string fields.")]
		public bool ConvertEmptyToNull
		{
			get
			{
				return m_convertEmptyToNull;
			}
			set
			{
				m_convertEmptyToNull = value;
			}
		}
	}

	#endregion

	#region Composite table

	/// <summary>
	/// Represents a composite table diagram.
	/// </summary>
	public class CompositeTableDef: Diagram
	{
		/// <summary>
		/// For internal use only: the composite table the diagram belongs to (if any).
		/// </summary>
		private CompositeTable m_compositeTable;

		/// <summary>
		/// Holds the name read during deserialization until SetSchema can look up the table. The
		/// getter for CompositeTableName does not return this field.
		/// </summary>
		private string m_compositeTableName = "";

		/// <summary>
		/// Constructor (for the Schema Designer only).
		/// </summary>
		/// <param name="compositeTable">Composite table the CompositeTableDef belongs to.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public CompositeTableDef(CompositeTable compositeTable): base(compositeTable.Schema)
		{
			m_compositeTable = compositeTable;
		}

		///<summary>
		///	Default constructor used by the designer to create CompositeTableDef instances
		///</summary>
		/// <remarks>
		///	This constructor always leaves the schema member set to null,
		/// the caller should attach the schema afterwards. <br/>
		/// This constructor is only required for the designer serializer to build a diagram,
		/// <i>regular users should never call this</i>, as it also builds the internal collections.
		/// </remarks>
		/// <seealso cref="C1.Data.SchemaObjects.CompositeTable.AttachToSchema"/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public CompositeTableDef(): base()
		{
		}


		internal override void SetSchema(Schema schema)
		{
			base.SetSchema(schema);			
			// The lookup runs after base.SetSchema, so the schema is attached first. If no table
			// has the stored name, m_compositeTable is left unchanged. If the table with that name
			// is not a CompositeTable, the as cast sets it to null.
			if (m_schema!=null && m_schema.Tables.IndexOf(m_compositeTableName)!=-1)
				m_compositeTable = m_schema.Tables[m_compositeTableName] as CompositeTable;
		}

		/// <summary>
		/// Gets the composite table the diagram belongs to.
		/// </summary>
		[LocalizedDescription("CompositeTableDef.CompositeTable", "Gets the composite table the diagram belongs to.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedCategory("Schema")]
		public CompositeTable CompositeTable
		{
			get
			{
				return m_compositeTable;
			}
		}
		
		/// <summary>
		/// Serialize the composite table name as a workaround to have composite tables and diagrams
		/// handled independently but maintaining relations 
		/// </summary>
		/// <remarks>
		/// This property should not be directly accessed but is required for serialization by the 
		/// designer. 
		/// Use the CompositeTable property to access the composite table object properties.
		/// </remarks>
		/// <seealso cref="C1.Data.SchemaObjects.CompositeTable.CompositeTableDef" />
		/// <seealso cref="C1.Data.SchemaObjects.CompositeTableDef.CompositeTable" />
		[XmlAttribute()]
		[Browsable(false)]		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string CompositeTableName
		{
			get
			{
				// Reports the live table's name and falls back to empty when the table is not
				// bound. The stored m_compositeTableName is ignored here.
				return (this.m_compositeTable!=null ? this.m_compositeTable.Name : "");
			}
			set
			{
				m_compositeTableName = value;
			}
		}
	
		/// <summary>
		/// Gets the collection of table views.
		/// </summary>
		[CollectionElementType(typeof(CompositeDefView))]
		public override TableViewCollection TableViews
		{
			get
			{
				return base.TableViews;
			}
		}

		/// <summary>
		/// Gets the collection of view relations.
		/// </summary>
		[CollectionElementType(typeof(CompositeDefRelation))]
		public override ViewRelationCollection ViewRelations
		{
			get
			{
				return base.ViewRelations;
			}
		}
	}
	#endregion
	
	#region Collections

	/// <summary>
	/// Collection of TableView's.
	/// </summary>
	public class TableViewCollection : CollectionBase
	{
		private Diagram m_diagram;

		/// <summary>
		/// Constructor (for the Schema Designer only).
		/// </summary>
		/// <param name="diagram">Diagram the TableViewCollection belongs to.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TableViewCollection(Diagram diagram)
		{
			m_diagram = diagram;
		}
		/// <summary>
		/// Access collection element by index.
		/// </summary>
		public TableView this[int index]
		{
			get
			{
				return (TableView)(List[index]);
			}
		}

		/// <summary>
		/// Returns the index of a TableView with a given name.
		/// </summary>
		public int IndexOf(string name)
		{
			// Names are compared ignoring case, and the first match wins when duplicates exist.
			for (int i=0; i<Count; i++)
				if (String.Compare(this[i].Name,name,true)==0)
					return i;
			return -1;
		}
	
		/// <summary>
		/// Returns the index of a given TableView.
		/// </summary>
		public int IndexOf(TableView tableView)
		{
			for (int i=0; i<Count; i++)
				if (this[i]==tableView)
					return i;
			return -1;
		}
		
		/// <summary>
		/// Get a TableView with a given name.
		/// </summary>
		public TableView this[string name]
		{
			get
			{
				int index = IndexOf(name);
				if (index==-1)
					return null;
				else
					return this[index];
			}
		}

		/// <summary>
		/// Add a TableView to the collection.
		/// </summary>
		public void Add(TableView obj)
		{
			// The view is bound to its diagram before insertion. That way the insert notification
			// from OnInsertComplete already sees the diagram.
			obj.SetDiagram(m_diagram);
			List.Add(obj);
		}

		/// <summary>
		/// Invoked after a view is added to the collection.
		/// Notifies Schema Designer of the change.
		/// </summary>
		protected override void OnInsertComplete(Int32 index, Object value)
		{
			// This runs for any insertion through List, not only through Add. A value that is not
			// a TableView throws here after it has already been inserted.
			TableView tableView = (TableView)value;
			SchemaManager.NotifyDiagramTableInserted(tableView);
		}

		/// <summary>
		/// Invoked after a view is removed from the collection.
		/// Notifies Schema Designer of the change.
		/// </summary>
		protected override void OnRemoveComplete(Int32 index, Object value)
		{
			TableView tableView = (TableView)value;
			SchemaManager.NotifyDiagramTableRemoved(tableView);
		}
	}

	/// <summary>
	/// Collection of ViewRelation objects.
	/// </summary>
	public class ViewRelationCollection : CollectionBase
	{
		private Diagram m_diagram;

		/// <summary>
		/// Constructor (for the Schema Designer only).
		/// </summary>
		/// <param name="diagram">Diagram the ViewRelationCollection belongs to.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ViewRelationCollection(Diagram diagram)
		{
			m_diagram = diagram;
		}

		/// <summary>
		/// Access collection element by index.
		/// </summary>
		public ViewRelation this[int index]
		{
			get
			{
				return (ViewRelation)(List[index]);
			}
		}

		/// <summary>
		/// Returns the index of a ViewRelation with a given name.
		/// </summary>
		public int IndexOf(string name)
		{
			for (int i=0; i<Count; i++)
				if (String.Compare(this[i].Name,name,true)==0)
					return i;
			return -1;
		}
	
		/// <summary>
		/// Returns the index of a given ViewRelation.
		/// </summary>
		public int IndexOf(ViewRelation viewRelation)
		{
			for (int i=0; i<Count; i++)
				if (this[i]==viewRelation)
					return i;
			return -1;
		}
		
		/// <summary>
		/// Get ViewRelation with a given name.
		/// </summary>
		public ViewRelation this[string name]
		{
			get
			{
				int index = IndexOf(name);
				if (index==-1)
					return null;
				else
					return this[index];
			}
		}

		/// <summary>
		/// Add a ViewRelation to the collection.
		/// </summary>
		public void Add(ViewRelation obj)
		{
			// Unlike TableViewCollection.Add, this does not bind the item to the diagram. Items
			// must be rebound elsewhere, as SetSchema does.
			List.Add(obj);
		}

		/// <summary>
		/// Invoked after a view is added to the collection.
		/// Notifies Schema Designer of the change.
		/// </summary>
		protected override void OnInsertComplete(Int32 index, Object value)
		{
			ViewRelation viewRelation = (ViewRelation)value;
			SchemaManager.NotifyDiagramRelationInserted(viewRelation);
		}

		/// <summary>
		/// Invoked after a view is removed from the collection.
		/// Notifies Schema Designer of the change.
		/// </summary>
		protected override void OnRemoveComplete(Int32 index, Object value)
		{
			ViewRelation viewRelation = (ViewRelation)value;
			SchemaManager.NotifyDiagramRelationRemoved(viewRelation);
		}
	}

	#endregion
}
