/*
 * Shows an effect's parameters in a dialog and writes the edited values back into that effect. The
 * constructor walks the effect's Parameters list once to set up sliders named "Effect0",
 * "Effect1"… and one colour picker. OK and Apply walk the same list in the same order, copy the
 * control values into the parameters and raise ParameterChanged. Apply then stays disabled until a
 * slider or the colour changes again. The text boxes accept only digits and a leading minus, and
 * commit to their binding on Enter or a mouse click.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MyLib;
using MyLib.Pix32;
using MyLib.Pix32.Effects;
using System.Windows.Media.Effects;
using CommonLib;
using System.Drawing;
using CommonLib.UI;

namespace MyLib.Pix32.Effects
{
    /// <summary>
    /// EffectWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class EffectWindow : BaseWindow
    {
        /// <summary>
        /// Raised by OK and Apply only after the effect's parameters have been overwritten, so
        /// handlers can read the new values from the effect itself.
        /// </summary>
        public event EventHandler ParameterChanged;
        /// <summary>
        /// Read to build the controls and written back on OK or Apply; the list order must not
        /// change in between, because position picks the slider.
        /// </summary>
        private Effect effect;

        public EffectWindow(Effect effect)
        {
            InitializeComponent();
            this.effect = effect;
            hideWindowResizeGrip = true;
            InitControls();
        }

        private void InitControls()
        {
            // The position in Parameters picks the slider name, and colour parameters use up a
            // position too. For example, [Int32, Color, Int32] fills Effect0 and Effect2 and
            // leaves Effect1 hidden.
            int index = 0;
            foreach (var param in effect.Parameters)
            {
                if (param is Int32Parameter)
                {
                    Slider slider = (Slider)this.FindName("Effect" + index);
                    slider.Tag = param.Name;
                    slider.Maximum = ((Int32Parameter)(param)).Maximum;
                    slider.Minimum = ((Int32Parameter)(param)).Minimum;
                    slider.Value = ((Int32Parameter)(param)).Value;
                    slider.Visibility = Visibility.Visible;
                }
                else if (param is ColorParamter)
                {
                    // Only RGB is copied, so alpha is lost. With one picker, a later colour
                    // parameter overwrites an earlier one.
                    colorPickerCtrl.SelectedColor = System.Windows.Media.Color.FromRgb(((ColorParamter)(param)).Value.R, ((ColorParamter)(param)).Value.G, ((ColorParamter)(param)).Value.B);
                    colorPickerCtrl.Visibility = Visibility.Visible;
                }
                else
                {
                    // Any other parameter type stops the window from being built.
                    throw new NotSupportedException("Not supported parameter type.");
                }

                index++;
            }
        }

        private void BaseWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdateTextValue();
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // With an IME active, WPF reports ImeProcessed and puts the real key in
            // ImeProcessedKey, so filtering uses the real key.
            Key key = (e.Key == Key.ImeProcessed) ? e.ImeProcessedKey : e.Key;
            if ((key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9) || key == Key.Subtract)
            {
                // Shift is excluded because Shift plus a top-row digit types a symbol.
                if (e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
                {
                    if (key == Key.Subtract)
                    {
                        // A minus is allowed only at the start, and only if the text has no
                        // leading minus outside the selection. With "-5" and the caret at 0 it is
                        // blocked; with "-5" selected it is allowed.
                        if (textBox.SelectionStart != 0 || (textBox.Text.StartsWith("-") && !textBox.SelectedText.Contains("-")))
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                    // Blocks a digit typed in front of an existing minus, so "-5" cannot become
                    // "3-5".
                    if (key != Key.Subtract && textBox.Text.Contains("-") && !textBox.SelectedText.Contains("-") && textBox.SelectionStart == 0)
                    {
                        e.Handled = true;
                        return;
                    }
                    e.Handled = false;
                    return;
                }
            }

            if (key == Key.Delete || key == Key.Back || key == Key.Tab || key == Key.Left || key == Key.Right)
            {
                e.Handled = false;
                return;
            }

            // Up and Down step by one. Text that does not parse, such as "" or "-", resets to "0".
            // The key is not marked handled.
            if (key == Key.Down)
            {
                try
                {
                    textBox.Text = (int.Parse(textBox.Text) - 1).ToString();
                }
                catch (Exception)
                {
                    textBox.Text = "0";
                }
            }
            else if (key == Key.Up)
            {
                try
                {
                    textBox.Text = (int.Parse(textBox.Text) + 1).ToString();
                }
                catch (Exception)
                {
                    textBox.Text = "0";
                }
            }
            else if (key == Key.Return)
            {
                // Enter commits the text and goes on to default handling.
                UpdateTextValue();
                return;
            }
            else
            {
                // Swallows every other key, letters included.
                e.Handled = true;
            }
        }

        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Commands that are not RoutedUICommand throw on the cast; the empty catch lets
                // them run normally.
                string name = ((RoutedUICommand)e.Command).Name;
                // Blocking clipboard commands stops pasted text from getting past the key filter.
                if (name == "Copy" || name == "Cut" || name == "Paste")
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Commits only whichever of the three text boxes has focus, after turning empty text into
        /// "0" so the binding receives a number.
        /// </summary>
        private void UpdateTextValue()
        {
            BindingExpression expression;
            if (this.Effect0Text.IsFocused)
            {
                CheckText(Effect0Text);
                expression = Effect0Text.GetBindingExpression(TextBox.TextProperty);
                expression.UpdateSource();
            }
            else if (Effect1Text.IsFocused)
            {
                CheckText(Effect1Text);
                expression = Effect1Text.GetBindingExpression(TextBox.TextProperty);
                expression.UpdateSource();
            }
            else if (Effect2Text.IsFocused)
            {
                CheckText(Effect2Text);
                expression = Effect2Text.GetBindingExpression(TextBox.TextProperty);
                expression.UpdateSource();
            }
            // Moving focus to the window means a later click or Enter finds no focused box and
            // commits nothing.
            FocusManager.SetFocusedElement(this, this);
        }

        private void CheckText(TextBox textBox)
        {
            if (textBox.Text == "")
            {
                textBox.Text = "0";
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            int index = 0;
            foreach (var param in effect.Parameters)
            {
                if (param is Int32Parameter)
                {
                    Slider slider = (Slider)this.FindName("Effect" + index);
                    ((Int32Parameter)param).Value = (int)slider.Value;
                }
                else if (param is ColorParamter)
                {
                    ((ColorParamter)(param)).Value = System.Drawing.Color.FromArgb(colorPickerCtrl.SelectedColor.R, colorPickerCtrl.SelectedColor.G, colorPickerCtrl.SelectedColor.B);
                }
                index++;
            }
            if (ParameterChanged != null)
            {
                ParameterChanged(this, EventArgs.Empty);
            }
            // Unlike Apply, OK writes back even when nobody subscribes, then closes the dialog
            // with a true result.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves the parameters alone, but values already written by Apply stay in the
            // effect.
            this.DialogResult = false;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the effect is left unchanged, yet Apply is still disabled below.
            if (ParameterChanged != null)
            {
                int index = 0;
                foreach (var param in effect.Parameters)
                {
                    if (param is Int32Parameter)
                    {
                        Slider slider = (Slider)this.FindName("Effect" + index);
                        ((Int32Parameter)param).Value = (int)slider.Value;
                    }
                    else if (param is ColorParamter)
                    {
                        ((ColorParamter)(param)).Value = System.Drawing.Color.FromArgb(colorPickerCtrl.SelectedColor.R, colorPickerCtrl.SelectedColor.G, colorPickerCtrl.SelectedColor.B);
                    }
                    index++;
                }

                ParameterChanged(this, EventArgs.Empty);
            }

            // Stays disabled until the next slider or colour change re-enables it.
            this.Apply.IsEnabled = false;
        }

        private void Effect_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.Apply.IsEnabled = true;
        }

        private void colorPickerCtrl_ColorChanged(object sender, EventArgs e)
        {
            this.Apply.IsEnabled = true;
        }
    }
}
