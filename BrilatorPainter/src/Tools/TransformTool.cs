/*
 * Lets the user move, scale, rotate, flip and four-corner distort either the current selection or
 * the non-empty area of the current layer. On activation the pixels are cut into contentSurface,
 * with an untouched copy kept in oldSurface, and the GraphicsPath tranQuadPath tracks where the
 * four corners now sit. Hovering picks a TransformType and cursor from the pointer's position
 * relative to that quad, and pressing records start values. Each drag step then rebuilds the path,
 * restores the background, blanks the source area through moveMask and redraws scaleSurface,
 * either with a three-point GDI+ DrawImage or with the native GetPerspective call. Undo and Redo
 * toggle once between the untransformed and transformed state, and deactivation commits the
 * touched areas as one edit and frees the surfaces.
 */
using System;
using System.Linq;
using Brilator.Painter.Framework;
using System.Drawing;
using System.Windows.Forms;
using Brilator.Painter.UI;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using MyLib;
using CommonLib;
using CommonLib.UI;

using MyLib.Pix32;
using Brilator.Painter.UI.WPFCtrl;


namespace Brilator.Painter.Tools
{
    /// <summary>
    /// Path points, contentBounds and scaleBounds are in layer coordinates, and adding the selected
    /// layer's ZeroPoint gives work-surface coordinates. That is why rectangles are shifted by
    /// ZeroPoint before Restore, pixel copies and drawing into WorkSurface, and shifted back before
    /// Invalidate.
    /// </summary>
    public class TransformTool : DrawingTool
    {
        /// <summary>
        /// Padding added around the quad's bounds before invalidating, so the 5x5 anchor squares
        /// and the outline drawn on the quad's edge are repainted as well.
        /// </summary>
        const int INFLATE_RECTANGLE = 10;
        /// <summary>
        /// Width of the hit band around the quad that counts as a scale grab. It is added to the
        /// half-side lengths in ComputeDistanceFomula and subtracted again in DetermineAffine to
        /// tell edge grabs from corner grabs.
        /// </summary>
        const int SCALE_DISTANCE = 15;
        const string AGG_PERSPECTIVE_LIBRARY = "PerspectiveDll";
        /// <summary>
        /// Native renderer used for every non-affine draw. It gets the destination surface, the
        /// source surface (both with stride times 4) and eight doubles holding the destination
        /// corners as x,y pairs in path order.
        /// </summary>
        [DllImport(AGG_PERSPECTIVE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetPerspective(IntPtr workSurface, int width, int height, int stride, IntPtr contentSurface, int swidth, int sheight, int sstride, double[] quad);

        /// <summary>
        /// contentSurface is the source that scaling resamples from and that mirrored scales flip.
        /// scaleSurface is the image actually drawn each step, and oldSurface is the untouched copy
        /// from which Undo rebuilds both.
        /// </summary>
        private MemorySurface contentSurface;
        private MemorySurface scaleSurface;
        private MemorySurface oldSurface;
        /// <summary>
        /// Size of scaleSurface and its place in layer coordinates. OnPenUp updates it after a
        /// scale drag, so the next drag measures from the new size.
        /// </summary>
        private Rectangle scaleBounds;
        /// <summary>
        /// Where the content was cut from, in layer coordinates. It stays fixed while dragging, is
        /// the area blanked through moveMask and is touched on commit.
        /// </summary>
        private Rectangle contentBounds;
        /// <summary>
        /// Starts equal to contentBounds and is then shifted by the layer's ZeroPoint, either in
        /// CutFromCurrentLayer or in GetClearMask.
        /// </summary>
        private Rectangle tranBounds;
        private LayerPanelCtrl layerPanel;
        private ToolBoxCtrl toolboxPanel;
        private MenuCtrl menuPanel;
        private Point mouseDownPoint;
        /// <summary>
        /// Pointer position at the previous move event; AdjustMovePath moves the quad by the
        /// difference from it.
        /// </summary>
        private Point lastPoint;
        private bool isPenDown = false;
        /// <summary>
        /// lastDragAngle is the pointer angle, in degrees around the quad's center, at which the
        /// last whole-degree step was taken. lastAngle is the total applied rotation, which % 360
        /// keeps between -360 and 360.
        /// </summary>
        private float lastDragAngle = 0;
        private float lastAngle = 0;
        /// <summary>
        /// In scale mode these side flags come from MathX.ScaleOrientation and flip the sign of
        /// drag distances. In distort mode the pair encodes which corner is being dragged (see
        /// DeterminePerpective).
        /// </summary>
        private bool landPositiveScale = false;
        private bool lengPositiveScale = false;
        /// <summary>
        /// Accumulated whole-pixel move offset, saved by Undo and put back by Redo.
        /// </summary>
        private float translateX;
        private float translateY;
        /// <summary>
        /// Mask the size of the work surface that marks the cut pixels; it is passed to
        /// Workspace.Clear or ClearTransform to blank the source area.
        /// </summary>
        private MemorySurface moveMask;

        System.Windows.Forms.Cursor rotateCursor;
        System.Windows.Forms.Cursor scaleLengCursor;
        System.Windows.Forms.Cursor scaleLandCursor;
        System.Windows.Forms.Cursor scalePCursor;
        System.Windows.Forms.Cursor scaleNCursor;

        private BlendFilter blendFilter = new BlendFilter();
        private bool isPerspective = false;
        private bool isFlipX = false;
        private bool isFlipY = false;
        /// <summary>
        /// Current operation, chosen on hover by DetermineTransformType and applied while the pen
        /// is down.
        /// </summary>
        private TransformType tType = TransformType.Move;
        /// <summary>
        /// Scratch matrix, reset before each use.
        /// </summary>
        private Matrix mx = new Matrix();
        /// <summary>
        /// isUndo is true after Undo until the next pen down or flip. isRedo is false only between
        /// Undo and the next Redo, pen down or flip, which makes Undo and Redo single-step toggles.
        /// </summary>
        private bool isUndo = false;
        /// <summary>
        /// Transform state captured by Undo and put back by Redo.
        /// </summary>
        private Rectangle oldScaleBounds;
        private Rectangle oldBounds;
        /// <summary>
        /// Scale factors relative to scaleBounds. A negative value means the drag crossed the
        /// opposite edge and the image is drawn mirrored.
        /// </summary>
        private double scaleXbound = 1;
        private double scaleYbound = 1;
        /// <summary>
        /// landAndLeng marks a corner grab that scales both axes. Otherwise isLandTrans picks the
        /// one axis an edge grab scales: true for width, false for height.
        /// </summary>
        private bool isLandTrans = true;
        private double oldXScale;
        private double oldYScale;
        private float oldLastDragAngle;
        private float oldLastAngle;
        private float oldTranslateX;
        private float oldTranslateY;
        private GraphicsPath oldGP;
        MemorySurface undoRedoSurface;
        private bool landAndLeng = true;
        /// <summary>
        /// Scratch corner array, always filled in path order: 0 top-left, 1 top-right, 2
        /// bottom-right, 3 bottom-left of the rectangle it is built from.
        /// </summary>
        private Point[] quadrilateral = new Point[4];
        private bool isRedo = true;
        /// <summary>
        /// Destination corners for GetPerspective as x0,y0,...,x3,y3, filled by
        /// GetPerspectivePoint.
        /// </summary>
        private double[] dstDPoint = new double[8];
        /// <summary>
        /// Current position of the four transformed corners in layer coordinates. Every hit test,
        /// redraw, bounds computation and commit reads it.
        /// </summary>
        private GraphicsPath tranQuadPath = new GraphicsPath();

        /// <summary>
        /// Set on activation and cleared on deactivation; exposed through IsDrawTransQuad.
        /// </summary>
        private bool isDrawTransQuad = false;
        Color tranColor = Color.Black;

        public ToolBoxCtrl ToolboxPanel { get { return toolboxPanel; } }
        public bool IsPerspective
        {
            get { return isPerspective; }
            set
            {
                // Turning perspective off first bakes any distortion into new axis-aligned
                // surfaces via PerspectiveToAffine. The affine modes draw from only three corners,
                // so they need a true rectangle to start from.
                isPerspective = value;
                if (!isPerspective)
                {
                    PerspectiveToAffine();
                    tType = TransformType.Move;

                }
                else
                {
                    tType = TransformType.Distort;
                }
            }
        }


        public TransformTool(LayerPanelCtrl layer, ToolBoxCtrl toolboxPanel, MenuCtrl menuPanel)
        {
            // Loads the five cursors from embedded resources and keeps the three UI panels. All
            // surfaces stay null until OnActivate cuts content.
            this.Cursor = new System.Windows.Forms.Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.Move.cur"));
            rotateCursor = new System.Windows.Forms.Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.Rotate.cur"));
            scaleLengCursor = new System.Windows.Forms.Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.ScaleLeng.cur"));
            scaleLandCursor = new System.Windows.Forms.Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.ScaleLand.cur"));
            scalePCursor = new System.Windows.Forms.Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.ScaleP.cur"));
            scaleNCursor = new System.Windows.Forms.Cursor(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.ScaleN.cur"));
            this.layerPanel = layer;
            this.toolboxPanel = toolboxPanel;
            this.menuPanel = menuPanel;
        }


        public void FlipX()
        {
            // Toggles isFlipX so Redo can reapply the flip, mirrors both working surfaces in place
            // and redraws through RefreshFlip. The quad's path itself does not change.
            isFlipX = !isFlipX;
            if (contentSurface != null)
            {
                contentSurface.FlipX();
            }
            if (scaleSurface != null)
            {
                scaleSurface.FlipX();
            }

            RefreshFlip();
        }

        public void FlipY()
        {
            // Vertical counterpart of FlipX, with the same toggle and redraw.
            isFlipY = !isFlipY;
            contentSurface.FlipY();
            scaleSurface.FlipY();
            RefreshFlip();

        }
        private unsafe void RefreshFlip()
        {
            // A flip counts as a new action, so any pending Undo/Redo step is dropped.
            if (isUndo)
            {
                isUndo = false;
            }
            if (!isRedo)
            {
                isRedo = true;
            }
            // The quad's bounds are shifted into work-surface coordinates for Restore, then back
            // to layer coordinates for the overlap test against contentBounds.
            Rectangle boundsWithTrans = Rectangle.Ceiling(tranQuadPath.GetBounds());
            boundsWithTrans.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            Workspace.Restore(boundsWithTrans);
            boundsWithTrans.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            //inteerset for contentBounds and boundsWithTrans
            if (!Rectangle.Intersect(contentBounds, boundsWithTrans).IsEmpty && moveMask != null)
            {
                // Restore can bring back pixels inside contentBounds, so when the restored
                // rectangle overlaps it the source area is blanked again through moveMask. Clear
                // is used when a selection exists, ClearTransform otherwise.
                if (!Workspace.Selection.IsEmpty)
                {
                    Workspace.Clear(moveMask, contentBounds);
                }
                else
                {
                    Workspace.ClearTransform(moveMask, contentBounds);
                }
            }

            boundsWithTrans.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;

            // Enum values ordered after Rotate take the native path, which places scaleSurface by
            // the four quad corners. The rest are redrawn by rotating lastAngle about the bounds'
            // center.
            if (tType > TransformType.Rotate)
            {
                GetPerspectivePoint(Workspace.Canvas.Document.SelectedLayer.ZeroPoint.X,
                    Workspace.Canvas.Document.SelectedLayer.ZeroPoint.Y);
                // Stride is multiplied by 4 for both surfaces, treating it as a count of 4-byte
                // pixels.
                GetPerspective((IntPtr)Workspace.WorkSurface.Scan0, Workspace.WorkSurface.Width, Workspace.WorkSurface.Height, Workspace.WorkSurface.Stride * 4,
                    (IntPtr)scaleSurface.Scan0, scaleSurface.Width, scaleSurface.Height, scaleSurface.Stride * 4, dstDPoint);

                boundsWithTrans = Rectangle.Ceiling(tranQuadPath.GetBounds());
            }
            else
            {
                // The affine branch draws into a transparent temporary surface the size of the
                // bounds. That surface is rotated by lastAngle about its center, with scaleSurface
                // centered at its scaleBounds size. SourceCopy after a transparent clear keeps
                // alpha as drawn before blendFilter composites it onto the work surface.
                MemorySurface tempSurface = new MemorySurface(boundsWithTrans.Size);
                using (Bitmap bmp = scaleSurface.CreateWrapperBitmap())
                using (Bitmap bmp1 = tempSurface.CreateWrapperBitmap())
                using (Graphics g = Graphics.FromImage(bmp1))
                {
                    PointF center = new PointF(boundsWithTrans.Width / 2f, boundsWithTrans.Height / 2f);
                    mx.Reset();
                    mx.RotateAt(lastAngle, center);
                    g.MultiplyTransform(mx);
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                    g.Clear(Color.Transparent);
                    g.DrawImage(bmp, center.X - scaleBounds.Width / 2, center.Y - scaleBounds.Height / 2, scaleBounds.Width, scaleBounds.Height);
                }
                blendFilter.Apply(tempSurface, boundsWithTrans.Location, Workspace.WorkSurface, boundsWithTrans);
                tempSurface.Dispose();

            }
            boundsWithTrans.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            // Padded so the outline and anchors are repainted, then the canvas is updated at once.
            boundsWithTrans.Inflate(INFLATE_RECTANGLE, INFLATE_RECTANGLE);
            Workspace.Invalidate(boundsWithTrans);
            Workspace.Update();
        }

        public override void OnActivate()
        {
            // Text layers can only be transformed after the user agrees to convert them to a
            // bitmap layer; declining leaves the tool inactive.
            if (Workspace.Canvas.IsTextLayerEdit())
            {
                if (System.Windows.Forms.DialogResult.Yes == MessageWindow.Show(Properties.Resources.TextNotEdit, Properties.Resources.MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    Workspace.Canvas.Document.SetCurrentLayerToBitmapLayer();
                }
                else
                {
                    return;
                }
            }

            // An opaque layer with no selection has nothing to cut, because CutFromCurrentLayer
            // would leave the surfaces null. The tool therefore stops here after marking the
            // toolbox's current tool as checked.
            if (Workspace.Canvas.Document.SelectedBitmapLayer.IsOpaqueLayer && Workspace.Selection.IsEmpty)
            {
                toolboxPanel.CurrentTool.IsChecked = true;              
                return;
            }
            // Surfaces left from an earlier activation are freed before cutting anew.
            if (contentSurface != null)
            {
                contentSurface.Dispose();
                contentSurface = null;
            }
            if (scaleSurface != null)
            {
                scaleSurface.Dispose();
                scaleSurface = null;
            }
            if (oldSurface != null)
            {
                oldSurface.Dispose();
                oldSurface = null;
            }
            //draw bitmap into selection's surface
            if (!Workspace.Selection.IsEmpty)
            {
                // Must run before CutFromCurrentLayer, which creates the surfaces from the
                // selection.
                Workspace.Selection.SyncSelection();
            }
            CutFromCurrentLayer();
            isDrawTransQuad = true;
            //hide seletion surface
            Workspace.Selection.Visible = false;
            EnableMenu(false);
            // Variables are reset after the cut and before ComputeDistanceFomula rebuilds the
            // hit-test lines from the new path. In the other order the lines would stay at zero.
            InitTransformVariable();
            ComputeDistanceFomula();
        }

        private void InitTransformVariable()
        {
            // Returns every drag, scale, rotate and flip variable to neutral: factors 1, angles
            // and offsets 0, corner-grab flags set.
            CLS = CRS = KR = KL = CR = CL = landDistance = lengDistance = 0;
            lastDragAngle = lastAngle = 0;
            scaleXbound = scaleYbound = 1;
            landPositiveScale = lengPositiveScale = false;
            isLandTrans = landAndLeng = true;
            translateX = translateY = 0;
            isFlipX = isFlipY = false;
        }
        /// <summary>
        /// update menu state
        /// </summary>
        private void EnableMenu(bool isEable)
        {
            // Every MenuItem under the effects menu is switched, plus the named commands. Entries
            // of any other type in that collection are left alone.
            foreach (var menuItem in menuPanel.EffectAllMenu.Items)
            {
                if (menuItem is System.Windows.Controls.MenuItem)
                {
                    (menuItem as System.Windows.Controls.MenuItem).IsEnabled = isEable;
                }
            }

            menuPanel.CurLyrIntensityCreateItem.IsEnabled = isEable;
            menuPanel.CurLyrTransparentCreateItem.IsEnabled = isEable;
            menuPanel.SelectAllItem.IsEnabled = isEable;
            menuPanel.SelectInverseItem.IsEnabled = isEable;
            menuPanel.ClearItem.IsEnabled = isEable;
            menuPanel.DeselectItem.IsEnabled = isEable;
            menuPanel.ResizeItem.IsEnabled = isEable;
            menuPanel.ChangePaperTextureItem.IsEnabled = isEable;
            menuPanel.ResetPaperTextureItem.IsEnabled = isEable;
            menuPanel.LanguageItem.IsEnabled = isEable;
        }
        /// <summary>
        /// Empty; the transform is committed in OnDeactivate instead.
        /// </summary>
        public override void CommitChanges()
        {
        }

        public override void OnDeactivate()
        {
            // Ends a transform: commits, frees the surfaces and the mask, re-enables menus, clears
            // the quad and shows the selection again.
            isDrawTransQuad = false;
            Workspace.Invalidate(contentBounds);
            Rectangle transBounds = Rectangle.Round(tranQuadPath.GetBounds());
            // The changed areas are committed as one edit unless the last action was an undo,
            // which already shows the untransformed state. Flips, 180-degree turns and distortions
            // can keep the bounds, so any area with content is committed.
            if (!contentBounds.IsEmpty || !transBounds.IsEmpty)
            {
                if (!isUndo)
                {
                    Workspace.BeginEdit();
                    Workspace.Touch(contentBounds);
                    if (!transBounds.IsEmpty)
                    {
                        Workspace.Touch(transBounds);
                    }
                    Workspace.EndEdit();
                }
            }
            if (contentSurface != null)
            {
                contentSurface.Dispose();
                contentSurface = null;
            }
            if (scaleSurface != null)
            {
                scaleSurface.Dispose();
                scaleSurface = null;
            }
            if (oldSurface != null)
            {
                oldSurface.Dispose();
                oldSurface = null;
            }

            if (moveMask != null)
            {
                moveMask.Dispose();
                moveMask = null;
            }
            EnableMenu(true);
            // transBounds was measured before the path is reset, so this padded area covers the
            // last drawn outline.
            transBounds.Inflate(INFLATE_RECTANGLE, INFLATE_RECTANGLE);
            Workspace.Invalidate(transBounds);
            tranQuadPath.Reset();
            // After an Undo the selection is kept; otherwise it is cleared.
            if (!isUndo)
            {
                Workspace.Selection.SelectNone();
            }
            Workspace.Selection.Visible = true;
        }
        /// <summary>
        /// cut canvas from current layer
        /// </summary>
        public void CutFromCurrentLayer()
        {
            // Previous surfaces are disposed without nulling the fields, because every branch
            // below reassigns them.
            if (contentSurface != null)
            {
                contentSurface.Dispose();
            }
            if (scaleSurface != null)
            {
                scaleSurface.Dispose();
            }
            // A selection is used when it is non-empty or hidden. One that is no more than 1 pixel
            // wide or tall falls through to the whole-layer case.
            if (!Workspace.Selection.IsEmpty || !Workspace.Selection.Visible)
            {
                Rectangle rect = Workspace.Selection.Bounds;
                if (rect.Width > 1 && Workspace.Selection.Bounds.Height > 1)
                {
                    // Two separate copies of the selected pixels are made (the resample source and
                    // the drawn image), plus oldSurface for Undo.
                    contentSurface = Workspace.Selection.CreateSelectedSurface();
                    scaleSurface = Workspace.Selection.CreateSelectedSurface();
                    oldSurface = contentSurface.Clone() as MemorySurface;

                    // All three rectangles start as the selection bounds, and the quad is built
                    // from them in corner order 0..3.
                    contentBounds = tranBounds
                        = scaleBounds = Workspace.Selection.Bounds;

                    tranQuadPath.Reset();
                    quadrilateral[0] = tranBounds.Location;
                    quadrilateral[1] = tranBounds.Location + new Size(tranBounds.Width, 0);
                    quadrilateral[2] = tranBounds.Location + new Size(tranBounds.Width, tranBounds.Height);
                    quadrilateral[3] = tranBounds.Location + new Size(0, tranBounds.Height);
                    tranQuadPath.AddPolygon(quadrilateral);
                    Rectangle rect1 = tranBounds;
                    rect1.Inflate(INFLATE_RECTANGLE, INFLATE_RECTANGLE);
                    Workspace.Invalidate(rect1);

                    // tranBounds moves into work-surface coordinates here; the whole-layer branch
                    // does the same inside GetClearMask.
                    tranBounds.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                    // The selection's own mask marks the source area to blank.
                    moveMask = new MemorySurface(Workspace.Selection.Mask.MaskSurface);
                    isUndo = false;
                    return;
                }
            }
            if (!Workspace.IsOpaqueLayer)
            {
                // Without a selection, the content is the smallest rectangle of the work surface
                // holding pixels other than Pixel.Empty. Its corner is converted to layer
                // coordinates by subtracting ZeroPoint.
                Rectangle nonEmptyRect = SurfaceHelper.FindNonemptyArea(Workspace.WorkSurface, Pixel.Empty);
                contentSurface = new MemorySurface(nonEmptyRect.Size);
                contentSurface.CopyFrom(Workspace.WorkSurface.SubSurface(nonEmptyRect));
                scaleSurface = contentSurface.Clone() as MemorySurface;
                oldSurface = contentSurface.Clone() as MemorySurface;
                contentBounds = tranBounds = scaleBounds
                    = new Rectangle(nonEmptyRect.X - Workspace.Canvas.Document.SelectedLayer.ZeroPoint.X,
                        nonEmptyRect.Y - Workspace.Canvas.Document.SelectedLayer.ZeroPoint.Y,
                        nonEmptyRect.Width, nonEmptyRect.Height);
                tranQuadPath.Reset();
                quadrilateral[0] = tranBounds.Location;
                quadrilateral[1] = tranBounds.Location + new Size(tranBounds.Width, 0);
                quadrilateral[2] = tranBounds.Location + new Size(tranBounds.Width, tranBounds.Height);
                quadrilateral[3] = tranBounds.Location + new Size(0, tranBounds.Height);
                tranQuadPath.AddPolygon(quadrilateral);
                Workspace.Invalidate(tranBounds);

                // With no selection mask, the mask is built from the cut pixels themselves.
                moveMask = GetClearMask(tranBounds);
                isUndo = false;
            }
            else
            {
                // An opaque layer without a usable selection leaves no content, and every pen
                // handler checks contentSurface for null and does nothing.
                scaleSurface = contentSurface = null;
            }
        }

        private unsafe MemorySurface GetClearMask(Rectangle rect)
        {
            // Shifts the tranBounds field into work-surface coordinates, where the content is
            // marked inside a mask the size of the work surface.
            tranBounds.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            MemorySurface mask = new MemorySurface(Workspace.WorkSurface.Size);
            // Starts as all Color.Black; positions of cut pixels are then set to Argb 255.
            mask.Fill(Pixel.FromColor(Color.Black));
            Surface subMask = mask.SubSurface(tranBounds);
            // Rows run in parallel, and each iteration reads and writes only its own row, so no
            // two touch the same pixels. A pixel whose four channels are all zero stays unmarked;
            // any non-zero channel marks it.
            System.Threading.Tasks.Parallel.For(0, contentSurface.Height, j =>
            {
                Pixel* lineCol = contentSurface[j];
                for (int i = 0; i < contentSurface.Width; i++)
                {
                    if (lineCol[i].B + lineCol[i].G + lineCol[i].R + lineCol[i].A != 0)
                    {
                        subMask[j][i].Argb = 255;
                    }
                }
            });
            return mask;
        }
        /// <summary>
        /// undo transformed bitmap
        /// </summary>
        public void Undo()
        {
            // Only the first Undo after a change acts. It sets isUndo so that repeats do nothing
            // until Redo or a new edit.
            if (isUndo == false)
            {
                // The saved area covers both the original place and the current quad, in
                // work-surface coordinates.
                oldScaleBounds = Rectangle.Round(tranQuadPath.GetBounds());
                Rectangle undoBounds = Rectangle.Union(contentBounds, oldScaleBounds);
                undoBounds.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;

                // The area is pulled into the work surface: negative X or Y is set to 0, any part
                // past the right or bottom edge is trimmed, and width and height never go below 0.
                if (undoBounds.X < 0)
                {
                    undoBounds.X = 0;
                    undoBounds.Width = undoBounds.Width + undoBounds.X;
                    if (undoBounds.Width < 0)
                    {
                        undoBounds.Width = 0;
                    }
                }
                if (undoBounds.X + undoBounds.Width > Workspace.WorkSurface.Width)
                {
                    undoBounds.Width = Workspace.WorkSurface.Width - undoBounds.X;
                    if (undoBounds.Width < 0)
                    {
                        undoBounds.Width = 0;
                    }
                }
                if (undoBounds.Y < 0)
                {
                    undoBounds.Y = 0;
                    undoBounds.Height = undoBounds.Height + undoBounds.Y;
                    if (undoBounds.Height < 0)
                    {
                        undoBounds.Height = 0;
                    }
                }
                if (undoBounds.Y + undoBounds.Height > Workspace.WorkSurface.Height)
                {
                    undoBounds.Height = Workspace.WorkSurface.Height - undoBounds.Y;
                    if (undoBounds.Height < 0)
                    {
                        undoBounds.Height = 0;
                    }
                }



                // The transformed pixels in this area are saved for Redo before Restore puts the
                // area back.
                undoRedoSurface = new MemorySurface(undoBounds.Size);
                undoRedoSurface.CopyFrom(Workspace.WorkSurface.SubSurface(undoBounds));
                oldBounds = undoBounds;
                Workspace.Restore(undoBounds);

                // The current quad is kept in oldGP and replaced by the original contentBounds
                // rectangle.
                oldGP = tranQuadPath.Clone() as GraphicsPath;
                tranQuadPath.Reset();
                quadrilateral[0] = contentBounds.Location;
                quadrilateral[1] = contentBounds.Location + new Size(contentBounds.Width, 0);
                quadrilateral[2] = contentBounds.Location + new Size(contentBounds.Width, contentBounds.Height);
                quadrilateral[3] = contentBounds.Location + new Size(0, contentBounds.Height);

                tranQuadPath.AddPolygon(quadrilateral);

                undoBounds.Inflate(INFLATE_RECTANGLE, INFLATE_RECTANGLE);
                undoBounds.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;

                Workspace.Invalidate(undoBounds);
                Workspace.Update();
                if (contentSurface != null)
                {
                    contentSurface.Dispose();
                }
                if (scaleSurface != null)
                {
                    scaleSurface.Dispose();
                }

                // Both surfaces are rebuilt unflipped and unscaled from oldSurface, which is why
                // Redo reapplies the recorded flips.
                contentSurface = new MemorySurface(oldSurface);
                scaleSurface = new MemorySurface(oldSurface);
                oldScaleBounds = scaleBounds;
                scaleBounds = contentBounds;

                // Current factors, angles and offsets are saved for Redo and reset to neutral,
                // then the hit-test lines are rebuilt for the restored rectangle.
                oldXScale = scaleXbound;
                oldYScale = scaleYbound;
                scaleXbound = scaleYbound = 1;
                oldLastDragAngle = lastDragAngle;
                oldLastAngle = lastAngle;
                lastDragAngle = lastAngle = 0;
                oldTranslateX = translateX;
                oldTranslateY = translateY;
                translateX = translateY = 0;

                ComputeDistanceFomula();
                isUndo = true;
                isRedo = false;
            }

        }
        /// <summary>
        /// redo transformed bitmap
        /// </summary>
        public void Redo()
        {
            // Acts only right after an Undo, when isRedo is false; any pen down or flip in between
            // sets it back to true.
            if (!isRedo)
            {
                tranQuadPath.Reset();
                // The saved quad and scale bounds come back, and the saved transformed pixels are
                // pasted at their work-surface location.
                tranQuadPath.AddPath(oldGP, false);
                scaleBounds = oldScaleBounds;
                if (undoRedoSurface != null)
                {
                    Workspace.WorkSurface.CopyFrom(undoRedoSurface, oldBounds.Location);
                    undoRedoSurface.Dispose();
                    undoRedoSurface = null;
                    // oldBounds is moved to layer coordinates for the invalidation below.
                    oldBounds.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                }

                // Undo rebuilt the surfaces from oldSurface, so flips recorded in isFlipX and
                // isFlipY are applied again.
                if (isFlipX)
                {
                    contentSurface.FlipX();
                    scaleSurface.FlipX();
                }
                if (isFlipY)
                {
                    contentSurface.FlipY();
                    scaleSurface.FlipY();
                }
                scaleXbound = oldXScale;
                scaleYbound = oldYScale;
                lastDragAngle = oldLastDragAngle;
                lastAngle = oldLastAngle;
                translateX = oldTranslateX;
                translateY = oldTranslateY;
                oldBounds.Inflate(INFLATE_RECTANGLE, INFLATE_RECTANGLE);
                Workspace.Invalidate(oldBounds);
                Workspace.Update();
                ComputeDistanceFomula();
                isUndo = false;
                isRedo = true;
            }
        }

        public override void OnMouseDoubleClick(MouseEventArgs e, Framework.PenState penState)
        {
            // A left double-click while in Move marks the toolbox's current tool as checked, and
            // any drag ends.
            if (e.Button == MouseButtons.Left && Workspace.CheckEditable() && contentSurface != null)
            {
                if (tType == TransformType.Move)
                {
                    toolboxPanel.CurrentTool.IsChecked = true;
                }
                isPenDown = false;
            }
            base.OnMouseDoubleClick(e, penState);
        }

        public override void OnPenDown(MouseEventArgs e, Framework.PenState penState)
        {
            // Starts a drag. A new drag discards any pending Undo/Redo, and the start values the
            // chosen mode needs are recorded.
            if (e.Button == MouseButtons.Left && Workspace.CheckEditable() && contentSurface != null)
            {
                isPenDown = true;
                if (isUndo)
                {
                    isUndo = false;
                }
                if (!isRedo)
                {
                    isRedo = true;
                }
                // Rotation starts from the pointer's angle, in degrees, around the center of the
                // quad's bounds; AdjustRotatePath measures later angles against it.
                if (tType == TransformType.Rotate)
                {
                    RectangleF rect = tranQuadPath.GetBounds();
                    lastDragAngle = MathX.RadianToDegree((float)(Math.Atan2(penState.Y - (rect.Y + rect.Height / 2),
                        penState.X - (rect.X + rect.Width / 2))));
                }
                else if (tType == TransformType.Scale)
                {
                    // For each axis that will change, scaling records the constant of the line
                    // through the press point with that axis's slope. GetScalePara later measures
                    // the drag as the pointer's distance from these lines.
                    if (landAndLeng)
                    {
                        CRS = ComputeStartConstant(penState.LocationPoint, KR);
                        CLS = ComputeStartConstant(penState.LocationPoint, KL);
                    }
                    else if (isLandTrans)
                    {
                        CLS = ComputeStartConstant(penState.LocationPoint, KL);
                    }
                    else
                    {
                        CRS = ComputeStartConstant(penState.LocationPoint, KR);
                    }
                }
            }
            mouseDownPoint = penState.LocationPoint;
        }

        public override void OnPenMove(MouseEventArgs e, Framework.PenState penState)
        {
            // While pressed, each move applies one step of the current mode; otherwise it only
            // picks the mode and cursor for the position. lastPoint is updated after either, so
            // AdjustMovePath always sees the offset since the previous event.
            if (contentSurface != null)
            {
                if (isPenDown)
                {
                    switch (tType)
                    {
                        // Perspective does nothing on drag. Skew and Distort both move the single
                        // corner chosen on hover.
                        case TransformType.Perspective:
                            break;
                        case TransformType.Move:
                            AdjustMovePath(penState);
                            break;
                        case TransformType.Scale:
                            // Holding Shift keeps the aspect ratio.
                            if ((Control.ModifierKeys & Keys.Shift) != 0)
                            {
                                AdjustScalePath(penState, true);
                            }
                            else
                            {
                                AdjustScalePath(penState, false);
                            }
                            break;
                        case TransformType.Rotate:
                            System.Windows.Forms.Cursor.Current = rotateCursor;
                            AdjustRotatePath(penState);
                            break;
                        case TransformType.Skew:
                            AdjustDistortPath(penState);
                            break;
                        case TransformType.Distort:
                            AdjustDistortPath(penState);
                            break;
                        default:
                            break;
                    }
                }
                else//!isPenDown,Judge transformType
                {
                    DetermineTransformType(penState);
                }
                lastPoint = penState.LocationPoint;
            }
        }

        public override void OnPenUp(MouseEventArgs e, Framework.PenState penState)
        {
            // Ends a drag and rebuilds the hit-test lines for the new quad; after a scale it also
            // folds the factors into scaleBounds.
            if (isPenDown && e.Button == MouseButtons.Left && contentSurface != null)
            {
                isPenDown = false;
                ComputeDistanceFomula();
                if (tType == TransformType.Scale)
                {
                    // The scaled size is centered on the center of the quad's bounds. Example:
                    // scaleBounds 100x50 with factors 1.5 and -0.4 becomes 150x20. A size that
                    // truncates to 0 becomes 1.
                    Rectangle rect = Rectangle.Ceiling(tranQuadPath.GetBounds());
                    PointF center = new PointF(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f);
                    int width = Math.Abs((int)(scaleBounds.Width * (float)scaleXbound));
                    int height = Math.Abs((int)(scaleBounds.Height * (float)scaleYbound));
                    if (width == 0) width++;
                    if (height == 0) height++;
                    scaleBounds.Size = new Size(width, height);
                    scaleBounds.Location = new Point((int)(center.X - scaleBounds.Width / 2), (int)(center.Y - scaleBounds.Height / 2));

                    // A negative factor means the drag passed the opposite edge. contentSurface is
                    // mirrored to match what was drawn, and the side flag is toggled so the next
                    // drag's signs follow the mirrored edges.
                    if (scaleXbound < 0)
                    {
                        landPositiveScale = !landPositiveScale;
                        contentSurface.FlipX();
                    }
                    if (scaleYbound < 0)
                    {
                        lengPositiveScale = !lengPositiveScale;
                        contentSurface.FlipY();
                    }

                }
            }

        }
        private unsafe void AdjustMovePath(Framework.PenState penState)
        {
            // Moves by whole pixels since the previous event. Example: lastPoint (10,10) and
            // pointer (14.6, 8.2) give an offset of (4, -2), which is also added to translateX and
            // translateY.
            mx.Reset();
            mx.Translate((int)penState.X - lastPoint.X, (int)penState.Y - lastPoint.Y);

            translateX += (int)penState.X - lastPoint.X;
            translateY += (int)penState.Y - lastPoint.Y;
            // rect holds the bounds from before the move; it is used for invalidation and for
            // Restore of the old area.
            Rectangle rect = Rectangle.Ceiling(tranQuadPath.GetBounds());
            rect.Inflate(INFLATE_RECTANGLE, INFLATE_RECTANGLE);
            Workspace.Invalidate(rect);
            tranQuadPath.Transform(mx);
            rect.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            Workspace.Restore(rect);
            rect.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            //inteerset for contentBounds and boundsWithTrans
            if (!Rectangle.Intersect(contentBounds, rect).IsEmpty && moveMask != null)
            {
                // Same overlap rule as in RefreshFlip: the source area is blanked again if the
                // restored area touched it.
                if (!Workspace.Selection.IsEmpty)
                {
                    Workspace.Clear(moveMask, contentBounds);
                }
                else
                {
                    Workspace.ClearTransform(moveMask, contentBounds);
                }
            }

            rect = Rectangle.Ceiling(tranQuadPath.GetBounds());
            rect.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;

            // In perspective mode the quad may have any four corners, so it goes through the
            // native call. Otherwise DrawImage maps scaleSurface onto the parallelogram given by
            // corners 0, 1 and 3 (upper-left, upper-right, lower-left), and the fourth corner
            // follows from them.
            if (isPerspective)
            {
                GetPerspectivePoint(Workspace.Canvas.Document.SelectedLayer.ZeroPoint.X,
                    Workspace.Canvas.Document.SelectedLayer.ZeroPoint.Y);
                GetPerspective((IntPtr)Workspace.WorkSurface.Scan0, Workspace.WorkSurface.Width, Workspace.WorkSurface.Height, Workspace.WorkSurface.Stride * 4,
                   (IntPtr)scaleSurface.Scan0, scaleSurface.Width, scaleSurface.Height, scaleSurface.Stride * 4, dstDPoint);
            }
            else
            {
                // Zero-width or zero-height bounds skip drawing.
                if (rect.Size.Height != 0 && rect.Size.Width != 0)
                using (Bitmap bmp = scaleSurface.CreateWrapperBitmap())
                using (Bitmap bmp1 = Workspace.WorkSurface.CreateWrapperBitmap())
                using (Graphics g = Graphics.FromImage(bmp1))
                {
                    PointF[] pts = new PointF[3];
                    pts[0] = tranQuadPath.PathPoints[0] + (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                    pts[1] = tranQuadPath.PathPoints[1] + (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                    pts[2] = tranQuadPath.PathPoints[3] + (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;

                    g.DrawImage(bmp, pts);
                }
            }
            rect.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            rect.Inflate(INFLATE_RECTANGLE, INFLATE_RECTANGLE);
            Workspace.Invalidate(rect);
        }

        private void AdjustScalePath(Framework.PenState penState, bool isSameScale)
        {
            double xCenter, yCenter, xDistance, yDistance;
            // Rebuilds the quad as a rectangle of the new size around the center from
            // GetScalePara, then rotates it by lastAngle about that center so any earlier rotation
            // is kept.
            GetScalePara(penState, isSameScale, out xCenter, out yCenter, out xDistance, out yDistance);
            Rectangle rect = Rectangle.Ceiling(tranQuadPath.GetBounds());
            rect.Inflate(INFLATE_RECTANGLE, INFLATE_RECTANGLE);
            Workspace.Invalidate(rect);

            Rectangle newBounds = scaleBounds;
            // Example: scaleBounds 100 wide with xDistance -130 gives width |(-30)| = 30 and a
            // negative scaleXbound, so the image is mirrored. A width of 0 is raised to 1 so the
            // surface can be created.
            newBounds.Location = new Point((int)(xCenter - Math.Abs((int)(xDistance + scaleBounds.Width)) / 2),
                (int)(yCenter - Math.Abs((int)(yDistance + scaleBounds.Height)) / 2));
            int width = Math.Abs((int)(xDistance + scaleBounds.Width));
            int height = Math.Abs((int)(yDistance + scaleBounds.Height));
            if (width == 0) width = 1;
            if (height == 0) height = 1;
            newBounds.Size = new Size(width, height);

            tranQuadPath.Reset();
            quadrilateral[0] = newBounds.Location;
            quadrilateral[1] = newBounds.Location + new Size(newBounds.Width, 0);
            quadrilateral[2] = newBounds.Location + new Size(newBounds.Width, newBounds.Height);
            quadrilateral[3] = newBounds.Location + new Size(0, newBounds.Height);
            tranQuadPath.AddPolygon(quadrilateral);
            mx.Reset();
            mx.RotateAt(lastAngle, new PointF((float)xCenter, (float)yCenter));
            tranQuadPath.Transform(mx);

            rect.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            Workspace.Restore(rect);
            rect.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            //inteerset for contentBounds and boundsWithTrans
            if (!Rectangle.Intersect(contentBounds, rect).IsEmpty && moveMask != null)
            {
                if (!Workspace.Selection.IsEmpty)
                {
                    Workspace.Clear(moveMask, contentBounds);
                }
                else
                {
                    Workspace.ClearTransform(moveMask, contentBounds);
                }
            }

            rect = Rectangle.Ceiling(tranQuadPath.GetBounds());
            rect.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            if (newBounds.Size.Height != 0 && newBounds.Size.Width != 0)
            {
                // scaleSurface is rebuilt at the new size from contentSurface on every step, so
                // each step resamples the same source rather than an earlier result.
                scaleSurface.Dispose();
                scaleSurface = new MemorySurface(newBounds.Size);
                Surface.Resample(contentSurface, scaleSurface);
                if (scaleXbound < 0)
                {
                    scaleSurface.FlipX();
                }
                if (scaleYbound < 0)
                {
                    scaleSurface.FlipY();
                }
                using (Bitmap bmp = scaleSurface.CreateWrapperBitmap())
                using (Bitmap bmp1 = Workspace.WorkSurface.CreateWrapperBitmap())
                using (Graphics g = Graphics.FromImage(bmp1))
                {
                    PointF[] pts = new PointF[3];
                    pts[0] = tranQuadPath.PathPoints[0] + (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                    pts[1] = tranQuadPath.PathPoints[1] + (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                    pts[2] = tranQuadPath.PathPoints[3] + (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                    g.DrawImage(bmp, pts);
                }
            }
            rect.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            Workspace.Invalidate(rect);
            // The new bounds are also invalidated with a 20-pixel pad.
            newBounds.Inflate(20, 20);
            Workspace.Invalidate(newBounds);
        }

        private void GetScalePara(Framework.PenState penState, bool isSameScale, out double xCenter, out double yCenter, out double xDistance, out double yDistance)
        {
            // Turns the pointer's distance from the press lines into signed size changes, updates
            // scaleXbound and scaleYbound, sets the cursor and finds the new center. xDistance is
            // the width change, measured against the line of slope KL; yDistance is the height
            // change, measured against slope KR.
            xCenter = yCenter = 0;
            double ck1 = 0, ck2 = 0;
            xDistance = yDistance = 0;
            if (landAndLeng)
            {

                if ((lengPositiveScale && landPositiveScale) || (!lengPositiveScale && !landPositiveScale))
                {
                    System.Windows.Forms.Cursor.Current = scaleNCursor;
                }
                else
                {
                    System.Windows.Forms.Cursor.Current = scalePCursor;
                }


                // The sign of each change comes from the side flag set on hover combined with the
                // side of the press line the pointer is on now. Matching values give a positive
                // distance.
                xDistance = (landPositiveScale ? -1 : 1) * (ScaleOrientation(penState.LocationPoint, KL, CLS) ? -1 : 1) * (float)ScaleDistance(penState.LocationPoint, KL, CLS);
                yDistance = (lengPositiveScale ? -1 : 1) * (ScaleOrientation(penState.LocationPoint, KR, CRS) ? -1 : 1) * (float)ScaleDistance(penState.LocationPoint, KR, CRS);

                // Shift keeps the aspect ratio and the area the free drag would give. Example:
                // 200x100 with xDistance 100 and yDistance -50 gives an area of 300*50 = 15000, a
                // height of sqrt(15000/2) ≈ 86.6 and a width ≈ 173.2. The changes become about
                // -26.8 and -13.4.
                if (isSameScale)
                {
                    float scaleAngle = (float)scaleBounds.Width / (float)scaleBounds.Height;
                    float xyDis = ((float)xDistance + scaleBounds.Width) * ((float)yDistance + scaleBounds.Height);
                    yDistance = (yDistance + scaleBounds.Height > 0 ? 1 : -1) * Math.Sqrt(Math.Abs(xyDis) / scaleAngle);
                    xDistance = (xDistance + scaleBounds.Width > 0 ? 1 : -1) * Math.Abs(yDistance) * scaleAngle;
                    yDistance = yDistance - scaleBounds.Height;
                    xDistance = xDistance - scaleBounds.Width;
                }

                // The factor is the new size over the old. Example: width 200 with xDistance -50
                // gives 0.75.
                scaleXbound = ((float)xDistance + scaleBounds.Width) / scaleBounds.Width;
                scaleYbound = ((float)yDistance + scaleBounds.Height) / scaleBounds.Height;

                // ck1 and ck2 are MathX.ComputeParallelConstant results from the centerline
                // constants and half the signed changes. Their intersection, from
                // MathX.ComputePerpendicularIntersectionPoint, becomes the new center.
                ck1 = MathX.ComputeParallelConstant(KL, CL, (landPositiveScale ? -1 : 1) * xDistance / 2, true);
                ck2 = MathX.ComputeParallelConstant(KR, CR, (lengPositiveScale ? -1 : 1) * yDistance / 2, true);
            }
            else if (isLandTrans)
            {
                // An edge grab changes one axis only: the other factor is 1 and its centerline
                // constant is reused unchanged.
                System.Windows.Forms.Cursor.Current = scaleLandCursor;

                xDistance = (landPositiveScale ? -1 : 1) * (ScaleOrientation(penState.LocationPoint, KL, CLS) ? -1 : 1) * (float)ScaleDistance(penState.LocationPoint, KL, CLS);
                scaleXbound = ((float)xDistance + scaleBounds.Width) / scaleBounds.Width;
                scaleYbound = 1;

                ck1 = MathX.ComputeParallelConstant(KL, CL, (landPositiveScale ? -1 : 1) * xDistance / 2, true);
                ck2 = CR;
            }
            else
            {
                System.Windows.Forms.Cursor.Current = scaleLengCursor;

                yDistance = (lengPositiveScale ? -1 : 1) * (ScaleOrientation(penState.LocationPoint, KR, CRS) ? -1 : 1) * (float)ScaleDistance(penState.LocationPoint, KR, CRS);
                scaleXbound = 1;
                scaleYbound = ((float)yDistance + scaleBounds.Height) / scaleBounds.Height;
                ck1 = CL;
                ck2 = MathX.ComputeParallelConstant(KR, CR, (lengPositiveScale ? -1 : 1) * yDistance / 2, true);
            }

            MathX.ComputePerpendicularIntersectionPoint(KL, ck1,
                KR, ck2, out xCenter, out yCenter);
        }
        private void AdjustRotatePath(Framework.PenState penState)
        {
            // Rotates about the center of the bounds by whole degrees only. Example: lastDragAngle
            // 10 and pointer angle 13.7 give elapse 3.7, a 3-degree step, and a new lastDragAngle
            // of 13, so the 0.7 carries into the next step. Under 1 degree nothing turns, but the
            // area is still redrawn.
            Rectangle rect = Rectangle.Round(tranQuadPath.GetBounds());
            PointF center = new PointF(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f);
            float ang = MathX.RadianToDegree((float)Math.Atan2(penState.Y - center.Y, penState.X - center.X));
            float elapse = ang - lastDragAngle;
            float resultAngle = 0;
            if (Math.Abs(elapse) >= 1)
            {
                int angleInt = (int)Math.Truncate(elapse);
                resultAngle = (float)MathX.Wrap(angleInt, 360);
                lastDragAngle = ang - (elapse - angleInt);

            }
            mx.Reset();
            mx.RotateAt(resultAngle, center);
            tranQuadPath.Transform(mx);
            lastAngle = (lastAngle + resultAngle) % 360;

            // Old and new bounds are padded by 25 here rather than INFLATE_RECTANGLE, both for
            // invalidation and for the restored area.
            Rectangle rect1 = rect;
            rect1.Inflate(25, 25);

            rect.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            Workspace.Invalidate(rect1);
            rect.Inflate(25, 25);
            Workspace.Restore(rect);
            rect.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            //inteerset for contentBounds and boundsWithTrans
            if (!Rectangle.Intersect(contentBounds, rect).IsEmpty && moveMask != null)
            {
                if (!Workspace.Selection.IsEmpty)
                {
                    Workspace.Clear(moveMask, contentBounds);
                }
                else
                {
                    Workspace.ClearTransform(moveMask, contentBounds);
                }

            }

            rect1 = Rectangle.Ceiling(tranQuadPath.GetBounds());
            rect1.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            // Draws through the same three-corner mapping as AdjustMovePath, skipped for empty
            // bounds.
            if (rect1.Size.Height != 0 && rect1.Size.Width != 0)
            using (Bitmap bmp = scaleSurface.CreateWrapperBitmap())
            using (Bitmap bmp1 = Workspace.WorkSurface.CreateWrapperBitmap())
            using (Graphics g = Graphics.FromImage(bmp1))
            {
                PointF[] pts = new PointF[3];
                pts[0] = tranQuadPath.PathPoints[0] + (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                pts[1] = tranQuadPath.PathPoints[1] + (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                pts[2] = tranQuadPath.PathPoints[3] + (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
                g.DrawImage(bmp, pts);
            }
            
            Workspace.Invalidate(rect1);
            rect1.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            rect1.Inflate(25, 25);
            Workspace.Invalidate(rect1);
        }

        private void DetermineTransformType(Framework.PenState penState)
        {
            // Inside the quad means Move. Outside it, affine mode tests for a scale or rotate
            // grab, and perspective mode looks for a nearby corner and sets Distort.
            if (tranQuadPath.IsVisible(penState.LocationPoint))
            {
                tType = TransformType.Move;
            }
            else
            {
                if (!isPerspective)
                {

                    DetermineAffine(penState);
                }
                else
                {
                    DeterminePerpective(penState);
                    tType = TransformType.Distort;
                }
            }

        }

        private void DetermineAffine(Framework.PenState penState)
        {
            // rightDistance is the distance to the centerline parallel to edge 0-1; the local
            // landDistance is the distance to the centerline parallel to edge 1-2. Example: box
            // (0,0)-(100,60) with slopes 0 and infinity gives fields 45 and 65. Pointer (108,30)
            // has distances 0 and 58, which is in the scale band. At (120,30), 70 exceeds 65.
            double rightDistance = ScaleDistance(penState.LocationPoint, KR, CR);
            double landDistance = ScaleDistance(penState.LocationPoint, KL, CL);
            if (rightDistance < this.landDistance && landDistance < this.lengDistance)
            {
                lengPositiveScale = ScaleOrientation(penState.LocationPoint, KR, CR);
                landPositiveScale = ScaleOrientation(penState.LocationPoint, KL, CL);
                landAndLeng = false;

                // Within 10 pixels of any corner, the grab is a two-axis corner grab, with the
                // diagonal cursor chosen by whether the side flags agree.
                foreach (PointF p in tranQuadPath.PathPoints)
                {
                    if (Distance(penState.LocationPoint, p) < 10)
                    {
                        landAndLeng = true;
                        if ((lengPositiveScale && landPositiveScale) || (!lengPositiveScale && !landPositiveScale))
                        {
                            System.Windows.Forms.Cursor.Current = scaleNCursor;
                        }
                        else
                        {
                            System.Windows.Forms.Cursor.Current = scalePCursor;
                        }
                    }
                }
                // Otherwise one axis is chosen by which band edge is near. Being far from the 0-1
                // centerline but inside the other band picks height (isLandTrans false), and the
                // reverse picks width. Where neither holds, isLandTrans keeps its last value. This
                // step and the Rotate choice are skipped while tType is still Move from the
                // previous hover.
                if (!landAndLeng && tType != TransformType.Move)
                {
                    if (rightDistance > this.landDistance - SCALE_DISTANCE && landDistance < this.lengDistance - SCALE_DISTANCE)
                    {
                        isLandTrans = false;
                        System.Windows.Forms.Cursor.Current = scaleLengCursor;
                    }
                    else if (rightDistance < this.landDistance - SCALE_DISTANCE && landDistance > this.lengDistance - SCALE_DISTANCE)
                    {
                        isLandTrans = true;
                        System.Windows.Forms.Cursor.Current = scaleLandCursor;
                    }

                }
                tType = TransformType.Scale;
            }
            else if (tType != TransformType.Move)
            {
                tType = TransformType.Rotate;
                System.Windows.Forms.Cursor.Current = rotateCursor;
            }
        }

        private void DeterminePerpective(Framework.PenState penState)
        {
            // Maps the corner within 10 pixels to the flag pair AdjustDistortPath reads: corner 0
            // both false, 1 leng true/land false, 2 both true, 3 leng false/land true. Corners are
            // checked in order 2, 3, 0, 1, and if none is near the flags keep their previous
            // values.
            if (tranQuadPath.PointCount >= 4)
            {
                if (Distance(penState.LocationPoint, tranQuadPath.PathPoints[2]) < 10)
                {
                    lengPositiveScale = true;
                    landPositiveScale = true;
                }
                else if (Distance(penState.LocationPoint, tranQuadPath.PathPoints[3]) < 10)
                {
                    lengPositiveScale = false;
                    landPositiveScale = true;
                }
                else if (Distance(penState.LocationPoint, tranQuadPath.PathPoints[0]) < 10)
                {
                    lengPositiveScale = false;
                    landPositiveScale = false;
                }
                else if (Distance(penState.LocationPoint, tranQuadPath.PathPoints[1]) < 10)
                {
                    lengPositiveScale = true;
                    landPositiveScale = false;
                }
            }
        }

        private bool IsPathEqualContentRect()
        {
            // True when corners 0-3 sit exactly on contentBounds' corners in path order, or when
            // the path has fewer than four points. The comparison is exact on float coordinates.
            if (tranQuadPath.PointCount >= 4)
            {
                if (contentBounds.Location.X == tranQuadPath.PathPoints[0].X)
                {
                    if (contentBounds.Location.Y == tranQuadPath.PathPoints[0].Y)
                    {
                        if (contentBounds.Location.X + contentBounds.Width == tranQuadPath.PathPoints[1].X)
                        {
                            if (contentBounds.Location.Y == tranQuadPath.PathPoints[1].Y)
                            {
                                if (contentBounds.Location.X + contentBounds.Width == tranQuadPath.PathPoints[2].X)
                                {
                                    if (contentBounds.Location.Y + contentBounds.Height == tranQuadPath.PathPoints[2].Y)
                                    {
                                        if (contentBounds.Location.X == tranQuadPath.PathPoints[3].X)
                                        {
                                            if (contentBounds.Location.Y + contentBounds.Height == tranQuadPath.PathPoints[3].Y)
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }
            return true;
        }

        public unsafe void PerspectiveToAffine()
        {
            // Bakes the distorted quad into new pixels. A transparent surface the size of the
            // quad's bounds receives scaleSurface via GetPerspective, with corners offset by minus
            // the bounds' location so they land inside it. Both working surfaces are then replaced
            // by copies, while oldSurface is kept, so Undo still returns to the content as first
            // cut.
            if (contentSurface == null)
            {
                return;
            }
            if (IsPathEqualContentRect())
            {
                return;
            }
            Rectangle nonEmptyRect = Rectangle.Ceiling(tranQuadPath.GetBounds());
            MemorySurface tempSurface = new MemorySurface(nonEmptyRect.Size);
            scaleBounds = nonEmptyRect;
            using (Bitmap bmp = tempSurface.CreateWrapperBitmap())
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.FromArgb(0, 0, 0, 0));
                GetPerspectivePoint(-nonEmptyRect.Location.X, -nonEmptyRect.Location.Y);
                GetPerspective((IntPtr)tempSurface.Scan0, tempSurface.Width, tempSurface.Height, tempSurface.Stride * 4,
                    (IntPtr)scaleSurface.Scan0, scaleSurface.Width, scaleSurface.Height, scaleSurface.Stride * 4, dstDPoint);
            }
            if (contentSurface != null)
            {
                contentSurface.Dispose();
                contentSurface = null;
            }
            if (scaleSurface != null)
            {
                scaleSurface.Dispose();
                scaleSurface = null;
            }
            tranQuadPath.Reset();
            // AddRectangle gives the corners in the same 0..3 order the rest of the code indexes.
            tranQuadPath.AddRectangle(scaleBounds);
            contentSurface = tempSurface.Clone() as MemorySurface;
            scaleSurface = tempSurface.Clone() as MemorySurface;

            nonEmptyRect.Inflate(INFLATE_RECTANGLE, INFLATE_RECTANGLE);
            Workspace.Invalidate(nonEmptyRect);

        }
        private unsafe void AdjustDistortPath(Framework.PenState penState)
        {
            // Replaces the one corner chosen on hover with the pointer position, keeps the other
            // three and re-renders scaleSurface into the new quad. Corner order must stay 0..3,
            // because GetPerspectivePoint copies the corners in that order.
            Rectangle paintedBounds = Rectangle.Ceiling(tranQuadPath.GetBounds());
            paintedBounds.Inflate(INFLATE_RECTANGLE, INFLATE_RECTANGLE);
            Workspace.Invalidate(paintedBounds);

            // Flag pair to corner: both true gives 2, leng false/land true gives 3, both false
            // gives 0, leng true/land false gives 1. The other corners are read before Reset
            // empties the path.
            if (lengPositiveScale && landPositiveScale)
            {
                PointF[] points = new PointF[4];
                points[0] = tranQuadPath.PathPoints[0];
                points[1] = tranQuadPath.PathPoints[1];
                points[2] = penState.LocationPoint;
                points[3] = tranQuadPath.PathPoints[3];
                tranQuadPath.Reset();
                tranQuadPath.AddPolygon(points);
            }
            else if (!lengPositiveScale && landPositiveScale)
            {
                PointF[] points = new PointF[4];
                points[0] = tranQuadPath.PathPoints[0];
                points[1] = tranQuadPath.PathPoints[1];
                points[2] = tranQuadPath.PathPoints[2];
                points[3] = penState.LocationPoint;
                tranQuadPath.Reset();
                tranQuadPath.AddPolygon(points);
            }
            else if (!lengPositiveScale && !landPositiveScale)
            {
                PointF[] points = new PointF[4];
                points[0] = penState.LocationPoint;
                points[1] = tranQuadPath.PathPoints[1];
                points[2] = tranQuadPath.PathPoints[2];
                points[3] = tranQuadPath.PathPoints[3];
                tranQuadPath.Reset();
                tranQuadPath.AddPolygon(points);
            }
            else if (lengPositiveScale && !landPositiveScale)
            {
                PointF[] points = new PointF[4];
                points[0] = tranQuadPath.PathPoints[0];
                points[1] = penState.LocationPoint;
                points[2] = tranQuadPath.PathPoints[2];
                points[3] = tranQuadPath.PathPoints[3];
                tranQuadPath.Reset();
                tranQuadPath.AddPolygon(points);
            }


            paintedBounds.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            Workspace.Restore(paintedBounds);
            paintedBounds.Location -= (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            //inteerset for contentBounds and boundsWithTrans
            if (!Rectangle.Intersect(contentBounds, paintedBounds).IsEmpty && moveMask != null)
            {
                if (!Workspace.Selection.IsEmpty)
                {
                    Workspace.Clear(moveMask, contentBounds);
                }
                else
                {
                    Workspace.ClearTransform(moveMask, contentBounds);
                }

            }

            paintedBounds = Rectangle.Ceiling(tranQuadPath.GetBounds());
            paintedBounds.Location += (Size)Workspace.Canvas.Document.SelectedLayer.ZeroPoint;

            GetPerspectivePoint(Workspace.Canvas.Document.SelectedLayer.ZeroPoint.X,
                  Workspace.Canvas.Document.SelectedLayer.ZeroPoint.Y);

            GetPerspective((IntPtr)Workspace.WorkSurface.Scan0, Workspace.WorkSurface.Width, Workspace.WorkSurface.Height, Workspace.WorkSurface.Stride * 4,
                (IntPtr)scaleSurface.Scan0, scaleSurface.Width, scaleSurface.Height, scaleSurface.Stride * 4, dstDPoint);

            paintedBounds = Rectangle.Ceiling(tranQuadPath.GetBounds());
            paintedBounds.Inflate(INFLATE_RECTANGLE, INFLATE_RECTANGLE);

            Workspace.Invalidate(paintedBounds);
        }

        private void GetPerspectivePoint(int offsetX, int offsetY)
        {
            // Copies the quad's corners plus an offset into dstDPoint. Callers pass ZeroPoint to
            // draw into the work surface, or minus a bounds location to draw into a surface that
            // starts at that bounds. With fewer than four points the previous values stay.
            if (tranQuadPath.PointCount >= 4)
            {
                dstDPoint[0] = tranQuadPath.PathPoints[0].X + offsetX;
                dstDPoint[1] = tranQuadPath.PathPoints[0].Y + offsetY;
                dstDPoint[2] = tranQuadPath.PathPoints[1].X + offsetX;
                dstDPoint[3] = tranQuadPath.PathPoints[1].Y + offsetY;
                dstDPoint[4] = tranQuadPath.PathPoints[2].X + offsetX;
                dstDPoint[5] = tranQuadPath.PathPoints[2].Y + offsetY;
                dstDPoint[6] = tranQuadPath.PathPoints[3].X + offsetX;
                dstDPoint[7] = tranQuadPath.PathPoints[3].Y + offsetY;
            }
        }
        public override void ArrowKeyDown(int x, int y)
        {
        }

        public bool IsDrawTransQuad { get { return isDrawTransQuad; } set { isDrawTransQuad = value; } }
        /// <summary>
        /// draw transform quadrilateral with four anchor points
        /// </summary>
        public void DrawTransformQuadrilateral(Graphics g)
        {
            if (tranQuadPath != null)
            {
                SolidBrush solidBrush = new SolidBrush(tranColor);
                Pen rectPen = new Pen(solidBrush, 1 / Workspace.ZoomFactor);
                int red = 0, green = 0, blue = 0;
                System.Drawing.Pen anchorPen;
                SolidBrush selectionBrush;
                // Each anchor is a 5x5 square around a corner. Over an opaque canvas pixel it
                // takes that pixel's inverse colour, and over a transparent pixel it takes
                // tranColor. Off-canvas corners sample black, so their anchor is white.
                foreach (PointF p in tranQuadPath.PathPoints)
                {
                    Color c = System.Drawing.Color.Black;
                    if (p.X > 0 && p.X < Workspace.Canvas.PaintWindow.CanvasSize.Width && p.Y > 0 && p.Y < Workspace.Canvas.PaintWindow.CanvasSize.Height)
                    {
                        c = Workspace.Canvas.PaintWindow.CanvasSurface[(int)p.X, (int)p.Y].ToColor();
                    }
                   
                    if (c.A == 0)
                    {
                        anchorPen = new Pen(solidBrush, 1 / Workspace.ZoomFactor);
                    }
                    else
                    {
                        selectionBrush = new SolidBrush(System.Drawing.Color.FromArgb(255 - c.R, 255 - c.G, 255 - c.B));
                        anchorPen = new Pen(selectionBrush, 1 / Workspace.ZoomFactor);
                        red += c.R; green += c.G; blue += c.B;
                    }
                    g.DrawRectangle(anchorPen, new Rectangle((int)p.X - 2, (int)p.Y - 2, 5, 5));
                }
                 // The outline colour is 255 minus the sum over opaque corners divided by 4. Four
                 // white corners give black, and four transparent ones give white.
                 solidBrush = new SolidBrush(System.Drawing.Color.FromArgb(255 - red / 4, 255 - green / 4,255 - blue / 4));

                 rectPen = new Pen(solidBrush, 1 / Workspace.ZoomFactor);
                g.DrawPath(rectPen, tranQuadPath);
                rectPen.Dispose();
                solidBrush.Dispose();
                    
            }

        }




        /// <summary>
        /// Lines in the form y = kx + c, where c is x for an infinite slope. KR/CR and KL/CL are
        /// the quad's two centerlines, and CRS/CLS are the lines through the press point set in
        /// OnPenDown.
        /// </summary>
        double CRS, CLS, KR, KL, CR, CL;
        /// <summary>
        /// Half side lengths plus SCALE_DISTANCE: landDistance from edge 0-3, lengDistance from
        /// edge 0-1.
        /// </summary>
        double landDistance, lengDistance;

        /// <summary>
        /// compute d1 or d2  constant
        /// </summary>
        private double ComputeStartConstant(PointF location, double k)
        {
            // Returns c for the line of slope k through location: y when k is 0, x for positive
            // infinity, otherwise y - kx. Example: k 2 through (3,10) gives 4.
            if (k == 0)
            {
                return location.Y;
            }
            else if (double.IsPositiveInfinity(k))
            {
                return location.X;
            }
            else
            {
                return location.Y - k * location.X;
            }
        }

        private bool ScaleOrientation(PointF location, double k, double c)
        {
            // Passes the point and line to MathX.ScaleOrientation; the result serves as a side
            // flag in DetermineAffine and GetScalePara.
            return MathX.ScaleOrientation(location.X, location.Y, k, c);
        }

        private double ScaleDistance(PointF location, double k, double c)
        {
            //y =0; x=c;
            //y =∞; x=c;
            //others;
            if (k == 0)
            {
                // Perpendicular distance from location to the line. Example: k 1, c 0 and point
                // (3,1) give |3-1|/sqrt(2) ≈ 1.41.
                return Math.Abs(-location.Y + c);
            }
            else if (double.IsPositiveInfinity(k))
            {
                return Math.Abs(-location.X + c);
            }
            else
            {
                return Math.Abs(k * location.X - location.Y + c) / Math.Sqrt(k * k + 1);
            }
        }
        /// <summary>
        /// compute land K composed by (1,2) (2,3) (0,1,2) (1,2,3),and K constant;
        ///                      lengthen K composed by (0,1) (2,3) (0,2,3) (1,2,3), K' constant;
        /// </summary>
        private void ComputeDistanceFomula()
        {
            // KR/CR is the line with the slope of edge 0-1 through the midpoint of edge 1-2, and
            // KL/CL the line with the slope of edge 1-2 through the midpoint of edge 2-3. They
            // must be rebuilt whenever the quad changes, as OnActivate, OnPenUp, Undo and Redo do.
            if (tranQuadPath.PointCount >= 4)
            {
                ComputeDistanceFomula(ref KR, ref CR, tranQuadPath.PathPoints[0], tranQuadPath.PathPoints[1], tranQuadPath.PathPoints[2]);
                ComputeDistanceFomula(ref KL, ref CL, tranQuadPath.PathPoints[1], tranQuadPath.PathPoints[2], tranQuadPath.PathPoints[3]);
                landDistance = Distance(tranQuadPath.PathPoints[0], tranQuadPath.PathPoints[3]) / 2
                    + SCALE_DISTANCE;
                lengDistance = Distance(tranQuadPath.PathPoints[0], tranQuadPath.PathPoints[1]) / 2
                    + SCALE_DISTANCE;
            }
        }

        private double Distance(PointF point1, PointF point2)
        {
            return MathX.Distance(point1.X, point1.Y, point2.X, point2.Y);
        }

        private void ComputeDistanceFomula(ref double k, ref double ck1,
            PointF kpoint1, PointF kpoint2, PointF bpoint)
        {
            // ck1 is the constant of the line with this slope through the midpoint of kpoint2 and
            // bpoint. Example: corners (0,0), (100,0), (100,60) with slope 0 give ck1 = 30.
            k = MathX.Slope(kpoint1.X, kpoint1.Y, kpoint2.X, kpoint2.Y);
            PointF centerPoint = new PointF((kpoint2.X + bpoint.X) / 2, (kpoint2.Y + bpoint.Y) / 2);
            //y =0; x=c;
            //y =∞; x=c;
            //others;
            if (k == 0)
            {
                ck1 = centerPoint.Y;
            }
            else if (double.IsPositiveInfinity(k))
            {
                ck1 = centerPoint.X;
            }
            else
            {
                ck1 = centerPoint.Y - k * centerPoint.X;
            }
        }
    }
}
