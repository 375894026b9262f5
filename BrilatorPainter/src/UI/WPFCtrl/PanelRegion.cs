using System.Drawing;
using System.Windows;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// The screen region a floating panel window covers, for MainForm's hit tests.
    /// </summary>
    internal static class PanelRegion
    {
        /// <summary>
        /// A scale other than 1 on the collapsed button means the full panel is showing, so the
        /// region is the full panel's; otherwise it is the collapsed button's. The 15 matches the
        /// Grid margin in the panels' XAML; DPI / 96 turns WPF units into pixels.
        /// </summary>
        internal static Region Of(Window window, FrameworkElement collapsed, FrameworkElement full)
        {
            FrameworkElement shown = collapsed.RenderTransform.Value.M11 != 1 ? full : collapsed;
            Region reg = new Region();
            reg.MakeEmpty();
            reg.Union(new RectangleF((float)(window.Left + 15) * MainForm.DPI / 96,
                (float)(window.Top + 15) * MainForm.DPI / 96,
                (float)shown.ActualWidth * MainForm.DPI / 96,
                (float)shown.ActualHeight * MainForm.DPI / 96));
            return reg;
        }
    }
}
