/*
 * A dialog with no logic beyond its markup: it loads its components and closes with a true dialog
 * result when the confirm button is clicked.
 */
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;

using System.Drawing.Imaging;

using Brilator;
using Brilator.Painter;
using Brilator.Painter.Painting;
using Brilator.Painter.UI.WPFCtrl;
using CommonLib;

using MyLib;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// 构造落款
    /// </summary>
    public partial class EditNameWindow : BaseWindow
    {
        public EditNameWindow()
        {
            InitializeComponent();
        }

        //确定
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog then
            // returns true to the caller.
            this.DialogResult = true;
        }
    }
}
