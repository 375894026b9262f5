/*
 * Declares P/Invoke entry points into the Windows GDI and User32 libraries for device contexts,
 * bitmaps, blits, DIB sections and clipping, together with the matching constants and
 * sequential-layout structs. The structs mirror the native BITMAPINFO layout so they can be
 * marshalled directly to StretchDIBits and CreateDIBSection. The native rules apply to callers: a
 * DC from GetDC goes back through ReleaseDC, a DC from CreateCompatibleDC through DeleteDC, and
 * bitmaps are freed with DeleteObject once deselected.
 */
using System;
using System.Runtime.InteropServices;

namespace MyLib.Pix32
{
	// http://pinvoke.net/default.aspx/gdi32.StretchDIBits
	public static class Gdi
	{
		public const string DllName = "Gdi32.dll";
		private const string User32Dll = "User32.dll";

		/// <summary>
		/// unchecked lets the hexadecimal raster-operation code be written as an int for BitBlt,
		/// StretchBlt and StretchDIBits.
		/// </summary>
		public const int SRCCOPY = unchecked(0x00CC0020); /* dest = source                   */

		// constants
		public const int DIB_RGB_COLORS = 0; /* color table in RGBs */
		/// <summary>
		/// Passed as the usage argument of StretchDIBits and CreateDIBSection to tell GDI how the
		/// colour table is interpreted.
		/// </summary>
		public const int DIB_PAL_COLORS = 1; /* color table in palette indices */
		/// <summary>
		/// A mode for SetStretchBltMode.
		/// </summary>
		public const int STRETCH_DELETESCANS = 3;

		#region bitmap compression values
		/// <summary>
		/// Values for BITMAPINFOHEADER.biCompression. BI_RGB means uncompressed pixels, and
		/// BI_BITFIELDS means channel masks follow the header.
		/// </summary>
		public const int BI_RGB = 0;
		public const int BI_RLE8 = 1;
		public const int BI_RLE4 = 2;
		public const int BI_BITFIELDS = 3;
		public const int BI_JPEG = 4;
		public const int BI_PNG = 5;
		#endregion

		/// <summary>
		/// Flushes batched GDI drawing. This is needed before reading DIB section memory directly
		/// after GDI has drawn into it.
		/// </summary>
		[DllImport("Gdi32.dll")]
		public static extern bool GdiFlush();

		/// <summary>
		/// Each DC obtained here must be returned through ReleaseDC, not DeleteDC.
		/// </summary>
		[DllImport("User32.dll")]
		public static extern IntPtr GetDC(IntPtr hwnd);

		[DllImport("User32.dll")]
		public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

		/// <summary>
		/// For DCs created with CreateCompatibleDC.
		/// </summary>
		[DllImport("Gdi32.dll")]
		public static extern bool DeleteDC(IntPtr hdc);

		/// <summary>
		/// Frees a GDI object such as a bitmap. The object must not be selected into a DC when it
		/// is deleted.
		/// </summary>
		[DllImport("Gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hobj);

		[DllImport("Gdi32.dll")]
		public static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest, IntPtr hdcSource, int xSrc, int ySrc, int rasterOp);

		[DllImport("Gdi32.dll")]
		public static extern bool StretchBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest, IntPtr hdcSource, int xSrc, int ySrc, int wSrc, int hSrc, int rasterOp);

		/// <summary>
		/// Copies pixels from the memory at bits, laid out as described by bmInfo, into a rectangle
		/// of the destination DC, stretching as needed. Returns the number of scan lines copied, or
		/// 0 on failure.
		/// </summary>
		[DllImport("Gdi32.dll")]
		public static extern int StretchDIBits(
			IntPtr hdcDest,
			int xDest, int yDest, int wDest, int hDest,
			int xSrc, int ySrc, int wSrc, int hSrc,
			IntPtr bits,
			[In, MarshalAs(UnmanagedType.LPStruct)] BITMAPINFO bmInfo,
			int usage, int rasterOp);

		[DllImport("Gdi32.dll")]
		public static extern int SetStretchBltMode(IntPtr hdc, int mode);

		[DllImport("Gdi32.dll")]
		public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

		[DllImport("Gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("Gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr bmp);

		/// <summary>
		/// Returns a bitmap handle, and ppbits receives a pointer to pixel memory owned by that
		/// bitmap, valid until DeleteObject. Passing IntPtr.Zero for hSection lets the system
		/// allocate the memory.
		/// </summary>
		[DllImport("Gdi32.dll")]
		public static extern IntPtr CreateDIBSection(
			IntPtr hdc, // handle to DC
			[In, MarshalAs(UnmanagedType.LPStruct)] BITMAPINFO pbmi,  // bitmap data
			[In] int usage, // data type indicator
			out IntPtr ppbits, // bit values
			[In] IntPtr hSection, // handle to file mapping object
			[In] int offset // offset to bitmap bit values
			);

		/// <summary>
		/// Narrows the DC clip region. As with other GDI rectangles, right and bottom are
		/// exclusive.
		/// </summary>
		[DllImport("Gdi32.dll")]
		public static extern int IntersectClipRect(IntPtr hdc, int left, int top, int right, int bottom);
	
		#region structs
		/// <summary>
		/// A class rather than a struct, so it can be marshalled as a pointer by the LPStruct
		/// parameters above. It holds the header followed by a single colour entry.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class BITMAPINFO
		{
			public const int Size = 0x2C;
			public BITMAPINFOHEADER bmiHeader;
			public RGBQUAD bmiColors; // Colors
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct BITMAPINFOHEADER
		{
			/// <summary>
			/// Must be set to the header size before the struct is passed to GDI.
			/// </summary>
			public int biSize;
			public int biWidth;
			/// <summary>
			/// A positive height means bottom-up rows, and a negative height means top-down rows.
			/// </summary>
			public int biHeight;
			public short biPlanes;
			public short biBitCount;
			public int biCompression;
			public int biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public int biClrUsed;
			public int biClrImportant;
		}

		/// <summary>
		/// Byte order in memory is blue, green, red, reserved.
		/// </summary>
		public struct RGBQUAD
		{
			public byte rgbBlue;
			public byte rgbGreen;
			public byte rgbRed;
			public byte rgbReserved;
		}

		/// <summary>
		/// Same field order as the Win32 RECT.
		/// </summary>
		public struct RECT
		{
			public int left, top, right, bottom;
		}

		#endregion



	}
}
