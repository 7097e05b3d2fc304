/*
 * A fixed progress dialog is shown while the schema is compared with the database structure.
 * statusLabel is internal so other code can write the current step into it. The Cancel button is
 * both the form's accept and cancel button. It calls MainForm.DiffThreadClosing with a
 * CancelEventArgs whose Cancel is true, and it closes the dialog through its DialogResult.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using C1.Data.Designer.Common;
using App.Data.Designer.Common.ADOX;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Summary description for DiffProcessForm.
	/// </summary>
	public class DiffProcessForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Internal so the code that runs the comparison can set the status text.
		/// </summary>
		internal System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DiffProcessForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
			this.label1 = new System.Windows.Forms.Label();
			this.statusLabel = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(312, 48);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(72, 24);
			this.button1.TabIndex = 3;
			this.button1.Text = "Cancel";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label2";
			this.label1.TabIndex = 0;
			this.label1.Text = "Status:";
			// 
			// statusLabel
			// 
			this.statusLabel.Location = new System.Drawing.Point(56, 16);
			this.statusLabel.Name = "labelStatus";
			this.statusLabel.Size = new System.Drawing.Size(328, 23);
			this.statusLabel.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 56);
			this.label3.Name = "label1";
			this.label3.Size = new System.Drawing.Size(232, 23);
			this.label3.TabIndex = 4;
			this.label3.Text = "Press Cancel to break comparison";
			// 
			// DiffProcessForm
			// 
			this.AcceptButton = this.button1;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button1;
			this.ClientSize = new System.Drawing.Size(392, 83);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label3,
																		  this.statusLabel,
																		  this.label1,
																		  this.button1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DiffProcessForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Comparing schema with database structure...";
			this.ResumeLayout(false);

		}
		#endregion

		private void button1_Click(object sender, System.EventArgs e)
		{
			// The sender is null, and Cancel set to true signals that the user asked to stop.
			MainForm.DiffThreadClosing(null, new CancelEventArgs(true));
		}
	}
}
