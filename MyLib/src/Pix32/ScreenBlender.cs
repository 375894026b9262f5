/*
 * Screen blend: each destination channel moves toward 255 by the source channel times source
 * alpha. For an opaque destination the channels can only rise.
 */
namespace MyLib.Pix32
{
    class ScreenBlender : PixelBlender
    {
        public override Pixel Blend(Pixel sp, Pixel dp)
        {
            if (sp.A == 0)
            {
                return dp;
            }

            if (dp.A == 255)
            {
                // Adds s*sa/65025 of the room left above d. Opaque white takes any channel to 255,
                // and 100 under white at alpha 128 gives 100 + 5059200/65025 = 177.
                dp.R = (byte)((int)sp.R * sp.A * (255 - (int)dp.R) / (255 * 255) + (int)dp.R);
                dp.G = (byte)((int)sp.G * sp.A * (255 - (int)dp.G) / (255 * 255) + (int)dp.G);
                dp.B = (byte)((int)sp.B * sp.A * (255 - (int)dp.B) / (255 * 255) + (int)dp.B);

                return dp;
            }

            // a0 is at least sp.A, so it is never 0. The products are divided left to right, so
            // the /65025 truncates before sa multiplies.
            int a0 = dp.A + sp.A - sp.A * dp.A / 255;
            int a1 = ((int)dp.R * dp.A + (255 * 255 - (int)dp.R * dp.A) * (int)sp.R / (255 * 255) * sp.A) / a0;
            int a2 = ((int)dp.G * dp.A + (255 * 255 - (int)dp.G * dp.A) * (int)sp.G / (255 * 255) * sp.A) / a0;
            int a3 = ((int)dp.B * dp.A + (255 * 255 - (int)dp.B * dp.A) * (int)sp.B / (255 * 255) * sp.A) / a0;

            Pixel v;
            v.A = (byte)a0;
            v.R = (byte)a1;
            v.G = (byte)a2;
            v.B = (byte)a3;

            return v;
        }
    }
}
