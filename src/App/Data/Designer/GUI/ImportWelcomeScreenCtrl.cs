/*
 * A welcome page for importing database objects that are absent from the schema. Two bold
 * checkboxes, both checked by default, choose tables and fields and relations. A checked list
 * offers Tables, Views and Aliases, and a drop-down-only combo box picks the connection. Most
 * controls are protected internal or internal, so subclasses such as DiffWelcomeScreenCtrl can
 * retitle them and owning forms can fill and read the combo box and list.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using App.Data.Designer.Common.ADOX;
using C1.Data.Designer.Common;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Summary description for ImportWelcomeScreenCtrl.
	/// </summary>
	public class ImportWelcomeScreenCtrl : System.Windows.Forms.UserControl
	{
		protected internal System.Windows.Forms.Label label1;
		protected internal System.Windows.Forms.Label label2;
		protected internal System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		/// <summary>
		/// Holds connection objects added by the owning form. DropDownList allows choosing only,
		/// not typing.
		/// </summary>
		internal System.Windows.Forms.ComboBox connectionComboBox;
		protected internal System.Windows.Forms.Label label5;
		protected internal System.Windows.Forms.CheckBox checkBoxFields;
		protected internal System.Windows.Forms.CheckBox checkBoxRelations;
		private System.Windows.Forms.Label label6;
		/// <summary>
		/// The items are in the order Tables, Views, Aliases, so index 0 is Tables.
		/// </summary>
		internal System.Windows.Forms.CheckedListBox objectTypesList;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ImportWelcomeScreenCtrl()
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
				if (components != null)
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
			this.checkBoxFields = new System.Windows.Forms.CheckBox();
			this.checkBoxRelations = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.connectionComboBox = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.objectTypesList = new System.Windows.Forms.CheckedListBox();
			this.label6 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// checkBoxFields
			// 
			this.checkBoxFields.Checked = true;
			this.checkBoxFields.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxFields.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.checkBoxFields.Location = new System.Drawing.Point(16, 56);
			this.checkBoxFields.Name = "checkBoxFields";
			this.checkBoxFields.Size = new System.Drawing.Size(208, 24);
			this.checkBoxFields.TabIndex = 1;
			this.checkBoxFields.Text = "Import tables and fields";
			// 
			// checkBoxRelations
			// 
			this.checkBoxRelations.Checked = true;
			this.checkBoxRelations.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxRelations.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.checkBoxRelations.Location = new System.Drawing.Point(16, 184);
			this.checkBoxRelations.Name = "checkBoxRelations";
			this.checkBoxRelations.Size = new System.Drawing.Size(160, 24);
			this.checkBoxRelations.TabIndex = 5;
			this.checkBoxRelations.Text = "Import relations";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(344, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Add absent database objects";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(32, 80);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(408, 40);
			this.label2.TabIndex = 2;
			this.label2.Text = "Imports database fields and whole tables that are not yet included in the schema" +
				". Existing schema objects remain unchanged.";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(32, 208);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(416, 48);
			this.label3.TabIndex = 6;
			this.label3.Text = "Imports database relationships that are not yet included in the schema. Existing" +
				" schema objects remain unchanged.";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 256);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 23);
			this.label4.TabIndex = 7;
			this.label4.Text = "&Connection:";
			// 
			// connectionComboBox
			// 
			this.connectionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.connectionComboBox.Location = new System.Drawing.Point(264, 256);
			this.connectionComboBox.Name = "comboBoxConnections";
			this.connectionComboBox.Size = new System.Drawing.Size(208, 21);
			this.connectionComboBox.TabIndex = 8;
			// 
			// label5
			// 
			this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label5.Location = new System.Drawing.Point(16, 296);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(408, 23);
			this.label5.TabIndex = 9;
			this.label5.Text = "Press Next to continue or Cancel to exit.";
			// 
			// objectTypesList
			// 
			this.objectTypesList.Items.AddRange(new object[] {
																	 "Tables",
																	 "Views",
																	 "Aliases"});
			this.objectTypesList.Location = new System.Drawing.Point(264, 120);
			this.objectTypesList.Name = "checkedTableObjects";
			this.objectTypesList.Size = new System.Drawing.Size(208, 49);
			this.objectTypesList.TabIndex = 4;
			this.objectTypesList.ThreeDCheckBoxes = true;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(40, 120);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(216, 24);
			this.label6.TabIndex = 3;
			this.label6.Text = "Import objects of the following type:";
			// 
			// ImportWelcomeScreenCtrl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label6,
																		  this.objectTypesList,
																		  this.label5,
																		  this.connectionComboBox,
																		  this.label4,
																		  this.label3,
																		  this.label2,
																		  this.label1,
																		  this.checkBoxRelations,
																		  this.checkBoxFields});
			this.Name = "ImportWelcomeScreenCtrl";
			this.Size = new System.Drawing.Size(496, 328);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
