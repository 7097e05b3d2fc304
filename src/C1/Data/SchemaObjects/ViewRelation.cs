using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing.Design;
using App.Data;
using C1.Data.Designer;
using C1.Util.Localization;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// Represents a data relation between two table views in a diagram.
	/// </summary>
	public class ViewRelation
	{
		private Diagram _diagram;
		private Relation _relation;
		private string _name = "";
		private string _relDefName = "";
		private TableView _parent, _child;
		private string _parentName = "";
		private string _childName = "";
		private bool _outerJoinInManyToOne = true;
		private bool _getRowsEvent;
		private bool _oneWay;
		private bool _exposedInBinding = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewRelation"/> class.
		/// </summary>
		/// <param name="diagram">The diagram that will contain the new view relation</param>
		/// <param name="relation">The pre-existing relation based on which the view relation is created</param>
		public ViewRelation(Diagram diagram, Relation relation)
		{
			_diagram = diagram;
			_relation = relation;
			if (_diagram != null)
				_diagram.ViewRelations.Add(this);
		}

		public ViewRelation()
		{
		}

		/// <summary>
		/// Updates object after it has been deserialized from XML.
		/// </summary>
		internal virtual void RebindDiagram(Diagram diagram)
		{
			_diagram = diagram;
			if (_diagram.Schema != null && _diagram.Schema.Relations.IndexOf(_relDefName) != -1)
				_relation = _diagram.Schema.Relations[_relDefName];

			// Parent and Child are set through their properties, so each found view refreshes the
			// diagram's table views and raises notifications.
			if (_diagram.TableViews.IndexOf(_parentName) != -1)
				Parent = _diagram.TableViews[_parentName];
			if (_diagram.TableViews.IndexOf(_childName) != -1)
				Child = _diagram.TableViews[_childName];
		}

		/// <summary>
		/// Gets the name of the view relation as a string.
		/// </summary>
		/// <returns>The name of the element.</returns>
		public override string ToString()
		{
			return _name;
		}

		internal Schema DiagramSchema
		{
			get { return _diagram == null ? null : _diagram.Schema; }
		}

		/// <summary>
		/// Returns join conditions oriented from this relation's parent view to its child view,
		/// flipping the stored joins when the view parent is the table relation's child.
		/// </summary>
		internal JoinConditionCollection GetJoinConditions()
		{
			SimpleRelation sr = _relation as SimpleRelation;
			// Relations that are not simple relations yield an empty collection instead of null.
			if (sr == null)
				return new JoinConditionCollection(null);
			// Throws NullReferenceException when the parent view is not set.
			if (_parent.Table == sr.Parent)
				return sr.Joins;
			// Reversed relation
			JoinConditionCollection jc = new JoinConditionCollection(sr, true);
			foreach (JoinCondition j in sr.Joins)
			{
				// Each new condition is expected to join jc through its constructor, since no
				// explicit add is shown.
				JoinCondition jr = new JoinCondition(jc);
				jr.ParentField = j.ChildField;
				jr.ChildField = j.ParentField;
			}
			return jc;
		}

		#region Object Model

		/// <summary>
		/// Gets the diagram this view relation belongs to.
		/// </summary>
		[Browsable(false)]
		[LocalizedDescription("ViewRelation.Diagram", "Gets the diagram this view relation belongs to.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedCategory("Schema")]
		public Diagram Diagram
		{
			get { return _diagram; }
		}

		/// <summary>
		/// Gets or sets the relation between tables this view relation is based on.
		/// </summary>
		[Editor(typeof(RelationshipEditor), typeof(UITypeEditor))]
		[LocalizedCategory("Schema")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedDescription("ViewRelation.Relation", "Gets or sets the relation between tables this view relation is based on.")]
		public Relation Relation
		{
			get { return _relation; }
			set
			{
				_relation = value;
				SchemaManager.NotifyViewRelationChanged(this);
			}
		}

		/// <summary>
		/// Written from the current relation's name; the setter only stores the name for
		/// RebindDiagram.
		/// </summary>
		[XmlAttribute]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string RelDefName
		{
			get
			{
				return _relation == null ? "" : _relation.Name;
			}
			set
			{
				_relDefName = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the view relation.
		/// </summary>
		[LocalizedCategory("Schema")]
		[XmlAttribute]
		[DefaultValue(typeof(string), "")]
		[LocalizedDescription("ViewRelation.Name", "Gets or sets the name of the view relation.")]
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		/// <summary>
		/// Gets or sets the parent table view.
		/// </summary>
		[LocalizedCategory("Schema")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedDescription("ViewRelation.Parent", "Gets or sets the parent table view.")]
		public TableView Parent
		{
			get { return _parent; }
			set
			{
				_parent = value;
				// Table views are refreshed before the notification so handlers see updated
				// Parents and Children collections.
				if (_diagram != null) _diagram.RefreshTableViews();
				// Now fix up related objects
				SchemaManager.NotifyViewRelationParentChanged(this);
			}
		}

		[XmlAttribute]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(typeof(string), "")]
		public string ParentName
		{
			get
			{
				return _parent == null ? "" : _parent.Name;
			}
			set
			{
				_parentName = value;
			}
		}

		/// <summary>
		/// Gets or sets the child table view.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedDescription("ViewRelation.Child", "Gets or sets the child table view.")]
		[LocalizedCategory("Schema")]
		public TableView Child
		{
			get { return _child; }
			set
			{
				_child = value;
				if (_diagram != null) _diagram.RefreshTableViews();
				// Now fix up related objects
				SchemaManager.NotifyViewRelationChildChanged(this);
			}
		}

		[XmlAttribute]
		[DefaultValue(typeof(string), "")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string ChildName
		{
			get
			{
				return _child == null ? "" : _child.Name;
			}
			set
			{
				_childName = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[XmlAttribute]
		[Browsable(false)]
		[DefaultValue(true)]
		public virtual bool OuterJoinInManyToOne
		{
			get { return _outerJoinInManyToOne; }
			set
			{
				_outerJoinInManyToOne = value;
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		/// <summary>
		/// Gets view relation cardinality, which is determined by the relation cardinality with possible inversion.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedCategory("Data")]
		[LocalizedDescription("ViewRelation.Cardinality", "Gets view relation cardinality, which is determined by the relation cardinality with possible inversion.")]
		public RelationCardinalityEnum Cardinality
		{
			get
			{
				// Missing parent, child or relation defaults to OneToMany.
				if (_parent == null || _child == null || _relation == null) return RelationCardinalityEnum.OneToMany;
				// When the view runs against the table relation, cardinality is inverted:
				// OneToMany becomes ManyToOne and anything else becomes OneToMany.
				if (_parent.Table == _relation.Parent)
					return _relation.Cardinality;
				else if (_relation.Cardinality != RelationCardinalityEnum.OneToMany)
					return RelationCardinalityEnum.OneToMany;
				else
					return RelationCardinalityEnum.ManyToOne;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether relation is specified in code in GetChildRows and GetParentRow event
		/// (and not based on a Relation between tables).
		/// </summary>
		[LocalizedCategory("Misc")]
		[XmlAttribute]
		[DefaultValue(false)]
		[LocalizedDescription("ViewRelation.GetRowsEvent", "Gets or sets a value indicating whether relation is specified in code in GetChildRows and GetParentRow event (and not based on a Relation between tables).")]
		public virtual bool GetRowsEvent
		{
			get { return _getRowsEvent; }
			set
			{
				_getRowsEvent = value;
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		/// <summary>
		/// For a relation specified in code in GetChildRows event, indicates whether GetParentRow is not available.
		/// </summary>
		[LocalizedCategory("Misc")]
		[XmlAttribute]
		[DefaultValue(false)]
		[LocalizedDescription("ViewRelation.OneWay", "For a relation specified in code in GetChildRows event, indicates whether GetParentRow is not available.")]
		public virtual bool OneWay
		{
			get { return _oneWay; }
			set
			{
				_oneWay = value;
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether relation is used for data binding (shown in the DataMember
		/// property of bound controls).
		/// </summary>
		[LocalizedCategory("Misc")]
		[XmlAttribute]
		[LocalizedDescription("ViewRelation.ExposedInBinding", "Gets or sets a value indicating whether relation is used for data binding (shown in the DataMember property of bound controls).")]
		[DefaultValue(true)]
		public virtual bool ExposedInBinding
		{
			get { return _exposedInBinding; }
			set
			{
				_exposedInBinding = value;
				SchemaManager.NotifySchemaDirty(DiagramSchema);
			}
		}

		internal C1.Data.SchemaObjects.SimpleRelation BaseSimpleRelation
		{
			get
			{
				if (_relation != null)
					return _relation.BaseRelation;
				else
					return null;
			}
		}

		#endregion
	}


	/// <summary>
	/// Represents a view relation between two tableviews in a diagram that belong to a <see cref="CompositeTableDef"/>
	/// </summary>
	public class CompositeDefRelation : ViewRelation
	{
		/// <summary>
		/// Only changes how inherited relation options appear in a composite table definition;
		/// behavior is the same as ViewRelation.
		/// </summary>
		public CompositeDefRelation(Diagram diagram, Relation relation) : base(diagram, relation)
		{
		}

		public CompositeDefRelation()
		{
		}

		/// <summary>
		/// Gets or sets a value indicating whether to use outer join in generated SQL, if Cardinality = ManyToOne.
		/// </summary>
		[DefaultValue(true)]
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		[XmlAttribute]
		[LocalizedCategory("Data")]
		[LocalizedDescription("CompositeDefRelation.OuterJoinInManyToOne", "Gets or sets a value indicating whether to use outer join in generated SQL, if Cardinality=ManyToOne.")]
		public override bool OuterJoinInManyToOne
		{
			get { return base.OuterJoinInManyToOne; }
			set { base.OuterJoinInManyToOne = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether relation is specified in code in GetChildRows and GetParentRow events
		/// (and not based on a Relation between tables).
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public override bool GetRowsEvent
		{
			get { return base.GetRowsEvent; }
			set { base.GetRowsEvent = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public override bool OneWay
		{
			get { return base.OneWay; }
			set { base.OneWay = value; }
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool ExposedInBinding
		{
			get { return base.ExposedInBinding; }
			set { base.ExposedInBinding = value; }
		}
	}
}
