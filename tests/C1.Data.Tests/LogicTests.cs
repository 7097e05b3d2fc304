/*
 * Exercises the business-logic layer against PostgreSQL tables rebuilt per test under its own
 * prefix. It covers constraints at field, table-view and record level, relation rules switched by
 * EnforceConstraints, the order of table-logic events around edit, add, delete and update, rows
 * built from a prototype class, and data-set logic that rewrites the fetch SQL. Each test follows
 * the same sequence: CreateTables, then Build, then NewDataSet, with handlers and constraints
 * attached before Fill.
 */
using System;
using System.Collections.Generic;
using App.Data;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class LogicTests
	{
		/// <summary>
		/// Builds a ConstraintInfo from its three parts; the tests pass an empty condition for the
		/// first two constraints.
		/// </summary>
		private static ConstraintInfo Constraint(string expression, string condition, string error)
		{
			ConstraintInfo info = new ConstraintInfo();
			info.Expression = expression;
			info.Condition = condition;
			info.ErrorDescription = error;
			return info;
		}

		[Fact]
		public void ConstraintsRejectBadValuesWithTheirDescription()
		{
			PgSchema.CreateTables("logicc");
			Schema schema = PgSchema.Build("logicc");
			TableView orders = schema.DataSetDefs["Sales"].TableViews["Orders"];
			// One constraint sits on the schema table's field and the other on the Orders view's
			// field level, so both places are checked on assignment.
			schema.Tables["Orders"].Fields["Amount"].Constraints.Add(Constraint("Amount > 0", "", "positive amount"));
			orders.ConstraintsFieldLevel.Add(Constraint("Amount <> 13", "", "unlucky"));
			// Record level, checked when the edit ends; the condition limits it to customers other than 1.
			orders.ConstraintsRecordLevel.Add(Constraint("Amount < 500", "CustId <> 1", "big orders for Ann only"));
			C1DataSet dataSet = PgSchema.NewDataSet(schema);
			dataSet.Fill();
			// In the fill order of CreateTables' rows, Rows[2] is order 20 of customer 2 with
			// amount 200.
			C1DataRow bobs = dataSet.TableViews["Orders"].Rows[2];

			// Field-level constraints fire on the assignment itself, without BeginEdit, and a
			// rejected value leaves 200 in place, as the next asserts show.
			Assert.Equal("positive amount", Assert.Throws<ConstraintException>(() => bobs["Amount"] = -5).Message);
			Assert.Equal("unlucky", Assert.Throws<ConstraintException>(() => bobs["Amount"] = 13).Message);
			Assert.Equal(200, bobs["Amount"]);
			// The record-level check waits for EndEdit: 600 breaks Amount < 500, and CustId 2
			// meets the condition, so it throws; CancelEdit then restores 200.
			bobs.BeginEdit();
			bobs["Amount"] = 600;
			Assert.Equal("big orders for Ann only", Assert.Throws<ConstraintException>(() => bobs.EndEdit()).Message);
			bobs.CancelEdit();
			// Order 10 belongs to customer 1, so the condition is false and 600 passes, leaving
			// the row Modified.
			C1DataRow anns = dataSet.TableViews["Orders"].Rows[0];
			anns.BeginEdit();
			anns["Amount"] = 600;
			anns.EndEdit();
			Assert.Equal(new object[] { 200, 600, DataRowStateEnum.Modified }, new object[] { bobs["Amount"], anns["Amount"], anns.RowState });
		}

		[Fact]
		public void RelationRulesFollowEnforceConstraints()
		{
			PgSchema.CreateTables("logicd");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("logicd"));
			dataSet.Fill();
			C1DataTable orders = dataSet.TableViews["Orders"];
			C1DataRow orphan = orders.AddNew();
			orphan["Id"] = 50;
			// No customer 99 exists, so the relation rejects the assignment at once; CancelEdit
			// then drops the unfinished row.
			Assert.Throws<System.Data.InvalidConstraintException>(() => orphan["CustId"] = 99);
			orphan.CancelEdit();
			// Changing customer 2's key to 7 carries over to its order 20, the third Orders row.
			dataSet.TableViews["Customers"].Rows[1]["Id"] = 7;
			Assert.Equal(7, orders.Rows[2]["CustId"]);

			// With EnforceConstraints off, the orphan with CustId 98 ends its edit and stays
			// Added.
			dataSet.EnforceConstraints = false;
			orphan = orders.AddNew();
			orphan["Id"] = 51;
			orphan["CustId"] = 98;
			orphan.EndEdit();
			Assert.Equal(new object[] { 98, DataRowStateEnum.Added }, new object[] { orphan["CustId"], orphan.RowState });
		}

		[Fact]
		public void TableLogicSeesItsRowsAndTheirUpdate()
		{
			PgSchema.CreateTables("logice");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("logice"));
			// The logic is bound to Orders through the data set's own SchemaDef, and every handler
			// is attached before Fill.
			C1TableLogic logic = new C1TableLogic();
			logic.Table = "Orders";
			logic.SchemaComponent = dataSet.SchemaDef;
			List<string> seen = new List<string>();
			logic.BeforeFieldChange += (s, e) =>
			{
				seen.Add("BeforeFieldChange " + e.Field.Name + " " + e.NewValue);
				// Replacing NewValue changes what gets stored: -3 becomes 0, which
				// AfterFieldChange reports as 100>0.
				if (e.Field.Name == "Amount" && (int)e.NewValue < 0)
					e.NewValue = 0;
			};
			logic.AfterFieldChange += (s, e) => seen.Add("AfterFieldChange " + e.OldValue + ">" + e.NewValue);
			// These events share RowChangeEventHandler and are attached through BaseLogic by name;
			// each handler records the event and the sender table's name.
			foreach (string name in new[] { "AfterChanges", "BeforeAddNew", "AfterAddNew", "BeforeBeginEdit", "AfterBeginEdit", "BeforeEndEdit", "AfterEndEdit", "AfterEndAddNew", "BeforeDelete", "AfterDelete" })
			{
				string n = name;
				typeof(BaseLogic).GetEvent(n).AddEventHandler(logic, new RowChangeEventHandler((s, e) => seen.Add(n + " " + ((C1DataTable)s).Name)));
			}
			logic.BeforeUpdateRow += (s, e) => seen.Add("BeforeUpdateRow " + e.Row.RowState);
			logic.AfterUpdateRow += (s, e) => seen.Add("AfterUpdateRow " + e.Status + " " + e.SqlStatus);
			dataSet.Fill();
			C1DataTable orders = dataSet.TableViews["Orders"];

			orders.Rows[0].BeginEdit();
			orders.Rows[0]["Amount"] = -3;
			orders.Rows[0].EndEdit();
			Assert.Equal(new[] { "BeforeBeginEdit Orders", "AfterBeginEdit Orders", "BeforeFieldChange Amount -3", "AfterFieldChange 100>0", "AfterChanges Orders", "BeforeEndEdit Orders", "AfterEndEdit Orders" }, seen);
			seen.Clear();
			C1DataRow added = orders.AddNew();
			Assert.Equal(new[] { "BeforeAddNew Orders", "AfterAddNew Orders" }, seen);
			// Setting the third field ends the add-new without an explicit EndEdit, and
			// AfterEndAddNew follows.
			added["Id"] = 30;
			added["CustId"] = 3;
			added["Amount"] = 5;
			Assert.Contains("AfterEndAddNew Orders", seen);
			// An automatic end of add-new that fails on a key already there is reported and not
			// followed by AfterEndAddNew.
			dataSet.Error += (s, e) => { seen.Add("Error " + e.Error.GetType().Name); e.Status = DataSetEventStatusEnum.Skip; };
			C1DataRow duplicate = orders.AddNew();
			seen.Clear();
			// Order id 10 already exists, so the automatic end of add-new breaks the key.
			duplicate["Id"] = 10;
			duplicate["CustId"] = 1;
			duplicate["Amount"] = 1;
			Assert.Contains("Error ConstraintException", seen);
			Assert.DoesNotContain("AfterEndAddNew Orders", seen);
			duplicate.CancelEdit();
			seen.Clear();
			// Rows[1] is order 11.
			orders.Rows[1].Delete();
			Assert.Equal(new[] { "BeforeDelete Orders", "AfterDelete Orders" }, seen);
			seen.Clear();
			// Update sends deletions first, then modifications, then additions, each wrapped in
			// one Before/After pair.
			dataSet.Update();

			Assert.Equal(new[] { "BeforeUpdateRow Deleted", "AfterUpdateRow Continue Succeeded", "BeforeUpdateRow Modified", "AfterUpdateRow Continue Succeeded",
				"BeforeUpdateRow Added", "AfterUpdateRow Continue Succeeded" }, seen);
			// Order 11 is gone, order 10 holds the clamped 0, and the added order 30 holds 5.
			Assert.Equal(new[] { "10|0", "20|200", "30|5" }, PgSchema.Query("SELECT id, amount FROM logice_ord ORDER BY id"));
		}

		/// <summary>A custom row class: the rows of a table view made with its prototype are of this class.</summary>
		public class OrderRow : C1DataRow
		{
			public int Amount { get { return (int)this["Amount"]; } }
		}

		[Fact]
		public void RowsAreMadeFromTheRowPrototype()
		{
			PgSchema.CreateTables("logicg");
			Schema schema = PgSchema.Build("logicg");
			// Passing an OrderRow as the prototype makes the view create its rows as OrderRow;
			// RetrieveFields copies the Orders fields into the view.
			TableView view = new TableView(schema.DataSetDefs["Sales"], schema.Tables["Orders"], new OrderRow());
			view.Name = "TypedOrders";
			view.RetrieveFields();
			C1DataSet dataSet = PgSchema.NewDataSet(schema);
			dataSet.Fill();
			// Rows[1] is order 11, whose amount is 110.
			Assert.Equal(110, ((OrderRow)dataSet.TableViews["TypedOrders"].Rows[1]).Amount);
		}

		[Fact]
		public void DataSetLogicInASchemaRefShapesTheFetch()
		{
			PgSchema.CreateTables("logicf");
			// The data-set logic hangs on a C1SchemaRef added to the data set's SchemaDef, not on
			// the schema itself.
			Schema schema = PgSchema.Build("logicf");
			C1DataSet dataSet = PgSchema.NewDataSet(schema);
			C1SchemaRef schemaRef = new C1SchemaRef();
			C1DataSetLogic logic = new C1DataSetLogic();
			logic.DataSetDef = "Sales";
			logic.SchemaComponent = schemaRef;
			dataSet.SchemaDef.Add(schemaRef);
			List<string> seen = new List<string>();
			logic.BeforeGenerateSql += (s, e) =>
			{
				// Skip with a replaced Sql makes the fetch use this text instead of the generated
				// one; BeforeFetch then sees it, and only amounts 110 and 200 come back.
				if (e.TableView.Name == "Orders")
				{
					e.Sql = "SELECT id, cust_id, amount FROM logicf_ord WHERE amount > 105";
					e.Status = DataSetEventStatusEnum.Skip;
				}
			};
			logic.BeforeFetch += (s, e) => { if (e.TableView != null && e.TableView.Name == "Orders") seen.Add("BeforeFetch " + e.Sql); };
			logic.AfterFetch += (s, e) => { if (e.TableView != null && e.TableView.Name == "Orders") seen.Add("AfterFetch"); };
			dataSet.Fill();

			Assert.Equal(new[] { "BeforeFetch SELECT id, cust_id, amount FROM logicf_ord WHERE amount > 105", "AfterFetch" }, seen);
			C1DataTable orders = dataSet.TableViews["Orders"];
			Assert.Equal(new object[] { 2, 110, 200 }, new[] { orders.Rows.Count, orders.Rows[0]["Amount"], orders.Rows[1]["Amount"] });
		}
	}
}
