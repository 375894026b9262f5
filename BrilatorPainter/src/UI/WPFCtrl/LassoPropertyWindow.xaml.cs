/*
 * Lets the user choose between the freehand and polygon lasso selection tools. The constructor
 * checks a radio button based on the passed tool type. Selection_Changed replaces paintBrush with
 * the matching Type, and OK or Cancel report the outcome through DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CommonLib;
using Brilator.Painter.Tools;

namespace Brilator.Painter.UI.WPFCtrl
{
    public partial class LassoPropertyWindow : BaseWindow
    {
        /// <summary>
        /// Holds a Type rather than a tool instance, so the caller decides how to create the tool.
        /// </summary>
        public Type paintBrush;

        public LassoPropertyWindow(Type type)
        {
            InitializeComponent();

            paintBrush = type;

            // Compares by type name only, so any type other than LassoSelectTool checks the
            // polygon option.
            if (type.Name == "LassoSelectTool")
            {
                LassoSelect.IsChecked = true;
            }
            else
            {
                PolygonLassoSelect.IsChecked = true;
            }
        }

        private void Selection_Changed(object sender, RoutedEventArgs e)
        {
            // An unmatched Name leaves paintBrush unchanged.
            switch (((RadioButton)sender).Name)
            {
                case "LassoSelect":
                    paintBrush = typeof(LassoSelectTool);
                    break;
                case "PolygonLassoSelect":
                    paintBrush = typeof(PolygonLassoSelectTool);
                    break;
            }
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
