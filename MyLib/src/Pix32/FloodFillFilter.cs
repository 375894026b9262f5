/*
 * Fills the region connected to a seed point whose pixels match the seed colour within a
 * tolerance, writing selection alpha into the destination surface. ApplyCore stores the source,
 * the destination and the seed colour in fields, marks the seed as selected, runs the fill, clips
 * the dirty rectangle to the source, then clears the surface fields. FloodFill allocates the
 * PixelsChecked grid before starting the scan-line fill, since the grid's size comes from srcSurf.
 * SelectPixel decides for each pixel whether it matches and what mask alpha it gets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;

namespace MyLib.Pix32
{
	/// <summary>
	/// This is actually a scanline flood fill.
	/// </summary>
	public partial class FloodFillFilter
		: Filter
	{
		/// <summary>
		/// This is the width of the antialias band past the tolerance, so a channel difference up
		/// to 63 above the tolerance still yields partial alpha.
		/// </summary>
		private const int blendWidth = 64;

		private int tolerance;
		private bool antialias;
		private Point seedPoint;
		private Rectangle dirtyRect;
		private Pixel seedColor;

		private Surface srcSurf;
		private Surface dstSurf;

		/// <summary>
		/// The value is stored as an int on 0..255 and the setter truncates, so 0.5 becomes 127 and
		/// reads back as about 0.498.
		/// </summary>
		public float Tolerance
		{
			get
			{
				return this.tolerance / 255.0f;
			}

			set
			{
				this.tolerance = (int)((value * 255));
			}
		}

		public bool Antialias
		{
			get
			{
				return this.antialias;
			}

			set
			{
				this.antialias = value;
			}
		}

		public Point SeedPoint
		{
			get
			{
				return this.seedPoint;
			}

			set
			{
				this.seedPoint = value;
			}
		}

		public Rectangle DirtyRectangle
		{
			get
			{
				return this.dirtyRect;
			}

			set
			{
				this.dirtyRect = value;
			}
		}

        protected bool[,] PixelsChecked;

		/// <summary>
		/// It returns without touching dst when the seed lies outside src.
		/// </summary>
		protected override unsafe void ApplyCore(Surface src, Surface dst)
		{
			if (!(src.Bounds.Contains(this.seedPoint))) {
				return;
			}
			this.seedColor = src[seedPoint.Y][seedPoint.X];
			this.srcSurf = src;
			this.dstSurf = dst;

			this.dirtyRect = new Rectangle(this.seedPoint.X, this.seedPoint.Y, 1, 1);
			dst[seedPoint.Y][seedPoint.X].A = 255;
			this.FloodFill(seedPoint.X, seedPoint.Y);
			this.dirtyRect = Rectangle.Intersect(this.dirtyRect, src.Bounds);

			this.srcSurf = null;
			this.dstSurf = null;
		}

		public void FloodFill(int x, int y) {
            // The grid holds one flag per pixel, one larger in each dimension. It is reallocated
            // on every fill, so earlier runs leave no marks.
            PixelsChecked = new bool[this.srcSurf.Width + 1, this.srcSurf.Height + 1];

			long startTicks = DateTime.Now.Ticks;
			this.StackFloodScanLineFill4(x, y, new Size(this.srcSurf.Width, this.srcSurf.Height));
			long elapsedTicks = DateTime.Now.Ticks - startTicks;
			// Ticks are 100 ns long, so dividing by 10000 prints milliseconds.
			Console.WriteLine("time is" + (elapsedTicks / 10000f));
		}

		public void QueueFloodFill(int x, int y, Size bmpsize)
		{
			CheckQueue = new Queue();

			QueueFloodFill4(x, y, bmpsize);

			// The loop hands each dequeued Point to QueueFloodFill4 until CheckQueue is empty.
			while(CheckQueue.Count>0)
			{
				Point p = (Point) CheckQueue.Dequeue();
				QueueFloodFill4(p.X, p.Y, bmpsize);
			}
		}

		/// <returns>True if the src pixel "matches" and was selected. False if nothing was done.</returns>
		private bool SelectPixel(Pixel src, ref Pixel mask)
		{
			int da = Math.Abs(src.A - this.seedColor.A);
			// Colour differences are reduced by the tolerance but alpha is not, so a full match
			// needs the exact seed alpha. For example, with tolerance 127, seed R 100 and src R
			// 200, dr is -27, which passes.
			int db = Math.Abs(src.B - this.seedColor.B) - this.tolerance;
			int dg = Math.Abs(src.G - this.seedColor.G) - this.tolerance;
			int dr = Math.Abs(src.R - this.seedColor.R) - this.tolerance;

			if (da <= 0 && db <= 0 && dg <= 0 && dr <= 0) {
				mask.A = 255;
			} else if (this.antialias && db < blendWidth && dg < blendWidth && dr < blendWidth) {
				int max = Math.Max(da, Math.Max(db, Math.Max(dg, dr)));
				mask.A = (byte)(255 - MathX.ClampToByte((max * 255) / blendWidth));
			} else {
				mask.A = 0;
			}

			// It returns true only for a full match, so a partial antialias alpha returns false.
			return mask.A == 255;
		}

		private void FloodWithQueue(int x, int y) {
			this.CheckQueue = new Queue();
		}

		Queue CheckQueue = new Queue();
	}
}
