using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace MyLib.Pix32
{
	/// <summary>
	/// A surface that owns its pixels: unmanaged memory, rows packed (Stride == Width), cleared to
	/// Pixel.Empty. Only Dispose frees the memory (there is no finalizer, so a wrapper bitmap of a
	/// surface nothing else holds stays valid); Scan0 is not valid afterwards.
	/// </summary>
	public class MemorySurface : Surface, IDisposable, ICloneable
	{
		IntPtr buffer;

		public unsafe MemorySurface(int width, int height)
		{
			this.Width = width;
			this.Height = height;
			this.Stride = width;
			// At least one byte, so an empty surface still gets a valid pointer.
			long bytes = Math.Max(1L, (long)width * height * 4);
			this.buffer = Marshal.AllocHGlobal(new IntPtr(bytes));
			this.Scan0 = (Pixel*)this.buffer;
			this.Fill(Pixel.Empty);
		}

		public MemorySurface(Size size)
			: this(size.Width, size.Height)
		{
		}

		/// <summary>
		/// A copy of src's pixels in new memory.
		/// </summary>
		public MemorySurface(Surface src)
			: this(src.Width, src.Height)
		{
			this.CopyFrom(src);
		}

		public object Clone()
		{
			return new MemorySurface(this);
		}

		/// <summary>
		/// Returns surface itself when it already has newSize; otherwise disposes it (null is
		/// allowed) and returns a new empty surface of newSize. The old pixels are not kept.
		/// </summary>
		public static MemorySurface Resize(MemorySurface surface, Size newSize)
		{
			if (surface != null)
			{
				if (surface.Size == newSize)
				{
					return surface;
				}
				surface.Dispose();
			}
			return new MemorySurface(newSize);
		}

		public override void Dispose()
		{
			Free();
		}

		unsafe void Free()
		{
			if (this.buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(this.buffer);
				this.buffer = IntPtr.Zero;
				this.Scan0 = null;
			}
		}
	}
}
