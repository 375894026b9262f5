using System.Globalization;
using System.Threading;
using Brilator.Painter.Properties;
using Xunit;

namespace PainterTests
{
    /// <summary>
    /// The language chosen in the language window (J09): Program.Main sets CurrentUICulture from
    /// Settings.Language, and the program's resources come from the matching satellite assembly.
    /// </summary>
    public class LanguageTests
    {
        [Fact]
        public void Resources_FollowTheUICulture()
        {
            CultureInfo old = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                Assert.Equal("绘画", Resources.MessageBoxTitle);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                Assert.Equal("Painter", Resources.MessageBoxTitle);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = old;
            }
        }
    }
}
