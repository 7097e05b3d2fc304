/*
 * Exercises the designer's editing without a database. Each test builds schema objects in code,
 * runs MainForm in Standalone, and invokes the program's own handlers by name through reflection,
 * as a click, double-click or menu command would. Command first selects the object's node in a
 * tool window's tree, because those handlers act on the selected node. Results are read back as
 * names joined by commas, from the schema collections, the tree windows and the tab titles, and
 * compared with the expected text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using App.Data;
using C1.Data.Designer;
using C1.Data.Designer.Common;
using C1.Data.Designer.GUI;
using C1.Data.SchemaObjects;
using Xunit;
using static C1.Data.Tests.WinForms;

namespace C1.Data.Tests
{
	// The designer program's editing: the designers of the schema objects in tabs, the diagrams,
	// the clipboards. Through MainForm built without being shown (so without the licence check).
	public class DesignerEditingTests
	{
		/// <summary>Runs a handler of the program, as its button, menu item or list would.</summary>
		private static void Call(object o, string method, params object[] args)
		{
			// Searches from the object's own type up through its base types, taking only methods
			// declared on each one, so a private handler of a base class is found too. The first
			// method with the right name and as many parameters as arguments wins; if none
			// matches, MissingMethodException is thrown.
			for (Type type = o.GetType(); type != null; type = type.BaseType)
			{
				MethodInfo m = type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (m != null && m.GetParameters().Length == args.Length)
				{
					m.Invoke(o, args);
					return;
				}
			}
			throw new MissingMethodException(method);
		}

		private static void Click(MainForm form, string menuItem)
		{
			// Finds the menu item in a private field of the form and clicks it.
			Get<MenuItem>(form, menuItem).PerformClick();
		}

		private static TreeView Tree(MainForm form, string window)
		{
			Control c = Get<Control>(form, window);
			// Every tool window used here shows its objects in a TreeView held by ItemsControl.
			return (TreeView) ((ToolWindowBaseCtrl) c).ItemsControl;
		}

		/// <summary>Selects the node of o in the window's tree and runs one of the window's commands.</summary>
		private static void Command(MainForm form, string window, object o, string method, params object[] args)
		{
			TreeView tree = Tree(form, window);
			// The node is found by its Tag, which holds the schema object.
			tree.SelectedNode = ComCtrlServices.FindTreeNodeByTag(tree, o);
			Call(Get<Control>(form, window), method, args);
		}

		private static string Names(IEnumerable objects)
		{
			List<string> names = new List<string>();
			foreach (object o in objects)
				names.Add(Consts.GetObjectName(o));
			return string.Join(",", names.ToArray());
		}

		private static string Tabs(MainForm form)
		{
			List<string> texts = new List<string>();
			// Tab titles in tab order.
			foreach (TabPage page in form.designerTabs.TabPages)
				texts.Add(page.Text);
			return string.Join(",", texts.ToArray());
		}

		// The message boxes shown while a test runs, and their answer (Cancel from the third on,
		// so that nothing hangs); other dialogs are handed to dialog.
		private static List<string> messages;
		private static DialogResult answer;
		private static Action<Form> dialog;

		private static void Standalone(Action<MainForm> test)
		{
			messages = new List<string>();
			// Cancel is the default answer; a test sets Yes or No just before the box it expects.
			answer = DialogResult.Cancel;
			dialog = null;
			// dialog is read when each box appears, so a test can replace it between calls.
			WinForms.Answering(messages, () => answer, 3, box => { if (dialog != null) dialog(box); }, delegate
			{
				using (MainForm form = new MainForm())
					test(form);
			});
		}

		private static DbTable Table(Schema schema, string name, params string[] fields)
		{
			DbTable table = new DbTable(schema);
			table.Name = name;
			table.DbTableName = name;
			foreach (string field in fields)
			{
				// The new field is already counted in table.Fields, so Count is 1 only for the
				// first field: only that field, such as OrderID of Orders, becomes the primary
				// key.
				DbTableField f = new DbTableField(table);
				f.Name = field;
				f.DbFieldName = field;
				f.PrimaryKey = table.Fields.Count == 1;
			}
			return table;
		}

		/// <summary>Customers and their orders, and the relation between them.</summary>
		private static SimpleRelation Sample(Schema schema)
		{
			DbTable customers = Table(schema, "Customers", "CustomerID", "Name");
			DbTable orders = Table(schema, "Orders", "OrderID", "CustomerID", "Date");
			SimpleRelation relation = new SimpleRelation(schema);
			relation.Name = "CustomerOrders";
			relation.Parent = customers;
			relation.Child = orders;
			JoinCondition join = new JoinCondition(relation.Joins);
			// The key of Customers, CustomerID (its first field), joins the second field of
			// Orders, also CustomerID.
			join.ParentField = customers.Fields[0];
			join.ChildField = orders.Fields[1];
			return relation;
		}

		/// <summary>A change made in a property grid, as the grid reports it.</summary>
		private class Item : GridItem
		{
			/// <summary>
			/// The value is captured when the item is made, after the test has already set the
			/// property, so it is the new value; the old value is passed separately to
			/// PropertyValueChangedEventArgs.
			/// </summary>
			private PropertyDescriptor descriptor;
			private object value;

			public Item(object o, string name)
			{
				descriptor = TypeDescriptor.GetProperties(o)[name];
				value = descriptor.GetValue(o);
			}

			public override GridItemCollection GridItems { get { return null; } }
			public override GridItemType GridItemType { get { return GridItemType.Property; } }
			public override string Label { get { return descriptor.Name; } }
			public override GridItem Parent { get { return null; } }
			public override PropertyDescriptor PropertyDescriptor { get { return descriptor; } }
			public override object Value { get { return value; } }
			public override bool Select() { return true; }
		}

		[Fact]
		public void TablesOpenInTabsWhereTheirFieldsAreEdited()
		{
			Standalone(delegate(MainForm form)
			{
				Schema schema = MainForm.CurrentSchema;
				DbTable orders = Table(schema, "Orders", "OrderID");
				CompositeTable all = new CompositeTable(schema);
				all.Name = "All";
				// Orders is double-clicked twice; the second time selects its existing tab instead
				// of opening another, so only two tabs result.
				foreach (Table table in new Table[] {orders, all, orders})
					Command(form, "entitiesListCtrl", table, "OnTreeView_DoubleClick", null, EventArgs.Empty);
				Assert.Equal("Orders,All", Tabs(form));
				ComplexEntityDesignerCtrl composite = Assert.IsType<ComplexEntityDesignerCtrl>(form.FindSchemaItemDesigner(all));
				// A composite table's tab is a diagram of its definition rather than a field list.
				Assert.Same(all.CompositeTableDef, composite.diagramDesigner.SchemaObject);

				EntityDesignerCtrl designer = Assert.IsType<EntityDesignerCtrl>(form.FindSchemaItemDesigner(orders));
				form.designerTabs.SelectedTab = designer.DesignerTab;
				Assert.Same(orders, MainForm.Designer.GetEditorSelectedObject());
				// Adding in the fields editor creates a field with the default name TableField,
				// which appears in the schema, the editor's tree and the tables window alike.
				Call(designer.fieldsEditor, "OnAdd");
				Assert.Equal("OrderID,TableField", Names(orders.Fields));
				Assert.Equal("OrderID,TableField", Texts(designer.fieldsEditor.itemTree.Nodes));
				Assert.Equal("Simple Tables(Orders(OrderID,TableField)),Composite Tables(All)", Texts(Tree(form, "entitiesListCtrl").Nodes));
				// Renaming the table renames its tab.
				orders.Name = "Order";
				Assert.Equal("Order,All", Tabs(form));

				// Closing the window closes the selected tab, Orders, and disposes its designer.
				Click(form, "windowCloseMenuItem");
				Assert.Equal("All", Tabs(form));
				Assert.True(designer.IsDisposed);
			});
		}

		[Fact]
		public void TablesAreReorderedAndAUsedOneIsDeletedOnlyWhenTheUserAgrees()
		{
			Standalone(delegate(MainForm form)
			{
				Schema schema = MainForm.CurrentSchema;
				SimpleRelation relation = Sample(schema);
				// The tab opened here is closed when its table is deleted, leaving no tabs.
				MainForm.Designer.EditTable(relation.Parent);
				// Moving Customers down swaps it with Orders, both in the schema and in the tree.
				Command(form, "entitiesListCtrl", relation.Parent, "OnMoveDown");
				Assert.Equal("Orders,Customers", Names(schema.Tables));
				Assert.Equal("Simple Tables(Orders(OrderID,CustomerID,Date),Customers(CustomerID,Name)),Composite Tables", Texts(Tree(form, "entitiesListCtrl").Nodes));

				answer = DialogResult.No;
				// Customers is the relation's parent, so deleting it asks first; No leaves both
				// tables.
				Command(form, "entitiesListCtrl", relation.Parent, "OnDeleteClick");
				Assert.Equal(new string[] {string.Format(Consts.strTableInUse, "Customers")}, messages.ToArray());
				Assert.Equal(2, schema.Tables.Count);
				answer = DialogResult.Yes;
				Command(form, "entitiesListCtrl", relation.Parent, "OnDeleteClick");
				Assert.Equal("Orders", Names(schema.Tables));
				// The relation stays, without the table and the joins on it.
				Assert.Null(relation.Parent);
				Assert.Empty(relation.Joins);
				Assert.Equal("", Tabs(form));
			});
		}

		[Fact]
		public void ARelationSideSetToACompositeTableMakesItACompositeRelationAndBack()
		{
			Standalone(delegate(MainForm form)
			{
				Schema schema = MainForm.CurrentSchema;
				SimpleRelation relation = Sample(schema);
				new SimpleRelation(schema).Name = "Other";
				CompositeTable all = new CompositeTable(schema);
				all.Name = "All";
				Command(form, "relationshipsListCtrl", relation, "menuEdit_Click", null, EventArgs.Empty);
				RelationshipDesignerCtrl designer = Assert.IsType<RelationshipDesignerCtrl>(form.FindSchemaItemDesigner(relation));

				Table customers = relation.Parent;
				// The property is set first and the grid's change event is raised afterwards with
				// the old value, as a property grid does after the user edits a value.
				relation.Parent = all;
				Call(designer, "pgdProps_PropertyValueChanged", null, new PropertyValueChangedEventArgs(new Item(relation, "Parent"), customers));
				// Setting a side to a composite table replaces the relation with a
				// CompositeRelation at the same position, keeping its name. The open designer and
				// the tree node move to the new object, and the tab keeps its title.
				CompositeRelation composite = Assert.IsType<CompositeRelation>(schema.Relations[0]);
				Assert.Equal("CustomerOrders,Other", Names(schema.Relations));
				Assert.Same(all, composite.Parent);
				Assert.Same(composite, designer.SchemaObject);
				Assert.Same(composite, Tree(form, "relationshipsListCtrl").Nodes[0].Tag);
				Assert.Equal("CustomerOrders", Tabs(form));

				composite.Parent = customers;
				Call(designer, "pgdProps_PropertyValueChanged", null, new PropertyValueChangedEventArgs(new Item(composite, "Parent"), all));
				// Set back to a simple table, the relation becomes a SimpleRelation again, still
				// first in both the schema and the tree.
				SimpleRelation simple = Assert.IsType<SimpleRelation>(schema.Relations[0]);
				Assert.Same(customers, simple.Parent);
				Assert.Equal("CustomerOrders,Other", Texts(Tree(form, "relationshipsListCtrl").Nodes));
				Assert.Same(simple, Tree(form, "relationshipsListCtrl").Nodes[0].Tag);
			});
		}

		[Fact]
		public void ConnectionsOfEachKindAndTheConnectionStringDialog()
		{
			Standalone(delegate(MainForm form)
			{
				Schema schema = MainForm.CurrentSchema;
				Control window = Get<Control>(form, "connectionsListCtrl");
				// Adds one connection of each kind in the order of the handlers; new connections
				// are named Connection, then Connection_1 and so on.
				foreach (string add in new string[] {"menuAddCustomConnection_Click", "menuAddMSOracleConnection_Click", "menuOleDbConnector_Click", "menuAddOracleConnection_Click", "menuAddSqlServerConnection_Click"})
					Call(window, add, null, EventArgs.Empty);
				List<ConnectionTypeEnum> types = new List<ConnectionTypeEnum>();
				foreach (Connection c in schema.Connections)
					types.Add(c.ConnectionType);
				Assert.Equal(new ConnectionTypeEnum[] {ConnectionTypeEnum.Custom, ConnectionTypeEnum.MSOracle, ConnectionTypeEnum.OleDb, ConnectionTypeEnum.Oracle, ConnectionTypeEnum.SqlServer}, types.ToArray());
				Assert.Equal("Connection,Connection_1,Connection_2,Connection_3,Connection_4", Texts(Tree(form, "connectionsListCtrl").Nodes));

				Connection oleDb = schema.Connections[2];
				Command(form, "connectionsListCtrl", oleDb, "OnMenuEditClick", null, EventArgs.Empty);
				ConnectionDesignerCtrl designer = Assert.IsType<ConnectionDesignerCtrl>(form.FindSchemaItemDesigner(oleDb));
				// The quoted password contains a semicolon. The stored string drops the whole
				// Password part and keeps the rest in order.
				string typed = "Provider=SQLOLEDB;Data Source=db;Password='a;b';User ID=sa";
				// dialog plays the connection string dialog here: its first control receives the
				// text, then the chosen result closes it.
				dialog = delegate(Form f)
				{
					f.Controls[0].Text = typed;
					f.DialogResult = DialogResult.OK;
				};
				Call(designer, "btnEditConnString_Click", null, EventArgs.Empty);
				Assert.Equal("Provider=SQLOLEDB;Data Source=db;User ID=sa", oleDb.ConnectionString);
				typed = "Data Source=other";
				dialog = delegate(Form f)
				{
					f.Controls[0].Text = typed;
					f.DialogResult = DialogResult.Cancel;
				};
				// A cancelled dialog leaves the stored string as it was.
				Call(designer, "btnEditConnString_Click", null, EventArgs.Empty);
				Assert.Equal("Provider=SQLOLEDB;Data Source=db;User ID=sa", oleDb.ConnectionString);
				// A string typed in the box stays when the dialog is cancelled.
				Get<TextBox>(designer, "textConnString").Text = "Data Source=typed";
				Call(designer, "btnEditConnString_Click", null, EventArgs.Empty);
				Assert.Equal("Data Source=typed", oleDb.ConnectionString);

				MainForm.Designer.EditConnection(schema.Connections[4]);
				// The edit button is disabled for the SQL Server connection.
				Assert.False(Get<Button>(form.FindSchemaItemDesigner(schema.Connections[4]), "btnEditConnString").Enabled);
			});
		}

		[Fact]
		public void DataSetDiagramIsBuiltShownInTheGraphAndReloaded()
		{
			string file = Path.GetTempFileName();
			Standalone(delegate(MainForm form)
			{
				Schema schema = MainForm.CurrentSchema;
				SimpleRelation relation = Sample(schema);
				DataSetDef sales = new DataSetDef(schema);
				sales.Name = "Sales";
				Command(form, "diagramsListCtrl", sales, "menuEdit_Click", null, EventArgs.Empty);
				DiagramDesignerCtrl diagram = ((DataSetDefDesignerCtrl) form.FindSchemaItemDesigner(sales)).DiagramDesigner;
				// Adding both sides of the relation makes the diagram join the two views with a
				// view relation named after it.
				TableView customers = diagram.AddTableView(relation.Parent, new Point(20, 30));
				TableView orders = diagram.AddTableView(relation.Child, new Point(300, 30));
				Assert.Equal("CustomerOrders", Names(sales.ViewRelations));
				Assert.Same(customers, sales.ViewRelations[0].Parent);
				Assert.Same(orders, sales.ViewRelations[0].Child);

				// Without the option a view is joined to the others by linking it.
				form.Options.ApplyRelationships = false;
				// A second view of Orders is named Orders_1 and is not joined automatically; Link
				// then creates a view relation named CustomerOrders_1 with it as the child.
				TableView late = diagram.AddTableView(relation.Child, new Point(300, 250));
				Assert.Equal("Customers,Orders,Orders_1", Names(sales.TableViews));
				Assert.Single(sales.ViewRelations);
				diagram.Link(customers, late);
				Assert.Equal("CustomerOrders,CustomerOrders_1", Names(sales.ViewRelations));
				Assert.Same(late, sales.ViewRelations[1].Child);

				// Removing Date from the view's fields and refreshing leaves only the two
				// remaining fields in its box.
				late.Fields.RemoveAt(2);
				MainForm.Designer.UpdateFieldList(sales, late);
				Assert.Equal(new object[] {"OrderID", "CustomerID"}, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<object>(Get<ListBox>(diagram.FindByEntity(late), "fieldsList").Items)));

				// The schema graph draws one box per table and one line per relation, and adds a
				// box as soon as a table is created.
				Click(form, "viewSchemaGraphMenuItem");
				DiagramDesignerCtrl graph = form.DiagramDesigner;
				Assert.Equal(2, Get<ArrayList>(graph, "boxes").Count);
				Assert.Single(Get<ArrayList>(graph, "lines"));
				Table(schema, "Products", "ProductID");
				Assert.Equal(3, Get<ArrayList>(graph, "boxes").Count);

				// After saving and reopening, the graph shows the loaded schema. The diagram's
				// views keep their names, positions and fields, and the view relation points at
				// the reloaded relation.
				schema.Save(file);
				Assert.True(form.OpenSchemaFile(file));
				Assert.Equal(3, Get<ArrayList>(graph, "boxes").Count);
				DataSetDef loaded = MainForm.CurrentSchema.DataSetDefs["Sales"];
				Assert.Equal("Customers,Orders,Orders_1", Names(loaded.TableViews));
				Assert.Equal(new Point(300, 250), new Point(loaded.TableViews[2].DesignInfo.Left, loaded.TableViews[2].DesignInfo.Top));
				Assert.Equal("OrderID,CustomerID", Names(loaded.TableViews[2].Fields));
				Assert.Same(loaded.TableViews[2], loaded.ViewRelations[1].Child);
				Assert.Same(MainForm.CurrentSchema.Relations[0], loaded.ViewRelations[1].Relation);
			});
			File.Delete(file);
		}

		[Fact]
		public void CompositeTableTakesTheFieldsCheckedInItsDiagram()
		{
			Standalone(delegate(MainForm form)
			{
				Schema schema = MainForm.CurrentSchema;
				SimpleRelation relation = Sample(schema);
				CompositeTable all = new CompositeTable(schema);
				all.Name = "All";
				MainForm.Designer.EditTable(all);
				DiagramDesignerCtrl diagram = ((ComplexEntityDesignerCtrl) form.FindSchemaItemDesigner(all)).diagramDesigner;
				TableView customers = diagram.AddTableView(relation.Parent, new Point(10, 10));
				TableView orders = diagram.AddTableView(relation.Child, new Point(200, 10));
				// The relations of a composite table's definition are CompositeDefRelation. The
				// table starts with the keys of its two views, CustomerID and OrderID.
				Assert.IsType<CompositeDefRelation>(all.CompositeTableDef.ViewRelations[0]);
				Assert.Equal("CustomerID,OrderID", Names(all.Fields));

				CheckedListBox list = Get<CheckedListBox>(diagram.FindByEntity(orders), "fieldsList");
				// Item 2 of Orders' field list is Date; checking it adds Date to the composite
				// table and to the tables window.
				list.SetItemChecked(2, true);
				Assert.Equal("CustomerID,OrderID,Date", Names(all.Fields));
				Assert.Equal("Simple Tables(Customers(CustomerID,Name),Orders(OrderID,CustomerID,Date)),Composite Tables(All(CustomerID,OrderID,Date))", Texts(Tree(form, "entitiesListCtrl").Nodes));
				// A key no relation of the definition joins stays in the table.
				list.SetItemChecked(0, false);
				Assert.True(list.GetItemChecked(0));
				// Unchecking Date removes it again.
				list.SetItemChecked(2, false);
				Assert.Equal("CustomerID,OrderID", Names(all.Fields));
			});
		}

		[Fact]
		public void CopyAndPasteInTheWindowsWithinAndBetweenSchemas()
		{
			string file = Path.GetTempFileName();
			// An empty schema saved to the file is opened later as the other schema to paste into.
			new Schema().Save(file);
			Standalone(delegate(MainForm form)
			{
				Schema schema = MainForm.CurrentSchema;
				SimpleRelation relation = Sample(schema);
				Connection connection = new C1OleDbConnection(schema);
				connection.Name = "Northwind";
				new DataSetDef(schema).Name = "Sales";
				string[] windows = {"entitiesListCtrl", "relationshipsListCtrl", "connectionsListCtrl", "diagramsListCtrl"};
				object[] objects = {relation.Child, relation, connection, schema.DataSetDefs[0]};
				// In each window, copy then paste duplicates the selected object under a new name
				// with the suffix _1; Orders, for example, becomes Orders_1 with the same fields.
				for (int i = 0; i < windows.Length; i++)
				{
					Command(form, windows[i], objects[i], "OnCopyClick");
					Call(Get<Control>(form, windows[i]), "OnPasteClick");
				}
				Assert.Equal("Simple Tables(Customers(CustomerID,Name),Orders(OrderID,CustomerID,Date),Orders_1(OrderID,CustomerID,Date)),Composite Tables", Texts(Tree(form, "entitiesListCtrl").Nodes));
				Assert.Equal("CustomerOrders,CustomerOrders_1", Texts(Tree(form, "relationshipsListCtrl").Nodes));
				Assert.Equal("Northwind,Northwind_1", Texts(Tree(form, "connectionsListCtrl").Nodes));
				Assert.Equal("Sales,Sales_1", Texts(Tree(form, "diagramsListCtrl").Nodes));

				// Fields, from a table's tab to another's.
				MainForm.Designer.EditTable(relation.Child);
				BaseCollectionEditorCtrl fields = ((EntityDesignerCtrl) form.FindSchemaItemDesigner(relation.Child)).fieldsEditor;
				// The third node of Orders' fields is Date, which is pasted at the end of the
				// fields of Customers.
				fields.itemTree.SelectedNode = fields.itemTree.Nodes[2];
				fields.CopySelectedItems();
				MainForm.Designer.EditTable(relation.Parent);
				fields = ((EntityDesignerCtrl) form.FindSchemaItemDesigner(relation.Parent)).fieldsEditor;
				fields.PasteItems();
				Assert.Equal("CustomerID,Name,Date", Names(relation.Parent.Fields));
				Assert.Equal("CustomerID,Name,Date", Texts(fields.itemTree.Nodes));

				// A table into another schema.
				Command(form, "entitiesListCtrl", relation.Parent, "OnCopyClick");
				// Opening the file replaces the current schema, while the copied table stays
				// available for pasting and arrives there with its three fields.
				Assert.True(form.OpenSchemaFile(file));
				Call(Get<Control>(form, "entitiesListCtrl"), "OnPasteClick");
				Assert.Equal("Simple Tables(Customers(CustomerID,Name,Date)),Composite Tables", Texts(Tree(form, "entitiesListCtrl").Nodes));
				Assert.Equal("Date", MainForm.CurrentSchema.Tables[0].Fields[2].Name);
			});
			File.Delete(file);
		}

		[Fact]
		public void TheDiagramsSelectionIsCutCopiedPastedAndDeletedAndTablesDroppedOnIt()
		{
			Standalone(delegate(MainForm form)
			{
				Schema schema = MainForm.CurrentSchema;
				SimpleRelation relation = Sample(schema);
				DataSetDef sales = new DataSetDef(schema);
				sales.Name = "Sales";
				MainForm.Designer.EditDiagram(sales);
				DiagramDesignerCtrl diagram = ((DataSetDefDesignerCtrl) form.FindSchemaItemDesigner(sales)).DiagramDesigner;
				TableView customers = diagram.AddTableView(relation.Parent, new Point(10, 10));
				// Removing Name leaves the view with only CustomerID. Nothing has been copied yet,
				// so copying is allowed but pasting is not.
				customers.Fields.RemoveAt(1);
				Assert.True(diagram.CanCopy && !diagram.CanPaste);

				// A copy has the fields of the view copied, on the table's fields.
				diagram.Copy();
				diagram.Paste();
				Assert.Equal("Customers,Customers_1", Names(sales.TableViews));
				// The pasted view becomes the selection, so the Delete that follows removes it
				// after a confirmation answered Yes.
				Assert.Same(sales.TableViews[1], Get<ArrayList>(diagram, "selection")[0]);
				Assert.Equal("CustomerID", Names(sales.TableViews[1].Fields));
				Assert.Same(relation.Parent.Fields[0], sales.TableViews[1].Fields[0].TableField);
				answer = DialogResult.Yes;
				diagram.Delete();
				Assert.Equal(new string[] {string.Format(Consts.strConfirmDeleteOperation, Consts.strTableView, "Customers_1")}, messages.ToArray());
				Assert.Equal("Customers", Names(sales.TableViews));

				// Tables dragged from the Tables window become views, joined by their relations.
				ArrayList dragged = new ArrayList();
				dragged.Add(relation.Child);
				// Orders goes into the designer's drag buffer, as dragging from the tables window
				// does. The drop point is given in screen coordinates, as drag events carry them:
				// here 300,200 on the canvas.
				MainForm.Designer.DragDropBuffer.CopyEntities(dragged);
				Control canvas = diagram.FindByEntity(customers).Parent;
				Point at = canvas.PointToScreen(new Point(300, 200));
				DragEventArgs drag = new DragEventArgs(null, 0, at.X, at.Y, DragDropEffects.Copy, DragDropEffects.None);
				diagram.OnDragOver(canvas, drag);
				// Dragging over the canvas accepts the copy. Dropping adds a view of Orders at
				// left 300, joined to Customers by CustomerOrders.
				Assert.Equal(DragDropEffects.Copy, drag.Effect);
				diagram.OnDragDrop(canvas, drag);
				Assert.Equal("Customers,Orders", Names(sales.TableViews));
				Assert.Equal(300, sales.TableViews[1].DesignInfo.Left);
				Assert.Equal("CustomerOrders", Names(sales.ViewRelations));

				// Cut and paste takes the views with the view relations between them.
				diagram.Select(customers, false);
				diagram.Select(sales.TableViews[1], true);
				diagram.Cut();
				Assert.Equal(0, sales.TableViews.Count + sales.ViewRelations.Count);
				diagram.Paste();
				Assert.Equal("Customers,Orders", Names(sales.TableViews));
				Assert.Same(sales.TableViews[1], sales.ViewRelations[0].Child);
			});
		}
	}
}
