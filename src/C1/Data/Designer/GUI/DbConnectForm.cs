using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using App.Data;
using C1.Data.Design;
using C1.Data.SchemaObjects;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Connects the designer to a database, through a connection of the schema or a new connection
	/// string, and lists the database's tables, each with its fields, in the Database tables window
	/// (the designer's mDatabaseTables, which the table name editors list).
	/// </summary>
	public class DbConnectForm : Form
	{
		/// <summary>The connections of the schema, and last the entry for a new connection string.</summary>
		protected internal ComboBox connectionComboBox;
		protected internal ComboBox typeComboBox;
		protected internal TextBox connStringTextBox;
		protected internal TextBox userIdTextBox;
		protected internal TextBox passwordTextBox;
		protected internal Button buttonOK;
		protected internal Button buttonCancel;

		/// <summary>Seconds a connection attempt may take.</summary>
		private const int ConnectTimeout = 15;

		public DbConnectForm()
		{
			InitializeComponent();
			if (!DesignMode)
			{
				typeComboBox.Items.AddRange(new object[] {ConnectionTypeEnum.OleDb, ConnectionTypeEnum.SqlServer, ConnectionTypeEnum.Oracle, ConnectionTypeEnum.MSOracle, ConnectionTypeEnum.Custom});
				typeComboBox.SelectedIndex = 0;
				foreach (Connection connection in MainForm.CurrentSchema.Connections)
					connectionComboBox.Items.Add(connection);
				connectionComboBox.Items.Add(Consts.strNewConnection);
				connectionComboBox.SelectedIndex = 0;
			}
		}

		private void InitializeComponent()
		{
			this.connectionComboBox = new ComboBox();
			this.typeComboBox = new ComboBox();
			this.connStringTextBox = new TextBox();
			this.userIdTextBox = new TextBox();
			this.passwordTextBox = new TextBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			Control[] fields = new Control[] {connectionComboBox, typeComboBox, connStringTextBox, userIdTextBox, passwordTextBox};
			string[] texts = new string[] {"&Connection:", "Connection &type:", "Connection &string:", "&User ID:", "&Password:"};
			for (int i = 0; i < fields.Length; i++)
			{
				Label label = new Label();
				label.Location = new Point(12, 15 + 30 * i);
				label.Size = new Size(116, 20);
				label.TabIndex = 2 * i;
				label.Text = texts[i];
				fields[i].Location = new Point(130, 12 + 30 * i);
				fields[i].Size = new Size(i == 0 || i == 2 ? 330 : 160, 21);
				fields[i].TabIndex = 2 * i + 1;
				this.Controls.Add(label);
				this.Controls.Add(fields[i]);
			}
			this.connectionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.connectionComboBox.Name = "connectionComboBox";
			this.connectionComboBox.SelectedIndexChanged += new EventHandler(this.connectionComboBox_SelectedIndexChanged);
			this.typeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.typeComboBox.Name = "typeComboBox";
			this.connStringTextBox.Name = "connStringTextBox";
			this.userIdTextBox.Name = "userIdTextBox";
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.buttonOK.Location = new Point(304, 172);
			this.buttonOK.Size = new Size(75, 25);
			this.buttonOK.TabIndex = 10;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(385, 172);
			this.buttonCancel.Size = new Size(75, 25);
			this.buttonCancel.TabIndex = 11;
			this.buttonCancel.Text = "Cancel";
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(472, 209);
			this.Controls.AddRange(new Control[] {this.buttonOK, this.buttonCancel});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DbConnectForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Connect to database";
			this.ResumeLayout(false);
		}

		/// <summary>The chosen connection of the schema; null for a new connection string.</summary>
		protected Connection SelectedConnection
		{
			get { return connectionComboBox.SelectedItem as Connection; }
		}

		/// <summary>A connection of the schema brings its type and string; a new connection string is typed in.</summary>
		private void connectionComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			Connection connection = SelectedConnection;
			typeComboBox.Enabled = connection == null;
			connStringTextBox.ReadOnly = connection != null;
			if (connection != null)
			{
				typeComboBox.SelectedItem = connection.ConnectionType;
				connStringTextBox.Text = connection.ConnectionString;
			}
			else
				connStringTextBox.Text = "";
		}

		/// <summary>
		/// Reads the tables and views of the database, with their columns, keys and relations,
		/// signing in with the user and password typed (the connection string's own win); null,
		/// after the message that says why, when nothing could be read.
		/// </summary>
		protected SchemaImporter Connect()
		{
			ConnectionTypeEnum type = (ConnectionTypeEnum) typeComboBox.SelectedItem;
			if (type == ConnectionTypeEnum.Custom)
				return Refuse(Consts.strCantConnectForCustomProvider);
			string connStr = connStringTextBox.Text.Trim();
			if (connStr == "")
				return Refuse(Consts.strSpecifyConnString);
			SchemaImporter importer = new SchemaImporter(MainForm.CurrentSchema, type);
			importer.IncludeTables = true;
			importer.IncludeViews = true;
			importer.UserId = userIdTextBox.Text;
			importer.Password = passwordTextBox.Text;
			Cursor = Cursors.WaitCursor;
			try
			{
				importer.Open(ref connStr, ConnectTimeout);
			}
			catch (Exception e)
			{
				return Refuse(Consts.strDbConnectionError + Environment.NewLine + e.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			if (importer.Tables.Count == 0)
				return Refuse(Consts.strDbConnectionEmpty);
			return importer;
		}

		private static SchemaImporter Refuse(string message)
		{
			MessageBox.Show(message, Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return null;
		}

		/// <summary>A refused OK leaves the dialog open (the button has no DialogResult: Mono ends the dialog once it is set).</summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			if (Apply())
				DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Fills the Database tables window: a node per table (Tag: its DataTable, which a drag
		/// or copy hands to the schema) with a node per field (Tag: its DataColumn), and shows it.
		/// </summary>
		protected virtual bool Apply()
		{
			SchemaImporter importer = Connect();
			if (importer == null)
				return false;
			TreeView tree = MainForm.Designer.mDatabaseTables;
			tree.BeginUpdate();
			tree.Nodes.Clear();
			foreach (DataTable table in importer.InternalDataSet.Tables)
			{
				TreeNode node = tree.Nodes.Add(table.TableName);
				node.ImageIndex = node.SelectedImageIndex = Consts.imgDatabaseTable;
				node.Tag = table;
				foreach (DataColumn column in table.Columns)
				{
					TreeNode field = node.Nodes.Add(column.ColumnName);
					field.ImageIndex = field.SelectedImageIndex = Consts.imgDatabaseTableField;
					field.Tag = column;
				}
			}
			tree.EndUpdate();
			DockPanel.ShowToolWindow(tree.Parent, true);
			return true;
		}
	}
}
