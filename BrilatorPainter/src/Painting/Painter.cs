/*
 * Runs brush strokes through either the managed PainterBase implementation or a native brush
 * engine in Painting.dll, chosen on each call by the current brush's UsesNewEngine flag. The
 * native engine is created in the constructor and destroyed at most once by Dispose or the
 * finalizer. When the brush or canvas changes, the current settings and canvas pointer are pushed
 * to the native engine, so its strokes see the latest state. Dirty-rectangle queries follow the
 * same engine choice.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

using MyLib.Pix32;

namespace Brilator.Painter.Painting
{
    public class Painter : PainterBase
    {
        /// <summary>
        /// Passed to SetBrush as a reference to a sequential-layout class, so field order and types
        /// must match the native definition exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class BrushDef
        {
            public int TipType;
            public int BlendType;
            public int DabType;
            public int Color;
            public int SecondColor;
            public float Grain;
            public float Size;
            public float MinSizePercent;
            public float Flow;
            public float MinFlowPercent;
            public float Spacing;
            public float MinSpacing;
            public float HJitter;
            public float SJitter;
            public float VJitter;
            public float SizeJitter;
            public float Shatter;
            public float AngleJitter;
            public float Threshold;
            public IntPtr DabImage;
        }

        /// <summary>
        /// Passed by value; describes the canvas by size, pitch and a raw pixel pointer.
        /// </summary>
        private struct NativeSurface
        {
            public int W, H;
            public int Pitch;
            public IntPtr Pixels;
        }

        private const string DllName = "Painting.dll";

        private IntPtr engine;

        [DllImport(DllName)]
        private static extern IntPtr CreateBrushEngine();

        [DllImport(DllName)]
        private static extern void DestroyBrushEngine(IntPtr engine);

        [DllImport(DllName)]
        private static extern Gdi.RECT GetDirtyRect(IntPtr engine);

        [DllImport(DllName)]
        private static extern void SetBrush(IntPtr engine, BrushDef brush);

        [DllImport(DllName)]
        private static extern void SetPreserveAlpha(IntPtr engine, bool preserve);

        [DllImport(DllName)]
        private static extern void SetCanvasSurface(IntPtr engine, NativeSurface surf);

        [DllImport(DllName)]
        private static extern void SetPaper(IntPtr engine, IntPtr hBitmap);

        [DllImport(DllName)]
        private static extern void BeginStroke(IntPtr engine);

        [DllImport(DllName)]
        private static extern void StrokePoint(IntPtr engine, float x, float y, float p);

        [DllImport(DllName)]
        private static extern void EndStroke(IntPtr engine);

        public override Rectangle DirtyRectangle
        {
            get
            {
                if (Paintbrush.UsesNewEngine)
                {
                    return base.DirtyRectangle;
                }
                // The native rectangle arrives as left, top, right and bottom edges and is
                // converted with FromLTRB.
                var r = GetDirtyRect(engine);
                return Rectangle.FromLTRB(r.left, r.top, r.right, r.bottom);
            }
        }

        public Painter() : base()
        {
            engine = CreateBrushEngine();
        }

        ~Painter()
        {
            Dispose();
        }

        public override void Dispose()
        {
            // Zeroing the handle makes repeated Dispose calls, including the one from the
            // finalizer, skip DestroyBrushEngine.
            if (engine != IntPtr.Zero)
            {
                DestroyBrushEngine(engine);
                engine = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        public override void BeginStroke()
        {
            if (Paintbrush.UsesNewEngine)
            {
                base.BeginStroke();
            }
            else
            {
                BeginStroke(engine);
            }
        }

        public override void StrokePoint(float x, float y, float p)
        {
            if (Paintbrush.UsesNewEngine)
            {
                base.StrokePoint(x, y, p);
            }
            else
            {
                StrokePoint(engine, x, y, p);
            }
        }

        public override void EndStroke()
        {
            if (Paintbrush.UsesNewEngine)
            {
                base.EndStroke();
            }
            else
            {
                EndStroke(engine);
            }
        }

        private static int ToAbgr(Color color)
        {
            // Packs channels as A, B, G, R from high byte to low: ARGB (255, 10, 20, 30) gives
            // 0xFF1E140A, and an alpha of 128 or more makes the int negative.
            return (color.A << 24) | (color.B << 16) | (color.G << 8) | color.R;
        }

        protected override void OnBrushChanged()
        {
            base.OnBrushChanged();

            // Only old-engine brushes are copied into a native definition; base.OnBrushChanged
            // runs in both cases.
            if (!Paintbrush.UsesNewEngine)
            {
                var brush = this.Paintbrush;
                BrushDef bd = new BrushDef();
                bd.TipType = (int)brush.TipType;
                bd.BlendType = (int)brush.BlendType;
                bd.DabType = (int)brush.DabType;
                bd.Color = ToAbgr(brush.Color);
                bd.SecondColor = ToAbgr(brush.SecondColor);
                bd.Grain = brush.Grain;
                bd.Size = brush.Size;
                bd.MinSizePercent = brush.MinSizePercent;
                bd.Flow = brush.Flow;
                bd.MinFlowPercent = brush.MinFlowPercent;
                bd.Spacing = brush.Spacing;
                bd.MinSpacing = brush.MinSpacing;
                bd.HJitter = brush.HJitter;
                bd.SJitter = brush.SJitter;
                bd.VJitter = brush.VJitter;
                bd.SizeJitter = brush.SizeJitter;
                bd.Shatter = brush.Shatter;
                bd.AngleJitter = brush.AngleJitter;
                bd.Threshold = 0.1882f;
                if (brush.DabImage != null)
                {
                    // GetHbitmap makes a GDI bitmap that is deleted right after SetBrush returns,
                    // so the handle is valid only during that call.
                    bd.DabImage = brush.DabImage.GetHbitmap();
                }
                SetBrush(engine, bd);
                if (bd.DabImage != IntPtr.Zero)
                {
                    Gdi.DeleteObject(bd.DabImage);
                }

                // PreserveAlpha is sent after the brush, on each brush change.
                SetPreserveAlpha(engine, PreserveAlpha);
            }
        }

        protected override unsafe void OnCanvasSurfaceChanged()
        {
            // Runs for both engines, so the native engine tracks the canvas even while the managed
            // engine is in use.
            base.OnCanvasSurfaceChanged();

            var surf = new NativeSurface();
            surf.W = CanvasSurface.Width;
            surf.H = CanvasSurface.Height;
            // The pitch passed is four times CanvasSurface.Stride, and only the Scan0 pointer is
            // passed, not the pixels.
            surf.Pitch = CanvasSurface.Stride * 4;
            surf.Pixels = new IntPtr(CanvasSurface.Scan0);
            SetCanvasSurface(engine, surf);
        }
    }
}
