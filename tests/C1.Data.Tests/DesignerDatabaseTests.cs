/*
 * Drives the schema designer's database features through MainForm: connecting and copying a
 * database table into the schema, importing tables with keys and a relation, adding objects
 * created later in the database, comparing schema with database, editing a table's select command,
 * and retrieving fields. Designer runs each test inside WinForms.Answering, which answers message
 * boxes and records their text, and adds a second timer that finds the next dialog of the type
 * given to When and runs the scripted action on it. Each test creates its dsgn_ tables first, and
 * Designer drops them afterwards even when the test fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using App.Data;
using C1.Data.Design;
using C1.Data.Designer;
using C1.Data.Designer.Design;
using C1.Data.Designer.GUI;
using C1.Data.SchemaObjects;
using Npgsql;
using Xunit;
using static C1.Data.Tests.WinForms;

namespace C1.Data.Tests
{
	// The designer's database jobs, through MainForm's menus and dialogs, against the SQL Server
	// replacement (stubs/TdsServer) over PostgreSQL, and PostgreSQL itself through Npgsql.
	public class DesignerDatabaseTests
	{
		/// <summary>
		/// Runs one SQL batch on a fresh SqlClient connection; CreateTables sends several
		/// statements separated by semicolons in one call.
		/// </summary>
		private static void Exec(string sql)
		{
			using (SqlConnection connection = new SqlConnection(PgSchema.TdsConnectionString))
			{
				connection.Open();
				new SqlCommand(sql, connection).ExecuteNonQuery();
			}
		}

		/// <summary>Customers and their orders; the dsgn_note table goes (and all three at the end of each test).</summary>
		private static void CreateTables()
		{
			// Drops child before parent: dsgn_ord references dsgn_cust, and dsgn_note, made by one
			// test, references dsgn_ord. The serial ids and REFERENCES give the primary keys and
			// the foreign key that the import tests expect.
			Exec("DROP TABLE IF EXISTS dsgn_note; DROP TABLE IF EXISTS dsgn_ord; DROP TABLE IF EXISTS dsgn_cust;" +
				"CREATE TABLE dsgn_cust (id serial PRIMARY KEY, name varchar(40) NOT NULL);" +
				"CREATE TABLE dsgn_ord (id serial PRIMARY KEY, cust_id int REFERENCES dsgn_cust, amount numeric(8,2))");
		}

		/// <summary>The two tables and their relation imported into the designer's schema, with the connection "Sales".</summary>
		private static Connection ImportTables()
		{
			// Opens the importer on the connection string, then attaches the schema connection
			// named Sales, so imported tables use it; the compare test later finds this name in
			// its progress text.
			Schema schema = MainForm.CurrentSchema;
			Connection connection = new C1SqlServerConnection(schema);
			connection.Name = "Sales";
			connection.ConnectionString = PgSchema.TdsConnectionString;
			SchemaImporter importer = new SchemaImporter(schema, ConnectionTypeEnum.SqlServer);
			importer.IncludeTables = true;
			importer.Open(connection.ConnectionString);
			importer.Connection = connection;
			importer.SelectedTables.Add("dsgn_cust");
			importer.SelectedTables.Add("dsgn_ord");
			importer.Import(true);
			return connection;
		}

		/// <summary>
		/// Reads the named field through Get and clicks it as a menu item or a button; any other
		/// type fails the cast.
		/// </summary>
		private static void Click(object o, string field)
		{
			object item = Get<object>(o, field);
			if (item is MenuItem)
				((MenuItem) item).PerformClick();
			else
				((Button) item).PerformClick();
		}

		/// <summary>
		/// Flattens a tree into text, writing a node with children as name(children), e.g.
		/// dsgn_cust(id,name); nodes whose text starts with sqls are dropped at every level.
		/// </summary>
		private static string Texts(TreeNodeCollection nodes)
		{
			return string.Join(",", nodes.Cast<TreeNode>().Where(n => !n.Text.StartsWith("sqls")).Select(n => n.Nodes.Count > 0 ? n.Text + "(" + Texts(n.Nodes) + ")" : n.Text));
		}

		/// <summary>
		/// Finds a top-level node by exact text; First throws when none matches.
		/// </summary>
		private static TreeNode Node(TreeView tree, string text)
		{
			return tree.Nodes.Cast<TreeNode>().First(n => n.Text == text);
		}

		/// <summary>
		/// Field names in the table's own order, which the tests compare exactly.
		/// </summary>
		private static string[] Fields(Table table)
		{
			return table.Fields.Cast<TableField>().Select(f => f.Name).ToArray();
		}

		// While a test runs, a timer answers the message boxes (recording their texts), and
		// another (Mono fires no timer inside its own tick, and a dialog's action may open a box)
		// runs the action given for the next dialog of a type; a dialog the action leaves open
		// (giving no next action) is cancelled, and what the action throws is thrown by the test.
		private static List<string> messages;
		/// <summary>
		/// The result the message-box timer gives; Designer resets it to OK, and tests set Yes or
		/// No before a click that asks a question.
		/// </summary>
		private static DialogResult answer;
		/// <summary>
		/// Matched by exact type, so a subclass of the awaited dialog is not picked up.
		/// </summary>
		private static Type dialogType;
		/// <summary>
		/// Holds at most one pending action: a second When before the dialog opens replaces the
		/// first.
		/// </summary>
		private static Action<Form> dialogAction;
		/// <summary>
		/// Only the most recent failing action's exception is kept; Designer rethrows it wrapped.
		/// </summary>
		private static Exception failure;

		/// <summary>
		/// Sets the dialog type and its action together, casting the found form back to T for the
		/// action.
		/// </summary>
		private static void When<T>(Action<T> action) where T : Form
		{
			dialogType = typeof(T);
			dialogAction = f => action((T) f);
		}

		/// <summary>
		/// Copies the visible forms into a list before the timer searches it.
		/// </summary>
		private static IEnumerable<Form> OpenForms()
		{
			return Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
		}

		/// <summary>
		/// Resets the shared state, then runs the test on a new MainForm with both timers running,
		/// and drops the test tables whatever the outcome.
		/// </summary>
		private static void Designer(Action<MainForm> test)
		{
			messages = new List<string>();
			answer = DialogResult.OK;
			dialogAction = null;
			failure = null;
			System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer();
			dialogs.Interval = 100;
			// Each tick does nothing until an action is pending and a visible form of that type is
			// open.
			dialogs.Tick += delegate
			{
				Form open = OpenForms().FirstOrDefault(f => f.GetType() == dialogType);
				if (dialogAction == null || open == null)
					return;
				Action<Form> action = dialogAction;
				// Cleared before the action runs, so an action that calls When queues the next
				// dialog's action instead of running again on the same form.
				dialogAction = null;
				try
				{
					action(open);
				}
				catch (Exception e)
				{
					failure = e;
				}
				// A modal dialog still open with no result and no new action is cancelled, so its
				// ShowDialog returns and the test goes on; if the action queued another When, the
				// dialog stays open for it.
				if (dialogAction == null && open.Visible && open.Modal && open.DialogResult == DialogResult.None)
					open.DialogResult = DialogResult.Cancel;
			};
			try
			{
				// The answer is passed as a lambda, so a test that changes answer affects the
				// boxes that follow.
				WinForms.Answering(messages, () => answer, 5, null, delegate
				{
					// Started after the message boxes' timer, and stopped before it.
					dialogs.Start();
					try
					{
						using (MainForm form = new MainForm())
							test(form);
					}
					finally
					{
						dialogs.Dispose();
					}
				});
			}
			catch (Exception) when (failure != null)
			{
				// When a dialog action failed, its exception becomes the inner exception in place
				// of whatever the test threw.
				throw new Exception("in a dialog", failure);
			}
			finally
			{
				// Other tests read every relation of this database.
				Exec("DROP TABLE IF EXISTS dsgn_note; DROP TABLE IF EXISTS dsgn_ord; DROP TABLE IF EXISTS dsgn_cust");
			}
			// Reports a dialog failure even when the test itself finished without throwing.
			if (failure != null)
				throw new Exception("in a dialog", failure);
		}

		/// <summary>
		/// Picks the last entry of the connection combo, then SQL Server as type and the given
		/// string; used on both the connect and the import dialogs.
		/// </summary>
		private static void NewConnection(DbConnectForm f, string connectionString)
		{
			f.connectionComboBox.SelectedIndex = f.connectionComboBox.Items.Count - 1;
			f.typeComboBox.SelectedItem = ConnectionTypeEnum.SqlServer;
			f.connStringTextBox.Text = connectionString;
		}

		/// <summary>
		/// The first OK uses the custom pg connection and gets a cannot-connect message, a wrong
		/// password gets a connection error, and the right login lists the tables. Copying a field
		/// node of dsgn_cust and pasting it in the entities list makes a DbTable with all its
		/// fields and the id key.
		/// </summary>
		[Fact]
		public void ConnectListsTheDatabaseTablesAndACopiedOneBecomesATableWithItsFields()
		{
			CreateTables();
			Designer(delegate(MainForm form)
			{
				// Adds the connection named pg to the schema, which the first OK click reports as
				// one it cannot connect through.
				PgSchema.CreateConnection(MainForm.CurrentSchema, "pg");
				When<DbConnectForm>(f =>
				{
					f.buttonOK.PerformClick();
					NewConnection(f, PgSchema.TdsServer + ";User ID=c1test;Password=wrong");
					f.buttonOK.PerformClick();
					NewConnection(f, PgSchema.TdsServer);
					f.userIdTextBox.Text = PgSchema.Setting("C1TEST_PG_USER", "c1test");
					f.passwordTextBox.Text = PgSchema.Setting("C1TEST_PG_PASSWORD", "c1test");
					f.buttonOK.PerformClick();
				});
				Click(form, "connectMenuItem");
				Assert.Equal(Consts.strCantConnectForCustomProvider, messages[0]);
				Assert.StartsWith(Consts.strDbConnectionError, messages[1]);
				Assert.Equal(2, messages.Count);
				TreeView tables = MainForm.Designer.mDatabaseTables;
				// Contains rather than Equal, because the database holds other tables too.
				Assert.Contains("dsgn_cust(id,name),dsgn_ord(id,cust_id,amount)", Texts(tables.Nodes));
				EntityItemEditorCtrl picker = new EntityItemEditorCtrl();
				picker.ItemType = Consts.imgDatabaseTable;
				Assert.Contains("dsgn_ord", Get<ListView>(picker, "listEntities").Items.Cast<ListViewItem>().Select(i => i.Text));

				// Nodes[1] is the name field; pasting it still creates the whole table.
				tables.SelectedNode = Node(tables, "dsgn_cust").Nodes[1];
				Get<ToolWindowBaseCtrl>(form, "tablesListCtrl").HandleCopyClick(null, null);
				Get<ToolWindowBaseCtrl>(form, "entitiesListCtrl").HandlePasteClick(null, null);
				DbTable customers = (DbTable) MainForm.CurrentSchema.Tables["dsgn_cust"];
				Assert.Equal("dsgn_cust", customers.DbTableName);
				Assert.Equal(new[] { "id", "name" }, Fields(customers));
				Assert.True(customers.Fields["id"].PrimaryKey);
				Assert.Equal(typeof(string), customers.Fields["name"].Type);
				Assert.Equal("Simple Tables(dsgn_cust(id,name)),Composite Tables", Texts(MainForm.Designer.EntitiesTree.Nodes));
			});
		}

		/// <summary>
		/// The first OK comes before connecting and is refused for lack of checked tables. After
		/// connecting and checking both tables, Yes to clearing the schema removes the table Old,
		/// and the tables arrive with their keys, scale, connection and relation.
		/// </summary>
		[Fact]
		public void ImportClearsTheSchemaWhenAskedAndAddsTheCheckedTablesWithKeysAndRelation()
		{
			CreateTables();
			Designer(delegate(MainForm form)
			{
				new DbTable(MainForm.CurrentSchema).Name = "Old";
				// The schema graph is opened before the import, so the import draws into it, as
				// checked at the end.
				Click(form, "viewSchemaGraphMenuItem");
				When<DbImportForm>(f =>
				{
					NewConnection(f, PgSchema.TdsServer);
					f.userIdTextBox.Text = PgSchema.Setting("C1TEST_PG_USER", "c1test");
					f.passwordTextBox.Text = PgSchema.Setting("C1TEST_PG_PASSWORD", "c1test");
					f.buttonOK.PerformClick();
					Click(f, "buttonConnect");
					f.tablesList.SetItemChecked(f.tablesList.Items.IndexOf("dsgn_cust"), true);
					f.tablesList.SetItemChecked(f.tablesList.Items.IndexOf("dsgn_ord"), true);
					f.buttonOK.PerformClick();
				});
				answer = DialogResult.Yes;
				Click(form, "importMenuItem");
				Assert.Equal(new[] { Consts.strNoSelectedTables, Consts.strConfirmClearBeforeImporting }, messages);
				Schema schema = MainForm.CurrentSchema;
				Assert.Equal(new[] { "dsgn_cust", "dsgn_ord" }, schema.Tables.Cast<Table>().Select(t => t.Name));
				Assert.Equal("Simple Tables(dsgn_cust(id,name),dsgn_ord(id,cust_id,amount)),Composite Tables", Texts(MainForm.Designer.EntitiesTree.Nodes));
				DbTable orders = (DbTable) schema.Tables["dsgn_ord"];
				Assert.True(orders.Fields["id"].PrimaryKey);
				Assert.Equal((byte) 2, ((DbTableField) orders.Fields["amount"]).Scale);
				Assert.Equal(PgSchema.TdsConnectionString, orders.Connection.ConnectionString);
				SimpleRelation relation = (SimpleRelation) schema.Relations[0];
				Assert.Same(schema.Tables["dsgn_cust"], relation.Parent);
				Assert.Same(orders.Fields["cust_id"], relation.Joins[0].ChildField);
				// Parent and child are placed at the same Top.
				Assert.Equal(relation.Parent.DesignInfo.Top, orders.DesignInfo.Top);
				// the open schema graph draws their boxes apart
				Rectangle[] boxes = Get<System.Collections.ArrayList>(form.DiagramDesigner, "boxes").Cast<Control>().Select(box => box.Bounds).ToArray();
				Assert.Equal(2, boxes.Length);
				Assert.False(boxes[0].IntersectsWith(boxes[1]));
			});
		}

		/// <summary>
		/// After an import, a column and a table added in the database are offered as absent
		/// objects; adding the email column and dsgn_note, then all offered relations, puts them in
		/// the schema and the solution tree.
		/// </summary>
		[Fact]
		public void AddAbsentObjectsOffersANewColumnAndTableAndAddsThemWithTheirRelation()
		{
			CreateTables();
			Designer(delegate(MainForm form)
			{
				ImportTables();
				Exec("ALTER TABLE dsgn_cust ADD COLUMN email varchar(60);" +
					"CREATE TABLE dsgn_note (id serial PRIMARY KEY, ord_id int REFERENCES dsgn_ord, txt varchar(200))");
				string offered = null, relations = null;
				When<ImportNewFieldsForm>(f =>
				{
					Click(f, "buttonOK");
					ImportNewObjectsCtrl fields = Get<ImportNewObjectsCtrl>(f, "importFieldsControl");
					offered = Texts(fields.AvailableObjectsTree.Nodes);
					Control buttons = Get<Control>(fields, "doubleTreeViewCtrl1");
					// Nodes[0] of dsgn_cust is its only offered field, email.
					fields.AvailableObjectsTree.SelectedNode = Node(fields.AvailableObjectsTree, "dsgn_cust").Nodes[0];
					Click(buttons, "buttonAdd");
					fields.AvailableObjectsTree.SelectedNode = Node(fields.AvailableObjectsTree, "dsgn_note");
					Click(buttons, "buttonAdd");
					// After this OK the relations control offers only the relation from dsgn_ord
					// to the newly added dsgn_note.
					Click(f, "buttonOK");
					ImportNewObjectsCtrl relationsPage = Get<ImportNewObjectsCtrl>(f, "importRelationsControl");
					relations = Texts(relationsPage.AvailableObjectsTree.Nodes);
					Click(Get<Control>(relationsPage, "doubleTreeViewCtrl1"), "buttonAddAll");
					Click(f, "buttonOK");
				});
				Click(form, "addAbsentObjectsMenuItem");
				Assert.Equal("dsgn_cust(email),dsgn_note(id,ord_id,txt)", offered);
				Assert.Equal("dsgn_ord - dsgn_note", relations);
				Schema schema = MainForm.CurrentSchema;
				Assert.Equal(new[] { "id", "name", "email" }, Fields(schema.Tables["dsgn_cust"]));
				Assert.Equal(new[] { "id", "ord_id", "txt" }, Fields(schema.Tables["dsgn_note"]));
				Relation relation = schema.Relations["dsgn_ord - dsgn_note"];
				Assert.Same(schema.Tables["dsgn_note"].Fields["ord_id"], ((SimpleRelation) relation).Joins[0].ChildField);
				Assert.Contains("dsgn_ord - dsgn_note", Texts(MainForm.Designer.m_SolutionTree.Nodes));
			});
		}

		/// <summary>
		/// Without a connection in the schema, OK gives a message and the dialog stays open. After
		/// an import, a schema field with no column, a dropped foreign key and a new table each
		/// show as a difference. A table lock then holds the compare at its connecting status until
		/// it is cancelled.
		/// </summary>
		[Fact]
		public void CompareListsTheTableFieldAndRelationThatDifferAndCancelStopsIt()
		{
			CreateTables();
			Designer(delegate(MainForm form)
			{
				bool stayed = false;
				When<DiffToolForm>(f =>
				{
					Click(f, "buttonOK");
					// Queues an action for the same dialog type; its running shows the form was
					// still open after the message.
					When<DiffToolForm>(g => stayed = true);
				});
				Click(form, "compareDbMenuItem");
				Assert.True(stayed);
				Assert.Equal(new[] { Consts.strSpecifyConnecion }, messages);
				ImportTables();
				// A schema field with no matching database column, reported as a bound-field
				// error.
				new DbTableField(MainForm.CurrentSchema.Tables["dsgn_cust"]) { Name = "gone", DbFieldName = "gone" };
				// dsgn_ord_cust_id_fkey is the name PostgreSQL gives the inline REFERENCES on
				// cust_id.
				Exec("ALTER TABLE dsgn_ord DROP CONSTRAINT dsgn_ord_cust_id_fkey; CREATE TABLE dsgn_note (id int)");
				TreeView diff = ((OutputCtrl) Get<ToolWindowBaseCtrl>(form, "verificationCtrl").ItemsControl).diffTree;
				// Reading Handle creates the tree's window, giving it an owning thread for the
				// cross-thread check below.
				Assert.NotEqual(IntPtr.Zero, diff.Handle);
				// The diff runs on a thread of its own and changes the tree only through the tree's
				// thread; a progress window left open by a failed diff is cancelled.
				When<DiffToolForm>(f =>
				{
					When<DiffProcessForm>(p =>
					{
						// Waits up to 250 rounds of 20 ms, about five seconds, pumping messages,
						// for the progress window to close by itself.
						for (int i = 0; i < 250 && p.Visible; i++)
						{
							Application.DoEvents();
							System.Threading.Thread.Sleep(20);
						}
					});
					Click(f, "buttonOK");
				});
				// With the check on, a change to the diff tree made from the worker thread throws.
				Control.CheckForIllegalCrossThreadCalls = true;
				try
				{
					Click(form, "compareDbMenuItem");
				}
				finally
				{
					Control.CheckForIllegalCrossThreadCalls = false;
				}
				string result = Texts(diff.Nodes);
				Assert.Contains(string.Format(ComparisonMessages.TableNotInSchemaWarning, "dsgn_note"), result);
				Assert.Contains(string.Format(ComparisonMessages.BoundFieldDbNameError, "dsgn_cust.gone"), result);
				Assert.Contains(string.Format(ComparisonMessages.SchemaRelationNoDatabaseWarning, "dsgn_cust - dsgn_ord"), result);

				string status = null;
				// Connects straight to the database behind the TDS server by swapping the database
				// name in the connection string, and holds an exclusive lock on dsgn_ord inside a
				// transaction while the compare runs.
				using (NpgsqlConnection locker = new NpgsqlConnection(PgSchema.ConnectionString.Replace("Database=" + PgSchema.Setting("C1TEST_PG_DB", "c1test"), "Database=" + PgSchema.Setting("C1TEST_TDS_DB", "c1test_tds"))))
				{
					locker.Open();
					NpgsqlTransaction transaction = locker.BeginTransaction();
					new NpgsqlCommand("LOCK TABLE dsgn_ord IN ACCESS EXCLUSIVE MODE", locker, transaction).ExecuteNonQuery();
					When<DiffToolForm>(f =>
					{
						When<DiffProcessForm>(p =>
						{
							// Waits up to 50 rounds of 20 ms, about one second, for the status
							// label to show text, records it, then clicks button1 to cancel.
							for (int i = 0; i < 50 && p.statusLabel.Text == ""; i++)
							{
								Application.DoEvents();
								System.Threading.Thread.Sleep(20);
							}
							status = p.statusLabel.Text;
							Click(p, "button1");
						});
						Click(f, "buttonOK");
					});
					Click(form, "compareDbMenuItem");
					// Rolling back releases the lock once the cancelled compare has returned.
					transaction.Rollback();
				}
				Assert.Equal(ComparisonMessages.ConnectingMessage, status);
				// After cancelling, the tree holds only the comparing line for Sales and the
				// aborted note.
				Assert.Equal(string.Format(ComparisonMessages.ComparingObjectsMessage, "Sales") + "," + Consts.strOperationAborted, Texts(diff.Nodes));
			});
		}

		/// <summary>The property grid's side of a type editor: its context, and a drop-down that picks an item.</summary>
		private class EditorHost : ITypeDescriptorContext, IWindowsFormsEditorService
		{
			/// <summary>
			/// Returned as Instance, the object whose property is being edited.
			/// </summary>
			internal object Table;
			internal string Pick;
			internal List<string> Listed;
			public IContainer Container { get { return null; } }
			public object Instance { get { return Table; } }
			public PropertyDescriptor PropertyDescriptor { get { return null; } }
			public bool OnComponentChanging() { return true; }
			public void OnComponentChanged() { }
			/// <summary>
			/// Answers every service request with itself, so the editor gets this object as its
			/// IWindowsFormsEditorService.
			/// </summary>
			public object GetService(Type type) { return this; }
			public void CloseDropDown() { }
			public DialogResult ShowDialog(Form form) { return form.ShowDialog(); }
			/// <summary>
			/// Records what the drop-down lists and selects Pick in place of a user's click; the
			/// editor's result shows it reads that selection once this returns.
			/// </summary>
			public void DropDownControl(Control control)
			{
				ListBox list = (ListBox) control;
				Listed = list.Items.Cast<string>().ToList();
				list.SelectedItem = Pick;
			}
		}

		/// <summary>
		/// For a stored-procedure table the editor drops down the database's procedures and returns
		/// the one picked; for text it opens a dialog showing the current SQL and returns what was
		/// typed.
		/// </summary>
		[Fact]
		public void SelectCommandTextEditorListsProceduresOrEditsTheText()
		{
			CreateTables();
			// A PostgreSQL SQL function, expected to appear in the editor's procedure list.
			Exec("DROP FUNCTION IF EXISTS dsgn_total(int); CREATE FUNCTION dsgn_total(c int) RETURNS bigint AS 'SELECT COUNT(*) FROM dsgn_ord WHERE cust_id = c' LANGUAGE sql");
			Designer(delegate(MainForm form)
			{
				Schema schema = new Schema();
				C1SqlServerConnection connection = new C1SqlServerConnection(schema);
				connection.ConnectionString = PgSchema.TdsConnectionString;
				DbTable table = new DbTable(schema);
				table.Connection = connection;
				table.DataMode = DataModeEnum.SqlBased;
				table.SelectCommandType = CommandTypeEnum.StoredProcedure;
				EditorHost host = new EditorHost { Table = table, Pick = "dsgn_total" };
				SelectSqlEditor editor = new SelectSqlEditor();
				Assert.Equal(UITypeEditorEditStyle.DropDown, editor.GetEditStyle(host));
				Assert.Equal("dsgn_total", editor.EditValue(host, host, ""));
				Assert.Contains("dsgn_total", host.Listed);

				table.SelectCommandType = CommandTypeEnum.Text;
				Assert.Equal(UITypeEditorEditStyle.Modal, editor.GetEditStyle(host));
				string shown = null;
				When<SelectSqlEditorForm>(f =>
				{
					shown = f.sqlTextBox.Text;
					f.sqlTextBox.Text = "SELECT name FROM dsgn_cust";
					Click(f, "okButton");
				});
				Assert.Equal("SELECT name FROM dsgn_cust", editor.EditValue(host, host, "SELECT 1"));
				Assert.Equal("SELECT 1", shown);
			});
		}

		/// <summary>
		/// Reads a PostgreSQL table's fields with type and length, adds a SQL Server table's
		/// columns after a field already defined, asks before refreshing, and reports a failed
		/// login.
		/// </summary>
		[Fact]
		public void RetrieveFieldsReadsATableAlsoThroughAPostgreSqlConnectionAndReportsAFailure()
		{
			CreateTables();
			PgSchema.Exec("DROP TABLE IF EXISTS dsgn_pg; CREATE TABLE dsgn_pg (id int PRIMARY KEY, name varchar(20), price numeric(8,2))");
			Designer(delegate(MainForm form)
			{
				Schema schema = MainForm.CurrentSchema;
				DbTable pg = new DbTable(schema);
				pg.Connection = PgSchema.CreateConnection(schema, "pg");
				pg.DbTableName = "dsgn_pg";
				MainForm.Designer.UpdateDbTableFields2(pg, true);
				Assert.Equal(new[] { "id", "name", "price" }, Fields(pg));
				Assert.Equal(typeof(decimal), pg.Fields["price"].Type);
				Assert.Equal(20, ((DbTableField) pg.Fields["name"]).MaxLength);

				DbTable sql = new DbTable(schema);
				sql.Connection = new C1SqlServerConnection(schema);
				sql.Connection.ConnectionString = PgSchema.TdsConnectionString;
				sql.DbTableName = "dsgn_cust";
				new DbTableField(sql) { Name = "name", DbFieldName = "name" };
				// The name field defined beforehand keeps first place, and id is appended after it
				// with its primary key.
				MainForm.Designer.UpdateDbTableFields2(sql, false);
				Assert.Equal(new[] { "name", "id" }, Fields(sql));
				Assert.True(sql.Fields["id"].PrimaryKey);

				// No to the confirmation leaves the fields as they are; only the question is
				// recorded.
				answer = DialogResult.No;
				MainForm.Designer.RefreshTableFields(sql, true);
				Assert.Equal(new[] { Consts.strConfirmRetrieveDbFields }, messages);
				sql.Connection.ConnectionString = PgSchema.TdsServer + ";User ID=c1test;Password=wrong";
				answer = DialogResult.OK;
				MainForm.Designer.UpdateDbTableFields2(sql, true);
				// messages[1] follows the question above and is recorded when the wrong password
				// fails.
				Assert.StartsWith(Consts.strCouldNotRetrieveFields, messages[1]);
			});
		}
	}
}
