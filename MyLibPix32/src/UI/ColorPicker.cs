/*
 * Shows one shared drop-down color picker beside a control and reports the color chosen in it.
 * Every instance uses a single static drop-down and picker control, which Init builds the first
 * time it is needed. Show hooks this instance to the drop-down's close. The close handler unhooks
 * it, copies the picked color, and raises Accepted only when that color differs from the starting
 * Color.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace MyLib.Pix32.UI
{
        /// <summary>
        /// گزیننده بالانومای رنگ
        /// </summary>
    public class ColorPicker
    {
        /// <summary>
        /// Static and built once by Init, so this drop-down and the hosted control are shared by
        /// every ColorPicker instance.
        /// </summary>
        private static ToolStripDropDown dropDown;
        private static ColorPickerControl control;

        private Color color;

        /// <summary>
        /// پالت رنگی به طور ایستایی
        /// </summary>
        public static ColorList Palette
        { get { Init(); return control.colorGrid1.Colors; } }

        /// <summary>
        /// رنگ
        /// </summary>
        public Color Color
        { get { return color; } set { color = value; } }

        /// <summary>
        /// در صورت تایید شدن
        /// </summary>
        public event EventHandler Accepted;

        /// <summary>
        /// نمایش
        /// </summary>
        /// <param name="emitter">منشاء</param>
        public void Show(Control emitter)
        {
                // Both static fields stay null until the first Show or Palette access, so Init
                // must run before control is touched.
                Init();
                control.SetOldColor(color);
                // The handler is attached for each showing and removed in dropDown_Closed, so only
                // the instance that opened the shared drop-down hears that close.
                dropDown.Closed += dropDown_Closed;
                // Places the drop-down at the emitter's right edge, level with its top.
                dropDown.Show(emitter, emitter.Width, 0);
                dropDown.Focus();
        }

        void dropDown_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
                // Unhooking first keeps later showings by other instances from calling back into
                // this one.
                dropDown.Closed -= dropDown_Closed;
                // An unchanged color raises no Accepted, so closing without picking something new
                // leaves callers untouched.
                if (color != control.Color)
                {
                        color = control.Color;
                        if (Accepted != null)
                        {
                                Accepted(this, EventArgs.Empty);
                        }
                }
        }

        private static void Init()
        {
                if (dropDown != null) { return; }
                dropDown = new ToolStripDropDown();
                dropDown.Padding = Padding.Empty;
                control = new ColorPickerControl();
                ToolStripControlHost item = new ToolStripControlHost(control);
                item.Margin = Padding.Empty;
                dropDown.Items.Add(item);
        }

    }
}
