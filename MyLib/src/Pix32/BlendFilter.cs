/*
 * Composites a source layer onto a destination surface one pixel at a time, using the PixelBlender
 * chosen through the BlendMode property. Setting BlendMode replaces the blender instance, and
 * every Blend overload forwards each pixel pair to it. The pointer overloads walk one row, first
 * scaling the source alpha by the layer opacity when that opacity is below 1. ApplyCore and Apply
 * run one parallel task per destination row, and each task writes only its own row. The last Apply
 * overload copies a clipped source region into the destination and then blends a single colour
 * over it.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace MyLib.Pix32
{
	/// <summary>
	/// Values count up from 0 in declaration order. Buildup and ErasePreserveAlpha have no blender
	/// of their own and reuse the Multiply and NormalPreserveAlpha blenders.
	/// </summary>
	public enum BlendMode : int
	{
			Normal = 0,
		    Multiply,
		    Screen,
		    Behind,
		    Overlay,
		    ReverseOut,
		    Darker,
		    Lighter,
		    Difference,
		    Colorize,
		    Brightness,
		    Dissolve,
		    Erase,
			NormalPreserveAlpha,
			PigmentBlend,
			Buildup,
			ErasePreserveAlpha
    }

	public class BlendFilter : Filter
	{
		/// <summary>
		/// Layer opacity from 0 to 1. At exactly 1 the source alpha is used unchanged and the
		/// cheaper loops are taken.
		/// </summary>
		float sourceLayerAlpha = 1;
		public float SourceLayerAlpha
		{
			get { return this.sourceLayerAlpha; }
			set { this.sourceLayerAlpha = MathX.Saturate(value); }
		}

		BlendMode mode;
		public BlendMode BlendMode {
			get { return mode; }
			set
			{
				// Setting the current mode again keeps the existing blender instead of allocating
				// a new one.
				if (mode == value) return;
				mode = value;
				switch (mode)
				{
					case BlendMode.Normal: pixelBlender = new NormalBlender(); break;
					case BlendMode.Multiply: pixelBlender = new MultiplyBlender(); break;
					case BlendMode.Screen: pixelBlender = new ScreenBlender(); break;
					case BlendMode.Behind: pixelBlender = new BehindBlender(); break;
					case BlendMode.Overlay: pixelBlender = new OverlayBlender(); break;
					case BlendMode.ReverseOut: pixelBlender = new ReverseOutBlender(); break;
					case BlendMode.Darker: pixelBlender = new DarkerBlender(); break;
					case BlendMode.Lighter: pixelBlender = new LighterBlender(); break;
					case BlendMode.Difference: pixelBlender = new DifferenceBlender(); break;
					case BlendMode.Colorize: pixelBlender = new ColorizeBlender(); break;
					case BlendMode.Brightness: pixelBlender = new BrightnessBlender(); break;
					case BlendMode.Dissolve: pixelBlender = new DissolveBlender(); break;
					case BlendMode.Erase: pixelBlender = new EraseBlender(); break;
					case BlendMode.NormalPreserveAlpha: pixelBlender = new NormalPreserveAlphaBlender(); break;
					case BlendMode.PigmentBlend: pixelBlender = new PigmentBlendBlender(); break;
					// Build-up strokes darken where they overlap, as multiply does.
					case BlendMode.Buildup: pixelBlender = new MultiplyBlender(); break;
					// The eraser on an opaque layer paints its colour (the second colour) and keeps
					// the alpha, as clearing an opaque layer does.
					case BlendMode.ErasePreserveAlpha: pixelBlender = new NormalPreserveAlphaBlender(); break;
					// Any value outside the declared members, such as an arbitrary int cast to
					// BlendMode, throws here.
					default: throw new NotImplementedException();
				}
			}
		}

		/// <summary>
		/// Starts as NormalBlender to match the mode field's default of Normal (0). Because the
		/// setter returns early on an equal value, assigning Normal on a fresh filter keeps this
		/// instance.
		/// </summary>
		PixelBlender pixelBlender = new NormalBlender();

		public BlendFilter() { }

		public Pixel Blend(Pixel src, Pixel dst)
		{
			return this.pixelBlender.Blend(src, dst);
		}

		/// <summary>
		/// Blends length pixels from src into dst in place, advancing both pointers together. The
		/// caller must ensure both rows hold at least length pixels.
		/// </summary>
		public unsafe void Blend(Pixel* src, Pixel* dst, int length)
		{
			var d = dst;
			var s = src;
			if (this.sourceLayerAlpha == 1)
			{
				for (; length > 0; length--)
				{
					*d = this.pixelBlender.Blend(*s, *d);
					s++; d++;
				}
			}
			else
			{
				// Converts the opacity to fixed point out of 256. With opacity 0.5 this gives 128,
				// so a source alpha of 200 becomes (200*128)>>8 = 100.
				int sourceLayerAlpha256 = (int)(256.0f * this.sourceLayerAlpha);
				for (; length > 0; length--)
				{
					// Works on a copy so the source row itself is left unmodified.
					Pixel src1 = *s;
					src1.A = (byte)((src1.A * sourceLayerAlpha256) >> 8);
					*d = this.pixelBlender.Blend(src1, *d);
					s++; d++;
				}
			}
		}

		/// <summary>
		/// Blends one constant colour over a destination row. The alpha is scaled once, outside the
		/// loop, because the colour never changes.
		/// </summary>
		unsafe void Blend(Pixel src, Pixel* dst, int length)
		{
			var d = dst;
			if (this.sourceLayerAlpha == 1)
			{
				for (; length > 0; length--)
				{
					*d = this.pixelBlender.Blend(src, *d);
					d++;
				}
			}
			else
			{
				int sourceLayerAlpha256 = (int)(256.0f * this.sourceLayerAlpha);

				Pixel src1 = src;
				src1.A = (byte)((src1.A * sourceLayerAlpha256) >> 8);
				
				for (; length > 0; length--)
				{
					*d = this.pixelBlender.Blend(src1, *d);
					d++;
				}
			}
		}
        
		/// <summary>
		/// Each destination row i is paired with source row i over dst.Width pixels, so src must be
		/// at least as wide and as tall as dst.
		/// </summary>
		protected unsafe override void ApplyCore(Surface src, Surface dst)
		{
			System.Threading.Tasks.Parallel.For(0, dst.Height, i =>
			{
				Blend(src[i], dst[i], dst.Width);
			});
		}

		/// <summary>
		/// Blends the same colour over every pixel of dst, one parallel task per row.
		/// </summary>
		public unsafe void Apply(Pixel src, Surface dst)
		{
			System.Threading.Tasks.Parallel.For(0, dst.Height, i =>
			{
				Blend(src, dst[i], dst.Width);
			});
		}

		/// <summary>
		/// When SurfaceHelper.GetValidSurfaces returns false, nothing is drawn. Otherwise the
		/// destination region is first overwritten by the source region, so its earlier content
		/// there is replaced before srcPixel is blended on top.
		/// </summary>
		public void Apply(Pixel srcPixel, Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
		{
			Surface srcSub, dstSub;
			if (!SurfaceHelper.GetValidSurfaces(src, srcOffset, dst, dstDirtyRect, out srcSub, out dstSub)) return;

			dstSub.CopyFrom(srcSub);
			this.Apply(srcPixel, dstSub);
		}
	}
}
