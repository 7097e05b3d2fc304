using System;
using System.Collections.Generic;
using App.Data;
using C1.Data.SchemaObjects;
using Npgsql;

namespace C1.Data.Tests
{
	/// <summary>The test PostgreSQL database (settings C1TEST_PG_*), the SQL Server replacement over it (C1TEST_TDS_*) and a schema over its tables built in code.</summary>
	internal static class PgSchema
	{
		internal static string ConnectionString
		{
			get
			{
				return string.Format("Host={0};Port={1};Database={2};Username={3};Password={4}",
					Setting("C1TEST_PG_HOST", "127.0.0.1"), Setting("C1TEST_PG_PORT", "5432"),
					Setting("C1TEST_PG_DB", "c1test"), Setting("C1TEST_PG_USER", "c1test"), Setting("C1TEST_PG_PASSWORD", "c1test"));
			}
		}

		/// <summary>The SQL Server replacement in stubs/TdsServer, on 127.0.0.1:C1TEST_TDS_PORT over the PostgreSQL database C1TEST_TDS_DB, without a login.</summary>
		internal static string TdsServer
		{
			get
			{
				return string.Format("Data Source=127.0.0.1,{0};Initial Catalog={1}", Setting("C1TEST_TDS_PORT", "11433"), Setting("C1TEST_TDS_DB", "c1test_tds"));
			}
		}

		/// <summary>TdsServer with the PostgreSQL login.</summary>
		internal static string TdsConnectionString
		{
			get
			{
				return TdsServer + string.Format(";User ID={0};Password={1}", Setting("C1TEST_PG_USER", "c1test"), Setting("C1TEST_PG_PASSWORD", "c1test"));
			}
		}

		internal static string Setting(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		internal static void Exec(string sql)
		{
			using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
			{
				connection.Open();
				using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
					command.ExecuteNonQuery();
			}
		}

		/// <summary>The rows sql reads, each with its values separated by "|".</summary>
		internal static List<string> Query(string sql)
		{
			List<string> rows = new List<string>();
			using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
			{
				connection.Open();
				using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
				using (NpgsqlDataReader reader = command.ExecuteReader())
					while (reader.Read())
					{
						string text = "";
						for (int i = 0; i < reader.FieldCount; i++)
							text += (i == 0 ? "" : "|") + reader[i];
						rows.Add(text);
					}
			}
			return rows;
		}

		/// <summary>Customers (3 rows) and their orders (2, 1, 0) in tables named with the given prefix.</summary>
		internal static void CreateTables(string prefix)
		{
			Exec("DROP TABLE IF EXISTS " + prefix + "_ord; DROP TABLE IF EXISTS " + prefix + "_cust;" +
				"CREATE TABLE " + prefix + "_cust (id int PRIMARY KEY, name varchar(40));" +
				"CREATE TABLE " + prefix + "_ord (id int PRIMARY KEY, cust_id int, amount int);" +
				"INSERT INTO " + prefix + "_cust VALUES (1, 'Ann'), (2, 'Bob'), (3, 'Cy');" +
				"INSERT INTO " + prefix + "_ord VALUES (10, 1, 100), (11, 1, 110), (20, 2, 200);");
		}

		/// <summary>The connection a PostgreSQL user sets up for Npgsql.</summary>
		internal static C1CustomConnection CreateConnection(Schema schema, string name)
		{
			return CreateConnection(schema, name, ConnectionString);
		}

		internal static C1CustomConnection CreateConnection(Schema schema, string name, string connectionString)
		{
			// A connection without a schema is one that C1DataSet.DynamicConnections takes.
			C1CustomConnection connection = schema == null ? new C1CustomConnection() : new C1CustomConnection(schema);
			connection.Name = name;
			connection.ConnectionString = connectionString;
			CustomProviderInfo info = connection.CustomProviderInfo;
			info.AssemblyName = "Npgsql";
			info.ConnectionTypeName = "Npgsql.NpgsqlConnection";
			info.CommandTypeName = "Npgsql.NpgsqlCommand";
			info.ParameterTypeName = "Npgsql.NpgsqlParameter";
			info.DataAdapterTypeName = "Npgsql.NpgsqlDataAdapter";
			info.NativeTypeTypeName = "NpgsqlTypes.NpgsqlDbType";
			info.ParameterNativeTypeProperty = "NpgsqlDbType";
			info.SqlParameterNameFormat = "@{1}";
			info.ParameterNameFormat = "{1}";
			connection.SqlInfo.NameQuote = SqlQuoteEnum.DoubleQuote;
			connection.SqlInfo.IdentityColumnLastValueSelect = "SELECT lastval()";
			return connection;
		}

		internal static DbTable AddTable(Schema schema, Connection connection, string name, string dbName, params object[] fields)
		{
			DbTable table = new DbTable(schema);
			table.Name = name;
			table.Connection = connection;
			table.DbTableName = dbName;
			// fields: name, db column, type, ...; the first field is the primary key
			for (int i = 0; i < fields.Length; i += 3)
			{
				DbTableField field = new DbTableField(table);
				field.Name = (string)fields[i];
				field.DbFieldName = (string)fields[i + 1];
				field.Type = (Type)fields[i + 2];
				field.PrimaryKey = i == 0;
			}
			return table;
		}

		internal static TableView AddView(Diagram diagram, Table table, string name)
		{
			TableView view = new TableView(diagram, table);
			view.Name = name;
			view.RetrieveFields();
			return view;
		}

		/// <summary>
		/// Schema with tables Customers and Orders (one-to-many on Id = CustId), and the data set
		/// definition Sales: table views Customers and Orders joined by a view relation, and the
		/// composite table view CustOrders (each order with its customer's name).
		/// </summary>
		internal static Schema Build(string prefix)
		{
			Schema schema = new Schema();
			Connection connection = CreateConnection(schema, "pg");
			DbTable customers = AddTable(schema, connection, "Customers", prefix + "_cust", "Id", "id", typeof(int), "Name", "name", typeof(string));
			DbTable orders = AddTable(schema, connection, "Orders", prefix + "_ord", "Id", "id", typeof(int), "CustId", "cust_id", typeof(int), "Amount", "amount", typeof(int));
			SimpleRelation relation = new SimpleRelation(customers, orders);
			relation.Name = "CustomerOrders";
			JoinCondition join = new JoinCondition(relation.Joins);
			join.ParentField = customers.Fields["Id"];
			join.ChildField = orders.Fields["CustId"];

			CompositeTable composite = new CompositeTable(schema);
			composite.Name = "CustOrders";
			TableView inCustomers = AddView(composite.CompositeTableDef, customers, "C");
			TableView inOrders = AddView(composite.CompositeTableDef, orders, "O");
			ViewRelation inRelation = new ViewRelation(composite.CompositeTableDef, relation);
			inRelation.Parent = inCustomers;
			inRelation.Child = inOrders;
			AddCompositeField(composite, inOrders, "Id");
			AddCompositeField(composite, inCustomers, "Id");
			AddCompositeField(composite, inCustomers, "Name");
			AddCompositeField(composite, inOrders, "Amount");

			DataSetDef sales = new DataSetDef(schema);
			sales.Name = "Sales";
			TableView customersView = AddView(sales, customers, "Customers");
			TableView ordersView = AddView(sales, orders, "Orders");
			ViewRelation viewRelation = new ViewRelation(sales, relation);
			viewRelation.Name = "CustomerOrders";
			viewRelation.Parent = customersView;
			viewRelation.Child = ordersView;
			AddView(sales, composite, "CustOrders");
			return schema;
		}

		private static void AddCompositeField(CompositeTable composite, TableView view, string fieldName)
		{
			CompositeTableField field = new CompositeTableField(composite);
			field.TableViewField = view.Fields[fieldName];
			field.Name = view.Name + fieldName;
			field.Type = view.Fields[fieldName].Type;
		}

		/// <summary>The rows of table, each with the values of fields separated by "|".</summary>
		internal static List<string> Rows(C1DataTable table, params string[] fields)
		{
			List<string> rows = new List<string>();
			foreach (C1DataRow row in table.Rows)
			{
				string text = "";
				foreach (string field in fields)
					text += (text.Length == 0 ? "" : "|") + row[field];
				rows.Add(text);
			}
			return rows;
		}

		internal static C1DataSet NewDataSet(Schema schema)
		{
			C1SchemaDef schemaDef = new C1SchemaDef();
			schemaDef.SetSchema(schema);
			C1DataSet dataSet = new C1DataSet();
			dataSet.SchemaDef = schemaDef;
			dataSet.DataSetDef = "Sales";
			return dataSet;
		}
	}
}
