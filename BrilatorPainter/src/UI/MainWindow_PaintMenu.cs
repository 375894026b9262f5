using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;

using Brilator.Painter;
using Brilator.Painter.UI.WPFCtrl;
using Brilator.Painter.UI;
using Brilator.Painter.Tools;

namespace Brilator.Painter.UI
{
    /// <summary>
    /// Only UserSelect is described; IniSelect carries value 1 and nothing shown defines its
    /// behaviour.
    /// </summary>
    public enum SaveFileMode
    {
        UserSelect = 0,             // 用户每次自己选择保存路径和格式
        IniSelect = 1
    }

    /// <summary>
    /// Values run 0 to 3 with PRO as zero, so a default-initialised field reads as PRO.
    /// </summary>
    public enum SoftwareVersion
    {
        PRO = 0,                    // 专业版
        OEM = 1,                    // 项目交流版
        STD = 2,                    // 标准版
        DEMO = 3,                   // 演示版
        PS = PRO                    // the full edition under the name the layer panel checks
    }
}
