using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using MyLib.OpenPSDLib.Photoshop;
using Xunit;

namespace PainterTests
{
    /// <summary>
    /// PSDDocument (003 OpenPSDLib) reads what File > Open of a .psd hands to Canvas.LoadPSDDocument.
    /// The bytes are laid out here in the order PSDSaver writes them.
    /// </summary>
    public class PsdReaderTests
    {
        // big-endian writer with a length-prefixed block like PSDSaver's LengthWriter
        class W
        {
            public MemoryStream S = new MemoryStream();
            public W B(params int[] v) { foreach (int b in v) S.WriteByte((byte)b); return this; }
            public W I16(int v) { return B(v >> 8, v); }
            public W I32(int v) { return B(v >> 24, v >> 16, v >> 8, v); }
            public W Str(string s) { foreach (byte b in Encoding.ASCII.GetBytes(s)) S.WriteByte(b); return this; }
            public W Block(Action body)
            {
                long at = S.Position; I32(0); body();
                long end = S.Position; S.Position = at; I32((int)(end - at - 4)); S.Position = end;
                return this;
            }
        }

        static void Record(W w, int top, int left, int bottom, int right, int[] ids, int[] lengths,
            string key, int opacity, int flags, string name)
        {
            w.I32(top).I32(left).I32(bottom).I32(right).I16(ids.Length);
            for (int c = 0; c < ids.Length; c++) w.I16(ids[c]).I32(lengths[c]);
            w.Str("8BIM").Str(key).B(opacity, 0, flags, 0);
            w.Block(() =>
            {
                w.I32(0).I32(0).B(name.Length).Str(name);
                while ((name.Length + 1) % 4 != 0) { w.B(0); name += " "; }
            });
        }

        static int[] Seq(int start, int n) { return Enumerable.Range(start, n).ToArray(); }

        // header, colour mode data and image resources of a rows x columns 8-bit RGB document
        static W Header(int channels, int rows, int columns)
        {
            W w = new W();
            w.Str("8BPS").I16(1).B(0, 0, 0, 0, 0, 0).I16(channels).I32(rows).I32(columns).I16(8).I16(3);
            w.I32(0);                 // colour mode data
            w.Block(() => { });       // image resources
            return w;
        }

        // layer and mask info section: the layer info block, then an empty global layer mask info
        static void LayerSection(W w, Action layerInfo)
        {
            w.Block(() => { w.Block(layerInfo); w.I32(0); });
        }

        // a record with an empty rectangle (group marker, empty layer): 4 raw channels of no pixels
        static void EmptyRecord(W w, string name)
        {
            Record(w, 0, 0, 0, 0, new[] { -1, 0, 1, 2 }, new[] { 2, 2, 2, 2 }, "norm", 255, 0, name);
        }

        /// <summary>
        /// 6x4 RGBA document. Layer 0 "Back": rows 1-2, columns 2-4, raw A/R/G/B channels,
        /// A=100+i R=10+i G=20+i B=30+i. Layer 1 "Ink": rows 0-1, columns 1-4, no alpha, R as RLE
        /// (row 0 a run of 0x50, row 1 literals 1,2,3,4), G=60+i B=70+i raw, opacity 128, hidden.
        /// </summary>
        static byte[] BuildPsd(out int layer1Data)
        {
            W w = Header(4, 4, 6);
            int l1 = 0;
            LayerSection(w, () =>
            {
                w.I16(2);
                Record(w, 1, 2, 3, 5, new[] { -1, 0, 1, 2 }, new[] { 8, 8, 8, 8 }, "norm", 255, 0, "Back");
                Record(w, 0, 1, 2, 5, new[] { 0, 1, 2 }, new[] { 13, 10, 10 }, "mul ", 128, 2, "Ink");
                foreach (int start in new[] { 100, 10, 20, 30 }) w.I16(0).B(Seq(start, 6));
                l1 = (int)w.S.Position;
                w.I16(1).I16(2).I16(5).B(0xFD, 0x50).B(3, 1, 2, 3, 4);
                w.I16(0).B(Seq(60, 8)).I16(0).B(Seq(70, 8));
                if (w.S.Position % 2 == 1) w.B(0);
            });
            w.I16(0).B(new int[6 * 4 * 4]);   // merged image, raw
            layer1Data = l1;
            return w.S.ToArray();
        }

        static PSDDocument Read(byte[] bytes)
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, bytes);
                return new PSDDocument(path);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void ReadsLayersAsWritten()
        {
            int l1;
            PSDDocument doc = Read(BuildPsd(out l1));
            Assert.Equal(6, doc.Columns);
            Assert.Equal(4, doc.Rows);
            List<PSDLayer> layers = doc.Layers.Values.ToList();
            Assert.Equal(2, layers.Count);

            PSDLayer back = layers[0], ink = layers[1];
            Assert.Equal(new Rectangle(2, 1, 3, 2), back.Rectangle);
            Assert.Equal(new Rectangle(1, 0, 4, 2), ink.Rectangle);
            Assert.Equal(new object[] { "Back", (byte)255, true, "norm" },
                new object[] { back.Name, back.Opacity, back.Visible, back.BlendModeKey });
            Assert.Equal(new object[] { "Ink", (byte)128, false, "mul " },
                new object[] { ink.Name, ink.Opacity, ink.Visible, ink.BlendModeKey });

            for (int i = 0; i < 6; i++)
                Assert.Equal(Color.FromArgb(100 + i, 10 + i, 20 + i, 30 + i), back.Bitmap.GetPixel(i % 3, i / 3));
            for (int i = 0; i < 8; i++)
            {
                int x = i % 4, y = i / 4;
                Assert.Equal(Color.FromArgb(255, y == 0 ? 0x50 : x + 1, 60 + i, 70 + i), ink.Bitmap.GetPixel(x, y));
            }
        }

        [Fact]
        public void TruncatedFileThrowsEndOfStream()
        {
            // cut inside the second layer's RLE channel: Canvas.LoadPSDDocument lets the exception
            // reach DocumentManager.Open, which shows its message and keeps the open document
            int l1;
            byte[] bytes = BuildPsd(out l1);
            Assert.Throws<EndOfStreamException>(() => Read(bytes.Take(l1 + 5).ToArray()));
        }

        [Fact]
        public void FlatFileOpensAsOneLayerOfTheMergedImage()
        {
            // 3x2, as other programs write a flat file: the one record left has no pixels; the merged
            // image is RLE, R/G/B/A planes of literal rows, A=100+i R=10+i G=20+i B=30+i
            W w = Header(4, 2, 3);
            LayerSection(w, () => { w.I16(1); EmptyRecord(w, ""); for (int c = 0; c < 4; c++) w.I16(0); });
            w.I16(1); for (int k = 0; k < 8; k++) w.I16(4);
            foreach (int start in new[] { 10, 20, 30, 100 }) w.B(2).B(Seq(start, 3)).B(2).B(Seq(start + 3, 3));
            List<PSDLayer> layers = Read(w.S.ToArray()).Layers.Values.ToList();
            Assert.Equal(1, layers.Count);
            Assert.Equal(new Rectangle(0, 0, 3, 2), layers[0].Rectangle);
            for (int i = 0; i < 6; i++)
                Assert.Equal(Color.FromArgb(100 + i, 10 + i, 20 + i, 30 + i), layers[0].Bitmap.GetPixel(i % 3, i / 3));
        }

        [Fact]
        public void GroupMarkersAndEmptyLayersAreSkipped()
        {
            // bottom first: group end marker, the 2x1 layer "Ink" at (2,1) with raw R/G/B, an empty
            // layer, the group start
            W w = Header(3, 4, 6);
            LayerSection(w, () =>
            {
                w.I16(4);
                EmptyRecord(w, "</Layer group>");
                Record(w, 1, 2, 2, 4, new[] { 0, 1, 2 }, new[] { 4, 4, 4 }, "norm", 255, 0, "Ink");
                EmptyRecord(w, "Empty");
                EmptyRecord(w, "Group");
                for (int c = 0; c < 4; c++) w.I16(0);
                foreach (int start in new[] { 10, 20, 30 }) w.I16(0).B(Seq(start, 2));
                for (int c = 0; c < 8; c++) w.I16(0);
            });
            w.I16(0).B(new int[6 * 4 * 3]);
            List<PSDLayer> layers = Read(w.S.ToArray()).Layers.Values.ToList();
            Assert.Equal(new[] { "Ink" }, layers.Select(l => l.Name));
            Assert.Equal(new Rectangle(2, 1, 2, 1), layers[0].Rectangle);
            Assert.Equal(Color.FromArgb(255, 11, 21, 31), layers[0].Bitmap.GetPixel(1, 0));
        }
    }
}
