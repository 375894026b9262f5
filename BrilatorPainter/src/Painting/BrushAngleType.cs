namespace Brilator.Painter.Painting
{
    /// <summary>
    /// How a brush dab is rotated.
    /// </summary>
    public enum BrushAngleType
    {
        None, // no angle dependence
        MoveDir // in direction of the mouse movements
    }
}
