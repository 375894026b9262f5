// Stand-in for the FreeImage .NET wrapper (FreeImageAPI namespace), not the wrapper itself:
// only the members ImageFile calls, declared as P/Invoke calls into the native FreeImage
// library (FreeImage.dll on Windows; on Mono FreeImageAPI.dll.config maps it to Debian's
// libfreeimage.so.3). Enum values are those of FreeImage.h.
using System;
using System.Runtime.InteropServices;

namespace FreeImageAPI
{
    /// <summary>
    /// Only a few formats are declared here; FreeImage.h numbers many more, e.g. FIF_TIFF 18 and
    /// FIF_PSD 20. Values the native calls return for those still arrive as their numbers.
    /// </summary>
    public enum FREE_IMAGE_FORMAT
    {
        FIF_UNKNOWN = -1,
        FIF_BMP = 0,
        FIF_ICO = 1,
        FIF_JPEG = 2,
        FIF_PNG = 13,
        FIF_GIF = 25,
    }

    /// <summary>
    /// FreeImage also defines FIQ_NNQUANT as 1, which this stub leaves out.
    /// </summary>
    public enum FREE_IMAGE_QUANTIZE
    {
        FIQ_WUQUANT = 0,
    }

    [Flags]
    public enum FREE_IMAGE_LOAD_FLAGS
    {
        JPEG_ACCURATE = 0x0002,
    }

    public static class FreeImage
    {
        const string dllName = "FreeImage";

        [DllImport(dllName, EntryPoint = "FreeImage_Allocate", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr Allocate(int width, int height, int bpp, uint red_mask, uint green_mask, uint blue_mask);

        [DllImport(dllName, EntryPoint = "FreeImage_Unload", CallingConvention = CallingConvention.StdCall)]
        public static extern void Unload(IntPtr dib);

        [DllImport(dllName, EntryPoint = "FreeImage_Load", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, BestFitMapping = false)]
        public static extern IntPtr Load(FREE_IMAGE_FORMAT fif, string filename, int flags);

        [DllImport(dllName, EntryPoint = "FreeImage_Save", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, BestFitMapping = false)]
        public static extern bool Save(FREE_IMAGE_FORMAT fif, IntPtr dib, string filename, int flags);

        [DllImport(dllName, EntryPoint = "FreeImage_GetFileType", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, BestFitMapping = false)]
        public static extern FREE_IMAGE_FORMAT GetFileType(string filename, int size);

        [DllImport(dllName, EntryPoint = "FreeImage_GetFIFFromFilename", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, BestFitMapping = false)]
        public static extern FREE_IMAGE_FORMAT GetFIFFromFilename(string filename);

        [DllImport(dllName, EntryPoint = "FreeImage_FIFSupportsReading", CallingConvention = CallingConvention.StdCall)]
        public static extern bool FIFSupportsReading(FREE_IMAGE_FORMAT fif);

        [DllImport(dllName, EntryPoint = "FreeImage_GetScanLine", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetScanLine(IntPtr dib, int scanline);

        [DllImport(dllName, EntryPoint = "FreeImage_GetBPP", CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetBPP(IntPtr dib);

        [DllImport(dllName, EntryPoint = "FreeImage_GetWidth", CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetWidth(IntPtr dib);

        [DllImport(dllName, EntryPoint = "FreeImage_GetHeight", CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetHeight(IntPtr dib);

        [DllImport(dllName, EntryPoint = "FreeImage_GetPitch", CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetPitch(IntPtr dib);

        [DllImport(dllName, EntryPoint = "FreeImage_GetDotsPerMeterX", CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetDotsPerMeterX(IntPtr dib);

        [DllImport(dllName, EntryPoint = "FreeImage_GetDotsPerMeterY", CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetDotsPerMeterY(IntPtr dib);

        [DllImport(dllName, EntryPoint = "FreeImage_SetDotsPerMeterX", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetDotsPerMeterX(IntPtr dib, uint res);

        [DllImport(dllName, EntryPoint = "FreeImage_SetDotsPerMeterY", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetDotsPerMeterY(IntPtr dib, uint res);

        [DllImport(dllName, EntryPoint = "FreeImage_SetTransparent", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetTransparent(IntPtr dib, bool enabled);

        [DllImport(dllName, EntryPoint = "FreeImage_SetTransparencyTable", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetTransparencyTable(IntPtr dib, IntPtr table, int count);

        [DllImport(dllName, EntryPoint = "FreeImage_ConvertTo24Bits", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConvertTo24Bits(IntPtr dib);

        [DllImport(dllName, EntryPoint = "FreeImage_ConvertTo32Bits", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConvertTo32Bits(IntPtr dib);

        [DllImport(dllName, EntryPoint = "FreeImage_ColorQuantize", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ColorQuantize(IntPtr dib, FREE_IMAGE_QUANTIZE quantize);

        [DllImport(dllName, EntryPoint = "FreeImage_ColorQuantizeEx", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ColorQuantizeEx(IntPtr dib, FREE_IMAGE_QUANTIZE quantize, int PaletteSize, int ReserveSize, IntPtr ReservePalette);
    }
}
