/*
 * Shifts the hue, saturation and lightness of a surface using three integer parameters scaled into
 * an HsvFilter. Both overloads build the filter the same way, and the masked one also hands over
 * the selection mask and bounds.
 */
using System.Drawing;

namespace MyLib.Pix32.Effects
{
	/// <summary>
	/// Provides a graphical environment for controlling various parameters related to hue and saturation on a Surface.
	/// </summary>
	internal class HueSaturationEffect
		: Effect
	{
		Int32Parameter hue = new Int32Parameter (Pix32.Properties.Resources.Hue, -180, 180, 0);
		Int32Parameter saturation = new Int32Parameter (Pix32.Properties.Resources.Saturation, -100, 100, 0);
		Int32Parameter lightness = new Int32Parameter (Pix32.Properties.Resources.Lightness, -100, 100, 0);

		public HueSaturationEffect()
		{
			Name = Pix32.Properties.Resources.HueSaturation;
			Category = Pix32.Properties.Resources.AdjustColor;
			Parameters.Add(hue);
			Parameters.Add(saturation);
			Parameters.Add(lightness);
			IsOEM = true;
		}

		public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
		{
			// Hue is divided by 360, so 180 becomes 0.5 and -90 becomes -0.25. Saturation and
			// lightness are divided by 100, so 50 becomes 0.5.
			HsvFilter f = new HsvFilter ((float)hue.Value / 360.0f,
								   (float)saturation.Value / 100.0f,
								   (float)lightness.Value / 100.0f);
			f.Apply (src, srcOffset, dst, dstDirtyRect);
		}

		public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
		{
			HsvFilter f = new HsvFilter ((float)hue.Value / 360.0f,
								   (float)saturation.Value / 100.0f,
								   (float)lightness.Value / 100.0f);
			f.Apply (src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
		}
	}
}
