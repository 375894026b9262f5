using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace MyLib.UI
{
	public static class AppUtil
	{
		public static int BuildNumber
		{
			get
			{
				Match m = Regex.Match(Application.ProductVersion, @"^\d+\.\d+\.(\d+)");

				int buildNumber;
				if (m.Groups.Count >= 2 &&  Int32.TryParse(m.Groups[1].Value, out buildNumber))
				{
					return buildNumber;
				}

				// Falls back to 1 when the version does not match or the field does not fit in an
				// int.
				return 1;
			}
		}
	}
}
