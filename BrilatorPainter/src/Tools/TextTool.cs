/*
 * Edits text on a TextLayer through a separate WPF TextWindow. Typed text and the property
 * toolbar's font settings are drawn as a preview into the workspace's work surface at bounds,
 * shifted by the layer's ZeroPoint. Each change of text, window size, property or color redraws
 * the preview. Mouse presses select or create text layers and start a drag that moves bounds.
 * CommitChanges redraws the text without the dashed frame, touches every region the text occupied
 * inside a BeginEdit/EndEdit pair, and writes the content and rectangle back to the layer. If the
 * text is empty, it deletes the layer instead.
 */
using System;
using System.Drawing;
using System.Windows;
using Brilator.Painter.Framework;
using Brilator.Painter.Painting;
using Brilator.Painter.UI.WPFCtrl;
using MyLib.Pix32;
using CommonLib;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Brilator.Painter.Tools
{
    public class TextTool:DrawingTool
    {
        /// <summary>
        /// Preview rectangle of the text in layer coordinates; UpdateDisplay adds the layer's
        /// ZeroPoint when drawing.
        /// </summary>
        private Rectangle bounds;
        public Rectangle TextBounds
        {
            get { return bounds; }
            set { bounds = value; }
        }
        /// <summary>
        /// Pointer position from the last press or move; drag deltas are measured from it.
        /// </summary>
        private Point lastMousePoint;
        public TextWindow TextWindow
        {
            get { return textWindow; }
        }
        private LayerPanelCtrl _layerPanel;
        private PropertyCtrl _propertyCtrl;
        private TextWindow textWindow = null;
        /// <summary>
        /// When true, UpdateDisplay omits the dashed frame; CommitChanges sets it and input clears
        /// it.
        /// </summary>
        private bool isOver = false;
        private bool isDragging = false;
        /// <summary>
        /// Stops CommitChanges from touching the workspace and writing the layer twice until the
        /// text is edited or moved again.
        /// </summary>
        private bool isCommited = false;
        /// <summary>
        /// Grows by union with bounds on press and release, so a commit touches every area the text
        /// has covered since activation.
        /// </summary>
        Rectangle refreshTextLayerRect = Rectangle.Empty;
        public TextTool(LayerPanelCtrl layerPanel)
        {
            Cursor = new System.Windows.Forms.Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.Move.cur"));
            _layerPanel = layerPanel;
            textWindow = new TextWindow(this);
            textWindow.TextContent.TextChanged += new System.Windows.Controls.TextChangedEventHandler(TextContent_DataChanged);
            textWindow.SizeChanged += new SizeChangedEventHandler(textWindow_SizeChanged);
        }
        /// <summary>
        /// Must run before any redraw, since UpdateWindow and UpdateDisplay read _propertyCtrl.
        /// </summary>
        public void BindToolStrip(PropertyCtrl propertyCtrl)
        {
            _propertyCtrl = propertyCtrl;
            _propertyCtrl.TextFontFamily = textWindow.TextContent.FontFamily.Source;
            _propertyCtrl.TextSize=(int)textWindow.TextContent.FontSize;
            _propertyCtrl.TextAlign=Brilator.Painter.UI.WPFCtrl.PropertyCtrl.TextAlignment.Left;
            _propertyCtrl.TextPropertyChanged += new EventHandler(PropertyChanged);
            // Owns the text window by the process's main window handle and enables keyboard input
            // for it when hosted next to Windows Forms.
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(textWindow);
            helper.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(textWindow);
        }
        /// <summary>
        /// Copies the toolbar's font, style, underline and alignment into the text window, then
        /// redraws the preview at the current position.
        /// </summary>
        private void UpdateWindow()
        {
            textWindow.TextContent.FontFamily = new System.Windows.Media.FontFamily(_propertyCtrl.TextFont.Name);
            textWindow.TextContent.FontSize = _propertyCtrl.TextSize;
            if (_propertyCtrl.TextBold == true)
                textWindow.TextContent.FontWeight = FontWeights.Bold;
            else
                textWindow.TextContent.FontWeight = FontWeights.Normal;

            if (_propertyCtrl.TextItalic == true)
                textWindow.TextContent.FontStyle = FontStyles.Italic;
            else
                textWindow.TextContent.FontStyle = FontStyles.Normal;

            if (_propertyCtrl.TextUnderLine == true)
                textWindow.TextContent.TextDecorations = TextDecorations.Underline;
            else
                textWindow.TextContent.TextDecorations = null;

            switch (_propertyCtrl.TextAlign)
            {
                case Brilator.Painter.UI.WPFCtrl.PropertyCtrl.TextAlignment.Left:
                    textWindow.TextContent.HorizontalContentAlignment = HorizontalAlignment.Left;
                    break;
                case Brilator.Painter.UI.WPFCtrl.PropertyCtrl.TextAlignment.Center:
                    textWindow.TextContent.HorizontalContentAlignment = HorizontalAlignment.Center;
                    break;
                case Brilator.Painter.UI.WPFCtrl.PropertyCtrl.TextAlignment.Right:
                    textWindow.TextContent.HorizontalContentAlignment = HorizontalAlignment.Right;
                    break;
            }
            UpdateDisplay(bounds.Location);
        }
        /// <summary>
        /// Redraws the preview with its top-left at newPos and updates bounds to the new position
        /// and size; does nothing while the window is not visible.
        /// </summary>
        private void UpdateDisplay(Point newPos)
        {
            if (textWindow.Visibility != Visibility.Visible)
                return;
            // Bounds still holds the previous rectangle here, so that area is restored before
            // bounds is replaced below.
            if(!bounds.IsEmpty)
                Workspace.Restore(bounds);

            using (Bitmap bitmapLayer = Workspace.WorkSurface.CreateWrapperBitmap())
            {
                using (Graphics g = Graphics.FromImage(bitmapLayer))
                {
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                    StringFormat format = new StringFormat();
                    switch (_propertyCtrl.TextAlign)
                    {
                        case Brilator.Painter.UI.WPFCtrl.PropertyCtrl.TextAlignment.Left:
                            format.Alignment = StringAlignment.Near;
                            break;
                        case Brilator.Painter.UI.WPFCtrl.PropertyCtrl.TextAlignment.Center:
                            format.Alignment = StringAlignment.Center;
                            break;
                        case Brilator.Painter.UI.WPFCtrl.PropertyCtrl.TextAlignment.Right:
                            format.Alignment = StringAlignment.Far;
                            break;
                    }
                    // Width follows the text window; height is the text measured with wrapping at
                    // that width.
                    Size size = new Size((int)textWindow.Width, (int)(g.MeasureString(textWindow.TextContent.Text, _propertyCtrl.TextFont, (int)textWindow.Width)).Height);
                    bounds.Size = size;
                    bounds.Location = newPos;
                    // The layer's ZeroPoint offset converts bounds into work-surface coordinates
                    // for drawing.
                    Rectangle layerRect = new Rectangle(bounds.X + Canvas.Document.SelectedLayer.ZeroPoint.X, bounds.Y + Canvas.Document.SelectedLayer.ZeroPoint.Y, bounds.Width, bounds.Height);

                    SolidBrush brush = new SolidBrush(Workspace.Color);
                    // Clears the whole work surface bitmap, not just bounds, before drawing the
                    // text.
                    g.Clear(Color.Transparent);
                    if (((TextLayer)(Canvas.Document.SelectedLayer)).Content != null)
                        g.DrawString(((TextLayer)(Canvas.Document.SelectedLayer)).Content, _propertyCtrl.TextFont, brush, layerRect, format);

                    if (!isOver)
                    {
                        SizeF textSize = g.MeasureString(((TextLayer)(Canvas.Document.SelectedLayer)).Content, _propertyCtrl.TextFont, bounds.Width, format);
                        Pen pen = new Pen(Color.LightBlue);
                        pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                        // Example: a measured text height of 18.4 and a font height of 21 draw a
                        // frame 21 high and set bounds height to 23.
                        g.DrawRectangle(pen, bounds.Location.X + Canvas.Document.SelectedLayer.ZeroPoint.X, bounds.Location.Y + Canvas.Document.SelectedLayer.ZeroPoint.Y, bounds.Width - 1, Math.Max(textSize.Height, _propertyCtrl.TextFont.Height));
                        bounds.Height = (int)Math.Max(textSize.Height, _propertyCtrl.TextFont.Height) + 2;
                        pen.Dispose();
                    }
                    brush.Dispose();
                    format.Dispose();
                    Workspace.Invalidate(bounds);

                }
            }
            Workspace.Update();
            _layerPanel.FlushCurrentLayerBitmap();
        }
        /// <summary>
        /// The casts require the selected layer to be a TextLayer; non-empty text also brings back
        /// the frame.
        /// </summary>
        private void TextContent_DataChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (textWindow.TextContent.Text != "")
            {
                isOver = false;
                ((TextLayer)(Canvas.Document.SelectedLayer)).Content = textWindow.TextContent.Text;
            }
            else
            {
                ((TextLayer)(Canvas.Document.SelectedLayer)).Content = "";
            }
            UpdateDisplay(bounds.Location);
        }
        void textWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
              UpdateDisplay(bounds.Location);
        }
        private void PropertyChanged(object sender, EventArgs e)
        {
            UpdateWindow();
        }
        /// <summary>
        /// Redraws so the preview uses the new workspace color.
        /// </summary>
        public override void OnColorChanged()
        {
            UpdateDisplay(bounds.Location);
        }
        /// <summary>
        /// The selection outline is hidden and its timer stopped while typing; OnDeactivate
        /// restarts both.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            Workspace.Selection.Visible = false;
            Canvas.PaintWindow.SelectionUpdateTimer.Stop();
            if (Canvas.Document.SelectedLayer is TextLayer)
                bounds = ((TextLayer)(Canvas.Document.SelectedLayer)).TextRect;
            else
                bounds = Rectangle.Empty;
            refreshTextLayerRect = bounds;
        }
        public override void OnDeactivate()
        {
            CommitChanges();
            Canvas.PaintWindow.SelectionUpdateTimer.Start();
            Workspace.Selection.Visible = true;
            ShowTextForm(false);
        }
        /// <summary>
        /// Runs only on a TextLayer. The redraw through UpdateWindow happens before the committed
        /// check, so the frame is removed even if nothing new is written.
        /// </summary>
        public override void CommitChanges()
        {
            if (Workspace.Canvas.Document.SelectedLayer is TextLayer)
            {
                isOver = true;
                UpdateWindow();
                if (isCommited == true)
                    return;
                if (textWindow.TextContent.Text != "")
                {
                    Workspace.BeginEdit();

                    // Both the current and earlier text areas are touched so the edit covers the
                    // old position after a move.
                    Workspace.Touch(bounds);
                    Workspace.Touch(refreshTextLayerRect);
                    Workspace.EndEdit();

                    ((TextLayer)(Canvas.Document.SelectedLayer)).Content = textWindow.TextContent.Text;
                    ((TextLayer)(Canvas.Document.SelectedLayer)).TextRect = bounds;

                    isCommited = true;
                }
                else
                {
                    // An empty text leaves no text layer behind.
                    _layerPanel.DelTextLayer();
                    if (textWindow.Visibility == Visibility.Visible)
                        textWindow.Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// A left press outside the current text searches the layers for another text box; then the
        /// window is shown for the selected text layer, or a drag starts.
        /// </summary>
        public override void OnPenDown(System.Windows.Forms.MouseEventArgs e, PenState penState)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (!(Canvas.Document.SelectedLayer is TextLayer))
                {
                    _layerPanel.AddTextLayer();
                }
                else if (!bounds.Contains(penState.LocationPoint))
                {
                    Layer layer;
                    int offsetX, offsetY;
                    Size size;
                    bool isHaved = false;
                    // Searched from the last layer in the list down, so the first match is the
                    // last visible text layer whose box contains the click.
                    for (int i = Workspace.Canvas.Document.Layer_list.Count - 1; i >= 0; i--)
                    {
                        layer = Workspace.Canvas.Document.Layer_list[i];
                        if (layer is TextLayer)
                        {

                            offsetX = penState.LocationPoint.X - layer.Location.X;
                            offsetY = penState.LocationPoint.Y - layer.Location.Y;
                            size = ((TextLayer)layer).TextRect.Size;
                            // Example: a layer at (100,100) with a 50x20 text box and a click at
                            // (120,110) gives offsets (20,10), which match; edge pixels (offset 0)
                            // do not.
                            if (offsetX > 0 && offsetX < size.Width && offsetY > 0 && offsetY < size.Height && layer.Visible)
                            {
                                isHaved = true;
                                CommitChanges();
                                _layerPanel.SetCurrentLayer(i);
                                bounds = ((TextLayer)(Canvas.Document.SelectedLayer)).TextRect;
                                break;
                            }
                        }
                    }
                    // Clicking empty space starts a new text layer only when the current one has
                    // text and the window is closed.
                    if (!isHaved && ((TextLayer)(Canvas.Document.SelectedLayer)).Content != "" && textWindow.Visibility != Visibility.Visible)
                        _layerPanel.AddTextLayer();
                }
                refreshTextLayerRect = Rectangle.Union(refreshTextLayerRect, bounds);
            }
            isOver = false;
            if (textWindow.Visibility != Visibility.Visible && Canvas.Document.SelectedLayer is TextLayer && Workspace.CheckEditable())
            {
                textWindow.TextContent.Text = ((TextLayer)(Canvas.Document.SelectedLayer)).Content;
                ShowTextForm(true);
                isCommited = false;
                // Empty text has no saved rectangle to use, so the preview starts at the click
                // point.
                if (textWindow.TextContent.Text == "")
                {
                    isOver = false;
                    UpdateDisplay(penState.LocationPoint);
                    return;
                }
                bounds = ((TextLayer)(Canvas.Document.SelectedLayer)).TextRect;
                UpdateDisplay(bounds.Location);
            }
            else
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left && Workspace.CheckEditable())
                {
                    isCommited = false;
                    isDragging = true;
                }
                lastMousePoint = penState.LocationPoint;
                if (textWindow.TextContent.Text == "")
                {
                    
                    UpdateDisplay(penState.LocationPoint);
                    return;
                }
                UpdateDisplay(bounds.Location);
            }
        }
        /// <summary>
        /// The window is only shown while the workspace is editable; hiding uses Collapsed, which
        /// UpdateDisplay also treats as hidden.
        /// </summary>
        public void ShowTextForm(bool show)
        {
            if (show && Workspace.Editable)
                textWindow.Visibility = Visibility.Visible;
            else
                textWindow.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// OnPenMove already moved bounds by each move's delta through UpdateDisplay; this adds the
        /// step between the last move and the release. Example: bounds at (15,12), last move at
        /// (55,52) and release at (56,52) give (16,12).
        /// </summary>
        public override void OnPenUp(System.Windows.Forms.MouseEventArgs e, PenState penState)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                isCommited = false;
                isDragging = false;
                bounds.X += (int)penState.X - lastMousePoint.X;
                bounds.Y += (int)penState.Y - lastMousePoint.Y;
                refreshTextLayerRect = Rectangle.Union(refreshTextLayerRect, bounds);
            }
        }
        public override void OnPenMove(System.Windows.Forms.MouseEventArgs e, PenState penState)
        {
            // Moves the preview by the delta from the previous pointer position; UpdateDisplay
            // stores the new location in bounds.
            if (isDragging)
            {
                Point location = bounds.Location;
                location.X += (int)penState.X - lastMousePoint.X;
                location.Y += (int)penState.Y - lastMousePoint.Y;
                UpdateDisplay(location);
            }
            lastMousePoint = penState.LocationPoint;
        }
    }
}
