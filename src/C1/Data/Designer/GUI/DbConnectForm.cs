using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>Connects the designer to a database of the schema.</summary>
	public class DbConnectForm : Form
	{
	}
}
