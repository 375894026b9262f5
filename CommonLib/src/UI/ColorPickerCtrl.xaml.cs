using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CommonLib.UI
{
    /// <summary>
    /// Picks a colour with red, green and blue sliders.
    /// </summary>
    public partial class ColorPickerCtrl : UserControl
    {
        private bool settingColor;

        /// <summary>
        /// Raised when the user changes the colour; setting SelectedColor does not raise it.
        /// </summary>
        public event EventHandler ColorChanged;

        public ColorPickerCtrl()
        {
            InitializeComponent();
            RedLabel.Text = Properties.Resources.Red;
            GreenLabel.Text = Properties.Resources.Green;
            BlueLabel.Text = Properties.Resources.Blue;
        }

        public Color SelectedColor
        {
            get { return Color.FromRgb((byte)RedSlider.Value, (byte)GreenSlider.Value, (byte)BlueSlider.Value); }
            set
            {
                settingColor = true;
                RedSlider.Value = value.R;
                GreenSlider.Value = value.G;
                BlueSlider.Value = value.B;
                settingColor = false;
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The sliders raise this while InitializeComponent is still creating the others.
            if (Preview == null || BlueSlider == null)
            {
                return;
            }
            Preview.Background = new SolidColorBrush(SelectedColor);
            if (!settingColor && ColorChanged != null)
            {
                ColorChanged(this, EventArgs.Empty);
            }
        }
    }
}
