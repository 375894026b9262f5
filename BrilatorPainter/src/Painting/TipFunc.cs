using System;

namespace Brilator.Painter.Painting
{
    /// <summary>
    /// The falloff of a brush tip: how much of the dab's flow reaches a pixel at a given distance
    /// from the dab centre. Weights run from 1 at the centre to 0 at the radius and beyond.
    /// </summary>
    public abstract class TipFunc
    {
        /// <summary>
        /// Returns the falloff for a tip shape.
        /// </summary>
        public static TipFunc FromTipType(BrushTipType tipType)
        {
            switch (tipType)
            {
                case BrushTipType.Linear:
                    return new LinearTip();
                case BrushTipType.Dull:
                    return new DullTip();
                case BrushTipType.Watercolor:
                    return new WatercolorTip();
                case BrushTipType.Medium:
                    return new MediumTip();
                default:
                    return new FlatTip();
            }
        }

        /// <summary>
        /// Weight from 0 to 1 for a pixel at distance from the centre of a dab of the given radius.
        /// </summary>
        public abstract float GetWeight(float radius, float distance);

        /// <summary>
        /// Cuboid tip: full weight up to the radius, with a one-pixel soft edge.
        /// </summary>
        private sealed class FlatTip : TipFunc
        {
            public override float GetWeight(float radius, float distance)
            {
                return Math.Max(0f, Math.Min(1f, radius - distance + 0.5f));
            }
        }

        /// <summary>
        /// Single bristle: the weight falls off linearly to the radius.
        /// </summary>
        private sealed class LinearTip : TipFunc
        {
            public override float GetWeight(float radius, float distance)
            {
                if (distance >= radius)
                    return 0f;
                return 1f - distance / radius;
            }
        }

        /// <summary>
        /// Cylinder tip: nearly full in the middle, dropping off steeply near the edge (the
        /// profile of a round rod).
        /// </summary>
        private sealed class DullTip : TipFunc
        {
            public override float GetWeight(float radius, float distance)
            {
                if (distance >= radius)
                    return 0f;
                float t = distance / radius;
                return (float)Math.Sqrt(1f - t * t);
            }
        }

        /// <summary>
        /// Spindle tip: a bell-shaped falloff that leaves soft, watery edges.
        /// </summary>
        private sealed class WatercolorTip : TipFunc
        {
            public override float GetWeight(float radius, float distance)
            {
                if (distance >= radius)
                    return 0f;
                float t = distance / radius;
                float w = 1f - t * t;
                return w * w;
            }
        }

        /// <summary>
        /// Bundle of bristles: a rounded falloff between the flat and the linear tip.
        /// </summary>
        private sealed class MediumTip : TipFunc
        {
            public override float GetWeight(float radius, float distance)
            {
                if (distance >= radius)
                    return 0f;
                float t = distance / radius;
                return 1f - t * t;
            }
        }
    }
}
