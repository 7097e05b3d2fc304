using System;
using System.Windows.Forms;

namespace C1.Data.Designer.Common
{
	/// <summary>Two tree views: the available objects and the selected ones.</summary>
	public class DoubleTreeViewCtrl : UserControl
	{
		internal TreeView treeViewAvailable;
		internal TreeView treeViewSelected;
		private Label labelAvailable;
		private Label labelSelected;

		public DoubleTreeViewCtrl()
		{
			treeViewAvailable = new TreeView();
			treeViewSelected = new TreeView();
			labelAvailable = new Label();
			labelSelected = new Label();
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
	}
}
