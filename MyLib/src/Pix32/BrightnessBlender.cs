/*
 * Blends a source pixel onto a destination by shifting each destination channel by the luma
 * difference between source and destination. The shifted color is then mixed with the destination
 * in proportion to source alpha.
 */
namespace MyLib.Pix32
{
    class BrightnessBlender : PixelBlender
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
                // Luma weights 77, 150 and 29 sum to 256, so dividing by 256 keeps the difference
                // in -255..255. Each channel of dp is shifted by it and clamped to a byte.
                v0 = (sp.R * 0x4d + sp.G * 0x96 + sp.B * 0x1d - (dp.R * 0x4d + dp.G * 0x96 + dp.B * 0x1d)) / 256;

                v1 = ((255 - sp.A) * dp.R + MathX.ClampToByte(dp.R + v0) * sp.A) / 255;
                v2 = ((255 - sp.A) * dp.G + MathX.ClampToByte(dp.G + v0) * sp.A) / 255;
                a = ((255 - sp.A) * dp.B + MathX.ClampToByte(dp.B + v0) * sp.A) / 255;

                return new Pixel(v1, v2, a);
            }

            int vl = (sp.R * 0x4d + sp.G * 0x96 + sp.B * 0x1d - (dp.R * 0x4d + dp.G * 0x96 + dp.B * 0x1d)) / 256;

            // This is union alpha. Since sp.A is above 0 here, a0 and a1 are never 0. a2, a3 and
            // a4 weight the dest-only, source-only and overlap areas.
            int a0 = dp.A + sp.A - sp.A * dp.A / 255;
            int a1 = a0 * 255;
            int a2 = (255 - sp.A) * dp.A;
            int a3 = (255 - dp.A) * sp.A;
            int a4 = dp.A * sp.A;
            int a5 = (a2 * dp.R + a3 * sp.R + MathX.ClampToByte(dp.R + vl) * a4) / a1;
            int a6 = (a2 * dp.G + a3 * sp.G + MathX.ClampToByte(dp.G + vl) * a4) / a1;
            int a7 = (a2 * dp.B + a3 * sp.B + MathX.ClampToByte(dp.B + vl) * a4) / a1;

            return new Pixel(a0, a5, a6, a7);
        }
    }
}
