/*
 * Sharpens a surface with a ConvolutionFilter set up by its Sharpen method, creating a fresh
 * filter on every call. The masked overload forwards the selection mask and bounds. With no
 * parameters, RunParameterDialog shows no window.
 */
using System.Drawing;

namespace MyLib.Pix32.Effects
{
    internal class SharpenEffect
        : Effect
    {
		public SharpenEffect ()
		{
			Name = Pix32.Properties.Resources.Sharpen;
			Category = Pix32.Properties.Resources.Sharpen;
			IsOEM = true;
		}

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
			ConvolutionFilter Cf = new ConvolutionFilter ();
			Cf.Sharpen ();
			Cf.Apply (src, srcOffset, dst, dstDirtyRect);
		}

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
			ConvolutionFilter Cf = new ConvolutionFilter ();
			Cf.Sharpen ();
			Cf.Apply (src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
		}
    }
}
