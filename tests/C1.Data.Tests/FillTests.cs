/*
 * Fills C1DataSet objects from database tables that each test creates under its own name prefix,
 * then compares the rows as "a|b" strings built by PgSchema.Rows. The schemas come from
 * PgSchema.Build. Their data, as the asserts show, is customers 1 Ann, 2 Bob and 3 Cy, and orders
 * 10 and 11 for customer 1 and order 20 for customer 2. The tests cover plain fills, filters,
 * refills, dynamic connections, XML and failing tables.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using App.Data;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class FillTests
	{
		[Fact]
		public void FillsTableViewsRelationAndComposite()
		{
			PgSchema.CreateTables("filla");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("filla"));
			dataSet.Fill();

			Assert.Equal(new[] { "1|Ann", "2|Bob", "3|Cy" }, PgSchema.Rows(dataSet.TableViews["Customers"], "Id", "Name"));
			Assert.Equal(new[] { "10|1|100", "11|1|110", "20|2|200" }, PgSchema.Rows(dataSet.TableViews["Orders"], "Id", "CustId", "Amount"));
			C1DataRow ann = dataSet.TableViews["Customers"].Rows[0];
			// The CustomerOrders relation gives Ann's child rows, orders 10 and 11.
			Assert.Equal(new[] { 10, 11 }, System.Array.ConvertAll(ann.GetChildRows("CustomerOrders"), r => (int)r["Id"]));
			// Row 2 is Cy, who has no orders.
			Assert.Empty(dataSet.TableViews["Customers"].Rows[2].GetChildRows("CustomerOrders"));
			// The composite view has one row per order joined to its customer, so Cy does not
			// appear.
			Assert.Equal(new[] { "10|Ann|100", "11|Ann|110", "20|Bob|200" }, PgSchema.Rows(dataSet.TableViews["CustOrders"], "OId", "CName", "OAmount"));
		}
	
		/// <summary>A data library class: its public C1SchemaDef field holds the schema.</summary>
		public class SalesLibrary
		{
			/// <summary>
			/// The field is public, and the constructor puts the fillb schema into it; the data set
			/// below reaches the schema only by naming this class.
			/// </summary>
			public C1SchemaDef Schema = new C1SchemaDef();

			public SalesLibrary()
			{
				Schema.SetSchema(PgSchema.Build("fillb"));
			}
		}

		[Fact]
		public void FillsThroughSchemaClassName()
		{
			PgSchema.CreateTables("fillb");
			C1DataSet dataSet = new C1DataSet();
			// No schema object is handed over: the class name, its assembly's name and the
			// data-set definition are enough for Fill to reach the schema.
			dataSet.SchemaClassName = typeof(SalesLibrary).FullName;
			dataSet.DataLibrary = typeof(SalesLibrary).Assembly.GetName().Name;
			dataSet.DataSetDef = "Sales";
			dataSet.Fill();

			Assert.Equal(new[] { "1|Ann", "2|Bob", "3|Cy" }, PgSchema.Rows(dataSet.TableViews["Customers"], "Id", "Name"));
			Assert.Equal(3, dataSet.TableViews["CustOrders"].Rows.Count);
		}

		[Fact]
		public void FillsWithFiltersAndSubsetRaisingFillEvents()
		{
			PgSchema.CreateTables("fillc");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("fillc"));
			List<string> events = new List<string>();
			// The handler records how many conditions the fill received, two here.
			dataSet.BeforeFill += (s, e) => events.Add("before " + e.Filter.Count);
			dataSet.AfterFill += (s, e) => events.Add("after");
			FilterConditions filters = new FilterConditions();
			// Each condition acts on its own table: Amount > 105 keeps orders 11 and 20, Name <>
			// 'Bob' keeps customers 1 and 3, and order 20 stays although it belongs to Bob.
			filters.Add(new FilterCondition(dataSet, "Orders", "[Amount] > 105"));
			filters.Add(new FilterCondition(dataSet, "Customers", "[Name] <> 'Bob'"));
			dataSet.Fill(filters, false);

			Assert.Equal(new[] { "before 2", "after" }, events);
			Assert.Equal(new[] { "1|Ann", "3|Cy" }, PgSchema.Rows(dataSet.TableViews["Customers"], "Id", "Name"));
			Assert.Equal(new[] { "11|110", "20|200" }, PgSchema.Rows(dataSet.TableViews["Orders"], "Id", "Amount"));

			C1DataSet subset = PgSchema.NewDataSet(PgSchema.Build("fillc"));
			// Only the named table is filled: Customers has 3 rows and Orders none.
			subset.Fill(new[] { "Customers" });
			Assert.Equal(3, subset.TableViews["Customers"].Rows.Count);
			Assert.Empty(subset.TableViews["Orders"].Rows);
		}

		[Fact]
		public void RefillReplacesRowsAndResetsBoundLists()
		{
			PgSchema.CreateTables("fillh");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("fillh"));
			dataSet.Fill();
			System.ComponentModel.IBindingList list = (System.ComponentModel.IBindingList)dataSet.TableViews["CustOrders"].GetList();
			List<System.ComponentModel.ListChangedType> changes = new List<System.ComponentModel.ListChangedType>();
			// Subscribed after the first fill, so only the refill's changes are recorded.
			list.ListChanged += (s, e) => changes.Add(e.ListChangedType);
			// The database row is changed behind the data set; the refill has to bring in "Anna"
			// and report a single Reset to the bound list.
			PgSchema.Exec("UPDATE fillh_cust SET name = 'Anna' WHERE id = 1");
			dataSet.Fill();

			Assert.Equal(new[] { System.ComponentModel.ListChangedType.Reset }, changes.ToArray());
			Assert.Equal(new[] { "10|Anna", "11|Anna", "20|Bob" }, PgSchema.Rows(dataSet.TableViews["CustOrders"], "OId", "CName"));
			Assert.Equal(3, dataSet.TableViews["Customers"].Rows.Count);
		}

		[Fact]
		public void FilterOnUnknownFieldIsRefused()
		{
			PgSchema.CreateTables("filld");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("filld"));
			// An unknown field in a filter fails at fill time with ArgumentException.
			Assert.Throws<System.ArgumentException>(() => dataSet.Fill(new FilterCondition(dataSet, "Orders", "[Nothing] > 1"), false));
		}

		[Fact]
		public void FillsSqlTextUnboundTableAndDynamicConnection()
		{
			PgSchema.CreateTables("fille");
			Schema schema = PgSchema.Build("fille");
			// The schema's connection points at a database that is not there; the dynamic
			// connection of the same name replaces it.
			schema.Connections["pg"].ConnectionString = PgSchema.ConnectionString.Replace("Database=", "Database=fill_absent_");
			// Arguments after the table name are field name, column name and type, in repeated
			// groups; this table's rows come from its own SELECT text, amounts over 105.
			DbTable big = PgSchema.AddTable(schema, schema.Connections["pg"], "BigOrders", "", "Id", "id", typeof(int), "Amount", "amount", typeof(int));
			big.DataMode = DataModeEnum.SqlBased;
			big.SelectCommandText = "SELECT id, amount FROM fille_ord WHERE amount > 105";
			// Extra has no connection and is unbound, so its rows come only from the BeforeFetch
			// handler below.
			DbTable extra = PgSchema.AddTable(schema, null, "Extra", "", "Id", "id", typeof(int), "Note", "note", typeof(string));
			extra.DataMode = DataModeEnum.Unbound;
			DataSetDef sales = (DataSetDef)schema.DataSetDefs["Sales"];
			PgSchema.AddView(sales, big, "BigOrders");
			PgSchema.AddView(sales, extra, "Extra");

			C1DataSet dataSet = PgSchema.NewDataSet(schema);
			// The dynamic connection carries the name "pg"; Customers filling with 3 rows shows it
			// took the broken connection's place.
			dataSet.DynamicConnections.Add(PgSchema.CreateConnection(null, "pg"));
			C1DataSetLogic logic = new C1DataSetLogic();
			logic.DataSetDef = "Sales";
			C1.Data.Design.DesignTimeHelper.SetSchema(logic, dataSet.SchemaDef);
			logic.BeforeFetch += (s, e) =>
			{
				if (e.TableView != null && e.TableView.Name == "Extra")
				{
					// The reader's columns are named like the database columns given to AddTable,
					// id and note.
					DataTable rows = new DataTable();
					rows.Columns.Add("id", typeof(int));
					rows.Columns.Add("note", typeof(string));
					rows.Rows.Add(7, "seven");
					e.Reader = rows.CreateDataReader();
				}
			};
			dataSet.Fill();

			Assert.Equal(new[] { "11|110", "20|200" }, PgSchema.Rows(dataSet.TableViews["BigOrders"], "Id", "Amount"));
			Assert.Equal(new[] { "7|seven" }, PgSchema.Rows(dataSet.TableViews["Extra"], "Id", "Note"));
			Assert.Equal(3, dataSet.TableViews["Customers"].Rows.Count);
		}

		[Fact]
		public void XmlRoundTripAndRowsSuppliedByCode()
		{
			PgSchema.CreateTables("fillf");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("fillf"));
			dataSet.Fill();
			MemoryStream xml = new MemoryStream();
			dataSet.WriteXml(xml);

			C1DataSet copy = PgSchema.NewDataSet(PgSchema.Build("fillf"));
			// The copy is set up by FillInternal with an empty filter set before the XML rows are
			// read into it; afterwards its rows and relation children must equal the original's.
			copy.FillInternal(new FilterConditions(), false, false, null);
			copy.ReadXml(new MemoryStream(xml.ToArray()));
			Assert.Equal(PgSchema.Rows(dataSet.TableViews["Orders"], "Id", "CustId", "Amount"), PgSchema.Rows(copy.TableViews["Orders"], "Id", "CustId", "Amount"));
			Assert.Equal(PgSchema.Rows(dataSet.TableViews["CustOrders"], "OId", "CName"), PgSchema.Rows(copy.TableViews["CustOrders"], "OId", "CName"));
			Assert.Equal(2, copy.TableViews["Customers"].Rows[0].GetChildRows("CustomerOrders").Length);

			// A row is added straight to the storage table, between StorageChangeBegin and
			// StorageChangeEnd.
			copy.Tables["Customers"].StorageDataTable.Rows.Add(4, "Dee");
			copy.StorageChangeBegin();
			copy.StorageChanged(true);
			ArrayList customers = copy.GetDefaultTableViewRows("Customers");
			Assert.Equal(4, customers.Count);
			// Of the 4 rows, Ann and Bob are dropped and the rest set as the view's rows, leaving
			// Cy and Dee; Orders keeps all 3 rows.
			customers.RemoveRange(0, 2);
			copy.SetTableViewRows("Customers", customers, "");
			copy.StorageChangeEnd();
			Assert.Equal(new[] { "3|Cy", "4|Dee" }, PgSchema.Rows(copy.TableViews["Customers"], "Id", "Name"));
			Assert.Equal(3, copy.TableViews["Orders"].Rows.Count);
		}

		[Fact]
		public void MissingTableRaisesDbAccessException()
		{
			PgSchema.CreateTables("fillg");
			// Orders no longer exists in the database, so filling it fails.
			PgSchema.Exec("DROP TABLE IF EXISTS fillg_ord");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("fillg"));
			Assert.Throws<DbAccessException>(() => dataSet.Fill());

			C1DataSet bound = PgSchema.NewDataSet(PgSchema.Build("fillg"));
			System.Exception error = null;
			// The error handler records the exception and sets Skip; GetList does not throw, and
			// the exception reaches the handler.
			bound.Error += (s, e) => { error = e.Error; e.Status = DataSetEventStatusEnum.Skip; };
			((System.ComponentModel.IListSource)bound).GetList();
			Assert.IsType<DbAccessException>(error);
		}
	}
}
