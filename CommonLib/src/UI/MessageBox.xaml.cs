/*
 * A WPF dialog that stands in for the Windows Forms message box. The constructor fills in the text
 * and caption, maps the requested button set onto three fixed buttons that each carry their
 * DialogResult in Tag, picks an icon image, and sets the native owner window. A single click
 * handler copies the clicked button's Tag into MessageResult and closes the dialog. Callers
 * construct the window, show it with ShowDialog, then read MessageResult, which stays Cancel if
 * the window is closed without a button click.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace CommonLib.UI
{
    /// <summary>
    /// Interaction logic for MessageWindowBase.xaml
    /// </summary>
    public partial class MessageWindowBase : BaseWindow
    {
        /// <summary>
        /// Gets or sets a System.Windows.Forms.DialogResult value that specifies which message box button is clicked by the user.
        /// </summary>
        /// <returns>One of the System.Windows.Forms.DialogResult values. The default is DialogResult.Cancel.</returns>
        public System.Windows.Forms.DialogResult MessageResult { get; set; }

        /// <summary>
        /// Initializes a new instance of the MessageWindowBase class.
        /// </summary>
        /// <param name="owner">The owner of the MessageWindowBase.</param>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="button">A System.Windows.Forms.MessageBoxButtons value that specifies which button or buttons to display</param>
        /// <param name="icon">A System.Windows.Forms.MessageBoxIcon value that specifies the icon to display</param>
        public MessageWindowBase(System.Windows.Forms.IWin32Window owner, string messageBoxText, string caption, System.Windows.Forms.MessageBoxButtons button, System.Windows.Forms.MessageBoxIcon icon)
        {
            // This must run first because it creates MessageContent, MessageIcon and btn1 to btn3,
            // which the following lines assign.
            InitializeComponent();
            hideWindowResizeGrip = true;
            Title = caption;
            MessageContent.Text = messageBoxText;
            // Cancel is the starting value so that closing the window from the title bar, which
            // never reaches btn_Click, still reports Cancel.
            MessageResult = System.Windows.Forms.DialogResult.Cancel;
            // Slots are filled from btn1 onward and unused slots are collapsed. For example,
            // OKCancel gives btn1 the text OK with Tag OK, gives btn2 Cancel with Tag Cancel, and
            // hides btn3.
            switch (button)
            {
                case System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore:
                    btn1.Content = Properties.Resources.Abort;
                    btn1.Tag = System.Windows.Forms.DialogResult.Abort;
                    btn2.Content = Properties.Resources.Retry;
                    btn2.Tag = System.Windows.Forms.DialogResult.Retry;
                    btn3.Content = Properties.Resources.Ignore;
                    btn3.Tag = System.Windows.Forms.DialogResult.Ignore;
                    break;
                case System.Windows.Forms.MessageBoxButtons.OK:
                    btn1.Content = Properties.Resources.OK;
                    btn1.Tag = System.Windows.Forms.DialogResult.OK;
                    btn2.Visibility = Visibility.Collapsed;
                    btn3.Visibility = Visibility.Collapsed;
                    break;
                case System.Windows.Forms.MessageBoxButtons.OKCancel:
                    btn1.Content = Properties.Resources.OK;
                    btn1.Tag = System.Windows.Forms.DialogResult.OK;
                    btn2.Content = Properties.Resources.Cancel;
                    btn2.Tag = System.Windows.Forms.DialogResult.Cancel;
                    btn3.Visibility = Visibility.Collapsed;
                    break;
                case System.Windows.Forms.MessageBoxButtons.RetryCancel:
                    btn1.Content = Properties.Resources.Retry;
                    btn1.Tag = System.Windows.Forms.DialogResult.Retry;
                    btn2.Content = Properties.Resources.Cancel;
                    btn2.Tag = System.Windows.Forms.DialogResult.Cancel;
                    btn3.Visibility = Visibility.Collapsed;
                    break;
                case System.Windows.Forms.MessageBoxButtons.YesNo:
                    btn1.Content = Properties.Resources.Yes;
                    btn1.Tag = System.Windows.Forms.DialogResult.Yes;
                    btn2.Content = Properties.Resources.No;
                    btn2.Tag = System.Windows.Forms.DialogResult.No;
                    btn3.Visibility = Visibility.Collapsed;
                    break;
                case System.Windows.Forms.MessageBoxButtons.YesNoCancel:
                    btn1.Content = Properties.Resources.Yes;
                    btn1.Tag = System.Windows.Forms.DialogResult.Yes;
                    btn2.Content = Properties.Resources.No;
                    btn2.Tag = System.Windows.Forms.DialogResult.No;
                    btn3.Content = Properties.Resources.Cancel;
                    btn3.Tag = System.Windows.Forms.DialogResult.Cancel;
                    break;
            }
            // In Windows Forms, Information has the same value as Asterisk, Error and Stop the
            // same as Hand, and Warning the same as Exclamation. So passing MessageBoxIcon.Error,
            // for instance, lands in the Hand case and shows Error.png.
            switch (icon)
            {
                case System.Windows.Forms.MessageBoxIcon.Asterisk:
                    MessageIcon.Source = new BitmapImage(new Uri("Information.png", UriKind.Relative));
                    break;
                case System.Windows.Forms.MessageBoxIcon.Question:
                    MessageIcon.Source = new BitmapImage(new Uri("Question.png", UriKind.Relative));
                    break;
                case System.Windows.Forms.MessageBoxIcon.Hand:
                    MessageIcon.Source = new BitmapImage(new Uri("Error.png", UriKind.Relative));
                    break;
                case System.Windows.Forms.MessageBoxIcon.Exclamation:
                    MessageIcon.Source = new BitmapImage(new Uri("Warning.png", UriKind.Relative));
                    break;
                case System.Windows.Forms.MessageBoxIcon.None:
                    MessageIcon.Visibility = Visibility.Collapsed;
                    break;
            }
            // The helper sets the owner by native window handle, so a Windows Forms window
            // (IWin32Window) can own this WPF window and keep it in front.
            var helper = new WindowInteropHelper(this);
            if (owner == null)
            {
                // With no owner given, the process's main window handle is used instead. This
                // handle is zero when the process has no main window, and the dialog is then
                // unowned. The return skips the owner.Handle line below, which would fail on null.
                helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
                return;
            }
            helper.Owner = owner.Handle;
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // The sender is btn1, btn2 or btn3, whose Tag the constructor set to a boxed
            // DialogResult, so this cast unboxes the user's choice.
            MessageResult = (System.Windows.Forms.DialogResult)((System.Windows.Controls.Button)sender).Tag;
            // Setting the WPF DialogResult closes a window opened with ShowDialog and makes it
            // return true. The actual button choice is carried only by MessageResult.
            DialogResult = true;
        }
    }
}
