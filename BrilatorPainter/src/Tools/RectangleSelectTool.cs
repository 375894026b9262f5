using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Brilator.Painter.Tools
{
    /// <summary>
    /// Rectangle selection tool: the ellipse selection tool's drag, view rotation, Shift, combine
    /// modes and selection move, with a rectangle as the dragged shape.
    /// </summary>
    public class RectangleSelectTool : EllipseSelectTool
    {
        public RectangleSelectTool()
        {
            Cursor = Cursors.Cross;
        }

        protected override void AddShape(GraphicsPath path, Rectangle rect)
        {
            path.AddRectangle(rect);
        }
    }
}
