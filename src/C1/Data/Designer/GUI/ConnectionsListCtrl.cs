/*
 * Shows the current schema's connections as a flat tree in a tool window and edits that schema
 * collection from menus, the toolbar and keys. Adding builds a provider-specific connection, gives
 * it a unique name, selects its node and starts a label edit. The edit ends in the
 * after-label-edit handler, which rejects names that clash regardless of case. Delete, move and
 * sort work on MainForm.CurrentSchema.Connections. Move and sort then call ReBindControlBase and
 * find the moved connection's node again by its tag.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using App.Data;
using C1.Data.SchemaObjects;
using C1.Data.Designer.Common;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Summary description for ConnectionsListCtrl.
	/// </summary>
	public class ConnectionsListCtrl : ToolWindowBaseCtrl
	{
		private System.Windows.Forms.TreeView listConnections;
		private System.Windows.Forms.ContextMenu contextMenuAdd;
		private System.Windows.Forms.MenuItem menuAddSqlServerConnection;
		private System.Windows.Forms.MenuItem menuAddOracleConnection;
		private System.Windows.Forms.MenuItem menuOleDbConnector;
		private System.Windows.Forms.MenuItem menuAddMSOracleConnection;
		private System.Windows.Forms.MenuItem menuAddBorlandConnection;
		private System.Windows.Forms.MenuItem menuAddCustomConnection;

		private System.Windows.Forms.ToolBarButton toolButtonAdd;
		private System.Windows.Forms.ToolBarButton toolButtonDelete;

		// Required designer variable.
		private System.ComponentModel.Container components = null;
		
		public ConnectionsListCtrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			// Hands the tree view to the base tool window as the control its shared menu commands
			// act on.
			ItemsControl = listConnections;
			
			if (MainForm.Instance != null )
			{
				MainForm.Designer.SchemaConnectionsTreeView = listConnections;
			}
			
			listConnections.ImageList = MainForm.Instance.imageListMain;
			
			Text = Consts.strConnections;
			
			menuCut.Visible = false;
			menuCut.Enabled = false;
			menuAddMSOracleConnection.Text = MessageStrings.MsOracleProviderName;
			menuAddSqlServerConnection.Text = MessageStrings.SqlServerProviderName;
			menuAddOracleConnection.Text = MessageStrings.OracleProviderName;
			menuOleDbConnector.Text = MessageStrings.OleDbProviderName;
			menuAddBorlandConnection.Text = MessageStrings.BorlandProviderName;
			menuAddCustomConnection.Text = MessageStrings.CustomProviderName;
			
			// CloneMenu copies are needed because a WinForms MenuItem can belong to only one
			// parent menu. The originals stay in the toolbar drop-down, and the copies fill the
			// base class's Add submenu.
			menuAdd.MenuItems.Add(menuAddMSOracleConnection.CloneMenu());
			menuAdd.MenuItems.Add(menuOleDbConnector.CloneMenu());
			menuAdd.MenuItems.Add(menuAddOracleConnection.CloneMenu());
			menuAdd.MenuItems.Add(menuAddSqlServerConnection.CloneMenu());
			menuAdd.MenuItems.Add(menuAddBorlandConnection.CloneMenu());
			menuAdd.MenuItems.Add(menuAddCustomConnection.CloneMenu());
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.listConnections = new System.Windows.Forms.TreeView();
			this.contextMenuAdd = new System.Windows.Forms.ContextMenu();
			this.menuAddMSOracleConnection = new System.Windows.Forms.MenuItem();
			this.menuOleDbConnector = new System.Windows.Forms.MenuItem();
			this.menuAddOracleConnection = new System.Windows.Forms.MenuItem();
			this.menuAddSqlServerConnection = new System.Windows.Forms.MenuItem();
			this.menuAddBorlandConnection = new System.Windows.Forms.MenuItem();
			this.menuAddCustomConnection = new System.Windows.Forms.MenuItem();
			this.toolButtonAdd = new System.Windows.Forms.ToolBarButton();
			this.toolButtonDelete = new System.Windows.Forms.ToolBarButton();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Size = new System.Drawing.Size(184, 24);
			// 
			// toolBar1
			// 
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						 this.toolButtonAdd,
																						 this.toolButtonDelete});
			this.toolBar1.Size = new System.Drawing.Size(184, 23);
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.OnToolBarButtonClick);
			// 
			// menuEdit
			// 
			this.menuEdit.Click += new System.EventHandler(this.OnMenuEditClick);
			// 
			// listConnections
			// 
			this.listConnections.ContextMenu = this.contextMenu1;
			this.listConnections.ImageIndex = -1;
			this.listConnections.LabelEdit = true;
			this.listConnections.Location = new System.Drawing.Point(16, 72);
			this.listConnections.Name = "listConnections";
			this.listConnections.SelectedImageIndex = -1;
			this.listConnections.ShowLines = false;
			this.listConnections.ShowPlusMinus = false;
			this.listConnections.ShowRootLines = false;
			this.listConnections.Size = new System.Drawing.Size(136, 176);
			this.listConnections.TabIndex = 1;
			this.listConnections.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnConnectionsTreeViewKeyDown);
			this.listConnections.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnConnectionsTreeViewKeyPress);
			this.listConnections.DoubleClick += new System.EventHandler(this.OnConnectionsTreeViewDoubleClick);
			this.listConnections.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.OnConnectionsTreeViewAfterLabelEdit);
			// 
			// contextMenuAdd
			// 
			this.contextMenuAdd.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuAddCustomConnection,
																						 this.menuAddMSOracleConnection,
																						 this.menuOleDbConnector,
																						 this.menuAddOracleConnection,
																						 this.menuAddSqlServerConnection});
			// 
			// menuAddCustomConnection
			// 
			this.menuAddCustomConnection.Index = 0;
			this.menuAddCustomConnection.Text = "";
			this.menuAddCustomConnection.Click += new System.EventHandler(this.menuAddCustomConnection_Click);
			// 
			// menuAddMSOracleConnection
			// 
			this.menuAddMSOracleConnection.Index = 1;
			this.menuAddMSOracleConnection.Text = "";
			this.menuAddMSOracleConnection.Click += new System.EventHandler(this.menuAddMSOracleConnection_Click);
			// 
			// menuOleDbConnector
			// 
			this.menuOleDbConnector.DefaultItem = true;
			this.menuOleDbConnector.Index = 2;
			this.menuOleDbConnector.Text = "";
			this.menuOleDbConnector.Click += new System.EventHandler(this.menuOleDbConnector_Click);
			// 
			// menuAddOracleConnection
			// 
			this.menuAddOracleConnection.Index = 3;
			this.menuAddOracleConnection.Text = "";
			this.menuAddOracleConnection.Click += new System.EventHandler(this.menuAddOracleConnection_Click);
			// 
			// menuAddSqlServerConnection
			// 
			this.menuAddSqlServerConnection.Index = 4;
			this.menuAddSqlServerConnection.Text = "";
			this.menuAddSqlServerConnection.Click += new System.EventHandler(this.menuAddSqlServerConnection_Click);
			// 
			// toolButtonAdd
			// 
			this.toolButtonAdd.DropDownMenu = this.contextMenuAdd;
			this.toolButtonAdd.ImageIndex = 25;
			this.toolButtonAdd.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.toolButtonAdd.ToolTipText = "Add";
			// 
			// toolButtonDelete
			// 
			this.toolButtonDelete.ImageIndex = 1;
			this.toolButtonDelete.ToolTipText = "Remove";
			// 
			// ConnectionsListCtrl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panel1,
																		  this.listConnections});
			this.Name = "ConnectionsListCtrl";
			this.Size = new System.Drawing.Size(184, 296);
			this.VisibleChanged += new System.EventHandler(this.OnVisibleChanged);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Builds a connection object for the chosen provider on the current schema and names it
		/// uniquely. It then reuses a node already tagged with that object, or creates one with the
		/// connection icon. Any enum value without its own case, including OleDb, gets an OLE DB
		/// connection.
		/// </summary>
		private void AddConnection(ConnectionTypeEnum connectionType)
		{
			Connection connection = null;
			switch (connectionType)
			{
				case ConnectionTypeEnum.SqlServer:
					connection = new C1SqlServerConnection(MainForm.CurrentSchema);
					break;
				case ConnectionTypeEnum.Oracle:
					connection = new C1OracleConnection(MainForm.CurrentSchema);
					break;
				case ConnectionTypeEnum.MSOracle:
					connection = new C1MSOracleConnection(MainForm.CurrentSchema);
					break;
				case ConnectionTypeEnum.Custom:
					connection = new C1CustomConnection(MainForm.CurrentSchema);
					break;
				default:
					connection = new C1OleDbConnection(MainForm.CurrentSchema);
					break;
			}
			
			// The name is made unique among the schema's connections, so the first label edit
			// starts from a name that will not clash.
			string uniqueName = Schema.GetUniqueName(MainForm.CurrentSchema.Connections, Consts.strConnection + "_", Consts.strConnection);
			connection.Name = uniqueName;
			TreeNode node = ComCtrlServices.FindTreeNodeByTag(listConnections, connection);
			if(node == null)
			{
				node = listConnections.Nodes.Add(uniqueName);
				node.Tag = connection;
				node.ImageIndex = Consts.imgSchemaConnection;
				node.SelectedImageIndex = Consts.imgSchemaConnection;
			}
			listConnections.SelectedNode = node;
			
			// Puts the node straight into label editing, so the user's typed name goes through the
			// duplicate check in OnConnectionsTreeViewAfterLabelEdit.
			node.BeginEdit();
		}

		#region Event handling
		
		/// <summary>
		/// Shared by the Edit menu, the Enter key and double-click. With nothing selected, it does
		/// nothing.
		/// </summary>
		private void OnMenuEditClick(object sender, System.EventArgs e)
		{
			if(listConnections.SelectedNode != null)
				MainForm.Designer.EditConnection(listConnections.SelectedNode.Tag);
		}

		private void menuAddMSOracleConnection_Click(object sender, System.EventArgs e)
		{
			AddConnection(ConnectionTypeEnum.MSOracle);
		}

		private void menuOleDbConnector_Click(object sender, System.EventArgs e)
		{
			AddConnection(ConnectionTypeEnum.OleDb);
		}

		private void menuAddOracleConnection_Click(object sender, System.EventArgs e)
		{
			AddConnection(ConnectionTypeEnum.Oracle);
		}

		private void menuAddSqlServerConnection_Click(object sender, System.EventArgs e)
		{
			AddConnection(ConnectionTypeEnum.SqlServer);
		}

		private void menuAddCustomConnection_Click(object sender, System.EventArgs e)
		{
			AddConnection(ConnectionTypeEnum.Custom);
		}

		protected override void OnDeleteClick()
		{
			if(listConnections.SelectedNode != null)
			{
				// A delete request that arrives while the node's label is being edited is ignored.
				if (listConnections.SelectedNode.IsEditing) return;

				Connection connection = (Connection)listConnections.SelectedNode.Tag;
				// A connection still referenced by other schema objects gets its own yes/no
				// warning. Otherwise the usual delete confirmation is shown.
				bool found = C1DataSchemaManager.IsSchemaObjectUsed(connection);

				bool delete = true;
				if (found)
				{
					delete	= DialogResult.Yes == MessageBox.Show(String.Format(Consts.strConnectionInUse, connection.Name), 
                        Consts.strProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				}
				else
				{
					delete = MainForm.ConfirmDeleteMessage(String.Format(Consts.strConfirmDeleteOperation, Consts.strConnection, connection));
				}
				
				if(delete)
				{
					// Removes by the node's position, so it relies on the tree's node order
					// matching the order of the schema's connection collection.
					int index = listConnections.SelectedNode.Index;
					MainForm.CurrentSchema.Connections.RemoveAt(index);

					TreeNode node = ComCtrlServices.FindTreeNodeByTag(listConnections, connection);
					if ( node != null)
						node.Remove();
					
					RefreshToolButtonStates();
				}
			}
		}

		private void OnConnectionsTreeViewAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// WinForms passes a null label when the user cancels the edit. Cancelling here keeps
			// the old text and leaves the name unchanged.
			if (e.Label == null)
			{
				e.CancelEdit = true;
				return;
			}

			// Check for duplicate names.
			for(int i = 0; i < MainForm.CurrentSchema.Connections.Count; i++)
			{
				// The comparison ignores case and skips the node's own connection. Renaming "Conn"
				// to "conn" is allowed, but renaming to "CONN2" fails when another connection is
				// named "Conn2".
				if(String.Compare(e.Label, MainForm.CurrentSchema.Connections[i].Name, true) == 0 && 
					MainForm.CurrentSchema.Connections[i] != e.Node.Tag)
				{
					MessageBox.Show(
						String.Format(Consts.strCouldNotRenameSchemaObject, Consts.GetObjectTypeName(e.Node.Tag), e.Node.Tag), 
						Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					e.CancelEdit = true;
					return;
				}
			}

			((Connection)e.Node.Tag).Name = e.Label;
			
			// The name is committed first, then the main window title is refreshed.
			MainForm.Instance.UpdateTitle();
		}

		internal override void PrepareContextMenu()
		{
			// Delete, Rename, Edit and Copy need a selected node. Paste is enabled by the bool
			// that Paste returns when called with the extra true argument.
			bool result = (listConnections.SelectedNode != null);
			menuDelete.Enabled = result;
			menuRename.Enabled = result;
			menuEdit.Enabled = result;
			menuCopy.Enabled = result;
			menuPaste.Enabled = MainForm.Designer.Clipboard.Paste(MainForm.CurrentSchema, MainForm.CurrentSchema.Connections, true);
		}

		private void OnConnectionsTreeViewKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter arrives as a carriage return and opens the editor, as double-click does.
			if (e.KeyChar == '\r')
			{
				OnMenuEditClick(null, null);
			}
		}

		private void OnConnectionsTreeViewDoubleClick(object sender, System.EventArgs e)
		{
			OnMenuEditClick(null, null);
		}

		private void OnToolBarButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Clicking the Add button itself, rather than its drop-down arrow, adds an OLE DB
			// connection, which matches the drop-down's default item.
			if (e.Button == toolButtonAdd)
			{
				menuOleDbConnector_Click(null, null);
			}
			if (e.Button == toolButtonDelete)
			{
				OnDeleteClick();
			}
		}

		private void OnVisibleChanged(object sender, System.EventArgs e)
		{
			// Keeps the main form's Connections button pressed exactly while this window is
			// visible.
			MainForm.Instance.connectionsButton.Pushed = Visible;
		}

		#endregion

		protected override void OnCopyClick()
		{
			if(listConnections.SelectedNode != null)
			{
				// CopyConnections takes a list, so the single selected connection is wrapped in
				// one.
				System.Collections.ArrayList list = new System.Collections.ArrayList();
				list.Add(listConnections.SelectedNode.Tag);
				MainForm.Designer.Clipboard.CopyConnections(list);
			}
		}

		protected override void OnPasteClick()
		{
			MainForm.Designer.Clipboard.Paste(MainForm.CurrentSchema, MainForm.CurrentSchema.Connections);
		}

		protected override void OnRenameClick()
		{
			TreeNode node = listConnections.SelectedNode;
			if ( node != null )
				node.BeginEdit();
		}

		private void OnConnectionsTreeViewKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F2)
			{
				// F2 and Delete act only when the selected node's tag is a Connection.
				if ( listConnections.SelectedNode != null && listConnections.SelectedNode.Tag is Connection)
					listConnections.SelectedNode.BeginEdit();
			}
			if (e.KeyCode == Keys.Delete)
			{
				if ( listConnections.SelectedNode != null && listConnections.SelectedNode.Tag is Connection)
					OnDeleteClick();
			}
		}

		/// <summary>
		/// Swaps the selected connection with the one whose node follows it, using reference
		/// positions in the schema collection. The tree is then rebuilt and the same connection is
		/// selected again. For example, with [A, B, C] and A selected, the positions are 0 and 1,
		/// which gives [B, A, C] with A still selected. At the last node it returns without any
		/// change.
		/// </summary>
		protected override void OnMoveDown()
		{
			if (listConnections.SelectedNode == null)
				return;
			if (listConnections.SelectedNode.Tag == null)
				return;
			Connection connection = (Connection)listConnections.SelectedNode.Tag;
			TreeNode node = listConnections.SelectedNode.NextNode;
			if (node == null)
				return;
			Connection connectionNext = (Connection)node.Tag;
			int index = MainForm.CurrentSchema.Connections.IndexOfReference(connection);
			int indexNext = MainForm.CurrentSchema.Connections.IndexOfReference(connectionNext);
			if (indexNext != index)
			{
				MainForm.CurrentSchema.Connections.SwapItems(index, indexNext);
				MainForm.Designer.ReBindControlBase();
				TreeNode selNode = ComCtrlServices.FindTreeNodeByTag(listConnections, connection);
				if (selNode != null)
					listConnections.SelectedNode = selNode;
			}
		}

		/// <summary>
		/// Mirror of OnMoveDown, using the previous node. At the first node it returns without any
		/// change.
		/// </summary>
		protected override void OnMoveUp()
		{
			if (listConnections.SelectedNode == null)
				return;
			if (listConnections.SelectedNode.Tag == null)
				return;
			Connection connection = (Connection)listConnections.SelectedNode.Tag;
			TreeNode node = listConnections.SelectedNode.PrevNode;
			if (node == null)
				return;
			Connection connectionPrev = (Connection)node.Tag;
			int index = MainForm.CurrentSchema.Connections.IndexOfReference(connection);
			int indexPrev = MainForm.CurrentSchema.Connections.IndexOfReference(connectionPrev);
			if (indexPrev != index)
			{
				MainForm.CurrentSchema.Connections.SwapItems(index, indexPrev);
				MainForm.Designer.ReBindControlBase();
				TreeNode selNode = ComCtrlServices.FindTreeNodeByTag(listConnections, connection);
				if (selNode != null)
					listConnections.SelectedNode = selNode;
			}
		}

		/// <summary>
		/// A selection sort by Name run directly on the schema collection. Each pass finds the
		/// smallest remaining name from i onward and swaps it into place. The tree is rebound once
		/// at the end, with redrawing suspended between BeginUpdate and EndUpdate.
		/// </summary>
		protected override void OnSortClick()
		{
			listConnections.BeginUpdate();
			for (int i = 0; i < MainForm.CurrentSchema.Connections.Count; i++)
			{
				Connection min = MainForm.CurrentSchema.Connections[i];
				int indValue = i;
				for (int j = i; j < MainForm.CurrentSchema.Connections.Count; j++)
				{
					// CompareTo is a culture-aware string comparison. The strict less-than keeps
					// the earliest item when names are equal, so no swap is made for a tie.
					if (MainForm.CurrentSchema.Connections[j].Name.CompareTo(min.Name) < 0)
					{
						min = MainForm.CurrentSchema.Connections[j];
						indValue = j;
					}
				}
				if (i != indValue)
				{
					// The items at i and indValue trade places; for example [c, a, b] with i = 0
					// gives [a, c, b].
					MainForm.CurrentSchema.Connections.SwapItems(i, indValue);
				}
			}
			MainForm.Designer.ReBindControlBase();
			listConnections.EndUpdate();
		}
	}
}
