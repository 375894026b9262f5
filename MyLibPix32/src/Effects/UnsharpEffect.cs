/*
 * Applies an unsharp mask using two integer parameters, radius and amount, scaled into an
 * UnsharpFilter that each overload creates anew. The masked overload also passes the selection
 * mask and bounds.
 */
using System.Drawing;

namespace MyLib.Pix32.Effects
{
    /// <summary>
    /// Provides a graphical environment for controlling an unsharp mask effect a Surface.
    /// </summary>
    internal class UnsharpEffect
        : Effect
    {
        #region Parameters
        Int32Parameter radius = new Int32Parameter (Pix32.Properties.Resources.Radius, 5, 100, 10, 1);
        Int32Parameter amount = new Int32Parameter (Pix32.Properties.Resources.Amount, 0, 100, 50);
        #endregion

        public UnsharpEffect()
        {
            Name = Pix32.Properties.Resources.UnsharpMask;
            Category = Pix32.Properties.Resources.Sharpen;
            Parameters.Add(radius);
            Parameters.Add(amount);
        }

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
            UnsharpFilter filter = new UnsharpFilter();
            // Radius is divided by 10 and amount by 100, so values of 10 and 50 become a radius of
            // 1.0 and an amount of 0.5. The masked overload repeats the same scaling so both paths
            // match.
            filter.Radius = (float)radius.Value / 10.0f;
            filter.Amount = (float)amount.Value / 100.0f;
            filter.Apply(src, srcOffset, dst, dstDirtyRect);
        }

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
			 UnsharpFilter filter = new UnsharpFilter();
			 filter.Radius = (float)radius.Value / 10.0f;
			 filter.Amount = (float)amount.Value / 100.0f;
			 filter.Apply(src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
		}
    }
}
