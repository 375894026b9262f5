using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Brilator.Painter.Properties;
using Brilator.Painter.UI;

namespace Brilator.Painter
{
    internal static class Program
    {
        /// <summary>
        /// Starts the painter in the UI language chosen in the language window (Settings.Language,
        /// e.g. "zh-CN"); with none chosen yet the system's UI language is kept.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string language = Settings.Default.Language;
            if (!string.IsNullOrEmpty(language))
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
            Application.Run(new MainForm());
        }
    }
}
