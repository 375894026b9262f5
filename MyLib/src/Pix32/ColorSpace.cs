/*
 * Converts float colors between RGB and HSL, HSV and CMYK on a 0..1 scale, with computed hues
 * wrapped into 0..1. It also computes weighted intensity and converts colors to and from hex
 * strings. HslToRgb samples HueToColorValue once per channel at hue offsets of +1/3, 0 and -1/3.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Globalization;

namespace MyLib.Pix32
{
    public static class ColorSpace
    {
        public static void RgbToHsl(float r, float g, float b, out float h, out float s, out float l)
        {
            float max = Math.Max(Math.Max(r, g), b);
            float min = Math.Min(Math.Min(r, g), b);

            l = (max + min) / 2;

            // Gray has no hue or saturation. Returning here also avoids dividing by d = 0.
            if (max == min)
            {
                h = 0;
                s = 0;
                return;
            }

            float d = max - min;

            // Saturation divides the range by the room on the nearer side of lightness. For max
            // 0.8 and min 0.4, l is 0.6, so s = 0.4 / 0.8 = 0.5.
            if (l < 0.5)
            {
                s = d / (max + min);
            }
            else
            {
                s = d / (2 - max - min);
            }

            // Hue is counted in sixths from whichever channel is largest. r=1, g=0, b=0.5 gives
            // -0.5, which becomes -1/12 after dividing by 6 and is wrapped to 11/12.
            if (r == max)
            {
                h = (g - b) / d;
            }
            else if (g == max)
            {
                h = 2 + (b - r) / d;
            }
            else
            {
                h = 4 + (r - g) / d;
            }

            h /= 6;

            if (h < 0)
            {
                h += 1;
            }
        }

        static float HueToColorValue(float h, float m1, float m2)
        {
            // Wraps any hue into 0..1, so the ±1/3 offsets from HslToRgb land back on the wheel.
            h -= (float)Math.Floor(h);
            float v;

            // Rises from m1 to m2 over the first sixth, holds m2 until one half, falls back until
            // two thirds, then stays at m1.
            if (6 * h < 1)
            {
                v = m1 + (m2 - m1) * h * 6;
            }
            else if (2 * h < 1)
            {
                v = m2;
            }
            else if (3 * h < 2)
            {
                v = m1 + (m2 - m1) * (2.0f / 3 - h) * 6;
            }
            else
            {
                v = m1;
            }

            return v;
        }

        public static void HslToRgb(float h, float s, float l, out float r, out float g, out float b)
        {
            if (s == 0)
            {
                r = g = b = l;
                return;
            }

            float m1, m2;

            if (l <= 0.5)
            {
                m2 = l * (1 + s);
            }
            else
            {
                m2 = (float)(l + s - l * s);
            }

            // m1 and m2 are the lowest and highest channel values. For h=0, s=1, l=0.5 they are 0
            // and 1, and samples at 1/3, 0 and 2/3 give r=1, g=0, b=0.
            m1 = 2 * l - m2;

            r = HueToColorValue(h + 1.0f / 3, m1, m2);
            g = HueToColorValue(h, m1, m2);
            b = HueToColorValue(h - 1.0f / 3, m1, m2);
        }

        public static void RgbToHsv(float r, float g, float b, out float h, out float s, out float v)
        {
            float min = Math.Min(r, Math.Min(g, b));
            v = Math.Max(r, Math.Max(g, b));
            float d = v - min;

            // Black has v = 0, so s is set to 0 instead of dividing by zero. The s == 0 check
            // below then also zeroes the hue.
            if (v == 0)
            {
                s = 0;
            }
            else
            {
                s = d / v;
            }

            if (s == 0)
            {
                h = 0;
                return;
            }

            if (r == v)
            {
                h = (g - b) / d;
            }
            else if (g == v)
            {
                h = 2 + (b - r) / d;
            }
            else
            {
                h = 4 + (r - g) / d;
            }

            h /= 6;

            if (h < 0)
            {
                h++;
            }
        }

        public static void HsvToRgb(float h, float s, float v, out float r, out float g, out float b)
        {
            if (s == 0)
            {
                r = g = b = v;
                return;
            }

            h -= (float)Math.Floor(h);
            // Splits the wheel into six sectors, with f the position inside one. h=0.25 gives
            // sector 1 and f=0.5, so with s=v=1 the result is r=0.5, g=1, b=0.
            h *= 6;
            float f = h - (int)h;

            // a is the lowest channel, c falls across a sector and d rises.
            float a = v * (1 - s);
            float c = v * (1 - s * f);
            float d = v * (1 - s * (1 - f));

            switch ((int)h)
            {
                case 0:
                    r = v;
                    g = d;
                    b = a;
                    break;

                case 1:
                    r = c;
                    g = v;
                    b = a;
                    break;

                case 2:
                    r = a;
                    g = v;
                    b = d;
                    break;

                case 3:
                    r = a;
                    g = c;
                    b = v;
                    break;

                case 4:
                    r = d;
                    g = a;
                    b = v;
                    break;

                default:
                    r = v;
                    g = a;
                    b = c;
                    break;
            }
        }

        public static void RgbToCmyk(float r, float g, float b, out float c, out float m, out float y, out float k)
        {
            c = 1 - r;
            m = 1 - g;
            y = 1 - b;

            k = Math.Min(c, Math.Min(m, y));

            // Pure black has k = 1 and would divide by zero, so c, m and y are set to 0 instead.
            if (k < 1)
            {
                c = (c - k) / (1 - k);
                m = (m - k) / (1 - k);
                y = (y - k) / (1 - k);
            }
            else
            {
                c = m = y = 0;
            }
        }

        public static void CmykToRgb(float c, float m, float y, float k, out float r, out float g, out float b)
        {
            // Each channel equals (1 - ink)(1 - k), clamped only from below.
            float d = 1 - (c * (1 - k) + k);
            if (d >= 0)
            {
                r = d;
            }
            else
            {
                r = 0;
            }

            d = 1 - (m * (1 - k) + k);
            if (d >= 0)
            {
                g = d;
            }
            else
            {
                g = 0;
            }

            d = 1 - (y * (1 - k) + k);
            if (d >= 0)
            {
                b = d;
            }
            else
            {
                b = 0;
            }
        }

        public static float GetIntensity(float r, float g, float b)
        {
            return r * 0.30f + g * 0.59f + b * 0.11f;
        }

        /// <summary>
        /// Weights 77, 151 and 28 sum to 256, so the shift keeps white at 255.
        /// </summary>
        public static byte GetIntensity(Color c)
        {
            return (byte)((c.R * 77 + c.G * 151 + c.B * 28) >> 8);
        }

        public static string ToHtml(Color color)
        {
            // Drops the alpha byte and pads to six hex digits, so opaque red gives #FF0000.
            return string.Format("#{0:X6}", color.ToArgb() & 0xffffff);
        }

        public static Color FromHtml(string html)
        {
            html = html.TrimStart();

            if (html.Length > 0 && html[0] == '#')
            {
                html = html.Substring(1);
            }

            int color;

            // Digits are read as one plain hex number, not expanded, so #FFF gives R=0, G=15,
            // B=255. Alpha is always forced to 255, and text that fails to parse gives black.
            if (Int32.TryParse(html, NumberStyles.HexNumber, null, out color))
            {
                return Color.FromArgb(color | unchecked((int)0xff000000));
            }
            else
            {
                return Color.Black;
            }
        }
    }
}
