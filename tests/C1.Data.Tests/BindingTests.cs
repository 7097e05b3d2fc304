/*
 * Checks how C1DataSet, C1DataView and C1DataTableSource serve WinForms data binding: grids and
 * text boxes follow positions, take edits and show a parent's child rows, and views filter, sort,
 * find and report changes. Each test passes its own name to PgSchema.CreateTables and
 * PgSchema.Build before making its data set. The helpers turn a grid column, a grid's column list
 * or a view's Id values into comma-joined strings, so a whole list is checked in one assertion.
 * Tests with controls put them on a form, show it and hand that form to BindingContextCtrl.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using App.Data;
using Xunit;

namespace C1.Data.Tests
{
	public class BindingTests
	{
		/// <summary>
		/// Joins one column's value over every grid row with commas; an empty grid gives "". The
		/// tests turn AllowUserToAddRows off so the grid's blank new-row line is not counted.
		/// </summary>
		private static string Cells(DataGridView grid, int column)
		{
			string text = "";
			foreach (DataGridViewRow row in grid.Rows)
				text += (text.Length == 0 ? "" : ",") + row.Cells[column].Value;
			return text;
		}

		/// <summary>
		/// Lists the grid's columns by DataPropertyName in collection order, showing which
		/// properties the bound list exposes.
		/// </summary>
		private static string Columns(DataGridView grid)
		{
			string text = "";
			foreach (DataGridViewColumn column in grid.Columns)
				text += (text.Length == 0 ? "" : ",") + column.DataPropertyName;
			return text;
		}

		/// <summary>
		/// Reads the Id of each row the view shows, in view order; for example "20,11" after
		/// filtering Amount &gt; 105 and sorting Amount DESC.
		/// </summary>
		private static string Ids(C1DataView view)
		{
			string text = "";
			for (int i = 0; i < view.Count; i++)
				text += (text.Length == 0 ? "" : ",") + view[i]["Id"];
			return text;
		}

		/// <summary>
		/// Binds a view to one table view of the data set by name; the tests set RowFilter and Sort
		/// afterwards.
		/// </summary>
		private static C1DataView NewView(C1DataSet dataSet, string tableView)
		{
			C1DataView view = new C1DataView();
			view.DataSet = dataSet;
			view.TableViewName = tableView;
			return view;
		}

		/// <summary>
		/// The text box is added to the form and its Text binding to the field is made before
		/// BindingContextCtrl gives the source the form's context.
		/// </summary>
		private static C1DataTableSource NewSource(C1DataSet dataSet, string tableView, Form form, TextBox box, string field)
		{
			C1DataTableSource source = new C1DataTableSource();
			source.DataSet = dataSet;
			source.TableView = tableView;
			form.Controls.Add(box);
			box.DataBindings.Add("Text", source, field);
			source.BindingContextCtrl = form;
			return source;
		}

		/// <summary>
		/// Two grids share one data set, one on _Customers and one on the CustomerOrders relation
		/// below it; moving the customer grid's current row refills the order grid with that
		/// customer's orders.
		/// </summary>
		[Fact]
		public void GridsShowTableViewAndFollowParentRow()
		{
			PgSchema.CreateTables("binda");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("binda"));
			using (Form form = new Form())
			{
				DataGridView customers = new DataGridView();
				DataGridView orders = new DataGridView();
				customers.AllowUserToAddRows = orders.AllowUserToAddRows = false;
				form.Controls.Add(customers);
				form.Controls.Add(orders);
				customers.DataSource = orders.DataSource = dataSet;
				customers.DataMember = "_Customers";
				orders.DataMember = "_Customers.CustomerOrders";
				dataSet.BindingContextCtrl = form;
				List<string> moves = new List<string>();
				// Each customer move raises two events, the child list's first: moving to Bob puts
				// the orders at 0, and moving to Cy, who has no orders, puts them at -1.
				dataSet.PositionChanged += (s, e) => moves.Add(e.DataMember + ">" + e.NewPosition);
				form.Show();

				Assert.Equal("Id,Name", Columns(customers));
				Assert.Equal("Ann,Bob,Cy", Cells(customers, 1));
				Assert.Equal("Id,CustId,Amount", Columns(orders));
				Assert.Equal("10,11", Cells(orders, 0));
				// Row 1 is Bob, whose only order has Id 20.
				customers.CurrentCell = customers.Rows[1].Cells[0];
				Assert.Equal("20", Cells(orders, 0));
				customers.CurrentCell = customers.Rows[2].Cells[0];
				Assert.Equal("", Cells(orders, 0));
				Assert.Equal(new[] { "_Customers.CustomerOrders>0", "_Customers>1", "_Customers.CustomerOrders>-1", "_Customers>2" }, moves);
				// Cancelling an edit on the data set's own list keeps its one item, whose properties are the table views.
				CurrencyManager lists = (CurrencyManager)form.BindingContext[dataSet];
				lists.CancelCurrentEdit();
				Assert.Equal(1, lists.Count);
			}
		}

		/// <summary>
		/// A text box bound through a table source follows MoveNext, MoveLast and MovePrevious. At
		/// the last row MoveNext returns false and stays put. A value written through the binding
		/// is in the row, marked Modified, once the source moves off it.
		/// </summary>
		[Fact]
		public void TableSourceMovesBoundTextBoxAndTakesItsEdit()
		{
			PgSchema.CreateTables("bindb");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("bindb"));
			using (Form form = new Form())
			{
				TextBox name = new TextBox();
				C1DataTableSource source = NewSource(dataSet, "Customers", form, name, "Name");
				form.Show();
				List<string> moves = new List<string>();
				// The handler reads Position after the move, so each entry is old>new; the failed
				// MoveNext adds no entry.
				source.PositionChanged += (s, e) => moves.Add(e.OldPosition + ">" + source.Position);

				Assert.Equal("Ann", name.Text);
				Assert.True(source.MoveNext());
				Assert.Equal("Bob", name.Text);
				Assert.True(source.MoveLast());
				Assert.False(source.MoveNext());
				Assert.Equal("Cy", name.Text);
				Assert.True(source.MovePrevious());
				Assert.Equal("Bob", source.CurrentRow["Name"]);
				Assert.Equal(new[] { "0>1", "1>2", "2>1" }, moves);

				name.Text = "Bobby";
				name.DataBindings[0].WriteValue();
				Assert.True(source.MoveFirst());
				Assert.Equal("Bobby", dataSet.TableViews["Customers"].Rows[1]["Name"]);
				Assert.Equal(DataRowStateEnum.Modified, dataSet.TableViews["Customers"].Rows[1].RowState);
				// A key that no row has is not found.
				PropertyDescriptor id = ((ITypedList)source).GetItemProperties(null)["Id"];
				Assert.Equal(new[] { 1, -1 }, new[] { ((IBindingList)source).Find(id, 2), ((IBindingList)source).Find(id, 0) });
			}
		}

		/// <summary>
		/// With UpdateLeavingRow on, leaving an edited row saves it to the database: the data set
		/// has no pending changes, and a second data set filled afresh reads the new amount.
		/// </summary>
		[Fact]
		public void UpdateLeavingRowWritesTheRowLeft()
		{
			PgSchema.CreateTables("bindc");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("bindc"));
			using (Form form = new Form())
			{
				TextBox amount = new TextBox();
				C1DataTableSource source = NewSource(dataSet, "Orders", form, amount, "Amount");
				source.UpdateLeavingRow = true;
				form.Show();
				bool exact;
				// Seek takes one value per key column and moves to order 11; exact is true because
				// a row has exactly that key.
				Assert.True(source.Seek(new object[] { 11 }, out exact));
				Assert.True(exact);
				amount.Text = "111";
				amount.DataBindings[0].WriteValue();
				Assert.True(source.MovePrevious());

				Assert.False(dataSet.HasChanges());
				C1DataSet copy = PgSchema.NewDataSet(PgSchema.Build("bindc"));
				copy.Fill();
				// Rows[1] of the new copy is order 11, the row edited above.
				Assert.Equal(111, copy.TableViews["Orders"].Rows[1]["Amount"]);
			}
		}

		/// <summary>
		/// Checks a view's filter and multi-column sort, Find by sort values, the refusal of a
		/// delete when AllowDelete is off, and a child view listing one customer's orders.
		/// </summary>
		[Fact]
		public void ViewFiltersSortsFindsAndListsChildren()
		{
			PgSchema.CreateTables("bindd");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("bindd"));
			dataSet.Fill();
			C1DataView view = NewView(dataSet, "Orders");
			view.RowFilter = "Amount > 105";
			view.Sort = "Amount DESC";
			Assert.Equal("20,11", Ids(view));
			// Find searches the sort column: among 20 and 11 sorted by Amount DESC, amount 110
			// sits at index 1.
			Assert.Equal(1, view.Find(110));
			view.RowFilter = "";
			view.Sort = "CustId DESC, Id";
			Assert.Equal("20,10,11", Ids(view));
			// With two sort columns Find takes one value per column: CustId 1 with Id 11 is the
			// third row.
			Assert.Equal(2, view.Find(new object[] { 1, 11 }));
			// A negative result means no row matches.
			Assert.True(view.Find(new object[] { 3, 30 }) < 0);
			// A view that forbids deleting refuses a bound control's delete.
			view.AllowDelete = false;
			Assert.IsType<DisabledOperationException>(Record.Exception(() => ((IList)view).RemoveAt(0)));
			Assert.Equal("20,10,11", Ids(view));

			C1DataView children = C1DataView.CreateChildView(dataSet, "CustomerOrders", dataSet.TableViews["Customers"].Rows[0]);
			Assert.Equal("10,11", Ids(children));
		}

		/// <summary>
		/// A row added to the table view and closed with EndEdit shows at once in a sorted view at
		/// its sort place and in its parent's child view; Refresh keeps the same order.
		/// </summary>
		[Fact]
		public void AddedRowAppearsInViewAndChildView()
		{
			PgSchema.CreateTables("binde");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("binde"));
			dataSet.Fill();
			C1DataView view = NewView(dataSet, "Orders");
			view.Sort = "Amount DESC";
			Assert.Equal("20,11,10", Ids(view));
			// The third customer has no orders yet; the order added below gets CustId 3 and
			// appears under this customer.
			C1DataView children = C1DataView.CreateChildView(dataSet, "CustomerOrders", dataSet.TableViews["Customers"].Rows[2]);
			Assert.Equal("", Ids(children));

			C1DataRow row = dataSet.TableViews["Orders"].AddNew();
			row["Id"] = 30;
			row["CustId"] = 3;
			row["Amount"] = 300;
			row.EndEdit();
			Assert.Equal("30,20,11,10", Ids(view));
			Assert.Equal("30", Ids(children));
			view.Refresh();
			Assert.Equal("30,20,11,10", Ids(view));
		}

		/// <summary>
		/// An unparsable filter and a filter naming an unknown column both raise
		/// ExpressionException.
		/// </summary>
		[Fact]
		public void RowFilterThatDoesNotParseRaisesExpressionException()
		{
			PgSchema.CreateTables("bindf");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("bindf"));
			dataSet.Fill();
			C1DataView view = NewView(dataSet, "Orders");
			// The first case also reads Count, so the error may come when the filter is set or
			// when the view is next used; the second case must throw from the setter.
			Assert.IsType<ExpressionException>(Record.Exception(() => { view.RowFilter = "Amount >"; return view.Count; }));
			Assert.IsType<ExpressionException>(Record.Exception(() => view.RowFilter = "Nothing > 1"));
		}

		/// <summary>
		/// Filtering and sorting the source's own data view through IC1GetDataSource changes what
		/// the source navigates: two orders remain, amount 200 first, and MoveLast stops at
		/// position 1.
		/// </summary>
		[Fact]
		public void TableSourceViewSortsAndFiltersTheRowsNavigated()
		{
			PgSchema.CreateTables("bindg");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("bindg"));
			using (Form form = new Form())
			{
				TextBox amount = new TextBox();
				C1DataTableSource source = NewSource(dataSet, "Orders", form, amount, "Amount");
				form.Show();
				IC1DataView view = ((IC1GetDataSource)source).GetDataView();
				view.SetRowFilter("Amount > 105");
				view.SetSort("Amount DESC");
				view.Refresh();

				Assert.Equal(2, ((IList)source).Count);
				Assert.Equal("200", amount.Text);
				Assert.Equal(200, source.CurrentRow["Amount"]);
				Assert.True(source.MoveLast());
				Assert.False(source.MoveNext());
				Assert.Equal(1, source.Position);
				Assert.Equal(110, source.CurrentRow["Amount"]);
			}
		}

		/// <summary>
		/// With SuppressNotifications on, an edit that brings a row into the filtered view raises
		/// no ListChanged event; turning it off raises a single Reset, and the view then shows the
		/// row.
		/// </summary>
		[Fact]
		public void SuppressedNotificationsEndInOneReset()
		{
			PgSchema.CreateTables("bindh");
			C1DataSet dataSet = PgSchema.NewDataSet(PgSchema.Build("bindh"));
			dataSet.Fill();
			C1DataView view = NewView(dataSet, "Orders");
			view.RowFilter = "Amount > 150";
			Assert.Equal("20", Ids(view));
			List<ListChangedType> changes = new List<ListChangedType>();
			((IBindingList)view).ListChanged += (s, e) => changes.Add(e.ListChangedType);

			dataSet.SuppressNotifications = true;
			C1DataRow row = dataSet.TableViews["Orders"].Rows[0];
			// Lifts order 10 above the filter's 150, so the view gains it.
			row["Amount"] = 170;
			row.EndEdit();
			Assert.Empty(changes);
			dataSet.SuppressNotifications = false;
			Assert.Equal(new List<ListChangedType> { ListChangedType.Reset }, changes);
			Assert.Equal("10,20", Ids(view));
		}
	}
}
