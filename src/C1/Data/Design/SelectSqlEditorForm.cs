using System;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Data.Design
{
	/// <summary>Edits the select command text of a table; SelectSqlEditor reads the text back on OK.</summary>
	public class SelectSqlEditorForm : Form
	{
		/// <summary>The edited select command text.</summary>
		internal TextBox sqlTextBox;
		private Button okButton;
		private Button cancelButton;

		public SelectSqlEditorForm()
		{
			sqlTextBox = new TextBox();
			okButton = new Button();
			cancelButton = new Button();
			sqlTextBox.AcceptsReturn = true;
			sqlTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			sqlTextBox.Location = new Point(12, 12);
			sqlTextBox.Multiline = true;
			sqlTextBox.ScrollBars = ScrollBars.Both;
			sqlTextBox.Size = new Size(456, 226);
			sqlTextBox.TabIndex = 0;
			sqlTextBox.WordWrap = false;
			okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point(312, 248);
			okButton.Size = new Size(75, 25);
			okButton.TabIndex = 1;
			okButton.Text = "OK";
			cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(393, 248);
			cancelButton.Size = new Size(75, 25);
			cancelButton.TabIndex = 2;
			cancelButton.Text = "Cancel";
			// Enter starts a new line of the statement, so only Escape has a button of its own.
			CancelButton = cancelButton;
			ClientSize = new Size(480, 285);
			Controls.AddRange(new Control[] {sqlTextBox, okButton, cancelButton});
			MinimizeBox = false;
			Name = "SelectSqlEditorForm";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "SelectCommandText";
		}
	}
}
