using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Brilator.Painter.Framework;
using Xunit;

namespace PainterTests
{
    /// <summary>
    /// What the program reads at start and from its menus before any document work: the version
    /// (MainForm's update check and AboutWindow parse Application.ProductVersion, the assembly's
    /// informational version) and the files it opens from its own folder (setfile.ini, the help files).
    /// </summary>
    public class PainterStartTests
    {
        [Fact]
        public void Build_GivesAPlainVersion_AndShipsTheFilesTheProgramOpens()
        {
            Assembly program = typeof(INIFileHelper).Assembly;
            string version = program.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
            Assert.True(Version.TryParse(version, out _), version);

            string dir = Path.GetDirectoryName(program.Location);
            foreach (string help in new[] { "CoolPaint.chm", "CoolPaint_zh_CN.chm", "CoolPaint_zh_TW.chm", "CoolPaint_en_US.chm" })
                Assert.True(File.Exists(Path.Combine(dir, help)), help);
            // DocumentManager.DoSaveAs calls int.Parse on the id.
            string id = File.ReadAllLines(Path.Combine(dir, "setfile.ini")).Single(l => l.StartsWith("id="));
            Assert.True(int.TryParse(id.Substring(3), out _), id);
        }
    }
}
