/*
 * Base class for image filters that read one surface and write another of the same size. The wider
 * Apply overloads narrow their input first, by placing the source at a location, clipping to a
 * dirty rectangle through SurfaceHelper.GetValidSurfaces, or blanking pixels outside a selection
 * mask. They then reach a size-checked Apply that calls the matching ApplyCore. Subclasses must
 * implement the two-surface ApplyCore, and the mask-taking ApplyCore overloads do nothing unless
 * overridden. SourceAndDestinationCanBeSame decides whether the single-surface Apply works in
 * place or on a temporary copy. The class also declares native entry points imported with the C
 * calling convention, and a ProgressChanged event raised through ReportProgress.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;


namespace MyLib.Pix32
{
	public abstract class Filter
	{
        /// <summary>
        /// The platform loader resolves this library name for every DllImport below, and each
        /// import uses Cdecl, so the native exports must follow the C calling convention.
        /// </summary>
        private const string DLL_CALL = "oclCallStudy";
        public static bool Is_Use_Ocl = false;
        [DllImport(DLL_CALL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int oclInitialize();
        [DllImport(DLL_CALL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int oclCleanUp();
        [DllImport(DLL_CALL, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int oclCallHelloWorldKernel(string inputString, StringBuilder outString, int strLength);
        [DllImport(DLL_CALL, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int oclCallVectorAddKernel(int[] inputA, int[] inputB, [In, Out] int[] output,int width, int height, int pixelSize);
        [DllImport(DLL_CALL, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int oclCallConvolutionKernel (IntPtr inputImage, bool preserveAlpha, int width, int height, int pixelSize,int convolutionType);
        [DllImport(DLL_CALL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int oclResampleKernel(IntPtr inputImage, IntPtr outputImage, int iwidth, int iheight, int owidth, int oheight, int pixelSize, int resampleType);
        [DllImport(DLL_CALL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int oclCallNoiseKernel(IntPtr inputImage, int width, int height, int pixelSize, int fractor, uint random, int noiseType);
        [DllImport(DLL_CALL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int oclImageSolarizeKernel(IntPtr inputImage, IntPtr outputImage, int width, int height, int pixelSize);
        [DllImport(DLL_CALL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int oclImageGammaKernel(IntPtr inputImage, IntPtr outputImage, int width, int height, int pixelSize,float gamma,float comp);
        [DllImport(DLL_CALL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int oclImageGrayKernel(IntPtr inputImage, IntPtr outputImage, int width, int height, int pixelSize,float factor);
        [DllImport(DLL_CALL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int oclImageBrightnessContrastKernel(IntPtr inputImage, IntPtr outputImage, int width, int height, int pixelSize,float brightness,float contrast);


        /// <summary>
        /// It defaults to false, so Apply(Surface) copies the surface first unless a subclass sets
        /// SourceAndDestinationCanBeSame.
        /// </summary>
        private bool sourceAndDestinationCanBeSame;

		public event ProgressChangedEventHandler ProgressChanged;

		protected bool SourceAndDestinationCanBeSame
		{
			get { return sourceAndDestinationCanBeSame; }
			set { sourceAndDestinationCanBeSame = value; }
		}

		/// <summary>
		/// Every subclass must provide this operation, and the public Apply overloads call it only
		/// after checking that src and dst have equal width and height.
		/// </summary>
		protected abstract void ApplyCore(Surface src, Surface dst);

		/// <summary>
		/// This is an empty default, so a subclass that overrides it gets a second source surface,
		/// as LerpFilter does.
		/// </summary>
		protected virtual void ApplyCore(Surface src1, Surface src2, Surface dst)
		{
		}


        /// <summary>
        /// This is an empty default, so the masked Apply overloads leave dst unchanged for filters
        /// that don't override it.
        /// </summary>
        protected virtual void ApplyCore(Surface src, Surface dst, MemorySurface selectionMask, Rectangle selectionBounds)
		{
		}

		protected virtual void ApplyCore(Surface src, Surface dst, MemorySurface selectionMask, Rectangle selectionBounds, Point zero)
		{
		}

		/// <summary>
		/// It throws ArgumentException when the sizes differ, but positions are not compared, so
		/// sub-surfaces taken from different places are accepted.
		/// </summary>
		public void Apply(Surface src, Surface dst)
		{
			if (src.Width != dst.Width || src.Height != dst.Height) {
				throw new ArgumentException("Source and destination surfaces are not the same size.");
			}

			this.ApplyCore(src, dst);
		}

		public void Apply(Surface src, Surface dst, MemorySurface selectionMask, Rectangle selectionBounds)
		{
			if (src.Width != dst.Width || src.Height != dst.Height) {
				throw new ArgumentException("Source and detination surfaces are not the same size.");
			}

			this.ApplyCore(src, dst, selectionMask, selectionBounds);
		}

		public void Apply(Surface src, Surface dst, MemorySurface selectionMask, Rectangle selectionBounds, Point zero)
		{
			if (src.Width != dst.Width || src.Height != dst.Height) {
				throw new ArgumentException("Source and destination surfaces are not the same size.");
			}

			this.ApplyCore(src, dst, selectionMask, selectionBounds, zero);
		}

		/// <summary>
		/// When in-place work isn't allowed, the filter reads from a temporary MemorySurface copy
		/// and writes back into surf, so it never reads pixels it has already changed. The copy is
		/// disposed when the call ends.
		/// </summary>
		public void Apply(Surface surf)
		{
			if (this.sourceAndDestinationCanBeSame) {
				this.Apply(surf, surf);
			} else {
				using (MemorySurface source = new MemorySurface(surf.Width, surf.Height)) {
					source.CopyFrom(surf);
					this.Apply(source, surf);
				}
			}
		}

		/// <summary>
		/// This places src with its top-left corner at dstLocation and filters only the part that
		/// lands inside dst. For example, a 20x20 src at (10,5) on a 25x25 dst gives dstRect
		/// (10,5,15,20) and srcRect (0,0,15,20).
		/// </summary>
		public void Apply(Surface src, Surface dst, Point dstLocation)
		{
			Rectangle dstRect = new Rectangle(dstLocation.X, dstLocation.Y, src.Width, src.Height);
			dstRect.Intersect(dst.Bounds);
			if (dstRect.IsEmpty) {
				return;
			} else {
				Rectangle srcRect = dstRect;
				srcRect.Offset(-dstLocation.X, -dstLocation.Y);

				this.Apply(src.SubSurface(srcRect), dst.SubSurface(dstRect));
			}
		}

        /// <summary>
        /// The placement is the same as above, but it is clipped to selectionBounds rather than
        /// dst.Bounds, and dst.SubSurface receives that rectangle as is, so selectionBounds must
        /// lie within dst. Pixels rejected by the mask are written as all-zero pixels into the
        /// source sub-surface before filtering.
        /// </summary>
        public void Apply(Surface src, Surface dst, Point dstLocation, MemorySurface selectionMask, Rectangle selectionBounds, Point zero)
        {
            Rectangle dstRect = new Rectangle(dstLocation.X, dstLocation.Y, src.Width, src.Height);
            dstRect.Intersect(selectionBounds);
            if (dstRect.IsEmpty)
            {
                return;
            }
            else
            {
                Rectangle srcRect = dstRect;
                srcRect.Offset(-dstLocation.X, -dstLocation.Y);
                Surface source = src.SubSurface(srcRect);

                unsafe
                {
                    Pixel nothing = new Pixel(0, 0, 0, 0);
                    // The mask is addressed relative to zero, so a dstRect starting at (12,8) with
                    // zero (10,5) reads mask row 3+y, column 2+x.
                    int maskLeft = dstRect.Left - zero.X;
                    int maskTop = dstRect.Top - zero.Y;

                    // Erase anything that is outside the masked area
                    for (int y = 0; y < dstRect.Height; ++y)
                    {
                        for (int x = 0; x < dstRect.Width; ++x)
                        {
                            // The mask is indexed row first, and only a blue channel of exactly
                            // 255 keeps a pixel.
                            if (selectionMask[(y + maskTop)][(maskLeft + x)].B != 255)
                            {
                                source[x, y] = nothing;
                            }
                        }
                    }
                }

                this.Apply(source, dst.SubSurface(dstRect));
            }
        }

        /// <summary>
        /// This filters the part of src placed at srcOffset that falls inside both dstDirtyRect and
        /// dst, and it does nothing when they don't overlap.
        /// </summary>
        public void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
            Surface actualSrc;
            Surface actualDst;

            if (SurfaceHelper.GetValidSurfaces(src, srcOffset, dst, dstDirtyRect, out actualSrc, out actualDst))
            {
                this.Apply(actualSrc, actualDst);
            }
        }

        /// <summary>
        /// It clips the same way, then hands the mask, bounds and zero point unchanged to the
        /// masked Apply.
        /// </summary>
        public void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds, Point zero)
        {
            Surface actualSrc;
            Surface actualDst;

            if (SurfaceHelper.GetValidSurfaces(src, srcOffset, dst, dstDirtyRect, out actualSrc, out actualDst))
            {
                this.Apply(actualSrc, actualDst, selectionMask, selectionBounds, zero);
            }
        }

        /// <summary>
        /// It clips as above, then uses the masked ApplyCore form without a zero point.
        /// </summary>
        public void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
            Surface actualSrc;
            Surface actualDst;

            if (SurfaceHelper.GetValidSurfaces(src, srcOffset, dst, dstDirtyRect, out actualSrc, out actualDst))
            {
                this.Apply(actualSrc, actualDst, selectionMask, selectionBounds);
            }
        }

        /// <summary>
        /// ProgressChanged is raised only when a handler is attached, and the user state passed is
        /// always null.
        /// </summary>
        protected void ReportProgress(int percentage)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(percentage, null));
            }
        }
	}
}
