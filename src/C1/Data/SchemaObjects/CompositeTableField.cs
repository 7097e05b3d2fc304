using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using C1.Util;
using C1.Util.Localization;
using App.Data;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// Represents a field that is part of a composite table.
	/// </summary>
	public class CompositeTableField : TableField
	{
		/// <summary>
		/// Resolved link to the table view field; stays null until AttachToTable finds both names
		/// or the TableViewField setter assigns it.
		/// </summary>
		TableViewField tableViewField;
		/// <summary>
		/// Names read from XML; they are only used to find the link again in AttachToTable and are
		/// not updated after that.
		/// </summary>
		string m_tableViewName = "";
		string m_tableViewFieldName = "";

		/// <summary>
		/// Initializes a new instance of the CompositeTableField class.
		/// </summary>
		/// <param name="table">The table object the new field belongs to.</param>
		public CompositeTableField(CompositeTable table) : base(table)
		{

		}

		/// <summary>
		/// Initializes a new instance of the CompositeTableField class.
		/// </summary>
		public CompositeTableField() : base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the CompositeTableField class with the given 
		/// name.
		/// </summary>
		/// <param name="table">The table object the new field belongs to.</param>
		/// <param name="fieldName">The name of the field.</param>
		internal CompositeTableField(CompositeTable table, string fieldName)
			: base(table, fieldName)
		{
		}

		/// <summary>
		/// Reconnects the field after loading by looking up the stored view name and then the field
		/// name in the owning composite table's definition. If either name is missing, the link
		/// stays as it was.
		/// </summary>
		override internal void AttachToTable(Table table)
		{
			base.AttachToTable(table);

			// Base attachment can leave no entity, and the lookup below needs the composite table.
			if (m_entity == null)
				return;

			CompositeTableDef tableDef = ((CompositeTable)m_entity).CompositeTableDef;
			if (tableDef != null
				&& tableDef.TableViews.IndexOf(m_tableViewName) != -1)
			{
				// The IndexOf checks run first so that an unknown name leaves the link unchanged
				// instead of calling the name indexer.
				TableView tableView = tableDef.TableViews[m_tableViewName];
				if (tableView.Fields.IndexOf(m_tableViewFieldName) != -1)
				{
					tableViewField = tableView.Fields[m_tableViewFieldName];
				}
			}

			// The base class reads m_refField, so it must point at the same object as
			// tableViewField, including when that is null.
			m_refField = tableViewField;
		}

		/// <summary>
		/// Gets or sets the table view field on which this field is based.
		/// </summary>
		[LocalizedDescription("CompositeTableField.TableViewField", "Gets or sets the table view field on which this field is based.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Editor(typeof(C1.Data.Designer.DiagramFieldEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[LocalizedCategory("Data")]
		public TableViewField TableViewField
		{
			get
			{
				return tableViewField;
			}
			set
			{
				// A view field from another composite table's definition is rejected. Null is
				// allowed and unbinds the field.
				if (value != null
					&& value.TableView.Diagram != ((CompositeTable)m_entity).CompositeTableDef)
					throw new ArgumentException(MessageStrings.TableViewFieldCompositeMismatch);

				tableViewField = value;
				// Kept in step with tableViewField for the same reason as in AttachToTable.
				m_refField = tableViewField;
				SchemaManager.NotifyDiagramFieldChanged(this);
			}
		}

		/// <summary>
		/// Used for serialization.
		/// </summary>
		[XmlAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string TableViewName
		{
			// When bound, the name is taken from the live link, so a rename is saved. When unbound
			// it is empty, even if a name was read from XML.
			get
			{
				if (tableViewField != null)
					return tableViewField.TableView.Name;
				return "";
			}
			set
			{
				m_tableViewName = value;
			}
		}

		/// <summary>
		/// Used for serialization.
		/// </summary>
		[XmlAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string TableViewFieldName
		{
			get
			{
				if (tableViewField != null)
					return tableViewField.Name;
				return "";
			}
			set
			{
				m_tableViewFieldName = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the field is read-only.
		/// </summary>
		public override bool EffectiveReadOnly
		{
			get
			{
				// Read-only on the view field wins. Otherwise this field's own setting decides.
				if (tableViewField != null && tableViewField.EffectiveReadOnly)
				{
					return true;
				}

				return base.EffectiveReadOnly;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the field is read-only if the record is not new.
		/// </summary>
		public override bool EffectiveReadOnlyUnlessNew
		{
			get
			{
				if (tableViewField != null && tableViewField.EffectiveReadOnlyUnlessNew)
				{
					return true;
				}

				return base.EffectiveReadOnlyUnlessNew;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the field is a primary key field.
		/// </summary>
		[DefaultValue(false)]
		[XmlAttribute]
		[Browsable(false)]
		public override bool PrimaryKey
		{
			// A view field counts as a key only if its table field is a key and no view relation
			// uses that table field as a child join field. For example, a key column of a view
			// joined as the child of another view is not a key here.
			get
			{
				if (tableViewField == null)
					return false;

				TableField baseField = tableViewField.TableField;

				if (baseField == null || !baseField.PrimaryKey)
					return false;

				bool isPrimaryKey = true;

				foreach (ViewRelation viewRel in tableViewField.TableView.Diagram.ViewRelations)
				{
					if (viewRel.Child == tableViewField.TableView)
					{
						JoinConditionCollection joins = viewRel.GetJoinConditions();
						foreach (JoinCondition join in joins)
						{
							if (join.ChildField == baseField)
							{
								isPrimaryKey = false;
								break;
							}
						}

						// This ends the outer loop too, once one matching join is found.
						if (!isPrimaryKey)
							break;
					}
				}

				return isPrimaryKey;
			}
			// The value is always derived from the view relations, so assigned values, including
			// those read from XML, are ignored.
			set
			{
			}
		}

		/// <summary>
		/// Used for XML serialization.
		/// </summary>
		[DefaultValue("Variant"), Browsable(false)]
		[XmlAttribute]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string OleDbDataType
		{
			get
			{
				return base.OleDbDataType;
			}
			set
			{
				base.OleDbDataType = value;
			}
		}

		/// <summary>
		/// Gets the target field.
		/// </summary>
		internal override TableViewField TargetDEntityField
		{
			get
			{
				if (tableViewField == null)
					return null;

				// Target resolution is passed to the view field. An unbound field has no target.
				return tableViewField.TargetDEntityField;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the field is bound to another field.
		/// </summary>
		public override bool Bound
		{
			get
			{
				return tableViewField != null;
			}
		}

		internal TableViewField ResolvedTableViewField
		{
			get
			{
				return tableViewField;
			}
		}
	}
}
