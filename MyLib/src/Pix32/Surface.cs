/*
 * Surface is a view onto rows of 32-bit Pixel values reached through Scan0, with Stride counted in
 * pixels rather than bytes. SubSurface makes further views that share the same memory, so fills
 * and copies usually narrow to a sub-view and then process its rows in parallel, one task per row.
 * Other members wrap the memory as a GDI+ Bitmap, resample through GDI+ or an OpenCL kernel, flip,
 * halve, and test content. BitmapSurface obtains its memory by locking a GDI+ Bitmap's bits, and
 * it is usable only until UnlockBits or IDisposable.Dispose releases them.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using System.Runtime.InteropServices;

namespace MyLib.Pix32
{
	/// <summary>
	/// This is the object for shaping the pixels.
	/// </summary>
	public class Surface
	{
		/// <summary>
		/// Public mutable fields. Changing them changes which pixels the view covers, not the
		/// pixels themselves.
		/// </summary>
		public int Width;
		public int Height;
		/// <summary>
		/// Counted in pixels: row r starts at Scan0 + r*Stride. A sub-view keeps its parent's
		/// stride, so Stride can exceed Width.
		/// </summary>
		public int Stride;

		public unsafe Pixel* Scan0;

		/// <summary>
		/// Returns a pointer to the first pixel of the row. Neither indexer checks bounds.
		/// </summary>
		public unsafe Pixel* this[int row]
		{
			get { return Scan0 + row * Stride; }
		}

		public unsafe Pixel this[int x, int y]
		{
			get { return Scan0[y * Stride + x]; }
			set { Scan0[y * Stride + x] = value; }
		}

		public Rectangle Bounds
		{
			get { return new Rectangle(0, 0, Width, Height); }
		}

		public Size Size
		{
			get { return new Size(Width, Height); }
		}


		/// <summary>
		/// Lets subclasses assign the fields themselves.
		/// </summary>
		protected Surface() { }

		/// <summary>
		/// A plain surface only points at memory owned elsewhere, so there is nothing to free;
		/// MemorySurface frees its own pixels.
		/// </summary>
		public virtual void Dispose() { }

		public unsafe Surface(int w,
							  int h,
							  int stride,
							  Pixel* scan0)
		{
			this.Width = w;
			this.Height = h;
			this.Stride = stride;
			this.Scan0 = scan0;
		}

        public unsafe Surface(int w,
                              int h,
                              int stride,
                              IntPtr scan0)
        {
            this.Width = w;
            this.Height = h;
            this.Stride = stride;
            this.Scan0 = (Pixel*)scan0;
        }

		/// <summary>
		/// Returns a view that shares memory and stride. With Stride 100, a rect at (10,5) starts
		/// 5*100+10 = 510 pixels past Scan0. The rect is not clipped to this surface.
		/// </summary>
		public unsafe Surface SubSurface(Rectangle rect)
		{
			return new Surface(rect.Width, rect.Height,
				Stride, Scan0 + (rect.Top * this.Stride + rect.Left));
		}

		public unsafe void Fill(Pixel pixel)
		{
			System.Threading.Tasks.Parallel.For(
				0,
				this.Height,
				row =>
				{
					var dst = this[row];
					for (int x = 0; x < this.Width; ++x)
					{
						*dst++ = pixel;
					}
				});
		}

		public void Fill(Pixel pixel, Rectangle rect)
		{
			this.SubSurface(rect).Fill(pixel);
		}

		#region PatternFill
		/// <summary>
		/// Tiles by absolute surface coordinates modulo the pattern size, so the tiles line up with
		/// the surface origin wherever rect sits. For an 8x8 pattern, pixel (19,10) takes pattern
		/// pixel (3,2). rect is not clipped.
		/// </summary>
		public unsafe void PatternFill(Surface pattern, Rectangle rect)
		{
			System.Threading.Tasks.Parallel.For(
				rect.Y, rect.Bottom,
				row =>
				{
					var p = pattern[row % pattern.Height];
					var dst = this[row];
					for (int x = rect.X, r = rect.Right; x < r; ++x)
					{
						dst[x] = p[x % pattern.Width];
					}
				});
		}
		#endregion

		#region Fill by GraphicsPath
		/// <summary>
		/// Fills each pixel inside the truncated path bounds whose integer coordinate
		/// Region.IsVisible reports as inside the path. This runs on a single thread, column by
		/// column.
		/// </summary>
		public void Fill(Pixel pixel, GraphicsPath path)
		{
			int xs = Rectangle.Truncate(path.GetBounds()).X;
			int ys = Rectangle.Truncate(path.GetBounds()).Y;
			int rows = Rectangle.Truncate(path.GetBounds()).Height;
			int cols = Rectangle.Truncate(path.GetBounds()).Width;
			var SelSurface = this.SubSurface(Rectangle.Truncate(path.GetBounds()));
			var SelRegion = new Region(path);

			for (int x = 0; x < cols; ++x)
				for (int y = 0; y < rows; ++y)
					if (SelRegion.IsVisible(xs + x, y + ys))
						SelSurface[x, y] = pixel;
		}
		#endregion

		/// <summary>
		/// Fill bitmap within mask's selectionbound.
		/// </summary>
		/// <param name="pixel">Color have to be filled.</param>
		/// <param name="selectionMask">Selected area.</param>
		/// <param name="selectionBounds">Selected area's reactangle.</param>
		/// <param name="zero">Mask don't always the same with the canvas, need to locate the mask in bitmap.</param>
		public unsafe void Fill(Pixel pixel, MemorySurface selectionMask, Rectangle selectionBounds, Point zero)
		{
			// The target rectangle is selectionBounds shifted by zero, while the mask is read at
			// the unshifted coordinates. With zero (5,3), mask pixel (10,10) controls surface
			// pixel (15,13).
			var SelSurface = this.SubSurface(new Rectangle(selectionBounds.X + zero.X, selectionBounds.Y + zero.Y, selectionBounds.Width, selectionBounds.Height));
			int xs = selectionBounds.X;
			int ys = selectionBounds.Y;

			System.Threading.Tasks.Parallel.For(
				0, SelSurface.Height,
				row =>
				{
					var pdst = SelSurface[row];
					var psel = selectionMask[row + ys];

					for (int i = 0; i < SelSurface.Width; i++)
					{
						// A pixel counts as selected only when the mask's blue channel is exactly
						// 255. Every other value leaves the destination pixel unchanged.
						if (psel[xs + i].B == 255)
						{
							*pdst = pixel;
						}
						pdst++;
					}
				});
		}

        /// <summary>
        /// Fill bitmap within mask's selectionbound with a linear gradient.
        /// </summary>
        /// <param name="startPixel">Color at the start point.</param>
        /// <param name="endPixel">Color at the end point.</param>
        /// <param name="selectionMask">Selected area.</param>
        /// <param name="selectionBounds">Selected area's reactangle.</param>
        /// <param name="startPoint">Start point of the gradient.</param>
        /// <param name="endPoint">End point of the gradient.</param>
        /// <param name="zero">Mask don't always the same with the canvas, need to locate the mask in bitmap.</param>
        public unsafe void Gradient(Pixel startPixel, Pixel endPixel, MemorySurface selectionMask, Rectangle selectionBounds, PointF startPoint, PointF endPoint, Point zero)
        {
            // Uses the same target rectangle and mask mapping as the masked Fill.
            var SelSurface = this.SubSurface(new Rectangle(selectionBounds.X + zero.X, selectionBounds.Y + zero.Y, selectionBounds.Width, selectionBounds.Height));
            int xs = selectionBounds.X;
            int ys = selectionBounds.Y;

            // Calculate the line
            double A = 0, C1 = 0, C2 = 0, ABdistance = 0, lineDistance = 0;
            // Three cases follow. If A is 0, distance is measured along x. If A is positive
            // infinity, it is measured along y. Any other value uses the distance to lines through
            // the start and end points.
            A = MathX.Slope(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
            // The gradient length. For example, (0,0) to (30,40) gives 50.
            lineDistance = Math.Sqrt((startPoint.X - endPoint.X) * (startPoint.X - endPoint.X) + (startPoint.Y - endPoint.Y) * (startPoint.Y - endPoint.Y));
            double rdistance = endPixel.R - startPixel.R;
            double gdistance = endPixel.G - startPixel.G;
            double bdistance = endPixel.B - startPixel.B;

            // A pixel whose distances to both the start and end are within the length lies between
            // them and gets an interpolated colour. Outside that band, a pixel takes the colour of
            // the nearer end.
            if (A == 0)
            {
                System.Threading.Tasks.Parallel.For(0, SelSurface.Height, row =>
               {
                   var pdst = SelSurface[row];
                   for (int i = 0; i < SelSurface.Width; i++)
                   {
                       if (selectionMask[row + ys][xs + i].B == 255)
                       {
                            double left = Math.Abs(xs + i - startPoint.X);
                            double right = Math.Abs(xs + i - endPoint.X);
                            if (left <= lineDistance && right <= lineDistance)
                            {
                                // For example, start R=0, end R=200, length 100 and left 25 give R
                                // = 0 + 200*0.25 = 50.
                                pdst[i] = new Pixel((byte)(startPixel.R + rdistance * (left / lineDistance)), (byte)(startPixel.G + gdistance * left / lineDistance), (byte)(startPixel.B + bdistance * left / lineDistance));
                            }
                            else if (left > right)
                            {
                                pdst[i] = endPixel;
                            }
                            else if (left < right)
                            {
                                pdst[i] = startPixel;
                            }
                       }
                   }
               });
             }
            else if (A == double.PositiveInfinity)
            {
                System.Threading.Tasks.Parallel.For(0, SelSurface.Height, row =>
                {
                    var pdst = SelSurface[row];
                    for (int i = 0; i < SelSurface.Width; i++)
                    {
                        if (selectionMask[row + ys][xs + i].B == 255)
                        {
                            double left = Math.Abs(ys + row - startPoint.Y);
                            double right = Math.Abs(ys + row - endPoint.Y);
                            if (left <= lineDistance && right <= lineDistance)
                            {
                                pdst[i] = new Pixel((byte)(startPixel.R + rdistance * (left / lineDistance)), (byte)(startPixel.G + gdistance * left / lineDistance), (byte)(startPixel.B + bdistance * left / lineDistance));
                            }
                            else if (left > right)
                            {
                                pdst[i] = endPixel;
                            }
                            else if (left < right)
                            {
                                pdst[i] = startPixel;
                            }
                        }
                    }
                });
             }
            else if (A != 0 && A != double.PositiveInfinity)
            {
                // After this step, C1 and C2 are the intercepts of lines of slope A through the
                // start and end points, and left and right are point-to-line distances |A*x - y +
                // C|/sqrt(A*A+1). With A=1 on entry and points (0,0) and (10,10), A becomes -1, C1
                // = 0 and C2 = 20. Pixel (5,5) is then 7.07 from each line, halfway along the
                // 14.14 length.
                A = -1 / A;
                ABdistance = Math.Sqrt(A * A + 1);
                C1 = startPoint.Y - A * startPoint.X;
                C2 = endPoint.Y - A * endPoint.X;
                System.Threading.Tasks.Parallel.For(0, SelSurface.Height, row =>
                {
                    var pdst = SelSurface[row];
                    for (int i = 0; i < SelSurface.Width; i++)
                    {
                        if (selectionMask[row + ys][xs + i].B == 255)
                        {
                            double left = Math.Abs(A * (xs + i) - (ys + row) + C1) / ABdistance;
                            double right = Math.Abs(A * (xs + i) - (ys + row) + C2) / ABdistance;
                            if (left <= lineDistance && right <= lineDistance)
                            {
                                pdst[i] = new Pixel((byte)(startPixel.R + rdistance * (left / lineDistance)), (byte)(startPixel.G + gdistance * left / lineDistance), (byte)(startPixel.B + bdistance * left / lineDistance));
                            }
                            else if (left > right)
                            {
                                pdst[i] = endPixel;
                            }
                            else if (left < right)
                            {
                                pdst[i] = startPixel;
                            }
                        }
                    }
                });
            }
        }

		public unsafe void CopyFrom(Surface src)
		{
			// SurfaceHelper.CheckSameSize runs before any pixel is touched, and the rows are then
			// copied in parallel.
			SurfaceHelper.CheckSameSize(this, src);

			System.Threading.Tasks.Parallel.For(
				0,
				this.Height,
				row =>
				{
					var s = src[row];
					var d = this[row];
					for (int x = 0; x < this.Width; ++x)
					{
						*d++ = *s++;
					}
				});
		}

		/// <summary>
		/// Copy the source layer with apply the mask.
		/// Copy the argb, both A,R,G and B channel will be transferred.
		/// </summary>
		/// <param name="src">The source layer.</param>
		/// <param name="mask">The mask, typically from the magic wand selection.</param>
		public unsafe void CopyFrom(Surface src, Pixel mask)
		{
			// A bitwise select on each raw 32-bit pixel: bits set in mask.Argb are taken from the
			// source, and clear bits keep the destination.
			SurfaceHelper.CheckSameSize(this, src);

			int imask = mask.Argb;
			System.Threading.Tasks.Parallel.For(0, this.Height,
			row =>
			{
				var s = src[row];
				var d = this[row];

				for (int x = 0; x < this.Width; ++x)
				{
					*(int*)d = (*(int*)s & imask) | (*(int*)d & ~imask);
					d++; s++;
				}
			});
		}

		public void CopyFrom(Surface s, Point location)
		{
			// Clips the placed source to this surface. For a 100x100 target and a 50x50 source at
			// (-10,90), the visible rect is (0,90,40,10), and the matching source rect computed
			// next is (10,0,40,10).
			var visibleRect = new Rectangle(location.X, location.Y, s.Width, s.Height);
			visibleRect.Intersect(this.Bounds);
			if (visibleRect.Width <= 0 || visibleRect.Height <= 0) return;

			var visibleRect2 = new Rectangle(
				Math.Max(-location.X, 0), Math.Max(-location.Y, 0),
				visibleRect.Width, visibleRect.Height);

			this.SubSurface(visibleRect)
				.CopyFrom(s.SubSurface(visibleRect2));
		}

		public void CopyFrom(Surface s, Rectangle srcRect, Point dstLocation)
		{
			Rectangle rect;
			// A null source copies nothing.
			if (s != null)
			{
				rect = Rectangle.Intersect(srcRect, s.Bounds);
			}
			else
			{
				return;
			}
			if (rect.Width <= 0 || rect.Height <= 0) return;

			// Moves the destination by however much srcRect was trimmed on its left or top. For
			// example, srcRect (-5,0,…) clipped to start at x 0 moves the destination right by 5.
			dstLocation.X += rect.X - srcRect.X;
			dstLocation.Y += rect.Y - srcRect.Y;

			this.CopyFrom(s.SubSurface(rect), dstLocation);
		}

		/// <summary>
		/// Reduces the specified surface to a half of its.
		/// </summary>
		/// <param name="s">The surface to be reduced.</param>
		public unsafe void BoxDownTo(Surface s)
		{
			// Debug.Assert checks only in debug builds. The target must be exactly half the size,
			// with odd remainders dropped.
			System.Diagnostics.Debug.Assert(s.Width == this.Width / 2);
			System.Diagnostics.Debug.Assert(s.Height == this.Height / 2);

			Pixel* src = this.Scan0;
			Pixel* dst = s.Scan0;

			for (int y = 0; y < s.Height; y++)
			{
				for (int x = 0; x < s.Width; x++)
				{
					Pixel p1 = src[2 * x];
					Pixel p2 = src[2 * x + 1];
					Pixel p3 = src[2 * x + this.Stride];
					Pixel p4 = src[2 * x + this.Stride + 1];

					// Each output channel is the truncated mean of a 2x2 block, and colour is not
					// weighted by alpha. Alphas 255,255,0,0 give 127.
					dst[x].Set((p1.A + p2.A + p3.A + p4.A) / 4,
						(p1.R + p2.R + p3.R + p4.R) / 4,
						(p1.G + p2.G + p3.G + p4.G) / 4,
						(p1.B + p2.B + p3.B + p4.B) / 4);
				}

				// The source moves down two rows for every destination row.
				src += 2 * this.Stride;
				dst += s.Stride;
			}
		}

		public unsafe Bitmap CreateWrapperBitmap()
		{
			// The Bitmap shares this memory without copying it; the byte stride is Stride*4. The
			// Bitmap must be disposed before the memory it wraps is released.
			return new Bitmap(Width, Height, Stride * 4,
				PixelFormat.Format32bppArgb, (IntPtr)Scan0);
		}

		public unsafe Bitmap CreateWrapperBitmapInPArgbFormat()
		{
			// Reads the same bytes as premultiplied ARGB. The pixel data itself is not converted.
			return new Bitmap(Width, Height, Stride * 4,
				PixelFormat.Format32bppPArgb, (IntPtr)Scan0);
		}

		public Bitmap ToBitmap()
		{
			using (var wrapper = CreateWrapperBitmap())
			{
				// new Bitmap(Image) makes an independent copy, so the wrapper can be disposed
				// right after.
				return new Bitmap(wrapper);
			}
		}

		/// <summary>
		/// Stops at the first alpha other than 255. A surface with no pixels returns true.
		/// </summary>
		public unsafe bool IsOpaque()
		{
			for (int row = 0; row < Height; row++)
			{
				var p = this[row];
				for (int x = 0; x < Width; ++x)
				{
					if ((*p).A != 255) return false;
					p++;
				}
			}
			return true;
		}

		public unsafe bool IsAllZero()
		{
			for (int row = 0; row < Height; row++)
			{
				var p = this[row];
				for (int x = 0; x < Width; ++x)
				{
					// Compares the whole 32-bit pixel, so every channel must be 0. A surface with
					// no pixels returns true.
					if (*(int*)p != 0) return false;
					p++;
				}
			}
			return true;
		}

		public unsafe void FlipX()
		{
			// Only mirrored pairs are swapped. With Width 5, count is 2, so columns 0↔4 and 1↔3
			// swap and the middle column stays put.
			int count = Width / 2;

			System.Threading.Tasks.Parallel.For(0, Height, y => {
				Pixel* p = this[y];
				for (int i = 0; i < count; i++) {
					Pixel t = p[i];
					p[i] = p[Width - 1 - i];
					p[Width - 1 - i] = t;
				}
			});
		}

		public unsafe void FlipY()
		{
			int height = Height / 2;

			// Runs over half the rows. Each task swaps two rows that no other task touches, and
			// the middle row of an odd height stays put.
			System.Threading.Tasks.Parallel.For(0, height, y => {
				Pixel* p1 = this[y];
				Pixel* p2 = this[Height - 1 - y];
				for (int x = 0; x < Width; x++) {
					Pixel p = p1[x];
					p1[x] = p2[x];
					p2[x] = p;
				}
			});
		}

        public unsafe static void Resample(Surface src, Surface dst)
        {
            // When Filter.Is_Use_Ocl is set, the raw pointers and both sizes go to
            // Filter.oclResampleKernel. Otherwise, bicubic GDI+ resampling is used.
            if (Filter.Is_Use_Ocl)
            {
                Filter.oclResampleKernel((IntPtr)src.Scan0, (IntPtr)dst.Scan0, src.Width, src.Height, dst.Width, dst.Height, 4, 2);   
            }
            else
            {
                Resample(src, dst, ResamplingFilter.Bicubic);
            }
        }

		public static void Resample(
			Surface src, Surface dst, ResamplingFilter filter)
		{
			InterpolationMode mode;
			// Point maps to nearest neighbour and Linear to high-quality bilinear. Any other
			// filter falls to high-quality bicubic.
			switch (filter)
			{
				case ResamplingFilter.Point:
					mode = InterpolationMode.NearestNeighbor;
					break;

				case ResamplingFilter.Linear:
					mode = InterpolationMode.HighQualityBilinear;
					break;

				default:
					mode = InterpolationMode.HighQualityBicubic;
					break;
			}

			long start, end;
			using (var srcWrapper = src.CreateWrapperBitmap()) {
				using (var dstWrapper = dst.CreateWrapperBitmap())
				{
					using (var graphics = Graphics.FromImage(dstWrapper))
					{
						// SourceCopy replaces destination pixels, alpha included, instead of
						// blending over them.
						graphics.CompositingMode = CompositingMode.SourceCopy;
						graphics.InterpolationMode = mode;
						start = 0;
						end = 0;
						// The elapsed performance-counter ticks around DrawImage are written to
						// the console.
						QueryPerformanceCounter(out start);
                        // The drawn rectangle reaches one pixel past each edge of dst, so the
                        // outer ring of the scaled image falls outside the surface.
                        graphics.DrawImage(srcWrapper, -1, -1, dst.Width + 2, dst.Height + 2);
						QueryPerformanceCounter(out end);
						Console.WriteLine("Bicubic Resample is " + (end - start));
					}
				}
			}
		}
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);
	}




	/// <summary>
	/// Exposes a GDI+ Bitmap's locked bits as a Surface. Scan0 stays valid only until UnlockBits
	/// runs, either directly or through a using block.
	/// </summary>
	public class BitmapSurface : Surface, IDisposable
	{
		Bitmap bitmap;
		BitmapData bitmapData;

		public Bitmap Bitmap { get { return this.bitmap; } }
		public BitmapData BitmapData { get { return this.bitmapData; } }

		public unsafe BitmapSurface(Bitmap bm, BitmapData bd)
		{
			this.bitmap = bm;
			this.bitmapData = bd;

			this.Width = bd.Width;
			this.Height = bd.Height;
			// Converts the byte stride to pixels. A 400-pixel-wide lock has a stride of 1600
			// bytes, which gives 400.
			this.Stride = bd.Stride / 4;
			this.Scan0 = (Pixel*)bd.Scan0;
		}

		public static BitmapSurface LockBits(Bitmap bm, Rectangle rect, ImageLockMode flags)
		{
			// Locking in Format32bppArgb makes GDI+ present 32-bit ARGB pixels whatever the
			// bitmap's stored format.
			var bd = bm.LockBits(rect, flags, PixelFormat.Format32bppArgb);
			return new BitmapSurface(bm, bd);
		}

		public static BitmapSurface LockBits(Bitmap bm, ImageLockMode flags)
		{
			var bd = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), flags, PixelFormat.Format32bppArgb);
			return new BitmapSurface(bm, bd);
		}

		public void UnlockBits()
		{
			bitmap.UnlockBits(bitmapData);
		}

		void IDisposable.Dispose()
		{
			this.UnlockBits();
		}
	}
}
