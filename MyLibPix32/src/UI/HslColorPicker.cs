/*
 * Lets the user pick a color from a hue-saturation field and a lightness bar beside it, keeping
 * the choice as three floats in the 0..1 range. The field bitmap is built lazily in OnPaint at
 * lightness 0.5 and cached until its size changes. The bar is redrawn on every paint for the
 * current hue and saturation. A left press in either area sets dragPart and captures the mouse.
 * Every press and move then goes through Pick, which maps the point back to HSL, repaints and
 * raises ColorPicked. Mouse up ends the drag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace MyLib.Pix32.UI
{
    /// <summary>
    /// Picks a color by hue and saturation (the field on the left: hue across, saturation
    /// down from full to none) and lightness (the bar on the right, light at the top).
    /// ColorPicked is raised while the user picks with the left mouse button.
    /// </summary>
    public class HslColorPicker : Control
    {
        /// <summary>
        /// The bar takes the rightmost barWidth pixels and gap pixels separate it from the field.
        /// For Width 200 the field spans x 0..179, the gap 180..183 and the bar 184..199.
        /// </summary>
        const int barWidth = 16;
        const int gap = 4;

        float hue;
        float saturation;
        float lightness;
        Bitmap field;
        /// <summary>
        /// Set only by OnMouseDown and cleared by OnMouseUp; Pick does nothing while it is 0.
        /// </summary>
        int dragPart; // 0: none, 1: field, 2: lightness bar

        public event EventHandler ColorPicked;

        public HslColorPicker()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.ResizeRedraw, true);
            DoubleBuffered = true;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color Color
        {
            // Rebuilt from HSL on every read, so a value read back after the setter can differ by
            // rounding.
            get { return HslToColor(hue, saturation, lightness); }
            set
            {
                ColorSpace.RgbToHsl(value.R / 255f, value.G / 255f, value.B / 255f,
                    out hue, out saturation, out lightness);
                Invalidate();
            }
        }

        Rectangle FieldRect
        {
            // Math.Max keeps the field at least 1x1 when the control is narrower than bar plus
            // gap, since BuildField makes a Bitmap of this size.
            get { return new Rectangle(0, 0, Math.Max(1, Width - barWidth - gap), Math.Max(1, Height)); }
        }

        Rectangle BarRect
        {
            get { return new Rectangle(Width - barWidth, 0, barWidth, Math.Max(1, Height)); }
        }

        static Color HslToColor(float h, float s, float l)
        {
            float r, g, b;
            ColorSpace.HslToRgb(h, s, l, out r, out g, out b);
            return Color.FromArgb((int)Math.Round(r * 255), (int)Math.Round(g * 255), (int)Math.Round(b * 255));
        }

        void BuildField()
        {
            Rectangle rc = FieldRect;
            // The field is drawn at fixed lightness 0.5, so it only depends on size and is rebuilt
            // when that changes.
            if (field != null && field.Size == rc.Size) { return; }
            if (field != null) { field.Dispose(); }
            field = new Bitmap(rc.Width, rc.Height, PixelFormat.Format32bppArgb);
            for (int y = 0; y < rc.Height; ++y)
            {
                // The top row gets saturation 1 and the bottom row 0; Math.Max avoids a zero
                // divisor when the field is one pixel high.
                float s = 1f - (float)y / Math.Max(1, rc.Height - 1);
                for (int x = 0; x < rc.Width; ++x)
                {
                    // Hue is x / Width, so it stays below 1. With a width of 180 the last column
                    // gets 179/180.
                    field.SetPixel(x, y, HslToColor((float)x / rc.Width, s, 0.5f));
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            BuildField();
            Rectangle rc = FieldRect;
            e.Graphics.DrawImageUnscaled(field, rc.Location);

            // field marker
            int mx = rc.X + (int)(hue * rc.Width);
            // Places the marker by the inverse of the mapping in Pick, so a picked point and its
            // marker coincide.
            int my = rc.Y + (int)((1f - saturation) * (rc.Height - 1));
            e.Graphics.DrawEllipse(Pens.Black, mx - 3, my - 3, 6, 6);
            e.Graphics.DrawEllipse(Pens.White, mx - 4, my - 4, 8, 8);

            // lightness bar for the current hue and saturation
            Rectangle bar = BarRect;
            // Drawn one line per row, lightness 1 at the top to 0 at the bottom, with the current
            // hue and saturation.
            for (int y = 0; y < bar.Height; ++y)
            {
                float l = 1f - (float)y / Math.Max(1, bar.Height - 1);
                using (Pen p = new Pen(HslToColor(hue, saturation, l)))
                {
                    e.Graphics.DrawLine(p, bar.Left, y, bar.Right - 1, y);
                }
            }
            int ly = (int)((1f - lightness) * (bar.Height - 1));
            e.Graphics.DrawRectangle(Pens.Black, bar.Left, ly - 2, bar.Width - 1, 4);
            e.Graphics.DrawRectangle(Pens.White, bar.Left + 1, ly - 1, bar.Width - 3, 2);
            base.OnPaint(e);
        }

        void Pick(Point pt)
        {
            if (dragPart == 1)
            {
                Rectangle rc = FieldRect;
                // Clamped to 0.999 so hue stays below 1, like the field's columns. While the mouse
                // is captured, points outside the field land on its nearest edge.
                hue = Math.Max(0f, Math.Min(0.999f, (float)(pt.X - rc.X) / rc.Width));
                saturation = 1f - Math.Max(0f, Math.Min(1f, (float)(pt.Y - rc.Y) / Math.Max(1, rc.Height - 1)));
            }
            else if (dragPart == 2)
            {
                Rectangle bar = BarRect;
                lightness = 1f - Math.Max(0f, Math.Min(1f, (float)(pt.Y - bar.Y) / Math.Max(1, bar.Height - 1)));
            }
            else
            {
                // A move with no active part changes nothing and raises no event.
                return;
            }
            Invalidate();
            if (ColorPicked != null) { ColorPicked(this, EventArgs.Empty); }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) { return; }
            if (FieldRect.Contains(e.Location)) { dragPart = 1; }
            else if (BarRect.Contains(e.Location)) { dragPart = 2; }
            else { return; }
            // Capture keeps move events coming when the pointer leaves the control, so Pick can
            // clamp them.
            Capture = true;
            Pick(e.Location);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragPart != 0) { Pick(e.Location); }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Any button's release ends the drag, not only the left one.
            dragPart = 0;
            Capture = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && field != null)
            {
                field.Dispose();
                field = null;
            }
            base.Dispose(disposing);
        }
    }
}
