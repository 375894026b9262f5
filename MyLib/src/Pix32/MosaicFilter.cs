/*
 * Pixelates the image by filling each CellSize block of dst (4 by 4 by default) with a single src
 * pixel taken near the block's centre. Rows and columns are walked sequentially with counters that
 * advance the sample position one cell at a time, clamped to the last src row or column. The
 * masked variant keeps the same counters but writes only selected pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace MyLib.Pix32
{
	public class MosaicFilter
		: Filter
	{
		private Size cellSize = new Size(4, 4);
		public Size CellSize
		{
			get { return this.cellSize; }
			set { this.cellSize = value; }
		}

		public MosaicFilter()
		{

		}

		protected override unsafe void ApplyCore(Surface src, Surface dst)
		{
			int cw = cellSize.Width;
			int ch = cellSize.Height;
			// Half the cell width rounded up, capped inside the image: cw 4 gives 2, cw 5 gives 3.
			int xstart = Math.Min(cw / 2 + (cw & 1), src.Width - 1);
			int ystart = Math.Min(ch / 2 + (ch & 1), src.Height - 1);

			int srcy = ystart;
			int accy = 0;

			for (int y = 0; y < dst.Height; ++y)
			{
				int srcx = xstart;
				int accx = 0;

				Pixel* row = dst[y];

				for (int x = 0; x < dst.Width; ++x)
				{
					row[x] = src[srcy][srcx];

					// After cw columns the sample moves one cell right; with cw 4, dst columns 0
					// to 3 read src column 2 and columns 4 to 7 read column 6.
					++accx;
					if (accx >= cw)
					{
						accx = 0;
						srcx += cw;

						if (srcx >= src.Width)
						{
							srcx = src.Width - 1;
						}
					}
				}

				++accy;
				if (accy >= ch)
				{
					accy = 0;
					srcy += ch;

					if (srcy >= src.Height)
					{
						srcy = src.Height - 1;
					}
				}
			}
		}

		protected override unsafe void ApplyCore(Surface src, Surface dst, MemorySurface selectionMask, Rectangle selectionBounds)
		{
			int cw = cellSize.Width;
			int ch = cellSize.Height;
			int xstart = Math.Min(cw / 2 + (cw & 1), src.Width - 1);
			int ystart = Math.Min(ch / 2 + (ch & 1), src.Height - 1);

			int srcy = ystart;
			int accy = 0;

			int xs = selectionBounds.X;
			int ys = selectionBounds.Y;

			for (int y = 0; y < dst.Height; ++y)
			{
				int srcx = xstart;
				int accx = 0;

				Pixel* row = dst[y];

				for (int x = 0; x < dst.Width; ++x)
				{
					// Counters advance even for unselected pixels, so cells stay aligned with the
					// unmasked result.
					if (selectionMask[y + ys][xs + x].B == 255)
					{
						row[x] = src[srcy][srcx];
					}

					++accx;
					if (accx >= cw)
					{
						accx = 0;
						srcx += cw;

						if (srcx >= src.Width)
						{
							srcx = src.Width - 1;
						}
					}
				}

				++accy;
				if (accy >= ch)
				{
					accy = 0;
					srcy += ch;

					if (srcy >= src.Height)
					{
						srcy = src.Height - 1;
					}
				}
			}
		}
	}
}
