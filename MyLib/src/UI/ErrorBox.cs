/*
 * Shows an OK message box with an error icon and the resource title through
 * CommonLib.UI.MessageWindow; the exception overload shows the message plus, on a new line, the
 * exception type name.
 */
using System;
using System.Windows.Forms;

namespace MyLib.UI
{
    public static class ErrorBox
    {
        public static void Show(IWin32Window owner, string message)
        {
            CommonLib.UI.MessageWindow.Show(
                owner,
                message,
                MyLib.Properties.Resources.MessageBoxTitle,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        public static void Show(IWin32Window owner, Exception e)
        {
			// An IOException with message "Access denied" shows "Access denied", then "Advanced
			// Information: IOException".
			Show(owner, e.Message + "\nAdvanced Information: " + e.GetType().Name);
        }
    }
}
