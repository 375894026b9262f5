using System.Collections.Generic;
using System.Drawing;

namespace MyLib.Pix32
{
	/// <summary>
	/// The fills themselves. Each pixel is looked at once (PixelsChecked); SelectPixel writes its
	/// mask alpha into dst, and every pixel left with a non-zero mask widens dirtyRect.
	/// </summary>
	public partial class FloodFillFilter
	{
		/// <summary>
		/// Checks one pixel inside size; returns true when it fully matches the seed colour.
		/// </summary>
		private unsafe bool CheckPixel(int x, int y, Size size)
		{
			if (x < 0 || y < 0 || x >= size.Width || y >= size.Height || PixelsChecked[x, y])
			{
				return false;
			}
			PixelsChecked[x, y] = true;

			Pixel* mask = this.dstSurf[y] + x;
			bool selected = SelectPixel(this.srcSurf[y][x], ref *mask);
			if (mask->A != 0)
			{
				this.dirtyRect = Rectangle.Union(this.dirtyRect, new Rectangle(x, y, 1, 1));
			}
			return selected;
		}

		/// <summary>
		/// Scan-line fill with an explicit stack: each popped seed is widened left and right as far
		/// as pixels match, and the rows above and below that run are pushed.
		/// </summary>
		private void StackFloodScanLineFill4(int x, int y, Size size)
		{
			Stack<Point> stack = new Stack<Point>();
			stack.Push(new Point(x, y));

			while (stack.Count > 0)
			{
				Point p = stack.Pop();
				if (!CheckPixel(p.X, p.Y, size))
				{
					continue;
				}

				int left = p.X;
				while (CheckPixel(left - 1, p.Y, size))
				{
					left--;
				}
				int right = p.X;
				while (CheckPixel(right + 1, p.Y, size))
				{
					right++;
				}

				for (int i = left; i <= right; ++i)
				{
					if (p.Y > 0 && !PixelsChecked[i, p.Y - 1])
					{
						stack.Push(new Point(i, p.Y - 1));
					}
					if (p.Y < size.Height - 1 && !PixelsChecked[i, p.Y + 1])
					{
						stack.Push(new Point(i, p.Y + 1));
					}
				}
			}
		}

		/// <summary>
		/// One step of the 4-way queue fill: checks (x, y) and, if it matches, queues its four
		/// neighbours in CheckQueue for QueueFloodFill.
		/// </summary>
		private void QueueFloodFill4(int x, int y, Size size)
		{
			if (!CheckPixel(x, y, size))
			{
				return;
			}

			CheckQueue.Enqueue(new Point(x - 1, y));
			CheckQueue.Enqueue(new Point(x + 1, y));
			CheckQueue.Enqueue(new Point(x, y - 1));
			CheckQueue.Enqueue(new Point(x, y + 1));
		}
	}
}
