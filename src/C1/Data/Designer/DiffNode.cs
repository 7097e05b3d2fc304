/*
 * A tree node for comparison results that sets its icon, label and tag in one call. Init formats
 * the label from a pattern and up to three arguments. Add creates a child node, runs Init on it,
 * appends it to Nodes and returns it, so deeper levels can be added to the returned node.
 */
using System;
using System.Windows.Forms;

namespace C1.Data.Designer
{
	/// <summary>
	/// DiffNode replaces a standard TreeNode when comparing connection
	/// and schema objects.
	/// </summary>
	public class DiffNode : TreeNode
	{
		public DiffNode(int imageIndex, string str, object tag)
		{
			Init(imageIndex, str, tag);
		}

		public DiffNode(int imageIndex, string str, object tag, object tag2)
		{
			Init(imageIndex, str, tag, tag2);
		}

		public DiffNode()
		{
		}

		/// <summary>
		/// Uses one image index for both states, so the icon stays the same when the node is
		/// selected. If str refers to a placeholder beyond the arguments given, String.Format
		/// throws FormatException.
		/// </summary>
		public void Init(int imageIndex, string str, object tag)
		{
			this.ImageIndex = this.SelectedImageIndex = imageIndex;
			this.Text = String.Format(str, tag);
			this.Tag = tag;
		}

		/// <summary>
		/// Only the first argument becomes Tag; tag1 is used only in the text.
		/// </summary>
		public void Init(int imageIndex, string str, object tag, object tag1)
		{
			this.ImageIndex = this.SelectedImageIndex = imageIndex;
			this.Text = String.Format(str, tag, tag1);
			this.Tag = tag;
		}

		public void Init(int imageIndex, string str, object tag, object tag1, object tag2)
		{
			this.ImageIndex = this.SelectedImageIndex = imageIndex;
			this.Text = String.Format(str, tag, tag1, tag2);
			this.Tag = tag;
		}

		public DiffNode Add(int imageIndex, string str, object tag)
		{
			DiffNode dnode = new DiffNode();
			dnode.Init(imageIndex, str, tag);
			Nodes.Add(dnode);
			return dnode;
		}

		public DiffNode Add(int imageIndex, string str, object tag, object tag1)
		{
			DiffNode dnode = new DiffNode();
			dnode.Init(imageIndex, str, tag, tag1);
			Nodes.Add(dnode);
			return dnode;
		}

		public DiffNode Add(int imageIndex, string str, object tag, object tag1, object tag2)
		{
			DiffNode dnode = new DiffNode();
			dnode.Init(imageIndex, str, tag, tag1, tag2);
			Nodes.Add(dnode);
			return dnode;
		}
	}
}
