/*
 * Direction values for docking. Vertical and Horizontal are the only instances, because the
 * constructor is private, and each records its direction in _is_vertical.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace C1.Data.Designer.GUI
{
	public class DockOrientation
	{
		public static readonly DockOrientation Vertical;
		public static readonly DockOrientation Horizontal;
		private bool _is_vertical;

		static DockOrientation()
		{
			Vertical   = new DockOrientation(true);
			Horizontal = new DockOrientation(false);
		}

		private DockOrientation(bool is_vert)
		{
			_is_vertical = is_vert;
		}

	} // DockOrientation
}
