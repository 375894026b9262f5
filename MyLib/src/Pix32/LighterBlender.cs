/*
 * Lighten blend: each channel keeps the lighter of the destination and the source mixed over it by
 * alpha. A fully transparent source returns the destination. An opaque destination uses a
 * per-channel alpha mix, and any other destination builds both candidates over union alpha.
 */
namespace MyLib.Pix32
{
    class LighterBlender : PixelBlender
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
                // Mixes the source in by its alpha and keeps the result only if it is lighter.
                // With sp.A 128, sp.R 255 and dp.R 100, the mix is 19840 / 255 + 100 = 177, so R
                // becomes 177.
                a = sp.A * (sp.R - dp.R) / 255 + dp.R;
                if (a > dp.R)
                {
                    v0 = a;
                }
                else
                {
                    v0 = dp.R;
                }

                a = sp.A * (sp.G - dp.G) / 255 + dp.G;
                if (a > dp.G)
                {
                    v1 = a;
                }
                else
                {
                    v1 = dp.G;
                }

                a = sp.A * (sp.B - dp.B) / 255 + dp.B;
                if (a > dp.B)
                {
                    v2 = a;
                }
                else
                {
                    v2 = dp.B;
                }

                return new Pixel(v0, v1, v2);
            }

            // Union alpha; a1 is never 0 because sp.A is above 0 here.
            int a0 = dp.A + sp.A - sp.A * dp.A / 255;
            int a1 = a0 * 255;
            int a2 = (255 - sp.A) * dp.A;
            int a3 = (255 - dp.A) * sp.A;
            int a5;
            int a6;
            int a7;


            {
                // Both candidates are scaled by 255 times alpha. _a0 lets the source cover its
                // whole area over dest-only color, and _a1 lets the destination cover its area
                // over source-only color. The larger is divided by a1 to give the channel.
                int _a0 = a2 * dp.R + sp.R * sp.A * 255;
                int _a1 = a3 * sp.R + dp.R * dp.A * 255;

                if (_a0 > _a1)
                {
                    a5 = _a0 / a1;
                }
                else
                {
                    a5 = _a1 / a1;
                }
            }

            {
                int _a0 = a2 * dp.G + sp.G * sp.A * 255;
                int _a1 = a3 * sp.G + dp.G * dp.A * 255;

                if (_a0 > _a1)
                {
                    a6 = _a0 / a1;
                }
                else
                {
                    a6 = _a1 / a1;
                }
            }

            {
                int _a0 = a2 * dp.B + sp.B * sp.A * 255;
                int _a1 = a3 * sp.B + dp.B * dp.A * 255;

                if (_a0 > _a1)
                {
                    a7 = _a0 / a1;
                }
                else
                {
                    a7 = _a1 / a1;
                }
            }

            return new Pixel(a0, a5, a6, a7);
        }
    }
}
