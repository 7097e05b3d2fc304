using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>Base of the designers of schema objects shown in the tabs of the main window.</summary>
	public class SchemaItemDesignerBaseCtrl : UserControl
	{
		public virtual object SchemaObject
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public virtual void RefreshObjectInfo(bool captionOnly)
		{
			throw new NotImplementedException();
		}
	}
}
