using System;
using System.Collections;
using System.Data;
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
			treeTables.ItemDrag += new ItemDragEventHandler(OnTreeTables_ItemDrag);
			Controls.Add(treeTables);
			Name = "TablesListCtrl";
			VisibleChanged += new EventHandler(OnVisibleChanged);
			ItemsControl = treeTables;
			if (MainForm.Instance != null)
				treeTables.ImageList = MainForm.Instance.imageListMain;
			MainForm.Designer.mDatabaseTables = treeTables;
			Text = Consts.strDatabaseTables;
		}

		/// <summary>The database table of the node (a table or one of its fields); null without a node.</summary>
		private static ArrayList TableOf(TreeNode node)
		{
			if (node == null)
				return null;
			if (node.Parent != null)
				node = node.Parent;
			ArrayList tables = new ArrayList();
			tables.Add((DataTable) node.Tag);
			return tables;
		}

		/// <summary>A table dropped on the schema becomes a new table with its fields.</summary>
		private void OnTreeTables_ItemDrag(object sender, ItemDragEventArgs e)
		{
			ArrayList tables = TableOf((TreeNode) e.Item);
			if (tables == null)
				return;
			// The drop reads the buffer, not the drag data.
			MainForm.Designer.DragDropBuffer.CopyDataTables(tables);
			treeTables.DoDragDrop(tables[0], DragDropEffects.Copy);
		}

		/// <summary>Pasted into the tables, the copied table becomes a new table with its fields.</summary>
		protected override void OnCopyClick()
		{
			ArrayList tables = TableOf(treeTables.SelectedNode);
			if (tables != null)
				MainForm.Designer.CopyPasteBuffer.CopyDataTables(tables);
		}

		private void OnVisibleChanged(object sender, EventArgs e)
		{
			// Keeps the main form's DB Tables toolbar button in step with this window.
			MainForm.Instance.databaseTablesButton.Pushed = Visible;
		}
	}
}
