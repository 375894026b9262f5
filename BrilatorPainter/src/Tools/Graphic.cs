/*
 * Shape kinds and transform kinds as enumerations, each numbered from zero, so rectangle and
 * rotate are the default values.
 */
namespace Brilator.Painter.Tools
{
    public enum ShapeType
    {
        RectangleGraphic=0,
        EllipseGraphic,
        RoundedRectangleGraphic,
        RegularPolygonGraphic,
    }

    public enum TransformType
    {
        Rotate=0,
        Scale,
        Move,
        Skew,
        Distort,
        Perspective,
        Warp,
    }
}
