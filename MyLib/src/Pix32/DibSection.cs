/*
 * Wraps a GDI 32-bit device-independent bitmap whose pixel memory is exposed as a Surface. A
 * memory device context with the bitmap selected is created on demand through Hdc and released
 * with DeleteHdc. Dispose frees the context and the bitmap, and the finalizer uses the same path.
 */
using System;

namespace MyLib.Pix32
{
	public class DibSection
	{
		private IntPtr hbitmap; // GDIBitmap
		private IntPtr hmemdc = IntPtr.Zero;
		private Surface surface;
		public Surface Surface { get { return surface; } }
		public int Width { get { return surface.Width; } }
		public int Height { get { return surface.Height; } }
		public System.Drawing.Size Size { get { return new System.Drawing.Size(surface.Width, surface.Height); } }
		
		public IntPtr Hdc
		{
			get
			{
				// Created lazily on first access and kept until DeleteHdc, so repeated reads
				// return the same context.
				if (hmemdc == IntPtr.Zero) CreateHdc();
				return hmemdc;
			}
		}
		private void CreateHdc()
		{
			hmemdc = Gdi.CreateCompatibleDC(IntPtr.Zero);
			Gdi.SelectObject(hmemdc, hbitmap);
		}
		public void DeleteHdc()
		{
			if (hmemdc != IntPtr.Zero)
			{
				Gdi.DeleteDC(hmemdc);
				hmemdc = IntPtr.Zero;
			}
		}

		unsafe private void Create(int w, int h)
		{
			IntPtr hdc = Gdi.GetDC(IntPtr.Zero);

			Gdi.BITMAPINFO bi = new Gdi.BITMAPINFO();
			bi.bmiHeader.biSize=44;
			bi.bmiHeader.biWidth=w;
			bi.bmiHeader.biHeight=h;
			bi.bmiHeader.biPlanes=1;
			bi.bmiHeader.biBitCount=32;
			bi.bmiHeader.biCompression=Gdi.BI_RGB;
			bi.bmiHeader.biSizeImage=0;
			bi.bmiHeader.biXPelsPerMeter=0;
			bi.bmiHeader.biYPelsPerMeter=0;
			bi.bmiHeader.biClrUsed=0;
			bi.bmiHeader.biClrImportant=0;

			IntPtr pbits;
			hbitmap = Gdi.CreateDIBSection(hdc, bi, Gdi.DIB_RGB_COLORS, out pbits, IntPtr.Zero, 0);

			// A positive biHeight stores rows bottom-up; with w=4, h=3 the pointer starts 8 pixels
			// in, at the last stored row, and stride -4 makes Surface row 0 the image's top row.
			surface = new Surface(w, h, -w, (Pixel*)pbits + (h - 1) * w);
			
			Gdi.ReleaseDC(IntPtr.Zero, hdc);
		}
		public DibSection(int w, int h)
		{
			Create(w, h);
		}
		public DibSection(System.Drawing.Image image)
		{
			Create(image.Width, image.Height);
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHdc(Hdc))
			{
				g.DrawImage(image, 0, 0, image.Width, image.Height);
			}
			// Releases the context once drawing is done; Hdc recreates it if needed.
			DeleteHdc();
		}
		~DibSection()
		{
			Dispose();
		}
		public void Dispose()
		{
			DeleteHdc();
			Gdi.DeleteObject(hbitmap);
			hbitmap = IntPtr.Zero;
			surface = null;
			// After an explicit call this stops the finalizer from running Dispose a second time.
			GC.SuppressFinalize(this);
		}
	}
}
