using System.Windows;
using System.Windows.Controls;
using Brilator.Painter.Painting;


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
            get { return PanelRegion.Of(this, NormalToolBox, ToolBoxPanel); }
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
