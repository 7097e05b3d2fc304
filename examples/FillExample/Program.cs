/*
 * Creates and seeds two PostgreSQL tables through Npgsql, then describes them in code as a schema:
 * a custom connection that names the Npgsql types, two tables, a parent-child relation and a data
 * set definition with one view per table. AddTable and AddView build the schema objects. The data
 * set definition refers to the tables and the relation as objects, while the C1DataSet finds that
 * definition only by its name. After Fill, each customer row is printed with its child order rows,
 * which are reached through the name of the view relation. Connection settings come from
 * environment variables, with local defaults when they are missing.
 */
using System;
using App.Data;
using C1.Data.SchemaObjects;
using Npgsql;

namespace FillExample
{
	/// <summary>
	/// Builds a schema in code (a customers table, its orders and a data set definition joining
	/// them), fills a C1DataSet from PostgreSQL and prints the rows.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// An empty variable counts as unset, so only a non-empty value overrides the fallback.
		/// </summary>
		private static string Setting(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		private static void Main()
		{
			// The same string serves both the direct setup connection below and the schema
			// connection.
			string connectionString = string.Format("Host={0};Port={1};Database={2};Username={3};Password={4}",
				Setting("C1TEST_PG_HOST", "127.0.0.1"), Setting("C1TEST_PG_PORT", "5432"),
				Setting("C1TEST_PG_DB", "c1test"), Setting("C1TEST_PG_USER", "c1test"), Setting("C1TEST_PG_PASSWORD", "c1test"));

			// Sample data for the example.
			using (NpgsqlConnection db = new NpgsqlConnection(connectionString))
			{
				db.Open();
				// The child table is dropped before its parent because example_order references
				// example_customer, and recreating both tables lets the example run repeatedly;
				// Ann gets orders 10 and 11, Bob order 20.
				new NpgsqlCommand("DROP TABLE IF EXISTS example_order; DROP TABLE IF EXISTS example_customer;" +
					"CREATE TABLE example_customer (id int PRIMARY KEY, name varchar(40));" +
					"CREATE TABLE example_order (id int PRIMARY KEY, customer_id int REFERENCES example_customer, amount numeric(10,2));" +
					"INSERT INTO example_customer VALUES (1, 'Ann'), (2, 'Bob');" +
					"INSERT INTO example_order VALUES (10, 1, 99.50), (11, 1, 12.00), (20, 2, 250.00);", db).ExecuteNonQuery();
			}

			// The schema: a connection through Npgsql, two tables, a relation and a data set definition.
			Schema schema = new Schema();
			C1CustomConnection connection = new C1CustomConnection(schema);
			connection.Name = "Main";
			connection.ConnectionString = connectionString;
			// The provider is given by assembly and type names rather than by direct type
			// references.
			connection.CustomProviderInfo.AssemblyName = "Npgsql";
			connection.CustomProviderInfo.ConnectionTypeName = "Npgsql.NpgsqlConnection";
			connection.CustomProviderInfo.CommandTypeName = "Npgsql.NpgsqlCommand";
			connection.CustomProviderInfo.ParameterTypeName = "Npgsql.NpgsqlParameter";
			connection.CustomProviderInfo.DataAdapterTypeName = "Npgsql.NpgsqlDataAdapter";
			connection.CustomProviderInfo.NativeTypeTypeName = "NpgsqlTypes.NpgsqlDbType";
			connection.CustomProviderInfo.ParameterNativeTypeProperty = "NpgsqlDbType";
			// SQL text refers to parameters with an @ prefix, while the parameter objects use the
			// format without it.
			connection.CustomProviderInfo.SqlParameterNameFormat = "@{1}";
			connection.CustomProviderInfo.ParameterNameFormat = "{1}";
			// Double quotes are PostgreSQL's identifier quoting, and lastval() returns the last
			// sequence value produced in the session.
			connection.SqlInfo.NameQuote = SqlQuoteEnum.DoubleQuote;
			connection.SqlInfo.IdentityColumnLastValueSelect = "SELECT lastval()";

			// Customers gets Id (key, column id, int) and Name (column name, string); Orders gets
			// Id as key plus CustomerId and Amount.
			DbTable customers = AddTable(schema, connection, "Customers", "example_customer",
				"Id", "id", typeof(int), "Name", "name", typeof(string));
			DbTable orders = AddTable(schema, connection, "Orders", "example_order",
				"Id", "id", typeof(int), "CustomerId", "customer_id", typeof(int), "Amount", "amount", typeof(decimal));
			SimpleRelation relation = new SimpleRelation(customers, orders);
			relation.Name = "CustomerOrders";
			// The join pairs the parent key Customers.Id with the child field Orders.CustomerId,
			// which is what links each order to its customer.
			JoinCondition join = new JoinCondition(relation.Joins);
			join.ParentField = customers.Fields["Id"];
			join.ChildField = orders.Fields["CustomerId"];

			DataSetDef sales = new DataSetDef(schema);
			sales.Name = "Sales";
			TableView customersView = AddView(sales, customers);
			TableView ordersView = AddView(sales, orders);
			// Its name must match the string passed to GetChildRows below, or the child lookup
			// finds no relation.
			ViewRelation viewRelation = new ViewRelation(sales, relation);
			viewRelation.Name = "CustomerOrders";
			viewRelation.Parent = customersView;
			viewRelation.Child = ordersView;

			// The data set: attached to the schema component, filled and printed.
			C1SchemaDef schemaDef = new C1SchemaDef();
			schemaDef.SetSchema(schema);
			C1DataSet dataSet = new C1DataSet();
			dataSet.SchemaDef = schemaDef;
			// The data set is selected by name, so this must match the Name given to the
			// DataSetDef above.
			dataSet.DataSetDef = "Sales";
			dataSet.Fill();

			foreach (C1DataRow customer in dataSet.TableViews["Customers"].Rows)
			{
				Console.WriteLine("Customer {0}: {1}", customer["Id"], customer["Name"]);
				// For the sample data, Ann's rows show orders 10 and 11 and Bob's show order 20.
				foreach (C1DataRow order in customer.GetChildRows("CustomerOrders"))
					Console.WriteLine("    order {0}: {1}", order["Id"], order["Amount"]);
			}
		}

		/// <summary>
		/// fields is a flat list of triples: a field name, a database column and a Type. For
		/// example, ("Id", "id", typeof(int)) gives one key field. A length that is not a multiple
		/// of three runs past the end of the array, and an element of the wrong kind fails its
		/// cast.
		/// </summary>
		private static DbTable AddTable(Schema schema, Connection connection, string name, string dbName, params object[] fields)
		{
			DbTable table = new DbTable(schema);
			table.Name = name;
			table.Connection = connection;
			table.DbTableName = dbName;
			// name, database column and type of each field; the first field is the primary key
			for (int i = 0; i < fields.Length; i += 3)
			{
				DbTableField field = new DbTableField(table);
				field.Name = (string)fields[i];
				field.DbFieldName = (string)fields[i + 1];
				field.Type = (Type)fields[i + 2];
				// Only the first triple (i == 0) becomes the primary key, so tables with composite
				// keys cannot be built this way.
				field.PrimaryKey = i == 0;
			}
			return table;
		}

		private static TableView AddView(DataSetDef dataSetDef, Table table)
		{
			TableView view = new TableView(dataSetDef, table);
			// The view takes its table's name, so dataSet.TableViews["Customers"] finds it.
			view.Name = table.Name;
			view.RetrieveFields();
			return view;
		}
	}
}
