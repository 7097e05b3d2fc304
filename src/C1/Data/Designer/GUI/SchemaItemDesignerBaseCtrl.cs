using System;
using System.Windows.Forms;
using App.Data;
using C1.Data.SchemaObjects;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Base of the designers of schema objects shown in the tabs of the main window. A panel, not a
	/// container control, so that the main window's active control is the part in use (a property
	/// grid, a collection editor, the diagram), which its Edit menu acts on.
	/// </summary>
	public class SchemaItemDesignerBaseCtrl : Panel
	{
		/// <summary>The tab page of the main window that shows this designer.</summary>
		internal TabPage DesignerTab;
		private object _schemaObject;
		private bool _initDone;

		public virtual object SchemaObject
		{
			get { return _schemaObject; }
			set { _schemaObject = value; }
		}

		/// <summary>False while the designer fills its controls, so their change events are ignored.</summary>
		public bool InitDone
		{
			get { return _initDone; }
			set { _initDone = value; }
		}

		/// <summary>
		/// Shows the object's name on the tab and in the title; the designers refresh their contents
		/// too unless captionOnly.
		/// </summary>
		public virtual void RefreshObjectInfo(bool captionOnly)
		{
			if (DesignerTab != null)
			{
				DesignerTab.Text = Consts.GetObjectName(SchemaObject);
			}
			if (MainForm.Instance != null)
			{
				MainForm.Instance.UpdateTitle();
			}
		}

		/// <summary>Refreshes the caption and the contents.</summary>
		public void RefreshObjectInfo()
		{
			RefreshObjectInfo(false);
		}

		/// <summary>Shows the designer for its schema object in a new tab of the main window.</summary>
		internal void ShowInTab()
		{
			MainForm form = MainForm.Instance;
			object o = SchemaObject;
			DesignerTab = new TabPage(Consts.GetObjectName(o));
			DesignerTab.ImageIndex = o is Schema ? Consts.imgDbTables : o is CompositeTableDef || o is CompositeTable ? Consts.imgCompositeTable : o is Table ? Consts.imgDbTable
				: o is Relation ? Consts.imgRelation : o is Connection ? Consts.imgSchemaConnection : Consts.imgDataSetDef;
			DesignerTab.Tag = this;
			form.designerTabs.TabPages.Add(DesignerTab);
			form.designerTabs.Visible = true;
			form.closePageButton.Enabled = true;
			form.designerTabs.SelectedTab = DesignerTab;
		}
	}
}
