/*
 * Tests editing a filled data set and writing it back to PostgreSQL tables. It covers inserts with
 * server-assigned keys, deletes, concurrency conflicts answered through UpdateError, rollback and
 * retry, rejecting and accepting changes, field and row errors, field change events, updating
 * named tables, data set logic events and deferred execution. Each test uses its own table prefix
 * so the tests don't collide. CreateSerialTables drops and recreates the tables, so it must run
 * before the schema is built and filled.
 */
using System;
using System.Collections.Generic;
using App.Data;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class UpdateTests
	{
		/// <summary>The tables of PgSchema.CreateTables with serial keys (next values 100 and 1000).</summary>
		private static void CreateSerialTables(string prefix)
		{
			// The rows are inserted with explicit ids, which does not advance the sequences.
			// setval to 99 and 999 is what makes the next server keys 100 and 1000.
			PgSchema.Exec("DROP TABLE IF EXISTS " + prefix + "_ord; DROP TABLE IF EXISTS " + prefix + "_cust;" +
				"CREATE TABLE " + prefix + "_cust (id serial PRIMARY KEY, name varchar(40));" +
				"CREATE TABLE " + prefix + "_ord (id serial PRIMARY KEY, cust_id int, amount int);" +
				"INSERT INTO " + prefix + "_cust VALUES (1, 'Ann'), (2, 'Bob'), (3, 'Cy');" +
				"INSERT INTO " + prefix + "_ord VALUES (10, 1, 100), (11, 1, 110), (20, 2, 200);" +
				"SELECT setval('" + prefix + "_cust_id_seq', 99); SELECT setval('" + prefix + "_ord_id_seq', 999);");
		}

		/// <summary>
		/// Makes Id in Customers and Orders a client and server auto-increment counting down from
		/// -1. Rows added in memory get -1, -2 and so on, which can't clash with the positive
		/// database keys until Update replaces them.
		/// </summary>
		private static Schema SerialSchema(string prefix)
		{
			Schema schema = PgSchema.Build(prefix);
			foreach (string table in new[] { "Customers", "Orders" })
			{
				DbTableField id = (DbTableField)schema.Tables[table].Fields["Id"];
				id.AutoIncrement = AutoIncrementEnum.ClientAndServer;
				id.AutoIncrementSeed = -1;
				id.AutoIncrementStep = -1;
			}
			return schema;
		}

		[Fact]
		public void AddEditDeleteThenUpdateWritesTheDatabase()
		{
			CreateSerialTables("upda");
			C1DataSet dataSet = PgSchema.NewDataSet(SerialSchema("upda"));
			dataSet.Fill();
			C1DataTable customers = dataSet.TableViews["Customers"];
			C1DataTable orders = dataSet.TableViews["Orders"];

			C1DataRow dee = customers.AddNew();
			dee["Name"] = "Dee";
			dee.EndEdit();
			foreach (int amount in new[] { 300, 310 })
			{
				C1DataRow order = orders.AddNew();
				// The order takes Dee's temporary negative Id. After Update the database shows
				// cust_id 100, so the server key reached the child rows before they were written.
				order["CustId"] = dee["Id"];
				order["Amount"] = amount;
				order.EndEdit();
			}
			// Rows[1] of Customers is Bob. Rows[2] of Orders is order 20, which the delete removes
			// from the database.
			customers.Rows[1]["Name"] = "Bobby";
			orders.Rows[2].Delete();
			Assert.Equal(DataRowStateEnum.Added, dee.RowState);
			dataSet.Update();

			// Dee got 100 and her two orders got 1000 and 1001 from the sequences that
			// CreateSerialTables set.
			Assert.Equal(new[] { "1|Ann", "2|Bobby", "3|Cy", "100|Dee" }, PgSchema.Query("SELECT id, name FROM upda_cust ORDER BY id"));
			Assert.Equal(new[] { "10|1|100", "11|1|110", "1000|100|300", "1001|100|310" }, PgSchema.Query("SELECT id, cust_id, amount FROM upda_ord ORDER BY id"));
			Assert.Equal(100, dee["Id"]);
			Assert.Equal(DataRowStateEnum.Unchanged, dee.RowState);
			// The child rows stay linked to Dee through the relation CustomerOrders after her key
			// changes from negative to 100.
			Assert.Equal(new[] { 1000, 1001 }, Array.ConvertAll(dee.GetChildRows("CustomerOrders"), r => (int)r["Id"]));
			Assert.False(dataSet.HasChanges());
		}

		[Fact]
		public void ConcurrencyConflictGoesToUpdateErrorWhoseChoiceIsFollowed()
		{
			CreateSerialTables("updb");
			Schema schema = SerialSchema("updb");
			C1DataSet dataSet = PgSchema.NewDataSet(schema);
			dataSet.Fill();
			C1DataRow bob = dataSet.TableViews["Customers"].Rows[1];
			// The name is changed in the database behind the data set, so the update that locates
			// Bob by his original values finds no row.
			PgSchema.Exec("UPDATE updb_cust SET name = 'Robert' WHERE id = 2");
			bob["Name"] = "Bobby";
			List<string> seen = new List<string>();
			DataSetEventStatusEnum choice = DataSetEventStatusEnum.Skip;
			// The handler records the status it was given, whether Error is null and the row
			// error, then answers with the current choice.
			dataSet.UpdateError += (s, e) => { seen.Add(e.Status + " " + (e.Error == null) + " " + bob.RowError); e.Status = choice; };

			dataSet.Update();
			// Skip leaves the row Modified with its error set, and Update returns without
			// throwing.
			Assert.Equal(new[] { "ErrorsOccured True " + MessageStrings.RowNotFoundForUpdate }, seen);
			Assert.Equal(DataRowStateEnum.Modified, bob.RowState);
			Assert.True(dataSet.HasErrors);
			C1DataRow[] errors = dataSet.Tables["Customers"].GetErrors();
			Assert.Equal(new object[] { 2, MessageStrings.RowNotFoundForUpdate }, new[] { errors[0]["Id"], errors[0].RowError });

			// Answering ErrorsOccured makes Update throw instead, and the database still holds
			// Robert.
			choice = DataSetEventStatusEnum.ErrorsOccured;
			OperationFailureException error = Assert.Throws<OperationFailureException>(() => dataSet.Update());
			Assert.Equal(MessageStrings.RowNotFoundForUpdate, error.Message);
			Assert.Equal(new[] { "2|Robert" }, PgSchema.Query("SELECT id, name FROM updb_cust WHERE id = 2"));

			// Located by its key only, the row is found and overwritten.
			((DbTable)schema.Tables["Customers"]).UpdateLocateMode = TableUpdateLocateModeEnum.PrimaryKey;
			dataSet.Update();
			Assert.Equal(new[] { "2|Bobby" }, PgSchema.Query("SELECT id, name FROM updb_cust WHERE id = 2"));
		}

		[Fact]
		public void FailedStatementRollsBackAndRetryFollowsTheHandler()
		{
			CreateSerialTables("updc");
			// The check constraint makes the database reject an order with amount -5.
			PgSchema.Exec("ALTER TABLE updc_ord ADD CHECK (amount >= 0)");
			C1DataSet dataSet = PgSchema.NewDataSet(SerialSchema("updc"));
			dataSet.Fill();
			dataSet.TableViews["Customers"].Rows[0]["Name"] = "Anna";
			C1DataRow order = dataSet.TableViews["Orders"].AddNew();
			order["CustId"] = 1;
			order["Amount"] = -5;
			order.EndEdit();
			List<string> seen = new List<string>();
			dataSet.UpdateError += (s, e) =>
			{
				// When the handler runs, a separate query still reads Ann, so the change to Anna
				// is not visible yet. The handler then fixes the amount and answers Continue.
				seen.Add(e.Error.GetType().Name + " " + string.Join(",", PgSchema.Query("SELECT name FROM updc_cust WHERE id = 1")));
				order["Amount"] = 5;
				e.Status = DataSetEventStatusEnum.Continue;
			};
			// After the handler answers Continue, both changes are written: Anna and the order
			// with amount 5.
			dataSet.Update();

			Assert.Equal(new[] { "DbAccessException Ann" }, seen);
			Assert.Equal(new[] { "Anna" }, PgSchema.Query("SELECT name FROM updc_cust WHERE id = 1"));
			// id > 100 selects only the new order, whose key came from the sequence that starts at
			// 1000.
			Assert.Equal(new[] { "1|5" }, PgSchema.Query("SELECT cust_id, amount FROM updc_ord WHERE id > 100"));
			Assert.False(dataSet.HasChanges());
		}

		[Fact]
		public void RejectChangesErrorsAndCancelEdit()
		{
			CreateSerialTables("updd");
			C1DataSet dataSet = PgSchema.NewDataSet(SerialSchema("updd"));
			dataSet.Fill();
			C1DataTable customers = dataSet.Tables["Customers"];
			C1DataRow ann = customers.Rows[0];
			ann["Name"] = "Anne";
			// The new row is never ended with EndEdit, and RejectChanges drops it along with the
			// edit and the delete.
			customers.AddNew()["Name"] = "Dee";
			customers.Rows[2].Delete();
			Assert.True(dataSet.HasChanges(DataRowStateEnum.Modified));
			Assert.True(dataSet.HasChanges(DataRowStateEnum.Deleted));
			// The original version still holds the loaded value while the current one is Anne.
			Assert.Equal("Ann", ann["Name", DataRowVersionEnum.Original]);
			dataSet.RejectChanges();
			Assert.False(dataSet.HasChanges());
			Assert.Equal(new[] { "1|Ann", "2|Bob", "3|Cy" }, PgSchema.Rows(customers, "Id", "Name"));
			// The row is fetched again after RejectChanges rather than reusing the earlier
			// reference.
			ann = customers.Rows[0];
			ann["Name"] = "Anne";
			dataSet.AcceptChanges();
			Assert.False(dataSet.HasChanges());
			// AcceptChanges makes the current value the original one.
			Assert.Equal("Anne", ann["Name", DataRowVersionEnum.Original]);

			C1DataRow bob = customers.Rows[1];
			// A field error and a row error put Bob in GetErrors; ClearErrors removes both, and
			// HasErrors becomes false.
			bob.SetFieldError("Name", "too short");
			bob.RowError = "check";
			Assert.Equal("too short", bob.GetFieldError("Name"));
			Assert.Equal(new[] { "Name" }, Array.ConvertAll(bob.GetFieldsInError(), f => f.Name));
			Assert.Equal(new[] { bob }, customers.GetErrors());
			bob.ClearErrors();
			Assert.Empty(customers.GetErrors());
			Assert.False(dataSet.HasErrors);

			bob.BeginEdit();
			bob["Name"] = "Bobby";
			Assert.Equal("Bobby", bob["Name"]);
			// CancelEdit restores the value from before BeginEdit, and nothing counts as changed.
			bob.CancelEdit();
			Assert.Equal("Bob", bob["Name"]);
			Assert.False(dataSet.HasChanges());
		}

		[Fact]
		public void BeforeFieldChangeSetsTheValueThatAfterFieldChangeSees()
		{
			CreateSerialTables("upde");
			C1DataSet dataSet = PgSchema.NewDataSet(SerialSchema("upde"));
			dataSet.Fill();
			C1DataTableSource source = new C1DataTableSource();
			source.DataSet = dataSet;
			source.TableView = "Customers";
			List<string> seen = new List<string>();
			// BeforeFieldChange can replace the incoming value; this handler appends an
			// exclamation mark.
			source.BeforeFieldChange += (s, e) => e.NewValue = e.NewValue + "!";
			source.AfterFieldChange += (s, e) => seen.Add(e.OldValue + ">" + e.NewValue + " " + e.Row["Name"]);
			// Setting the value through the data set's table view still raises the events of the
			// source bound to that view. AfterFieldChange sees old Ann, new Anna! and a row that
			// already holds Anna!.
			dataSet.TableViews["Customers"].Rows[0]["Name"] = "Anna";
			Assert.Equal(new[] { "Ann>Anna! Anna!" }, seen);
			Assert.Equal("Anna!", dataSet.Tables["Customers"].Rows[0]["Name"]);
		}

		[Fact]
		public void UpdateOfNamedTableWritesOnlyThatTable()
		{
			CreateSerialTables("updf");
			// Notes has a plain int key, not serial, and is added to the Sales definition beside
			// the tables from PgSchema.Build.
			PgSchema.Exec("DROP TABLE IF EXISTS updf_note; CREATE TABLE updf_note (id int PRIMARY KEY, note varchar(40)); INSERT INTO updf_note VALUES (1, 'one')");
			Schema schema = SerialSchema("updf");
			DbTable notes = PgSchema.AddTable(schema, schema.Connections["pg"], "Notes", "updf_note", "Id", "id", typeof(int), "Note", "note", typeof(string));
			PgSchema.AddView((DataSetDef)schema.DataSetDefs["Sales"], notes, "Notes");
			C1DataSet dataSet = PgSchema.NewDataSet(schema);
			dataSet.Fill();
			dataSet.TableViews["Notes"].Rows[0]["Note"] = "first";
			dataSet.TableViews["Customers"].Rows[2]["Name"] = "Cyd";
			// Update with a list of table names writes Notes only; the change to Cy stays pending
			// as Modified.
			dataSet.Update(new[] { "Notes" });

			Assert.Equal(new[] { "first" }, PgSchema.Query("SELECT note FROM updf_note"));
			Assert.Equal(new[] { "Cy" }, PgSchema.Query("SELECT name FROM updf_cust WHERE id = 3"));
			Assert.Equal(DataRowStateEnum.Unchanged, dataSet.Tables["Notes"].Rows[0].RowState);
			Assert.Equal(DataRowStateEnum.Modified, dataSet.Tables["Customers"].Rows[2].RowState);
			// Customers is joined one-to-many in the composite table CustOrders.
			OperationFailureException error = Assert.Throws<OperationFailureException>(() => dataSet.Update(new[] { "Customers" }));
			Assert.IsType<InvalidDataOperationException>(error.InnerException);

			C1DataTable notesTable = dataSet.Tables["Notes"];
			notesTable.Rows[0]["Note"] = "uno";
			// Table-level RejectChanges and AcceptChanges work on Notes. AcceptChanges on
			// Customers throws the same exception type as its update did.
			notesTable.RejectChanges();
			Assert.Equal("first", notesTable.Rows[0]["Note"]);
			notesTable.Rows[0]["Note"] = "uno";
			notesTable.AcceptChanges();
			Assert.Equal(DataRowStateEnum.Unchanged, notesTable.Rows[0].RowState);
			Assert.Throws<InvalidDataOperationException>(() => dataSet.Tables["Customers"].AcceptChanges());
		}

		[Fact]
		public void DataSetLogicSeesTheUpdate()
		{
			CreateSerialTables("updg");
			C1DataSet dataSet = PgSchema.NewDataSet(SerialSchema("updg"));
			// The logic component is pointed at Sales and given the data set's schema before Fill,
			// so it receives this data set's update events.
			C1DataSetLogic logic = new C1DataSetLogic();
			logic.DataSetDef = "Sales";
			C1.Data.Design.DesignTimeHelper.SetSchema(logic, dataSet.SchemaDef);
			List<string> seen = new List<string>();
			logic.BeforeUpdate += (s, e) => seen.Add("before " + string.Join(",", PgSchema.Query("SELECT amount FROM updg_ord WHERE id = 20")));
			// AfterUpdate reports Continue and no error, and by then the database already holds
			// 250.
			logic.AfterUpdate += (s, e) => seen.Add("after " + e.Status + " " + (e.Error == null) + " " + string.Join(",", PgSchema.Query("SELECT amount FROM updg_ord WHERE id = 20")));
			dataSet.Fill();
			// Rows[2] of Orders is order 20, whose amount is 200 before the update.
			dataSet.TableViews["Orders"].Rows[2]["Amount"] = 250;
			dataSet.Update();

			Assert.Equal(new[] { "before 200", "after Continue True 250" }, seen);
			Assert.Equal(new[] { "250" }, PgSchema.Query("SELECT amount FROM updg_ord WHERE id = 20"));
		}

		[Fact]
		public void DeferredModeRunsWhatAHandlerDoesAfterTheRunningAction()
		{
			// Plain tables without serial keys are enough here, since this test never writes to
			// the database.
			PgSchema.CreateTables("updh");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("updh"));
			dataSet.Fill();
			C1DataTableSource source = new C1DataTableSource();
			source.DataSet = dataSet;
			source.TableView = "Orders";
			List<string> seen = new List<string>();
			source.AfterFieldChange += (s, e) =>
			{
				if (e.Field.Name == "Amount")
				{
					// Assigning CustId inside the handler starts a nested change while the change
					// of Amount is still running.
					e.Row["CustId"] = 3;
					seen.Add(dataSet.ExecutionMode + " " + e.Row["CustId"]);
				}
			};
			C1DataTable orders = dataSet.TableViews["Orders"];
			// In the default immediate mode the nested assignment takes effect at once, so the
			// handler reads 3.
			orders.Rows[0]["Amount"] = 1;
			// In deferred mode the assignment waits until the running change of Amount finishes.
			// The handler still reads order 20's cust_id 2, and the row holds 3 afterwards.
			dataSet.PushExecutionMode(ExecutionModeEnum.Deferred);
			orders.Rows[2]["Amount"] = 2;
			dataSet.PopExecutionMode();

			Assert.Equal(new[] { "Immediate 3", "Deferred 2" }, seen);
			Assert.Equal(3, orders.Rows[2]["CustId"]);
		}
	}
}
