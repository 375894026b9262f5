/*
 * Types for reporting an update download: a struct holding the current file's total and finished
 * size, and numbered message codes for progress, failure and completion.
 */
using System.IO.Compression; 
using System.Windows;

using System.Security.Cryptography;

namespace Brilator.Painter.UI.WPFCtrl
{
    public struct DOWNLOAD_PROGRESS_STRU
    {
        public uint iCurrentFileSize;
        public uint iCurrentFileFinishedSize;

    }

    public enum MSG_DOWNLOAD
    {
        /// <summary>
        /// Codes run from 1001 through 1008 without gaps.
        /// </summary>
        NOTIFY_DOWNLOAD_INFO = 1001,
        NOTIFY_DOWNLOADED_INFO = 1002,
        NOTIFY_DOWNLOAD_PROGRESS = 1003,
        NOTIFY_DOWNLOADING_FILENAME = 1004,
        NOTIFY_DOWNLOAD_FILE_FAIL = 1005,
        NOTIFY_VERIFY_FILE_FAIL = 1006,
        NOTIFY_UPDATE_FILE_FAIL = 1007,
        NOTIFY_FINISH_UPDATE = 1008,
    }
}
