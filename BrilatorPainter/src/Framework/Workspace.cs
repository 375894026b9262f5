/*
 * Keeps a working copy of the selected bitmap layer's pixels that tools draw into, and decides
 * when those pixels are committed back to the layer. A tool calls BeginEdit, draws into
 * WorkSurface and calls Touch for each changed area. It then calls EndEdit, which adds an undo
 * record, copies the touched area into the layer (through the stencil mask when the stencil is on)
 * and refreshes the screen. CancelEdit and the Restore overloads copy layer pixels back over the
 * working copy instead. Invalidate and InvalidateOverlay only collect dirty rectangles, and
 * nothing is repainted until Update runs. The class also holds the two brush colours and paints
 * tool overlays on the paint window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using MyLib.Pix32;
using System.Windows.Forms;
using MyLib;
using MyLib.UI;
using Brilator.Painter.Tools;
using System.Drawing.Drawing2D;
using CommonLib.UI;
using Brilator.Painter.Properties;
using Brilator.Painter.History;
using System.Threading.Tasks;

namespace Brilator.Painter.Framework
{
    public sealed class Workspace : IDisposable
    {
        private Canvas canvas;
        /// <summary>
        /// Editable copy of the selected layer's surface, in layer coordinates; it differs from the
        /// layer only until an EndEdit or SyncSurface commits it.
        /// </summary>
        private MemorySurface workSurface;
        /// <summary>
        /// Union of areas changed since BeginEdit, already shifted by the layer's ZeroPoint and
        /// clipped to workSurface; Rectangle.Empty means nothing is pending.
        /// </summary>
        private Rectangle touchedRect;
        /// <summary>
        /// Pending screen repaint area in document coordinates, collected by Invalidate and cleared
        /// by Update.
        /// </summary>
        private Rectangle invalidRect;
        private SelectionManager selection;
        /// <summary>
        /// Pending overlay-only repaint area, pushed straight to the paint window by Update without
        /// redrawing the document.
        /// </summary>
        private Rectangle invalidOverlayRect;
        private bool stencilEnabled;
        #region Color Attribute
        /// <summary>
        /// 第一主颜色
        /// </summary>
        Color firstColor = Color.Black;
        /// <summary>
        /// 第二主颜色
        /// </summary>
        Color secondColor = Color.White;
        #endregion
        private bool editable = true;
        public Canvas Canvas
        {
            get { return canvas; }
        }

        public float ZoomFactor
        {
            // Zoom is a percentage, so 100 gives 1.0 and 250 gives 2.5.
            get { return canvas.PaintWindow.Zoom / 100f; }
        }

        public SelectionManager Selection
        {
            get { return selection; }
        }

        public Rectangle TouchedRectangle
        {
            get { return touchedRect; }
        }
        /// <summary>
        /// 判断当前图层是否是不透明图层(背景图层)
        /// </summary>
        public bool IsOpaqueLayer
        {
            get
            {
                return this.canvas.Document.SelectedLayer.IsOpaqueLayer;
            }
        }
        public Surface WorkSurface
        {
            get { return workSurface; }
        }

        public Surface OriginalSurface
        {
            // The selected layer is cast to BitmapLayer, so callers need a bitmap layer to be
            // selected.
            get { return (canvas.Document.SelectedLayer as BitmapLayer).Surface; }
        }

        public Surface StencilSurface
        {
            get { return stencilEnabled ? canvas.Document.StencilSurface : null; }
        }

        public bool StencilEnabled
        {
            get { return stencilEnabled; }
            set
            {
                if (value == stencilEnabled)
                    return;
                // Switching the stencil off first reloads workSurface from the layer, which throws
                // away uncommitted drawing; the repaint itself waits until the next Update.
                if (!value)
                    Restore();
                stencilEnabled = value;
                InvalidateAll();
                if (StencilEnabledChanged != null)
                    StencilEnabledChanged(this, EventArgs.Empty);
            }
        }

        public bool Editable
        {
            get { return editable; }
            set
            {
                if (editable == value)
                    return;
                // Pending tool changes are committed while the old Editable value still applies.
                canvas.CommitToolChanges();
                editable = value;
                if (EditableChanged != null)
                    EditableChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// 获取或设置画笔主颜色
        /// </summary>
        public Color Color
        {
            get { return this.firstColor; }
            set
            {
                this.firstColor = value;
                if (ColorChanged != null)
                    ColorChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// 获取或设置画笔第二主颜色
        /// </summary>
        public Color SecondColor
        {
            get { return this.secondColor; }
            set
            {
                this.secondColor = value;
                if (SecondColorChanged != null)
                    SecondColorChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 清除时使用的背景颜色
        /// </summary>
        public Color BackColor
        {
            get
            {
                // Clearing an opaque (background) layer paints the second colour; any other layer
                // is cleared to fully transparent black.
                if (IsOpaqueLayer)
                    return secondColor;
                return Color.FromArgb(0, 0, 0, 0);
            }
        }

        public event EventHandler ColorChanged;
        
        public event EventHandler SecondColorChanged;

        public event EventHandler EditableChanged;

        public event EventHandler StencilEnabledChanged;

        public Workspace(Canvas canvas)
        {
            this.canvas = canvas;
            selection = new SelectionManager(this);
            canvas.PaintWindow.PaintOverlay += PaintWindow_PaintOverlay;
            canvas.PaintWindow.SelectionOverlay += PaintWindow_SelectionOverlay;
        }
        #region 设置画笔的当前主颜色和第二主颜色
        /// <summary>
        /// 设置画笔当前主颜色
        /// </summary>
        /// <param name="color"></param>
        public void SetColor(Color color)
        {
        }
        /// <summary>
        /// 左右主颜色交换
        /// </summary>
        public void ExchangeColor()
        {
            // Swaps the fields directly rather than through the setters, so neither ColorChanged
            // nor SecondColorChanged is raised.
            Color temp = this.firstColor;
            this.firstColor = this.secondColor;
            this.secondColor = temp;
        }
        #endregion
        #region IDisposable 成员
        /// <summary>
        /// 消除此类所占的系统资源
        /// </summary>
        public void Dispose()
        {
            // Everything is released only while workSurface exists, so a second Dispose call does
            // nothing.
            if (workSurface != null)
            {
                workSurface.Dispose();
                workSurface = null;
                selection.Dispose();
            }
        }
        #endregion

        public void BeginEdit()
        {
            // Starts a new edit; later Touch calls build the area that EndEdit will commit.
            touchedRect = Rectangle.Empty;
        }
        public void UndoRedoSelection(List<GraphicsPath> oldPath, MemorySurface srcMask, int oldAllDeltaX, int oldAllDeltaY)
        {
            // Records a selection-only change and adds no pixel commit, then Update flushes any
            // pending invalidation.
            ModifySurfaceUndoRecord selectionRecord
                = new ModifySurfaceUndoRecord(this,
                    srcMask, oldPath, oldAllDeltaX, oldAllDeltaY);
            this.canvas.UndoManager.AddRecord(selectionRecord);
            Update();
        }
        public void SaveUndoRecord(MemorySurface srcMask, List<GraphicsPath> oldPath, int oldAllDeltaX, int oldAllDeltaY, Rectangle oldBounds, Rectangle oldCutBound, MemorySurface moveMask)
        {
            // Builds the same record as UndoRedoSelection from the mask, old paths and offsets.
            ModifySurfaceUndoRecord selectionRecord
                 = new ModifySurfaceUndoRecord(this,
                     srcMask, oldPath, oldAllDeltaX, oldAllDeltaY);
            this.canvas.UndoManager.AddRecord(selectionRecord);
            Update();
        }
        public void EndEdit()
        {
            // With nothing touched, no undo record is added and Update is not called.
            if (touchedRect.IsEmpty)
                return;
            ModifySurfaceUndoRecord undoRecord
                = new ModifySurfaceUndoRecord(this);
            
            // The record is created and added while OriginalSurface still holds the pixels from
            // before the edit, since the copy into the layer only happens below.
            canvas.UndoManager.AddRecord(undoRecord);
            if (StencilEnabled)
            {
                // The layer's sub-surface receives the work pixels through the stencil mask. The
                // work copy is then overwritten from the layer, so both hold the masked result.
                Stencil.MaskDraw(workSurface.SubSurface(touchedRect),
                    StencilSurface.SubSurface(touchedRect),
                    OriginalSurface.SubSurface(touchedRect));
                workSurface.CopyFrom(OriginalSurface, touchedRect, touchedRect.Location);
            }
            else
            {
                // Without a stencil, the touched area of the working copy simply replaces the
                // layer's pixels.
                OriginalSurface.CopyFrom(workSurface, touchedRect, touchedRect.Location);
            }
            touchedRect = Rectangle.Empty;
            Update();
        }

        public void EndEdit(bool isMoveEffect)
        {
            if (touchedRect.IsEmpty)
                return;
            ModifySurfaceUndoRecord undoRecord
                = new ModifySurfaceUndoRecord(this);
            // Marks the record as coming from a move before it is handed to the undo manager.
            undoRecord.IsMoveEffect = isMoveEffect;
            canvas.UndoManager.AddRecord(undoRecord);
            if (StencilEnabled)
            {
                Stencil.MaskDraw(workSurface.SubSurface(touchedRect),
                    StencilSurface.SubSurface(touchedRect),
                    OriginalSurface.SubSurface(touchedRect));
                workSurface.CopyFrom(OriginalSurface, touchedRect, touchedRect.Location);
            }
            else
            {
                OriginalSurface.CopyFrom(workSurface, touchedRect, touchedRect.Location);
            }
            touchedRect = Rectangle.Empty;
            Update();
        }
        public void EndEdit(MemorySurface srcMask, List<GraphicsPath> oldPath, int oldAllDeltaX, int oldAllDeltaY)
        {
            if (touchedRect.IsEmpty)
                return;
            // Same commit as EndEdit, but the undo record also carries the selection mask, paths
            // and offsets.
            ModifySurfaceUndoRecord undoRecord
                = new ModifySurfaceUndoRecord(this,
                    srcMask, oldPath, oldAllDeltaX, oldAllDeltaY);
            canvas.UndoManager.AddRecord(undoRecord);
            if (StencilEnabled)
            {
                Stencil.MaskDraw(workSurface.SubSurface(touchedRect),
                    StencilSurface.SubSurface(touchedRect),
                    OriginalSurface.SubSurface(touchedRect));
                workSurface.CopyFrom(OriginalSurface, touchedRect, touchedRect.Location);
            }
            else
            {
                OriginalSurface.CopyFrom(workSurface, touchedRect, touchedRect.Location);
            }
            touchedRect = Rectangle.Empty;
            Update();
        }
        public void EndEdit(Point oldZeroPoint, Point oldStartPoint, Point oldLocation, Size oldAllSize, Surface oldSurface, string layerID, Rectangle textRect)
        {
            if (touchedRect.IsEmpty)
                return;
            // Same commit as EndEdit, with an undo record built from the caller's text-editing
            // state and the given layer ID.
            ModifySurfaceUndoRecord undoRecord
                = new ModifySurfaceUndoRecord(this, oldZeroPoint, oldStartPoint, oldLocation,
                    oldAllSize, oldSurface, layerID, textRect);

            canvas.UndoManager.AddRecord(undoRecord);
            if (StencilEnabled)
            {
                Stencil.MaskDraw(workSurface.SubSurface(touchedRect),
                    StencilSurface.SubSurface(touchedRect),
                    OriginalSurface.SubSurface(touchedRect));
                workSurface.CopyFrom(OriginalSurface, touchedRect, touchedRect.Location);
            }
            else
            {
                OriginalSurface.CopyFrom(workSurface, touchedRect, touchedRect.Location);
            }
            touchedRect = Rectangle.Empty;
            Update();
        }
        /// <summary>
        /// Commits the touched area to the layer like EndEdit but adds no undo record, and it runs
        /// even when nothing was touched.
        /// </summary>
        public void SyncSurface()
        {
            if (StencilEnabled)
            {
                Stencil.MaskDraw(workSurface.SubSurface(touchedRect),
                    StencilSurface.SubSurface(touchedRect),
                    OriginalSurface.SubSurface(touchedRect));
                workSurface.CopyFrom(OriginalSurface, touchedRect, touchedRect.Location);
            }
            else
            {
                OriginalSurface.CopyFrom(workSurface, touchedRect, touchedRect.Location);
            }
            touchedRect = Rectangle.Empty;
            Update();
        }
        public void CancelEdit()
        {
            // Only the touched area is reloaded from the layer; the rest of workSurface already
            // matches it.
            if (!touchedRect.IsEmpty)
                Restore(touchedRect);
            Update();
        }

        public void Clear()
        {
            // Passes workSurface bounds, which Clear(Rectangle) treats as layer coordinates.
            this.Clear(this.WorkSurface.Bounds);
        }
        public unsafe void Clear(Surface mask, Rectangle bound)
        {
            int tmpX = bound.X;
            int tmpY = bound.Y;
            int width = bound.Width;
            int height = bound.Height;
            // Clips the area to the mask size: bound.X 90, width 20 and a mask 100 wide give width
            // 10.
            if (width + bound.X > mask.Width)
            {
                width = mask.Width - bound.X;
            }
            if (height + bound.Y > mask.Height)
            {
                height = mask.Height - bound.Y;
            }
            // The mask is read in document coordinates, and writes into workSurface are offset by
            // the layer's ZeroPoint.
            Point pZero = this.canvas.Document.SelectedLayer.ZeroPoint;
            if (mask != null)
            {
                // A pixel is cleared only where the mask's blue channel is fully set (255); partly
                // selected pixels are left as they are.
                Action<int> action = j =>
                {
                    Pixel* maskRow = mask[j + tmpY];
                    Pixel* dstRow = workSurface.Scan0 + (j + tmpY + pZero.Y) * workSurface.Stride;
                    for (int i = 0; i < width; i++)
                    {
                        if (maskRow[tmpX + i].B == 255)
                        {
                            dstRow[tmpX + i + pZero.X] = Pixel.FromColor(BackColor);
                        }
                    }
                };
                // Each iteration writes only its own row, so the rows can be cleared in parallel.
                Parallel.For(0, height, action);
            }
            // The unclipped bound is passed on, because Touch shifts it by ZeroPoint and clips it
            // itself.
            Touch(bound);
        }
        public unsafe void ClearTransform(MemorySurface mask, Rectangle bound)
        {
            Point pZero = this.canvas.Document.SelectedLayer.ZeroPoint;
            // Unlike Clear(Surface, Rectangle), the ZeroPoint offset applies to both the mask
            // lookup and the destination, so this mask is in layer coordinates.
            int x = bound.X + pZero.X;
            int y = bound.Y + pZero.Y;
            int width = bound.Width;
            int height = bound.Height;
            if (width + bound.X > mask.Width)
            {
                width = mask.Width - bound.X;
            }
            if (height + bound.Y > mask.Height)
            {
                height = mask.Height - bound.Y;
            }
            if (mask != null)
            {
                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        if (mask[j + y][i + x].B == 255)
                        {
                            (workSurface.Scan0 + (j + y) * workSurface.Stride)[i + x] = Pixel.FromColor(BackColor);
                        }
                    }
                }
            }
            // Touch receives the document-space bound and applies the ZeroPoint shift itself.
            Touch(bound);
        }
        public void Clear(Rectangle rect)
        {
            // Fills in workSurface coordinates. Touch takes document coordinates and shifts them by
            // ZeroPoint, so rect is shifted back first.
            workSurface.Fill(Pixel.FromColor(BackColor), rect);
            Touch(new Rectangle(rect.X - canvas.Document.SelectedLayer.ZeroPoint.X, rect.Y - canvas.Document.SelectedLayer.ZeroPoint.Y, rect.Width, rect.Height));
        }

        public void Restore()
        {
            // Resizing to the layer's size first keeps workSurface matching a layer that has been
            // resized.
            Size size = canvas.Document.SelectedBitmapLayer.Size;
            workSurface
                = MemorySurface.Resize(workSurface, size);
            workSurface.CopyFrom(OriginalSurface);
            InvalidateAll();
        }

        public void Restore(Size newSize)
        {
            // Resizes to the given size instead of the layer's size, then copies the whole layer.
            workSurface = MemorySurface.Resize(workSurface, newSize);
            workSurface.CopyFrom(OriginalSurface);
            InvalidateAll();
        }

        public void Restore(Rectangle rect)
        {
            // rect is in layer coordinates, and the same rect is queued for repaint.
            workSurface.CopyFrom(OriginalSurface, rect, rect.Location);
            Invalidate(rect);
        }

        /// <summary>
        /// 重置画布
        /// </summary>
        internal void Reset()
        {
            Size documentSize = this.canvas.Document.Size;
            // Resizes the paint window to the document and clears the selection, then reloads
            // workSurface from the layer and repaints at once.
            this.canvas.PaintWindow.ResizeCanvas(documentSize.Width, documentSize.Height);
            this.Selection.SelectNone();
            Restore();
            Update();
        }
        public void Invalidate(Rectangle rect)
        {
            if (rect.IsEmpty)
                return;
            // Grows the pending area by union: (0,0,10,10) followed by (20,20,5,5) gives
            // (0,0,25,25).
            if (invalidRect.IsEmpty)
            {
                invalidRect = rect;
                return;
            }
            invalidRect = Rectangle.Union(invalidRect, rect);
        }

        public void InvalidateAll()
        {
            // Queues the whole working surface; the repaint waits until Update.
            Invalidate(workSurface.Bounds);
        }

        public void Touch(Rectangle rect)
        {
            // The repaint area stays in document coordinates, while the touched area is shifted
            // and clipped below.
            Invalidate(rect);
            // Converts to layer coordinates: (5,5,20,20) with ZeroPoint (10,0) becomes
            // (15,5,20,20), and a 30×30 workSurface clips it to (15,5,15,20).
            rect.Location = new Point(rect.X + canvas.Document.SelectedLayer.ZeroPoint.X, rect.Y + canvas.Document.SelectedLayer.ZeroPoint.Y);
            rect.Intersect(workSurface.Bounds);
            // A rectangle lying entirely outside the layer adds nothing to the touched area.
            if (rect.Width <= 0 || rect.Height <= 0)
                return;
            if (touchedRect.IsEmpty)
            {
                touchedRect = rect;
                return;
            }
            touchedRect = Rectangle.Union(touchedRect, rect);
        }
        public void InvalidateOverlay(Rectangle rect)
        {
            if (rect.IsEmpty)
                return;
            if (invalidOverlayRect.IsEmpty)
            {
                invalidOverlayRect = rect;
                return;
            }
            invalidOverlayRect = Rectangle.Union(invalidOverlayRect, rect);
        }

        public void Update()
        {
            // Redraws the document area first, then pushes the overlay area; each pending
            // rectangle is reset once it is handled.
            if (invalidRect.Width > 0 && invalidRect.Height > 0)
            {
                Redraw(invalidRect);
                invalidRect = Rectangle.Empty;
            }
            if (invalidOverlayRect.Width > 0 && invalidOverlayRect.Height > 0)
            {
                canvas.PaintWindow.UpdateRectangle(invalidOverlayRect);
                invalidOverlayRect = Rectangle.Empty;
            }
        }
        
        private void Redraw(Rectangle rect)
        {
            // Only the part inside workSurface bounds is redrawn.
            rect.Intersect(workSurface.Bounds);
            if (rect.Width <= 0 || rect.Height <= 0)
                return;

            // Composites the document into the canvas buffer, draws the stencil on top when it is
            // enabled, then shows the rectangle.
            canvas.Document.Draw(canvas.PaintWindow.CanvasSurface, rect, true);
            if (StencilSurface != null)
                Stencil.Draw(StencilSurface,
                    Point.Empty,
                    canvas.PaintWindow.CanvasSurface,
                    rect);
            canvas.PaintWindow.UpdateRectangle(rect);
        }

        public void OnDrawLayer(Surface dstSurface,
            Rectangle dirtyRect)
        {
            Layer layer = canvas.Document.SelectedLayer;
            // With a stencil, a copy of the layer's dirty area receives the work pixels through
            // the mask before blending. The preview therefore shows what EndEdit would commit, and
            // the layer itself is left unchanged.
            if (StencilSurface != null)
            {
                using (MemorySurface copySurface
                    = new MemorySurface(dirtyRect.Size))
                {

                    copySurface.CopyFrom(OriginalSurface, dirtyRect, Point.Empty);

                    Stencil.MaskDraw(workSurface.SubSurface(dirtyRect),
                        StencilSurface.SubSurface(dirtyRect),
                        copySurface);
                    layer.BlendFilter.Apply(copySurface, dstSurface, dirtyRect.Location);

                }
            }
            else
            {
                if (IsOpaqueLayer)
                {
                    // An opaque layer is copied straight into the destination with no blending.
                    dstSurface.CopyFrom(this.workSurface, dirtyRect, dirtyRect.Location);
                }
                else
                {
                    // Any other layer is blended from workSurface at the layer's location.
                    layer.BlendFilter.Apply(workSurface, layer.Location, dstSurface, dirtyRect);
                }
            }
        }
        #region Tool交互方法
        void PaintWindow_SelectionOverlay(object sender, PaintEventArgs e)
        {
            if (Selection.Visible)
            {
                // Draws the selection outline using the current zoom and rotation.
                Selection.Draw(e.Graphics, ZoomFactor, canvas.PaintWindow.Rotation);
            }
        }

        private void PaintWindow_PaintOverlay(object sender, PaintEventArgs e)
        {
            // The tool's own overlay is skipped while the view is being dragged by hand; the
            // tool-specific extras below are still drawn.
            if (!canvas.PaintWindow.IsHandDragging)
                canvas.CurrentTool.OnDrawOverlay(e.Graphics);
            // Only the first matching branch runs, so the order of these type checks decides which
            // extra overlay a tool gets.
            if (canvas.CurrentTool is GradientTool && (canvas.CurrentTool as GradientTool).IsDrawGradientLine)
            {
                (canvas.CurrentTool as GradientTool).DrawGradientLine(e.Graphics);
            }
            else if (canvas.CurrentTool is TransformTool && (canvas.CurrentTool as TransformTool).IsDrawTransQuad)
            {
                (canvas.CurrentTool as TransformTool).DrawTransformQuadrilateral(e.Graphics);
            }
            else if (canvas.CurrentTool is CurveTool)
            {
                (canvas.CurrentTool as CurveTool).DrawBezierCurve(e.Graphics);
            }
            else if (canvas.CurrentTool is BaseGraphicsTool)
            {
                (canvas.CurrentTool as BaseGraphicsTool).DrawShape(e.Graphics);
            }
        }
        #endregion
        #region Utils
        /// <summary>
        /// 获取窗口的文档区域中心点坐标
        /// </summary>
        /// <returns></returns>
        public Point GetWindowCenter()
        {
            // Treats half the document size as a point in DocumentViewContainer client coordinates
            // and converts it to PaintWindow client coordinates through screen space.
            Point pt = canvas.DocumentViewContainer.PointToScreen(new Point(canvas.Document.Width / 2, canvas.Document.Height / 2));
            Point canvasPoint = canvas.PaintWindow.PointToClient(pt);
            return canvasPoint;
        }
        /// <summary>
        /// 检查当前图层是否可编辑
        /// </summary>
        /// <returns></returns>
        public bool CheckEditable()
        {
            // Editing is allowed when the workspace is editable. Otherwise it is allowed only for
            // MoveToolV2, and any other tool gets an error message box and false.
            if (Editable)
                return true;

            //Move工具除外
            if (this.canvas.CurrentTool is MoveToolV2)
                return true;

            //当前图层不可用
            MessageWindow.Show(Resources.CurrentLayerInvisible,Resources.MessageBoxTitle,  MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
        #endregion
    }
}
