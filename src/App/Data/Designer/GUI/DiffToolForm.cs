using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using C1.Data.Designer.Common;
using App.Data.Designer.Common.ADOX;
using App.Data;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Summary description for DiffToolForm.
	/// </summary>
	public class DiffToolForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		internal DiffWelcomeScreenCtrl welcomeScreen;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DiffToolForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			if(!DesignMode)
			{
				// Index 0 is "Tables", the first item of objectTypesList.
				welcomeScreen.objectTypesList.SetItemCheckState(0, CheckState.Checked);
				for(int i = 0; i < MainForm.CurrentSchema.Connections.Count; i++)
				{
					welcomeScreen.connectionComboBox.Items.Add(MainForm.CurrentSchema.Connections[i]);
				}
				// The first connection is preselected when any exist; otherwise OK is refused
				// until one is chosen.
				if(MainForm.CurrentSchema.Connections.Count > 0)
				{
					welcomeScreen.connectionComboBox.SelectedIndex = 0;
				}
			}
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
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.welcomeScreen = new DiffWelcomeScreenCtrl();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(320, 320);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(400, 320);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			// 
			// welcomeScreen
			// 
			this.welcomeScreen.Name = "diffWelcomeScreenCtrl1";
			this.welcomeScreen.Size = new System.Drawing.Size(488, 320);
			this.welcomeScreen.TabIndex = 0;
			// 
			// DiffToolForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(488, 349);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.welcomeScreen,
																		  this.buttonCancel,
																		  this.buttonOK});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DiffToolForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Compare schema with database structure";
			this.ResumeLayout(false);

		}
		#endregion

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			if(welcomeScreen.connectionComboBox.SelectedIndex < 0)
			{
				MessageBox.Show(Consts.strSpecifyConnecion, Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// Only a chosen connection closes the dialog with OK. The button has no DialogResult
			// of its own: on Mono a dialog ends once OK is set, even if it is set back to None.
			else
				DialogResult = DialogResult.OK;
		}
	}
}
