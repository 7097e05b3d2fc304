/*
 * Base control for tool windows. It has a top panel with a toolbar holding move-up and move-down
 * buttons, a context menu of edit commands, and one items control laid out beneath the panel. Menu
 * clicks and up/down clicks are routed to protected virtual On* methods, which are empty here so
 * subclasses can override them. For a TreeView or ListView items control, selection changes
 * recompute which move buttons are enabled, and label edits report the selected item's Tag to
 * MainForm.Designer. Setting Text also updates the label of a parent ToolWindowContainerCtrl.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	public class ToolWindowBaseCtrl : System.Windows.Forms.UserControl
	{
		public System.Windows.Forms.Panel panel1;
		public System.Windows.Forms.ToolBar toolBar1;
		protected internal System.Windows.Forms.ContextMenu contextMenu1;
		protected internal System.Windows.Forms.MenuItem menuEdit;
		protected internal System.Windows.Forms.MenuItem menuCut;
		protected internal System.Windows.Forms.MenuItem menuCopy;
		protected internal System.Windows.Forms.MenuItem menuPaste;
		protected internal System.Windows.Forms.MenuItem menuDelete;
		protected internal System.Windows.Forms.MenuItem menuSep1;
		protected internal System.Windows.Forms.MenuItem menuAdd;
		protected internal System.Windows.Forms.MenuItem menuRename;
		protected System.Windows.Forms.MenuItem menuSort;
		/// <summary>
		/// Separator placed before the sort command.
		/// </summary>
		private System.Windows.Forms.MenuItem menuItem8;
		protected System.Windows.Forms.ToolBarButton btnUp;
		protected System.Windows.Forms.ToolBarButton btnDown;
		/// <summary>
		/// Only a TreeView or ListView gets event wiring. Any other control is just positioned
		/// below the toolbar.
		/// </summary>
		private System.Windows.Forms.Control itemsControl;
		private System.ComponentModel.Container components = null;

		public ToolWindowBaseCtrl()
		{
			InitializeComponent();
			// When MainForm.Instance is null, the toolbar gets no image list, so the buttons'
			// ImageIndex values show nothing.
			if(MainForm.Instance != null)
				toolBar1.ImageList = MainForm.Instance.imageListMain;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.btnUp = new System.Windows.Forms.ToolBarButton();
			this.btnDown = new System.Windows.Forms.ToolBarButton();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuEdit = new System.Windows.Forms.MenuItem();
			this.menuSep1 = new System.Windows.Forms.MenuItem();
			this.menuAdd = new System.Windows.Forms.MenuItem();
			this.menuCut = new System.Windows.Forms.MenuItem();
			this.menuCopy = new System.Windows.Forms.MenuItem();
			this.menuPaste = new System.Windows.Forms.MenuItem();
			this.menuRename = new System.Windows.Forms.MenuItem();
			this.menuDelete = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuSort = new System.Windows.Forms.MenuItem();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			this.panel1.Controls.Add(this.toolBar1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(200, 24);
			this.panel1.TabIndex = 0;
			this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																																								this.btnUp,
																																								this.btnDown});
			this.toolBar1.Divider = false;
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(200, 23);
			this.toolBar1.TabIndex = 0;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			this.btnUp.ImageIndex = 16;
			this.btnUp.ToolTipText = "Move Up";
			this.btnDown.ImageIndex = 15;
			this.btnDown.ToolTipText = "Move Down";
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																									this.menuEdit,
																																									this.menuSep1,
																																									this.menuAdd,
																																									this.menuCut,
																																									this.menuCopy,
																																									this.menuPaste,
																																									this.menuRename,
																																									this.menuDelete,
																																									this.menuItem8,
																																									this.menuSort});
			this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
			this.menuEdit.DefaultItem = true;
			this.menuEdit.Index = 0;
			this.menuEdit.Text = "Edit";
			this.menuSep1.Index = 1;
			this.menuSep1.Text = "-";
			this.menuAdd.Index = 2;
			this.menuAdd.Text = "Add";
			this.menuCut.Index = 3;
			this.menuCut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.menuCut.ShowShortcut = false;
			this.menuCut.Text = "Cut";
			this.menuCut.Click += new System.EventHandler(this.HandleCutClick);
			this.menuCopy.Index = 4;
			this.menuCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.menuCopy.ShowShortcut = false;
			this.menuCopy.Text = "Copy";
			this.menuCopy.Click += new System.EventHandler(this.HandleCopyClick);
			this.menuPaste.Index = 5;
			this.menuPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.menuPaste.ShowShortcut = false;
			this.menuPaste.Text = "Paste";
			this.menuPaste.Click += new System.EventHandler(this.HandlePasteClick);
			this.menuRename.Index = 6;
			this.menuRename.Text = "Rename";
			this.menuRename.Click += new System.EventHandler(this.HandleRenameClick);
			this.menuDelete.Index = 7;
			this.menuDelete.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.menuDelete.ShowShortcut = false;
			this.menuDelete.Text = "Delete";
			this.menuDelete.Click += new System.EventHandler(this.HandleDeleteClick);
			this.menuItem8.Index = 8;
			this.menuItem8.Text = "-";
			this.menuSort.Index = 9;
			this.menuSort.Text = "Sort by Name";
			this.menuSort.Click += new System.EventHandler(this.menuSort_Click);
			this.Controls.Add(this.panel1);
			this.Name = "ToolWindowBaseCtrl";
			this.Size = new System.Drawing.Size(200, 248);
			this.Resize += new System.EventHandler(this.ToolWindowBaseCtrl_Resize);
			this.Load += new System.EventHandler(this.ToolWindowBaseCtrl_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		public System.Windows.Forms.Control ItemsControl
		{
			get	{	return itemsControl;	}
			set 
			{
				itemsControl = value;
				// Handlers are attached each time a control is assigned. Nothing here detaches
				// them from a control assigned earlier.
				if(itemsControl is TreeView)
				{
					TreeView tv = (TreeView)itemsControl;
					tv.AfterLabelEdit += new NodeLabelEditEventHandler(treeView1_AfterLabelEdit); 
					tv.AfterSelect +=new TreeViewEventHandler(treeView1_AfterSelect);
				}
				if(itemsControl is ListView)
				{
					ListView lv = (ListView)itemsControl;
					lv.AfterLabelEdit += new LabelEditEventHandler(listView1_AfterLabelEdit);
					lv.SelectedIndexChanged +=new EventHandler(listView1_SelectedIndexChanged);
				}
				SetItemsControlBounds();
			}
		}

		private void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			RefreshToolButtonStates();
		}

		private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
		{
			RefreshToolButtonStates();
		}

		private void treeView1_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// The reported object is the Tag of the node selected when editing ends. It is null if
			// no node is selected.
			object o = null;
			if(itemsControl is TreeView)
			{
				TreeView tv = (TreeView)itemsControl;
				if(tv.SelectedNode != null)
					o = tv.SelectedNode.Tag;
			}
			MainForm.Designer.propertyGridEx1_PropertyValueChanged(o, true);
		}

		private void listView1_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			object o = null;
			if(itemsControl is ListView)
			{
				ListView lv = (ListView)itemsControl;
				// The Tag is reported only when exactly one item is selected. Otherwise null is
				// passed.
				if(lv.SelectedItems.Count == 1)
					o = lv.SelectedItems[0].Tag;
			}
			MainForm.Designer.propertyGridEx1_PropertyValueChanged(o, true);
		}

		public override string Text
		{
			get 
			{
				return base.Text;
			}
			set 
			{
				base.Text = value;
				// The caption is mirrored only when the direct parent is a
				// ToolWindowContainerCtrl.
				if(Parent is ToolWindowContainerCtrl)
				{
					ToolWindowContainerCtrl tww = (ToolWindowContainerCtrl)Parent;
					tww.label1.Text = value;
				}
			}
		}
		
		private void SetItemsControlBounds()
		{
			if(itemsControl != null) 
			{
				// The items control is placed by hand below panel1 and fills the rest of the
				// client area. For example, a client height of 248 and a panel height of 24 give
				// Top 24 and Height 224.
				itemsControl.Top = panel1.Height;
				itemsControl.Left = 0;
				itemsControl.Height = ClientSize.Height - panel1.Height;
				itemsControl.Width = panel1.Width;
			}
		}


		private void ToolWindowBaseCtrl_Resize(object sender, System.EventArgs e)
		{
			SetItemsControlBounds();
		}

		private void contextMenu1_Popup(object sender, EventArgs e)
		{
			PrepareContextMenu();
		}

		/// <summary>
		/// Runs on each popup of the context menu, so subclasses can enable or hide items for the
		/// current selection.
		/// </summary>
		internal virtual void PrepareContextMenu()
		{
		}


		protected virtual void OnCopyClick()
		{
		}

		protected virtual void OnCutClick()
		{
		}

		protected virtual void OnPasteClick()
		{
		}

		protected virtual void OnDeleteClick()
		{
		}

		protected virtual void OnRenameClick()
		{
		}

		protected virtual void OnSortClick()
		{
		}

		protected virtual void OnMoveUp()
		{
		}
	
		protected virtual void OnMoveDown()
		{
		}

		
		internal void HandleCutClick(object sender, EventArgs e)
		{
			OnCutClick();
		}

		internal void HandleCopyClick(object sender, EventArgs e)
		{
			OnCopyClick();
		}

		internal void HandlePasteClick(object sender, EventArgs e)
		{
			OnPasteClick();
		}

		internal void HandleRenameClick(object sender, EventArgs e)
		{
			OnRenameClick();
		}

		internal void HandleDeleteClick(object sender, EventArgs e)
		{
			OnDeleteClick();
		}

		private void menuSort_Click(object sender, EventArgs e)
		{
			OnSortClick();
		}

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Clicks on toolbar buttons other than up and down reach no On* method from this
			// handler.
			if(e.Button.Equals(btnDown))
				OnMoveDown();
			else if(e.Button.Equals(btnUp))
				OnMoveUp();
		}

		private void ToolWindowBaseCtrl_Load(object sender, System.EventArgs e)
		{
			// move up and move down buttons should be last buttons
			toolBar1.Buttons.Remove(btnUp);
			// Load runs after subclass constructors have added their own buttons. Removing and
			// re-adding up and down here puts them at the end of the toolbar.
			toolBar1.Buttons.Remove(btnDown);
			toolBar1.Buttons.AddRange(new ToolBarButton[] {btnUp, btnDown});
			RefreshToolButtonStates();
		}

		protected virtual void RefreshToolButtonStates()
		{
			// Items whose Tag is null can never be moved. A tree node compares against its
			// siblings under the same parent, and a list item against its index bounds.
			bool up = false, down = false;
			if(itemsControl is TreeView)
			{
				TreeView tv = (TreeView)itemsControl;
				if(tv.SelectedNode != null && tv.SelectedNode.Tag != null)
				{
					down = tv.SelectedNode.NextNode != null;
					up = tv.SelectedNode.PrevNode != null;
				}
			}
			else if(itemsControl is ListView)
			{
				ListView lv = (ListView)itemsControl;
				if(lv.SelectedItems.Count == 1 && lv.SelectedItems[0].Tag != null)
				{
					// With 3 items and index 2 selected, down is false (2 < 2) and up is true (2 >
					// 0).
					down = lv.SelectedItems[0].Index < lv.Items.Count - 1;
					up = lv.SelectedItems[0].Index > 0;
				}
			}
			btnUp.Enabled = up;
			btnDown.Enabled = down;
		}

	}
}
