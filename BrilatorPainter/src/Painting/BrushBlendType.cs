/*
 * Lists the three brush blend modes: Cover, Buildup and Erase.
 */
namespace Brilator.Painter.Painting
{
    public enum BrushBlendType
    {
        Cover,
        Buildup,
        Erase
    }
}
