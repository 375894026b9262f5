/*
 * Maps each pixel's R, G and B through one shared 256-entry lookup table and copies alpha
 * unchanged. The adjustment methods rewrite the table in place from its current entries, so they
 * stack in call order until Reset restores identity. Both ApplyCore variants process rows in
 * parallel; the masked one writes only pixels whose mask blue is 255.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;

namespace MyLib.Pix32
{
	public class ColorMappingFilter
		: Filter
	{
		private byte[] map = new byte[256];

		public ColorMappingFilter()
		{
			// Each output pixel depends only on the same source pixel, so in-place application
			// reads nothing already overwritten.
			this.SourceAndDestinationCanBeSame = true;
			Reset();
		}

		protected override unsafe void ApplyCore(Surface src, Surface dst)
		{
			Parallel.For(0, dst.Height, row =>
				{
					Pixel* srcPtr = src[row];
					Pixel* dstPtr = dst[row];

					for (int x = 0; x < dst.Width; ++x)
					{
						(*dstPtr).A = (*srcPtr).A;
						(*dstPtr).R = map[(*srcPtr).R];
						(*dstPtr).G = map[(*srcPtr).G];
						(*dstPtr).B = map[(*srcPtr).B];
						++srcPtr;
						++dstPtr;
					}
				});
		}

		protected override unsafe void ApplyCore(Surface src, Surface dst, MemorySurface selectionMask, Rectangle selectionBounds)
		{
			int xs = selectionBounds.X;
			int ys = selectionBounds.Y;

			Parallel.For(0, dst.Height, row =>
				{
					Pixel* srcPtr = src[row];
					Pixel* dstPtr = dst[row];

					for (int x = 0; x < dst.Width; ++x)
					{
						// The mask is indexed by the selection offset plus the local position;
						// pixels not fully selected keep their dst contents.
						if (selectionMask[row + ys][xs + x].B == 255)
						{
							(*dstPtr).A = (*srcPtr).A;
							(*dstPtr).R = map[(*srcPtr).R];
							(*dstPtr).G = map[(*srcPtr).G];
							(*dstPtr).B = map[(*srcPtr).B];
						}
						++srcPtr;
						++dstPtr;
					}
				});
		}

		public void Reset()
		{
			for (int i = 0; i < map.Length; ++i)
			{
				map[i] = (byte)i;
			}
		}

		public void BrightnessContrast(
			float b, // -1 .. 1
			float c) // inf..inf
		{
			if (b < -1 || b > 1)
			{
				throw new ArgumentException(
					"Brightness adjustment parameter should be between -1 and 1.", "b");
			}

			for (int i = 0; i < map.Length; ++i)
			{
				// With c = 1 and b = 0.2 every entry rises by 51, so entry 200 becomes 251 and
				// entry 240 clamps to 255.
				float v = (map[i] / 255.0f) + b;
				v = c * (v - 0.5f) + 0.5f;
				this.map[i] = MathX.ClampToByte((int)Math.Round(v * 255));
			}
		}

		public void BurnDodge(float v)
		{
			for (int i = 0; i < map.Length; ++i)
			{
				// Entries 0 and 255 stay fixed for positive v; v = 2 maps 128 to about 64, and v
				// below 1 brightens.
				double u = Math.Pow(map[i] / 255.0, v);
				map[i] = MathX.ClampToByte((int)Math.Round(u * 255));
			}
		}

		public void Highlight(float v)
		{
			for (int i = 0; i < map.Length; ++i)
			{
				// Scales entries linearly; v = 1.5 turns 200 into 300, which clamps to 255.
				float n = map[i] * v;
				map[i] = MathX.ClampToByte((int)Math.Round(n));
			}
		}

		public void Shadow(float v)
		{
			for (int i = 0; i < map.Length; ++i)
			{
				// Scales the distance from white instead; v = 0.5 turns 55 (distance 200) into
				// 155.
				float n = (255 - map[i]) * v;
				map[i] = MathX.ClampToByte(255 - (int)Math.Round(n));
			}
		}

		public void Solarize()
		{
			for (int i = 0; i < map.Length; ++i)
			{
				map[i] = (byte)(255 - map[i]);
			}
		}

		public void Gamma(float gamma)
		{
			for (int i = 0; i < map.Length; ++i)
			{
				// Same curve as BurnDodge.
				float v = (float)(Math.Pow(map[i] / 255.0f, gamma));
				map[i] = MathX.ClampToByte((int)Math.Round(v * 255));
			}
		}
	}
}
