using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>Base of the designers of schema objects shown in the tabs of the main window.</summary>
	public class SchemaItemDesignerBaseCtrl : UserControl
	{
		/// <summary>The tab page of the main window that shows this designer.</summary>
		internal TabPage czs;
		private object _schemaObject;
		private bool _initDone;

		public virtual object SchemaObject
		{
			get { return _schemaObject; }
			set { _schemaObject = value; }
		}

		/// <summary>False while the designer fills its controls, so their change events are ignored.</summary>
		public bool InitDone
		{
			get { return _initDone; }
			set { _initDone = value; }
		}

		public virtual void RefreshObjectInfo(bool captionOnly)
		{
			throw new NotImplementedException();
		}

		/// <summary>Refreshes the caption and the contents.</summary>
		public void RefreshObjectInfo()
		{
			RefreshObjectInfo(false);
		}
	}
}
