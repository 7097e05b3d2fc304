/*
 * Tool window that lists the current schema's tables in a tree, with database tables under the
 * first root node and composite tables under the second, each node tagged with its Table object.
 * Its handlers turn menu, toolbar, keyboard, label edit and drag-and-drop actions into changes on
 * MainForm.CurrentSchema.Tables, then ask MainForm.Designer to rebuild the tree and select again
 * the node whose tag matches the changed table. The constructor hands the tree to the designer as
 * EntitiesTree, which is how the designer fills and refreshes it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;

using System.Runtime.InteropServices;


using System.Data.SqlClient;
using App.Data;
using C1.Data.SchemaObjects;
using C1.Data.Designer.Common;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Summary description for EntitiesListCtrl.
	/// </summary>
	public class EntitiesListCtrl : ToolWindowBaseCtrl
	{
		private System.Windows.Forms.TreeView treeEntities;
		private System.Windows.Forms.ToolBarButton tbAdd;
		private System.Windows.Forms.ToolBarButton tbRemove;
		private System.Windows.Forms.ContextMenu cmAdd;
		private System.Windows.Forms.MenuItem miAddTable;
		private System.Windows.Forms.MenuItem miAddCompositeTable;
		/// <summary>
		/// The ToolWindow component for enumeration of entities in schema.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public EntitiesListCtrl()
		{
			InitializeComponent();

			// Clones are added because a MenuItem can belong to only one menu, and the originals
			// stay in the toolbar drop-down.
			this.menuAdd.MenuItems.Add(this.miAddTable.CloneMenu());
			this.menuAdd.MenuItems.Add(this.miAddCompositeTable.CloneMenu());

			// Gives the inherited base tool window logic this tree as the control it works on.
			this.ItemsControl = this.treeEntities;

			MainForm.Designer.EntitiesTree = this.treeEntities;

			if( MainForm.Instance != null )
				this.treeEntities.ImageList = MainForm.Instance.imageListMain;

			this.Text = Consts.strTables;

			// Cut has no meaning for tables here, so it is both hidden and disabled.
			this.menuCut.Visible = false;
			this.menuCut.Enabled = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if(components != null)
					components.Dispose();
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cmAdd = new System.Windows.Forms.ContextMenu();
			this.miAddTable = new System.Windows.Forms.MenuItem();
			this.miAddCompositeTable = new System.Windows.Forms.MenuItem();
			this.treeEntities = new System.Windows.Forms.TreeView();
			this.tbAdd = new System.Windows.Forms.ToolBarButton();
			this.tbRemove = new System.Windows.Forms.ToolBarButton();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolBar1
			// 
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.tbAdd,
																						this.tbRemove});
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// menuEdit
			// 
			this.menuEdit.Click += new System.EventHandler(this.OnMenuEdit_Click);
			// 
			// menuDelete
			// 
			this.menuDelete.Shortcut = System.Windows.Forms.Shortcut.None;
			// 
			// cmAdd
			// 
			this.cmAdd.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				  this.miAddTable,
																				  this.miAddCompositeTable});
			// 
			// miAddTable
			// 
			this.miAddTable.DefaultItem = true;
			this.miAddTable.Index = 0;
			this.miAddTable.Text = "Simple Table";
			this.miAddTable.Click += new System.EventHandler(this.OnMiAddTable_Click);
			// 
			// miAddCompositeTable
			// 
			this.miAddCompositeTable.Index = 1;
			this.miAddCompositeTable.Text = "Composite Table";
			this.miAddCompositeTable.Click += new System.EventHandler(this.OnMiAddCompositeTable_Click);
			// 
			// treeEntities
			// 
			this.treeEntities.AllowDrop = true;
			this.treeEntities.ContextMenu = this.contextMenu1;
			this.treeEntities.ImageIndex = -1;
			this.treeEntities.LabelEdit = true;
			this.treeEntities.Location = new System.Drawing.Point(32, 56);
			this.treeEntities.Name = "treeEntities";
			this.treeEntities.SelectedImageIndex = -1;
			this.treeEntities.Size = new System.Drawing.Size(136, 144);
			this.treeEntities.TabIndex = 1;
			this.treeEntities.KeyDown += new System.Windows.Forms.KeyEventHandler(this.EntitiesListCtrl_KeyDown);
			this.treeEntities.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnTreeView_KeyPress);
			this.treeEntities.DoubleClick += new System.EventHandler(this.OnTreeView_DoubleClick);
			this.treeEntities.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.OnTreeEntities_AfterLabelEdit);
			this.treeEntities.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnTreeEntities_DragEnter);
			this.treeEntities.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnTreeEntities_ItemDrag);
			this.treeEntities.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.OnTreeEntities_BeforeLabelEdit);
			this.treeEntities.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnTreeEntities_DragDrop);
			// 
			// tbAdd
			// 
			this.tbAdd.DropDownMenu = this.cmAdd;
			this.tbAdd.ImageIndex = 0;
			this.tbAdd.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.tbAdd.ToolTipText = "Add";
			// 
			// tbRemove
			// 
			this.tbRemove.ImageIndex = 1;
			this.tbRemove.ToolTipText = "Remove";
			// 
			// EntitiesListCtrl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panel1,
																		  this.treeEntities});
			this.Name = "EntitiesListCtrl";
			this.VisibleChanged += new System.EventHandler(this.OnVisibleChanged);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.EntitiesListCtrl_KeyDown);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Opens the table editor for the selected node; group and field nodes, whose tags are not
		/// tables, are ignored. Enter and double-click also come here.
		/// </summary>
		private void OnMenuEdit_Click(object sender, System.EventArgs e)
		{
			TreeNode selNode = treeEntities.SelectedNode;
			if(selNode == null) return;

			object tagX = selNode.Tag;
			if(tagX is C1.Data.SchemaObjects.Table)
			{
				MainForm.Designer.EditTable(tagX);
				
			}
		}

		#region Internal Methods
		internal override void PrepareContextMenu()
		{
			bool enableButton = false;
			TreeNode tn = treeEntities.SelectedNode;
			object tagtn = null;
			if(tn != null)
			{
				// Group nodes and field nodes are told apart by their image index; edit, delete
				// and rename are disabled on them.
				enableButton = tn.ImageIndex != Consts.imgDbTables && 
					tn.ImageIndex != Consts.imgCompositeTables &&
					tn.ImageIndex != Consts.imgTableField &&
					tn.ImageIndex != Consts.imgCalcField;

				tagtn = tn.Tag;
			}

			menuEdit.Enabled = enableButton;
			menuDelete.Enabled = enableButton;
			menuRename.Enabled = enableButton;

			menuCopy.Enabled = (tagtn is C1.Data.SchemaObjects.Table);
			// The boolean result of this Paste form sets whether Paste is enabled, the same form
			// DragEnter uses to choose its drop effect.
			menuPaste.Enabled = MainForm.Designer.CopyPasteBuffer.Paste(MainForm.CurrentSchema, MainForm.CurrentSchema.Tables, true);
		}
		#endregion

		protected override void OnDeleteClick()
		{
			if (treeEntities.SelectedNode == null)
				return;

			if(! (treeEntities.SelectedNode.Tag is C1.Data.SchemaObjects.Table))
				return;

			// A node whose label is being edited is not deleted.
			if (treeEntities.SelectedNode.IsEditing) return;

			C1.Data.SchemaObjects.Table table = (C1.Data.SchemaObjects.Table)treeEntities.SelectedNode.Tag;

			// The index is taken before the confirmation so the table can be removed by position
			// afterwards.
			int index = MainForm.CurrentSchema.Tables.IndexOf(table.Name);
			bool inUse = C1DataSchemaManager.IsSchemaObjectUsed(table);

			// A table still used elsewhere in the schema gets a Yes/No warning; otherwise the
			// ordinary delete confirmation is shown.
			bool agree = true;
			if(inUse)
				agree = MessageBox.Show(string.Format(Consts.strTableInUse, table.Name), Consts.strProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
			else
				agree = MainForm.ConfirmDeleteMessage(string.Format(Consts.strConfirmDeleteOperation, Consts.strTable, table));
			if( ! agree ) return;

			MainForm.CurrentSchema.Tables.RemoveAt(index);

			// The node is searched for by tag, because the table may sit under either group.
			TreeNode fdf3NodeToRemove = 
				global::C1.Data.Designer.Common.ComCtrlServices.FindTreeNodeByTag(treeEntities, table);
			if(fdf3NodeToRemove != null)
				fdf3NodeToRemove.Remove();

			this.RefreshToolButtonStates();
		}

		protected override void OnRenameClick()
		{
			TreeNode selNode = treeEntities.SelectedNode;
			if(selNode != null) selNode.BeginEdit();			
		}

		/// <summary>
		/// Swaps the selected table with the one whose node follows it in the schema list, rebuilds
		/// the tree, then selects the moved table's new node, since the rebuild replaces the nodes.
		/// </summary>
		protected override void OnMoveDown()
		{
			if (treeEntities.SelectedNode == null)
				return;

			if(treeEntities.SelectedNode.Tag == null)
				return;

			C1.Data.SchemaObjects.Table table1 = 
				(C1.Data.SchemaObjects.Table)treeEntities.SelectedNode.Tag;
			TreeNode tn = treeEntities.SelectedNode.NextNode;
			if(tn == null) return;
			C1.Data.SchemaObjects.Table table2 = (C1.Data.SchemaObjects.Table)tn.Tag;

			int index1 = MainForm.CurrentSchema.Tables.IndexOf(table1);
			int index2 = MainForm.CurrentSchema.Tables.IndexOf(table2);
			if(index2 != index1)
			{				
				MainForm.CurrentSchema.Tables.SwapTables(index1, index2);
				MainForm.Designer.RefreshTables();

				TreeNode tNode = 
					global::C1.Data.Designer.Common.ComCtrlServices.FindTreeNodeByTag(treeEntities, table1);
				if(tNode != null)
					treeEntities.SelectedNode = tNode;
			}
		}

		protected override void OnMoveUp()
		{
			if (treeEntities.SelectedNode == null)
				return;

			if(treeEntities.SelectedNode.Tag == null)
				return;

			C1.Data.SchemaObjects.Table table1 = 
				(C1.Data.SchemaObjects.Table) treeEntities.SelectedNode.Tag;
			TreeNode tn = treeEntities.SelectedNode.PrevNode;
			if(tn == null) return;
			C1.Data.SchemaObjects.Table table2 = (C1.Data.SchemaObjects.Table)tn.Tag;
			int index1 = MainForm.CurrentSchema.Tables.IndexOf(table1);
			int index2 = MainForm.CurrentSchema.Tables.IndexOf(table2);
			if(index2 != index1)
			{				
				MainForm.CurrentSchema.Tables.SwapTables(index1, index2);
				MainForm.Designer.RefreshTables();

				TreeNode tNode = 
					global::C1.Data.Designer.Common.ComCtrlServices.FindTreeNodeByTag(treeEntities, table1);
				if(tNode != null)
					treeEntities.SelectedNode = tNode;
			}
		}

		/// <summary>
		/// Selection sort by name on the schema's table list: each pass finds the smallest name
		/// from position i onward and swaps it to i, so B, A, C becomes A, B, C after the first
		/// swap. Drawing is suspended while the tree is rebuilt.
		/// </summary>
		protected override void OnSortClick()
		{
			treeEntities.BeginUpdate();
			for(int i = 0; i < MainForm.CurrentSchema.Tables.Count; i++)
			{
				C1.Data.SchemaObjects.Table t0 = 
					MainForm.CurrentSchema.Tables[i];
				int index0 = i;
				for(int j = i; j < MainForm.CurrentSchema.Tables.Count; j++)
				{
					// CompareTo here compares by the current culture, and is case-sensitive.
					if(MainForm.CurrentSchema.Tables[j].Name.CompareTo(t0.Name) < 0)
					{
						t0 = MainForm.CurrentSchema.Tables[j];
						index0 = j;
					}
				}
				if(i != index0)
				{
					MainForm.CurrentSchema.Tables.SwapTables(i, index0);
				}
			}
			MainForm.Designer.RefreshTables();
			treeEntities.EndUpdate();
		}

		private void OnMiAddTable_Click(object sender, System.EventArgs e)
		{
			// Builds a name not yet used in the table list, from the table prefix.
			string name = global::C1.Data.SchemaObjects.Schema.GetUniqueName(MainForm.CurrentSchema.Tables,
				Consts.strTable + "_",
				Consts.strTable);

			DbTable new_table = new DbTable(MainForm.CurrentSchema, null);
			new_table.Name = name;
			
			// Nodes[0] is the group for database tables. The table has its node from joining the
			// schema; one is added here only if it is missing.
			TreeNode tn = 
				global::C1.Data.Designer.Common.ComCtrlServices.FindTreeNodeByTag(treeEntities, new_table);
			if(tn == null)
			{
				tn = treeEntities.Nodes[0].Nodes.Add(name);
				tn.Tag = new_table;						
				tn.ImageIndex = Consts.imgDbTable;
				tn.SelectedImageIndex = tn.ImageIndex;
			}
			
			treeEntities.Nodes[0].Expand();

			treeEntities.SelectedNode = tn;
			MainForm.Designer.OnDbTableAdded(new_table);

			// Starts label editing at once, so the user can type a name that AfterLabelEdit checks
			// and applies.
			tn.BeginEdit();
		}

		/// <summary>
		/// Same steps as adding a simple table, but the node goes under the second root node, the
		/// composite tables group.
		/// </summary>
		private void OnMiAddCompositeTable_Click(object sender, System.EventArgs e)
		{
			string name = global::C1.Data.SchemaObjects.Schema.GetUniqueName(MainForm.CurrentSchema.Tables,
				Consts.strCompositeTable2 + "_",
				Consts.strCompositeTable2);

			CompositeTable new_table = new CompositeTable(MainForm.CurrentSchema, null);
			new_table.Name = name;
	
			TreeNode tn = 
				global::C1.Data.Designer.Common.ComCtrlServices.FindTreeNodeByTag(treeEntities, new_table);
			if(tn == null)
			{
				tn = treeEntities.Nodes[1].Nodes.Add(name);
				tn.Tag = new_table;						
				tn.ImageIndex = Consts.imgCompositeTable;
				tn.SelectedImageIndex = tn.ImageIndex;
			}
			
			treeEntities.Nodes[1].Expand();

			treeEntities.SelectedNode = tn;
			MainForm.Designer.OnCompositeTableAdded(new_table);

			tn.BeginEdit();
		}

		private void OnTreeEntities_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			// Label is null when the edit ended without a change, so nothing is renamed.
			if(e.Label == null)
			{
				e.CancelEdit = true;
				return;
			}

			if(e.Node.Tag is C1.Data.SchemaObjects.Table)
			{
				for(int i = 0; i < MainForm.CurrentSchema.Tables.Count; i++)
				{
					// Names are compared ignoring case, and the table being renamed is skipped, so
					// changing only its case is allowed.
					if(string.Compare(e.Label, MainForm.CurrentSchema.Tables[i].Name, true)
						== 0 && MainForm.CurrentSchema.Tables[i] != e.Node.Tag)
					{						
						MessageBox.Show(string.Format(Consts.strCouldNotRenameSchemaObject, Consts.GetObjectTypeName(e.Node.Tag), e.Node.Tag), Consts.strProductName,
							MessageBoxButtons.OK, MessageBoxIcon.Warning);
						e.CancelEdit = true;
						return;
					}
				}
				((C1.Data.SchemaObjects.Table)e.Node.Tag).Name = e.Label;
				MainForm.Instance.UpdateTitle();
			}
		}

		private void OnTreeEntities_BeforeLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			// The two group nodes cannot be renamed.
			if(e.Node.ImageIndex == Consts.imgDbTables || e.Node.ImageIndex == Consts.imgCompositeTables)
				e.CancelEdit = true;
		}

		private void OnTreeView_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(e.KeyChar == '\r')
			{
				OnMenuEdit_Click(null, null);
			}
		}

		private void OnTreeView_DoubleClick(object sender, System.EventArgs e)
		{			
			OnMenuEdit_Click(null, null);
		}

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// The Add button's main part adds a simple table; composite tables come from its
			// drop-down.
			if(e.Button == tbAdd)
				OnMiAddTable_Click(null, null);
			
			if(e.Button == tbRemove)
				OnDeleteClick();
		}
		
		protected override void OnCopyClick()
		{
			if(this.treeEntities.SelectedNode != null && this.treeEntities.SelectedNode.Tag != null)
			{
				ArrayList ar = new ArrayList();
				ar.Add(this.treeEntities.SelectedNode.Tag);
				MainForm.Designer.CopyPasteBuffer.CopyEntities(ar);
			}
		}

		protected override void OnPasteClick()
		{
			MainForm.Designer.CopyPasteBuffer.Paste(MainForm.CurrentSchema, MainForm.CurrentSchema.Tables);
		}

		/// <summary>
		/// Puts the selected table into the drag buffer and starts a copy drag with the table
		/// itself as the data.
		/// </summary>
		private void OnTreeEntities_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			// The node dragged, which a press that starts a drag has not selected yet.
			this.treeEntities.SelectedNode = (TreeNode) e.Item;
			if(this.treeEntities.SelectedNode != null)
			{
				if(this.treeEntities.SelectedNode.Tag == null)
					return;
				ArrayList ar = new ArrayList();
				ar.Add(this.treeEntities.SelectedNode.Tag);
				MainForm.Designer.DragDropBuffer.CopyEntities(ar);
				this.treeEntities.DoDragDrop(this.treeEntities.SelectedNode.Tag, DragDropEffects.Copy);
			}
		}

		private void OnTreeEntities_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// The drop point is turned from screen coordinates into this control's client
			// coordinates before the paste.
			Point pnt = this.PointToClient(new Point(e.X, e.Y));
			MainForm.Designer.DragDropBuffer.Paste(MainForm.CurrentSchema, MainForm.CurrentSchema.Tables, pnt.X, pnt.Y);
		}

		private void OnTreeEntities_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// A drag whose stored object is a table, such as one started from this tree, is
			// refused.
			if(MainForm.Designer.DragDropBuffer.StoredDataType.IsSubclassOf(typeof(C1.Data.SchemaObjects.Table)))
			{
				e.Effect = DragDropEffects.None;
				return;
			}
			if(MainForm.Designer.DragDropBuffer.Paste(MainForm.CurrentSchema, MainForm.CurrentSchema.Tables, e.X, e.Y, true))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		private void OnVisibleChanged(object sender, System.EventArgs e)
		{
			// Keeps the main form's Tables toolbar button pushed exactly while this window is
			// visible.
			MainForm.Instance.tablesButton.Pushed = this.Visible;
		}

		/// <summary>
		/// Wired to both the tree and the control: F2 renames and Delete removes, both only when a
		/// table node is selected.
		/// </summary>
		private void EntitiesListCtrl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.F2)
			{
				if(treeEntities.SelectedNode != null && treeEntities.SelectedNode.Tag is C1.Data.SchemaObjects.Table)
					treeEntities.SelectedNode.BeginEdit();
			}

			if(e.KeyCode == Keys.Delete)
			{
				if(treeEntities.SelectedNode != null && treeEntities.SelectedNode.Tag is C1.Data.SchemaObjects.Table)
					OnDeleteClick();
			}
		}
	}
}
