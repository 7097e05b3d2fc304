using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>The designer options dialog.</summary>
	public class OptionsForm : Form
	{
	}
}
