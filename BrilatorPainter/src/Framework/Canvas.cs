/*
 * Hosts a WinForms PaintWindow inside a DocumentViewContainer and connects it to a Workspace,
 * Document, ToolManager and UndoManager. Mouse events from the window go to the current
 * DrawingTool, and each is followed by Workspace.Update so the view shows the tool's work.
 * Document-wide operations such as resize, crop, clipboard, paste, clear, new, load and export
 * mostly follow one order. They commit the current tool's pending work, add a
 * ModifyDocumentUndoRecord, change the document, reset or restore the workspace, then refresh the
 * layer panel bitmaps. The curve, transform and move tools are deactivated around resizes and
 * activated again afterward.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Brilator.Painter.UI.WPFCtrl;
using System.IO;

using MyLib.Pix32;
using MyLib.Pix32.UI;
using MyLib.UI;
using Brilator.Painter.UI;
using Brilator.Painter.Tools;
using Brilator.Painter.History;
using Brilator.Painter.Properties;
using CommonLib.UI;
using MyLib.OpenPSDLib.Photoshop;

using WPoint = System.Windows.Point;
using WPixel = MyLib.Pix32.Pixel;
using System.Windows.Threading;
using ColorPickerCtrl = Brilator.Painter.UI.WPFCtrl.ColorPickerCtrl;


namespace Brilator.Painter.Framework
{
    /// <summary>
    /// Owns the paint window, workspace, document, tools and undo history for one document view,
    /// and releases them together in Dispose.
    /// </summary>
    public sealed class Canvas : IDisposable
    {
        #region DllImport
        /// <summary>
        /// Window message sent to the paint window by SetRedraw to suspend or resume its
        /// repainting.
        /// </summary>
        private const int WM_SETREDRAW = 0x0B;
        /// <summary>
        /// Used by RedrawPaintControl to invalidate the paint window, its frame and its child
        /// windows, and to repaint them before the call returns.
        /// </summary>
        [DllImport("user32")]
        public static extern int RedrawWindow(IntPtr hwnd, IntPtr rect, IntPtr hReg, uint flags);
        
        const int RDW_INVALIDATE        = 0x0001;   
        const int RDW_INTERNALPAINT     = 0x0002;   
        const int RDW_ERASE             = 0x0004;  
        const int RDW_VALIDATE          = 0x0008;  
        const int RDW_ALLCHILDREN       = 0x0080;
        const int RDW_UPDATENOW         = 0x0100;
        const int RDW_ERASENOW          = 0x0200;
        const int RDW_FRAME             = 0x0400;
        const int RDW_NOFRAME           = 0x0800;

        /// <summary>
        /// Used only by SetRedraw to post WM_SETREDRAW to the paint window handle.
        /// </summary>
        [DllImport("user32")]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, IntPtr lParam);  


        /// <summary>
        /// Subtracted from both container dimensions in the constructor, so an 800x600 container
        /// starts with a 785x585 document.
        /// </summary>
        const int DOCUMENT_OFFSET = 15;
        /// <summary>
        /// Largest width or height, in pixels, that Export2ImageBrush accepts for a brush image.
        /// </summary>
        const int SIZE_THRESHOLD = 500;

        /// <summary>
        /// 设置重画标记，False－停止重画 True－开始重画
        /// </summary>
        public void SetRedraw(bool bRedraw)
        {
            // Any exception from reading the handle or sending the message is swallowed, so the
            // call simply has no effect.
            try
            {
                // A wParam of 1 resumes redrawing and 0 suspends it.
                if (bRedraw == true)
                    Canvas.SendMessage(this.PaintWindow.Handle, Canvas.WM_SETREDRAW, 1, IntPtr.Zero);
                else
                    Canvas.SendMessage(this.PaintWindow.Handle, Canvas.WM_SETREDRAW, 0, IntPtr.Zero);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 从现有画面控件重绘
        /// </summary>
        public void RedrawPaintControl()
        {
            // RDW_UPDATENOW makes the repaint happen during this call, not at the next paint
            // message.
            int RedrawResult = Canvas.RedrawWindow(this.PaintWindow.Handle, IntPtr.Zero, IntPtr.Zero, RDW_INVALIDATE | RDW_FRAME | RDW_ALLCHILDREN | RDW_UPDATENOW); 
        }

        #endregion

        #region Properies
        public DocumentViewContainer DocumentViewContainer
        {
            get { return documentViewContainer; }
        }

        /// <summary>
        /// 画面控件
        /// </summary>
        public PaintWindow PaintWindow
        {
            get { return paintWindow; }
        }
        /// <summary>
        /// 工作空间
        /// </summary>
        public Workspace Workspace
        {
            get { return workspace; }
        }
        /// <summary>
        /// 撤销管理
        /// </summary>
        public UndoManager UndoManager
        {
            get { return undoManager; }
        }
        /// <summary>
        /// 画布状态
        /// </summary>
        public CanvasStatus Status
        {
            get { return status; }
        }
        /// <summary>
        /// 工具管理
        /// </summary>
        public ToolManager Tools
        {
            get { return tools; }
        }

        /// <summary>
        /// Assigned from outside; PasteImage and PasteImages check its MoveButton, so it must be
        /// set before either is called.
        /// </summary>
        public ToolBoxCtrl ToolBox { get; set; }
        /// <summary>
        /// 当前执行的工具
        /// </summary>
        public DrawingTool CurrentTool
        {
            get { return currentTool; }
            set
            {
                // Assigning the current tool again, or null, leaves the active tool in place and
                // raises no CurrentToolChanged event.
                if (currentTool == value) return;
                if (value == null)
                {
                    return;
                }
                // The old tool is deactivated and detached before the new one is attached and
                // given its cursor. It is activated only after that, so it starts with Canvas set.
                currentTool.OnDeactivate();
                currentTool.Canvas = null;
                currentTool = value;
                currentTool.Canvas = this;
                paintWindow.Cursor = currentTool.Cursor;
                currentTool.OnActivate();
                // The workspace is updated after activation so anything the new tool draws appears
                // at once; listeners are notified last.
                workspace.Update();

                OnCurrentToolChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// 文档
        /// </summary>
        public Document Document
        {
            get { return document; }
        }

        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        public bool IsDocumentZoom
        {
            get { return _isDocumentZoom; }
            set { _isDocumentZoom = value; }
        }
        #endregion

        /// <summary>
        /// 当前工具发生改变
        /// </summary>
        public event EventHandler CurrentToolChanged;
        /// <summary>
        /// 通知工具，当前工具改变
        /// </summary>
        void OnCurrentToolChanged(EventArgs e)
        {
            // The null check skips raising the event when nothing is subscribed.
            if (CurrentToolChanged != null)
                CurrentToolChanged(this, e);
        }
        /// <summary>
        /// 当画布大小改变后发出该通知
        /// </summary>
        public event EventHandler<CanvasResizedEventArgs> CanvasResized;
        /// <summary>
        /// 通知工具类，更改文档大小
        /// </summary>
        void OnCanvasResized(CanvasResizedEventArgs e)
        {
            // Raised by ResizeCanvas after the document and workspace already have the new size.
            if (CanvasResized != null)
                CanvasResized(this, e);
        }

        DocumentViewContainer documentViewContainer;
        PaintWindow paintWindow;
        /// <summary>
        /// Holds the pointer location in paint window coordinates, set on every move and reset to
        /// (0,0) when the mouse leaves.
        /// </summary>
        CanvasStatus status = new CanvasStatus();
        UndoManager undoManager = new UndoManager();
        /// <summary>
        /// Used by PasteSurface to blend a pasted image onto the workspace's original surface.
        /// </summary>
        BlendFilter blendFilter = new BlendFilter();
        Workspace workspace;
        Document document;
        ToolManager tools;
        /// <summary>
        /// Set to the hand tool in the constructor, so it is non-null afterward; the CurrentTool
        /// setter relies on this when it calls OnDeactivate on the old tool.
        /// </summary>
        DrawingTool currentTool;
        bool _isDocumentZoom;

        /// <summary>
        /// Assigned at the end of the constructor, after Document has already received the same
        /// panel as an argument.
        /// </summary>
        LayerPanelCtrl layerPanel;
        public Canvas(DocumentViewContainer container, LayerPanelCtrl layerPanel,ColorPickerCtrl colorPickerCtrl)
        {
            // The window is created and its mouse events hooked before it becomes the container's
            // content.
            paintWindow = new PaintWindow();
            paintWindow.Dock = DockStyle.Fill;
            paintWindow.MouseDown += new MouseEventHandler(PaintWindow_MouseDown);
            paintWindow.MouseMove += new MouseEventHandler(PaintWindow_MouseMove);
            paintWindow.MouseUp += new MouseEventHandler(PaintWindow_MouseUp);
            paintWindow.MouseEnter += new EventHandler(paintWindow_MouseEnter);
            paintWindow.MouseLeave += new EventHandler(paintWindow_MouseLeave);
            paintWindow.MouseWheel += new MouseEventHandler(paintWindow_MouseWheel);
            paintWindow.MouseDoubleClick += new MouseEventHandler(paintWindow_MouseDoubleClick);

            documentViewContainer = container;
            documentViewContainer.ContentControl = paintWindow;
            // Color and editable-state changes from the workspace are passed on to whichever tool
            // is current at the time.
            workspace = new Workspace(this);
            workspace.EditableChanged += new EventHandler(workspace_EditableChanged);
            workspace.ColorChanged += new EventHandler(workspace_ColorChanged);

            tools = new ToolManager(layerPanel,colorPickerCtrl);
            // Assigned directly, bypassing the CurrentTool setter, so the hand tool is not
            // activated here and no CurrentToolChanged event is raised.
            currentTool = tools.HandTool;


            // Keeps at most 64 undo records. Undo and redo both commit the current tool's pending
            // work before the undo manager acts.
            undoManager.UndoLimit = 64;
            undoManager.Undoing += new EventHandler(undoManager_Undoing);
            undoManager.Redoing += new EventHandler(undoManager_Redoing);
            // The document is sized from the container minus DOCUMENT_OFFSET on each axis, then
            // reset.
            document = new Document(this, new Size(container.Size.Width - DOCUMENT_OFFSET, container.Size.Height - DOCUMENT_OFFSET), layerPanel);
            document.Reset();
            this.layerPanel = layerPanel;
        }       
        /// <summary>
        /// 工具颜色改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void workspace_ColorChanged(object sender, EventArgs e)
        {
            // Forwards to the tool current at the moment the color changes, not the one active at
            // construction.
            CurrentTool.OnColorChanged();
        }
        void workspace_EditableChanged(object sender, EventArgs e)
        {
            CurrentTool.OnEditableChanged();
        }

        void undoManager_Redoing(object sender, EventArgs e)
        {
            // Commits unfinished tool work before a redo is applied.
            CommitToolChanges();
        }

        void undoManager_Undoing(object sender, EventArgs e)
        {
            // Commits unfinished tool work before an undo is applied.
            CommitToolChanges();
        }

        bool disposed;
        public void Dispose()
        {
            // The flag makes later calls do nothing, so each owned object is disposed at most
            // once.
            if (disposed) return;
            disposed = true;

            tools.Dispose();
            undoManager.Dispose();
            workspace.Dispose();
            document.Dispose();
        }
        /// <summary>
        /// 鼠标双击事件
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="System.Windows.Forms.MouseEventArgs" /> that contains the event data.</param>
        void paintWindow_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Like every mouse handler here, this forwards to the current tool with the window's
            // pen state, then updates the workspace.
            currentTool.OnMouseDoubleClick(e, paintWindow.PenState);
            this.Workspace.Update();
        }
        void paintWindow_MouseEnter(object sender, EventArgs e)
        {
            currentTool.OnMouseEnter();
            this.Workspace.Update();
        }
        void paintWindow_MouseLeave(object sender, EventArgs e)
        {
            currentTool.OnMouseLeave();
            this.Workspace.Update();
            // Resetting the location after the tool handles the leave means the status no longer
            // shows a stale pointer position.
            status.Location = new Point(0, 0);
        }

        void PaintWindow_MouseDown(object sender, MouseEventArgs e)
        {
            // The right button always starts hand dragging, whatever the current tool is; the tool
            // gets no pen-down for that press.
            if (e.Button == MouseButtons.Right)
            {
                paintWindow.StartHandDragging(e.Button);
            }
            else if (e.Button == MouseButtons.Left && IsTextLayerEdit())
            {
                // Answering Yes converts the selected text layer to a bitmap layer. With either
                // answer the tool receives no pen-down for this press, so the user must click
                // again.
                if (DialogResult.Yes == MessageWindow.Show(Resources.TextNotEdit, Resources.MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    document.SetCurrentLayerToBitmapLayer();
                }
            }
            else
            {
                // Reached by the left button when no text layer is being edited, and by every
                // button other than left and right.
                currentTool.OnPenDown(e, paintWindow.PenState);
                this.Workspace.Update();
            }
            
        }

        void PaintWindow_MouseMove(object sender, MouseEventArgs e)
        {
            currentTool.OnPenMove(e, paintWindow.PenState);
            this.Workspace.Update();
            // The status location is recorded after the tool has handled the move.
            status.Location = e.Location;
        }

        void PaintWindow_MouseUp(object sender, MouseEventArgs e)
        {
            currentTool.OnPenUp(e, paintWindow.PenState);
            this.Workspace.Update();
        }

        void paintWindow_MouseWheel(object sender, MouseEventArgs e)
        {
            currentTool.OnMouseWheel(e, paintWindow.PenState);
            this.Workspace.Update();
        }

        /// <summary>
        /// 判断文本层是否正在编辑
        /// </summary>
        public bool IsTextLayerEdit()
        {
            // True only when the current tool is one of the listed drawing, selection or transform
            // tools and the selected layer is a TextLayer; every other tool gives false whatever
            // the layer type.
            return (
                currentTool is BaseGraphicsTool ||
                currentTool is CurveTool ||
                currentTool is FillTool ||
                currentTool is GradientTool ||
                currentTool is PaintbrushTool ||
                currentTool is TransformTool ||
                currentTool is RectangleSelectTool ||
                currentTool is MagicWandTool ||
                currentTool is PolygonLassoSelectTool ||
                currentTool is LassoSelectTool ||
                currentTool is EllipseSelectTool) &&
                document.SelectedLayer is TextLayer;
        }

        public void ResizeCanvas(int width, int height, string alignString)
        {
            // A positive excess grows the canvas and a negative one shrinks it. The first letter
            // of the alignment code (L, C, R) and the second (T, C, B) choose which sides take the
            // change. Centered splits put the extra pixel on the right or bottom: an excessW of
            // 101 gives left 50 and right 51. With C# truncation, -5 gives left -2 and right -3.
            // An unknown code changes nothing.
            int excessW = width - document.Width;
            int excessH = height - document.Height;
            switch (alignString)
            {
                case "LT":
                    ResizeCanvas(0, 0, excessW, excessH);
                    break;
                case "CT":
                    ResizeCanvas(excessW / 2, 0, excessW - excessW / 2, excessH);
                    break;
                case "RT":
                    ResizeCanvas(excessW, 0, 0, excessH);
                    break;
                case "LC":
                    ResizeCanvas(0, excessH / 2, excessW, excessH - excessH / 2);
                    break;
                case "CC":
                    ResizeCanvas((excessW) / 2, (excessH) / 2, excessW - excessW / 2, excessH - excessH / 2);
                    break;
                case "RC":
                    ResizeCanvas(excessW, excessH / 2, 0, excessH - excessH / 2);
                    break;
                case "LB":
                    ResizeCanvas(0, excessH, excessW, 0);
                    break;
                case "CB":
                    ResizeCanvas(excessW / 2, excessH, excessW - excessW / 2, 0);
                    break;
                case "RB":
                    ResizeCanvas(excessW, excessH, 0, 0);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 重绘文档大小，可以在任意方向上调整文件的大小
        /// </summary>
        public void ResizeCanvas(int addLeft, int addTop, int addRight, int addBottom)
        {
            // No change on any side returns before any tool deactivation, commit or undo record.
            if (addLeft == 0 && addTop == 0 && addRight == 0 && addBottom == 0) return;
            // These three tools are deactivated before the size changes and activated again after
            // it, using the same type check on both sides.
            if (currentTool is CurveTool || currentTool is TransformTool || currentTool is MoveToolV2)
            {
                currentTool.OnDeactivate();
            }

            //提交当前绘画或选择等操作，保存绘画信息
            CommitToolChanges();
            // The undo record is taken after committing but before resizing, so undoing brings
            // back the document as it was before the resize.
            undoManager.AddRecord(new ModifyDocumentUndoRecord(document));


            // The same argument object goes to the document and, after the workspace reset, to
            // CanvasResized subscribers, so listeners see the finished resize.
            CanvasResizedEventArgs e = new CanvasResizedEventArgs(addLeft, addTop, addRight, addBottom);
            document.ResizeCanvas(e);
            workspace.Reset();
            OnCanvasResized(e);

            if (currentTool is CurveTool || currentTool is TransformTool || currentTool is MoveToolV2)
            {
                currentTool.OnActivate();
            }

            // Layer panel bitmaps are refreshed last, once the document holds its new size.
            layerPanel.FlushAllLayerBitmap();
        }

        public void ResizeImage(int width, int height)
        {
            // If the size is the same as before, the method returns before deactivating the tool,
            // committing work or adding an undo step.
            if (width == document.Width && height == document.Height) return;
            // Follows the same steps as ResizeCanvas but calls Document.ResizeImage and raises no
            // CanvasResized event.
            if (currentTool is CurveTool || currentTool is TransformTool || currentTool is MoveToolV2)
            {
                currentTool.OnDeactivate();
            }

            CommitToolChanges();
            undoManager.AddRecord(new ModifyDocumentUndoRecord(document));
            document.ResizeImage(width, height);
            workspace.Reset();

            if (currentTool is CurveTool || currentTool is TransformTool || currentTool is MoveToolV2)
            {
                currentTool.OnActivate();
            }

            layerPanel.FlushAllLayerBitmap();
        }

        public void CropToSelection()
        {

            Rectangle oldBounds = workspace.Selection.Bounds;
            // The bounds are read again after SyncSelection, and those new bounds decide both the
            // size check and the crop.
            workspace.Selection.SyncSelection();
            Rectangle newBounds = workspace.Selection.Bounds;

            // The crop needs the selection to be at least 50 pixels wide and 50 high; otherwise an
            // error is shown and the document is not changed.
            if (newBounds.Width < 50 || workspace.Selection.Bounds.Height < 50)
            {
                MessageWindow.Show(Resources.SelectionTooSmall, Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Negative amounts cut away the margins around the bounds taken after SyncSelection.
            // On a 100-wide document with bounds X=10 and width 60, left is -10 and right is 70 -
            // 100 = -30, which leaves 60 pixels.
            ResizeCanvas(-newBounds.X, -newBounds.Y, newBounds.Right - document.Width, newBounds.Bottom - document.Height);
            // The window is repainted at once and the whole workspace invalidated, because the
            // document has just changed size.
            RedrawPaintControl();
            workspace.InvalidateAll();
        }

        /// <summary>
        /// 复制操作，复制的时候进行一次保存
        /// </summary>
        public bool CopyToClipboard()
        {
            // Returns false without touching the clipboard when the selection is hidden,
            // temporary, empty or being moved.
            if (!workspace.Selection.Visible || this.Workspace.Selection.SelectionType == ESelectionType.TempSelection || workspace.Selection.IsEmpty || workspace.Selection.IsMoving)
                return false;

            // While the move tool holds floating content, that bitmap is copied as it is.
            // Otherwise a surface is built from the synced selection, and both it and its wrapper
            // bitmap are disposed after the copy.
            if (workspace.Canvas.currentTool == tools.MoveTool && tools.MoveTool.ContentBmp != null)
            {
                ClipboardUtil.SetBitmap(tools.MoveTool.ContentBmp);
            }
            else
            {
                workspace.Selection.SyncSelection();
                using (MemorySurface surface = workspace.Selection.CreateSelectedSurface())
                using (Bitmap bitmap = surface.CreateWrapperBitmap())
                {
                    ClipboardUtil.SetBitmap(bitmap);
                }
            }
            return true;
        }
        /// <summary>
        /// 剪切操作
        /// </summary>
        public bool CutToClipboard()
        {
            // Cutting needs an editable workspace and a selection that is not moving. If the copy
            // fails, nothing is cleared.
            if (!this.Workspace.CheckEditable()|| this.Workspace.Selection.IsMoving) return false;

            if (!CopyToClipboard())
                return false;

            // With the move tool, only its floating content is cleared. Otherwise pending work is
            // committed and the selected pixels are cleared inside a BeginEdit/EndEdit pair.
            if (currentTool == tools.MoveTool)
            {
                tools.MoveTool.ClearContent();
                workspace.Update();
            }
            else
            {
                CommitToolChanges();
                workspace.BeginEdit();
                workspace.Selection.Clear();
                workspace.EndEdit();
            }
            layerPanel.FlushCurrentLayerBitmap();
            return true;
        }

        /// <summary>
        /// 粘贴操作
        /// </summary>
        public void PasteFromClipboard()
        {            
            // Pasting is refused when editing is not allowed, the selection is moving, or the
            // selection is temporary.
            if (!this.Workspace.CheckEditable() || this.Workspace.Selection.IsMoving 
                || this.Workspace.Selection.SelectionType == ESelectionType.TempSelection)
                return;
            Bitmap bitmap = ClipboardUtil.GetBitmap();
            // When GetBitmap returns null, nothing is changed.
            if (bitmap != null)
            {
                // A pending move operation is committed and any selection dropped before the new
                // image is placed.
                if (currentTool is MoveToolV2)
                {
                    (currentTool as MoveToolV2).CommitOperation();
                    layerPanel.FlushCurrentLayerBitmap();
                }
                if (!this.Workspace.Selection.IsEmpty)
                {
                    this.Workspace.Selection.SelectNone();
                }
                // The bitmap stays locked read-only while PasteImage copies from it, and is
                // disposed only after the lock is released.
                using (BitmapSurface surface = BitmapSurface.LockBits(bitmap, ImageLockMode.ReadOnly))
                {
                    PasteImage(surface);
                }
                bitmap.Dispose();
            }
        }

        /// <summary>
        /// 粘贴图片
        /// </summary>
        public void PasteImages(ImageFile[] surfaces)
        {
            // A null array returns at once. An empty one shows no dialog and pastes no layers, but
            // still commits, switches to the move tool and clears the selection.
            if (!this.Workspace.CheckEditable()||surfaces==null)
                return;
            // The largest width and largest height over all images decide the resize prompt.
            // Images of 800x300 and 400x900 on a 640x480 document give 800x900, which Yes applies
            // anchored top-left.
            int maxWidth = 0, maxHeight = 0;
            foreach (var image in surfaces)
            {
                if (image.Width > maxWidth) maxWidth = image.Width;
                if (image.Height >maxHeight) maxHeight = image.Height;
            }
            if (CurrentTool is TransformTool)
            {
                (CurrentTool as TransformTool).ToolboxPanel.CurrentTool.IsChecked = true;   
            }
            CommitToolChanges();
            if (maxWidth > this.Document.Width || maxHeight > this.Document.Height)
            {
                // Yes grows the canvas, No pastes at the current size, and Cancel returns before
                // any undo record is added.
                DialogResult dr = MessageWindow.Show(Resources.AskResizeToFitClipboard, Resources.MessageBoxTitle, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                {
                    int width = Math.Max(maxWidth, document.Width);
                    int height = Math.Max(maxHeight, document.Height);
                    ResizeCanvas(width, height, "LT");
                }
                else if (dr == DialogResult.Cancel)
                {
                    return;
                }
            }
            if (currentTool is MoveToolV2)
            {
                (currentTool as MoveToolV2).CommitOperation();
            }

            // One undo record covers every image pasted in this call; each image becomes its own
            // layer.
            ModifyDocumentUndoRecord undoRecord = new ModifyDocumentUndoRecord(this.Document);
            this.UndoManager.AddRecord(undoRecord);
            MoveToolV2 moveTool = this.Tools.MoveTool;
           
            foreach (var image in surfaces)
            {
                PasteSurface(image.Surface);
                layerPanel.FlushCurrentLayerBitmap();
            }

            // The move button is checked before moveTool.PasteImage runs; the result is then
            // committed and the selection removed.
            ToolBox.MoveButton.IsChecked = true;

            moveTool.PasteImage();

            CommitToolChanges();

            workspace.Selection.SelectNone();
            workspace.Update();
        }
        public void PasteImage(Surface surface)
        {
            if (!this.Workspace.CheckEditable() || surface == null)
                return;
            // Pending tool work is committed before the size check, so the resize prompt sees the
            // committed document.
            CommitToolChanges();
            if (surface.Width > this.Document.Width || surface.Height > this.Document.Height)
            {
                DialogResult dr = MessageWindow.Show(Resources.AskResizeToFitClipboard, Resources.MessageBoxTitle, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                {
                    int width = Math.Max(surface.Width, document.Width);
                    int height = Math.Max(surface.Height, document.Height);
                    ResizeCanvas(width, height, "LT");
                }
                else if (dr == DialogResult.Cancel)
                {
                    return;
                }
            }
            // The record is added after any resize, and ResizeCanvas adds its own record, so a
            // resize followed by a paste leaves two undo steps.
            ModifyDocumentUndoRecord undoRecord = new ModifyDocumentUndoRecord(this.Document);
            this.UndoManager.AddRecord(undoRecord);
            PasteSurface(surface);
            MoveToolV2 moveTool = this.Tools.MoveTool;
            ToolBox.MoveButton.IsChecked = true;

            moveTool.PasteImage();
            // The pasted image is committed at once and the selection dropped, so the image is not
            // left floating.
            CommitToolChanges();
            workspace.Selection.SelectNone();
            workspace.Update();
            layerPanel.FlushCurrentLayerBitmap();
        }
        private void PasteSurface(Surface surface)
        {
            // A new layer is added first, so the image is blended into a fresh layer and not the
            // one that was selected.
            layerPanel.AddLayerOperation();
            // The image is centered on the window center and clamped to non-negative coordinates.
            // A center of (400,300) with a 1000x200 image gives a location of (0,200).
            var location = this.Workspace.GetWindowCenter();
            location.X = Math.Max(location.X - surface.Width / 2, 0);
            location.Y = Math.Max(location.Y - surface.Height / 2, 0);

            Rectangle bounds = new Rectangle(location, surface.Size);
            // The selected layer grows to cover both the image and the document when the image is
            // larger than the work surface.
            if (surface.Size.Width > this.Workspace.WorkSurface.Size.Width || surface.Size.Height > this.Workspace.WorkSurface.Size.Height)
            {
                this.Workspace.Canvas.Document.SelectedLayer.ResizeImage(Math.Max(surface.Size.Width, document.Width), Math.Max(surface.Size.Height, document.Height));
                if (this.Workspace.WorkSurface != null)
                    this.Workspace.Restore();
            }

            // The image is blended onto the workspace's original surface, and Restore then reloads
            // the workspace from it.
            blendFilter.Apply(surface, location, this.Workspace.OriginalSurface, bounds);
            this.Workspace.Restore();
        }

        /// <summary>
        /// 清除操作
        /// </summary>
        public void ClearOperation()
        {
            // Returns without effect when the workspace is not editable.
            if (!this.Workspace.CheckEditable()) return;

            Workspace dc = this.Workspace;
            // A visible, non-empty selection clears only the selected area; otherwise the whole
            // current layer is cleared.
            if (dc.Selection.Visible && !dc.Selection.IsEmpty)
            {
                if (CurrentTool == tools.MoveTool)
                {
                    workspace.Selection.SyncSelection();
                    tools.MoveTool.ClearContent();
                    dc.Update();
                }
                else
                {
                    workspace.Selection.SyncSelection();
                    dc.BeginEdit();

                    dc.Selection.Clear();

                    dc.EndEdit();
                }
            }
            else
            {
                // Outside a selection, the move tool is deactivated and its content cleared before
                // the layer is cleared, then activated again afterward.
                if (CurrentTool == tools.MoveTool)
                {
                    tools.MoveTool.OnDeactivate();
                    tools.MoveTool.ClearContent();
                }

                dc.BeginEdit();

                dc.Clear();

                dc.EndEdit();

                if (CurrentTool == tools.MoveTool)
                {
                    tools.MoveTool.OnActivate();
                }
            }
        }
        /// <summary>
        /// 封装保存图片功能
        /// </summary>
        public void Export2File()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Image Files(*.png;*.bmp;*.jpg;*.jpeg;*.gif)|*.png;*.bmp;*.jpg;*.jpeg;*.gif";
            // Nothing happens when the dialog is cancelled.
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    FileInfo info = new FileInfo(saveFileDialog.FileName);
                    // Any other extension gets ".png" appended, so "pic.tif" becomes
                    // "pic.tif.png".
                    if (info.Extension.ToLower() != ".png" && info.Extension.ToLower() != ".bmp" && info.Extension.ToLower() != ".jpg" && info.Extension.ToLower() != ".jpeg" && info.Extension.ToLower() != ".gif")
                    {
                        saveFileDialog.FileName += ".png";
                    }
                    GetExportImage().Save(saveFileDialog.FileName);
                    MessageWindow.Show(Resources.ExportSuccess,Resources.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    // The full exception text is shown to the user; nothing is thrown further.
                    MessageWindow.Show(ex.ToString());
                }
            }
        }

        public void Export2ImageBrush()
        {
            try
            {
                // The file name is a timestamp placed in a BrushImages folder under the user's
                // Personal folder.
                string fileName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Brilator\\CoolPaint\\BrushImages\\") + DateTime.Now.ToString("yyMMddhhmmss") + ".png";
                Bitmap bitmap = GetExportImage();
                // Images wider or taller than SIZE_THRESHOLD are rejected. Sides in a ratio above
                // 1.8 are also rejected: 400x200 (2.0) is refused, while 360x200 (exactly 1.8) is
                // saved.
                if (bitmap.Width > SIZE_THRESHOLD || bitmap.Height > SIZE_THRESHOLD)
                {
                    MessageWindow.Show(Resources.ImageTooLarge, Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if ((bitmap.Width > bitmap.Height && (float)bitmap.Width / (float)bitmap.Height > 1.8) ||
                    (bitmap.Height > bitmap.Width && (float)bitmap.Height / (float)bitmap.Width > 1.8))
                {
                    MessageWindow.Show(Resources.WidthHeightScaleError, Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    bitmap.Save(fileName);
                    MessageWindow.Show(Resources.ExportSuccess, Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageWindow.Show(ex.ToString());
            }
        }

        public Bitmap GetExportImage()
        {
            // Returns null when there is no visible, non-empty selection. With move tool content
            // it returns that same bitmap; otherwise it returns a new bitmap wrapping a surface
            // made from the synced selection.
            if (!workspace.Selection.Visible || workspace.Selection.IsEmpty)
            {
                return null;
            }
            else if (workspace.Canvas.currentTool == tools.MoveTool && tools.MoveTool.ContentBmp != null)
            {
                return tools.MoveTool.ContentBmp;
            }
            else
            {
                workspace.Selection.SyncSelection();
                MemorySurface surface = workspace.Selection.CreateSelectedSurface();
                return surface.CreateWrapperBitmap();
            }
        }


        public void NewDocument()
        {
            // Pending work is committed before the reset, and the undo history is cleared, because
            // old records refer to the previous document.
            CommitToolChanges();

            document.Reset();
            undoManager.Clear();
            layerPanel.AddLayerOperation();
            if (currentTool is MoveToolV2 || currentTool is CurveTool || currentTool is TransformTool)
            {
                // After the reset these three tools are activated again against the new document.
                currentTool.OnActivate();
            }
            
        }
        public void LoadDocument(string fileName)
        {
            CommitToolChanges();
            // The layer list is emptied before loading so it does not keep entries from the
            // previous document.
            layerPanel.ClearAllListboxItem();
            document.Load(fileName);
            undoManager.Clear();

        }

        public void LoadPSDDocument(string fileName)
        {
            // A missing file throws before any canvas state is changed. The PSD is also parsed
            // before the commit and reset, so a parse exception leaves the current document as it
            // was.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(Resources.FileNotFound, fileName);
            }
            PSDDocument doc = new PSDDocument(fileName);
            CommitToolChanges();
            layerPanel.ClearAllListboxItem();
            // The document is reset to the PSD's columns by rows, that is its width and height in
            // pixels.
            document.Reset((int)doc.Columns, (int)doc.Rows);
            List<PSDLayer> layers = new List<PSDLayer>();
            // Layers are handed to the panel in the order the layer dictionary enumerates its
            // values.
            layers.AddRange(doc.Layers.Values);
            layerPanel.AddSurfaceLayers(layers.ToArray());
            layerPanel.FlushCurrentLayerBitmap();
            workspace.Restore();
            undoManager.Clear();
            workspace.Update();
        }
        public void LoadImageFile(ImageFile file)
        {
            CommitToolChanges();
            layerPanel.ClearAllListboxItem();
            // After the reset, a layer is added and then a layer that hides the background. The
            // image is assigned to the layer at index 2, which must be a BitmapLayer.
            document.Reset(file.Width, file.Height);
            layerPanel.AddLayerOperation();
            layerPanel.AddNewLayerHideBackground();
            BitmapLayer layer = document.Layers[2] as BitmapLayer;
            layer.Assign(file.Surface);
            layerPanel.FlushCurrentLayerBitmap();
            workspace.Restore();
            undoManager.Clear();
            // Layer 0 is shown and layer 1 hidden, and each change is passed to the panel so its
            // visibility display matches the document.
            document.Layers[0].Visible = true;
            layerPanel.SynLayerShowState(document.Layers[0].Visible);
            document.Layers[1].Visible = false;
            layerPanel.SynLayerShowState(document.Layers[1].Visible);
            workspace.Update();

        }


        /// <summary>
        /// Pending work is committed first so the flattened image includes it. The document is
        /// drawn at full size into a new ImageFile of the same dimensions.
        /// </summary>
        public ImageFile SaveImageFile()
        {
            CommitToolChanges();
            ImageFile file = new ImageFile(document.Width, document.Height);
            document.Draw(file.Surface, new Rectangle(0, 0, document.Width, document.Height), false);
            return file;
        }

        /// <summary>
        /// Does nothing when there is no current tool. Nearly every document operation here calls
        /// it first, so that unfinished tool work is part of the document before it changes.
        /// </summary>
        public void CommitToolChanges()
        {
            if (currentTool != null)
            {
                currentTool.CommitChanges();
            }
        }
    }
}
