/*
 * Tests virtual access mode over a 3000-row table that is fetched in segments instead of all at
 * once. Paged rebuilds the table and a one-view schema under a test-specific prefix. The tests
 * then move through the rows with C1DataTableSource, a WinForms DataGrid, or a plain object whose
 * scroll methods are found by name. They also cover automatic background consolidation and sort
 * and filter done on the server. Pump runs the message loop so that segment fetches queued from
 * events can finish. Held and SegmentCount read back what the table holds at each step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using App.Data;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class VirtualModeTests
	{
		/// <summary>
		/// A table of 3000 rows and the data set definition Paged with its table view Big in the
		/// given access mode. PostgreSQL has no TOP n, so the connection takes the dialect whose
		/// limited fetch stops reading after n rows.
		/// </summary>
		private static C1DataSet Paged(string prefix, DataAccessModeEnum mode, int segmentSize)
		{
			// Ids run from 1 to 3000, and amount is (id * 7) % 1000, so for example id 200 has
			// amount 400.
			PgSchema.Exec("DROP TABLE IF EXISTS " + prefix + "_big; CREATE TABLE " + prefix + "_big (id int PRIMARY KEY, name varchar(20), amount int);" +
				"INSERT INTO " + prefix + "_big SELECT g, 'n' || g, (g * 7) % 1000 FROM generate_series(1, 3000) g;");
			Schema schema = new Schema();
			C1CustomConnection connection = PgSchema.CreateConnection(schema, "pg");
			connection.SqlInfo.Syntax = SqlSyntaxEnum.Oracle;
			DbTable big = PgSchema.AddTable(schema, connection, "Big", prefix + "_big", "Id", "id", typeof(int), "Name", "name", typeof(string), "Amount", "amount", typeof(int));
			DataSetDef paged = new DataSetDef(schema);
			paged.Name = "Paged";
			TableView view = PgSchema.AddView(paged, big, "Big");
			view.DataAccessMode = mode;
			view.VirtualSegmentSize = segmentSize;
			C1SchemaDef schemaDef = new C1SchemaDef();
			schemaDef.SetSchema(schema);
			C1DataSet dataSet = new C1DataSet();
			dataSet.SchemaDef = schemaDef;
			dataSet.DataSetDef = "Paged";
			return dataSet;
		}

		private static C1DataTableSource Source(C1DataSet dataSet)
		{
			C1DataTableSource source = new C1DataTableSource();
			source.DataSet = dataSet;
			source.TableView = "Big";
			return source;
		}

		private static List<int> DbIds(string sql)
		{
			return PgSchema.Query(sql).ConvertAll(int.Parse);
		}

		private static int[] Held(C1DataTable table)
		{
			// Returns the row count, the first id and the last id; the table must hold at least
			// one row.
			return new[] { table.Rows.Count, (int)table.Rows[0]["Id"], (int)table.Rows[table.Rows.Count - 1]["Id"] };
		}

		private static void Pump(int milliseconds)
		{
			// Keeps processing window messages for the given time, sleeping 5 ms between passes.
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(5);
			}
		}

		private static int SegmentCount(C1DataTable table)
		{
			// Reads the private m_allSegments list of the rowset's VirtualRowsetSource by
			// reflection, so it depends on that field's name and type.
			return ((System.Collections.ArrayList)typeof(VirtualRowsetSource).GetField("m_allSegments", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(table.Rowset.Diagram)).Count;
		}

		[Fact]
		public void TableSourceMovesToLastRowAndBackThroughSegments()
		{
			C1DataSet dataSet = Paged("virta", DataAccessModeEnum.Virtual, 100);
			C1DataSetLogic logic = new C1DataSetLogic();
			logic.DataSetDef = "Paged";
			C1.Data.Design.DesignTimeHelper.SetSchema(logic, dataSet.SchemaDef);
			int fetches = 0;
			logic.BeforeFetch += (s, e) => { if (e.TableView != null) fetches++; };
			dataSet.Fill();
			C1DataTable table = dataSet.TableViews["Big"];
			C1DataTableSource source = Source(dataSet);
			// Fill brings only the first segment, ids 1 to 100.
			Assert.Equal(new[] { 100, 1, 100 }, Held(table));

			Assert.True(source.MoveLast());
			Assert.Equal(3000, (int)source.CurrentRow["Id"]);
			// MoveLast swaps in the last segment, ids 2901 to 3000, keeping the held row count at
			// 100.
			Assert.Equal(new[] { 100, 2901, 3000 }, Held(table));
			Assert.True(source.MoveFirst());
			Assert.Equal(new[] { 100, 1, 100 }, Held(table));
			// the fill and the last segment; the first segment came from the cache
			Assert.Equal(2, fetches);

			// Walking all 3000 rows one at a time never holds more than 100 rows or 4 cached
			// segments, and visits every id in order.
			List<int> walked = new List<int>();
			do
			{
				walked.Add((int)source.CurrentRow["Id"]);
				Assert.True(table.Rows.Count <= 100 && dataSet.Tables["Big"].Rows.Count <= 100 && SegmentCount(table) <= 4);
			}
			while (source.MoveNext());
			Assert.Equal(DbIds("SELECT id FROM virta_big ORDER BY id"), walked);
		}

		[Fact]
		public void DataGridOnFormFollowsSegments()
		{
			C1DataSet dataSet = Paged("virtb", DataAccessModeEnum.Virtual, 100);
			// a second paged view of the same table, whose rows stay while the first one moves
			Schema schema = dataSet.SchemaDef.Schema;
			// Big2 is a second virtual view of the same table; it stays at ids 1 to 100 while Big
			// moves.
			TableView second = PgSchema.AddView(schema.DataSetDefs["Paged"], schema.Tables["Big"], "Big2");
			second.DataAccessMode = DataAccessModeEnum.Virtual;
			second.VirtualSegmentSize = 100;
			dataSet.Fill();
			C1DataTable table = dataSet.TableViews["Big"];
			using (Form form = new Form())
			{
				C1DataTableSource source = Source(dataSet);
				source.BindingContextCtrl = form;
				DataGrid grid = new DataGrid();
				grid.DataSource = source;
				form.Controls.Add(grid);
				form.Show();
				Pump(50);

				Assert.True(source.MoveLast());
				Assert.Equal(3000, (int)table.Rows[grid.CurrentRowIndex]["Id"]);
				Assert.Equal(new[] { 100, 1, 100 }, Held(dataSet.TableViews["Big2"]));
				// an edit in the rows that the next segment holds too stays
				table.Rows[9]["Name"] = "edited";
				// near the top of the last segment the grid gets a segment around its row
				grid.CurrentRowIndex = 5;
				// Row 5 of the last segment is id 2906. The refetched segment 2856 to 2955 puts it
				// at index 50, and the edit on id 2910, which was index 9, now appears at index
				// 54.
				Pump(100);
				Assert.Equal(2906, (int)table.Rows[grid.CurrentRowIndex]["Id"]);
				Assert.Equal(2906, (int)source.CurrentRow["Id"]);
				Assert.Equal(new[] { 100, 2856, 2955 }, Held(table));
				Assert.Equal(new object[] { 2910, "edited" }, new[] { table.Rows[54]["Id"], table.Rows[54]["Name"] });
				Assert.True(source.MoveFirst());
				Assert.Equal(1, (int)table.Rows[grid.CurrentRowIndex]["Id"]);
			}
		}

		/// <summary>A grid that scrolls with the virtual source through the methods it looks up by name.</summary>
		public class ScrollingGrid
		{
			/// <summary>
			/// The test sets First to mimic user scrolling; ScrollToRow overwrites it when the
			/// source repositions the grid.
			/// </summary>
			public int First;
			public List<string> Scrolls = new List<string>();

			public int GetVisibleRowCount()
			{
				return 20;
			}

			/// <summary>
			/// Logs each request as row/rowCount so the test can check where the source scrolled
			/// the grid.
			/// </summary>
			public void ScrollToRow(int row, int rowCount)
			{
				First = row;
				Scrolls.Add(row + "/" + rowCount);
			}

			public int GetFirstVisibleRow()
			{
				return First;
			}
		}

		[Fact]
		public void ComplexBoundControlScrollsThroughSegments()
		{
			C1DataSet dataSet = Paged("virtc", DataAccessModeEnum.Virtual, 100);
			dataSet.Fill();
			C1DataTable table = dataSet.TableViews["Big"];
			IC1DataSource shared = ((IC1GetDataSource)Source(dataSet)).GetDataSource();
			ScrollingGrid grid = new ScrollingGrid();
			shared.SetBoundControl(grid, "grid");
			shared.SetVisibleRowCount(20, "grid");
			// twice the rows that fill the grid up to the sync threshold (12%), plus two
			Assert.Equal(334, shared.GetVirtualSegmentSize());

			// the last visible row at the end of the segment means the end of the data
			grid.First = 80;
			// With 20 rows visible from 80, row 99 ends the first segment, so the source jumps to
			// the end. It loads ids 2667 to 3000 and scrolls to 314, whose 20 rows end at the
			// segment's last row.
			shared.BoundControlScrolled();
			Pump(100);
			Assert.Equal(new[] { 334, 2667, 3000 }, Held(table));
			Assert.Equal(new[] { "314/334" }, grid.Scrolls.ToArray());
			grid.First = 0;
			shared.BoundControlScrolled();
			Pump(100);
			Assert.Equal(new[] { 100, 1, 100 }, Held(table));

			// Forty steps of ten rows each must leave the row under the grid's first visible index
			// at id 401, with at most 334 rows held.
			for (int i = 0; i < 40; i++)
			{
				grid.First += 10;
				shared.BoundControlScrolled();
				Pump(40);
			}
			Assert.Equal(401, (int)table.Rows[grid.First]["Id"]);
			Assert.True(table.Rows.Count <= 334);
		}

		[Fact]
		public void AutomaticModeConsolidatesAllRowsInTheBackground()
		{
			// Fill holds ids 1 to 2000 first; the loop then waits up to 150 passes of 100 ms for
			// background consolidation to suspend, after which all 3000 ids must be present in
			// order.
			C1DataSet dataSet = Paged("virtd", DataAccessModeEnum.VirtualAutomatic, 2000);
			dataSet.Fill();
			C1DataTable table = dataSet.TableViews["Big"];
			Assert.Equal(new[] { 2000, 1, 2000 }, Held(table));
			for (int i = 0; i < 150 && !table.Rowset.Diagram.IsSuspended; i++)
				Pump(100);

			List<int> ids = new List<int>();
			foreach (C1DataRow row in table.Rows)
				ids.Add((int)row["Id"]);
			Assert.Equal(DbIds("SELECT id FROM virtd_big ORDER BY id"), ids);
		}

		[Fact]
		public void SortAndFilterRefetchFromServerAndDataViewIsRefused()
		{
			C1DataSet dataSet = Paged("virte", DataAccessModeEnum.Virtual, 100);
			// Both the filter and FillSort go to the server, so the expected order comes from the
			// same query run directly.
			FilterCondition filter = new FilterCondition(dataSet, "Big", "[Amount] >= 500");
			filter.FillSort = "Amount DESC, Id";
			dataSet.Fill(filter, false);
			C1DataTable table = dataSet.TableViews["Big"];
			C1DataTableSource source = Source(dataSet);
			List<int> expected = DbIds("SELECT id FROM virte_big WHERE amount >= 500 ORDER BY amount DESC, id");
			Assert.Equal(expected[0], (int)table.Rows[0]["Id"]);
			Assert.True(source.MoveLast());
			Assert.Equal(expected[expected.Count - 1], (int)source.CurrentRow["Id"]);

			List<int> walked = new List<int>();
			for (bool more = source.MoveFirst(); more; more = source.MoveNext())
				walked.Add((int)source.CurrentRow["Id"]);
			Assert.Equal(expected, walked);

			// a filter that only sorts
			FilterCondition sort = new FilterCondition(dataSet, "Big", "");
			sort.FillSort = "Id DESC";
			dataSet.Fill(sort, false);
			Assert.Equal(new[] { 100, 3000, 2901 }, Held(table));
			Assert.True(source.MoveLast());
			Assert.Equal(1, (int)source.CurrentRow["Id"]);

			// A data view over a virtual table view is refused on Refresh.
			C1DataView view = new C1DataView();
			view.DataSet = dataSet;
			view.TableViewName = "Big";
			Assert.Throws<InvalidDataOperationException>(() => view.Refresh());
		}

		[Fact]
		public void SortWithoutUniqueKeyIsRefused()
		{
			C1DataSet dataSet = Paged("virtf", DataAccessModeEnum.Virtual, 100);
			FilterCondition sort = new FilterCondition(dataSet, "Big", "");
			// Amount repeats every 1000 ids, for example ids 1 and 1001 both have 7, so it cannot
			// order the segments on its own and the fill fails with FillSortNotUnique.
			sort.FillSort = "Amount";
			SchemaException error = Assert.Throws<SchemaException>(() => dataSet.Fill(sort, false));
			Assert.Equal(MessageStrings.FillSortNotUnique, error.Message);
		}
	}
}
