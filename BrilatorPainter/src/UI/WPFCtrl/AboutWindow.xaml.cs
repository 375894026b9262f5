/*
 * Shows the about dialog with the product version, an edition-specific logo text and the
 * update-popup preference, and checks for updates through a native cloud library. Check_Click
 * initializes that library and picks a software id for the current edition. It then runs the
 * version check on a thread-pool thread through the delegate's BeginInvoke. CallBackCheckVersion
 * receives the result off the UI thread and posts either ShowUpdate or ShowNotUpdate back through
 * the Dispatcher. The softId field is shared between the check and UpdateVersion_Click, which
 * starts the downloader with that id as its argument.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CommonLib.UI;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Brilator.Painter.Properties;


namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// AboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindow : CommonLib.BaseWindow
    {
        #region hanvoncloud

        
        /// <summary>
        /// Mirrors the signature of HC_CheckVersion, so the native check can be started with
        /// BeginInvoke and finished with EndInvoke instead of blocking the UI thread.
        /// </summary>
        private delegate int BrilatorCloud_CheckVersion_delegate(String softId, String curVersion, StringBuilder topVersion, StringBuilder downloadUrl, StringBuilder fileName, StringBuilder fileSize, StringBuilder checkSum);
        /// <summary>
        /// Holds the delegate from Check_Click until CallBackCheckVersion, because EndInvoke must
        /// be called on the same delegate instance that began the call.
        /// </summary>
        BrilatorCloud_CheckVersion_delegate hcd;
        /// <summary>
        /// Every native entry point uses stdcall with ANSI strings; the StringBuilder arguments are
        /// output buffers that the native side fills up to their capacity.
        /// </summary>
        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "HC_Init")] 
        public static extern int HC_Init(String szAppPath);

        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "HC_Release")]
        public static extern int HC_Release();
        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "HC_CheckVersion")] 
        public static extern int HC_CheckVersion(String softId, String curVersion, StringBuilder topVersion, StringBuilder downloadUrl, StringBuilder fileName, StringBuilder fileSize, StringBuilder checkSum); 
        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "HC_CheckTopVersion")]
        public static extern int HC_CheckTopVersion(String softId, StringBuilder topVersion); 
        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "HC_DownLoadTopVersion")]
        public static extern int HC_DownLoadTopVersion(IntPtr hProgressWindow, String softId);
        #endregion
        /// <summary>
        /// This default is kept for any edition that Check_Click does not match, including the
        /// professional edition.
        /// </summary>
        string softId = "CoolPaint";
        public AboutWindow()
        {
            InitializeComponent();
            hideWindowResizeGrip = true;

            Version v = new Version(System.Windows.Forms.Application.ProductVersion);
            VersionText.Text = string.Format(" {0}.{1}.{2}",v.Major,v.Minor,v.Build);

            // The OEM edition also hides the telephone line; any edition not listed here falls
            // through to the professional logo text.
            if (MainForm.sv == SoftwareVersion.OEM)
            {
                LogoText.Text = Brilator.Painter.Properties.Resources.About_OEMLogoLabel;
                Tel.Visibility = Visibility.Collapsed;
            }
            else if (MainForm.sv == SoftwareVersion.DEMO)
            {
                LogoText.Text = Brilator.Painter.Properties.Resources.About_Basic_LogoLabel;
            }
            else if (MainForm.sv == SoftwareVersion.STD)
            {
                LogoText.Text = Brilator.Painter.Properties.Resources.About_STDLogoLabel;
            }
            else
            {
                LogoText.Text = Brilator.Painter.Properties.Resources.About_ProLogoLabel;
            }
            bool b = Brilator.Painter.Properties.Settings.Default.IsPopUpUpdate;
            if (b)
                PopupUpdate.IsChecked = true;
            else
                PopupUpdate.IsChecked = false;
        }


        /// <summary>
        /// Opens a different site for OEM than for the other three editions; any other edition
        /// value opens nothing.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (MainForm.sv == SoftwareVersion.OEM)
            {
                System.Diagnostics.Process.Start("http://www.oem-partner.example");
            }
            else if ((MainForm.sv == SoftwareVersion.DEMO) || (MainForm.sv == SoftwareVersion.PRO) || (MainForm.sv == SoftwareVersion.STD))
            {
                System.Diagnostics.Process.Start("http://www.paint-maker.example");
            }
        }
        /// <summary>
        /// Releases the native library that Check_Click initializes, then closes the window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            HC_Release();
            Close();
        }

        private void Check_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button first keeps a second check from starting while one is still
            // pending.
            Check.IsEnabled = false;
            Check.Content = Brilator.Painter.Properties.Resources.Checking;
            // The library is given the executable's folder with a trailing backslash appended.
            HC_Init(System.Windows.Forms.Application.StartupPath + "\\");

            if (MainForm.sv == SoftwareVersion.OEM)
            {
                softId = "Coolpaint_OEM_SyvoMex";
            }
            else if (MainForm.sv == SoftwareVersion.STD)
            {
                softId = "Coolpaint_Standard";
            }
            else if (MainForm.sv == SoftwareVersion.DEMO)
            {
                softId = "Coolpaint_Basic";
            }

            Version v = new Version(System.Windows.Forms.Application.ProductVersion);
            string curVersion = string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build);

            // Each buffer can hold up to 1024 characters of the native reply, but only the return
            // code of the call is used afterwards.
            StringBuilder sb_topVersion = new StringBuilder(1024);
            StringBuilder sb_curVersion = new StringBuilder(1024);
            StringBuilder sb_fileName = new StringBuilder(1024);
            StringBuilder sb_fileSize = new StringBuilder(1024);
            StringBuilder sb_checkSum = new StringBuilder(1024);
            hcd = new BrilatorCloud_CheckVersion_delegate(HC_CheckVersion);
            AsyncCallback callback = new AsyncCallback(CallBackCheckVersion);
            // The call runs on a thread-pool thread, and the callback also fires on that thread
            // rather than on the UI thread.
            hcd.BeginInvoke(softId, curVersion, sb_topVersion, 
                sb_curVersion, sb_fileName, sb_fileSize, sb_checkSum, callback, null);
        }

        private void CallBackCheckVersion(IAsyncResult ar)
        {

            // A positive return code shows the update button; zero or a negative code shows the
            // no-update text.
            int a = hcd.EndInvoke(ar);
            if (a > 0)
            {
                // WPF controls may only be touched on their dispatcher thread, so each result is
                // posted back through the Dispatcher.
                this.Dispatcher.BeginInvoke(new voidFunction_delegate(ShowUpdate));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new voidFunction_delegate(ShowNotUpdate));
            }

        }

        private delegate void voidFunction_delegate();  

        private void ShowNotUpdate()
        {
            // The button stays disabled, so this dialog instance runs no further check.
            Check.IsEnabled = false;
            Check.Content = Brilator.Painter.Properties.Resources.No_Need__Update;
        }
        private void ShowUpdate()
        {
            UpdateVersion.Visibility = Visibility.Visible;
            Check.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Nothing happens unless the downloader exists beside the executable. If it does, this
        /// window and the MainForm that owns it are closed before the process starts. Any exception
        /// is ignored.
        /// </summary>
        private void UpdateVersion_Click(object sender, RoutedEventArgs e)
        {
            Process p = new Process();
            p.StartInfo.FileName =  System.Windows.Forms.Application.StartupPath.ToString() +"\\CoolpaintDownload.exe";
            p.StartInfo.Arguments = softId;
            try
            {
                if (File.Exists(p.StartInfo.FileName))
                {
                    Close();
                    WindowInteropHelper help = new WindowInteropHelper(this);  
                    MainForm form = System.Windows.Forms.Control.FromHandle(help.Owner) as MainForm;
                    form.Close();

                    p.Start();
                }
                
            }
            catch (Exception)
            {
               
            }
        }

        private void PopupUpdate_Checked(object sender, RoutedEventArgs e)
        {
            // Both handlers copy the current check state into the user setting, so the setting
            // follows the checkbox in both directions; nothing here saves it to disk.
            Brilator.Painter.Properties.Settings.Default.IsPopUpUpdate = (bool)PopupUpdate.IsChecked;
        }

        private void PopupUpdate_Unchecked(object sender, RoutedEventArgs e)
        {
            Brilator.Painter.Properties.Settings.Default.IsPopUpUpdate = (bool)PopupUpdate.IsChecked;
        }
    }
}
