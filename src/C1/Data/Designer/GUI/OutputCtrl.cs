using System;
using System.Drawing;
using System.Windows.Forms;
using App.Data;

namespace C1.Data.Designer.GUI
{
	/// <summary>The verification and comparison results: two trees in the same place, one shown at a time.</summary>
	public class OutputCtrl : UserControl
	{
		/// <summary>The results of the schema and database comparison.</summary>
		internal TreeView diffTree;
		/// <summary>The results of the schema verification.</summary>
		internal TreeView verificationTree;

		public OutputCtrl()
		{
			// The images of the results (Consts.imgVerifying .. imgDiffChecking): blank placeholders.
			ImageList images = new ImageList();
			images.ImageSize = new Size(16, 16);
			for (int i = 0; i <= Consts.imgDiffChecking; i++)
			{
				images.Images.Add(new Bitmap(16, 16));
			}
			diffTree = new TreeView();
			verificationTree = new TreeView();
			foreach (TreeView tree in new TreeView[] {diffTree, verificationTree})
			{
				tree.Dock = DockStyle.Fill;
				tree.ImageList = images;
				Controls.Add(tree);
			}
			SelectVerificationView();
		}

		internal void SelectVerificationView()
		{
			verificationTree.Visible = true;
			diffTree.Visible = false;
		}

		internal void SelectDiffView()
		{
			diffTree.Visible = true;
			verificationTree.Visible = false;
		}
	}
}
