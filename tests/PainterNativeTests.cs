/*
 * Paints a two-point stroke on a white 40x30 surface through Painter with an old-engine brush,
 * then checks that dab pixels take the brush colour, that a far pixel stays white, and that the
 * dirty rectangle covers both dab squares.
 */
using System.Drawing;
using Brilator.Painter.Painting;
using MyLib.Pix32;
using Xunit;

namespace PainterTests
{
    /// <summary>
    /// Painter hands an old-engine brush (new Paintbrush(): CartoonFill, ImageHose) to the native
    /// Painting library; the stand-in libPainting.so (stubs/native) must sit beside this assembly.
    /// </summary>
    public class PainterNativeTests
    {
        [Fact]
        public void OldEngineStroke_PaintsDabsInBrushColourAndReportsTheirArea()
        {
            using (var canvas = new MemorySurface(40, 30))
            using (var brush = new Paintbrush())
            {
                canvas.Fill(Pixel.White);
                brush.Color = Color.FromArgb(255, 200, 40, 10);
                brush.Size = 6;            // full-pressure diameter
                brush.MinSizePercent = 0.5f; // no-pressure diameter 3
                brush.Flow = 1;

                var painter = new Painter();
                try
                {
                    painter.CanvasSurface = canvas;
                    painter.Paintbrush = brush;
                    painter.BeginStroke();
                    painter.StrokePoint(10, 10, 1);
                    // Pressure 0 gives the minimum diameter, 6 * 0.5 = 3, so the second dab has
                    // radius 1.5.
                    painter.StrokePoint(25, 18, 0);
                    painter.EndStroke();

                    // (11,11) sits inside the first dab's 7..13 square.
                    foreach (var at in new[] { new Point(10, 10), new Point(11, 11), new Point(25, 18) })
                    {
                        Pixel p = canvas[at.X, at.Y];
                        Assert.Equal(new[] { 255, 200, 40, 10 }, new int[] { p.A, p.R, p.G, p.B });
                    }
                    // (35,3) lies outside both dab squares, so it keeps the white fill.
                    Pixel far = canvas[35, 3];
                    Assert.Equal(new[] { 255, 255, 255, 255 }, new int[] { far.A, far.R, far.G, far.B });

                    // Dab squares: (10,10) radius 3 -> x,y 7..13; (25,18) radius 1.5 -> x 23..26, y 16..19.
                    Rectangle dirty = painter.DirtyRectangle;
                    // FromLTRB treats right and bottom as exclusive, so 14 covers column and row
                    // 13.
                    Assert.True(dirty.Contains(Rectangle.FromLTRB(7, 7, 14, 14)), dirty.ToString());
                    Assert.True(dirty.Contains(Rectangle.FromLTRB(23, 16, 27, 20)), dirty.ToString());
                }
                finally
                {
                    // Runs in finally so the painter is disposed even when an assertion throws,
                    // before the using blocks dispose brush and canvas.
                    painter.Dispose();
                }
            }
        }
    }
}
