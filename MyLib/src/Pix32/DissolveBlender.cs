/*
 * Dissolve blend: a partly transparent source pixel is either drawn fully opaque or left out, at
 * random.
 */
using System;

namespace MyLib.Pix32
{
    class DissolveBlender : PixelBlender
    {
        static Random random = new Random();

        public override Pixel Blend(Pixel sp, Pixel dp)
        {
            if (sp.A == 0)
            {
                return dp;
            }
            else if (sp.A == 255)
            {
                return sp;
            }
            else if (random.Next(256) < sp.A)
            {
                return new Pixel(255, sp.R, sp.G, sp.B);
            }
            else
            {
                return dp;
            }
        }
    }
}
