using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml;
using System.Xml.Serialization;
using C1.Data.Designer;
using C1.Util;
using C1.Util.Localization;
using App.Data;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// Represents a field (which maps to a table field) in a table view.
	/// </summary>
	public class TableViewField : Field
	{
		TableView tableView;
		TableField tableField;
		string tableFieldName = "";

		/// <summary>
		/// The constructor adds the field to the view's Fields. Only the parameterless constructor,
		/// used for loading, leaves it detached.
		/// </summary>
		public TableViewField(TableView tableView)
			: base(tableView)
		{
			this.tableView = tableView;
			if (this.tableView != null)
			{
				this.tableView.Fields.Add(this);
				m_schema = this.tableView.DiagramSchema;
			}
		}

		public TableViewField()
			: base()
		{
		}
	
		public override string ToString()
		{
			if (TableView != null)
				return TableView.Name + "." + Name;

			return Name;
		}

		/// <summary>
		/// Reconnects after loading: sets the owning view and looks up the stored table field name
		/// in the view's table. If the table or the name is missing, tableField is left unchanged.
		/// </summary>
		internal virtual void RestoreTableField(TableView tableView)
		{
			this.tableView = tableView;
			this.m_baseEntity = tableView;

			if (tableView != null)
			{
				if (tableView.Table != null && tableView.Table.Fields.IndexOf(tableFieldName) != -1)
				{
					this.tableField = tableView.Table.Fields[tableFieldName];
				}
			}

			// The base class reads m_refField, so it must match tableField, including when that is
			// null.
			m_refField = tableField;
		}

		/// <summary>
		/// This adds to the view's Fields with no check for an existing entry, so calling it twice
		/// lists the field twice.
		/// </summary>
		internal void AttachToView(TableView tableView)
		{
			this.tableView = tableView;
			this.tableView.Fields.Add(this);
		}

		/// <summary>
		/// Gets the table view to which the field belongs.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedCategory("Data")]
		[LocalizedDescription("TableViewField.TableView", "Gets or sets the table view to which the field belongs.")]
		[Browsable(false)]
		public TableView TableView
		{
			get { return tableView; }
		}

		/// <summary>
		/// Gets or sets the table field on which this field is based.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Editor(typeof(C1.Data.Designer.EntityFieldEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[LookupSource("Table")]
		[LocalizedCategory("Data")]
		[LocalizedDescription("TableViewField.TableField", "Gets or sets the table field on which this field is based.")]
		public TableField TableField
		{
			get { return tableField; }
			set {
				// The field must belong to the view's own table. This needs tableView to be set.
				if (value != null
					&& value.Table != tableView.Table)
					throw new ArgumentException(MessageStrings.TableFieldTableMismatch);

				tableField = value; 
				tableFieldName = value != null ? value.Name : "";
				m_refField = tableField;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}

		/// <summary>
		/// Gets or sets the name of the associated table field.
		/// </summary>
		[XmlAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string TableFieldName
		{
			// When bound, the name comes from the live field, so renames are saved.
			get 
			{
				if (tableField != null)
					return tableField.Name; 
				return tableFieldName;
			}
			set { tableFieldName = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the field is read-only.
		/// </summary>
		public override bool EffectiveReadOnly
		{
			get
			{
				if (tableField != null && tableField.EffectiveReadOnly)
				{
					return true;
				}

				// When the table field is not read-only, either this field's flag or the view's
				// effective flag makes the field read-only.
				return ReadOnly || tableView.EffectiveReadOnly;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the field is read-only if the record is not new.
		/// </summary>
		public override bool EffectiveReadOnlyUnlessNew
		{
			get
			{
				if (tableField != null && tableField.EffectiveReadOnlyUnlessNew)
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
			get
			{
				return tableField != null && tableField.PrimaryKey;
			}
			// The value is derived from the table field, so assigned values are ignored.
			set
			{}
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
			// This returns the table field's own target if it has one. Otherwise this view field
			// is the target. An unbound field returns null.
			get
			{
				if (tableField == null)
					return null;

				if (tableField.TargetDEntityField != null)
					return tableField.TargetDEntityField;

				return this;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the field is bound to another field.
		/// </summary>
		public override bool Bound
		{
			get
			{
				return tableField != null;
			}
		}
	}
}
