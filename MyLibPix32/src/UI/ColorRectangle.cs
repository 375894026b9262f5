/*
 * Draws a bordered color swatch whose left half shows the selected color and whose right half
 * shows a temporary color. Clicking it opens a ColorPicker seeded with the selected color. When
 * the picker accepts a different color, SelectedColor takes it, both halves are repainted, and
 * ColorPicked is raised.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace MyLib.Pix32.UI
{
        /// <summary>
        /// مستطیل رنگ
        /// </summary>
    public class ColorRectangle : Control
    {
        bool editable = true;
        Color selectedColor = Color.Black;
        /// <summary>
        /// Only the right half is filled with this. Setting SelectedColor overwrites it, so a
        /// preview set through TempColor lasts until the next selection.
        /// </summary>
        Color tempColor = Color.Black;

        /// <summary>
        /// متوقف کردن
        /// </summary>
        [DefaultValue(false)]
        public new bool TabStop { get { return base.TabStop; } set { base.TabStop = value; } }

        /// <summary>
        /// قابل ویرایش
        /// </summary>
        [DefaultValue(true)]
        public bool Editable { get { return editable; } set { editable = value; } }

        /// <summary>
        /// رنگ موقت
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color TempColor
        {
                get { return tempColor; }
                
                set { tempColor = value; Invalidate(); }
        }

        /// <summary>
        /// رنگ انتخاب شده
        /// </summary>
        public Color SelectedColor
        {
                get { return selectedColor; }

                set
                {
                        selectedColor = value;
                        tempColor = value;
                        Invalidate();
                }
        }

        /// <summary>
        /// Created on the first editable click and then kept, so its Accepted handler is attached
        /// only once.
        /// </summary>
        private ColorPicker colorPicker;

        /// <summary>
        /// سازنده پیش فرض
        /// </summary>
        public ColorRectangle()
        {
                // With Opaque the background is not erased first; OnPaint still covers the whole
                // client area with the two borders and the two fills.
                SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque |
                        ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
                DoubleBuffered = true;
                TabStop = false;
        }

        /// <summary>
        /// مرحله رنگ کردن
        /// </summary>
        /// <param name="e">داده در مورد مرحله رنگ کردن</param>
        protected override void OnPaint(PaintEventArgs e)
        {
                Rectangle r = ClientRectangle;
                // DrawRectangle paints one pixel past the width and height, so shrinking by one
                // keeps the outer border inside the control.
                r.Width -= 1;
                r.Height -= 1;
                using (Pen p = new Pen(this.ForeColor))
                {
                        e.Graphics.DrawRectangle(p, r);
                }
                r.Inflate(-1, -1);
                e.Graphics.DrawRectangle(Pens.White, r);
                r.Inflate(-1, -1);
                // For a 20 by 10 client, the outer border is 0,0 at 19x9 and the white border is
                // 1,1 at 17x7. The fill area starts at 2,2 and is widened back to 16x6 so the
                // fills meet the white border.
                r.Width += 1;
                r.Height += 1;
                Rectangle half = r;
                half.Width /= 2;
                using (Brush brush = new SolidBrush(selectedColor))
                {
                        e.Graphics.FillRectangle(brush, half);
                }
                // The right half runs from the end of the left half to r.Right, so an odd width
                // gives it the extra pixel. For a 21-wide client the halves are 8 and 9.
                half.X = half.Right;
                half.Width = r.Right - half.X;
                using (Brush brush = new SolidBrush(tempColor))
                {
                        e.Graphics.FillRectangle(brush, half);
                }
                base.OnPaint(e);
        }

        /// <summary>
        /// کلیک شدن
        /// </summary>
        /// <param name="e">داده مربوط به این مجموعه</param>
        protected override void OnClick(EventArgs e)
        {
                base.OnClick(e);
                if (editable)
                {
                        if (colorPicker == null) { colorPicker = new ColorPicker(); colorPicker.Accepted += colorPicker_Accepted; }
                        // Seeding the picker with the current selection means its close handler
                        // raises Accepted only when a different color is picked.
                        colorPicker.Color = this.SelectedColor;
                        colorPicker.Show(this);
                }
        }

        void colorPicker_Accepted(object sender, EventArgs e)
        {
                // Going through the property also resets TempColor and repaints, before
                // ColorPicked listeners read the new value.
                SelectedColor = colorPicker.Color;
                if (ColorPicked != null) { ColorPicked(this, EventArgs.Empty); }
        }

        /// <summary>
        /// در صورت به اتمام رسیدن انتخاب رنگ
        /// </summary>
        public event EventHandler ColorPicked;
    }
}
