/*
 * Lists the three brush categories: Brush, Eraser and Retoucher.
 */
namespace Brilator.Painter.Painting
{
    public enum BrushCategory
    {
        Brush,
        Eraser,
        Retoucher
    }
}
