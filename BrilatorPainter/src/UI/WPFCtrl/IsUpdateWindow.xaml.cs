/*
 * Shows an update prompt whose confirm button launches a separate downloader program and shuts
 * down the main form, while a checkbox decides whether this prompt appears again. Update_Click
 * maps the edition in MainForm.sv to a product id string and passes it as the downloader's only
 * command-line argument. Both checkbox handlers write the same inverted setting, so checking the
 * box turns the prompt off.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using CommonLib;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// Interaction logic for IsUpdateWindow.xaml
    /// </summary>
    public partial class IsUpdateWindow : BaseWindow
    {
        /// <summary>
        /// Product id handed to the downloader; editions other than OEM, STD and DEMO keep this
        /// default.
        /// </summary>
        String softId = "CoolPaint";
        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int HC_Init(String szAppPath);

        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int HC_Release();

        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int HC_CheckVersion(
        string softId,
        string curVersion,
        StringBuilder topVersion,
        StringBuilder downloadUrl,
        StringBuilder fileName,
        StringBuilder fileSize,
        StringBuilder checkSum
        );

        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int HC_CheckTopVersion(
            string softId,
            StringBuilder topVersion
            );

        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int HC_DownLoadTopVersion(
        IntPtr hProgressWindow,
        string softId
        );
        public IsUpdateWindow()
        {
            this.InitializeComponent();
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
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

            Process p = new Process();
            // The downloader is looked up in the startup folder of the running process.
            p.StartInfo.FileName = System.Windows.Forms.Application.StartupPath.ToString() + "\\CoolpaintDownload.exe";
            p.StartInfo.Arguments = softId;
            // Any exception in this block is caught and dropped, so a failed start shows no
            // message.
            try
            {
                // When the downloader is absent nothing is closed or started, and the user stays
                // in the running program.
                if (File.Exists(p.StartInfo.FileName))
                {
                    this.Close();
                    // Owner is the native handle of the owning form, which FromHandle maps back to
                    // the WinForms control.
                    WindowInteropHelper helper = new WindowInteropHelper(this);
                    MainForm win = System.Windows.Forms.Control.FromHandle(helper.Owner) as MainForm;
                      win.Close();
                    // The downloader starts only after this window and the main form have been
                    // told to close.
                    p.Start();
                   
                }
            }
            catch (Exception ex)
            { }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
             // The setting is the inverse of the box: checked stores false, so the prompt no
             // longer pops up.
             Brilator.Painter.Properties.Settings.Default.IsPopUpUpdate = !PopCheck.IsChecked.Value;
           
        }

        private void PopCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            // Mirrors CheckBox_Checked, so both transitions keep the setting in step with the box.
            Brilator.Painter.Properties.Settings.Default.IsPopUpUpdate = !PopCheck.IsChecked.Value;
        }
    }
}
