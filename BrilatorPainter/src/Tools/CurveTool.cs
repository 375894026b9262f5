/*
 * Builds cubic Bézier paths from clicks and drags, draws them over the canvas, and turns them into
 * a lasso selection or a brush stroke. OnPenDown adds anchors to currentBezierPoint. OnPenMove
 * drags the mirrored handles of the newest anchor and detects when the pointer nears the first
 * anchor to close the path. DrawBezierCurve paints the result in colours inverted from the pixels
 * beneath. A closed path moves into allBezierPathPoints and allBezierPath when the next click
 * starts a new one. Undo and Redo first step through anchors and finished paths using two redo
 * stacks, and only fall through to the canvas undo manager when the tool has nothing left,
 * counting those steps in undoNotInCurve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Brilator.Painter.UI.WPFCtrl;
using Brilator.Painter.Properties;
using Brilator.Painter.Painting;
using CommonLib.UI;
using MyLib.Pix32;
using Brilator.Painter.Framework;
using MessageBox = CommonLib.UI.MessageWindow;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using Point = System.Drawing.Point;


namespace Brilator.Painter.Tools
{
    /// <summary>
    /// All curve state lives in instance fields. OnDeactivate discards anchors, finished paths and
    /// redo stacks but leaves the conversion flags, which the next pen-down resets when isDrawCurve
    /// is false.
    /// </summary>
    public class CurveTool : DrawingTool
    {
        /// <summary>
        /// 控制点与端点的距离为该值时,描点图标变为“可闭合”图标
        /// </summary>
        private const int CLOSE_OFFSET = 8;
        /// <summary>
        /// 场景局部刷新时所扩大的矩形值
        /// </summary>
        private const int INFLATE_OFFSET = 10;

        private Brilator.Painter.UI.WPFCtrl.LayerPanelCtrl _layerPanel;
        /// <summary>
        /// The Undo and Redo items of this menu are enabled or disabled directly by this tool after
        /// each anchor change, undo and redo.
        /// </summary>
        private Brilator.Painter.UI.WPFCtrl.MenuCtrl menuPanel;
        /// <summary>
        /// 主要是开一个笔刷用于曲线转换成笔触
        /// </summary>
        private Brilator.Painter.Painting.PaintbrushManager paintbrushManager;
        private Brilator.Painter.UI.WPFCtrl.ToolBoxCtrl toolBoxCtrl;
        /// <summary>
        /// 绘图中的数据结构
        /// </summary>
        private List<AnchorPoint> currentBezierPoint = new List<AnchorPoint>();
        /// <summary>
        /// 重设后的绘图点
        /// </summary>
        private List<List<AnchorPoint>> allBezierPathPoints = new List<List<AnchorPoint>>();
        /// <summary>
        /// 重设后的绘图路径
        /// </summary>
        private List<GraphicsPath> allBezierPath = new List<GraphicsPath>();
        /// <summary>
        /// 重做堆栈
        /// </summary>
        private Stack<AnchorPoint> undoRedoStack = new Stack<AnchorPoint>();
        /// <summary>
        /// 大的重做堆栈
        /// </summary>
        private Stack<Stack<AnchorPoint>> undoRedoAllStack = new Stack<Stack<AnchorPoint>>();
        /// <summary>
        /// 是否绘制路径
        /// </summary>
        private bool isDrawCurve = true;
        /// <summary>
        /// 目标控制点
        /// </summary>
        private AnchorPoint target;
        /// <summary>
        /// 是否蓝色的点点消失
        /// </summary>
        private bool isDrawTarget = true;
        /// <summary>
        /// 是否将封闭曲线
        /// </summary>
        private bool isClose = false;
        /// <summary>
        /// 当绘图最后一个控制点
        /// </summary>
        private AnchorPoint lastPoint;
        /// <summary>
        /// 是否处于绘图状态
        /// </summary>
        private bool isPenDown = false;
        /// <summary>
        /// 曲线的颜色
        /// </summary>
        private Color bezierColor = Color.Black;
        /// <summary>
        /// 对话框
        /// </summary>
        private SelectPenTypeDialog spt;
        /// <summary>
        /// 刷新场景矩形
        /// </summary>
        private Rectangle bounds = default(Rectangle);
        /// <summary>
        /// 一般状态下的鼠标形状
        /// </summary>
        private System.Windows.Forms.Cursor normalCursor;
        /// <summary>
        /// 封闭状态下的鼠标形状
        /// </summary>
        private System.Windows.Forms.Cursor closeCursor;
        /// <summary>
        /// 曲线是否已经转化为选区，但是还没有“抬笔”
        /// </summary>
        private bool isConvertSelection = false;
        /// <summary>
        /// 曲线是否已经转化为笔触，但是还没有“抬笔”
        /// </summary>
        private bool isStroke = false;
        /// <summary>
        /// 重做堆栈是否达到堆底
        /// </summary>
        private bool isReachStackBottom = false;
        /// <summary>
        /// 撤销曲线时是否也撤销了选择
        /// </summary>
        private bool isUndoSelection = false;
        /// <summary>
        /// 撤销曲线时是否也撤销了转换成笔触
        /// </summary>
        private bool isUndoStroke = false;
        /// <summary>
        /// 撤销次数同绘图次数差值
        /// </summary>
        private int undoNotInCurve = 0;
        //老的选区信息
        int _oldAllDeltaX, _oldAllDeltaY;
        /// <summary>
        /// Together with _oldAllDeltaX, _oldAllDeltaY and _oldAllSelectedPath, this holds the
        /// selection as it was just before ConvertToSelection changes it, and is handed to
        /// Workspace.UndoRedoSelection. It is only replaced when the selection has a mask at that
        /// moment.
        /// </summary>
        MyLib.Pix32.MemorySurface _oldSrcMask = null;
        /// <summary>
        /// Filled with clones rather than the live paths, so later changes to the selection do not
        /// alter the saved state.
        /// </summary>
        List<GraphicsPath> _oldAllSelectedPath = new List<GraphicsPath>();

        /// <summary>
        /// 工具构造函数
        /// </summary>
        /// <param name="paintbrushManager">画笔管理器</param>
        /// <param name="layerPanel">图层面板</param>
        /// <param name="toolBoxCtrl">工具面板</param>
        /// <param name="menuPanel">菜单面板</param>
        /// <param name="spt">对话框</param>
        public CurveTool(PaintbrushManager paintbrushManager, LayerPanelCtrl layerPanel, ToolBoxCtrl toolBoxCtrl, MenuCtrl menuPanel, ref SelectPenTypeDialog spt)
        {
            this.paintbrushManager = paintbrushManager;
            this.toolBoxCtrl = toolBoxCtrl;
            this._layerPanel = layerPanel;
            // The dialog is kept and reused by ConvertToStroke, which reads its IsReturnOk flag
            // and resets it after acting on it.
            this.spt = spt;
            this.menuPanel = menuPanel;
            // Both cursors load from .cur streams embedded in this assembly. normalCursor also
            // becomes the tool's Cursor, and OnPenMove switches Cursor.Current between the two as
            // the pointer nears the first anchor.
            normalCursor = this.Cursor =
                new System.Windows.Forms.Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.Curve.cur"));
            closeCursor = new System.Windows.Forms.Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.CurveClose.cur"));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #region properties
        /// <summary>
        /// 重做堆栈是否达到最大
        /// </summary>
        public bool IsReachStackBottom
        {
            // Set by Undo when the only anchor of the only remaining path is removed, and cleared
            // at the start of the first two branches of Redo.
            get { return isReachStackBottom; }
        }
        #endregion

        #region private method
        /// <summary>
        /// 设置被禁止或许激活的重做菜单项
        /// </summary>
        private void SetRedoMenu()
        {
            // While anchors wait on either redo stack, Redo stays enabled for them. Otherwise the
            // item mirrors the canvas undo manager, so the menu hands over to canvas history only
            // once the tool's own history is empty.
            if (IsHasRedo)
            {
                menuPanel.RedoItem.IsEnabled = true;
            }
            else
            {
                menuPanel.RedoItem.IsEnabled = Workspace.Canvas.UndoManager.CanRedo;
            }
        }
        /// <summary>
        /// 设置被禁止或激活的撤销菜单项
        /// </summary>
        private void SetUndoMenu()
        {
            // While the tool holds anchors or finished paths, Undo stays enabled regardless of
            // canvas history; otherwise the canvas manager decides.
            if (IsHasUndo)
            {
                menuPanel.UndoItem.IsEnabled = true;
            }
            else
            {
                menuPanel.UndoItem.IsEnabled = Workspace.Canvas.UndoManager.CanUndo;
            }
        }
        #endregion

        #region Undo/Redo
        /// <summary>
        /// 撤销上一步锚点操作
        /// </summary>
        public void Undo()
        {
            // Conversions are undone before anchors. A stroke applied while the selection
            // conversion is still active is undone first and leaves the curve hidden, because the
            // selection remains in effect. Each conversion undo steps the canvas undo manager once
            // and counts it in undoNotInCurve.
            if (isConvertSelection && !isUndoSelection && isStroke && !isUndoStroke)
            {
                //曲线已经转换为笔触
                isStroke = false;
                isUndoStroke = true;
                isDrawCurve = false;
                if (Workspace.Canvas.UndoManager.CanUndo)
                {
                    // undoNotInCurve counts canvas steps undone from this tool that Redo has not
                    // yet replayed; Redo decrements it.
                    undoNotInCurve += 1;
                    Workspace.Canvas.UndoManager.Undo();
                }
                SetUndoMenu();
            }
            else if (isConvertSelection && !isUndoSelection)
            {
                // Undoing the selection conversion shows the curve again and hides the selection.
                // isUndoSelection lets Redo restore both.
                isConvertSelection = false;
                isDrawCurve = true;
                isUndoSelection = true;
                if (Workspace.Canvas.UndoManager.CanUndo)
                {
                    undoNotInCurve += 1;
                    Workspace.Canvas.UndoManager.Undo();
                }
                Workspace.Selection.Visible = false;
                SetUndoMenu();
            }
            else if (isStroke && !isUndoStroke)
            {          
                // A stroke made directly from the curve is undone and the curve shown again.
                // isUndoStroke lets Redo mark it as stroked once more.
                isStroke = false;
                isUndoStroke = true;
                isDrawCurve = true;
                if (Workspace.Canvas.UndoManager.CanUndo)
                {
                    undoNotInCurve += 1;
                    Workspace.Canvas.UndoManager.Undo();
                }
                SetUndoMenu();
            }
            else
            {
                if (!isDrawCurve)
                {
                    isDrawCurve = true;
                }
                // With two or more anchors, the last one moves to the redo stack and the new last
                // anchor becomes the target. If that target sits on the first anchor's position,
                // lastPoint is the target itself. This is always so when one anchor remains, and
                // also when the path was closed, so index Count - 2 is only read when at least two
                // anchors remain.
                if (currentBezierPoint.Count > 1)
                {
                    undoRedoStack.Push(currentBezierPoint[currentBezierPoint.Count - 1]);
                    currentBezierPoint.RemoveAt(currentBezierPoint.Count - 1);
                    target = currentBezierPoint[currentBezierPoint.Count - 1];
                    //曲线闭合的时候
                    if (target.BezierPoint.X == currentBezierPoint[0].BezierPoint.X && target.BezierPoint.Y == currentBezierPoint[0].BezierPoint.Y)
                    {
                        lastPoint = target;
                    }
                    else
                    {
                        lastPoint = currentBezierPoint[currentBezierPoint.Count - 2];
                    }
                    Workspace.InvalidateAll();
                    Workspace.Update();
                }
                else if (currentBezierPoint.Count == 1)
                {
                    // Removing the only anchor empties the current path. If finished paths exist,
                    // the last of them becomes the current path again. The current redo stack, now
                    // topped by the removed anchor, is saved on undoRedoAllStack, and Redo later
                    // pops it back and restores that anchor first.
                    undoRedoStack.Push(currentBezierPoint[currentBezierPoint.Count - 1]);
                    currentBezierPoint.RemoveAt(currentBezierPoint.Count - 1);
                    if (allBezierPath.Count > 0)
                    {
                        #region 当前绘图路径为空但重做堆栈不空
                        //把最后绘制的路径赋给当前绘图路径，同时把当前的绘图数据压栈
                        currentBezierPoint.AddRange(allBezierPathPoints[allBezierPathPoints.Count - 1]);
                        allBezierPathPoints.RemoveAt(allBezierPathPoints.Count - 1);
                        allBezierPath.RemoveAt(allBezierPath.Count - 1);
                        undoRedoAllStack.Push(undoRedoStack);
                        // A fresh stack is needed because the saved one is held by reference on
                        // undoRedoAllStack.
                        undoRedoStack = new Stack<AnchorPoint>();
                        target = currentBezierPoint[currentBezierPoint.Count - 1];
                        lastPoint = target;
                        #endregion
                    }
                    else
                    {
                        // No path is left. target is cleared so DrawBezierCurve draws no handles,
                        // and the Undo item falls back to canvas history.
                        target = null;
                        isReachStackBottom = true;
                        menuPanel.UndoItem.IsEnabled = Workspace.Canvas.UndoManager.CanUndo;
                    }
                    Workspace.InvalidateAll();
                    Workspace.Update();
                }
                else
                {
                    // The tool holds no anchors at all, so the step goes to the canvas undo
                    // manager and is counted.
                    menuPanel.UndoItem.IsEnabled = Workspace.Canvas.UndoManager.CanUndo;
                    if (Workspace.Canvas.UndoManager.CanUndo)
                    {
                        undoNotInCurve += 1;
                        Workspace.Canvas.UndoManager.Undo();
                    }
                }
            }
            // After any undo something may be redoable, so the Redo item is always refreshed here.
            SetRedoMenu();
        }
        /// <summary>
        /// 是否存在可重做的数据
        /// </summary>
        public bool IsHasRedo
        {
            get { return undoRedoStack.Count > 0 || undoRedoAllStack.Count > 0; }
        }
        /// <summary>
        /// 是否存在可撤销的数据
        /// </summary>
        public bool IsHasUndo
        {
            // Finished paths are counted by their anchor lists. allBezierPath is added to and
            // removed from together with allBezierPathPoints everywhere in this class, so both
            // counts agree.
            get { return currentBezierPoint.Count > 0 || allBezierPathPoints.Count > 0; }
        }
        /// <summary>
        /// 重做锚点上一步撤销的操作
        /// </summary>
        public void Redo()
        {
            // Anchors are replayed one at a time from the current redo stack, in the reverse of
            // the order Undo pushed them. lastPoint is the previous anchor, or the target itself
            // when it is alone, so the handle drag and repaint bounds follow the same segment as
            // during drawing.
            if (undoRedoStack.Count > 0 && undoNotInCurve >= 0)
            {
                #region 当前重做堆栈中有数据并且撤销次数不是负的
                if (!isDrawCurve)
                {
                    isDrawCurve = true;
                }
                this.isReachStackBottom = false;
                target = undoRedoStack.Pop();
                currentBezierPoint.Add(target);
                if (currentBezierPoint.Count < 2)
                {
                    lastPoint = target;
                }
                else
                {
                    lastPoint = currentBezierPoint[currentBezierPoint.Count - 2];
                }
                Workspace.InvalidateAll();
                Workspace.Update();
                #endregion
            }
            else if (undoRedoStack.Count == 0 && undoNotInCurve == 0)
            {
                #region 当前重做堆栈中没有数据并且撤销次数为0
                // This branch runs when the current redo stack is empty and no canvas steps are
                // outstanding: either a whole earlier path is brought back, or the step goes to
                // canvas history.
                this.isReachStackBottom = false;
                if (!isDrawCurve)
                {
                    isDrawCurve = true;
                }
                if (undoRedoAllStack.Count > 0)
                {
                    // The current anchors move into the finished lists, and their GraphicsPath is
                    // built before currentBezierPoint is replaced, because
                    // TranslateBezierPointToArray reads that field.
                    allBezierPathPoints.Add(currentBezierPoint);
                    GraphicsPath gp = new GraphicsPath();

                    gp.AddBeziers(TranslateBezierPointToArray());
                    allBezierPath.Add(gp);
                    // The saved stack is restored. Its top is the first anchor of the later path,
                    // which Undo pushed just before saving the stack, so the new current path
                    // starts with that one anchor and lastPoint equals target.
                    undoRedoStack = undoRedoAllStack.Pop();
                    currentBezierPoint = new List<AnchorPoint>();
                    target = undoRedoStack.Pop();
                    currentBezierPoint.Add(target);
                    if (currentBezierPoint.Count < 2)
                    {
                        lastPoint = target;
                    }
                    else
                    {
                        lastPoint = currentBezierPoint[currentBezierPoint.Count - 2];
                    }
                }
                else
                {
                    // No tool history is waiting, so one canvas step is redone and the counter
                    // goes down by one.
                    if (Workspace.Canvas.UndoManager.CanRedo)
                    {
                        undoNotInCurve -= 1;
                        Workspace.Canvas.UndoManager.Redo();
                    }
                    // The Redo item follows the canvas manager unless the counter is balanced and
                    // tool anchors still wait.
                    if (undoNotInCurve != 0 || !this.IsHasRedo)
                    {
                        menuPanel.RedoItem.IsEnabled = Workspace.Canvas.UndoManager.CanRedo;
                    }
                    if (!this.IsHasUndo)
                    {
                        isDrawCurve = false;
                    }

                    // If the canvas step replayed the selection conversion, the selection is shown
                    // again and the curve hidden, as ConvertToSelection left them. A pending
                    // stroke undo likewise becomes a stroke again.
                    if (isUndoSelection)
                    {
                        Workspace.Selection.Visible = true;
                        isUndoSelection = false;
                        isConvertSelection = true;
                        isDrawCurve = false;
                    }
                    if (isUndoStroke)
                    {
                        isUndoStroke = false;
                        isStroke = true;
                    }
                }
                Workspace.InvalidateAll();
                Workspace.Update();
                #endregion
            }
            else
            {
                // Canvas steps are still outstanding from this tool, or anchors wait while the
                // counter is negative, so the canvas manager is stepped forward.
                if (Workspace.Canvas.UndoManager.CanRedo)
                {
                    undoNotInCurve -= 1;
                    Workspace.Canvas.UndoManager.Redo();
                }
                if (undoNotInCurve != 0 || !IsHasRedo)
                {
                    menuPanel.RedoItem.IsEnabled = Workspace.Canvas.UndoManager.CanRedo;
                }
                else
                {
                    // Once the counter is back to zero and anchors wait on a redo stack, Redo
                    // stays enabled for them.
                    menuPanel.RedoItem.IsEnabled = IsHasRedo;
                }
                if (isUndoSelection)
                {
                    Workspace.Selection.Visible = true;
                    isUndoSelection = false;
                    isConvertSelection = true;
                    isDrawCurve = false;
                }
                if (isUndoStroke)
                {
                    isUndoStroke = false;
                    isStroke = true;
                }
            }
            // Redo may have restored anchors or canvas steps, so the Undo item is refreshed last.
            SetUndoMenu();
        }
        #endregion

        #region override methods
        public override void OnActivate()
        {
        }

        public override void OnDeactivate()
        {
            // Switching tools discards all anchors, finished paths and both redo stacks, then
            // repaints so no curve overlay remains.
            ReInitBezierStruct();
            Workspace.InvalidateAll();
            Workspace.Update();
        }

        private void ReInitBezierStruct()
        {
            // Lists are cleared in place; isDrawCurve and the conversion flags are left for
            // OnPenDown to reset.
            currentBezierPoint.Clear();
            allBezierPath.Clear();
            allBezierPathPoints.Clear();
            undoRedoAllStack.Clear();
            undoRedoStack.Clear();
        }
        /// <summary>
        /// 返回两点表示的矩形
        /// </summary>
        /// <param name="p1">第一个点</param>
        /// <param name="p2">第二个点</param>
        /// <returns>两个点所表示的矩形</returns>
        private Rectangle GetPointBound(Point p1, Point p2)
        {
            // Normalises two corners in any order: (10,30) and (4,12) give a rectangle at (4,12)
            // of size 6×18. A zero-width or zero-height result is possible when the points share
            // an axis.
            Rectangle r = new Rectangle(p1.X < p2.X ? p1.X : p2.X, p1.Y < p2.Y ? p1.Y : p2.Y, Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y));
            return r;
        }
        /// <summary>
        /// 返回曲线路径的矩形
        /// </summary>
        /// <param name="p1">曲线路径上的第一个点</param>
        /// <param name="p2">曲线路径上的第二个点</param>
        /// <returns>包含曲线路径的矩形</returns>
        private Rectangle GetBezierBound(AnchorPoint p1, AnchorPoint p2)
        {
            // Only each anchor's two handles are used. Handles dragged in OnPenMove are mirrored
            // around the anchor, and new anchors start with all three points equal, so each anchor
            // lies inside its handle rectangle. The union then holds the start, both inner control
            // points and the end of the segment, and by the convex hull property of cubic Béziers
            // the whole segment, plus the margin.
            Rectangle rect = Rectangle.Empty;
            Rectangle rect1 = GetPointBound(p1.ControlPoint1, p1.ControlPoint2);
            Rectangle rect2 = GetPointBound(p2.ControlPoint1, p2.ControlPoint2);
            rect = Rectangle.Union(rect1, rect2);
            rect.Inflate(INFLATE_OFFSET, INFLATE_OFFSET);
            return rect;
        }

        public override void OnPenDown(System.Windows.Forms.MouseEventArgs e, PenState penState)
        {
            // Only the left button places anchors; other buttons leave the curve untouched.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                #region 判定是否绘图成功
                this.isPenDown = true;
                isDrawTarget = true;
                //如果重新绘图，则复位曲线状态 
                if (!isDrawCurve)
                {
                    // After a conversion the curve is hidden, so this click starts over with empty
                    // structures and cleared conversion and closing flags.
                    isDrawCurve = true;
                    ReInitBezierStruct();
                    isConvertSelection = false;
                    isStroke = false;
                    isUndoSelection = false;
                    isUndoStroke = false;
                    isClose = false;
                }
                if (isClose)
                {
                    // isClose was set by OnPenMove while the pointer was near the first anchor.
                    // The first anchor object itself is appended, not a copy, so the drag that
                    // follows reshapes the handles of the anchor the path both starts and ends on.
                    currentBezierPoint.Add(currentBezierPoint[0]);
                    target = currentBezierPoint[0];
                    lastPoint = currentBezierPoint[0];
                }
                else
                {
                    #region 是否重绘图
                    // A previous click closed the path, leaving its last anchor on the first
                    // anchor's position. This click moves that path into the finished lists and
                    // begins a new empty current path. A new list is needed because
                    // allBezierPathPoints keeps the old one by reference.
                    if (target != null && currentBezierPoint.Count > 1)
                    {
                        if (target.BezierPoint.X == currentBezierPoint[0].BezierPoint.X && target.BezierPoint.Y == currentBezierPoint[0].BezierPoint.Y)
                        {
                            allBezierPathPoints.Add(currentBezierPoint);
                            GraphicsPath gp = new GraphicsPath();
                            gp.AddBeziers(TranslateBezierPointToArray());
                            allBezierPath.Add(gp);
                            currentBezierPoint = new List<AnchorPoint>();
                        }
                    }
                    #endregion

                    // Placing an anchor makes earlier undone steps unreachable, so both redo
                    // stacks are dropped and Redo is disabled.
                    if (undoRedoStack.Count > 0 || undoRedoAllStack.Count > 0)
                    {
                        undoRedoStack.Clear();
                        undoRedoAllStack.Clear();
                        menuPanel.RedoItem.IsEnabled = false;
                    }

                    if (currentBezierPoint.Count < 1)
                    {
                        // The first anchor of a path gets separate lastPoint and target objects at
                        // the click point; later drags change only the target's handles.
                        lastPoint = new AnchorPoint(penState.LocationPoint, penState.LocationPoint, penState.LocationPoint);
                        target = new AnchorPoint(penState.LocationPoint, penState.LocationPoint, penState.LocationPoint);
                        currentBezierPoint.Add(target);
                    }
                    else
                    {
                        // A click on the current anchor itself adds nothing, and the drag then
                        // reshapes the handles of the existing anchor.
                        if (target.BezierPoint.X != penState.LocationPoint.X || target.BezierPoint.Y != penState.LocationPoint.Y)
                        {
                            // lastPoint is a copy of the previous anchor, used for repaint bounds.
                            // The new anchor starts with both handles on the click point, giving a
                            // straight segment until the pen is dragged.
                            lastPoint = new AnchorPoint(target.BezierPoint, target.ControlPoint1, target.ControlPoint2);
                            target = new AnchorPoint(penState.LocationPoint, penState.LocationPoint, penState.LocationPoint);
                            currentBezierPoint.Add(target);
                        }
                    }
                }
                // Undo stays available while any anchor or finished path exists.
                if (currentBezierPoint.Count > 0 || allBezierPathPoints.Count > 0)
                {
                    menuPanel.UndoItem.IsEnabled = true;
                }
                else
                {
                    menuPanel.UndoItem.IsEnabled = false;
                }
                #region 判定背景是否需要局部刷新
                Workspace.Canvas.PaintWindow.ImageToView((PointF)target.BezierPoint);
                if (isClose)
                {
                    // Closing will move the first anchor's handles. That changes the segment
                    // entering it from the last real anchor (index Count - 2, since the closing
                    // duplicate is last) and the segment leaving it towards anchor 1. All three
                    // unions accumulate into bounds, which OnPenMove keeps growing.
                    bounds = Rectangle.Union(bounds, GetBezierBound(currentBezierPoint[0], currentBezierPoint[currentBezierPoint.Count - 2]));
                    bounds = Rectangle.Union(bounds, GetBezierBound(currentBezierPoint[1], currentBezierPoint[0]));
                    bounds = Rectangle.Union(bounds, GetBezierBound(currentBezierPoint[1], currentBezierPoint[currentBezierPoint.Count - 2]));
                    bounds.Inflate(INFLATE_OFFSET, INFLATE_OFFSET);
                    FreshImage(bounds);
                }
                else
                {
                    // Otherwise only the segment from the previous anchor to the new one needs
                    // repainting.
                    FreshImage(GetBezierBound(lastPoint, target));
                }
                #endregion
                #endregion
            }
        }

        public override void OnPenMove(System.Windows.Forms.MouseEventArgs e, PenState penState)
        {
            #region 判定鼠标指针是否发生相应的流状态变化
            // The closing test runs on every move, with or without the pen down, so the cursor
            // previews closing before the click. It needs at least two anchors.
            if (currentBezierPoint.Count > 1)
            {
                if (penState.LocationPoint.X >= currentBezierPoint[0].BezierPoint.X - CLOSE_OFFSET && penState.LocationPoint.X <= currentBezierPoint[0].BezierPoint.X + CLOSE_OFFSET)
                {
                    if (penState.LocationPoint.Y >= currentBezierPoint[0].BezierPoint.Y - CLOSE_OFFSET && penState.LocationPoint.Y <= currentBezierPoint[0].BezierPoint.Y + CLOSE_OFFSET)
                    {
                        isClose = true;
                        System.Windows.Forms.Cursor.Current = closeCursor;
                    }
                    else
                    {
                        isClose = false;
                        System.Windows.Forms.Cursor.Current = normalCursor;
                    }
                }
                else
                {
                    isClose = false;
                    System.Windows.Forms.Cursor.Current = normalCursor;
                }
            }
            else
            {
                isClose = false;
                System.Windows.Forms.Cursor.Current = normalCursor;
            }
            #endregion

            if (isPenDown)
            {
                // The old bounds are invalidated first so the handles drawn at their previous
                // position are erased. bounds then grows to cover the current handle span before
                // the handles move.
                FreshImage(bounds);
                bounds = Rectangle.Union(bounds, GetPointBound(target.ControlPoint1, target.ControlPoint2));
                bounds.Inflate(INFLATE_OFFSET, INFLATE_OFFSET);
                // ControlPoint2 follows the pointer and ControlPoint1 is its reflection through
                // the anchor. For example, anchor (100,100) and pointer (110,90) give
                // ControlPoint1 (90,110), keeping the curve smooth through the anchor.
                target.ControlPoint2 = penState.LocationPoint;
                target.ControlPoint1 = new Point(2 * target.BezierPoint.X - penState.LocationPoint.X, 2 * target.BezierPoint.Y - penState.LocationPoint.Y);
                // target and lastPoint share a position right after closing, when both are the
                // first anchor, so both segments around it are covered. With a single anchor the
                // count check sends it to the plain case.
                if (target.BezierPoint.X == lastPoint.BezierPoint.X && target.BezierPoint.Y == lastPoint.BezierPoint.Y
                    && currentBezierPoint.Count >= 2)
                {

                    bounds = Rectangle.Union(bounds, GetBezierBound(currentBezierPoint[0], currentBezierPoint[currentBezierPoint.Count - 2]));
                    bounds = Rectangle.Union(bounds, GetBezierBound(currentBezierPoint[1], currentBezierPoint[0]));
                    bounds = Rectangle.Union(bounds, GetBezierBound(currentBezierPoint[1], currentBezierPoint[currentBezierPoint.Count - 2]));
                    bounds.Inflate(INFLATE_OFFSET, INFLATE_OFFSET);
                }
                else
                {
                    bounds = GetBezierBound(lastPoint, target);
                    bounds.Inflate(INFLATE_OFFSET, INFLATE_OFFSET);
                }
                // The new area is invalidated so the handles and segment are drawn at their new
                // place.
                FreshImage(bounds);
            }
        }
        /// <summary>
        /// 设置背景局部刷新
        /// </summary>
        /// <param name="rect">需要刷新的图像区域</param>
        private void FreshImage(Rectangle rect)
        {
            // Only the rectangle's corner is mapped from image to view coordinates; width and
            // height are passed through unchanged.
            PointF point = Workspace.Canvas.PaintWindow.ImageToView((PointF)rect.Location);

            System.Drawing.Rectangle rec = new System.Drawing.Rectangle((int)point.X, (int)point.Y, rect.Width, rect.Height);
            Workspace.Canvas.PaintWindow.Invalidate(rec);
        }

        public override void OnPenUp(System.Windows.Forms.MouseEventArgs e, PenState penState)
        {
            if (isPenDown)
            {
                // Releasing ends handle dragging and clears isClose, so a closing state from this
                // drag does not carry into the next click. OnPenMove sets it again from the
                // pointer.
                isPenDown = false;
                isClose = false;
            }
        }
        #endregion
        /// <summary>
        /// 将贝塞尔曲线路径转化为点集
        /// </summary>
        /// <returns>返回点集</returns>
        private Point[] TranslateBezierPointToArray()
        {
            // This builds the GDI+ Bézier point format of one start point followed by three points
            // per segment. Three anchors give 7 points: B0, C2 of 0, C1 of 1, B1, C2 of 1, C1 of
            // 2, B2. A single anchor yields 4 points, one degenerate segment, and an empty list
            // yields an empty array.
            List<Point> point = new List<Point>();
            if (currentBezierPoint.Count <= 0)
            {
                return point.ToArray();
            }
            point.Add(currentBezierPoint[0].BezierPoint);
            point.Add(currentBezierPoint[0].ControlPoint2);
            for (int i = 1; i < currentBezierPoint.Count - 1; i++)
            {
                point.Add(currentBezierPoint[i].ControlPoint1);
                point.Add(currentBezierPoint[i].BezierPoint);
                point.Add(currentBezierPoint[i].ControlPoint2);
            }
            point.Add(currentBezierPoint[currentBezierPoint.Count - 1].ControlPoint1);
            point.Add(currentBezierPoint[currentBezierPoint.Count - 1].BezierPoint);
            return point.ToArray();
        }

        public void DontDrawTarget()
        {
            // Hides the target's handles and filled anchor marker by clearing isDrawTarget, then
            // repaints the last bounds. The next OnPenDown sets the flag again.
            isDrawTarget = false;
            Workspace.Invalidate(bounds);
        }

        public void ClearBezierPoint()
        {
            // No anchors are removed. Like DontDrawTarget, this only hides the target's handles,
            // but it repaints the whole workspace.
            isDrawTarget = false;

            Workspace.InvalidateAll();
        }
        /// <summary>
        /// 将曲线转化选区,并将曲线恢复到绘图前的状态
        /// </summary>
        public void ConvertToSelection()
        {
            #region 对文字图层的特殊考虑
            // Conversion needs a bitmap layer. On Yes the current text layer is turned into one;
            // on No the method returns with nothing changed.
            if (Workspace.Canvas.IsTextLayerEdit())
            {
                System.Windows.Forms.DialogResult dr = MessageBox.Show(Brilator.Painter.Properties.Resources.TextNotEdit, Brilator.Painter.Properties.Resources.MessageBoxTitle, MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                if (System.Windows.Forms.DialogResult.Yes == dr)
                {
                    Workspace.Canvas.Document.SetCurrentLayerToBitmapLayer();
                }
                else
                {
                    return;
                }
            }
            #endregion
            if (currentBezierPoint.Count > 0 || allBezierPath.Count > 0)
            {
                // isConvertSelection blocks a second conversion until Undo reverts this one or a
                // new pen-down resets the curve.
                if (!isConvertSelection)
                {
                    isConvertSelection = true;
                    // The selection state is captured before AddLassoSelection changes it, so the
                    // values handed to UndoRedoSelection describe the selection as it was
                    // beforehand.
                    _oldAllDeltaX = Workspace.Selection.AllDeltaX;
                    _oldAllDeltaY = Workspace.Selection.AllDeltaY;
                    if (Workspace.Selection.Mask != null)
                    {
                        _oldSrcMask = new MemorySurface(Workspace.Selection.Mask.SrcMaskSurface);
                    }
                    _oldAllSelectedPath.Clear();
                    foreach (GraphicsPath path in Workspace.Selection.AllSelectedPath)
                    {
                        _oldAllSelectedPath.Add((GraphicsPath)path.Clone());
                    }
                    // The current anchors form one closed figure. Each finished path is appended
                    // as its own figure (connect false), so several closed curves become one
                    // selection path.
                    GraphicsPath gp = new GraphicsPath();
                    gp.AddBeziers(TranslateBezierPointToArray());
                    gp.CloseFigure();
                    // The invalidation rectangle starts from the target's handles and grows with
                    // every finished path and the combined path.
                    Rectangle rect = GetPointBound(target.ControlPoint1, target.ControlPoint2);
                    foreach (GraphicsPath path in allBezierPath)
                    {
                        rect = Rectangle.Union(rect, Rectangle.Ceiling(path.GetBounds()));
                        gp.AddPath(path, false);
                    }
                    // The combined path is set as SelectedPath and added as a lasso selection.
                    // Only then is the earlier snapshot registered through UndoRedoSelection, and
                    // SelectedPath is reset afterwards.
                    Workspace.Selection.SelectedPath = gp;
                    Workspace.Selection.AddLassoSelection(gp);
                    Workspace.UndoRedoSelection(_oldAllSelectedPath, _oldSrcMask, _oldAllDeltaX, _oldAllDeltaY);
                    Workspace.Selection.SelectedPath.Reset();
                    rect = Rectangle.Union(rect, Rectangle.Ceiling(gp.GetBounds()));
                    // The curve is hidden. The next pen-down starts a new curve, while Undo can
                    // bring this one back.
                    isDrawCurve = false;
                    isUndoSelection = false;
                    rect.Inflate(INFLATE_OFFSET, INFLATE_OFFSET);
                    Workspace.Selection.Visible = true;
                    // The repaint rectangle is mapped like FreshImage does: the corner to view
                    // coordinates, the size unchanged.
                    PointF point = Workspace.Canvas.PaintWindow.ImageToView((PointF)rect.Location);

                    System.Drawing.Rectangle rec = new System.Drawing.Rectangle((int)point.X, (int)point.Y, rect.Width, rect.Height);
                    Workspace.Canvas.PaintWindow.Invalidate(rec);
                }
            }
        }
        /// <summary>
        /// 将曲线转换成笔触图形
        /// </summary>
        public void ConvertToStroke()
        {
            #region 对文字图层的特殊考虑
            // Stroking also needs a bitmap layer; declining leaves everything unchanged.
            if (Workspace.Canvas.IsTextLayerEdit())
            {
                System.Windows.Forms.DialogResult dr = MessageBox.Show(Brilator.Painter.Properties.Resources.TextNotEdit, Brilator.Painter.Properties.Resources.MessageBoxTitle, MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                if (System.Windows.Forms.DialogResult.Yes == dr)
                {
                    Workspace.Canvas.Document.SetCurrentLayerToBitmapLayer();
                }
                else
                {
                    return;
                }
            }
            #endregion
            #region 显示画笔选择对话框
            // The pen dialog opens only when there is something to stroke: a visible curve, or a
            // visible non-empty selection.
            if (isDrawCurve || (Workspace.Selection.Visible && !Workspace.Selection.IsEmpty))
            {
                spt.ShowDialog();
            }
            #endregion
            #region 判定是曲线转换还是选区转换
            if (currentBezierPoint.Count > 0 || allBezierPath.Count > 0)
            {
                // The curve branch runs only if the dialog was confirmed and the curve is still
                // visible; after a selection conversion it falls through to the selection branch.
                if (spt.IsReturnOk && isDrawCurve)
                {
                    #region 曲线转换成笔触
                    isStroke = true;
                    isUndoStroke = false;
                    // Resetting the flag means a later call acts only after a fresh confirmation.
                    spt.IsReturnOk = false; //选择对话框状态复位
                    Rectangle _bounds = GetPointBound(target.ControlPoint1, target.ControlPoint2);
                    // The selection is hidden during drawing and shown again once the edit ends.
                    Workspace.Selection.Visible = false;//需隐藏选区
                    using (Bitmap wrappedBitmap = Workspace.WorkSurface.CreateWrapperBitmap())
                    {
                        using (Graphics g = Graphics.FromImage(wrappedBitmap))
                        {
                            GraphicsPath gp = new GraphicsPath();
                            gp.AddBeziers(TranslateBezierPointToArray());
                            // All drawing happens between BeginEdit and EndEdit, inside
                            // paintbrushManager's BeginStroke and EndStroke. Each finished path
                            // and then the current one goes through DrawBezierCurves at pressure
                            // 1.
                            Workspace.BeginEdit();
                            paintbrushManager.BeginStroke(Workspace);
                            foreach (GraphicsPath path in allBezierPath)
                            {
                                paintbrushManager.DrawBezierCurves(path.PathPoints, 1f);
                                _bounds = Rectangle.Union(_bounds, Rectangle.Ceiling(path.GetBounds()));
                            }
                            paintbrushManager.DrawBezierCurves(gp.PathPoints, 1f);
                            _bounds = Rectangle.Union(_bounds, Rectangle.Ceiling(gp.GetBounds()));
                            // Touch marks the area changed so far; it is called again after the
                            // selection outlines widen it.
                            Workspace.Touch(_bounds);
                            // The outline of every selected path is also stroked, point by point
                            // at pressure 1, using the canvas's shared brush manager, with each
                            // path as its own stroke.
                            foreach (GraphicsPath path in Workspace.Selection.AllSelectedPath)
                            {
                                Workspace.Canvas.Tools.PaintbrushManager.BeginStroke(Workspace);
                                foreach (PointF point in path.PathPoints)
                                {
                                    PenState penState = new PenState();
                                    penState.X = point.X;
                                    penState.Y = point.Y;
                                    penState.Pressure = 1f;
                                    Workspace.Canvas.Tools.PaintbrushManager.StrokePoint(Workspace, penState);
                                }
                                _bounds = Rectangle.Union(_bounds, Rectangle.Ceiling(path.GetBounds()));
                                Workspace.Canvas.Tools.PaintbrushManager.EndStroke(Workspace);
                            }
                            Workspace.Touch(_bounds);
                            // The curve is hidden after stroking; Undo can show it again.
                            isDrawCurve = false;
                            paintbrushManager.EndStroke(Workspace);
                            _bounds.Inflate(INFLATE_OFFSET, INFLATE_OFFSET);
                            FreshImage(_bounds);
                            Workspace.Update();
                            Workspace.EndEdit();
                        }
                    }
                    Workspace.Selection.Visible = true;
                    // Returning here keeps the selection branch below from stroking the selection
                    // outlines a second time.
                    return;
                    #endregion
                }
            }
            // Without a visible curve, a confirmed dialog strokes only the outlines of the
            // visible, non-empty selection.
            if (spt.IsReturnOk && !Workspace.Selection.IsEmpty && Workspace.Selection.Visible)
            {
                #region 选区转换成笔触
                isStroke = true;
                isUndoStroke = false;
                spt.IsReturnOk = false; //选择对话框状态复位
                Workspace.Selection.Visible = false;//需隐藏选区
                // bounds starts empty and grows by the rounded-up bounds of each selected path.
                Rectangle _bounds = Rectangle.Empty;
                using (Bitmap wrappedBitmap = Workspace.WorkSurface.CreateWrapperBitmap())
                {
                    using (Graphics g = Graphics.FromImage(wrappedBitmap))
                    {
                        Workspace.BeginEdit();
                        paintbrushManager.BeginStroke(Workspace);
                        foreach (GraphicsPath path in Workspace.Selection.AllSelectedPath)
                        {
                            Workspace.Canvas.Tools.PaintbrushManager.BeginStroke(Workspace);
                            foreach (PointF point in path.PathPoints)
                            {
                                PenState penState = new PenState();
                                penState.X = point.X;
                                penState.Y = point.Y;
                                penState.Pressure = 1f;
                                Workspace.Canvas.Tools.PaintbrushManager.StrokePoint(Workspace, penState);
                            }
                            _bounds = Rectangle.Union(_bounds, Rectangle.Ceiling(path.GetBounds()));
                            Workspace.Canvas.Tools.PaintbrushManager.EndStroke(Workspace);
                        }
                        Workspace.Touch(_bounds);
                        // isDrawCurve is cleared here too, so the next pen-down starts a fresh
                        // curve.
                        isDrawCurve = false;
                        paintbrushManager.EndStroke(Workspace);
                        _bounds.Inflate(INFLATE_OFFSET, INFLATE_OFFSET);
                        FreshImage(_bounds);
                        Workspace.Update();
                        Workspace.EndEdit();
                    }
                }
                Workspace.Selection.Visible = true;
                #endregion
            }
            #endregion
        }

        public void DrawBezierCurve(System.Drawing.Graphics g)
        {
            // Nothing is drawn while the curve is hidden or no path exists.
            if (this.isDrawCurve)
            {
                #region 存在曲线路径
                if (!(currentBezierPoint.Count == 0 && allBezierPath.Count == 0))
                {
                    // The channel sums collect colours sampled under the anchors, and later under
                    // each finished path's points, to pick a contrasting pen colour for each
                    // curve.
                    int red = 0;
                    int green = 0;
                    int blue = 0;
                    var color = Color.Black;
                    var targetColor1 = Color.Black;
                    var targetColor2 = Color.Black;
                    var backBrush = new SolidBrush(color);
                    var pen = new Pen(color);
                    if (target != null && isDrawTarget)
                    {
                        #region 绘制控制点
                        // A handle outside the canvas counts as white. Column 0 and row 0 fall
                        // outside too, because the test is strict.
                        if (target.ControlPoint1.X > 0 && target.ControlPoint1.X < Workspace.Canvas.PaintWindow.CanvasSurface.Width && target.ControlPoint1.Y > 0 && target.ControlPoint1.Y < Workspace.Canvas.PaintWindow.CanvasSurface.Height)
                        {
                            targetColor1 = Workspace.Canvas.PaintWindow.CanvasSurface[target.ControlPoint1.X, target.ControlPoint1.Y].ToColor();
                        }
                        else
                        {
                            targetColor1 = Color.White;
                        }
                        if (target.ControlPoint2.X > 0 && target.ControlPoint2.X < Workspace.Canvas.PaintWindow.CanvasSurface.Width && target.ControlPoint2.Y > 0 && target.ControlPoint2.Y < Workspace.Canvas.PaintWindow.CanvasSurface.Height)
                        {
                            targetColor2 = Workspace.Canvas.PaintWindow.CanvasSurface[target.ControlPoint2.X, target.ControlPoint2.Y].ToColor();
                        }
                        else
                        {
                            targetColor2 = Color.White;
                        }
                        pen.Dispose();
                        // The handle colour is the inverse of the average of the two sampled
                        // pixels: red values 200 and 100 give (510 - 300) / 2 = 105.
                        color = Color.FromArgb((2 * 255 - targetColor1.R - targetColor2.R) / 2, (2 * 255 - targetColor1.G - targetColor2.G) / 2, (2 * 255 - targetColor1.B - targetColor2.B) / 2);
                        pen = new Pen(color);
                        g.DrawLine(pen, target.ControlPoint1, target.ControlPoint2);
                        // Handles are drawn as 5-pixel circles and the anchor as a 5-pixel filled
                        // square, each offset by 2 so it is centred on its point.
                        g.DrawEllipse(pen, target.ControlPoint1.X - 2, target.ControlPoint1.Y - 2, 5, 5);
                        g.DrawEllipse(pen, target.ControlPoint2.X - 2, target.ControlPoint2.Y - 2, 5, 5);
                        backBrush = new SolidBrush(color);
                        g.FillRectangle(backBrush, new Rectangle(target.BezierPoint.X - 2, target.BezierPoint.Y - 2, 5, 5));
                        #endregion
                    }
                    foreach (AnchorPoint point in currentBezierPoint)
                    {
                        #region 绘制描点
                        // Each anchor's outline square is the inverse of the pixel beneath it; an
                        // anchor off the canvas samples black and so gets a white square.
                        if (point.BezierPoint.X > 0 && point.BezierPoint.X < Workspace.Canvas.PaintWindow.CanvasSurface.Width && point.BezierPoint.Y > 0 && point.BezierPoint.Y < Workspace.Canvas.PaintWindow.CanvasSurface.Height)
                        {
                            color = Workspace.Canvas.PaintWindow.CanvasSurface[point.BezierPoint.X, point.BezierPoint.Y].ToColor();
                        }
                        else
                        {
                            color = Color.Black;
                        }
                        pen = new Pen(Color.FromArgb(255 - color.R, 255 - color.G, 255 - color.B));
                        g.DrawRectangle(pen, new Rectangle(point.BezierPoint.X - 2, point.BezierPoint.Y - 2, 5, 5));
                        red += color.R;
                        green += color.G;
                        blue += color.B;
                        #endregion
                    }
                    pen.Dispose();
                    // The current curve uses the inverse of the average colour under its anchors:
                    // red values 40 and 60 sum to 100, average 50, giving 205.
                    pen = new Pen(Color.FromArgb(255 - red / currentBezierPoint.Count, 255 - green / currentBezierPoint.Count, 255 - blue / currentBezierPoint.Count));
                    g.DrawBeziers(pen, TranslateBezierPointToArray());
                    foreach (GraphicsPath gp in allBezierPath)
                    {
                        red = 0;
                        green = 0;
                        blue = 0;
                        // Each finished path gets its own contrast colour, averaged over all of
                        // its path points, so curves over different backgrounds can differ in
                        // colour.
                        foreach (PointF point in gp.PathPoints)
                        {
                            if (point.X > 0 && point.X < Workspace.Canvas.PaintWindow.CanvasSurface.Width && point.Y > 0 && point.Y < Workspace.Canvas.PaintWindow.CanvasSurface.Height)
                            {
                                color = Workspace.Canvas.PaintWindow.CanvasSurface[(int)point.X, (int)point.Y].ToColor();
                            }
                            else
                            {
                                color = Color.Black;
                            }
                            red += color.R;
                            green += color.G;
                            blue += color.B;
                        }
                        // The average uses the path's PointCount, the same points summed above,
                        // then the result is inverted per channel.
                        pen = new Pen(Color.FromArgb(255 - red / gp.PointCount, 255 - green / gp.PointCount, 255 - blue / gp.PointCount));
                        g.DrawPath(pen, gp);
                    }
                    pen.Dispose();
                    backBrush.Dispose();
                }
                #endregion
            }
        }
    }
}
