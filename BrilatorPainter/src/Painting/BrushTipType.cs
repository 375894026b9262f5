namespace Brilator.Painter.Painting
{
    /// <summary>
    /// 画笔形状
    /// </summary>
    public enum BrushTipType
    {
        /// <summary>
        /// Shape of the brush tip.
        /// </summary>
        Flat, // cuboid
        Linear, // 细  bristle single
        Dull, // 钝   cylinder
        Watercolor, // 水彩笔     spindle
        Medium, // 中粗  bristle multi
    }
}
