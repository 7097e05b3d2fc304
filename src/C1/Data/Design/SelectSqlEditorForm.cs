using System;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Data.Design
{
	/// <summary>Edits the select command text of a table.</summary>
	public class SelectSqlEditorForm : Form
	{
		/// <summary>The edited select command text.</summary>
		internal TextBox aby;
		private Button okButton;
		private Button cancelButton;

		public SelectSqlEditorForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.aby = new TextBox();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.aby.AcceptsReturn = true;
			this.aby.AcceptsTab = true;
			this.aby.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.aby.Font = new Font(FontFamily.GenericMonospace, 9F);
			this.aby.Location = new Point(8, 8);
			this.aby.Multiline = true;
			this.aby.Name = "textSql";
			this.aby.ScrollBars = ScrollBars.Both;
			this.aby.Size = new Size(464, 216);
			this.aby.TabIndex = 0;
			this.aby.WordWrap = false;
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(316, 232);
			this.okButton.Size = new Size(75, 25);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(397, 232);
			this.cancelButton.Size = new Size(75, 25);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			// No AcceptButton: Enter starts a new line of the statement.
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(480, 265);
			this.Controls.AddRange(new Control[] {this.aby, this.okButton, this.cancelButton});
			this.MinimizeBox = false;
			this.Name = "SelectSqlEditorForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "SelectCommandText";
		}
	}
}
