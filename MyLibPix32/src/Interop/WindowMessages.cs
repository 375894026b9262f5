namespace MyLib.Pix32.Interop
{
    /// <summary>
    /// Win32 window message numbers.
    /// </summary>
    public static class WindowMessages
    {
        public const int WM_LBUTTONDOWN = 0x0201;
    }
}
