/*
 * Shows a composite table in two tabs: a diagram of its CompositeTableDef and a properties editor
 * for the table itself. Assigning a CompositeTable to SchemaObject stores it, passes it to the
 * properties designer, passes its definition to the diagram designer and refreshes both. Any other
 * non-null value throws. The refresh methods send field and entity changes on to the child
 * designers. The diagram designer holds a reference back to this control.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using C1.Data.SchemaObjects;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Designer control used to display complex entities (complex entities).
	/// </summary>
	public class ComplexEntityDesignerCtrl : SchemaItemDesignerBaseCtrl
	{
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabDiagram;
		private System.Windows.Forms.TabPage tabFields;
		public DiagramDesignerCtrl diagramDesigner;
		private C1.Data.SchemaObjects.CompositeTable ceObj;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton btnNewField;
		private System.Windows.Forms.ToolBarButton btnNewParentRelation;
		private System.Windows.Forms.ToolBarButton btnNewChildRelation;
		private EntityDesignerCtrl entityPropsDesigner;
		private System.ComponentModel.Container components = null;

		public ComplexEntityDesignerCtrl()
		{
			InitializeComponent();
			// These are set after InitializeComponent because that method assigns
			// ComplexEntityDesigner = null, which would otherwise overwrite the back reference.
			diagramDesigner.ComplexEntityMode = true;
			diagramDesigner.ComplexEntityDesigner = this;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		private void InitializeComponent()
		{
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabDiagram = new System.Windows.Forms.TabPage();
			this.diagramDesigner = new DiagramDesignerCtrl();
			this.tabFields = new System.Windows.Forms.TabPage();
			this.entityPropsDesigner = new C1.Data.Designer.GUI.EntityDesignerCtrl();
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.btnNewField = new System.Windows.Forms.ToolBarButton();
			this.btnNewParentRelation = new System.Windows.Forms.ToolBarButton();
			this.btnNewChildRelation = new System.Windows.Forms.ToolBarButton();
			this.tabControl1.SuspendLayout();
			this.tabDiagram.SuspendLayout();
			this.tabFields.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			this.tabControl1.Controls.Add(this.tabDiagram);
			this.tabControl1.Controls.Add(this.tabFields);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(504, 384);
			this.tabControl1.TabIndex = 0;
			this.tabDiagram.Controls.Add(this.diagramDesigner);
			this.tabDiagram.Location = new System.Drawing.Point(4, 22);
			this.tabDiagram.Name = "tabDiagram";
			this.tabDiagram.Size = new System.Drawing.Size(496, 358);
			this.tabDiagram.TabIndex = 0;
			this.tabDiagram.Text = "Diagram";
			this.diagramDesigner.AllowDrop = true;
			this.diagramDesigner.ComplexEntityDesigner = null;
			this.diagramDesigner.ComplexEntityMode = true;
			this.diagramDesigner.DiagramMode = true;
			this.diagramDesigner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.diagramDesigner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.diagramDesigner.InitDone = false;
			this.diagramDesigner.Name = "diagramDesigner";
			this.diagramDesigner.SchemaObject = null;
			this.diagramDesigner.Size = new System.Drawing.Size(496, 358);
			this.diagramDesigner.StartingEntity = null;
			this.diagramDesigner.TabIndex = 0;
			this.tabFields.Controls.Add(this.entityPropsDesigner);
			this.tabFields.Controls.Add(this.panel1);
			this.tabFields.Location = new System.Drawing.Point(4, 22);
			this.tabFields.Name = "tabFields";
			this.tabFields.Size = new System.Drawing.Size(496, 358);
			this.tabFields.TabIndex = 1;
			this.tabFields.Text = "Properties";
			this.entityPropsDesigner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.entityPropsDesigner.InitDone = false;
			this.entityPropsDesigner.Location = new System.Drawing.Point(0, 3);
			this.entityPropsDesigner.Name = "entityPropsDesigner";
			this.entityPropsDesigner.SchemaObject = null;
			this.entityPropsDesigner.Size = new System.Drawing.Size(496, 355);
			this.entityPropsDesigner.TabIndex = 1;
			this.panel1.Controls.Add(this.toolBar1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(496, 3);
			this.panel1.TabIndex = 0;
			this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																																								this.toolBarButton1,
																																								this.btnNewField,
																																								this.btnNewParentRelation,
																																								this.btnNewChildRelation});
			this.toolBar1.Divider = false;
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(496, 23);
			this.toolBar1.TabIndex = 0;
			this.btnNewField.ImageIndex = 1;
			this.btnNewParentRelation.ImageIndex = 16;
			this.btnNewChildRelation.ImageIndex = 15;
			this.Controls.Add(this.tabControl1);
			this.Name = "ComplexEntityDesignerCtrl";
			this.Size = new System.Drawing.Size(504, 384);
			this.tabControl1.ResumeLayout(false);
			this.tabDiagram.ResumeLayout(false);
			this.tabFields.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		public override object SchemaObject
		{
			get
			{
				return base.SchemaObject;
			}
			set
			{
				// The base value is stored before the type check, so a wrong type is already
				// stored when the exception is thrown. A null value is accepted, and ceObj keeps
				// its previous object.
				base.SchemaObject = value;
				if(value is CompositeTable)
				{
					ceObj = (CompositeTable)value;
					entityPropsDesigner.SchemaObject = value;
					diagramDesigner.SchemaObject = ceObj.CompositeTableDef;
					RefreshObjectInfo();
				}
				else if(value != null)
					throw new Exception("CE designer can be used to edit complex entities only");
			}
		}

		public override void RefreshObjectInfo(bool captionOnly)
		{
			base.RefreshObjectInfo (captionOnly);
			if(!captionOnly)
			{
				bool oldInitDone = InitDone;
				// InitDone is cleared while both child designers reload and is then restored to
				// whatever value it had before.
				InitDone = false;
				// refresh complex entity fields
				RefreshDiagram();
				entityPropsDesigner.RefreshObjectInfo();
				InitDone = oldInitDone;
			}
		}

		public void RefreshFieldsList()
		{
			entityPropsDesigner.RefreshObjectInfo();
		}

		public void RefreshFieldsList(CompositeTableField f)
		{
			// One changed field is updated in both the properties list and the diagram, without
			// rebuilding either.
			entityPropsDesigner.RefreshEntityField(f);
			diagramDesigner.RefreshDiagramField(f);
		}

		public void RefreshDiagramEntity(TableView de)
		{
			// If the entity has no control on the diagram, FindByEntity gives null and nothing is
			// refreshed.
			DiagramEntityCtrl dec = diagramDesigner.FindByEntity(de);
			if(dec != null)
				dec.RefreshFieldsList();
		}

		public void RefreshDiagram()
		{
			// The diagram is rebuilt by assigning its schema object again. ceObj must already be
			// set through SchemaObject, or this fails.
			diagramDesigner.SchemaObject = ceObj.CompositeTableDef;
		}

	}
}
