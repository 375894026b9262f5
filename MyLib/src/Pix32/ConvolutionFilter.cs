/*
 * Applies a square integer convolution kernel to a surface. Each output channel is the weighted
 * neighbor sum divided by divisor, plus bias, clamped to 0..255. A preset method must fill kernel,
 * divisor, bias and preserveAlpha before ApplyCore, which starts by reading kernel.GetLength(0).
 * The whole-surface ApplyCore calls an OpenCL routine when Filter.Is_Use_Ocl is set and
 * kernel_type names a built-in kernel; otherwise it convolves rows in parallel on the CPU. The
 * masked overload always uses the CPU and writes only selected pixels.
 */
using System;
using System.Threading.Tasks;
using System.Drawing;

namespace MyLib.Pix32
{
    public class ConvolutionFilter : Filter
    {
        /// <summary>
        /// Indices of built-in OpenCL kernels. Any kernel_type above CL_GLOW_KERNEL takes the CPU
        /// path.
        /// </summary>
        const int CL_BLUR_KERNEL = 0;
        const int CL_GAUSSIAN_BLUR_KERNEL = 1;
        const int CL_BLUR_MORE_KERNEL = 2;
        const int CL_SHARPEN_KERNEL = 3;
        const int CL_SHARPEN_MORE_KERNEL = 4;
        const int CL_AVERAGE_BLUR_KERNEL = 5;
        const int CL_GLOW_KERNEL = 6;

        /// <summary>
        /// Indexed [row offset, column offset], with the center at kernelSize / 2. Only the first
        /// dimension's length is read, so the grid is taken to be square.
        /// </summary>
        int[,] kernel;
        /// <summary>
        /// Sums are divided before bias is added. C# integer division truncates toward zero, so a
        /// sum of -7 over 8 gives 0, not -1.
        /// </summary>
        int divisor;
        int bias;
        /// <summary>
        /// When true, each output alpha is copied from the source pixel instead of being filtered.
        /// </summary>
        bool preserveAlpha;
        /// <summary>
        /// Index of a built-in OpenCL kernel. The kernel array, divisor and bias are not passed on
        /// that path; color presets set it while Is_Use_Ocl is true, Laplacian presets set it past the built-in kernels.
        /// </summary>
        int kernel_type;	//OpenCL用

        protected override unsafe void ApplyCore(Surface src, Surface dst)
        {
            if (src.Width != dst.Width ||
                src.Height != dst.Height)
            {
                throw new ArgumentException("Source and destination surface " +
                    "not the same size.");
            }

            long start, time;

            start = DateTime.Now.Ticks;

            int kernelSize = kernel.GetLength(0);

            #region OpenCL
            if (Filter.Is_Use_Ocl && kernel_type <= CL_GLOW_KERNEL)
            {
                Filter.oclCallConvolutionKernel((IntPtr)dst.Scan0, preserveAlpha, src.Width, src.Height, 4, kernel_type);
            }
            #endregion
            else
            {
                #region CPU (GPGPU = 0) convolution
                // Rows run in parallel. Each iteration writes only its own destination row and
                // reads src.
                Parallel.For(0, dst.Height, row =>
                {
                    Pixel* dstPtr = dst[row];
                    if (row % 32 == 0)
                    {
                        ReportProgress((row + 1) / dst.Height);
                    }

                    for (int col = 0; col < dst.Width; ++col)
                    {
                        IntPixel accumPixel = new IntPixel();

                        for (int a = 0; a < kernelSize; ++a)
                        {
                            // Coordinates outside the surface clamp to the nearest edge, so border
                            // pixels repeat. With a 3x3 kernel at row 0, the top kernel row reads
                            // row 0 again.
                            int y = MathX.Clamp(row + a - kernelSize / 2, 0, dst.Height - 1);

                            for (int b = 0; b < kernelSize; ++b)
                            {
                                int x = MathX.Clamp(col + b - kernelSize / 2, 0, dst.Width - 1);

                                Pixel aPixel = src[y][x];

                                int c = kernel[a, b];
                                accumPixel.R += aPixel.R * c;
                                accumPixel.G += aPixel.G * c;
                                accumPixel.B += aPixel.B * c;
                                accumPixel.A += aPixel.A * c;
                            }
                        }

                        // The first value passed is alpha; with preserveAlpha set, only the color
                        // channels come from the kernel.
                        dstPtr[col].Set(
                            preserveAlpha ? src[row][col].A :
                            MathX.ClampToByte(accumPixel.A / divisor + bias),

                            MathX.ClampToByte(accumPixel.R / divisor + bias),
                            MathX.ClampToByte(accumPixel.G / divisor + bias),
                            MathX.ClampToByte(accumPixel.B / divisor + bias));
                    }
                });
                #endregion
            }

            time = DateTime.Now.Ticks - start;

            // Ticks are 100 ns, so dividing by 10000 prints milliseconds.
            Console.WriteLine(time / 10000 + "ms");
        }

        protected override unsafe void ApplyCore(Surface src, Surface dst, MemorySurface selectionMask, Rectangle selectionBounds)
        {
            if (src.Width != dst.Width ||
                src.Height != dst.Height)
            {
                throw new ArgumentException("Source and destination surface " +
                    "not the same size.");
            }

            int kernelSize = kernel.GetLength(0);
            // Mask lookups are offset by the selection origin: output (row, col) reads the mask at
            // (row + Y, col + X).
            int selectionLeft = selectionBounds.X;
            int selectionTop = selectionBounds.Y;

            Parallel.For(0, dst.Height, row =>
            {
                Pixel* dstPtr = dst[row];

                if (row % 32 == 0)
                {
                    ReportProgress((row + 1) / dst.Height);
                }

                for (int col = 0; col < dst.Width; ++col)
                {
                    // Only pixels whose mask blue is exactly 255 are written. Others keep what dst
                    // already held, so partly selected mask values count as unselected.
                    if (selectionMask[row + selectionTop][selectionLeft + col].B == 255)
                    {
                        IntPixel accumPixel = new IntPixel();

                        for (int a = 0; a < kernelSize; ++a)
                        {
                            int y = MathX.Clamp(row + a - kernelSize / 2, 0, dst.Height - 1);

                            for (int b = 0; b < kernelSize; ++b)
                            {
                                int x = MathX.Clamp(col + b - kernelSize / 2, 0, dst.Width - 1);

                                Pixel srcPixel = src[y][x];

                                var k = kernel[a, b];
                                accumPixel.B += srcPixel.B * k;
                                accumPixel.G += srcPixel.G * k;
                                accumPixel.R += srcPixel.R * k;
                                accumPixel.A += srcPixel.A * k;
                            }
                        }

                        dstPtr[col].Set(
                            preserveAlpha ? src[row][col].A :
                            MathX.ClampToByte(accumPixel.A / divisor + bias),

                            MathX.ClampToByte(accumPixel.R / divisor + bias),
                            MathX.ClampToByte(accumPixel.G / divisor + bias),
                            MathX.ClampToByte(accumPixel.B / divisor + bias));
                    }
                }
            });
        }

        public void Average()
        {
            if (Filter.Is_Use_Ocl)
                kernel_type = CL_AVERAGE_BLUR_KERNEL;

            // Nine equal weights with divisor 9, the kernel sum, so flat areas keep their value.
            kernel = new int[,] {
                { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 }
            };

            divisor = 9;
            bias = 0;
            preserveAlpha = false; ;
        }

        public void Blur()
        {
            if (Filter.Is_Use_Ocl)
                kernel_type = CL_BLUR_KERNEL;

            // Weights sum to 16, matching the divisor.
            kernel = new int[,] {
                { 1, 2, 1 }, { 2, 4, 2 }, { 1, 2, 1 }
            };

            divisor = 16;
            bias = 0;
            preserveAlpha = false;
        }

        public void BlurMore()
        {
            if (Filter.Is_Use_Ocl)
                kernel_type = CL_BLUR_MORE_KERNEL;

            // The 5x5 weights sum to 64, the divisor.
            kernel = new int[,] {
                { 0, 1, 2, 1, 0 }, { 1, 4, 6, 4, 1 }, { 2, 6, 8, 6, 2 }, { 1, 4, 6, 4, 1 }, { 0, 1, 2, 1, 0 }
            };

            divisor = 64;
            bias = 0;
            preserveAlpha = false;
        }

        public void Sharpen()
        {
            if (Filter.Is_Use_Ocl)
                kernel_type = CL_SHARPEN_KERNEL;

            // The center 16 minus eight neighbors sums to 8, the divisor. A 100 pixel with one
            // neighbor at 110 gives (1600 - 810) / 8 = 98, pushing the edge apart.
            kernel = new int[,]{
                { -1, -1, -1 }, { -1, 16, -1 }, { -1, -1, -1 }
            };

            divisor = 8;
            bias = 0;
            preserveAlpha = false;
        }

        public void SharpenMore()
        {
            if (Filter.Is_Use_Ocl)
                kernel_type = CL_SHARPEN_MORE_KERNEL;

            // 12 - 8 = 4, the divisor. The halved divisor makes the same neighbor difference count
            // twice as much as in Sharpen.
            kernel = new int[,] {
                { -1, -1, -1 }, { -1, 12, -1 }, { -1, -1, -1 }
            };

            divisor = 4;
            bias = 0;
            preserveAlpha = false;
        }

        public void Glow()
        {
            if (Filter.Is_Use_Ocl)
                kernel_type = CL_GLOW_KERNEL;

            // The outer ring sums to 28 and the center is -20, a total of 8, the divisor. The ring
            // of zeros means only pixels two steps away add in.
            kernel = new int[,] {
                { 1, 2, 2, 2, 1 },
                { 2, 0, 0, 0, 2 },
                { 2, 0, -20, 0, 2 },
                { 2, 0, 0, 0, 2 },
                { 1, 2, 2, 2, 1 }
            };

            divisor = 8;
            bias = 0;
            preserveAlpha = false;
        }

        public void GaussianBlur()
        {
            if (Filter.Is_Use_Ocl)
                kernel_type = CL_GAUSSIAN_BLUR_KERNEL;

            // The 49 weights sum to 999, which matches the divisor.
            kernel = new int[,] {
                { 1,  4,  8, 10,  8,  4, 1 },
                { 4, 12, 25, 29, 25, 12, 4 },
                { 8, 25, 49, 58, 49, 25, 8 },
                {10, 29, 58, 67, 58, 29, 10 },
                { 8, 25, 49, 58, 49, 25, 8 },
                { 4, 12, 25, 29, 25, 12, 4 },
                { 1, 4, 8, 10, 8, 4, 1 }
            };

            divisor = 999;
            bias = 0;
            preserveAlpha = false;
        }

        public void LaplacianHV()
        {
            // Weights add up to 0, so flat areas go to 0 and only edges remain. preserveAlpha
            // keeps the source alpha instead of filtering it to 0. The OpenCL index is set past
            // the built-in kernels so the CPU path runs.
            kernel_type = CL_GLOW_KERNEL + 1;
            kernel = new int[,] {
                { 0, -1,  0 },
                {-1,  4, -1 },
                { 0, -1,  0 }
            };

            divisor = 1;
            bias = 0;
            preserveAlpha = true;
        }

        /// <summary>
        /// Diagonals count too, so the center weight is 8. A pixel 10 brighter than a flat area
        /// gives 80, and the flat area gives 0.
        /// </summary>
        public void LaplacianOmni()
        {
            kernel_type = CL_GLOW_KERNEL + 1;
            kernel = new int[,] {
                {-1, -1, -1 },
                {-1,  8, -1 },
                {-1, -1, -1 }
            };

            divisor = 1;
            bias = 0;
            preserveAlpha = true;
        }
    }
}
