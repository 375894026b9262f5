/*
 * Holds the settings of one painting brush: dab, tip, blend and angle types, colours, size, flow,
 * spacing and jitter values, plus an optional dab image. Most members are stored values with no
 * validation or clamping. Setting DabImage also rebuilds a surface from the bitmap, which painting
 * code reads through GetDabImageSurface, and SetHatchDabImage produces such an image from a hatch
 * pattern. The engine choice is fixed at construction through usesNewEngine.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using MyLib.Pix32;

namespace Brilator.Painter.Painting
{
    public class Paintbrush : IDisposable
    {
        private BrushDabType dabType;
        private BrushTipType tipType;
        private BrushBlendType blendType;
        private BrushAngleType angleType;
        private BrushCategory category;
        private BrushDabImageSource dabImageSource;
        private HatchStyle hatchStyle;
        /// <summary>
        /// Painter converts Color and SecondColor to ABGR integers when the native engine is in
        /// use.
        /// </summary>
        private Color color;
        private Color secondColor;
        private float size;
        /// <summary>
        /// MinSizePercent, MinFlowPercent and MinSpacing are stored as given and passed unchanged
        /// into Painter's native brush definition; no range is enforced here.
        /// </summary>
        private float minSizePercent;
        private float flow;
        private float minFlowPercent;
        private float grain;
        private float spacing;
        private float minSpacing;
        private float hJitter;
        private float sJitter;
        private float vJitter;
        private float sizeJitter;
        private float shatter;
        private float angleJitter;
        /// <summary>
        /// Feature and FeatureSpacing, like AngleType and the two tunable flags, are not copied
        /// into Painter's native brush definition.
        /// </summary>
        private float feature;
        private float featureSpacing;

        private string name;
        private Bitmap dabImage;
        /// <summary>
        /// Built from dabImage by the DabImage setter; null whenever dabImage is null, and disposed
        /// by this brush.
        /// </summary>
        private MemorySurface dabImageSurface;
        private int iconIndex;
        private bool isGrainTunable;
        private bool isJitterTunable;

        /// <summary>
        /// Set only by the constructor; Painter checks it on each stroke call and brush change to
        /// choose the managed base implementation or the native engine.
        /// </summary>
        private bool usesNewEngine;
        public bool UsesNewEngine { get { return usesNewEngine; } }

        /// <summary>
        /// 画笔名
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int IconIndex
        {
            get { return iconIndex; }
            set { iconIndex = value; }
        }

        public BrushCategory Category
        {
            get { return category; }
            set { category = value; }
        }

        /// <summary>
        /// 笔刷印章
        /// </summary>
        public Bitmap DabImage
        {
            get { return dabImage; }
            // The old surface is disposed before the new one is built; the previous bitmap itself
            // is not disposed here.
            set
            {
                dabImage = value;
                if (dabImageSurface != null)
                {
                    dabImageSurface.Dispose();
                    dabImageSurface = null;
                }
                if (dabImage != null)
                {
                    // The bitmap is locked read-only only while the surface is constructed, and
                    // the lock is released when the using block ends.
                    using (var bs = BitmapSurface.LockBits(dabImage, ImageLockMode.ReadOnly))
                    {
                        dabImageSurface = new MemorySurface(bs);
                    }
                }
            }
        }

        /// <summary>
        /// Read-only; only SetHatchDabImage assigns it, and assigning DabImage directly leaves it
        /// as it was.
        /// </summary>
        public HatchStyle HatchStyle
        {
            get { return hatchStyle; }
        }

        /// <summary>
        /// 笔刷印章来源
        /// </summary>
        public BrushDabImageSource DabImageSource
        {
            get { return dabImageSource; }
            set { dabImageSource = value; }
        }

        /// <summary>
        /// 笔锋类型
        /// </summary>
        public BrushDabType DabType
        {
            get { return dabType; }
            set { dabType = value; }
        }

        public BrushTipType TipType
        {
            get { return tipType; }
            set { tipType = value; }
        }

        public BrushBlendType BlendType
        {
            get { return blendType; }
            set { blendType = value; }
        }

        public BrushAngleType AngleType
        {
            get { return angleType; }
            set { angleType = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public Color SecondColor
        {
            get { return secondColor; }
            set { secondColor = value; }
        }

        /// <summary>
        /// 笔刷粗细（印章像素半径）
        /// </summary>
        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// 笔刷粗细最小比值
        /// </summary>
        public float MinSizePercent
        {
            get { return minSizePercent; }
            set { minSizePercent = value; }
        }

        /// <summary>
        /// 浓重
        /// </summary>
        public float Flow
        {
            get { return flow; }
            set { flow = value; }
        }

        public float MinFlowPercent
        {
            get { return minFlowPercent; }
            set { minFlowPercent = value; }
        }

        /// <summary>
        /// 颗粒
        /// </summary>
        public float Grain
        {
            get { return grain; }
            set { grain = value; }
        }

        /// <summary>
        /// 印章的间距
        /// </summary>
        public float Spacing
        {
            get { return spacing; }
            set { spacing = value; }
        }

        public float MinSpacing
        {
            get { return minSpacing; }
            set { minSpacing = value; }
        }

        /// <summary>
        /// 印章的密度
        /// </summary>
        public float Shatter
        {
            get { return shatter; }
            set { shatter = value; }
        }

        /// <summary>
        /// 印章的粗细抖动
        /// </summary>
        public float SizeJitter
        {
            get { return sizeJitter; }
            set { sizeJitter = value; }
        }

        public float HJitter
        {
            get { return hJitter; }
            set { hJitter = value; }
        }

        public float SJitter
        {
            get { return sJitter; }
            set { sJitter = value; }
        }

        public float VJitter
        {
            get { return vJitter; }
            set { vJitter = value; }
        }

        /// <summary>
        /// 印章的角度抖动
        /// </summary>
        public float AngleJitter
        {
            get { return angleJitter; }
            set { angleJitter = value; }
        }

        public float Feature
        {
            get { return feature; }
            set { feature = value; }
        }

        public float FeatureSpacing
        {
            get { return featureSpacing; }
            set { featureSpacing = value; }
        }

        /// <summary>
        /// 笔刷质感
        /// </summary>
        public bool IsGrainTunable
        {
            get { return isGrainTunable; }
            set { isGrainTunable = value; }
        }

        /// <summary>
        /// 笔锋抖动
        /// </summary>
        public bool IsJitterTunable
        {
            get { return isJitterTunable; }
            set { isJitterTunable = value; }
        }

        /// <summary>
        /// True only for the Clone dab type.
        /// </summary>
        public bool ShowsReferencePoint
        {
            get { return dabType == BrushDabType.Clone; }
        }

        public Paintbrush()
        {
        }

        /// <summary>
        /// The parameterless constructor leaves usesNewEngine false.
        /// </summary>
        public Paintbrush(bool usesNewEngine)
        {
            this.usesNewEngine = usesNewEngine;
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the dab surface; the DabImage bitmap is not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (dabImageSurface != null)
            {
                dabImageSurface.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Returns null when no dab image is set.
        /// </summary>
        internal Surface GetDabImageSurface()
        {
            return dabImageSurface;
        }

        public void SetHatchDabImage(HatchStyle hatch)
        {
            // Builds a 32×32 tile filled with the hatch pattern, white foreground on black, and
            // installs it through the DabImage setter so the surface is rebuilt; hatchStyle is
            // recorded afterwards.
            Bitmap bm = new Bitmap(32, 32, PixelFormat.Format32bppRgb);
            using (Graphics g = Graphics.FromImage(bm))
            {
                using (HatchBrush brush = new HatchBrush(hatch, Color.White, Color.Black))
                {
                    g.FillRectangle(brush, 0, 0, bm.Width, bm.Height);
                }
            }
            DabImage = bm;
            this.hatchStyle = hatch;
        }
    }
}
