/*
 * Links one parent field to one child field inside a relation's join list. Field links are saved
 * as names and resolved again later. The ParentFieldName and ChildFieldName setters only record
 * pending names; RestoreFieldLinks then looks those names up in the owning relation's Parent and
 * Child tables, so the names must be assigned before it runs. Setting ParentField or ChildField
 * directly notifies SchemaManager so that other schema objects can react.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using C1.Data.Designer;
using C1.Util;
using C1.Util.Localization;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// Represents a join condition in a simple relation.
	/// </summary>
	public class JoinCondition
	{
		JoinConditionCollection owner;
		TableField parentField;
		TableField childField;
		string parentFieldName = "";
		string childFieldName = "";

		
		/// <summary>
		/// Adding this condition to the owner fires the collection's insert hook, which marks the
		/// relation's schema dirty. With a null owner the condition stays detached, and OwnerSchema
		/// returns null.
		/// </summary>
		public JoinCondition(JoinConditionCollection owner)
		{
			this.owner = owner;
			if (this.owner != null)
			{
				this.owner.Add(this);
			}
		}

		public JoinCondition()
		{
		}

		/// <summary>
		/// Requires a non-null owner whose Relation is set. A name that is missing from the table,
		/// or a Parent or Child table that is null, leaves that field at its previous value (null
		/// on a new instance).
		/// </summary>
		internal virtual void RestoreFieldLinks(JoinConditionCollection owner)
		{
			this.owner = owner;

			if (owner.Relation.Parent != null && owner.Relation.Parent.Fields.IndexOf(parentFieldName) != -1)
				parentField = owner.Relation.Parent.Fields[parentFieldName];
			if (owner.Relation.Child != null && owner.Relation.Child.Fields.IndexOf(childFieldName) != -1)
				childField = owner.Relation.Child.Fields[childFieldName];
		}

		/// <summary>
		/// Gets or sets the parent field of the join condition.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Editor(typeof(C1.Data.Designer.EntityFieldEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[LookupSource("Parent")]
		[LocalizedCategory("Data")]
		[LocalizedDescription("JoinCondition.ParentField", "Gets or sets the parent field of the join condition.")]
		public TableField ParentField
		{
			get
			{
				return parentField;
			}
			set
			{
				parentField = value;
				SchemaManager.NotifyJoinParentFieldChanged(this);
			}
		}

		/// <summary>
		/// Used for serialization.
		/// </summary>
		[XmlAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string ParentFieldName
		{
			// Returns the live field's name, not the pending name, so a name that was set but not
			// yet resolved reads back as "".
			get
			{
				if (parentField != null)
					return parentField.Name;
				return "";
			}
			set { parentFieldName = value; }
		}

		/// <summary>
		/// Gets or sets the child field of the join condition.
		/// </summary>
		[Editor(typeof(C1.Data.Designer.EntityFieldEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[LookupSource("Child")]
		[LocalizedCategory("Data")]
		[LocalizedDescription("JoinCondition.ChildField", "Gets or sets the child field of the join condition.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TableField ChildField
		{
			get
			{
				return childField;
			}
			set
			{
				childField = value;
				SchemaManager.NotifyJoinChildFieldChanged(this);
			}
		}

		/// <summary>
		/// Used for serialization.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[XmlAttribute]
		public string ChildFieldName
		{
			get
			{
				if (childField != null)
					return childField.Name;
				return "";
			}
			set { childFieldName = value; }
		}


		/// <summary>
		/// Gets the collection to which the join object belongs.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedCategory("Schema")]
		[LocalizedDescription("JoinCondition.Owner", "Gets the collection to which the join object belongs.")]
		[Browsable(false)]
		public JoinConditionCollection Owner
		{
			get { return owner; }
		}
	
		/// <summary>
		/// Each side is written as table text, a dot and the field name, or as "&lt;?&gt;" when the
		/// field is unset. For example, a parent field Id on a table whose ToString gives T, with
		/// no child field, yields "T.Id = &lt;?&gt;".
		/// </summary>
		public override string ToString()
		{
			string result = "";

			if (parentField != null)
			{
				if (parentField.Table != null)
					result += parentField.Table.ToString() + ".";
				result += parentField.Name;
			}
			else
				result += "<?>";

			result += " = ";

			if (childField != null)
			{
				if (childField.Table != null)
					result += childField.Table.ToString() + ".";
				result += childField.Name;
			}
			else
				result += "<?>";

			return result;
		}


		internal Schema OwnerSchema
		{
			get
			{
				if (owner == null || owner.Relation == null)
					return null;

				return owner.Relation.Schema;
			}
		}
	}
}
