namespace MyLib.UI
{
	/// <summary>
	/// Win32 window message numbers.
	/// </summary>
	public static class WinApi
	{
		public const int WM_MOUSEACTIVATE = 0x0021;
	}
}
