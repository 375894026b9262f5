using System;
using System.Windows;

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
            get { return PanelRegion.Of(this, NormalColorPicker, AllColorPicker); }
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
                SetWorkspaceColor(value);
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
            SetWorkspaceColor(ColorPicker.SelectedColor);
        }

        private void SetWorkspaceColor(System.Windows.Media.Color color)
        {
            if (canvas != null)
                canvas.Workspace.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
