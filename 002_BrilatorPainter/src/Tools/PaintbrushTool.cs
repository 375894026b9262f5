using System;
using System.Windows.Forms;
using Brilator.Painter.Framework;
using Brilator.Painter.Painting;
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
