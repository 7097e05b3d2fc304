/*
 * A two-pane WinForms control with a list of the collection's items on the left, including a
 * toolbar and context menu, and a PropertyGrid on the right showing the selected item. It does no
 * collection work itself. Add, remove, rename, swap, sort and clipboard actions are delegated to
 * the BaseCollectionEditor in CollectionEditor. That editor must be assigned before Collection,
 * because the Collection setter asks it for each node's text and image. Each node's Tag holds its
 * item, and nodes are matched by comparing Tag references. LockUpdate and UnlockUpdate suspend
 * tree rebuilding while the editor reorders items, then rebuild the tree once.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using App.Data;
using C1.Data.Designer.Common;
using C1.Data.Designer.GUI;

namespace C1.Data.Designer
{
	public class BaseCollectionEditorCtrl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Panel panel1;
		internal System.Windows.Forms.StatusBar itemStatusBar;
		internal System.Windows.Forms.StatusBarPanel itemStatusPanel;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.StatusBar statusBar2;
		private System.Windows.Forms.StatusBarPanel statusBarPanel2;
		private System.Windows.Forms.Panel panel3;
		internal System.Windows.Forms.PropertyGrid propertyGrid;
		internal System.Windows.Forms.ToolBarButton addButton;
		private System.Windows.Forms.ToolBarButton btnRemove;
		private System.Windows.Forms.ToolBarButton btnDown;
		private System.Windows.Forms.ToolBarButton btnUp;
		private System.Windows.Forms.ContextMenu ctxListMenu;
		internal System.Windows.Forms.TreeView itemTree;
		private System.Windows.Forms.MenuItem menuAdd;
		private System.Windows.Forms.MenuItem menuRemove;
		private System.Windows.Forms.MenuItem menuCut;
		private System.Windows.Forms.MenuItem menuCopy;
		private System.Windows.Forms.MenuItem menuPaste;
		private System.Windows.Forms.MenuItem menuRename;
		private System.Windows.Forms.MenuItem menuSort;
		private System.Windows.Forms.MenuItem menuSeparator;
		internal System.Windows.Forms.ToolBar toolBar;

		private bool _modelessEditing = false;
		private object _collection;
		private BaseCollectionEditor _collectionEditor;
        /// <summary>
        /// Left-pane width fraction; it is reapplied on every resize.
        /// </summary>
        private double _splitterPosition = 50 / 100.0;
        private bool _lockCollectionUpdate;

		private System.ComponentModel.Container components = null;
		public BaseCollectionEditorCtrl()
		{
			InitializeComponent();
			if(MainForm.Instance!=null)
			{
				toolBar.ImageList = MainForm.Instance.imageListMain;
				itemTree.ImageList = MainForm.Instance.imageListMain;
			}
		}

        #region properties
		/// <summary>
		/// CollectionEditor must be set before this is read, since it asks the editor whether the
		/// selected node's item may be removed.
		/// </summary>
		internal bool CanRemoveSelected
		{
			get
			{
				return itemTree.SelectedNode != null && _collectionEditor.CanRemove(itemTree.SelectedNode.Tag);
			}
		}
		public object Collection
		{
			get
			{
				return _collection;
			}
			set
			{
				// While locked, the value is discarded rather than stored; UnlockUpdate reassigns
				// the previously stored _collection instead.
				if(_lockCollectionUpdate)
					return;
				_collection = value;
				itemTree.Nodes.Clear();
				if(value==null)
					return;
				IEnumerator enu = null;
				int cnt = 0;
				// Only CollectionBase-derived collections are accepted. Any other type throws
				// after the tree has already been cleared and _collection replaced.
				if(_collection is CollectionBase)
				{
					cnt = ((CollectionBase)_collection).Count;
					enu = ((CollectionBase)_collection).GetEnumerator();
				}
				else
				{
					throw new Exception("Unsupported collection type");
				}
				enu.Reset();
				// Exactly Count items are enumerated. Each node gets its item as Tag, plus the
				// text and image index from the editor, with the selected image matching the
				// normal one.
				for(int i=0;i<cnt;i++)
				{
					enu.MoveNext();
					TreeNode node = itemTree.Nodes.Add(_collectionEditor.GetItemText(enu.Current));
					node.Tag = enu.Current;
					node.ImageIndex = _collectionEditor.GetObjectId(enu.Current);
					node.SelectedImageIndex = node.ImageIndex;
				}
				// The first item is selected and shown in the grid; an empty collection leaves the
				// grid blank.
				if(itemTree.Nodes.Count>0)
				{
					itemTree.SelectedNode = itemTree.Nodes[0];
					propertyGrid.SelectedObject = itemTree.SelectedNode.Tag;
				}
				else
					propertyGrid.SelectedObject = null;
			}
		}
		public BaseCollectionEditor CollectionEditor
		{
			get
			{
				return _collectionEditor;
			}
			set
			{
				_collectionEditor = value;
				if(value!=null)
				{
					itemTree.LabelEdit = value.EnableRename;
				}
			}
		}
		public bool ModelessEditing
		{
			get
			{
				return _modelessEditing;
			}
			set
			{
				_modelessEditing = value;
			}
		}

		internal bool CanPaste
		{
			get
			{
				return _collectionEditor.CanPaste();
			}
		}
		internal bool CanCopySelected
		{
			get
			{
				return itemTree.SelectedNode != null && _collectionEditor.CanCopy(itemTree.SelectedNode.Tag);
			}
		}
		/// <summary>
		/// Cutting is allowed exactly when copying is, because a cut is a copy followed by a
		/// removal.
		/// </summary>
		internal bool CanCutSelected
		{
			get
			{
				return CanCopySelected;
			}
		}
		public double SplitterPosition
		{
			get
			{
				return _splitterPosition;
			}
			set
			{
				// The cast truncates, so 0.5 on a 409-pixel control gives a 204-pixel left panel.
				panel1.Width = (int)(this.Width * value);
				_splitterPosition = value;
			}
		}
        #endregion properties
		#region Designer generated code
		private void InitializeComponent()
		{
			this.btnUp = new System.Windows.Forms.ToolBarButton();
			this.itemTree = new System.Windows.Forms.TreeView();
			this.ctxListMenu = new System.Windows.Forms.ContextMenu();
			this.menuAdd = new System.Windows.Forms.MenuItem();
			this.menuCut = new System.Windows.Forms.MenuItem();
			this.menuCopy = new System.Windows.Forms.MenuItem();
			this.menuPaste = new System.Windows.Forms.MenuItem();
			this.menuRemove = new System.Windows.Forms.MenuItem();
			this.menuRename = new System.Windows.Forms.MenuItem();
			this.menuSeparator = new System.Windows.Forms.MenuItem();
			this.menuSort = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.toolBar = new System.Windows.Forms.ToolBar();
			this.addButton = new System.Windows.Forms.ToolBarButton();
			this.btnRemove = new System.Windows.Forms.ToolBarButton();
			this.btnDown = new System.Windows.Forms.ToolBarButton();
			this.itemStatusBar = new System.Windows.Forms.StatusBar();
			this.itemStatusPanel = new System.Windows.Forms.StatusBarPanel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.statusBar2 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.itemStatusPanel)).BeginInit();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
			this.SuspendLayout();
			// 
			// btnUp
			// 
			this.btnUp.ImageIndex = 16;
			this.btnUp.ToolTipText = "Move up";
			// 
			// itemTree
			// 
			this.itemTree.ContextMenu = this.ctxListMenu;
			this.itemTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.itemTree.HideSelection = false;
			this.itemTree.ImageIndex = -1;
			this.itemTree.LabelEdit = true;
			this.itemTree.Location = new System.Drawing.Point(0, 48);
			this.itemTree.Name = "listItems";
			this.itemTree.SelectedImageIndex = -1;
			this.itemTree.ShowLines = false;
			this.itemTree.ShowPlusMinus = false;
			this.itemTree.ShowRootLines = false;
			this.itemTree.Size = new System.Drawing.Size(144, 248);
			this.itemTree.TabIndex = 2;
			this.itemTree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.itemTree_KeyDown);
			this.itemTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.itemTree_AfterSelect);
			this.itemTree.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.itemTree_AfterLabelEdit);
			// 
			// ctxListMenu
			// 
			this.ctxListMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.menuAdd,
																						this.menuCut,
																						this.menuCopy,
																						this.menuPaste,
																						this.menuRemove,
																						this.menuRename,
																						this.menuSeparator,
																						this.menuSort});
			this.ctxListMenu.Popup += new System.EventHandler(this.ctxListMenu_Popup);
			// 
			// menuAdd
			// 
			this.menuAdd.Index = 0;
			this.menuAdd.Text = "Add";
			this.menuAdd.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuCut
			// 
			this.menuCut.Index = 1;
			this.menuCut.Text = "Cu&t";
			this.menuCut.Click += new System.EventHandler(this.OnCutMenuClick);
			// 
			// menuCopy
			// 
			this.menuCopy.Index = 2;
			this.menuCopy.Text = "Cop&y";
			this.menuCopy.Click += new System.EventHandler(this.OnCopyMenuClick);
			// 
			// menuPaste
			// 
			this.menuPaste.Index = 3;
			this.menuPaste.Text = "Paste";
			this.menuPaste.Click += new System.EventHandler(this.OnPasteMenuClick);
			// 
			// menuRemove
			// 
			this.menuRemove.Index = 4;
			this.menuRemove.ShowShortcut = false;
			this.menuRemove.Text = "Remove";
			this.menuRemove.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuRename
			// 
			this.menuRename.Index = 5;
			this.menuRename.Text = "Rename";
			this.menuRename.Click += new System.EventHandler(this.OnRenameClick);
			// 
			// menuSeparator
			// 
			this.menuSeparator.Index = 6;
			this.menuSeparator.Text = "-";
			// 
			// menuSort
			// 
			this.menuSort.Index = 7;
			this.menuSort.Text = "Sort by Name";
			this.menuSort.Click += new System.EventHandler(this.menuSort_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.itemTree,
																				 this.panel3,
																				 this.itemStatusBar});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(144, 296);
			this.panel1.TabIndex = 1;
			// 
			// panel3
			// 
			this.panel3.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.toolBar});
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Location = new System.Drawing.Point(0, 20);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(144, 28);
			this.panel3.TabIndex = 1;
			// 
			// toolBar
			// 
			this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar.AutoSize = false;
			this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.addButton,
																						this.btnRemove,
																						this.btnUp,
																						this.btnDown});
			this.toolBar.Divider = false;
			this.toolBar.DropDownArrows = true;
			this.toolBar.Name = "toolBar1";
			this.toolBar.ShowToolTips = true;
			this.toolBar.Size = new System.Drawing.Size(144, 23);
			this.toolBar.TabIndex = 0;
			this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			// 
			// addButton
			// 
			this.addButton.ImageIndex = 0;
			this.addButton.ToolTipText = "Add";
			// 
			// btnRemove
			// 
			this.btnRemove.ImageIndex = 1;
			this.btnRemove.ToolTipText = "Remove";
			// 
			// btnDown
			// 
			this.btnDown.ImageIndex = 15;
			this.btnDown.ToolTipText = "Move down";
			// 
			// itemStatusBar
			// 
			this.itemStatusBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.itemStatusBar.Name = "statusBar1";
			this.itemStatusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.itemStatusPanel});
			this.itemStatusBar.ShowPanels = true;
			this.itemStatusBar.Size = new System.Drawing.Size(144, 20);
			this.itemStatusBar.SizingGrip = false;
			this.itemStatusBar.TabIndex = 0;
			this.itemStatusBar.Text = "statusPanel";
			// 
			// itemStatusPanel
			// 
			this.itemStatusPanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.itemStatusPanel.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Raised;
			this.itemStatusPanel.Text = " Items";
			this.itemStatusPanel.Width = 144;
			// 
			// panel2
			// 
			this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.propertyGrid,
																				 this.statusBar2});
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(147, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(261, 296);
			this.panel2.TabIndex = 3;
			// 
			// propertyGrid
			// 
			this.propertyGrid.CommandsVisibleIfAvailable = true;
			this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid.LargeButtons = false;
			this.propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propertyGrid.Location = new System.Drawing.Point(0, 20);
			this.propertyGrid.Name = "pgdProps";
			this.propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
			this.propertyGrid.Size = new System.Drawing.Size(261, 276);
			this.propertyGrid.TabIndex = 1;
			this.propertyGrid.Text = "propertyGrid1";
			this.propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
			this.propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
			this.propertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.OnPropertyGridPropertyValueChanged);
			// 
			// statusBar2
			// 
			this.statusBar2.Dock = System.Windows.Forms.DockStyle.Top;
			this.statusBar2.Name = "statusBar2";
			this.statusBar2.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.statusBarPanel2});
			this.statusBar2.ShowPanels = true;
			this.statusBar2.Size = new System.Drawing.Size(261, 20);
			this.statusBar2.SizingGrip = false;
			this.statusBar2.TabIndex = 0;
			this.statusBar2.Text = "statusBar2";
			// 
			// statusBarPanel2
			// 
			this.statusBarPanel2.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanel2.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Raised;
			this.statusBarPanel2.Text = " Properties";
			this.statusBarPanel2.Width = 261;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(144, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 296);
			this.splitter1.TabIndex = 2;
			this.splitter1.TabStop = false;
			// 
			// BaseCollectionEditorCtrl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panel2,
																		  this.splitter1,
																		  this.panel1});
			this.Name = "BaseCollectionEditorCtrl";
			this.Size = new System.Drawing.Size(408, 296);
			this.Resize += new System.EventHandler(this.BaseCollectionEditorCtrl_Resize);
			this.panel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.itemStatusPanel)).EndInit();
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

        #region Dispose Method
		protected override void Dispose( bool disposing )
		{
            if (disposing && (components != null))
            {
                components.Dispose();
            }

			base.Dispose( disposing );
		}
        #endregion

        #region Private member routines
		/// <summary>
		/// The editor creates the item, and the tree shows it. When renaming is enabled, the new
		/// node is selected and opened for label editing so the user can name it immediately.
		/// </summary>
		private void OnAdd()
		{
			object newItem = _collectionEditor.AddItem();
			_collectionEditor.UpsertTreeNode(newItem);
			if(this._collectionEditor.EnableRename)
			{
				TreeNode nd = ComCtrlServices.FindTreeNodeByTag(itemTree, newItem);
				if(nd!=null)
				{
					itemTree.SelectedNode = nd;
					if(nd!=null)
						nd.BeginEdit();
				}
			}
		}
		internal void RemoveSelectedItem()
		{
			if(itemTree.SelectedNode!=null)
			{
				object item = itemTree.SelectedNode.Tag;
				// If the user declines or the editor refuses the removal, the method returns with
				// the tree and grid unchanged.
				bool bRes = MainForm.ConfirmDeleteMessage(string.Format(Consts.strConfirmDeleteOperation, item.GetType().ToString(), item.ToString()));
				if (bRes == false) return;
				if(!_collectionEditor.RemoveItem(item))
					return;
				// The grid is cleared before the node goes, so it never keeps showing the removed
				// item.
				propertyGrid.SelectedObject = null;
				for(int i=0;i<itemTree.Nodes.Count;i++)
				{
					if(itemTree.Nodes[i].Tag==item)
					{
						itemTree.Nodes[i].Remove();
						break;
					}
				}
			}
			// If no node is selected after the removal, the first one is selected. Up is then
			// enabled unless the selection is first, and down unless it is last.
			if(itemTree.Nodes.Count>0 && itemTree.SelectedNode==null)
			{
				itemTree.SelectedNode = itemTree.Nodes[0];
			}
			btnRemove.Enabled = CanRemoveSelected;
			if(itemTree.SelectedNode!=null)
			{
				this.propertyGrid.SelectedObject = itemTree.SelectedNode.Tag;
				btnUp.Enabled = itemTree.SelectedNode.Index>0;
				btnDown.Enabled = itemTree.SelectedNode.Index<itemTree.Nodes.Count-1;
			}
			else
			{
				btnDown.Enabled = false;
				btnUp.Enabled = false;
			}
		}

        public void RefreshItemText(object obj, string text)
        {
            RefreshItemText(obj, text, -1);
        }

        /// <summary>
        /// Updates the first node tagged with obj, matched by reference, and sets both of its image
        /// indexes; the two-argument overload passes -1. Nothing happens if no node matches.
        /// </summary>
        public void RefreshItemText(object obj, string text, int imageIndex)
        {
			for(int i=0;i<itemTree.Nodes.Count;i++)
			{
				if(itemTree.Nodes[i].Tag==obj)
				{
                    itemTree.Nodes[i].Text = text;
                    itemTree.Nodes[i].ImageIndex = imageIndex;
                    itemTree.Nodes[i].SelectedImageIndex = imageIndex;
					return;
				}
			}
		}
		internal void PasteItems()
		{
			_collectionEditor.PasteFromClipboard();
		}

		public void LockUpdate()
		{
			_lockCollectionUpdate = true;
		}
		public void UnlockUpdate()
		{
			_lockCollectionUpdate = false;
			// Reassigning rebuilds every node from _collection, which resets the selection to the
			// first item.
			Collection = _collection;
		}
		internal void CopySelectedItems()
		{
			// Only the selected node's item is copied, wrapped in a one-element list for the
			// editor.
			if(itemTree.SelectedNode!=null)
			{
				ArrayList items = new ArrayList();
				items.Add(itemTree.SelectedNode.Tag);
				_collectionEditor.CopyItemsToClipboard(items);
			}
		}
        #endregion Private member routines

        #region Event handler routines
		/// <summary>
		/// Each built-in button acts only when its condition holds: remove needs CanRemoveSelected,
		/// up needs an index above 0, and down needs an index below the last. The designer is
		/// marked changed only after an action has run.
		/// </summary>
		private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if(e.Button==this.addButton)
				OnAdd();
			else if(e.Button==btnRemove)
			{
				if(CanRemoveSelected)
				{
					RemoveSelectedItem();
					MainForm.Designer.SetChanged(true);
				}
			}
			else if(e.Button==btnUp)
			{
				if(itemTree.SelectedNode!=null)
				{
					object obj = itemTree.SelectedNode.Tag;
					if(obj!=null && itemTree.SelectedNode.Index>0)
					{
						// For example, with node 2 selected this calls Swap(2, 1), which exchanges
						// the items and leaves node 1 selected.
						_collectionEditor.Swap(itemTree.SelectedNode.Index, itemTree.SelectedNode.Index-1);
						MainForm.Designer.SetChanged(true);
					}
				}
			}
			else if(e.Button==btnDown)
			{
				if(itemTree.SelectedNode!=null)
				{
					object obj = itemTree.SelectedNode.Tag;
					if(obj!=null && itemTree.SelectedNode.Index<itemTree.Nodes.Count-1)
					{
						_collectionEditor.Swap(itemTree.SelectedNode.Index, itemTree.SelectedNode.Index+1);
						MainForm.Designer.SetChanged(true);
					}
				}
			}else if(_collectionEditor.OnCustomAction(e.Button))
			{
				MainForm.Designer.SetChanged(true);
			}
		}

		/// <summary>
		/// A property edit can change the item's display text or icon, so both are recomputed from
		/// the editor for the selected node.
		/// </summary>
		private void OnPropertyGridPropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
		{
			MainForm.Designer.SetChanged(true);
			if(itemTree.SelectedNode!=null)
			{
				object item = itemTree.SelectedNode.Tag;
				itemTree.SelectedNode.Text = _collectionEditor.GetItemText(item);
				itemTree.SelectedNode.ImageIndex = _collectionEditor.GetObjectId(item);
				itemTree.SelectedNode.SelectedImageIndex = _collectionEditor.GetObjectId(item);
				this.btnRemove.Enabled = CanRemoveSelected;
			}
		}

		private void itemTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// The cast relies on the CollectionBase type that the Collection setter accepts. With
			// an empty collection or no selection, the grid is cleared and all action buttons are
			// disabled.
			if(((CollectionBase)_collection).Count==0 || itemTree.SelectedNode==null)
			{
				propertyGrid.SelectedObject = null;
				btnRemove.Enabled = false;
				btnUp.Enabled = false;
				btnDown.Enabled = false;
				return;
			}
			if(itemTree.SelectedNode.Tag!=null)
				propertyGrid.SelectedObject = itemTree.SelectedNode.Tag;
			else
				propertyGrid.SelectedObject = null;
			btnRemove.Enabled = CanRemoveSelected;
			btnUp.Enabled = itemTree.SelectedNode.Index>0;
			btnDown.Enabled = itemTree.SelectedNode.Index<itemTree.Nodes.Count-1;
		}

		private void itemTree_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			// A null label means the edit ended without new text, and an empty label is rejected.
			// Otherwise the editor decides, and if it refuses, the old text is kept and a warning
			// is shown.
			if(e.Label==null)
			{
				e.CancelEdit = true;
				return;
			}
			if(e.Label=="")
			{
				e.CancelEdit = true;
				return;
			}
			object item = e.Node.Tag;
			bool bRes = _collectionEditor.RenameItem(item, e.Label);
			if(!bRes)
			{
				e.CancelEdit = true;
				MessageBox.Show(string.Format(Consts.strCouldNotRenameSchemaObject, Consts.GetObjectTypeName(item), item), Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);				
			}
		}

		private void OnRenameClick(object sender, System.EventArgs e)
		{
			if(itemTree.SelectedNode!=null)
			{
				itemTree.SelectedNode.BeginEdit();
			}
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
            // Removal from the menu is skipped while the selected node's label is being edited.
            if (CanRemoveSelected && itemTree.SelectedNode != null && !itemTree.SelectedNode.IsEditing)
                RemoveSelectedItem();
		}

		private void OnPasteMenuClick(object sender, System.EventArgs e)
		{
			if(CanPaste)
				PasteItems();
		}

		private void itemTree_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Delete removes the selected node and F2 starts renaming it, each only when the node
			// is not already in label edit. F2 also needs LabelEdit, which follows the editor's
			// EnableRename.
			if(e.KeyCode==Keys.Delete && itemTree.SelectedNode!=null && !itemTree.SelectedNode.IsEditing && CanRemoveSelected)
				RemoveSelectedItem();
			if(e.KeyCode==Keys.F2 && itemTree.SelectedNode!=null && !itemTree.SelectedNode.IsEditing && itemTree.LabelEdit){
				itemTree.SelectedNode.BeginEdit();
			}
		}

		private void menuSort_Click(object sender, System.EventArgs e)
		{
			// The sort runs with updates locked, and the tree is rebuilt once from the sorted
			// collection when unlocked.
			if(_collectionEditor!=null &&  _collectionEditor.CanSort)
			{
				LockUpdate();
				_collectionEditor.Sort();
				UnlockUpdate();
			}
		}

		private void OnCopyMenuClick(object sender, System.EventArgs e)
		{
			if(CanCopySelected)
				CopySelectedItems();
		}

		private void OnCutMenuClick(object sender, System.EventArgs e)
		{
			// Removal still asks for confirmation, so if the user declines, the item is copied but
			// stays in the collection.
			if(CanCutSelected)
			{
				this.CopySelectedItems();
				this.RemoveSelectedItem();
			}
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			OnAdd();
		}

		private void ctxListMenu_Popup(object sender, System.EventArgs e)
		{
			// Menu items are enabled from the current selection just before the menu opens. Sort
			// and its separator are hidden entirely when the editor cannot sort.
			menuCut.Enabled = CanCutSelected;
			menuCopy.Enabled = CanCopySelected;
			menuPaste.Enabled = CanPaste;
			menuRemove.Enabled = CanRemoveSelected;
			menuRename.Enabled = _collectionEditor.EnableRename;
			menuSort.Visible = _collectionEditor.CanSort;
			menuSeparator.Visible = _collectionEditor.CanSort;
		}

		private void BaseCollectionEditorCtrl_Resize(object sender, System.EventArgs e)
		{
			// Keeps the left pane at the same fraction of the width as the control resizes; for
			// example, 0.5 of 600 pixels gives 300.
			panel1.Width = (int)(this.Width*this._splitterPosition);
		}
        #endregion Event handler routines
	}
}
