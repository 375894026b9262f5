/*
 * Builds a polygon selection one vertex at a time: each left click commits a vertex, pointer
 * movement between clicks draws a rubber-band edge to the cursor, and the polygon closes when a
 * click lands within a few pixels of the first vertex or on a double-click. Once the polygon is
 * closed, pressing inside the selection when no add, subtract or XOR mode is on drags the
 * selection, and arrow keys nudge it. Before each press and each arrow move, the selection's
 * offsets, mask and paths are copied into the _old fields, so UndoRedoSelection can receive the
 * prior state once a move or close finishes. The flags isClosed, isMoveMode, isNear and
 * isDoubleClick decide which branch each mouse event takes, and pointsSelected and count change
 * together.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using MyLib.Pix32;
using Brilator.Painter.Framework;
using Brilator.Painter.UI;
using System.Drawing.Imaging;


namespace Brilator.Painter.Tools
{
    public class PolygonLassoSelectTool : DrawingTool
    {
        /// <summary>
        /// Half-width of the snap square around the first vertex; the checks are strict, so the
        /// cursor must be at most 3 pixels away on each axis.
        /// </summary>
        private const int NEAR_THRESHOLD = 4;
        /// <summary>
        /// Committed vertices of the open polygon; after each commit its length equals count, and
        /// OnPenMove relies on this.
        /// </summary>
        private List<Point> pointsSelected = new List<Point>();
        /// <summary>
        /// Clones of the selection paths taken before a change, handed to UndoRedoSelection as the
        /// prior state.
        /// </summary>
        private List<GraphicsPath> _oldAllSelectedPath = new List<GraphicsPath>();
        private bool isPenDown;
        private bool isMoveMode;
        private bool isClosed;
        private bool isNear;
        /// <summary>
        /// Number of committed vertices; zero means no polygon is in progress, so hover moves draw
        /// nothing.
        /// </summary>
        private int count = 0;
        private Cursor moveCursor;
        private Cursor PolygonLassoSelectionClose;
        private Cursor PolygonLassoSelection;
        /// <summary>
        /// Path rebuilt from the vertices on every change and handed to the selection for display;
        /// it is reset after each close.
        /// </summary>
        private GraphicsPath selectedPath;
        /// <summary>
        /// Anchor for drag moves: OnPenMove passes the offset from this point to MoveSelection.
        /// </summary>
        private Point mouseDownPoint;
        private int _oldAllDeltaX;
        private int _oldAllDeltaY;
        private MemorySurface _oldSrcMask;
        /// <summary>
        /// Set by a double-click close so that the next press first runs Reset and treats the
        /// polygon as closed.
        /// </summary>
        private bool isDoubleClick = false;

        public PolygonLassoSelectTool()
        {
            PolygonLassoSelection = Cursor = new Cursor(GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.PolygonLassoSelection.cur"));
            moveCursor = new Cursor(GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.MoveSelection.cur"));
            PolygonLassoSelectionClose = new Cursor(GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.PolygonLassoSelectionClose.cur"));
            selectedPath = new GraphicsPath();
        }

        public override void OnPenDown(MouseEventArgs e, PenState penState)
        {
            // Cleared first so that an early return or a non-left press leaves OnPenUp with
            // nothing to do.
            isPenDown = false;
            if (e.Button == MouseButtons.Left && Workspace.CheckEditable())
            {
                //此处保存选区数据，以便于undoredo满足要求
                _oldAllDeltaX = Workspace.Selection.AllDeltaX;
                _oldAllDeltaY = Workspace.Selection.AllDeltaY;
                if (Workspace.Selection.Mask != null)
                {
                    // The mask is copied rather than referenced, so later edits to the live mask
                    // do not change the undo snapshot.
                    _oldSrcMask = new MemorySurface(Workspace.Selection.Mask.SrcMaskSurface);

                }
                _oldAllSelectedPath.Clear();
                foreach (GraphicsPath item in Workspace.Selection.AllSelectedPath)
                {
                    _oldAllSelectedPath.Add((GraphicsPath)item.Clone());
                }
                
                // A press on a hidden selection only shows it again and consumes the click; no
                // vertex is added and no drag starts.
                if (Workspace.Selection.Visible == false)
                {
                    Workspace.Selection.Visible = true;
                    if (Workspace.Selection.IsEmpty == false)
                    {
                        Workspace.Canvas.PaintWindow.SelectionUpdateTimer.Start();
                    }

                    return;
                }

                if (isDoubleClick == true)
                {
                    this.Reset();
                    isClosed = true;
                    isDoubleClick = false;
                }
                //描述：如果选区已经闭合，鼠标按下，并且移动的点在选区里面，则进入选区移动状态
                if (isClosed && Workspace.Selection.IsInside(penState) && !Workspace.Selection.IsAdd && !Workspace.Selection.IsSubstract && !Workspace.Selection.IsXOR)
                    isMoveMode = true;
                else
                    isMoveMode = false;

                // Outside move mode, a press begins a new polygon if the last one was closed or
                // the selection is not a temporary one; a press during an open polygon skips this
                // block and only sets isPenDown, because the vertex is committed in OnPenUp.
                if (!isMoveMode)
                {
                    if (isClosed || Workspace.Selection.SelectionType != ESelectionType.TempSelection)
                    {
                        if (!Workspace.Selection.IsEmpty)
                        {
                            Workspace.Invalidate(Workspace.Selection.Bounds);
                        }
                        // Without a combining mode the new polygon replaces the old selection;
                        // with one, the existing paths are kept.
                        if (!Workspace.Selection.IsAdd && !Workspace.Selection.IsSubstract && !Workspace.Selection.IsXOR)
                        {
                            Workspace.Selection.AllSelectedPath.Clear();
                            Workspace.Selection.SelectNone();
                        }
                        // Clears geometry only when no vertices have been committed, so a polygon
                        // in progress survives.
                        if (0 == count)
                        {
                            selectedPath.Reset();
                            pointsSelected.Clear();
                        }

                        isClosed = false;
                        // The selection update timer stays stopped while a polygon is being drawn;
                        // OnPenUp and the double-click handler start it again.
                        Canvas.PaintWindow.SelectionUpdateTimer.Stop();
                    }
                }
                isPenDown = true;
            }
            mouseDownPoint = penState.LocationPoint;
        }

        public override void OnPenMove(MouseEventArgs e, PenState penState)
        {
            //如果进入选区移动状态，则设置cursor样式，完成移动处理
            if (isMoveMode && isPenDown && !Workspace.Selection.IsAdd && !Workspace.Selection.IsSubstract && !Workspace.Selection.IsXOR)
            {
                Cursor.Current = moveCursor;
                Workspace.Selection.MoveSelection(penState.X - mouseDownPoint.X, penState.Y - mouseDownPoint.Y, true);
                return;//后边代码不再执行
            }
            else if (!isClosed && 0 != count)
            {
                Workspace.Selection.SelectionType = ESelectionType.TempSelection;
                int X = (int)penState.X;
                int Y = (int)penState.Y;
                // Clamped to 0..Width and 0..Height, so a cursor at x = -5 becomes 0 and one
                // beyond the edge becomes Width.
                X = X > Workspace.WorkSurface.Width ? Workspace.WorkSurface.Width : Math.Max(X, 0);
                Y = Y > Workspace.WorkSurface.Height ? Workspace.WorkSurface.Height : Math.Max(Y, 0);

                var point = new Point(X, Y);
                // The cursor point is appended only long enough to build the preview path, then
                // removed at index count, which is its position because the list held count
                // points.
                pointsSelected.Add(point);
                selectedPath.Reset();
                selectedPath.AddLines(pointsSelected.ToArray());
                Workspace.Selection.SelectedPath = selectedPath;
                pointsSelected.RemoveAt(count);

                int x = pointsSelected.ToArray()[0].X;
                int y = pointsSelected.ToArray()[0].Y;

                // Example: first vertex (10,10); a cursor at (13,7) is near and shows the close
                // cursor, while (14,10) is not.
                if (X > x - NEAR_THRESHOLD && X < x + NEAR_THRESHOLD && Y > y - NEAR_THRESHOLD && Y < y + NEAR_THRESHOLD)
                {
                    Cursor.Current = PolygonLassoSelectionClose;
                    isNear = true;
                }
                else
                {
                    Cursor.Current = PolygonLassoSelection;
                    isNear = false;
                }
            }//描述：把鼠标放到选区上面时变换为移动cursor
            else if (Workspace.Selection.IsInside(penState) && !Workspace.Selection.IsAdd && !Workspace.Selection.IsSubstract && !Workspace.Selection.IsXOR)
            {
                Cursor.Current = moveCursor;
            }
        }

        public override void OnPenUp(MouseEventArgs e, PenState penState)
        {
            if (e.Button == MouseButtons.Left && isPenDown)
            {
                //如果已经进入移动状态，完成移动操作
                if (isMoveMode && !Workspace.Selection.IsAdd && !Workspace.Selection.IsSubstract && !Workspace.Selection.IsXOR)
                {
                    // Drag finished: the moved selection is committed and the pre-press snapshot
                    // is passed to UndoRedoSelection.
                    Workspace.Selection.MoveSelectionCompleted(true);
                    //此处进行undoredo处理
                    Workspace.UndoRedoSelection(_oldAllSelectedPath, _oldSrcMask, _oldAllDeltaX, _oldAllDeltaY);
                    isPenDown = false;
                    return;//后面的代码不再执行
                }

                //开启计时器
                Canvas.PaintWindow.SelectionUpdateTimer.Start();

                //选区没有闭合，那么把鼠标抬起的点添加
                if (isNear == true)
                {
                    // Closing repeats the first vertex so the outline returns to its start;
                    // Alternate fill makes self-crossing regions alternate between inside and
                    // outside.
                    pointsSelected.Add(pointsSelected.ToArray()[0]);
                    selectedPath.Reset();
                    selectedPath.FillMode = FillMode.Alternate;
                    selectedPath.AddLines(pointsSelected.ToArray());
                    isClosed = true;
                    isNear = false;
                    count = 0;
                    pointsSelected.Clear();
                    Workspace.Selection.SelectionType = ESelectionType.PathSelection;

                    // A polygon with zero width or height is dropped: it is not added and no undo
                    // entry is recorded, though the polygon state is still reset.
                    if (selectedPath.GetBounds().Width > 0
                        && selectedPath.GetBounds().Height > 0)
                    {
                        Workspace.Selection.AddLassoSelection(selectedPath);
                        //做undo处理
                        Workspace.UndoRedoSelection(_oldAllSelectedPath, _oldSrcMask, _oldAllDeltaX, _oldAllDeltaY);
                    }
                    Workspace.Selection.SelectedPath.Reset();
                    selectedPath.Reset();
                }
                else
                {
                    // Not near the start, so the release point is clamped to the surface and
                    // committed as a new vertex.
                    int X = (int)penState.X;
                    int Y = (int)penState.Y;
                    X = X > Workspace.WorkSurface.Width ? Workspace.WorkSurface.Width : Math.Max(X, 0);
                    Y = Y > Workspace.WorkSurface.Height ? Workspace.WorkSurface.Height : Math.Max(Y, 0);

                    pointsSelected.Add(new Point(X, Y));
                    count++;
                    selectedPath.Reset();
                    selectedPath.AddLines(pointsSelected.ToArray());
                    Workspace.Selection.SelectedPath = selectedPath;
                }

                // After a close the path has just been reset, so the status shows an empty size;
                // while the polygon is open it shows the outline's bounds.
                Canvas.Status.Size = Size.Truncate(selectedPath.GetBounds().Size);
            }
        }

        /// <summary>
        /// Double-click closes the polygon from the committed vertices without the near-start test
        /// or the zero-size check.
        /// </summary>
        public override void OnMouseDoubleClick(MouseEventArgs e, PenState penState)
        {
            if (e.Button == MouseButtons.Left)
            {
                //如果已经进入移动状态，完成移动操作
                if (isMoveMode && !Workspace.Selection.IsAdd && !Workspace.Selection.IsSubstract && !Workspace.Selection.IsXOR)
                {
                    Workspace.Selection.MoveSelectionCompleted(true);
                    //此处进行undoredo处理
                    Workspace.UndoRedoSelection(_oldAllSelectedPath, _oldSrcMask, _oldAllDeltaX, _oldAllDeltaY);
                    isPenDown = false;
                    return;//后面的代码不再执行
                }

                //开启计时器
                Canvas.PaintWindow.SelectionUpdateTimer.Start();

                // Nothing to close when no vertex is committed; only the timer restart above takes
                // effect.
                if (pointsSelected.Count == 0)
                {
                    return;
                }

                pointsSelected.Add(pointsSelected.ToArray()[0]);
                selectedPath.Reset();
                selectedPath.FillMode = FillMode.Alternate;
                selectedPath.AddLines(pointsSelected.ToArray());
                isClosed = true;
                isNear = false;
                count = 0;
                pointsSelected.Clear();
                Workspace.Selection.SelectionType = ESelectionType.PathSelection;
                Workspace.Selection.AddLassoSelection(selectedPath);
                //做undo处理
                Workspace.UndoRedoSelection(_oldAllSelectedPath, _oldSrcMask, _oldAllDeltaX, _oldAllDeltaY);
                Workspace.Selection.SelectedPath.Reset();
                selectedPath.Reset();
                Canvas.Status.Size = Size.Truncate(selectedPath.GetBounds().Size);
                // Tells the next OnPenDown to run Reset and treat the selection as closed, so a
                // following press inside it can drag it.
                isDoubleClick = true;
            }
        }

        /// <summary>
        /// Drops any polygon in progress and leaves the selection as a visible path selection;
        /// OnPenDown calls it after a double-click close.
        /// </summary>
        public void Reset()
        {
            selectedPath.Reset();
            pointsSelected.Clear();
            isClosed = false;
            isNear = false;
            count = 0;
            Workspace.Selection.SelectionType = ESelectionType.PathSelection;
            Workspace.Selection.Visible = true;
        }

        /// <summary>
        /// Clears the same state as Reset and also starts the selection update timer.
        /// </summary>
        public override void OnActivate()
        {
            Canvas.PaintWindow.SelectionUpdateTimer.Start();
            selectedPath.Reset();
            pointsSelected.Clear();
            isClosed = false;
            isNear = false;
            count = 0;
            Workspace.Selection.SelectionType = ESelectionType.PathSelection;
            Workspace.Selection.Visible = true;
        }

        public override void OnDeactivate()
        {
            // Clears the size shown in the status bar, which OnPenUp and the double-click handler
            // keep updated.
            Canvas.Status.Size = Size.Empty;
        }

        //描述：对键盘方向键进行处理
        public override void ArrowKeyDown(int x, int y)
        {
            //描述：判断选区是否为空，如果不为空，移动选区。
            if (!Workspace.Selection.Bounds.IsEmpty)
            {
                //此处保存选区数据，以便于undoredo满足要求
                _oldAllDeltaX = Workspace.Selection.AllDeltaX;
                // Arrow moves take their own snapshot because no pen press has happened, so each
                // key press is its own undo step.
                _oldAllDeltaY = Workspace.Selection.AllDeltaY;
                if (Workspace.Selection.Mask != null)
                {
                    _oldSrcMask = new MemorySurface(Workspace.Selection.Mask.SrcMaskSurface);

                }
                _oldAllSelectedPath.Clear();
                foreach (GraphicsPath item in Workspace.Selection.AllSelectedPath)
                {
                    _oldAllSelectedPath.Add((GraphicsPath)item.Clone());
                }
                
                // Move and completion happen in one step, unlike a mouse drag, which calls
                // MoveSelection on each pointer move and completes on release.
                Workspace.Selection.MoveSelection(x, y, true);
                Workspace.Selection.MoveSelectionCompleted(true);
                //此处进行undoredo处理
                Workspace.UndoRedoSelection(_oldAllSelectedPath, _oldSrcMask, _oldAllDeltaX, _oldAllDeltaY);
                
            }
            // Runs whether or not the selection moved.
            this.Workspace.Update();
        }
    }
}
