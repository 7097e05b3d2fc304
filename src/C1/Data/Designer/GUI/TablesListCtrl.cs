using System;
using System.Windows.Forms;
using App.Data;

namespace C1.Data.Designer.GUI
{
	/// <summary>The tool window listing the tables of the connected database.</summary>
	public class TablesListCtrl : ToolWindowBaseCtrl
	{
		/// <summary>The database tables, each with its fields as child nodes (the designer's mDatabaseTables).</summary>
		private TreeView treeTables;

		public TablesListCtrl()
		{
			treeTables = new TreeView();
			treeTables.Name = "treeTables";
			treeTables.TabIndex = 1;
			Controls.Add(treeTables);
			Name = "TablesListCtrl";
			VisibleChanged += new EventHandler(OnVisibleChanged);
			ItemsControl = treeTables;
			if (MainForm.Instance != null)
				treeTables.ImageList = MainForm.Instance.imageListMain;
			MainForm.Designer.mDatabaseTables = treeTables;
			Text = Consts.strDatabaseTables;
		}

		private void OnVisibleChanged(object sender, EventArgs e)
		{
			// Keeps the main form's DB Tables toolbar button in step with this window.
			MainForm.Instance.databaseTablesButton.Pushed = Visible;
		}
	}
}
