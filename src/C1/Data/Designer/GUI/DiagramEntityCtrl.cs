using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>A table view drawn as a box in the diagram designer.</summary>
	public class DiagramEntityCtrl : UserControl
	{
		private DiagramDesignerCtrl _designer;

		/// <summary>The diagram designer that shows this box.</summary>
		internal DiagramDesignerCtrl Designer
		{
			get { return _designer; }
			set { _designer = value; }
		}

		internal void RefreshFieldsList()
		{
			throw new NotImplementedException();
		}
	}
}
