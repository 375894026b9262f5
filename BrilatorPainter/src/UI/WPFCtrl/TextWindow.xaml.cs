/*
 * Edits text for a TextTool and hands it back through CommitChanges when the window closes. Submit
 * refuses empty text and Clear empties the box. Submit, the close button and the window's own
 * close all go through OnClosing, which commits.
 */
using System.Windows;
using System.Windows.Controls;
using CommonLib;
using Brilator.Painter.Tools;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// TextWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TextWindow : BaseWindow
    {
        TextTool textTool;
        public TextWindow(TextTool textTool)
        {
            this.textTool = textTool;
            hideNoClose = true;
            InitializeComponent();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Empty text keeps the window open with nothing committed.
            if (TextContent.Text.Length == 0)
            {
                return;
            }
            // Close then raises OnClosing, which calls CommitChanges a second time.
            textTool.CommitChanges();
            Close();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            TextContent.Clear();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            textTool.CommitChanges();
            base.OnClosing(e);
        }
    }
}
