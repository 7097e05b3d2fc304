/*
 * Reads table, view, column, key and foreign-key metadata from an OLE DB, SQL Server or Oracle
 * database into a private DataSet, then turns the chosen tables into DbTable objects with fields
 * and SimpleRelation links inside a Schema. A caller sets credentials and the include flags, calls
 * Open to fill the DataSet and the relation candidates, fills SelectedTables with names taken from
 * Tables, calls Import, and can then call FormatTablePositions to lay the new tables out in
 * columns. Column facts travel from each provider's metadata into DataColumn extended properties,
 * and AssignFieldProperties copies them onto fields. Static helpers rebuild one table's fields
 * from its own connection or select command, discover stored-procedure parameters and list stored
 * procedures.
 */
namespace C1.Data.Design {
    using System;
    using System.ComponentModel;
    using System.Collections;
	using System.Collections.Specialized;
    using System.Data;
    using System.Xml.XPath;
    using System.Data.OleDb;
	using MSDASC;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Drawing.Drawing2D;
    using System.Data.SqlClient; 
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
	
	using C1.Data.SchemaObjects;
	using App.Data;
	
    /// <summary>
    /// One instance carries state from Open to Import to FormatTablePositions through FDataSet,
    /// relationships and FSelectedTableObjects, so all three calls must go to the same object in
    /// that order.
    /// </summary>
    public class SchemaImporter
    {
		/// <summary>
		/// Target schema: every DbTable, SimpleRelation and unique name made by Import is built
		/// against it.
		/// </summary>
		Schema FSchema;
		/// <summary>
		/// Reused by the Tables getter, which clears and refills it on each read.
		/// </summary>
		StringCollection availTables;
		/// <summary>
		/// Names the caller adds after Open; Import creates one DbTable for each entry, in list
		/// order.
		/// </summary>
		StringCollection FSelectedTables;
		string FUserId;
		/// <summary>
		/// Fixed at construction; chooses both the connection wrapper and the import routine that
		/// Open runs.
		/// </summary>
		ConnectionTypeEnum connectionType;
		string FPassword;
		string FConnectionString;
		/// <summary>
		/// One DataTable per imported database object, with columns carrying extended properties
		/// such as NativeDbType, ReadOnly, RowIdentity, Precision, Scale, MaxLength and Nullable.
		/// It is never cleared, so a second Open adds to what the first one left, and the Contains
		/// checks in the import routines skip names already present.
		/// </summary>
		DataSet FDataSet;
		/// <summary>
		/// Object type names that the include flags can admit; filled once by the static
		/// constructor.
		/// </summary>
		internal static StringCollection ValidImportObjectTypes;
		
		bool FIncludeTables;
		bool FIncludeViews;
		bool FIncludeAliases;
		/// <summary>
		/// Foreign-key candidates found by Open, keyed by relation name: the OLE DB path uses the
		/// foreign-key name or "parent - child", while the SQL Server and Oracle paths use the loop
		/// index as a string, such as "0" or "1".
		/// </summary>
		Hashtable relationships = new Hashtable();
		internal Hashtable RelationCandidates
		{
			get
			{
				return relationships;
			}
		}	
		
		/// <summary>
		/// The DataSet name is only a label; nothing looks the DataSet up by it.
		/// </summary>
		public SchemaImporter(Schema schema,  ConnectionTypeEnum connectionType)
		{
			this.connectionType = connectionType;
			FSchema = schema;
			availTables = new StringCollection();
			FSelectedTables = new StringCollection();
			FDataSet = new DataSet("internalUseOnly");
		}

		public string ConnectionString
		{
			get
			{
				return FConnectionString;
			}
			set
			{
				FConnectionString = value;
			}
		}
		public string UserId
		{
			get
			{
				return FUserId;
			}
			set
			{
				FUserId = value;
			}
		}
		
		public DataSet InternalDataSet
		{
			get
			{
				return FDataSet;
			}
		}
		public string Password
		{
			get
			{
				return FPassword;
			}
			set
			{
				FPassword = value;
			}
		}
		/// <summary>
		/// Full import of every object the include flags admit, with columns, primary keys and
		/// relation candidates.
		/// </summary>
		public void Open(string connStrText) {
			Open(connStrText, false, null);
		}
		/// <summary>
		/// With tableNamesOnly set, only empty DataTables named after the objects are added, with
		/// no columns, keys or relations. With onlyTheseTables given, only those names
		/// (case-insensitive) are loaded and no foreign-key candidates are gathered. Any value
		/// other than SqlServer, Oracle, MSOracle or Custom takes the OLE DB path.
		/// </summary>
		public void Open(string connStrText, bool tableNamesOnly, ArrayList onlyTheseTables)
		{	
			C1.Data.SchemaObjects.Connection cnn;
			switch(connectionType)
			{
				case ConnectionTypeEnum.SqlServer:
					cnn = new C1SqlServerConnection();
					break;
				case ConnectionTypeEnum.Oracle:
					cnn = new C1OracleConnection();
					break;
				case ConnectionTypeEnum.MSOracle:
					cnn = new C1MSOracleConnection();
					break;
				case ConnectionTypeEnum.Custom:
					cnn = new C1CustomConnection();
					break;
                default:
                    cnn = new C1OleDbConnection();
                    break;
			}
			// The wrapper must be opened here because every import routine reads cnn.DbConnection
			// and runs commands on it at once.
			cnn.ConnectionString = connStrText;
			cnn.Open();
			try
			{
				switch(connectionType)
				{
					case ConnectionTypeEnum.SqlServer:
						ImportSqlServerTables(cnn, tableNamesOnly, onlyTheseTables);
						break;
                    case ConnectionTypeEnum.Oracle:
                    case ConnectionTypeEnum.MSOracle:
						ImportOracleTables(cnn, tableNamesOnly, onlyTheseTables);
						break;
					// A custom connection is opened and closed, but nothing is imported, so the
					// DataSet stays as it was.
					case ConnectionTypeEnum.Custom:
						break;
					default:
						ImportOleDbTables(cnn, tableNamesOnly, onlyTheseTables);
						break;
				}
			}
			finally
			{
				// Runs even when an import routine throws, so the wrapper is always closed and
				// disposed; the SQL Server and Oracle routines also close the inner connection
				// themselves first.
				cnn.Close();
				((IDisposable)cnn).Dispose();
			}
		}

		/// <summary>
		/// Adds UserId, Password and a timeout to connStr only when those keys are absent, opens
		/// with the real text, and hands the caller back a version whose password is replaced by
		/// asterisks. Example: "Data Source=x", UserId "u", Password "abc", timeout 15 opens with
		/// "Data Source=x;User ID=u;Password=abc;Connection Timeout=15" and returns "Data
		/// Source=x;User ID=u;Password=***;Connection Timeout=15".
		/// </summary>
		public void Open(ref string connStr, int connTimeout)
		{
			// The key checks run on an upper-case copy, so "user id=" or "Password=" already in
			// the string also count as present.
			string up = connStr.ToUpper();
			string cstr = connStr;
			if (up.IndexOf("USER ID=") == -1)
			{
				if (UserId != "" && UserId != null)
				{
					cstr += ";User ID=" + UserId;
					connStr += ";User ID=" + UserId;
				}
			}
			if (up.IndexOf("PASSWORD=") == -1)
			{
				if (Password != "" && Password != null)
				{
					cstr += ";Password=" + Password;
					// Only the length of the password shows in the returned string; the unmasked
					// value goes only into cstr.
					connStr += ";Password=";
					for (int i = 0; i < Password.Length; i++)
						connStr += "*";
				}
			}
			if (up.IndexOf("CONNECTION TIMEOUT=") == -1)
			{
				// A negative timeout leaves the timeout key out altogether.
				if (connTimeout >= 0)
				{
					cstr += ";Connection Timeout=" + connTimeout.ToString();
					connStr += ";Connection Timeout=" + connTimeout.ToString();
				}
			}
			// Goes through the one-argument Open, so this is always a full import with no table
			// filter.
			Open(cstr);
		}
		/// <summary>
		/// Rebuilt from FDataSet on every read and returned as the same collection instance, so a
		/// list taken earlier changes when this getter runs again.
		/// </summary>
		public StringCollection Tables
		{
			get
			{
				availTables.Clear();
				for(int i=0; i<FDataSet.Tables.Count;i++)
				{
					availTables.Add(FDataSet.Tables[i].TableName);
				}
				return availTables;
			}
		}
		
		/// <summary>
		/// Callers add names to this collection directly; the names are matched case-insensitively
		/// against relation candidates in Import.
		/// </summary>
		public StringCollection SelectedTables
		{
			get
			{
				return FSelectedTables;
			}
		}

		/// <summary>
		/// Runs once per type, before any instance method can call ValidObjectType.
		/// </summary>
		static SchemaImporter()
		{
			ValidImportObjectTypes = new StringCollection();
			ValidImportObjectTypes.Add("TABLE");
			ValidImportObjectTypes.Add("VIEW");
			ValidImportObjectTypes.Add("ALIAS");
		}
		public bool IncludeTables
		{
			get
			{
				return FIncludeTables;
			}
			set
			{
				FIncludeTables = value;
			}
		}
		public bool IncludeViews
		{
			get
			{
				return FIncludeViews;
			}
			set
			{
				FIncludeViews = value;
			}
		}
		public bool IncludeAliases
		{
			get
			{
				return FIncludeAliases;
			}
			set
			{
				FIncludeAliases = value;
			}
		}
		/// <summary>
		/// Decides whether a metadata object type is imported. System tables and views are always
		/// refused, "LINK" is always accepted whatever the flags, TABLE, VIEW and ALIAS pass only
		/// when their include flag is set, and any other type is refused. Example: "VIEW" with
		/// IncludeViews false returns false.
		/// </summary>
		bool ValidObjectType(string objType)
		{
			if(objType == "SYSTEM TABLE" || objType == "SYSTEM VIEW" || objType == "ACCESS TABLE") 
				return false;
			if(!ValidImportObjectTypes.Contains(objType))
			{
				if(objType == "LINK") 
					return true;
				else
					return false;
			}
			if(objType == "TABLE")
			{
				if (IncludeTables)
					return true;
			}
			else if(objType == "VIEW")
			{
				if(IncludeViews)
					return true;
			}
			else if(objType == "ALIAS")
			{
				if(IncludeAliases)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Assigned to every DbTable that Import creates; null unless the caller sets it before
		/// Import.
		/// </summary>
		public C1.Data.SchemaObjects.Connection Connection 
		{
			get { return FConnection; }
			set { FConnection = value; }
		}
		C1.Data.SchemaObjects.Connection FConnection = null;
		/// <summary>
		/// The DbTables created by the last Import call, in creation order; FormatTablePositions
		/// reads it.
		/// </summary>
		ArrayList FSelectedTableObjects = new ArrayList();
		/// <summary>
		/// Needs a prior Open, because ImportTableStructure copies columns from FDataSet; a
		/// selected name with no matching DataTable yields a DbTable without fields. Each call
		/// clears the previous list of created tables but leaves the schema's earlier contents
		/// alone.
		/// </summary>
		public void Import(bool createRelationships)
		{
			FSelectedTableObjects.Clear();
			int i;
			for(i = 0; i < FSelectedTables.Count; i++)
			{
				DbTable newTable = new DbTable(FSchema, null);
				// The database name becomes the schema name, made unique against the existing
				// tables, with the name plus "_" passed as the base for alternatives.
				newTable.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(FSchema.Tables, FSelectedTables[i] + "_", FSelectedTables[i], null);
				newTable.DbTableName = FSelectedTables[i];
				newTable.Connection = FConnection;
				// Cascades the new tables by 10 units each: the third table (i = 2) starts at Left
				// 30, Top 30.
				newTable.DesignInfo.Left = 10 + i * 10;
				newTable.DesignInfo.Top = 10 + i * 10;
				ImportTableStructure(newTable, FSelectedTables[i]);
				FSelectedTableObjects.Add(newTable);
			}
			// A relation is built only when both its parent and child table names are in
			// SelectedTables; candidates with one side missing are skipped.
			if (createRelationships)
			{
				foreach (RelationCandidate rd in relationships.Values)
				{
					bool parentTableSelected = false;
					bool childTableSelected = false;
					foreach (string tn in FSelectedTables)
					{
						if (string.Compare(tn, rd.ParentTableName, true) == 0)
							parentTableSelected = true;
						if (string.Compare(tn, rd.ChildTableName, true) == 0)
							childTableSelected = true;	
						if (parentTableSelected && childTableSelected)
							break;	
					}
					if (parentTableSelected)
					{
						if (childTableSelected)
						{
							SimpleRelation rel = new SimpleRelation(FSchema);
							// Finds the two tables by database name, case-insensitively, across
							// all non-composite tables of the schema, so older tables with the
							// same database name can match too, and the last match wins.
							for(int j=0; j<FSchema.Tables.Count; j++)
							{
								if (!(FSchema.Tables[j] is CompositeTable))
								{
									DbTable tbl = (DbTable)FSchema.Tables[j];
									if (string.Compare(tbl.DbTableName, rd.ParentTableName, true) == 0)
										rel.Parent = tbl;
									if (string.Compare(tbl.DbTableName, rd.ChildTableName, true) == 0)
										rel.Child = tbl;
								}
							}
							// The relation name is "Parent - Child" from the schema table names,
							// or just the side that was found, made unique among the schema's
							// relations.
							string rn = "";
							if (rel.Parent != null)
								rn = rel.Parent.Name;
							if (rel.Child != null)
							{
								if (rn != "")
									rn += " - " + rel.Child.Name;
								else
									rn = rel.Child.Name;
							}
							
							rel.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(FSchema.Relations, rn + "_", rn);
							// Field names are paired by position and stop at the shorter list;
							// each JoinCondition is built against rel.Joins and looks its fields
							// up by name in the parent and child tables.
							for(int j = 0; j < rd.ParentFieldNames.Count && j < rd.ChildFieldNames.Count; j++)
							{
								JoinCondition join = new JoinCondition(rel.Joins);
								string s1 = (string)rd.ParentFieldNames[j];
								string s2 = (string)rd.ChildFieldNames[j];
								join.ParentField = rel.Parent.Fields[s1];
								join.ChildField = rel.Child.Fields[s2];
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Lays out the tables from the last Import as a left-to-right tree starting at (x, y). The
		/// first created table that is not the child of any schema relation is the root; each later
		/// column holds every not-yet-placed table linked to the previous column, stacked downward.
		/// If every table is a child, nothing moves.
		/// </summary>
		public void FormatTablePositions(int x, int y)
		{
			ArrayList tList = new ArrayList();
			ArrayList allList = new ArrayList();
			// Fallback spacing, replaced by the root's own size plus margins once a root is found.
			int boxWidth = 190;
			int boxHeight = 150;
			for(int i=0; i<FSelectedTableObjects.Count; i++)
			{
				Table table = (Table)FSelectedTableObjects[i];
				bool hasParent = false;
				for(int j=0; j<FSchema.Relations.Count; j++)
				{
					if (FSchema.Relations[j].Child == table)
					{
                        hasParent = true;
                        break;
					}
				}
				if (!hasParent)
				{
					tList.Add(table);
					allList.Add(table);
					table.DesignInfo.Left = x;
					table.DesignInfo.Top = y;
					// Spacing comes from the root alone: a root 150 wide and 120 high gives
					// columns 190 apart and rows 150 apart, so with x = 10 the second column sits
					// at x = 200 with rows at y, y + 150, y + 300.
					boxWidth = table.DesignInfo.Width + 40;
					boxHeight = table.DesignInfo.Height + 30;
					break;
				}
			}
			
			int iy = y;
			ArrayList tmpList;
			bool more;
			// Each pass shifts one column right and restarts at the top row; the loop ends after a
			// pass that places no table.
			do
			{
				x += boxWidth;
				iy = y;
				more = true;
				tmpList = new ArrayList();
				// Each inner round places at most one table and then rescans all relations from
				// the start, so tables linked to the current column are placed in relation order
				// until no more match.
				while(more)
				{
					more = false;
					for(int i=0; i<FSchema.Relations.Count; i++)
					{
						Table t1 = FSchema.Relations[i].Child;
						Table t2 = FSchema.Relations[i].Parent;
						Table tbl = null;
						// A relation counts in either direction: a child of a current-column table
						// or a parent of one is placed, as long as it is not in an earlier column
						// or already in this one. When both tests hold, the second one decides.
						if (tList.IndexOf(t2) > -1 
							&& allList.IndexOf(t1) == -1 
							&& tmpList.IndexOf(t1) == -1)
						{
							tbl = t1;
						}
						if (tList.IndexOf(t1) > -1 
							&& allList.IndexOf(t2) == -1 
							&& tmpList.IndexOf(t2) == -1)
						{
							tbl = t2;
						}
						if (tbl != null)
						{
							tmpList.Add(tbl);
							tbl.DesignInfo.Left = x;
							tbl.DesignInfo.Top = iy;
							iy += boxHeight;
							more = true;
							break;
						}
					}
				}
				// The tables just placed become the current column, and allList records them so
				// they are never placed twice.
				tList.Clear();
				for(int i=0; i<tmpList.Count; i++)
				{
					tList.Add(tmpList[i]);
					allList.Add(tmpList[i]);
				}
			} while (tmpList.Count > 0);
		}
		
		/// <summary>
		/// Copies the extended properties written by the import routines onto a field. A column
		/// marked ReadOnly or RowIdentity becomes read-only and is never written on update, and
		/// RowIdentity also makes it auto-incrementing on client and server.
		/// </summary>
		public static void AssignFieldProperties(DbTableField f, DataColumn dataColumn)
		{
			f.Name = dataColumn.ColumnName;
			f.DbFieldName = dataColumn.ColumnName;
			f.Type = dataColumn.DataType;
			// These casts unbox, so they rely on the import routines having stored an int, byte or
			// bool exactly as read here.
			if (dataColumn.ExtendedProperties.ContainsKey("NativeDbType"))
				f.NativeDbType = (int)dataColumn.ExtendedProperties["NativeDbType"];
			// The primary-key flag comes from membership in the DataTable's PrimaryKey array,
			// which the import routines build column by column.
			int idx = Array.IndexOf(dataColumn.Table.PrimaryKey, dataColumn);
			f.PrimaryKey = (idx > -1);
			if (dataColumn.ExtendedProperties.ContainsKey("ReadOnly") || dataColumn.ExtendedProperties.ContainsKey("RowIdentity"))
			{
				f.DataSourceReadOnly = true;
				f.UpdateSet = FieldUpdateSetModeEnum.Never;
			}
			if (dataColumn.ExtendedProperties.ContainsKey("RowIdentity"))
			{
				f.AutoIncrement = AutoIncrementEnum.ClientAndServer;
			}
			if (dataColumn.ExtendedProperties.ContainsKey("Precision"))
				f.Precision = (byte)dataColumn.ExtendedProperties["Precision"];
			if (dataColumn.ExtendedProperties.ContainsKey("Scale"))
				f.Scale = (byte)dataColumn.ExtendedProperties["Scale"];
			if (dataColumn.ExtendedProperties.ContainsKey("MaxLength"))
				f.MaxLength = (int)dataColumn.ExtendedProperties["MaxLength"];
			if (dataColumn.ExtendedProperties.ContainsKey("Nullable"))
				f.AllowDbNull = (bool)dataColumn.ExtendedProperties["Nullable"];
		}
		
		/// <summary>
		/// Returns the single value that AssignFieldProperties would assign for memberName, or null
		/// when the column has no such fact or the member name is not handled.
		/// </summary>
		public static object GetColumnProperty(DataColumn dataColumn, string memberName)
		{
			if (memberName == "DbFieldName")
				return dataColumn.ColumnName;
			else if(memberName == "Type")
				return dataColumn.DataType;
			else if(memberName == "NativeDbType")
			{
				if (dataColumn.ExtendedProperties.ContainsKey("NativeDbType"))
					return dataColumn.ExtendedProperties["NativeDbType"];
			}
			else if(memberName == "PrimaryKey")
			{
				int idx = Array.IndexOf(dataColumn.Table.PrimaryKey, dataColumn);
				return (idx > -1);
			}
			else if(memberName == "DataSourceReadOnly")
			{
				// Only true is ever returned for this member; a column that is not read-only
				// yields null instead of false.
				if (dataColumn.ExtendedProperties.ContainsKey("ReadOnly") || dataColumn.ExtendedProperties.ContainsKey("RowIdentity"))
					return true;
			}
			else if(memberName == "AutoIncrement")
			{
				if (dataColumn.ExtendedProperties.ContainsKey("RowIdentity"))
					return (AutoIncrementEnum.ClientAndServer);
			}
			else if(memberName == "Precision")
			{
				if (dataColumn.ExtendedProperties.ContainsKey("Precision"))
					return dataColumn.ExtendedProperties["Precision"];
			}
			else if(memberName == "Scale")
			{
				if (dataColumn.ExtendedProperties.ContainsKey("Scale"))
					return dataColumn.ExtendedProperties["Scale"];
			}
			else if(memberName == "MaxLength")
			{
				if (dataColumn.ExtendedProperties.ContainsKey("MaxLength"))
					return dataColumn.ExtendedProperties["MaxLength"];
			}
			else if(memberName == "AllowDbNull")
			{
				if (dataColumn.ExtendedProperties.ContainsKey("Nullable"))
					return dataColumn.ExtendedProperties["Nullable"];
			}
			else if(memberName == "Unique")
			{
				return dataColumn.Unique;
			}
			return null;
		}
		/// <summary>
		/// Copies one row of a provider schema table (from GetSchemaTable) onto a field. Every
		/// optional column is checked for presence and DBNull first, so providers that omit a
		/// column leave that property as it was.
		/// </summary>
		public static void AssignFieldProperties(DbTableField f, DataRow row)
		{
			f.Name = (string)row["ColumnName"];
			f.DbFieldName = f.Name;
			f.Type = (System.Type)row["DataType"];
			if (row.Table.Columns.IndexOf("ProviderType") > -1)
			{
				if (!System.DBNull.Value.Equals(row["ProviderType"]))
					f.NativeDbType = Convert.ToInt32(row["ProviderType"]);
			}
            // Reset first because RetrieveSqlFields reuses existing fields, so a field that has
            // lost its key flag must not keep it.
            f.PrimaryKey = false;
			// Either IsKey or IsKeyColumn set to true marks the field as a key.
			if (row.Table.Columns.IndexOf("IsKey") > -1)
			{
				if (!System.DBNull.Value.Equals(row["IsKey"]))
					if ((bool)row["IsKey"])
                        f.PrimaryKey = true;
			}
			if (row.Table.Columns.IndexOf("IsKeyColumn") > -1)
			{
				if (!System.DBNull.Value.Equals(row["IsKeyColumn"]))
					if ((bool)row["IsKeyColumn"])
						f.PrimaryKey = true;	
			}
			if (row.Table.Columns.IndexOf("IsAutoIncrement") > -1)
			{
				if (!System.DBNull.Value.Equals(row["IsAutoIncrement"]))
					if ((bool)row["IsAutoIncrement"])
						f.AutoIncrement = AutoIncrementEnum.ClientAndServer;	
			}
			// Read-only comes from IsReadOnly, or follows from auto-increment set by
			// IsAutoIncrement or IsRowVersion; in both cases the field is also never written on
			// update.
			bool ro = false;
			if (row.Table.Columns.IndexOf("IsReadOnly") > -1)
			{
				if (!System.DBNull.Value.Equals(row["IsReadOnly"]))
					ro = (bool)row["IsReadOnly"];	
			}
			if (row.Table.Columns.IndexOf("IsRowVersion") > -1)
			{
				if (!System.DBNull.Value.Equals(row["IsRowVersion"]))
					if ((bool)row["IsRowVersion"])
						f.AutoIncrement = AutoIncrementEnum.ClientAndServer;	
			}
			if (ro || f.AutoIncrement == AutoIncrementEnum.ClientAndServer)
			{
				f.DataSourceReadOnly = true;
				f.UpdateSet = FieldUpdateSetModeEnum.Never;
			}
			if (row.Table.Columns.IndexOf("NumericPrecision") > -1)
			{
				object v = row["NumericPrecision"];
                if (!System.DBNull.Value.Equals(v))
				{
					byte val = Convert.ToByte(v);
					// A reported precision of 255 is stored as 0, and any other value is kept: 18
					// stays 18. Scale below gets the same treatment.
					f.Precision = val == 255 ? (byte)0 : val;
				}
			}
			if (row.Table.Columns.IndexOf("NumericScale") > -1)
			{
				object v = row["NumericScale"];
                if (!System.DBNull.Value.Equals(v))
				{
					byte val = Convert.ToByte(v);
					f.Scale = val == 255 ? (byte)0 : val;
				}
			}
			if (row.Table.Columns.IndexOf("AllowDbNull") > -1)
			{
				if (!System.DBNull.Value.Equals(row["AllowDbNull"]))
					f.AllowDbNull = (bool)row["AllowDbNull"];
			}
			if (row.Table.Columns.IndexOf("ColumnSize") > -1)
			{
				if (!System.DBNull.Value.Equals(row["ColumnSize"]))
					f.MaxLength = Convert.ToInt32(row["ColumnSize"]);
			}
			if (row.Table.Columns.IndexOf("IsUnique") > -1)
			{
				if (!System.DBNull.Value.Equals(row["IsUnique"]))
					f.Unique = (bool)row["IsUnique"];
			}
		}
		/// <summary>
		/// Returns the value AssignFieldProperties(DbTableField, DataRow) would derive for
		/// memberName, or null when the schema table lacks that information.
		/// </summary>
		internal static object GetRowProperty(DataRow row, string memberName)
		{
			if (memberName == "ColumnName")
				return (string)row["ColumnName"];
			else if(memberName == "Type")
				return (System.Type)row["DataType"];
			else if(memberName == "NativeDbType")
			{
				if (row.Table.Columns.IndexOf("ProviderType") > -1)
				{
					if (!System.DBNull.Value.Equals(row["ProviderType"]))
						return Convert.ToInt32(row["ProviderType"]);
				}
			}
			else if(memberName == "PrimaryKey")
			{
				// IsKey, when present and not null, decides on its own, even when false;
				// IsKeyColumn is read only when IsKey is missing or null.
				if (row.Table.Columns.IndexOf("IsKey") > -1)
				{
					if (!System.DBNull.Value.Equals(row["IsKey"]))
						return (bool)row["IsKey"];	
				}
				if (row.Table.Columns.IndexOf("IsKeyColumn") > -1)
				{
					if (!System.DBNull.Value.Equals(row["IsKeyColumn"]))
						return (bool)row["IsKeyColumn"];
				}
			}
			else if(memberName == "AutoIncrement")
			{
				if (row.Table.Columns.IndexOf("IsAutoIncrement") > -1)
				{
					if (!System.DBNull.Value.Equals(row["IsAutoIncrement"]))
					{
						if ((bool)row["IsAutoIncrement"])
							return AutoIncrementEnum.ClientAndServer;	
						else
							return AutoIncrementEnum.None;
					}
				}
			}
			else if(memberName == "AutoIncrement" || memberName == "DataSourceReadOnly")
			{
				// For DataSourceReadOnly, a non-null IsReadOnly value decides; otherwise a true
				// IsRowVersion returns true, and every other case falls through to null.
				bool ro;
				AutoIncrementEnum ai = AutoIncrementEnum.None;
				if (row.Table.Columns.IndexOf("IsReadOnly") > -1)
				{
					if (!System.DBNull.Value.Equals(row["IsReadOnly"]))
					{
						ro = (bool)row["IsReadOnly"];	
						if (memberName == "DataSourceReadOnly")
							return ro;
					}
				}
				if (row.Table.Columns.IndexOf("IsRowVersion") > -1)
				{
					if (!System.DBNull.Value.Equals(row["IsRowVersion"]))
					{
						if ((bool)row["IsRowVersion"])
							ai = AutoIncrementEnum.ClientAndServer;	
						if (memberName == "AutoIncrement")
							return ai;
						else
							if (ai == AutoIncrementEnum.ClientAndServer)
								return true;
					}
				}
			}
			else if(memberName == "NumericPrecision")
			{
				if (row.Table.Columns.IndexOf("NumericPrecision") > -1)
				{
					// When the column exists but holds DBNull, 0 is returned rather than null.
					byte prec = 0;
					object v = row["NumericPrecision"];
					if (!System.DBNull.Value.Equals(v))
					{
						prec = Convert.ToByte(v);
						return prec == 255 ? (byte)0 : prec;
					}
					return prec;
				}
			}
			else if(memberName == "NumericScale")
			{
				if (row.Table.Columns.IndexOf("NumericScale") > -1)
				{
					byte scale = 0;
					object v = row["NumericScale"];
					if (!System.DBNull.Value.Equals(v))
					{
						scale = Convert.ToByte(v);
						return scale == 255 ? (byte)0 : scale;
					}
					return scale;
				}
			}
			else if(memberName == "AllowDbNull")
			{
				if (row.Table.Columns.IndexOf("AllowDbNull") > -1)
				{
					if (!System.DBNull.Value.Equals(row["AllowDbNull"]))
						return (bool)row["AllowDbNull"];
				}
			}
			else if(memberName == "MaxLength")
			{
				if (row.Table.Columns.IndexOf("ColumnSize") > -1)
				{
					if (!System.DBNull.Value.Equals(row["ColumnSize"]))
						return Convert.ToInt32(row["ColumnSize"]);
				}
			}
			else if(memberName == "Unique")
			{
				if (row.Table.Columns.IndexOf("IsUnique") > -1)
				{
					if (!System.DBNull.Value.Equals(row["IsUnique"]))
						return (bool)row["IsUnique"];
				}
			}
			return null;
		}
		/// <summary>
		/// Adds a field to t for each column of the DataSet table named tblName (case-insensitive)
		/// that t does not already have under the same database name. Existing fields are left
		/// unchanged, and nothing happens when no such DataTable was loaded.
		/// </summary>
		public void ImportTableStructure(DbTable t, string tblName)
		{
			for(int i=0; i<FDataSet.Tables.Count; i++)
			{
				if (string.Compare(FDataSet.Tables[i].TableName, tblName, true) == 0)
				{
					for(int j=0; j<FDataSet.Tables[i].Columns.Count; j++)
					{
						DataColumn column = FDataSet.Tables[i].Columns[j];
						bool alreadyExists = false;
						for(int k=0; k<t.Fields.Count; k++)
						{
							DbTableField fld = (DbTableField)t.Fields[k];
							if (string.Compare(fld.DbFieldName, column.ColumnName, true) == 0)
							{
								alreadyExists = true;
								break;
							}
						}
						if (!alreadyExists)
						{
							DbTableField fld = new DbTableField(t);
							AssignFieldProperties(fld, column);
							// The new field's name is made unique among t's fields, with the name
							// plus "_" as the base for alternatives, while its database name stays
							// the column name.
							fld.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(t.Fields, fld.Name + "_", fld.Name, fld);
						}
					}
					break;
				}
			}
		}
		/// <summary>
		/// Rebuilds t's fields from its own select command text and command type.
		/// </summary>
		public static void RetrieveSqlFields(DbTable t)
		{
			RetrieveSqlFields(t, null, CommandTypeEnum.Text);
		}
		/// <summary>
		/// Runs the command with schema-only behaviour and returns the provider's schema table, or
		/// null when there is no table, connection, connection string or command text. When sql is
		/// null the table's own select text and command type are used. The connection is opened
		/// here and closed in the finally block even when the command fails.
		/// </summary>
		internal static DataTable ReadSchemaTable(DbTable t, string sql, CommandTypeEnum commandType)
		{
			if (sql == null)
				commandType = t.SelectCommandType;
			DataTable rslt = null;
			if (t == null || t.Connection == null || t.Connection.ConnectionString == "")
				return null;
			if (t.SelectCommandText == "" && sql == null)
				return null;
			IDataReader reader = null;
			t.Connection.Open();
			try
			{
				IDbCommand cmd = t.Connection.CreateCommand(commandType, sql == null ? t.SelectCommandText : sql, false);
				// Stored procedures need their parameters attached before they will run, so they
				// are read from the provider's metadata first. Any error while doing so is
				// swallowed, and the command then runs with whatever parameters were already
				// added.
				if (commandType == CommandTypeEnum.StoredProcedure)
				{
					try
					{
						ArrayList parameters = new ArrayList();
						ArrayList ordinals = new ArrayList();
						switch(t.Connection.ConnectionType)
						{
							case ConnectionTypeEnum.OleDb:
							{
								OleDbConnection cnn = t.Connection.DbConnection as OleDbConnection;
								if (cnn != null)
								{
									// Restricts the parameter rowset to the current database
									// catalog, and falls back to all catalogs when that returns no
									// rows.
									object[] pRestrictions = new object[1]{cnn.Database};
									DataTable schemaTable = cnn.GetOleDbSchemaTable(OleDbSchemaGuid.Procedure_Parameters, pRestrictions);
									if (schemaTable.Rows.Count == 0)
										schemaTable = cnn.GetOleDbSchemaTable(OleDbSchemaGuid.Procedure_Parameters, new object[0]);
									foreach (DataRow row in schemaTable.Rows)
									{
										string procName = row["PROCEDURE_NAME"].ToString();
										if (procName == cmd.CommandText)
										{
											object v = row["PARAMETER_TYPE"];
											if (v != null && !Convert.IsDBNull(v))
											{
												int parType =  Convert.ToInt32(v);
												// Only rows whose PARAMETER_TYPE is 1 or 2 become
												// parameters; rows of other types are ignored.
												if (parType == 1 || parType == 2)
												{
													OleDbParameter param = new OleDbParameter();
													object v1 = row["PARAMETER_NAME"];
													if (v1 != null && !Convert.IsDBNull(v1))
														param.ParameterName = v1.ToString();
													v1 = row["DATA_TYPE"];
													if (v1 != null && !Convert.IsDBNull(v1))
													{
														UInt64 dataType = Convert.ToUInt64(v1);
														param.OleDbType = (OleDbType)Enum.ToObject(typeof(OleDbType), dataType);
													}
													v1 = row["CHARACTER_MAXIMUM_LENGTH"];
													if (v1 != null && !Convert.IsDBNull(v1))
														param.Size = Convert.ToInt32(v1);
													v1 = row["ORDINAL_POSITION"];
													// A single parameter without a position turns
													// ordering off, so all parameters are then added in
													// discovery order.
													if (v1 == null || Convert.IsDBNull(v1))
														ordinals = null;
													else
													{
														int pos = Convert.ToInt32(v1);
														ordinals.Add(pos);
													}
													parameters.Add(param);
												}
											}
										}
									}
									schemaTable.Dispose();
								}
								break;
							}
							case ConnectionTypeEnum.SqlServer:
							case ConnectionTypeEnum.Oracle:
							case ConnectionTypeEnum.MSOracle:
							{
								IDbConnection cnn = t.Connection.DbConnection;
								if (cnn != null)
								{
									IDbCommand pCmd = cnn.CreateCommand();
									string sel = "";
									if (t.Connection.ConnectionType == ConnectionTypeEnum.SqlServer)
									{
										// Reads parameters only from the current user's schema,
										// matching the upper-cased procedure name; the name is
										// passed as a parameter rather than pasted into the SQL.
										sel = "SELECT PARAMETER_MODE,PARAMETER_NAME,DATA_TYPE,CHARACTER_MAXIMUM_LENGTH,ORDINAL_POSITION FROM INFORMATION_SCHEMA.PARAMETERS WHERE SPECIFIC_SCHEMA=USER_NAME() AND UPPER(SPECIFIC_NAME)=@ProcName";
										IDbDataParameter nameParam = t.Connection.CreateParameter();
										nameParam.ParameterName = "@ProcName";
										nameParam.Value = cmd.CommandText.ToUpper();
										pCmd.Parameters.Add(nameParam);
									}
									else
									{
										sel = "SELECT IN_OUT,ARGUMENT_NAME,DATA_TYPE,DATA_LENGTH,POSITION FROM USER_ARGUMENTS WHERE ";
										// Oracle names can be "PACKAGE.PROCEDURE": with a dot, the
										// first part filters PACKAGE_NAME and the second
										// OBJECT_NAME; without one, the whole name filters
										// OBJECT_NAME.
										string[] parts = cmd.CommandText.Split('.');
										IDbDataParameter nameParam = t.Connection.CreateParameter();
										nameParam.ParameterName = "p1";
										nameParam.Value = parts[0].ToUpper();
										pCmd.Parameters.Add(nameParam);
										if (parts.Length > 1)
										{
											sel += " UPPER(PACKAGE_NAME) = :p1 AND UPPER(OBJECT_NAME) = :p2";
											IDbDataParameter objectParam = t.Connection.CreateParameter();
											objectParam.ParameterName = "p2";
											objectParam.Value = parts[1].ToUpper();
											pCmd.Parameters.Add(objectParam);
										}
										else
											sel += " UPPER(OBJECT_NAME) = :p1";
									}
									pCmd.CommandText = sel;
									IDataReader reader2 = pCmd.ExecuteReader();
									while (reader2.Read())
									{
										object v = reader2.GetValue(0);
										if (!DefaultValues.IsEmptyValue(v))
										{
											// The mode text decides direction: anything containing
											// "OUT" (OUT or IN OUT) is output, and text starting
											// with "IN" is input; other modes are skipped.
											bool isOut = v.ToString().ToUpper().IndexOf("OUT") >= 0;
											if (isOut || v.ToString().ToUpper().StartsWith("IN"))
											{
												// For SQL Server only pure input parameters are
												// attached; output and in-out parameters are added
												// only on the Oracle paths.
												if (!isOut || t.Connection.ConnectionType != ConnectionTypeEnum.SqlServer)
												{
													IDbDataParameter param = t.Connection.CreateParameter();
													if (isOut)
														param.Direction = ParameterDirection.Output;
													v = reader2.GetValue(1);
													if (!DefaultValues.IsEmptyValue(v))
														param.ParameterName = v.ToString();
													v = reader2.GetValue(2);
													if (!DefaultValues.IsEmptyValue(v))
													{
														try
														{
															// The database's type name is turned into a native
															// type id, where -1 means none was found; a failed
															// lookup leaves the parameter's type unset instead
															// of aborting discovery.
															int nativeTypeId = t.Connection.GetNativeDbTypeFromInternalType(v.ToString());
															if (nativeTypeId != -1)
																t.Connection.SetNativeDbType(param, nativeTypeId, typeof(object));
														}
														catch
														{}
													}
													v = reader2.GetValue(3);
													if (!DefaultValues.IsEmptyValue(v))
														param.Size = Convert.ToInt32(v);
													// A null value is replaced by DBNull so every
													// attached parameter carries a value when the
													// schema-only execute runs.
													if (param.Value == null)
														param.Value = Convert.DBNull;
													v = reader2.GetValue(4);
													if (DefaultValues.IsEmptyValue(v))
														ordinals = null;
													else
													{
														int pos = Convert.ToInt32(v);
														ordinals.Add(pos);
													}
													parameters.Add(param);
												}
											}
										}
									}
									reader2.Close();
									pCmd.Dispose();
								}
								break;
							}
						}
						if (ordinals == null)
						{
							foreach (object o in parameters)
								cmd.Parameters.Add(o);
						}
						else
						{
							// Adds parameters in ascending position by repeatedly taking the
							// smallest remaining ordinal. Example: ordinals 3, 1, 2 add the second
							// parameter found, then the third, then the first.
							while(ordinals.Count > 0)
							{
								int j, idx = -1, minPos = -1;
								for(j=0; j<ordinals.Count; j++)
								{
									int p = (int)ordinals[j];
									if (p < minPos || minPos == -1)
									{
                                        minPos = p;
										idx = j;
									}
								}
								if (idx >= 0 && idx < parameters.Count)
								{
									cmd.Parameters.Add(parameters[idx]);
									parameters.RemoveAt(idx);
									ordinals.RemoveAt(idx);
								}
								else
									break;
							}
						}
					}
					catch {}
				}
				// Schema-only execution returns column metadata without reading rows;
				// GetSchemaTable gives one row per result column.
				reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly);
				if (reader != null)
				{
					rslt = reader.GetSchemaTable();
					reader.Close();
				}
				cmd.Dispose();
			}
			finally
			{
				t.Connection.Close();
			}
			return rslt;
		}
		/// <summary>
		/// Makes t's fields match the columns of the query exactly: existing fields are found by
		/// name and updated, new ones are created, and any field not produced by the query is
		/// removed afterwards. Nothing changes when the schema table cannot be read.
		/// </summary>
		public static void RetrieveSqlFields(DbTable t, string sql, CommandTypeEnum commandType)
		{
			if (t == null || t.Connection == null || t.Connection.ConnectionString == "")
				return;
			DataTable rslt = ReadSchemaTable(t, sql, commandType);
			if (rslt != null)
			{
				ArrayList fields = new ArrayList();
				int j = 0;
				for(j=0; j<rslt.Rows.Count; j++)
				{
					string fName = (string)rslt.Rows[j]["ColumnName"];
					C1.Data.SchemaObjects.DbTableField fld;
					// Matching is by the field's current name against the result column name, so a
					// field renamed earlier is treated as new.
					if (t.Fields.IndexOf(fName) == -1)
					{
						fld = new C1.Data.SchemaObjects.DbTableField(t);
					}
					else
						fld = (C1.Data.SchemaObjects.DbTableField)t.Fields[fName];
					AssignFieldProperties(fld, rslt.Rows[j]);
					fld.Name = C1.Data.SchemaObjects.Schema.GetUniqueName(t.Fields, fld.Name + "_", fld.Name, fld);
					fields.Add(fld);
				}
				j = 0;
				// Index j advances only when the field is kept, because RemoveAt shifts the
				// following fields down by one.
				while(j < t.Fields.Count)
				{
					if (fields.IndexOf(t.Fields[j]) == -1)
						t.Fields.RemoveAt(j);
					else
						j++;
				}
			}
		}
		/// <summary>
		/// Refreshes t's fields, first clearing them all when recreateAll is set. Bound tables read
		/// the database table, through a SELECT * for custom connections or through a new
		/// SchemaImporter for the others; any other data mode uses the table's select command.
		/// </summary>
		public static void RetrieveFields(DbTable t, bool recreateAll)
		{
			if (t.Connection == null)
				return;
			if (recreateAll)
				t.Fields.Clear();
			if (t.DataMode == DataModeEnum.Bound)
			{
				if (t.Connection.ConnectionType == ConnectionTypeEnum.Custom)
				{
					// Quotes the table name with the connection's own name quotation marks before
					// building the SELECT * text.
					RetrieveSqlFields(t, "SELECT * FROM " + t.Connection.SqlInfo.LeftNameQuotationMark + t.DbTableName + t.Connection.SqlInfo.RightNameQuotationMark, CommandTypeEnum.Text);
				}
				else
				{
					ArrayList includeTables = new ArrayList();
					includeTables.Add(t.DbTableName);
					// A throwaway importer with every include flag on loads just this one table,
					// and its columns are merged in; fields that already exist are kept.
					SchemaImporter importer = new SchemaImporter(t.Schema, t.Connection.ConnectionType);
					importer.IncludeTables = true;
					importer.IncludeViews = true;
					importer.IncludeAliases = true;
					importer.Open(t.Connection.ConnectionString, false, includeTables);
					importer.ImportTableStructure(t, t.DbTableName);
				}
			}
			else
				RetrieveSqlFields(t);
		}
		/// <summary>
		/// Removes trailing NUL characters that some providers leave on names and reports whether
		/// any were removed: "Orders\0" becomes "Orders" and returns true.
		/// </summary>
		static bool FixNameFromServer(ref string tbName)
		{
			if (tbName.Length > 0 && tbName[tbName.Length - 1] == '\0')
			{
				tbName = tbName.TrimEnd('\0');
				return true;
			}
			return false;
		}
		/// <summary>
		/// Case-insensitive membership test over the caller's table filter, comparing each entry's
		/// ToString.
		/// </summary>
		static bool FindTableName(ArrayList tblNames, string tbName)
		{
			for(int i=0;i<tblNames.Count;i++)
			{
				if (String.Compare(tblNames[i].ToString(), tbName, true) == 0)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Fills FDataSet from OLE DB schema rowsets: first the table list, then each table's
		/// columns, then primary keys, then foreign keys as relation candidates. It returns early
		/// when the connection is not OLE DB or the tables rowset lacks TABLE_NAME or TABLE_TYPE.
		/// </summary>
		void ImportOleDbTables(C1.Data.SchemaObjects.Connection cnn, bool tableNamesOnly, ArrayList onlyTheseTables)
		{
			OleDbConnection connection = cnn.DbConnection as OleDbConnection;
			if (connection == null)
				return;
			DataTable dataTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[0]);
			int columnIndex_Name = dataTable.Columns.IndexOf("TABLE_NAME");
			if (columnIndex_Name < 0)
				return;
			int columnIndex_Type = dataTable.Columns.IndexOf("TABLE_TYPE");
			if (columnIndex_Type < 0)
				return;
			bool hasCatalog = true;
			bool hasSchema = true;
			bool schemaFound = false;
			bool catalogFound = false;
			int columnIndex_Schema = dataTable.Columns.IndexOf("TABLE_SCHEMA");
			if (columnIndex_Schema < 0)
				hasSchema = false;
			int columnIndex_Catalog = dataTable.Columns.IndexOf("TABLE_CATALOG");
			if (columnIndex_Catalog < 0)
				hasCatalog = false;
			// Scans every schema name: useDefaultSchemaOnly stays true only when all non-empty
			// names are the same, and isDefaultSchemaInList becomes true when one of them equals
			// UserId.
			bool useDefaultSchemaOnly = true;
			bool isDefaultSchemaInList = false;
			string defaultSchemaInList = "";
			if (hasSchema)
			{
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					object v = dataTable.Rows[i][columnIndex_Schema];
					if (v != null && !Convert.IsDBNull(v))
					{
						string schemaName = v.ToString();
						if (schemaName != "")
						{
							if (defaultSchemaInList == "")
								defaultSchemaInList = schemaName;
							else
							{
								if (schemaName != defaultSchemaInList)
									useDefaultSchemaOnly = false;
							}
							if (schemaName == UserId)
								isDefaultSchemaInList = true;
						}
					}
				}
			}
			// With a single schema there is nothing to filter, so the schema filter is turned off.
			if (useDefaultSchemaOnly)
				isDefaultSchemaInList = false;
			for (int i = 0; i < dataTable.Rows.Count; i++)
			{
				string aliasName = dataTable.Rows[i][columnIndex_Name].ToString();
				FixNameFromServer(ref aliasName);
				string aliasType = dataTable.Rows[i][columnIndex_Type].ToString();
				string schemaName = "";
				if (hasSchema)
				{
					object schemaObj = dataTable.Rows[i][columnIndex_Schema];
					schemaFound = schemaObj != null && !Convert.IsDBNull(schemaObj);
					if (schemaFound)
						schemaName = schemaObj.ToString();
					if (schemaName == "")
						schemaFound = false;
				}
				string catalogName = "";
				if (hasCatalog)
				{
					object catalogObj = dataTable.Rows[i][columnIndex_Catalog];
					catalogFound = catalogObj != null && !Convert.IsDBNull(catalogObj);
					if (catalogFound)
						catalogName = catalogObj.ToString();
					if (catalogName == "")
						catalogFound = false;
				}
				// When several schemas exist and one equals UserId, only objects in that schema or
				// with no schema are kept. Example: schemas dbo and sales with UserId "sales" keep
				// only the sales objects; with UserId "x" every object is kept.
				if (!isDefaultSchemaInList || UserId == null || UserId == "" || schemaName == "" || schemaName == UserId)
				{
					if (ValidObjectType(aliasType))
					{
						// When tableNamesOnly is set, every valid object is added even if a filter
						// list was given.
						if (tableNamesOnly || onlyTheseTables == null || FindTableName(onlyTheseTables, aliasName))
						{
							// An object whose name is already in the DataSet, for example the same
							// name in a second schema, is skipped, so only the first one seen is
							// loaded.
							if (!FDataSet.Tables.Contains(aliasName))
							{
								DataTable dataTable2 = FDataSet.Tables.Add(aliasName);
								if (!tableNamesOnly)
								{
									// Restrictions follow the rowset's catalog, schema and table
									// order; unknown catalog or schema entries stay null so they
									// do not narrow the search.
									object[] pRestrictions = new object[3];
									pRestrictions[2] = aliasName;
									if (catalogFound)
										pRestrictions[0] = catalogName;
									if (schemaFound)
										pRestrictions[1] = schemaName;
									DataTable schemaTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, pRestrictions);
									for(int j=0; j<schemaTable.Rows.Count; j++)
									{
										// The column name is read by ordinal, the fourth column of
										// the rowset, and not by name.
										string columnName = schemaTable.Rows[j][3].ToString();
										FixNameFromServer(ref columnName);
										DataColumn c = dataTable2.Columns.Add(columnName);
										OleDbType columnTypeInteger = (OleDbType)0;
										int i4 = schemaTable.Columns.IndexOf("DATA_TYPE");
										if (i4 > -1)
										{
											columnTypeInteger = (OleDbType)Convert.ToInt32(schemaTable.Rows[j][i4]);
											Type dataType = FieldTypes.OleDbTypeToStdType(columnTypeInteger);
											// OLE DB types with no standard counterpart come back
											// as object and are stored as string.
											if (dataType == typeof(object))
												dataType = typeof(string);
											c.DataType = dataType;
											c.ExtendedProperties["NativeDbType"] = (int)columnTypeInteger;
										}
										int i5 = schemaTable.Columns.IndexOf("COLUMN_FLAGS");
										if (i5 > -1)
										{
											long colFlags = Convert.ToInt32(schemaTable.Rows[j][i5]);
											// A column with neither the write nor the
											// write-unknown flag is marked read-only; a row-id or
											// row-version flag marks it as a row identity, which
											// AssignFieldProperties turns into read-only
											// auto-increment.
											if ((colFlags & (long)(DBCOLUMNFLAGSENUM.DBCOLUMNFLAGS_WRITE
												| DBCOLUMNFLAGSENUM.DBCOLUMNFLAGS_WRITEUNKNOWN
                                                )) == 0)
											{
												c.ExtendedProperties["ReadOnly"] = true;
											}
											
											if ((colFlags & (long)DBCOLUMNFLAGSENUM.DBCOLUMNFLAGS_ISROWID) != 0
											 || (colFlags & (long)DBCOLUMNFLAGSENUM.DBCOLUMNFLAGS_ISROWVER) != 0)
											{
												c.ExtendedProperties["RowIdentity"] = true;
											}
												
										}
										// Precision and scale are recorded only for the decimal,
										// numeric, timestamp and variable-numeric types; other
										// types leave them unset.
										switch(columnTypeInteger)
										{
											case OleDbType.Decimal:
											case OleDbType.Numeric:
											case OleDbType.DBTimeStamp:
											case OleDbType.VarNumeric:
											{
												int i6 = schemaTable.Columns.IndexOf("NUMERIC_PRECISION");
												if (i6 > -1)
												{
													object precisionObj = schemaTable.Rows[j][i6];
													if (precisionObj != null && !precisionObj.Equals(System.DBNull.Value))
														c.ExtendedProperties["Precision"] = Convert.ChangeType(precisionObj, typeof(byte));
												}
												int i7 = schemaTable.Columns.IndexOf("NUMERIC_SCALE");
												if (i7 > -1)
												{
													object scaleObj = schemaTable.Rows[j][i7];
													if (scaleObj != null && !scaleObj.Equals(System.DBNull.Value))
														c.ExtendedProperties["Scale"] = Convert.ChangeType(scaleObj, typeof(byte));
												}
											}
											break;
										}
										int i8 = schemaTable.Columns.IndexOf("CHARACTER_MAXIMUM_LENGTH");
										if (i8 > -1)
										{
											object maxLengthObj = schemaTable.Rows[j][i8];
											if (maxLengthObj != null && !maxLengthObj.Equals(System.DBNull.Value))
											{
												try
												{
													c.ExtendedProperties["MaxLength"] = Convert.ChangeType(maxLengthObj, typeof(int));
												}
												catch
												{
													// A length that cannot be converted to int, such as
													// one above int.MaxValue, is stored as int.MaxValue.
													c.ExtendedProperties["MaxLength"] = int.MaxValue;
												}
											}
										}
										int i9 = schemaTable.Columns.IndexOf("IS_NULLABLE");
										if (i9 > -1)
										{
											object isNullableObj = schemaTable.Rows[j][i9];
											if (isNullableObj != null && !isNullableObj.Equals(System.DBNull.Value))
											{
												c.ExtendedProperties["Nullable"] = Convert.ChangeType(isNullableObj, typeof(bool));
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// The names-only mode stops before keys and relations are read.
			if (tableNamesOnly)
				return;
			// Cleared first so that, if fetching the key rowset throws, the old table list has no
			// rows left and the key loop does nothing.
			dataTable.Clear();
			try
			{
				dataTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object[0]);
			}
			catch
			{}
			int colIdx1 = dataTable.Columns.IndexOf("TABLE_NAME");
			int colIdx2 = dataTable.Columns.IndexOf("COLUMN_NAME");
			if (colIdx1 > -1 && colIdx2 > -1)
			{
				for(int k=0; k<dataTable.Rows.Count; k++)
				{
					string t1 = dataTable.Rows[k][colIdx1].ToString();
					FixNameFromServer(ref t1);
					if (FDataSet.Tables.IndexOf(t1) > -1)
					{
						string f2 = dataTable.Rows[k][colIdx2].ToString();
						FixNameFromServer(ref f2);
						DataColumn column = FDataSet.Tables[t1].Columns[f2];
						if (column != null)
						{
							// Each key row appends one column to the existing key array: a key of
							// [A] plus column B becomes [A, B], so multi-column keys are built in
							// row order.
							int pkLen = FDataSet.Tables[t1].PrimaryKey.GetLength(0);
							DataColumn[] pkCols = new DataColumn[pkLen + 1];
							Array.Copy(FDataSet.Tables[t1].PrimaryKey, 0, pkCols, 0, pkLen);
							pkCols[pkLen] = column;
							FDataSet.Tables[t1].PrimaryKey = pkCols;
						}
					}
				}
			}

			// Foreign keys are gathered only for a full, unfiltered import.
			if (onlyTheseTables != null)
				return;
			dataTable.Clear();
			try
			{
				dataTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, new object[0]);
			}
			catch
			{}
			int pt = dataTable.Columns.IndexOf("PK_TABLE_NAME");
			int pc = dataTable.Columns.IndexOf("PK_COLUMN_NAME");
			int ct = dataTable.Columns.IndexOf("FK_TABLE_NAME");
			int cc = dataTable.Columns.IndexOf("FK_COLUMN_NAME");
			int fkn = dataTable.Columns.IndexOf("FK_NAME");
			if (pt < 0 || pc < 0 || ct < 0 || cc < 0)
				return;
			for(int j=0; j<dataTable.Rows.Count; j++)
			{
				string t1 = dataTable.Rows[j][pt].ToString();
				FixNameFromServer(ref t1);
				string t2 = dataTable.Rows[j][ct].ToString();
				FixNameFromServer(ref t2);
				string f1 = dataTable.Rows[j][pc].ToString();
				FixNameFromServer(ref f1);
				string f2 = dataTable.Rows[j][cc].ToString();
				FixNameFromServer(ref f2);
				if (FDataSet.Tables.IndexOf(t2) > -1 
				  &&FDataSet.Tables.IndexOf(t1) > -1)
				{
					DataColumn pcol = FDataSet.Tables[t2].Columns[f2];
					DataColumn ccol = FDataSet.Tables[t1].Columns[f1];
					if (pcol != null && ccol != null)
					{
						string n = "";
						object v = null;
						if (fkn >= 0)
							v = dataTable.Rows[j][fkn];
						// Rows are grouped by foreign-key name, or by "primary table - foreign
						// table" when the provider gives none, so each row of a multi-column key
						// adds one more field pair to the same candidate.
						if (!DefaultValues.IsEmptyValue(v))
							n = v.ToString();
						else
							n = t1 + " - " + t2;
						RelationCandidate rd = relationships[n] as RelationCandidate;
						if (rd == null)
						{
							rd = new RelationCandidate(n);
							// The table holding the referenced key becomes the parent, with its
							// key columns as parent fields and the referencing columns as child
							// fields.
							rd.ParentTableName = t1;
							rd.ChildTableName = t2;
							relationships.Add(n, rd);
						}
						rd.ParentFieldNames.Add(ccol.ColumnName);
						rd.ChildFieldNames.Add(pcol.ColumnName);
					}
				}
			}
		}

		/// <summary>
		/// Fills FDataSet from SQL Server INFORMATION_SCHEMA views for the current user's schema:
		/// the object list, each object's columns from a schema-only SELECT, primary keys, and, for
		/// an unfiltered import, foreign-key relation candidates. It returns at once when the
		/// connection is not a SqlConnection.
		/// </summary>
		void ImportSqlServerTables(C1.Data.SchemaObjects.Connection cnn, bool tableNamesOnly, ArrayList onlyTheseTables)
		{
			SqlConnection connection = cnn.DbConnection as SqlConnection;
			if (connection == null)
				return;
			SqlCommand c3 = connection.CreateCommand();
			// The current user name acts as the default schema; an empty or null result turns
			// schema filtering off.
			c3.CommandText = "SELECT USER_NAME()";
			string defUser = c3.ExecuteScalar() as string;
			if (defUser == null)
				defUser = "";
			c3.Dispose();
			
			SqlCommand cmd = connection.CreateCommand();
			cmd.CommandText = "SELECT TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES ORDER BY TABLE_TYPE,TABLE_NAME";
			SqlDataReader reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				string schema = reader.GetString(0);
				string aliasName = reader.GetString(1);
				string aliasType = reader.GetString(2);
				// SQL Server reports tables as "BASE TABLE", which is renamed so ValidObjectType
				// and IncludeTables apply.
				if(aliasType == "BASE TABLE")
					aliasType = "TABLE";
				if (ValidObjectType(aliasType))
				{
					// Objects outside the current user's schema are skipped whenever that user
					// name is known.
					if (defUser != "" && defUser != schema)
					{}
					else
					{
						if (tableNamesOnly || onlyTheseTables == null || FindTableName(onlyTheseTables, aliasName))
						{
							if (!FDataSet.Tables.Contains(aliasName))
								FDataSet.Tables.Add(aliasName);
						}
					}
				}
			}
			reader.Close();
			cmd.Dispose();
			// The inner connection is closed here as well, since the remaining steps are skipped.
			if (tableNamesOnly)
			{
				connection.Close();
				connection.Dispose();
				return;
			}
			SqlCommand c2 = connection.CreateCommand();
			foreach (DataTable table in FDataSet.Tables)
			{	
				// Every loaded name is wrapped in brackets with any "]" doubled, so names with
				// spaces or brackets stay one identifier.
				c2.CommandText = "SELECT * FROM [" + table.TableName.Replace("]", "]]") + "]";
				SqlDataReader reader2 = c2.ExecuteReader(CommandBehavior.SchemaOnly);
				DataTable schemaTable = reader2.GetSchemaTable();
				reader2.Close();
				foreach(DataRow row in schemaTable.Rows)
				{
					DataColumn column = table.Columns.Add((string)row["ColumnName"], (Type)row["DataType"]);
					object v = row["ColumnSize"];
					if (v != null && !v.Equals(System.DBNull.Value))
					{
						try
						{
							column.ExtendedProperties["MaxLength"] = Convert.ChangeType(v, typeof(int));
						}
						catch
						{
							column.ExtendedProperties["MaxLength"] = int.MaxValue;
						}
					}
					v = row["NumericPrecision"];
					if (v != null && !v.Equals(System.DBNull.Value))
					{
						byte prec = (byte)Convert.ChangeType(v, typeof(byte));
						// A precision or scale of 255 is stored as 0, the same mapping
						// AssignFieldProperties(DbTableField, DataRow) applies.
						column.ExtendedProperties["Precision"] = prec == 255 ? (byte)0 : prec;
					}
					
					v = row["NumericScale"];
					if (v != null && !v.Equals(System.DBNull.Value))
					{
						byte scale = (byte)Convert.ChangeType(v, typeof(byte));
						column.ExtendedProperties["Scale"] = scale == 255 ? (byte)0 : scale;
					}
					
					v = row["AllowDBNull"];
					if (v != null && !v.Equals(System.DBNull.Value))
					{
						column.ExtendedProperties["Nullable"] = Convert.ChangeType(v, typeof(bool));
					}
					
					v = row["ProviderType"];
					if (v != null && !v.Equals(System.DBNull.Value))
					{
						column.ExtendedProperties["NativeDbType"] = Convert.ChangeType(v, typeof(int));
					}
						
					v = row["IsIdentity"];
					if (v != null && !v.Equals(System.DBNull.Value))
					{
						if ((bool)Convert.ChangeType(v, typeof(bool)))
						{
							column.ExtendedProperties["RowIdentity"] = true;
						}
					}
					
					v = row["IsReadOnly"];
					if (v != null && !v.Equals(System.DBNull.Value))
					{
						if ((bool)Convert.ChangeType(v, typeof(bool)))
						{
							column.ExtendedProperties["ReadOnly"] = true;
						}
					}
				}
			}
			c2.Dispose();

			SqlCommand cmd2 = connection.CreateCommand();
			// Two parameterized queries run once per table: the first finds the name of the
			// primary-key constraint, the second lists columns with their constraint names, and
			// only those belonging to that constraint join the key.
			cmd2.CommandText = "SELECT CONSTRAINT_NAME,CONSTRAINT_TYPE FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE TABLE_NAME = @TableName";
			SqlParameter pTN2 = new SqlParameter("@TableName", SqlDbType.NVarChar, 128);
			cmd2.Parameters.Add(pTN2);
			SqlCommand cmd3 = connection.CreateCommand();
			cmd3.CommandText = "SELECT COLUMN_NAME,CONSTRAINT_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE TABLE_NAME = @TableName";
			SqlParameter pTN3 = new SqlParameter("@TableName", SqlDbType.NVarChar, 128);
			cmd3.Parameters.Add(pTN3);
			bool prep1 = false;
			bool prep3 = false;
			foreach (DataTable table in FDataSet.Tables)
			{
				// Each command is prepared once, before its first execution, and then reused with
				// a new parameter value for each table.
				if (!prep1)
				{
					cmd2.Prepare();
					prep1 = true;
				}
				string pKey = "";
				pTN2.Value = table.TableName;
				SqlDataReader reader1 = cmd2.ExecuteReader();
				while (reader1.Read())
				{
					string keyName = reader1.GetString(0);
					string keyType = reader1.GetString(1);
					if (keyType == "PRIMARY KEY")
					{
						pKey = keyName;
						break;
					}
				}
				reader1.Close();
				
				if (!prep3)
				{
					cmd3.Prepare();
					prep3 = true;
				}
				pTN3.Value = table.TableName;
				SqlDataReader reader3 = cmd3.ExecuteReader();
				while (reader3.Read())
				{
					string colName = reader3.GetString(0);
					string keyName = reader3.GetString(1);
					// A table with no primary key leaves pKey empty, which matches no constraint,
					// so its key stays empty.
					if (keyName == pKey && table.Columns.Contains(colName))
					{
						DataColumn column = table.Columns[colName];
						int pkLen = table.PrimaryKey.GetLength(0);
						DataColumn[] pkCols = new DataColumn[pkLen + 1];
						Array.Copy(table.PrimaryKey, 0, pkCols, 0, pkLen);
						pkCols[pkLen] = column;
						table.PrimaryKey = pkCols;
					}
				}
				reader3.Close();
			}
			cmd3.Dispose();
			cmd2.Dispose();

			// Foreign keys are gathered only for a full, unfiltered import.
			if (onlyTheseTables == null)
			{
				ArrayList foreignKeys = new ArrayList();
				ArrayList primaryKeys = new ArrayList();
				SqlCommand cmd1 = connection.CreateCommand();
				// Pairs each foreign-key constraint with the unique or primary constraint it
				// references; the two lists stay index-aligned.
				cmd1.CommandText = "SELECT T.CONSTRAINT_NAME,R.UNIQUE_CONSTRAINT_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS T JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS R ON (T.CONSTRAINT_NAME = R.CONSTRAINT_NAME) WHERE T.CONSTRAINT_TYPE = 'FOREIGN KEY'";
				SqlDataReader reader4 = cmd1.ExecuteReader();
				while (reader4.Read())
				{
					foreignKeys.Add(reader4.GetString(0));
					primaryKeys.Add(reader4.GetString(1));
				}
				reader4.Close();
				cmd1.Dispose();

				SqlCommand cmd4 = connection.CreateCommand();
				// For each pair, reads the columns of both constraints into four parallel lists
				// (constraint, table, column, ordinal) that the matching loop below searches.
				cmd4.CommandText = "SELECT CONSTRAINT_NAME,TABLE_NAME,COLUMN_NAME,ORDINAL_POSITION FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE CONSTRAINT_NAME = @ForeignKey OR CONSTRAINT_NAME = @PrimaryKey";
				SqlParameter pForeignKey = new SqlParameter("@ForeignKey", SqlDbType.VarChar, 256);
				SqlParameter pPrimaryKey = new SqlParameter("@PrimaryKey", SqlDbType.VarChar, 256);
				cmd4.Parameters.Add(pForeignKey);
				cmd4.Parameters.Add(pPrimaryKey);
				bool doPrepare = false;
				ArrayList constraintNameList = new ArrayList();
				ArrayList tableNames = new ArrayList();
				ArrayList columnNames = new ArrayList();
				ArrayList ordinalPositions = new ArrayList();
				for(int i=0;i<foreignKeys.Count;i++)
				{
					if (!doPrepare)
					{
						cmd4.Prepare();
						doPrepare = true;
					}
					pForeignKey.Value = foreignKeys[i];
					pPrimaryKey.Value = primaryKeys[i];
					SqlDataReader reader5 = cmd4.ExecuteReader();
					while (reader5.Read())
					{
						int pos;
						try
						{
							pos = Convert.ToInt32(reader5.GetValue(3));
						}
						catch
						{
							// A row whose position cannot be converted to int is left out, so a
							// key with such a row is cut short at that position.
							continue;
						}
						constraintNameList.Add(reader5.GetString(0));
						tableNames.Add(reader5.GetString(1));
						columnNames.Add(reader5.GetString(2));
						ordinalPositions.Add(pos);
					}
					reader5.Close();
				}
				cmd4.Dispose();
				for(int i=0;i<foreignKeys.Count;i++)
				{
					RelationCandidate relationship = new RelationCandidate(i.ToString());
					string fKeyName = (string)foreignKeys[i];
					string pKeyName = (string)primaryKeys[i];
					// Walks key positions 1, 2, 3...: for each position it finds the foreign-key
					// column and the referenced column with that same position, and pairs them.
					// The Equals tests compare boxed ints, so stored ordinals must be int.
					int ordPosIdx = 1;
					while(true)
					{
						int fIdx = -1, pIdx = -1;
						for(int j=0;fIdx == -1 && j < constraintNameList.Count;j++)
						{
							if (constraintNameList[j].Equals(fKeyName) && ordinalPositions[j].Equals(ordPosIdx))
								fIdx = j;
						}
						if (fIdx != -1)
						{
							for(int j=0;pIdx == -1 && j < constraintNameList.Count;j++)
							{
								if (constraintNameList[j].Equals(pKeyName) && ordinalPositions[j].Equals(ordPosIdx))
									pIdx = j;
							}
						}
					
						// The walk ends at the first position missing on either side, or when a
						// table or column was not loaded, so a relation keeps only its leading
						// matched pairs.
						if (fIdx == -1 || pIdx == -1)
							break;
						string fTableName = (string)tableNames[fIdx];
						relationship.ChildTableName = fTableName;
						
						if (!FDataSet.Tables.Contains(fTableName))
							break;
						
						DataTable fTable = FDataSet.Tables[fTableName];
						string fColName = (string)columnNames[fIdx];
						
						if (!fTable.Columns.Contains(fColName))
							break;
						
						string pTableName = (string)tableNames[pIdx];
						relationship.ParentTableName = pTableName;
						
						if (!FDataSet.Tables.Contains(pTableName))
							break;

						DataTable pTable = FDataSet.Tables[pTableName];
						string pColName = (string)columnNames[pIdx];

						if (!pTable.Columns.Contains(pColName))
							break;
						relationship.ParentFieldNames.Add(pColName);
						relationship.ChildFieldNames.Add(fColName);
						ordPosIdx++;
					}
					// Only candidates with at least one field pair are kept; the key is the loop
					// index as a string.
					if (relationship.ParentFieldNames.Count != 0)
						relationships.Add(relationship.RelationName, relationship);
				}
			}
			connection.Close();
			connection.Dispose();
		}
		/// <summary>
		/// Fills FDataSet from Oracle USER_ views for the connected user: tables, views when
		/// IncludeViews is set, columns from a schema-only SELECT, primary keys, and, for an
		/// unfiltered import, foreign-key candidates.
		/// </summary>
		void ImportOracleTables(C1.Data.SchemaObjects.Connection cnn, bool tableNamesOnly, ArrayList onlyTheseTables)
		{
			IDbConnection connection = cnn.DbConnection;
			if (connection == null)
				return;
			IDbCommand cmd = connection.CreateCommand();
			// Every table of the user is loaded; the include flags are not consulted for tables on
			// this path.
			cmd.CommandText = "SELECT TABLE_NAME FROM USER_TABLES ORDER BY TABLE_NAME";
			IDataReader reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				string aliasName = reader.GetString(0);
				if (tableNamesOnly || onlyTheseTables == null || FindTableName(onlyTheseTables, aliasName))
				{
					if (!FDataSet.Tables.Contains(aliasName))
						FDataSet.Tables.Add(aliasName);
				}
			}
			reader.Close();
			if (ValidObjectType("VIEW"))
			{
				cmd.CommandText = "SELECT VIEW_NAME FROM USER_VIEWS ORDER BY VIEW_NAME";
				reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					string aliasName = reader.GetString(0);
					if (tableNamesOnly || onlyTheseTables == null || FindTableName(onlyTheseTables, aliasName))
					{
						if (!FDataSet.Tables.Contains(aliasName))
							FDataSet.Tables.Add(aliasName);
					}
				}
				reader.Close();
			}
			cmd.Dispose();
			if (tableNamesOnly)
			{
				connection.Close();
				connection.Dispose();
				return;
			}
			IDbCommand c0 = connection.CreateCommand();
			foreach (DataTable table in FDataSet.Tables)
			{
				// Names are wrapped in double quotes with inner quotes doubled, so the case of the
				// stored name is kept exactly.
				c0.CommandText = "SELECT * FROM \"" + table.TableName.Replace("\"", "\"\"") + "\"";
				IDataReader reader2 = c0.ExecuteReader(CommandBehavior.SchemaOnly);
				DataTable schemaTable = reader2.GetSchemaTable();
				reader2.Close();
				foreach(DataRow row in schemaTable.Rows)
				{
					DataColumn column = table.Columns.Add((string)row["ColumnName"], (Type)row["DataType"]);
					object v = row["ColumnSize"];
					if (v != null && !v.Equals(System.DBNull.Value))
					{
						try
						{
							column.ExtendedProperties["MaxLength"] = Convert.ChangeType(v, typeof(int));
						}
						catch
						{
							column.ExtendedProperties["MaxLength"] = int.MaxValue;
						}
					}
					v = row["NumericPrecision"];
					if (v != null && !v.Equals(System.DBNull.Value))
					{
						byte prec = (byte)Convert.ChangeType(v, typeof(byte));
						column.ExtendedProperties["Precision"] = prec == 255 ? (byte)0 : prec;
					}
					v = row["NumericScale"];
					if (v != null && !v.Equals(System.DBNull.Value))
					{
						byte scale = (byte)Convert.ChangeType(v, typeof(byte));
						column.ExtendedProperties["Scale"] = scale == 255 ? (byte)0 : scale;
					}
					
					v = row["AllowDBNull"];
					if (v != null && !v.Equals(System.DBNull.Value))
					{
						column.ExtendedProperties["Nullable"] = Convert.ChangeType(v, typeof(bool));
					}
					
					v = row["ProviderType"];
					if (v != null && !v.Equals(System.DBNull.Value))
					{
						column.ExtendedProperties["NativeDbType"] = Convert.ChangeType(v, typeof(int));
					}
					
					// The read-only column is read only when the provider's schema table has it.
					if (schemaTable.Columns.Contains("IsReadOnly"))
					{
						v = row["IsReadOnly"];
						if (v != null && !v.Equals(System.DBNull.Value))
						{
							if ((bool)Convert.ChangeType(v, typeof(bool)))
							{
								column.ExtendedProperties["ReadOnly"] = true;
							}
						}
					}
				}
			}
			c0.Dispose();
			IDbCommand c1 = connection.CreateCommand();
			// Constraint type 'P' gives the primary-key constraint name; the second query lists
			// every constraint column of the table, and only those of that constraint are appended
			// to the key.
			c1.CommandText = "SELECT CONSTRAINT_NAME FROM USER_CONSTRAINTS WHERE TABLE_NAME = :p1 AND CONSTRAINT_TYPE = 'P'";
			IDataParameter p1 = cnn.CreateParameter();
			p1.ParameterName = "p1";
			c1.Parameters.Add(p1);
			IDbCommand c2 = connection.CreateCommand();
			c2.CommandText = "SELECT COLUMN_NAME,CONSTRAINT_NAME FROM USER_CONS_COLUMNS WHERE TABLE_NAME = :p1";
			IDataParameter p3 = cnn.CreateParameter();
			p3.ParameterName = "p1";
			c2.Parameters.Add(p3);
			bool prep1 = false;
			bool prep2 = false;
			foreach (DataTable table in FDataSet.Tables)
			{
				if(!prep1)
				{
					c1.Prepare();
					prep1 = true;
				}
				string pKey = "";
				p1.Value = table.TableName;
				IDataReader rdr1 = c1.ExecuteReader();
				while (rdr1.Read())
				{
					// Only the first returned constraint name is used.
					pKey = rdr1.GetString(0);
					break;
				}
				rdr1.Close();
				
				if(!prep2)
				{
					c2.Prepare();
					prep2 = true;
				}
				p3.Value = table.TableName;
				IDataReader rdr2 = c2.ExecuteReader();
				while (rdr2.Read())
				{
					string colName = rdr2.GetString(0);
					string keyName = rdr2.GetString(1);
					if (keyName == pKey && table.Columns.Contains(colName))
					{
						DataColumn column = table.Columns[colName];
						int pkLen = table.PrimaryKey.GetLength(0);
						DataColumn[] pkCols = new DataColumn[pkLen + 1];
						Array.Copy(table.PrimaryKey, 0, pkCols, 0, pkLen);
						pkCols[pkLen] = column;
						table.PrimaryKey = pkCols;
					}
				}
				rdr2.Close();
			}
			c1.Dispose();
			c2.Dispose();

			if (onlyTheseTables == null)
			{
				ArrayList foreignKeys = new ArrayList();
				ArrayList primaryKeys = new ArrayList();
				IDbCommand cmd4 = connection.CreateCommand();
				// Constraint type 'R' gives each referential constraint and the constraint it
				// points to; only pairs where both belong to the same owner are kept.
				cmd4.CommandText = "SELECT CONSTRAINT_NAME,R_CONSTRAINT_NAME FROM USER_CONSTRAINTS WHERE CONSTRAINT_TYPE = 'R' AND OWNER = R_OWNER";
				IDataReader reader4 = cmd4.ExecuteReader();
				while (reader4.Read())
				{
					foreignKeys.Add(reader4.GetString(0));
					primaryKeys.Add(reader4.GetString(1));
				}
				reader4.Close();
				cmd4.Dispose();

				IDbCommand cmd5 = connection.CreateCommand();
				cmd5.CommandText = "SELECT CONSTRAINT_NAME,TABLE_NAME,COLUMN_NAME,POSITION FROM USER_CONS_COLUMNS WHERE CONSTRAINT_NAME = :p1 OR CONSTRAINT_NAME = :p2";
				IDataParameter param2 = cnn.CreateParameter();
				IDataParameter param3 = cnn.CreateParameter();
				param2.ParameterName = "p1";
				param3.ParameterName = "p2";
				cmd5.Parameters.Add(param2);
				cmd5.Parameters.Add(param3);
				bool doPrepare = false;
				ArrayList constraintNameList = new ArrayList();
				ArrayList tableNames = new ArrayList();
				ArrayList columnNames = new ArrayList();
				ArrayList ordinalPositions = new ArrayList();
				for(int i=0;i<foreignKeys.Count;i++)
				{
					if (!doPrepare)
					{
						cmd5.Prepare();
						doPrepare = true;
					}
					param2.Value = foreignKeys[i];
					param3.Value = primaryKeys[i];
					IDataReader reader5 = cmd5.ExecuteReader();
					while (reader5.Read())
					{
						constraintNameList.Add(reader5.GetString(0));
						tableNames.Add(reader5.GetString(1));
						columnNames.Add(reader5.GetString(2));
						// Positions come back as decimal and are converted to int, so the Equals
						// tests in the matching loop compare int with int.
						ordinalPositions.Add(Convert.ChangeType(reader5.GetDecimal(3), typeof(int)));
					}
					reader5.Close();
				}
				cmd5.Dispose();
				for(int i=0;i<foreignKeys.Count;i++)
				{
					RelationCandidate relationship = new RelationCandidate(i.ToString());
					string fKeyName = (string)foreignKeys[i];
					string pKeyName = (string)primaryKeys[i];
					int ordPosIdx = 1;
					// Same position walk as the SQL Server path: each position pairs the
					// foreign-key column with the referenced column, and the walk ends at the
					// first gap or at a table or column that was not loaded.
					while(true)
					{
						int fIdx = -1, pIdx = -1;
						for(int j=0;fIdx == -1 && j < constraintNameList.Count;j++)
						{
							if (constraintNameList[j].Equals(fKeyName) && ordinalPositions[j].Equals(ordPosIdx))
								fIdx = j;
						}
						if (fIdx != -1)
						{
							for(int j=0;pIdx == -1 && j < constraintNameList.Count;j++)
							{
								if (constraintNameList[j].Equals(pKeyName) && ordinalPositions[j].Equals(ordPosIdx))
									pIdx = j;
							}
						}
					
						if (fIdx == -1 || pIdx == -1)
							break;
						string fTableName = (string)tableNames[fIdx];
						relationship.ChildTableName = fTableName;
						
						if (!FDataSet.Tables.Contains(fTableName))
							break;
						
						DataTable fTable = FDataSet.Tables[fTableName];
						string fColName = (string)columnNames[fIdx];
						
						if (!fTable.Columns.Contains(fColName))
							break;
						
						string pTableName = (string)tableNames[pIdx];
						relationship.ParentTableName = pTableName;
						
						if (!FDataSet.Tables.Contains(pTableName))
							break;

						DataTable pTable = FDataSet.Tables[pTableName];
						string pColName = (string)columnNames[pIdx];

						if (!pTable.Columns.Contains(pColName))
							break;
						relationship.ParentFieldNames.Add(pColName);
						relationship.ChildFieldNames.Add(fColName);
						ordPosIdx++;
					}
					if (relationship.ParentFieldNames.Count != 0)
						relationships.Add(relationship.RelationName, relationship);
				}
			}
			connection.Close();
			connection.Dispose();
		}

		/// <summary>
		/// Lists stored procedure names for a connection, without duplicates. An empty connection
		/// string or a custom connection returns an empty list, and any failure is swallowed,
		/// returning whatever names were gathered before it.
		/// </summary>
		public static StringCollection GetStoredProcedures(ConnectionTypeEnum connectionType, string connectionString)
		{
			StringCollection coll = new StringCollection();
			if (connectionString == "" || connectionType == ConnectionTypeEnum.Custom)
				return coll;
			try
			{
				C1.Data.SchemaObjects.Connection cnn;
				switch(connectionType)
				{
					case ConnectionTypeEnum.SqlServer:
						cnn = new C1SqlServerConnection();
						break;
					case ConnectionTypeEnum.Oracle:
						cnn = new C1OracleConnection();
						break;
					case ConnectionTypeEnum.MSOracle:
						cnn = new C1MSOracleConnection();
						break;
					default:
						cnn = new C1OleDbConnection();
						break;
				}
				cnn.ConnectionString = connectionString;
				cnn.Open();
				try
				{
					switch(connectionType)
					{
						case ConnectionTypeEnum.OleDb:
						{
							OleDbConnection connection = cnn.DbConnection as OleDbConnection;
							if (connection != null)
							{
								// Restricts the procedure rowset to the current catalog, falling
								// back to all catalogs when that returns nothing.
								object[] pRestrictions = new object[1]{connection.Database};
								DataTable dataTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Procedures, pRestrictions);
								if (dataTable.Rows.Count == 0)
									dataTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Procedures, new object[0]);
								foreach (DataRow row in dataTable.Rows)
								{
									string spName = row["PROCEDURE_NAME"].ToString();
									if (!coll.Contains(spName))
										coll.Add(spName);
								}
								dataTable.Dispose();
							}
							break;
						}
						case ConnectionTypeEnum.SqlServer:
						{
							IDbConnection connection = cnn.DbConnection;
							if (connection != null)
							{
								IDbCommand cmd = connection.CreateCommand();
								// Only routines in the current user's schema are listed, sorted by
								// name.
								cmd.CommandText = "SELECT ROUTINE_NAME FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_SCHEMA=USER_NAME() ORDER BY ROUTINE_NAME";
								IDataReader rdr = cmd.ExecuteReader();

								while (rdr.Read())
								{
									string spName = rdr.GetString(0);
									if (!coll.Contains(spName))
										coll.Add(spName);
								}
								rdr.Close();
								cmd.Dispose();
							}
							break;
						}
						case ConnectionTypeEnum.Oracle:
						case ConnectionTypeEnum.MSOracle:
						{
							IDbConnection connection = cnn.DbConnection;
							if (connection != null)
							{
								IDbCommand cmd = connection.CreateCommand();
								// Lists each distinct package and object pair; procedures inside a
								// package come out as "PACKAGE.OBJECT", matching the split done in
								// ReadSchemaTable.
								cmd.CommandText = "SELECT DISTINCT PACKAGE_NAME,OBJECT_NAME FROM USER_ARGUMENTS";

								IDataReader rdr = cmd.ExecuteReader();

								while (rdr.Read())
								{
									string spName = "";
									object v = rdr.GetValue(0);
									if (!DefaultValues.IsEmptyValue(v))
										spName = v.ToString();
									v = rdr.GetValue(1);
									// A row without an object name stops the listing, so rows
									// after it are not read.
									if (DefaultValues.IsEmptyValue(v))
										break;
									string objName = v.ToString();
									if (spName.Length != 0)
										objName = spName + "." + objName;
									if (!coll.Contains(objName))
										coll.Add(objName);
								}
								rdr.Close();
								cmd.Dispose();
							}
							break;
						}
					}
				}
				finally
				{
					cnn.Close();
				}
			}
			catch
			{}
			return coll;
		}

		/// <summary>
		/// A foreign key found during Open, held until Import decides whether both of its tables
		/// were selected; ParentFieldNames[i] pairs with ChildFieldNames[i].
		/// </summary>
		internal class RelationCandidate
		{
			internal RelationCandidate(string relName)
			{
				this.RelationName = relName;
			}
			internal string RelationName = "";
			internal string ParentTableName = "";
			internal string ChildTableName = "";
			internal StringCollection ParentFieldNames = new StringCollection();
			internal StringCollection ChildFieldNames = new StringCollection();
		}
	}
}
