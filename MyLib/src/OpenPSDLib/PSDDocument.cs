using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using MyLib.Pix32;

namespace MyLib.OpenPSDLib.Photoshop
{
	/// <summary>
	/// Reads the layers of an 8-bit RGB PSD file (with or without a transparency channel) in the
	/// section order the format defines: header, colour mode data, image resources, then the
	/// layer and mask info. The merged image after it is read, as the one layer, only when no layer
	/// has pixels (a flat file). All multi-byte integers are big-endian. A file that is cut short
	/// throws EndOfStreamException; a file of another kind throws InvalidDataException or
	/// NotSupportedException. Either way nothing is returned.
	/// </summary>
	public class PSDDocument
	{
		public int Columns { get; private set; }
		public int Rows { get; private set; }

		/// <summary>
		/// Keyed by the layer's index in the file, bottom layer first; Values keep that order.
		/// </summary>
		public Dictionary<int, PSDLayer> Layers { get; private set; }

		private int channels;

		public PSDDocument(string fileName)
		{
			Layers = new Dictionary<int, PSDLayer>();
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			using (BinaryReader reader = new BinaryReader(fs))
			{
				LoadHeader(reader);

				// colour mode data, then image resources: neither is needed for RGB layers
				Skip(reader, ReadInt32(reader));
				Skip(reader, ReadInt32(reader));

				int length = ReadInt32(reader);    // layer and mask info section
				long imageStart = reader.BaseStream.Position + length;
				if (length != 0)
					LoadLayerAndMaskInfo(reader);

				// A flat file (only a Background) keeps its pixels in the merged image alone.
				if (Layers.Count == 0)
				{
					Skip(reader, imageStart - reader.BaseStream.Position);
					LoadMergedImage(reader);
				}
			}
		}

		/// <summary>
		/// 26 bytes: "8BPS", version 1, 6 reserved bytes, channels, rows, columns, depth, mode.
		/// </summary>
		private void LoadHeader(BinaryReader reader)
		{
			if (ReadString(reader, 4) != "8BPS" || ReadInt16(reader) != 1)
				throw new InvalidDataException("The file is not a PSD file.");
			Skip(reader, 6);
			channels = ReadInt16(reader);
			Rows = ReadInt32(reader);
			Columns = ReadInt32(reader);
			short depth = ReadInt16(reader);
			short mode = ReadInt16(reader);
			// 3 = RGB colour mode
			if (depth != 8 || mode != 3 || channels < 3)
				throw new NotSupportedException("Only 8-bit RGB PSD files are supported.");
		}

		private void LoadLayerAndMaskInfo(BinaryReader reader)
		{
			if (ReadInt32(reader) == 0)    // layer info length
				return;

			// A negative count means the first alpha channel holds the merged transparency;
			// its absolute value is the number of layers.
			int numLayers = Math.Abs((int)ReadInt16(reader));

			PSDLayer[] layers = new PSDLayer[numLayers];
			short[][] channelIds = new short[numLayers][];
			int[][] channelLengths = new int[numLayers][];

			// layer records
			for (int i = 0; i < numLayers; i++)
			{
				PSDLayer layer = new PSDLayer();
				int top = ReadInt32(reader);
				int left = ReadInt32(reader);
				int bottom = ReadInt32(reader);
				int right = ReadInt32(reader);
				layer.Rectangle = Rectangle.FromLTRB(left, top, right, bottom);

				// channel id (-1 = transparency, 0 = R, 1 = G, 2 = B) and data length, which
				// includes the 2-byte compression field
				int numChannels = ReadInt16(reader);
				channelIds[i] = new short[numChannels];
				channelLengths[i] = new int[numChannels];
				for (int c = 0; c < numChannels; c++)
				{
					channelIds[i][c] = ReadInt16(reader);
					channelLengths[i][c] = ReadInt32(reader);
				}

				if (ReadString(reader, 4) != "8BIM")
					throw new InvalidDataException("The PSD layer record is invalid.");
				layer.BlendModeKey = ReadString(reader, 4);
				layer.Opacity = ReadByte(reader);
				ReadByte(reader);                       // clipping
				byte flags = ReadByte(reader);
				layer.Visible = (flags & 2) == 0;       // bit 1 set = hidden
				ReadByte(reader);                       // filler

				// extra data: layer mask data, blending ranges, then the name as a Pascal string
				// padded to a multiple of 4; any additional layer information after it is skipped
				int extraLength = ReadInt32(reader);
				long extraEnd = reader.BaseStream.Position + extraLength;
				Skip(reader, ReadInt32(reader));
				Skip(reader, ReadInt32(reader));
				int nameLength = ReadByte(reader);
				layer.Name = Encoding.Default.GetString(ReadBytes(reader, nameLength));
				Skip(reader, extraEnd - reader.BaseStream.Position);

				layers[i] = layer;
			}

			// channel image data, layer by layer in the order of the records
			for (int i = 0; i < numLayers; i++)
			{
				PSDLayer layer = layers[i];
				int width = layer.Rectangle.Width;
				int height = layer.Rectangle.Height;
				byte[][] planes = new byte[4][];    // A, R, G, B

				// a record with an empty rectangle (group marker, empty layer) has no pixels: its
				// channel data is only read past
				bool empty = width == 0 || height == 0;

				for (int c = 0; c < channelIds[i].Length; c++)
				{
					byte[] data = ReadBytes(reader, channelLengths[i][c]);
					int id = channelIds[i][c];
					// other ids (user mask -2, ...) are not part of the layer pixels
					if (id >= -1 && id <= 2 && !empty)
						planes[id + 1] = DecodeChannel(data, width, height);
				}
				if (empty)
					continue;

				if (planes[1] == null || planes[2] == null || planes[3] == null)
					throw new InvalidDataException("The PSD layer has no RGB channels.");

				layer.Bitmap = ToBitmap(planes, width, height);

				Layers.Add(i, layer);
			}
		}

		/// <summary>
		/// The merged image: the compression field, for RLE the row byte counts of all channels,
		/// then the channels one after another: R, G, B and, from the 4th, the transparency. Each
		/// channel is laid out again as a layer channel for DecodeChannel.
		/// </summary>
		private void LoadMergedImage(BinaryReader reader)
		{
			short compression = ReadInt16(reader);
			int countsLength = compression == 1 ? Rows * 2 : 0;
			byte[] counts = ReadBytes(reader, channels * countsLength);
			byte[][] planes = new byte[4][];    // A, R, G, B

			for (int c = 0; c < Math.Min(channels, 4); c++)
			{
				int length = Rows * Columns;
				if (compression == 1)
				{
					length = 0;
					for (int k = c * countsLength; k < (c + 1) * countsLength; k += 2)
						length += (counts[k] << 8) | counts[k + 1];
				}
				byte[] data = new byte[2 + countsLength + length];
				data[0] = (byte)(compression >> 8);
				data[1] = (byte)compression;
				Array.Copy(ReadBytes(reader, length), 0, data, 2 + countsLength, length);
				// R, G, B, A go to planes 1, 2, 3, 0
				planes[(c + 1) % 4] = DecodeChannel(data, Columns, Rows);
			}

			PSDLayer layer = new PSDLayer();
			layer.Rectangle = new Rectangle(0, 0, Columns, Rows);
			layer.Name = "Background";
			layer.Opacity = 255;
			layer.Visible = true;
			layer.BlendModeKey = "norm";
			layer.Bitmap = ToBitmap(planes, Columns, Rows);
			Layers.Add(0, layer);
		}

		/// <summary>
		/// The pixels go straight into the locked bitmap bits, so no colour is rounded through a
		/// premultiplied copy where alpha is below 255. planes are A (null: opaque), R, G, B.
		/// </summary>
		private static Bitmap ToBitmap(byte[][] planes, int width, int height)
		{
			Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			using (BitmapSurface surface = BitmapSurface.LockBits(bitmap, ImageLockMode.WriteOnly))
			{
				int index = 0;
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						int a = planes[0] == null ? 255 : planes[0][index];
						surface[x, y] = new Pixel(a, planes[1][index], planes[2][index], planes[3][index]);
						index++;
					}
				}
			}
			return bitmap;
		}

		/// <summary>
		/// data starts with the compression field: 0 = raw, rows one after another; 1 = RLE, a
		/// 2-byte byte count per row, then PackBits-packed rows.
		/// </summary>
		private static byte[] DecodeChannel(byte[] data, int width, int height)
		{
			if (data.Length < 2)
				throw new EndOfStreamException();
			int compression = (data[0] << 8) | data[1];
			byte[] plane = new byte[width * height];

			if (compression == 0)
			{
				if (data.Length - 2 < plane.Length)
					throw new EndOfStreamException();
				Array.Copy(data, 2, plane, 0, plane.Length);
				return plane;
			}
			if (compression != 1)
				throw new NotSupportedException("The PSD channel compression is not supported.");

			// The rows are packed one after another, so they can be unpacked as one run; the row
			// byte counts are only skipped.
			int src = 2 + height * 2;
			int dst = 0;
			while (dst < plane.Length)
			{
				if (src >= data.Length)
					throw new EndOfStreamException();
				int n = (sbyte)data[src++];
				if (n >= 0)
				{
					// n + 1 literal bytes
					if (src + n + 1 > data.Length || dst + n + 1 > plane.Length)
						throw new InvalidDataException("The PSD channel data is invalid.");
					Array.Copy(data, src, plane, dst, n + 1);
					src += n + 1;
					dst += n + 1;
				}
				else if (n != -128)
				{
					// the next byte repeated 1 - n times
					if (src >= data.Length || dst + 1 - n > plane.Length)
						throw new InvalidDataException("The PSD channel data is invalid.");
					byte value = data[src++];
					for (int k = 0; k < 1 - n; k++)
						plane[dst++] = value;
				}
			}
			return plane;
		}

		private static byte[] ReadBytes(BinaryReader reader, int count)
		{
			byte[] bytes = reader.ReadBytes(count);
			if (bytes.Length != count)
				throw new EndOfStreamException();
			return bytes;
		}

		private static void Skip(BinaryReader reader, long count)
		{
			Stream s = reader.BaseStream;
			if (count < 0 || s.Position + count > s.Length)
				throw new EndOfStreamException();
			s.Position += count;
		}

		private static byte ReadByte(BinaryReader reader)
		{
			return ReadBytes(reader, 1)[0];
		}

		private static short ReadInt16(BinaryReader reader)
		{
			byte[] b = ReadBytes(reader, 2);
			return (short)((b[0] << 8) | b[1]);
		}

		private static int ReadInt32(BinaryReader reader)
		{
			byte[] b = ReadBytes(reader, 4);
			return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
		}

		private static string ReadString(BinaryReader reader, int length)
		{
			return Encoding.ASCII.GetString(ReadBytes(reader, length));
		}
	}
}
