using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using App.Data;
using C1.Data.Designer;
using C1.Util.Xml.Serialization;
using C1.Util.Localization;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// Represents an object in the schema that is based on a table (entity).
	/// </summary>
	public class TableView : BaseTable
	{
		/// <summary>
		/// Holds the table name read from XML until RebindDiagram resolves it into _table; the
		/// TableName getter reports _table, not this field.
		/// </summary>
		private string _tableName = "";

		private Diagram _diagram;
		private Table _table;
		private string _name = "";
		private string _alias = "";
		private string _fillSort = "";
		private bool _fillIgnore;
		private bool _autoEndAddNew = true;
		private ViewRelationCollection _parents;
		private ViewRelationCollection _children;
		private TableViewFieldCollection _fields;
		private C1.Data.Designer.DesignTimeInfo m_designInfo;
		private DataAccessModeEnum _dataAccessMode = DataAccessModeEnum.Static;
		/// <summary>
		/// Defaults of 400 rows and 4 segments must match the DefaultValue attributes below, or XML
		/// serialization will drop or write values wrongly.
		/// </summary>
		private int _virtualSegmentSize = 400;
		private int _virtualSegmentCount = 4;
		private int _virtualSegmentSizeOverride;
		/// <summary>
		/// Async 30 and sync 12 percent defaults keep the mandatory fetch zone inside the
		/// preemptive one.
		/// </summary>
		private int _virtualAsyncThreshold = 30;
		private int _virtualSyncThreshold = 12;
		private bool _virtualConsolidateRows = true;
		private bool _memoryResident = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="TableView"/> class.
		/// </summary>
		/// <param name="diagram">The diagram object that will own the new table view</param>
		/// <param name="table">The table to base the table view on</param>
		/// <param name="userObjPrototype">A <see cref="C1DataRow"/> object defined by using a descendant class of
		/// <see cref="C1DataRow"/> whose overloaded methods you want to be called instead of the
		/// inherited ones (none in this case)</param>
		public TableView(Diagram diagram, Table table, C1DataRow userObjPrototype)
			: base(diagram.Schema, userObjPrototype)
		{
			_diagram = diagram;
			_table = table;
			init();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TableView"/> class.
		/// </summary>
		/// <param name="diagram">The diagram object that will own the new table view</param>
		/// <param name="table">The table to base the table view on</param>
		public TableView(Diagram diagram, Table table)
			: base(diagram.Schema)
		{
			_diagram = diagram;
			_table = table;
			init();
		}

		/// <summary>
		/// Parameterless constructor for XML deserialization. _diagram is still null here, so init
		/// neither registers the view nor creates Parents and Children; RebindDiagram must run
		/// before those are used.
		/// </summary>
		public TableView()
		{
			init();
		}

		/// <summary>
		/// Returns the entity name.
		/// </summary>
		/// <returns>The entity name.</returns>
		public override string ToString()
		{
			return _name;
		}

		/// <summary>
		/// Updates object after it has been deserialized from XML.
		/// </summary>
		internal virtual void RebindDiagram(Diagram diagram)
		{
			// Relation collections are rebuilt empty here; RefreshRelations fills them from the
			// diagram's view relations.
			_diagram = diagram;
			_parents = new ViewRelationCollection(_diagram);
			_children = new ViewRelationCollection(_diagram);
			// When the stored table name is not found in the schema, _table is left as it was
			// (null after deserialization), and RetrieveFields then yields no fields.
			if (_diagram.Schema != null && _diagram.Schema.Tables.IndexOf(_tableName) != -1)
				_table = _diagram.Schema.Tables[_tableName];
			// Fields must be restored after _table is resolved so each field can link back to the
			// underlying table field.
			foreach (TableViewField entityField in _fields)
				entityField.RestoreTableField(this);
		}

		internal void RefreshRelations()
		{
			// Collections may be null for a view created without a diagram, so create them before
			// clearing.
			if (_parents == null)
				_parents = new ViewRelationCollection(_diagram);
			if (_children == null)
				_children = new ViewRelationCollection(_diagram);
			_parents.Clear();
			_children.Clear();
			// A relation whose parent and child are both this view is added to both collections.
			foreach (ViewRelation viewRelation in _diagram.ViewRelations)
			{
				if (viewRelation.Parent == this)
					_children.Add(viewRelation);
				if (viewRelation.Child == this)
					_parents.Add(viewRelation);
			}
		}

		/// <summary>
		/// Attempts to retrieve the fields of the table view.
		/// </summary>
		/// <remarks>Rebuilds the fields of the table view from the fields of the underlying table, replacing the current fields,
		/// and then lets the design-time services of the schema retrieve them, if available.</remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RetrieveFields()
		{
			// Existing fields are discarded even when there is no table, so a view without a table
			// ends up with no fields.
			_fields.Clear();
			if (_table == null) return;
			TableViewField newField;
			TableField underlyingField;
			for (int i = 0; i < _table.Fields.Count; i++)
			{
				underlyingField = _table.Fields[i];
				// No explicit add call follows; the field is expected to join _fields through the
				// constructor that receives this view.
				newField = new TableViewField(this);
				newField.Name = underlyingField.Name;
				newField.DataType = underlyingField.DataType;
				newField.TableField = underlyingField;
			}
			if (_diagram == null) return;

			Schema schema = null;
			// A composite table definition diagram takes its schema from the composite table, not
			// from the diagram itself.
			if (_diagram is CompositeTableDef)
			{
				CompositeTable compositeTable = ((CompositeTableDef) _diagram).CompositeTable;
				if (compositeTable != null)
					schema = compositeTable.Schema;
			}
			else
				schema =  _diagram.Schema;

			if (schema != null && schema.DesignerInfo != null)
				schema.DesignerInfo.RetrieveFields(this);
		}

		private void init()
		{
			// Design info must exist before any DesignInfo set, because that setter copies into it
			// rather than replacing it.
			m_designInfo = new C1.Data.Designer.DesignTimeInfo();
			m_designInfo.Owner = this;
			_fields = new TableViewFieldCollection(this);
			if (_diagram != null)
			{
				// Registering with the diagram here means each constructor that takes a diagram
				// adds the view to that diagram exactly once.
				_diagram.TableViews.Add(this);
				_parents = new ViewRelationCollection(_diagram);
				_children = new ViewRelationCollection(_diagram);
			}
		}

		internal void SetDiagram(Diagram diag)
		{
			_diagram = diag;
		}

		/// <summary>
		/// Relinks each field to a field in t with the same database field name; fields with no
		/// match lose their table field, and fields that never had one are left untouched.
		/// </summary>
		internal void RebindFieldsToTable(Table t)
		{
			_table = t;
			for (int i = 0; i < Fields.Count; i++)
			{
				TableViewField tvf = Fields[i];
				TableField tf = tvf.TableField;
				if (tf != null)
				{
					// The cast requires every linked table field to be a DbTableField; any other
					// type throws InvalidCastException.
					string name = ((DbTableField) tf).DbFieldName;
					int j = t.Fields.IndexOf(name);
					if (j > -1)
						tvf.TableField = t.Fields[j];
					else
						tvf.TableField = null;
				}
			}
		}

		internal Schema DiagramSchema
		{
			get { return _diagram == null ? null : _diagram.Schema; }
		}

		#region Object Model

		/// <summary>
		/// Gets the diagram this table view belongs to.
		/// </summary>
		[LocalizedDescription("TableView.Diagram", "Gets the diagram this table view belongs to.")]
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedCategory("Schema")]
		public Diagram Diagram
		{
			get { return _diagram; }
		}

		/// <summary>
		/// Gets the table this table view is based on.
		/// </summary>
		[LocalizedCategory("Schema")]
		[LocalizedDescription("TableView.Table", "Gets the table this table view is based on.")]
		[Editor(typeof(EntityEditor), typeof(UITypeEditor)), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Table Table
		{
			get { return _table; }
			set
			{
				_table = value;
				// A table change is reported as a diagram table definition change, not only as
				// schema dirtiness.
				SchemaManager.NotifyDiagramTableDefChanged(this, null);
			}
		}

		/// <summary>
		/// Gets or sets the name of the table view.
		/// </summary>
		[XmlAttribute]
		[LocalizedDescription("TableView.Name", "Gets or sets the name of the table view.")]
		[LocalizedCategory("Schema")]
		public override string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				SchemaManager.NotifyDiagramTableRenamed(this);
			}
		}

		/// <summary>
		/// Gets or sets the alias for the table view.
		/// </summary>
		[XmlAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(typeof(string), "")]
		[Browsable(false)]
		public virtual string Alias
		{
			get { return _alias; }
			set
			{
				_alias = value;
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		/// <summary>
		/// Gets or sets the sort field or fields, and sort order for filling the table view with data.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof(string), "")]
		[LocalizedCategory("Fill")]
		[LocalizedDescription("TableView.FillSort", "Gets or sets the sort field or fields, and sort order for filling the table view with data.")]
		public virtual string FillSort
		{
			get { return _fillSort; }
			set
			{
				// Null becomes empty and whitespace is trimmed, so " Name DESC " is stored as
				// "Name DESC".
				if (value == null) value = "";
				_fillSort = value.Trim();
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this table view is skipped when the data set is filled with data.
		/// </summary>
		[DefaultValue(false)]
		[LocalizedDescription("TableView.FillIgnore", "Gets or sets a value indicating whether this table view is skipped when the data set is filled with data.")]
		[XmlAttribute]
		[LocalizedCategory("Fill")]
		public virtual bool FillIgnore
		{
			get { return _fillIgnore; }
			set
			{
				_fillIgnore = value;
				// This notifies m_schema, the base class schema, while most other setters notify
				// DiagramSchema.
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether EndEdit must be called automatically for newly added rows once their
		/// primary key is defined.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(true)]
		[LocalizedCategory("AddNew")]
		[LocalizedDescription("TableView.AutoEndAddNew", "Gets or sets a value indicating whether EndEdit must be called automatically for newly added rows once their primary key is defined.")]
		public virtual bool AutoEndAddNew
		{
			get { return _autoEndAddNew; }
			set
			{
				_autoEndAddNew = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}

		/// <summary>
		/// Gets the collection of parent (one-side) data relations of the table view.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ViewRelationCollection Parents
		{
			get { return _parents; }
		}

		/// <summary>
		/// Gets the collection of child (many-side) data relations of the table view.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ViewRelationCollection Children
		{
			get { return _children; }
		}

		/// <summary>
		/// Gets the field collection of the table view.
		/// </summary>
		[LocalizedDescription("TableView.Fields", "Gets the field collection of the table view.")]
		[LocalizedCategory("Data")]
		[Browsable(false)]
		[Description("TableView fields")]
		[CollectionElementType(typeof(TableViewField))]
		public TableViewFieldCollection Fields
		{
			get { return _fields; }
		}

		/// <summary>
		/// Not XML-serialized as a whole attribute; the setter copies only position and size into
		/// the existing object and keeps its Owner.
		/// </summary>
		[Browsable(false)]
		public C1.Data.Designer.DesignTimeInfo DesignInfo
		{
			get { return m_designInfo; }
			set
			{
				m_designInfo.Left = value.Left;
				m_designInfo.Top = value.Top;
				m_designInfo.Width = value.Width;
				m_designInfo.Height = value.Height;
			}
		}

		/// <summary>
		/// Serialized with the table's current name; the setter only stores the name for
		/// RebindDiagram, so setting it has no effect until the next rebind.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[XmlAttribute]
		[Browsable(false)]
		public string TableName
		{
			get
			{
				return _table == null ? "" : _table.Name;
			}
			set
			{
				_tableName = value;
			}
		}

		/// <summary>
		/// Gets or sets a value specifying how data is fetched from the database to the table view.
		/// </summary>
		[LocalizedCategory("Data")]
		[XmlAttribute]
		[DefaultValue(DataAccessModeEnum.Static)]
		[LocalizedDescription("TableView.DataAccessMode", "Gets or sets a value specifying how data is fetched from the database to the table view.")]
		public virtual DataAccessModeEnum DataAccessMode
		{
			get { return _dataAccessMode; }
			set
			{
				_dataAccessMode = value;
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of segments in the cache in virtual mode.
		/// </summary>
		/// <remarks><para>This property is only used when DataAccessMode is <b>Virtual</b>. The default number is
		/// suitable for most needs.</para></remarks>
		[LocalizedCategory("Data")]
		[XmlAttribute]
		[DefaultValue(4)]
		[LocalizedDescription("TableView.VirtualSegmentCount", "Gets or sets the maximum number of segments in the cache in virtual mode.")]
		public virtual int VirtualSegmentCount
		{
			get { return _virtualSegmentCount; }
			set
			{
				if (value < 0) value = 0;
				_virtualSegmentCount = value;
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		/// <summary>
		/// Unlimited and automatic virtual modes report 0 segments regardless of
		/// VirtualSegmentCount, meaning no fixed cache limit applies.
		/// </summary>
		internal int EffectiveSegmentCount
		{
			get
			{
				if (_dataAccessMode == DataAccessModeEnum.VirtualUnlimited || _dataAccessMode == DataAccessModeEnum.VirtualAutomatic)
					return 0;
				return _virtualSegmentCount;
			}
		}

		/// <summary>
		/// Gets or sets the size (number of rows) of a segment of rows fetched from the database in virtual mode.
		/// </summary>
		/// <remarks>This property is only used when the table view DataAccessMode is Virtual. The number of rows in a segment must be
		/// even (it will be automatically adjusted if you set it to an odd number). </remarks>
		[LocalizedCategory("Data")]
		[XmlAttribute]
		[DefaultValue(400)]
		[LocalizedDescription("TableView.VirtualSegmentSize", "Gets or sets the size (number of rows) of a segment of rows fetched from the database in virtual mode.")]
		public virtual int VirtualSegmentSize
		{
			get { return _virtualSegmentSize; }
			set
			{
				if (value < 0) value = 0;
				// Odd sizes round up to even, so 401 becomes 402; 0 stays 0.
				if (value % 2 != 0)  value += 1;
				_virtualSegmentSize = value;
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		/// <summary>
		/// Static mode reports 0. Otherwise the override wins only when it is larger: override 1000
		/// with size 400 gives 1000, override 200 gives 400.
		/// </summary>
		internal int CachedSegmentSize
		{
			get
			{
				if (_dataAccessMode == DataAccessModeEnum.Static) return 0;
				if (_virtualSegmentSizeOverride > _virtualSegmentSize) return _virtualSegmentSizeOverride;
				return _virtualSegmentSize;
			}
			// The setter stores only the override, so VirtualSegmentSize is unchanged and can
			// still win when it is larger.
			set { _virtualSegmentSizeOverride = value; }
		}

		/// <summary>
		/// Gets or sets a percent value from 0 to 100 determining (in virtual mode) the distance to the end of a segment
		/// that is considered a "preemptive fetch zone".
		/// </summary>
		/// <remarks>The user can jump within the rowset, for example by using the cursor keys and the Page Up/Page Down keys. If the
		/// target row belongs to a segment that is not cached, the dataset will asynchronously fetch the segment.</remarks>
		[LocalizedCategory("Data")]
		[XmlAttribute]
		[DefaultValue(30)]
		[LocalizedDescription("TableView.VirtualAsyncThreshold", "Gets or sets a percent value from 0 to 100 determining (in virtual mode) the distance to the end of a segment that is considered a \"preemptive fetch zone\".")]
		public virtual int VirtualAsyncThreshold
		{
			get { return _virtualAsyncThreshold; }
			set
			{
				if (value < 0) value = 0;
				if (value > 100) value = 100;
				_virtualAsyncThreshold = value;
				// Lowering the async threshold below the sync threshold pulls sync down with it,
				// so 8 with sync 12 makes both 8. A value of 0 leaves sync alone.
				if (value != 0 && value < _virtualSyncThreshold)
					_virtualSyncThreshold = value;
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		/// <summary>
		/// Gets or sets a percent value from 0 to 100 determining (in virtual mode) the distance to the end of a segment
		/// that is considered a "mandatory fetch zone".
		/// </summary>
		/// <remarks>The user can jump within the rowset, for example by using the cursor keys and the Page Up/Page Down keys. If the
		/// target row belongs to a segment that is not cached and is within the mandatory fetch zone of its last segment,
		/// the dataset will synchronously fetch the segment and therefore suspend user input momentarily.</remarks>
		[LocalizedCategory("Data")]
		[XmlAttribute]
		[DefaultValue(12)]
		[LocalizedDescription("TableView.VirtualSyncThreshold", "Gets or sets a percent value from 0 to 100 determining (in virtual mode) the distance to the end of a segment that is considered a \"mandatory fetch zone\".")]
		public virtual int VirtualSyncThreshold
		{
			get { return _virtualSyncThreshold; }
			set
			{
				if (value < 0) value = 0;
				if (value > 100) value = 100;
				// Unlike the async setter, this does not adjust the async threshold, so sync can
				// be set above async.
				_virtualSyncThreshold = value;
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating (in VirtualAutomatic mode) whether the table view rebuilds its rowset
		/// after all rows are fetched.
		/// </summary>
		[LocalizedDescription("TableView.VirtualConsolidateRows", "Gets or sets a value indicating (in VirtualAutomatic mode) whether the table view rebuilds its rowset after all rows are fetched.")]
		[DefaultValue(true)]
		[LocalizedCategory("Data")]
		[XmlAttribute]
		public virtual bool VirtualConsolidateRows
		{
			get { return _virtualConsolidateRows; }
			set
			{
				_virtualConsolidateRows = value;
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this table view data must be kept in its entirety in memory at all times, to
		/// optimize performance (can only be used in read-only mode).
		/// </summary>
		[DefaultValue(false)]
		[LocalizedCategory("Data")]
		[XmlAttribute]
		[LocalizedDescription("TableView.MemoryResident", "Gets or sets a value indicating whether this table view data must be kept in its entirety in memory at all times, to optimize performance (can only be used in read-only mode).")]
		public bool MemoryResident
		{
			get { return _memoryResident; }
			set
			{
				_memoryResident = value;
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		/// <summary>
		/// Gets a value determining whether this table view can be edited.
		/// </summary>
		override public bool EffectiveReadOnly
		{
			get
			{
				// A read-only underlying table makes the view read-only whatever the base setting
				// says.
				if (_table != null && _table.EffectiveReadOnly) return true;
				return base.EffectiveReadOnly;
			}
		}

		/// <summary>
		/// Gets a value determining whether new records can be added to this table view.
		/// </summary>
		override public bool EffectiveAllowAddNew
		{
			get
			{
				if (_table != null && !_table.EffectiveAllowAddNew) return false;
				return base.EffectiveAllowAddNew;
			}
		}

		/// <summary>
		/// Gets a value determining whether records in this table view can be deleted.
		/// </summary>
		override public bool EffectiveAllowDelete
		{
			get
			{
				if (_table != null && !_table.EffectiveAllowDelete) return false;
				return base.EffectiveAllowDelete;
			}
		}

		/// <summary>
		/// Gets a list of comma-separated names of fields that make up the primary key.
		/// </summary>
		override public string PrimaryKey
		{
			get
			{
				// An empty string means no primary key fields; names follow field collection
				// order, for example "Id, Code".
				string pk = "";
				foreach (TableViewField field in _fields)
					if (field.PrimaryKey)
					{
						if (pk != "") pk += ", ";
						pk += field.Name;
					}
				return pk;
			}
		}

		internal override bool EffectiveAutoEndAddNew
		{
			get
			{
				return AutoEndAddNew;
			}
		}

		#endregion
	}

	/// <summary>
	/// Represents a table view on a Composite Table.
	/// </summary>
	public class CompositeDefView : TableView
	{
		/// <summary>
		/// Thin subclass that reuses TableView and only changes the visibility and category of
		/// inherited properties for composite table definitions.
		/// </summary>
		public CompositeDefView(Diagram diagram, Table table, C1DataRow userObjPrototype)
			: base(diagram, table, userObjPrototype)
		{
		}

		public CompositeDefView(Diagram diagram, Table table)
			: base(diagram, table)
		{
		}

		public CompositeDefView()
		{
		}

		/// <summary>
		/// Gets or sets the alias used for this table view in the SQL statement generated for fetching rows into the
		/// composite table.
		/// </summary>
		[XmlAttribute]
		[LocalizedDescription("CompositeDefView.Alias", "Gets or sets the alias used for this table view in the SQL statement generated for fetching rows into the composite table.")]
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		[DefaultValue(typeof(string), "")]
		[LocalizedCategory("Misc")]
		public override string Alias
		{
			get { return base.Alias; }
			set { base.Alias = value; }
		}

		/// <summary>
		/// Gets a value determining whether records in this CompositeTableDef's view can be deleted.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[XmlAttribute]
		public override bool AllowDelete
		{
			get { return base.AllowDelete; }
			set { base.AllowDelete = value; }
		}

		/// <summary>
		/// Gets the collection of constraints associated with the table view.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public override ConstraintCollection ConstraintsRecordLevel
		{
			get { return base.ConstraintsRecordLevel; }
		}

		/// <summary>
		/// Gets the collection of constraints associated with individual fields of the table view.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public override ConstraintCollection ConstraintsFieldLevel
		{
			get { return base.ConstraintsFieldLevel; }
		}

		/// <summary>
		/// Gets or sets the sort field or fields, and sort order for filling the table view with data.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[DefaultValue(typeof(string), "")]
		[XmlAttribute]
		public override string FillSort
		{
			get { return base.FillSort; }
			set { base.FillSort = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this table view is skipped when the data set is filled with data.
		/// </summary>
		[XmlAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(false)]
		[Browsable(false)]
		public override bool FillIgnore
		{
			get { return base.FillIgnore; }
			set { base.FillIgnore = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the call to EndEdit must be made automatically when a new composite table row is inserted.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[XmlAttribute]
		[DefaultValue(true)]
		public override bool AutoEndAddNew
		{
			get { return base.AutoEndAddNew; }
			set { base.AutoEndAddNew = value; }
		}

		/// <summary>
		/// Gets or sets a value specifying how data is fetched from the datasource to the data set.
		/// </summary>
		[XmlAttribute]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(DataAccessModeEnum.Static)]
		public override DataAccessModeEnum DataAccessMode
		{
			get { return base.DataAccessMode; }
			set { base.DataAccessMode = value; }
		}

		/// <summary>
		/// Gets or sets the maximum number of segments (data arrays) in the cache in virtual mode.
		/// </summary>
		[XmlAttribute]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(4)]
		public override int VirtualSegmentCount
		{
			get { return base.VirtualSegmentCount; }
			set { base.VirtualSegmentCount = value; }
		}

		/// <summary>
		/// Gets or sets the size (number of rows) for each segment of rows fetched from the database in virtual mode.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[XmlAttribute]
		[DefaultValue(400)]
		public override int VirtualSegmentSize
		{
			get { return base.VirtualSegmentSize; }
			set { base.VirtualSegmentSize = value; }
		}

		/// <summary>
		/// Gets or sets a percent value from 0 to 100 determining the distance to the end of a segment that
		/// is considered a "preemptive fetch zone" (in virtual mode).
		/// </summary>
		[XmlAttribute]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(30)]
		public override int VirtualAsyncThreshold
		{
			get { return base.VirtualAsyncThreshold; }
			set { base.VirtualAsyncThreshold = value; }
		}

		/// <summary>
		/// Gets or sets a percent value from 0 to 100 determining the distance to the end of a segment that
		/// is considered a "mandatory fetch zone" (in virtual mode).
		/// </summary>
		[Browsable(false)]
		[XmlAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(12)]
		public override int VirtualSyncThreshold
		{
			get { return base.VirtualSyncThreshold; }
			set { base.VirtualSyncThreshold = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating (in VirtualAutomatic mode) whether the table view rebuilds its rowset
		/// after all rows are fetched.
		/// </summary>
		[XmlAttribute]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(true)]
		public override bool VirtualConsolidateRows
		{
			get { return base.VirtualConsolidateRows; }
			set { base.VirtualConsolidateRows = value; }
		}
	}
}
