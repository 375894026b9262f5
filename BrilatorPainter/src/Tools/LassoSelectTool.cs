/*
 * Lets the user draw a freehand polygon selection, or drag an existing selection to move it. A
 * press saves the selection for undo and chooses between move mode and draw mode. In draw mode
 * each move appends a clamped point and rebuilds a temporary open path. Release closes the path
 * back to the press point and adds it through AddLassoSelection. Moves and arrow-key nudges commit
 * with MoveSelectionCompleted, and each committed change passes the press-time state to
 * UndoRedoSelection.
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
    public class LassoSelectTool : DrawingTool
    {
        bool isPenDown;
        bool isMoveMode;
        Cursor moveCursor;

        /// <summary>
        /// Holds every vertex of the current stroke, starting with the press point. The path is
        /// rebuilt from the whole list on each move.
        /// </summary>
        private List<Point> pointsSelected = new List<Point>();
        private GraphicsPath selectedPath;
        //点下鼠标时的位置，移动时用
        private Point mouseDownPoint;

        /// <summary>
        /// The _old fields hold the selection state captured at a press or an arrow key, for
        /// UndoRedoSelection.
        /// </summary>
        private int _oldAllDeltaX;
        private int _oldAllDeltaY;
        private MemorySurface _oldSrcMask;
        private List<GraphicsPath> _oldAllSelectedPath = new List<GraphicsPath>();

        public LassoSelectTool()
        {
            Cursor = new Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.LassoSelection.cur"));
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

                _oldAllSelectedPath.Clear();
                foreach (GraphicsPath p in Workspace.Selection.AllSelectedPath)
                {
                    // The paths are cloned so that later edits to the live selection cannot change
                    // the undo copy.
                    _oldAllSelectedPath.Add((GraphicsPath )p.Clone());
                }

                // When the selection is hidden, the first click only shows it again. It returns
                // before isPenDown is set, so that drag does nothing.
                if (!Workspace.Selection.Visible)
                {
                        Workspace.Selection.Visible = true;
                    if (!Workspace.Selection.IsEmpty)
                        Workspace.Canvas.PaintWindow.SelectionUpdateTimer.Start();
                    return;
                }

                // Move mode needs the press to land inside the selection with no add, subtract or
                // XOR mode.
                isMoveMode = (Workspace.Selection.IsInside(penState)
                    && !Workspace.Selection.IsAdd
                    && !Workspace.Selection.IsSubstract
                    && !Workspace.Selection.IsXOR);

                if (!isMoveMode)
                {
                    if (!Workspace.Selection.IsEmpty)
                        Workspace.Invalidate(Workspace.Selection.Bounds);
                    // Both the scratch path and the displayed path are cleared, so no earlier
                    // stroke shows while the new one begins.
                    selectedPath.Reset();
                    Workspace.Selection.SelectedPath.Reset();

                    if (!Workspace.Selection.IsAdd && !Workspace.Selection.IsSubstract && !Workspace.Selection.IsXOR)
                    {
                        Workspace.Selection.AllSelectedPath.Clear();
                        Workspace.Selection.SelectNone();
                    }
                    pointsSelected.Clear();
                    pointsSelected.Add(penState.LocationPoint);
                }
                isPenDown = true;
            }
            mouseDownPoint = penState.LocationPoint;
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
                    Cursor.Current = moveCursor;
                    // The offset is the total distance from the press point, not the step since
                    // the last move.
                    Workspace.Selection.MoveSelection(penState.X - mouseDownPoint.X, penState.Y - mouseDownPoint.Y, true);
                }
                else
                {
                    Workspace.Selection.SelectionType = ESelectionType.TempSelection;

                    //套索的Selection保证不会超出画布范围
                    int x = (int)(penState.X);
                    int y = (int)(penState.Y);

                    // Points are clamped to 0..Width and 0..Height, both ends included. On an
                    // 800-wide surface, x 850 becomes 800 and x -5 becomes 0.
                    x = x > Workspace.WorkSurface.Width ? Workspace.WorkSurface.Width : Math.Max(x, 0);
                    y = y > Workspace.WorkSurface.Height ? Workspace.WorkSurface.Height : Math.Max(y, 0);

                    pointsSelected.Add(new Point(x, y));

                    // Alternate is even-odd filling, so a self-crossing lasso selects the regions
                    // enclosed an odd number of times.
                    selectedPath.FillMode = FillMode.Alternate;
                    selectedPath.Reset();
                    selectedPath.AddLines(pointsSelected.ToArray());
                    Workspace.Selection.SelectedPath = selectedPath;
                    Canvas.Status.Size = Size.Truncate(selectedPath.GetBounds().Size);
                }
            }
            else if (Workspace.Selection.IsInside(penState)
                && !Workspace.Selection.IsAdd
                && !Workspace.Selection.IsSubstract
                && !Workspace.Selection.IsXOR)
            {
                // The hover cursor is switched here only while no drag is in progress.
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

                    //套索的Selection保证不会超出画布范围
                    int x = (int)(penState.X);
                    int y = (int)(penState.Y);

                    x = x > Workspace.WorkSurface.Width ? Workspace.WorkSurface.Width : Math.Max(x, 0);
                    y = y > Workspace.WorkSurface.Height ? Workspace.WorkSurface.Height : Math.Max(y, 0);

                    pointsSelected.Add(new Point(x, y));

                    // Appending the press point closes the polygon back where the stroke began.
                    pointsSelected.Add(mouseDownPoint);
                    selectedPath.FillMode = FillMode.Alternate;
                    selectedPath.Reset();
                    selectedPath.AddLines(pointsSelected.ToArray());
                    // A stroke with zero width or height, such as a perfectly straight horizontal
                    // drag, is discarded and records no undo step.
                    if (selectedPath.GetBounds().Width > 0 && selectedPath.GetBounds().Height > 0)
                    {
                        Workspace.Selection.AddLassoSelection(selectedPath);
                        Workspace.UndoRedoSelection(_oldAllSelectedPath, _oldSrcMask, _oldAllDeltaX, _oldAllDeltaY);
                    }
                    selectedPath.Reset();
                    // The status size is taken from the path just reset, so it drops to zero.
                    Canvas.Status.Size = Size.Truncate(selectedPath.GetBounds().Size);
                }
                Workspace.Selection.SelectedPath.Reset();
                isPenDown = false;
            }
        }

        public override void OnActivate()
        {
            // Starts the selection update timer and clears any stroke left over from an earlier
            // use of the tool.
            Canvas.PaintWindow.SelectionUpdateTimer.Start();
            selectedPath.Reset();
            pointsSelected.Clear();
            Workspace.Selection.SelectionType = ESelectionType.PathSelection;
            Workspace.Selection.Visible = true;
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
    }
}
