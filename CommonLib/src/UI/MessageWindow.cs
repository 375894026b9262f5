/*
 * Every overload ends in the five-argument Show, which builds a MessageWindowBase, shows it with
 * ShowDialog and then returns its MessageResult. The shorter overloads pass a null owner, and the
 * text-only one also passes an empty caption, OK and no icon.
 */
using System.Windows.Forms;

namespace CommonLib.UI
{
    /// <summary>
    /// Shows a MessageWindowBase as a modal message box, in the forms of System.Windows.Forms.MessageBox.Show.
    /// </summary>
    public static class MessageWindow
    {
        public static DialogResult Show(string text)
        {
            return Show(null, text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(null, text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            var window = new MessageWindowBase(owner, text, caption, buttons, icon);
            window.ShowDialog();
            return window.MessageResult;
        }
    }
}
