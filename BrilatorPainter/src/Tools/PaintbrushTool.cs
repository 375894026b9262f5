using System;
using System.Drawing;
using System.Windows.Forms;
using CommonLib.UI;
using Brilator.Painter.Framework;
using Brilator.Painter.Painting;
using Brilator.Painter.Properties;
using Brilator.Painter.UI.WPFCtrl;

namespace Brilator.Painter.Tools
{
    /// <summary>
    /// The brush tool (pencils, pens, brushes, airbrushes, erasers and the retouch brushes): a
    /// left drag paints one stroke with the PaintbrushManager's current brush. The stroke is one
    /// edit of the workspace, so it is merged into the layer and recorded for undo when the pen
    /// goes up.
    /// </summary>
    public class PaintbrushTool : DrawingTool
    {
        private PaintbrushManager paintbrushManager;
        private LayerPanelCtrl layerPanel;
        private bool isPenDown;

        public PaintbrushTool(PaintbrushManager manager, LayerPanelCtrl layerPanel)
        {
            this.paintbrushManager = manager;
            this.layerPanel = layerPanel;
            Cursor = Cursors.Cross;
        }

        public override void OnPenDown(MouseEventArgs e, PenState penState)
        {
            if (e.Button == MouseButtons.Left && Workspace.CheckEditable())
            {
                // A clone brush takes its source from an Alt+click, in layer coordinates as
                // StrokePoint takes the pen; (-1000,-1000) is PainterBase's value until then.
                if (paintbrushManager.CurrentPaintbrush.ShowsReferencePoint)
                {
                    if ((Control.ModifierKeys & Keys.Alt) != 0)
                    {
                        Point zero = Canvas.Document.SelectedLayer.ZeroPoint;
                        paintbrushManager.Painter.ReferencePoint = new Point((int)(penState.X + zero.X), (int)(penState.Y + zero.Y));
                        return;
                    }
                    if (paintbrushManager.Painter.ReferencePoint == new Point(-1000, -1000))
                    {
                        MessageWindow.Show(Resources.NoSourcePoint, Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                isPenDown = true;
                Workspace.BeginEdit();
                paintbrushManager.BeginStroke(Workspace);
                paintbrushManager.StrokePoint(Workspace, penState);
            }
        }

        public override void OnPenMove(MouseEventArgs e, PenState penState)
        {
            if (isPenDown)
            {
                paintbrushManager.StrokePoint(Workspace, penState);
            }
        }

        public override void OnPenUp(MouseEventArgs e, PenState penState)
        {
            if (e.Button == MouseButtons.Left && isPenDown)
            {
                EndStroke();
            }
        }

        /// <summary>
        /// A stroke still open when the tool is switched off is finished like a pen-up.
        /// </summary>
        public override void OnDeactivate()
        {
            if (isPenDown)
            {
                EndStroke();
            }
        }

        private void EndStroke()
        {
            isPenDown = false;
            paintbrushManager.EndStroke(Workspace);
            Workspace.EndEdit();
            layerPanel.FlushCurrentLayerBitmap();
        }
    }
}
