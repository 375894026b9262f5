/*
 * Source alpha scales down destination alpha (200 under 128 gives 200*127/255 = 99), and alpha 0
 * returns Pixel.Empty.
 */
namespace MyLib.Pix32
{
    class EraseBlender : PixelBlender
    {
        public override Pixel Blend(Pixel src, Pixel dst)
        {
            if (src.A == 0)
            {
                return dst;
            }

            dst.A = (byte)((int)dst.A * (255 - src.A) / 255);

            if (dst.A == 0)
            {
                return Pixel.Empty;
            }

            return dst;
        }
    }
}
