/*
 * Paint-bucket tool. A left click on an editable workspace either fills a visible, non-empty
 * selection with the current color (only when the click is inside it) or flood-fills the region
 * around the clicked point. Tolerance and antialiasing live on the FloodFillFilter and are kept in
 * step with a property panel in both directions. Each fill is wrapped in BeginEdit/EndEdit with
 * its area touched, and the layer panel's bitmap is refreshed after every qualifying click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MyLib.Pix32;
using Brilator.Painter.Framework;


namespace Brilator.Painter.Tools
{
    public class FillTool : DrawingTool
    {
        UI.WPFCtrl.PropertyCtrl _propertyCtrl;
        private MyLib.Pix32.FloodFillFilter filter;
        private UI.WPFCtrl.LayerPanelCtrl _layerPanel;

        public FillTool(UI.WPFCtrl.LayerPanelCtrl layerPanel)
        {
            this.Cursor = new Cursor(GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.fill.cur"));
            this.filter = new FloodFillFilter();
            this.filter.Antialias = true;
            this.filter.Tolerance = 0.2f;
            this._layerPanel = layerPanel;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public void BindToolStrip(UI.WPFCtrl.PropertyCtrl propertyCtrl)
        {
            _propertyCtrl = propertyCtrl;
            // The panel shows tolerance as a percentage, so the default 0.2 appears as 20. The
            // panel is set before subscribing so it starts in step with the filter.
            _propertyCtrl.Tolerance = filter.Tolerance * 100;
            _propertyCtrl.Antialias = filter.Antialias;

            _propertyCtrl.FilterChanged += this.Filter_DataChanged;

        }

        /// <summary>
        /// Copies the panel back into the filter, dividing by 100, so a panel value of 35 gives a
        /// tolerance of 0.35.
        /// </summary>
        private void Filter_DataChanged(object sender, EventArgs e)
        {
            this.filter.Antialias = _propertyCtrl.Antialias;
            this.filter.Tolerance = (float)_propertyCtrl.Tolerance / 100f;
        }


        public override void OnPenDown(MouseEventArgs e, PenState penState)
        {
            if (e.Button == MouseButtons.Left && Workspace.CheckEditable())
            {
                // While a selection is visible, clicks outside it do nothing; the flood fill runs
                // only when no such selection exists.
                if (Workspace.Selection.Visible && !Workspace.Selection.IsEmpty)
                {
                    if (Workspace.Selection.IsInside(penState))
                    {
                        Workspace.BeginEdit();
                        Workspace.Selection.Fill(Pixel.FromColor(Workspace.Color));
                        Rectangle bounds = Workspace.Selection.Bounds;
                        Workspace.Touch(bounds);

                        Workspace.EndEdit();
                    }
                }
                else if (penState.X > 0 && penState.Y > 0 &&
                    penState.X < Workspace.Canvas.PaintWindow.CanvasSurface.Width && penState.Y < Workspace.Canvas.PaintWindow.CanvasSurface.Height)
                {
                    // The flood fill runs only for points strictly inside the canvas surface
                    // bounds.
                    this.Fill(penState.LocationPoint);
                }

                _layerPanel.FlushCurrentLayerBitmap();
            }
        }
        private void Fill(Point seedPoint)
        {
            // A document-sized transparent mask that the filter writes the fill region into; it is
            // disposed when the using block ends.
            using (MemorySurface overlay = new MemorySurface(Workspace.Canvas.Document.Size))
            {
                overlay.Fill(Pixel.Empty);

                filter.SeedPoint = seedPoint;
                // The filter reads the part of the work surface that starts at the selected
                // layer's ZeroPoint and spans the document size.
                MyLib.Pix32.Surface s = Workspace.WorkSurface.SubSurface(new Rectangle(Workspace.Canvas.Document.SelectedLayer.ZeroPoint, Workspace.Canvas.Document.Size));
                filter.Apply(s, overlay);

                Workspace.BeginEdit();
                // BeginEdit comes after the filter has run, so only the masked fill of the dirty
                // rectangle falls inside the edit.
                SurfaceHelper.MaskedFill(s.SubSurface(filter.DirtyRectangle), Pixel.FromColor(Workspace.Color), overlay.SubSurface(filter.DirtyRectangle));

            }

            Workspace.Touch(filter.DirtyRectangle);
            Workspace.EndEdit();
        }
    }
}
