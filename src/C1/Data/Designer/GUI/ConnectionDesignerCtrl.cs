/*
 * Edits a Connection through a connection-string text box, a property grid over the whole object,
 * a connection-type label and a "..." button that opens the OLE DB Data Link dialog. Assigning a
 * Connection to SchemaObject loads these controls through RefreshObjectInfo. Typing in the text
 * box writes back to the object only while InitDone is true. The dialog is seeded from
 * oldOleDbConnString, and its result is shown with the password stripped.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using C1.Data.SchemaObjects;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// Designer control used to display <see cref="Connection"/> class instances.
	/// </summary>
	public class ConnectionDesignerCtrl : SchemaItemDesignerBaseCtrl
	{
		/// <summary>
		/// Holds the full connection string last read from the object or returned by the dialog,
		/// while the text box may show a copy with the password stripped.
		/// </summary>
		private string oldOleDbConnString = "";
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textConnString;
		private System.Windows.Forms.Button btnEditConnString;
		private System.Windows.Forms.PropertyGrid pgdProps;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label labelConnectionType;
		private Connection connObj = null;
		private System.ComponentModel.Container components = null;

		public ConnectionDesignerCtrl()
		{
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

		public override object SchemaObject
		{
			get
			{
				return base.SchemaObject;
			}
			set
			{
				base.SchemaObject = value;
				if(value is Connection)
				{
					connObj = (Connection)value;
					RefreshObjectInfo();
				}
				else connObj = null;
			}
		}

		private void InitializeComponent()
		{
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel2 = new System.Windows.Forms.Panel();
			this.pgdProps = new System.Windows.Forms.PropertyGrid();
			this.panel3 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.textConnString = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnEditConnString = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.labelConnectionType = new System.Windows.Forms.Label();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(0, 64);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(312, 3);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			this.panel2.Controls.Add(this.pgdProps);
			this.panel2.Controls.Add(this.panel3);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 67);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(312, 221);
			this.panel2.TabIndex = 2;
			this.pgdProps.CommandsVisibleIfAvailable = true;
			this.pgdProps.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pgdProps.LargeButtons = false;
			this.pgdProps.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.pgdProps.Location = new System.Drawing.Point(0, 24);
			this.pgdProps.Name = "pgdProps";
			this.pgdProps.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this.pgdProps.Size = new System.Drawing.Size(312, 197);
			this.pgdProps.TabIndex = 1;
			this.pgdProps.Text = "propertyGrid1";
			this.pgdProps.ViewBackColor = System.Drawing.SystemColors.Window;
			this.pgdProps.ViewForeColor = System.Drawing.SystemColors.WindowText;
			this.panel3.Controls.Add(this.label2);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(312, 24);
			this.panel3.TabIndex = 0;
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Name = "label2";
			this.label2.TabIndex = 0;
			this.label2.Text = "Properties:";
			this.textConnString.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.textConnString.Location = new System.Drawing.Point(8, 30);
			this.textConnString.Name = "textConnString";
			this.textConnString.Size = new System.Drawing.Size(268, 20);
			this.textConnString.TabIndex = 1;
			this.textConnString.Text = "";
			this.textConnString.TextChanged += new System.EventHandler(this.textConnString_TextChanged);
			this.panel1.Controls.Add(this.labelConnectionType);
			this.panel1.Controls.Add(this.label6);
			this.panel1.Controls.Add(this.btnEditConnString);
			this.panel1.Controls.Add(this.textConnString);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(312, 64);
			this.panel1.TabIndex = 0;
			this.btnEditConnString.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnEditConnString.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.btnEditConnString.Location = new System.Drawing.Point(276, 30);
			this.btnEditConnString.Name = "btnEditConnString";
			this.btnEditConnString.Size = new System.Drawing.Size(22, 22);
			this.btnEditConnString.TabIndex = 2;
			this.btnEditConnString.Text = "...";
			this.btnEditConnString.Click += new System.EventHandler(this.btnEditConnString_Click);
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Connection string:";
			this.label6.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.label6.Location = new System.Drawing.Point(120, 8);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(96, 16);
			this.label6.TabIndex = 14;
			this.label6.Text = "Connection type:";
			this.labelConnectionType.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.labelConnectionType.Location = new System.Drawing.Point(216, 8);
			this.labelConnectionType.Name = "labelConnectionType";
			this.labelConnectionType.Size = new System.Drawing.Size(88, 16);
			this.labelConnectionType.TabIndex = 15;
			this.labelConnectionType.Text = "OLE DB";
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panel1);
			this.Name = "ConnectionDesignerCtrl";
			this.Size = new System.Drawing.Size(312, 288);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		public override void RefreshObjectInfo(bool captionOnly)
		{
			base.RefreshObjectInfo (captionOnly);
			if(!captionOnly)
			{
				bool oldInitDone = InitDone;
				// InitDone is cleared so that assigning textConnString.Text below does not fire
				// the TextChanged write-back into connObj.
				InitDone = false;
				oldOleDbConnString = connObj.ConnectionString;
				textConnString.Text = connObj.ConnectionString;
				pgdProps.SelectedObject = connObj;
				labelConnectionType.Text = connObj.ConnectionTypeName;
				// The Data Link dialog only applies to OLE DB, so the button is enabled only for
				// that connection type.
				btnEditConnString.Enabled = ((Connection)connObj).ConnectionType == ConnectionTypeEnum.OleDb;
				InitDone = oldInitDone;
			}
		}

		private void textConnString_TextChanged(object sender, System.EventArgs e)
		{
			// Each keystroke is written straight to the connection object.
			if(InitDone)
				connObj.ConnectionString = textConnString.Text;
		}

		private void btnEditConnString_Click(object sender, System.EventArgs e)
		{
			if(connObj == null)
				return;
			object o = new ADODB.ConnectionClass();
			ADODB.Connection con = (ADODB.Connection)o;
			MSDASC.DataLinks dataLink = new MSDASC.DataLinksClass();
			// A non-empty text box seeds the dialog from the full stored string rather than the
			// displayed one. An empty box seeds it from the object's initial OLE DB string.
			con.ConnectionString = (textConnString.Text != "" ? oldOleDbConnString:connObj.GetInitialOleDbConnectionString);
			bool accepted = false;
			try
			{
				// PromptEdit receives the same object that con refers to, so con.ConnectionString
				// holds the edited value afterwards.
				accepted = dataLink.PromptEdit(ref	o);
			}
			catch
			{
				// If the stored string makes the dialog throw, it is retried once with the initial
				// string. A second failure is not caught here.
				con.ConnectionString = connObj.GetInitialOleDbConnectionString;
				accepted = dataLink.PromptEdit(ref o);
			}
			if(accepted && con.ConnectionString != null)
			{
				// The full string is kept for the next dialog. Assigning the stripped text raises
				// TextChanged, which stores that text in connObj when InitDone is true.
				oldOleDbConnString = con.ConnectionString;
				textConnString.Text = C1.Data.SchemaObjects.Connection.StripPasswordFromConnectionString(
					con.ConnectionString, connObj.ConnectionType);
			}
		}

	}
}
