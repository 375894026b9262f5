/*
 * Holds an image as an ordered stack of layers over a fixed pixel size, plus a stencil surface of
 * the same size and a small checker tile used behind transparent areas. Only the selected layer is
 * kept expanded; every other layer is compacted whenever selection moves or the document is
 * resized. Rendering goes bottom to top, with the selected layer handed to the Workspace so
 * in-progress edits show. Load, Reset and the resize methods rebuild layers, size and stencil
 * together, then reset or invalidate the workspace. LayerCollection gives outside code indexed
 * access to the same list, invalidating the workspace on inserts, moves and removals.
 */
namespace Brilator.Painter.Framework
{
    using CommonLib.UI;
    using Brilator.Painter;
    using Brilator.Painter.Properties;
    using Brilator.Painter.Storage;
    using Brilator.Painter.Tools;
    using Brilator.Painter.UI.WPFCtrl;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Windows.Forms;
    using MyLib.Pix32;

    public class Document : IDisposable
    {
        private Canvas canvas;
        /// <summary>
        /// Six custom palette slots, all Transparent until AddColor fills them.
        /// </summary>
        private Color[] cusColor = new Color[] { Color.Transparent, Color.Transparent, Color.Transparent, Color.Transparent, Color.Transparent, Color.Transparent };
        private int dpiX;
        private int dpiY;
        private List<Layer> layers = new List<Layer>();
        private LayerCollection layerCollection;
        private LayerPanelCtrl layerPanel;
        private MemorySurface checkerPattern;
        private Size size;
        private MemorySurface stencilSurface;
        private Workspace workspace;

        public event EventHandler RestorColor;

        public event EventHandler Changed;
        private Layer selectedLayer;

        public Document(Canvas canvas, Size formSize, LayerPanelCtrl layerPanel)
        {
            // Both resolutions start at 96 until changed through DpiX and DpiY.
            this.dpiX = 0x60;
            this.dpiY = 0x60;
            this.canvas = canvas;
            this.workspace = canvas.Workspace;
            this.size = formSize;
            this.layerPanel = layerPanel;
            this.layerCollection = new LayerCollection(this);
            this.InitCheckerPattern();
        }

        /// <summary>
        /// Writes straight into the six-slot array, so an index outside 0..5 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void AddColor(int index, Color color)
        {
            this.cusColor[index] = color;
        }

        /// <summary>
        /// Builds a plain bitmap layer from the text layer's rendered Surface, placed at the
        /// origin; name and id are not carried over here, which is why SetCurrentLayerToBitmapLayer
        /// copies them afterwards.
        /// </summary>
        private BitmapLayer TransformToBitmapLayer(TextLayer tLayer)
        {
            BitmapLayer layer = new BitmapLayer(this.canvas.Document, false);
            layer.Assign(tLayer.Surface, new Point(0, 0));
            return layer;
        }

        /// <summary>
        /// Disposes and drops every layer and clears the selection, so a later SetSelectedLayer
        /// will not try to Compact a layer that has already been disposed.
        /// </summary>
        private void Clear()
        {
            foreach (Layer layer in this.layers)
            {
                layer.Dispose();
            }
            this.layers.Clear();
            this.selectedLayer = null;
        }

        /// <summary>
        /// Leaves exactly one layer, the background bitmap, and selects it without restoring the
        /// workspace.
        /// </summary>
        private void CreateDefaultLayers()
        {
            BitmapLayer item = new BitmapLayer(this, true);
            item.LayerId = Resources.BackgroundLayer;
            this.layers.Add(item);
            this.SetSelectedLayer(this.layers[0], false);
        }

        /// <summary>
        /// Composites the layers into dstSurface inside dirtyRect, with forEditing choosing between
        /// the checker backdrop and an empty fill.
        /// </summary>
        public void Draw(Surface dstSurface, Rectangle dirtyRect, bool forEditing)
        {
            // Clipping to the document bounds keeps background fills and layer draws from reaching
            // outside the image.
            dirtyRect.Intersect(new Rectangle(0, 0, this.size.Width, this.size.Height));
            // A backdrop is only needed when the bottom layer would let something show through,
            // that is when it is hidden or not opaque.
            if (!this.layers[0].Visible || !this.layers[0].IsOpaqueLayer)
            {
                if (forEditing)
                {
                    this.DrawBackground(dstSurface, dirtyRect);
                }
                else
                {
                    dstSurface.Fill(Pixel.Empty, dirtyRect);
                }
            }
            // Index 0 is the bottom, so later layers are painted over earlier ones.
            for (int i = 0; i < this.layers.Count; i++)
            {
                if (this.layers[i].Visible)
                {
                    // The selected layer is drawn by the workspace instead of by itself, so
                    // unfinished edits appear in place.
                    if (this.layers[i] == this.SelectedLayer)
                    {
                        this.workspace.OnDrawLayer(dstSurface, dirtyRect);
                    }
                    else
                    {
                        this.layers[i].Draw(dstSurface, dirtyRect);
                    }
                }
            }
        }

        private void DrawBackground(Surface dstSurface, Rectangle dirtyRect)
        {
            dstSurface.PatternFill(this.checkerPattern, dirtyRect);
        }

        public void Dispose()
        {
            foreach (Layer layer in this.layers)
            {
                layer.Dispose();
            }
            this.layers.Clear();
            this.checkerPattern.Dispose();
            this.checkerPattern = null;
            this.stencilSurface.Dispose();
            this.stencilSurface = null;
        }

        /// <summary>
        /// Builds a 16x16 tile of four 8x8 squares: white at top-left and bottom-right, grey
        /// (200,200,200) at the other two.
        /// </summary>
        private void InitCheckerPattern()
        {
            this.checkerPattern = new MemorySurface(0x10, 0x10);
            Pixel pixel = new Pixel(200, 200, 200);
            this.checkerPattern.Fill(Pixel.White, new Rectangle(0, 0, 8, 8));
            this.checkerPattern.Fill(Pixel.White, new Rectangle(8, 8, 8, 8));
            this.checkerPattern.Fill(pixel, new Rectangle(0, 8, 8, 8));
            this.checkerPattern.Fill(pixel, new Rectangle(8, 0, 8, 8));
        }

        /// <summary>
        /// Reads a serialized SdDocument from the start of the stream and replaces this document's
        /// content with it.
        /// </summary>
        public void Load(Stream stream)
        {
            stream.Position = 0L;
            IFormatter formatter = new BinaryFormatter();
            // Type resolution during deserialization goes through UBinder.
            formatter.Binder = new UBinder();
            SdDocument document = null;
            try
            {
                document = (SdDocument)formatter.Deserialize(stream);
            }
            catch (Exception exception)
            {
                // Any deserialization failure surfaces as InvalidDataException; because Clear runs
                // afterwards, a failed read leaves the current layers untouched.
                throw new InvalidDataException("Not supported file format.", exception);
            }
            this.Clear();
            // Size must be set before the stencil is resized and before RestoreTo fills the
            // layers.
            this.size = new Size(document.Width, document.Height);
            this.stencilSurface = MemorySurface.Resize(this.stencilSurface, this.size);
            document.RestoreTo(this);
            // Selects the saved layer by index without restoring the workspace, since the
            // workspace is reset below.
            this.SetSelectedLayer(this.Layers[document.SelectedLayerIndex], false);
            // Listeners of RestorColor are notified only after the layers and selection are back
            // in place.
            if (this.RestorColor != null)
            {
                this.RestorColor(this, EventArgs.Empty);
            }
            this.workspace.Reset();
            this.OnDocumentChanged();
        }

        public void Load(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                this.Load(stream);
            }
        }

        /// <summary>
        /// Merges the selected layer into the one directly below it and removes the selected layer;
        /// does nothing on a single layer or when the bottom layer is selected.
        /// </summary>
        public void MergeDown()
        {
            if (this.Layers.Count >= 2 && this.SelectedIndex >= 1)
            {
                int x;
                int y;
                // The layer below is cast to BitmapLayer, so it must be one.
                BitmapLayer layer = (BitmapLayer) this.Layers[this.SelectedIndex - 1];
                Rectangle bounds = layer.Bounds;
                // The lower layer is expanded when it does not already cover the upper layer's
                // bounds.
                if (!bounds.Contains(this.SelectedLayer.Bounds))
                {
                    layer.Expand();
                }
                if (layer.IsOpaqueLayer)
                {
                    // For an opaque lower layer, the upper layer is blended straight into it
                    // through its own BlendFilter, reading from the upper surface at the upper
                    // layer's ZeroPoint.
                    this.SelectedLayer.BlendFilter.Apply(this.SelectedBitmapLayer.Surface.SubSurface(new Rectangle(this.selectedLayer.ZeroPoint.X, this.selectedLayer.ZeroPoint.Y, layer.Size.Width, layer.Size.Height)), Point.Empty, layer.Surface, layer.Bounds);
                }
                else
                {
                    // For a non-opaque lower layer a new surface is sized to hold both: per axis,
                    // the larger extent past ZeroPoint plus the larger ZeroPoint. Example: lower
                    // width 300 with ZeroPoint.X 50, upper width 200 with ZeroPoint.X 20 gives x =
                    // 250 + 50 = 300, mergedZeroPoint.X = 50, lowerOffset.X = 0, upperOffset.X =
                    // 30.
                    x = 0;
                    y = 0;
                    Point upperOffset = new Point();
                    Point lowerOffset = new Point();
                    Point mergedZeroPoint = new Point();
                    if ((layer.AllSize.Width - layer.ZeroPoint.X) > (this.selectedLayer.AllSize.Width - this.selectedLayer.ZeroPoint.X))
                    {
                        x += layer.AllSize.Width - layer.ZeroPoint.X;
                    }
                    else
                    {
                        x += this.selectedLayer.AllSize.Width - this.selectedLayer.ZeroPoint.X;
                    }
                    if (layer.ZeroPoint.X > this.selectedLayer.ZeroPoint.X)
                    {
                        x += layer.ZeroPoint.X;
                        mergedZeroPoint.X = layer.ZeroPoint.X;
                        lowerOffset.X = 0;
                        upperOffset.X = layer.ZeroPoint.X - this.selectedLayer.ZeroPoint.X;
                    }
                    else
                    {
                        x += this.selectedLayer.ZeroPoint.X;
                        mergedZeroPoint.X = this.selectedLayer.ZeroPoint.X;
                        lowerOffset.X = this.selectedLayer.ZeroPoint.X - layer.ZeroPoint.X;
                        upperOffset.X = 0;
                    }
                    // Same computation as for x, applied to heights and ZeroPoint.Y.
                    if ((layer.AllSize.Height - layer.ZeroPoint.Y) > (this.selectedLayer.AllSize.Height - this.selectedLayer.ZeroPoint.Y))
                    {
                        y += layer.AllSize.Height - layer.ZeroPoint.Y;
                    }
                    else
                    {
                        y += this.selectedLayer.AllSize.Height - this.selectedLayer.ZeroPoint.Y;
                    }
                    if (layer.ZeroPoint.Y > this.selectedLayer.ZeroPoint.Y)
                    {
                        y += layer.ZeroPoint.Y;
                        mergedZeroPoint.Y = layer.ZeroPoint.Y;
                        lowerOffset.Y = 0;
                        upperOffset.Y = layer.ZeroPoint.Y - this.selectedLayer.ZeroPoint.Y;
                    }
                    else
                    {
                        y += this.selectedLayer.ZeroPoint.Y;
                        mergedZeroPoint.Y = this.selectedLayer.ZeroPoint.Y;
                        lowerOffset.Y = this.selectedLayer.ZeroPoint.Y - layer.ZeroPoint.Y;
                        upperOffset.Y = 0;
                    }
                    MemorySurface source = new MemorySurface(x, y);
                    // The lower layer is blended in first and the upper one on top, keeping the
                    // original stacking order.
                    layer.BlendFilter.Apply(layer.Surface, lowerOffset, source, new Rectangle(lowerOffset, layer.Bounds.Size));
                    this.SelectedLayer.BlendFilter.Apply(((BitmapLayer) this.selectedLayer).Surface, upperOffset, source, new Rectangle(upperOffset, this.selectedLayer.Bounds.Size));
                    // The combined surface becomes the lower layer's content with the shared zero
                    // point; the temporary surface is disposed right after.
                    layer.Assign(source, mergedZeroPoint);
                    source.Dispose();
                }
                // The merged result is made visible whatever the lower layer's previous visibility
                // was.
                layer.Visible = true;
                // Moving selection down compacts the upper layer, expands the merged one and
                // restores the workspace before the upper layer is removed.
                this.SelectedIndex--;
                if (this.selectedLayer is TextLayer)
                {
                    this.SetCurrentLayerToBitmapLayer();
                }
                // After the decrement the old upper layer sits at SelectedIndex + 1; RemoveAt also
                // invalidates its area.
                this.Layers.RemoveAt(this.SelectedIndex + 1);
                this.workspace.Invalidate(layer.Bounds);
                this.workspace.Update();
            }
        }

        /// <summary>
        /// Merges the layer at MergeLayerIndex into the one below it while keeping the user's
        /// selection. Example: with layer 3 selected, merging index 1 removes layer 1, so the old
        /// selection is restored at index 2.
        /// </summary>
        public void MergeDown(int MergeLayerIndex)
        {
            if (MergeLayerIndex == this.SelectedIndex)
            {
                this.MergeDown();
            }
            else
            {
                int selectedIndex = this.SelectedIndex;
                this.SelectedIndex = MergeLayerIndex;
                this.MergeDown();
                if (MergeLayerIndex < selectedIndex)
                {
                    selectedIndex--;
                }
                this.SelectedIndex = selectedIndex;
                this.workspace.Update();
            }
        }

        protected void OnDocumentChanged()
        {
            if (this.Changed != null)
            {
                this.Changed(this, EventArgs.Empty);
            }
        }

        public void Reset()
        {
            this.Reset(this.Width, this.Height);
        }

        /// <summary>
        /// Starts a blank document of the given size: one background layer, a fully masked stencil,
        /// a reset workspace and a Changed notification.
        /// </summary>
        public void Reset(int width, int height)
        {
            this.size = new Size(width, height);
            this.Clear();
            this.CreateDefaultLayers();
            this.stencilSurface = MemorySurface.Resize(this.stencilSurface, this.size);
            Stencil.MaskAll(this.stencilSurface);
            this.workspace.Reset();
            this.OnDocumentChanged();
        }

        /// <summary>
        /// Grows or shrinks the canvas by the four edge amounts without scaling pixels, then
        /// rebuilds the stencil to match.
        /// </summary>
        internal void ResizeCanvas(CanvasResizedEventArgs e)
        {
            // A result that is zero or negative in either direction is refused with a message and
            // nothing changes.
            if (((this.size.Width + e.AddLeft) + e.AddRight) <= 0 || ((this.size.Height + e.AddTop) + e.AddBottom) <= 0)
            {
                MessageWindow.Show(Resources.SelectionTooSmall, Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            int oldWidth = this.size.Width;
            int oldHeight = this.size.Height;
            this.size.Width += (e.AddLeft + e.AddRight);
            this.size.Height += (e.AddTop + e.AddBottom);
            int allWidth = 0;
            int allHeight = 0;
            foreach (Layer layer in this.layers)
            {
                // Opaque layers are shifted by the left/top amounts, resized to the new document
                // size, and then pinned back to the origin.
                if (layer.IsOpaqueLayer)
                {
                    layer.Location += new Size(e.AddLeft, e.AddTop);
                    layer.StartPoint += new Size(e.AddLeft, e.AddTop);
                    layer.Expand();
                    layer.ResizeImage(this.size.Width, this.size.Height);
                    layer.OnDocumentResize();
                    if (layer != this.selectedLayer)
                    {
                        layer.Compact();
                    }
                    layer.Location = new Point(0, 0);
                    layer.StartPoint = new Point(0, 0);
                }
                else
                {
                    // Non-opaque layers keep any content beyond the canvas: per axis the new size
                    // is the larger of the existing overhang and the added margin on the far side,
                    // plus the near side. Example: width 120, ZeroPoint.X 10, old width 100,
                    // AddLeft 30, AddRight 5 gives overhang 10, then 10 + 30 + 100 = 140,
                    // StartPoint.X grows by 20 and ZeroPoint.X becomes 0.
                    layer.Expand();
                    allWidth = 0;
                    allHeight = 0;
                    if ((((layer.AllSize.Width - layer.ZeroPoint.X) - oldWidth) > e.AddRight))
                    {
                        allWidth = (layer.AllSize.Width - layer.ZeroPoint.X) - oldWidth;
                    }
                    else
                    {
                        allWidth = e.AddRight;
                    }
                    // When the added left margin exceeds the existing left overhang, the layer
                    // grows leftwards and its old content shifts right through StartPoint.
                    if (layer.ZeroPoint.X < e.AddLeft)
                    {
                        allWidth += e.AddLeft + oldWidth;
                        layer.StartPoint = new Point((e.AddLeft - layer.ZeroPoint.X) + layer.StartPoint.X, layer.StartPoint.Y);
                        layer.ZeroPoint = new Point(0, layer.ZeroPoint.Y);
                    }
                    else
                    {
                        // Otherwise the left overhang absorbs the added margin and only ZeroPoint
                        // moves.
                        allWidth += layer.ZeroPoint.X + oldWidth;
                        layer.ZeroPoint = new Point(layer.ZeroPoint.X - e.AddLeft, layer.ZeroPoint.Y);
                    }
                    if ((((layer.AllSize.Height - layer.ZeroPoint.Y) - oldHeight) > e.AddBottom))
                    {
                        allHeight = (layer.AllSize.Height - layer.ZeroPoint.Y) - oldHeight;
                    }
                    else
                    {
                        allHeight = e.AddBottom;
                    }
                    if (layer.ZeroPoint.Y < e.AddTop)
                    {
                        allHeight += e.AddTop + oldHeight;
                        layer.StartPoint = new Point(layer.StartPoint.X, (e.AddTop - layer.ZeroPoint.Y) + layer.StartPoint.Y);
                        layer.ZeroPoint = new Point(layer.ZeroPoint.X, 0);
                    }
                    else
                    {
                        allHeight += layer.ZeroPoint.Y + oldHeight;
                        layer.ZeroPoint = new Point(layer.ZeroPoint.X, layer.ZeroPoint.Y - e.AddTop);
                    }
                    // The layer is only rebuilt when one dimension must grow; otherwise a plain
                    // shift by the left/top amounts is enough.
                    if (layer.AllSize.Width < allWidth || layer.AllSize.Height < allHeight)
                    {
                        layer.AllSize = new Size(allWidth, allHeight);
                        // Growing the canvas keeps the pixels unscaled: Expand rebuilds the layer at
                        // its new AllSize with the old pixels at StartPoint (ResizeImage resamples).
                        layer.Expand();
                        layer.OnDocumentResize();
                    }
                    else
                    {
                        layer.Location += new Size(e.AddLeft, e.AddTop);
                        layer.StartPoint += new Size(e.AddLeft, e.AddTop);
                    }
                    // Like everywhere else, only the selected layer stays expanded.
                    if (layer != this.selectedLayer)
                    {
                        layer.Compact();
                    }
                }
            }
            // The new stencil starts fully masked and receives the old stencil offset by the
            // left/top amounts, so existing masking stays aligned with the pixels.
            MemorySurface source = new MemorySurface(this.size);
            Stencil.MaskAll(source);
            source.CopyFrom(this.stencilSurface, new Point(e.AddLeft, e.AddTop));
            this.stencilSurface.Dispose();
            this.stencilSurface = source;
            // Layer panel thumbnails are regenerated to reflect the new canvas.
            this.layerPanel.FlushAllLayerBitmap();
        }

        /// <summary>
        /// Scales every layer and the stencil to the new pixel size; non-positive sizes are refused
        /// with a message and an unchanged size does nothing.
        /// </summary>
        internal void ResizeImage(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                MessageWindow.Show(Resources.SelectionTooSmall, Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else if ((this.size.Width != width) || (this.size.Height != height))
            {
                int oldWidth = this.Width;
                int oldHeight = this.Height;
                // Example: going from 400 wide to 200 wide gives scaleX 0.5.
                float scaleX = ((float) width) / ((float) this.size.Width);
                float scaleY = ((float) height) / ((float) this.size.Height);
                foreach (Layer layer in this.layers)
                {
                    if (layer.IsOpaqueLayer)
                    {
                        // Size is put back to the old value before each opaque layer is expanded
                        // and resized, since the previous opaque layer left it at the new value.
                        this.size = new Size(oldWidth, oldHeight);
                        layer.Expand();
                        layer.ResizeImage(width, height);
                        this.size = new Size(width, height);
                        if (layer != this.selectedLayer)
                        {
                            layer.Compact();
                        }
                    }
                    else
                    {
                        layer.Expand();
                        // Size and positions are scaled and truncated toward zero; with scaleX 0.5
                        // a width of 301 becomes 150.
                        layer.AllSize = new Size((int) (layer.AllSize.Width * scaleX), (int) (layer.AllSize.Height * scaleY));
                        layer.ResizeImage(layer.AllSize.Width, layer.AllSize.Height);
                        layer.Location = new Point((int) (layer.Location.X * scaleX), (int) (layer.Location.Y * scaleY));
                        layer.ZeroPoint = new Point((int) (layer.ZeroPoint.X * scaleX), (int) (layer.ZeroPoint.Y * scaleY));
                        layer.StartPoint = new Point((int) (layer.StartPoint.X * scaleX), (int) (layer.StartPoint.Y * scaleY));
                        layer.OnDocumentResize();
                        if (layer != this.selectedLayer)
                        {
                            layer.Compact();
                        }
                    }
                }
                this.size = new Size(width, height);
                MemorySurface destination = new MemorySurface(this.size);
                // The stencil is resampled rather than cropped, matching the scaled layers.
                Surface.Resample(this.stencilSurface, destination);
                this.stencilSurface.Dispose();
                this.stencilSurface = destination;
            }
        }

        /// <summary>
        /// Same as Reset but keeps the current size and stencil and raises no Changed event.
        /// </summary>
        public void ResetLayers()
        {
            foreach (Layer layer in this.layers)
            {
                layer.Dispose();
            }
            this.layers.Clear();
            this.selectedLayer = null;
            this.CreateDefaultLayers();
            this.workspace.Reset();
        }

        /// <summary>
        /// Serializes a snapshot SdDocument stamped with the latest version.
        /// </summary>
        public void Save(Stream stream)
        {
            SdDocument document = new SdDocument(this);
            IFormatter formatter = new BinaryFormatter();
            document.Version = SdDocument.LatestVersion;
            formatter.Serialize(stream, document);
        }

        public void Save(string fileName)
        {
            // FileMode.Create overwrites any existing file.
            using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                this.Save(stream);
            }
        }

        /// <summary>
        /// Selects the layer whose LayerId matches without restoring the workspace; if several
        /// match, the last one ends up selected, and the panel is refreshed even when none matches.
        /// </summary>
        public void SetCurrentLayer(string layerID)
        {
            foreach (Layer layer in this.layers)
            {
                if (layer.LayerId.Equals(layerID))
                {
                    this.SetSelectedLayer(layer, false);
                }
            }
            this.layerPanel.UpdateDisplay();
        }

        /// <summary>
        /// Replaces a selected text layer in place with its bitmap rendering, keeping its position
        /// in the stack, its name and its id.
        /// </summary>
        public void SetCurrentLayerToBitmapLayer()
        {
            if (this.selectedLayer is TextLayer)
            {
                // The index is taken first because SelectedIndex searches by reference and could
                // not find the old layer once it has been replaced.
                int selectedIndex = this.SelectedIndex;
                string layerName = this.selectedLayer.LayerName;
                string layerId = this.selectedLayer.LayerId;
                // The field is assigned directly, so SetSelectedLayer's Compact/Expand and
                // workspace handling are skipped here.
                this.selectedLayer = this.TransformToBitmapLayer(this.SelectedLayer as TextLayer);
                this.layers[selectedIndex] = this.selectedLayer;
                this.layers[selectedIndex].LayerName = layerName;
                this.layers[selectedIndex].LayerId = layerId;
            }
        }

        /// <summary>
        /// Moves the selection; null or the already-selected layer are ignored, so callers can pass
        /// either without effect.
        /// </summary>
        private void SetSelectedLayer(Layer newLayer, bool restoreWorkspace)
        {
            if (newLayer != this.selectedLayer && newLayer != null)
            {
                if (this.selectedLayer != null)
                {
                    // Compacting the old layer and expanding the new one keeps only the selected
                    // layer in expanded form.
                    this.selectedLayer.Compact();
                }
                this.selectedLayer = newLayer;
                this.selectedLayer.Expand();
                // When the text tool is active, its box and text are loaded from the newly
                // selected text layer.
                if ((newLayer is TextLayer) && (this.canvas.CurrentTool is TextTool))
                {
                    ((TextTool) this.canvas.CurrentTool).TextBounds = ((TextLayer) newLayer).TextRect;
                    ((TextTool) this.canvas.CurrentTool).TextWindow.TextContent.Text = ((TextLayer) newLayer).Content;
                }
                // Editing is only allowed while the selected layer is visible.
                this.workspace.Editable = this.selectedLayer.Visible;
                if (restoreWorkspace)
                {
                    this.workspace.Restore();
                }
            }
        }

        public void UpdateCurrentLayerPanel()
        {
            this.layerPanel.FlushCurrentLayerBitmap();
        }

        public void UpdateLayerPanel()
        {
            this.layerPanel.FlushAllLayerBitmap();
            this.layerPanel.CheckLayerNum();
        }

        /// <summary>
        /// Hands out the live list, so changes made through it bypass the workspace invalidation
        /// done by LayerCollection.
        /// </summary>
        public List<Layer> Layer_list
        {
            get
            {
                return this.layers;
            }
        }

        public Layer SelectedLayer
        {
            get
            {
                return this.selectedLayer;
            }
        }

        public int DpiX
        {
            get
            {
                return this.dpiX;
            }
            set
            {
                this.dpiX = value;
            }
        }

        public int DpiY
        {
            get
            {
                return this.dpiY;
            }
            set
            {
                this.dpiY = value;
            }
        }

        public LayerCollection Layers
        {
            get
            {
                return this.layerCollection;
            }
        }

        public Size Size
        {
            get
            {
                return this.size;
            }
        }

        public int Width
        {
            get
            {
                return this.size.Width;
            }
        }

        public int Height
        {
            get
            {
                return this.size.Height;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException instead of returning null when the selection is not a
        /// bitmap layer.
        /// </summary>
        public BitmapLayer SelectedBitmapLayer
        {
            get
            {
                BitmapLayer selectedLayer = this.selectedLayer as BitmapLayer;
                if (selectedLayer == null)
                {
                    throw new InvalidOperationException("Current layer is not a BitmapLayer");
                }
                return selectedLayer;
            }
        }

        /// <summary>
        /// Found by a reference search over the list; -1 when nothing is selected.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                for (int i = 0; i < this.layers.Count; i++)
                {
                    if (this.selectedLayer == this.layers[i])
                    {
                        return i;
                    }
                }
                return -1;
            }
            set
            {
                // Selecting by index also restores the workspace; an out-of-range index throws
                // from the list indexer.
                this.SetSelectedLayer(this.Layers[value], true);
            }
        }

        public Color[] CusColor
        {
            get
            {
                return this.cusColor;
            }
        }

        public MemorySurface StencilSurface
        {
            get
            {
                return this.stencilSurface;
            }
            // Only a non-null surface of exactly the current stencil size is accepted; anything
            // else throws.
            internal set
            {
                if ((value == null) || (value.Size != this.stencilSurface.Size))
                {
                    throw new InvalidOperationException("The surface set to stencil must be of the same size as the old one");
                }
                this.stencilSurface = value;
            }
        }

        internal Workspace Workspace
        {
            get
            {
                return this.workspace;
            }
        }

        /// <summary>
        /// Indexed view over the owner's layer list with index 0 at the bottom.
        /// </summary>
        public class LayerCollection : IEnumerable<Layer>, IEnumerable
        {
            private Document owner;

            internal LayerCollection(Document doc)
            {
                this.owner = doc;
            }

            /// <summary>
            /// Appends on top without invalidating the workspace.
            /// </summary>
            public void Add(Layer item)
            {
                this.owner.layers.Add(item);
            }

            public IEnumerator<Layer> GetEnumerator()
            {
                return this.owner.layers.GetEnumerator();
            }

            public int IndexOf(Layer layer)
            {
                return this.owner.layers.IndexOf(layer);
            }

            /// <summary>
            /// Invalidates the inserted layer's bounds so it gets redrawn.
            /// </summary>
            public void Insert(int index, Layer item)
            {
                this.owner.layers.Insert(index, item);
                this.owner.workspace.Invalidate(item.Bounds);
            }

            /// <summary>
            /// newIndex counts positions after the layer has been taken out, and the layer's bounds
            /// are invalidated afterwards.
            /// </summary>
            public void Move(int oldIndex, int newIndex)
            {
                Layer item = this.owner.layers[oldIndex];
                this.owner.layers.RemoveAt(oldIndex);
                this.owner.layers.Insert(newIndex, item);
                this.owner.workspace.Invalidate(item.Bounds);
            }

            /// <summary>
            /// Swaps in a whole set of layers with no invalidation and no change to the selected
            /// layer.
            /// </summary>
            internal void ReplaceWith(IEnumerable<Layer> backupLayers)
            {
                this.owner.layers.Clear();
                this.owner.layers.AddRange(backupLayers);
            }

            /// <summary>
            /// Bounds are read and invalidated while the layer is still in the list; the removed
            /// layer is neither disposed nor deselected here.
            /// </summary>
            public void RemoveAt(int index)
            {
                Layer layer = this.owner.layers[index];
                this.owner.workspace.Invalidate(layer.Bounds);
                this.owner.layers.RemoveAt(index);
            }

            public Layer[] ToArray()
            {
                return this.owner.layers.ToArray();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.owner.layers.GetEnumerator();
            }

            public Layer this[int index]
            {
                get
                {
                    return this.owner.layers[index];
                }
            }

            public int Count
            {
                get
                {
                    return this.owner.layers.Count;
                }
            }
        }
    }
}
