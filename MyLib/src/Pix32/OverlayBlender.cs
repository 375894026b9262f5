/*
 * Overlay blend: the destination channel picks the curve. It darkens where the destination channel
 * is below 128 and lightens otherwise, by an amount set by the source channel's distance from mid
 * gray and by source alpha. Channels run blue, green, red. The opaque path edits dp in place, and
 * the other path builds the result over union alpha.
 */
namespace MyLib.Pix32
{
    class OverlayBlender : PixelBlender
    {
        public override Pixel Blend(Pixel sp, Pixel dp)
        {
            if (sp.A == 0)
            {
                return dp;
            }

            int v0;

            if (dp.A == 255)
            {
                // v0 runs from -65025 to 65025. Below 128 the channel moves within 0..2d,
                // otherwise within 2d-255..255, so the byte cast stays in range. Dest 100 under
                // opaque white gives 200.
                v0 = (int)sp.A * (2 * sp.B - 0xff);
                if (dp.B < 128)
                {
                    dp.B = (byte)(dp.B + (int)dp.B * v0 / (255 * 255));
                }
                else
                {
                    dp.B = (byte)(dp.B + (255 - dp.B) * v0 / (255 * 255));
                }

                v0 = (int)sp.A * (2 * (int)sp.G - 0xff);
                if (dp.G < 128)
                {
                    dp.G = (byte)(dp.G + (int)dp.G * v0 / (255 * 255));
                }
                else
                {
                    dp.G = (byte)(dp.G + (255 - dp.G) * v0 / (255 * 255));
                }

                v0 = (int)sp.A * (2 * (int)sp.R - 0xff);
                if (dp.R < 128)
                {
                    dp.R = (byte)(dp.R + (int)dp.R * v0 / (255 * 255));
                }
                else
                {
                    dp.R = (byte)(dp.R + (255 - dp.R) * v0 / (255 * 255));
                }

                return dp;
            }

            // Union alpha; a1 is never 0 because sp.A is above 0 here.
            int a0 = dp.A + sp.A - sp.A * dp.A / 255;
            int a1 = a0 * 255;
            int a2 = (255 - sp.A) * dp.A;
            int a3;

            // a3 is this channel's overlap term, scaled by 255. It is rebuilt for each channel
            // before use.
            if (dp.B < 128)
            {
                a3 = sp.B * (255 - dp.A + 2 * dp.A * dp.B / 255);
            }
            else
            {
                a3 = 65025 - (255 + dp.A - dp.A * dp.B * 2 / 255) * (255 - sp.B);
            }
            int a5 = (dp.B * a2 + a3 * sp.A) / a1;

            if (dp.G < 128)
            {
                a3 = sp.G * (255 - dp.A + 2 * dp.A * dp.G / 255);
            }
            else
            {
                a3 = 65025 - (255 + dp.A - dp.A * dp.G * 2 / 255) * (255 - sp.G);
            }
            int a6 = (dp.G * a2 + a3 * sp.A) / a1;

            if (dp.R < 128)
            {
                a3 = sp.R * (255 - dp.A + 2 * dp.A * dp.R / 255);
            }
            else
            {
                a3 = 65025 - (255 + dp.A - dp.A * dp.R * 2 / 255) * (255 - sp.R);
            }
            int a7 = (dp.R * a2 + a3 * sp.A) / a1;

            // Fields are set directly. a7 holds red and a5 holds blue, the reverse of the variable
            // order.
            Pixel v;
            v.A = (byte)a0;
            v.R = (byte)a7;
            v.G = (byte)a6;
            v.B = (byte)a5;

            return v;
        }
    }
}
