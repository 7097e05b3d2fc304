using System;
using System.Drawing;
using System.Windows.Forms;
using App.Data;
using C1.Data.Design;
using C1.Data.SchemaObjects;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Imports the structure of a database into the schema: Connect lists the database's tables,
	/// and on OK the checked ones become tables of the schema with their fields and keys, laid out
	/// along their relations, which become relations of the schema when asked.
	/// </summary>
	public class DbImportForm : DbConnectForm
	{
		private Button buttonConnect;
		private Label labelTables;
		internal CheckedListBox tablesList;
		internal CheckBox relationsCheckBox;
		/// <summary>What Connect read; null until then, and again once the connection settings change.</summary>
		private SchemaImporter importer;

		public DbImportForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.buttonConnect = new Button();
			this.labelTables = new Label();
			this.tablesList = new CheckedListBox();
			this.relationsCheckBox = new CheckBox();
			this.SuspendLayout();
			this.buttonConnect.Location = new Point(385, 131);
			this.buttonConnect.Size = new Size(75, 25);
			this.buttonConnect.TabIndex = 12;
			this.buttonConnect.Text = "Co&nnect";
			this.buttonConnect.Click += new EventHandler(this.buttonConnect_Click);
			this.labelTables.Location = new Point(12, 168);
			this.labelTables.Size = new Size(300, 20);
			this.labelTables.Text = "T&ables to import:";
			this.labelTables.TabIndex = 13;
			this.tablesList.CheckOnClick = true;
			this.tablesList.Location = new Point(12, 190);
			this.tablesList.Name = "tablesList";
			this.tablesList.Size = new Size(448, 184);
			this.tablesList.TabIndex = 14;
			this.relationsCheckBox.Checked = true;
			this.relationsCheckBox.Location = new Point(12, 382);
			this.relationsCheckBox.Name = "relationsCheckBox";
			this.relationsCheckBox.Size = new Size(300, 22);
			this.relationsCheckBox.TabIndex = 15;
			this.relationsCheckBox.Text = "Import &relations between the tables";
			this.buttonOK.Location = new Point(304, 414);
			this.buttonCancel.Location = new Point(385, 414);
			this.buttonOK.TabIndex = this.buttonCancel.TabIndex = 16;
			this.AcceptButton = this.buttonConnect;
			this.ClientSize = new Size(472, 451);
			this.Controls.AddRange(new Control[] {this.buttonConnect, this.labelTables, this.tablesList, this.relationsCheckBox});
			this.Name = "DbImportForm";
			this.Text = "Import database structure";
			EventHandler forget = new EventHandler(this.ForgetTables);
			this.connectionComboBox.SelectedIndexChanged += forget;
			this.typeComboBox.SelectedIndexChanged += forget;
			this.connStringTextBox.TextChanged += forget;
			this.ResumeLayout(false);
		}

		/// <summary>Other connection settings: the tables listed are not theirs.</summary>
		private void ForgetTables(object sender, EventArgs e)
		{
			importer = null;
			tablesList.Items.Clear();
		}

		private void buttonConnect_Click(object sender, EventArgs e)
		{
			ForgetTables(null, null);
			importer = Connect();
			if (importer == null)
				return;
			foreach (string table in importer.Tables)
				tablesList.Items.Add(table);
			AcceptButton = buttonOK;
		}

		/// <summary>
		/// Imports the checked tables; a schema that has objects is first cleared when the user
		/// says so (its connections stay, the import may read through one of them).
		/// </summary>
		protected override bool Apply()
		{
			if (importer == null || tablesList.CheckedItems.Count == 0)
			{
				MessageBox.Show(Consts.strNoSelectedTables, Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			Schema schema = MainForm.CurrentSchema;
			if (schema.Tables.Count + schema.Relations.Count + schema.DataSetDefs.Count > 0)
			{
				DialogResult answer = MessageBox.Show(Consts.strConfirmClearBeforeImporting, Consts.strProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				if (answer == DialogResult.Cancel)
					return false;
				if (answer == DialogResult.Yes)
				{
					schema.DataSetDefs.Clear();
					schema.Relations.Clear();
					schema.Tables.Clear();
					MainForm.Instance.RefreshSchemaViews();
				}
			}
			importer.Connection = SelectedConnection != null ? SelectedConnection : NewConnection();
			foreach (string table in tablesList.CheckedItems)
				importer.SelectedTables.Add(table);
			int imported = schema.Tables.Count;
			importer.Import(relationsCheckBox.Checked);
			// The new tables take the size of the designer's boxes, by which the layout steps.
			for (int i = imported; i < schema.Tables.Count; i++)
			{
				schema.Tables[i].DesignInfo.Width = DiagramDesignerCtrl.DefaultWidth;
				schema.Tables[i].DesignInfo.Height = DiagramDesignerCtrl.DefaultHeight;
			}
			importer.FormatTablePositions(10, 10);
			MainForm.Instance.RefreshSchemaViews();   // an open graph shows them where they now stand
			return true;
		}

		/// <summary>A connection of the schema for the new connection string, which keeps the user and password typed for it.</summary>
		private Connection NewConnection()
		{
			Schema schema = MainForm.CurrentSchema;
			Connection connection = Connection.CreateConnection(schema, (ConnectionTypeEnum) typeComboBox.SelectedItem);
			connection.Name = Schema.GetUniqueName(schema.Connections, Consts.strConnection + "_", Consts.strConnection);
			string connStr = connStringTextBox.Text.Trim();
			string up = connStr.ToUpper();
			if (up.IndexOf("USER ID=") == -1 && userIdTextBox.Text != "")
				connStr += ";User ID=" + userIdTextBox.Text;
			if (up.IndexOf("PASSWORD=") == -1 && passwordTextBox.Text != "")
				connStr += ";Password=" + passwordTextBox.Text;
			connection.ConnectionString = connStr;
			return connection;
		}
	}
}
