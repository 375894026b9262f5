/*
 * Converts a surface to grayscale by removing its saturation. The whole-surface call uses the
 * OpenCL gray kernel when CanUseGpu permits and otherwise a SaturationFilter with factor 0. The
 * masked call always uses the filter.
 */
using System;
using System.Drawing;

namespace MyLib.Pix32.Effects
{
    /// <summary>
    /// Provides a method for adjusting the grayscale level on a Surface.
    /// </summary>
    internal class GrayscaleEffect
        : Effect
    {
        /// <summary>
        /// No parameters are added, so the inherited RunParameterDialog opens no window and only
        /// fires the preview handler before returning true.
        /// </summary>
        public GrayscaleEffect()
        {
            Name = Pix32.Properties.Resources.Grayscale;
            Category = Pix32.Properties.Resources.AdjustColor;
            IsOEM = true;
        }

        unsafe 
        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
			if(CanUseGpu(src, srcOffset, dst, dstDirtyRect))
				Filter.oclImageGrayKernel(
					(IntPtr)src.Scan0,
					(IntPtr)dst.Scan0,
					src.Width,
					src.Height,
					4,
					0.0f);
			else
			{
				SaturationFilter f = new SaturationFilter(0.0f);
				f.Apply(src, srcOffset, dst, dstDirtyRect);
			}
		}

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
            SaturationFilter f = new SaturationFilter(0.0f);
            f.Apply(src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
        }
    }
}
