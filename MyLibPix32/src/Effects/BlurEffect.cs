using System.Drawing;

namespace MyLib.Pix32.Effects
{
    /// <summary>
    /// Provides a graphical environment for controlling a blur effect a Surface.
    /// </summary>
    internal class BlurEffect
        : Effect
    {
        /// <summary>
        /// Initializes a new instance of the BlurEffect class.
        /// </summary>
        public BlurEffect ()
		{
			// Name and Category share the same resource string.
			Name = Pix32.Properties.Resources.Blur;
			Category = Pix32.Properties.Resources.Blur;
			IsOEM = true;
		}

        /// <summary>
        /// Fixed kernel with no parameters, so no dialog is shown.
        /// </summary>
        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
			ConvolutionFilter Cf = new ConvolutionFilter ();
			Cf.Blur ();
			Cf.Apply (src, srcOffset, dst, dstDirtyRect);
		}

        /// <summary>
        /// The mask and bounds are passed straight through to the convolution.
        /// </summary>
        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
			ConvolutionFilter Cf = new ConvolutionFilter ();
			Cf.Blur ();
			Cf.Apply (src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
        }
    }
}
