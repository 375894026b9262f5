/*
 * Sharpens by first blurring src into dst with an internal GaussianBlurFilter, whose radius Radius
 * exposes, then replacing each dst pixel with src plus (src minus blur) times Amount in 8.8 fixed
 * point, clamped, with alpha from src. Because dst holds the blur while src is still read, src and
 * dst must be different surfaces. The masked variant blurs and sharpens only selected pixels.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;

namespace MyLib.Pix32
{
	/// <summary>
	/// Works by subtracting a blurred image from an original.
	/// </summary>
	/// <remarks>P = src + (src - blur(src)) * Amount</remarks>
	public class UnsharpFilter
		: Filter
	{
		public UnsharpFilter()
		{
		}

		float amount = 0.5f;
		public float Amount
		{
			get { return this.amount; }
			set { this.amount = value; }
		}

		GaussianBlurFilter gfilter = new GaussianBlurFilter();

		public float Radius
		{
			get
			{
				return gfilter.Radius;
			}
			set
			{
				gfilter.Radius = value;
			}
		}

		protected override unsafe void ApplyCore(Surface src, Surface dst)
		{
			gfilter.Apply(src, dst);

			// Amount 0.5 gives 128; red 200 over blurred 180 becomes (384 * 200 - 128 * 180) / 256
			// = 210.
			int am = (int)(this.amount * 256);

			Parallel.For(0, src.Height, y =>
				{
					Pixel* srcRow = src[y];
					Pixel* dstRow = dst[y];

					for (int x = 0; x < src.Width; ++x)
					{
						Pixel srcPixel = *srcRow;
						// The blurred value is read before Set overwrites this same dst pixel.
						Pixel blurPixel = *dstRow;

						(*dstRow).Set(
							(int)(srcPixel.A),
							(int)MathX.ClampToByte(((256 + am) * srcPixel.R - am * blurPixel.R) / 256),
							(int)MathX.ClampToByte(((256 + am) * srcPixel.G - am * blurPixel.G) / 256),
							(int)MathX.ClampToByte(((256 + am) * srcPixel.B - am * blurPixel.B) / 256));

						++srcRow;
						++dstRow;
					}
				});
		}

		protected override unsafe void ApplyCore(Surface src, Surface dst, MemorySurface selectionMask, Rectangle selectionBounds)
		{
			// The masked blur writes only selected pixels into dst, so pixels outside the mask are
			// left as they were.
			gfilter.Apply(src, dst, selectionMask, selectionBounds);

			int am = (int)(this.amount * 256);
			int xs = selectionBounds.X;
			int ys = selectionBounds.Y;

			Parallel.For(0, src.Height, y =>
				{
					Pixel* srcRow = src[y];
					Pixel* dstRow = dst[y];

					for (int x = 0; x < src.Width; ++x)
					{
						Pixel srcPixel = *srcRow;
						Pixel blurPixel = *dstRow;

						// Both pixels are read first, but only fully selected pixels are
						// sharpened.
						if (selectionMask[y + ys][xs + x].B == 255)
						{
							(*dstRow).Set(
								(int)(srcPixel.A),
								(int)MathX.ClampToByte(((256 + am) * srcPixel.R - am * blurPixel.R) / 256),
								(int)MathX.ClampToByte(((256 + am) * srcPixel.G - am * blurPixel.G) / 256),
								(int)MathX.ClampToByte(((256 + am) * srcPixel.B - am * blurPixel.B) / 256));
						}

						++srcRow;
						++dstRow;
					}
				});
		}
	}
}
