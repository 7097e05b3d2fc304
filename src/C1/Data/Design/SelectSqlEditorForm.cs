using System;
using System.Windows.Forms;

namespace C1.Data.Design
{
	/// <summary>Edits the select command text of a table.</summary>
	public class SelectSqlEditorForm : Form
	{
		/// <summary>The edited select command text.</summary>
		internal TextBox aby;

		public SelectSqlEditorForm()
		{
			aby = new TextBox();
		}
	}
}
