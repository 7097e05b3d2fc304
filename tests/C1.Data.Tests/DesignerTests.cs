/*
 * Drives the schema designer's MainForm the way a user or its host would: menu items are clicked,
 * non-public handlers are invoked by reflection, and the tool-window trees are read back as text.
 * Every test runs inside Watching, which records each message box and answers it from the static
 * answer field. Hosted creates the shared-memory mappings before the form exists, so a hosted form
 * starts from the schema placed there. SaveToHost plays the forms designer's side while File >
 * Save runs. MainForm.CurrentSchema, the recent-files list and the shared state outlive one form,
 * so later runs see what earlier ones left.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App.Data;
using App.Data.Design;
using C1.Data.Design;
using C1.Data.Designer.Common;
using C1.Data.Designer.GUI;
using C1.Data.SchemaObjects;
using Xunit;
using static C1.Data.Tests.WinForms;

namespace C1.Data.Tests
{
	// The designer program's shell, through MainForm's own menus and handlers. MainForm keeps
	// static state, so the tests of this class run one after the other.
	public class DesignerTests
	{
		private const string ComponentName = "c1SchemaDef1";

		/// <summary>
		/// Looks the menu item up by its field name and raises its Click event, so the form's own
		/// handler runs.
		/// </summary>
		private static void Click(MainForm form, string menuItem)
		{
			Get<MenuItem>(form, menuItem).PerformClick();
		}

		private static void Closing(MainForm form)
		{
			// Calls the form's non-public OnClosing(object, CancelEventArgs) directly, with a null
			// sender and a fresh CancelEventArgs, so the work done on closing runs while the form
			// stays open until the using block disposes it; the restart tests depend on that work.
			typeof(MainForm).GetMethod("OnClosing", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object), typeof(CancelEventArgs)}, null).Invoke(form, new object[] {null, new CancelEventArgs()});
		}

		private static TreeView Tree(MainForm form, string window, string tree)
		{
			// Finds the tool window by name on the form, then the tree inside that window.
			return Get<TreeView>(Get<Control>(form, window), tree);
		}

		// The message boxes the program shows while a test runs: their texts, and the answer they
		// get (Cancel unless the test says otherwise, and from the third on, so a question asked
		// again and again, or one no test expects, ends instead of hanging the run).
		private static List<string> messages;
		private static DialogResult answer;

		private static void Watching(Action test)
		{
			messages = new List<string>();
			answer = DialogResult.Cancel;
			// The answer is handed over as a lambda, not as its value, so a test that sets answer
			// partway through changes the reply for every box shown after that.
			WinForms.Answering(messages, () => answer, 3, null, test);
		}

		private static void Standalone(Action<MainForm> test)
		{
			Watching(delegate
			{
				// The form is never shown here; a test that needs the start-up path calls Show
				// itself, and the using block disposes the form even when the test throws.
				using (MainForm form = new MainForm())
					test(form);
			});
		}

		/// <summary>Starts the program as its host does (hosted, so without the licence check, and minimized) and runs test on it.</summary>
		private static void Hosted(string schemaXml, Action<MainForm> test)
		{
			DesignerSharedMemory host = new DesignerSharedMemory();
			// The mappings hold the schema text under the component's name; an empty string gives
			// the form nothing to load.
			Assert.True(host.CreateMappings(ComponentName, schemaXml));
			try
			{
				Watching(delegate
				{
					using (MainForm form = new MainForm())
					{
						// IsRemoting must be set before Show: the standalone test shows that Show
						// without it reports the licence message and disposes the form.
						form.IsRemoting = true;
						form.WindowState = FormWindowState.Minimized;
						form.Show();
						test(form);
					}
				});
			}
			finally
			{
				// Runs whether or not the test passes, so the mappings are always released.
				host.CloseMappings();
			}
		}

		/// <summary>A table that the checker finds nothing wrong with.</summary>
		private static DbTable Table(Schema schema, string name, Connection connection)
		{
			DbTable table = new DbTable(schema);
			table.Name = name;
			table.Connection = connection;
			table.DbTableName = name;
			// The field attaches itself to the table through its constructor, so Table(schema,
			// "Orders", c) appears in the tree as Orders(Id).
			DbTableField id = new DbTableField(table);
			id.Name = "Id";
			id.PrimaryKey = true;
			return table;
		}

		private static Connection Connection(Schema schema)
		{
			// Constructed with the schema, the connection becomes part of it; the tests look for
			// its name, Northwind, in the connections window.
			Connection connection = new C1OleDbConnection(schema);
			connection.Name = "Northwind";
			connection.ConnectionString = "Provider=SQLOLEDB;Data Source=localhost";
			return connection;
		}

		/// <summary>A schema of its own: a connection, two tables, a relation and a data set.</summary>
		private static Schema Sample()
		{
			Schema schema = new Schema();
			Connection connection = Connection(schema);
			// The relation gets parent and child but no join conditions; the verify test expects
			// the checker to report exactly that.
			SimpleRelation relation = new SimpleRelation(schema);
			relation.Name = "OrderDetails";
			relation.Parent = Table(schema, "Orders", connection);
			relation.Child = Table(schema, "Details", connection);
			new DataSetDef(schema).Name = "Sales";
			return schema;
		}

		private static string SampleXml()
		{
			MemoryStream stream = new MemoryStream();
			Sample().Save(stream);
			// ToArray copies the whole buffer whatever the position, so a new stream is read from
			// its start; reading the first stream would begin at its end.
			return new StreamReader(new MemoryStream(stream.ToArray())).ReadToEnd();
		}

		/// <summary>
		/// File > Save of the hosted program, while the forms designer's side (C1SchemaDef's
		/// designer) takes the schema back; returns the component.
		/// </summary>
		private static C1SchemaDef SaveToHost(MainForm form)
		{
			C1SchemaDef schemaDef = new C1SchemaDef();
			// The component's site name has to equal the name the mappings were created under, so
			// that the designer takes back this form's schema.
			new Container().Add(schemaDef, ComponentName);
			SchemaDefDesigner ide = new SchemaDefDesigner();
			ide.Initialize(schemaDef);
			Thread host = new Thread(delegate()
			{
				// SerializedSchemaXML stays empty until the designer side has received the saved
				// schema; Poll is called every 20 ms until then.
				while (schemaDef.SerializedSchemaXML == "")
				{
					ide.Poll();
					Thread.Sleep(20);
				}
			});
			// The poller starts before the click so it is already running while the save goes on
			// in the test thread; Join waits at most 30 seconds.
			host.Start();
			Click(form, "saveMenuItem");
			Assert.True(host.Join(30000));
			// An empty status panel means the save cleared the modified mark that a change puts
			// there.
			Assert.Equal("", form.schemaStatusPanel.Text);
			return schemaDef;
		}

		[Fact]
		public void StartedAloneTheProgramSaysItIsNotLicensedAndEnds()
		{
			// Idle is set first so that the final check proves the program ended without leaving
			// another state behind.
			DesignerSharedMemory.SetState(DesignerSharedMemory.SharedState.Idle);
			Standalone(delegate(MainForm form)
			{
				answer = DialogResult.OK;
				form.Show();
				// Lets the queued start-up work run; by the time it returns, the licence message
				// has been answered with OK and the form is gone.
				Application.DoEvents();
				Assert.Equal(new string[] {Consts.strExceptionNotLicensed}, messages.ToArray());
				Assert.True(form.IsDisposed);
				Assert.Equal(DesignerSharedMemory.SharedState.Idle, DesignerSharedMemory.GetState());
			});
		}

		[Fact]
		public void HostedProgramShowsTheGivenSchemaAndHandsTheSavedOneBack()
		{
			Hosted(SampleXml(), delegate(MainForm form)
			{
				Assert.Equal("Simple Tables(Orders(Id),Details(Id)),Composite Tables", Texts(Tree(form, "entitiesListCtrl", "treeEntities").Nodes));
				Assert.Equal("OrderDetails", Texts(Tree(form, "relationshipsListCtrl", "listRelationships").Nodes));
				Assert.Equal("Sales", Texts(Tree(form, "diagramsListCtrl", "listDiagrams").Nodes));
				Assert.Equal("Northwind", Texts(Tree(form, "connectionsListCtrl", "listConnections").Nodes));
				// The table is added straight to the static CurrentSchema after loading; the save
				// then has to carry it back to the component.
				Table(MainForm.CurrentSchema, "Customers", MainForm.CurrentSchema.Connections[0]);
				Assert.NotNull(SaveToHost(form).Schema.Tables["Customers"]);
			});
		}

		[Fact]
		public void OpenSaveAndReopenFromTheRecentFiles()
		{
			string file = Path.GetTempFileName();
			Sample().Save(file);
			Hosted("", delegate(MainForm form)
			{
				// A successful open puts the file at the head of the recent-files list.
				Assert.True(form.OpenSchemaFile(file));
				Assert.Equal(file, ApplicationServices.MRUList[0]);
				Table(MainForm.CurrentSchema, "Customers", MainForm.CurrentSchema.Connections[0]);
				SaveToHost(form);
				// The hosted save also writes the opened file, so loading it again finds
				// Customers.
				Assert.NotNull(Schema.Load(file).Tables["Customers"]);
				// Closing keeps the recent-files list for the second run below.
				Closing(form);
			});
			Hosted("", delegate(MainForm form)
			{
				MenuItem reopen = Get<MenuItem>(form, "reopenMenuItem");
				// The Reopen submenu's items are built when it pops up, so OnPopup is invoked by
				// reflection; each item's text is an "&n " mnemonic followed by the path.
				typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reopen, new object[] {EventArgs.Empty});
				Assert.Equal("&0 " + file, reopen.MenuItems[0].Text);
				reopen.MenuItems[0].PerformClick();
				Assert.Equal("Simple Tables(Orders(Id),Details(Id),Customers(Id)),Composite Tables", Texts(Tree(form, "entitiesListCtrl", "treeEntities").Nodes));
				ApplicationServices.RemoveFromRecentFilesList(file);
				// Takes the temporary file out of the saved list so that the test leaves no entry
				// behind.
				ApplicationServices.SaveMruList("Recent");
			});
			File.Delete(file);
		}

		[Fact]
		public void ToolWindowsFollowTheSchemaAndClearEmptiesThem()
		{
			Standalone(delegate(MainForm form)
			{
				Schema schema = MainForm.CurrentSchema;
				Connection connection = Connection(schema);
				DbTable orders = Table(schema, "Orders", connection);
				CompositeTable all = new CompositeTable(schema);
				all.Name = "All";
				// The relation has no parent or child; only its name, Orders_Orders, is checked.
				Relation relation = new SimpleRelation(schema);
				relation.Name = "Orders_Orders";
				new DataSetDef(schema).Name = "Sales";
				Assert.Equal("Simple Tables(Orders(Id)),Composite Tables(All)", Texts(Tree(form, "entitiesListCtrl", "treeEntities").Nodes));
				Assert.Equal("Orders_Orders", Texts(Tree(form, "relationshipsListCtrl", "listRelationships").Nodes));
				Assert.Equal("Sales", Texts(Tree(form, "diagramsListCtrl", "listDiagrams").Nodes));
				Assert.Equal("Northwind", Texts(Tree(form, "connectionsListCtrl", "listConnections").Nodes));
				Assert.True(MainForm.Designer.IsModified);
				Assert.Equal(Consts.strModified, form.schemaStatusPanel.Text);

				orders.Name = "Order";
				// Relations are removed by index, which IndexOf finds from the name.
				schema.Relations.RemoveAt(schema.Relations.IndexOf(relation.Name));
				new DbTableField(orders).Name = "Total";
				Assert.Equal("Simple Tables(Order(Id,Total)),Composite Tables(All)", Texts(Tree(form, "entitiesListCtrl", "treeEntities").Nodes));
				Assert.Equal("", Texts(Tree(form, "relationshipsListCtrl", "listRelationships").Nodes));

				Click(form, "clearSchemaMenuItem");
				// Clearing keeps the two category nodes and empties the other windows.
				Assert.Equal("Simple Tables,Composite Tables", Texts(Tree(form, "entitiesListCtrl", "treeEntities").Nodes));
				Assert.Equal("", Texts(Tree(form, "diagramsListCtrl", "listDiagrams").Nodes) + Texts(Tree(form, "connectionsListCtrl", "listConnections").Nodes));
			});
		}

		[Fact]
		public void VerifyListsTheCheckersMessages()
		{
			Standalone(delegate(MainForm form)
			{
				Schema schema = MainForm.CurrentSchema;
				Connection connection = Connection(schema);
				DbTable orders = Table(schema, "Orders", connection);
				Click(form, "verifyMenuItem");
				Assert.Equal(Consts.strOutput, Get<Control>(form, "verificationCtrl").Text);
				Assert.NotEmpty(MainForm.Designer.VerificationTree.Nodes);
				foreach (TreeNode node in MainForm.Designer.VerificationTree.Nodes)
					Assert.True(node.ImageIndex == Consts.imgVerifying || node.ImageIndex == Consts.imgDone, node.Text);

				SimpleRelation relation = new SimpleRelation(schema);
				relation.Name = "OrderDetails";
				relation.Parent = orders;
				relation.Child = Table(schema, "Details", connection);
				Click(form, "verifyMenuItem");
				Assert.Contains("Relation: OrderDetails(No join conditions specified)", Texts(MainForm.Designer.VerificationTree.Nodes));
			});
		}

		[Fact]
		public void UnreadableFileIsReportedAndLeftOutOfTheRecentFiles()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "not a schema");
			Standalone(delegate(MainForm form)
			{
				// Room for four entries, and the file is put in the list first, so the test shows
				// that a failed open takes it out.
				ApplicationServices.MRUCount = 4;
				ApplicationServices.AddToRecentFilesList(file);
				answer = DialogResult.OK;
				Assert.False(form.OpenSchemaFile(file));
				// Only the first 20 characters of the message text are compared, so whatever
				// follows that prefix in the shown box does not matter.
				Assert.Contains(messages, m => m.StartsWith(Consts.strErrorLoadingSchema.Substring(0, 20)));
				Assert.DoesNotContain(file, System.Linq.Enumerable.Cast<string>(ApplicationServices.MRUList));
			});
			File.Delete(file);
		}

		[Fact]
		public void OptionsAndToolWindowsLastAcrossARestart()
		{
			foreach (bool value in new bool[] {false, true})
			{
				Hosted("", delegate(MainForm form)
				{
					form.Options.ConfirmDelete = value;
					// The View menu is selected, as opening it would do, before its toggle is read
					// and clicked.
					Get<MenuItem>(form, "viewMenuItem").PerformSelect();
					// Toggles only when the window's visibility differs, so it ends up with
					// Visible equal to value before the form closes.
					if (Get<Control>(form, "relationshipsListCtrl").Visible != value)
						Click(form, "viewRelationsMenuItem");
					Closing(form);
				});
				Hosted("", delegate(MainForm form)
				{
					foreach (string window in new string[] {"entitiesListCtrl", "diagramsListCtrl", "connectionsListCtrl", "tablesListCtrl", "verificationCtrl"})
						Assert.Same(form, Get<Control>(form, window).FindForm());
					Assert.Equal(value, form.Options.ConfirmDelete);
					Assert.Equal(value, Get<Control>(form, "relationshipsListCtrl").Visible);
					Assert.Equal(value, Get<ToolBarButton>(form, "relationsButton").Pushed);
					Assert.True(Get<ToolBarButton>(form, "connectionsButton").Pushed);
					Assert.StartsWith(ComponentName + " - ", form.Text);
				});
			}
		}

		[Fact]
		public void ExitWithUnsavedChangesAsksOnce()
		{
			Hosted("", delegate(MainForm form)
			{
				// A table with no connection is enough to modify the schema; the first Exit asks
				// the strSchemaModified question and gets Cancel, so the form stays visible.
				Table(MainForm.CurrentSchema, "Orders", null);
				Click(form, "exitMenuItem");
				Assert.Equal(new string[] {string.Format(Consts.strSchemaModified, ComponentName)}, messages.ToArray());
				Assert.True(form.Visible);
				messages.Clear();
				// Answering No exits without saving: one question, and the shared state becomes
				// ExitingWithoutAsk.
				answer = DialogResult.No;
				Click(form, "exitMenuItem");
				Assert.Single(messages);
				Assert.Equal(DesignerSharedMemory.SharedState.ExitingWithoutAsk, DesignerSharedMemory.GetState());
			});
		}
	}
}
