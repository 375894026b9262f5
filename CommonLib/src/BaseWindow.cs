using System.ComponentModel;
using System.Windows;

namespace CommonLib
{
    /// <summary>
    /// The window all of the program's WPF windows derive from.
    /// </summary>
    public class BaseWindow : Window
    {
        /// <summary>
        /// Set by a subclass to show the window without the resize grip.
        /// </summary>
        protected bool hideWindowResizeGrip;

        /// <summary>
        /// Set by a subclass so that closing the window only hides it, and it can be shown again.
        /// </summary>
        protected bool hideNoClose;

        /// <summary>
        /// True once the window has been closed (or hidden by closing), until a subclass resets it.
        /// </summary>
        protected bool isClosedWindow;

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (hideWindowResizeGrip && ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                ResizeMode = ResizeMode.CanResize;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel)
            {
                return;
            }
            isClosedWindow = true;
            if (hideNoClose)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
