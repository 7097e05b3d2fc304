using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>A table view drawn as a box in the diagram designer.</summary>
	public class DiagramEntityCtrl : UserControl
	{
	}
}
