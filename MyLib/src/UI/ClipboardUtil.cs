using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace MyLib.UI
{
    public static class ClipboardUtil
    {
        /// <summary>
        /// Puts a Bitmap onto the clipboard.
        /// </summary>
        /// <remarks>
        /// In addition to the regular Bitmap [DF_BITMAP] clipboard format, this
        /// method also uses the PNG format, which supports alpha and is lossless.
        /// 
        /// Conspicuously missing is the TIFF format, which it seems PhotoShop uses
        /// to great effect.
        /// </remarks>
        /// <param name="bitmap"></param>
        public static void SetBitmap(Bitmap bitmap)
        {
            // The first slot holds the image as given; the Bitmap format is set again below to a
            // flattened copy.
            DataObject dataObject = new DataObject();
            dataObject.SetImage(bitmap);

            // Alas, sans this line, programs as divergent as Adobe PhotoShop
            // and Internet Explorer do not paste with transparency. Bastards!
            Bitmap clipBitmap = new Bitmap(bitmap.Width, bitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            using (Graphics g = Graphics.FromImage(clipBitmap))
            {
                g.FillRectangle(Brushes.White, 0, 0, clipBitmap.Width, clipBitmap.Height);
                g.DrawImage(bitmap, Point.Empty);
            }

            // autoConvert false keeps this flattened copy from also being offered under other
            // formats.
            dataObject.SetData(DataFormats.Bitmap, false, clipBitmap);

            // Also copy the image as a PNG.
            using (MemoryStream pngStream = new MemoryStream())
            {
                bitmap.Save(pngStream, System.Drawing.Imaging.ImageFormat.Png);
                // The PNG keeps the alpha channel, so programs that read it can restore
                // transparency.
                dataObject.SetData("PNG", false, pngStream);

                // copy true keeps the data on the clipboard after this process exits, and the data
                // is set before the stream is disposed.
                Clipboard.SetDataObject(dataObject, true);
            }
        }

        /// <summary>
        /// Prefers a bitmap with alpha, then PNG, then any image; every failure, and an empty
        /// clipboard, returns null.
        /// </summary>
        public static Bitmap GetBitmap()
        {
            try
            {
                IDataObject c = Clipboard.GetDataObject();

                Bitmap bmp;
                if (c.GetDataPresent(typeof(Bitmap)))
                {
                    bmp = (c.GetData(typeof(Bitmap)) as Bitmap);

                    // Since Vista/GDI+ will happily do a conversion for us,
                    // we need to detect if we are getting RGB or RGBA, and
                    // if, say, the app is copying RGBA over, then we want
                    // to use that instead.
                    if (bmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb && c.GetDataPresent("PNG"))
                    {
                        // The bitmap has no alpha, so use the PNG copy instead.
                        bmp.Dispose();
                        MemoryStream pngStream = (MemoryStream)c.GetData("PNG");
                        return new Bitmap(pngStream);
                    }

                    return bmp;
                }

                if (c.GetDataPresent("PNG"))
                {
                    MemoryStream pngStream = (MemoryStream)c.GetData("PNG");
                    return new Bitmap(pngStream);
                }

                if (Clipboard.ContainsImage())
                {
                    Image image = Clipboard.GetImage();

                    bmp = image as Bitmap;
                    if (bmp != null)
                    {
                        return bmp;
                    }

                    // Not a Bitmap, so it is disposed and the method falls through to null.
                    image.Dispose();
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
