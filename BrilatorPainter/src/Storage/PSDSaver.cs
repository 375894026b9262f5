/*
 * Writes a canvas out as an uncompressed 8-bit RGB Photoshop document with four channels, a record
 * and channel data for each layer, and a flattened composite. SavePSD stores the canvas in the
 * static m_canvas, which every section writer reads, and then calls them in file order: header,
 * color mode data, image resources, layer and mask info, and composite image. ReverseWriter writes
 * short, int and uint values as big-endian bytes. LengthWriter reserves a four-byte length field
 * and back-fills it with the size of whatever was written inside its using block, so sections can
 * nest.
 */
using System;
using System.Text;
using System.IO;
using Brilator.Painter.Framework;
using MyLib.Pix32;

namespace Brilator.Painter.Storage
{
    class PSDSaver
    {
        /// <summary>
        /// Assigned at the start of SavePSD and read by every save helper, so the helpers depend on
        /// it being set first.
        /// </summary>
        static Canvas m_canvas;

        /// <summary>
        /// save canvas to .psd
        /// </summary>
        public static void SavePSD(Canvas canvas, string fileName)
        {
            m_canvas = canvas;

            FileStream fs = new FileStream(fileName, FileMode.Create);
            ReverseWriter writer = new ReverseWriter(fs);

            // Sections have no offsets and follow one another directly, so these calls must keep
            // this order.
            saveHeader(writer);

            // Color Mode Data Section
            saveColorModeData(writer);

            saveImageResource(writer);

            // Layer and Mask Info Section
            saveLayerAndMaskInfo(writer);

            saveImage(writer);

            writer.Flush();
            // Closing the BinaryWriter also closes the underlying FileStream.
            writer.Close();
        }

        private static void saveHeader(ReverseWriter writer)
        {
            // The header totals 26 bytes: 4 signature, 2 version, 6 reserved, 2 channels, 4
            // height, 4 width, 2 depth and 2 mode; the ASCII signature takes one byte per
            // character.
            string signature = "8BPS";
            short version = 1; // versionnumber,      always equal 1
            short channels = 4; // number of channels (RGBA)
            int height = m_canvas.Document.Height;   // rows
            int width = m_canvas.Document.Width;     // columns
            short bitsPerChannel = 8;
            short mode = 3;    // colormode      (3 = rgb)
            writer.Write(signature.ToCharArray());
            writer.Write(version);
            writer.Write(new byte[6]);   // 6 bytes 0
            writer.Write(channels);
            writer.Write(height);
            writer.Write(width);
            writer.Write(bitsPerChannel);
            writer.Write(mode);
        }

        private static void saveColorModeData(ReverseWriter writer)
        {
            // The color mode section is only a zero four-byte length, with no data after it.
            int length = 0;
            writer.Write(length);
        }

        private static void saveImageResource(ReverseWriter writer)
        {
            // The content is one resolution resource of 28 bytes: 4 signature, 2 id, 2 for the
            // empty padded name, 4 size and 16 data. With its length field, the section takes 32
            // bytes.
            using (new LengthWriter(writer))  // image resources section
            {
                // ------------------- 取样纵横比.  As of Adobe Photoshop 5.0, ----------------------
                string signature = "8BIM";
                // #define  RESOLUTIONINFO    1005
                short id = 1005;      // 2 bytes
                short nameLength = 0;    // 1 word
                int resourceSize = 16;  // 4 bytes

                writer.Write(signature.ToCharArray());
                writer.Write(id);
                writer.Write(nameLength);
                writer.Write(resourceSize);

                short hRes = (short)m_canvas.Document.DpiX; //  2 bytes	Horizontal resolution in pixels per inch.	
                short hResUnit = 1;         // 2 bytes	1=display horizontal resolution in pixels per inch;
                short widthUnit = 1;        // 2 bytes	1=display width as in inches

                short vRes = (short)m_canvas.Document.DpiY; // 2 bytes	Vertical resolution in pixels per inch.	
                short vResUnit = 1;         // 2 bytes	1=display horizontal resolution in pixels per inch;
                short heightUnit = 1;       // 2 bytes	1=display height as in inches

                // The horizontal resolution and the zero word after it form a 16.16 fixed-point
                // value; for example, 96 dpi is written as 00 60 00 00.
                writer.Write(hRes);
                writer.Write(((short)0));
                writer.Write(hResUnit);
                writer.Write(widthUnit);

                writer.Write(vRes);
                writer.Write((short)0);
                writer.Write(vResUnit);
                writer.Write(heightUnit);
                // --------------------------------------------------------------------------------
            }
        }

        private static void saveLayerAndMaskInfo(ReverseWriter writer)
        {
            // The inner LengthWriter is disposed first, so the outer length covers the inner
            // length field, the layer records, the channel data, the padding byte and the global
            // mask word.
            using (new LengthWriter(writer)) // section: layer and mask info section
            {
                // The bytes before this length field total 70 (26 header, 4 color mode, 32 image
                // resources, 4 outer length). Because that count is even, the absolute-position
                // parity check below pads this block to an even length.
                using (new LengthWriter(writer)) // layers info
                {
                    // layer count. If it is a negative number, its absolute value is the number of layers 
                    // and the first alpha channel contains the transparency data for the merged result.
                    short numLayers = (short)m_canvas.Document.Layer_list.Count;
                    writer.Write(numLayers);

                    // layer records
                    foreach (Layer layer in m_canvas.Document.Layer_list)
                    {
                        layer.Expand();

                        int numPixels = layer.Size.Width * layer.Size.Height;


                        // Bounds are written as top, left, bottom, right; for example, a 100x50
                        // layer at (10,20) gives 20, 10, 70, 110.
                        writer.Write(layer.Location.Y);
                        writer.Write(layer.Location.X);
                        writer.Write(layer.Location.Y + layer.Size.Height);
                        writer.Write(layer.Location.X + layer.Size.Width);
                        // 3 channels RGB. Additional alpha channel for the transprency mask(RGBA)
                        writer.Write((short)4);

                        // Data for each channel (the channel ID and the length of information for each channel)
                        // alpha channel, then 3 channels RGB

                        writer.Write((byte)0xFF);
                        // The two 0xFF bytes form channel ID -1 for transparency, and IDs 0, 1 and
                        // 2 follow. Each length is numPixels + 2 because that channel's data
                        // starts with a two-byte compression word.
                        writer.Write((byte)0xFF);
                        writer.Write(numPixels + 2);

                        writer.Write((short)0);
                        writer.Write(numPixels + 2);

                        writer.Write((short)1);
                        writer.Write(numPixels + 2);

                        writer.Write((short)2);
                        writer.Write(numPixels + 2);



                        // signature: Always equal 8BIM
                        writer.Write("8BIM".ToCharArray());

                        // Blend mode key: norm
                        writer.Write("norm".ToCharArray());

                        // 255 		Opacity. 0 = transparent ... 255 = opaque
                        // 0	    Clipping. 0 = base: 1 = non base
                        // 0	    Flags. bit 0 = transparency protected; bit 1 = visible
                        // 0	    Filler (zero)			
                        writer.Write((byte)0xFF);
                        writer.Write((byte)0);
                        writer.Write((byte)0);
                        writer.Write((byte)0);

                        // Layer Extra Data
                        using (new LengthWriter(writer))
                        {
                            writer.Write(0); // Layer mask data 
                            writer.Write(0);  	// Layer blending ranges 		

                            // Padding is measured from before the length byte, so the name plus
                            // its length byte ends on a four-byte boundary. For example, a 2-byte
                            // name takes 3 bytes and gets 1 zero byte, while a 7-byte name takes 8
                            // and gets none.
                            long startPos = writer.BaseStream.Position;
                            writer.WritePascalString(layer.LayerName);

                            // padding to 4 bytes
                            int cur = (int)(writer.BaseStream.Position - startPos) % 4;

                            // padding, when needed
                            if (cur != 0)
                            {
                                cur = 4 - cur;
                                for (int n = 0; n < cur; n++)
                                {
                                    writer.Write((byte)0);
                                }
                            }
                        }
                    }

                    // channel image data
                    foreach (BitmapLayer layer in m_canvas.Document.Layer_list)
                    {
                        // This loop must visit layers in the same order as the record loop,
                        // because channel data is matched to records by position.
                        int width = layer.Size.Width;   // columns
                        int height = layer.Size.Height;    // rows

                        long curPos = writer.BaseStream.Position;

                        long numPixels = width * height;

                        // pixelData holds four planes of numPixels + 2 bytes each: alpha at 0,
                        // then red, green and blue at startG, startB and startA, matching channel
                        // IDs -1, 0, 1, 2. For example, a 3x2 layer has planes at 0, 8, 16 and 24
                        // in a 32-byte array.
                        long startG = (numPixels + 2);
                        long startB = startG * 2;
                        long startA = startG * 3;

                        byte[] pixelData = new byte[startG * 4];

                        // The first two bytes of each plane are its compression word, where 0
                        // means raw data.
                        pixelData[0] = 0;
                        pixelData[1] = 0;
                        pixelData[startG] = 0;
                        pixelData[startG + 1] = 0;
                        pixelData[startB] = 0;
                        pixelData[startB + 1] = 0;
                        pixelData[startA] = 0;
                        pixelData[startA + 1] = 0;


                        // index starts past the compression word and advances once per pixel in
                        // row-major order, so the same offset in each plane addresses the same
                        // pixel.
                        int index = 2;

                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                Pixel p = layer.Surface[x, y];

                                pixelData[index] = p.A;
                                pixelData[index + startG] = p.R;
                                pixelData[index + startB] = p.G;
                                pixelData[index + startA] = p.B;
                                index++;
                            }
                        }

                        writer.Write(pixelData);
                        writer.Flush();

                        pixelData = null;
                    }

                    // padding
                    if (writer.BaseStream.Position % 2 == 1)
                        writer.Write((byte)0);
                }	// using

                // global layer mask info
                writer.Write(0);

            }	// using

            writer.Flush();
        }

        private static void saveImage(ReverseWriter writer)
        {
            // The composite has a single compression word, 0 for raw, followed by planes with no
            // per-channel header.
            short compression = 0;
            writer.Write(compression);

            ImageFile imageFile = m_canvas.SaveImageFile();
            int width = m_canvas.Document.Width;
            int height = m_canvas.Document.Height;

            long curPos = writer.BaseStream.Position;

            long numPixels = width * height;

            // These planes are exactly numPixels long, in R, G, B, A order. For example, a 4x3
            // document puts green at 12, blue at 24 and alpha at 36 in a 48-byte array.
            long startG = (numPixels);
            long startB = startG * 2;
            long startA = startG * 3;

            byte[] pixelData = new byte[numPixels * 4];
            int index = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {                   
                    Pixel p = imageFile.Surface[x, y];
                    
                    pixelData[index] = p.R;
                    pixelData[index + startG] = p.G;
                    pixelData[index + startB] = p.B;
                    pixelData[index + startA] = p.A;
                    
                    index++;
                }
            }
            writer.Write(pixelData);
            writer.Flush();

            pixelData = null;
        }
    }

    /// <summary>
    /// On a little-endian host, reversing a value's bytes before the base little-endian write
    /// yields big-endian output; for example, short 1005 (0x03ED) is stored as 03 ED. Byte and
    /// array writes go straight through the base methods.
    /// </summary>
    public class ReverseWriter : BinaryWriter
    {
        public ReverseWriter(Stream stream) :
            base(stream)
        {
        }

        public unsafe override void Write(short val)
        {
            this.SwapBytes((byte*)&val, 2);
            base.Write(val);
            base.Flush();
        }

        public unsafe override void Write(int val)
        {
            this.SwapBytes((byte*)&val, 4);
            base.Write(val);
            base.Flush();
        }

        public unsafe override void Write(uint val)
        {
            this.SwapBytes((byte*)&val, 4);
            base.Write(val);
            base.Flush();
        }

        /// <summary>
        /// Swaps bytes in place from both ends toward the middle; for 4 bytes, it swaps 0 with 3
        /// and 1 with 2.
        /// </summary>
        private unsafe void SwapBytes(byte* data, int nLength)
        {
            for (long i = 0; i < nLength / 2; i++)
            {
                byte temp = *(byte*)((long)data + i);
                *(byte*)((long)data + i) = *(byte*)((long)data + (nLength - i - 1));
                *(byte*)((long)data + (nLength - i - 1)) = temp;
            }
        }

        /// <summary>
        /// Writes a string in pascal format
        /// byte length
        /// x bytes str
        /// </summary>
        /// <param name="s"></param>
        public void WritePascalString(string s)
        {
            // Truncation counts characters, while the length byte holds the number of bytes that
            // Encoding.Default produces.
            if (s.Length > 255)
                s = s.Substring(0, 255);

            byte[] name = System.Text.Encoding.Default.GetBytes(s);

            long startPos = this.BaseStream.Position;

            this.Write((byte)name.Length);
            this.Write(name);
            long curPos = this.BaseStream.Position;

            // Seeks back and rewrites the length byte from the distance measured after the name,
            // then returns to the end so that later writes append.
            this.BaseStream.Position = startPos;
            this.Write((byte)(curPos - startPos - 1));
            this.BaseStream.Position = curPos;
            this.Flush();
        }
    }

    /// <summary>
    /// Reserves a four-byte length field on construction and back-fills it on Dispose with the
    /// number of bytes written since, so it wraps a section's content in a using block.
    /// </summary>
    class LengthWriter : IDisposable
    {
        long m_lengthPosition = -1;
        long m_startPosition;
        ReverseWriter m_writer;

        public LengthWriter(ReverseWriter writer)
        {
            this.m_writer = writer;
            this.m_lengthPosition = this.m_writer.BaseStream.Position;
            // The placeholder is a uint, so the later fill overwrites exactly these four bytes.
            uint length = 0;
            this.m_writer.Write(length);
            this.m_startPosition = this.m_writer.BaseStream.Position;
        }

        public void Write()
        {
            // m_lengthPosition is reset to -1 after the first fill, so calling Write or Dispose
            // again does nothing.
            if (this.m_lengthPosition != -1)
            {
                long pos = this.m_writer.BaseStream.Position;
                this.m_writer.BaseStream.Position = this.m_lengthPosition;
                // The stored length excludes the field itself; for example, the image resources
                // block stores 28.
                uint length = (uint)(pos - this.m_startPosition);
                this.m_writer.Write(length);
                this.m_writer.BaseStream.Position = pos;
                this.m_lengthPosition = -1;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Write();
        }

        #endregion
    }
}
