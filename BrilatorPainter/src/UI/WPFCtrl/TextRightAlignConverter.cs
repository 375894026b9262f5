/*
 * Turns an int text alignment into a bool that is true only for right alignment, so a toggle can
 * be bound to the alignment value.
 */
using System;
using System.Windows.Data;

namespace Brilator.Painter.UI.WPFCtrl
{
    [ValueConversion(typeof(bool), typeof(int))]
    public class TextRightAlignConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int; unboxing null or any other type throws
            // InvalidCastException.
            return ((int)value) == PropertyCtrl.TextAlignment.Right ? true : false;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            // Ignores the bool it receives and returns Right whatever its value.
            return PropertyCtrl.TextAlignment.Right;
        }
    }
}
