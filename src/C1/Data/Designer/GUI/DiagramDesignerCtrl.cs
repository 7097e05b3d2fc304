using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>The graphical editor of a data set definition or of a composite table.</summary>
	public class DiagramDesignerCtrl : SchemaItemDesignerBaseCtrl
	{
	}
}
