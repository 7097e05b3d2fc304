using System;
using System.Windows.Forms;

namespace C1.Data.Design
{
	/// <summary>Edits the select command text of a table.</summary>
	public class SelectSqlEditorForm : Form
	{
	}
}
