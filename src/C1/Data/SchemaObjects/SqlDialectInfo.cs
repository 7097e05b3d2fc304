using C1.Util;
using C1.Util.Localization;
using System.ComponentModel;
using System.Xml.Serialization;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// Attributes of SQL language variation (dialect) used by underlying database engine.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class SqlDialectInfo
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SqlDialectInfo"/> class.
		/// </summary>
		public SqlDialectInfo()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlDialectInfo"/> class.
		/// </summary>
		/// <param name="connection">The connection.</param>
		public SqlDialectInfo(Connection connection)
		{
			mConnection = connection;
		}

		/// <summary>
		/// Called when the object is attached to a connection; it also applies the changed flag
		/// read during loading.
		/// </summary>
		internal virtual void SetConnection(Connection c)
		{
			mConnection = c;
			// A loaded flag takes effect only once the object is attached to a connection, so
			// deserialization order cannot mark the settings as changed.
			mChangedByUser = mLoadedChangedByUser;
		}

		/// <summary>
		/// Restores the field defaults and clears the changed flag without raising a schema-dirty
		/// notice. AlwaysEscapeNames is not reset here.
		/// </summary>
		internal void ResetDefaults()
		{
			mChangedByUser = false;
			mSqlSyntax = SqlSyntaxEnum.SQL2;
			mNameQuote = SqlQuoteEnum.Brackets;
			mAddAsToTableAlias = false;
			mDefaultInInsertValues = false;
			mIdentityColumnLastValueSelect = "";
		}

		internal Schema ConnectionSchema
		{
			get
			{
				// Null when the object was created without a connection; the dirty notices in the
				// setters then receive a null schema.
				if (mConnection == null)
					return null;
				return mConnection.Schema;
			}
		}

		/// <summary>
		/// Gets the Connection object to which this object belongs.
		/// </summary>
		[
		LocalizedDescription("SqlDialectInfo.Connection", "Gets the Connection object to which this object belongs."),
		Browsable(false),
		LocalizedCategory("Schema")
		]
		public Connection Connection
		{
			get { return mConnection; }
		}

		internal bool IsChanged
		{
			get { return mChangedByUser; }
			set { mChangedByUser = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="SqlDialectInfo"/> was changed/created by user.
		/// </summary>
		/// <value>
		/// Value indicating whether this <see cref="SqlDialectInfo"/> was changed/created by user.
		/// </value>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool ChangedByUserPersist
		{
			get { return mChangedByUser; }
			// The setter stores into a separate field, so reading this property back after a load
			// still returns the old flag until SetConnection runs.
			set { mLoadedChangedByUser = value; }
		}

		/// <summary>
		/// Gets or sets one of the SqlSyntaxEnum values specifying the SQL dialect syntax.
		/// </summary>
		[
		LocalizedDescription("SqlDialectInfo.Syntax", "Gets or sets one of the SqlSyntaxEnum values specifying the SQL dialect syntax."),
		LocalizedCategory("Data"),
		DefaultValue(SqlSyntaxEnum.SQL2),
		XmlAttribute
		]
		public SqlSyntaxEnum Syntax
		{
			get { return mSqlSyntax; }
			set 
			{
				mSqlSyntax = value;
				// Every setter marks the settings as user-changed and flags the owning schema
				// dirty, even when the value assigned is the same as before.
				mChangedByUser = true;
				SchemaManager.NotifySchemaDirty(ConnectionSchema);
			}
		}

		/// <summary>
		/// Gets or sets one of the SqlQuoteEnum values specifying the quotation rule for names.
		/// </summary>
		[
		LocalizedDescription("SqlDialectInfo.NameQuote", "Gets or sets one of the SqlQuoteEnum values specifying the quotation rule for names."),
		LocalizedCategory("Data"),
		DefaultValue(SqlQuoteEnum.Brackets),
		XmlAttribute
		]
		public SqlQuoteEnum NameQuote
		{
			get { return mNameQuote; }
			set 
			{
				mNameQuote = value;
				mChangedByUser = true;
				SchemaManager.NotifySchemaDirty(ConnectionSchema);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to add "AS" between table name and table alias.
		/// </summary>
		[
		LocalizedDescription("SqlDialectInfo.AddAsToTableAlias", "Gets or sets a value indicating whether to add \"AS\" between table name and table alias."),
		LocalizedCategory("Data"),
		DefaultValue(false),
		XmlAttribute
		]
		public bool AddAsToTableAlias
		{
			get { return mAddAsToTableAlias; }
			set 
			{
				mAddAsToTableAlias = value;
				mChangedByUser = true;
				SchemaManager.NotifySchemaDirty(ConnectionSchema);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether DEFAULT keyword is supported in the VALUES() list in INSERT statement.
		/// </summary>
		[
		LocalizedDescription("SqlDialectInfo.DefaultInInsertValues", "Gets or sets a value indicating whether DEFAULT keyword is supported in the VALUES() list in INSERT statement."),
		LocalizedCategory("Data"),
		DefaultValue(false),
		XmlAttribute
		]
		public bool DefaultInInsertValues
		{
			get { return mDefaultInInsertValues; }
			set 
			{
				mDefaultInInsertValues = value;
				mChangedByUser = true;
				SchemaManager.NotifySchemaDirty(ConnectionSchema);
			}
		}

		/// <summary>
		/// Gets or sets a string representing the SELECT command returning the last assigned identity (autoincrement) value in the current database connection.
		/// </summary>
		[
		LocalizedDescription("SqlDialectInfo.IdentityColumnLastValueSelect", "Gets or sets a string representing the SELECT command returning the last assigned identity (autoincrement) value in the current database connection."),
		LocalizedCategory("Data"),
		DefaultValue(""),
		XmlAttribute
		]
		public string IdentityColumnLastValueSelect
		{
			get { return mIdentityColumnLastValueSelect; }
			set 
			{
				mIdentityColumnLastValueSelect = value;
				mChangedByUser = true;
				SchemaManager.NotifySchemaDirty(ConnectionSchema);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether every table and column name must be quoted to avoid collision with reserved keywords.
		/// </summary>
		[
		LocalizedDescription("SqlDialectInfo.AlwaysEscapeNames", "Gets or sets a value indicating whether every table and column name must be quoted to avoid collision with reserved keywords."),
		LocalizedCategory("Data"),
		DefaultValue(false)
		]
		public bool AlwaysEscapeNames
		{
			get { return mAlwaysEscapeNames; }
			set 
			{
				mAlwaysEscapeNames = value;
				mChangedByUser = true;
				SchemaManager.NotifySchemaDirty(ConnectionSchema);
			}
		}

		/// <summary>
		/// Derived from NameQuote and hidden from serialization, so only NameQuote is persisted. An
		/// unknown enum value yields an empty mark, the same as None.
		/// </summary>
		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public string LeftNameQuotationMark
		{
			get 
			{
				switch(mNameQuote)
				{
					case SqlQuoteEnum.None:
						return "";
					case SqlQuoteEnum.Brackets:
						return "[";
					case SqlQuoteEnum.DoubleQuote:
						return "\"";
					case SqlQuoteEnum.SingleQuote:
						return "'";
				}
				return "";
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never),
		Browsable(false), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string RightNameQuotationMark
		{
			get 
			{
				// Must stay paired with LeftNameQuotationMark. Only Brackets uses different
				// opening and closing characters.
				switch(mNameQuote)
				{
					case SqlQuoteEnum.None:
						return "";
					case SqlQuoteEnum.Brackets:
						return "]";
					case SqlQuoteEnum.DoubleQuote:
						return "\"";
					case SqlQuoteEnum.SingleQuote:
						return "'";
				}
				return "";
			}
		}

		Connection mConnection;

		bool mChangedByUser = false;
		bool mLoadedChangedByUser = false;

		/// <summary>
		/// These initializers must match the DefaultValue attributes and ResetDefaults, or the
		/// designer will treat default values as changed.
		/// </summary>
		SqlSyntaxEnum mSqlSyntax = SqlSyntaxEnum.SQL2;
		SqlQuoteEnum mNameQuote = SqlQuoteEnum.Brackets;
		bool mAddAsToTableAlias = false;
		bool mAlwaysEscapeNames = false;
		bool mDefaultInInsertValues = false;
		string mIdentityColumnLastValueSelect = "";
	}
}
