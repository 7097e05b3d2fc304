using System;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Data.Designer.Common
{
	/// <summary>
	/// Two tree views: the available objects and the selected ones, with buttons between them
	/// that move the selected node (">", "<") or all nodes (">>", "<<") from one to the other.
	/// A child node moves under the node of the other tree that has its parent's Tag, made when
	/// missing; a parent left without children is dropped.
	/// </summary>
	public class DoubleTreeViewCtrl : UserControl
	{
		internal TreeView treeViewAvailable;
		internal TreeView treeViewSelected;
		private Label labelAvailable;
		private Label labelSelected;
		private Button buttonAdd;
		private Button buttonAddAll;
		private Button buttonRemove;
		private Button buttonRemoveAll;

		public DoubleTreeViewCtrl()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			treeViewAvailable = new TreeView();
			treeViewSelected = new TreeView();
			labelAvailable = new Label();
			labelSelected = new Label();
			buttonAdd = new Button();
			buttonAddAll = new Button();
			buttonRemove = new Button();
			buttonRemoveAll = new Button();
			SuspendLayout();
			labelAvailable.Location = new Point(0, 0);
			labelAvailable.Size = new Size(200, 20);
			labelSelected.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			labelSelected.Location = new Point(244, 0);
			labelSelected.Size = new Size(200, 20);
			treeViewAvailable.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			treeViewAvailable.HideSelection = false;
			treeViewAvailable.Location = new Point(0, 20);
			treeViewAvailable.Name = "treeViewAvailable";
			treeViewAvailable.Size = new Size(200, 180);
			treeViewAvailable.TabIndex = 1;
			treeViewAvailable.DoubleClick += new EventHandler(buttonAdd_Click);
			treeViewSelected.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
			treeViewSelected.HideSelection = false;
			treeViewSelected.Location = new Point(244, 20);
			treeViewSelected.Name = "treeViewSelected";
			treeViewSelected.Size = new Size(200, 180);
			treeViewSelected.TabIndex = 6;
			treeViewSelected.DoubleClick += new EventHandler(buttonRemove_Click);
			Button[] buttons = new Button[] {buttonAdd, buttonAddAll, buttonRemove, buttonRemoveAll};
			string[] texts = new string[] {">", ">>", "<", "<<"};
			EventHandler[] clicks = new EventHandler[] {buttonAdd_Click, buttonAddAll_Click, buttonRemove_Click, buttonRemoveAll_Click};
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].Location = new Point(206, 40 + 32 * i);
				buttons[i].Size = new Size(32, 24);
				buttons[i].TabIndex = 2 + i;
				buttons[i].Text = texts[i];
				buttons[i].Click += clicks[i];
			}
			Controls.AddRange(new Control[] {labelAvailable, treeViewAvailable, buttonAdd, buttonAddAll, buttonRemove, buttonRemoveAll, labelSelected, treeViewSelected});
			Name = "DoubleTreeViewCtrl";
			Size = new Size(444, 200);
			Resize += new EventHandler(DoubleTreeViewCtrl_Resize);
			ResumeLayout(false);
		}

		/// <summary>The caption over the available objects.</summary>
		public string AvailableObjectsText
		{
			get { return labelAvailable.Text; }
			set { labelAvailable.Text = value; }
		}

		/// <summary>The caption over the selected objects.</summary>
		public string SelectedObjectsText
		{
			get { return labelSelected.Text; }
			set { labelSelected.Text = value; }
		}

		/// <summary>The two trees share the width left by the buttons; the buttons stay in the middle.</summary>
		private void DoubleTreeViewCtrl_Resize(object sender, EventArgs e)
		{
			int width = (ClientSize.Width - 44) / 2;
			treeViewAvailable.Width = labelAvailable.Width = width;
			treeViewSelected.Left = labelSelected.Left = ClientSize.Width - width;
			treeViewSelected.Width = labelSelected.Width = width;
			foreach (Button button in new Button[] {buttonAdd, buttonAddAll, buttonRemove, buttonRemoveAll})
				button.Left = width + 6;
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			if (treeViewAvailable.SelectedNode != null)
				MoveNode(treeViewAvailable.SelectedNode, treeViewSelected);
		}

		private void buttonAddAll_Click(object sender, EventArgs e)
		{
			while (treeViewAvailable.Nodes.Count > 0)
				MoveNode(treeViewAvailable.Nodes[0], treeViewSelected);
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			if (treeViewSelected.SelectedNode != null)
				MoveNode(treeViewSelected.SelectedNode, treeViewAvailable);
		}

		private void buttonRemoveAll_Click(object sender, EventArgs e)
		{
			while (treeViewSelected.Nodes.Count > 0)
				MoveNode(treeViewSelected.Nodes[0], treeViewAvailable);
		}

		/// <summary>Moves a node, with its children, to the other tree, joining a node there that has the same Tag.</summary>
		internal static void MoveNode(TreeNode node, TreeView target)
		{
			TreeNode parent = node.Parent;
			TreeNodeCollection nodes = target.Nodes;
			if (parent != null)
			{
				TreeNode targetParent = FindNode(target.Nodes, parent.Tag);
				if (targetParent == null)
				{
					targetParent = target.Nodes.Add(parent.Text);
					targetParent.Tag = parent.Tag;
					targetParent.ImageIndex = parent.ImageIndex;
					targetParent.SelectedImageIndex = parent.SelectedImageIndex;
				}
				nodes = targetParent.Nodes;
				targetParent.Expand();
			}
			node.Remove();
			TreeNode same = FindNode(nodes, node.Tag);
			if (same == null)
				nodes.Add(node);
			else
			{
				// The other tree has this node already (a table with some of its fields): the
				// children join it.
				while (node.Nodes.Count > 0)
				{
					TreeNode child = node.Nodes[0];
					child.Remove();
					same.Nodes.Add(child);
				}
			}
			if (parent != null && parent.Nodes.Count == 0)
				parent.Remove();
		}

		private static TreeNode FindNode(TreeNodeCollection nodes, object tag)
		{
			foreach (TreeNode node in nodes)
			{
				if (node.Tag == tag)
					return node;
			}
			return null;
		}
	}
}
