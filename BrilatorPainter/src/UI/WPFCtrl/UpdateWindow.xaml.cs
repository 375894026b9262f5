/*
 * Downloads the newest package on a worker thread through native calls, shows its progress from
 * window messages, then unpacks the package and launches the updater inside it. StartDownload
 * stores this window's handle in a static field, hooks WndProc into the window's message loop and
 * starts DownloadUpdateProc, which hands that handle to HC_DownLoadTopVersion. The native side
 * reports back with message BRILATOR_UPG_MSG, and WndProc updates the text and progress bar,
 * re-enables ReDownload on failure, or records the package path and enables UpdateSoftware on
 * completion. Update_Click relies on that recorded path, so it has something to work on only after
 * the completion message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shapes;
using CommonLib;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics;
namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : BaseWindow
    {
        /// <summary>
        /// Window message id used for download notifications; WndProc ignores every other message.
        /// </summary>
        public const int BRILATOR_UPG_MSG = 7723;
        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int HC_Init(String szAppPath);

        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int HC_Release();

        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int HC_CheckVersion(
        string	softId,
        string	 curVersion,
        StringBuilder	topVersion,
        StringBuilder 	downloadUrl,
        StringBuilder	fileName,
        StringBuilder 	fileSize,
        StringBuilder 	checkSum 
        );

        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int HC_CheckTopVersion(	 
            string	softId,
            StringBuilder  topVersion 
            );

        [DllImport("BrilatorCloud", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int HC_DownLoadTopVersion(
        IntPtr	hProgressWindow,
        string	softId
        );


        /// <summary>
        /// Handle of the window that receives download notifications; set in StartDownload before
        /// the worker thread reads it.
        /// </summary>
        public static IntPtr g_hProgressWindow = IntPtr.Zero;

        /// <summary>
        /// Worker running DownloadUpdateProc, kept so a restart or the close button can abort it.
        /// </summary>
        private  Thread thread_download=null;
        public UpdateWindow()
        {
            this.InitializeComponent();
        }

        public void StartDownload()
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Owner is the native handle of the main form; FromHandle maps it back to the WinForms
            // control, and the cast gives null if it is not a MainForm.
            MainForm win = System.Windows.Forms.Control.FromHandle(helper.Owner) as MainForm;
            // Stays disabled until a failure notification re-enables it.
            ReDownload.IsEnabled = false;
            // The handle has to be stored before the thread starts, because DownloadUpdateProc
            // passes it to the native call as the message target.
            g_hProgressWindow = new WindowInteropHelper(this).Handle;
            System.Windows.Interop.HwndSource winSource = System.Windows.Interop.HwndSource.FromHwnd(g_hProgressWindow);
            if (winSource != null)
            {
                // The hook routes this window's messages through WndProc, which runs on the UI
                // thread and can therefore touch controls directly.
                winSource.AddHook(this.WndProc);
            }
            // A worker left from an earlier attempt is aborted before a new one replaces it.
            if (thread_download != null)
            {
                thread_download.Abort();
            }
            thread_download = new Thread(DownloadUpdateProc);
            thread_download.Start();
            // The main form is closed once the download has started; if the owner was not a
            // MainForm nothing is closed.
            if (win != null)
            {
                win.Close();
            }

        }


        /// <summary>
        /// Full path of the downloaded package, filled in by the finish notification; stays empty
        /// until then.
        /// </summary>
        String path = "";

        public void DownloadUpdateProc()
        {
            // Editions other than OEM, STD and DEMO keep this default id, trailing space included.
            string softId = "CoolPaint ";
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
            // Native notifications go to g_hProgressWindow; HC_Release runs on this worker thread
            // right after this call returns.
            HC_DownLoadTopVersion(g_hProgressWindow, softId);
            HC_Release();
        }

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (BRILATOR_UPG_MSG == msg)
            {
                // wParam carries the notification kind and lParam points at its payload, which is
                // read only inside this call.
                switch((int) wParam)
                {
                    case (int)MSG_DOWNLOAD.NOTIFY_DOWNLOAD_PROGRESS:
                        {
                            DOWNLOAD_PROGRESS_STRU dpg = new DOWNLOAD_PROGRESS_STRU();
                            Type typeDpg = dpg.GetType();
                            // Copies the native progress structure at lParam into a managed value.
                            dpg = (DOWNLOAD_PROGRESS_STRU)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeDpg);
                            // Fraction of the current file done; e.g. 512 of 2048 bytes gives
                            // 0.25, shown as "25%" with a bar value of 25.
                            float value = (float)(dpg.iCurrentFileFinishedSize) / (float)(dpg.iCurrentFileSize);
                            progressText.Text = (value * 100).ToString() + "%";
                            DownProgress.Value = (int)(value * 100);
                        }
                        break;
                    case (int)MSG_DOWNLOAD.NOTIFY_DOWNLOADING_FILENAME:
                        if (lParam != IntPtr.Zero)
                        {
                            byte[] aa = new byte[256];
                            // At most 255 bytes are copied into the 256-byte buffer, so its last
                            // byte stays zero.
                            System.Runtime.InteropServices.Marshal.Copy(lParam, aa, 0, 255);
                        }
                        break;
                    case (int)MSG_DOWNLOAD.NOTIFY_DOWNLOAD_FILE_FAIL:
                        progressText.Text = Properties.Resources.Update_Download_Fail;
                       ReDownload.IsEnabled = true;
                        break;
                    case (int)MSG_DOWNLOAD.NOTIFY_FINISH_UPDATE:
                        {
                            if (lParam != IntPtr.Zero)
                            {
                                byte[] aa = new byte[256];
                                System.Runtime.InteropServices.Marshal.Copy(lParam, aa, 0, 255);
                                // Decodes with the system default code page and trims the zero
                                // padding after the name, e.g. "C:\tmp\pkg.zip" followed by NULs
                                // becomes just that path.
                                path = System.Text.Encoding.Default.GetString(aa).TrimEnd('\0');
                               // The install button is enabled only once a non-null path has
                               // arrived.
                               UpdateSoftware.IsEnabled =true;
                            }
                        }
                        break;
                    case (int)MSG_DOWNLOAD.NOTIFY_VERIFY_FILE_FAIL:
                        // A verify failure is handled like a download failure: same message, retry
                        // enabled.
                        progressText.Text = Properties.Resources.Update_Download_Fail;
                        ReDownload.IsEnabled = true;
                        break;
                }
            }
            // handled is never set, so the message also continues to the window's normal
            // processing.
            return IntPtr.Zero;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Stops the worker, releases the native library state, then closes the window.
            if (thread_download != null)
            {
                thread_download.Abort();
            }
            HC_Release();
            Close();
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
           // Extracts into the folder holding the package, with no password; e.g. "C:\tmp\pkg.zip"
           // unpacks into "C:\tmp".
           UnZip(path, path.Remove(path.LastIndexOf("\\")), "");
            FileInfo fi = new FileInfo(path);
            Process p = new Process();
            // The updater is expected in a folder named after the package without its extension,
            // e.g. "C:\tmp\pkg\CoolPaintUpdate.exe", so the archive has to hold that top-level
            // folder.
            p.StartInfo.FileName = path.Remove(path.LastIndexOf('.')) + "\\CoolPaintUpdate.exe";
            // Startup folder of this program, quoted so a path with spaces reaches the updater as
            // one argument.
            p.StartInfo.Arguments = "\"" +System.Windows.Forms.Application.StartupPath.ToString()+"\"";
            try
            {
                // When the updater is missing the window stays open and nothing runs; exceptions
                // from starting it are caught and ignored.
                if (File.Exists(p.StartInfo.FileName))
                {
                    p.Start();
                    Close();
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// 解压zip文件
        /// </summary>
        /// <param name="FileToUpZip">f:\MyCode\FileToCopy\Copyed.zip</param>
        /// <param name="ZipedFolder">f:\MyCode\Unzipped\</param>
        /// <param name="Password">密码可以为空string.Empty</param>
        public void UnZip(string FileToUpZip, string ZipedFolder, string Password)
        {
            // A missing archive returns at once, without creating the target folder or reporting
            // anything.
            if (!File.Exists(FileToUpZip)) { return; }
            if (!Directory.Exists(ZipedFolder))
            {
                Directory.CreateDirectory(ZipedFolder);
            }
            ZipInputStream s = null;
            ZipEntry theEntry = null;
            string fileName;
            FileStream streamWriter = null;
            // Normalized target with a trailing separator, so the prefix test below does not
            // accept a sibling such as "C:\out2" for "C:\out".
            string baseFolder = System.IO.Path.GetFullPath(ZipedFolder);
            if (!baseFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                baseFolder += System.IO.Path.DirectorySeparatorChar;
            }
            try
            {
                 s = new ZipInputStream(File.OpenRead(FileToUpZip));
                s.Password = Password;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    if (theEntry.Name != String.Empty)
                    {
                        //创建文件夹（此步骤是防止文件内含空文件夹）
                        fileName = System.IO.Path.Combine(ZipedFolder, theEntry.Name);
                        string fullPath = System.IO.Path.GetFullPath(fileName);
                        // Entries whose resolved path lands outside the target folder, e.g.
                        // "..\x.txt", are skipped.
                        if (!fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        
                        // Names ending in a slash are folder entries; they only create the
                        // directory, which keeps empty folders from the archive.
                        if (fileName.EndsWith("/") || fileName.EndsWith("\\"))
                        {
                            Directory.CreateDirectory(fileName);
                            continue;
                        }
                        fileName = fullPath;
                        string directory = System.IO.Path.GetDirectoryName(fileName);
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }

                        // File.Create overwrites any existing file of the same name.
                        streamWriter = File.Create(fileName);
                        int size = 2048;

                        byte[] data = new byte[2048];
                        while (true)
                        {
                            // Read returns data of the current entry only and 0 at its end, which
                            // ends this 2048-byte chunk loop.
                            size = s.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                streamWriter.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }
                        streamWriter.Close();
                        streamWriter = null;
                    }
                }
            }
            finally
            {
                // Closes a file left open when an exception interrupts the copy, so its handle is
                // not kept.
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter = null;
                }
                if (theEntry != null)
                {
                    theEntry = null;
                }
                if (s != null)
                {
                    s.Close();
                    s = null;
                }
                GC.Collect();
                GC.Collect(1);
            }
        }

        private void SuspendDownload_Click(object sender, RoutedEventArgs e)
        {

        }


        private void BaseWindow_Closed(object sender, EventArgs e)
        {
           
        }

        private void ReDownload_Click(object sender, RoutedEventArgs e)
        {
            // Retry runs the whole start sequence again, including aborting any previous worker.
            StartDownload();
        }
    }
}
