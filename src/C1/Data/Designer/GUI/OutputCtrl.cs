using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>The verification and comparison results.</summary>
	public class OutputCtrl : UserControl
	{
	}
}
