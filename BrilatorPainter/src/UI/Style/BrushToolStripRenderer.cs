/*
 * A toolbar renderer that draws each button image over a diagonal gradient square with a thin
 * silver outline. Unchecked buttons also get a short gradient bar underneath in the item's fore
 * color. Checked or hovered buttons are drawn 4 pixels lower with the gradient reversed, and only
 * checked buttons get a background.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Windows;
using System.Drawing.Drawing2D;
using MyLib;
using MyLib.Pix32;

namespace Brilator.Painter.UI.Style
{
    class BrushToolStripRenderer : ToolStripProfessionalRenderer
    {
        Pen iconBoundsPen = Pens.Silver;
        SolidBrush checkedBrush = new SolidBrush(Color.FromArgb(166, 189, 227));
        SolidBrush darkGrayBrush = new SolidBrush(Color.LightSteelBlue);

        public BrushToolStripRenderer()
        {
            this.RoundedEdges = false;
            this.ColorTable.UseSystemColors = true;
        }

        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
        {
            bool pressed = ((ToolStripButton)e.Item).Checked;

            // The border sits one pixel up and left of the image. For example, a 16x16 image at
            // (10,10) gives a 17x17 rectangle at (9,9).
            Rectangle border = e.ImageRectangle;

            border.X -= 1;

            border.Y -= 1;

            border.Width = e.Image.Width + 1;

            border.Height = e.Image.Height + 1;

            Rectangle colorRect = e.ImageRectangle;

            // The swatch is made square by giving it a height equal to the image rectangle's
            // width.
            colorRect.Height = colorRect.Width;

            Color c1 = Color.White;

            Color c2 = this.ColorTable.ToolStripGradientEnd;

            if (pressed || e.Item.Selected)
            {
                colorRect.Y += 4;

                Color c = c1;

                c1 = c2;

                c2 = c;

                border.Y += 4;

                // Hovered but unchecked buttons keep the outline; checked buttons lose it.
                if (!pressed)
                    e.Graphics.DrawRectangle(this.iconBoundsPen, border);

                // The border is reused as a 2-pixel bar placed 4 pixels below the outline. In the
                // example above, Y becomes 9+17+4=30 normally, or 34 when shifted.
                border.Y += border.Height + 4;

                border.Height = 2;

            }
            else
            {
                e.Graphics.DrawRectangle(this.iconBoundsPen, border);
                border.Y += border.Height + 4;
                border.Height = 2;
            }

            DrawingUtil.DrawGradientRectangle(e.Graphics, colorRect, c1, c2,
                System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal);
            e.Graphics.DrawImage(e.Image, colorRect);

            if (!pressed)
            {
                // The bar is one pixel wider than the outline and is drawn only for unchecked
                // buttons.
                border.Width += 1;

                DrawingUtil.DrawGradientRectangle(e.Graphics, border, System.Windows.Forms.ControlPaint.Light(e.Item.ForeColor, 0.5f), e.Item.ForeColor,
                    System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal);
            }

        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            // Unchecked buttons get no background painting, even when hovered.
            if (((ToolStripButton)e.Item).Checked)
            {
                base.OnRenderButtonBackground(e);
            }
        }
        
    }
}
