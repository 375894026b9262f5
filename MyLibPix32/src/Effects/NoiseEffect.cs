/*
 * Defines two noise effects that share the Noise category and differ only in NoiseType; each Apply
 * call builds a NoiseFilter, scales the 0 to 100 amount into a 0 to 1 float and runs it. Only the
 * monochrome one sets IsOEM, which BuildEffectMenuWPF checks when isOEM is true.
 */
using System.Drawing;
using MyLib.Pix32.Properties;

namespace MyLib.Pix32.Effects
{
    class MonoNoiseEffect : Effect
    {
        Int32Parameter amount = new Int32Parameter(Resources.Amount, 0, 100, 10);

        public MonoNoiseEffect()
        {
            Name = Resources.MonoNoise;
            Category = Resources.Noise;
            // A non-empty Parameters list makes the menu builders append "..." to the name.
            Parameters.Add(amount);
            // Makes this effect one of those listed when BuildEffectMenuWPF is called with isOEM
            // true.
            IsOEM = true;
        }

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
            NoiseFilter filter = new NoiseFilter();
            filter.NoiseType = NoiseType.Monochrome;
            // Dividing by 100.0f keeps the result fractional, e.g. the default 10 gives 0.1f;
            // integer division would give 0.
            filter.Amount = amount.Value / 100.0f;

            filter.Apply(src, srcOffset, dst, dstDirtyRect);
        }

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
            NoiseFilter filter = new NoiseFilter();
            filter.NoiseType = NoiseType.Monochrome;
            filter.Amount = amount.Value / 100.0f;

            filter.Apply(src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
        }
    }

    class ColorNoiseEffect : Effect
    {
        Int32Parameter amount = new Int32Parameter(Resources.Amount, 0, 100, 10);

        public ColorNoiseEffect()
        {
            Name = Resources.ColorNoise;
            Category = Resources.Noise;
            Parameters.Add(amount);
        }

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
            NoiseFilter filter = new NoiseFilter();
            filter.NoiseType = NoiseType.Color;
            filter.Amount = amount.Value / 100.0f;

            filter.Apply(src, srcOffset, dst, dstDirtyRect);
        }

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
            NoiseFilter filter = new NoiseFilter();
            filter.NoiseType = NoiseType.Color;
            filter.Amount = amount.Value / 100.0f;

            filter.Apply(src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
        }
    }
}
