/*
 * Sharpens a surface through a new ConvolutionFilter configured by SharpenMore on each call, filed
 * under the same Sharpen category as SharpenEffect. Unlike that effect it leaves IsOEM at false.
 * The masked overload passes the selection on unchanged.
 */
using System.Drawing;

namespace MyLib.Pix32.Effects
{
    internal class SharpenMoreEffect
        : Effect
    {
		public SharpenMoreEffect ()
		{
			Name = Pix32.Properties.Resources.SharpenMore;
			Category = Pix32.Properties.Resources.Sharpen;
		}

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
			ConvolutionFilter Cf = new ConvolutionFilter ();
			Cf.SharpenMore ();
			Cf.Apply (src, srcOffset, dst, dstDirtyRect);
		}

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
			ConvolutionFilter Cf = new ConvolutionFilter ();
			Cf.SharpenMore ();
			Cf.Apply (src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
		}
    }
}
