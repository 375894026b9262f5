using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// Interaction logic for ColorPickerCtrl.xaml: the floating colour window of the painter. It
    /// shows the Workspace's Color and SecondColor, of which the checked one is active, and the
    /// document's six custom colours. The picking itself is done by the hosted
    /// CommonLib.UI.ColorPickerCtrl; the colour picked there or by the eyedropper becomes the
    /// active colour.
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
        /// active colour, alpha included.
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

        private System.Drawing.Color ActiveColor
        {
            get { return SecondColor.IsChecked == true ? canvas.Workspace.SecondColor : canvas.Workspace.Color; }
        }

        public ColorPickerCtrl()
        {
            InitializeComponent();
            FirstColor.ToolTip = Properties.Resources.ForegroundColor;
        }

        /// <summary>
        /// Joins the window to the canvas: it shows the workspace colours and the custom colours,
        /// and again whenever they change or a document is loaded.
        /// </summary>
        public void SetPaintbrush(Framework.Canvas canvas)
        {
            this.canvas = canvas;
            canvas.Workspace.ColorChanged += Colors_Changed;
            canvas.Workspace.SecondColorChanged += Colors_Changed;
            canvas.Document.RestorColor += Colors_Changed;
            ShowColors();
        }

        private void Colors_Changed(object sender, EventArgs e)
        {
            ShowColors();
        }

        /// <summary>
        /// Fills the swatches and puts the active colour in the picker. Checking FirstColor in
        /// XAML calls it before SetPaintbrush, when there is nothing to show yet.
        /// </summary>
        private void ShowColors()
        {
            if (canvas == null)
                return;
            FirstColorSwatch.Background = new SolidColorBrush(ToMediaColor(canvas.Workspace.Color));
            SecondColorSwatch.Background = new SolidColorBrush(ToMediaColor(canvas.Workspace.SecondColor));
            for (int i = 0; i < 6; i++)
                ((Border)CustomColors.Children[i]).Background = new SolidColorBrush(ToMediaColor(canvas.Document.CusColor[i]));
            ColorPicker.SelectedColor = ToMediaColor(ActiveColor);
        }

        private void ActiveColor_Checked(object sender, RoutedEventArgs e)
        {
            ShowColors();
        }

        /// <summary>
        /// ExchangeColor raises neither colour event, so the window is refreshed here.
        /// </summary>
        private void ExchangeColor_Click(object sender, RoutedEventArgs e)
        {
            canvas.Workspace.ExchangeColor();
            ShowColors();
        }

        /// <summary>
        /// A left click on a slot that holds a colour makes it the active colour; a right click, or
        /// a click on an empty (transparent) slot, stores the active colour in the slot.
        /// </summary>
        private void CustomColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            int index = CustomColors.Children.IndexOf((UIElement)sender);
            System.Drawing.Color color = canvas.Document.CusColor[index];
            if (e.ChangedButton == MouseButton.Left && color.A != 0)
            {
                SelectedColor = ToMediaColor(color);
            }
            else
            {
                canvas.Document.AddColor(index, ActiveColor);
                ShowColors();
            }
        }

        private void ColorPicker_ColorChanged(object sender, EventArgs e)
        {
            SetWorkspaceColor(ColorPicker.SelectedColor);
        }

        private void SetWorkspaceColor(System.Windows.Media.Color color)
        {
            if (canvas == null)
                return;
            System.Drawing.Color c = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
            if (SecondColor.IsChecked == true)
                canvas.Workspace.SecondColor = c;
            else
                canvas.Workspace.Color = c;
        }

        private static System.Windows.Media.Color ToMediaColor(System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
