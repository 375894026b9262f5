/*
 * Edits a Paintbrush's shatter, angle, size, hue, saturation and brightness jitter in a modal
 * dialog. The constructor copies each brush value into its slider, multiplying all but the angle
 * by 100 so fractions show as percentages. OkBtn_Click divides them back and writes them to the
 * brush, while Cancel leaves the brush untouched. Key and command handlers limit the six text
 * boxes to digits, one leading minus and editing keys, and UpdateTextValue commits the focused
 * box's text to its binding on Return or a click on the window.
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
    public partial class JitterWindow : CommonLib.BaseWindow
    {
        /// <summary>
        /// This is the brush being edited; it is written only in OkBtn_Click.
        /// </summary>
        private Paintbrush paintbrush;
        public JitterWindow(Paintbrush brush)
            : base()
        {
            InitializeComponent();
            this.hideWindowResizeGrip = true;
            //给窗口的所有控件赋值
            AllGrid.DataContext = this;

            //设置画笔颤动的初始值
            paintbrush = brush;
            // A shatter value of 0.25 shows as 25. AngleJitter is copied without scaling, both
            // here and in OkBtn_Click.
            BrushShatter.Value = (double)(paintbrush.Shatter * 100);
            BrushAngleJitter.Value = (double)(paintbrush.AngleJitter);
            BrushSizeJitter.Value = (double)(paintbrush.SizeJitter * 100);
            BrushSaturationJitter.Value = (double)(paintbrush.SJitter * 100);
            BrushHueJitter.Value = (double)(paintbrush.HJitter * 100);
            BrushBrightnessJitter.Value = (double)(paintbrush.VJitter * 100);
        }
        /// <summary>
        /// 点击窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the window commits whichever jitter text box is being edited.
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

            // During IME composition the real key is in ImeProcessedKey, not in e.Key.
            Key key = (e.Key == Key.ImeProcessed) ? e.ImeProcessedKey : e.Key;

            // Digits typed with Shift as the only modifier are refused because they type symbols.
            // Subtract is the keypad minus.
            if ((((key >= Key.D0) && (key <= Key.D9)) ||
                    ((key >= Key.NumPad0) && (key <= Key.NumPad9)) ||
                    (key == Key.Subtract)
                    ) && (e.KeyboardDevice.Modifiers != ModifierKeys.Shift))
            {

                // 0-9 only but stop if multiple conditions are met

                if (key == Key.Subtract)
                {
                    // A minus may only be typed at position 0, and not a second time unless the
                    // selection includes the existing one. For example, caret 0 in "12" gives
                    // "-12", while caret 0 in "-12" with no selection is refused.
                    if ((tb.SelectionStart != 0) ||
                        ((tb.Text.StartsWith("-")) && (!tb.SelectedText.Contains("-"))))
                    {
                        // filter out '-' if not first character
                        // or if second '-' and not selection
                        e.Handled = true;
                        return;
                    }
                }

                // This keeps a digit from being inserted ahead of the minus, which would give text
                // such as "7-12".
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
                // Arrow keys adjust the value by one. Unparsable or out-of-range text falls back
                // to "0", and the key stays unhandled.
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
                // Return commits the current box without consuming the key.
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
                // A non-RoutedUICommand makes the cast throw, and the catch then lets that command
                // through.
                string str = ((RoutedUICommand)e.Command).Name;	// 获取快捷键名称
                // Cancelling Copy, Cut and Paste means text only enters through the filtered key
                // path.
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
            // This else-if chain commits at most one box, the focused one. It must run before
            // focus moves to the window below, or no box would still be focused.
            if (BrushShatterText.IsFocused)
            {
                CheckText(BrushShatterText);
                BindingExpression be = BrushShatterText.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
            }
            else if (BrushSizeJitterText.IsFocused)
            {
                CheckText(BrushSizeJitterText);
                BindingExpression be = BrushSizeJitterText.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
            }
            else if (BrushAngleJitterText.IsFocused)
            {
                CheckText(BrushAngleJitterText);
                BindingExpression be = BrushAngleJitterText.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
            }
            else if (BrushHueJitterText.IsFocused)
            {
                CheckText(BrushHueJitterText);
                BindingExpression be = BrushHueJitterText.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
            }
            else if (BrushSaturationJitterText.IsFocused)
            {
                CheckText(BrushSaturationJitterText);
                BindingExpression be = BrushSaturationJitterText.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
            }
            else if (BrushBrightnessJitterText.IsFocused)
            {
                CheckText(BrushBrightnessJitterText);
                BindingExpression be = BrushBrightnessJitterText.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
            }
            // Focus moves to the window so the edited text box stops editing.
            System.Windows.Input.FocusManager.SetFocusedElement(this, this);
        }
        /// <summary>
        /// 检测输入是否正确
        /// </summary>
        /// <param name="textBox"></param>
        private void CheckText(TextBox textBox)
        {
            // Empty text is turned into "0" so the commit hands the binding a number.
            if (textBox.Text == "")
                textBox.Text = "0";
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // The value is cast to float before dividing by 100, so a slider at 25 stores 0.25,
            // reversing the constructor's scaling.
            paintbrush.Shatter = (float)BrushShatter.Value / 100;
            // Angle jitter is kept in slider units and is not divided.
            paintbrush.AngleJitter = (float)(BrushAngleJitter.Value);
            paintbrush.SizeJitter = (float)BrushSizeJitter.Value / 100;
            paintbrush.SJitter = (float)BrushSaturationJitter.Value / 100;
            paintbrush.HJitter = (float)BrushHueJitter.Value / 100;
            paintbrush.VJitter = (float)BrushBrightnessJitter.Value / 100;

            // The dialog closes and ShowDialog returns true once all six brush values are written.
            this.DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Cancel writes nothing back, so the brush keeps its earlier jitter values.
            this.DialogResult = false;
        }
    }
}
