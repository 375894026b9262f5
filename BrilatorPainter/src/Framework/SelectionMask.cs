/*
 * Keeps a selection as two same-sized 32-bit surfaces: the live mask and a source copy that serves
 * as the base for moving it. Pixels start black. SyncSection copies the live mask into the source,
 * and SetMoveMask redraws the live mask from that source at an offset. So a move should follow a
 * sync, or the source may hold an older or blank mask. Both surfaces are drawn with GDI+ through
 * wrapper bitmaps over their memory.
 */
using System.Drawing;
using System.Drawing.Imaging;


using MyLib;
using MyLib.Pix32;
using System.Threading.Tasks;


namespace Brilator.Painter.Framework
{
    public unsafe class SelectionMask
    {
        MemorySurface _mask;
        MemorySurface _srcMask;

        public MemorySurface SrcMaskSurface
        {
            get
            {
                return _srcMask;
            }
            set
            {
                if (value != null)
                {
                    _srcMask = value;
                }
            }
        }

        public MemorySurface MaskSurface
        {
            get
            {
                return _mask;
            }
        }

        public SelectionMask(int width ,int height)
        {
            _mask = new MemorySurface(width, height);
            _srcMask = new MemorySurface(width, height);
           _mask.Fill(Pixel.FromColor(Color.Black));
           _srcMask.Fill(Pixel.FromColor(Color.Black));
        }

        /// <summary>
        /// Leaves the source surface null; SetMoveMask creates it later from the mask.
        /// </summary>
        public SelectionMask(MemorySurface mask)
        {
            if (mask != null)
            {
                _mask = mask;

            }

        }

        public SelectionMask(MemorySurface mask , MemorySurface srcMask)
        {
            if (mask != null)
            {
                _mask = mask;

            }
            if (srcMask != null)
            {
                _srcMask = srcMask;
            }
        }





        public Color  GetPixel(int x, int y)
        {
            Pixel pixel= _mask[y][x];
            return Color.FromArgb(pixel.A, pixel.R, pixel.G, pixel.B);
        }

        /// <summary>
        /// Writes bytes in B, G, R, A order straight at Scan0 plus y rows of Stride plus x
        /// four-byte pixels. Nothing checks the pointer, so x and y must lie inside the surface.
        /// </summary>
        public void SetPixel(int x, int y, Color c)
        {
            byte* color = (byte*)(_mask.Scan0 + y * _mask.Stride + x * 4);
            color[0] = c.B;
            color[1] = c.G;
            color[2] = c.R;
            color[3] = c.A;
        }

        /// <summary>
        /// Only the blue channel decides the result: blue 255 turns black, and any other value
        /// turns white. A gray pixel with blue 128 becomes white, so the mask ends up purely black
        /// and white.
        /// </summary>
        public void Inverse()
        {
            if (_mask != null)
            {
                Parallel.For(0, _mask.Height, j =>
                    {
                        Parallel.For(0, _mask.Width, i =>
                        {
                            if (_mask[j][i].B == 255)
                            {
                                _mask[j][i] = Pixel.FromColor(Color.Black);
                            }
                            else
                            {
                                _mask[j][i] = Pixel.FromColor(Color.White);
                            }
                        });
                    });
            }
        }

        /// <summary>
        /// Draws the live mask over the source surface at the origin. Under the Graphics default
        /// compositing, opaque mask pixels replace the source ones.
        /// </summary>
        public void SyncSection()
        {
           

            if (_mask != null && _srcMask != null)
            {
                using (Bitmap bitmap = _srcMask.CreateWrapperBitmap())
                using (Bitmap wrapper = _mask.CreateWrapperBitmap())
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.DrawImage(wrapper, 0, 0);
                }


            }
        }

        /// <summary>
        /// Always draws from the source snapshot, so the deltas give the total offset, not a step.
        /// Calls with (5,0) and then (10,0) leave a 10-pixel shift, not 15. Areas the moved copy no
        /// longer covers stay black after the clear.
        /// </summary>
        public void SetMoveMask(float deltaX, float deltaY)
        {
            if (_mask != null)
            {
                if (_srcMask == null)
                {
                    _srcMask = new MemorySurface(_mask.Width, _mask.Height);
                    _srcMask.CopyFrom(_mask);
                }


                using (Bitmap bitmap = _srcMask.CreateWrapperBitmap())
                using (Bitmap wrapper = _mask.CreateWrapperBitmap())
                {
                    using (var graphics = Graphics.FromImage(wrapper))
                    {
                        graphics.Clear(Color.Black);
                        graphics.DrawImage(bitmap, deltaX, deltaY);
                    }
                }

               
            }
        }

        public  void ResetSrc()
        {
            if (_srcMask != null)
            {
                _srcMask.Fill(Pixel.FromColor(Color.Black));
            }
        }

        /// <summary>
        /// Frees and reallocates both surfaces, so older references to them are no longer valid.
        /// </summary>
        public void Reset(int width, int height)
        {
            if (_mask != null)
            {
                _mask.Dispose();
            }
            _mask = new MemorySurface(width, height);
            _mask.Fill(Pixel.FromColor(Color.Black));

            if (_srcMask != null)
            {
                _srcMask.Dispose();
            }

            _srcMask = new MemorySurface(width, height);
            _srcMask.Fill(Pixel.FromColor(Color.Black));
        }

        /// <summary>
        /// Clears the source surface only when the mask exists. ResetSrc then clears it again
        /// regardless.
        /// </summary>
        public void Reset()
        {
            if (_mask != null)
            {
                _mask.Fill(Pixel.FromColor(Color.Black));
                if (_srcMask != null)
                {
                    _srcMask.Fill(Pixel.FromColor(Color.Black));
                }
                
            }

            ResetSrc();
        }


        /// <summary>
        /// Nulls both fields so that later calls with null checks skip work. GetPixel and SetPixel
        /// do not check.
        /// </summary>
        public void Dispose()
        {
            if (_mask != null)
            {
                _mask.Dispose();
                _mask = null;
            }

            if (_srcMask != null)
            {
                _srcMask.Dispose();
                _srcMask = null;
            }


        }

    }
}
