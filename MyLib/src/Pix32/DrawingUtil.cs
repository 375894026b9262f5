using System.Drawing;
using System.Drawing.Drawing2D;

namespace MyLib.Pix32
{
	public static class DrawingUtil
	{
		/// <summary>
		/// Phase (0..7) of the marching ants of a selection outline; the view steps it on each
		/// redraw so the dashes move.
		/// </summary>
		public static int _CurMAB;

		public static void DrawGradientRectangle(Graphics g, Rectangle rect, Color c1, Color c2, LinearGradientMode mode)
		{
			// A gradient brush cannot be made for an empty rectangle.
			if (rect.Width <= 0 || rect.Height <= 0) return;

			using (LinearGradientBrush brush = new LinearGradientBrush(rect, c1, c2, mode))
			{
				g.FillRectangle(brush, rect);
			}
		}

		/// <summary>
		/// Draws the path as marching ants: a white line under 4-on/4-off dashes of color, shifted
		/// by _CurMAB.
		/// </summary>
		public static void DrawSelectionPath(Graphics g, Color color, GraphicsPath path)
		{
			using (Pen back = new Pen(Color.White))
			using (Pen ants = new Pen(color))
			{
				ants.DashPattern = new float[] { 4, 4 };
				ants.DashOffset = _CurMAB;
				g.DrawPath(back, path);
				g.DrawPath(ants, path);
			}
		}

		/// <summary>
		/// The same area with a non-negative width and height, e.g. (10, 10, -4, 6) gives
		/// (6, 10, 4, 6).
		/// </summary>
		public static Rectangle GetPositiveSizedRectangle(Rectangle rect)
		{
			if (rect.Width < 0)
			{
				rect.X += rect.Width;
				rect.Width = -rect.Width;
			}
			if (rect.Height < 0)
			{
				rect.Y += rect.Height;
				rect.Height = -rect.Height;
			}
			return rect;
		}
	}
}
