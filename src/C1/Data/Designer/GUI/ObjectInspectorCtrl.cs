using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>Shows the object selected in the diagram designer.</summary>
	public class ObjectInspectorCtrl : UserControl
	{
	}
}
