using System;
using System.Windows.Forms;

namespace C1.Data.Designer.Common
{
	/// <summary>Settings of the designer kept in the registry: options, window state, recent files.</summary>
	public class ApplicationServices
	{
	}
}
