/*
 * Recolors the destination with the source. Each source channel is shifted by the destination's
 * luma minus the source's, so the source color takes on the destination's brightness. The result
 * is then mixed with the destination by source alpha.
 */
namespace MyLib.Pix32
{
    class ColorizeBlender : PixelBlender
    {
        public override Pixel Blend(Pixel sp, Pixel dp)
        {
            if (sp.A == 0)
            {
                return dp;
            }

            int v0, v1, v2, a;

            if (dp.A == 255)
            {
                // For an opaque red source over gray 128, v0 = (32768 - 19635) / 256 = 51, so the
                // result is (255, 51, 51) after clamping.
                v0 = (dp.R * 0x4d + dp.G * 0x96 + dp.B * 0x1d - (sp.R * 0x4d + sp.G * 0x96 + sp.B * 0x1d)) / 256;

                v1 = ((255 - sp.A) * dp.R + MathX.ClampToByte(sp.R + v0) * sp.A) / 255;
                v2 = ((255 - sp.A) * dp.G + MathX.ClampToByte(sp.G + v0) * sp.A) / 255;
                a = ((255 - sp.A) * dp.B + MathX.ClampToByte(sp.B + v0) * sp.A) / 255;

                return new Pixel(v1, v2, a);
            }

            int vl = (dp.R * 0x4d + dp.G * 0x96 + dp.B * 0x1d - (sp.R * 0x4d + sp.G * 0x96 + sp.B * 0x1d)) / 256;

            // Union alpha; a1 is never 0 because sp.A is above 0 here.
            int a0 = dp.A + sp.A - sp.A * dp.A / 255;
            int a1 = a0 * 255;
            int a2 = (255 - sp.A) * dp.A;
            int a3 = (255 - dp.A) * sp.A;
            int a4 = dp.A * sp.A;
            int a5 = (a2 * dp.R + a3 * sp.R + MathX.ClampToByte(sp.R + vl) * a4) / a1;
            int a6 = (a2 * dp.G + a3 * sp.G + MathX.ClampToByte(sp.G + vl) * a4) / a1;
            int a7 = (a2 * dp.B + a3 * sp.B + MathX.ClampToByte(sp.B + vl) * a4) / a1;

            return new Pixel(a0, a5, a6, a7);
        }
    }
}
