using System.Collections.Generic;
using App.Data;
using Xunit;

namespace C1.Data.Tests
{
	public class FillTests
	{
		private static List<string> Rows(C1DataTable table, params string[] fields)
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

		[Fact]
		public void FillsTableViewsRelationAndComposite()
		{
			PgSchema.CreateTables("i5a");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("i5a"));
			dataSet.Fill();

			Assert.Equal(new[] { "1|Ann", "2|Bob", "3|Cy" }, Rows(dataSet.TableViews["Customers"], "Id", "Name"));
			Assert.Equal(new[] { "10|1|100", "11|1|110", "20|2|200" }, Rows(dataSet.TableViews["Orders"], "Id", "CustId", "Amount"));
			C1DataRow ann = dataSet.TableViews["Customers"].Rows[0];
			Assert.Equal(new[] { 10, 11 }, System.Array.ConvertAll(ann.GetChildRows("CustomerOrders"), r => (int)r["Id"]));
			Assert.Empty(dataSet.TableViews["Customers"].Rows[2].GetChildRows("CustomerOrders"));
			Assert.Equal(new[] { "10|Ann|100", "11|Ann|110", "20|Bob|200" }, Rows(dataSet.TableViews["CustOrders"], "OId", "CName", "OAmount"));
		}
	}
}
