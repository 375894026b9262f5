using System;
using System.Runtime.InteropServices;

namespace Brilator.Painter.Framework
{
    /// <summary>
    /// The parts of the Wintab tablet interface (wintab32.dll) that PaintWindow uses to read pen
    /// pressure and orientation. The library is installed with a tablet driver; where it cannot
    /// be loaded IsAvailable is false and the program works with the mouse alone.
    /// </summary>
    public static class WinTab
    {
        private const string DllName = "wintab32.dll";

        // WTInfo categories and indices
        public const uint WTI_DEVICES = 100;
        public const uint DVC_NPRESSURE = 15;

        // Context options
        public const uint CXO_SYSTEM = 0x0001;

        /// <summary>
        /// Packet data flags (WTPKT). The fields of PACKET follow the order of these bits.
        /// </summary>
        public static class PK
        {
            public const uint X = 0x0080;
            public const uint Y = 0x0100;
            public const uint NORMAL_PRESSURE = 0x0400;
            public const uint ORIENTATION = 0x1000;
        }

        /// <summary>
        /// LOGCONTEXTA: filled in by WTInfo and handed to WTOpen.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class LOGCONTEXT
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string lcName;
            public uint lcOptions;
            public uint lcStatus;
            public uint lcLocks;
            public uint lcMsgBase;
            public uint lcDevice;
            public uint lcPktRate;
            public uint lcPktData;
            public uint lcPktMode;
            public uint lcMoveMask;
            public uint lcBtnDnMask;
            public uint lcBtnUpMask;
            public int lcInOrgX;
            public int lcInOrgY;
            public int lcInOrgZ;
            public int lcInExtX;
            public int lcInExtY;
            public int lcInExtZ;
            public int lcOutOrgX;
            public int lcOutOrgY;
            public int lcOutOrgZ;
            public int lcOutExtX;
            public int lcOutExtY;
            public int lcOutExtZ;
            public uint lcSensX;
            public uint lcSensY;
            public uint lcSensZ;
            public int lcSysMode;
            public int lcSysOrgX;
            public int lcSysOrgY;
            public int lcSysExtX;
            public int lcSysExtY;
            public uint lcSysSensX;
            public uint lcSysSensY;
        }

        /// <summary>
        /// Range of a device axis (here the pressure axis).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AXIS
        {
            public int axMin;
            public int axMax;
            public uint axUnits;
            public uint axResolution;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ORIENTATION
        {
            public int orAzimuth;
            /// <summary>
            /// Negative when the pen is turned over (eraser end down).
            /// </summary>
            public int orAltitude;
            public int orTwist;
        }

        /// <summary>
        /// A packet with the fields PK.X | PK.Y | PK.NORMAL_PRESSURE | PK.ORIENTATION.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PACKET
        {
            public int pkX;
            public int pkY;
            public uint pkNormalPressure;
            public ORIENTATION pkOrientation;
        }

        [DllImport(DllName, EntryPoint = "WTInfoA")]
        public static extern uint WTInfo(uint wCategory, uint nIndex, [In, Out] LOGCONTEXT lpOutput);

        [DllImport(DllName, EntryPoint = "WTInfoA")]
        public static extern uint WTInfo(uint wCategory, uint nIndex, [In, Out] AXIS lpOutput);

        [DllImport(DllName, EntryPoint = "WTInfoA")]
        private static extern uint WTInfo(uint wCategory, uint nIndex, IntPtr lpOutput);

        [DllImport(DllName, EntryPoint = "WTOpenA")]
        public static extern IntPtr WTOpen(IntPtr hWnd, [In] LOGCONTEXT lpLogCtx, bool fEnable);

        [DllImport(DllName)]
        public static extern bool WTClose(IntPtr hCtx);

        [DllImport(DllName)]
        public static extern int WTPacketsGet(IntPtr hCtx, int cMaxPkts, [In, Out] PACKET[] lpPkts);

        private static bool? isAvailable;

        /// <summary>
        /// True when wintab32.dll can be loaded and reports that a tablet interface is present.
        /// </summary>
        public static bool IsAvailable
        {
            get
            {
                if (isAvailable == null)
                {
                    try
                    {
                        // With category 0 WTInfo returns the size of all interface data, 0 when
                        // no Wintab service is running.
                        isAvailable = WTInfo(0, 0, IntPtr.Zero) > 0;
                    }
                    catch (DllNotFoundException)
                    {
                        isAvailable = false;
                    }
                    catch (EntryPointNotFoundException)
                    {
                        isAvailable = false;
                    }
                    catch (BadImageFormatException)
                    {
                        isAvailable = false;
                    }
                }
                return isAvailable.Value;
            }
        }
    }
}
