/*
 * Lets the user drag out an elliptical selection on a canvas whose view may be rotated, or drag an
 * existing selection to move it. A press saves the selection for undo and chooses between move
 * mode and draw mode. Each move then either shifts the selection or rebuilds a temporary rotated
 * ellipse path. Release commits the move, or adds the ellipse through AddLassoSelection, and then
 * hands the saved state to UndoRedoSelection. Arrow keys nudge the selection with the same
 * save-then-commit sequence. OnActivate has to run before any drawing, because it sets the angle
 * and centre the pen handlers use to map points.
 */
using System;
using System.Collections.Generic;
using Brilator.Painter.Framework;
using System.Drawing;
using MyLib.Pix32;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Brilator.Painter.Tools
{
    /// <summary>
    /// Drag state is kept in fields across OnPenDown, OnPenMove and OnPenUp. isPenDown is set only
    /// by a left press on an editable workspace whose selection is already visible. Moves and
    /// releases without such a press change nothing but the cursor.
    /// </summary>
    public class EllipseSelectTool : DrawingTool
    {
        bool isPenDown;
        bool isMoveMode;
        Cursor moveCursor;

        /// <summary>
        /// Scratch path for the ellipse being dragged. It is reset and refilled on every move and
        /// given to the selection as SelectedPath so it shows live.
        /// </summary>
        private GraphicsPath selectedPath;
        //点下鼠标时的位置，移动时用
        private Point mouseDownPoint;

        /// <summary>
        /// The _old fields hold the selection state captured at a press or an arrow key. They are
        /// passed to UndoRedoSelection once the change is committed.
        /// </summary>
        private int _oldAllDeltaX;
        private int _oldAllDeltaY;
        private MemorySurface _oldSrcMask;
        private List<GraphicsPath> _oldAllSelectedPath = new List<GraphicsPath>();
        //椭圆初始化角度
        private int rotDegree;

        //旋转矩阵
        private Matrix mx = new Matrix();
        /// <summary>
        /// The angle in radians comes from rotDegree, and its cosine and sine are cached in
        /// OnActivate. x0 and y0 are the document centre that pointer positions are rotated about.
        /// </summary>
        double tempDegree;
        float x0;
        float y0;
        /// <summary>
        /// xEnd and yEnd are the press point mapped into the unrotated frame. Each moved point is
        /// compared with them to get the width, height and drag direction.
        /// </summary>
        float xEnd;
        float yEnd;
        double cosDegree;
        double sinDegree;

        public EllipseSelectTool()
        {
            Cursor = new Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.EllipseSelection.cur"));
            moveCursor = new Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.MoveSelection.cur"));
            selectedPath = new GraphicsPath();
        }

        public override void OnPenDown(MouseEventArgs e, PenState penState)
        {
            if (e.Button == MouseButtons.Left && Workspace.CheckEditable())
            {
                    //记录Undo/Redo前的状态
                _oldAllDeltaX = Workspace.Selection.AllDeltaX;
                _oldAllDeltaY = Workspace.Selection.AllDeltaY;
                if (Workspace.Selection.Mask != null)
                    _oldSrcMask = new MemorySurface(Workspace.Selection.Mask.SrcMaskSurface);

                // The paths are cloned so that later edits to the live selection cannot change the
                // undo copy.
                _oldAllSelectedPath.Clear();
                foreach (GraphicsPath p in Workspace.Selection.AllSelectedPath)
                {
                    _oldAllSelectedPath.Add((GraphicsPath)p.Clone());
                }

                // When the selection is hidden, the first click only shows it again, starting the
                // update timer if there is anything to show. It returns before isPenDown is set,
                // so that drag neither moves nor draws.
                if (!Workspace.Selection.Visible)
                {
                    Workspace.Selection.Visible = true;
                    if (!Workspace.Selection.IsEmpty)
                        Workspace.Canvas.PaintWindow.SelectionUpdateTimer.Start();
                    return;
                }

                // Move mode needs the press to land inside the selection with no add, subtract or
                // XOR mode. In any of those combine modes a press inside still starts a new shape.
                isMoveMode = (Workspace.Selection.IsInside(penState)
                    && !Workspace.Selection.IsAdd
                    && !Workspace.Selection.IsSubstract
                    && !Workspace.Selection.IsXOR);

                if (!isMoveMode)
                {
                    if (!Workspace.Selection.IsEmpty)
                        Workspace.Invalidate(Workspace.Selection.Bounds);

                    // Plain mode replaces the selection, so all stored paths are dropped. Combine
                    // modes keep them so the new ellipse can be merged on release.
                    if (!Workspace.Selection.IsAdd && !Workspace.Selection.IsSubstract && !Workspace.Selection.IsXOR)
                    {
                        Workspace.Selection.AllSelectedPath.Clear();
                        Workspace.Selection.SelectNone();
                    }
                }
                isPenDown = true;
            }
            mouseDownPoint = penState.LocationPoint;
            // This runs for any button and rotates the press point by -rotDegree about (x0, y0).
            // For example, with rotDegree 90 (cos 0, sin 1), a point 10 right of the centre maps
            // to 10 above it.
            xEnd = (float)(((double)mouseDownPoint.X - x0) * (cosDegree) + ((double)mouseDownPoint.Y - y0) * (sinDegree) + x0);
            yEnd = (float)(((double)mouseDownPoint.Y - y0) * (cosDegree) - ((double)mouseDownPoint.X - x0) * (sinDegree) + y0);
        }

        public override void OnPenMove(MouseEventArgs e, PenState penState)
        {
            if (isPenDown)
            {
                if (isMoveMode
                    && !Workspace.Selection.IsAdd
                    && !Workspace.Selection.IsSubstract
                    && !Workspace.Selection.IsXOR)
                {
                    Workspace.Invalidate(Workspace.Selection.Bounds);
                    Cursor.Current = moveCursor;
                    // The offset is the total distance from the press point, not the step since
                    // the last move. The invalidations before and after repaint both the old area
                    // and the new one.
                    Workspace.Selection.MoveSelection(penState.X - mouseDownPoint.X, penState.Y - mouseDownPoint.Y, true);
                    Workspace.Invalidate(Workspace.Selection.Bounds);
                }
                else
                {
                    Workspace.Selection.SelectionType = ESelectionType.TempSelection;

                    // This is the same mapping as in OnPenDown, so x1 - xEnd and y1 - yEnd are the
                    // drag extents measured along the rotated axes.
                    float x1 = (float)(((double)penState.LocationPoint.X - x0) * (cosDegree) + ((double)penState.LocationPoint.Y - y0) * (sinDegree) + x0);
                    float y1 = (float)(((double)penState.LocationPoint.Y - y0) * (cosDegree) - ((double)penState.LocationPoint.X - x0) * (sinDegree) + y0);

                    int width = (int)Math.Abs(xEnd - x1);
                    int heigth = (int)Math.Abs(yEnd - y1);
                    // Shift forces a circle only while no paths are stored. The side is the
                    // geometric mean, so a 40 by 10 drag becomes 20 by 20.
                    if ((Control.ModifierKeys & Keys.Shift) != 0 && Workspace.Selection.AllSelectedPath.Count == 0)
                    {
                        width = heigth = (int)Math.Sqrt(width * heigth);
                    }

                    // The rectangle starts at the unrotated press point, and its signed size
                    // follows the drag direction in the rotated frame. For example, x1 < xEnd
                    // gives a negative width, so the ellipse grows to the left.
                    Rectangle rect = Rectangle.Truncate(new RectangleF(mouseDownPoint, new SizeF((x1 > xEnd ? 1 : -1) * width, (y1 > yEnd ? 1 : -1) * heigth)));

                    rect = MyLib.Pix32.DrawingUtil.GetPositiveSizedRectangle(rect);
                    // The old temporary path's bounds are repainted first. The ellipse is then
                    // built unrotated and turned by rotDegree degrees about the press point.
                    Workspace.Invalidate(Rectangle.Ceiling(Workspace.Selection.SelectedPath.GetBounds()));
                    selectedPath.Reset();
                    mx.Reset();
                    mx.RotateAt(rotDegree, mouseDownPoint);
                    AddShape(selectedPath, rect);
                    selectedPath.Transform(mx);
                    Rectangle rectRepaint = Rectangle.Ceiling(selectedPath.GetBounds());
                    // Only the part of the new bounds that lies inside the work surface is
                    // repainted.
                    rectRepaint.Intersect(Workspace.WorkSurface.Bounds);
                    Workspace.Invalidate(rectRepaint);
                    Workspace.Selection.SelectedPath = selectedPath;
                    Canvas.Status.Size = rect.Size;
                }
            }

            if (Workspace.Selection.IsInside(penState)
                && !Workspace.Selection.IsAdd
                && !Workspace.Selection.IsSubstract
                && !Workspace.Selection.IsXOR)
            {
                Cursor.Current = moveCursor;
            }
        }

        public override void OnPenUp(MouseEventArgs e, PenState penState)
        {
            if (e.Button == MouseButtons.Left && isPenDown)
            {
                if (isMoveMode
                    && !Workspace.Selection.IsAdd
                    && !Workspace.Selection.IsSubstract
                    && !Workspace.Selection.IsXOR)
                {
                    Workspace.Selection.MoveSelectionCompleted(true);
                    Workspace.UndoRedoSelection(_oldAllSelectedPath, _oldSrcMask, _oldAllDeltaX, _oldAllDeltaY);
                }
                else
                {
                    Workspace.Selection.SelectionType = ESelectionType.PathSelection;

                    // The bounds are clipped to the work surface. A shape entirely outside the
                    // surface, or with zero width or height, adds nothing and records no undo
                    // step.
                    Rectangle rect = Rectangle.Round(selectedPath.GetBounds());
                    rect = MyLib.Pix32.DrawingUtil.GetPositiveSizedRectangle(rect);
                    rect.Intersect(Workspace.WorkSurface.Bounds);

                    if (rect.Width > 0 && rect.Height > 0)
                    {
                        //获得选区
                        Workspace.Selection.AddLassoSelection(selectedPath);

                        Workspace.UndoRedoSelection(_oldAllSelectedPath, _oldSrcMask, _oldAllDeltaX, _oldAllDeltaY);
                    }
                }
                // Whichever branch ran, this clears the live preview and ends the drag.
                // InTimeInvalidate then repaints the window.
                Workspace.Selection.SelectedPath.Reset();
                isPenDown = false;
                Workspace.Canvas.PaintWindow.InTimeInvalidate();
            }
        }

        public override void OnActivate()
        {
            #region  椭圆选区代码

            Canvas.PaintWindow.SelectionUpdateTimer.Start();
            selectedPath.Reset();
            Workspace.Selection.SelectionType = ESelectionType.PathSelection;
            Workspace.Selection.Visible = true;

            //椭圆初始化角度
            rotDegree = -Workspace.Canvas.PaintWindow.Rotation;
            tempDegree = ((double)rotDegree * Math.PI / 180.0);

            x0 = Workspace.Canvas.Document.Width / 2;
            y0 = Workspace.Canvas.Document.Height / 2;
            cosDegree = Math.Cos(tempDegree);
            sinDegree = Math.Sin(tempDegree);

            #endregion
        }

        public override void OnDeactivate()
        {
            Canvas.Status.Size = Size.Empty;
        }

        public override void ArrowKeyDown(int x, int y)
        {
            // A non-empty selection is moved by (x, y) and committed at once, which records one
            // undo step per key press. Workspace.Update runs even when nothing moved.
            if (!Workspace.Selection.Bounds.IsEmpty)
            {
                //记录Undo/Redo前的状态
                _oldAllDeltaX = Workspace.Selection.AllDeltaX;
                _oldAllDeltaY = Workspace.Selection.AllDeltaY;
                if (Workspace.Selection.Mask != null)
                    _oldSrcMask = new MemorySurface(Workspace.Selection.Mask.SrcMaskSurface);

                _oldAllSelectedPath.Clear();
                foreach (GraphicsPath p in Workspace.Selection.AllSelectedPath)
                {
                    _oldAllSelectedPath.Add((GraphicsPath)p.Clone());
                }

                Workspace.Selection.MoveSelection(x, y, true);
                Workspace.Selection.MoveSelectionCompleted(true);
                Workspace.UndoRedoSelection(_oldAllSelectedPath, _oldSrcMask, _oldAllDeltaX, _oldAllDeltaY);
            }
            Workspace.Update();
        }

        /// <summary>
        /// Adds the dragged shape to the selection path.
        /// </summary>
        protected virtual void AddShape(GraphicsPath path, Rectangle rect)
        {
            // rect arrives unrotated and already passed through GetPositiveSizedRectangle. The
            // caller rotates the whole path afterwards, so an override only draws in the unrotated
            // frame.
            path.AddEllipse(rect);
        }
    }
}
