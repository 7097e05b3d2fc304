/*
 * Builds a fixed-size dialog with two labels and one OK button, then fills the labels from Consts
 * and from the running assembly's version.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using App.Data;

namespace C1.Data.Designer.GUI
{
	/// <summary>The About box of the schema designer: the product and the program's version.</summary>
	public class AboutForm : Form
	{
		private Label productLabel;
		private Label versionLabel;
		private Button okButton;

		public AboutForm()
		{
			InitializeComponent();
			productLabel.Text = Consts.strProductName;
			versionLabel.Text = string.Format("{0} {1}", Consts.strC1DataProductName, Assembly.GetExecutingAssembly().GetName().Version);
			Text = Consts.strHelp_About;
		}

		/// <summary>
		/// The single OK button is both the accept and the cancel button, so Enter and Esc each
		/// close the dialog with DialogResult.OK.
		/// </summary>
		private void InitializeComponent()
		{
			this.productLabel = new Label();
			this.versionLabel = new Label();
			this.okButton = new Button();
			this.productLabel.Font = new Font(Control.DefaultFont, FontStyle.Bold);
			this.productLabel.Location = new Point(12, 16);
			this.productLabel.Size = new Size(340, 22);
			this.versionLabel.Location = new Point(12, 44);
			this.versionLabel.Size = new Size(340, 22);
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(277, 80);
			this.okButton.Size = new Size(75, 25);
			this.okButton.Text = "OK";
			this.AcceptButton = this.okButton;
			this.CancelButton = this.okButton;
			this.ClientSize = new Size(364, 117);
			this.Controls.AddRange(new Control[] {this.productLabel, this.versionLabel, this.okButton});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
		}
	}
}
