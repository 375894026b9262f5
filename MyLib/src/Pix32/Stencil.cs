/*
 * Works on stencil surfaces whose alpha channel carries a per-pixel weight. The conversions fill a
 * stencil from a source's alpha or luminance, and MaskAll, MaskNone and Invert reset it to one
 * pixel value or flip it. Draw tints a destination where the stencil is low, and MaskDraw copies
 * the source into the destination in proportion to stencil alpha. The offset-taking public methods
 * first clip through SurfaceHelper.GetValidSurfaces and do nothing when no area overlaps.
 */
using System.Drawing;

namespace MyLib.Pix32
{
    public static class Stencil
    {
        public static void Draw(Surface stencil, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
            Surface actualSrc;
            Surface actualDst;
            if (SurfaceHelper.GetValidSurfaces(stencil, srcOffset, dst, dstDirtyRect, out actualSrc, out actualDst))
            {
                Draw(actualSrc, actualDst);
            }
        }

        private unsafe static void Draw(Surface src, Surface dst)
        {
            // This is a fixed tint colour whose alpha alone changes per pixel, and Blend gets a
            // copy of it each time.
            Pixel pixel = new Pixel(255, 0, 0);

            PixelBlender blender = new NormalBlender();
            for (int y = 0; y < dst.Height; ++y)
            {
                Pixel* psrc = src[y];
                Pixel* pdst = dst[y];
                for (int x = 0; x < dst.Width; ++x)
                {
                    // This is half-strength inverse stencil alpha, so 0 gives 127 and 255 gives 0,
                    // making the tint strongest where the stencil is lowest.
                    pixel.A = (byte)((255 - psrc->A) >> 1);
                    *pdst = blender.Blend(pixel, *pdst);
                    ++psrc;
                    ++pdst;
                }
            }
        }

        public static unsafe void MaskDraw(Surface src, Surface stencil, Surface dst)
        {
            SurfaceHelper.CheckSameSize(src, stencil);
            SurfaceHelper.CheckSameSize(src, dst);
            for (int y = 0; y < dst.Height; ++y)
            {
                Pixel* psrc = src[y];
                Pixel* pstencil = stencil[y];
                Pixel* pdst = dst[y];
                for (int x = 0; x < dst.Width; ++x)
                {
                    // This maps 0..255 onto 0..256 so that >> 8 divides exactly. Then 255 becomes
                    // 256 and copies src outright, while 0 leaves dst alone.
                    int alpha = pstencil->A;
                    if (alpha >= 128)
                    {
                        ++alpha;
                    }
                    if (alpha == 256)
                    {
                        *pdst = *psrc;
                    }
                    else if (alpha > 0)
                    {
                        // For example, with dst B 0, src B 200 and stencil 128 (which becomes
                        // 129), (200*129) >> 8 gives 100.
                        pdst->B = (byte)(pdst->B + (((psrc->B - pdst->B) * alpha) >> 8));
                        pdst->G = (byte)(pdst->G + (((psrc->G - pdst->G) * alpha) >> 8));
                        pdst->R = (byte)(pdst->R + (((psrc->R - pdst->R) * alpha) >> 8));
                        pdst->A = (byte)(pdst->A + (((psrc->A - pdst->A) * alpha) >> 8));
                    }
                    ++psrc;
                    ++pstencil;
                    ++pdst;
                }
            }
        }

        public static void MaskAll(Surface stencil)
        {
            stencil.Fill(Pixel.Empty);
        }

        public static void MaskNone(Surface stencil)
        {
            stencil.Fill(new Pixel(0xff, 0, 0, 0));
        }

        public static unsafe void Invert(Surface stencil)
        {
            for (int y = 0; y < stencil.Height; ++y)
            {
                Pixel* p = stencil[y];
                for (int x = 0; x < stencil.Width; ++x)
                {
                    // The bitwise NOT of a byte equals 255 - A, and the colour channels stay as
                    // they are.
                    p->A = (byte)~p->A;
                    ++p;
                }
            }
        }

        public static void AlphaToStencil(Surface src, Point srcOffset, Surface stencil)
        {
            Surface srcSub;
            Surface dstSub;
            // The whole stencil is the dirty area, so only the region covered by src at srcOffset
            // is written.
            if (SurfaceHelper.GetValidSurfaces(src, srcOffset, stencil, stencil.Bounds, out srcSub, out dstSub))
            {
                AlphaToStencil(srcSub, dstSub);
            }
        }

        private static unsafe void AlphaToStencil(Surface src, Surface dst)
        {
            for (int y = 0; y < dst.Height; ++y)
            {
                Pixel* psrc = src[y];
                Pixel* pdst = dst[y];
                for (int x = 0; x < dst.Width; ++x)
                {
                    *pdst = Pixel.Empty;
                    // The colour channels come from Pixel.Empty, and only alpha carries the source
                    // value.
                    pdst->A = psrc->A;
                    ++psrc;
                    ++pdst;
                }
            }
        }

        public static void IntensityToStencil(Surface src, Point srcOffset, Surface stencil)
        {
            Surface srcSub;
            Surface dstSub;
            if (SurfaceHelper.GetValidSurfaces(src, srcOffset, stencil, stencil.Bounds, out srcSub, out dstSub))
            {
                IntensityToStencil(srcSub, dstSub);
            }
        }

        private static unsafe void IntensityToStencil(Surface src, Surface dst)
        {
            for (int y = 0; y < dst.Height; ++y)
            {
                Pixel* psrc = src[y];
                Pixel* pdst = dst[y];
                for (int x = 0; x < dst.Width; ++x)
                {
                    *pdst = Pixel.Empty;
                    if (psrc->A == 0)
                    {
                        pdst->A = 0;
                    }
                    else
                    {
                        // The weights 77+151+28 sum to 256, so dividing by 255*256 both normalises
                        // luminance and scales by source alpha. Opaque white gives 255, and grey
                        // 128 at alpha 128 gives 64.
                        pdst->A = (byte)((psrc->R * 77 + psrc->G * 151 + psrc->B * 28) * psrc->A / (255 * 256));
                    }

                    ++psrc;
                    ++pdst;
                }
            }
        }

    }
}
