/*
 * Shows a pixel surface zoomed, rotated and panned inside a Windows Forms control, and lets the
 * user drag to pan or rotate and use the wheel to zoom or scroll. The view is held as two
 * matrices, image-to-view and its inverse, which UpdateTransformMatrices rebuilds from the pan
 * offset, zoom factor, angle, client size and canvas size. Each setter or mouse handler that
 * changes one of these rebuilds the matrices and then repaints at once through RedrawWindow.
 * Painting runs through PaintRect, which fills the background around the canvas, draws a soft
 * shadow, draws the canvas through the matrix and then raises SelectionOverlay and PaintOverlay
 * with a prepared Graphics. A timer, reached through SelectionUpdateTimer, redraws the selection
 * overlay straight onto the window on each tick.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using MyLib;
using System.Runtime.InteropServices;

namespace MyLib.Pix32.UI
{
    public class ImageView : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// The surface being shown. This control creates, replaces and disposes it; it is null
        /// after ResizeCanvas gets a non-positive size and after Dispose. UpdateTransformMatrices
        /// reads its size, so it must exist whenever the matrices are rebuilt.
        /// </summary>
        Surface m_canvasSurface;

        /// <summary>
        /// Zoom as a factor (1.0 is 100%). The Zoom setter passes the percent through MathX.Clamp
        /// with 25 and 500 and then divides by 100.
        /// </summary>
        private float m_imageScale = 1.0f;
        /// <summary>
        /// Rotation in degrees. UpdateTransformMatrices applies it around the canvas center.
        /// </summary>
        private float m_imageAngle = 0;
        /// <summary>
        /// Maps canvas pixel coordinates to client coordinates. m_viewToImage is its inverse; both
        /// are rebuilt together and the old instances are disposed.
        /// </summary>
        private Matrix m_imageToView;
        private Matrix m_viewToImage;
        /// <summary>
        /// OnPaint compares this with AutoScrollPosition and rebuilds the matrices when the two
        /// differ.
        /// </summary>
        private Point m_lastAutoScrollPos;
        private bool m_antialiasView = true;

        /// <summary>
        /// Pan offset in client pixels, added after the canvas center is placed at the view center.
        /// Dragging, the wheel and LimitLocation clamp each axis to ±max(half the scaled canvas,
        /// half the client). For example, an 800 px wide canvas at zoom 0.5 in a 600 px wide client
        /// gives max(200, 300) = 300, so X stays within -300..300.
        /// </summary>
        private PointF m_moveLocation = new Point(0, 0);

        // For PointF transformation without allocating memory
        private PointF[] m_pointBuf = new PointF[1];

        /// <summary>
        /// Loaded from an embedded resource and made the current cursor by StartHandDragging.
        /// </summary>
        private Cursor m_holdingHandCursor;
        /// <summary>
        /// While set, a hand drag rotates even without Alt held. _isMoving does the same for
        /// panning without the right button.
        /// </summary>
        private bool _isRotating;
        private bool _isMoving;
        /// <summary>
        /// Copies saved by ClearOperateFlag so that RestoreOperateFlag can put the live flags back.
        /// </summary>
        private bool _isOldRotating;
        private bool _isOldMoving;
        /// <summary>
        /// Milliseconds between selection redraws on the timer.
        /// </summary>
        private const int UPDATE_SELECTION_INTERVAL = 150;
        private Timer selectionUpdateTimer;
        /// <summary>
        /// Client position seen at the previous mouse move during a drag. A pan adds the difference
        /// between this and the new position.
        /// </summary>
        private Point m_lastPoint;

        public bool IsMoving
        {
            get { return _isMoving; }
            set { _isMoving = value; }
        }

        public bool IsRotating
        {
            get { return _isRotating; }
            set { _isRotating = value; }
        }

        /// <summary>
        /// Each Tick calls DrawSelection, which paints onto the window outside the normal paint
        /// cycle.
        /// </summary>
        public Timer SelectionUpdateTimer
        {
            get { return selectionUpdateTimer; }
        }

        /// <summary>
        /// UserPaint, Opaque and AllPaintingInWmPaint make OnPaint draw every pixel with no
        /// separate background erase, and ResizeRedraw repaints on every resize.
        /// </summary>
        public ImageView()
        {
            System.Threading.Thread.Sleep(500);
            SetStyle(
                ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.ContainerControl | ControlStyles.SupportsTransparentBackColor, false);
            DoubleBuffered = true;

            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            // The hidden AutoScroll property below ignores writes, so the base property is set
            // directly. Panning is done through m_moveLocation rather than scroll bars.
            base.AutoScroll = false;
            AutoScroll = false;

            // PaintRect fills the area around the canvas with this colour, and OnPaint clears the
            // whole control with it when there is no surface.
            BackColor = Color.FromArgb(253, 253, 250);
            m_holdingHandCursor = new Cursor(typeof(ImageView).Assembly.GetManifestResourceStream("MyLib.Pix32.Resources.HoldingHand.cur"));
            RotationEnabled = true;
            // ResizeCanvas creates a white surface at the control's initial size before
            // InitCanvasPosition rebuilds the matrices, which read that surface's size.
            ResizeCanvas(Width, Height);
            InitCanvasPosition();

            selectionUpdateTimer = new Timer();
            selectionUpdateTimer.Tick += new EventHandler(OnAnimateSelection);
            selectionUpdateTimer.Interval = UPDATE_SELECTION_INTERVAL;
        }

        /// <summary>
        /// Sets the pan to zero through the MoveLocation setter, which rebuilds the matrices and
        /// repaints. This leaves the canvas center at the center of the view.
        /// </summary>
        public void InitCanvasPosition()
        {
            MoveLocation = new PointF(0, 0 );
        }

        /// <summary>
        /// When false, neither Alt-drag nor IsRotating rotates; OnMouseMove then falls through to
        /// the pan branch.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool RotationEnabled
        {
            get;set;
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool MoveEnabled
        {
            get;
            set;
        }
        /// <summary>
        /// Chooses bilinear or nearest-neighbour interpolation in PaintRect and in the timer-driven
        /// DrawSelection.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [DefaultValue(true)]
        public bool AntialiasView
        {
            get { return m_antialiasView; }

            set { m_antialiasView = value; }
        }

        /// <summary>
        /// RedrawWindow with RDW_INVALIDATE and RDW_UPDATENOW repaints at once, instead of queuing
        /// a paint the way Invalidate does, so a new transform shows while a drag is still going
        /// on. RDW_ALLCHILDREN also covers child windows and RDW_FRAME covers the non-client frame.
        /// Reading Handle creates the window if it does not exist yet.
        /// </summary>
        public void InTimeInvalidate()
        {
            RedrawWindow(Handle, IntPtr.Zero, IntPtr.Zero, (uint)(RDW_INVALIDATE | RDW_ALLCHILDREN | RDW_UPDATENOW | RDW_FRAME));
        }

        /// <summary>
        /// Gives Size.Empty when there is no surface, so the pan limits in the mouse handlers fall
        /// back to half the client size.
        /// </summary>
        [Browsable(false)]
        public Size CanvasSize
        {
            get
            {
                return m_canvasSurface != null ? m_canvasSurface.Size : Size.Empty;
            }
        }

        /// <summary>
        /// Hidden from the designer. It reads as true and discards writes, so the base setting made
        /// in the constructor cannot be changed through it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new bool AutoScroll
        {

            get
            {
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// Writes are discarded. UpdateTransformMatrices still reads the base value as a lower
        /// bound on the view size.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new Size AutoScrollMinSize
        {
            get
            {
                return base.AutoScrollMinSize;
            }
            set
            {
            }
        }

        /// <summary>
        /// Writes are discarded; reads pass through to the base property.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Size AutoScrollMargin
        {
            get
            {
                return base.AutoScrollMargin;
            }
            set
            {
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Color BackColor
        {
            get
            {
                return base.BackColor;
            }

            set
            {
                base.BackColor = value;
            }
        }

        /// <summary>
        /// Null after ResizeCanvas with a non-positive size and after Dispose.
        /// </summary>
        [Browsable(false)]
        public Surface CanvasSurface
        {
            get
            {
                return m_canvasSurface;
            }
        }

        /// <summary>
        /// Zoom in percent. The setter keeps the image point at the client center in place: it
        /// reads that point before changing the scale, rebuilds the matrices, shifts the pan with
        /// CenterImage and then clamps and repaints in LimitLocation. Reading the center after
        /// UpdateViewSize would use the new scale. Setting the current value does nothing and
        /// raises no event.
        /// </summary>
        [Category("Data")]
        [DefaultValue(100)]
        public int Zoom
        {
            get
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // number, rather than truncating.
                return Convert.ToInt32(m_imageScale * 100.0f);
            }

            set
            {
                float newZoom = MathX.Clamp(value, 25, 500) / 100.0f;
                
                // if this zoom is different than the current zoom, then change the zoom and
                // fire OnZoomChanged, otherwise just leave it alone
                if (newZoom != m_imageScale)
                {
                    Point viewCenter = GetViewCenterInImageSpace();
                    m_imageScale = newZoom;
                    UpdateViewSize();
                    CenterImage(viewCenter);
                    LimitLocation();

                    if (ZoomChanged != null)
                    {
                        ZoomChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Degrees. The getter truncates the stored float. The setter wraps the value with
        /// MathX.Wrap(value, 360), rebuilds and repaints, then raises RotationChanged. Unlike Zoom,
        /// it does not re-clamp the pan.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [DefaultValue(0)]
        public int Rotation
        {
            get
            {
                return (int)m_imageAngle;
            }

            set
            {
                float newRotation = (float)MathX.Wrap(value, 360);

                // if this rotation is different than the current rotation, then change the rotation and
                // fire OnRotationChanged, otherwise just leave it alone
                if (newRotation != m_imageAngle)
                {
                    m_imageAngle = newRotation;
                    UpdateViewSize();
                    InTimeInvalidate();

                    if (this.RotationChanged != null)
                    {
                        this.RotationChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The setter applies the pan exactly as given, without the clamping done by drag, wheel
        /// and LimitLocation, and then rebuilds and repaints.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PointF MoveLocation
        {
            get
            {
                return m_moveLocation;
            }
            set
            {
                m_moveLocation = value;
                UpdateViewSize();
                InTimeInvalidate();
            }
        }
        /// <summary>
        /// Shifts the pan so that the given image point lands on the client center. For example, if
        /// the point maps to view (500, 200) in an 800x600 client, X changes by 400-500 = -100 and
        /// Y by 300-200 = +100. It rebuilds the matrices but does not repaint.
        /// </summary>
        public void CenterImage(Point imageSpacePos)
        {
            Point scroll = Point.Round(ImageToView(imageSpacePos));
            m_moveLocation.X += (this.ClientSize.Width / 2) - scroll.X;
            m_moveLocation.Y += (this.ClientSize.Height / 2) - scroll.Y;
            UpdateTransformMatrices();
        }

        /// <summary>
        /// Maps the client center through the inverse matrix and rounds the result to whole image
        /// pixels.
        /// </summary>
        public Point GetViewCenterInImageSpace()
        {
            PointF pointf = Point.Empty;
            pointf.X = ClientSize.Width;
            pointf.Y = ClientSize.Height;
            pointf.X /= 2.0f;
            pointf.Y /= 2.0f;
            pointf = ViewToImage(pointf);
            return Point.Round(pointf);
        }

        /// <summary>
        /// Both conversions write into the one shared m_pointBuf slot, so no array is allocated.
        /// The matrices must already have been built.
        /// </summary>
        public PointF ViewToImage(
            PointF point)
        {
            m_pointBuf[0] = point;
            m_viewToImage.TransformPoints(m_pointBuf);
            return m_pointBuf[0];
        }

        public PointF ImageToView(
            PointF point)
        {
            m_pointBuf[0] = point;
            m_imageToView.TransformPoints(m_pointBuf);
            return m_pointBuf[0];
        }

        /// <summary>
        /// Fires after the control paints itself with its default scaling and rotation
        /// transformations.
        /// </summary>
        public event PaintEventHandler PaintOverlay;

        /// <summary>
        /// Fires when the selection is drawn. The event handler is already
        /// set up to be translated and rotated.
        /// </summary>
        public event PaintEventHandler SelectionOverlay;
        /// <summary>
        /// The Zoom property was changed
        /// </summary>
        public event EventHandler ZoomChanged;
        /// <summary>
        /// The Rotation property was changed
        /// </summary>
        public event EventHandler RotationChanged;

        /// <summary>
        /// Win32 RedrawWindow from user32, used by InTimeInvalidate.
        /// </summary>
        [DllImport("user32", EntryPoint = "RedrawWindow")]
        public static extern int RedrawWindow(IntPtr hwnd, IntPtr rect, IntPtr hReg, uint flags);

        private const int WM_SETREDRAW = 0xB;

        /// <summary>
        /// Combined in InTimeInvalidate to invalidate the window, its children and its frame, and
        /// to repaint them at once.
        /// </summary>
        private const int RDW_ALLCHILDREN = 0x80;

        private const int RDW_FRAME = 0x400;
        private const int RDW_INVALIDATE = 0x1;
        private const int RDW_UPDATENOW = 0x100;

        /// <summary>
        /// The owned surface and the timer are released only on explicit disposal (disposing true).
        /// Setting m_canvasSurface to null sends any later paint down the empty branch in OnPaint.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && CanvasSurface != null)
            {
                CanvasSurface.Dispose();
                m_canvasSurface = null;
            }

            if (disposing && selectionUpdateTimer != null)
            {
                selectionUpdateTimer.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Replaces the surface with a new MemorySurface the size of the image and draws the image
        /// into it. It rebuilds the matrices but keeps the current pan and does not repaint.
        /// </summary>
        public void AssignImage(Image image)
        {
            if (m_canvasSurface != null)
            {
                m_canvasSurface.Dispose();
            }

            m_canvasSurface = new MemorySurface(image.Size);

            using (Bitmap wrapper = CanvasSurface.CreateWrapperBitmap())
            {
                using (Graphics g = Graphics.FromImage(wrapper))
                {
                    // SourceCopy writes the image's pixels, alpha included, instead of blending
                    // them over what the new surface already holds.
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.DrawImage(image, CanvasSurface.Bounds);
                }
            }

            UpdateViewSize();
        }

        /// <summary>
        /// Builds a new MemorySurface from the given surface and rebuilds the matrices. The pan is
        /// left as it was and no repaint is made.
        /// </summary>
        public void AssignImage(Surface image)
        {
            if (m_canvasSurface != null)
            {
                m_canvasSurface.Dispose();
            }

            m_canvasSurface = new MemorySurface(image);
            UpdateViewSize();
        }

        public void ResizeCanvas(int w, int h)
        {
            // A size with either side at zero or below drops the surface, and with no surface there
            // is nothing to size the view to or center on. A request for the current size returns
            // early and skips the redraw.
            if (w > 0 && h > 0)
            {
                if (m_canvasSurface != null)
                {
                    if (m_canvasSurface.Width == w && m_canvasSurface.Height == h)
                    {
                        return;
                    }

                    m_canvasSurface.Dispose();
                }

                // A fresh surface starts filled with Pixel.White.
                m_canvasSurface = new MemorySurface(w, h);
                m_canvasSurface.Fill(Pixel.White);
            }
            else
            {
                if (m_canvasSurface != null)
                {
                    m_canvasSurface.Dispose();
                    m_canvasSurface = null;
                }
                return;
            }

            UpdateViewSize();
            System.Threading.Thread.Sleep(10);
            InTimeInvalidate();
            // Places the new canvas center at the client center by adjusting the pan.
            CenterImage(new Point(m_canvasSurface.Width / 2, m_canvasSurface.Height / 2));
        }

        /// <summary>
        /// Only forwards to UpdateTransformMatrices.
        /// </summary>
        private void UpdateViewSize()
        {
            UpdateTransformMatrices();
        }

        /// <summary>
        /// Matrix calls default to MatrixOrder.Prepend, so the last call is applied to a point
        /// first. A point is shifted by minus half the canvas, rotated, scaled, moved to the view
        /// center and then offset by the pan. For example, a 400x300 canvas in an 800x600 client at
        /// scale 2, angle 0 and pan (10, 0) sends image (0, 0) to (-200, -150), then (-400, -300),
        /// then (0, 0), then (10, 0). The halves use integer division, so a 401 px width shifts by
        /// -200.
        /// </summary>
        public void UpdateTransformMatrices()
        {
            Size viewSize = ClientSize;
            // The view size is at least the base AutoScrollMinSize on each axis.
            viewSize.Width = Math.Max(viewSize.Width, base.AutoScrollMinSize.Width);
            viewSize.Height = Math.Max(viewSize.Height, base.AutoScrollMinSize.Height);

            if (m_imageToView != null)
            {
                m_imageToView.Dispose();
            }

            m_imageToView = new Matrix();
            m_imageToView.Translate(m_moveLocation.X, m_moveLocation.Y);
            m_imageToView.Translate(viewSize.Width / 2, viewSize.Height / 2);
            m_imageToView.Scale(m_imageScale, m_imageScale);
            m_imageToView.Rotate(m_imageAngle);
            m_imageToView.Translate(-m_canvasSurface.Width / 2, -m_canvasSurface.Height / 2);

            if (m_viewToImage != null)
            {
                m_viewToImage.Dispose();
            }

            // The inverse is cloned from the forward matrix and then inverted, so the two always
            // describe the same view.
            m_viewToImage = m_imageToView.Clone();
            m_viewToImage.Invert();
        }

        private void OnAnimateSelection(
          object sender,
          EventArgs args
          )
        {
            DrawSelection();
        }

        /// <summary>
        /// Draws onto a Graphics taken from the window handle, outside WM_PAINT. Each call steps
        /// DrawingUtil._CurMAB through 0..7, wrapping after 7.
        /// </summary>
        private void DrawSelection()
        {
            Graphics g = Graphics.FromHwnd(Handle);
            DrawingUtil._CurMAB++;
            if (DrawingUtil._CurMAB > 7)
            {
                DrawingUtil._CurMAB = 0;
            }
            if (SelectionOverlay != null)
            {
                Rectangle clip = new Rectangle(-10000, -10000, 20000, 20000);
                // The clip is grown by ceil(1/scale), with a minimum of 1. Zoom 0.25 gives 4, and
                // zoom 2 gives ceil(0.5) = 1.
                int penInflation = (int)System.Math.Ceiling(1.0 / m_imageScale);
                penInflation = Math.Max(1, penInflation);
                clip.Inflate(penInflation, penInflation);
                g.CompositingMode = CompositingMode.SourceOver;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.InterpolationMode = this.AntialiasView ? InterpolationMode.Bilinear : InterpolationMode.NearestNeighbor;
                // Prepending a scale of 1/zoom leaves a net scale of 1 in the Graphics.
                // SelectionOverlay handlers therefore draw in image coordinates multiplied by the
                // zoom, with rotation and pan applied, and a 1-unit pen stays one screen pixel
                // wide. At zoom 2, image point (100, 0) is handler point (200, 0).
                using (Matrix view = m_imageToView.Clone())
                {
                    view.Scale(1.0F / m_imageScale, 1.0F / m_imageScale);
                    g.MultiplyTransform(view);
                }
                g.IntersectClip(clip);
                SelectionOverlay(this, new PaintEventArgs(g, clip));
            }
            g.Dispose();
        }

        /// <summary>
        /// Does the same work as the parameterless overload, but on the caller's Graphics. It keeps
        /// the caller's quality settings and prepends onto its current transform. The counter also
        /// advances once per paint.
        /// </summary>
        private void DrawSelection(Graphics g)
        {
            DrawingUtil._CurMAB++;
            if (DrawingUtil._CurMAB > 7)
            {
                DrawingUtil._CurMAB = 0;
            }
            if (SelectionOverlay != null)
            {
                Rectangle clip = new Rectangle(-10000, -10000, 20000, 20000);
                int penInflation = (int)System.Math.Ceiling(1.0 / m_imageScale);
                penInflation = Math.Max(1, penInflation);
                clip.Inflate(penInflation, penInflation);
                using (Matrix view = m_imageToView.Clone())
                {
                    view.Scale(1.0F / m_imageScale, 1.0F / m_imageScale);
                    g.MultiplyTransform(view);
                }
                g.IntersectClip(clip);
                SelectionOverlay(this, new PaintEventArgs(g, clip));
            }
        }

        /// <summary>
        /// Paints all layers into the provided graphics. Users mignt find this useful for saving an image
        /// to disk.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="imageClip">The image area to paint, in document coordinates</param>
        protected void PaintRect(Graphics g, Rectangle imageClip)
        {
            // The clip grows by at least one image pixel so that pixels only partly inside it are
            // still drawn. At zoom 25% it grows by 4.
            int penInflation = (int)System.Math.Ceiling(1.0 / m_imageScale);
            penInflation = Math.Max(1, penInflation);
            imageClip.Inflate(penInflation, penInflation);
            g.CompositingMode = CompositingMode.SourceOver;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.InterpolationMode = this.AntialiasView ? InterpolationMode.Bilinear : InterpolationMode.NearestNeighbor;
            // From here on, coordinates are canvas pixels.
            g.MultiplyTransform(m_imageToView);
            g.IntersectClip(imageClip);

            using (Brush brush = new SolidBrush(this.BackColor))
            {
                // Fills four bands outside the canvas: above y = 0, below the canvas height, then
                // left of x = 0 and right of the width. The side bands reach 5 px past the top and
                // bottom. Bands whose intersection with the clip is empty are skipped.
                RectangleF paintRect = new RectangleF(-10000.0f, -20000, 20000.0f, 20000);
                paintRect.Intersect(imageClip);

                if (!paintRect.IsEmpty)
                {
                    g.FillRectangle(brush, paintRect);
                }

                paintRect = new RectangleF(-10000.0f, m_canvasSurface.Height, 20000.0f, 20000);
                paintRect.Intersect(imageClip);

                if (!paintRect.IsEmpty)
                {
                    g.FillRectangle(brush, paintRect);
                }

                paintRect = new RectangleF(-20000.0f, -5.0f, 20000.0f, m_canvasSurface.Height + 10);
                paintRect.Intersect(imageClip);

                if (!paintRect.IsEmpty)
                {
                    g.FillRectangle(brush, paintRect);
                }

                paintRect = new RectangleF(m_canvasSurface.Width, -5.0f, 20000.0f, m_canvasSurface.Height + 10);
                paintRect.Intersect(imageClip);

                if (!paintRect.IsEmpty)
                {
                    g.FillRectangle(brush, paintRect);
                }
            }

            DrawShadow(g);

            // The canvas is drawn from a premultiplied-alpha wrapper. Only the part of its bounds
            // inside the clip is copied, with source and destination rectangles equal because the
            // Graphics transform does the mapping.
            using (Bitmap wrapper = m_canvasSurface.CreateWrapperBitmapInPArgbFormat())
            {

                Rectangle srcRect = m_canvasSurface.Bounds;
                Rectangle clipTemp = imageClip;

                // Seems GDI+ can sometimes scale the source image slightly different from
                // the canvas/source. It also seems to sometimes screw up scaling one
                // pixel off the edge of the image. So we just work around it by chopping off
                // a pixel here and there.
                if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor < 2)
                {
                    clipTemp.Inflate(50, 50);
                }

                srcRect.Intersect(clipTemp);

                g.DrawImage(wrapper, srcRect, srcRect, GraphicsUnit.Pixel);

                // Prepending the inverse brings the transform back to what it was before the
                // image-to-view multiply. DrawSelection then applies its own zoom-scaled view.
                Matrix unview = m_imageToView.Clone();
                unview.Invert();
                g.MultiplyTransform(unview);
                DrawSelection(g);
                // Prepending the zoom scale after DrawSelection gives the full image-to-view
                // transform again, so PaintOverlay handlers draw in canvas pixel coordinates
                // within imageClip.
                g.ScaleTransform(m_imageScale, m_imageScale);
                g.IntersectClip(imageClip);


                if (PaintOverlay != null)
                {
                    PaintOverlay(this, new PaintEventArgs(g, imageClip));
                }
            }
        }



        /// <summary>
        /// Draws a light-grey shadow about 9 px wide that fades to transparent along the four
        /// canvas edges, with quarter-circle gradients at the corners. It saves g.Transform and
        /// restores it at the end.
        /// </summary>
        private void DrawShadow(Graphics g)
        {
            if (m_canvasSurface == null || m_canvasSurface.Size == Size.Empty)
            {
                return;
            }

            Matrix save = g.Transform;
            // This comes from the Zoom property, which is a rounded percent, not directly from
            // m_imageScale.
            float zoomScale = Zoom / 100.0f;

            Color startShadow = Color.FromArgb(255, 200, 200, 200);
            Color endShadow = Color.FromArgb(0, 0, 0, 0);
            Color[] endShadowArray = new Color[] { endShadow };

            LinearGradientBrush shadowTop = new LinearGradientBrush(
                new RectangleF(0, m_canvasSurface.Bounds.Top - 10, 1, 10), startShadow, endShadow, 270.0f);

            LinearGradientBrush shadowBottom = new LinearGradientBrush(
                new RectangleF(0, m_canvasSurface.Bounds.Top + (m_canvasSurface.Bounds.Height * zoomScale) - 1, 1, 10), startShadow, endShadow, 90.0f);

            LinearGradientBrush shadowLeft = new LinearGradientBrush(
                new RectangleF(m_canvasSurface.Bounds.Left - 10, 0, 10, 1), startShadow, endShadow, 180.0f);

            LinearGradientBrush shadowRight = new LinearGradientBrush(
                new RectangleF(m_canvasSurface.Bounds.Left + (m_canvasSurface.Bounds.Width * zoomScale), 0, 10, 1), startShadow, endShadow, 0.0f);

            GraphicsPath pathTopRight = new GraphicsPath();
            pathTopRight.AddEllipse(m_canvasSurface.Bounds.Left + (m_canvasSurface.Bounds.Width * zoomScale) - 10, m_canvasSurface.Bounds.Top - 10, 20, 20);
            PathGradientBrush pathGBTopRight = new PathGradientBrush(pathTopRight);
            pathGBTopRight.CenterColor = startShadow;
            pathGBTopRight.SurroundColors = endShadowArray;

            GraphicsPath pathTopLeft = new GraphicsPath();
            pathTopLeft.AddEllipse(m_canvasSurface.Bounds.Left - 10, m_canvasSurface.Bounds.Top - 10, 20, 20);
            PathGradientBrush pathGBTopLeft = new PathGradientBrush(pathTopLeft);
            pathGBTopLeft.CenterColor = startShadow;
            pathGBTopLeft.SurroundColors = endShadowArray;

            GraphicsPath pathBottomRight = new GraphicsPath();
            pathBottomRight.AddEllipse(m_canvasSurface.Bounds.Left + (m_canvasSurface.Bounds.Width * zoomScale) - 10, m_canvasSurface.Bounds.Top + (m_canvasSurface.Bounds.Height * zoomScale) - 10, 20, 20);
            PathGradientBrush pathGBBottomRight = new PathGradientBrush(pathBottomRight);
            pathGBBottomRight.CenterColor = startShadow;
            pathGBBottomRight.SurroundColors = endShadowArray;

            GraphicsPath pathBottomLeft = new GraphicsPath();
            pathBottomLeft.AddEllipse(m_canvasSurface.Bounds.Left - 10, m_canvasSurface.Bounds.Top + (m_canvasSurface.Bounds.Height * zoomScale) - 10, 20, 20);
            PathGradientBrush pathGBBottomLeft = new PathGradientBrush(pathBottomLeft);
            pathGBBottomLeft.CenterColor = startShadow;
            pathGBBottomLeft.SurroundColors = endShadowArray;



            // Scaling by 1/zoom makes one unit equal one screen pixel along the rotated axes. Band
            // thickness stays 8–9 screen pixels at any zoom, and lengths are multiplied by
            // zoomScale to cancel the scaling. For example, at 200% a 100 px edge is drawn 200
            // units long.
            g.ScaleTransform(1.0f / zoomScale, 1.0f / zoomScale);

            g.FillRectangle(shadowTop, new RectangleF(m_canvasSurface.Bounds.Left, m_canvasSurface.Bounds.Top - 9,
                m_canvasSurface.Bounds.Width * zoomScale, 9));

            g.FillRectangle(shadowBottom, new RectangleF(m_canvasSurface.Bounds.Left, m_canvasSurface.Bounds.Top + (m_canvasSurface.Bounds.Height * zoomScale),
                m_canvasSurface.Bounds.Width * zoomScale, 8));

            g.FillRectangle(shadowLeft, new RectangleF(m_canvasSurface.Bounds.Left - 9, m_canvasSurface.Bounds.Top,
                9, m_canvasSurface.Bounds.Height * zoomScale));

            g.FillRectangle(shadowRight, new RectangleF(m_canvasSurface.Bounds.Left + (m_canvasSurface.Bounds.Width * zoomScale), m_canvasSurface.Bounds.Top,
                9, m_canvasSurface.Bounds.Height * zoomScale));


            // Each corner is a 90° slice of a 20 px circle centred on that corner, filled with a
            // path gradient that runs from the shadow colour at the center to transparent at the
            // rim.
            g.FillPie(pathGBTopRight, m_canvasSurface.Bounds.Left + (m_canvasSurface.Bounds.Width * zoomScale) - 10, m_canvasSurface.Bounds.Top - 10,
                20, 20, 270.0f, 90.0f);

            g.FillPie(pathGBTopLeft, m_canvasSurface.Bounds.Left - 10, m_canvasSurface.Bounds.Top - 10,
                20, 20, 180, 90);

            g.FillPie(pathGBBottomRight, m_canvasSurface.Bounds.Left + (m_canvasSurface.Bounds.Width * zoomScale) - 10, m_canvasSurface.Bounds.Top + (m_canvasSurface.Bounds.Height * zoomScale) - 10,
                20, 20, 0.0f, 90.0f);

            g.FillPie(pathGBBottomLeft, m_canvasSurface.Bounds.Left - 10, m_canvasSurface.Bounds.Top + (m_canvasSurface.Bounds.Height * zoomScale) - 10,
                20, 20, 90.0f, 90.0f);

            g.Transform = save;

            // The brushes and paths are released by hand, in pairs of brush and path.
            shadowTop.Dispose();
            shadowBottom.Dispose();
            shadowLeft.Dispose();
            shadowRight.Dispose();
            pathGBTopRight.Dispose();
            pathTopRight.Dispose();
            pathGBTopLeft.Dispose();
            pathTopLeft.Dispose();
            pathGBBottomRight.Dispose();
            pathBottomRight.Dispose();
            pathGBBottomLeft.Dispose();
            pathBottomLeft.Dispose();
        }


        /// <summary>
        /// Paints the given area, in canvas coordinates, through CreateGraphics straight away,
        /// outside the paint cycle. PaintRect reads the surface, so one must exist.
        /// </summary>
        public void UpdateRectangle(Rectangle imageClip)
        {
            using (Graphics g = this.CreateGraphics())
            {
                PaintRect(g, imageClip);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // A dropped canvas (ResizeCanvas to an empty size) shows only the background.
            if (m_canvasSurface == null)
            {
                e.Graphics.Clear(BackColor);
                return;
            }
            // A change in scroll position is folded into the matrices before drawing.
            if (this.AutoScrollPosition != m_lastAutoScrollPos)
            {
                UpdateTransformMatrices();
                m_lastAutoScrollPos = this.AutoScrollPosition;
            }

            // The device clip limits drawing to the invalidated area. The large canvas-space clip
            // passed to PaintRect covers the whole canvas.
            e.Graphics.SetClip(e.ClipRectangle);

            Rectangle largeClip = new Rectangle(-10000, -10000, 20000, 20000);
            PaintRect(e.Graphics, largeClip);
            // PaintRect leaves e.Graphics with the image-to-view transform and its clips in place.
            // Paint handlers raised here therefore draw in canvas coordinates on top of
            // everything.
            base.OnPaint(e);
        }


        /// <summary>
        /// True from DragDown until the next OnMouseUp. OnMouseMove pans or rotates only while it
        /// is set.
        /// </summary>
        public bool IsHandDragging
        {
            get;
            private set;
        }

        /// <summary>
        /// Angle of the mouse around the on-screen canvas center. Math.Atan2 works in client
        /// coordinates with y pointing down, so a point directly below the center gives π/2 before
        /// MathX.RadianToDegree converts it.
        /// </summary>
        private float ComputeDragAngle(Point mousePos)
        {
            PointF canvasCenter = Point.Empty;
            canvasCenter.X = m_canvasSurface.Width / 2.0f;
            canvasCenter.Y = m_canvasSurface.Height / 2.0f;

            canvasCenter = ImageToView(canvasCenter);

            float currentAngle = (float)Math.Atan2(
                mousePos.Y - canvasCenter.Y,
                mousePos.X - canvasCenter.X);

            return MathX.RadianToDegree(currentAngle);
        }

        /// <summary>
        /// Starts a drag from the current cursor position and shows the holding-hand cursor.
        /// </summary>
        public void StartHandDragging(MouseButtons button)
        {
            DragDown(button);
            Cursor.Current = m_holdingHandCursor;

        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsHandDragging)
            {
                // Rotation takes priority over panning when it is enabled and either Alt is held
                // or IsRotating is set.
                if (RotationEnabled && ((ModifierKeys & Keys.Alt) != 0 || IsRotating))
                {
                    float angle = ComputeDragAngle(e.Location);
                    float dif = angle - m_lastDragAngle;

                    // Rotation moves only in whole degrees, and the fraction is carried forward.
                    // If the last angle was 10.0 and the mouse is now at 12.7, the difference is
                    // 2.7, Rotation grows by 2 and the last angle becomes 12.0. Differences under
                    // 1 build up across moves.
                    if (Math.Abs(dif) >= 1)
                    {
                        int intDif = (int)Math.Truncate(dif);
                        Rotation += intDif;
                        m_lastDragAngle = angle - (dif - intDif);

                        InTimeInvalidate();
                    }
                }
                else if (e.Button == MouseButtons.Right || IsMoving)
                {
                    float minwidth, minheight;
                    Size size = this.CanvasSize;
                    
                    // Each axis is limited to ±max(half the scaled canvas, half the client). The
                    // mouse delta since m_lastPoint is added before clamping.
                    minwidth = Math.Max(size.Width * m_imageScale / 2, ClientRectangle.Width / 2);
                    minheight = Math.Max(this.CanvasSize.Height * m_imageScale / 2, ClientRectangle.Height / 2);

                    m_moveLocation = new PointF(
                        MathX.Clamp(e.X - m_lastPoint.X + m_moveLocation.X, -minwidth, minwidth),
                        MathX.Clamp(e.Y - m_lastPoint.Y + m_moveLocation.Y, -minheight, minheight)
                        );

                    UpdateTransformMatrices();
                    // Re-reading the angle after the pan means a later Alt-rotate measures from
                    // the moved canvas center.
                    m_lastDragAngle = ComputeDragAngle(e.Location);
                    InTimeInvalidate();
                }

                // Updated on every drag move, whichever branch ran, so switching between rotate
                // and pan in the middle of a drag does not jump.
                m_lastPoint = e.Location;
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// The pan limits are worked out before any zoom change and are used only by the two scroll
        /// branches; the Zoom setter clamps by itself.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            float minwidth, minheight;
            Size size = this.CanvasSize;

            minwidth = Math.Max(size.Width * m_imageScale / 2, ClientRectangle.Width / 2);
            minheight = Math.Max(this.CanvasSize.Height * m_imageScale / 2, ClientRectangle.Height / 2);

            if ((ModifierKeys & Keys.Control) != 0)
            {
                // Integer division: a Delta of 120 gives 1 * 5 = 5 percent, -120 gives -5, and any
                // |Delta| below 100 gives 0.
                Zoom += e.Delta / 100 * 5;
            }


            else if ((ModifierKeys & Keys.Shift) != 0)
            {
                // Shift scrolls sideways by Delta client pixels; without a modifier the scroll is
                // vertical.
                m_moveLocation = new PointF(
                    MathX.Clamp(m_moveLocation.X + (e.Delta), -minwidth, minwidth),
                    m_moveLocation.Y);
            }
            else
            {
                m_moveLocation = new PointF(
                    m_moveLocation.X,
                    MathX.Clamp(m_moveLocation.Y + (e.Delta), -minheight, minheight));
            }

            UpdateTransformMatrices();
            // Called after the view has changed, so an override sees the pointer against the new
            // transform.
            UpdatePenState(e.Location);
            InTimeInvalidate();
            base.OnMouseWheel(e);
        }
        /// <summary>
        /// Can be overridden to perform additional operations when the pen location or pressure change
        /// </summary>
        /// <param name="location"></param>
        public virtual void UpdatePenState(PointF location)
        {

        }



        /// <summary>
        /// Clamps the pan to the same limits that dragging uses, then rebuilds and repaints.
        /// </summary>
        private void LimitLocation()
        {
            float minwidth, minheight;
            Size size = this.CanvasSize;

            minwidth = Math.Max(size.Width * m_imageScale / 2, ClientRectangle.Width / 2);
            minheight = Math.Max(this.CanvasSize.Height * m_imageScale / 2, ClientRectangle.Height / 2);

            m_moveLocation = new PointF(
                MathX.Clamp(m_moveLocation.X, -minwidth, minwidth),
                MathX.Clamp(m_moveLocation.Y, -minheight, minheight));
            UpdateTransformMatrices();

            InTimeInvalidate();
        }

        /// <summary>
        /// Starts a drag without changing the cursor. Panning then needs the right button or
        /// IsMoving.
        /// </summary>
        public void MoveCanvasOfRight(MouseEventArgs e)
        {
            DragDown(e.Button);
        }

        /// <summary>
        /// The angle last applied to Rotation, with any fractional remainder kept back.
        /// </summary>
        private float m_lastDragAngle;

        /// <summary>
        /// Capturing the mouse keeps move and up events coming while the pointer is outside the
        /// control. The starting point and angle come from the live cursor position, converted to
        /// client coordinates.
        /// </summary>
        private void DragDown(MouseButtons button)
        {
            Capture = true;
            IsHandDragging = true;
            m_lastPoint = this.PointToClient(Cursor.Position);
            m_lastDragAngle = ComputeDragAngle(this.PointToClient(Cursor.Position));
        }
        /// <summary>
        /// Releasing any button ends the drag and releases capture.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            Capture = false;
            IsHandDragging = false;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Saves both flags and then clears them. A second call before RestoreOperateFlag
        /// overwrites the saved copies with false.
        /// </summary>
        public void ClearOperateFlag()
        {
            this._isOldRotating = this.IsRotating;
            this._isOldMoving = this.IsMoving;
            this.IsRotating = false;
            this.IsMoving = false;
        }

        public void RestoreOperateFlag()
        {
            this.IsRotating = this._isOldRotating;
            this.IsMoving = this._isOldMoving;
        }
        void InitializeComponent()
        {
            SuspendLayout();
            // 
            // ImageView
            // 
            BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(253)))), ((int)(((byte)(253)))), ((int)(((byte)(250)))));
            Name = "ImageView";
            ResumeLayout(false);
        }

        #region Varibles
        const int MaxSize = 20000;
        #endregion
    }
}
