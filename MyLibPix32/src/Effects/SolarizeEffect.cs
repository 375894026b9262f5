/*
 * Solarizes a surface. Whole-surface calls run the OpenCL kernel when CanUseGpu permits and a
 * ColorMappingFilter otherwise, and the unmasked call prints its elapsed time to the console. The
 * masked overload always uses the filter and is not timed.
 */
using System;
using System.Drawing;

namespace MyLib.Pix32.Effects
{
    /// <summary>
    /// Provides a method for adjusting the solarize level on a Surface.
    /// </summary>
    internal class SolarizeEffect
        : Effect
    {
        public SolarizeEffect()
        {
            Name = Pix32.Properties.Resources.Solarize;
            Category = Pix32.Properties.Resources.AdjustColor;
        }

        unsafe 
        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
			long t0 = System.DateTime.Now.Ticks;
			if(CanUseGpu(src, srcOffset, dst, dstDirtyRect))
				Filter.oclImageSolarizeKernel(
					(IntPtr)src.Scan0,
					(IntPtr)dst.Scan0,
					src.Width,
					src.Height,
					4);
			else
			{
				ColorMappingFilter f = new ColorMappingFilter();
				f.Solarize();
				f.Apply(src, srcOffset, dst, dstDirtyRect);
			}
			// DateTime ticks are 100 ns each, so dividing by 10000 gives whole milliseconds. For
			// example, 25,000,000 ticks print as 2500ms.
			long dt = System.DateTime.Now.Ticks - t0;
			System.Console.WriteLine("Time is " + dt / (long)10000 + "ms");
		}

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
            ColorMappingFilter f = new ColorMappingFilter();
            f.Solarize();
            f.Apply(src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
        }
    }
}
