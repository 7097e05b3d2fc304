using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>The frame, with a caption, around a docked tool window.</summary>
	public class ToolWindowContainerCtrl : UserControl
	{
	}
}
