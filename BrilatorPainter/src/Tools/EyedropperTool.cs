/*
 * Copies the color of the canvas pixel under the pen into the WPF color picker. A press picks
 * once, dragging keeps picking while the pen is down, and release stops. Activating the tool hides
 * the workspace selection and deactivating shows it again.
 */
using Brilator.Painter.Framework;
using Brilator.Painter.UI.WPFCtrl;
using MyLib.Pix32;
using System.Windows.Forms;

namespace Brilator.Painter.Tools
{
    public class EyedropperTool : DrawingTool
    {
        /// <summary>
        /// Set in OnPenDown and cleared in OnPenUp. OnPenMove samples only while it is true, so
        /// hovering never changes the picked color.
        /// </summary>
        private bool isPenDown;
        private ColorPickerCtrl colorPickerCtrl;

        public EyedropperTool(ColorPickerCtrl colorPickerCtrl)
        {
            base.Cursor = new Cursor(base.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.dropper.cur"));
            this.colorPickerCtrl = colorPickerCtrl;
        }

        public override void OnPenDown(MouseEventArgs e, PenState penState)
        {
            this.isPenDown = true;
            // Pen coordinates are cast to int, so 10.7 becomes 10. Points outside the document's
            // width and height are skipped, so CanvasSurface is only indexed inside the document.
            int x = (int)penState.X;
            int y = (int)penState.Y;
            if ((x >= 0) && (x < base.Canvas.Document.Width) && ((y >= 0) && (y < base.Canvas.Document.Height)))
            {
                Pixel pixel = base.Canvas.PaintWindow.CanvasSurface[x, y];
                System.Drawing.Color color = pixel.ToColor();
                // Keeps the alpha channel while turning the System.Drawing color into a
                // System.Windows.Media color for the WPF control.
                this.colorPickerCtrl.SelectedColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        public override void OnPenMove(MouseEventArgs e, PenState penState)
        {
            int x = (int)penState.X;
            int y = (int)penState.Y;
            if (this.isPenDown && ((x >= 0) && (x < base.Canvas.Document.Width)) && ((y >= 0) && (y < base.Canvas.Document.Height)))
            {
                Pixel pixel = base.Canvas.PaintWindow.CanvasSurface[x, y];
                System.Drawing.Color color = pixel.ToColor();
                this.colorPickerCtrl.SelectedColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        public override void OnPenUp(MouseEventArgs e, PenState penState)
        {
            this.isPenDown = false;
        }

        public override void OnActivate()
        {
            base.Workspace.Selection.Visible = false;
        }

        public override void OnDeactivate()
        {
            base.Workspace.Selection.Visible = true;
        }
    }
}
