/*
 * Drives the painting engine without a document. Each stroke test points a PainterBase at
 * MemorySurfaces and gives it a Paintbrush from the Brush helper. It then calls BeginStroke,
 * StrokePoint for each point at pressure 1 and EndStroke, and samples pixels on and off the
 * stroke. Other tests move and resize BitmapLayer extents through Compact, Expand, AllSize,
 * StartPoint and ZeroPoint and check where the pixels end up. The rest round-trip layer snapshots
 * through a BinaryFormatter. Layers get their pixels from Assign, and pixel checks use Same from
 * MyLibTests.
 */
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Brilator.Painter.Framework;
using Brilator.Painter.Painting;
using Brilator.Painter.Storage;
using MyLib.Pix32;
using Xunit;
using static PainterTests.MyLibTests;

namespace PainterTests
{
    /// <summary>
    /// The painter's engine as the brush tool, the selection and the layer panel drive it:
    /// PainterBase strokes (what PaintbrushManager.BeginStroke/StrokePoint/EndStroke call on the
    /// workspace surfaces), SelectionMask, the bitmap/text layers and their .hw snapshots.
    /// Document, Canvas and SelectionManager hold WPF fields and cannot load under Mono, so the
    /// layers are built without a document (their pixels come from Assign, as when a file loads).
    /// </summary>
    public class PainterEngineTests
    {
        /// <summary>
        /// Opaque colours: the three-argument Pixel has full alpha.
        /// </summary>
        static readonly Pixel Red = new Pixel(255, 0, 0);
        static readonly Pixel Blue = new Pixel(0, 0, 255);
        static readonly Pixel Black = new Pixel(0, 0, 0);

        /// <summary>
        /// Fills in the Paintbrush fields the strokes read, so each test only chooses dab type,
        /// tip, size and flow and then changes what else it needs. Every brush paints Color.Red,
        /// which is why painted pixels compare equal to Red.
        /// </summary>
        static Paintbrush Brush(BrushDabType dab, BrushTipType tip, float size, float flow)
        {
            var b = new Paintbrush(true);
            b.Name = "test";
            b.DabType = dab;
            b.TipType = tip;
            b.Size = size;
            b.MinSizePercent = 1f;
            b.Flow = flow;
            b.MinFlowPercent = 1f;
            b.Spacing = 0.1f;
            b.MinSpacing = 1f;
            b.Color = Color.Red;
            return b;
        }

        // PaintbrushManager.BeginStroke/StrokePoint/EndStroke with the pen at full pressure.
        static void Stroke(PainterBase painter, Surface canvas, Paintbrush brush, params PointF[] points)
        {
            // Canvas and original are the same surface here. The clone and burn tests need a
            // separate source, so they set these properties themselves.
            painter.CanvasSurface = canvas;
            painter.OriginalSurface = canvas;
            painter.Paintbrush = brush;
            painter.BeginStroke();
            foreach (PointF p in points)
                painter.StrokePoint(p.X, p.Y, 1f);
            painter.EndStroke();
        }

        /// <summary>
        /// Returns a surface filled with one colour; the caller disposes it.
        /// </summary>
        static MemorySurface Filled(int w, int h, Pixel p)
        {
            var s = new MemorySurface(w, h);
            s.Fill(p);
            return s;
        }

        [Fact]
        public void BasicBrush_PaintsOpaqueLineAlongStrokeOnly()
        {
            using (var painter = new PainterBase())
            using (var canvas = new MemorySurface(60, 40))
            {
                // Size 8 along y = 20 from x = 10 to 50. (20, 22) is 2 pixels off the line and is
                // painted. (30, 10) is 10 off, (2, 20) is 8 before the start and (58, 20) is 8
                // past the end, all beyond a half-width of 4.
                Stroke(painter, canvas, Brush(BrushDabType.Basic, BrushTipType.Flat, 8, 1f),
                    new PointF(10, 20), new PointF(30, 20), new PointF(50, 20));

                Same(Red, canvas[30, 20]);
                Same(Red, canvas[20, 22]);
                Same(Pixel.Empty, canvas[30, 10]);   // beside the line
                Same(Pixel.Empty, canvas[2, 20]);    // before its start
                Same(Pixel.Empty, canvas[58, 20]);   // after its end
            }
        }

        [Fact]
        public void GrainyBrush_PaintsOnlyWhereThePaperIsLight()
        {
            using (var painter = new PainterBase())
            using (var canvas = new MemorySurface(60, 40))
            using (var paper = new Bitmap(2, 1))
            {
                // Paper red channel 255 in even columns, 0 in odd ones; grain 1 makes it the alpha.
                paper.SetPixel(0, 0, Color.White);
                // A 2x1 paper. The expected pixels show it repeating across the canvas: even
                // columns are painted (30, 24) and odd ones left empty (31, 25).
                paper.SetPixel(1, 0, Color.Black);
                painter.PaperTexture = paper;
                var brush = Brush(BrushDabType.Grainy, BrushTipType.Flat, 8, 1f);
                brush.Grain = 1f;

                Stroke(painter, canvas, brush, new PointF(10, 20), new PointF(30, 20), new PointF(50, 20));

                Same(Red, canvas[30, 20]);
                Same(Red, canvas[24, 21]);
                Same(Pixel.Empty, canvas[31, 20]);
                Same(Pixel.Empty, canvas[25, 21]);
                Same(Pixel.Empty, canvas[30, 10]);
            }
        }

        [Fact]
        public void PixelAirbrush_SpraysHalfFlowSpecklesInsideTheRadiusOnly()
        {
            using (var painter = new PainterBase())
            using (var canvas = new MemorySurface(60, 60))
            {
                // One dab of radius 10 at (30, 30): each pixel is hit with probability 0.5 and gets
                // alpha 255 * 0.5.
                Stroke(painter, canvas, Brush(BrushDabType.PixelAirbrush, BrushTipType.Flat, 20, 0.5f),
                    new PointF(30, 30));

                int inside = 0, hit = 0;
                for (int y = 0; y < 60; y++)
                {
                    for (int x = 0; x < 60; x++)
                    {
                        Pixel p = canvas[x, y];
                        // Distance from the dab centre (30, 30) to the centre of pixel (x, y).
                        double d = System.Math.Sqrt((x + 0.5 - 30) * (x + 0.5 - 30) + (y + 0.5 - 30) * (y + 0.5 - 30));
                        // Pixels in the band from 9.5 to 10.5 may be partly covered by the rim, so
                        // they are not checked; everything past the band must be untouched.
                        if (d > 10.5)
                            Same(Pixel.Empty, p);
                        else if (d < 9.5)
                        {
                            inside++;
                            if (p.A != 0)
                            {
                                hit++;
                                // A hit pixel carries exactly 127, which is half of 255 with the
                                // fraction dropped.
                                Same(new Pixel(127, 255, 0, 0), p);
                            }
                        }
                    }
                }
                // Hits are random and expected near half the inside pixels. The test accepts
                // anything from a quarter to three quarters, so it does not fail by chance.
                Assert.InRange(hit, inside / 4, inside * 3 / 4);
            }
        }

        [Fact]
        public void ImageDab_StampsTheImageShapeInTheBrushColour()
        {
            using (var painter = new PainterBase())
            using (var canvas = new MemorySurface(60, 60))
            using (var stamp = new Bitmap(16, 16))
            {
                // Left half white (blue 255 = covered), right half black (not covered).
                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 16; x++)
                        stamp.SetPixel(x, y, x < 8 ? Color.White : Color.Black);
                // Size 20 gives a dab radius of 10.
                var brush = Brush(BrushDabType.Captured, BrushTipType.Flat, 20, 1f);
                brush.DabImage = stamp;

                // One dab at (30, 30): the stamp is scaled so its diagonal is the diameter 20, i.e.
                // a square of about 14 pixels from x, y = 23 to 37.
                Stroke(painter, canvas, brush, new PointF(30, 30));

                // The stamp's side is about 20 / sqrt 2 ≈ 14, centred on 30. Roughly x 23 to 29
                // comes from the white half and x 30 to 37 from the black half. y = 21 is above
                // the stamp although it is only 9 from the centre.
                Same(Red, canvas[26, 30]);
                Same(Red, canvas[26, 25]);
                Same(Pixel.Empty, canvas[34, 30]);   // black half of the stamp
                Same(Pixel.Empty, canvas[26, 21]);   // inside the radius, outside the stamp
                Same(Pixel.Empty, canvas[20, 30]);
            }
        }

        [Fact]
        public void HardEraser_ClearsTheStrokeAndKeepsTheRest()
        {
            using (var painter = new PainterBase())
            using (var canvas = Filled(60, 40, Blue))
            {
                var brush = Brush(BrushDabType.Basic, BrushTipType.Flat, 8, 1f);
                brush.BlendType = BrushBlendType.Erase;
                brush.Category = BrushCategory.Eraser;
                // With an Erase blend and PreserveAlpha off, the pixels under the stroke become
                // Pixel.Empty instead of being painted over.
                painter.PreserveAlpha = false;

                Stroke(painter, canvas, brush, new PointF(10, 20), new PointF(30, 20), new PointF(50, 20));

                Same(Pixel.Empty, canvas[30, 20]);
                // 2 pixels off the line, within the half-width of 4.
                Same(Pixel.Empty, canvas[40, 18]);
                Same(Blue, canvas[30, 10]);
                Same(Blue, canvas[2, 20]);
            }
        }

        [Fact]
        public void BlurBrush_SoftensTheEdgeUnderTheStrokeOnly()
        {
            using (var painter = new PainterBase())
            using (var canvas = new MemorySurface(60, 60))
            {
                // Opaque black left of x = 30, opaque white from x = 30; blur down the edge.
                canvas.Fill(Black);
                canvas.Fill(Pixel.White, new Rectangle(30, 0, 30, 60));
                // Size 16 with a Linear tip. The stroke runs straight down the black/white edge
                // from y = 10 to y = 50.
                var brush = Brush(BrushDabType.Blur, BrushTipType.Linear, 16, 1f);

                Stroke(painter, canvas, brush, new PointF(30, 10), new PointF(30, 30), new PointF(30, 50));

                // Both columns next to the edge become a grey between the two colours, and alpha
                // stays opaque.
                Assert.InRange(canvas[29, 30].R, 1, 254);
                Assert.InRange(canvas[30, 30].R, 1, 254);
                Assert.Equal(255, canvas[29, 30].A);
                // x = 5 and x = 55 lie 25 pixels from the edge, far outside the dab radius of 8.
                Same(Black, canvas[5, 30]);
                Same(Pixel.White, canvas[55, 30]);
                Same(Black, canvas[29, 1]);   // edge above the stroke stays sharp
                Same(Pixel.White, canvas[30, 1]);
            }
        }

        [Fact]
        public void CloneBrush_CopiesFromTheReferencePointOffset()
        {
            using (var painter = new PainterBase())
            using (var canvas = new MemorySurface(60, 40))
            using (var original = Filled(60, 40, Red))
            {
                // Source: blue left of x = 30, red from x = 30; the stroke runs over the red part.
                original.Fill(Blue, new Rectangle(0, 0, 30, 40));
                // The first stroke point (40, 20) is paired with the reference point (10, 20), so
                // every dab copies from 30 pixels to its left.
                painter.ReferencePoint = new Point(10, 20);
                painter.CanvasSurface = canvas;
                // The copy comes from the original, not the canvas. The canvas starts empty, so
                // copying from it would leave (45, 20) empty rather than blue.
                painter.OriginalSurface = original;
                painter.Paintbrush = Brush(BrushDabType.Clone, BrushTipType.Flat, 8, 1f);
                painter.BeginStroke();
                painter.StrokePoint(40, 20, 1f);
                painter.StrokePoint(50, 20, 1f);
                painter.EndStroke();

                Same(Blue, canvas[45, 20]);          // copied from (15, 20), 30 pixels left
                Same(Pixel.Empty, canvas[45, 10]);
            }
        }

        [Fact]
        public void SelectionMask_LimitsPaintAndInverseSwapsTheSelectedSide()
        {
            using (var painter = new PainterBase())
            using (var canvas = new MemorySurface(60, 40))
            using (var canvas2 = new MemorySurface(60, 40))
            {
                // Selected (blue 255) left of x = 30, as SelectionManager draws a rectangle selection.
                var mask = new SelectionMask(60, 40);
                // Blue 255 marks a selected mask pixel. Here the left 30 columns are selected, and
                // the rest stays unselected, as the asserts after Inverse confirm.
                mask.MaskSurface.Fill(Pixel.White, new Rectangle(0, 0, 30, 40));
                painter.SelectionMask = mask;
                // The bounds cover the whole canvas, so only the mask limits the stroke.
                painter.SelectionBounds = new Rectangle(0, 0, 60, 40);
                var brush = Brush(BrushDabType.Basic, BrushTipType.Flat, 8, 1f);

                // The same stroke as in the basic brush test, crossing the selection edge at x =
                // 30: x = 29 is painted and x = 30 is not.
                Stroke(painter, canvas, brush, new PointF(10, 20), new PointF(30, 20), new PointF(50, 20));
                Same(Red, canvas[20, 20]);
                Same(Red, canvas[29, 20]);
                Same(Pixel.Empty, canvas[30, 20]);
                Same(Pixel.Empty, canvas[45, 20]);

                // Inverse flips each mask pixel, which the two asserts check on the blue channel.
                // The second stroke goes to a fresh canvas, so the two results don't mix.
                mask.Inverse();
                Assert.Equal(0, mask.MaskSurface[10, 5].B);
                Assert.Equal(255, mask.MaskSurface[40, 5].B);
                Stroke(painter, canvas2, brush, new PointF(10, 20), new PointF(30, 20), new PointF(50, 20));
                Same(Pixel.Empty, canvas2[20, 20]);
                Same(Pixel.Empty, canvas2[29, 20]);
                Same(Red, canvas2[30, 20]);
                Same(Red, canvas2[45, 20]);
                // The mask is not in a using block, so it is disposed here.
                mask.Dispose();
            }
        }

        [Fact]
        public void DirtyRectangle_CoversTheStrokeAndStaysWithinItsDabs()
        {
            using (var painter = new PainterBase())
            using (var canvas = new MemorySurface(200, 100))
            {
                // The areas PaintbrushManager touches after each StrokePoint and after EndStroke.
                painter.CanvasSurface = canvas;
                painter.OriginalSurface = canvas;
                painter.Paintbrush = Brush(BrushDabType.Basic, BrushTipType.Flat, 10, 1f);
                painter.BeginStroke();
                painter.StrokePoint(67, 34, 1f);
                Rectangle dirty = painter.DirtyRectangle;
                painter.StrokePoint(70, 35, 1f);
                dirty = Rectangle.Union(dirty, painter.DirtyRectangle);
                painter.EndStroke();
                dirty = Rectangle.Union(dirty, painter.DirtyRectangle);

                // Bounding box of every pixel that differs from Pixel.Empty, that is, what the
                // dabs painted.
                Rectangle dabs = SurfaceHelper.FindNonemptyArea(canvas, Pixel.Empty);
                // Dirty must contain every painted pixel. In turn, the painted box inflated by 2
                // on each side must contain dirty, so dirty is at most 2 pixels larger in each
                // direction.
                Assert.True(dirty.Contains(dabs), dirty + " misses " + dabs);
                dabs.Inflate(2, 2);
                Assert.True(dabs.Contains(dirty), dirty + " reaches past " + dabs);
            }
        }

        // A layer whose 40x30 extent holds a red 4x3 block at (20, 10), with the document origin
        // at (5, 5) inside it (as after moving the layer 5 pixels up and left).
        static BitmapLayer MovedLayer()
        {
            var layer = new BitmapLayer(null, false);
            using (var s = new MemorySurface(40, 30))
            {
                s.Fill(Red, new Rectangle(20, 10, 4, 3));
                // Assign with origin (5, 5) puts the document origin at surface (5, 5), so
                // Location is (-5, -5). The red block covers layer x 20..23, y 10..12, which is
                // document x 15..18, y 5..7.
                layer.Assign(s, new Point(5, 5));
            }
            return layer;
        }

        [Fact]
        public void BitmapLayer_CompactAndExpand_KeepPixelsInPlace()
        {
            BitmapLayer layer = MovedLayer();
            Assert.Equal(new Point(-5, -5), layer.Location);

            // Compact trims the surface to the 4x3 red block. StartPoint keeps where the block sat
            // in the full extent, and Location moves by it: (-5 + 20, -5 + 10) = (15, 5).
            layer.Compact();
            Assert.Equal(new Size(4, 3), layer.Size);
            Assert.Equal(new Point(20, 10), layer.StartPoint);
            Assert.Equal(new Point(15, 5), layer.Location);
            using (var doc = new MemorySurface(30, 20))
            {
                // Draw places the compacted pixels at their document position, so the block still
                // spans document x 15 to 18, y 5 to 7.
                layer.Draw(doc, doc.Bounds);
                Same(Red, doc[15, 5]);
                Same(Red, doc[18, 7]);
                Same(Pixel.Empty, doc[14, 5]);
                Same(Pixel.Empty, doc[19, 7]);
            }

            // Expand rebuilds the full 40x30 extent with the block back at (20, 10), and Location
            // returns to (-5, -5).
            layer.Expand();
            Assert.Equal(new Size(40, 30), layer.Size);
            Assert.Equal(new Point(-5, -5), layer.Location);
            Same(Red, layer.Surface[20, 10]);
            Same(Red, layer.Surface[23, 12]);
            Same(Pixel.Empty, layer.Surface[19, 10]);
            Same(Pixel.Empty, layer.Surface[24, 12]);
            layer.Dispose();
        }

        // Document.ResizeCanvas growing the canvas by 10 on the left: the layer's extent grows,
        // its old pixels go 10 to the right (StartPoint) and the document origin stays at 0.
        [Fact]
        public void BitmapLayer_GrownByCanvasResize_KeepsPixelsOnTheDocument()
        {
            var layer = new BitmapLayer(null, false);
            using (var s = new MemorySurface(20, 10))
            {
                // Red block at layer x 4..6, y 2..4, with the document origin at (0, 0).
                s.Fill(Red, new Rectangle(4, 2, 3, 3));
                layer.Assign(s, Point.Empty);
            }

            // AllSize and StartPoint are set before Expand, which then builds a 30x10 surface with
            // the old pixels 10 to the right. The block moves to x 14..16, and x 4 and x 13 are
            // left empty.
            layer.AllSize = new Size(30, 10);
            layer.StartPoint = new Point(10, 0);
            layer.Expand();
            layer.OnDocumentResize();

            Assert.Equal(new Size(30, 10), layer.Size);
            Assert.Equal(Point.Empty, layer.Location);
            Same(Red, layer.Surface[14, 2]);
            Same(Red, layer.Surface[16, 4]);
            Same(Pixel.Empty, layer.Surface[4, 2]);
            Same(Pixel.Empty, layer.Surface[13, 2]);
            Same(Pixel.Empty, layer.Surface[17, 4]);
            layer.Dispose();
        }

        // J50 then J59: Document.ResizeCanvas crops 10 off the left and top of the selected layer,
        // then grows the canvas 10 on the right and bottom. Document (12, 12) must end at (2, 2).
        [Fact]
        public void BitmapLayer_CropThenGrow_KeepsPixelsOnTheDocument()
        {
            var layer = new BitmapLayer(null, false);
            using (var s = new MemorySurface(30, 30))
            {
                // One red pixel at (12, 12) with the origin at (0, 0), so it is document (12, 12).
                s[12, 12] = Red;
                layer.Assign(s, Point.Empty);
            }

            // For the crop, ZeroPoint moves to (10, 10) and Location and StartPoint shift back by
            // 10 before the first Expand. The grow then changes only AllSize and expands again.
            // The red pixel must end at 12 - 10 = 2 in each direction.
            layer.ZeroPoint = new Point(10, 10);
            layer.Location += new Size(-10, -10);
            layer.StartPoint += new Size(-10, -10);
            layer.Expand();
            layer.AllSize = new Size(40, 40);
            layer.Expand();
            layer.OnDocumentResize();

            using (var doc = new MemorySurface(30, 30))
            {
                layer.Draw(doc, doc.Bounds);
                Same(Red, doc[2, 2]);
            }
            layer.Dispose();
        }

        // J57: LayerPropertyUndoRecord invalidates the Bounds of a layer that a whole-document
        // undo has replaced and disposed.
        [Fact]
        public void BitmapLayer_Disposed_StillAnswersBounds()
        {
            // Bounds is read after Dispose and must give an empty size rather than fail.
            BitmapLayer layer = MovedLayer();
            layer.Dispose();
            Assert.Equal(Size.Empty, layer.Bounds.Size);
        }

        /// <summary>
        /// Serializes the snapshot to memory and reads it back, so the assertions see only what
        /// survives serialization.
        /// </summary>
        static T RoundTrip<T>(T snapshot)
        {
            // Document.Save/Load write the snapshots with a BinaryFormatter.
            using (var stream = new MemoryStream())
            {
                var f = new BinaryFormatter();
                f.Serialize(stream, snapshot);
                // Rewind first; otherwise Deserialize would start reading at the end of the
                // stream.
                stream.Position = 0;
                return (T)f.Deserialize(stream);
            }
        }

        [Fact]
        public void BitmapLayerSnapshot_RestoresNamePropertiesAndPixels()
        {
            BitmapLayer layer = MovedLayer();
            layer.LayerId = "Layer 2";
            layer.LayerName = "Sky";
            layer.Opacity = 0.5f;
            layer.Visible = false;
            layer.BlendMode = BlendMode.Multiply;

            // The snapshot is taken from the uncompacted moved layer and restored into a fresh
            // layer with no document.
            SdBitmapLayer sd = RoundTrip(new SdBitmapLayer(layer));
            var restored = new BitmapLayer(null, false);
            sd.RestoreTo(restored);

            Assert.Equal("Layer 2", restored.LayerId);
            Assert.Equal("Sky", restored.LayerName);
            Assert.Equal(0.5f, restored.Opacity);
            Assert.False(restored.Visible);
            Assert.Equal(BlendMode.Multiply, restored.BlendMode);
            // The geometry comes back as well as the properties: origin (5, 5), Location (-5, -5)
            // and the full 40x30 extent, with the red block at (20, 10).
            Assert.Equal(new Point(5, 5), restored.ZeroPoint);
            Assert.Equal(new Point(-5, -5), restored.Location);
            Assert.Equal(new Size(40, 30), restored.AllSize);
            Assert.Equal(new Size(40, 30), restored.Size);
            Same(Red, restored.Surface[20, 10]);
            Same(Red, restored.Surface[23, 12]);
            Same(Pixel.Empty, restored.Surface[19, 10]);
            Same(Pixel.Empty, restored.Surface[0, 0]);
        }

        [Fact]
        public void TextLayerSnapshot_RestoresTextAndPixels()
        {
            var layer = new TextLayer(null, false);
            using (var s = new MemorySurface(30, 20))
            {
                s.Fill(Blue, new Rectangle(3, 4, 10, 5));
                layer.Assign(s, Point.Empty);
            }
            // LayerName is never set on this layer, yet the restored layer reports the id as its
            // name.
            layer.LayerId = "Layer 3";
            layer.Opacity = 0.25f;
            layer.BlendMode = BlendMode.Screen;
            // The text, its rectangle and its font are stored with the pixels; the font is checked
            // only by size and bold.
            layer.Content = "Hello";
            layer.TextRect = new Rectangle(3, 4, 10, 5);
            layer.TextFont = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold);

            SdTextLayer sd = RoundTrip(new SdTextLayer(layer));
            var restored = new TextLayer(null, false);
            sd.RestoreTo(restored);

            Assert.Equal("Layer 3", restored.LayerId);
            Assert.Equal("Layer 3", restored.LayerName);
            Assert.Equal(0.25f, restored.Opacity);
            Assert.True(restored.Visible);
            Assert.Equal(BlendMode.Screen, restored.BlendMode);
            Assert.Equal("Hello", restored.Content);
            Assert.Equal(new Rectangle(3, 4, 10, 5), restored.TextRect);
            Assert.Equal(14f, restored.TextFont.Size);
            Assert.True(restored.TextFont.Bold);
            Same(Blue, restored.Surface[3, 4]);
            Same(Blue, restored.Surface[12, 8]);
            Same(Pixel.Empty, restored.Surface[13, 8]);
        }

        // PainterBase.BlendEffect: effect dabs (burn/dodge/blur/sharpen/smudge) read the
        // document-sized selection mask with layer coordinates. On a layer whose ZeroPoint is
        // (10,0) a burn dab left of the document changed pixels the selection does not cover.
        [Fact]
        public void BurnDab_OnOffsetLayer_KeepsPixelsOutsideTheSelection()
        {
            // Canvas and original form a 20x10 layer; the mask is 10x10, the size of the document.
            Pixel grey = new Pixel(255, 128, 128, 128);
            using (var canvas = new MemorySurface(20, 10))
            using (var original = new MemorySurface(20, 10))
            using (var mask = new MemorySurface(10, 10))
            {
                canvas.Fill(grey);
                original.Fill(grey);
                // Document columns 0..4 are selected (layer columns 10..14).
                mask.Fill(Pixel.FromColor(Color.Black));
                for (int y = 0; y < 10; y++)
                    for (int x = 0; x < 5; x++)
                        mask[x, y] = Pixel.FromColor(Color.White);

                var painter = new PainterBase();
                painter.Paintbrush = new Paintbrush(true)
                {
                    DabType = BrushDabType.Burn, TipType = BrushTipType.Flat,
                    Size = 6, MinSizePercent = 1, Flow = 1, MinFlowPercent = 1, Spacing = 0.25f,
                };
                painter.CanvasSurface = canvas;
                painter.OriginalSurface = original;
                painter.SelectionMask = new SelectionMask(mask);
                // The bounds are in layer coordinates: document columns 0..4 are layer columns
                // 10..14 because ZeroPoint is (10, 0).
                painter.SelectionBounds = new Rectangle(10, 0, 5, 10);
                painter.ZeroPoint = new Point(10, 0);

                // Layer (5,5) is document (-5,5): outside the document and the selection.
                painter.BeginStroke();
                // A size 6 dab at layer (5, 5) covers roughly layer columns 2 to 8, which is
                // document -8 to -2. None of that is selected, so no pixel may change.
                painter.StrokePoint(5, 5, 1);
                painter.EndStroke();

                // Every pixel, not only those near the dab, must still be the original grey.
                for (int y = 0; y < 10; y++)
                    for (int x = 0; x < 20; x++)
                        Assert.Equal(grey.Argb.ToString("X8"), canvas[x, y].Argb.ToString("X8"));
            }
        }
    }
}
