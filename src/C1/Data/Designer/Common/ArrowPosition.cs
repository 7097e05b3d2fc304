using System;
using System.Windows.Forms;

namespace C1.Data.Designer.Common
{
	/// <summary>A position along a line, from 0 at its start to 1 at its end, where an arrow is drawn.</summary>
	public class ArrowPosition
	{
	}
}
