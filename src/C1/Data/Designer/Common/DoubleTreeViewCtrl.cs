using System;
using System.Windows.Forms;

namespace C1.Data.Designer.Common
{
	/// <summary>Two tree views: the available objects and the selected ones.</summary>
	public class DoubleTreeViewCtrl : UserControl
	{
	}
}
