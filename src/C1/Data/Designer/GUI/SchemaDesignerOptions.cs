using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>The options of the designer.</summary>
	public class SchemaDesignerOptions
	{
	}
}
