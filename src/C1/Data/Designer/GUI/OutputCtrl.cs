using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>The verification and comparison results.</summary>
	public class OutputCtrl : UserControl
	{
		/// <summary>The results of the schema and database comparison.</summary>
		internal TreeView diffTree;
		/// <summary>The results of the schema verification.</summary>
		internal TreeView verificationTree;

		public OutputCtrl()
		{
			diffTree = new TreeView();
			verificationTree = new TreeView();
		}

		internal void SelectVerificationView()
		{
			throw new NotImplementedException();
		}

		internal void SelectDiffView()
		{
			throw new NotImplementedException();
		}
	}
}
