using System;
using System.Drawing;
using MyLib.Pix32;
using MyLib.Pix32.Effects;
using Xunit;

namespace PainterTests
{
    /// <summary>
    /// The Effect menu (004 Effects): each effect's Apply called as MainForm.EffectOperation's
    /// preview calls it - Apply(original, Point.Empty, work, bounds) without a selection, and
    /// Apply(original, Point.Empty, work, selectionBounds, maskSurface, selectionBounds) with one -
    /// where work starts as a copy of original (Workspace.BeginEdit). Expected pixels come from
    /// each effect's definition (kernel, curve, colour rule) applied to the input; with a selection
    /// the effect sees only the selection bounds, and pixels outside the mask stay as they were.
    /// </summary>
    public class EffectTests
    {
        const int W = 9, H = 9;
        // Selection: bounds (1,1)-(7,7), of which the mask selects the columns left of x = 5.
        static readonly Rectangle SelBounds = new Rectangle(1, 1, 7, 7);
        static bool Selected(int x, int y) { return SelBounds.Contains(x, y) && x < 5; }

        // Flat (100,120,140) with one (180,60,240) pixel in the middle: the kernel effects.
        static Pixel[,] Impulse()
        {
            var img = new Pixel[H, W];
            for (int y = 0; y < H; y++) for (int x = 0; x < W; x++) img[y, x] = new Pixel(100, 120, 140);
            img[4, 4] = new Pixel(180, 60, 240);
            return img;
        }

        // Every pixel different: the per-pixel effects and Mosaic.
        static Pixel[,] Varied()
        {
            var img = new Pixel[H, W];
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    img[y, x] = new Pixel(10 + 28 * x, 20 + 26 * y, 250 - 13 * (x + y));
            return img;
        }

        static int Clamp(int v, int lo, int hi) { return v < lo ? lo : v > hi ? hi : v; }
        static int Byte(int v) { return Clamp(v, 0, 255); }

        delegate Pixel Rule(Pixel[,] img, int x, int y);

        static Rule PerPixel(Func<int, int> f) { return (img, x, y) => { Pixel p = img[y, x]; return new Pixel(255, f(p.R), f(p.G), f(p.B)); }; }

        // Kernel-weighted sum over the neighbourhood (edges repeated), divided, clamped.
        static Rule Kernel(int div, int[,] k)
        {
            return (img, x, y) =>
            {
                int n = k.GetLength(0) / 2, r = 0, g = 0, b = 0;
                for (int i = -n; i <= n; i++)
                    for (int j = -n; j <= n; j++)
                    {
                        Pixel p = img[Clamp(y + i, 0, img.GetLength(0) - 1), Clamp(x + j, 0, img.GetLength(1) - 1)];
                        int c = k[i + n, j + n];
                        r += p.R * c; g += p.G * c; b += p.B * c;
                    }
                return new Pixel(255, Byte(r / div), Byte(g / div), Byte(b / div));
            };
        }

        // Gaussian of radius 1: weights exp(-i^2/2) for |i| <= 3, normalised, in x and y.
        static double[] Blur(Pixel[,] img, int x, int y)
        {
            double sum = 0, r = 0, g = 0, b = 0;
            for (int i = -3; i <= 3; i++) sum += Math.Exp(-i * i / 2.0);
            for (int i = -3; i <= 3; i++)
                for (int j = -3; j <= 3; j++)
                {
                    Pixel p = img[Clamp(y + i, 0, img.GetLength(0) - 1), Clamp(x + j, 0, img.GetLength(1) - 1)];
                    double f = Math.Exp(-i * i / 2.0) * Math.Exp(-j * j / 2.0) / (sum * sum);
                    r += p.R * f; g += p.G * f; b += p.B * f;
                }
            return new[] { r, g, b };
        }

        static readonly Rule Gaussian = (img, x, y) =>
        {
            double[] c = Blur(img, x, y);
            return new Pixel(255, (int)Math.Round(c[0]), (int)Math.Round(c[1]), (int)Math.Round(c[2]));
        };

        // Unsharp mask, amount 50% (128/256): src + 0.5 * (src - blur).
        static readonly Rule Unsharp = (img, x, y) =>
        {
            double[] c = Blur(img, x, y);
            Pixel p = img[y, x];
            Func<int, double, int> u = (s, bl) => Byte((384 * s - 128 * (int)Math.Round(bl)) / 256);
            return new Pixel(255, u(p.R, c[0]), u(p.G, c[1]), u(p.B, c[2]));
        };

        class Case
        {
            public Func<Effect> Create;
            public bool Impulse;
            public Rule Rule;
            public int Tolerance;
        }

        static Effect WithParams(Effect e, params int[] values)
        {
            for (int i = 0; i < values.Length; i++) ((Int32Parameter)e.Parameters[i]).Value = values[i];
            return e;
        }

        static Case Get(string name)
        {
            switch (name)
            {
                case "Blur": return new Case { Create = () => new BlurEffect(), Impulse = true,
                    Rule = Kernel(16, new[,] { { 1, 2, 1 }, { 2, 4, 2 }, { 1, 2, 1 } }) };
                case "BlurMore": return new Case { Create = () => new BlurMoreEffect(), Impulse = true,
                    Rule = Kernel(64, new[,] { { 0, 1, 2, 1, 0 }, { 1, 4, 6, 4, 1 }, { 2, 6, 8, 6, 2 }, { 1, 4, 6, 4, 1 }, { 0, 1, 2, 1, 0 } }) };
                case "Sharpen": return new Case { Create = () => new SharpenEffect(), Impulse = true,
                    Rule = Kernel(8, new[,] { { -1, -1, -1 }, { -1, 16, -1 }, { -1, -1, -1 } }) };
                case "SharpenMore": return new Case { Create = () => new SharpenMoreEffect(), Impulse = true,
                    Rule = Kernel(4, new[,] { { -1, -1, -1 }, { -1, 12, -1 }, { -1, -1, -1 } }) };
                case "Glow": return new Case { Create = () => new GlowEffect(), Impulse = true,
                    Rule = Kernel(8, new[,] { { 1, 2, 2, 2, 1 }, { 2, 0, 0, 0, 2 }, { 2, 0, -20, 0, 2 }, { 2, 0, 0, 0, 2 }, { 1, 2, 2, 2, 1 } }) };
                // Radius parameter 10 = 1.0 px (default).
                case "GaussianBlur": return new Case { Create = () => new GaussianBlurEffect(), Impulse = true, Rule = Gaussian, Tolerance = 1 };
                // Radius 1.0 px, amount 50% (defaults).
                case "Unsharp": return new Case { Create = () => new UnsharpEffect(), Impulse = true, Rule = Unsharp, Tolerance = 1 };
                // Brightness +20%, contrast -50%: 0.5 * (v + 0.2 - 0.5) + 0.5.
                case "BrightnessContrast": return new Case { Create = () => WithParams(new BrightnessContrastEffect(), 20, -50),
                    Rule = PerPixel(v => (int)Math.Round((0.5 * (v / 255.0 + 0.2 - 0.5) + 0.5) * 255)) };
                // Gamma parameter 11 (1.1) over 2.2: exponent 0.5.
                case "Gamma": return new Case { Create = () => WithParams(new GammaEffect(), 11),
                    Rule = PerPixel(v => (int)Math.Round(Math.Sqrt(v / 255.0) * 255)) };
                case "Solarize": return new Case { Create = () => new SolarizeEffect(), Rule = PerPixel(v => 255 - v) };
                case "Grayscale": return new Case { Create = () => new GrayscaleEffect(), Rule = (img, x, y) =>
                    { Pixel p = img[y, x]; int l = (77 * p.R + 151 * p.G + 28 * p.B) >> 8; return new Pixel(255, l, l, l); } };
                // Hue +120 degrees: red becomes green, green blue, blue red.
                case "HueSaturation": return new Case { Create = () => WithParams(new HueSaturationEffect(), 120, 0, 0),
                    Rule = (img, x, y) => { Pixel p = img[y, x]; return new Pixel(255, p.B, p.R, p.G); } };
                // Multiply by (200,128,64): channel * c / 256.
                case "Colorize": return new Case
                {
                    Create = () => { var e = new ColorizeEffect(); ((ColorParamter)e.Parameters[0]).Value = Color.FromArgb(200, 128, 64); return e; },
                    Rule = (img, x, y) => { Pixel p = img[y, x]; return new Pixel(255, p.R * 200 >> 8, p.G * 128 >> 8, p.B * 64 >> 8); }
                };
                // Cells of 4x4 (default) take the pixel at offset 2 in the cell; the last, partial
                // cell takes the last row/column.
                case "Mosaic": return new Case { Create = () => new MosaicEffect(), Rule = (img, x, y) =>
                    img[Math.Min(y / 4 * 4 + 2, img.GetLength(0) - 1), Math.Min(x / 4 * 4 + 2, img.GetLength(1) - 1)] };
            }
            throw new ArgumentException(name);
        }

        static MemorySurface ToSurface(Pixel[,] img)
        {
            var s = new MemorySurface(img.GetLength(1), img.GetLength(0));
            for (int y = 0; y < s.Height; y++) for (int x = 0; x < s.Width; x++) s[x, y] = img[y, x];
            return s;
        }

        // The preview call of MainForm.EffectOperation; returns the work surface.
        static MemorySurface Run(Effect effect, Pixel[,] img, bool withSelection)
        {
            using (MemorySurface original = ToSurface(img))
            using (MemorySurface mask = new MemorySurface(W, H))
            {
                MemorySurface work = new MemorySurface(original);
                if (!withSelection)
                {
                    effect.Apply(original, Point.Empty, work, work.Bounds);
                }
                else
                {
                    for (int y = 0; y < H; y++) for (int x = 0; x < W; x++) mask[x, y] = Selected(x, y) ? Pixel.White : Pixel.Empty;
                    effect.Apply(original, Point.Empty, work, SelBounds, mask, SelBounds);
                }
                return work;
            }
        }

        [Theory]
        [InlineData("Blur", false)]
        [InlineData("Blur", true)]
        [InlineData("BlurMore", false)]
        [InlineData("BlurMore", true)]
        [InlineData("GaussianBlur", false)]
        [InlineData("GaussianBlur", true)]
        [InlineData("Sharpen", false)]
        [InlineData("Sharpen", true)]
        [InlineData("SharpenMore", false)]
        [InlineData("SharpenMore", true)]
        [InlineData("Unsharp", false)]
        [InlineData("Unsharp", true)]
        [InlineData("Glow", false)]
        [InlineData("Glow", true)]
        [InlineData("BrightnessContrast", false)]
        [InlineData("BrightnessContrast", true)]
        [InlineData("Colorize", false)]
        [InlineData("Colorize", true)]
        [InlineData("Gamma", false)]
        [InlineData("Gamma", true)]
        [InlineData("Grayscale", false)]
        [InlineData("Grayscale", true)]
        [InlineData("HueSaturation", false)]
        [InlineData("HueSaturation", true)]
        [InlineData("Solarize", false)]
        [InlineData("Solarize", true)]
        [InlineData("Mosaic", false)]
        [InlineData("Mosaic", true)]
        public void Effect_GivesItsPixels_OverWholeSurface_OrInsideSelectionOnly(string name, bool withSelection)
        {
            Case c = Get(name);
            Pixel[,] img = c.Impulse ? Impulse() : Varied();

            // With a selection the effect works on the selection bounds as a surface of its own.
            Rectangle area = withSelection ? SelBounds : new Rectangle(0, 0, W, H);
            var sub = new Pixel[area.Height, area.Width];
            for (int y = 0; y < area.Height; y++) for (int x = 0; x < area.Width; x++) sub[y, x] = img[area.Y + y, area.X + x];

            using (MemorySurface work = Run(c.Create(), img, withSelection))
            {
                for (int y = 0; y < H; y++)
                    for (int x = 0; x < W; x++)
                    {
                        bool changed = withSelection ? Selected(x, y) : true;
                        Pixel expected = changed ? c.Rule(sub, x - area.X, y - area.Y) : img[y, x];
                        Pixel actual = work[x, y];
                        string at = string.Format("{0} at ({1},{2}): expected {3:X8}, got {4:X8}", name, x, y, expected.Argb, actual.Argb);
                        int tol = changed ? c.Tolerance : 0;
                        Assert.True(actual.A == expected.A
                            && Math.Abs(actual.R - expected.R) <= tol
                            && Math.Abs(actual.G - expected.G) <= tol
                            && Math.Abs(actual.B - expected.B) <= tol, at);
                    }
            }
        }

        // Sharpen over the edge of a transparent area: the alpha sum leaves 0..255 and is clamped.
        // (4,4) has three transparent neighbours: (16 - 5) * 255 / 8 = 350 -> 255, not 350 & 0xFF.
        // (5,4) is transparent beside three opaque pixels: -3 * 255 / 8 = -95 -> 0, not 161.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Sharpen_AtATransparentEdge_ClampsAlpha(bool withSelection)
        {
            var img = new Pixel[H, W];
            for (int y = 0; y < H; y++) for (int x = 0; x < W; x++) img[y, x] = x < 5 ? new Pixel(100, 120, 140) : Pixel.Empty;
            using (MemorySurface work = Run(new SharpenEffect(), img, withSelection))
            {
                Assert.Equal(255, work[4, 4].A);
                if (!withSelection)
                    Assert.Equal(0, work[5, 4].A);
            }
        }

        // Noise of amount 10% (default): offsets within +-25 (0.1 * 255); Mono Noise moves the
        // three channels of a pixel by the same offset, Color Noise by independent ones.
        [Theory]
        [InlineData(true, false)]
        [InlineData(true, true)]
        [InlineData(false, false)]
        [InlineData(false, true)]
        public void Noise_ShiftsChannelsWithinAmount_MonoTogether_ColorApart(bool mono, bool withSelection)
        {
            var img = new Pixel[H, W];
            for (int y = 0; y < H; y++) for (int x = 0; x < W; x++) img[y, x] = new Pixel(128, 100 + x, 160 - y);
            int moved = 0, apart = 0;
            using (MemorySurface work = Run(mono ? (Effect)new MonoNoiseEffect() : new ColorNoiseEffect(), img, withSelection))
            {
                for (int y = 0; y < H; y++)
                    for (int x = 0; x < W; x++)
                    {
                        Pixel p = img[y, x], q = work[x, y];
                        int dr = q.R - p.R, dg = q.G - p.G, db = q.B - p.B;
                        if (withSelection && !Selected(x, y))
                        {
                            Assert.Equal(p.Argb, q.Argb);
                            continue;
                        }
                        Assert.Equal(255, q.A);
                        Assert.InRange(dr, -25, 25);
                        Assert.InRange(dg, -25, 25);
                        Assert.InRange(db, -25, 25);
                        if (dr != 0 || dg != 0 || db != 0) moved++;
                        if (dr != dg || dg != db) apart++;
                    }
            }
            Assert.True(moved > 10, "too few pixels changed: " + moved);
            if (mono) Assert.Equal(0, apart);
            else Assert.True(apart > 10, "channels moved together in most pixels");
        }

        // ColorizeEffect.Apply(src, offset, dst, dirtyRect) multiplied the whole dst and then
        // copied the trimmed source back into the whole dst (a size-check exception); the masked
        // overload with a null mask left the plain source copy. Only the dirty rectangle may
        // change, and it is colorized.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Colorize_WithDirtyRect_ChangesOnlyTheDirtyRect(bool maskedOverloadWithNullMask)
        {
            var fx = new ColorizeEffect();
            ((ColorParamter)fx.Parameters[0]).Value = Color.FromArgb(255, 128, 0, 255);
            using (var src = new MemorySurface(4, 1))
            using (var dst = new MemorySurface(4, 1))
            {
                src.Fill(new Pixel(255, 200, 100, 50));
                dst.Fill(new Pixel(255, 10, 20, 30));

                Rectangle dirty = new Rectangle(2, 0, 2, 1);
                if (maskedOverloadWithNullMask)
                    fx.Apply(src, Point.Empty, dst, dirty, null, dirty);
                else
                    fx.Apply(src, Point.Empty, dst, dirty);

                // Outside the dirty rect dst keeps its own pixels; inside, the source is
                // multiplied by the colour: R 128*200>>8 = 100, G 0, B 255*50>>8 = 49, alpha from src.
                for (int x = 0; x < 2; x++)
                    Assert.Equal(new Pixel(255, 10, 20, 30).Argb.ToString("X8"), dst[x, 0].Argb.ToString("X8"));
                for (int x = 2; x < 4; x++)
                    Assert.Equal(new Pixel(255, 100, 0, 49).Argb.ToString("X8"), dst[x, 0].Argb.ToString("X8"));
            }
        }
    }
}
