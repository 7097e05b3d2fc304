using System;
using System.Windows.Forms;
using App.Data;

namespace C1.Data.Designer.GUI
{
	/// <summary>Shows the object selected in the diagram designer: what it is, and its properties to edit.</summary>
	public class ObjectInspectorCtrl : UserControl
	{
		private Label label;
		internal PropertyGrid grid;

		public ObjectInspectorCtrl()
		{
			grid = new PropertyGrid();
			grid.Dock = DockStyle.Fill;
			grid.ToolbarVisible = false;
			grid.PropertySort = PropertySort.Alphabetical;
			label = new Label();
			label.Dock = DockStyle.Top;
			label.Height = 20;
			label.AutoEllipsis = true;
			label.Text = Consts.strSelected;
			Controls.Add(grid);
			Controls.Add(label);
		}

		/// <summary>The objects shown; the same objects again only refresh the values shown.</summary>
		internal object[] SelectedObjects
		{
			set
			{
				object[] shown = grid.SelectedObjects;
				bool same = shown != null && shown.Length == value.Length;
				for (int i = 0; same && i < value.Length; i++)
					same = shown[i] == value[i];
				if (same)
					grid.Refresh();
				else
					grid.SelectedObjects = value;
				label.Text = Consts.strSelected + " " + (value.Length == 1 ? Consts.GetObjectTypeName(value[0]) + " " + Consts.GetObjectName(value[0]) : value.Length > 1 ? value.Length.ToString() : "");
			}
		}
	}
}
