using System;
using System.Drawing;
using System.Threading.Tasks;

namespace MyLib.Pix32
{
	/// <summary>
	/// Gaussian blur with standard deviation Radius, run as a horizontal then a vertical pass over
	/// 3·Radius pixels each side. Edge pixels are repeated, and alpha is blurred like the colours,
	/// as ConvolutionFilter does.
	/// </summary>
	public class GaussianBlurFilter
		: Filter
	{
		float radius = 1;

		public GaussianBlurFilter()
		{
		}

		public GaussianBlurFilter(float radius)
		{
			this.radius = radius;
		}

		public float Radius
		{
			get { return this.radius; }
			set { this.radius = value; }
		}

		/// <summary>
		/// Normalised weights for offsets -n..n.
		/// </summary>
		float[] CreateKernel()
		{
			int n = (int)Math.Ceiling(this.radius * 3);
			float[] k = new float[2 * n + 1];
			float sum = 0;
			for (int i = -n; i <= n; ++i)
			{
				k[i + n] = (float)Math.Exp(-(double)i * i / (2.0 * this.radius * this.radius));
				sum += k[i + n];
			}
			for (int i = 0; i < k.Length; ++i)
			{
				k[i] /= sum;
			}
			return k;
		}

		protected override unsafe void ApplyCore(Surface src, Surface dst)
		{
			if (this.radius <= 0)
			{
				dst.CopyFrom(src);
				return;
			}

			float[] k = CreateKernel();
			int n = k.Length / 2;
			int w = src.Width;
			int h = src.Height;
			// Horizontal pass into B, G, R, A floats, so the second pass rounds only once; src is
			// read completely before dst is written, so they may be the same surface.
			float[] tmp = new float[w * h * 4];

			Parallel.For(0, h, y =>
			{
				Pixel* row = src[y];
				for (int x = 0; x < w; ++x)
				{
					float b = 0, g = 0, r = 0, a = 0;
					for (int i = -n; i <= n; ++i)
					{
						Pixel p = row[MathX.Clamp(x + i, 0, w - 1)];
						float f = k[i + n];
						b += p.B * f;
						g += p.G * f;
						r += p.R * f;
						a += p.A * f;
					}
					int o = (y * w + x) * 4;
					tmp[o] = b;
					tmp[o + 1] = g;
					tmp[o + 2] = r;
					tmp[o + 3] = a;
				}
			});

			Parallel.For(0, h, y =>
			{
				Pixel* row = dst[y];
				for (int x = 0; x < w; ++x)
				{
					float b = 0, g = 0, r = 0, a = 0;
					for (int i = -n; i <= n; ++i)
					{
						int o = (MathX.Clamp(y + i, 0, h - 1) * w + x) * 4;
						float f = k[i + n];
						b += tmp[o] * f;
						g += tmp[o + 1] * f;
						r += tmp[o + 2] * f;
						a += tmp[o + 3] * f;
					}
					row[x].Set(
						MathX.ClampToByte((int)(a + 0.5f)),
						MathX.ClampToByte((int)(r + 0.5f)),
						MathX.ClampToByte((int)(g + 0.5f)),
						MathX.ClampToByte((int)(b + 0.5f)));
				}
			});
		}

		/// <summary>
		/// As ConvolutionFilter: dst (row, col) maps to mask (row + selection top, col + selection
		/// left), and only pixels whose mask blue is 255 are written.
		/// </summary>
		protected override unsafe void ApplyCore(Surface src, Surface dst, MemorySurface selectionMask, Rectangle selectionBounds)
		{
			using (MemorySurface blurred = new MemorySurface(src.Width, src.Height))
			{
				ApplyCore(src, blurred);

				int selectionLeft = selectionBounds.X;
				int selectionTop = selectionBounds.Y;
				Parallel.For(0, dst.Height, row =>
				{
					Pixel* pdst = dst[row];
					Pixel* pblur = blurred[row];
					Pixel* pmask = selectionMask[row + selectionTop] + selectionLeft;
					for (int col = 0; col < dst.Width; ++col)
					{
						if (pmask[col].B == 255)
						{
							pdst[col] = pblur[col];
						}
					}
				});
			}
		}
	}
}
