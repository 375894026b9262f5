/*
 * Blends each pixel with its luma grey in 8.8 fixed point, weighting the original by Factor and
 * the grey by the remainder, then clamps and keeps alpha. Factor 0 gives pure grey, 1 the source
 * unchanged, and above 1 a negative grey weight pushes colours away from grey. Both ApplyCore
 * variants run the same math in parallel rows; the masked one writes only pixels whose mask blue
 * is 255.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;

namespace MyLib.Pix32
{
	/// <summary>
	/// Modifies the intensity of all the colors in the image.
	/// </summary>
	public class SaturationFilter
		: Filter
	{
		private float factor;
		public float Factor
		{
			get { return this.factor; }
			set { this.factor = value; }
		}

		/// <summary>
		/// Initializes an instance of the SaturationFilter class.
		/// </summary>
		/// <param name="factor">The alpha to use when blending the pixel with its grayscale equivalent. Between 0 and 1. (Closer to zero means less saturated)</param>
		public SaturationFilter(float factor)
		{
			this.factor = factor;
		}

		/// <summary>
		/// A shared static instance whose Factor is settable, so changing it affects every user of
		/// Grayscale.
		/// </summary>
		public static readonly SaturationFilter Grayscale = new SaturationFilter(0.00f);

		protected override unsafe void ApplyCore(Surface src, Surface dst, MemorySurface selectionMask, Rectangle selectionBounds)
		{
			int xs = selectionBounds.X;
			int ys = selectionBounds.Y;
			// Factor 0.5 gives weights 128 and 128; factor 1 gives 256 and 0, returning each
			// channel exactly.
			int ints = (int)Math.Round(this.factor * 256.0f);
			int intcs = 256 - ints;

			Parallel.For(0, dst.Height, row =>
				{
					Pixel* srcPtr = src[row];
					Pixel* dstPtr = dst[row];

					for (int col = 0; col < dst.Width; ++col)
					{
						if (selectionMask[row + ys][xs + col].B == 255)
						{
							// Weights sum to 256, so white stays 255; pixel (200, 100, 50) gives
							// grey 124, and factor 0.5 yields red (124 * 128 + 200 * 128) >> 8 =
							// 162.
							int intgs = (((*srcPtr).R * 77) + ((*srcPtr).G * 151) + ((*srcPtr).B * 28)) >> 8;
							(*dstPtr).R = MathX.ClampToByte((intgs * intcs + (*srcPtr).R * ints) >> 8);
							(*dstPtr).G = MathX.ClampToByte((intgs * intcs + (*srcPtr).G * ints) >> 8);
							(*dstPtr).B = MathX.ClampToByte((intgs * intcs + (*srcPtr).B * ints) >> 8);
							(*dstPtr).A = (*srcPtr).A;
						}

						++srcPtr;
						++dstPtr;
					}
				});
		}

		protected override unsafe void ApplyCore(Surface src, Surface dst)
		{
			int ints = (int)Math.Round(this.factor * 256.0f);
			int intcs = 256 - ints;

			Parallel.For(0, dst.Height, row =>
				{
					Pixel* srcPtr = src[row];
					Pixel* dstPtr = dst[row];

					for (int col = 0; col < dst.Width; ++col)
					{
						int intgs = (((*srcPtr).R * 77) + ((*srcPtr).G * 151) + ((*srcPtr).B * 28)) >> 8;
						(*dstPtr).R = MathX.ClampToByte((intgs * intcs + (*srcPtr).R * ints) >> 8);
						(*dstPtr).G = MathX.ClampToByte((intgs * intcs + (*srcPtr).G * ints) >> 8);
						(*dstPtr).B = MathX.ClampToByte((intgs * intcs + (*srcPtr).B * ints) >> 8);
						(*dstPtr).A = (*srcPtr).A;

						++srcPtr;
						++dstPtr;
					}
				});
		}
	}
}
