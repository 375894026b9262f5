using System.Drawing;
using System.Runtime.InteropServices;

namespace MyLib.Pix32
{
	/// <summary>
	/// One 32-bit pixel laid out as the bytes B, G, R, A, the order of a little-endian
	/// Format32bppArgb scan line, so a Pixel* walks the bits of a locked bitmap directly. The four
	/// channels are the only instance fields.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Pixel
	{
		public byte B;
		public byte G;
		public byte R;
		public byte A;

		public static readonly Pixel Empty = new Pixel(0, 0, 0, 0);
		public static readonly Pixel White = new Pixel(255, 255, 255, 255);

		/// <summary>
		/// An opaque pixel; the values are cut to their low byte, not clamped.
		/// </summary>
		public Pixel(int r, int g, int b)
		{
			this.B = (byte)b;
			this.G = (byte)g;
			this.R = (byte)r;
			this.A = 255;
		}

		public Pixel(int a, int r, int g, int b)
		{
			this.B = (byte)b;
			this.G = (byte)g;
			this.R = (byte)r;
			this.A = (byte)a;
		}

		/// <summary>
		/// The pixel as one 0xAARRGGBB value, the same bits as the 32-bit word in memory.
		/// </summary>
		public int Argb
		{
			get { return (A << 24) | (R << 16) | (G << 8) | B; }
			set
			{
				this.B = (byte)value;
				this.G = (byte)(value >> 8);
				this.R = (byte)(value >> 16);
				this.A = (byte)(value >> 24);
			}
		}

		public void Set(int a, int r, int g, int b)
		{
			this.B = (byte)b;
			this.G = (byte)g;
			this.R = (byte)r;
			this.A = (byte)a;
		}

		public static Pixel FromColor(Color color)
		{
			return new Pixel(color.A, color.R, color.G, color.B);
		}

		public Color ToColor()
		{
			return Color.FromArgb(A, R, G, B);
		}
	}
}
