/*
 * Shifts each pixel's hue, saturation and value by DeltaH, DeltaS and DeltaV through ColorSpace
 * conversion and keeps alpha. The two ApplyCore variants run identical per-pixel math in parallel
 * rows; the masked one writes only pixels whose mask blue is 255 at the selection offset.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;

namespace MyLib.Pix32
{
	public class HsvFilter
		: Filter
	{
		private float deltaH;
		private float deltaS;
		private float deltaV;

		public float DeltaH
		{
			get { return this.deltaH; }
			set { this.deltaH = value; }
		}

		public float DeltaS
		{
			get { return this.deltaS; }
			set { this.deltaS = value; }
		}

		public float DeltaV
		{
			get { return this.deltaV; }
			set { this.deltaV = value; }
		}

		public HsvFilter(float deltaH, float deltaS, float deltaV)
		{
			this.deltaH = deltaH;
			this.deltaS = deltaS;
			this.deltaV = deltaV;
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
						if (selectionMask[row + ys][xs + x].B == 255)
						{
							float h;
							float s;
							float v;

							float r = (*srcPtr).R / 255.0f;
							float g = (*srcPtr).G / 255.0f;
							float b = (*srcPtr).B / 255.0f;

							ColorSpace.RgbToHsv(r, g, b, out h, out s, out v);

							// Hue gets DeltaH added with no clamping or wrapping in this method.
							h += this.deltaH;

							// Saturation is adjusted only when s is above zero, so pixels with no
							// saturation keep it, whatever DeltaS is.
							if (s > 0)
							{
								s = MathX.Saturate(s + deltaS);
							}

							v = MathX.Saturate(v + this.deltaV);

							// The byte casts below have no clamp, so they rely on HsvToRgb
							// returning channels within 0 to 1.
							ColorSpace.HsvToRgb(h, s, v, out r, out g, out b);

							(*dstPtr).R = (byte)Math.Round(r * 255);
							(*dstPtr).G = (byte)Math.Round(g * 255);
							(*dstPtr).B = (byte)Math.Round(b * 255);
							(*dstPtr).A = (*srcPtr).A;
						}

						++srcPtr;
						++dstPtr;
					}
				});
		}

		protected override unsafe void ApplyCore(Surface src, Surface dst)
		{
			Parallel.For(0, dst.Height, row =>
				{
					Pixel* srcPtr = src[row];
					Pixel* dstPtr = dst[row];

					for (int x = 0; x < dst.Width; ++x)
					{
						float h;
						float s;
						float v;

						float r = (*srcPtr).R / 255.0f;
						float g = (*srcPtr).G / 255.0f;
						float b = (*srcPtr).B / 255.0f;

						ColorSpace.RgbToHsv(r, g, b, out h, out s, out v);

						// Same steps as the masked variant, applied to every pixel.
						h += this.deltaH;

						if (s > 0)
						{
							s = MathX.Saturate(s + deltaS);
						}

						v = MathX.Saturate(v + this.deltaV);

						ColorSpace.HsvToRgb(h, s, v, out r, out g, out b);

						(*dstPtr).R = (byte)Math.Round(r * 255);
						(*dstPtr).G = (byte)Math.Round(g * 255);
						(*dstPtr).B = (byte)Math.Round(b * 255);
						(*dstPtr).A = (*srcPtr).A;

						++srcPtr;
						++dstPtr;
					}
				});
		}
	}
}
