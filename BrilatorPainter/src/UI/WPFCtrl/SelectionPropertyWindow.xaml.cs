/*
 * Lets the user choose between rectangle and ellipse selection and exposes the choice as a tool
 * Type in paintBrush. The constructor checks the radio button matching the incoming type, and each
 * radio click updates paintBrush. OK or Cancel sets DialogResult, which closes a window shown with
 * ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CommonLib;
using Brilator.Painter.Tools;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// SelectionPropertyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectionPropertyWindow : BaseWindow
    {
        public System.Type paintBrush;
        public SelectionPropertyWindow(System.Type type)
        {
            InitializeComponent();
            paintBrush = type;
            // Matched by type name only; any type not named RectangleSelectTool, including
            // unrelated tools, checks the ellipse option.
            if (type.Name == "RectangleSelectTool")
            {
                RectangleSelect.IsChecked = true;
            }
            else
            {
                EllipseSelect.IsChecked = true;
            }
        }

        private void Selection_Changed(object sender, RoutedEventArgs e)
        {
            RadioButton btn = sender as RadioButton;
            switch (btn.Name)
            {
                case "RectangleSelect":
                    paintBrush = typeof(RectangleSelectTool);
                    break;
                case "EllipseSelect":
                    paintBrush = typeof(EllipseSelectTool);
                    break;
                // Senders with any other name leave paintBrush unchanged.
                default:
                    break;
            }
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
