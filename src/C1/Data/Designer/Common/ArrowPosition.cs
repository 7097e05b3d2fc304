using System;
using System.Windows.Forms;

namespace C1.Data.Designer.Common
{
	/// <summary>A position along a line, from 0 at its start to 1 at its end, where an arrow is drawn.</summary>
	public class ArrowPosition
	{
		/// <summary>The start of the line; compared by reference.</summary>
		public static readonly ArrowPosition Begin = new ArrowPosition(0.0);
		/// <summary>The end of the line; compared by reference.</summary>
		public static readonly ArrowPosition End = new ArrowPosition(1.0);

		private double _position;

		public ArrowPosition(double position)
		{
			_position = position;
		}

		/// <summary>The fraction of the line length, measured from its start.</summary>
		public double Position
		{
			get { return _position; }
		}
	}
}
