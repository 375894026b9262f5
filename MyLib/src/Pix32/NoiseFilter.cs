/*
 * Adds random offsets within plus or minus Amount times 255 to each pixel's channels, clamping to
 * bytes and keeping alpha. Monochrome adds one offset to all three channels, Color draws one per
 * channel. The masked path writes selected pixels straight into dst; the unmasked path fills
 * tempDst, through oclCallNoiseKernel when Is_Use_Ocl is set or the parallel loops otherwise, then
 * copies it into dst. Parallel rows share one ThreadSafeRandom.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;

namespace MyLib.Pix32
{
	public enum NoiseType
	{
		Monochrome,
		Color
	}

	public class NoiseFilter
		: Filter
	{
		private float amount;
		public float Amount
		{
			get { return this.amount; }
			set { this.amount = value; }
		}

		private NoiseType noiseType = NoiseType.Monochrome;
		public NoiseType NoiseType
		{
			get { return this.noiseType; }
			set { this.noiseType = value; }
		}

		/// <summary>
		/// Parallel row bodies call Next concurrently, which this per-thread random source allows.
		/// </summary>
		private ThreadSafeRandom randomTS = new ThreadSafeRandom();

		public NoiseFilter()
		{
			this.SourceAndDestinationCanBeSame = true;
		}

		protected override unsafe void ApplyCore(Surface src, Surface dst, MemorySurface selectionMask, Rectangle selectionBounds)
		{
			// Truncates, so Amount 0.1 gives 25; Amount below 1/255 gives zero and the method
			// returns without writing dst.
			int delta = (int)(this.amount * 255);

			if (delta == 0)
			{
				return;
			}

			// Random.Next excludes its upper bound, so delta + 1 makes offsets from -25 to 25
			// reachable when delta is 25.
			int delta2 = delta + 1;
			int xs = selectionBounds.X;
			int ys = selectionBounds.Y;

			if (this.noiseType == NoiseType.Monochrome)
			{
				Parallel.For(0, dst.Height, row =>
					{
						Pixel* srcRow = src[row];
						Pixel* dstRow = dst[row];

						for (int col = 0; col < dst.Width; ++col)
						{
							if (selectionMask[row + ys][xs + col].B == 255)
							{
								// One shared offset shifts brightness while keeping the channels'
								// differences, except where clamping cuts in.
								int r = randomTS.Next(-delta, delta2);

								(*dstRow).A = (*srcRow).A;
								(*dstRow).R = MathX.ClampToByte((*srcRow).R + r);
								(*dstRow).G = MathX.ClampToByte((*srcRow).G + r);
								(*dstRow).B = MathX.ClampToByte((*srcRow).B + r);
							}

							++srcRow;
							++dstRow;
						}
					});
			}
			else
			{
				Parallel.For(0, dst.Height, row =>
					{
						Pixel* srcRow = src[row];
						Pixel* dstRow = dst[row];

						for (int col = 0; col < dst.Width; ++col)
						{
							if (selectionMask[row + ys][xs + col].B == 255)
							{
								(*dstRow).A = (*srcRow).A;

								int r;

								r = randomTS.Next(-delta, delta2);
								(*dstRow).R = MathX.ClampToByte((*srcRow).R + r);

								r = randomTS.Next(-delta, delta2);
								(*dstRow).G = MathX.ClampToByte((*srcRow).G + r);

								r = randomTS.Next(-delta, delta2);
								(*dstRow).B = MathX.ClampToByte((*srcRow).B + r);
							}

							++srcRow;
							++dstRow;
						}
					});
			}
		}

		protected override unsafe void ApplyCore(Surface src, Surface dst)
		{
			int delta = (int)(this.amount * 255);

			if (delta == 0)
			{
				return;
			}

			int delta2 = delta + 1;

			MemorySurface tempDst = new MemorySurface(src);

			if (Is_Use_Ocl)
			{
				// The seed comes from Next(0, 0xFFFF), giving 0 to 65534; the noise type passes as
				// its enum value, 0 for Monochrome and 1 for Color.
				oclCallNoiseKernel(
					(IntPtr)(void*)tempDst.Scan0, 
					src.Width, 
					src.Height, 
					4,
					delta*2,
					(uint)randomTS.Next(0, 0xFFFF), 
					(int)this.noiseType);
			}
			else if (this.noiseType == NoiseType.Monochrome)
			{
				Parallel.For(0, tempDst.Height, row =>
					{
						Pixel* srcRow = src[row];
						Pixel* dstRow = tempDst[row];

						for (int col = 0; col < tempDst.Width; ++col)
						{
							int r = randomTS.Next(-delta, delta2);

							(*dstRow).A = (*srcRow).A;
							(*dstRow).R = MathX.ClampToByte((*srcRow).R + r);
							(*dstRow).G = MathX.ClampToByte((*srcRow).G + r);
							(*dstRow).B = MathX.ClampToByte((*srcRow).B + r);

							++srcRow;
							++dstRow;
						}
					});
			}
			else
			{
				Parallel.For(0, tempDst.Height, row =>
					{
						Pixel* srcRow = src[row];
						Pixel* dstRow = tempDst[row];

						for (int col = 0; col < tempDst.Width; ++col)
						{
							(*dstRow).A = (*srcRow).A;

							int r;

							r = randomTS.Next(-delta, delta2);
							(*dstRow).R = MathX.ClampToByte((*srcRow).R + r);

							r = randomTS.Next(-delta, delta2);
							(*dstRow).G = MathX.ClampToByte((*srcRow).G + r);

							r = randomTS.Next(-delta, delta2);
							(*dstRow).B = MathX.ClampToByte((*srcRow).B + r);

							++srcRow;
							++dstRow;
						}
					});
			}

			// The result reaches dst only here, after which the temporary surface is disposed.
			dst.CopyFrom(tempDst);
			tempDst.Dispose();
			tempDst = null;
		}
	}
}
