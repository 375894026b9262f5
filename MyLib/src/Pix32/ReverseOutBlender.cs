/*
 * Reverse-out blend: inverts the destination where the source covers it. Only source alpha is
 * read, never source color.
 */
namespace MyLib.Pix32
{
    class ReverseOutBlender : PixelBlender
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
                // Equals d + sa*(255 - 2d)/255, a mix toward 255 - d. At sa 255, a channel of 60
                // becomes 195.
                v0 = dp.R + sp.A - sp.A * dp.R * 2 / 255;
                v1 = dp.G + sp.A - sp.A * dp.G * 2 / 255;
                v2 = dp.B + sp.A - sp.A * dp.B * 2 / 255;

                return new Pixel(v0, v1, v2);
            }

            {
                // Union alpha; a1 is never 0 because sp.A is above 0 here.
                int a0 = dp.A + sp.A - sp.A * dp.A / 255;
                int a1 = a0 * 255;
                int a2 = (255 - sp.A) * dp.A;
                int a5 = (a2 * dp.R + (255 - dp.R) * sp.A * 255) / a1;
                int a6 = (a2 * dp.G + (255 - dp.G) * sp.A * 255) / a1;
                int a7 = (a2 * dp.B + (255 - dp.B) * sp.A * 255) / a1;

                return new Pixel(a0, a5, a6, a7);
            }
        }
    }
}
