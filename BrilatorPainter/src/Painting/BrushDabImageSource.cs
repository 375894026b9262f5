namespace Brilator.Painter.Painting
{
    /// <summary>
    /// Where a brush dab takes its image from.
    /// </summary>
    public enum BrushDabImageSource
    {
        None, // no image (example: pure basic round brush)
        Image, // use whatever image has been selected in scatter properties (example: image brush)
        Pattern // use a wallpaper-like / texture-like pattern (example: textured brush)
    }
}
