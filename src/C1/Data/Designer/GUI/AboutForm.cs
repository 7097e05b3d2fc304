using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>The About box of the schema designer.</summary>
	public class AboutForm : Form
	{
	}
}
