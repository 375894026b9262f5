/*
 * Edits the fill or magic-wand settings held by a PropertyCtrl in a modal dialog. The
 * constructor's isMagic flag picks which antialias checkbox, tolerance slider and tolerance text
 * box are shown, and loads them from the matching PropertyCtrl values. OK writes the same set back
 * and then calls the matching changed method, while Cancel writes nothing. In between, the key and
 * command handlers keep typed text to digits, one leading minus and editing keys, and
 * UpdateTextValue commits the tolerance text to its binding when Return is pressed or the window
 * is clicked.
 */
using System;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using System.Drawing.Imaging;

using Brilator;
using Brilator.Painter;
using Brilator.Painter.Painting;
using Brilator.Painter.UI.WPFCtrl;
using CommonLib;

using MyLib;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// 油漆桶、魔术棒 属性窗口
    /// </summary>
    public partial class FillPropertyWindow : CommonLib.BaseWindow
    {
        /// <summary>
        /// The shared settings object is read only in the constructor and written only in
        /// OkBtn_Click, so nothing changes until OK is pressed.
        /// </summary>
        private PropertyCtrl propertyCtrl;
        /// <summary>
        /// This is fixed at construction, so OkBtn_Click writes back the same set of controls that
        /// the constructor loaded.
        /// </summary>
        private bool isMagic;

        public FillPropertyWindow(PropertyCtrl property, bool isMagic)
            : base()
        {
            InitializeComponent();
            this.hideWindowResizeGrip = true;
            this.propertyCtrl = property;
            this.isMagic = isMagic;
            // Only one set of controls is visible at a time, and the hidden set is neither loaded
            // here nor written back on OK.
            if (isMagic)
            {
                Antialias.Visibility = System.Windows.Visibility.Collapsed;
                Tolerance.Visibility = System.Windows.Visibility.Collapsed;
                ToleranceText.Visibility = System.Windows.Visibility.Collapsed;

                MagicAntialias.Visibility = System.Windows.Visibility.Visible;
                MagicTolerance.Visibility = System.Windows.Visibility.Visible;
                MagicToleranceText.Visibility = System.Windows.Visibility.Visible;
                this.MagicAntialias.IsChecked = this.propertyCtrl.MagicAntialias;
                this.MagicTolerance.Value = this.propertyCtrl.MagicTolerance;
            }
            else
            {
                MagicAntialias.Visibility = System.Windows.Visibility.Collapsed;
                MagicTolerance.Visibility = System.Windows.Visibility.Collapsed;
                MagicToleranceText.Visibility = System.Windows.Visibility.Collapsed;

                Antialias.Visibility = System.Windows.Visibility.Visible;
                Tolerance.Visibility = System.Windows.Visibility.Visible;
                ToleranceText.Visibility = System.Windows.Visibility.Visible;
                this.Antialias.IsChecked = this.propertyCtrl.Antialias;
                this.Tolerance.Value = this.propertyCtrl.Tolerance;
            }
        }
        /// <summary>
        /// 点击窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click anywhere on the window commits a pending tolerance edit, the same as
            // pressing Return.
            UpdateTextValue();
        }
        /// <summary>
        /// textBox键盘事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {

            TextBox tb = sender as TextBox;

            // While an IME is composing, e.Key is ImeProcessed and the real key is in
            // ImeProcessedKey, so the filter below tests the real key.
            Key key = (e.Key == Key.ImeProcessed) ? e.ImeProcessedKey : e.Key;

            // Digits are refused when the only modifier is Shift, because Shift with a number-row
            // key types a symbol. Subtract is the numeric-keypad minus.
            if ((((key >= Key.D0) && (key <= Key.D9)) ||
                    ((key >= Key.NumPad0) && (key <= Key.NumPad9)) ||
                    (key == Key.Subtract)
                    ) && (e.KeyboardDevice.Modifiers != ModifierKeys.Shift))
            {

                // 0-9 only but stop if multiple conditions are met

                if (key == Key.Subtract)
                {
                    // A minus is allowed only at position 0, and only if the text has no minus yet
                    // or the selection covers it. With the caret at 0 in "5" it gives "-5", but
                    // with the caret at 0 in "-5" and nothing selected it is refused.
                    if ((tb.SelectionStart != 0) ||
                        ((tb.Text.StartsWith("-")) && (!tb.SelectedText.Contains("-"))))
                    {
                        // filter out '-' if not first character
                        // or if second '-' and not selection
                        e.Handled = true;
                        return;
                    }
                }

                // A digit typed at position 0 would land before an existing minus, as in "3-5", so
                // it is refused unless the selection replaces the minus.
                if ((key != Key.Subtract) && (tb.Text.Contains("-")) && (!tb.SelectedText.Contains("-")) && (tb.SelectionStart == 0))
                {
                    // insert before '-'
                    e.Handled = true;
                    return;
                }

                e.Handled = false; // allow number
            }

            else if ((key == Key.Delete) ||
                      (key == Key.Back) ||
                        (key == Key.Tab) ||
                        (key == Key.Left) ||
                        (key == Key.Right)
                        )
            {
                e.Handled = false; // allow control characters
            }
            else if (key == System.Windows.Input.Key.Down)
            {
                // Down and Up step the value by one and leave the key unhandled. Text that
                // int.Parse rejects, such as "", "-" or a number outside the int range, is reset
                // to "0".
                try
                {
                    tb.Text = (int.Parse(tb.Text) - 1).ToString();
                }
                catch (Exception)
                {
                    tb.Text = "0";
                }
            }
            else if (key == System.Windows.Input.Key.Up)
            {
                try
                {
                    tb.Text = (int.Parse(tb.Text) + 1).ToString();
                }
                catch (Exception)
                {
                    tb.Text = "0";
                }
            }
            else if (key == System.Windows.Input.Key.Return)
            {
                // Return commits the edit through UpdateTextValue, and the key itself is left
                // unhandled.
                UpdateTextValue();
            }
            else
            {
                e.Handled = true; // filter out other
            }
        }


        /// <summary>
        /// textBox快捷键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The cast throws for a command that is not a RoutedUICommand; the empty catch
                // lets such a command run unchanged.
                string str = ((RoutedUICommand)e.Command).Name;	// 获取快捷键名称
                // Blocking clipboard commands stops pasted text from getting past the KeyDown
                // filter.
                if ((str == "Copy") || (str == "Cut") || (str == "Paste"))	// 过滤Copy、Cut、Paste快捷键
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 更新textBox绑定数据
        /// </summary>
        private void UpdateTextValue()
        {
            // Only the focused box can have an uncommitted edit. This test has to come before
            // focus is moved away at the end.
            if (ToleranceText.IsFocused)
            {
                CheckText(ToleranceText);
                BindingExpression be = ToleranceText.GetBindingExpression(TextBox.TextProperty);
                // TextBox.Text pushes to its source on lost focus by default, so the commit is
                // made explicitly here. The slider's range clamps the value, e.g. 300 becomes 100.
                be.UpdateSource();
            }
            // Giving focus to the window itself takes it away from the text box and ends the edit.
            FocusManager.SetFocusedElement(this, this);
        }
        /// <summary>
        /// 检测输入是否正确
        /// </summary>
        /// <param name="textBox"></param>
        private void CheckText(TextBox textBox)
        {
            // Empty text cannot be converted to a number by the binding, so it is committed as 0.
            if (textBox.Text == "")
                textBox.Text = "0";
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.isMagic)
            {
                // Both values are set before the changed method is called, so that method sees the
                // new pair together.
                this.propertyCtrl.MagicAntialias = this.MagicAntialias.IsChecked.Value;
                this.propertyCtrl.MagicTolerance = this.MagicTolerance.Value;
                propertyCtrl.MagicChangedEvent();
            }
            else
            {
                this.propertyCtrl.Antialias = this.Antialias.IsChecked.Value;
                this.propertyCtrl.Tolerance = this.Tolerance.Value;
                propertyCtrl.FillChangedEvent();
            }

            // This closes the dialog and makes ShowDialog return true.
            this.DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // propertyCtrl is not touched on cancel, so its settings stay as they were.
            this.DialogResult = false;
        }
    }
}
