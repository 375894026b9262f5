/*
 * Applies a Gaussian blur whose radius comes from one integer parameter, divided by 10 before it
 * reaches GaussianBlurFilter. The masked overload passes the selection mask and bounds on to the
 * same kind of filter.
 */
using System.Drawing;

namespace MyLib.Pix32.Effects
{
    internal class GaussianBlurEffect
        : Effect
    {
		Int32Parameter radius = new Int32Parameter (Pix32.Properties.Resources.Radius, 5, 100, 10, 1);

		public GaussianBlurEffect ()
		{
			Name = Pix32.Properties.Resources.GaussianBlur;
			Category = Pix32.Properties.Resources.Blur;
			Parameters.Add (radius);
		}

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
			// A parameter value of 10 yields a radius of 1.0, and 100 yields 10.0.
			GaussianBlurFilter f = new GaussianBlurFilter((float)radius.Value / 10.0f);
			f.Apply (src, srcOffset, dst, dstDirtyRect);
		}

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
			GaussianBlurFilter f = new GaussianBlurFilter((float)radius.Value / 10.0f);
			f.Apply(src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
        }
    }
}
