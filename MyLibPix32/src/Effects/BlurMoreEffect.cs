using System.Drawing;

namespace MyLib.Pix32.Effects
{
    /// <summary>
    /// Provides a graphical environment for controlling a blur more effect a Surface.
    /// </summary>
    internal class BlurMoreEffect
        : Effect
    {

		/// <summary>
		/// Initializes a new instance of the BlurMoreEffect class.
		/// </summary>
		public BlurMoreEffect ()
		{
			// Has no parameters, so the dialog step just triggers a preview.
			Name = Pix32.Properties.Resources.BlurMore;
			Category = Pix32.Properties.Resources.Blur;
		}

        /// <summary>
        /// Same structure as BlurEffect, with the stronger preset kernel.
        /// </summary>
        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
			ConvolutionFilter Cf = new ConvolutionFilter ();
			Cf.BlurMore ();
			Cf.Apply( src, srcOffset, dst, dstDirtyRect);
		}

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
			ConvolutionFilter Cf = new ConvolutionFilter ();
			Cf.BlurMore ();
			Cf.Apply( src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
		}
    }
}
