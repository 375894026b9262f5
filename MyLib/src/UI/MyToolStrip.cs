using System;
using System.Windows.Forms;

namespace MyLib.UI
{
	public class MyToolStrip 
		: ToolStrip
	{
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);

			// HACKHACK: ToolStrip answers WM_MOUSEACTIVATE with MA_ACTIVATEANDEAT by default.
			//           Answer MA_ACTIVATE instead so the click is not swallowed.
			if (m.Msg == WinApi.WM_MOUSEACTIVATE && m.Result == (IntPtr)2)
			{
				m.Result = (IntPtr)1;
			}
		}
	}
}
