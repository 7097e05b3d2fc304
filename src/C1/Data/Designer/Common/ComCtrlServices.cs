using System;
using System.Windows.Forms;

namespace C1.Data.Designer.Common
{
	/// <summary>Helpers for the common controls.</summary>
	public class ComCtrlServices
	{
	}
}
