using System.Windows;
using System.Windows.Controls;
using Brilator.Painter.Painting;

using DRectangle = System.Drawing.RectangleF;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// Interaction logic for ToolBoxCtrl.xaml. The tool and brush radio buttons are tagged and
    /// listened to by PaintbrushManager.BindToolStrip.
    /// </summary>
    public partial class ToolBoxCtrl : Window
    {
        /// <summary>
        /// Screen area this window covers, in device pixels, so MainForm can hide it while a stroke
        /// passes under it.
        /// </summary>
        public System.Drawing.Region ToolBoxRegion
        {
            get
            {
                System.Drawing.Region reg = new System.Drawing.Region();
                reg.MakeEmpty();
                // A scale other than 1 on the collapsed button means the full panel is showing.
                // The 15 matches the Grid margin in the XAML; DPI / 96 turns WPF units into pixels.
                if (NormalToolBox.RenderTransform.Value.M11 != 1)
                {
                    reg.Union(new DRectangle((float)(this.Left + 15) * MainForm.DPI / 96,
                        (float)(this.Top + 15) * MainForm.DPI / 96,
                        (float)(this.ToolBoxPanel.ActualWidth) * MainForm.DPI / 96,
                        (float)(this.ToolBoxPanel.ActualHeight) * MainForm.DPI / 96));
                }
                else
                {
                    reg.Union(new DRectangle((float)(this.Left + 15) * MainForm.DPI / 96,
                        (float)(this.Top + 15) * MainForm.DPI / 96,
                        (float)(this.NormalToolBox.ActualWidth) * MainForm.DPI / 96,
                        (float)(this.NormalToolBox.ActualHeight) * MainForm.DPI / 96));
                }
                return reg;
            }
        }

        /// <summary>
        /// The button checked last. Checking it again returns to that tool, e.g. after the
        /// transform tool, which has no button of its own.
        /// </summary>
        public RadioButton CurrentTool { get; private set; }

        public ToolBoxCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Attached in XAML, so it runs before the handlers PaintbrushManager adds later and
        /// CurrentTool already names the new button when they run.
        /// </summary>
        private void Tool_Checked(object sender, RoutedEventArgs e)
        {
            CurrentTool = (RadioButton)sender;
        }

        /// <summary>
        /// The brush that the current button now carries (its Tag may have been changed through
        /// the property window) is shown as that button's tool tip.
        /// </summary>
        public void SetPaintbrush(Paintbrush paintbrush)
        {
            if (CurrentTool != null)
                CurrentTool.ToolTip = paintbrush.Name;
        }
    }
}
