/*
 * Moves either the selected pixels of the current layer or the whole layer, with its own undo
 * history for moves that are not yet committed. OnActivate picks the mode. A selection larger than
 * one pixel each way copies its pixels into contentSurface. Otherwise a non-opaque layer is
 * recorded for a layer move. In selection mode, pen and arrow-key handlers redraw the content
 * through UpdateBounds. In layer mode they change only the layer Location. Undo and Redo replay
 * IS_MOVE/IS_CLEAR markers before falling back to the canvas UndoManager. CommitOperation, run on
 * deactivation, turns the pending work into one workspace edit and empties both stacks.
 */
#region Imports directives

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MyLib.Pix32;
using Brilator.Painter.Framework;
using Brilator.Painter.Properties;
using System.Collections.Generic;
using Brilator.Painter.UI.WPFCtrl;
#endregion

namespace Brilator.Painter.Tools
{
    /// <summary>
	/// 移动工具
	/// </summary>
    public class MoveToolV2 : DrawingTool
    {        
        /// <summary>
        /// Markers kept on undoStack and redoStack. IS_MOVE is pushed only when the top is not
        /// already IS_MOVE, so a run of drags and arrow presses becomes one entry, and one Undo
        /// takes the content back to cutBounds.
        /// </summary>
        private const int IS_MOVE = 0;
        private const int IS_CLEAR = 1;
        
        /// <summary>
        /// Where the content started. Undo moves bounds back here, and RestoreBounds clears the
        /// overlap with this area using the saved mask.
        /// </summary>
        public Rectangle cutBounds; // 从画布中抠除的内容范围
        /// <summary>
        /// Where the content is now. It equals cutBounds until the first move, and CommitLayerMove
        /// only records an edit when the two differ.
        /// </summary>
        public Rectangle bounds;    // 复制到画布中内容区域
        /// <summary>
        /// Set by a selection-mode Undo to the bounds it left, so the next Redo can redraw the
        /// content there.
        /// </summary>
        public Rectangle unredoBounds;
        /// <summary>
        /// Pixels being moved in selection mode. This tool disposes them when they are replaced, in
        /// OnActivate and in OnDeactivate.
        /// </summary>
        private MyLib.Pix32.MemorySurface contentSurface; // 选择区域内容      
        public MyLib.Pix32.MemorySurface ContentSurface //内容区域
        {
            get
            {
                return contentSurface;
            }
            set
            {
                // Disposes the previous surface before building a new MemorySurface from value, so
                // the old one is not leaked.
                if (contentSurface != null)
                {
                    contentSurface.Dispose();
                    contentSurface = null;
                }
                contentSurface = new MemorySurface(value);
            }
        }
       
        
        private Point mouseDownPoint;              
        private BlendFilter blendFilter = new BlendFilter(); // 混合工具
        
        public bool IsMoveLayer // 设置移动整个图层标志
        {
            get { return isMoveLayer; }			
        }
        private bool isMoveLayer = false;
        private bool isPenDown = false;
        //选输撤销所需变量
        private List<GraphicsPath> _oldAllSelectedPath = new List<GraphicsPath>();
        private int _oldAllDeltaX;
        private int _oldAllDeltaY;
        private MyLib.Pix32.MemorySurface _oldSrcMaskAndClearRegion;
        //选区复原发现方向键无法复原，所以多记录了当前的选区
        private List<GraphicsPath> curSelectedPath = new List<GraphicsPath>();
        private int curDeltaX;
        private int curDeltaY;
        /// <summary>
        /// Layer location at the start of the current drag or arrow step. Offsets are added to this
        /// value, not to the live location.
        /// </summary>
        private Point layerPoint;
        /// <summary>
        /// Location when the layer content was recorded. Undo puts the layer back here.
        /// </summary>
        private Point oldLayerPoint;
        /// <summary>
        /// Bounds and location saved by a layer-mode Undo, for the following Redo.
        /// </summary>
        private Rectangle curLayerBounds;
        private Point curLayerPoint;
        //撤销
        private bool isCleared = false; // 清除
        private bool isUndoClear = false; //撤销中的清除
        /// <summary>
        /// Entries here cover only work since the last CommitOperation, which empties both stacks.
        /// </summary>
        private Stack<int> undoStack = new Stack<int>(); // 撤销栈        
        private Stack<int> redoStack = new Stack<int>(); // 重做栈
        //图层撤销所需变量
        private Rectangle oldTextRect = Rectangle.Empty;
        private Rectangle curTextRect = Rectangle.Empty;
        private Rectangle moveBounds = Rectangle.Empty;
        //选区翻转代码所需参数
        private bool isFlipX = false;
        private bool isFlipY = false;
        private bool isUndoFlipX = false;
        private bool isUndoFlipY = false;
        /// <summary>
        /// Snapshot of the layer taken by GetLayerConetnt: surface, ZeroPoint, StartPoint, AllSize
        /// and LayerId. CommitLayerMove passes it to EndEdit.
        /// </summary>
        private string layerID = "";
        private MyLib.Pix32.MemorySurface oldWorkSurface = null;
        private Point oldZeroPoint;
        private Point oldStartPoint;
        private Size oldAllSize;
        //外层选区移动buutton添加的代码
        LayerPanelCtrl layerPanel;
        private MenuCtrl menuPanel;
        /// <summary>
        /// Loads the cursor from an embedded resource. The layer panel is used to refresh the
        /// current layer bitmap and to switch layers on a click.
        /// </summary>
        public MoveToolV2(LayerPanelCtrl layer)
        {
            Cursor = new System.Windows.Forms.Cursor(this.GetType().Assembly.GetManifestResourceStream(
                        "Brilator.Painter.Resources.Move.cur"));
            layerPanel = layer;
        }

        //绑定操作菜单，用于协调操作菜单的内容按钮状态
        public void BindToolStrip(MenuCtrl menuPanel)
        {
            this.menuPanel = menuPanel;
        }
                
        /// <summary>
        /// Returns a new Bitmap built from the content, or null when there is none.
        /// </summary>
        public Bitmap ContentBmp
        {
            get
            {
                if (contentSurface != null)
                    return contentSurface.ToBitmap();
                else
                    return null;
            }
        }

        //还原选区
        private void UndoSelection()
        {
            curSelectedPath.Clear();
            foreach (GraphicsPath gp in Workspace.Selection.AllSelectedPath)
            {
                curSelectedPath.Add((GraphicsPath)gp.Clone());
            }
            curDeltaX = Workspace.Selection.AllDeltaX;
            curDeltaY = Workspace.Selection.AllDeltaY;
            using (Bitmap ct = Workspace.Selection.Mask.SrcMaskSurface.CreateWrapperBitmap())
            {
                using (Bitmap mt = Workspace.Selection.Mask.MaskSurface.CreateWrapperBitmap())
                {
                    using (Graphics gc = Graphics.FromImage(mt))
                    {
                        gc.Clear(Color.Black);
                        gc.DrawImage(ct, _oldAllDeltaX, _oldAllDeltaY);
                    }
                }
            }
            Workspace.Selection.AllSelectedPath.Clear();
            foreach (GraphicsPath gp in _oldAllSelectedPath)
            {
                Workspace.Selection.AllSelectedPath.Add((GraphicsPath)gp.Clone());
            }
            Workspace.Selection.AllDeltaX = _oldAllDeltaX;
            Workspace.Selection.AllDeltaY = _oldAllDeltaY;
           
        }
        /// <summary>
        /// Redraws the mask at the deltas captured by UndoSelection and puts back those paths.
        /// AddRange adds the stored path objects themselves, not clones.
        /// </summary>
        private void RedoSelection()
        {
            using (Bitmap ct = Workspace.Selection.Mask.SrcMaskSurface.CreateWrapperBitmap())
            {
                using (Bitmap mt = Workspace.Selection.Mask.MaskSurface.CreateWrapperBitmap())
                {
                    using (Graphics gc = Graphics.FromImage(mt))
                    {
                        gc.Clear(Color.Black);
                        gc.DrawImage(ct, curDeltaX, curDeltaY);
                    }
                }
            }
            Workspace.Selection.AllSelectedPath.Clear();
            Workspace.Selection.AllSelectedPath.AddRange(curSelectedPath);
            Workspace.Selection.AllDeltaX = curDeltaX;
            Workspace.Selection.AllDeltaY = curDeltaY;
        }
        // 撤销
        public void Undo()
        {
            if (undoStack.Count > 0)
            {                
                switch (undoStack.Peek())
                {
                    case IS_MOVE:
                        // Saves the current location, bounds and text box for Redo. It then moves
                        // the layer back to oldLayerPoint and bounds back to cutBounds,
                        // invalidating both areas.
                        if (isMoveLayer && !(bounds.IsEmpty))
                        {
                            Workspace.Invalidate(bounds);
                            curLayerPoint = Workspace.Canvas.Document.SelectedLayer.Location;
                            Workspace.Canvas.Document.SelectedLayer.Location = oldLayerPoint;
                            curLayerBounds = bounds;
                            Workspace.Invalidate(cutBounds);
                            bounds = cutBounds;

                            //勾选框的撤销
                            if (Workspace.Canvas.Document.SelectedLayer is TextLayer)
                            {
                                curTextRect = (Workspace.Canvas.Document.SelectedLayer as TextLayer).TextRect;
                                (Workspace.Canvas.Document.SelectedLayer as TextLayer).TextRect = oldTextRect;
                            }
                        }
                        else if (Workspace.Selection.Visible && !Workspace.Selection.IsEmpty)
                        {
                            // 翻转撤销
                            if (isFlipX)
                            {
                                contentSurface.FlipX();
                                isFlipX = false;
                                isUndoFlipX = true;
                            }
                            if (isFlipY)
                            {
                                contentSurface.FlipY();
                                isFlipY = false;
                                isUndoFlipY = true;
                            }
                            Workspace.Restore(bounds);
                            Workspace.Invalidate(bounds);
                            unredoBounds = bounds;
                            bounds = cutBounds;                            
                            UpdateBounds(bounds);
                            Workspace.Invalidate(bounds);
                            // Moves the selection outline back to where it was before the move.
                            UndoSelection();
                        }                        
                        break;
                    // Redraws the cleared content at bounds. ClearContent only pushes IS_CLEAR
                    // when contentSurface exists, and UpdateBounds needs it.
                    case IS_CLEAR:
                        UpdateBounds(bounds);
                        break;
                    default:
                        break;
                }
                redoStack.Push(undoStack.Pop());
                Workspace.Update();
            }
            else if (Workspace.Canvas.UndoManager.CanUndo)
            {
                Workspace.Canvas.UndoManager.Undo();
                Workspace.InvalidateAll();
                Workspace.Update();
                OnActivate();
                if (isCleared && isMoveLayer)
                {
                    isCleared = false;
                    isUndoClear = true;
                }
            }
            SynUndoRedoMenu();
        }
        // 重做
        public void Redo()
        {
            // Checks the UndoManager before the local stack, the reverse of Undo's order.
            if (Workspace.Canvas.UndoManager.CanRedo)
            {
                Workspace.Canvas.UndoManager.Redo();
                // Redoing a layer clear removes the content, so there is nothing left to move and
                // both bounds are emptied.
                if (isUndoClear && isMoveLayer)
                {
                    bounds = cutBounds = Rectangle.Empty;
                    isUndoClear = false;
                    isCleared = true;
                }
                Workspace.InvalidateAll();
                Workspace.Update();
                OnActivate();
            }
            else if (redoStack.Count > 0)
            {               
                switch (redoStack.Peek())
                {
                    case IS_MOVE:

                        if (isMoveLayer)
                        {
                            Workspace.Invalidate(cutBounds);
                            Workspace.Canvas.Document.SelectedLayer.Location = curLayerPoint;
                            bounds = curLayerBounds;
                            Workspace.Invalidate(bounds);

                            //勾选框的重做
                            if (Workspace.Canvas.Document.SelectedLayer is TextLayer)
                            {
                               (Workspace.Canvas.Document.SelectedLayer as TextLayer).TextRect = curTextRect;
                            }
                        }
                        else if (Workspace.Selection.Visible && !Workspace.Selection.IsEmpty)
                        {
                            // The surface can be null at this point, for example after OnActivate
                            // found nothing, so it is rebuilt from the selection.
                            if (contentSurface == null)
                                contentSurface = Workspace.Selection.CreateSelectedSurface();

                            // 翻转重做
                            if(isUndoFlipX)
                            {
                                 contentSurface.FlipX();
                                isFlipX = true;
                                isUndoFlipX = false;
                            }
                            if(isUndoFlipY)
                            {
                                 contentSurface.FlipY();
                                isFlipY = true;
                                isUndoFlipY = false;
                            }
                            // Erases the content at the original area, then draws it again where
                            // the undone move had left it.
                            RestoreBounds(cutBounds);
                            Workspace.Invalidate(bounds);
                            bounds = unredoBounds;
                            UpdateBounds(bounds);
                            Workspace.Invalidate(bounds);
                            RedoSelection();
                        }
                        
                        break;
                    // Erases the content at bounds again, repeating the clear.
                    case IS_CLEAR:
                        RestoreBounds(bounds);
                        break;
                    default:
                        break;
                }
                undoStack.Push(redoStack.Pop());
                Workspace.Update();
            }
            SynUndoRedoMenu(); // 同步菜单按钮
        }

        //协调操作菜单的内容按钮状态
        private void SynUndoRedoMenu()
        {
            menuPanel.UndoItem.IsEnabled = undoStack.Count > 0 || Workspace.Canvas.UndoManager.CanUndo;
            menuPanel.EditUndoItem.IsEnabled = undoStack.Count > 0 || Workspace.Canvas.UndoManager.CanUndo;
            menuPanel.RedoItem.IsEnabled = redoStack.Count > 0 || Workspace.Canvas.UndoManager.CanRedo;
            menuPanel.EditRedoItem.IsEnabled = redoStack.Count > 0 || Workspace.Canvas.UndoManager.CanRedo;           
        }
        // 清除内容
        public void ClearContent()
        {
            if (undoStack.Count > 0 && undoStack.Peek() == IS_CLEAR)
                return;
            if (contentSurface != null)
                undoStack.Push(IS_CLEAR);
            if (!isMoveLayer)
            {
                RestoreBounds(bounds);
            }
            isCleared = true;          
            SynUndoRedoMenu(); // 同步菜单按钮
        }

        // 粘贴图像相关操作    
        public void PasteImage()
        {
            bounds = Rectangle.Empty;
            cutBounds = Rectangle.Empty;
            isMoveLayer = true;
            GetLayerConetnt(); // 新添图像作图层处理
            isCleared = false;
            isUndoClear = false;
            Workspace.Selection.Visible = false;
            //拖动选区，复制，在调用MoveToolV2.PasteImage()之后粘贴图层不更新，拖动之前也不更新
            layerPanel.FlushCurrentLayerBitmap();
        }


        // 沿X轴镜像
        public void FlipX()
        {
            if (contentSurface != null)
            {
                if (undoStack.Count == 0 || (undoStack.Count > 0 && undoStack.Peek() != IS_CLEAR))
                {
                    isFlipX = !isFlipX;
                    contentSurface.FlipX();
                    UpdateBounds(bounds);
                    Workspace.Invalidate(bounds);
                    Workspace.Update();
                    SynUndoRedoMenu(); // 同步菜单按钮
                }
            }
        }
        // 沿Y轴镜像
        public void FlipY()
        {
            if (contentSurface != null)
            {
                if (undoStack.Count == 0 || (undoStack.Count > 0 && undoStack.Peek() != IS_CLEAR))
                {
                    isFlipY = !isFlipY;
                    contentSurface.FlipY();
                    UpdateBounds(bounds);
                    Workspace.Invalidate(bounds);
                    Workspace.Update();
                    SynUndoRedoMenu(); // 同步菜单按钮
                }
            }
        }
        
        /// <summary>
        /// Disposes any content left over first, then syncs the selection, then picks the mode. A
        /// selection only one pixel wide or high falls through to the layer branch, which runs only
        /// for a non-opaque layer.
        /// </summary>
        public override void OnActivate()
        {
            Workspace.Selection.Visible = true;
            Canvas.PaintWindow.SelectionUpdateTimer.Start();
            if (contentSurface != null) // 销毁上次工具遗留内容
            {
                contentSurface.Dispose();
                contentSurface = null;
            }
            if (!(Workspace.Selection.IsEmpty))
                Workspace.Selection.SyncSelection();

            if (!(Workspace.Selection.IsEmpty) && Workspace.Selection.Bounds.Width > 1 && Workspace.Selection.Bounds.Height > 1)
            {
                GetSelectionContent(); // 新添选区作选区处理
            }
            else if(Workspace.IsOpaqueLayer == false) // 非背景图层作图层处理
            {
                
                isMoveLayer = true;
                GetLayerConetnt();         
                Workspace.Selection.Visible = false;
            }
        }

        //移动当前选区区域
        private void GetSelectionContent()
        {
            isMoveLayer = false;
            Workspace.Selection.Visible = true;
            contentSurface = Workspace.Selection.CreateSelectedSurface(); // 获取作图区域
            if (SurfaceHelper.FindNonemptyArea(contentSurface, Pixel.Empty).IsEmpty)
            {
                contentSurface.Dispose();
                contentSurface = null;
                bounds = cutBounds = Rectangle.Empty;
                return;
            }
            // Selection bounds are shifted by the layer ZeroPoint so bounds and cutBounds share
            // the coordinates UpdateBounds draws in.
            bounds = cutBounds = Workspace.Selection.Bounds;
            bounds.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint; // 绝对坐标
            cutBounds.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint; // 绝对坐标
            GetOldSelection(); // 记录选区
        }

        public override void CommitChanges()
        {
           
        }

        // 获取层内容
        private void GetLayerConetnt()
        {
            Rectangle outBounds = SurfaceHelper.FindNonemptyArea(Workspace.WorkSurface, MyLib.Pix32.Pixel.Empty);
            if (!outBounds.IsEmpty)
            {
                bounds = cutBounds = new Rectangle(outBounds.X - Workspace.Canvas.Document.SelectedLayer.ZeroPoint.X,
                    outBounds.Y - Workspace.Canvas.Document.SelectedLayer.ZeroPoint.Y, outBounds.Width, outBounds.Height);
                
                // 记录上次的层数据
                if (oldWorkSurface != null)
                {
                    oldWorkSurface.Dispose();
                }
                // The previous snapshot was disposed above, so only one layer copy is held at a
                // time.
                oldWorkSurface = new MemorySurface((Workspace.Canvas.Document.SelectedLayer as BitmapLayer).Surface);
                oldZeroPoint = (Workspace.Canvas.Document.SelectedLayer as BitmapLayer).ZeroPoint;
                oldStartPoint = (Workspace.Canvas.Document.SelectedLayer as BitmapLayer).StartPoint;
                oldAllSize = (Workspace.Canvas.Document.SelectedLayer as BitmapLayer).AllSize;

                oldLayerPoint = curLayerPoint = Workspace.Canvas.Document.SelectedLayer.Location;
                if (Workspace.Canvas.Document.SelectedLayer is TextLayer)
                {
                    oldTextRect = (Workspace.Canvas.Document.SelectedLayer as TextLayer).TextRect;
                }
                layerID = Workspace.Canvas.Document.SelectedLayer.LayerId;
            }
            else
            {
                bounds = cutBounds = Rectangle.Empty;
            }
        }
               
        /// <summary>
        /// 记录旧的总选区数据
        /// </summary>
        private void GetOldSelection()
        {
            curDeltaX = _oldAllDeltaX = Workspace.Selection.AllDeltaX;
            curDeltaY = _oldAllDeltaY = Workspace.Selection.AllDeltaY;
            if(Workspace.Selection.Mask != null)
            _oldSrcMaskAndClearRegion = new MemorySurface(Workspace.Selection.Mask.SrcMaskSurface);
            _oldAllSelectedPath.Clear();
            foreach (GraphicsPath gp in Workspace.Selection.AllSelectedPath)
            {
               _oldAllSelectedPath.Add((GraphicsPath)gp.Clone());
            }            
        }
        
        /// <summary>
        /// Commits before disposing, because CommitOperation passes _oldSrcMaskAndClearRegion and
        /// oldWorkSurface to EndEdit.
        /// </summary>
        public override void OnDeactivate()
        {
            Workspace.Invalidate(cutBounds);
            CommitOperation();
            if (contentSurface != null)
            {
                contentSurface.Dispose();
                contentSurface = null;
            }
			if (_oldSrcMaskAndClearRegion != null)
			{
				_oldSrcMaskAndClearRegion.Dispose();
				_oldSrcMaskAndClearRegion = null;
			}
            if (oldWorkSurface != null)
            {
                oldWorkSurface.Dispose();
                oldWorkSurface = null;
            }
            curSelectedPath.Clear();
            Workspace.Selection.Visible = true; // 显示选区
        }
        // 做最终修改
        public void CommitOperation()
        {
            Rectangle curBounds = Workspace.Selection.Bounds;
            if (isMoveLayer)
            {
                isMoveLayer = false;
                CommitLayerMove();
            }
            else if (cutBounds != curBounds || this.undoStack.Count > 0 || isFlipX || isFlipY)
            {
                if (undoStack.Count > 0)
                {
                    if (Workspace.Selection.Visible && !(Workspace.Selection.IsEmpty))
                    {                     
                        // Touches the new area and the original area, each shifted back by
                        // ZeroPoint to layer coordinates. EndEdit then records both, together with
                        // the selection state saved before the move.
                        Workspace.BeginEdit();
                        Rectangle rect = bounds;
                        rect.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                        if (!bounds.IsEmpty)
                            Workspace.Touch(rect);
                        rect = cutBounds;
                        rect.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                        if (!cutBounds.IsEmpty)
                            Workspace.Touch(rect);
                        Workspace.EndEdit(_oldSrcMaskAndClearRegion, _oldAllSelectedPath, _oldAllDeltaX, _oldAllDeltaY);      
                    }
                }
            }
            undoStack.Clear();
            redoStack.Clear();
        }
        

        // 最后修改图层
        private void CommitLayerMove()
        {
            if (bounds != cutBounds)
            {
                (Workspace.Canvas.Document.SelectedLayer as BitmapLayer).MoveExpand();
                Workspace.Restore((Workspace.Canvas.Document.SelectedLayer as BitmapLayer).Size); // 清除整个图层
                Workspace.BeginEdit();
                Workspace.Touch(bounds);
                Rectangle rect = cutBounds;
                rect.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                if (!cutBounds.IsEmpty)
                    Workspace.Touch(cutBounds);
                if (Workspace.Canvas.Document.SelectedLayer is TextLayer)
                {
                    Workspace.EndEdit(oldZeroPoint,oldStartPoint, oldLayerPoint,oldAllSize, oldWorkSurface, layerID, oldTextRect);
                }
                else if (oldWorkSurface != null)
                {
                    Workspace.EndEdit(oldZeroPoint, oldStartPoint, oldLayerPoint, oldAllSize, oldWorkSurface, layerID, Rectangle.Empty);
                }
                layerID = "";
            }
            // Emptied in every case, so the next drag reloads the layer through GetLayerConetnt.
            cutBounds = bounds = Rectangle.Empty;
        }

        // 应用效果
        public void ApplyEffect() 
        {
        }

        /// <summary>
        /// A selection drag needs a visible selection, loaded content and no clear on top. In layer
        /// mode the layer content is loaded the first time it is needed. moveBounds and layerPoint
        /// fix the origin that OnPenMove offsets from. mouseDownPoint is recorded for any button.
        /// </summary>
        public override void OnPenDown(MouseEventArgs e, PenState penState)
        {
            if (e.Button == MouseButtons.Left && Workspace.CheckEditable())
            {
                if (Workspace.Selection.Visible && contentSurface != null && (undoStack.Count == 0 || (undoStack.Count > 0 && undoStack.Peek() != IS_CLEAR)))
                {
                    isPenDown = true;
                    if (undoStack.Count == 0 || undoStack.Peek() != IS_MOVE)
                    {
                        undoStack.Push(IS_MOVE);
                    }
                    SynUndoRedoMenu();
                }
                else if (this.isMoveLayer == true)
                {
                    if (bounds.IsEmpty && !Workspace.IsOpaqueLayer && Workspace.Selection.IsEmpty)
                    {
                        GetLayerConetnt();
                        Workspace.Selection.Visible = false;
                    }
                    moveBounds = bounds;
                    layerPoint = Workspace.Canvas.Document.SelectedLayer.Location;
                    if (!bounds.IsEmpty || bounds.Width != 0 || bounds.Height != 0)
                    {
                        isPenDown = true;
                        if (undoStack.Count == 0 || undoStack.Peek() != IS_MOVE)
                        {
                            undoStack.Push(IS_MOVE);
                        }
                        SynUndoRedoMenu();
                    }
                }               
            }
            mouseDownPoint = penState.LocationPoint;
        }
        
        /// <summary>
        /// Resets the clear flags and sets the four menu items as if only undo were available.
        /// </summary>
        private void OperationInit()
        {
            isCleared = false;
            isUndoClear = false;
            menuPanel.UndoItem.IsEnabled = true;
            menuPanel.EditUndoItem.IsEnabled = true;
            menuPanel.RedoItem.IsEnabled = false;
            menuPanel.EditRedoItem.IsEnabled = false;
        }

        /// <summary>
        /// Offsets are measured from mouseDownPoint, not from the last move, so every move
        /// recomputes the position from the drag origin.
        /// </summary>
        public override void OnPenMove(MouseEventArgs e, PenState penState)
        {
            if (isPenDown)
            {
                if (Workspace.Selection.Visible && contentSurface != null) // 选区内容的拖动处理                                                                          
                {
                    // Moves the selection outline by the total offset, then draws the content at
                    // the new selection bounds, shifted by ZeroPoint.
                    Workspace.Selection.MoveSelection(
                                (int)penState.X - mouseDownPoint.X,
                                (int)penState.Y - mouseDownPoint.Y, false);
                    Rectangle newBounds = Workspace.Selection.Bounds;
                    newBounds.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                    UpdateBounds(newBounds);

                    
                }
                else if (!(bounds.IsEmpty)) // 图层位置的拖动处理
                {                    
                    // Example: pen down at (10,10) and now at (15,8) gives dx=5, dy=-2. A
                    // moveBounds of (20,30,40,40) then becomes tempBounds (25,28,40,40).
                    int dx = (int)penState.X - mouseDownPoint.X;
                    int dy = (int)penState.Y - mouseDownPoint.Y;                    

                    if (dx != 0 || dy != 0)
                    {
                        Workspace.Canvas.Document.SelectedLayer.Location = new Point(layerPoint.X + dx, layerPoint.Y + dy);
                        Rectangle tempBounds = new Rectangle(moveBounds.X + dx,
                                        moveBounds.Y + dy, moveBounds.Width, moveBounds.Height);

                        // Invalidates the union of the old and new areas so the area the layer
                        // just left is repainted.
                        Workspace.Invalidate(Rectangle.Union(bounds, tempBounds));
                        bounds = tempBounds;
                        if (Workspace.Canvas.Document.SelectedLayer is TextLayer)// 勾选框跟随移动
                        {
                            (Workspace.Canvas.Document.SelectedLayer as TextLayer).TextRect = tempBounds;
                        }
                    }
                }
            }            
        }

        // 清除选区内容
        public void RestoreBounds(Rectangle res)
        {
            Workspace.Restore(res);
            Rectangle rt = Rectangle.Intersect(cutBounds, res);
            if (!rt.IsEmpty)
            {
                if (Workspace.Selection.Visible ||
                    (Workspace.Selection.IsEmpty && Workspace.IsOpaqueLayer == false))
                {
                    if (_oldSrcMaskAndClearRegion != null)
                    {
                        Rectangle curBounds = cutBounds;
                        curBounds.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                        Workspace.Clear(_oldSrcMaskAndClearRegion, curBounds);
                    }
                    Workspace.Invalidate(rt); // 显示最新的位置                    
                }
            }
        }

        
        // 更新区域
        public void UpdateBounds(Rectangle newBounds)
        {
            RestoreBounds(bounds);
            using (Bitmap dc = contentSurface.CreateWrapperBitmap())
            {
                using (Bitmap wpDc = Workspace.WorkSurface.CreateWrapperBitmap())
                {
                    using (Graphics cg = Graphics.FromImage(wpDc))
                    {
                        cg.CompositingQuality = CompositingQuality.HighSpeed;
                        PointF[] destLocation = new PointF[3];
                        destLocation[0] = newBounds.Location;
                        destLocation[1] = newBounds.Location + new Size(newBounds.Width, 0);
                        destLocation[2] = newBounds.Location + new Size(0, newBounds.Height);
                        cg.DrawImage(dc, destLocation);
                    }
                }
            }
            bounds = newBounds;
            Workspace.Invalidate(newBounds);
        }

        /// <summary>
        /// Only the left button is handled. A selection drag is finished here. A click with no
        /// movement picks a layer instead. The early return for a missing surface also skips
        /// clearing the redo history.
        /// </summary>
        public override void OnPenUp(MouseEventArgs e, PenState penState)
        {
            if (e.Button == MouseButtons.Left)
            {
                isPenDown = false;
                if (Workspace.Selection.Visible && !(Workspace.Selection.IsEmpty))
                {
                    if (contentSurface == null || (Workspace.Selection.IsEmpty))
                        return;
                    //极简的方式是只更新移动选区的区域,其他情况会存在空白区域没有更新问题
                    Workspace.Selection.MoveSelectionCompleted(true);
                }
                else if (penState.LocationPoint == mouseDownPoint)
                {
                    // Searches from the last layer index down. The first shown layer (visible, opacity
                    // above 0) with a non-transparent pixel under the click is selected.
                    for (int i = Workspace.Canvas.Document.Layer_list.Count - 1; i >= 0 ; i--)
                    {
                        if (Workspace.Canvas.Document.Layer_list[i].Opacity != 0 && Workspace.Canvas.Document.Layer_list[i].Visible)
                        {
                            BitmapLayer curLayer = Workspace.Canvas.Document.Layer_list[i] as BitmapLayer;
                            int parentX = penState.LocationPoint.X - curLayer.Location.X;
                            int parentY = penState.LocationPoint.Y - curLayer.Location.Y;
                            if (parentX > 0 && parentX < curLayer.Surface.Width && parentY > 0 && parentY < curLayer.Surface.Height)
                            {
                                if (curLayer.Surface[parentX, parentY].A != 0)
                                {
                                    // Commits any pending layer move before the current layer
                                    // changes.
                                    this.CommitLayerMove();

                                    this.layerPanel.SetCurrentLayer(i);

                                    // An opaque layer is selected but its content is not loaded,
                                    // so it cannot be moved.
                                    if (Workspace.IsOpaqueLayer)
                                    {                                        
                                        break;
                                    }
                                    GetLayerConetnt();
                                    break;
                                }
                            }
                        }
                    }
                    
                }
                // A new action starts here, so both redo histories are dropped.
                redoStack.Clear();
                Canvas.UndoManager.ClearRedos(); // 清空重做区                
            }
        }

        /// <summary>
        /// x and y are the step for one key press. In selection mode each press moves and completes
        /// the selection at once, then redraws the content at its new bounds.
        /// </summary>
        public override void ArrowKeyDown(int x, int y)
        {
            if (Workspace.Selection.Visible && contentSurface != null && (undoStack.Count == 0 || (undoStack.Count > 0 && undoStack.Peek() != IS_CLEAR))) // 选区内容的拖动
            {
                if (undoStack.Count == 0 || undoStack.Peek() != IS_MOVE)
                {
                    undoStack.Push(IS_MOVE);
                }

                SynUndoRedoMenu();

                Workspace.Selection.MoveSelection(x, y, false);
                Workspace.Selection.MoveSelectionCompleted(true);

                Rectangle newBounds = Workspace.Selection.Bounds;
                newBounds.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                UpdateBounds(newBounds);

                Canvas.UndoManager.ClearRedos(); // 清空重做区
                redoStack.Clear();
                Workspace.Update();
                
            }
            else if (this.isMoveLayer == true) // 图层位置的拖动处理
            {
                // The same as a drag, except the origin is the current location, so each press
                // shifts the layer by one more step.
                if (bounds.IsEmpty && !Workspace.IsOpaqueLayer && Workspace.Selection.IsEmpty)
                {
                    GetLayerConetnt();
                    Workspace.Selection.Visible = false;
                }
                moveBounds = bounds;
                layerPoint = Workspace.Canvas.Document.SelectedLayer.Location;
                if (!bounds.IsEmpty || bounds.Width != 0 || bounds.Height != 0)
                {
                    if (undoStack.Count == 0 || undoStack.Peek() != IS_MOVE)
                    {
                        undoStack.Push(IS_MOVE);
                    }

                    SynUndoRedoMenu();

                    Workspace.Canvas.Document.SelectedLayer.Location = new Point(layerPoint.X + x, layerPoint.Y + y);
                    Rectangle tempBounds = new Rectangle(moveBounds.X + x,
                                    moveBounds.Y + y, moveBounds.Width, moveBounds.Height);

                    Workspace.Invalidate(Rectangle.Union(bounds, tempBounds));
                    bounds = tempBounds;
                    if (Workspace.Canvas.Document.SelectedLayer is TextLayer)
                    {
                       (Workspace.Canvas.Document.SelectedLayer as TextLayer).TextRect = tempBounds;
                    }

                    // Repaints at once and drops both redo histories, since a key press is a new
                    // action.
                    Workspace.Update();
                    Canvas.UndoManager.ClearRedos(); // 清空重做区
                    redoStack.Clear();
                }
            }
        }
	}
}
