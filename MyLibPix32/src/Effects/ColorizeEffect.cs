using System.Drawing;
using System.Threading.Tasks;

namespace MyLib.Pix32.Effects
{
    /// <summary>
    /// Provides a graphical environment for controlling a colorize effect on a Surface.
    /// </summary>
    internal class ColorizeEffect
        : Effect
    {
        /// <summary>
        /// The default White leaves pixels unchanged under Multiply.
        /// </summary>
        ColorParamter color = new ColorParamter (Pix32.Properties.Resources.Color, Color.White);

        /// <summary>
        /// Initializes a new instance of the ColorizeEffect class.
        /// </summary>
        public ColorizeEffect()
        {
            Name = Pix32.Properties.Resources.Colorize;
            Category = Pix32.Properties.Resources.AdjustColor;
            Parameters.Add(color);
            IsOEM = true;
        }

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
            Surface srcTrim;
			Surface dstTrim;
			// Nothing is drawn when GetValidSurfaces finds no overlap between the source area and
			// the dirty rectangle.
			if (SurfaceHelper.GetValidSurfaces (src, srcOffset, dst, dstDirtyRect, out srcTrim, out dstTrim)) {
				dstTrim.CopyFrom (srcTrim);
				BlendFilter Bf = new BlendFilter ();
				Bf.BlendMode = BlendMode.Multiply;
				// The Multiply blend is applied only to the trimmed area of dst.
				Bf.Apply (Pixel.FromColor (color.Value), dstTrim);
				// Only the channel picked by the 255 in this pixel is copied back from the source,
				// restoring it after the multiply.
				dstTrim.CopyFrom (srcTrim, new Pixel(255, 0, 0, 0));
			}
		}

        unsafe public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
            Surface srcTrim;
			Surface dstTrim;
			if (SurfaceHelper.GetValidSurfaces (src, srcOffset, dst, dstDirtyRect, out srcTrim, out dstTrim)) {
				// The scratch surface is sized to selectionBounds, and the loop below indexes the
				// mask relative to those bounds.
				MemorySurface ms = new MemorySurface(selectionBounds.Width, selectionBounds.Height);
				ms.CopyFrom (srcTrim);
				dstTrim.CopyFrom (srcTrim);
				BlendFilter Bf = new BlendFilter ();
				Bf.BlendMode = BlendMode.Multiply;
				Bf.Apply (Pixel.FromColor (color.Value), ms);
				Bf.BlendMode = BlendMode.Normal;
				Pixel nullPixel = new Pixel (0, 0, 0, 0);
				if (selectionMask != null) {
					// Rows are independent, so they are cleared in parallel; a mask pixel whose
					// blue value is not 255 lies outside the selection and becomes fully
					// transparent.
					Parallel.For(0, ms.Height, delegate(int y)
						{
							for (int x = 0; x < ms.Width; ++x)
							{
								if (selectionMask[y + selectionBounds.Y][x + selectionBounds.X].B != 255)
									ms[y][x] = nullPixel;
							}
						});
				}
				// The colorized layer is composited with or without a mask; a null mask clears
				// nothing, so the whole dirty rectangle is colorized.
				Bf.Apply (ms, dst, new Point(dstDirtyRect.X, dstDirtyRect.Y));
				dstTrim.CopyFrom (srcTrim, new Pixel(255,0,0,0));
				// ms is created here and must be disposed here.
				ms.Dispose ();
			}
        }
    }
}
