using System;
using System.Windows.Forms;

namespace C1.Data.Designer.GUI
{
	/// <summary>
	/// The frame, with a caption, around a docked tool window. A panel, so that the main window's
	/// active control is the tool window itself, which its Edit menu acts on.
	/// </summary>
	public class ToolWindowContainerCtrl : Panel
	{
		/// <summary>The caption; a hosted ToolWindowBaseCtrl mirrors its Text here.</summary>
		internal Label label1;
		private Control _client;

		public ToolWindowContainerCtrl()
		{
			label1 = new Label();
			label1.Dock = DockStyle.Top;
			Controls.Add(label1);
		}

		/// <summary>The hosted tool window; it fills the container under the caption.</summary>
		public Control Client
		{
			get { return _client; }
			set
			{
				_client = value;
				_client.Dock = DockStyle.Fill;
				Controls.Add(_client);
				_client.BringToFront();
				label1.Text = _client.Text;
			}
		}
	}
}
