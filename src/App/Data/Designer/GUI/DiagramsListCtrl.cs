/*
 * A tool window lists the current schema's DataSetDefs in a flat TreeView, and each node's Tag
 * holds its schema object. Add, rename, delete, copy, paste, move and sort all act on
 * MainForm.CurrentSchema.DataSetDefs. Afterwards they either edit the matching node directly or
 * call MainForm.Designer.DiagramsListUpdate to rebuild the list. Toolbar buttons, the context
 * menu, double-click, Enter, F2 and Delete all lead to the same few handlers. The constructor
 * hands the tree both to the base class and to MainForm.Designer, so all three work on one
 * control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using C1.Data.SchemaObjects;
using App.Data;
using C1.Data.Designer.Common;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Summary description for DiagramsListCtrl.
	/// </summary>
	public class DiagramsListCtrl : ToolWindowBaseCtrl
	{
		/// <summary>
		/// Each node stands for one schema object stored in its Tag. LabelEdit is on, so renaming
		/// happens in place and is checked in listDataSetDefs_AfterLabelEdit.
		/// </summary>
		private System.Windows.Forms.TreeView listDiagrams;
		private System.Windows.Forms.ToolBarButton tbButtonAdd;
		private System.Windows.Forms.ToolBarButton tbButtonRemove;
		private System.ComponentModel.Container components = null;

		public DiagramsListCtrl()
		{
			InitializeComponent();
			this.ItemsControl = this.listDiagrams;
			// The image list is attached only when a main form instance exists.
			if(MainForm.Instance != null)
			{
				listDiagrams.ImageList = MainForm.Instance.imageListMain;
			}
			// The designer keeps this same tree, so its list updates refill the control shown
			// here.
			MainForm.Designer.DiagramListInstance = listDiagrams;
			Text = Consts.strDataSetDefs;
			// Cut is hidden and disabled, so this list offers copy and paste but no cut.
			this.menuCut.Visible = false;
			this.menuCut.Enabled = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			this.listDiagrams = new System.Windows.Forms.TreeView();
			this.tbButtonAdd = new System.Windows.Forms.ToolBarButton();
			this.tbButtonRemove = new System.Windows.Forms.ToolBarButton();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolBar1
			// 
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.tbButtonAdd,
																						this.tbButtonRemove});
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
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
			// listDiagrams
			// 
			this.listDiagrams.ContextMenu = this.contextMenu1;
			this.listDiagrams.ImageIndex = -1;
			this.listDiagrams.LabelEdit = true;
			this.listDiagrams.Location = new System.Drawing.Point(32, 56);
			this.listDiagrams.Name = "listDiagrams";
			this.listDiagrams.SelectedImageIndex = -1;
			this.listDiagrams.ShowLines = false;
			this.listDiagrams.ShowPlusMinus = false;
			this.listDiagrams.ShowRootLines = false;
			this.listDiagrams.Size = new System.Drawing.Size(136, 160);
			this.listDiagrams.TabIndex = 1;
			this.listDiagrams.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listDataSetDefs_KeyDown);
			this.listDiagrams.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.listDiagrams_KeyPress);
			this.listDiagrams.DoubleClick += new System.EventHandler(this.listDataSetDefs_DoubleClick);
			this.listDiagrams.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.listDataSetDefs_AfterLabelEdit);
			// 
			// tbButtonAdd
			// 
			this.tbButtonAdd.ImageIndex = 11;
			this.tbButtonAdd.ToolTipText = "Add";
			// 
			// tbButtonRemove
			// 
			this.tbButtonRemove.ImageIndex = 1;
			this.tbButtonRemove.ToolTipText = "Remove";
			// 
			// DiagramsListCtrl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panel1,
																		  this.listDiagrams});
			this.Name = "DiagramsListCtrl";
			this.VisibleChanged += new System.EventHandler(this.DataSetDefsListCtrl_VisibleChanged);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		//
		// Implementation
		//
		#region // Implementation

		private void menuAdd_Click(object sender, EventArgs e)
		{
			// Asks the schema for a name not yet used among the DataSetDefs, built from the
			// DataSetDef prefix.
			string name = Schema.GetUniqueName(MainForm.CurrentSchema.DataSetDefs, Consts.strDataSetDef + "_", Consts.strDataSetDef);
			DataSetDef dataSetDef = new DataSetDef(MainForm.CurrentSchema);
			dataSetDef.Name = name;
			// A node is appended with the DataSetDef image only if no node is already tagged with
			// this object.
			TreeNode trNode = ComCtrlServices.FindTreeNodeByTag(listDiagrams, dataSetDef);
			if(trNode == null)
			{
				trNode = listDiagrams.Nodes.Add(dataSetDef.Name);
				trNode.ImageIndex = Consts.imgDataSetDef;
				trNode.SelectedImageIndex = trNode.ImageIndex;
				trNode.Tag = dataSetDef;
			}
			// Selecting the node and calling BeginEdit puts it straight into label editing, so the
			// user can rename it at once. The edit is then checked in AfterLabelEdit.
			listDiagrams.SelectedNode = trNode;
			trNode.BeginEdit();
		}

		private void menuEdit_Click(object sender, EventArgs e)
		{
			if(listDiagrams.SelectedNode != null)
			{
				Diagram dataSetDef = (Diagram)listDiagrams.SelectedNode.Tag;
				if(dataSetDef != null)
				{
					MainForm.Designer.EditDiagram(dataSetDef);
				}
			}
		}

		protected override void OnDeleteClick()
		{
			if(listDiagrams.SelectedNode != null)
			{
				// Nothing is deleted while the selected node's label is being edited.
				if(listDiagrams.SelectedNode.IsEditing)
					return;
				Diagram dataSetDef = (Diagram)listDiagrams.SelectedNode.Tag;
				if(MainForm.ConfirmDeleteMessage(string.Format(Consts.strConfirmDeleteOperation, Consts.strDataSetDef, dataSetDef)))
				{
					// The object is removed by the index of its name in the collection, and then
					// its node is removed from the tree.
					int ind = MainForm.CurrentSchema.DataSetDefs.IndexOf(dataSetDef.Name);
					MainForm.CurrentSchema.DataSetDefs.RemoveAt(ind);
					TreeNode trNode = ComCtrlServices.FindTreeNodeByTag(listDiagrams, dataSetDef);
					if(trNode != null)
					{
						trNode.Remove();
					}
					RefreshToolButtonStates();
				}
			}
		}

		private void listDataSetDefs_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// A null Label means the edit ended without a new label, so the old text is kept.
			if(e.Label == null)
			{
				e.CancelEdit = true;
				return;
			}
			// Names are compared without regard to case. A clash with another object rejects the
			// rename, but a match with the node's own object is allowed. For example, changing
			// "Orders" to "orders" passes.
			for(int i = 0; i < MainForm.CurrentSchema.DataSetDefs.Count; i++)
			{
				if(string.Compare(e.Label, MainForm.CurrentSchema.DataSetDefs[i].Name, true) == 0)
				{
					if(MainForm.CurrentSchema.DataSetDefs[i] != e.Node.Tag)
					{
						MessageBox.Show(string.Format(Consts.strCouldNotRenameSchemaObject, Consts.GetObjectTypeName(e.Node.Tag), e.Node.Tag),
							Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						e.CancelEdit = true;
						return;
					}
				}
			}
			((Diagram)e.Node.Tag).Name = e.Label;
			// The object's name changes only after the check passes, and then the main window
			// title is refreshed.
			MainForm.Instance.UpdateTitle();
		}

		internal override void PrepareContextMenu()
		{
			bool enabled = listDiagrams.SelectedNode != null;
			this.menuDelete.Enabled = enabled;
			this.menuRename.Enabled = enabled;
			this.menuEdit.Enabled = enabled;
			menuCopy.Enabled = enabled;
			// The enabled state of Paste comes from the clipboard's Paste called with an extra
			// true argument. OnPasteClick calls the same method without it.
			menuPaste.Enabled = MainForm.Designer.DiagramClipboard.Paste(MainForm.CurrentSchema, MainForm.CurrentSchema.DataSetDefs, true);
		}
		protected override void OnRenameClick()
		{
			if(listDiagrams.SelectedNode != null)
			{
				listDiagrams.SelectedNode.BeginEdit();
			}
		}

		private void listDataSetDefs_DoubleClick(object sender, EventArgs e)
		{
			menuEdit_Click(null, null);
		}

		private void listDiagrams_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Character 13 is Enter, which opens the selected item like a double-click.
			if(e.KeyChar == (char)13)
			{
				menuEdit_Click(null, null);
			}
		}

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if(e.Button == tbButtonAdd)
			{
				menuAdd_Click(null, null);
			}
			if(e.Button == tbButtonRemove)
			{
				OnDeleteClick();
			}
		}

		protected override void OnCopyClick()
		{
			if(listDiagrams.SelectedNode != null)
			{
				// The clipboard takes a list, but only the selected node's object is put in it.
				ArrayList arrDataSetDefs = new ArrayList();
				arrDataSetDefs.Add(listDiagrams.SelectedNode.Tag);
				MainForm.Designer.DiagramClipboard.CopyDiagrams(arrDataSetDefs);
			}
		}

		protected override void OnPasteClick()
		{
            // The list is rebuilt only when Paste reports success.
            if(MainForm.Designer.DiagramClipboard.Paste(MainForm.CurrentSchema, MainForm.CurrentSchema.DataSetDefs))
			{
				MainForm.Designer.DiagramsListUpdate();
			}
		}

		private void DataSetDefsListCtrl_VisibleChanged(object sender, System.EventArgs e)
		{
			// Keeps the main form's toggle button pressed exactly while this window is visible.
			MainForm.Instance.dataSetsButton.Pushed = Visible;
		}

		private void listDataSetDefs_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode == Keys.F2)
			{
				// F2 renames only when the selected node carries a Diagram.
				if(listDiagrams.SelectedNode != null)
					if(listDiagrams.SelectedNode.Tag is Diagram)
				{
					listDiagrams.SelectedNode.BeginEdit();
				}
			}
			if(e.KeyCode == Keys.Delete)
			{
				if(listDiagrams.SelectedNode != null)
					if(listDiagrams.SelectedNode.Tag is Diagram)
				{
					OnDeleteClick();
				}
			}
		}
		/// <summary>
		/// Swaps the selected object with the next node's object in the schema collection, rebuilds
		/// the list and finds the moved object again by its tag. For example, with A, B, C and B
		/// selected, ind1 is 1 and ind2 is 2. The order becomes A, C, B, and B stays selected.
		/// </summary>
		protected override void OnMoveDown()
		{
			if(listDiagrams.SelectedNode == null)
				return;
			if(listDiagrams.SelectedNode.Tag == null)
				return;
			DataSetDef dataSetDef = (DataSetDef)listDiagrams.SelectedNode.Tag;
			TreeNode trNodeToSwap = listDiagrams.SelectedNode.NextNode;
			if(trNodeToSwap == null)
				return;
			DataSetDef dataSetDefToSwap = (DataSetDef)trNodeToSwap.Tag;
			int ind1 = MainForm.CurrentSchema.DataSetDefs.IndexOf(dataSetDef);
			int ind2 = MainForm.CurrentSchema.DataSetDefs.IndexOf(dataSetDefToSwap);
			if(ind2 != ind1)
			{
                MainForm.CurrentSchema.DataSetDefs.SwapDataSetDefs(ind1, ind2);
				MainForm.Designer.DiagramsListUpdate();
				TreeNode trNode = ComCtrlServices.FindTreeNodeByTag(listDiagrams, dataSetDef);
				if(trNode != null)
				{
					listDiagrams.SelectedNode = trNode;
				}
			}
		}

		/// <summary>
		/// Mirrors OnMoveDown, using the previous node instead. With A, B, C and B selected, the
		/// order becomes B, A, C.
		/// </summary>
		protected override void OnMoveUp()
		{
			if(listDiagrams.SelectedNode == null)
				return;
			if(listDiagrams.SelectedNode.Tag == null)
				return;
			DataSetDef dataSetDef = (DataSetDef)listDiagrams.SelectedNode.Tag;
			TreeNode trNodeToSwap = listDiagrams.SelectedNode.PrevNode;
			if(trNodeToSwap == null)
				return;
			DataSetDef dataSetDefToSwap = (DataSetDef)trNodeToSwap.Tag;
			int ind1 = MainForm.CurrentSchema.DataSetDefs.IndexOf(dataSetDef);
			int ind2 = MainForm.CurrentSchema.DataSetDefs.IndexOf(dataSetDefToSwap);
			if(ind2 != ind1)
			{
                MainForm.CurrentSchema.DataSetDefs.SwapDataSetDefs(ind1, ind2);
				MainForm.Designer.DiagramsListUpdate();
				TreeNode trNode = ComCtrlServices.FindTreeNodeByTag(listDiagrams, dataSetDef);
				if(trNode != null)
				{
					listDiagrams.SelectedNode = trNode;
				}
			}
		}

		/// <summary>
		/// Runs a selection sort on the schema collection by Name using String.CompareTo. For each
		/// position i it finds the smallest name from i to the end and swaps it into i. For
		/// example, C, A, B becomes A, C, B at i=0 and then A, B, C at i=1. BeginUpdate and
		/// EndUpdate hold back redrawing until the rebuilt list is ready.
		/// </summary>
		protected override void OnSortClick()
		{
			listDiagrams.BeginUpdate();
			for(int i = 0; i < MainForm.CurrentSchema.DataSetDefs.Count; i++)
			{
				DataSetDef min = MainForm.CurrentSchema.DataSetDefs[i];
				int minInd = i;
				for(int j = i; j < MainForm.CurrentSchema.DataSetDefs.Count; j++)
				{
					if(MainForm.CurrentSchema.DataSetDefs[j].Name.CompareTo(min.Name) < 0)
					{
						min = MainForm.CurrentSchema.DataSetDefs[j];
						minInd = j;
					}
				}
				if(i != minInd)
				{
                    MainForm.CurrentSchema.DataSetDefs.SwapDataSetDefs(i, minInd);
				}
			}
			MainForm.Designer.DiagramsListUpdate();
			listDiagrams.EndUpdate();
		}
		#endregion
	}
}
