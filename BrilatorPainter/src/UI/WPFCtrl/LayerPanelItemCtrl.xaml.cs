/*
 * A WPF user control that holds one layer object, set and read through a plain property that
 * raises no change notification.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Brilator.Painter.Framework;
using System.Windows.Controls.Primitives;

namespace Brilator.Painter.UI.WPFCtrl
{
    public partial class LayerPanelItemCtrl : UserControl
    {
        private Framework.Layer _itemLayer;
        public Framework.Layer ItemLayer
        {
            get { return _itemLayer; }
            set { _itemLayer = value; }
        }

        public LayerPanelItemCtrl()
        {
            // Loads the control's XAML layout, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
