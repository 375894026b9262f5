/*
 * Moves pixels in the current layer: either the selected area, which is cut into a content surface
 * and redrawn as the selection follows the pen or the arrow keys, or the whole layer when there is
 * no selection and the layer is not fully opaque. OnActivate cuts, OnPenDown records the start
 * point, and OnPenMove or ArrowKeyDown redraw at new bounds. EndMove, reached through
 * CommitChanges or OnDeactivate, records the edit with the selection snapshot taken at cut time,
 * then frees the surfaces. The flags isNeedReCut, isNeedCommit, isMoveLayer and isPasteChange
 * carry state between these calls.
 */
using Brilator.Painter.Framework;
using Brilator.Painter.UI.WPFCtrl;
using MyLib.Pix32;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Brilator.Painter.Tools
{
    public class MoveTool : DrawingTool
    {
        /// <summary>
        /// Bounds on layer Location during a whole-layer drag: X stays within ±4096 and Y within
        /// ±3072.
        /// </summary>
        private const int X_OFFSET = 4096;
        private const int Y_OFFSET = 3072;
        /// <summary>
        /// Pixels cut from the selection, drawn again at each new position. It is disposed and set
        /// to null by EndMove, ClearContent, OnActivate and Dispose.
        /// </summary>
        private MemorySurface contentSurface = null;
        /// <summary>
        /// Where the content was cut from, with the layer ZeroPoint added. It is compared with
        /// bounds to tell whether anything moved.
        /// </summary>
        public Rectangle cutBounds = Rectangle.Empty;
        /// <summary>
        /// Where the content or layer is drawn now. It starts equal to cutBounds and is replaced by
        /// UpdateBounds or by a layer drag.
        /// </summary>
        public Rectangle bounds = Rectangle.Empty;
        private bool isPenDown;
        private LayerPanelCtrl layerPanel;

        private BlendFilter blendFilter = new BlendFilter();
        
        private Point mouseDownPoint;
        private Rectangle moveBounds = Rectangle.Empty;
        private Rectangle _oldBounds;
        private List<GraphicsPath> _oldAllSelectedPath = new List<GraphicsPath>();
        private int _oldAllDeltaX;
        private int _oldAllDeltaY;


        /// <summary>
        /// A copy of the selection mask at cut time, used by Workspace.Clear to empty the original
        /// area.
        /// </summary>
        private MemorySurface moveMask;
        /// <summary>
        /// Copy of the selection's source mask from GetOldSelection. It is passed to EndEdit
        /// together with the old paths and deltas, and is disposed in OnDeactivate.
        /// </summary>
        private MemorySurface _oldSrcMask;
        /// <summary>
        /// Set by a left press on an editable workspace or by an arrow-key move. EndMove records an
        /// edit only when it is true.
        /// </summary>
        private bool isNeedCommit;
        private bool isPasteChange;//当粘贴引发改变时为true
        private bool isMoveLayer;//移动整个图层时为true

        /// <summary>
        /// Starts true, so the first activation cuts. It is cleared after a cut and set again by
        /// OnDeactivate and MoveLayerCommit, so the next activation cuts afresh.
        /// </summary>
        private bool isNeedReCut = true;
        public MemorySurface MoveMask
        {
            get { return moveMask; }
            set
            {
                moveMask = value;
            }
        }

        public bool IsNeedCommit
        {
            get { return isNeedCommit; }
            set { isNeedCommit = value; }
        }

        public bool IsNeedReCut
        {
            get { return isNeedReCut; }
            set { isNeedReCut = value; }
        }

        private Point layerPoint;//开始移动时图层的位置

        /// <summary>
        /// Loads the move cursor from an embedded resource. Keeps the layer panel so it can refresh
        /// its layer thumbnail and change the current layer.
        /// </summary>
        public MoveTool(LayerPanelCtrl layer)
        {
            this.Cursor = new Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.Move.cur"));
            this.layerPanel = layer;
        }

        public MemorySurface ContentSurface
        {
            get { return contentSurface; }
            set { contentSurface = value; }
        }

        /// <summary>
        /// Returns a new bitmap from ToBitmap on each call, or null when nothing has been cut.
        /// </summary>
        public Bitmap ContentBmp
        {
            get
            {
                if (contentSurface != null)
                {
                    return contentSurface.ToBitmap();
                }
                return null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (contentSurface != null)
                {
                    contentSurface.Dispose();
                    contentSurface = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Drops the moved content instead of placing it. It restores the drawn area, clears the
        /// cut area through the mask inside a BeginEdit/EndEdit pair, then frees the content
        /// surface and the mask.
        /// </summary>
        public void ClearContent()
        {
            if (contentSurface == null)
            {
                return;
            }
            // Repaints the area under the moved content from the stored state before anything is
            // cleared.
            this.Workspace.Restore(bounds);

            if (!cutBounds.IsEmpty)
            {
                this.Workspace.BeginEdit();
                if (moveMask != null)
                {
                    // cutBounds carries the layer ZeroPoint, so it is shifted back before clearing
                    // in layer space.
                    Rectangle rect = cutBounds;
                    rect.Location -= (Size)(Workspace.Canvas.Document.SelectedLayer.ZeroPoint);
                    this.Workspace.Clear(moveMask, rect);
                }

                this.Workspace.Touch(bounds);
                if (!cutBounds.IsEmpty)
                {
                    this.Workspace.Touch(cutBounds);
                }

                // Hands over the selection state from before the cut so the edit keeps it.
                this.Workspace.EndEdit(_oldSrcMask, _oldAllSelectedPath, _oldAllDeltaX, _oldAllDeltaY);
            }
            contentSurface.Dispose();
            contentSurface = null;
            if (moveMask != null)
            {
                moveMask.Dispose();
                moveMask = null;
            }
            layerPanel.FlushCurrentLayerBitmap();
            bounds = Rectangle.Empty;
            isNeedCommit = false;
        }

        /// <summary>
        /// Puts the moved content in place. A pending layer move is committed first. Then, if a
        /// selection move happened and its bounds differ from cutBounds, the old and new areas are
        /// recorded as one edit, and the content, mask and bounds are reset.
        /// </summary>
        public void EndMove()
        {
            //move layer
            MoveLayerCommit();

            // Nothing to record: a cut surface that was never moved is freed, and the layer
            // thumbnail is still refreshed.
            if (!isNeedCommit || contentSurface == null)
            {
                if (!isNeedCommit && contentSurface != null)
                {
                    contentSurface.Dispose();
                    contentSurface = null;
                }
                layerPanel.FlushCurrentLayerBitmap();
                return;
            }

            // If bounds still equals cutBounds, the content never left its place, so no edit is
            // recorded.
            if (this.Workspace.Selection.Visible && bounds != cutBounds)
            {
                this.Workspace.BeginEdit();
                Rectangle rect = bounds;
                rect.Location -= (Size)(Workspace.Canvas.Document.SelectedLayer.ZeroPoint);
                if (!bounds.IsEmpty)
                {
                    this.Workspace.Touch(rect);
                }

                rect = cutBounds;
                rect.Location -= (Size)(Workspace.Canvas.Document.SelectedLayer.ZeroPoint);
                if (!cutBounds.IsEmpty)
                {
                    this.Workspace.Touch(rect);
                }
                this.Workspace.EndEdit(_oldSrcMask, _oldAllSelectedPath, _oldAllDeltaX, _oldAllDeltaY);
            }
            contentSurface.Dispose();
            contentSurface = null;
            bounds = Rectangle.Empty;
            cutBounds = Rectangle.Empty;
            if (moveMask != null)
            {
                moveMask.Dispose();
                moveMask = null;
            }
            // Brings the selection back in step with its moved position, unless the selection is
            // empty.
            if (!this.Workspace.Selection.IsEmpty)
            {
                this.Workspace.Selection.SyncSelection();
            }
            isNeedCommit = false;
            layerPanel.FlushCurrentLayerBitmap();
        }

        public override void CommitChanges()
        {
            EndMove();
        }

        /// <summary>
        /// Commits any pending move first, then blends the image onto the work surface and switches
        /// to whole-layer move mode, so the pasted pixels can be dragged at once.
        /// </summary>
        public void PasteImage(Surface surface)
        {
            this.CommitChanges();
            Point position = this.Workspace.GetWindowCenter();
            // Centers the image on the window center, clamped to 0. For example, a 300-wide image
            // at center X 100 gives max(100 - 150, 0) = 0.
            position.X = Math.Max(position.X - surface.Width / 2, 0);
            position.Y = Math.Max(position.Y - surface.Height / 2, 0);
            Rectangle rect = new Rectangle(position, surface.Size);

            // A pasted image wider or taller than the work surface first resizes the layer, and
            // the work surface is restored to the new size.
            if (surface.Size.Width > Workspace.WorkSurface.Size.Width || surface.Size.Height >  Workspace.WorkSurface.Size.Height)
            {
                Workspace.Canvas.Document.SelectedLayer.ResizeImage(surface.Size.Width, surface.Size.Height);
                if (Workspace.WorkSurface != null)
                    Workspace.Restore();
            }

            blendFilter.Apply(surface, position, this.Workspace.WorkSurface, rect);
            this.bounds = Rectangle.Empty;
            this.cutBounds = Rectangle.Empty;
            // Bounds are taken from the non-empty pixels of the work surface, which now include
            // the pasted image.
            isMoveLayer = true;
            GetLayerConetnt();
            this.Workspace.Selection.Visible = false;
            this.Workspace.Invalidate(rect);
            isPasteChange = true;
        }

        /// <summary>
        /// Shows the selection, starts the selection refresh timer and discards any stale cut
        /// surface. It cuts again only when isNeedReCut is set.
        /// </summary>
        public override void OnActivate()
        {
            this.Workspace.Selection.Visible = true;
            Canvas.PaintWindow.SelectionUpdateTimer.Start();

            if (contentSurface != null)
            {
                contentSurface.Dispose();
                contentSurface = null;
            }
            if (!this.Workspace.Selection.IsEmpty)
            {
                this.Workspace.Selection.SyncSelection();
            }
            if (isNeedReCut)
            {
                CutFromCurrentLayer();
            }
        }

        /// <summary>
        /// Commits layer and selection moves, shows the selection again and stops the refresh
        /// timer. The flags are reset so the next OnActivate starts with a fresh cut.
        /// </summary>
        public override void OnDeactivate()
        {
            MoveLayerCommit();
            if (this.Workspace.Selection.Visible)
            {
                this.CommitChanges();
            }
            // After a completed commit isNeedCommit is false, so this path touches the old and new
            // areas and resynchronizes the work surface.
            if (!isNeedCommit)
            {
                this.Workspace.BeginEdit();

                this.Workspace.Touch(bounds);
                Rectangle rect = cutBounds;
                rect.Location -= (Size)(Workspace.Canvas.Document.SelectedLayer.ZeroPoint);
                if (!cutBounds.IsEmpty)
                {
                    this.Workspace.Touch(rect);
                }

                this.Workspace.SyncSurface();
            }
            this.Workspace.Selection.Visible = true;
            Canvas.PaintWindow.SelectionUpdateTimer.Stop();
            isNeedReCut = true;
            isMoveLayer = false;
            if (_oldSrcMask != null)
            {
                _oldSrcMask.Dispose();
                _oldSrcMask = null;
            }
        }

        /// <summary>
        /// Runs only once per layer move because isMoveLayer is cleared at the start. Work is done
        /// only if the layer location is not Point.Empty, or if a paste happened.
        /// </summary>
        private void MoveLayerCommit()
        {
            if (isMoveLayer)
            {
                isMoveLayer = false;
                // When the layer moved or a paste happened, the edit is recorded, MoveExpand is
                // called on the layer, and the work surface is restored at the layer's size.
                if (this.Workspace.Canvas.Document.SelectedLayer.Location != Point.Empty || isPasteChange)
                {
                    if (bounds != cutBounds || isPasteChange)
                    {
                        this.Workspace.BeginEdit();
                        this.Workspace.Touch(bounds);
                        Rectangle rect = cutBounds;
                        rect.Location -= (Size)(Workspace.Canvas.Document.SelectedLayer.ZeroPoint);
                        if (!cutBounds.IsEmpty)
                        {
                            this.Workspace.Touch(cutBounds);
                        }
                        this.Workspace.EndEdit();
                    }
                    (Workspace.Canvas.Document.SelectedLayer as BitmapLayer).MoveExpand();
                    // A later activation must cut again from the changed layer, so isNeedReCut is
                    // set.
                    this.Workspace.Restore((Workspace.Canvas.Document.SelectedLayer as BitmapLayer).Size);
                    isNeedReCut = true;
                    isPasteChange = false;
                }
            }
        }

        /// <summary>
        /// bounds and cutBounds become the smallest rectangle holding pixels that are not
        /// Pixel.Empty on the work surface, minus the layer ZeroPoint.
        /// </summary>
        private void GetLayerConetnt()
        {
            Rectangle rect = SurfaceHelper.FindNonemptyArea(this.Workspace.WorkSurface, Pixel.Empty);
            bounds = cutBounds = new Rectangle(rect.X - Workspace.Canvas.Document.SelectedLayer.ZeroPoint.X,
                rect.Y - Workspace.Canvas.Document.SelectedLayer.ZeroPoint.Y, rect.Width, rect.Height);
        }
        /// <summary>
        /// With a selection larger than 1×1, its pixels and mask are copied and the previous
        /// selection is saved. Otherwise a layer that is not opaque switches to whole-layer mode. A
        /// fully opaque layer with no usable selection cuts nothing.
        /// </summary>
        public void CutFromCurrentLayer()
        {
            if (contentSurface != null)
            {
                contentSurface.Dispose();
            }
            if (!this.Workspace.Selection.IsEmpty && Workspace.Selection.Bounds.Width > 1 && Workspace.Selection.Bounds.Height > 1)
            {
                contentSurface = this.Workspace.Selection.CreateSelectedSurface();
                this.bounds = this.cutBounds = this.Workspace.Selection.Bounds;
                // Selection bounds are in layer space. Adding ZeroPoint gives the space used for
                // bounds and cutBounds, and the clear steps subtract it again.
                bounds.Location += (Size)(Workspace.Canvas.Document.SelectedLayer.ZeroPoint);
                cutBounds.Location += (Size)(Workspace.Canvas.Document.SelectedLayer.ZeroPoint);

                moveMask = new MemorySurface(Workspace.Selection.Mask.MaskSurface.Size);
                moveMask.CopyFrom(Workspace.Selection.Mask.MaskSurface);
                // The snapshot is taken before any move, so EndEdit can be given the selection as
                // it was at cut time.
                GetOldSelection();
                if (contentSurface == null)
                {
                    return;
                }
            }
            else
            {
                // A layer that is not opaque, with no usable selection, is moved as a whole and
                // the selection is hidden.
                if (!this.Workspace.IsOpaqueLayer)//选区无效且当前图层不是完全不透明
                {
                    isMoveLayer = true;
                    GetLayerConetnt();
                    this.Workspace.Selection.Visible = false;
                }
            }

            isNeedReCut = false;
        }

        /// <summary>
        /// Repaints region res from stored state. Where res overlaps cutBounds and a selection or
        /// whole-layer move is in progress, it clears the cut area through moveMask so the original
        /// spot shows as emptied, and invalidates the overlap.
        /// </summary>
        public void RestoreBounds(Rectangle res)
        {
            this.Workspace.Restore(res);
            Rectangle rect = Rectangle.Intersect(cutBounds,res);
            if (!rect.IsEmpty)
            {
                if (this.Workspace.Selection.Visible || (this.Workspace.Selection.IsEmpty &&!this.Workspace.IsOpaqueLayer))//选取无效且图层透明(鼠标移动图层)
                {
                    if (moveMask != null)
                    {
                        Rectangle tmpRect = cutBounds;
                        tmpRect.Location -= (Size)(Workspace.Canvas.Document.SelectedLayer.ZeroPoint);
                        this.Workspace.Clear(moveMask,tmpRect);
                    }
                    this.Workspace.Invalidate(rect);
                }
            }
        }

        /// <summary>
        /// Restores the old area, then draws the content surface onto the work surface at newBounds
        /// through the bitmap CreateWrapperBitmap returns. The content is scaled if the sizes
        /// differ.
        /// </summary>
        public void UpdateBounds(Rectangle newBounds)
        {
            RestoreBounds(bounds);
            using (Bitmap srcBitmap= this.contentSurface.CreateWrapperBitmap())
            {
                using (Bitmap dstBitmap = this.Workspace.WorkSurface.CreateWrapperBitmap())
                {
                    using (Graphics g = Graphics.FromImage(dstBitmap))
                    {
                        // The three points are the upper-left, upper-right and lower-left
                        // destination corners, so DrawImage maps the source onto the rectangle
                        // newBounds.
                        PointF[] destPoints = new PointF[3];
                        destPoints[0] = newBounds.Location;
                        destPoints[1] = newBounds.Location + new Size(newBounds.Width, 0);
                        destPoints[2] = newBounds.Location + new Size(0, newBounds.Height);
                        g.DrawImage(srcBitmap, destPoints);
                    }
                }
            }

            bounds = newBounds;
            this.Workspace.Invalidate(newBounds);
        }

        /// <summary>
        /// Copies the selection deltas, a source-mask copy and a clone of every selection path.
        /// This keeps the snapshot unchanged when the live selection later moves.
        /// </summary>
        private void GetOldSelection()
        {
            _oldAllDeltaX = Workspace.Selection.AllDeltaX;
            _oldAllDeltaY = Workspace.Selection.AllDeltaY;
            if (Workspace.Selection.Mask != null)
            {
                _oldSrcMask = new MemorySurface(Workspace.Selection.Mask.SrcMaskSurface);
            }
            _oldAllSelectedPath.Clear();
            foreach (GraphicsPath graphicsPath in Workspace.Selection.AllSelectedPath)
            {
                _oldAllSelectedPath.Add((GraphicsPath)graphicsPath.Clone());
            }
            _oldBounds = bounds;
        }

        /// <summary>
        /// A left press on an editable workspace starts a move. A press with any other button still
        /// records mouseDownPoint.
        /// </summary>
        public override void OnPenDown(MouseEventArgs e, PenState penState)
        {
            if (e.Button == MouseButtons.Left && Workspace.CheckEditable())
            {
                isPenDown = true;
                isNeedCommit = true;
                // A layer move measures its drag from the layer location and bounds at press time,
                // saved in layerPoint and moveBounds.
                if (isMoveLayer)
                {
                    this.moveBounds = bounds;
                    this.layerPoint = this.Workspace.Canvas.Document.SelectedLayer.Location;
                }
                else 
                {
                    // With no selection and a layer that is not opaque, the press itself switches
                    // into whole-layer mode.
                    if (!this.Workspace.IsOpaqueLayer && this.Workspace.Selection.IsEmpty)//选区为空且当前图层不是完全不透明,即将移动整个图层
                    {
                        isMoveLayer = true;
                        GetLayerConetnt();
                        this.Workspace.Selection.Visible = false;
                        moveBounds = this.bounds;
                        this.layerPoint = this.Workspace.Canvas.Document.SelectedLayer.Location;
                    }
                }
                
            }
            this.mouseDownPoint = penState.LocationPoint;
        }

        /// <summary>
        /// Each move is measured from the press point, not from the last event, so rounding does
        /// not add up over a drag.
        /// </summary>
        public override void OnPenMove(MouseEventArgs e, PenState penState)
        {
            if (isPenDown)
            {
                // Selection move: the selection is shifted by the total offset, and its bounds,
                // with ZeroPoint added, become the new drawing rectangle.
                if (this.Workspace.Selection.Visible && contentSurface != null)
                {
                    this.Workspace.Selection.MoveSelection(penState.X - this.mouseDownPoint.X, penState.Y - this.mouseDownPoint.Y, false);
                    Rectangle rect = this.Workspace.Selection.Bounds;
                    rect.Location += (Size)(Workspace.Canvas.Document.SelectedLayer.ZeroPoint);
                    UpdateBounds(rect);//更新并重建状态
                }
                else if (isMoveLayer && this.Workspace.Canvas.Document.SelectedLayer.Visible)//移动整个图层
                {
                    int dx = (int)penState.X - this.mouseDownPoint.X;
                    int dy = (int)penState.Y - this.mouseDownPoint.Y;
                    // Each delta is clamped so the layer location stays within the limits. For
                    // example, with layerPoint.X 4000 and dx 200, 4200 exceeds 4096, so dx becomes
                    // 96.
                    if (layerPoint.X + dx > X_OFFSET)//当图层大于4096,故当位置向左偏移太出图层，进行位置修改
                    {
                        dx = X_OFFSET - layerPoint.X;
                    }
                    else if (layerPoint.X + dx < -X_OFFSET)
                    {
                        dx = -X_OFFSET - layerPoint.X; 
                    }
                    if (layerPoint.Y + dy > Y_OFFSET)//当图层大于3072,故当位置向左偏移太出图层，进行位置修改
                    {
                        dy = Y_OFFSET - layerPoint.Y; 
                    }
                    else if (layerPoint.Y + dy < -Y_OFFSET)
                    {
                        dy = -Y_OFFSET - layerPoint.Y;
                    }
                    // A drag that clamps to no offset does nothing, which avoids a needless
                    // invalidate.
                    if (dx == 0 && dy == 0)
                    {
                        return;
                    }
                    this.Workspace.Canvas.Document.SelectedLayer.Location = new Point(layerPoint.X + dx, layerPoint.Y + dy);
                    // The union of the old and new rectangles is invalidated, so both the area
                    // left behind and the area reached are repainted.
                    Rectangle newBounds = new Rectangle(moveBounds.X + dx, moveBounds.Y + dy, moveBounds.Width, moveBounds.Height);
                    this.Workspace.Invalidate(Rectangle.Union(bounds, newBounds));
                    bounds = newBounds;
                    if (Workspace.Canvas.Document.SelectedLayer is TextLayer)
                    {
                        (Workspace.Canvas.Document.SelectedLayer as TextLayer).TextRect = newBounds;
                    }
                }
            }
        }

        /// <summary>
        /// On left release, a selection move is completed. Otherwise a click without movement picks
        /// a layer. Redo history is cleared either way.
        /// </summary>
        public override void OnPenUp(MouseEventArgs e, PenState penState)
        {
            if (e.Button == MouseButtons.Left)
            {
                isPenDown = false;
                if (this.Workspace.Selection.Visible && !this.Workspace.Selection.IsEmpty)
                {
                    if (contentSurface == null || this.Workspace.Selection.IsEmpty)
                    {
                        return;
                    }
                    this.Workspace.Selection.MoveSelectionCompleted(true);
                }
                else//移动图层
                {
                    // Layers are scanned from the last list entry down. The first visible layer
                    // with non-zero opacity and a non-transparent pixel under the click becomes
                    // current, after pending changes are committed.
                    if (penState.LocationPoint == mouseDownPoint)//鼠标点击某个位置，将最上层可点击的item置为当前layer
                    {
                        for (int i = Workspace.Canvas.Document.Layer_list.Count - 1; i >= 0; i--)
                        {
                            if (Workspace.Canvas.Document.Layer_list[i].Opacity != 0 && Workspace.Canvas.Document.Layer_list[i].Visible)
                            {
                                
                                BitmapLayer layer = Workspace.Canvas.Document.Layer_list[i] as BitmapLayer;
                                // The click is turned into layer coordinates. For example, a click
                                // at (50,30) on a layer at (20,10) reads the pixel at (30,20).
                                int x = penState.LocationPoint.X - layer.Location.X;
                                int y = penState.LocationPoint.Y - layer.Location.Y;
                                if (x > 0 && x < layer.Surface.Width && y > 0 && y< layer.Surface.Height && layer.Surface[x ,y].A != 0)//图层不为空
                                {
                                    this.CommitChanges();
                                    layerPanel.SetCurrentLayer(i);
                                    break;
                                }
                            }
                        }
                    }
                }
                Canvas.UndoManager.ClearRedos();//修改过canvasSurface，清除redo的内容
            }
        }

        /// <summary>
        /// Nudges the cut content by (x, y). With a visible selection, the selection moves and the
        /// content follows its bounds. Otherwise bounds shifts while keeping the content size. Any
        /// nudge clears redos and marks the move for commit.
        /// </summary>
        public override void ArrowKeyDown(int x, int y)
        {
            if (contentSurface != null)
            {
                if (this.Workspace.Selection.Visible)
                {
                    this.Workspace.Selection.MoveSelection(x, y, false);
                    Workspace.Selection.MoveSelectionCompleted(true);

                    Rectangle rect = Workspace.Selection.Bounds;
                    rect.Location += (Size)(Workspace.Canvas.Document.SelectedLayer.ZeroPoint);
                    UpdateBounds(rect);//更新并重建状态
                }
                else
                {
                    // moveBounds is reset to the current bounds, so every key press adds to the
                    // last position.
                    moveBounds = bounds;
                    UpdateBounds(new Rectangle(moveBounds.X + x, moveBounds.Y + y, contentSurface.Width, contentSurface.Height));
                }
                Canvas.UndoManager.ClearRedos();//修改过canvasSurface，清除redo的内容
                isNeedCommit = true;
            }
            this.Workspace.Update();
        }
    }
}
