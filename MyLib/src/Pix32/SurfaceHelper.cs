/*
 * Provides geometry and pixel helpers for surfaces: quarter-turn rotations into new
 * MemorySurfaces, clipping of placed sources and of rectangles to a destination, a size check, a
 * masked colour fill and a bounding-box search. GetValidSurfaces is the clipping step that the
 * filters and stencil operations call before touching pixels. It returns false with null outputs
 * when nothing overlaps, and otherwise hands back either the original surfaces or matching
 * sub-surfaces.
 */
using System;
using System.Drawing;

namespace MyLib.Pix32
{
    public static class SurfaceHelper
    {
        public static unsafe MemorySurface Rotate90Cw(Surface s)
        {
            // Width and height swap. Destination (x, y) reads source row Height-1-x, column y, so
            // the bottom-left source pixel lands top-left.
            MemorySurface rotated = new MemorySurface(s.Height, s.Width);
            for (int y = 0; y < rotated.Height; ++y)
            {
                Pixel* pd = rotated[y];
                for (int x = 0; x < rotated.Width; ++x)
                {
                    *pd = s[s.Height - 1 - x][y];
                    ++pd;
                }
            }

            return rotated;
        }

        public static unsafe MemorySurface Rotate90Ccw(Surface s)
        {
            // Destination (x, y) reads source row x, column Width-1-y, so the top-right source
            // pixel lands top-left.
            MemorySurface rotated = new MemorySurface(s.Height, s.Width);
            for (int y = 0; y < rotated.Height; ++y)
            {
                Pixel* pd = rotated[y];
                for (int x = 0; x < rotated.Width; ++x)
                {
                    *pd = s[x][s.Width - 1 - y];
                    ++pd;
                }
            }

            return rotated;
        }

        public static bool GetValidSurfaces(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect,
                out Surface srcSub, out Surface dstSub)
        {
            // The source rectangle is expressed in destination coordinates, then clipped to the
            // dirty rectangle and to dst.
            Rectangle dstRect = new Rectangle(srcOffset.X, srcOffset.Y, src.Width, src.Height);
            dstRect.Intersect(dstDirtyRect);
            dstRect.Intersect(dst.Bounds);
            if (dstRect.IsEmpty)
            {
                srcSub = null;
                dstSub = null;
                return false;
            }
            else
            {
                // The rectangle is shifted back into source coordinates. For example, a 10x10 src
                // at (-3,2) on a 50x50 dst with a large dirty rectangle gives dstRect (0,2,7,10)
                // and srcRect (3,0,7,10).
                Rectangle srcRect = new Rectangle(
                    dstRect.X - srcOffset.X,
                    dstRect.Y - srcOffset.Y,
                    dstRect.Width,
                    dstRect.Height);

                // A rectangle covering the whole surface reuses the surface itself instead of
                // making a sub-surface.
                srcSub = (srcRect == src.Bounds) ? src : src.SubSurface(srcRect);
                dstSub = (dstRect == dst.Bounds) ? dst : dst.SubSurface(dstRect);
                return true;
            }
        }

        /// <summary>
        /// This clips a rectangle to dstSurf, so left -5 with width 20 on a wide surface gives left
        /// 0 and width 15. It returns Rectangle.Empty when nothing is left.
        /// </summary>
        public static Rectangle GetValidRectangle(Surface dstSurf, int left, int top, int width, int height)
        {
            if (left < 0)
            {
                width += left;
                left = 0;
            }

            if (top < 0)
            {
                height += top;
                top = 0;
            }

            if (left + width > dstSurf.Width)
            {
                width = dstSurf.Width - left;
            }

            if (top + height > dstSurf.Height)
            {
                height = dstSurf.Height - top;
            }

            if (width <= 0 || height <= 0)
            {
                return Rectangle.Empty;
            }
            else
            {
                return new Rectangle(left, top, width, height);
            }
        }

        public static void CheckSameSize(Surface s1, Surface s2)
        {
            if (s1.Width != s2.Width || s1.Height != s2.Height)
            {
                throw new ArgumentException("The surfaces are not the same size.");
            }
        }

        public static unsafe void MaskedFill(Surface dstSurf, Pixel pixel, Surface mask)
        {
            CheckSameSize(dstSurf, mask);

            NormalBlender blender = new NormalBlender();
            // This maps alpha onto 0..256 so that >> 8 keeps 255 at full strength. A 255 becomes
            // 256, and a mask alpha of 255 then yields 255.
            int alpha = ((pixel.A > 128) ? (pixel.A + 1) : pixel.A);
            for (int y = 0; y < dstSurf.Height; ++y)
            {
                Pixel* pdst = dstSurf[y];
                Pixel* pmask = mask[y];
                for (int x = 0; x < dstSurf.Width; ++x)
                {
                    // pixel is a by-value copy, so rewriting its alpha for each pixel doesn't
                    // reach the caller.
                    pixel.A = (byte)((alpha * pmask[x].A) >> 8);
                    pdst[x] = blender.Blend(pixel, pdst[x]);
                }
            }
        }

        public static unsafe Rectangle FindNonemptyArea(Surface surf, Pixel empty)
        {
            // The bounds start inverted so that any hit narrows them. With no hit, the width is 0
            // - Width + 1, so a non-empty surface yields Rectangle.Empty.
            int top = surf.Height;
            int left = surf.Width;
            int right = 0;
            int bottom = 0;

            for (int y = 0; y < surf.Height; ++y)
            {
                Pixel* p = surf[y];
                for (int x = 0; x < surf.Width; ++x)
                {
                    // This compares the first four bytes of each pixel with empty as one int, so
                    // all of those bytes must match for a pixel to count as empty.
                    if (*(int*)(p + x) != *(int*)(&empty))
                    {
                        if (y < top)
                        {
                            top = y;
                        }
                        if (y > bottom)
                        {
                            bottom = y;
                        }
                        if (x < left)
                        {
                            left = x;
                        }
                        if (x > right)
                        {
                            right = x;
                        }
                    }
                }
            }

            // The bounds are inclusive, hence the +1, so a lone hit at (4,7) gives (4,7,1,1).
            Rectangle rect = new Rectangle(left, top, right - left + 1, bottom - top + 1);

            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return Rectangle.Empty;
            }
            else
            {
                return rect;
            }
        }
    }
}
