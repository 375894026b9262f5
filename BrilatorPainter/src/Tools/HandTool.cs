/*
 * A drawing tool with a hand cursor that passes each pen press, with its mouse button, to the
 * paint window's StartHandDragging.
 */
using Brilator.Painter.Framework;
using System.Windows.Forms;

namespace Brilator.Painter.Tools
{
    public class HandTool : DrawingTool
    {
        public HandTool()
        {
            base.Cursor = new Cursor(base.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.Hand.cur"));
        }

        public override void OnPenDown(MouseEventArgs e, PenState penState)
        {
            base.Canvas.PaintWindow.StartHandDragging(e.Button);
        }
    }
}
