/*
 * Checks calculated table-view fields and aggregate Compute calls on the Sales data set that
 * PgSchema builds over freshly created tables. AddCalculated attaches a typed field with an
 * expression to a named table view of the schema. This is done before the data set is made from
 * the schema, so the field exists when the data set is filled. The expressions read other fields,
 * original values, and parent and child rows.
 */
using System;
using System.Collections.Generic;
using App.Data;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class CalculationTests
	{
		private static TableViewField AddCalculated(Schema schema, string view, string name, Type type, string expression)
		{
			TableViewField field = new TableViewField(schema.DataSetDefs["Sales"].TableViews[view]);
			field.Name = name;
			field.Type = type;
			field.CalculationExpression = expression;
			return field;
		}

		[Fact]
		public void CalculatedFieldsFollowTheFieldsTheyRead()
		{
			PgSchema.CreateTables("calca");
			Schema schema = PgSchema.Build("calca");
			// Was reads the value as filled. Big is computed only for rows whose Amount exceeds
			// 150 and is DBNull otherwise. Total sums each customer's orders and raises
			// field-change events when it changes.
			AddCalculated(schema, "Orders", "Twice", typeof(int), "Amount * 2");
			AddCalculated(schema, "Orders", "Was", typeof(int), "Original(Amount)");
			AddCalculated(schema, "Orders", "Big", typeof(string), "'big ' + Parent(CustomerOrders).Name").CalculationCondition = "Amount > 150";
			// Each table reads the other: the rowsets pass changes both ways.
			AddCalculated(schema, "Customers", "Total", typeof(long), "Sum(Child(CustomerOrders).Amount)").CalculationFireEvent = true;
			C1DataSet dataSet = PgSchema.NewDataSet(schema);
			dataSet.Fill();
			C1DataTable orders = dataSet.TableViews["Orders"];
			C1DataTable customers = dataSet.TableViews["Customers"];

			// Order 10 starts at 100, giving Twice 200, Ann's Total 100 + 110 = 210 as a long, and
			// a null Big because 100 is not above 150. Order 20's 200 passes, giving "big Bob".
			Assert.Equal(new object[] { 100, 200, 210L, DBNull.Value, "big Bob" }, new[] { orders.Rows[0]["Was"], orders.Rows[0]["Twice"], customers.Rows[0]["Total"], orders.Rows[0]["Big"], orders.Rows[2]["Big"] });
			C1DataTableSource source = new C1DataTableSource();
			source.DataSet = dataSet;
			source.TableView = "Customers";
			List<string> events = new List<string>();
			source.AfterFieldChange += (s, e) => events.Add(e.Field.Name + " " + e.NewValue);
			// Setting 170 on order 10 recomputes Twice to 340 and Ann's Total to 170 + 110 = 280,
			// while Was keeps the filled 100. Big now passes its condition and shows Ann's name.
			orders.Rows[0]["Amount"] = 170;
			Assert.Equal(new object[] { 340, 100, 280L, "big Ann" }, new[] { orders.Rows[0]["Twice"], orders.Rows[0]["Was"], customers.Rows[0]["Total"], orders.Rows[0]["Big"] });
			Assert.Equal(new[] { "Total 280" }, events);
			// Renaming the parent customer changes Big on its child order 20.
			customers.Rows[1]["Name"] = "Robert";
			// A second read finds the values valid (their stamps are rowset timestamps).
			Assert.Equal(new object[] { "big Robert", 100 }, new[] { orders.Rows[2]["Big"], orders.Rows[0]["Was"] });
		}

		[Fact]
		public void ComputeAggregatesOverAFilter()
		{
			PgSchema.CreateTables("calcb");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("calcb"));
			dataSet.Fill();
			C1DataTable orders = dataSet.TableViews["Orders"];

			// Customer 1's orders, 100 and 110, sum to 210 with a count of 2.
			Assert.Equal(210L, orders.Compute("Sum(Amount)", typeof(long), "CustId = 1"));
			Assert.Equal(2, orders.Compute("Count(Amount)", typeof(int), "CustId = 1"));
			// The term types: Count gives int whatever it counts, Sum the widened integer.
			Assert.Equal(new object[] { 3, 410L }, new[] { dataSet.TableViews["Customers"].Compute("Count(Name)", typeof(object), null), orders.Compute("Sum(Amount)", typeof(object), null) });
			// The mean of 100, 110 and 200 is 136.67, returned as 136 when an int is requested;
			// Min is 100 and Max is 200.
			Assert.Equal(new object[] { 136, 100, 200 }, new[] { orders.Compute("Avg(Amount)", typeof(int), null), orders.Compute("Min(Amount)", typeof(int), null), orders.Compute("Max(Amount)", typeof(int), null) });
			// Variance of 100, 110, 200 (over n - 1): 3033.33; its root 55.08 (integer values give integers).
			Assert.Equal(new object[] { 3033, 55 }, new[] { orders.Compute("Var(Amount)", typeof(int), null), orders.Compute("StDev(Amount)", typeof(int), null) });
			// Avg divides by the count of values that are not null: (110 + 200) / 2.
			orders.Rows[0]["Amount"] = DBNull.Value;
			Assert.Equal(155, orders.Compute("Avg(Amount)", typeof(int), null));
		}
	}
}
