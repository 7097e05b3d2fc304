using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>Imports the structure of a database into the schema.</summary>
	public class DbImportForm : Form
	{
	}
}
