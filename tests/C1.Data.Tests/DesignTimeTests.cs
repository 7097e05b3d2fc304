/*
 * Drives the data components through a hosted forms designer. Each test creates a DesignHost, adds
 * components the way a toolbox would, works their property grid entries, designer verbs and
 * serialization, and closes the host at the end. Sample and Table build an in-memory schema with
 * one connection, two database tables keyed on Id, and two data set definitions. Item, Find, Grid
 * and Edit reach a property's grid entry and call its non-public actions by reflection. DropDown
 * answers the editor service, so a list editor's offered names are recorded and one of them is
 * picked by index.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing.Design;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using App.Data;
using C1.Data.Design;
using C1.Data.SchemaObjects;
using DesignSurfaceExample;
using Xunit;

namespace C1.Data.Tests
{
	// The design-time support a forms designer uses, through the example's DesignSurface (the IDE's
	// part): components added as the toolbox adds them, their designers, the editors and converters
	// of the PropertyGrid, and the form saved as code and resources.
	public class DesignTimeTests
	{
		/// <summary>
		/// The database table name is the schema name in lower case, so Orders maps to orders. Its
		/// one field, Id, is the primary key and is stored as id.
		/// </summary>
		private static DbTable Table(Schema schema, string name, Connection connection)
		{
			DbTable table = new DbTable(schema);
			table.Name = name;
			table.Connection = connection;
			table.DbTableName = name.ToLower();
			DbTableField id = new DbTableField(table);
			id.Name = "Id";
			id.DbFieldName = "id";
			id.PrimaryKey = true;
			return table;
		}

		/// <summary>Tables Customers and Orders, data sets Sales (a view of each) and Stock.</summary>
		private static Schema Sample()
		{
			Schema schema = new Schema();
			Connection connection = new C1OleDbConnection(schema);
			connection.Name = "Northwind";
			connection.ConnectionString = "Provider=SQLOLEDB;Data Source=localhost";
			DataSetDef sales = new DataSetDef(schema);
			sales.Name = "Sales";
			// Each table view takes its table's name, so Sales offers Customers and Orders, while
			// Stock has no views.
			new TableView(sales, Table(schema, "Customers", connection)).Name = "Customers";
			new TableView(sales, Table(schema, "Orders", connection)).Name = "Orders";
			new DataSetDef(schema).Name = "Stock";
			return schema;
		}

		/// <summary>The property grid's entry of a property (or sub-property) of component.</summary>
		private static GridItem Item(PropertyGrid grid, object component, string label)
		{
			// The grid is reselected only when the component changes. From the selected entry the
			// loop climbs to the root, so the search covers every category.
			if (grid.SelectedObject != component)
				grid.SelectedObject = component;
			GridItem root = grid.SelectedGridItem;
			while (root.Parent != null)
				root = root.Parent;
			return Find(root, label);
		}

		private static GridItem Find(GridItem parent, string label)
		{
			foreach (GridItem item in parent.GridItems)
			{
				// Searches depth first: an entry's label is checked before its children, and the
				// first match in grid order wins. The result is null when nothing matches.
				GridItem found = item.Label == label ? item : Find(item, label);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>What the grid does with an entry (Mono's GridEntry: ToggleValue on a double click, EditValue on the drop-down button).</summary>
		private static object Grid(GridItem item, string action, params object[] args)
		{
			// Non-public methods are searched too. A missing action makes GetMethod return null,
			// and the Invoke call then throws.
			return item.GetType().GetMethod(action, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(item, args);
		}

		/// <summary>The grid's drop-down, where the user picks the item at Pick.</summary>
		private class DropDown : IWindowsFormsEditorService
		{
			/// <summary>
			/// Collects every item the editor put into its list, in list order.
			/// </summary>
			internal List<string> Offered = new List<string>();
			/// <summary>
			/// A value of -1 selects nothing, which the tests use for a list dismissed without a
			/// choice.
			/// </summary>
			internal int Pick = -1;

			public void DropDownControl(Control control)
			{
				ListBox list = (ListBox) control;
				foreach (object item in list.Items)
					Offered.Add((string) item);
				// The selection is made before DropDownControl returns, which is the point where
				// the editor reads it.
				list.SelectedIndex = Pick;
			}

			public void CloseDropDown()
			{
			}

			/// <summary>
			/// Any dialog that an editor opens is answered with Cancel.
			/// </summary>
			public DialogResult ShowDialog(Form dialog)
			{
				return DialogResult.Cancel;
			}
		}

		/// <summary>
		/// Returns the offered names joined by commas, such as "Sales,Stock", after the pick has
		/// been applied to the property.
		/// </summary>
		private static string Edit(PropertyGrid grid, object component, string property, int pick)
		{
			DropDown dropDown = new DropDown();
			dropDown.Pick = pick;
			Grid(Item(grid, component, property), "EditValue", dropDown);
			return string.Join(",", dropDown.Offered.ToArray());
		}

		/// <summary>Runs test, closing each message box shown meanwhile; returns their texts.</summary>
		private static List<string> MessageBoxes(Action test)
		{
			List<string> texts = new List<string>();
			WinForms.Answering(texts, () => DialogResult.OK, int.MaxValue, null, test);
			return texts;
		}

		[Fact]
		public void DataComponentsAddedToTheFormBindToItAndShowTheAboutBox()
		{
			// Adding a data component through the host makes the form its binding context.
			DesignHost design = new DesignHost();
			C1DataSet dataSet = design.Add<C1DataSet>();
			Assert.Same(design.Form, dataSet.BindingContextCtrl);
			Assert.Same(design.Form, design.Add<C1DataTableSource>().BindingContextCtrl);

			DesignerVerbCollection verbs = design.Host.GetDesigner(dataSet).Verbs;
			Assert.Single(verbs);
			Assert.Equal("About VelteNor DataObjects for .NET...", verbs[0].Text);
			// The data set designer's only verb shows exactly one message box.
			List<string> shown = MessageBoxes(delegate { verbs[0].Invoke(); });
			Assert.Contains("runs in evaluation mode", Assert.Single(shown));
			design.Close();
		}

		[Fact]
		public void NameEditorsOfferTheNamesInTheSchema()
		{
			DesignHost design = new DesignHost();
			C1SchemaDef schemaDef = design.Add<C1SchemaDef>();
			schemaDef.Schema = Sample();
			C1DataSet dataSet = design.Add<C1DataSet>();
			dataSet.SchemaDef = schemaDef;
			C1DataTableSource tableSource = design.Add<C1DataTableSource>();
			tableSource.DataSet = dataSet;
			C1DataView view = design.Add<C1DataView>();
			view.DataSet = dataSet;
			using (PropertyGrid grid = new PropertyGrid())
			{
				// Picking index 0 sets DataSetDef to Sales. The table-view lists come from that
				// definition, so both the table source and the view offer Customers and Orders.
				Assert.Equal("Sales,Stock", Edit(grid, dataSet, "DataSetDef", 0));
				Assert.Equal("Sales", dataSet.DataSetDef);
				Assert.Equal("Customers,Orders", Edit(grid, tableSource, "TableView", 1));
				Assert.Equal("Orders", tableSource.TableView);
				Assert.Equal("Customers,Orders", Edit(grid, view, "TableViewName", 0));
				Assert.Equal("Customers", view.TableViewName);
				// TableName lists the schema's tables, whose names here match the views.
				Assert.Equal("Customers,Orders", Edit(grid, view, "TableName", 1));
				Assert.Equal("Orders", view.TableName);
				// A dismissed list keeps the value.
				Edit(grid, view, "TableName", -1);
				Assert.Equal("Orders", view.TableName);

				// The table views follow the data set's definition.
				dataSet.DataSetDef = "Stock";
				// Stock has no table views, so the list is empty.
				Assert.Equal("", Edit(grid, tableSource, "TableView", -1));
			}
			design.Close();
		}

		[Fact]
		public void SchemaRefFindsItsSchemaDefInAnotherDocument()
		{
			DesignHost form = new DesignHost();
			form.Add<C1SchemaDef>().Schema = Sample();
			DesignHost logic = new DesignHost();
			C1SchemaRef schemaRef = logic.Add<C1SchemaRef>();
			using (PropertyGrid grid = new PropertyGrid())
			{
				// The reference's list is filled from the C1SchemaDef in the other host, which
				// that host named c1SchemaDef1.
				Assert.Equal("c1SchemaDef1", Edit(grid, schemaRef, "SchemaDef", 0));
				Assert.Equal("c1SchemaDef1", schemaRef.SchemaDef);

				DesignerVerbCollection verbs = logic.Host.GetDesigner(schemaRef).Verbs;
				Assert.Equal("Create Business Logic Components", verbs[1].Text);
				// Invoking the verb twice still leaves one component per table and per data set
				// definition, named table_ or dataset_ followed by the schema name.
				verbs[1].Invoke();
				verbs[1].Invoke();
				List<string> names = new List<string>();
				foreach (IComponent component in logic.Host.Container.Components)
					names.Add(component.Site.Name);
				Assert.Equal("Form1,c1SchemaRef1,table_Customers,table_Orders,dataset_Sales,dataset_Stock", string.Join(",", names.ToArray()));
				C1DataSetLogic dataSetLogic = (C1DataSetLogic) logic.Host.Container.Components["dataset_Stock"];
				Assert.Same(schemaRef, dataSetLogic.SchemaComponent);
				// The logic component reaches the schema through its reference, so
				// DiagramNameEditor offers both definitions.
				Assert.Equal("Sales,Stock", Edit(grid, dataSetLogic, "DataSetDef", -1));

				// Once the form's document is closed, the reference finds nothing and says so.
				form.Close();
				// After the form host closes, the reference's list is empty.
				Assert.Equal("", Edit(grid, schemaRef, "SchemaDef", -1));
				List<string> shown = MessageBoxes(delegate { verbs[1].Invoke(); });
				Assert.Equal("c1SchemaRef1: C1SchemaDef component c1SchemaDef1 not found in the open documents", Assert.Single(shown));
			}
			logic.Close();
		}

		[Fact]
		public void SchemaGoesToTheResourcesAndComesBackWithTheForm()
		{
			DesignHost design = new DesignHost();
			C1SchemaDef schemaDef = design.Add<C1SchemaDef>();
			schemaDef.Schema = Sample();
			design.Add<C1DataSet>().SchemaDef = schemaDef;
			// Save writes the form's code and resources. The schema goes into the resources once,
			// as XML, and the code reads it back through GetSchemaFromResources.
			design.Save();
			design.Close();

			string code = design.CSharp();
			Assert.Contains("System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));", code);
			Assert.Contains("this.c1SchemaDef1.SerializedSchemaXML = this.c1SchemaDef1.GetSchemaFromResources(resources, \"c1SchemaDef1\", this);", code);
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(code, "SerializedSchemaXML ="));
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(design.Resources, "name=\"c1SchemaDef1.SerializedSchemaXML\""));
			ResXResourceReader resources = new ResXResourceReader(new System.IO.StringReader(design.Resources));
			Hashtable written = new Hashtable();
			foreach (DictionaryEntry entry in resources)
				written[entry.Key] = entry.Value;
			Assert.Equal(schemaDef.SerializedSchemaXML, written["c1SchemaDef1.SerializedSchemaXML"]);

			// A new host loaded from that code and those resources rebuilds the component with the
			// same XML and restores the data set's reference to it.
			DesignHost loaded = new DesignHost(design.Code, design.Resources);
			C1SchemaDef back = (C1SchemaDef) loaded.Host.Container.Components["c1SchemaDef1"];
			Assert.Equal(schemaDef.SerializedSchemaXML, back.SerializedSchemaXML);
			Assert.Equal(2, back.Schema.DataSetDefs["Sales"].TableViews.Count);
			Assert.Same(back, ((C1DataSet) loaded.Host.Container.Components["c1DataSet1"]).SchemaDef);
			loaded.Close();
		}

		[Fact]
		public void FlagsEditAsSetsOfFlags()
		{
			DesignHost design = new DesignHost();
			C1DataSet dataSet = design.Add<C1DataSet>();
			C1SchemaDef schemaDef = design.Add<C1SchemaDef>();
			using (PropertyGrid grid = new PropertyGrid())
			{
				GridItem flags = Item(grid, dataSet, "NotificationModeFlags");
				List<string> labels = new List<string>();
				foreach (GridItem flag in flags.GridItems)
					labels.Add(flag.Label + "=" + flag.Value);
				labels.Sort();
				// Each flag is listed as a true/false sub-entry, and None reads true while no flag
				// is set.
				Assert.Equal("AdoNet=False,None=True,NotifyAddNewTwice=False,NotifyEndEdit=False,SuppressInEditMode=False", string.Join(",", labels.ToArray()));
				Grid(Find(flags, "NotifyEndEdit"), "ToggleValue");
				Grid(Find(flags, "SuppressInEditMode"), "ToggleValue");
				// Toggling two flags combines them, and None then reads false. Toggling one off
				// again clears only that bit.
				Assert.Equal(ListChangedFlags.NotifyEndEdit | ListChangedFlags.SuppressInEditMode, dataSet.NotificationModeFlags);
				Assert.Equal(false, Find(flags, "None").Value);
				Grid(Find(flags, "NotifyEndEdit"), "ToggleValue");
				Assert.Equal(ListChangedFlags.SuppressInEditMode, dataSet.NotificationModeFlags);
				// Setting None clears every flag.
				Grid(Find(flags, "None"), "ToggleValue");
				Assert.Equal(ListChangedFlags.None, dataSet.NotificationModeFlags);

				// None and All are offered in the drop-down list as well.
				GridItem assemblyFlags = Item(grid, schemaDef, "DataObjectsAssemblyFlags");
				// The converter offers None and All as standard values. Toggling the two entries
				// makes the value equal All, so the All entry reads true.
				Assert.Equal(new object[] {DataObjectsAssemblyFlags.None, DataObjectsAssemblyFlags.All},
					new ArrayList(assemblyFlags.PropertyDescriptor.Converter.GetStandardValues((ITypeDescriptorContext) assemblyFlags)).ToArray());
				Grid(Find(assemblyFlags, "StaticNameFields"), "ToggleValue");
				Grid(Find(assemblyFlags, "DataSetNamespaces"), "ToggleValue");
				Assert.Equal(DataObjectsAssemblyFlags.All, schemaDef.DataObjectsAssemblyFlags);
				Assert.Equal(true, Find(assemblyFlags, "All").Value);
			}
			design.Close();
		}

		[Fact]
		public void TableLogicAdapterGetsTheMappingsOfItsTable()
		{
			DesignHost design = new DesignHost();
			C1SchemaDef schemaDef = design.Add<C1SchemaDef>();
			Schema schema = Sample();
			((DbTable) schema.Tables["Orders"]).DataMode = DataModeEnum.SqlBased;
			new DbTableField((DbTable) schema.Tables["Orders"]).Name = "Total";
			schemaDef.Schema = schema;
			OleDbDataAdapter ordersAdapter = design.Add<OleDbDataAdapter>();
			OleDbDataAdapter customersAdapter = design.Add<OleDbDataAdapter>();
			foreach (string table in new string[] {"Orders", "Customers"})
			{
				C1TableLogic logic = design.Add<C1TableLogic>();
				logic.Table = table;
				// SchemaComponent and DataAdapter are set through their property descriptors, the
				// same way the grid sets them.
				TypeDescriptor.GetProperties(logic)["SchemaComponent"].SetValue(logic, schemaDef);
				TypeDescriptor.GetProperties(logic)["DataAdapter"].SetValue(logic, table == "Orders" ? ordersAdapter : customersAdapter);
			}

			// The orders adapter gets its mapping under the source table name "Table", with
			// database field id mapped to Id.
			DesignTimeHelper.UpdateAdapterTableMappings(schemaDef);
			Assert.Equal("Orders", ordersAdapter.TableMappings["Table"].DataSetTable);
			System.Data.Common.DataColumnMappingCollection columns = ordersAdapter.TableMappings["Table"].ColumnMappings;
			// A field without a database name is left unmapped.
			Assert.Single(columns);
			Assert.Equal("Id", columns["id"].DataSetColumn);
			// A table that is not SQL based keeps its adapter as it was, at design time without an error.
			Assert.Empty(customersAdapter.TableMappings);
			design.Close();
		}

		[Fact]
		public void SchemaDesignerVerbEditsTheSchemaInTheHostedProgram()
		{
			DesignHost design = new DesignHost();
			C1SchemaDef schemaDef = design.Add<C1SchemaDef>();
			Schema schema = new Schema();
			Connection connection = new C1OleDbConnection(schema);
			connection.Name = "Northwind";
			connection.ConnectionString = "Provider=SQLOLEDB;Data Source=localhost";
			// The schema has one table and no data set definitions.
			Table(schema, "Customers", connection);
			schemaDef.Schema = schema;
			List<string> changed = new List<string>();
			((IComponentChangeService) design.Host.GetService(typeof(IComponentChangeService))).ComponentChanged += delegate(object sender, ComponentChangedEventArgs e)
			{
				changed.Add(e.Member.Name);
			};

			IDesigner designer = design.Host.GetDesigner(schemaDef);
			Assert.Equal("Schema Designer...", designer.Verbs[0].Text);
			designer.Verbs[0].Invoke();
			// The verb starts a separate designer program, whose Process the designer keeps in a
			// private field. It is read here so the test can wait for that program to exit.
			Process program = (Process) designer.GetType().GetField("designerProcess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(designer);
			try
			{
				// The program shows the component's schema under the component's name; File > Save
				// there hands it back.
				string window = "";
				Stopwatch clock = Stopwatch.StartNew();
				// Polls for up to 60 seconds for a window whose title starts with the component's
				// name followed by " - ".
				while (window == "" && clock.Elapsed.TotalSeconds < 60)
					window = X("xdotool search --name '^c1SchemaDef1 - '");
				Assert.NotEqual("", window);
				clock.Restart();
				while (changed.Count == 0 && clock.Elapsed.TotalSeconds < 60)
				{
					// About every five seconds the loop sends Alt+F and then S to that window.
					// Between tries it pumps the message loop so the changed event can arrive.
					if (clock.ElapsedMilliseconds % 5000 < 100)
						X("xdotool windowfocus --sync " + window.Split('\n')[0] + " key alt+f s");
					Application.DoEvents();
					System.Threading.Thread.Sleep(50);
				}
				// Only SerializedSchemaXML is reported as changed. The component then holds a new
				// Schema object, read back with the field mapping intact.
				Assert.Equal(new string[] {"SerializedSchemaXML"}, changed.ToArray());
				Assert.NotSame(schema, schemaDef.Schema);
				Assert.Equal("id", ((DbTableField) schemaDef.Schema.Tables["Customers"].Fields["Id"]).DbFieldName);
			}
			finally
			{
				// Closing the document ends the program; the next test finds the shared state as it leaves it.
				design.Close();
				Assert.True(program.WaitForExit(60000));
			}
		}

		/// <summary>
		/// Runs command through sh -c and returns its trimmed standard output, which is empty when
		/// nothing matched. The command must not contain double quotes, because it is wrapped in
		/// them.
		/// </summary>
		private static string X(string command)
		{
			ProcessStartInfo start = new ProcessStartInfo("sh", "-c \"" + command + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			using (Process process = Process.Start(start))
			{
				// Output is read to the end before WaitForExit, so a full pipe cannot block the
				// child process.
				string output = process.StandardOutput.ReadToEnd().Trim();
				process.WaitForExit();
				return output;
			}
		}
	}
}
