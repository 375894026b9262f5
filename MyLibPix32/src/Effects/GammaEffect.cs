using System;
using System.Drawing;

namespace MyLib.Pix32.Effects
{
	/// <summary>
	/// Provides a graphical environment for controlling various parameters related to gamma on a Surface.
	/// </summary>
	internal class GammaEffect
		: Effect
	{
		/// <summary>
		/// Stored as tenths: 10..40 means 1.0..4.0. Apply divides by 22, so the default 22 gives an
		/// exponent ratio of 1.0, and 44 would not be reachable.
		/// </summary>
		Int32Parameter gamma = new Int32Parameter (Pix32.Properties.Resources.Gamma, 10, 40, 22, 1);

		/// <summary>
		/// Initializes a new instance of the GammaEffect class.
		/// </summary>

		public GammaEffect()
		{
			Name = Pix32.Properties.Resources.Gamma;
			Category = Pix32.Properties.Resources.AdjustColor;
			Parameters.Add(gamma);
		}

		unsafe 
		public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
		{
			// The GPU gamma kernel takes a second float that is always passed as 0.
			if(CanUseGpu(src, srcOffset, dst, dstDirtyRect))
				Filter.oclImageGammaKernel(
					(IntPtr)src.Scan0,
					(IntPtr)dst.Scan0,
					src.Width,
					src.Height,
					4,
					(float)gamma.Value / 22.0f,
					0.0f);
			else
			{
				ColorMappingFilter f = new ColorMappingFilter();
				f.Gamma((float)gamma.Value / 22.0f);
				f.Apply(src, srcOffset, dst, dstDirtyRect);
			}
		}

		public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
		{
			ColorMappingFilter f = new ColorMappingFilter();
			f.Gamma((float)gamma.Value / 22.0f);
			f.Apply(src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
		}
	}
}
