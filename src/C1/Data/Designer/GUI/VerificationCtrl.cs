using System;
using System.Windows.Forms;
using App.Data;

namespace C1.Data.Designer.GUI
{
	/// <summary>The tool window that holds the output of verification and comparison.</summary>
	public class VerificationCtrl : ToolWindowBaseCtrl
	{
		public VerificationCtrl()
		{
			// The main form reads the output through ItemsControl.
			OutputCtrl output = new OutputCtrl();
			Controls.Add(output);
			ItemsControl = output;
			MainForm.Designer.VerificationTree = output.verificationTree;
			Text = Consts.strOutput;
		}
	}
}
