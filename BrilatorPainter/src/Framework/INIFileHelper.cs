using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Brilator.Painter.Framework
{
    /// <summary>
    /// Reads values from an INI file. A relative file name is taken from the program's folder.
    /// </summary>
    public class INIFileHelper
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue,
            StringBuilder returnedString, int size, string filePath);

        private string filePath;

        public INIFileHelper(string fileName)
        {
            // The Windows API would look for a bare name in the Windows folder, not next to the
            // program.
            filePath = Path.IsPathRooted(fileName)
                ? fileName
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        /// <summary>
        /// Returns the value of key in [section], or an empty string when the file, section or key
        /// is missing.
        /// </summary>
        public string Read(string section, string key)
        {
            StringBuilder value = new StringBuilder(1024);
            GetPrivateProfileString(section, key, "", value, value.Capacity, filePath);
            return value.ToString();
        }
    }
}
