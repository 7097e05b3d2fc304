/*
 * Static GDI+ helpers for drawing a diagram designer: lines with filled arrowheads, labels,
 * markers and icons placed along a line, selection frames, 3D bevels, and the distance from a
 * point to a line. The arrow, label and point-on-line helpers share one scheme: the absolute
 * horizontal and vertical spans give the slope, and a distance along the line is split into a
 * horizontal step (distance * dx / length) and a vertical step (distance * dy / length). Each step
 * is then applied toward the other endpoint according to the signs of the coordinate differences.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
 
namespace C1.Data.Designer.Common
{
	public class GraphicsServices 
	{
		/// <summary>
		/// The line is stroked first, then arrowheads are filled at both ends, then each label is
		/// drawn arrow_length + 10 pixels along the line from an endpoint.
		/// </summary>
		public static void DrawDoubleArrow( Graphics g, Pen pen, 
			int fromX, int fromY, int toX, int toY, 
			int arrow_length, int arrow_width, 
			string textFrom, string textTo, 
			ArrowPosition fromArrowPos, ArrowPosition toArrowPos )
		{
			g.DrawLine( pen, new Point( fromX, fromY ), new Point( toX, toY ) );
			DrawArrowFrom( g, pen, fromX, fromY, toX, toY, arrow_length, arrow_width, fromArrowPos );
			DrawArrowTo( g, pen, fromX, fromY, toX, toY, arrow_length, arrow_width, toArrowPos );
			DrawTextOnLine( g, pen, fromX, fromY, toX, toY, textFrom, arrow_length + 10 );
			DrawTextOnLine( g, pen, toX, toY, fromX, fromY, textTo, arrow_length + 10 );
		}

		public static void DrawArrowFrom( Graphics g, Pen pen, 
			int fromX, int fromY, int toX, int toY, 
			int arrow_length, int arrow_width, ArrowPosition arrowPos )
		{
			// The endpoints are swapped, so the head points at (fromX, fromY), and
			// arrowPos.Position is then measured from the to end.
			DrawArrowTo( g, pen, toX, toY, fromX, fromY, arrow_length, arrow_width, arrowPos );
		}

		public static void DrawArrowTo( Graphics g, Pen pen, 
			int fromX, int fromY, int toX, int toY, 
			int arrow_length, int arrow_width,
			ArrowPosition arrowPos )
		{
			// The tip sits at arrowPos.Position of the way from "from" to "to". Example: from
			// (0,0) to (100,0) with length 10, width 4 and Position 1 gives dx1 = 0, dy1 = 10, a
			// base centre at (90,0) and wings at (90,-4) and (90,4), so the triangle is (100,0),
			// (90,-4), (90,4).
			double arrow_x1, arrow_y1, arrow_x2, arrow_y2;
			double dx = toX - fromX; if( toX < fromX ) dx = fromX - toX;
			double dy = fromY - toY;  if( toY > fromY ) dy = toY - fromY;
			double ratio = dy / dx;

			double sin  = 0.0;
			// For a vertical line dx is 0, so the ratio is not used: the horizontal back-off stays
			// 0 and the full arrow_length is applied vertically.
			if( dx > 0 )
				sin = 1.0 / Math.Sqrt( 1.0 + ratio*ratio );
			double dy1 = arrow_length * sin;

			double dx1 =0.0;
			if( dx > 0 )
				dx1 = ratio * dy1;
			else
				dx1= arrow_length;

			// (x1, y1) is the centre of the arrowhead's base: the point at Position along the
			// line, stepped back arrow_length toward "from".
			double x1 = toX > fromX ? toX - (toX - fromX) * (1-arrowPos.Position) - dy1 :
									 toX + (fromX - toX) * (1-arrowPos.Position) + dy1;
			double y1 = toY < fromY ? toY + (fromY - toY) * (1-arrowPos.Position) + dx1 :
									  toY - (toY - fromY) * (1-arrowPos.Position) - dx1;

			// The wings are offset by arrow_width along the perpendicular (dy / length, dx /
			// length), with the signs flipped to match the line's direction.
			double cos = Math.Sqrt( 1 - sin * sin );
			if( fromX < toX )
			{
				arrow_x1 = x1 - cos * arrow_width;
				arrow_x2 = x1 + cos * arrow_width;
			}
			else 
			{
				arrow_x1 = x1 + cos * arrow_width;
				arrow_x2 = x1 - cos * arrow_width;
			}

			if( fromY < toY )
			{
				arrow_y1 = y1 + sin * arrow_width;
				arrow_y2 = y1 - sin * arrow_width;
			}
			else 
			{
				arrow_y1 = y1 - sin * arrow_width;
				arrow_y2 = y1 + sin * arrow_width;
			}

			GraphicsPath filledPath = new GraphicsPath();
			int x2 = toX, y2 =toY;
			// The tip is computed separately as fromX or fromY plus Position times the span,
			// truncated to whole pixels.
			if( toX > fromX )
			{
				x2 = (int) (toX - Math.Abs( fromX - toX ) * (1-arrowPos.Position ));
			}
			else
			{
				x2 = (int) ( fromX - Math.Abs( fromX - toX ) * arrowPos.Position );
			}


			if( toY > fromY )
			{
				y2 = (int) ( toY - Math.Abs( fromY - toY ) * (1-arrowPos.Position ) );
			}
			else
			{
				y2 = (int) ( fromY - Math.Abs( fromY - toY ) * arrowPos.Position );
			}


			filledPath.AddLine( x2, y2, (int) arrow_x1, (int) arrow_y1 );
			filledPath.AddLine( (int) arrow_x1, (int) arrow_y1, (int) arrow_x2, (int) arrow_y2 );
			filledPath.AddLine( (int) arrow_x2, (int) arrow_y2, x2,y2 );
			
			// The triangle is filled with the pen's brush, so the head matches the line colour; it
			// is not outlined.
			g.FillPath( pen.Brush, filledPath );
		}

		public static void DrawArrow( Graphics g, Pen pen, 
			int fromX, int fromY, int toX, int toY, 
			int arrow_length, int arrow_width, 
			string text, ArrowPosition arrowPos )
		{
			g.DrawLine( pen, new Point( fromX, fromY ), new Point( toX, toY ) );
			DrawArrowTo( g, pen, fromX, fromY, toX, toY, arrow_length, arrow_width, arrowPos );
			DrawTextOnLine( g, pen, fromX, fromY, toX, toY, text, arrow_length + 10 );

		}

		public static void DrawTextOnLine( Graphics g, Pen pen, 
			int fromX, int fromY, int toX, int toY, 
			string text, int fromDistance )
		{
			double dx = toX - fromX; if( toX < fromX ) dx = fromX - toX;
			double dy = fromY - toY;  if( toY > fromY ) dy = toY - fromY;
			double ratio = dy / dx;

			double cos =0.0;
			if( dx > 0 )
				cos = 1.0 / Math.Sqrt( 1.0 + ratio*ratio );
			double newDy = fromDistance * cos;

			double newDx = 0.0;
			if( dx > 0 )
				newDx = ratio * newDy;
			else
				newDx= fromDistance;

			// The label's top-left corner lies fromDistance pixels back from (toX, toY) toward
			// (fromX, fromY).
			double x1 = toX > fromX ? (toX - newDy) :
									  (toX + newDy);
			double y1 = toY < fromY ? (toY + newDx) :
									  (toY - newDx);

			double sin = Math.Sqrt( 1 - cos * cos );

			g.DrawString( text, new Font( System.Drawing.FontFamily.GenericSansSerif, 8 ), 
				SystemBrushes.WindowText, new RectangleF( (float) x1, (float) y1, (float) x1 + 200, (float) y1 + 50 ), new System.Drawing.StringFormat() );
		}

		/// <summary>
		/// Square markers are drawn at both endpoints and at the midpoint, each centred on its
		/// point. The fill is inset by 1 pixel so the outline stays visible.
		/// </summary>
		public static void DrawMarkersOnLine( Graphics g, int fromX, int fromY, int toX, int toY, Brush brush, Pen pen, int markerWidth )
		{
			double distance = Math.Sqrt( ( fromX - toX ) *  ( fromX - toX ) + ( fromY - toY ) * ( fromY - toY ) );

			Point middle = GetPointOnLine( fromX, fromY, toX, toY, (int) (distance / 2));
			int x1 = middle.X - markerWidth / 2;
			int y1 = middle.Y - markerWidth / 2;

			int x2 = fromX - markerWidth / 2;
			int y2 = fromY - markerWidth / 2;

			int x3 = toX - markerWidth / 2;
			int y3 = toY - markerWidth / 2;


			g.DrawRectangle( pen, x1, y1, markerWidth, markerWidth );
			g.FillRectangle( brush, x1 + 1, y1 + 1, markerWidth - 1, markerWidth - 1 );

			g.DrawRectangle( pen, x2, y2, markerWidth, markerWidth );
			g.FillRectangle( brush, x2 + 1, y2 + 1, markerWidth - 1, markerWidth - 1 );

			g.DrawRectangle( pen, x3, y3, markerWidth, markerWidth );
			g.FillRectangle( brush, x3 + 1, y3 + 1, markerWidth - 1, markerWidth - 1 );

		}

		public static void DrawIconOnLine( Graphics g, int fromX, int fromY, int toX, int toY, Icon ico, ArrowPosition pos )
		{
			Point p = new Point( 0, 0);
			// Begin measures 15 pixels in from the (toX, toY) end, and End measures 15 pixels in
			// from the (fromX, fromY) end. Any other value measures Position times the line length
			// back from (toX, toY).
			if( pos == ArrowPosition.Begin )
			{
				p = GetPointOnLine( fromX, fromY, toX, toY, 15); 
			}
			else if ( pos == ArrowPosition.End )
			{
				p = GetPointOnLine( toX, toY, fromX, fromY, 15);
			}
			else
			{
				double distance = Math.Sqrt( ( fromX - toX ) *  ( fromX - toX ) + ( fromY - toY ) * ( fromY - toY ) );
				double realDistance = distance * pos.Position;
				p = GetPointOnLine( fromX, fromY, toX, toY, (int) realDistance );
			}
			// The icon is drawn with its top-left corner 16 pixels up and left of the computed
			// point.
			p.X-=16; p.Y -= 16;
			g.DrawIcon( ico, p.X, p.Y );

		}

		/// <summary>
		/// Returns the point that lies distance pixels from (toX, toY) toward (fromX, fromY),
		/// truncated to integers. Example: from (0,0) to (30,40) with distance 10 gives the ratio
		/// 4/3, cos 0.6 and steps of 6 and 8, so the result is (24,32).
		/// </summary>
		public static Point GetPointOnLine( int fromX, int fromY, int toX, int toY, int distance)
		{
			double dx = toX - fromX; if( toX < fromX ) dx = fromX - toX;
			double dy = fromY - toY;  if( toY > fromY ) dy = toY - fromY;
			double ratio = dy / dx;

			double cos =0.0;
			if( dx > 0 )
				cos = 1.0 / Math.Sqrt( 1.0 + ratio*ratio );

			double newDy = distance * cos;

			double newDx = 0.0;
			if( dx > 0 )
				newDx = ratio * newDy;
			else
				newDx= distance;

			double x = toX > fromX ? (toX - newDy) :
									  (toX + newDy);
			double y = toY < fromY ? (toY + newDx) :
									  (toY - newDx);
			return new Point( (int) x, (int) y );
		}

		
		/// <summary>
		/// Draws a 6-pixel-wide frame in the scroll-bar colour. The pen is centred on a rectangle
		/// inset by 3, so the frame covers the outer 6 pixels. Eight 6x6 handles with white 4x4
		/// centres go at the corners and the edge midpoints. Only width and height are used; the
		/// drawing always starts at the origin.
		/// </summary>
		public static void DrawDesignRect(Graphics graphics, int x, int y, int width, int height)
		{
			System.Drawing.Pen p = new Pen( SystemBrushes.ScrollBar );
			p.Width = 6;

			graphics.DrawRectangle( p, 3, 3, width - 6 , height -6);

			graphics.DrawRectangle( Pens.Black, 0, 0, 6,6);
			graphics.DrawRectangle( Pens.Black, 0, height - 7, 6, 6 );
			graphics.DrawRectangle( Pens.Black, 0, height/2 - 3, 6, 6);

			graphics.DrawRectangle( Pens.Black, width - 7, height - 7, 6, 6 );
			graphics.DrawRectangle( Pens.Black, width - 7, 0, 6, 6 );
			graphics.DrawRectangle( Pens.Black, width - 7, height/2 - 3, 6, 6 );

			graphics.DrawRectangle( Pens.Black, width/2 - 3, 0, 6, 6);
			graphics.DrawRectangle( Pens.Black, width/2 -3, height - 7, 6, 6 );



			graphics.FillRectangle( Brushes.White, 1, 1, 4, 4);
			graphics.FillRectangle( Brushes.White, 1, height - 5, 4, 4 );
			graphics.FillRectangle( Brushes.White, 1, height/2 -2, 4, 4);
						   
			graphics.FillRectangle( Brushes.White, width - 5, 1, 4, 4 );
			graphics.FillRectangle( Brushes.White, width - 5, height - 5, 4, 4 );
			graphics.FillRectangle( Brushes.White, width - 5, height/2 -2, 4, 4 );
						   
			graphics.FillRectangle( Brushes.White, width/2-2, 1, 4, 4);
			graphics.FillRectangle( Brushes.White, width/2-2, height - 5, 4, 4 );
		}

		/// <summary>
		/// Fills four trapezoids that are borderWidth deep and inset 1 pixel from the rectangle:
		/// the left and top bevels are light, and the bottom and right bevels are dark, which makes
		/// the area look raised.
		/// </summary>
		public static void Draw3DBorder( Graphics graphics, int x, int y, int width, int height, int borderWidth )
		{
			GraphicsPath gsp = new GraphicsPath();
			gsp.AddLine( x + 1, y + 1, x + 1, y + height - 2);
			gsp.AddLine( x + 1, y + 1, x + borderWidth + 1, y + borderWidth + 1 );
			gsp.AddLine(x + borderWidth + 1, y + borderWidth + 1,
						x + borderWidth + 1, y + height - borderWidth - 2 );
			gsp.AddLine(x + borderWidth + 1,y + height - borderWidth - 2,
						x + 1, y + height - 2);
			graphics.FillPath( SystemBrushes.ControlLightLight, gsp );

			gsp.Reset();
			gsp.AddLine( x + 1, y + 1, x + width - 2, y + 1);
			gsp.AddLine( x + 1, y + 1, x + borderWidth + 1, y + borderWidth + 1 );
			gsp.AddLine(x + borderWidth + 1, y + borderWidth + 1,
						x + width - borderWidth - 2, y + borderWidth + 1 );
			gsp.AddLine(x + width - borderWidth - 2,y + borderWidth + 1,
						x + width - 1, y + 1);
			graphics.FillPath( SystemBrushes.ControlLightLight, gsp );

			gsp.Reset();
			gsp.AddLine( x + 1, y + height -1, x + width - 1, y + height - 1);
			gsp.AddLine( x + 1, y + height - 1, x + borderWidth + 1, y + height - borderWidth - 1);
			gsp.AddLine( x + borderWidth + 1, y + height - borderWidth - 1, 
						 x + width - borderWidth - 2, y + height - borderWidth - 1 );
			gsp.AddLine(x + width - borderWidth - 2, y + height - borderWidth - 1,
						x + width - 1, y + height - 1);
			graphics.FillPath( SystemBrushes.ControlDark, gsp );

			gsp.Reset();
			gsp.AddLine( x + width - 1, y + 1, x + width -1, y + height - 2);
			gsp.AddLine( x + width - 1, y + 1, x + width - borderWidth - 2, y + borderWidth + 1);
			gsp.AddLine( x + width - borderWidth - 2, y + borderWidth + 1, 
						 x + width - borderWidth - 2, y + height- borderWidth - 2 );
			gsp.AddLine(x + width - borderWidth - 2, y + height - borderWidth - 2,
						x + width - 1, y + height - 2);
			graphics.FillPath( SystemBrushes.ControlDark, gsp );
		}

		/// <summary>
		/// Returns the perpendicular distance from p to the infinite line through p0 and p1,
		/// truncated to an integer. Vertical and horizontal lines take a shortcut with a plain
		/// coordinate difference.
		/// </summary>
		public static int GetDistance( Point p0, Point p1, Point p)
		{
			if( p0.X == p1.X )
				return Math.Abs( p.X - p0.X );
			else if( p0.Y == p1.Y )
				return Math.Abs( p.Y - p0.Y );

			double px0, py0, px1, py1;
			if( p0.X > p1.X )
			{
				px0 = p1.X;
				py0 =p1.Y;
				px1 = p0.X;
				py1 = p0.Y;
			}
			else
			{
				px0 = p0.X;
				py0 = p0.Y;
				px1 = p1.X;
				py1 = p1.Y;
			}

			// ratio = (y1-y0)/(x1-x0)
			// angle = arctg( ratio )
			//
			// sin = 1 /( sqrt( 1 + ratio ^ 2 ) )
			//
			// y = ratio * ( x - x0) + y0
			//=> 0 = ratio*x - ratio*x0 - y + y0
			//=> 0 = ratio*x + b
			//=> -b = ratio * x

			// distance d = sin * |y1-y| 
			double ratio = ( py1 - py0 ) / ( px1 - px0 );
			double sin = 1.0 / Math.Sqrt( 1.0 + ratio * ratio );
			double b = py0 - ratio * px0;
			if( py0 - ( ratio * px0 + b ) > 2 )
				System.Windows.Forms.MessageBox.Show( "error" );

			// Example: the line (0,0)-(10,10) and p = (10,0) give a ratio of 1, b = 0, a vertical
			// gap of 10 and sin of about 0.7071, so d is about 7.07 and the method returns 7.
			double x = ratio * p.X + b;
			double y = Math.Abs( p.Y - x );
			double d = y * sin;
			return (int) d;
		}
	}
}
