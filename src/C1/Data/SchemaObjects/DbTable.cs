/*
 * Describes a table mapped to one database table or select command, holding its connection, source
 * table name, data mode and command settings. Setting Connection, DbTableName, DataMode,
 * SelectCommandText or SelectCommandType marks the owning schema dirty through SchemaManager. The
 * connection is also carried by name: ConnectionName stores a name, and AttachToSchema later looks
 * it up in the schema's Connections collection to fill the live Connection.
 */
namespace C1.Data.SchemaObjects
{
	using System;
	using App.Data;
	using System.Data;
	using System.Data.OleDb;
	using System.ComponentModel;
	using System.Data.Common;
	using System.Drawing.Design;
	using System.Xml.Serialization;
	using C1.Data.Design;
	using C1.Util.Localization;

	public class DbTable : SimpleTable
	{
		public DbTable(Schema schema, C1DataRow userObjPrototype) : base(schema, userObjPrototype)
		{
		}

		public DbTable(Schema schema) : base(schema)
		{
		}

		public DbTable()
		{
		}
		
		/// <summary>
		/// Hidden from designer serialization, while ConnectionName is the XmlAttribute form of
		/// this reference.
		/// </summary>
		[LocalizedDescription("DbTable.Connection", "Gets or sets the Connection object used for the table.")]
		[LocalizedCategory("Data")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Editor(typeof(C1.Data.Designer.ConnectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public Connection Connection
		{
			get
			{
				return this._connection;
			}
			set
			{
				this._connection = value;
				SchemaManager.NotifySchemaDirty(this.Schema);
			}
		}

		private Connection _connection;


		[XmlAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string ConnectionName
		{
			// Reads from the live connection, not the stored name: after ConnectionName is set to
			// "Main" but before AttachToSchema resolves it, the getter still returns an empty
			// string.
			get
			{
				if (_connection != null)
					return _connection.Name;
				return "";
			}
			set
			{
				// Only records the name for AttachToSchema; it neither changes Connection nor
				// marks the schema dirty.
				_connectionName = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of a database table on which the table is based.
		/// </summary>
		[LocalizedCategory("Data")]
		[LocalizedDescription("DbTable.DbTableName", "Gets or sets the name of a database table on which the table is based.")]
		[XmlAttribute]
		[Editor(typeof(C1.Data.Designer.DbTableNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string DbTableName
		{
			get
			{
				return this._dbTableName;
			}
			set
			{
				this._dbTableName = value;
				SchemaManager.NotifySchemaDirty(this.Schema);
			}
		}

		/// <summary>
		/// Gets or sets the table data mode.
		/// </summary>
		[XmlAttribute]
		[LocalizedDescription("DbTable.DataMode", "Gets or sets the table data mode.")]
		[DefaultValue(DataModeEnum.Bound)]
		[LocalizedCategory("Data")]
		public DataModeEnum DataMode
		{
			get
			{
				return this._dataMode;
			}
			set
			{
				this._dataMode = value;
				SchemaManager.NotifySchemaDirty(this.Schema);
			}
		}	
		
		/// <summary>
		/// Gets or sets the command text for fetching data used in DataMode = SqlBased.
		/// </summary>
		[DefaultValue("")]
		[LocalizedCategory("Data")]
		[LocalizedDescription("DbTable.SelectCommandText", "Gets or sets the command text for fetching data used in DataMode = SqlBased.")]
		[Editor(typeof(C1.Data.Design.SelectSqlEditor), typeof(UITypeEditor))]
		[XmlAttribute]
		public string SelectCommandText
		{
			get
			{
				return this._selectCommandText;
			}
			set
			{
				this._selectCommandText = value;
				SchemaManager.NotifySchemaDirty(this.Schema);
			}
		}
				
		/// <summary>
		/// How to interpret SelectCommandText in DataMode = SqlBased.
		/// </summary>
		[DefaultValue(CommandTypeEnum.Text)]
		[LocalizedCategory("Data")]
		[LocalizedDescription("DbTable.SelectCommandType", "How to interpret SelectCommandText in DataMode = SqlBased.")]
		[XmlAttribute]
		public CommandTypeEnum SelectCommandType
		{
			get
			{
				return this._selectCommandType;
			}
			set
			{
				this._selectCommandType = value;
				SchemaManager.NotifySchemaDirty(this.Schema);
			}
		}

		internal override void AttachToSchema(Schema schema)
		{
			base.AttachToSchema(schema);
			// Runs after the base has stored the schema; with a null schema no lookup is made.
			if (this.m_schema != null)
			{
				// A name not found in Connections leaves the current Connection unchanged.
				if (this.m_schema.Connections.IndexOf(_connectionName) != -1)
					this._connection = this.m_schema.Connections[_connectionName];
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public IDbDataAdapter DataAdapter
		{
			// Hidden from designer serialization, and unlike the other settings its setter does
			// not mark the schema dirty.
			get
			{
				return _dataAdapter;
			}
			set
			{
				_dataAdapter = value;
			}
		}

		/// <summary>
		/// Starting values are empty names and command text, Bound data mode and Text command type;
		/// DataMode, SelectCommandText and SelectCommandType declare matching DefaultValue
		/// attributes.
		/// </summary>
		private string _connectionName = "";
		private string _dbTableName = "";
		private DataModeEnum _dataMode = DataModeEnum.Bound;
		private string _selectCommandText = "";
		private CommandTypeEnum _selectCommandType = CommandTypeEnum.Text;
		private IDbDataAdapter _dataAdapter;
	}
}
