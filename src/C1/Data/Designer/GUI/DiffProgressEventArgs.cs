using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>Reports the progress of a schema and database comparison.</summary>
	public class DiffProgressEventArgs : EventArgs
	{
	}

	public delegate void DiffProgressStatusEventHandler(object sender, DiffProgressEventArgs e);
}
