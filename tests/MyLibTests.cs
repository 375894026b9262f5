/*
 * Checks the pixel engine by building small MemorySurfaces by hand, running one engine call on
 * them and comparing each pixel against values worked out in advance. The flood fill, gradient,
 * flip, resample, blend and stencil tests each stand alone. The undo test drives UndoManager with
 * a local record type that swaps a saved surface with the live one. Row and Same are shared
 * helpers, and PainterEngineTests imports Same through a using static directive.
 */
using System.Collections.Generic;
using System.Drawing;
using MyLib.Pix32;
using MyLib.UI;
using Xunit;

namespace PainterTests
{
    /// <summary>
    /// The pixel engine (003 MyLib) as the tools, layers, stencil menu and undo call it, on small
    /// surfaces built here. Pixel arguments are (a, r, g, b) unless only three are given (opaque).
    /// </summary>
    public class MyLibTests
    {
        /// <summary>
        /// Builds a surface one pixel high and as wide as the argument list, with pixel i at (i,
        /// 0). The caller owns it, which is why every use sits in a using block.
        /// </summary>
        static MemorySurface Row(params Pixel[] pixels)
        {
            var s = new MemorySurface(pixels.Length, 1);
            for (int x = 0; x < pixels.Length; x++) s[x, 0] = pixels[x];
            return s;
        }

        /// <summary>
        /// Compares the packed ARGB values as eight-digit hex strings, so a failure prints both
        /// colours in AARRGGBB form instead of two large integers.
        /// </summary>
        internal static void Same(Pixel expected, Pixel actual)
        {
            Assert.Equal(expected.Argb.ToString("X8"), actual.Argb.ToString("X8"));
        }

        // FillTool.Fill: flood fill into an empty overlay, then MaskedFill of the dirty rectangle.
        [Fact]
        public void FloodFill_WithTolerance_FillsConnectedMatchesOnly()
        {
            // near differs from c by 10 in red and far by 11. With a tolerance of 4/100 the
            // expected table fills near at (2, 0) and leaves far at (2, 1), so the cut-off falls
            // between those two differences.
            Pixel c = new Pixel(100, 100, 100), near = new Pixel(110, 100, 100), far = new Pixel(111, 100, 100);
            // alpha differs from c only by one step of alpha and is expected to stay unfilled at
            // (0, 1). wall is the black column at x = 3; it cuts the matching c pixels at x = 4
            // off from the seed.
            Pixel alpha = new Pixel(254, 100, 100, 100), wall = new Pixel(0, 0, 0);
            // Written row by row, so the array is indexed [y, x]; the copy loop below swaps the
            // indices.
            Pixel[,] img =
            {
                { c,     c, near, wall, c },
                { alpha, c, far,  wall, c },
                { c,     c, c,    wall, c },
            };
            using (var s = new MemorySurface(5, 3))
            using (var overlay = new MemorySurface(5, 3))
            {
                for (int y = 0; y < 3; y++) for (int x = 0; x < 5; x++) s[x, y] = img[y, x];
                overlay.Fill(Pixel.Empty);
                // With Antialias off the overlay alpha is only 0 or 255, which the checks below
                // rely on.
                var filter = new FloodFillFilter { Antialias = false, Tolerance = 4 / 100f, SeedPoint = new Point(0, 0) };
                filter.Apply(s, overlay);

                // The filled pixels span columns 0 to 2 and rows 0 to 2, giving (0, 0, 3, 3).
                Assert.Equal(new Rectangle(0, 0, 3, 3), filter.DirtyRectangle);
                Pixel paint = new Pixel(0, 200, 0);
                // Both sub-surfaces cover the same rectangle, so overlay pixel (x, y) masks
                // surface pixel (x, y). Where the overlay is opaque the pixel becomes paint;
                // elsewhere it keeps its original value.
                SurfaceHelper.MaskedFill(s.SubSurface(filter.DirtyRectangle), paint, overlay.SubSurface(filter.DirtyRectangle));

                // (2, 2) is reached from the seed through (1, 1) and (1, 2). (0, 1) and (2, 1)
                // stay unfilled because of their alpha and red differences.
                bool[,] filled =
                {
                    { true,  true, true,  false, false },
                    { false, true, false, false, false },
                    { true,  true, true,  false, false },
                };
                for (int y = 0; y < 3; y++)
                    for (int x = 0; x < 5; x++)
                    {
                        Assert.Equal(filled[y, x] ? 255 : 0, overlay[x, y].A);
                        Same(filled[y, x] ? paint : img[y, x], s[x, y]);
                    }
            }
        }

        // GradientTool.Gradient -> Surface.Gradient inside a full selection mask.
        [Fact]
        public void Gradient_Horizontal_And_UpwardVertical()
        {
            Pixel from = new Pixel(0, 0, 0), to = new Pixel(200, 100, 40);
            using (var s = new MemorySurface(7, 1))
            using (var mask = new MemorySurface(7, 1))
            {
                mask.Fill(Pixel.White);
                // Start (1, 0) and end (5, 0): pixels at or before x = 1 take from, and pixels at
                // or after x = 5 take to. x = 2 is a quarter of the way, so red is 200 / 4 = 50.
                // Green and blue are r / 2 and r / 5 because to is (200, 100, 40).
                s.Gradient(from, to, mask, s.Bounds, new PointF(1, 0), new PointF(5, 0), Point.Empty);
                int[] r = { 0, 0, 50, 100, 150, 200, 200 };
                for (int x = 0; x < 7; x++)
                    Same(new Pixel(r[x], r[x] / 2, r[x] / 5), s[x, 0]);
            }
            using (var s = new MemorySurface(1, 5))
            using (var mask = new MemorySurface(1, 5))
            {
                mask.Fill(Pixel.White);
                // Dragged upwards: the slope of a vertical drag must come out +infinity.
                s.Gradient(from, to, mask, s.Bounds, new PointF(0, 4), new PointF(0, 0), Point.Empty);
                // The drag runs from y = 4 up to y = 0, so the bottom pixel takes from and the top
                // pixel takes to. y = 3 is a quarter of the way, giving 50.
                int[] r = { 200, 150, 100, 50, 0 };
                for (int y = 0; y < 5; y++)
                    Same(new Pixel(r[y], r[y] / 2, r[y] / 5), s[0, y]);
            }
        }

        // Edit > Flip: SubSurface(bounds).FlipX / FlipY.
        [Fact]
        public void FlipXY_OfSubSurface_MirrorsOnlyThatArea()
        {
            using (var s = new MemorySurface(4, 3))
            {
                // Each pixel's red and green encode its own x and y times ten, so after the flips
                // any pixel shows where it came from.
                for (int y = 0; y < 3; y++) for (int x = 0; x < 4; x++) s[x, y] = new Pixel(x * 10, y * 10, 0);
                // The sub-surface covers x 1 to 3 and y 0 to 1 of the parent. Flipping it must
                // change those parent pixels and no others.
                Surface sub = s.SubSurface(new Rectangle(1, 0, 3, 2));
                sub.FlipX();
                sub.FlipY();
                for (int y = 0; y < 3; y++)
                    for (int x = 0; x < 4; x++)
                    {
                        bool inside = x >= 1 && y <= 1;
                        // FlipX then FlipY turns the area by half a turn: x in 1..3 comes from 4 -
                        // x, and y in 0..1 comes from 1 - y. For example, (1, 0) now holds the
                        // pixel from (3, 1).
                        int sx = inside ? 4 - x : x, sy = inside ? 1 - y : y;
                        Same(new Pixel(sx * 10, sy * 10, 0), s[x, y]);
                    }
            }
        }

        // Resize image: Surface.Resample(src, dst) (CPU path) keeps a flat colour flat.
        // Windows only: Resample P/Invokes kernel32 QueryPerformanceCounter (Mono maps kernel32
        // to itself, which lacks it), and libgdiplus does not write a Graphics drawing on a
        // scan0 Format32bppArgb bitmap (CreateWrapperBitmap) back into that memory.
        [Fact(Skip = "Windows GDI+ only: needs kernel32 QueryPerformanceCounter and write-through scan0 bitmaps")]
        public void Resample_Upscale_FlatColourStaysFlat()
        {
            // Asserts the flag is off, so Resample takes the CPU path this test is about.
            Assert.False(Filter.Is_Use_Ocl);
            Pixel c = new Pixel(10, 120, 240);
            using (var src = new MemorySurface(4, 4))
            using (var dst = new MemorySurface(8, 6))
            {
                src.Fill(c);
                Surface.Resample(src, dst);
                // Pixels whose bicubic taps all fall inside the source (the edges may fade).
                for (int y = 2; y <= 3; y++) for (int x = 3; x <= 4; x++) Same(c, dst[x, y]);
            }
        }

        // Layer compositing / merge / paste: BlendFilter.Apply(src, offset, dst, dirty) per mode,
        // and the two brush modes. src (255,128,255,0) over opaque dst (200,100,50).
        [Theory]
        [InlineData(BlendMode.Normal, 1f, 255, 128, 255, 0)]
        [InlineData(BlendMode.Normal, 0.5f, 255, 165, 177, 26)]
        [InlineData(BlendMode.Multiply, 1f, 255, 100, 99, 0)]
        [InlineData(BlendMode.Screen, 1f, 255, 227, 255, 50)]
        [InlineData(BlendMode.Overlay, 1f, 255, 200, 200, 0)]
        [InlineData(BlendMode.Buildup, 1f, 255, 100, 99, 0)]
        public void Blend_LayerModes(BlendMode mode, float opacity, int a, int r, int g, int b)
        {
            using (var src = Row(new Pixel(128, 255, 0)))
            using (var dst = Row(new Pixel(200, 100, 50)))
            {
                // Worked values for src (128, 255, 0) over dst (200, 100, 50). Normal at opacity
                // 0.5 lands near the midpoint: red (128 + 200) / 2 = 164, expected as 165.
                // Multiply gives red 128 * 200 / 255 ≈ 100. Screen gives red 255 - 127 * 55 / 255
                // ≈ 227. Overlay green, where dst 100 is below half, is 2 * 255 * 100 / 255 = 200.
                // Buildup matches Multiply for these inputs.
                var f = new BlendFilter { BlendMode = mode, SourceLayerAlpha = opacity };
                f.Apply(src, Point.Empty, dst, dst.Bounds);
                Same(new Pixel(a, r, g, b), dst[0, 0]);
            }
        }

        // Eraser on an opaque layer: paints the (second) colour by the dab alpha, alpha unchanged.
        [Fact]
        public void Blend_ErasePreserveAlpha_KeepsDestinationAlpha()
        {
            using (var dab = Row(new Pixel(128, 255, 255, 255), new Pixel(128, 255, 255, 255)))
            using (var dst = Row(new Pixel(200, 100, 50), new Pixel(100, 200, 100, 50)))
            {
                // Uses the Apply overload that takes the dab, the destination and the offset, in
                // that order.
                var f = new BlendFilter { BlendMode = BlendMode.ErasePreserveAlpha };
                f.Apply(dab, dst, Point.Empty);
                // The dab alpha of 128 moves each channel about halfway toward white: 200 to 227,
                // 100 to 177 and 50 to 152. The alpha of both pixels, 255 and 100, is left as it
                // was.
                Same(new Pixel(255, 227, 177, 152), dst[0, 0]);
                Same(new Pixel(100, 239, 212, 198), dst[1, 0]);
            }
        }

        // Stencil > From Alpha / From Intensity, placed at the layer location.
        [Fact]
        public void Stencil_FromAlpha_And_FromIntensity()
        {
            // old fills the stencil first, so the test can see which pixels a call leaves alone.
            // The layer is placed at (1, 0), so its three pixels land on stencil x 1 to 3, and x =
            // 0 must keep old.
            Pixel old = new Pixel(7, 1, 2, 3);
            using (var layer = Row(new Pixel(128, 200, 100, 50), new Pixel(255, 255, 255, 255), new Pixel(0, 255, 255, 255)))
            using (var stencil = new MemorySurface(4, 1))
            {
                stencil.Fill(old);
                // The stencil takes the layer's alpha with its colour cleared. The third layer
                // pixel is white but fully transparent, so it gives alpha 0.
                Stencil.AlphaToStencil(layer, new Point(1, 0), stencil);
                Same(old, stencil[0, 0]);
                Same(new Pixel(128, 0, 0, 0), stencil[1, 0]);
                Same(new Pixel(255, 0, 0, 0), stencil[2, 0]);
                Same(new Pixel(0, 0, 0, 0), stencil[3, 0]);

                stencil.Fill(old);
                // Intensity is weighted luminance scaled by the layer alpha. The transparent white
                // pixel therefore still gives 0, and the opaque white one gives 255.
                Stencil.IntensityToStencil(layer, new Point(1, 0), stencil);
                Same(old, stencil[0, 0]);
                // (200*77 + 100*151 + 50*28) * 128 / (255*256) = 62
                Same(new Pixel(62, 0, 0, 0), stencil[1, 0]);
                Same(new Pixel(255, 0, 0, 0), stencil[2, 0]);
                Same(new Pixel(0, 0, 0, 0), stencil[3, 0]);
            }
        }

        // Stencil > Invert, then an edit is committed through Stencil.MaskDraw.
        [Fact]
        public void Stencil_Invert_Then_MaskDraw()
        {
            using (var stencil = Row(new Pixel(255, 0, 0, 0), new Pixel(0, 0, 0, 0), new Pixel(126, 0, 0, 0)))
            using (var edited = Row(new Pixel(200, 200, 200), new Pixel(200, 200, 200), new Pixel(200, 200, 200)))
            using (var layer = Row(new Pixel(55, 100, 100, 100), new Pixel(55, 100, 100, 100), new Pixel(55, 100, 100, 100)))
            {
                // Invert maps alpha a to 255 - a: 255 to 0, 0 to 255 and 126 to 129.
                Stencil.Invert(stencil);
                Assert.Equal(new byte[] { 0, 255, 129 }, new[] { stencil[0, 0].A, stencil[1, 0].A, stencil[2, 0].A });

                // Stencil alpha picks between the layer and the edited pixels: 0 keeps the layer
                // pixel, 255 takes the edited one, and values between mix them.
                Stencil.MaskDraw(edited, stencil, layer);
                Same(new Pixel(55, 100, 100, 100), layer[0, 0]);
                Same(new Pixel(255, 200, 200, 200), layer[1, 0]);
                // alpha 129 counts as 130/256: 100 + (100*130 >> 8) = 150, 55 + (200*130 >> 8) = 156
                Same(new Pixel(156, 150, 150, 150), layer[2, 0]);
            }
        }

        // Like ModifyStencilUndoRecord: keeps the old surface and swaps it with the live one.
        class Doc { public MemorySurface Stencil = new MemorySurface(1, 1); }
        /// <summary>
        /// saved holds a copy of the stencil taken when the record is made, before the edit.
        /// SwapData exchanges it with the live one, so the same call serves undo and redo. Disposed
        /// lets the test see when the manager drops a record.
        /// </summary>
        class StencilRecord : UndoRecord
        {
            readonly Doc doc; MemorySurface saved; public bool Disposed;
            /// <summary>
            /// The test depends on saved being separate from doc.Stencil, since the edit fills
            /// doc.Stencil right after.
            /// </summary>
            public StencilRecord(Doc doc) { this.doc = doc; saved = new MemorySurface(doc.Stencil); }
            protected override void SwapData() { var t = doc.Stencil; doc.Stencil = saved; saved = t; }
            protected override void Dispose(bool disposing) { Disposed = true; saved.Dispose(); base.Dispose(disposing); }
        }

        /// <summary>
        /// The record is built and added before the fill, so it saves the stencil as it was before
        /// this edit; for example, Edit(um, doc, 20) saves alpha 10.
        /// </summary>
        static StencilRecord Edit(UndoManager um, Doc doc, int alpha)
        {
            var rec = new StencilRecord(doc);
            um.AddRecord(rec);
            doc.Stencil.Fill(new Pixel(alpha, 0, 0, 0));
            return rec;
        }

        [Fact]
        public void Undo_Redo_WithLimit_And_ComboRecord()
        {
            var doc = new Doc();
            doc.Stencil.Fill(new Pixel(10, 0, 0, 0));
            // Only two records fit; adding a third disposes the oldest.
            var um = new UndoManager { UndoLimit = 2 };
            var events = new List<string>();
            um.Undoing += (s, e) => events.Add("undoing");
            um.Changed += (s, e) => events.Add("changed");

            // Stencil alpha goes 10, 20, 30, 40. first held 10 and is the record the limit pushes
            // out, so undo can go back only as far as 20.
            var first = Edit(um, doc, 20);
            Edit(um, doc, 30);
            var third = Edit(um, doc, 40);
            Assert.True(first.Disposed);           // pushed out by the limit of 2
            Assert.Same(third, um.LastUndo);

            um.Undo();
            Assert.Equal(30, doc.Stencil[0, 0].A);
            um.Undo();
            Assert.Equal(20, doc.Stencil[0, 0].A);
            Assert.False(um.CanUndo);
            // With nothing left to undo, Undo leaves the stencil as it is.
            um.Undo();
            Assert.Equal(20, doc.Stencil[0, 0].A);
            um.Redo();
            Assert.Equal(30, doc.Stencil[0, 0].A);
            Assert.True(um.CanRedo);

            // Two steps as one; a new step drops the redo of 40.
            events.Clear();
            // a saves 30 and b saves 50, each taken just before its fill; neither is added on its
            // own.
            var a = new StencilRecord(doc);
            doc.Stencil.Fill(new Pixel(50, 0, 0, 0));
            var b = new StencilRecord(doc);
            doc.Stencil.Fill(new Pixel(60, 0, 0, 0));
            // Adding a record while third is still waiting to be redone disposes it, so 40 can no
            // longer be reached.
            um.AddComboRecord(new List<UndoRecord> { a, b });
            Assert.True(third.Disposed);
            Assert.False(um.CanRedo);

            // Undoing the combo swaps b first (60 back to 50) and then a (50 back to 30). The
            // event list shows that AddComboRecord raised Changed and that Undo raised Undoing
            // then Changed.
            um.Undo();                              // b then a
            Assert.Equal(30, doc.Stencil[0, 0].A);
            Assert.Equal(new[] { "changed", "undoing", "changed" }, events);
            um.Redo();                              // a then b
            Assert.Equal(60, doc.Stencil[0, 0].A);

            // Clear disposes every record it holds, including each part of a combo.
            um.Clear();
            Assert.True(a.Disposed && b.Disposed);
            Assert.False(um.CanUndo || um.CanRedo);
        }
    }
}
