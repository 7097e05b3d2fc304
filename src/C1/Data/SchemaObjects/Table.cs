namespace C1.Data.SchemaObjects
{
	using C1.Util.Localization;
	using System.ComponentModel;
	using System.Drawing.Design;
	using System.Xml.Serialization;
	using C1.Data.Design; 
	using App.Data;

	/// <summary>
	/// Base for schema tables; every constructor runs Prepare so the design info and field
	/// collection exist before any property is used.
	/// </summary>
	public abstract class Table : BaseTable
	{

		public Table(Schema schema, C1DataRow userObjPrototype) : base(schema, userObjPrototype)
		{
			this.Prepare();
		}

		public Table(Schema schema) : base(schema)
		{
			this.Prepare();
		}

		public Table()
		{
			this.Prepare();
		}
		
		private C1.Data.Designer.DesignTimeInfo designInfo;
		private string _name = "";

		/// <summary> Returns the table name. </summary>
		public override string ToString()
		{
			return _name;
		}

		/// <summary>
		/// Used after loading to link a table and its fields to the schema; it sets the schema
		/// field directly and does not add the table to Tables.
		/// </summary>
		internal virtual void AttachToSchema(Schema schema)
		{
			m_schema = schema;
			foreach (TableField tableField in this._tableFieldCollection)
			{
				tableField.AttachToTable(this);
			}
		}

		/// <summary>
		/// Registration in Tables happens only when the base constructor already set a schema; the
		/// parameterless constructor leaves the table unregistered until AttachToSchema.
		/// </summary>
		private void Prepare()
		{
			// DesignTimeInfo
			designInfo = new C1.Data.Designer.DesignTimeInfo();
			designInfo.Owner = this;

			this._tableFieldCollection = new TableFieldCollection(this);
			// Adding to Tables here may trigger schema notifications before a derived constructor
			// has finished.
			if (this.m_schema != null)
				this.m_schema.Tables.Add(this);
		}

		/// <summary>
		/// Gets the schema to which the table belongs.
		/// </summary>
		[LocalizedDescription("Table.Schema", "Gets the schema to which the table belongs.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedCategory("Schema")]
		[Browsable(false)]
		public Schema Schema
		{
			get
			{
				return this.m_schema;
			}
		}
		

		/// <summary>
		///  Gets or sets the name of the table.
		/// </summary>
		[LocalizedCategory("Data")]
		[LocalizedDescription("Table.Name", "Gets or sets the name of the table.")]
		[XmlAttribute]
		public override string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				// The value is stored before notifying so listeners see the new name; no check is
				// made for empty or duplicate names.
				this._name = value;
				SchemaManager.NotifyTableRenamed(this);
			}
		}
		
		/// <summary>
		/// Gets the collection of table fields.
		/// </summary>
		[LocalizedCategory("Data")]
		[LocalizedDescription("Table.Fields", "Gets the collection of table fields.")]
		[Browsable(false)]
		public TableFieldCollection Fields
		{
			get
			{
				return _tableFieldCollection;
			}
		}

		private TableFieldCollection _tableFieldCollection;

		/// <summary>
		///  Gets or sets a value specifying which field values participate in locating the database record for update.
		/// </summary>
		[DefaultValue(TableUpdateLocateModeEnum.PrimaryKeyAndChangedFields)]
		[LocalizedDescription("Table.UpdateLocateMode", "Gets or sets a value specifying which field values participate in locating the database record for update.")]
		[LocalizedCategory("Update")]
		[XmlAttribute]
		public virtual TableUpdateLocateModeEnum UpdateLocateMode
		{
			get
			{
				return _updateLocateMode;
			}
			set
			{
				_updateLocateMode = value;
				SchemaManager.NotifySchemaDirty(this.m_schema);
			}
		}

		private TableUpdateLocateModeEnum _updateLocateMode = TableUpdateLocateModeEnum.PrimaryKeyAndChangedFields;
		
		/// <summary>
		///  Gets or sets a value specifying how refresh after updating the database is done.
		/// </summary>
		[XmlAttribute]
		[LocalizedCategory("Update")]
		[LocalizedDescription("Table.UpdateRefreshMode", "Gets or sets a value specifying how refresh after updating the database is done.")]
		[DefaultValue(TableUpdateRefreshModeEnum.IfPossible)]
		public virtual TableUpdateRefreshModeEnum UpdateRefreshMode
		{
			get
			{
				return _updateRefreshMode;
			}
			set
			{
				_updateRefreshMode = value;
				SchemaManager.NotifySchemaDirty(this.m_schema);
			}
		}

		private TableUpdateRefreshModeEnum _updateRefreshMode = TableUpdateRefreshModeEnum.IfPossible;
		
		/// <summary>
		///  Gets or sets a value indicating whether the absence of a record to delete in the database is interpreted as an error.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(true)]
		[LocalizedCategory("Update")]
		[LocalizedDescription("Table.IgnoreDeleteError", "Gets or sets a value indicating whether the absence of a record to delete in the database is interpreted as an error.")]
		public virtual bool IgnoreDeleteError
		{
			get
			{
				return _ignoreDeleteError;
			}
			set
			{
				_ignoreDeleteError = value;
				SchemaManager.NotifySchemaDirty(this.m_schema);
			}
		}

		private bool _ignoreDeleteError = true;

		/// <summary>
		/// Joins the names of primary key fields in collection order, e.g. fields Id and Code give
		/// "Id, Code"; no key fields give an empty string.
		/// </summary>
		public override string PrimaryKey
		{
			get
			{
				string ret = "";
				foreach (TableField field in this._tableFieldCollection)
				{
					if (field.PrimaryKey)
					{
						if (ret != "")
							ret += ", ";
						ret += field.Name;
					}
				}
				return ret;
			}
		}
		
		[Browsable(false)]
		public C1.Data.Designer.DesignTimeInfo DesignInfo
		{
			get
			{
				return designInfo;
			}
			set
			{
				// Only position and size are copied, so the existing DesignTimeInfo and its Owner
				// stay in place; a null value throws.
				designInfo.Left = value.Left;
				designInfo.Top = value.Top;
				designInfo.Width = value.Width;
				designInfo.Height = value.Height;
			}
		}
	}
}
