/*
 * Lays out a fixed dialog with five option check boxes, a recent-file counter from 0 to 16, and OK
 * and Cancel buttons that set the dialog result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Data;

namespace C1.Data.Designer.GUI
{
	/// <summary>The designer options dialog; the main form fills the fields and reads them back on OK.</summary>
	public class OptionsForm : Form
	{
		internal CheckBox applyRelationshipsCheckBox;
		internal CheckBox toolBarCheckBox;
		internal CheckBox statusBarCheckBox;
		internal CheckBox confirmDeleteCheckBox;
		internal CheckBox autoCreateFieldsCheckBox;
		internal NumericUpDown recentFilesCount;
		private Label recentFilesLabel;
		private Button okButton;
		private Button cancelButton;

		public OptionsForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The boxes and texts arrays are matched by index, so a new option goes into both at the
		/// same position. Box i sits at y = 12 + 26 * i, which puts the fifth box at 116.
		/// </summary>
		private void InitializeComponent()
		{
			this.toolBarCheckBox = new CheckBox();
			this.statusBarCheckBox = new CheckBox();
			this.confirmDeleteCheckBox = new CheckBox();
			this.applyRelationshipsCheckBox = new CheckBox();
			this.autoCreateFieldsCheckBox = new CheckBox();
			this.recentFilesLabel = new Label();
			this.recentFilesCount = new NumericUpDown();
			this.okButton = new Button();
			this.cancelButton = new Button();
			CheckBox[] boxes = new CheckBox[] {toolBarCheckBox, statusBarCheckBox, confirmDeleteCheckBox, applyRelationshipsCheckBox, autoCreateFieldsCheckBox};
			string[] texts = new string[] {"Show toolbar", "Show status bar", "Confirm deletes", "Apply relationships", "Create fields automatically"};
			for (int i = 0; i < boxes.Length; i++)
			{
				boxes[i].Location = new Point(12, 12 + 26 * i);
				boxes[i].Size = new Size(260, 22);
				boxes[i].TabIndex = i;
				boxes[i].Text = texts[i];
			}
			this.recentFilesLabel.Location = new Point(12, 148);
			this.recentFilesLabel.Size = new Size(170, 20);
			this.recentFilesLabel.Text = "Recent files listed:";
			this.recentFilesCount.Location = new Point(190, 146);
			this.recentFilesCount.Size = new Size(60, 22);
			this.recentFilesCount.Maximum = 16;
			this.recentFilesCount.TabIndex = 5;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(110, 184);
			this.okButton.Size = new Size(75, 25);
			this.okButton.TabIndex = 6;
			this.okButton.Text = "OK";
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(195, 184);
			this.cancelButton.Size = new Size(75, 25);
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Cancel";
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(284, 222);
			this.Controls.AddRange(boxes);
			this.Controls.AddRange(new Control[] {this.recentFilesLabel, this.recentFilesCount, this.okButton, this.cancelButton});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Options";
		}
	}
}
