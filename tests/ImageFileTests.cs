using System;
using System.IO;
using MyLib.Pix32;
using Xunit;

namespace PainterTests
{
    /// <summary>
    /// ImageFile (004), the path of every picture open, save, import and export (FreeImage;
    /// on Linux Debian's libfreeimage3 through the stubs/FreeImageAPI stand-in).
    /// </summary>
    public class ImageFileTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "PainterTests-" + Guid.NewGuid().ToString("N"));

        public ImageFileTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        // As DocumentManager.Save / LayerPanelCtrl.ExportImage: a new ImageFile gets the pixels,
        // is saved by extension, and DocumentManager.Open loads it back.
        [Theory]
        [InlineData("png", 0)]
        [InlineData("jpg", 3)]
        public void SaveAndLoad_KeepsSizePixelsAndDpi(string ext, int tolerance)
        {
            // Left half one colour, right half another (16x16 blocks, so JPEG keeps them flat);
            // in PNG one pixel is half transparent, which keeps the file 32-bit.
            Pixel left = new Pixel(200, 40, 90), right = new Pixel(30, 160, 220), half = new Pixel(128, 10, 20, 30);
            bool png = ext == "png";
            string file = Path.Combine(dir, "picture." + ext);
            using (var image = new ImageFile(32, 16))
            {
                for (int y = 0; y < 16; y++) for (int x = 0; x < 32; x++) image.Surface[x, y] = x < 16 ? left : right;
                if (png) image.Surface[20, 3] = half;
                image.DpiX = 300;
                image.DpiY = 150;
                image.Save(file);
            }

            using (var loaded = new ImageFile(file))
            {
                Assert.Equal(32, loaded.Width);
                Assert.Equal(16, loaded.Height);
                Assert.Equal(!png, loaded.Opaque);
                Assert.Equal(300, loaded.DpiX, 0);
                Assert.Equal(150, loaded.DpiY, 0);
                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 32; x++)
                    {
                        // JPEG's upsampled chroma blends the two colours next to the boundary.
                        if (!png && x >= 12 && x < 20) continue;
                        Pixel e = png && x == 20 && y == 3 ? half : x < 16 ? left : right, a = loaded.Surface[x, y];
                        Assert.True(e.A == a.A && Math.Abs(e.R - a.R) <= tolerance && Math.Abs(e.G - a.G) <= tolerance
                            && Math.Abs(e.B - a.B) <= tolerance, string.Format("({0},{1}): expected {2:X8}, got {3:X8}", x, y, e.Argb, a.Argb));
                    }
            }
        }

        // DocumentManager.Open and ImageOpenSave show the exception's message; which one depends
        // on what FreeImage makes of the file.
        [Theory]
        [InlineData("broken.png", true, typeof(InvalidDataException), "Data is invalid")]
        [InlineData("notes.xyz", true, typeof(NotSupportedException), "Unknown error")]
        [InlineData("missing.png", false, typeof(FileNotFoundException), "Image not found")]
        public void Load_FileFreeImageCannotRead_ThrowsWithMessage(string name, bool create, Type error, string message)
        {
            string file = Path.Combine(dir, name);
            if (create) File.WriteAllText(file, "this is not a picture");
            Exception e = Assert.Throws(error, () => new ImageFile(file));
            Assert.Equal(message, e.Message);
        }
    }
}
