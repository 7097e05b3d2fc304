using System;
using System.ComponentModel;
using System.Xml.Serialization;
using C1.Data.Designer;
using C1.Util;
using C1.Util.Localization;
using App.Data;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// Represents a relation between two tables in a database.
	/// </summary>
	public class Relation
	{
		protected Schema m_schema;
		private string m_localName = "";
		Table parentTable;
		Table childTable;
		/// <summary>
		/// These names are filled from XML and used only by RestoreSchemaLinks; the getters report
		/// the live tables instead.
		/// </summary>
		string parentTableName = "";
		string childTableName = "";
		RelationCardinalityEnum cardinality = RelationCardinalityEnum.OneToMany;

		
		/// <summary>
		/// The tables must share one schema when both are given. The relation adds itself to the
		/// schema it is passed, which must be non-null, so the caller must not add it again.
		/// </summary>
		public Relation(Schema schema, Table parentTable, Table childTable)
		{
			if (parentTable != null && childTable != null && parentTable.Schema != childTable.Schema)
				throw new SchemaException(MessageStrings.RelationSchemasMismatch, parentTable.Name + ", " + childTable.Name, typeof(Relation));

			this.m_schema = schema;
			this.parentTable = parentTable;
			this.childTable = childTable;

			// Init runs before the relation is registered, so subclass state such as the join
			// collection exists when listeners see it.
			Init();

			m_schema.Relations.Add(this);
		}

		/// <summary>
		/// This is for deserialization: the relation has no schema and is not registered until
		/// RestoreSchemaLinks.
		/// </summary>
		public Relation()
		{
			Init();
		}

		public override string ToString()
		{
			return m_localName;
		}


		/// <summary>
		/// Resolves the parent and child names read from XML against the schema. A name that is not
		/// found leaves that side unchanged, so it may stay null.
		/// </summary>
		internal virtual void RestoreSchemaLinks(Schema schema)
		{
			this.m_schema = schema;

			if (m_schema.Tables.IndexOf(parentTableName) != -1)
				parentTable = m_schema.Tables[parentTableName];
			if (m_schema.Tables.IndexOf(childTableName) != -1)
				childTable = m_schema.Tables[childTableName];
		}

		/// <summary>
		/// This is called from both constructors before any subclass constructor body runs, so
		/// overrides must not rely on fields set there.
		/// </summary>
		protected virtual void Init()
		{
		}

		/// <summary>
		/// Gets the schema the relation belongs to.
		/// </summary>
		[LocalizedCategory("Schema")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedDescription("Relation.Schema", "Gets the schema the relation belongs to.")]
		public Schema Schema
		{
			get
			{
				return m_schema;
			}
		}

		/// <summary>
		/// Gets or sets the relation name.
		/// </summary>
		[LocalizedCategory("Schema")]
		[LocalizedDescription("Relation.Name", "Gets or sets the relation name.")]
		[XmlAttribute]
		public string Name
		{
			get
			{
				return m_localName;
			}
			set
			{
				m_localName = value;
				// The rename is reported on every set, even when the value is unchanged.
				SchemaManager.NotifyRelationRenamed(this);
			}
		}


		/// <summary>
		/// Gets or sets the parent table of the relation.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Editor(typeof(C1.Data.Designer.EntityEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[LocalizedCategory("Schema")]
		[LocalizedDescription("Relation.Parent", "Gets or sets the parent table of the relation.")]
		public Table Parent
		{
			get { return parentTable; }
			set
			{
				parentTable = value;
				SchemaManager.NotifyRelationParentChanged(this);
			}
		}

		/// <summary>
		/// Used for serialization.
		/// </summary>
		[XmlAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string ParentName
		{
			// This returns the live table's name when set, otherwise an empty string; the name
			// read from XML is not reported back.
			get
			{
				if (parentTable != null)
					return parentTable.Name;
				return "";
			}
			set
			{ 
				parentTableName = value;
			}
		}


		/// <summary>
		/// Gets or sets the child table of the relation.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Editor(typeof(C1.Data.Designer.EntityEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[LocalizedCategory("Schema")]
		[LocalizedDescription("Relation.Child", "Gets or sets the child table of the relation.")]
		public Table Child
		{
			get { return childTable; }
			set
			{
				childTable = value;
				SchemaManager.NotifyRelationChildChanged(this);
			}
		}


		/// <summary>
		/// Used for serialization.
		/// </summary>
		[XmlAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string ChildName
		{
			get
			{
				if (childTable != null)
					return childTable.Name;
				return "";
			}
			set { childTableName = value; }
		}

		/// <summary>
		/// Gets or sets one of the two RelationCardinalityEnum values.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(RelationCardinalityEnum.OneToMany)]
		[LocalizedCategory("Data")]
		[LocalizedDescription("Relation.Cardinality", "Gets or sets one of the two RelationCardinalityEnum values.")]
		public RelationCardinalityEnum Cardinality
		{
			get
			{
				return cardinality;
			}
			set
			{
				cardinality = value;
				SchemaManager.NotifySchemaDirty(this.Schema);
			}
		}

		/// <summary>
		/// This is the simple relation that carries the join conditions: null here, the relation
		/// itself for a simple relation, and the linked one for a composite relation.
		/// </summary>
		internal virtual SimpleRelation BaseRelation
		{
			get
			{
				return null;
			}
		}
	}


	/// <summary>
	/// Represents a simple relation defined by join conditions between table fields.
	/// </summary>
	public class SimpleRelation : Relation
	{
		JoinConditionCollection joins;
		bool m_overridable;
		bool enforceConstraints = true;
		ReferentialIntegrityRuleEnum updateCascadeRule = ReferentialIntegrityRuleEnum.Cascade;
		ReferentialIntegrityRuleEnum deleteCascadeRule = ReferentialIntegrityRuleEnum.None;
		bool updateCascadeServerSide = true;

		
		/// <summary>
		/// The schema is taken from the parent, so parentTable must not be null.
		/// </summary>
		public SimpleRelation(Table parentTable, Table childTable)
			: base(parentTable.Schema, parentTable, childTable)
		{
		}

		public SimpleRelation(Schema schema)
			: base(schema, null, null)
		{
		}

		public SimpleRelation()
			: base()
		{
		}

		/// <summary>
		/// This runs from the base constructor, so joins exist even for instances built only to be
		/// deserialized.
		/// </summary>
		protected override void Init()
		{
			joins = new JoinConditionCollection(this);
		}

		/// <summary>
		/// Tables must be resolved first, since join conditions look up fields through Parent and
		/// Child.
		/// </summary>
		internal override void RestoreSchemaLinks(Schema schema)
		{
			base.RestoreSchemaLinks(schema);

			foreach (JoinCondition join in joins)
			{
				join.RestoreFieldLinks(joins);
			}
		}

		/// <summary>
		/// Gets the joins collection of the relation.
		/// </summary>
		[C1.Util.Xml.Serialization.CollectionElementType(typeof(JoinCondition))]
		[LocalizedCategory("Data")]
		[LocalizedDescription("SimpleRelation.Joins", "Gets the joins collection of the relation.")]
		[Browsable(false)]
		public JoinConditionCollection Joins
		{
			get
			{
				return joins;
			}
		}
		
		/// <summary>
		/// Not supported.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[DefaultValue(false)]
		[XmlAttribute]
		public bool Overridable
		{
			get
			{
				return m_overridable;
			}
			set
			{
				m_overridable = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the rule prohibiting child rows without parent is enforced.
		/// </summary>
		[DefaultValue(true)]
		[LocalizedDescription("SimpleRelation.EnforceConstraints", "Gets or sets a value indicating whether the rule prohibiting child rows without parent is enforced.")]
		[LocalizedCategory("Data")]
		public bool EnforceConstraints
		{
			get { return enforceConstraints; }
			set
			{
				enforceConstraints = value;
				SchemaManager.NotifySchemaDirty(this.Schema);
			}
		}

		/// <summary>
		/// Gets or sets a value specifying the action applied to child rows when their parent
		/// key is modified.
		/// </summary>
		[LocalizedDescription("SimpleRelation.UpdateCascadeRule", "Gets or sets a value specifying the action applied to child rows when their parent key is modified.")]
		[XmlAttribute]
		[DefaultValue(ReferentialIntegrityRuleEnum.Cascade)]
		[LocalizedCategory("Update")]
		public ReferentialIntegrityRuleEnum UpdateCascadeRule
		{
			get { return updateCascadeRule; }
			set
			{
				updateCascadeRule = value;
				SchemaManager.NotifySchemaDirty(this.Schema);
			}
		}

		/// <summary>
		/// Gets or sets a value specifying the action applied to child rows when
		/// their parent key is deleted.
		/// </summary>
		[DefaultValue(ReferentialIntegrityRuleEnum.None)]
		[XmlAttribute]
		[LocalizedDescription("SimpleRelation.DeleteCascadeRule", "Gets or sets a value specifying the action applied to child rows when their parent key is deleted.")]
		[LocalizedCategory("Update")]
		public ReferentialIntegrityRuleEnum DeleteCascadeRule
		{
			get { return deleteCascadeRule; }
			set
			{
				deleteCascadeRule = value;
				SchemaManager.NotifySchemaDirty(this.Schema);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the database performs cascade update
		/// of child key values when their parent key value is modified.
		/// </summary>
		[XmlAttribute]
		[LocalizedDescription("SimpleRelation.UpdateCascadeServer", "Gets or sets a value indicating whether the database performs cascade update of child key values when their parent key value is modified.")]
		[DefaultValue(true)]
		[LocalizedCategory("Update")]
		public bool UpdateCascadeServer
		{
			get { return updateCascadeServerSide; }
			set
			{
				updateCascadeServerSide = value;
				SchemaManager.NotifySchemaDirty(this.Schema);
			}
		}

		internal override SimpleRelation BaseRelation
		{
			get
			{
				return this;
			}
		}
	}


	/// <summary>
	/// Represents a composite relation used by composite tables (queries and views).
	/// </summary>
	public class CompositeRelation : Relation
	{
		SimpleRelation simpleRelation;
		TableView parentTableView;
		TableView childTableView;
		string simpleRelationName = "";
		string m_parentTableViewName = "";
		string m_childTableViewName = "";
		
		/// <summary>
		/// The schema comes from simpleRel, which must not be null. The simple relation is stored
		/// after the base constructor has already registered this relation.
		/// </summary>
		public CompositeRelation(SimpleRelation simpleRel, Table parentTable, Table childTable)
			: base(simpleRel.Schema, parentTable, childTable)
		{
			this.simpleRelation = simpleRel;
		}

		public CompositeRelation(Schema schema)
			: base(schema, null, null)
		{
		}

		public CompositeRelation()
			: base()
		{
		}

		/// <summary>
		/// The order matters: Parent and Child must be resolved by the base call before their table
		/// views can be looked up.
		/// </summary>
		internal override void RestoreSchemaLinks(Schema schema)
		{
			base.RestoreSchemaLinks(schema);

			// A name that refers to a non-simple relation yields null through the as cast.
			if (m_schema.Relations.IndexOf(simpleRelationName) != -1)
				simpleRelation = m_schema.Relations[simpleRelationName] as SimpleRelation;

			// Views are looked up only when the side is a composite table. Otherwise the view
			// stays unresolved.
			CompositeTable parentCompTable = this.Parent as CompositeTable;
			if (parentCompTable != null
				&& parentCompTable.CompositeTableDef.TableViews.IndexOf(m_parentTableViewName) != -1)
			{
				this.parentTableView = parentCompTable.CompositeTableDef.TableViews[m_parentTableViewName];
			}

			CompositeTable childCompTable = this.Child as CompositeTable;
			if (childCompTable != null
				&& childCompTable.CompositeTableDef.TableViews.IndexOf(m_childTableViewName) != -1)
			{
				this.childTableView = childCompTable.CompositeTableDef.TableViews[m_childTableViewName];
			}
		}


		/// <summary>
		/// Gets or sets the SimpleRelation on which this composite relation is based.
		/// </summary>
		[LocalizedCategory("Schema")]
		[LocalizedDescription("CompositeRelation.SimpleRelation", "Gets or sets the SimpleRelation on which this composite relation is based.")]
		[Editor(typeof(C1.Data.Designer.RelationshipEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SimpleRelation SimpleRelation
		{
			get { return simpleRelation; }
			set
			{
				simpleRelation = value;
				SchemaManager.NotifySchemaDirty(this.Schema);
			}
		}

		/// <summary>
		/// Used for serialization.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[XmlAttribute]
		public string SimpleRelationName
		{
			get
			{
				if (simpleRelation != null)
					return simpleRelation.Name;
				return "";
			}
			set { simpleRelationName = value; }
		}


		/// <summary>
		/// Gets or sets the table view in the Parent composite table that is used
		/// as the parent table for the SimpleRelation.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Editor(typeof(C1.Data.Designer.DiagramEntityEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[LookupSource("Parent")]
		[LocalizedCategory("Schema")]
		[LocalizedDescription("CompositeRelation.ParentTableView", "Gets or sets the table view in the Parent composite table that is used as the parent table for the SimpleRelation.")]
		public TableView ParentTableView
		{
			get
			{
				return parentTableView;
			}
			set
			{
				parentTableView = value;
				SchemaManager.NotifySchemaDirty(this.Schema);
			}
		}


		/// <summary>
		/// Used for serialization.
		/// </summary>
		[XmlAttribute]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string ParentTableViewName
		{
			get
			{
				if (parentTableView != null)
					return parentTableView.Name;
				return "";
			}
			set { m_parentTableViewName = value; }
		}

		/// <summary>
		/// Gets or sets the table view in the Child composite table that is used
		/// as the child table for the SimpleRelation.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Editor(typeof(C1.Data.Designer.DiagramEntityEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[LookupSource("Child")]
		[LocalizedCategory("Schema")]
		[LocalizedDescription("CompositeRelation.ChildTableView", "Gets or sets the table view in the Child composite table that is used as the child table for the SimpleRelation.")]
		public TableView ChildTableView
		{
			get
			{
				return childTableView;
			}
			set
			{
				childTableView = value;
				SchemaManager.NotifySchemaDirty(this.Schema);
			}
		}

		/// <summary>
		/// Used for serialization.
		/// </summary>
		[XmlAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string ChildTableViewName
		{
			get
			{
				if (childTableView != null)
					return childTableView.Name;
				return "";
			}
			set { m_childTableViewName = value; }
		}

		/// <summary>
		/// Join conditions for a composite relation live on its underlying simple relation.
		/// </summary>
		internal override SimpleRelation BaseRelation
		{
			get
			{
				return simpleRelation;
			}
		}
	}
}
