/*
 * PixelBlender subclasses each combine one source pixel with one destination pixel and return the
 * result. BlendFilter holds one instance and calls Blend for every pixel. Both pixels arrive by
 * value, so the blender edits its own copy of dp and the caller decides where to store the result.
 * Most blenders have a fast path for an opaque destination, where only colour changes. Their
 * general path computes an "over"-style alpha and weights each colour channel by its effective
 * alpha.
 */
namespace MyLib.Pix32
{
	/// <summary>
	/// 描画モードによる画素の演算を提供します。
	/// </summary>
	internal abstract class PixelBlender
	{
		public abstract Pixel Blend(Pixel src, Pixel dst);
	}

	internal class NormalBlender : PixelBlender {
		/// <summary>
		/// Opaque destination example: sp.A=128, sp.R=200, dp.R=100 gives 128*100/255 = 50, plus
		/// 100 = 150. General path example: dp.A=100, sp.A=100 gives dp_a = 100*155/255 = 60 and A
		/// = 160, so each channel becomes (dst*60 + src*100)/160.
		/// </summary>
		public override Pixel Blend(Pixel sp, Pixel dp)
		{
			// When both pixels are fully transparent, the destination is returned as is, colour
			// bytes included.
			if (sp.A == 0 && dp.A == 0)
			{
				return dp;
			}

			if (dp.A == 255)
			{
				dp.R = (byte)(sp.A * (sp.R - dp.R) / 255 + dp.R);
				dp.G = (byte)(sp.A * (sp.G - dp.G) / 255 + dp.G);
				dp.B = (byte)(sp.A * (sp.B - dp.B) / 255 + dp.B);
				return dp;
			}
			else
			{
				int dp_a = dp.A;
        
				dp_a = (dp_a * (255 - sp.A)) / 255;

				dp.A = (byte)(dp_a + sp.A);
				if (dp.A != 0)
				{
					dp.R = (byte)((dp.R * dp_a + sp.R * sp.A) / dp.A);
					dp.G = (byte)((dp.G * dp_a + sp.G * sp.A) / dp.A);
					dp.B = (byte)((dp.B * dp_a + sp.B * sp.A) / dp.A);
				}
				return dp;
			}
		}
	}
	/// <summary>
	/// Uses the same arithmetic as NormalBlender. The early return guarantees the new alpha at the
	/// division is at least 1: if sp.A is 0, then dp_a equals dp.A, which is non-zero here.
	/// </summary>
	internal class PigmentBlendBlender : PixelBlender {
		public override Pixel Blend(Pixel sp, Pixel dp)
		{
			if (sp.A == 0 && dp.A == 0)
			{
				return dp;
			}

			if (dp.A == 255)
			{
				dp.R = (byte)(sp.A * (sp.R - dp.R) / 255 + dp.R);
				dp.G = (byte)(sp.A * (sp.G - dp.G) / 255 + dp.G);
				dp.B = (byte)(sp.A * (sp.B - dp.B) / 255 + dp.B);
				return dp;
			}
			else
			{
				int dp_a = dp.A;

				dp_a = (dp_a * (255 - sp.A)) / 255;
				dp.A = (byte)(dp_a + sp.A);
				dp.R = (byte)((dp.R * dp_a + sp.R * sp.A) / dp.A);
				dp.G = (byte)((dp.G * dp_a + sp.G * sp.A) / dp.A);
				dp.B = (byte)((dp.B * dp_a + sp.B * sp.A) / dp.A);
				return dp;
			}
		}
	}

	/// <summary>
	/// Mixes colour exactly as NormalBlender does but never changes dp.A. In the general path, a
	/// serves only as the weight divisor.
	/// </summary>
	internal class NormalPreserveAlphaBlender : PixelBlender {
		public override Pixel Blend(Pixel sp, Pixel dp)
		{
			if (dp.A == 255)
			{
				dp.R = (byte)(sp.A * (sp.R - dp.R) / 255 + dp.R);
				dp.G = (byte)(sp.A * (sp.G - dp.G) / 255 + dp.G);
				dp.B = (byte)(sp.A * (sp.B - dp.B) / 255 + dp.B);
				// Truncation can leave a full-intensity channel one short. For example, sp.A=254,
				// sp.R=255, dp.R=0 gives 254, which is raised to 255 here. A channel that is
				// genuinely 254 is raised as well.
				dp.R = (dp.R == 254)? (byte)255: dp.R;
				dp.G = (dp.G == 254)? (byte)255: dp.G;
				dp.B = (dp.B == 254)? (byte)255: dp.B;
				return dp;
			}
			else
			{
				int dp_a = dp.A;

				dp_a = (dp_a * (255 - sp.A)) / 255;

				int a = dp_a + sp.A;
				// When both alphas are 0, the destination colour is left untouched.
				if (a != 0)
				{
					dp.R = (byte)((dp.R * dp_a + sp.R * sp.A) / a);
					dp.G = (byte)((dp.G * dp_a + sp.G * sp.A) / a);
					dp.B = (byte)((dp.B * dp_a + sp.B * sp.A) / a);
				}
				return dp;
			}
		}
	}

	/// <summary>
	/// Paints the source underneath the destination. A transparent destination returns the source
	/// itself. An opaque source gets the destination colour mixed over it, weighted by the
	/// destination alpha.
	/// </summary>
	internal class BehindBlender : PixelBlender {
		public override Pixel Blend(Pixel sp, Pixel dp)
		{
			if (dp.A == 0) return sp;

			if (sp.A == 255)
			{
				int r = dp.A * (dp.R - sp.R) / 255 + sp.R;
				int g = dp.A * (dp.G - sp.G) / 255 + sp.G;
				int b = dp.A * (dp.B - sp.B) / 255 + sp.B;
				return new Pixel(r, g, b);
			}

			int sp_a_temp = sp.A; //一時的なsp.A
			// The share of the source that shows through the destination. Since dp.A is at least 1
			// here, a below is at least 1.
			sp_a_temp = sp_a_temp * (255 - dp.A) / 255;

			int a = (sp_a_temp + dp.A);
			int R = (sp.R * sp_a_temp + dp.R * dp.A) / a;
			int G = (sp.G * sp_a_temp + dp.G * dp.A) / a;
			int B = (sp.B * sp_a_temp + dp.B * dp.A) / a;

			return new Pixel(a, R, G, B);
		}
	}

	/// <summary>
	/// With an opaque destination, spa = sp.A+1 lies in 1..256, and the factor
	/// 256-spa+(c*spa&gt;&gt;8) moves from 256 (no change) to about the source channel. For
	/// example, sp.A=255, sp.R=128, dp.R=200 gives (128*200)&gt;&gt;8 = 100.
	/// </summary>
	internal class MultiplyBlender : PixelBlender
	{
		public override Pixel Blend(Pixel sp, Pixel dp)
		{
			if (sp.A == 0) return dp;

			if (dp.A == 255)
			{
				int spa = sp.A + 1;
				dp.R = (byte)(((256 - spa + ((sp.R * spa) >> 8)) * dp.R) >> 8);
				dp.G = (byte)(((256 - spa + ((sp.G * spa) >> 8)) * dp.G) >> 8);
				dp.B = (byte)(((256 - spa + ((sp.B * spa) >> 8)) * dp.B) >> 8);
				return dp;
			}
			// The union of the two coverages: 128 and 128 give 128+128-64 = 192. Since sp.A is at
			// least 1 here, outa is too, and the divisor outa255 is non-zero.
			int outa = dp.A + sp.A - (dp.A * sp.A / 255);
			int outa255 = outa * 255;
			int spa2 = (255 - sp.A) * dp.A;
			int dpa = 255 - dp.A;
			return new Pixel
			{
				A = (byte)(outa),
				R = (byte)((spa2 * dp.R + (dpa + dp.R * dp.A / 255) * sp.A * sp.R) / outa255),
				G = (byte)((spa2 * dp.G + (dpa + dp.G * dp.A / 255) * sp.A * sp.G) / outa255),
				B = (byte)((spa2 * dp.B + (dpa + dp.B * dp.A / 255) * sp.A * sp.B) / outa255)
			};
		}
	}
}
