// Stand-in for the MSDASC COM interop assembly (OLE DB Service Components, Windows only). The
// Windows "Data Link Properties" dialog is replaced by a plain dialog in which the connection
// string of an ADODB.Connection is edited as text.
using System.Drawing;
using System.Windows.Forms;

namespace MSDASC
{
	public interface DataLinks
	{
		bool PromptEdit(ref object connection);
	}

	public class DataLinksClass : DataLinks
	{
		/// <summary>Returns true when the user accepts the edited string, which is then stored in the connection.</summary>
		public bool PromptEdit(ref object connection)
		{
			ADODB.Connection con = (ADODB.Connection)connection;
			using (Form form = new Form())
			{
				TextBox text = new TextBox();
				text.Multiline = true;
				text.Dock = DockStyle.Fill;
				text.Text = con.ConnectionString;
				Button ok = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.Dock = DockStyle.Bottom;
				Button cancel = new Button();
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.Dock = DockStyle.Bottom;
				form.Text = "Data Link Properties";
				form.ClientSize = new Size(420, 160);
				form.StartPosition = FormStartPosition.CenterParent;
				form.Controls.Add(text);
				form.Controls.Add(ok);
				form.Controls.Add(cancel);
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				if (form.ShowDialog() != DialogResult.OK)
					return false;
				con.ConnectionString = text.Text;
				return true;
			}
		}
	}
}
