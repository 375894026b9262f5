/*
 * Blends two surfaces into a destination, where each pixel of the second source supplies only an
 * alpha weight that moves the destination pixel toward the first source's pixel. Rows are
 * processed in parallel, which works because each row reads and writes only its own pixels.
 */
using System;
using System.Threading.Tasks;

namespace MyLib.Pix32
{
    public class LerpFilter : Filter
    {
        /// <summary>
        /// Only the three-surface form is supported, and this one always throws.
        /// </summary>
        protected override void ApplyCore(Surface src, Surface dst)
        {
            throw new NotSupportedException();
        }

        protected override unsafe void ApplyCore(Surface src1, Surface src2, Surface dst)
        {

            Parallel.For(0, dst.Height, i => Blend(src1[i], src2[i], dst[i], dst.Width));
        }

        /// <summary>
        /// It walks three rows in step for length pixels, and dst is both read and overwritten.
        /// </summary>
        private static unsafe void Blend(Pixel* src1, Pixel* src2, Pixel* dst, int length)
        {
            // blend the bluffer with the destination surface
            for (; length > 0; length--)
            {
                *dst = Lerp(*src1, *dst, src2->A);
                src1++;
                src2++;
                dst++;
            }

        }

        private static Pixel Lerp(Pixel sp, Pixel dp, byte t)
        {

            // A transparent source keeps dst's colour and fades its alpha by 255 - t. A
            // transparent dst instead takes the source colour with alpha scaled by t.
            if (sp.A == 0)
            {
                dp.A = (byte)(((255 - t) * dp.A) / 255);
                return dp;
            }
            if (dp.A == 0)
            {
                sp.A = (byte)((t * sp.A) / 255);
                return sp;
            }

            // This is integer interpolation. With t 128, sp.R 200 and dp.R 100, it gives
            // 128*100/255 = 50, so the result is 150.
            dp.R = (byte)((t * (sp.R - dp.R)) / 255 + dp.R);
            dp.G = (byte)((t * (sp.G - dp.G)) / 255 + dp.G);
            dp.B = (byte)((t * (sp.B - dp.B)) / 255 + dp.B);
            dp.A = (byte)((t * (sp.A - dp.A)) / 255 + dp.A);

            return dp;
        }
    }
}
