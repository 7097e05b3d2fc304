/*
 * A dialog that hosts a BaseCollectionEditorCtrl above a Close button. The control is created in
 * code after InitializeComponent and sized to fill the client area above the button. Anchoring
 * then lets it grow with the sizable form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using C1.Data.Designer;
using App.Data;
using C1.Data.SchemaObjects;

namespace C1.Data.Designer
{
	public class BaseCollectionEditorForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		public BaseCollectionEditorCtrl ctrlEditor;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
    
		public BaseCollectionEditorForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
      // This has to come after InitializeComponent, because the sizing below reads button1.Height
      // and the ClientSize set there. With a 357-pixel client height and a 23-pixel button, the
      // control gets 357 - 23 - 20 = 314 pixels.
      ctrlEditor = new BaseCollectionEditorCtrl();
      ctrlEditor.Parent = this;
      Controls.Add(ctrlEditor);
      ctrlEditor.Left = 0;
      ctrlEditor.Top = 0;
      ctrlEditor.Height = ClientSize.Height - button1.Height - 20;
      ctrlEditor.Width = ClientSize.Width - 2;
      ctrlEditor.Anchor = ctrlEditor.Anchor | AnchorStyles.Bottom | AnchorStyles.Right;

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(384, 328);
			this.button1.Name = "button1";
			this.button1.TabIndex = 1;
			this.button1.Text = "Close";
			// 
			// BaseCollectionEditorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(472, 357);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																	  this.button1});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BaseCollectionEditorForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Collection Editor";
			this.Resize += new System.EventHandler(this.BaseCollectionEditorForm_Resize);
			this.ResumeLayout(false);

		}
		#endregion
  
		private void button1_Click(object sender, System.EventArgs e) 
		{
      Close();
		}

		private void BaseCollectionEditorForm_Resize(object sender, System.EventArgs e)
		{
		}
	}
}
