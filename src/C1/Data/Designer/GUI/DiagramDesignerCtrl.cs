using System;
using System.Windows.Forms;
using App.Data;
using C1.Data.SchemaObjects;

namespace C1.Data.Designer.GUI
{
	/// <summary>The graphical editor of a data set definition or of a composite table.</summary>
	public class DiagramDesignerCtrl : SchemaItemDesignerBaseCtrl
	{
		private bool _complexEntityMode;
		private ComplexEntityDesignerCtrl _complexEntityDesigner;
		private bool _diagramMode;
		private object _startingEntity;

		/// <summary>True when the diagram edits the definition of a composite table.</summary>
		public bool ComplexEntityMode
		{
			get { return _complexEntityMode; }
			set { _complexEntityMode = value; }
		}

		/// <summary>The composite table designer that hosts this diagram, if any.</summary>
		public ComplexEntityDesignerCtrl ComplexEntityDesigner
		{
			get { return _complexEntityDesigner; }
			set { _complexEntityDesigner = value; }
		}

		/// <summary>True when the diagram edits a data set definition rather than the whole schema.</summary>
		public bool DiagramMode
		{
			get { return _diagramMode; }
			set { _diagramMode = value; }
		}

		public object StartingEntity
		{
			get { return _startingEntity; }
			set { _startingEntity = value; }
		}

		/// <summary>Cut is possible.</summary>
		internal bool czx
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>Copy is possible.</summary>
		internal bool czy
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>Paste is possible.</summary>
		internal bool czz
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>Delete is possible.</summary>
		internal bool czw
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>Shows the designer for its schema object in the main window.</summary>
		internal void BL()
		{
			MainForm form = MainForm.Instance;
			czs = new TabPage(Consts.GetObjectName(SchemaObject));
			czs.ImageIndex = SchemaObject is Schema ? Consts.imgDbTables : SchemaObject is CompositeTableDef ? Consts.imgCompositeTable : Consts.imgDataSetDef;
			czs.Tag = this;
			form.designerTabs.TabPages.Add(czs);
			form.designerTabs.Visible = true;
			form.closePageButton.Enabled = true;
			form.designerTabs.SelectedTab = czs;
		}

		/// <summary>Cuts the selection.</summary>
		internal void EG()
		{
			throw new NotImplementedException();
		}

		/// <summary>Copies the selection.</summary>
		internal void EH()
		{
			throw new NotImplementedException();
		}

		/// <summary>Pastes into the diagram.</summary>
		internal void EL()
		{
			throw new NotImplementedException();
		}

		/// <summary>Deletes the selection.</summary>
		internal void Delete()
		{
			throw new NotImplementedException();
		}

		internal void RefreshDiagramField(CompositeTableField f)
		{
			throw new NotImplementedException();
		}

		/// <summary>The control that draws the given table view; null when there is none.</summary>
		internal DiagramEntityCtrl FindByEntity(TableView entity)
		{
			throw new NotImplementedException();
		}
	}
}
