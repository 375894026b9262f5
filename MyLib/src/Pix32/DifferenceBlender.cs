/*
 * Difference blend: each channel becomes |dest - source|, mixed back with the destination by
 * source alpha. A separate union-alpha path handles a destination that isn't opaque.
 */
using System;

namespace MyLib.Pix32
{
    class DifferenceBlender : PixelBlender
    {
        public override Pixel Blend(Pixel sp, Pixel dp)
        {
            if (sp.A == 0)
            {
                return dp;
            }

            int v0, v1, v2;

            if (dp.A == 255)
            {
                // At full source alpha only the difference remains: dest 200 and source 50 give
                // 150.
                v0 = ((255 - sp.A) * dp.R + Math.Abs(dp.R - sp.R) * sp.A) / 255;
                v1 = ((255 - sp.A) * dp.G + Math.Abs(dp.G - sp.G) * sp.A) / 255;
                v2 = ((255 - sp.A) * dp.B + Math.Abs(dp.B - sp.B) * sp.A) / 255;

                return new Pixel(v0, v1, v2);
            }

            int a0 = dp.A + sp.A - sp.A * dp.A / 255;
            int a1 = a0 * 255;
            int a2 = (255 - sp.A) * dp.A;
            int a3 = (255 - dp.A) * sp.A;
            // a2, a3 and a4 weight the dest color, the source color and the difference by the
            // dest-only, source-only and overlap areas.
            int a4 = dp.A * sp.A;
            int a5 = (a2 * dp.R + a3 * sp.R + Math.Abs(dp.R - sp.R) * a4) / a1;
            int a6 = (a2 * dp.G + a3 * sp.G + Math.Abs(dp.G - sp.G) * a4) / a1;
            int a7 = (a2 * dp.B + a3 * sp.B + Math.Abs(dp.B - sp.B) * a4) / a1;

            return new Pixel(a0, a5, a6, a7);
        }
    }
}
