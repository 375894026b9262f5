/*
 * Enumerates two selection kinds: PathSelection and TempSelection.
 */
using MyLib.Pix32;
using MyLib;
using System.Windows.Forms;

namespace Brilator.Painter.Framework
{
    public enum ESelectionType
    {
        PathSelection,
        TempSelection
    }
}
