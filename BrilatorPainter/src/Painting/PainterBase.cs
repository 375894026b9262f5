/*
 * Renders brush strokes onto a pixel surface one dab at a time. StrokePoint takes pen samples
 * (position and pressure) between BeginStroke and EndStroke. With interpolation on, the last four
 * samples are smoothed into a cubic B-spline and cut into short straight pieces; DrawBezier cuts
 * explicit Bezier curves the same way. DrawLine places dabs along each piece at a brush-defined
 * spacing and carries the leftover distance into the next piece through startT, so spacing stays
 * even across joins. DrawDab builds each dab in a temporary surface by the brush's dab type,
 * shapes its alpha with the tip function and blends it into CanvasSurface, or, for smudge and
 * filter types, writes into the canvas itself.
 */
using System;
using System.Threading.Tasks;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using MyLib;
using MyLib.Pix32;
using Brilator.Painter.Framework;

namespace Brilator.Painter.Painting
{
    public class PainterBase : IDisposable
    {
        #region Quick And Dirty Bspline Interpolation
        /// <summary>
        /// Distance in pixels between samples when an interpolated spline segment is split into
        /// straight pieces. InterpolateStroke divides the segment chord by it, and CalcCtrlPoint2
        /// adds it scaled by 1/80.
        /// </summary>
        private const float deltaInterpolate = 4.0f;

        /// <summary>
        /// A pen sample with position x, y and pressure p, kept together so the spline math treats
        /// pressure as a third coordinate.
        /// </summary>
        struct PenPoint
        {
            public float x, y, p;

            public PenPoint(float x, float y, float p)
            {
                this.x = x;
                this.y = y;
                this.p = p;
            }
        }

        /// <summary>
        /// Ring buffer of recent samples. In interpolated mode slot pointNum % 4 takes the newest
        /// sample, so the four slots hold the last four; the non-interpolated path alternates slots
        /// 0 and 1 only.
        /// </summary>
        PenPoint[] penPoints = new PenPoint[4];

        #endregion

        #region PRIVATE VAR
        private Paintbrush brush;
        /// <summary>
        /// Exponent applied to incoming pressure; at 1 the pressure passes through unchanged.
        /// </summary>
        private float pressurePower = 1.0f;
        /// <summary>
        /// Count of samples in the current stroke and also the ring write index. -1 means no stroke
        /// is open and StrokePoint ignores input; BeginStroke sets 0, and the first interpolated
        /// sample jumps it to 3.
        /// </summary>
        private int pointNum;
        /// <summary>
        /// Distance along the next straight piece at which its first dab goes, as returned by the
        /// previous DrawLine; 0 at stroke start.
        /// </summary>
        private float startT;
        /// <summary>
        /// Canvas area touched by the last interpolated segment, clamped to the canvas. Only
        /// InterpolateStroke sets it; StrokePoint and EndStroke clear it before drawing.
        /// </summary>
        private Rectangle dirtyRect;

        /// <summary>
        /// Surface read by clone dabs and by the felt pen colour pickup, as opposed to
        /// canvasSurface, which dabs are written to.
        /// </summary>
        private Surface originalSurface;
        private Surface canvasSurface;
        /// <summary>
        /// Weight-by-distance function for the brush tip, rebuilt from the brush's tip type at each
        /// BeginStroke.
        /// </summary>
        private TipFunc tipFunc;
        private bool interpolated = true;
        /// <summary>
        /// Backing field for PreserveAlpha; when true, erase dabs use ErasePreserveAlpha instead of
        /// Erase.
        /// </summary>
        private bool isBackgroundLayer = false;

        protected Bitmap paperImage;
        /// <summary>
        /// Pixel form of paperImage used as grain by grainy dabs; rebuilt, with the old one
        /// disposed, whenever PaperTexture changes.
        /// </summary>
        private MemorySurface paperSurface;
        private ColorMappingFilter burnFilter;
        private ColorMappingFilter dodgeFilter;
        private ConvolutionFilter blurFilter;
        private ConvolutionFilter sharpFilter;
        private BlendFilter blendFilter = new BlendFilter();

        /// <summary>
        /// Clone source point in canvas coordinates; the default lies far off the canvas.
        /// </summary>
        private Point referencePoint = new Point(-1000, -1000);
        /// <summary>
        /// Offset from the first sample of a clone stroke to referencePoint. Cleared whenever
        /// ReferencePoint is set and filled by the next StrokePoint when the brush shows a
        /// reference point.
        /// </summary>
        private Point offsetToReferencePoint = Point.Empty;
        private SelectionMask selectionMask;
        private Rectangle selectionBounds = Rectangle.Empty;
        /// <summary>
        /// Shift between layer and selection-mask coordinates; BlendEffect subtracts it before
        /// reading the mask, and the blend filter receives it for ordinary dabs.
        /// </summary>
        private Point zeroPoint = Point.Empty;

        /// <summary>
        /// When set, dabs are limited to the selection; null means the whole canvas is paintable.
        /// </summary>
        public SelectionMask SelectionMask
        {
            get { return selectionMask; }
            set { selectionMask = value; }
        }
        public Rectangle SelectionBounds
        {
            get { return selectionBounds; }
            set { selectionBounds = value; }
        }
        public Point ZeroPoint
        {
            get { return zeroPoint; }
            set { zeroPoint = value; }
        }
        public Paintbrush Paintbrush
        {
            get { return brush; }
            // Setting the brush calls the OnBrushChanged hook right away, so a subclass can react
            // before the next stroke.
            set
            {
                brush = value;
                OnBrushChanged();
            }
        }

        /// <summary>
        /// Felt pen pickup surface, twice the brush size on a side. BeginStroke floods it with the
        /// brush colour; BlendColorFletpen colours each dab from it and then mixes colours from
        /// OriginalSurface into it, so picked-up colour carries from dab to dab within a stroke.
        /// </summary>
        public MemorySurface OrginDab;
        private void InitBlendDab()
        {
            // Only felt pen brushes use the pickup surface. It is recreated when its width no
            // longer matches twice the brush size, e.g. Size 12 gives 24 by 24; a size change
            // disposes the old surface first, and a first call just allocates.
            if (brush.Name == Properties.Resources.FeltPen)
            {
                float size = brush.Size * (1 + brush.MinSizePercent * 0);
                size *= 2;
                if (OrginDab != null && OrginDab.Width != size)
                {
                    OrginDab.Dispose();
                    OrginDab = new MemorySurface((int)size, (int)size);
                }
                if (OrginDab == null)
                {
                    OrginDab = new MemorySurface((int)size, (int)size);
                }
            }
        }
        public Surface OriginalSurface
        {
            get { return originalSurface; }
            set { originalSurface = value; }
        }

        public Surface CanvasSurface
        {
            get { return canvasSurface; }
            set
            {
                canvasSurface = value;
                OnCanvasSurfaceChanged();
            }
        }

        public Point ReferencePoint
        {
            get { return referencePoint; }
            set
            {
                // A new reference point clears the stored offset so the next clone stroke measures
                // a fresh offset from its first sample.
                referencePoint = value;
                offsetToReferencePoint = Point.Empty;
            }
        }

        public Point OffsetToReferencePoint
        {
            get { return offsetToReferencePoint; }
        }

        public virtual Rectangle DirtyRectangle
        {
            get { return dirtyRect; }
        }

        public bool PreserveAlpha
        {
            get { return isBackgroundLayer; }
            set { isBackgroundLayer = value; }
        }

        public virtual Bitmap PaperTexture
        {
            get { return paperImage; }
            set
            {
                // Assigning the bitmap already held returns early, so paperSurface is not rebuilt.
                if (paperImage == value)
                    return;

                // null falls back to the embedded paper image, so grainy dabs always have a
                // texture to read.
                if (value == null)
                    paperImage = new Bitmap(GetType().Assembly.GetManifestResourceStream(
                        "Brilator.Painter.Resources.paper.png"));
                else
                    paperImage = value;

                if (paperSurface != null)
                    paperSurface.Dispose();
                // The bitmap is locked read-only just while the MemorySurface is built from it;
                // the using block unlocks it afterwards.
                using (BitmapSurface surf = BitmapSurface.LockBits(paperImage, ImageLockMode.ReadOnly))
                {
                    paperSurface = new MemorySurface(surf);
                }
            }
        }
        #endregion

        #region 构造函数、析构函数
        /// <summary>
        /// Loads the default paper and builds four fixed filters once for reuse by every matching
        /// dab: burn and dodge are colour mappings with reciprocal factors 1.5 and 1/1.5, blur and
        /// sharpen are convolutions.
        /// </summary>
        public PainterBase()
        {
            PaperTexture = new Bitmap(GetType().Assembly.GetManifestResourceStream(
                "Brilator.Painter.Resources.paper.png"));
            burnFilter = new ColorMappingFilter();
            burnFilter.BurnDodge(1.5f);
            dodgeFilter = new ColorMappingFilter();
            dodgeFilter.BurnDodge(1.0f / 1.5f);
            blurFilter = new ConvolutionFilter();
            blurFilter.Blur();
            sharpFilter = new ConvolutionFilter();
            sharpFilter.Sharpen();
        }
        /// <summary>
        /// Releases the paper surface only.
        /// </summary>
        public virtual void Dispose()
        {
            if (paperSurface != null)
            {
                paperSurface.Dispose();
            }
        }
        #endregion

        #region VIRTUAL FUNCTIONS
        /// <summary>
        /// Hook called after the Paintbrush setter stores the new brush; empty here.
        /// </summary>
        protected virtual void OnBrushChanged()
        {
        }

        /// <summary>
        /// Hook called after CanvasSurface is replaced; empty here.
        /// </summary>
        protected virtual void OnCanvasSurfaceChanged()
        {
        }

        /// <summary>
        /// Opens a stroke: resets the sample count, spacing carry and dirty area, and builds the
        /// tip function from the current brush, so a brush must be set first. For felt pens it also
        /// sizes the pickup surface and floods it with the brush colour, the colour the first dabs
        /// take.
        /// </summary>
        public virtual void BeginStroke()
        {
            pointNum = 0;
            startT = 0;
            dirtyRect = Rectangle.Empty;
            tipFunc = TipFunc.FromTipType(brush.TipType);
            if (brush.Name == Properties.Resources.FeltPen)
            {
                InitBlendDab();
                OrginDab.Fill(Pixel.FromColor(brush.Color));
            }
        }

        /// <summary>
        /// Closes a stroke. With interpolation and more than three samples, the last spline segment
        /// is drawn with the newest sample repeated as the fourth point, so the curve extends
        /// toward the final sample. pointNum = -1 then makes StrokePoint a no-op until the next
        /// BeginStroke.
        /// </summary>
        public virtual void EndStroke()
        {
            dirtyRect = Rectangle.Empty;
            if (interpolated)
            {
                if (pointNum == 3)
                {
                    // With exactly three samples counted, the last two are joined by a straight
                    // line.
                    DrawLine(penPoints[pointNum - 2], penPoints[pointNum - 1], startT);
                }
                else if (pointNum > 3)
                {
                    InterpolateStroke(penPoints[(pointNum - 3) % 4], penPoints[(pointNum - 2) % 4],
                        penPoints[(pointNum - 1) % 4], penPoints[(pointNum - 1) % 4]);
                }
            }

            pointNum = -1;
        }

        /// <summary>
        /// Adds one pen sample, raising its pressure to pressurePower first. In interpolated mode
        /// the first sample is copied into the three older ring slots and both earlier control
        /// values, so later segments grow out of it; each call then draws the segment formed by the
        /// last four samples. Otherwise each call draws a straight line from the previous sample,
        /// the first one a single dab.
        /// </summary>
        public virtual void StrokePoint(float x, float y, float p)
        {
            if (pointNum < 0)
                return;

            if (brush.ShowsReferencePoint)
            {
                // The offset comes from the first sample after ReferencePoint was set and is kept
                // for the stroke, so the clone source moves with the pen. If the measured offset
                // is (0, 0), IsEmpty stays true and it is measured again on the next sample.
                if (offsetToReferencePoint.IsEmpty)
                {
                    offsetToReferencePoint.X = referencePoint.X - (int)x;
                    offsetToReferencePoint.Y = referencePoint.Y - (int)y;
                }
            }

            // Cleared so DirtyRectangle reports only what this sample draws.
            dirtyRect = Rectangle.Empty;

            p = (float)Math.Pow(p, pressurePower);

            if (interpolated)
            {
                if (pointNum == 0)
                {
                    // Example: a first sample (5, 7, 0.4) fills slots 0 to 2 and prevBP[0..1] with
                    // (5, 7, 0.4); pointNum becomes 3, the sample also goes into slot 3, and
                    // InterpolateStroke gets four equal points.
                    penPoints[0].x = penPoints[1].x = penPoints[2].x = prevBP[0].x = prevBP[1].x = x;
                    penPoints[0].y = penPoints[1].y = penPoints[2].y = prevBP[0].y = prevBP[1].y = y;
                    penPoints[0].p = penPoints[1].p = penPoints[2].p = prevBP[0].p = prevBP[1].p = p;
                    pointNum = 3;
                }
                penPoints[pointNum % 4] = new PenPoint(x, y, p);
                // Indices wrap with % 4: at pointNum 6 the segment uses slots 3, 0, 1 and 2,
                // oldest to newest.
                InterpolateStroke(penPoints[(pointNum - 3) % 4], penPoints[(pointNum - 2) % 4],
                    penPoints[(pointNum - 1) % 4], penPoints[pointNum % 4]);
                pointNum++;
            }
            else
            {
                // idx alternates 0, 1, 0, ..., so the previous sample is always in slot 1 - idx.
                int idx = pointNum % 2;
                penPoints[idx] = new PenPoint(x, y, p);
                if (pointNum == 0)
                    startT = DrawLine(penPoints[0], penPoints[0], startT);
                else
                    startT = DrawLine(penPoints[1 - idx], penPoints[idx], startT);
                pointNum++;
            }
        }
        #endregion

        #region PRIVATE FUNCTIONS
        #region 插值过程
        /// <summary>
        /// Smoothed control values kept between calls: [0] and [1] come from the two previous
        /// segments, [2] and [3] are computed fresh for the current one.
        /// </summary>
        PenPoint[] prevBP = new PenPoint[4];
        /// <summary>
        /// Scratch points: [0] and [1] hold the spline start and end and later the ends of each
        /// straight piece; [2] holds the midpoint used for the dirty area.
        /// </summary>
        PenPoint[] tempPoint = new PenPoint[3];
        /// <summary>
        /// The four blended control points fed to the B-spline.
        /// </summary>
        PenPoint[] bpM = new PenPoint[4];

        private static float CalcCtrlPoint(float v, float vpre, float vnxt, float factor)
        {
            return (3 * v + vpre - (vnxt - v) * factor) / 4;
        }
        /// <summary>
        /// Smooths v toward its two neighbours with weights 4:1:1, adding 4 / 80 = 0.05 before
        /// dividing by 6. Example: v = 10, vpre = 12, vnxt = 8 gives (40 + 12 + 8 + 0.05) / 6 ≈
        /// 10.008.
        /// </summary>
        private float CalcCtrlPoint2(float v, float vpre, float vnxt)
        {
            return (4 * v + vpre + vnxt + deltaInterpolate / 80f) / 6;
        }
        private float CalcCtrlPoint3(float v, float vpre, float vnxt)
        {
            return (4 * v + vpre - (vnxt - v) * deltaInterpolate / 80f) / 5;
        }

        /// <summary>
        /// Moves a raw sample one sixth of the way toward its control value, pM = (5 * p0 + p1) /
        /// 6, for x, y and pressure alike. Example: 12 and 18 give 13.
        /// </summary>
        private void ComputeMid(ref PenPoint p0, ref PenPoint p1, ref PenPoint pM)
        {
            pM.x = (p0.x * 5 + p1.x) / 6;
            pM.y = (p0.y * 5 + p1.y) / 6;
            pM.p = (p0.p * 5 + p1.p) / 6;
        }

        /// <summary>
        /// Evaluates a uniform cubic B-spline at u; the four basis weights sum to 6 for every u. At
        /// u = 0 the result is (p0 + 4p1 + p2) / 6 and at u = 1 it is (p1 + 4p2 + p3) / 6. Pressure
        /// is clamped to [0, 1] because the weighting can overshoot it.
        /// </summary>
        private void ComputeBSpline3(ref PenPoint p0, ref PenPoint p1, ref PenPoint p2, ref PenPoint p3, ref PenPoint cp, float u)
        {
            float u2 = u * u;
            float u3 = u2 * u;
            float b3 = -u3 + 3 * u2 - 3 * u + 1;
            float b2 = 3 * u3 - 6 * u2 + 4;
            float b1 = -3 * u3 + 3 * u2 + 3 * u + 1;
            float b0 = u3;

            cp.x = (p0.x * b3 + p1.x * b2 + p2.x * b1 + p3.x * b0) / 6;
            cp.y = (p0.y * b3 + p1.y * b2 + p2.y * b1 + p3.y * b0) / 6;
            cp.p = (p0.p * b3 + p1.p * b2 + p2.p * b1 + p3.p * b0) / 6;

            if (cp.p > 1)
                cp.p = 1;
            if (cp.p < 0)
                cp.p = 0;

        }

        /// <summary>
        /// Draws one spline segment: computes fresh smoothed values for the two middle samples,
        /// blends each of the four samples with a control value, evaluates start, end and midpoint
        /// to set the dirty area, splits the segment by chord length into pieces about
        /// deltaInterpolate long and draws each through DrawLine, then shifts prevBP for the next
        /// call.
        /// </summary>
        private void InterpolateStroke(PenPoint p0, PenPoint p1, PenPoint p2, PenPoint p3)
        {
            // prevBP[2] smooths p1 against p2 and p0; the two neighbour arguments are summed, so
            // their order does not matter.
            prevBP[2].x = CalcCtrlPoint2(p1.x, p2.x, p0.x);
            prevBP[2].y = CalcCtrlPoint2(p1.y, p2.y, p0.y);
            prevBP[2].p = CalcCtrlPoint2(p1.p, p2.p, p0.p);

            prevBP[3].x = CalcCtrlPoint2(p2.x, p1.x, p3.x);
            prevBP[3].y = CalcCtrlPoint2(p2.y, p1.y, p3.y);
            prevBP[3].p = CalcCtrlPoint2(p2.p, p1.p, p3.p);

            // Sample i is paired with prevBP[i]; slots 0 and 1 still hold values from earlier
            // segments, so smoothing reaches back across calls.
            ComputeMid(ref p0, ref prevBP[0], ref bpM[0]);
            ComputeMid(ref p1, ref prevBP[1], ref bpM[1]);
            ComputeMid(ref p2, ref prevBP[2], ref bpM[2]);
            ComputeMid(ref p3, ref prevBP[3], ref bpM[3]);

            ComputeBSpline3(ref bpM[0], ref bpM[1], ref bpM[2], ref bpM[3], ref tempPoint[0], 0);
            ComputeBSpline3(ref bpM[0], ref bpM[1], ref bpM[2], ref bpM[3], ref tempPoint[1], 1);
            ComputeBSpline3(ref bpM[0], ref bpM[1], ref bpM[2], ref bpM[3], ref tempPoint[2], 0.5f);

            // Padding for the dab radius plus shatter spread. Example: Size 10 and Shatter 0.5
            // give ceil(5 * 1.5) + 1 = 9 pixels.
            float r = (float)Math.Ceiling(brush.Size / 2 * (1 + brush.Shatter)) + 1;

            // The edges are clamped to the canvas.
            dirtyRect = Rectangle.FromLTRB(
                    Math.Max((int)Math.Floor(Math.Min(tempPoint[0].x, tempPoint[2].x) - r), 0),
                    Math.Max((int)Math.Floor(Math.Min(tempPoint[0].y, tempPoint[2].y) - r), 0),
                    Math.Min((int)Math.Floor(Math.Max(tempPoint[0].x, tempPoint[2].x) + r), canvasSurface.Width),
                    Math.Min((int)Math.Floor(Math.Max(tempPoint[0].y, tempPoint[2].y) + r), canvasSurface.Height));

            // The segment's area is the union of the padded boxes around start to midpoint and
            // midpoint to end.
            dirtyRect = Rectangle.Union(dirtyRect, Rectangle.FromLTRB(
                    Math.Max((int)Math.Floor(Math.Min(tempPoint[1].x, tempPoint[2].x) - r), 0),
                    Math.Max((int)Math.Floor(Math.Min(tempPoint[1].y, tempPoint[2].y) - r), 0),
                    Math.Min((int)Math.Floor(Math.Max(tempPoint[1].x, tempPoint[2].x) + r), canvasSurface.Width),
                    Math.Min((int)Math.Floor(Math.Max(tempPoint[1].y, tempPoint[2].y) + r), canvasSurface.Height)));

            // Number of pieces: the chord divided by deltaInterpolate, rounded half up. Example: a
            // 10-pixel chord gives (int)(0.5 + 2.5) = 3 pieces, ending at u = 1/3, 2/3 and 1.
            int segmentCount = (int)(0.5 + Math.Sqrt((tempPoint[1].x - tempPoint[0].x) * (tempPoint[1].x - tempPoint[0].x) + (tempPoint[1].y - tempPoint[0].y) * (tempPoint[1].y - tempPoint[0].y)) / deltaInterpolate);
            // Chords under 6 pixels give one straight line from start to end.
            if (segmentCount <= 1)
                startT = DrawLine(tempPoint[0], tempPoint[1], startT);
            else
            {
                for (int i = 1; i <= segmentCount; i++)
                {
                    // tempPoint[1] takes the next point and then becomes the start of the
                    // following piece, so pieces chain without gaps while startT threads the
                    // spacing through them.
                    ComputeBSpline3(ref bpM[0], ref bpM[1], ref bpM[2], ref bpM[3], ref tempPoint[1], i / (float)segmentCount);
                    startT = DrawLine(tempPoint[0], tempPoint[1], startT);
                    tempPoint[0] = tempPoint[1];
                }
            }
            // Shifts the control history by one so the next segment's slots 0 and 1 hold this
            // segment's [1] and [2].
            prevBP[0] = prevBP[1];
            prevBP[1] = prevBP[2];
        }
        #endregion

        /// <summary>
        /// Draws a chain of cubic Beziers where each curve's end is the next one's start: points
        /// 0–3, 3–6, and so on, i advancing by three per curve. Example: 7 points give two curves;
        /// fewer than 4 draw nothing, and trailing points that do not complete a curve are ignored.
        /// Pressure p holds for the whole chain.
        /// </summary>
        public void DrawBezierCurves(PointF[] bezierPoints, float p)
        {
            for (int i = 0; i < bezierPoints.Length - 3; )
            {
                float startPX = bezierPoints[i].X;
                float startPY = bezierPoints[i].Y;
                float controlPointOneX = bezierPoints[++i].X;
                float controlPointOneY = bezierPoints[i].Y;
                float controlPointTwoX = bezierPoints[++i].X;
                float controlPointTwoY = bezierPoints[i].Y;
                float endPX = bezierPoints[++i].X;
                float endPY = bezierPoints[i].Y;
                DrawBezier(startPX, startPY, controlPointOneX, controlPointOneY, controlPointTwoX, controlPointTwoY, endPX, endPY, p);
            }
        }

        /// <summary>
        /// Entry point for one cubic Bezier at constant pressure p.
        /// </summary>
        public void DrawBezierCurve(float x1, float y1, float cx1, float cy1, float cx2, float cy2, float x2, float y2, float p)
        {
            DrawBezier(x1, y1, cx1, cy1, cx2, cy2, x2, y2, p);
        }

        /// <summary>
        /// Splits the curve by its chord, not its arc length, into one piece per 8 pixels, rounded.
        /// Example: ends 40 pixels apart give 5 pieces at t = 0.2 to 1.0. Ends under 12 pixels
        /// apart are joined by one straight line, ignoring the control points. startT is not reset,
        /// so dab spacing continues from what was drawn before.
        /// </summary>
        private void DrawBezier(float x1, float y1, float cx1, float cy1, float cx2, float cy2, float x2, float y2, float p)
        {
            float d = (float)Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
            int segmentCount = (int)Math.Round(d / 8);

            PenPoint p0 = new PenPoint(x1, y1, p);
            PenPoint p1 = new PenPoint(x2, y2, p);
            if (segmentCount <= 1)
            {
                startT = DrawLine(p0, p1, startT);
            }
            else
            {
                PenPoint pStart = p0;
                for (int i = 1; i <= segmentCount; i++)
                {
                    float t = (float)i / segmentCount;
                    PenPoint pEnd = new PenPoint((float)MathX.Bezier(x1, cx1, cx2, x2, t),
                        (float)MathX.Bezier(y1, cy1, cy2, y2, t),
                        MathX.Saturate((float)MathX.Bezier(p, p, p, p, t)));
                    startT = DrawLine(pStart, pEnd, startT);
                    pStart = pEnd;
                }
                // A last line joins the final computed point to the exact end (x2, y2).
                startT = DrawLine(pStart, p1, startT);
            }
        }

        /// <summary>
        /// Places dabs along a straight piece and returns where the next piece's first dab goes.
        /// Dabs sit at distances startT, startT + step, ... up to the length, with pressure
        /// interpolated linearly; each step is max(MinSpacing, 2 * radius * Spacing) using the
        /// radius the dab actually got. The return is the overshoot past the end. Example: length
        /// 10, startT 2, step 4 puts dabs at 2, 6 and 10 and returns 14 - 10 = 4.
        /// </summary>
        private float DrawLine(PenPoint p0, PenPoint p1, float startT)
        {
            if (brush == null)
                return 0;

            Pixel color = Pixel.FromColor(brush.Color);

            float t;
            float dx = p1.x - p0.x;
            float dy = p1.y - p0.y;
            float dxy = (float)Math.Sqrt(dx * dx + dy * dy);
            // A zero-length piece draws one dab with no direction (NaN angle) only when no spacing
            // is pending; otherwise it returns startT unchanged, so repeated samples at one spot
            // add no dabs.
            if (dxy == 0)
            {
                if (startT > 0)
                    return startT;

                float angle = float.NaN;
                float radius = DrawDab(p0.x, p0.y, p0.p, color, angle);
                t = Math.Max(brush.MinSpacing, 2 * radius * brush.Spacing);
            }
            else
            {
                // Stroke direction in radians, used for dab rotation and the smudge offset.
                float angle = (float)Math.Atan2(dy, dx);
                dx /= dxy;
                dy /= dxy;
                //move one dab along stroke then draw until
                //at end of stroke (note, t exceeds dxy at the end)
                for (t = startT; t <= dxy; )
                {
                    float radius = DrawDab(
                        dx * t + p0.x,
                        dy * t + p0.y,
                        t / dxy * (p1.p - p0.p) + p0.p,
                        color, angle);
                    t += Math.Max(brush.MinSpacing, 2 * radius * brush.Spacing);
                }
                t = t - dxy;
            }
            return t;
        }

        /// <summary>
        /// 画笔随机颜色
        /// </summary>
        private void ApplyJitter(ref float x, ref float y, ref float radius, ref Pixel color, ref float angle)
        {
            // Shatter shifts the centre in each axis by radius * Shatter times its own factor 2 *
            // RandomSingle() - 1.
            if (brush.Shatter > 0)
            {
                float j = radius * brush.Shatter;
                x += j * (2 * MathX.RandomSingle() - 1);
                y += j * (2 * MathX.RandomSingle() - 1);
            }
            // Size jitter only shrinks the radius, by a random share of SizeJitter, and never
            // below 0.5 pixels.
            if (brush.SizeJitter > 0)
            {
                radius -= radius * brush.SizeJitter * MathX.RandomSingle();
                radius = Math.Max(radius, 0.5f);
            }
            // Captured dabs need a definite angle: without angle jitter they are drawn at 0
            // whatever the stroke direction; with it, a NaN angle from a zero-length piece starts
            // at 0 before the random turn is added.
            if (brush.DabType == BrushDabType.Captured)
            {
                if (brush.AngleJitter > 0)
                {
                    if (angle.Equals(float.NaN))
                        angle = 0f;
                    float angleJ = MathX.DegreeToRadian(brush.AngleJitter);
                    angle += (MathX.RandomSingle() * 2 - 1) * angleJ;
                }
                else
                {
                    angle = 0f;
                }
            }
            else
            {
                // Other dab types jitter the stroke angle as is; a NaN angle stays NaN, since NaN
                // plus any number is NaN.
                if (brush.AngleJitter > 0)
                {
                    float angleJ = MathX.DegreeToRadian(brush.AngleJitter);
                    angle += (MathX.RandomSingle() * 2 - 1) * angleJ;
                }
            }
            // Colour jitter goes through HSV: hue wraps, saturation and value are clamped to [0,
            // 1], and each moves by its jitter times RandomSingle() - 0.5; alpha is kept. color is
            // the dab's own copy, so changes do not build up from dab to dab.
            if (brush.HJitter > 0 || brush.SJitter > 0 || brush.VJitter > 0)
            {
                float h, s, v;
                ColorSpace.RgbToHsv(color.R / 255f, color.G / 255f, color.B / 255f, out h, out s, out v);
                if (brush.HJitter > 0)
                    h = MathX.Wrap(h + brush.HJitter * (MathX.RandomSingle() - 0.5f));
                if (brush.SJitter > 0)
                    s = MathX.Saturate(s + brush.SJitter * (MathX.RandomSingle() - 0.5f));
                if (brush.VJitter > 0)
                    v = MathX.Saturate(v + brush.VJitter * (MathX.RandomSingle() - 0.5f));
                float r, g, b;
                ColorSpace.HsvToRgb(h, s, v, out r, out g, out b);
                color.R = (byte)(r * 255);
                color.G = (byte)(g * 255);
                color.B = (byte)(b * 255);
            }
        }

        /// <summary>
        /// Draws one dab centred at (x, y) and returns its final radius, which DrawLine uses for
        /// spacing. The dab is built in a fresh square surface covering the radius plus a one-pixel
        /// margin, filled by the routine for the brush's dab type, given its round alpha by the tip
        /// function where needed, and blended into the canvas, through the selection mask when set.
        /// </summary>
        private float DrawDab(float x, float y, float p, Pixel color, float angle)
        {
            //fudge pressure for airbrushes so they come on more quickly
            if (brush.DabType == BrushDabType.Grainy)
                p = (float)Math.Pow(p, 2.5);

            // Pressure blends between the minimum and full size, with a diameter of at least 1.
            // Example: Size 20, MinSizePercent 0.2, p 0.5 give 20 * (0.5 + 0.1) = 12, radius 6.
            // Flow scales the same way with MinFlowPercent.
            float radius = Math.Max(brush.Size * (p + brush.MinSizePercent * (1 - p)), 1) * 0.5f;
            float flow = brush.Flow * (p + brush.MinFlowPercent * (1 - p));
            ApplyJitter(ref x, ref y, ref radius, ref color, ref angle);

            // Example: x = 10.3 and radius 6 give left 3 and width ceil(16.3) + 1 - 3 = 15. The
            // height reuses that width, measured on x only, and offset_x = 7.3 is the centre
            // inside the dab surface.
            Point topLeft = new Point(
                (int)Math.Floor(x - radius) - 1,
                (int)Math.Floor(y - radius) - 1);
            int diameter = (int)Math.Ceiling(x + radius) + 1 - topLeft.X;

            MemorySurface surf = new MemorySurface(diameter, diameter);
            float offset_x = x - topLeft.X;
            float offset_y = y - topLeft.Y;

            // Blend types other than Buildup and Erase use BlendMode's default value.
            BlendMode bm = default(BlendMode);
            switch (brush.BlendType)
            {
                case BrushBlendType.Buildup:
                    bm = BlendMode.Buildup;
                    break;
                case BrushBlendType.Erase:
                    bm = PreserveAlpha ? BlendMode.ErasePreserveAlpha : BlendMode.Erase;
                    break;
            }

            // Effect dabs (smudge, burn, dodge, blur, sharpen) write into the canvas themselves in
            // BlendEffect, so they skip both the tip pass and the blend filter; the mode they set
            // is not applied. The pixel airbrush already weights by the tip and skips only the tip
            // pass.
            bool needDrawTip = true;
            bool needBlendToCanvas = true;
            bool isUseOcl = false;
            switch (brush.DabType)
            {
                case BrushDabType.Image:
                case BrushDabType.Captured:
                    ApplayCapturedDab(surf, color, angle, radius, flow);
                    break;
                case BrushDabType.Textured:
                    ApplyTexturedDab(surf, topLeft.X, topLeft.Y, color);
                    break;
                case BrushDabType.Grainy:
                    ApplyGrainyDab(surf, topLeft.X, topLeft.Y, color);
                    break;
                case BrushDabType.JustAddWater:
                    ApplyWaterDab(surf, topLeft.X, topLeft.Y, x, y);
                    break;
                case BrushDabType.Clone:
                    ApplyCloneDab(surf, topLeft.X, topLeft.Y);
                    break;
                case BrushDabType.Smudge:
                    ApplySmudgeDab(surf, topLeft.X, topLeft.Y, angle, x, y, radius, flow);
                    bm = BlendMode.ErasePreserveAlpha;
                    needDrawTip = false;
                    needBlendToCanvas = false;
                    break;
                case BrushDabType.Burn:
                    ApplyFilterDab(surf, topLeft.X, topLeft.Y, burnFilter, x, y, radius, flow);
                    bm = BlendMode.ErasePreserveAlpha;
                    needDrawTip = false;
                    needBlendToCanvas = false;
                    break;
                case BrushDabType.Dodge:
                    ApplyFilterDab(surf, topLeft.X, topLeft.Y, dodgeFilter, x, y, radius, flow);
                    bm = BlendMode.ErasePreserveAlpha;
                    needDrawTip = false;
                    needBlendToCanvas = false;
                    break;
                case BrushDabType.PixelAirbrush:
                    ApplyPixelAirbrushDab(surf, offset_x, offset_y, radius, flow, color);
                    needDrawTip = false;
                    break;
                case BrushDabType.Blur:
                    // The shared static Filter.Is_Use_Ocl flag is off for this filter call and is
                    // turned back on only if it was on, so it has the same value after the dab as
                    // before.
                    isUseOcl = MyLib.Pix32.Filter.Is_Use_Ocl;
                    MyLib.Pix32.Filter.Is_Use_Ocl = false;
                    ApplyFilterDab(surf, topLeft.X, topLeft.Y, blurFilter, x, y, radius, flow);
                    bm = BlendMode.ErasePreserveAlpha;
                    needDrawTip = false;
                    needBlendToCanvas = false;
                    if (isUseOcl)
                        MyLib.Pix32.Filter.Is_Use_Ocl = isUseOcl;
                    break;
                case BrushDabType.Sharpen:
                    // Same save, disable and restore of Is_Use_Ocl as for blur.
                    isUseOcl = MyLib.Pix32.Filter.Is_Use_Ocl;
                    MyLib.Pix32.Filter.Is_Use_Ocl = false;

                    ApplyFilterDab(surf, topLeft.X, topLeft.Y, sharpFilter, x, y, radius, flow);
                    bm = BlendMode.ErasePreserveAlpha;
                    needDrawTip = false;
                    needBlendToCanvas = false;
                    if (isUseOcl)
                        MyLib.Pix32.Filter.Is_Use_Ocl = isUseOcl;
                    break;
                default:
                    {
                        // Felt pen dabs take colour from the pickup surface; other plain dabs get
                        // the flat colour and take their shape from the tip pass.
                        if (brush.Name == Properties.Resources.FeltPen)
                        {
                            BlendColorFletpen(surf, x, y, radius, topLeft, color);
                        }
                        else
                        {
                            surf.Fill(color);
                        }
                    }
                    break;
            }

            if (needDrawTip)
            {
                ApplyTipFunc(surf, offset_x, offset_y, radius, flow, angle);
            }

            // Set even when the blend is skipped, so the filter keeps the last dab's mode.
            blendFilter.BlendMode = bm;
            if (needBlendToCanvas)
            {
                if (selectionMask != null)
                {
                    // The mask surface, its bounds and zeroPoint go to the blend so the dab lands
                    // only inside the selection.
                    blendFilter.Apply(surf, canvasSurface, topLeft, selectionMask.MaskSurface, selectionBounds, zeroPoint);
                }
                else
                {
                    blendFilter.Apply(surf, canvasSurface, topLeft);
                }
            }

            surf.Dispose();

            return radius;
        }

        /// <summary>
        /// Felt pen colouring in two passes. Pass one fills the dab: pixels over transparent canvas
        /// take the brush colour, the rest a 3×3 weighted average of the pickup surface at the
        /// matching spot. Pass two updates the pickup surface from OriginalSurface and the brush
        /// colour, so later dabs carry the mix. The first Parallel.For ends before the second
        /// starts, so pass one reads the pickup surface as it was before this dab.
        /// </summary>
        private unsafe void BlendColorFletpen(Surface ms, float x, float y, float radius, Point topLeft, Pixel color)
        {
            #region 裸画笔算法
            int OriginWidth = OrginDab.Width;
            int OriginHeight = OrginDab.Height;
            // Maps the dab's corner into pickup coordinates, with the pickup surface centred on
            // the dab. Example: a 20×20 pickup surface, y = 50.4 and radius 5 give floor(45.4) -
            // floor(40.4) = 5.
            int topOr = (int)(Math.Floor((double)(y - radius)) - Math.Floor((double)(y - OriginHeight / 2)));
            int leftOr = (int)(Math.Floor((double)(x - radius)) - Math.Floor((double)(x - OriginWidth / 2)));

            Parallel.For(0, ms.Height, new Action<int>(row =>
            {
                if (topLeft.Y + row >= 0 && topLeft.Y + row < canvasSurface.Height)
                {
                    Pixel* canvasP = canvasSurface[topLeft.Y + row] + topLeft.X;
                    Pixel* MaskP = ms[row];
                    Pixel* OrginP = OrginDab[topOr + row] + leftOr;
                    // Neighbour rows, and columns below, are clamped to the pickup surface so the
                    // 3×3 window stays inside it at the edges.
                    int startY = topOr + row - 1 > 0 ? topOr + row - 1 : 0;
                    int endY = topOr + row + 1 < OrginDab.Height - 1 ? topOr + row + 1 : OrginDab.Height - 1;
                    for (int col = 0; col < ms.Width; col++)
                    {
                        if (topLeft.X + col >= 0 && topLeft.X + col < canvasSurface.Width)
                        {
                            if (canvasP->A == 0)
                            {
                                *MaskP = color;
                            }
                            else
                            {
                                int startX = leftOr + col - 1 > 0 ? leftOr + col - 1 : 0;
                                int endX = leftOr + col + 1 < OrginDab.Width - 1 ? leftOr + col + 1 : OrginDab.Width - 1;

                                // Weights are 2, 4, 2 on the middle row (the matching pixel gets
                                // 2, its left neighbour 4) and 1, 2, 1 above and below; they sum
                                // to 16, which the division by 16 undoes.
                                int R = OrginP->R * 2 + OrginDab[topOr + row][startX].R * 4 + OrginDab[topOr + row][endX].R * 2 +
                                    OrginDab[startY][startX].R * 1 + OrginDab[startY][leftOr + col].R * 2 + OrginDab[startY][endX].R * 1 +
                                    OrginDab[endY][startX].R * 1 + OrginDab[endY][leftOr + col].R * 2 + OrginDab[endY][endX].R * 1;

                                int G = OrginP->G * 2 + OrginDab[topOr + row][startX].G * 4 + OrginDab[topOr + row][endX].G * 2 +
                                    OrginDab[startY][startX].G * 1 + OrginDab[startY][leftOr + col].G * 2 + OrginDab[startY][endX].G * 1 +
                                    OrginDab[endY][startX].G * 1 + OrginDab[endY][leftOr + col].G * 2 + OrginDab[endY][endX].G * 1;

                                int B = OrginP->B * 2 + OrginDab[topOr + row][startX].B * 4 + OrginDab[topOr + row][endX].B * 2 +
                                    OrginDab[startY][startX].B * 1 + OrginDab[startY][leftOr + col].B * 2 + OrginDab[startY][endX].B * 1 +
                                    OrginDab[endY][startX].B * 1 + OrginDab[endY][leftOr + col].B * 2 + OrginDab[endY][endX].B * 1;
                                *MaskP = new Pixel(R / 16, G / 16, B / 16);
                            }
                        }
                        // The three pointers advance together, also for off-canvas columns, so
                        // they stay aligned.
                        MaskP++;
                        OrginP++;
                        canvasP++;
                    }
                }            

            }));
            #endregion

            #region 裸画笔算法
            // New loop ends: rows from topOr and columns from leftOr walk the pickup surface in
            // step with OriginalSurface from topLeft.
            OriginHeight = OriginHeight - topOr + 1;
            OriginWidth = OriginWidth - leftOr + 1;
            Parallel.For(topOr, OriginHeight, new Action<int>(row =>
            {
                if (topLeft.Y + row - topOr >= 0 && topLeft.Y + row - topOr < originalSurface.Height)
                {
                    Pixel* OriginalP = originalSurface[topLeft.Y + row - topOr] + topLeft.X;
                    Pixel* OrginP = OrginDab[row] + leftOr;

                    for (int col = leftOr; col < OriginWidth; col++)
                    {
                        if (topLeft.X + col - leftOr >= 0 && topLeft.X + col - leftOr < originalSurface.Width)
                        {
                            // One draw per pixel decides the update: only 0 mixes in the colour
                            // under the pixel, only 1 mixes in the brush colour.
                            int rand = MathX.Random(0, 3);
                            if (OriginalP->A > 0)
                            {

                                if (rand == 0)
                                {
                                    OrginP->A = color.A;
                                    // 255 - (510 - a - b) * 0.5 equals (a + b) / 2. Example: 100
                                    // and 200 give 255 - 210 * 0.5 = 150. The pickup pixel moves
                                    // halfway toward OriginalSurface's colour and takes the brush
                                    // alpha.
                                    OrginP->B = (byte)(255 - (510 - OriginalP->B - OrginP->B) * 0.5f);
                                    OrginP->G = (byte)(255 - (510 - OriginalP->G - OrginP->G) * 0.5f);
                                    OrginP->R = (byte)(255 - (510 - OriginalP->R - OrginP->R) * 0.5f);
                                }
                            }
                            else
                            {
                                // Over transparent parts the pickup pixel moves halfway toward the
                                // brush colour, alpha included, drifting back to the brush colour
                                // where there is nothing to pick up.
                                if (rand == 1)
                                {
                                    OrginP->B = (byte)(255 - (510 - color.B - OrginP->B) * 0.5f);
                                    OrginP->G = (byte)(255 - (510 - color.G - OrginP->G) * 0.5f);
                                    OrginP->R = (byte)(255 - (510 - color.R - OrginP->R) * 0.5f);
                                    OrginP->A = (byte)(255 - (510 - color.A - OrginP->A) * 0.5f);
                                }
                            }
                        }
                        OriginalP++;
                        OrginP++;
                    }
                }                
            }));
            
            #endregion
        }

        /// <summary>
        /// Rotates (x, y) by the angle given as sine sr and cosine cr, then moves it by (centerx,
        /// centery); only the position of p is written, so its texture coordinates stay.
        /// </summary>
        private void RotateMove(float x, float y, float centerx, float centery, float sr, float cr, ref PixVertex p)
        {
            p.x = x * cr - y * sr + centerx;
            p.y = x * sr + y * cr + centery;
        }

        /// <summary>
        /// Corners of the dab image scaled by scale, rotated by -angle and centred on (centerx,
        /// centery), with texture coordinates (0,0), (1,0), (1,1), (0,1) from the top-left corner
        /// round. Example: a 40×20 image at scale 0.5 spans -10..10 by -5..5 before rotation.
        /// </summary>
        private void CalcDstQuad(float centerx, float centery, float scale, float angle, out PixVertex v0, out PixVertex v1, out PixVertex v2, out PixVertex v3)
        {
            float sr, cr;
            int width = brush.DabImage.Width;
            int height = brush.DabImage.Height;

            v0.x = -(float)width / 2.0f * scale;
            v0.y = -(float)height / 2.0f * scale;
            sr = (float)Math.Sin(-angle);
            cr = (float)Math.Cos(-angle);

            {
                v0.tu = 0.0f;
                v0.tv = 0.0f;
                v1.x = -v0.x;
                v1.y = v0.y;
                v1.tu = 1.0f;
                v1.tv = 0.0f;
                v2.x = -v0.x;
                v2.y = -v0.y;
                v2.tu = 1.0f;
                v2.tv = 1.0f;
                v3.x = v0.x;
                v3.y = -v0.y;
                v3.tu = 0.0f;
                v3.tv = 1.0f;
            }
            RotateMove(v0.x, v0.y, centerx, centery, sr, cr, ref v0);
            RotateMove(v1.x, v1.y, centerx, centery, sr, cr, ref v1);
            RotateMove(v2.x, v2.y, centerx, centery, sr, cr, ref v2);
            RotateMove(v3.x, v3.y, centerx, centery, sr, cr, ref v3);
        }

        /// <summary>
        /// Rasterizes one textured triangle of the rotated quad. Vertices are sorted by y; a flat
        /// triangle, or one wholly above, below, left or right of surf, is skipped. The rest is
        /// drawn as two halves sharing the long edge v0 to v2: v0 to v1 on top, v1 to v2 below.
        /// </summary>
        private void DrawTriangle(PixVertex v0, PixVertex v1, PixVertex v2, int alpha, Surface surf, Pixel color)
        {
            PixVertex[] v = new PixVertex[3];
            v[0] = v0;
            v[1] = v1;
            v[2] = v2;

            PixVertex t;
            if (v[0].y > v[1].y)
            {
                t = v[0]; v[0] = v[1]; v[1] = t;
            }
            if (v[0].y > v[2].y)
            {
                t = v[0]; v[0] = v[2]; v[2] = t;
            }
            if (v[1].y > v[2].y)
            {
                t = v[1]; v[1] = v[2]; v[2] = t;
            }
            if (v[2].y <= v[0].y)
                return;
            if ((v[2].y <= 0.0) || (v[0].y >= surf.Height))
                return;
            if (v[0].x < 0 && v[1].x < 0 && v[2].x < 0)
                return;
            if (v[0].x >= surf.Width && v[1].x >= surf.Width && v[2].x >= surf.Width)
                return;

            Surface dab = brush.GetDabImageSurface();

            DrawHalfTriangle(dab, surf, ref v[0], ref v[1], ref v[0], ref v[2], alpha, color);
            DrawHalfTriangle(dab, surf, ref v[1], ref v[2], ref v[0], ref v[2], alpha, color);
        }

        /// <summary>
        /// Fills rows between the short edge vs0–vs1 and the long edge vl0–vl1 in 16.16 fixed
        /// point: each edge keeps x (s, l) and texture coordinates (sw, sz and lw, lz), each
        /// advanced by a fixed step per row. Rows are clipped to [0, surf.Height), and x is
        /// truncated to whole pixels before scaling.
        /// </summary>
        private void DrawHalfTriangle(Surface dab, Surface surf,
            ref PixVertex vs0, ref PixVertex vs1, ref PixVertex vl0, ref PixVertex vl1, int alpha, Pixel color)
        {
            int yStart = (int)vs0.y;
            int yEnd = (int)vs1.y;
            // Steps divide by the row count minus one; e.g. rows 10 to 20 give 9. At 0 or less the
            // edge does not move.
            int shortCount = yEnd - yStart - 1;
            int y;
            int dy;

            if (yStart < 0)
                dy = 0;
            else
                dy = yStart;

            int ddy;
            if (yEnd > surf.Height)
                ddy = surf.Height;
            else
                ddy = yEnd;

            // Nothing to draw when the clipped range is empty, e.g. the half lies wholly above row
            // 0.
            if (dy >= ddy)
            {
                return;
            }

            int longStep, shortStep, l, s, lw, sw, lz, sz;
            int lwStep, swStep, lzStep, szStep;

            s = 65536 * (int)vs0.x;
            sw = (int)(vs0.tu * (dab.Width - 1)) * 65536;
            sz = (int)(vs0.tv * (dab.Height - 1)) * 65536;

            if (shortCount > 0)
            {
                shortStep = (65536 * (int)(vs1.x) - s) / shortCount;
                swStep = ((int)((vs1.tu - vs0.tu) * (dab.Width - 1)) * 65536) / shortCount;
                szStep = ((int)((vs1.tv - vs0.tv) * (dab.Height - 1)) * 65536) / shortCount;
            }
            else
            {
                shortStep = 0;
                swStep = 0;
                szStep = 0;
            }

            int longCount = (int)vl1.y - (int)vl0.y - 1;
            l = 65536 * (int)vl0.x;
            lw = (int)(vl0.tu * (dab.Width - 1)) * 65536;
            lz = (int)(vl0.tv * (dab.Height - 1)) * 65536;
            if (longCount > 0)
            {
                longStep = (65536 * (int)(vl1.x) - l) / longCount;
                lwStep = ((int)((vl1.tu - vl0.tu) * (dab.Width - 1)) * 65536) / longCount;
                lzStep = ((int)((vl1.tv - vl0.tv) * (dab.Height - 1)) * 65536) / longCount;
            }
            else
            {
                longStep = 0;
                lwStep = 0;
                lzStep = 0;
            }

            // If rows were clipped off the top, the edge jumps ahead by the skipped rows so it
            // enters the visible area where it would have been.
            if ((int)vs0.y != dy)
            {
                int incre = dy - (int)(vs0.y);
                s += incre * shortStep;
                sw += incre * swStep;
                sz += incre * szStep;
            }

            // The long edge starts at the top vertex even for the lower half, so here it also
            // skips the upper half's rows.
            if ((int)vl0.y != dy)
            {
                int incre = dy - (int)(vl0.y);
                l += incre * longStep;
                lw += incre * lwStep;
                lz += incre * lzStep;
            }

            // Either edge can be on the left, so the span is passed with its smaller x first.
            for (y = dy; y < ddy; y++)
            {
                if ((l - s) > 0xffff) // 如果x坐标超过两个像素之差就画内部，否则不画
                {               
                    DrawHalfTriangleScanline(dab, surf, y, s, l, sw, lw, sz, lz, alpha, color);
                }
                else
                {
                    if ((s - l) > 0xffff) // 如果x坐标超过两个像素之差就画内部，否则不画
                    {                    
                        DrawHalfTriangleScanline(dab, surf, y, l, s, lw, sw, lz, sz, alpha, color);
                    }
                }
                s += shortStep;
                sw += swStep;
                sz += szStep;
                l += longStep;
                lw += lwStep;
                lz += lzStep;
            }
        }

        /// <summary>
        /// Computes v * m / d with a 64-bit product, so 16.16 values times 65536 do not overflow
        /// before dividing.
        /// </summary>
        private int MulDiv(int v, int m, int d)
        {
            return (int)((long)v * (long)m / d);
        }

        /// <summary>
        /// Draws one row of the span x0..x1 (16.16). sw and sz become per-pixel texture steps: e.g.
        /// 10 texels over 20 pixels gives 32768, half a texel per pixel. The texture start is moved
        /// back by the fraction of x0 dropped when it is cut to a whole pixel, columns left of 0
        /// are skipped by advancing it, and x1 is clipped to surf.Width. Image dabs copy texture
        /// colour; captured dabs use the texture as coverage.
        /// </summary>
        private void DrawHalfTriangleScanline(Surface dab, Surface surf, int y,
            int x0, int x1, int u0, int u1, int v0, int v1, int parameter, Pixel color)
        {
            int sw, sz;
            int x0dec = (x0 & 0xffff) >> 8;
            sw = MulDiv(u1 - u0, 65536, (x1 - x0));
            sz = MulDiv(v1 - v0, 65536, (x1 - x0));
            x0 >>= 16;
            x1 >>= 16;
            u0 -= x0dec * sw / 256;
            v0 -= x0dec * sz / 256;
            if (x0 < 0)
            {
                u0 -= x0 * sw;
                v0 -= x0 * sz;
                x0 = 0;
            }
            if (x1 > surf.Width)
                x1 = surf.Width;
            if (x1 <= x0)
                return;
            switch (brush.DabType)
            {
                case BrushDabType.Image:
                    DrawScanlineTexDA(dab, surf, x0, y, x1 - x0, u0, v0, sw, sz, parameter);
                    break;
                case BrushDabType.Captured:
                    DrawScanlineAlphaDA(dab, surf, x0, y, x1 - x0, u0, v0, sw, sz, parameter, color);
                    break;
            }

        }

        /// <summary>
        /// Writes bilinearly sampled texture pixels. Coordinates are 16.16 and clamped to the
        /// image; the right or lower neighbour is read only when its fraction is non-zero, so the
        /// last column and row stay in bounds. The four 8-bit weights sum to 256 × 256, hence
        /// &gt;&gt; 16, and alpha is scaled by alpha / 256: texel alpha 200 with alpha 255 gives
        /// 199. Pixels with alpha 0 are left as they were.
        /// </summary>
        private unsafe void DrawScanlineTexDA(Surface dab, Surface surf, int x0, int y0, int count,
            int sx, int sy, int dx, int dy, int alpha)
        {
            int y, x, u, v;
            Pixel[] rgba = new Pixel[4];
            uint tt1, tt2, tt3, tt4;

            int ofs = y0 * surf.Width + x0;
            int surfwidth = dab.Width;
            int surfheight = dab.Height;

            Pixel* src = dab.Scan0;
            for (int i = 0; i < count; i++)
            {
                Pixel* p = surf.Scan0 + ofs;
                if (sy < 0)
                    v = 0;
                else if (sy > ((surfheight - 1) << 16))
                    v = (surfheight - 1) << 16;
                else
                    v = sy;

                if (sx < 0)
                    u = 0;
                else if (sx > ((surfwidth - 1) << 16))
                    u = (surfwidth - 1) << 16;
                else
                    u = sx;

                x = (v >> 16) * surfwidth + (u >> 16);

                if ((u & 0xffff) != 0)
                    y = 1;
                else
                    y = 0;
                rgba[0] = src[x];
                rgba[1] = src[x + y];

                if ((v & 0xffff) != 0)
                {
                    x += surfwidth;

                    rgba[2] = src[x];
                    rgba[3] = src[x + y];
                }
                else
                {
                    rgba[2] = rgba[0];
                    rgba[3] = rgba[1];
                }
                x = (v & 0xffff) >> 8;
                y = (u & 0xffff) >> 8;
                int t1 = 0x100 - x;
                int t2 = 0x100 - y;
                tt4 = (uint)((((rgba[0].B * t2 + rgba[1].B * y) * t1 + (rgba[2].B * t2 + rgba[3].B * y) * x) >> 16));
                tt3 = (uint)((((rgba[0].G * t2 + rgba[1].G * y) * t1 + (rgba[2].G * t2 + rgba[3].G * y) * x) >> 16));
                tt2 = (uint)((((rgba[0].R * t2 + rgba[1].R * y) * t1 + (rgba[2].R * t2 + rgba[3].R * y) * x) >> 16));
                tt1 = (uint)(((((rgba[0].A * t2 + rgba[1].A * y) * t1 + (rgba[2].A * t2 + rgba[3].A * y) * x) >> 16) * alpha) >> 8);
                if (tt1 > 0)
                {
                    p->B = (byte)(tt4);
                    p->G = (byte)(tt3);
                    p->R = (byte)(tt2);
                    p->A = (byte)tt1;
                }
                sx += dx;
                sy += dy;

                ofs++;
            }
        }

        /// <summary>
        /// Same sampling as DrawScanlineTexDA, but only the texture's blue channel is read, as
        /// coverage: the pixel gets the brush colour with alpha coverage × alpha / 255. Example:
        /// blue 128 and alpha 255 give 128.
        /// </summary>
        private unsafe void DrawScanlineAlphaDA(Surface dab, Surface surf, int x0, int y0, int count,
            int sx, int sy, int dx, int dy, int alpha, Pixel color)
        {
            int y, x, u, v;
            Pixel[] rgba = new Pixel[4];
            uint tt = 0;

            int ofs = y0 * surf.Width + x0;
            int surfwidth = dab.Width;
            int surfheight = dab.Height;

            Pixel* src = dab.Scan0;
            for (int i = 0; i <= count - 1; i++)
            {
                Pixel* p = surf.Scan0 + ofs;

                if (sy < 0)
                    v = 0;
                else if (sy > ((surfheight - 1) << 16))
                    v = (surfheight - 1) << 16;
                else
                    v = sy;
                if (sx < 0)
                    u = 0;
                else if (sx > ((surfwidth - 1) << 16))
                    u = (surfwidth - 1) << 16;
                else
                    u = sx;

                x = (v >> 16) * surfwidth + (u >> 16);

                if ((u & 0xffff) != 0)
                    y = 1;
                else y = 0;
                rgba[0] = src[x];
                rgba[1] = src[x + y];

                if ((v & 0xffff) != 0)
                {
                    x += surfwidth;
                    rgba[2] = src[x];
                    rgba[3] = src[x + y];
                }
                else
                {
                    rgba[2] = rgba[0];
                    rgba[3] = rgba[1];
                }

                x = (v & 0xffff) >> 8;
                y = (u & 0xffff) >> 8;
                tt = (uint)((((rgba[0].B * (0x100 - y) + rgba[1].B * y) * (0x100 - x) +
                    (rgba[2].B * (0x100 - y) + rgba[3].B * y) * x) >> 16) * alpha / 255);
                if (tt > 0)
                {
                    p->B = color.B;
                    p->G = color.G;
                    p->R = color.R;
                    p->A = (byte)tt;
                }
                sx += dx;
                sy += dy;

                x0++;
                ofs++;
            }
        }

        /// <summary>
        /// Draws a captured or image dab. scale fits the image diagonal to the dab diameter, so the
        /// image fits the dab circle at any rotation: a 30×40 image (diagonal 50) at radius 10
        /// gives 0.4, a 12×16 footprint. The surface's alpha is cleared first because the scanline
        /// writers skip zero-alpha pixels; the quad is then drawn as two triangles.
        /// </summary>
        private unsafe void ApplayCapturedDab(Surface surf, Pixel color, float angle, float radius, float flow)
        {
            float scale;
            scale = (float)((2.0f * radius) / Math.Sqrt(brush.DabImage.Width * brush.DabImage.Width +
                brush.DabImage.Height * brush.DabImage.Height));

            // Flow as the 0 to 255 alpha factor the scanline writers use.
            int alpha = (int)(255.0f * flow);

            PixVertex v0, v1, v2, v3;
            CalcDstQuad(surf.Width / 2, surf.Height / 2, scale, angle, out v0, out v1, out v2, out v3);

            Parallel.For(0, surf.Height, new Action<int>((int row) =>
            {
                Pixel* d = surf[row];
                for (int col = 0; col < surf.Width; col++)
                {
                    d->A = (byte)0;
                    d++;
                }
            }));

            DrawTriangle(v0, v1, v2, alpha, surf, color);
            DrawTriangle(v0, v2, v3, alpha, surf, color);
        }

        /// <summary>
        /// Fills the dab with the brush colour and takes alpha from the paper tiled in canvas
        /// coordinates, so the grain stays fixed on the canvas from dab to dab. alpha = 255 - (255
        /// - paper red) * Grain, clamped to a byte; red 155 and Grain 0.5 give 205, and Grain 0
        /// keeps 255.
        /// </summary>
        private unsafe void ApplyGrainyDab(Surface surf, int left, int top, Pixel color)
        {
            Surface grainySurface = paperSurface;

            for (int row = 0; row < surf.Height; row++)
            {
                Pixel* d = surf[row];
                // C# % keeps the sign, so canvas rows and columns above or left of 0 give a
                // negative index and are skipped; a skipped column keeps the brush colour and its
                // alpha.
                if ((top + row) % grainySurface.Height < 0)
                    continue;
                Pixel* t = grainySurface[(top + row) % grainySurface.Height];

                for (int col = 0; col < surf.Width; col++)
                {
                    *d = color;

                    if ((left + col) % grainySurface.Width < 0)
                    {
                        d++;
                        continue;
                    }
                    d->A = MathX.ClampToByte(255 - (255 - t[(left + col) % grainySurface.Width].R)
                    * brush.Grain);
                    d++;
                }
            }
        }

        /// <summary>
        /// Each pixel is painted with probability flow times tip weight, and a painted pixel's
        /// alpha is also scaled by that value; the rest become empty. The result is a speckled dab,
        /// dense where the weight is high. Distances are taken from pixel centres.
        /// </summary>
        private unsafe void ApplyPixelAirbrushDab(Surface surf, float x, float y, float radius, float flow,
            Pixel color)
        {
            Parallel.For(0, surf.Height, new Action<int>((int row) =>
            {
                Pixel* d = surf[row];
                for (int col = 0; col < surf.Width; col++)
                {
                    float f = flow * tipFunc.GetWeight(radius, (float)MathX.Norm(col + 0.5f - x, row + 0.5f - y));
                    if (MathX.RandomDouble() < f)
                    {
                        *d = color;
                        d->A = (byte)(d->A * f);
                    }
                    else
                    {
                        *d = Pixel.Empty;
                    }
                    d++;
                }
            }));
            
        }

        /// <summary>
        /// Copies the canvas area under the dab into surf, runs the filter on that copy and blends
        /// the result back into the canvas weighted by the tip.
        /// </summary>
        private void ApplyFilterDab(Surface surf, int left, int top, Filter filter,
            float x, float y, float radius, float flow)
        {
            Rectangle r = new Rectangle(left, top, surf.Width, surf.Height);
            surf.CopyFrom(canvasSurface, r, Point.Empty);

            //apply filter
            filter.Apply(surf);

            BlendEffect(surf, left, top, x, y, radius, flow);
        }

        /// <summary>
        /// Copies the canvas from about two pixels behind the dab along the stroke and blends it in
        /// at the dab, dragging paint forward. Example: angle 0 gives round(1.6) = 2, so the source
        /// starts 2 pixels left. A dab with no direction (NaN angle) leaves the canvas unchanged.
        /// </summary>
        private void ApplySmudgeDab(Surface surf, int left, int top, float angle,
            float x, float y, float radius, float flow)
        {
            surf.Fill(Pixel.Empty);

            if (float.IsNaN(angle))
                return;

            Rectangle r = new Rectangle();
            r.X = left - (int)Math.Round(Math.Cos(angle) * 1.6f);
            r.Y = top - (int)Math.Round(Math.Sin(angle) * 1.6f);
            r.Width = surf.Width;
            r.Height = surf.Height;
            surf.CopyFrom(canvasSurface, r, Point.Empty);

            BlendEffect(surf, left, top, x, y, radius, flow);
        }

        /// <summary>
        /// Blends an effect dab into the canvas. f = flow × tip weight × 255 is the mix out of 256.
        /// Over transparent canvas the dab colour is copied with alpha d.A × f / 256; where the dab
        /// is transparent, canvas alpha fades by (256 - f) / 256; otherwise each channel moves
        /// toward the dab by f / 256. Example: canvas alpha 100, dab alpha 200, f 128 give 150.
        /// </summary>
        private unsafe void BlendEffect(Surface surf, int left, int top,
            float x, float y, float radius, float flow)
        {
            // Right and bottom are clipped to the canvas; negative rows and columns are skipped
            // inside the loop.
            int right = left + surf.Width < canvasSurface.Width ? left + surf.Width : canvasSurface.Width;
            int bottom = top + surf.Height < canvasSurface.Height ? top + surf.Height : canvasSurface.Height;

            bool isUseSelection = false;
            Surface selection = null;
            if (selectionMask != null)
            {
                selection = selectionMask.MaskSurface;
                isUseSelection = true;
            }

            Parallel.For(top, bottom, new Action<int>(row => 
            {
                if (row >= 0)
                {
                    Pixel* p = canvasSurface[row] + left;
                    Pixel* d = surf[row - top];
                    for (int col = left; col < right; col++)
                    {
                        if (col >= 0)
                        {
                            // With a selection, only pixels whose mask blue is 255 are changed, so
                            // soft mask edges are left alone. The mask is in document coordinates,
                            // so layer positions are shifted back by zeroPoint, as the dab path does.
                            if (!isUseSelection || (selectionBounds.Contains(col, row) && selection[row - zeroPoint.Y][col - zeroPoint.X].B == 255))
                            {
                                float f = flow * tipFunc.GetWeight(radius,
                                    (float)MathX.Norm(col + 0.5f - x, row + 0.5f - y)) * 255;
                                if ((int)f != 0)
                                {
                                    if (p->A == 0)
                                    {
                                        p->B = d->B;
                                        p->G = d->G;
                                        p->R = d->R;
                                        p->A = (byte)(d->A * (int)(f) >> 8);
                                    }
                                    else if (d->A == 0)
                                    {
                                        p->A = (byte)(p->A * (256 - (int)(f)) >> 8);
                                    }
                                    else
                                    {
                                        p->A = (byte)(p->A + ((d->A - p->A) * (int)f >> 8));
                                        p->R = (byte)(p->R + ((d->R - p->R) * (int)f >> 8));
                                        p->G = (byte)(p->G + ((d->G - p->G) * (int)f >> 8));
                                        p->B = (byte)(p->B + ((d->B - p->B) * (int)f >> 8));
                                    }
                                }
                            }
                        }
                        // Both pointers advance for skipped columns too, keeping canvas and dab
                        // pixels aligned.
                        p++;
                        d++;
                    }
                }                
            }));
        }

        /// <summary>
        /// Copies OriginalSurface at the dab position moved by the reference offset; the offset is
        /// fixed for the stroke, so the source follows the pen.
        /// </summary>
        private void ApplyCloneDab(Surface surf, int left, int top)
        {
            surf.Fill(Pixel.Empty);

            Rectangle r = new Rectangle();
            r.X = left + offsetToReferencePoint.X;
            r.Y = top + offsetToReferencePoint.Y;
            r.Width = surf.Width;
            r.Height = surf.Height;
            

            surf.CopyFrom(originalSurface,  r, Point.Empty);
        }

        /// <summary>
        /// Fills the whole dab with the mean canvas colour inside a circle around (x, y) whose
        /// radius is half the dab width. Colour is averaged over painted pixels only, rounded to
        /// nearest; alpha over every pixel in the circle, so sparse paint thins out. Example: 10
        /// pixels in the circle, 4 with alpha 200, give alpha 80. With nothing painted the dab is
        /// empty.
        /// </summary>
        private unsafe void ApplyWaterDab(Surface surf, int left, int top, float x, float y)
        {
            Rectangle r = SurfaceHelper.GetValidRectangle(canvasSurface, left, top, surf.Width, surf.Height);

            IntPixel p = new IntPixel();
            // The squared radius, compared with squared distances below.
            float maxDist = (float)MathX.Sqr(surf.Width / 2f);
            int paintedCount = 0;
            int total = 0;
            for (int row = r.Top; row < r.Bottom; row++)
            {
                Pixel* sp = canvasSurface[row];
                float dy = Math.Abs(row - y);
                for (int col = r.Left; col < r.Right; col++)
                {
                    float dx = Math.Abs(col - x);
                    if (dx * dx + dy * dy < maxDist)
                    {
                        Pixel t = sp[col];
                        if (t.A > 0)
                        {
                            p.R += t.R;
                            p.G += t.G;
                            p.B += t.B;
                            p.A += t.A;
                            paintedCount++;
                        }
                        total++;
                    }
                }
            }

            Pixel c = Pixel.Empty;
            if (paintedCount > 0)
            {
                c.A = (byte)(p.A / total);
                c.R = (byte)((p.R + paintedCount / 2) / paintedCount);
                c.G = (byte)((p.G + paintedCount / 2) / paintedCount);
                c.B = (byte)((p.B + paintedCount / 2) / paintedCount);
            }

            surf.Fill(c);
        }

        /// <summary>
        /// Fills the dab with the brush colour and takes alpha from the dab image's red channel,
        /// the image tiled in canvas coordinates so the texture stays fixed on the canvas.
        /// </summary>
        private unsafe void ApplyTexturedDab(Surface surf, int left, int top, Pixel color)
        {
            Surface texSurf = brush.GetDabImageSurface();

            Parallel.For(0, surf.Height, new Action<int>((int row) =>
            {
                Pixel* p = surf[row];
                Pixel* t = texSurf[MathX.Wrap(top + row, texSurf.Height)];
                for (int col = 0; col < surf.Width; col++)
                {
                    *p = color;
                    p->A = t[MathX.Wrap(left + col, texSurf.Width)].R;
                    p++;
                }
            }));
            
        }

        /// <summary>
        /// Multiplies each pixel's alpha by flow times the tip weight at its distance from the
        /// centre. Example: flow 0.8, weight 0.5 and alpha 255 give 102. Below radius 2 each pixel
        /// averages four samples at quarter offsets instead of one at its centre, which smooths the
        /// edges of tiny dabs.
        /// </summary>
        private unsafe void ApplyTipFunc(Surface surf, float x, float y, float radius, float flow, float angle)
        {
            if (radius >= 2)
            {
                Parallel.For(0, surf.Height, new Action<int>((int row) =>
                {
                    Pixel* d = surf[row];
                    for (int col = 0; col < surf.Width; col++)
                    {
                        float f = flow * tipFunc.GetWeight(radius, (float)MathX.Norm(col + 0.5f - x, row + 0.5f - y));
                        d->A = (byte)((float)d->A * f);
                        d++;
                    }
                }));
            }
            else
            {
                Parallel.For(0, surf.Height, new Action<int>((int row) => 
                {
                    Pixel* d = surf[row];
                    for (int col = 0; col < surf.Width; col++)
                    {
                        float f = flow * 0.25f *
                            (tipFunc.GetWeight(radius, (float)MathX.Norm(col + 0.25f - x, row + 0.25f - y))
                            + tipFunc.GetWeight(radius, (float)MathX.Norm(col + 0.25f - x, row + 0.75f - y))
                            + tipFunc.GetWeight(radius, (float)MathX.Norm(col + 0.75f - x, row + 0.75f - y))
                            + tipFunc.GetWeight(radius, (float)MathX.Norm(col + 0.75f - x, row + 0.25f - y)));
                        d->A = (byte)((float)d->A * f);
                        d++;
                    }
                }));
            }
        }

        /// <summary>
        /// Vertex of the rotated dab quad, with texture coordinates from 0 to 1 across the dab
        /// image.
        /// </summary>
        struct PixVertex
        {
            public float x, y;   // position in screen space
            public float tu, tv; // texture coordinates

            public PixVertex(float x, float y, float tu, float tv)
            {
                this.x = x;
                this.y = y;
                this.tu = tu;
                this.tv = tv;
            }
        }

        #endregion
    }


}
