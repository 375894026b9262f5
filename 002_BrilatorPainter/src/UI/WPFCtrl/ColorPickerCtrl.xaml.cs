using System;
using System.Windows;

using DRectangle = System.Drawing.RectangleF;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// Interaction logic for ColorPickerCtrl.xaml: the floating colour window of the painter. The
    /// picking itself is done by the hosted CommonLib.UI.ColorPickerCtrl; the colour picked there
    /// or by the eyedropper becomes the Workspace's painting Color.
    /// </summary>
    public partial class ColorPickerCtrl : Window
    {
        private Framework.Canvas canvas;

        public System.Drawing.Region ColorPickerRegion
        {
            get
            {
                System.Drawing.Region reg = new System.Drawing.Region();
                reg.MakeEmpty();
                // A scale other than 1 on the collapsed button means the full panel is showing.
                // The 15 matches the Grid margin in the XAML; DPI / 96 turns WPF units into pixels.
                if (NormalColorPicker.RenderTransform.Value.M11 != 1)
                {
                    reg.Union(new DRectangle((float)(this.Left + 15) * MainForm.DPI / 96,
                        (float)(this.Top + 15) * MainForm.DPI / 96,
                        (float)(this.AllColorPicker.ActualWidth) * MainForm.DPI / 96,
                        (float)(this.AllColorPicker.ActualHeight) * MainForm.DPI / 96));
                }
                else
                {
                    reg.Union(new DRectangle((float)(this.Left + 15) * MainForm.DPI / 96,
                        (float)(this.Top + 15) * MainForm.DPI / 96,
                        (float)(this.NormalColorPicker.ActualWidth) * MainForm.DPI / 96,
                        (float)(this.NormalColorPicker.ActualHeight) * MainForm.DPI / 96));
                }
                return reg;
            }
        }

        /// <summary>
        /// Setting it (the eyedropper does) shows the colour in the picker and makes it the
        /// painting colour, alpha included.
        /// </summary>
        public System.Windows.Media.Color SelectedColor
        {
            get { return ColorPicker.SelectedColor; }
            set
            {
                // Setting the picker's colour does not raise its ColorChanged, so the workspace is
                // updated here.
                ColorPicker.SelectedColor = value;
                if (canvas != null)
                    canvas.Workspace.Color = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
            }
        }

        public ColorPickerCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Joins the picker to the canvas: it starts with the workspace colour, and each colour
        /// picked afterwards becomes the workspace colour.
        /// </summary>
        public void SetPaintbrush(Framework.Canvas canvas)
        {
            this.canvas = canvas;
            System.Drawing.Color color = canvas.Workspace.Color;
            ColorPicker.SelectedColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private void ColorPicker_ColorChanged(object sender, EventArgs e)
        {
            if (canvas != null)
            {
                System.Windows.Media.Color color = ColorPicker.SelectedColor;
                canvas.Workspace.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }
    }
}
