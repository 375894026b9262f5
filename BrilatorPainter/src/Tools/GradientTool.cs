/*
 * Paints a two-colour linear gradient along a dragged line. The fill stays inside the current
 * selection, or covers the whole layer when there is no selection. A press records the start point
 * and picks a guide-line colour. Each move updates the guide's end point, snapped to horizontal or
 * vertical when the shared IsHelpMove flag is on, and repaints the window. Release fills the
 * pixels through WorkSurface.Gradient between BeginEdit and EndEdit. DrawGradientLine paints the
 * guide from the endpoints stored here, and the value -1, -1 marks an endpoint as unset.
 */
using System;
using Brilator.Painter.Framework;
using Brilator.Painter.UI.WPFCtrl;
using System.Windows.Forms;
using System.Drawing;
using MyLib.Pix32;
using MyLib;

namespace Brilator.Painter.Tools
{
    public class GradientTool : DrawingTool
    {
        LayerPanelCtrl _layerPanel;

        PointF startGradientPoint = new PointF(-1, -1);
        PointF endGradientPoint = new PointF(-1, -1);
        Color gradientLineColor = Color.Black;
        public static bool lastIsSel = false;
        /// <summary>
        /// Shared by every GradientTool instance. When true, the gradient axis snaps to horizontal
        /// or vertical.
        /// </summary>
        static bool isHelpMove = false;

        public static bool IsHelpMove
        {
            get { return GradientTool.isHelpMove; }
            set { GradientTool.isHelpMove = value; }
        }
        public GradientTool(LayerPanelCtrl layerPanel)
        {
            Cursor = new Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.Cross.cur"));
            _layerPanel = layerPanel;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        PointF startPoint;
        bool isPenDown;
        public override void OnPenDown(MouseEventArgs e, PenState penState)
        {
            if (e.Button == MouseButtons.Left && Workspace.CheckEditable())
            {
                isPenDown = true;
                startPoint = new PointF(penState.X, penState.Y);

                isDrawGradientLine = true;
                startGradientPoint = startPoint;
                // Each channel of the guide colour is 255 minus the mean of the two colours, so it
                // always stays within 0..255. Black and white give (127, 127, 127), and red and
                // white give (0, 127, 127).
                gradientLineColor = Color.FromArgb((510 - Workspace.Color.R - Workspace.SecondColor.R) / 2, (510 - Workspace.Color.G - Workspace.SecondColor.G) / 2, (510 - Workspace.Color.B - Workspace.SecondColor.B) / 2);
            }
        }

        public override void OnPenMove(MouseEventArgs e, PenState penState)
        {
            if (isPenDown && Workspace.CheckEditable())
            {
                // Snapping keeps the start Y when the slope magnitude from MathX.Slope is below 1,
                // and keeps the start X otherwise. OnPenUp repeats this rule so the filled
                // gradient matches the guide.
                if (isHelpMove)
                {
                    double slope = MathX.Slope(startPoint.X, startPoint.Y, penState.X, penState.Y);
                    if (Math.Abs(slope) < 1)
                    {
                        //横向移动
                        endGradientPoint = new PointF(penState.X, startPoint.Y);
                    }
                    else
                    {
                        endGradientPoint = new PointF(startPoint.X, penState.Y);
                    }
                }
                else
                {
                    endGradientPoint = new PointF(penState.X, penState.Y);
                }
                Canvas.PaintWindow.Invalidate();
            }
        }

        public override void OnPenUp(MouseEventArgs e, PenState penState)
        {
            if (isPenDown && Workspace.CheckEditable())
            {
                // The fill runs only if both coordinates changed and a press was recorded.
                // startPoint is set to -1, -1 after every release, so a release with no press is
                // ignored. A release on the same row or column as the press gives no gradient.
                if (startPoint.X != penState.X && startPoint.Y != penState.Y && startPoint.X != -1 && startPoint.Y != -1)//防止双击产生渐变
                {
                    // With a visible, non-empty selection, the fill stays inside its mask and only
                    // the selection bounds are touched.
                    if (Workspace.Selection.Visible && !Workspace.Selection.IsEmpty)
                    {
                        Workspace.BeginEdit();
                        if (isHelpMove)
                        {
                            double slope = MathX.Slope(startPoint.X, startPoint.Y, penState.X, penState.Y);
                            if (Math.Abs(slope) < 1)
                            {
                                //横向移动
                                Gradient(Pixel.FromColor(Workspace.Color), Pixel.FromColor(Workspace.SecondColor), startPoint, new PointF(penState.X, startPoint.Y));
                            }
                            else
                            {
                                Gradient(Pixel.FromColor(Workspace.Color), Pixel.FromColor(Workspace.SecondColor), startPoint, new PointF(startPoint.X, penState.Y));
                            }
                        }
                        else
                        {
                            Gradient(Pixel.FromColor(Workspace.Color), Pixel.FromColor(Workspace.SecondColor), startPoint, new PointF(penState.X, penState.Y));
                        }
                        Rectangle rect = Workspace.Selection.Bounds;
                        // Selection bounds are in document space; Touch itself shifts them by the
                        // layer's ZeroPoint into layer surface space.
                        Workspace.Touch(rect);
                        Workspace.EndEdit();
                    }
                    else
                    {
                        //选择整个画布
                        Workspace.Selection.SelectNone();
                        // With no usable selection, the whole surface is selected for the duration
                        // of the fill, because Gradient returns at once on an empty selection and
                        // needs the selection mask. Afterwards the selection is cleared again and
                        // the full window is repainted.
                        Rectangle rect = Rectangle.Truncate(new Rectangle(0, 0, Workspace.WorkSurface.Width, Workspace.WorkSurface.Height));

                        Workspace.Selection.SelectAll();
                        Canvas.Status.Size = rect.Size;

                        Workspace.BeginEdit();
                        if (isHelpMove)
                        {
                            double slope = MathX.Slope(startPoint.X, startPoint.Y, penState.X, penState.Y);
                            if (Math.Abs(slope) < 1)
                            {
                                //横向移动
                                Gradient(Pixel.FromColor(Workspace.Color), Pixel.FromColor(Workspace.SecondColor), startPoint, new PointF(penState.X, startPoint.Y));
                            }
                            else
                            {
                                Gradient(Pixel.FromColor(Workspace.Color), Pixel.FromColor(Workspace.SecondColor), startPoint, new PointF(startPoint.X, penState.Y));
                            }
                        }
                        else
                        {
                            Gradient(Pixel.FromColor(Workspace.Color), Pixel.FromColor(Workspace.SecondColor), startPoint, new PointF(penState.X, penState.Y));
                        }
                        Workspace.Touch(new Rectangle(Point.Empty, Workspace.Canvas.Document.Size));
                        Workspace.EndEdit();
                        Workspace.Selection.SelectNone();
                        Workspace.InvalidateAll();
                    }
                    isPenDown = false;
                }
            }
            // These steps run on every release, including rejected ones. They hide the guide,
            // reset the start marker and tell the layer panel to flush the current layer bitmap.
            isDrawGradientLine = false;
            Canvas.PaintWindow.Invalidate();
            startPoint = new PointF(-1, -1);

            _layerPanel.FlushCurrentLayerBitmap();
        }

        public void Gradient(Pixel fromColor, Pixel toColor, PointF startPoint, PointF endPoint)
        {
            if (Workspace.Selection.IsEmpty)
                return;
            // Fills the selection bounds through the selection mask. The layer's ZeroPoint is
            // passed along with the document-space start and end points.
            Workspace.WorkSurface.Gradient(fromColor,
                toColor,
                Workspace.Selection.Mask.MaskSurface,
                Workspace.Selection.Bounds,
                startPoint,
                endPoint, Workspace.Canvas.Document.SelectedLayer.ZeroPoint);
        }

        public PointF StartGradientPoint
        {
            get { return startGradientPoint; }
            set { startGradientPoint = value; }
        }

        public PointF EndGradientPoint
        {
            get { return endGradientPoint; }
            set { endGradientPoint = value; }
        }

        bool isDrawGradientLine = false;
        public bool IsDrawGradientLine
        {
            get { return isDrawGradientLine; }
            set
            {
                if (isDrawGradientLine == value)
                    return;//如果和原来相同则什么都不做
                isDrawGradientLine = value;
                if (!value)//如果设置值为false则重进画线
                {
                    // DrawGradientLine checks for this -1 marker, so a real point with a
                    // coordinate of -1 is also treated as unset.
                    startGradientPoint = new PointF(-1, -1);
                    endGradientPoint = new PointF(-1, -1);
                }
            }
        }

        public Color GradientLineColor
        {
            get { return gradientLineColor; }
            set { gradientLineColor = value; }
        }

        public void DrawGradientLine(Graphics g)
        {
            if (isDrawGradientLine)
            {
                SolidBrush brush = new SolidBrush(gradientLineColor);
                Pen p = new Pen(brush, 1);
                // Before the first move the end point is unset, so it is copied from the start and
                // a zero-length line is drawn. This writes the field, so EndGradientPoint then
                // returns the start point too.
                if (endGradientPoint.X == -1 || endGradientPoint.Y == -1)
                {
                    endGradientPoint.X = startGradientPoint.X;
                    endGradientPoint.Y = startGradientPoint.Y;
                }
                g.DrawLine(p, startGradientPoint, endGradientPoint);
            }
        }
    }
}
