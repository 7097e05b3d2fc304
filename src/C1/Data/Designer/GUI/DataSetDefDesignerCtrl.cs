/*
 * Shows one DataSetDef in two tabs: a DiagramDesignerCtrl that draws it and a PropertyGrid that
 * edits it. Both are fed from the diagramObject field when SchemaObject is assigned. Edits in the
 * grid are reported to MainForm.Designer, and a change of Name must first be confirmed there
 * before DataSetDefChanged is called.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using C1.Data.SchemaObjects;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Control on the Diagram/Complex entity designer form.
	/// </summary>
	/// <exclude/>
	public class DataSetDefDesignerCtrl : SchemaItemDesignerBaseCtrl
	{
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabDiagram;
		private System.Windows.Forms.TabPage tabProperties;
		private System.Windows.Forms.Panel panel1;
		private DiagramDesignerCtrl diagramDesigner;
		private System.Windows.Forms.PropertyGrid diagramProperties;
		private System.ComponentModel.IContainer components = null;

		private DataSetDef diagramObject;

		public DataSetDefDesignerCtrl()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabDiagram = new System.Windows.Forms.TabPage();
			this.diagramDesigner = new C1.Data.Designer.GUI.DiagramDesignerCtrl();
			this.tabProperties = new System.Windows.Forms.TabPage();
			this.diagramProperties = new System.Windows.Forms.PropertyGrid();
			this.panel1 = new System.Windows.Forms.Panel();
			this.tabControl1.SuspendLayout();
			this.tabDiagram.SuspendLayout();
			this.tabProperties.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                      this.tabDiagram,
                                                                                      this.tabProperties});
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(452, 364);
			this.tabControl1.TabIndex = 0;
			// 
			// tabDiagram
			// 
			this.tabDiagram.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                     this.diagramDesigner});
			this.tabDiagram.Location = new System.Drawing.Point(4, 22);
			this.tabDiagram.Name = "tabDiagram";
			this.tabDiagram.Size = new System.Drawing.Size(444, 338);
			this.tabDiagram.TabIndex = 0;
			this.tabDiagram.Text = "Diagram";
			// 
			// diagramDesigner
			// 
			this.diagramDesigner.AllowDrop = true;
			this.diagramDesigner.ComplexEntityDesigner = null;
			this.diagramDesigner.ComplexEntityMode = false;
			this.diagramDesigner.DiagramMode = true;
			this.diagramDesigner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.diagramDesigner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.diagramDesigner.InitDone = false;
			this.diagramDesigner.Name = "diagramDesigner";
			this.diagramDesigner.SchemaObject = null;
			this.diagramDesigner.Size = new System.Drawing.Size(444, 338);
			this.diagramDesigner.StartingEntity = null;
			this.diagramDesigner.TabIndex = 0;
			// 
			// tabProperties
			// 
			this.tabProperties.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                       this.diagramProperties,
                                                                                       this.panel1});
			this.tabProperties.Location = new System.Drawing.Point(4, 22);
			this.tabProperties.Name = "tabProperties";
			this.tabProperties.Size = new System.Drawing.Size(444, 338);
			this.tabProperties.TabIndex = 1;
			this.tabProperties.Text = "Properties";
			// 
			// diagramProperties
			// 
			this.diagramProperties.CommandsVisibleIfAvailable = true;
			this.diagramProperties.Dock = System.Windows.Forms.DockStyle.Fill;
			this.diagramProperties.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.diagramProperties.LargeButtons = false;
			this.diagramProperties.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.diagramProperties.Location = new System.Drawing.Point(0, 3);
			this.diagramProperties.Name = "diagramProperties";
			this.diagramProperties.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this.diagramProperties.Size = new System.Drawing.Size(444, 335);
			this.diagramProperties.TabIndex = 1;
			this.diagramProperties.Text = "PropertyGrid";
			this.diagramProperties.ViewBackColor = System.Drawing.SystemColors.Window;
			this.diagramProperties.ViewForeColor = System.Drawing.SystemColors.WindowText;
			this.diagramProperties.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.PropChanged);
			// 
			// panel1
			// 
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(444, 3);
			this.panel1.TabIndex = 0;
			// 
			// DataSetDefDesignerCtrl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.tabControl1});
			this.Name = "DataSetDefDesignerCtrl";
			this.Size = new System.Drawing.Size(452, 364);
			this.tabControl1.ResumeLayout(false);
			this.tabDiagram.ResumeLayout(false);
			this.tabProperties.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public DiagramDesignerCtrl DiagramDesigner
		{
			get
			{
				return diagramDesigner;
			}
		}

		public override void RefreshObjectInfo(bool captionOnly)
		{
			base.RefreshObjectInfo (captionOnly);

			if (!captionOnly)
			{
				// InitDone is false only while RefreshDiagram runs and is then restored, so the
				// redraw always happens with it false whatever its earlier value.
				bool b = this.InitDone;
				this.InitDone = false;
				RefreshDiagram();
				this.InitDone = b;
			}
		}

		public override object SchemaObject
		{
			get
			{
				return diagramObject;
			}
			set
			{
				// Assigning the same object again skips the grid and base updates but still
				// redraws the diagram. A non-null value that is not a DataSetDef throws
				// InvalidCastException at the cast.
				if (value != diagramObject)
				{
					diagramObject = (DataSetDef) value;
					base.SchemaObject = value;

					RefreshDiagram();
					diagramProperties.SelectedObject = diagramObject;
					RefreshObjectInfo();
				}
				else
				{
					RefreshDiagram();
				}
			}
		}

		public void RefreshDiagram()
		{
			diagramDesigner.SchemaObject = diagramObject;
		}

		private void PropChanged(object sender, PropertyValueChangedEventArgs e)
		// Processes property changes
		{
			MemberDescriptor descriptor = e.ChangedItem.PropertyDescriptor;
			if (descriptor.Name == "Name")
			{
				// If the rename is not confirmed, the method returns before DataSetDefChanged, so
				// no change is reported.
				if (! MainForm.Designer.PropChanged(diagramObject, MainForm.CurrentSchema.DataSetDefs, e.OldValue))
				// Not confirmed - do not proceed
				{
					return;
				}
			}

			MainForm.Designer.DataSetDefChanged(true);
		}
	}
}
