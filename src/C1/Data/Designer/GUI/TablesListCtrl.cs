using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>The tool window listing the tables of the connected database.</summary>
	public class TablesListCtrl : ToolWindowBaseCtrl
	{
	}
}
