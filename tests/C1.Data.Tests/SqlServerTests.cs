/*
 * Runs the SQL Server connection type against the TDS replacement named in the class comment. One
 * test creates tables, a view and a function, reads them back through the schema importer, and
 * imports two tables with their relation. The other test fills a data set from a table and writes
 * added and changed rows back. SQL sent directly through SqlConnection uses PostgreSQL syntax,
 * while the importer and the data set take the SQL Server path. Both tests drop and recreate their
 * objects first, so they can run again on the same database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using App.Data;
using C1.Data.Design;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	/// <summary>
	/// The SQL Server connection through the replacement in stubs/TdsServer, which .ci/run starts on
	/// 127.0.0.1:C1TEST_TDS_PORT over the PostgreSQL database C1TEST_TDS_DB.
	/// </summary>
	public class SqlServerTests
	{
		/// <summary>
		/// Runs sql and returns the first column of the first row. nameValues holds parameter names
		/// and values in alternating order, so its length must be even or nameValues[i + 1] throws.
		/// </summary>
		private static object Scalar(SqlConnection connection, string sql, params object[] nameValues)
		{
			using (SqlCommand command = connection.CreateCommand())
			{
				command.CommandText = sql;
				for (int i = 0; i < nameValues.Length; i += 2)
					command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
				return command.ExecuteScalar();
			}
		}

		/// <summary>
		/// Opens a new connection on PgSchema.TdsConnectionString; the caller owns it and disposes
		/// it.
		/// </summary>
		private static SqlConnection Open()
		{
			SqlConnection connection = new SqlConnection(PgSchema.TdsConnectionString);
			connection.Open();
			return connection;
		}

		[Fact]
		public void SchemaImporterReadsTablesViewsKeysRelationsAndProcedures()
		{
			// The setup runs as one batch through Scalar, and the result is ignored. The function
			// sqls_total gives GetStoredProcedures something to list at the end.
			using (SqlConnection connection = Open())
				Scalar(connection, "DROP VIEW IF EXISTS sqls_big; DROP TABLE IF EXISTS sqls_line; DROP TABLE IF EXISTS sqls_head;" +
					"CREATE TABLE sqls_head (id serial PRIMARY KEY, title varchar(40) NOT NULL);" +
					"CREATE TABLE sqls_line (head_id int REFERENCES sqls_head, no int, qty numeric(6,1), PRIMARY KEY (head_id, no));" +
					"CREATE VIEW sqls_big AS SELECT * FROM sqls_line WHERE qty > 10;" +
					"CREATE OR REPLACE FUNCTION sqls_total(h int) RETURNS numeric AS 'SELECT SUM(qty) FROM sqls_line WHERE head_id = h' LANGUAGE sql");
			Schema schema = new Schema();
			SchemaImporter importer = new SchemaImporter(schema, ConnectionTypeEnum.SqlServer);
			importer.IncludeTables = true;
			importer.IncludeViews = true;
			// Open reads the catalog into Tables, InternalDataSet and RelationCandidates before
			// anything is imported into the schema.
			importer.Open(PgSchema.TdsConnectionString);

			// The check uses Superset because other tests share the database and may leave more
			// tables behind.
			Assert.Superset(new HashSet<string>(new[] { "sqls_head", "sqls_line", "sqls_big" }), new HashSet<string>(ToArray(importer.Tables)));
			DataTable line = importer.InternalDataSet.Tables["sqls_line"];
			Assert.Equal(new[] { "head_id", "no" }, Array.ConvertAll(line.PrimaryKey, c => c.ColumnName));
			Assert.Equal(typeof(decimal), line.Columns["qty"].DataType);
			// numeric(6,1) maps to decimal with scale 1, stored as a byte. varchar(40) gives
			// MaxLength 40, NOT NULL gives Nullable false, and serial marks id as a row identity.
			Assert.Equal((byte)1, line.Columns["qty"].ExtendedProperties["Scale"]);
			DataTable head = importer.InternalDataSet.Tables["sqls_head"];
			Assert.Equal(40, head.Columns["title"].ExtendedProperties["MaxLength"]);
			Assert.Equal(false, head.Columns["title"].ExtendedProperties["Nullable"]);
			Assert.Equal(true, head.Columns["id"].ExtendedProperties["RowIdentity"]);
			SchemaImporter.RelationCandidate candidate = null;
			// The loop keeps the last candidate, and the test expects it to be the foreign key
			// from sqls_line to sqls_head.
			foreach (SchemaImporter.RelationCandidate c in importer.RelationCandidates.Values)
				candidate = c;
			Assert.Equal("sqls_head", candidate.ParentTableName);
			Assert.Equal("sqls_line", candidate.ChildTableName);
			Assert.Equal(new[] { "id" }, ToArray(candidate.ParentFieldNames));
			Assert.Equal(new[] { "head_id" }, ToArray(candidate.ChildFieldNames));

			// Import needs a schema connection to bind the new tables to. Only the two selected
			// tables are imported, and the view is left out.
			C1SqlServerConnection schemaConnection = new C1SqlServerConnection(schema);
			schemaConnection.ConnectionString = PgSchema.TdsConnectionString;
			importer.Connection = schemaConnection;
			importer.SelectedTables.Add("sqls_head");
			importer.SelectedTables.Add("sqls_line");
			importer.Import(true);
			Assert.Equal(2, schema.Tables.Count);
			// Fields follow the table's column order and are compared by source column name.
			Assert.Equal(new[] { "head_id", "no", "qty" }, FieldNames((DbTable)schema.Tables["sqls_line"]));
			Assert.Single(schema.Relations);
			Assert.Same(schema.Tables["sqls_head"], schema.Relations[0].Parent);
			Assert.Same(schema.Tables["sqls_line"], schema.Relations[0].Child);

			Assert.Contains("sqls_total", ToArray(SchemaImporter.GetStoredProcedures(ConnectionTypeEnum.SqlServer, PgSchema.TdsConnectionString)));
		}

		private static string[] ToArray(System.Collections.Specialized.StringCollection strings)
		{
			string[] array = new string[strings.Count];
			strings.CopyTo(array, 0);
			return array;
		}

		/// <summary>
		/// Collects DbFieldName rather than Name, so the result matches database column names in
		/// field order.
		/// </summary>
		private static string[] FieldNames(DbTable table)
		{
			List<string> names = new List<string>();
			foreach (DbTableField field in table.Fields)
				names.Add(field.DbFieldName);
			return names.ToArray();
		}

		[Fact]
		public void DataSetFillsAndUpdateGetsTheIdentityBack()
		{
			using (SqlConnection connection = Open())
				Scalar(connection, "DROP TABLE IF EXISTS sqls_cust; CREATE TABLE sqls_cust (id serial PRIMARY KEY, name varchar(40), active boolean, rate double precision);" +
					"INSERT INTO sqls_cust (name) VALUES ('Ann'), ('Bob')");
			Schema schema = new Schema();
			C1SqlServerConnection sqlConnection = new C1SqlServerConnection(schema);
			sqlConnection.Name = "sql";
			sqlConnection.ConnectionString = PgSchema.TdsConnectionString;
			// Fields are given as triples of field name, column name and type.
			DbTable customers = PgSchema.AddTable(schema, sqlConnection, "Customers", "sqls_cust", "Id", "id", typeof(int), "Name", "name", typeof(string),
				"Active", "active", typeof(bool), "Rate", "rate", typeof(double));
			((DbTableField)customers.Fields["Id"]).AutoIncrement = AutoIncrementEnum.ClientAndServer;
			DataSetDef sales = new DataSetDef(schema);
			sales.Name = "Sales";
			PgSchema.AddView(sales, customers, "Customers");
			C1DataSet dataSet = PgSchema.NewDataSet(schema);
			dataSet.Fill();
			C1DataTable table = dataSet.TableViews["Customers"];
			Assert.Equal(new object[] { "Ann", "Bob" }, new[] { table.Rows[0]["Name"], table.Rows[1]["Name"] });

			// Cy is added through AddNew, value assignments and EndEdit; Bob is never given an
			// active value and stays NULL there.
			C1DataRow cy = table.AddNew();
			cy["Name"] = "Cy";
			cy["Active"] = true;
			cy["Rate"] = 2.5;
			cy.EndEdit();
			table.Rows[0]["Active"] = false;
			table.Rows[0]["Rate"] = 0.25;
			// Update inserts Cy and writes Ann's changes. Setup inserted two rows, so the serial
			// column gives Cy id 3, and that value is read back into the row.
			dataSet.Update();
			Assert.Equal(3, cy["Id"]);
			// active IS NOT NULL filters out Bob, leaving only the rows that were written. The
			// booleans come back as f and t.
			using (SqlConnection connection = Open())
				Assert.Equal("1|Ann|f|0.25 3|Cy|t|2.5", Scalar(connection, "SELECT string_agg(concat_ws('|', [id], [name], [active], [rate]), ' ' ORDER BY [id]) FROM [sqls_cust] WHERE [active] IS NOT NULL"));
		}
	}
}
