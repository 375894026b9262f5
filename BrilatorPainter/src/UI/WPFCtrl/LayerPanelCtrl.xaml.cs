/*
 * Runs a floating WPF window that lists a painting document's layers as LayerPanelItemCtrl
 * entries, top layer first, and lets the user add, delete, merge, reorder, hide, rename and
 * restyle them. List position and document index are mirror images: entry i stands for layer
 * Layers.Count - 1 - i, and the list normally holds one entry fewer than the document, leaving out
 * layer 0. The showMenu and showLayer buttons are one shared pair that moves into whichever entry
 * the mouse enters, so every action that looks them up works on the last hovered entry. Most edits
 * commit the current tool, add an undo record, change the document, call SetCurrentLayer to resync
 * the list through UpdateDisplay, and post a workspace redraw to the parent WinForms form.
 * Initialize must run before any of this, because it supplies the canvas that nearly every member
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;

using MyLib;
using MyLib.Pix32.UI;

using DPoint = System.Drawing.Point;
using DRect = System.Drawing.Rectangle;
using DRectangle = System.Drawing.RectangleF;
using MyLib.Pix32;
using System.Windows.Media.Imaging;


namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// Interaction logic for LayerPanelCtrl.xaml
    /// </summary>
    public partial class LayerPanelCtrl : Window
    {

        /// <summary>
        /// Lets a parameterless method such as canvas.Workspace.Update be passed to the parent
        /// form's BeginInvoke. That call posts it to the form's message loop, so the redraw runs
        /// after the current handler returns.
        /// </summary>
        private delegate void UpdateHandler();

        /// <summary>
        /// Gives the window's layer area in device pixels as a GDI region, scaling WPF units by
        /// MainForm.DPI / 96: at 144 DPI a Left of 100 becomes (100 + 15) * 144 / 96 = 172.5. When
        /// NormalLayer's render transform has a horizontal scale other than 1, the region covers
        /// all of AllLayerPanel. Otherwise it covers only NormalLayer, with its left edge moved
        /// right by the difference between the two panels' widths. A new Region is built on every
        /// read.
        /// </summary>
        public System.Drawing.Region LayerRegion
        {
            get
            {
                System.Drawing.Region reg = new System.Drawing.Region();
                // A parameterless Region is infinite, so it is emptied first; otherwise the Union
                // below would leave it covering everything.
                reg.MakeEmpty();
                if (NormalLayer.RenderTransform.Value.M11 != 1)
                {
                    reg.Union(new DRectangle((float)(this.Left + 15) * MainForm.DPI / 96,
                        (float)(this.Top + 15) * MainForm.DPI / 96,
                        (float)(this.AllLayerPanel.ActualWidth) * MainForm.DPI / 96,
                        (float)(this.AllLayerPanel.ActualHeight) * MainForm.DPI / 96));
                }
                else
                {
                    reg.Union(new DRectangle((float)(this.Left + AllLayerPanel.ActualWidth + 12 - NormalLayer.ActualWidth) * MainForm.DPI / 96,
                        (float)(this.Top + 15) * MainForm.DPI / 96, 
                        (float)(this.NormalLayer.ActualWidth) * MainForm.DPI / 96,
                        (float)(this.NormalLayer.ActualHeight) * MainForm.DPI / 96));
                }
                return reg;
            }
        }

        /// <summary>
        /// Thumbnail size in pixels. GenerateAbbreviatoryImage stretches each layer to exactly this
        /// size, so the document's aspect ratio is not kept.
        /// </summary>
        private const int IMAGE_WIDTH = 75;
        private const int IMAGE_HEIGHT = 40;
        /// <summary>
        /// Null until Initialize. The opacity and blend handlers check for that, but most other
        /// members dereference it directly.
        /// </summary>
        private Brilator.Painter.Framework.Canvas canvas;
        /// <summary>
        /// True while UpdateDisplay sets the list's selection itself. This lets
        /// lbLayerItem_SelectionChanged tell that change apart from a user click and skip it. The
        /// finally block resets the flag even if the selection change throws.
        /// </summary>
        internal bool InternalChangeLayer;
        /// <summary>
        /// WinForms owner, used to post workspace updates with BeginInvoke and to own the import
        /// and export dialogs.
        /// </summary>
        private System.Windows.Forms.Form _parentForm;
        /// <summary>
        /// Brush built once in the constructor. It is used as the backdrop behind every thumbnail
        /// except layer 0's.
        /// </summary>
        private System.Drawing.TextureBrush texture;
        private int _preSelection;

        #region Properties

        public Framework.Canvas Canvas
        {
            get { return canvas; }
        }

        /// <summary>
        /// Throws NullReferenceException until Initialize has set the canvas.
        /// </summary>
        public Framework.Document Document
        {
            get { return canvas.Document; }
        }

        #endregion

        #region Constructor

        public LayerPanelCtrl()
        {
            InitializeComponent();
            // Each blend-mode item carries its BlendMode in Tag, which
            // cbBlendMode_SelectionChanged reads back to apply the mode.
            cbItemNormal.Tag = MyLib.Pix32.BlendMode.Normal;
            cbItemMultiply.Tag = MyLib.Pix32.BlendMode.Multiply;
            cbItemScreen.Tag = MyLib.Pix32.BlendMode.Screen;
            cbItemOverlay.Tag = MyLib.Pix32.BlendMode.Overlay;

            // Blend controls show only in the PS version, and opacity controls are hidden in DEMO.
            if (MainForm.sv != SoftwareVersion.PS)
            {
                this.BlendGroup.Visibility = Visibility.Hidden;
            }
            if (MainForm.sv == SoftwareVersion.DEMO)
            {
                this.OpacityGroup.Visibility = Visibility.Hidden;
            }
            // The shared hover buttons are detached here so that retItem_MouseEnter can add them
            // to whichever entry is hovered. Until the first hover they have no parent.
            this.layerPanelGrid.Children.Remove(this.showMenu);
            this.layerPanelGrid.Children.Remove(this.showLayer);
            InitTextureBrush();
        }

        #endregion

        #region Initialize
        /// <summary>
        /// Must be called before the panel is used. It stores the canvas, subscribes to document
        /// changes so selection changes made elsewhere refresh the list, keeps the owner form, and
        /// builds the list. A second call would add a second Document.Changed subscription.
        /// </summary>
        public void Initialize(Framework.Canvas canvas, System.Windows.Forms.Form parentForm)
        {
            this.canvas = canvas;
            canvas.Document.Changed += new EventHandler(canvas_DocumentChanged);

            _parentForm = parentForm;

            UpdateDisplay();
        }
        #endregion

        #region Actions

        /// <summary>
        /// Toggles the selected layer's visibility and redraws the whole workspace. The
        /// ChangeLayerUndoRecord is created before the toggle. It is returned to the caller instead
        /// of being added to the undo manager here.
        /// </summary>
        public MyLib.UI.UndoRecord HideSelectedLayer()
        {
            Brilator.Painter.Framework.Layer currentLayer = this.canvas.Document.SelectedLayer;
            History.ChangeLayerUndoRecord rec = new History.ChangeLayerUndoRecord(this);
            currentLayer.Visible = !currentLayer.Visible;
            canvas.Workspace.InvalidateAll();
            return rec;
        }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Builds an 8 by 8 tile of four 4 by 4 squares: white at top-left and bottom-right, light
        /// grey (240, 240, 240) at the other two. Tiling it lets the brush fill a rectangle of any
        /// size with the alternating pattern.
        /// </summary>
        private void InitTextureBrush()
        {
            // Create a checkerboard pattern
            MyLib.Pix32.MemorySurface texSurface = new MyLib.Pix32.MemorySurface(8, 8);
            MyLib.Pix32.Pixel grey = new MyLib.Pix32.Pixel(240, 240, 240);
            texSurface.Fill(MyLib.Pix32.Pixel.White, new System.Drawing.Rectangle(0, 0, 4, 4));
            texSurface.Fill(MyLib.Pix32.Pixel.White, new System.Drawing.Rectangle(4, 4, 4, 4));
            texSurface.Fill(grey, new System.Drawing.Rectangle(0, 4, 4, 4));
            texSurface.Fill(grey, new System.Drawing.Rectangle(4, 0, 4, 4));

            // Create the brush
            this.texture = new System.Drawing.TextureBrush(texSurface.CreateWrapperBitmap());
            this.texture.WrapMode = System.Drawing.Drawing2D.WrapMode.Tile;
        }

        /// <summary>
        /// Runs on every Document.Changed. It reapplies the document's own selected index through
        /// SetCurrentLayer, which then resyncs the list through UpdateDisplay.
        /// </summary>
        void canvas_DocumentChanged(object sender, EventArgs e)
        {
            SetCurrentLayer(canvas.Document.SelectedIndex);
        }



        private void AddNewLayer_Click(object sender, RoutedEventArgs e)
        {
            AddLayer();

        }
        //add a layer
        public void AddLayer()
        {
            // Stops once the layer limit is reached. Before the undo record is taken, the
            // transform tool is left by checking the toolbox's current tool, the move tool is
            // deactivated, and the active tool commits. This puts pending work into the document
            // before ModifyDocumentUndoRecord is created.
            if (!CheckLayerNum())
                return;
            if (this.canvas.CurrentTool is Brilator.Painter.Tools.TransformTool)
            {
                (this.canvas.CurrentTool as Tools.TransformTool).ToolboxPanel.CurrentTool.IsChecked = true;
            }
            if (this.canvas.CurrentTool is Tools.MoveToolV2)
            {
                (this.canvas.CurrentTool as Tools.MoveToolV2).OnDeactivate();
            }
            canvas.CurrentTool.CommitChanges();
            // The record is created and added before the new layer is inserted.
            History.ModifyDocumentUndoRecord addLayerRecord = new Brilator.Painter.History.ModifyDocumentUndoRecord(canvas.Document);
            canvas.UndoManager.AddRecord(addLayerRecord);
            this.AddLayerOperation();
            // The move tool is reactivated only after the selection has moved to the new layer.
            if (this.canvas.CurrentTool is Tools.MoveToolV2)
            {
                (this.canvas.CurrentTool as Tools.MoveToolV2).OnActivate();
            }
        }

        // insert new bitmaplayer  
        public void AddLayerOperation()
        {
            // Inserts a blank bitmap layer directly above the selected one and selects it. The
            // limit check and undo record come from AddLayer, not from here. With layers 0 to 3
            // and layer 1 selected, the new layer goes to index 2, and the old layers 2 and 3
            // shift to 3 and 4.
            Brilator.Painter.Framework.BitmapLayer newLayer = new Framework.BitmapLayer(canvas.Document, false);
            newLayer.LayerId = GetNextLayerName();
            int insertIndex = canvas.Document.SelectedIndex + 1;
            canvas.Document.Layers.Insert(insertIndex, newLayer);

            // SetCurrentLayer runs UpdateDisplay. That finds the list two entries short of the
            // document, so it rebuilds the list.
            SetCurrentLayer(canvas.Document.SelectedIndex + 1);
            // The redraw is posted to the owner form's message loop rather than run immediately.
            _parentForm.BeginInvoke(new UpdateHandler(canvas.Workspace.Update));
            // Checked again after the insert, so the add button is disabled once the new count
            // passes the limit.
            CheckLayerNum();
        }



        /// <summary>
        /// 添加文件图层
        /// </summary>
        /// <param name="newlayers"></param>
        public void AddSurfaceLayers(MyLib.OpenPSDLib.Photoshop.PSDLayer[] newlayers)
        {
            // Each PSD layer gets its bitmap assigned at its rectangle's top-left corner with the
            // document size, and is inserted one above the previous layer. The array order
            // therefore runs bottom to top: with layer 2 selected and three entries, they land at
            // 3, 4 and 5, and index 5 is selected. An empty array leaves insertIndex - 1 equal to
            // the old selection. No limit check happens before inserting; only the button refresh
            // runs afterwards.
            int insertIndex = canvas.Document.SelectedIndex + 1;

            Brilator.Painter.Framework.BitmapLayer newLayer;

            System.Drawing.Size docSize = new System.Drawing.Size(canvas.Document.Width, canvas.Document.Height);
            foreach (MyLib.OpenPSDLib.Photoshop.PSDLayer newLay in newlayers)
            {
                newLayer = new Framework.BitmapLayer(canvas.Document, false);
                newLayer.Assign(newLay.Bitmap, new DPoint(newLay.Rectangle.X, newLay.Rectangle.Y), docSize);
                // The name is taken after the previous layer was inserted, so consecutive layers
                // get consecutive free numbers.
                newLayer.LayerId = GetNextLayerName();

                canvas.Document.Layers.Insert(insertIndex++, newLayer);
            }

            SetCurrentLayer(insertIndex - 1);
            _parentForm.BeginInvoke(new UpdateHandler(canvas.Workspace.Update));
            CheckLayerNum();
        }


        public void AddTextLayer()
        {
            // Follows the same steps as AddLayer, for the same reasons, but inserts a TextLayer
            // itself instead of calling AddLayerOperation.
            if (!CheckLayerNum())
                return;
            if (this.canvas.CurrentTool is Brilator.Painter.Tools.TransformTool)
            {
                (this.canvas.CurrentTool as Tools.TransformTool).ToolboxPanel.CurrentTool.IsChecked = true;
            }
            if (this.canvas.CurrentTool is Tools.MoveToolV2)
            {
                (this.canvas.CurrentTool as Tools.MoveToolV2).OnDeactivate();
            }
            canvas.CurrentTool.CommitChanges();
            Brilator.Painter.History.ModifyDocumentUndoRecord addLayerRecord = new Brilator.Painter.History.ModifyDocumentUndoRecord(canvas.Document);
            canvas.UndoManager.AddRecord(addLayerRecord);
            Brilator.Painter.Framework.TextLayer newLayer = new Framework.TextLayer(canvas.Document, false);
            newLayer.LayerId = GetNextLayerName();
            int insertIndex = canvas.Document.SelectedIndex + 1;
            canvas.Document.Layers.Insert(insertIndex, newLayer);

            SetCurrentLayer(canvas.Document.SelectedIndex + 1);
            _parentForm.BeginInvoke(new UpdateHandler(canvas.Workspace.Update));
            CheckLayerNum();
            if (this.canvas.CurrentTool is Tools.MoveToolV2)
            {
                (this.canvas.CurrentTool as Tools.MoveToolV2).OnActivate();
            }
        }
        /// <summary>
        /// add a layer that limit the maximum number of layer.
        /// </summary>
        /// <returns>if it is successfully appended,return true,else return false</returns>
        public bool CheckLayerNum()
        {
            // The count is of list entries, which normally leave out layer 0, and a count equal to
            // the limit still passes. So PS allows adding while 20 entries exist, OEM and STD
            // while up to 10 exist, and DEMO while up to 3 exist. Any other version gets false.
            // The result also sets AddNewLayer's enabled state.
            if ((this.lbLayerItem.Items.Count <= 20 && MainForm.sv == SoftwareVersion.PS)
                 || ((this.lbLayerItem.Items.Count <= 10) && (MainForm.sv == SoftwareVersion.OEM || MainForm.sv == SoftwareVersion.STD))
                 || (this.lbLayerItem.Items.Count <= 3 && MainForm.sv == SoftwareVersion.DEMO))
            {
                this.AddNewLayer.IsEnabled = true;
                return true;
            }
            else
            {
                this.AddNewLayer.IsEnabled = false;
                return false;
            }
        }


        public void AddNewLayerHideBackground()
        {
            // Inserts a blank bitmap layer above the selected one, selects it, then hides layer 0
            // and sets the shared show/hide icon to match layer 0. Unlike AddLayer, it adds no
            // undo record, checks no limit and posts no workspace redraw.
            Brilator.Painter.Framework.BitmapLayer newLayer = new Framework.BitmapLayer(canvas.Document, false);
            newLayer.LayerId = GetNextLayerName();
            int insertIndex = canvas.Document.SelectedIndex + 1;
            canvas.Document.Layers.Insert(insertIndex, newLayer);

            SetCurrentLayer(canvas.Document.SelectedIndex + 1);
            canvas.Document.Layers[0].Visible = false;
            SynLayerShowState(canvas.Document.Layers[0].Visible);

            
        }

        public void SetCurrentLayer(int newLayerIndex)
        {
            // Sets the document's selection without a range check. UpdateDisplay then moves the
            // list selection to the matching entry under InternalChangeLayer, so no second layer
            // change is triggered.
            canvas.Document.SelectedIndex = newLayerIndex;

            UpdateDisplay();
        }

        /// <summary>
        /// Returns the Layer resource string followed by the first n from 1 upward that no layer's
        /// LayerId matches, ignoring case under the current culture. Gaps are reused: with "Layer
        /// 1" and "Layer 3" present, it gives "Layer 2". Each candidate scans every layer.
        /// </summary>
        public string GetNextLayerName()
        {
            int index = 1;
            while (true)
            {
                string testName = string.Format("{0} {1}", Brilator.Painter.Properties.Resources.Layer, index);

                bool nameExists = false;
                foreach (Framework.Layer layer in canvas.Document.Layers)
                {
                    if (string.Compare(testName, layer.LayerId, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        nameExists = true;
                        break;
                    }
                }

                if (!nameExists)
                    return testName;

                ++index;
            }
        }

        public void ClearAllListboxItem()
        {
            // Empties only the list. With two or more layers, the next UpdateDisplay sees a gap
            // larger than one and rebuilds every entry.
            this.lbLayerItem.Items.Clear() ;
        }
        internal void UpdateDisplay()
        {
            // Brings the list back in line with the document in three steps. First it drops
            // surplus entries, then it rebuilds from scratch when the counts differ by more than
            // one, and finally it selects the entry for the selected layer.
            int j = canvas.Document.SelectedIndex;


            int documentCount = this.lbLayerItem.Items.Count;
            // Removes entries while the list is longer than the document. Each pass increments j
            // first and removes at documentCount - 1 - j, counted from the original length. With
            // five entries, three layers and layer 1 selected, it removes index 2, then index 1.
            while (this.lbLayerItem.Items.Count > this.Document.Layers.Count)
            {
                this.lbLayerItem.Items.RemoveAt(documentCount - 1 - (j = j+1));
            }

            j = canvas.Document.SelectedIndex;
            // When the list and document counts differ by more than one, the list is emptied and
            // refilled from layer 0. Adding a layer to an in-sync list makes the gap two, so it
            // takes this path.
            if (Math.Abs(this.lbLayerItem.Items.Count - Document.Layers.Count) > 1)
            {
                j = 0;
                this.lbLayerItem.Items.Clear();
            }
            // Fills until the list holds one entry fewer than the document. A layer whose LayerId
            // equals the background name gets no entry but still advances j, and its thumbnail is
            // generated anyway. Every other layer j goes to position Count + 1 - j, which puts
            // higher layers nearer the top. With three layers: layer 0 is skipped, layer 1 goes to
            // 0, then layer 2 goes to 1 + 1 - 2 = 0, giving [layer 2, layer 1].
            while (Document.Layers.Count > 1 && this.lbLayerItem.Items.Count < this.Document.Layers.Count - 1)
            {
                LayerPanelItemCtrl newLayer = this.GetNewLayer(j);
                if (!string.Equals(newLayer.ItemLayer.LayerId, Brilator.Painter.Properties.Resources.BackgroundLayer))
                {
                    this.lbLayerItem.Items.Insert(this.lbLayerItem.Items.Count + 1 - j, newLayer);
                }

                j++;
            }

            // Document index s maps to entry Layers.Count - 1 - s, so with four layers and layer 1
            // selected that is entry 2. The flag stops lbLayerItem_SelectionChanged from treating
            // this as a user pick and adding an undo record.
            int selectedIndex = this.Document.Layers.Count - 1 - this.Document.SelectedIndex;
            if (this.lbLayerItem.SelectedIndex != selectedIndex)
            {
                try
                {
                    InternalChangeLayer = true;
                    this.lbLayerItem.SelectedIndex = selectedIndex;
                }
                finally
                {
                    InternalChangeLayer = false;
                }
            }
        }


        /// <summary>
        /// Regenerates every entry's thumbnail. Entries are matched to layers by LayerId, not by
        /// position, so list and document order don't need to agree. An entry whose LayerId no
        /// layer has keeps its old image.
        /// </summary>
        public void FlushAllLayerBitmap()
        {
            LayerPanelItemCtrl tmpLayer;
            for (int j = 0; j < this.lbLayerItem.Items.Count; j++)
            {
                tmpLayer = this.lbLayerItem.Items[j] as LayerPanelItemCtrl;
                for (int i = 0; i < this.Canvas.Document.Layers.Count; i++)
                {
                    if (tmpLayer.ItemLayer.LayerId == Canvas.Document.Layers[i].LayerId)
                    {
                        tmpLayer.imageOfLayer.Source = GenerateAbbreviatoryImage(i);
                        break;
                    }
                }
            }
        }
        public void FlushCurrentLayerBitmap()
        {
            // Regenerates only the selected layer's thumbnail, found by LayerId. When the selected
            // layer has no entry, such as layer 0, nothing changes.
            int i = canvas.Document.SelectedIndex;
            LayerPanelItemCtrl tmplayer;
            {
                for (int j = 0; j < this.lbLayerItem.Items.Count; j++)
                {
                    if ((this.lbLayerItem.Items[j] as LayerPanelItemCtrl).ItemLayer.LayerId == this.Canvas.Document.SelectedLayer.LayerId)
                    {
                        tmplayer = this.lbLayerItem.Items[j] as LayerPanelItemCtrl;
                        tmplayer.imageOfLayer.Source = GenerateAbbreviatoryImage(i);
                        return;
                    }
                }
            }        
        }

        /// <summary>
        /// Renders layer indexLayerImage into a new 75 by 40 BitmapImage: a backdrop, the layer
        /// scaled onto it, and any floating move-tool content on top, encoded as PNG. The layer
        /// must be a BitmapLayer, because each as-cast result is dereferenced.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage GenerateAbbreviatoryImage(int indexLayerImage)
        {
            System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            {
                System.Drawing.Bitmap bitMap;
                DPoint startPoint;
              
                // When the surface is not the layer's full size, the whole surface is drawn at
                // StartPoint. Otherwise a document-sized window starting at ZeroPoint is cut out
                // and drawn at the origin.
                if ((Document.Layers[indexLayerImage] as Brilator.Painter.Framework.BitmapLayer).Surface.Size != (Document.Layers[indexLayerImage] as Brilator.Painter.Framework.BitmapLayer).AllSize)
                {
                    bitMap = (Document.Layers[indexLayerImage] as Brilator.Painter.Framework.BitmapLayer).Surface.CreateWrapperBitmap();
                    startPoint = (Document.Layers[indexLayerImage] as Brilator.Painter.Framework.BitmapLayer).StartPoint;
                }
                else
                {
                    bitMap = (Document.Layers[indexLayerImage] as Brilator.Painter.Framework.BitmapLayer).Surface.SubSurface(new DRect(Document.Layers[indexLayerImage].ZeroPoint.X, Document.Layers[indexLayerImage].ZeroPoint.Y, canvas.Document.Width, canvas.Document.Height)).CreateWrapperBitmap();
                    startPoint = DPoint.Empty;
                }
                
                System.Drawing.Bitmap newBitMap = new System.Drawing.Bitmap(IMAGE_WIDTH, IMAGE_HEIGHT);
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newBitMap);
                // Every layer above index 0 is drawn over the tiled brush, so its transparent
                // areas show the pattern.
                if (indexLayerImage != 0)
                {
                    g.FillRectangle(texture, new DRectangle(0, 0, newBitMap.Width, newBitMap.Height));
                }
                else
                {
                    //for the backgroundlayer fill whole rectangle with white like the canvas
                    g.FillRectangle(System.Drawing.Brushes.White, new DRectangle(0, 0, newBitMap.Width, newBitMap.Height));
                }

                System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix();
                // The x and y scales are separate, so the thumbnail is stretched to fill 75 by 40
                // whatever the document's shape. A 1500 by 800 document scales by 0.05 both ways;
                // a 750 by 800 one scales by 0.1 and 0.05.
                matrix.Scale((float)IMAGE_WIDTH / canvas.Document.Width, (float)IMAGE_HEIGHT / canvas.Document.Height);
                g.MultiplyTransform(matrix);
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.InterpolationMode = InterpolationMode.High;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.DrawImage(bitMap, startPoint.X, startPoint.Y);
                // While the move tool holds content, its bitmap is drawn at its bounds under the
                // same scale, on whichever layer's thumbnail is being generated.
                if (canvas.CurrentTool is Tools.MoveToolV2)
                {
                    Tools.MoveToolV2 movetool = (Tools.MoveToolV2)canvas.CurrentTool;
                    if (movetool.ContentBmp != null)
                        g.DrawImage(movetool.ContentBmp, movetool.bounds.Location);
                }

                // The PNG bytes are copied into a second stream for the BitmapImage, so disposing
                // msBmp below leaves the image's source intact.
                MemoryStream msBmp = new MemoryStream();
                newBitMap.Save(msBmp, System.Drawing.Imaging.ImageFormat.Png);

                bitmapImage.BeginInit();
                bitmapImage.StreamSource = new MemoryStream(msBmp.ToArray());
                bitmapImage.EndInit();

                bitMap.Dispose();
                g.Dispose();
                newBitMap.Dispose();
                msBmp.Dispose();
            }
            return bitmapImage;
        }

        private LayerPanelItemCtrl GetNewLayer(int indexLayerImage)
        {
            // Builds one list entry for document layer indexLayerImage. It sets the thumbnail, the
            // layer reference that later lookups match by LayerId, the LayerName label and the
            // hidden marker. It also attaches the hover handlers that move the shared buttons onto
            // the entry. A layer that is not a BitmapLayer fails here.
            LayerPanelItemCtrl newLayer = new LayerPanelItemCtrl();
            newLayer.imageOfLayer.Source = this.GenerateAbbreviatoryImage(indexLayerImage);

            newLayer.ItemLayer = (Brilator.Painter.Framework.BitmapLayer)Document.Layers[indexLayerImage];
            newLayer.numberOfLayer.Content = newLayer.ItemLayer.LayerName;

            if (!newLayer.ItemLayer.Visible)
            {
                newLayer.UnShown.Visibility = Visibility.Visible;
            }
            else
            {
                newLayer.UnShown.Visibility = Visibility.Hidden;
            }
            newLayer.MouseEnter += new MouseEventHandler(retItem_MouseEnter);
            newLayer.MouseLeave += new MouseEventHandler(retItem_MouseLeave);
            newLayer.MouseDown += new MouseButtonEventHandler(retItem_MouseDown);
            return newLayer;
        }

       

        void retItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        void retItem_MouseLeave(object sender, MouseEventArgs e)
        {
            // Collapses the shared buttons, which stay parented to this entry. It then refreshes
            // the entry's hidden marker from the layer GetLayerFromShowBuutton finds, which is
            // this entry's own layer. This is how a visibility toggled with showLayer while
            // hovering reaches the entry.
            showMenu.Visibility = Visibility.Collapsed;
            showLayer.Visibility = Visibility.Collapsed;
            LayerPanelItemCtrl item = sender as LayerPanelItemCtrl;
            Framework.Layer layer = this.GetLayerFromShowBuutton();
            if (!layer.Visible)
            {
                item.UnShown.Visibility = Visibility.Visible;
            }
            else
            {
                item.UnShown.Visibility = Visibility.Hidden;
            }
            
        }
        void retItem_MouseEnter(object sender, MouseEventArgs e)
        {
            LayerPanelItemCtrl item = sender as LayerPanelItemCtrl;
            // A WPF element can have only one parent, so the buttons are detached from the
            // previous entry first. On the first hover both parents are null, because the
            // constructor removed them.
            if (showMenu.Parent != null && showLayer.Parent != null)
            {
                (showMenu.Parent as Grid).Children.Remove(showMenu);
                (showLayer.Parent as Grid).Children.Remove(showLayer);
            }
            item.layerGrid.Children.Add(showMenu);
            item.layerGrid.Children.Add(showLayer);
           

            Framework.Layer layer = this.GetLayerFromShowBuutton();
            SynLayerShowState(layer.Visible);
            // Stencil layers get neither button, so they can't be hidden or opened in the popup
            // from the list.
            if (layer.IsStencil)
            {
                this.showMenu.Visibility = Visibility.Hidden;
                this.showLayer.Visibility = Visibility.Hidden;
            }
            else
            {
                this.showMenu.Visibility = Visibility.Visible;
                this.showLayer.Visibility = Visibility.Visible;
                
            }
            // The last entry is the lowest layer above layer 0. For it, delete, merge, both moves,
            // opacity, blend and rename are all disabled and the method returns early. Otherwise
            // the second-to-last entry can't move down, the first can't move up, and everything
            // else is enabled. With four entries, only entry 1 has both moves enabled.
            int currentItemIndex = GetListBoxCurrentItemIndex();
            if (this.GetListBoxCurrentItemIndex() == this.lbLayerItem.Items.Count - 1)
            {
                this.btnDelLayer.IsEnabled = false;
                btnMergeDown.IsEnabled = false;
                btnUpMove.IsEnabled = false;
                btnDownMove.IsEnabled = false;
                this.sliderOpacity.IsEnabled = false;
                this.cbBlendMode.IsEnabled = false;
                this.btnEditLayer.IsEnabled = false;
                return;
            }
            if (currentItemIndex == this.lbLayerItem.Items.Count - 2)
            {
                btnDownMove.IsEnabled = false;
            }
            else
                btnDownMove.IsEnabled = true;
            if (currentItemIndex == 0)
            {
                btnUpMove.IsEnabled = false;
            }
            else
                btnUpMove.IsEnabled = true;
            btnDelLayer.IsEnabled = true;
            btnMergeDown.IsEnabled = true;
            this.sliderOpacity.IsEnabled = true;
            this.cbBlendMode.IsEnabled = true;
            this.btnEditLayer.IsEnabled = true;

           
            
        }

        private void showMenu_Click(object sender, RoutedEventArgs e)
        {
            // Opens the popup for the hovered entry after committing the tool. The hovered layer
            // becomes current only when its index is above 0, and a layer no longer in the
            // document stops here. The slider shows the 0 to 1 opacity as a percentage, so 0.5
            // gives 50. The convert button appears only for text layers.
            canvas.CurrentTool.CommitChanges();
            int layerIndex = GetLayerIndex();
            if (layerIndex > 0)
                SetCurrentLayer(layerIndex);
            if (-1 == layerIndex)
                return;
            this.sliderOpacity.Value = canvas.Document.Layers[GetLayerIndex()].Opacity*100;
            Pop.IsOpen = true;
            if (canvas.Document.SelectedLayer is Framework.TextLayer)
            {
                btnTransfromToBitmapLayer.Visibility = Visibility.Visible;
            }
            else
            {
                btnTransfromToBitmapLayer.Visibility = Visibility.Hidden;
            }
        }

        private void showLayer_Click(object sender, RoutedEventArgs e)
        {
            Framework.Layer currentLayer = this.GetLayerFromShowBuutton();
            // A ChangeLayerUndoRecord is added only if the last undo isn't one already, so toggles
            // and layer switches in a row share a single record.
            if (!(this.canvas.UndoManager.LastUndo is History.ChangeLayerUndoRecord))
            {
                History.ChangeLayerUndoRecord rec = new History.ChangeLayerUndoRecord(this);
                canvas.UndoManager.AddRecord(rec);
            }
            currentLayer.Visible = !currentLayer.Visible;
            SynLayerShowState(currentLayer.Visible);
            _parentForm.BeginInvoke(new UpdateHandler(canvas.Workspace.Update));
            UpdateDisplay();
        }
        public void UpdateVisibility()
        {
            // Refreshes every entry's hidden and stencil markers from the layer with the same
            // LayerId. Entries with no matching layer are left as they are.
            LayerPanelItemCtrl tmpLayer;
            for (int j = 0; j < this.lbLayerItem.Items.Count; j++)
            {
                tmpLayer = this.lbLayerItem.Items[j] as LayerPanelItemCtrl;
                for (int i = 0; i < this.Canvas.Document.Layers.Count; i++)
                {
                    if (tmpLayer.ItemLayer.LayerId == Canvas.Document.Layers[i].LayerId)
                    {
                        if (Canvas.Document.Layers[i].Visible)
                        {
                            tmpLayer.UnShown.Visibility = System.Windows.Visibility.Hidden;
                        }
                        else
                        {
                            tmpLayer.UnShown.Visibility = System.Windows.Visibility.Visible;
                        }
                        if (Canvas.Document.Layers[i].IsStencil)
                        {
                            tmpLayer.Stencil.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            tmpLayer.Stencil.Visibility = Visibility.Hidden;
                        }
                        break;
                    }
                }
            }
        }

        public void SynLayerShowState(bool IsLayerShow)
        {
            // Shows exactly one of the two icons inside the shared showLayer button. The icon
            // reflects whichever layer was last passed in, not each entry separately.
            if (IsLayerShow)
            {
                this.ShowLayerImage.Visibility = Visibility.Visible;
                this.UnShowLayerImage.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.ShowLayerImage.Visibility = Visibility.Collapsed;
                this.UnShowLayerImage.Visibility = Visibility.Visible;
            }

        }

        private Framework.Layer GetLayerFromShowBuutton()
        {
            // Finds the layer of the entry hosting the shared buttons. If that layer is gone from
            // the document, it falls back to the layer at the entry's list position, Layers.Count
            // - 1 - position (entry 0 of four layers gives layer 3). If the entry isn't in the
            // list either, it falls back to the selected layer. Both fallbacks write the layer
            // they found into the entry's ItemLayer.
            Framework.Layer currentLayer = null;
            int index = GetLayerIndex();
            if (-1 != index)
            {
                currentLayer = this.canvas.Document.Layers[index];
            }
            else
            {
                int indexCurrent = GetListBoxCurrentItemIndex();
                if (-1 != indexCurrent)
                {
                    currentLayer = ((this.showLayer.Parent as Grid).Parent as LayerPanelItemCtrl).ItemLayer = this.canvas.Document.Layers[canvas.Document.Layers.Count - 1 - indexCurrent];
                }
                else
                {
                    currentLayer = ((this.showLayer.Parent as Grid).Parent as LayerPanelItemCtrl).ItemLayer = this.canvas.Document.SelectedLayer;
                }
            }
            return currentLayer;

        }

        private void Pop_Opened(object sender, EventArgs e)
        {
            // The shared buttons are shown when the popup opens and collapsed when it closes.
            showMenu.Visibility = System.Windows.Visibility.Visible;
            showLayer.Visibility = System.Windows.Visibility.Visible;
        }

        private void Pop_Closed(object sender, EventArgs e)
        {
            showMenu.Visibility = System.Windows.Visibility.Collapsed;
            showLayer.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void DelLayer_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when only one layer is left.
            if (this.canvas.Document.Layers.Count <= 1)
                return;
            if (this.canvas.CurrentTool is Brilator.Painter.Tools.TransformTool)
            {
                (this.canvas.CurrentTool as Tools.TransformTool).ToolboxPanel.CurrentTool.IsChecked = true;
            }
            if (this.canvas.CurrentTool is Tools.MoveToolV2)
            {
                (this.canvas.CurrentTool as Tools.MoveToolV2).OnDeactivate();
            }
            canvas.CurrentTool.CommitChanges();
            // When the text tool is active on a text layer, its text window is emptied and closed
            // before the layer is removed.
            if (this.canvas.CurrentTool is Brilator.Painter.Tools.TextTool  && this.canvas.Document.SelectedLayer is Framework.TextLayer)
            {
                (this.canvas.CurrentTool as Tools.TextTool).TextWindow.TextContent.Clear();
                (this.canvas.CurrentTool as Tools.TextTool).TextWindow.Close();
            }
            // The undo record is taken before DelLayer changes the document.
            Brilator.Painter.History.ModifyDocumentUndoRecord delLayerRecord = new Brilator.Painter.History.ModifyDocumentUndoRecord(canvas.Document);
            canvas.UndoManager.AddRecord(delLayerRecord);

            DelLayer();

            if (this.canvas.CurrentTool is Tools.MoveToolV2)
            {
                (this.canvas.CurrentTool as Tools.MoveToolV2).OnActivate();
            }
            Pop.IsOpen = false;
            // Adding is re-enabled directly, since the count just dropped by one.
            this.AddNewLayer.IsEnabled = true;
        }

        public void DelLayer()
        {
            // Removes the hovered layer and its entry, then selects the layer below it; the
            // hovered layer must still be in the document. Removing the entry here keeps the list
            // one short of the document, so UpdateDisplay only moves the selection. Deleting layer
            // 3 of five leaves four layers and selects Math.Min(2, 3) = 2.
            int index = GetLayerIndex();
            canvas.Document.Layers.RemoveAt(index);
            int tmp = lbLayerItem.Items.IndexOf((this.showLayer.Parent as Grid).Parent as LayerPanelItemCtrl);
            lbLayerItem.Items.RemoveAt(tmp);
            index = Math.Min(index - 1, canvas.Document.Layers.Count - 1);
            SetCurrentLayer(index);

            _parentForm.BeginInvoke(new UpdateHandler(canvas.Workspace.Update));
        }

        public void DelTextLayer()
        {
            // Like DelLayer, but works on the selected layer and the list's selected entry. It
            // relies on UpdateDisplay having kept the list selection at Layers.Count - 1 -
            // SelectedIndex.
            int index = canvas.Document.Layers.IndexOf(canvas.Document.SelectedLayer);
            canvas.Document.Layers.RemoveAt(index);
            lbLayerItem.Items.RemoveAt(lbLayerItem.SelectedIndex);
            index = Math.Min(index - 1, canvas.Document.Layers.Count - 1);
            SetCurrentLayer(index);

            _parentForm.BeginInvoke(new UpdateHandler(canvas.Workspace.Update));
        }

        private void MergeDown_Click(object sender, RoutedEventArgs e)
        {
            // Merging a text layer needs confirmation; Cancel leaves everything unchanged.
            if (canvas.Document.SelectedLayer is Framework.TextLayer)
            {
                System.Windows.Forms.DialogResult result = CommonLib.UI.MessageWindow.Show(Brilator.Painter.Properties.Resources.MergeTextLayer, Brilator.Painter.Properties.Resources.MessageBoxTitle, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Asterisk);
                if (result == System.Windows.Forms.DialogResult.Cancel)
                    return;
            }
            if (this.canvas.CurrentTool is Brilator.Painter.Tools.TransformTool)
            {
                (this.canvas.CurrentTool as Tools.TransformTool).ToolboxPanel.CurrentTool.IsChecked = true;
            }
            if (this.canvas.CurrentTool is Tools.MoveToolV2)
            {
                (this.canvas.CurrentTool as Tools.MoveToolV2).OnDeactivate();
            }
            canvas.CurrentTool.CommitChanges();


            Brilator.Painter.History.ModifyDocumentUndoRecord delLayerRecord = new Brilator.Painter.History.ModifyDocumentUndoRecord(canvas.Document);
            canvas.UndoManager.AddRecord(delLayerRecord);
            // The hovered entry's document index is the list count minus its position, which holds
            // while the list is one short of the document. With four layers, three entries and the
            // top entry at 0, MergeDown receives 3. The count is read before the entry is removed,
            // and the entry is removed only when that index isn't 0.
            int tmp = lbLayerItem.Items.IndexOf((this.showLayer.Parent as Grid).Parent as LayerPanelItemCtrl);
            canvas.Document.MergeDown(lbLayerItem.Items.Count - 1 - tmp + 1);
            if (lbLayerItem.Items.Count - 1 - tmp + 1 != 0)
                lbLayerItem.Items.RemoveAt(tmp);
            // Reapplying the document's own selection refreshes the list and its selection after
            // the merge.
            SetCurrentLayer(Document.SelectedIndex);
            _parentForm.BeginInvoke(new UpdateHandler(canvas.Workspace.Update));
            Pop.IsOpen = false;
            this.AddNewLayer.IsEnabled = true;
            // The selected layer's thumbnail is regenerated once the merge is done.
            this.FlushCurrentLayerBitmap();
            if (this.canvas.CurrentTool is Tools.MoveToolV2)
            {
                (this.canvas.CurrentTool as Tools.MoveToolV2).OnActivate();
            }
           
        }

        private void MoveCurrentLayer(int newLayerIndex)
        {
            // Moves only the hovered layer in the document, to newLayerIndex clamped to the
            // document's range; callers move the list entry. Nothing happens when the target
            // equals the current index or is 0, so no layer goes below layer 0. In that case the
            // popup stays open.
            if (this.canvas.CurrentTool is Brilator.Painter.Tools.TransformTool)
            {
                (this.canvas.CurrentTool as Tools.TransformTool).ToolboxPanel.CurrentTool.IsChecked = true;
            }
            int currentLayerIndex = GetLayerIndex();
            newLayerIndex = MathX.Clamp(newLayerIndex, 0, Document.Layers.Count - 1);
            if (currentLayerIndex == newLayerIndex || newLayerIndex == 0)
                return;

            // The undo record receives both indices before the move.
            History.MoveLayerUndoRecordWPF moveLayerRec = new History.MoveLayerUndoRecordWPF(this, currentLayerIndex, newLayerIndex);
            canvas.UndoManager.AddRecord(moveLayerRec);
            Document.Layers.Move(currentLayerIndex, newLayerIndex);
            SetCurrentLayer(newLayerIndex);

            _parentForm.BeginInvoke(new UpdateHandler(canvas.Workspace.Update));

            Pop.IsOpen = false;
        }

        private int GetLayerIndex()
        {
            // Document index of the hovered entry's layer, or -1 if it is no longer in the
            // document. Before the first hover showMenu has no parent, and this throws
            // NullReferenceException.
            int index = canvas.Document.Layers.IndexOf(((this.showMenu.Parent as Grid).Parent as LayerPanelItemCtrl).ItemLayer);
            return index;
        }

        private void UpMove_Click(object sender, RoutedEventArgs e)
        {
            // Layer 0 can't move. Otherwise the layer goes up one in the document and the hovered
            // entry goes up one list slot. SetCurrentLayer then runs again so the list selection
            // follows the moved entry. With four layers, hovering layer 2 at entry 1 moves the
            // layer to 3 and the entry to 0. For the top entry, the clamps turn both moves into
            // no-ops.
            int indexLayer = GetLayerIndex();
            if (indexLayer == 0)
                return;
            MoveCurrentLayer(indexLayer + 1);
            int indexItem = GetListBoxCurrentItemIndex();
            this.ListBoxMoveItem(indexItem - 1, indexItem);
            SetCurrentLayer(indexLayer + 1);
        }

        public void ListBoxMoveItem(int newLayerIndex, int oldLayerIndex)
        {
            // Moves the entry at oldLayerIndex to newLayerIndex, clamped to the list. A target of
            // the last slot is ignored, so nothing is moved into the bottom entry's place.
            // Removing first and then inserting shifts the entries in between by one.
            int selectedIndex = newLayerIndex;
            LayerPanelItemCtrl tmpItem = (LayerPanelItemCtrl)lbLayerItem.Items[oldLayerIndex];
            selectedIndex = MathX.Clamp(selectedIndex, 0, lbLayerItem.Items.Count - 1);
            if (selectedIndex != lbLayerItem.Items.Count - 1)
            {
                lbLayerItem.Items.RemoveAt(oldLayerIndex);

                lbLayerItem.Items.Insert(selectedIndex, tmpItem);
            }
        }

        private int GetListBoxCurrentItemIndex() //注意LayerPanelItemCtrl不是按钮
        {
            // Position of the hovered entry in the list, or -1 if it has been removed.
            LayerPanelItemCtrl tempList = (LayerPanelItemCtrl)(this.showMenu.Parent as Grid).Parent;
            int indexItem = lbLayerItem.Items.IndexOf(tempList);
            return indexItem;
        }

        private void DownMove_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of UpMove_Click: one layer down and one slot lower. From layer 1,
            // MoveCurrentLayer refuses target 0. From the last entry, the list move clamps onto
            // the ignored last slot.
            int indexLayer = GetLayerIndex();
            if (indexLayer == 0)
                return;
            MoveCurrentLayer(indexLayer - 1);
            int indexItem = GetListBoxCurrentItemIndex();
            this.ListBoxMoveItem(indexItem + 1, indexItem);
            SetCurrentLayer(indexLayer - 1);
        }

        private void lbLayerItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Handles only user picks: InternalChangeLayer flags UpdateDisplay's own changes, and
            // -1 means nothing is selected. Entry i maps to layer Layers.Count - 1 - i, so with
            // four layers entry 0 is layer 3.
            if (!this.InternalChangeLayer && this.lbLayerItem.SelectedIndex >= 0)
            {
                int indexCanvas;
                indexCanvas = canvas.Document.Layers.Count - 1 - this.lbLayerItem.SelectedIndex;
                Brilator.Painter.Framework.Layer tmpLayer = this.canvas.Document.Layers[indexCanvas];
                // Reselecting the current layer does nothing if it is visible. A hidden current
                // layer still goes through the full switch.
                if (tmpLayer == this.canvas.Document.SelectedLayer && tmpLayer.Visible)
                {
                    return;
                }
                else
                {
                    // The transform tool is left through the toolbox, and other tools except the
                    // move tool commit their changes. The move tool is instead deactivated around
                    // the switch.
                    if (this.canvas.CurrentTool is Brilator.Painter.Tools.TransformTool)
                    {
                        (this.canvas.CurrentTool as Tools.TransformTool).ToolboxPanel.CurrentTool.IsChecked = true;
                    }
                    else if (!(this.canvas.CurrentTool is Tools.MoveToolV2))
                    {
                        canvas.CommitToolChanges();
                    }
                    if (this.canvas.CurrentTool is Tools.MoveToolV2)
                    {
                        (this.canvas.CurrentTool as Tools.MoveToolV2).OnDeactivate();
                    }
                    
                    // The record is added only when the last undo isn't one already, so a run of
                    // layer switches and visibility toggles makes one record.
                    if (!(this.canvas.UndoManager.LastUndo is History.ChangeLayerUndoRecord))
                    {
                        History.ChangeLayerUndoRecord rec = new History.ChangeLayerUndoRecord(this);
                        canvas.UndoManager.AddRecord(rec);
                    }
                    // SelectedIndex is set directly. UpdateDisplay realigns the list after the
                    // move tool is back.
                    this.canvas.Document.SelectedIndex = indexCanvas;
                    _parentForm.BeginInvoke(new UpdateHandler(canvas.Workspace.Update));
                    if (this.canvas.CurrentTool is Tools.MoveToolV2)
                    {
                        (this.canvas.CurrentTool as Tools.MoveToolV2).OnActivate();
                    }

                    UpdateDisplay();
                    _preSelection = this.lbLayerItem.SelectedIndex;



                }
            }
        }

        private void ImportLayer_Click(object sender, RoutedEventArgs e)
        {
            ImportImage();
        }

        public void ImportImage()
        {
            // A null result from the multi-file dialog leaves everything unchanged; otherwise the
            // canvas pastes all chosen images.
            ImageFile[] imgs = ImageOpenSave.RunOpenDialogMulti(_parentForm);
            if (imgs != null)
            {
                canvas.PasteImages(imgs);
            }
        }



        private void ExportLayer_Click(object sender, RoutedEventArgs e)
        {
            if (this.canvas.CurrentTool is Brilator.Painter.Tools.TransformTool)
            {
                (this.canvas.CurrentTool as Tools.TransformTool).ToolboxPanel.CurrentTool.IsChecked = true;
            }
            ExportImage();
        }

        public void ExportImage()
        {
            // Copies the selected bitmap layer's surface into a new ImageFile of the layer's size
            // and opens the save dialog for it. The finally block disposes the copy whether saving
            // succeeds or throws.
            Framework.BitmapLayer selectedLayer = this.canvas.Document.SelectedBitmapLayer;
            ImageFile img = new ImageFile(selectedLayer.Size.Width, selectedLayer.Size.Height);
            try
            {
                img.Surface.CopyFrom(selectedLayer.Surface);
                ImageOpenSave.RunSaveDialog(_parentForm, img);
            }
            finally
            {
                if (img != null)
                    img.Dispose();
            }

        }

        private void sliderOpacity_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opacity is applied when the mouse is released, not on every slider step, so a whole
            // drag makes one change. The value is rounded to a whole percent and divided by 100,
            // so 49.6 becomes 50 and then 0.5. Convert.ToInt32 rounds halves to even, so 50.5
            // gives 50.
            if (this.canvas != null)
            {
                Framework.Layer currentLayer = canvas.Document.Layers[GetLayerIndex()];
                AddLayerUndoRecord(currentLayer);
                currentLayer.Opacity = Convert.ToInt32(sliderOpacity.Value) / 100.0f;
                canvas.Workspace.Update();
            }
        }

        /// <summary>
        /// The check looks only at the last record's type, not at which layer it holds. So
        /// consecutive changes on different layers also share one LayerPropertyUndoRecord.
        /// </summary>
        private void AddLayerUndoRecord(Framework.Layer layer)
        {
            // (don't append another if the last undo was already a layer property change)
            if (!(this.canvas.UndoManager.LastUndo is History.LayerPropertyUndoRecord))
            {
                History.LayerPropertyUndoRecord undoRec = new History.LayerPropertyUndoRecord(canvas.Workspace, layer);
                canvas.UndoManager.AddRecord(undoRec);
            }
        }

        private void cbBlendMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The chosen item's Tag, set in the constructor, is the BlendMode applied to the
            // hovered layer. The null check covers selection events while the canvas is still
            // unset.
            if (this.canvas != null)
            {
                Framework.Layer currentLayer = canvas.Document.Layers[GetLayerIndex()];
                AddLayerUndoRecord(currentLayer);
                currentLayer.BlendMode = (MyLib.Pix32.BlendMode)((ComboBoxItem)e.AddedItems[0]).Tag;
                canvas.Workspace.Update();
            }
        }

        private void btnEditLayer_Click(object sender, RoutedEventArgs e)
        {
            // Renames the selected layer through EditNameWindow, but only if it has a list entry,
            // found by LayerId. Only LayerName changes, so lookups by LayerId keep working. An
            // empty name or a cancelled dialog leaves the name unchanged.
            LayerPanelItemCtrl tmpLayer;
            for (int j = 0; j < this.lbLayerItem.Items.Count; j++)
            {
                tmpLayer = this.lbLayerItem.Items[j] as LayerPanelItemCtrl;
                if (tmpLayer.ItemLayer.LayerId == this.Document.SelectedLayer.LayerId)
                {
                    EditNameWindow lw = new EditNameWindow();
                    lw.newName.Text = this.Document.SelectedLayer.LayerName;

                    if (lw.ShowDialog()==true)
                    {
                        if (lw.newName.Text != "")
                        {
                            this.Document.SelectedLayer.LayerName = lw.newName.Text;
                            tmpLayer.numberOfLayer.Content = this.Document.SelectedLayer.LayerName;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Keys pressed in this floating window are passed to the owning MainForm so its shortcuts
        /// still work. Only one modifier is taken, with Ctrl first, then Alt, then Shift, except that
        /// Ctrl+Shift is passed as Control, ShiftKey and the key. Keys not
        /// listed are passed as None, and the event is always marked handled.
        /// </summary>
        private void layerWarp_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            System.Windows.Forms.Keys preKeys = System.Windows.Forms.Keys.None;
            System.Windows.Forms.Keys keys = System.Windows.Forms.Keys.None;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                preKeys = System.Windows.Forms.Keys.Control;
            }
            else if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                preKeys = System.Windows.Forms.Keys.Alt;
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                preKeys = System.Windows.Forms.Keys.ShiftKey;
            }
            else
            {
                preKeys = System.Windows.Forms.Keys.None;
            }
            // WPF reports a key pressed with Alt as Key.System and puts the real key in SystemKey,
            // so this switch catches Alt combinations such as Alt+F4. The Ctrl cases map to
            // nothing, leaving keys at None.
            switch (e.SystemKey)
            {
                case Key.F4:
                    keys = System.Windows.Forms.Keys.F4;
                    break;
                case Key.LeftShift:
                    keys = System.Windows.Forms.Keys.ShiftKey;
                    break;
                case Key.RightShift:
                    keys = System.Windows.Forms.Keys.ShiftKey;
                    break;
                case Key.LeftAlt:
                    keys = System.Windows.Forms.Keys.Alt;
                    break;
                case Key.RightAlt:
                    keys = System.Windows.Forms.Keys.Alt;
                    break;
                case Key.RightCtrl:
                    break;
                case Key.LeftCtrl:
                    break;
            }
            // For a key listed here, e.Key overrides what the SystemKey switch found. While Alt is
            // held, e.Key is Key.System and matches nothing, so the earlier value stays. For
            // example, Ctrl+Z yields Control and Z.
            switch (e.Key)
            {
                case Key.Up:
                    keys = System.Windows.Forms.Keys.Up;
                    break;
                case Key.Down:
                    keys = System.Windows.Forms.Keys.Down;
                    break;
                case Key.Left:
                    keys = System.Windows.Forms.Keys.Left;
                    break;
                case Key.Right:
                    keys = System.Windows.Forms.Keys.Right;
                    break;
                case Key.Space:
                    keys = System.Windows.Forms.Keys.Space;
                    break;
                case Key.Enter:
                    keys = System.Windows.Forms.Keys.Return;
                    break;
                case Key.C:
                    keys = System.Windows.Forms.Keys.C;
                    break;
                case Key.V:
                    keys = System.Windows.Forms.Keys.V;
                    break;
                case Key.N:
                    keys = System.Windows.Forms.Keys.N;
                    break;
                case Key.O:
                    keys = System.Windows.Forms.Keys.O;
                    break;
                case Key.S:
                    keys = System.Windows.Forms.Keys.S;
                    break;
                case Key.Q:
                    keys = System.Windows.Forms.Keys.Q;
                    break;
                case Key.Z:
                    keys = System.Windows.Forms.Keys.Z;
                    break;
                case Key.Y:
                    keys = System.Windows.Forms.Keys.Y;
                    break;
                case Key.X:
                    keys = System.Windows.Forms.Keys.X;
                    break;
                case Key.A:
                    keys = System.Windows.Forms.Keys.A;
                    break;
                case Key.D:
                    keys = System.Windows.Forms.Keys.D;
                    break;
                case Key.I:
                    keys = System.Windows.Forms.Keys.I;
                    break;
                case Key.T:
                    keys = System.Windows.Forms.Keys.T;
                    break;
                case Key.E:
                    keys = System.Windows.Forms.Keys.E;
                    break;
                case Key.L:
                    keys = System.Windows.Forms.Keys.L;
                    break;
                case Key.OemMinus:
                    keys = System.Windows.Forms.Keys.OemMinus;
                    break;
                case Key.OemPlus:
                    keys = System.Windows.Forms.Keys.Oemplus;
                    break;
                case Key.Oem4:
                    keys = System.Windows.Forms.Keys.OemOpenBrackets;
                    break;
                case Key.Oem6:
                    keys = System.Windows.Forms.Keys.OemCloseBrackets;
                    break;
                case Key.Back:
                    keys = System.Windows.Forms.Keys.Back;
                    break;
            }

            // The owner handle is expected to belong to a MainForm. If it does not, mainForm will
            // be null.
            WindowInteropHelper wnd = new WindowInteropHelper(this);
            MainForm mainForm = System.Windows.Forms.Control.FromHandle(wnd.Owner) as MainForm;
            // The three-argument form is used only for Ctrl+Shift with a listed key: Ctrl+Shift+Z
            // sends Control, ShiftKey and Z. Shift alone with a key sends ShiftKey and the key.
            if (preKeys == System.Windows.Forms.Keys.Control && keys != System.Windows.Forms.Keys.None && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                mainForm.ProcessKeyDown(preKeys, System.Windows.Forms.Keys.ShiftKey, keys);
            else
                mainForm.ProcessKeyDown(preKeys, keys);

            // Marking the event handled stops the key from reaching the panel's own controls.
            e.Handled = true;
        }


        private void layerWarp_Activated(object sender, EventArgs e)
        {
            // Each time this window is activated, the owning MainForm is asked to ShowSelection.
            // Like the key handler, this expects the owner to be a MainForm.
            WindowInteropHelper wnd = new WindowInteropHelper(this);
            MainForm mainForm = System.Windows.Forms.Control.FromHandle(wnd.Owner) as MainForm;
            mainForm.ShowSelection();
        }



        private void btnTransfromToBitmapLayer_Click(object sender, RoutedEventArgs e)
        {
            // Converts only when the selected layer is a text layer; the popup closes either way.
            if (canvas.Document.SelectedLayer is Framework.TextLayer)
            {
                canvas.Document.SetCurrentLayerToBitmapLayer();
            }
            Pop.IsOpen = false;
        }
        #endregion
    }
}
