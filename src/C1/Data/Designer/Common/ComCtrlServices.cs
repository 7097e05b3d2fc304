using System;
using System.Windows.Forms;

namespace C1.Data.Designer.Common
{
	/// <summary>Helpers for the common controls.</summary>
	public class ComCtrlServices
	{
		/// <summary>
		/// Returns the first node, searched depth first through all levels, whose Tag is the given
		/// object; null when there is none.
		/// </summary>
		public static TreeNode FindTreeNodeByTag(TreeView treeView, object tag)
		{
			return FindTreeNodeByTag(treeView.Nodes, tag);
		}

		private static TreeNode FindTreeNodeByTag(TreeNodeCollection nodes, object tag)
		{
			foreach (TreeNode node in nodes)
			{
				if (node.Tag == tag)
					return node;
				TreeNode found = FindTreeNodeByTag(node.Nodes, tag);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
