using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>The tool window that holds the output of verification and comparison.</summary>
	public class VerificationCtrl : ToolWindowBaseCtrl
	{
	}
}
