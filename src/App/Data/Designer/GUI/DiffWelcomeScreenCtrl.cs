using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using App.Data.Designer.Common.ADOX;
using C1.Data.Designer.Common;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Summary description for DiffWelcomeScreenCtrl.
	/// </summary>
	public class DiffWelcomeScreenCtrl : ImportWelcomeScreenCtrl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Only texts and sizes of inherited controls change; the controls and layout come from
		/// ImportWelcomeScreenCtrl, whose constructor runs first.
		/// </summary>
		public DiffWelcomeScreenCtrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Size = new System.Drawing.Size(456, 23);
			this.label1.Text = "Compare schema with database structure";
			// 
			// label2
			// 
			this.label2.Text = "Compares tables and fields in the schema with those in the database.";
			// 
			// label3
			// 
			this.label3.Text = "Compares schema relations with relationships existing in the database.";
			// 
			// label5
			// 
			this.label5.Text = "Press OK to continue or Cancel to exit.";
			// 
			// checkBoxFields
			// 
			this.checkBoxFields.Text = "Compare tables and fields";
			// 
			// checkBoxRelations
			// 
			this.checkBoxRelations.Text = "Compare relations";
			// 
			// DiffWelcomeScreenCtrl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label5,
																		  this.label3,
																		  this.label2,
																		  this.label1,
																		  this.checkBoxRelations,
																		  this.checkBoxFields});
			this.Name = "DiffWelcomeScreenCtrl";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
