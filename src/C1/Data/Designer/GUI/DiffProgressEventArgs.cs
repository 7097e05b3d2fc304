using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>Reports the progress of a schema and database comparison.</summary>
	public class DiffProgressEventArgs : EventArgs
	{
		private string _statusText;

		public DiffProgressEventArgs(string statusText)
		{
			_statusText = statusText;
		}

		/// <summary>The text shown in the progress form.</summary>
		public string StatusText
		{
			get { return _statusText; }
		}
	}

	public delegate void DiffProgressStatusEventHandler(object sender, DiffProgressEventArgs e);
}
