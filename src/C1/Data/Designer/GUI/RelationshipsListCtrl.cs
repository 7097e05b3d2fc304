/*
 * Lists the current schema's relations as a flat tree view, one node per relation with the
 * Relation in its Tag. It handles adding, deleting, renaming, reordering, sorting, copying and
 * pasting them. The constructor registers this tree as MainForm.Designer.m_SolutionTree, so the
 * designer's RefreshSolutionTree and tag lookups act on it. Changes go to
 * MainForm.CurrentSchema.Relations first. After reordering, the tree is rebuilt and the moved
 * relation is reselected by searching for its tag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using App.Data;
using C1.Data.SchemaObjects;
using C1.Data.Designer.Common;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Summary description for RelationshipsListCtrl.
	/// </summary>
	public class RelationshipsListCtrl : C1.Data.Designer.GUI.ToolWindowBaseCtrl
	{
		#region Fields (4) 

		private System.Windows.Forms.ToolBarButton m_btnAdd;
		private System.Windows.Forms.ToolBarButton m_btnRemove;

		/// <summary>
		/// Shown flat: lines, plus/minus and root lines are turned off, and label editing is on for
		/// renaming.
		/// </summary>
		private TreeView listRelationships;
        private System.ComponentModel.Container components = null;

		#endregion Fields 

		#region Constructors (1) 

		public RelationshipsListCtrl()
		{
			InitializeComponent();
			ItemsControl = listRelationships;

			// The image list is taken only when the main form exists, while the registration as
			// m_SolutionTree below happens regardless.
			if (MainForm.Instance != null)
				listRelationships.ImageList = MainForm.Instance.imageListMain;
			MainForm.Designer.m_SolutionTree = listRelationships;

			Text = Consts.strRelations;
			// Cut has no handler in this control, so it is hidden and disabled.
			menuCut.Visible = false;
			menuCut.Enabled = false;
		}

		#endregion Constructors 

		#region Methods (20) 


		// Private Methods (15) 

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.m_btnAdd = new System.Windows.Forms.ToolBarButton();
            this.m_btnRemove = new System.Windows.Forms.ToolBarButton();
            this.listRelationships = new System.Windows.Forms.TreeView();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolBar1
            // 
            this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                                                                                        this.m_btnAdd,
                                                                                        this.m_btnRemove});
            this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
            // 
            // menuEdit
            // 
            this.menuEdit.Click += new System.EventHandler(this.menuEdit_Click);
            // 
            // menuDelete
            // 
            this.menuDelete.Shortcut = System.Windows.Forms.Shortcut.None;
            // 
            // menuAdd
            // 
            this.menuAdd.Click += new System.EventHandler(this.menuAdd_Click);
            // 
            // menuRename
            // 
            this.menuRename.Click += new System.EventHandler(this.HandleRenameClick);
            // 
            // m_btnAdd
            // 
            this.m_btnAdd.ImageIndex = 13;
            this.m_btnAdd.ToolTipText = "Add";
            // 
            // m_btnRemove
            // 
            this.m_btnRemove.ImageIndex = 1;
            this.m_btnRemove.ToolTipText = "Remove";
            // 
            // listRelationships
            // 
            this.listRelationships.ContextMenu = this.contextMenu1;
            this.listRelationships.ImageIndex = -1;
            this.listRelationships.LabelEdit = true;
            this.listRelationships.Location = new System.Drawing.Point(24, 56);
            this.listRelationships.Name = "listRelationships";
            this.listRelationships.SelectedImageIndex = -1;
            this.listRelationships.ShowLines = false;
            this.listRelationships.ShowPlusMinus = false;
            this.listRelationships.ShowRootLines = false;
            this.listRelationships.Size = new System.Drawing.Size(152, 160);
            this.listRelationships.TabIndex = 1;
            this.listRelationships.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listRelationships_KeyDown);
            this.listRelationships.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.listRelationships_KeyPress);
            this.listRelationships.DoubleClick += new System.EventHandler(this.listRelationships_DoubleClick);
            this.listRelationships.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.listRelationships_AfterLabelEdit);
            // 
            // RelationshipsListCtrl
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.panel1,
                                                                          this.listRelationships});
            this.Name = "RelationshipsListCtrl";
            this.VisibleChanged += new System.EventHandler(this.RelationshipsListCtrl_VisibleChanged);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Shared by double-click, Enter and the Edit menu; it opens the property page for the
		/// selected node's Tag and does nothing with no selection.
		/// </summary>
		private void menuEdit_Click(object sender, System.EventArgs e)
		{
			if (listRelationships.SelectedNode != null)
				MainForm.Designer.ShowPropertyPage(listRelationships.SelectedNode.Tag);
		}

		/// <summary>
		/// The new relation joins the schema in its constructor; a node is added when the tree has
		/// none for it yet. Its name comes from Schema.GetUniqueName against the current relations.
		/// </summary>
		private void menuAdd_Click(object sender, System.EventArgs e)
		{
			Relation rel = new SimpleRelation(MainForm.CurrentSchema);
			rel.Name = Schema.GetUniqueName(MainForm.CurrentSchema.Relations, Consts.strRelation + "_", Consts.strRelation);

			// A node already tagged with this relation is reused instead of duplicated; label
			// editing starts at once so the user can replace the generated name.
			TreeNode node = ComCtrlServices.FindTreeNodeByTag(listRelationships, rel);
			if (node == null)
			{
				node = listRelationships.Nodes.Add(rel.Name);
				node.ImageIndex = Consts.imgRelation;
				node.SelectedImageIndex = node.ImageIndex;
				node.Tag = rel;
			}
			listRelationships.SelectedNode = node;
			node.BeginEdit();
		}

		protected override void OnDeleteClick()
		{
			TreeNode node = listRelationships.SelectedNode;
			if (node == null)
				return;
			// A node whose label is in edit is left alone; both the Delete key and the menu paths
			// end here.
			if (node.IsEditing)
				return;

			Relation rel = (Relation)listRelationships.SelectedNode.Tag;

			bool delete = false;
			// A relation in use gets a yes/no warning naming it; otherwise the usual delete
			// confirmation is shown.
			bool used = C1DataSchemaManager.IsSchemaObjectUsed(rel);
			if (used)
				delete = MessageBox.Show(string.Format(Consts.strRelationInUse, rel.Name), Consts.strProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
			else 
				delete = MainForm.ConfirmDeleteMessage(string.Format(Consts.strConfirmDeleteOperation, Consts.strRelation, rel));

			if (delete)
			{
				// Located by name, which the rename check keeps unique ignoring case; the node is
				// then removed and the toolbar states are recomputed.
				int index = MainForm.CurrentSchema.Relations.IndexOf(rel.Name);
				MainForm.CurrentSchema.Relations.RemoveAt(index);

				TreeNode anode = ComCtrlServices.FindTreeNodeByTag(listRelationships, rel);
				if (anode != null)
					anode.Remove();
				RefreshToolButtonStates();
			}
		}

		internal override void PrepareContextMenu()
		{
			bool Flag = false;

			TreeNode node = listRelationships.SelectedNode;
			if (node != null) 
				Flag = true;
			

			menuEdit.Enabled = Flag;
			menuDelete.Enabled = Flag;
			menuRename.Enabled = Flag;
			menuCopy.Enabled = Flag;
			
			// Paste is enabled from the boolean the clip manager returns when called with a
			// trailing true for the relations collection.
			menuPaste.Enabled = MainForm.Designer.m_ClipManager.Paste(MainForm.CurrentSchema, MainForm.CurrentSchema.Relations, true);
		}

		protected override void OnRenameClick()
		{
			if (listRelationships.SelectedNode != null)
				listRelationships.SelectedNode.BeginEdit();
		}

		protected override void OnCopyClick()
		{
			if (listRelationships.SelectedNode != null && listRelationships.SelectedNode.Tag != null)
			{
				ArrayList list = new ArrayList();
				list.Add(listRelationships.SelectedNode.Tag);
				MainForm.Designer.m_ClipManager.CopyRelationships(list);
			}
		}

		protected override void OnPasteClick()
		{
			MainForm.Designer.m_ClipManager.Paste(MainForm.CurrentSchema, MainForm.CurrentSchema.Relations);
		}

		/// <summary>
		/// A null label means the edit ended with no new text and is cancelled. Another relation
		/// already using the name, compared ignoring case, cancels with a warning; renaming a
		/// relation to its own name in another case passes.
		/// </summary>
		private void listRelationships_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			if (e.Label == null)
			{
				e.CancelEdit = true;
				return;
			}

			for (int i = 0; i < MainForm.CurrentSchema.Relations.Count; i ++)
				if ((string.Compare(e.Label, MainForm.CurrentSchema.Relations[i].Name, true) == 0) && (MainForm.CurrentSchema.Relations[i] != e.Node.Tag))
				{
					MessageBox.Show(string.Format(Consts.strCouldNotRenameSchemaObject, Consts.GetObjectTypeName(e.Node.Tag), e.Node.Tag), Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					e.CancelEdit = true;
					return;
				}

			Relation rel = (Relation)e.Node.Tag;
			rel.Name = e.Label;

			// The main form title is updated after each accepted rename.
			MainForm.Instance.UpdateTitle();
		}

		private void listRelationships_DoubleClick(object sender, System.EventArgs e)
		{
			menuEdit_Click(null, null);
		}

		private void listRelationships_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
				menuEdit_Click(null, null);
		}

		private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button == m_btnAdd)
				menuAdd_Click(null, null);
			if (e.Button == m_btnRemove)
				OnDeleteClick();
		}

		/// <summary>
		/// Keeps the main form's relations toolbar button pushed exactly while this window is
		/// visible.
		/// </summary>
		private void RelationshipsListCtrl_VisibleChanged(object sender, System.EventArgs e)
		{
			MainForm.Instance.relationsButton.Pushed = Visible;
		}

		private void listRelationships_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// F2 and Delete act only on nodes tagged with a Relation.
			if (e.KeyCode == Keys.F2 &&
				listRelationships.SelectedNode != null &&
				listRelationships.SelectedNode.Tag is Relation)
				listRelationships.SelectedNode.BeginEdit();
			
			if (e.KeyCode == Keys.Delete &&
				listRelationships.SelectedNode != null &&
				listRelationships.SelectedNode.Tag is Relation)
				OnDeleteClick();
		}

		protected override void OnMoveDown()
		{
			if (listRelationships.SelectedNode == null)
				return;
			if (listRelationships.SelectedNode.Tag == null)
				return;

			// Swaps this relation with the next node's relation in the schema list, rebuilds the
			// tree and reselects rel1 by tag; nothing happens at the last node or when both
			// positions match.
			Relation rel1 = (Relation)listRelationships.SelectedNode.Tag;
			TreeNode node = listRelationships.SelectedNode.NextNode;
			if (node == null)
				return;

			Relation rel2 = (Relation)node.Tag;

			int pos1 = MainForm.CurrentSchema.Relations.IndexOf(rel1);
			int pos2 = MainForm.CurrentSchema.Relations.IndexOf(rel2);

			if (pos2 != pos1)
			{
				MainForm.CurrentSchema.Relations.SwapRelations(pos1, pos2);
				MainForm.Designer.RefreshSolutionTree();

				TreeNode node1 = ComCtrlServices.FindTreeNodeByTag(listRelationships, rel1);
				if (node1 != null)
					listRelationships.SelectedNode = node1;
			}

		}

		protected override void OnMoveUp()
		{
			if (listRelationships.SelectedNode == null)
				return;
			if (listRelationships.SelectedNode.Tag == null)
				return;

			// Mirror of OnMoveDown using the previous node.
			Relation rel1 = (Relation)listRelationships.SelectedNode.Tag;
			TreeNode node = listRelationships.SelectedNode.PrevNode;
			if (node == null)
				return;

			Relation rel2 = (Relation)node.Tag;

			int pos1 = MainForm.CurrentSchema.Relations.IndexOf(rel1);
			int pos2 = MainForm.CurrentSchema.Relations.IndexOf(rel2);

			if (pos2 != pos1)
			{
				MainForm.CurrentSchema.Relations.SwapRelations(pos1, pos2);
				MainForm.Designer.RefreshSolutionTree();

				TreeNode node1 = ComCtrlServices.FindTreeNodeByTag(listRelationships, rel1);
				if (node1 != null)
					listRelationships.SelectedNode = node1;
			}
		}

		/// <summary>
		/// A selection sort on the schema list by ordinal name comparison (CompareTo). SwapRelations
		/// swaps two items in place, then the tree is rebuilt once.
		/// </summary>
		protected override void OnSortClick()
		{
			// BeginUpdate and EndUpdate bracket the sort and tree rebuild so the list is not
			// redrawn in between.
			listRelationships.BeginUpdate();
			for (int i = 0; i < MainForm.CurrentSchema.Relations.Count; i++)
			{
				Relation small = MainForm.CurrentSchema.Relations[i];
				int small_index = i;
				// The scan starts at j = i, so small begins as item i itself. Example: names B, A,
				// C: pass 0 finds A at index 1 and swaps to A, B, C; later passes find nothing
				// smaller.
				for (int j = i; j < MainForm.CurrentSchema.Relations.Count; j++)
				{
					if (MainForm.CurrentSchema.Relations[j].Name.CompareTo(small.Name) < 0)
					{
						small = MainForm.CurrentSchema.Relations[j];
						small_index = j;
					}
				}
				if (i != small_index)
					MainForm.CurrentSchema.Relations.SwapRelations(i, small_index);
			}
			MainForm.Designer.RefreshSolutionTree();
			listRelationships.EndUpdate();
		}

		#endregion Methods 
	}
}
