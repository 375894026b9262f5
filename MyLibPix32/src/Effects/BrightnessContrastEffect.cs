/*
 * Adjusts the brightness and contrast of a surface from two integer parameters. The whole-surface
 * call runs an OpenCL kernel when CanUseGpu allows it and otherwise falls back to a
 * ColorMappingFilter. The masked call always uses the filter. Both paths receive the same two
 * scaled values.
 */
using System;
using System.Drawing;

namespace MyLib.Pix32.Effects
{
	/// <summary>
	/// Provides a graphical environment for controlling various parameters related to brightness and contrast a Surface/
	/// </summary>
	internal class BrightnessContrastEffect
		: Effect
	{
		Int32Parameter brightness = new Int32Parameter (Pix32.Properties.Resources.Brightness, -100, 100, 0);
		Int32Parameter contrast = new Int32Parameter (Pix32.Properties.Resources.Contrast, -100, 100, 0);

		/// <summary>
		/// Initializes a new instance of the BrightnessContrastEffect class.
		/// </summary>

		public BrightnessContrastEffect()
		{
			Name = Pix32.Properties.Resources.BrightnessContrast;
			Category = Pix32.Properties.Resources.AdjustColor;
			Parameters.Add(brightness);
			Parameters.Add(contrast);
			IsOEM = true;
		}

		unsafe 
		public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
		{
			// Brightness becomes value/100 and contrast becomes (value+100)/100, the same in every
			// branch. A contrast of 0 gives a factor of 1.0, -100 gives 0.0 and 100 gives 2.0,
			// while a brightness of 50 gives 0.5.
			if(CanUseGpu(src, srcOffset, dst, dstDirtyRect))
				Filter.oclImageBrightnessContrastKernel(
					(IntPtr)src.Scan0,
					(IntPtr)dst.Scan0,
					src.Width,
					src.Height,
					4,
					(float)brightness.Value / 100.0f,
					(float)(contrast.Value + 100) / 100.0f);
			else
			{
				ColorMappingFilter f = new ColorMappingFilter();
				f.BrightnessContrast((float)brightness.Value / 100.0f,
						 (float)(contrast.Value + 100) / 100.0f);
				f.Apply(src, srcOffset, dst, dstDirtyRect);
			}
		}

		public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
		{
			ColorMappingFilter f = new ColorMappingFilter();
			f.BrightnessContrast((float)brightness.Value / 100.0f,
					 (float)(contrast.Value + 100) / 100.0f);
			f.Apply(src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
		}
	}
}
