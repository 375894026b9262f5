/*
 * List box for layers that treats left clicks in a strip at its left edge as toggle requests. Such
 * clicks raise the control's own ItemCheck event and are not passed to the base list box, so they
 * do not change the selection. All other messages are handled as usual.
 */
using System.Windows.Forms;
using System.Drawing;
using Brilator.Painter.Framework;
using MyLib.Pix32.Interop;
using System.Drawing.Imaging;
using System.Windows.Forms.Design;
using System.Drawing.Drawing2D;
using MyLib.Pix32;

namespace Brilator.Painter.UI.Controls
{
    public class LayerListBox : ListBox
    {
        public event ItemCheckEventHandler ItemCheck;

        /// <summary>
        /// Width of the click strip in pixels; exposed read-only through IconAreaWidth.
        /// </summary>
        int iconAreaWidth = 20;

        /// <summary>
        /// 初始化LayerListBox实例
        /// </summary>
        public LayerListBox()
        {
            DoubleBuffered = true;
        }

        public int IconAreaWidth
        {
            get { return iconAreaWidth; }
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WindowMessages.WM_LBUTTONDOWN:
                    // For this message LParam packs the client x coordinate in its low word and y
                    // in its high word, and the Point constructor unpacks them.
                    Point p = new Point((int)m.LParam);

                    if (p.X < iconAreaWidth)
                    {
                        int index = IndexFromPoint(new Point((int)m.LParam));
                        // A click in the strip below the last item gives index -1 and does
                        // nothing.
                        if (index >= 0 && ItemCheck != null)
                        {
                            // The arguments always report Unchecked changing to Checked, whatever
                            // the layer's state, so the handler decides what to toggle.
                            ItemCheck(this, new ItemCheckEventArgs(index, CheckState.Checked, CheckState.Unchecked));
                        }
                    }
                    else
                    {
                        // Only clicks to the right of the strip reach the base list box and can
                        // change the selection.
                        base.WndProc(ref m);
                    }
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }
    }
}
