/*
 * Holds a chain of scaled-down copies of a bitmap, halving at each level, and picks the copy that
 * best fits a requested size.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Brilator.Painter.Painting
{
    public sealed class Mipmaps : IDisposable
    {
        private Bitmap[] maps;

        public Mipmaps(Bitmap bm)
        {
            BuildMipmaps(bm);
        }

        public void Dispose()
        {
            foreach (var m in maps)
            {
                m.Dispose();
            }
            maps = null;
        }

        public int LevelCount
        {
            get { return maps.Length; }
        }

        public Bitmap this[int level]
        {
            get { return maps[level]; }
        }

        /// <summary>
        /// Stops at the first level smaller than the request in both dimensions and returns the
        /// level before it; with 300×200 levels, a 100×60 request stops at 75×50 and returns
        /// 150×100.
        /// </summary>
        public Bitmap GetBestMatchLevel(int w, int h)
        {
            int match = 0;
            for (int i = 0; i < maps.Length; i++)
            {
                if (w > maps[i].Width && h > maps[i].Height)
                {
                    break;
                }
                match = i;
            }
            return maps[match];
        }

        private void BuildMipmaps(Bitmap bm)
        {
            int w = bm.Width;
            int h = bm.Height;
            // Level count is floor(log2 of the longer side), at least 1: 300×200 gives 8 levels
            // ending at 2×1. Each smaller level is drawn from the source bitmap, not from the
            // previous level.
            int n = (int)Math.Log(Math.Max(w, h), 2);
            if (n == 0)
            {
                n = 1;
            }

            maps = new Bitmap[n];
            maps[0] = bm.Clone(new Rectangle(0, 0, w, h), bm.PixelFormat);

            for (int i = 1; i < n; i++)
            {
                w = Math.Max(w / 2, 1);
                h = Math.Max(h / 2, 1);
                maps[i] = new Bitmap(w, h);
                using (Graphics g = Graphics.FromImage(maps[i]))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(bm, 0, 0, w, h);
                }
            }
        }
    }
}
