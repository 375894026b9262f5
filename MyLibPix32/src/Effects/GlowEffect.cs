/*
 * Defines a parameterless effect that builds a new ConvolutionFilter on each Apply call, sets it
 * up with Glow and applies it from src to dst; the second overload hands the selection mask and
 * bounds to the filter unchanged.
 */
using System.Drawing;
using MyLib.Pix32.Properties;

namespace MyLib.Pix32.Effects
{
    class GlowEffect : Effect
    {
        public GlowEffect()
        {
            Name = Resources.Glow;
        }

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
            ConvolutionFilter filter = new ConvolutionFilter();

            filter.Glow();

            filter.Apply(src, srcOffset, dst, dstDirtyRect);
        }

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
            ConvolutionFilter filter = new ConvolutionFilter();

            filter.Glow();

            filter.Apply(src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
        }
    }
}
