/*
 * A dialog that lets the user choose a new width and height for a canvas, then either scales the
 * image or resizes the canvas with a chosen alignment. The window binds its own ResizeWidth,
 * ResizeHeight and KeepRatio properties to the grid and raises PropertyChanged so the text boxes
 * follow them. Both sizes are clamped to 50..4096, and while KeepRatio is on, each setter
 * recomputes the other from the document's aspect ratio. Key input in the text boxes is filtered,
 * and edits are committed on Enter or on a mouse click on the window. OK calls the chosen canvas
 * method, repaints the paint window and closes.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using CommonLib;
using Brilator.Painter.Framework;
using Canvas = Brilator.Painter.Framework.Canvas;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// Interaction logic for ResizeWindow.xaml
    /// </summary>
    public partial class ResizeWindow : BaseWindow, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        Canvas canvas;
        /// <summary>
        /// Set by the two mode radio handlers and read in OkBtn_Click to choose between
        /// ResizeCanvas and ResizeImage.
        /// </summary>
        public bool resizeCanvas;
        /// <summary>
        /// Holds the Name of the last checked alignment radio button and is passed unchanged to
        /// ResizeCanvas. It stays null if no alignment button was ever checked.
        /// </summary>
        string alignString;
        bool _keepRatio = true;

        public bool KeepRatio
        {
            get
            {
                return _keepRatio;
            }
            set
            {
                _keepRatio = value;
                // Turning the ratio back on resets both sizes to the document's current size, so
                // later edits start from the document's ratio.
                if (value)
                {
                    ResizeWidth = canvas.Document.Width;
                    ResizeHeight = canvas.Document.Height;
                }

                Notify("KeepRatio");
            }
        }

        /// <summary>
        /// Guard that stops the width and height setters from calling each other without end when
        /// they sync under KeepRatio.
        /// </summary>
        bool isSetting = false;

        float _resizeWidth;
        public float ResizeWidth
        {
            get
            {
                return _resizeWidth;
            }
            set
            {
                _resizeWidth = Math.Max(50, Math.Min(4096, value));
                if (_keepRatio && !isSetting)
                {
                    isSetting = true;
                    // For example, on an 800x600 document, setting the width to 400 gives a height
                    // of 600*400/800 = 300. The height setter then sees isSetting and only clamps,
                    // so the width stays as set even when the height is clamped.
                    ResizeHeight = Math.Max(50, Math.Min(4096, canvas.Document.Height * _resizeWidth / canvas.Document.Width));
                    isSetting = false;
                }

                Notify("ResizeWidth");
            }
        }

        float _resizeHeight;
        public float ResizeHeight
        {
            get
            {
                return _resizeHeight;
            }
            set
            {
                _resizeHeight = Math.Max(50, Math.Min(4096, value));
                if (_keepRatio && !isSetting)
                {
                    isSetting = true;
                    ResizeWidth = Math.Max(50, Math.Min(4096, canvas.Document.Width * _resizeHeight / canvas.Document.Height));
                    isSetting = false;
                }

                Notify("ResizeHeight");
            }
        }

        public ResizeWindow(Canvas canvas)
        {
            InitializeComponent();

            hideWindowResizeGrip = true;
            // The window itself is the binding source, so the grid's text boxes read and write
            // these properties.
            ResizeGrid.DataContext = this;
            this.canvas = canvas;
            // canvas must be assigned before this point, because the setters read canvas.Document.
            // With KeepRatio on, each assignment also derives the other side.
            ResizeWidth = canvas.Document.Width;
            ResizeHeight = canvas.Document.Height;
        }

        private void BaseWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdateTextValue();
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // When an IME handles the keystroke, the actual key is found in ImeProcessedKey.
            Key key = e.Key == Key.ImeProcessed ? e.ImeProcessedKey : e.Key;

            // Digits and minus pass only without Shift. Shifted keys fall through to the final
            // else and are blocked.
            if ((key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9) || key == Key.Subtract)
            {
                if (e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
                {
                    if (key == Key.Subtract)
                    {
                        // A minus is allowed only at the start of the text, and only if no minus
                        // exists yet or the selection being replaced contains it.
                        if (textBox.SelectionStart != 0 || (textBox.Text.StartsWith("-") && !textBox.SelectedText.Contains("-")))
                        {
                            e.Handled = true;
                            return;
                        }
                    }

                    // A digit typed at position 0 in front of an existing minus is refused, so the
                    // sign stays first.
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

            // Up and Down step the integer value by one. Text that does not parse as an int
            // becomes "0".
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
                // Enter commits the focused box through UpdateTextValue.
                UpdateTextValue();
                return;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string command = ((RoutedUICommand)e.Command).Name;
                // Blocking copy, cut and paste keeps clipboard text from skipping the key filter.
                // Commands that are not RoutedUICommand make the cast throw, and that exception is
                // ignored.
                if (command == "Copy" || command == "Cut" || command == "Paste")
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the focused box is committed. Empty text becomes "0", then the binding source is
        /// updated, which runs the clamping and ratio setters. Focus then moves to the window.
        /// </summary>
        private void UpdateTextValue()
        {
            if (CanvasWidth.IsFocused)
            {
                CheckText(CanvasWidth);
                BindingExpression binding = CanvasWidth.GetBindingExpression(TextBox.TextProperty);
                binding.UpdateSource();
            }
            else if (CanvasHeight.IsFocused)
            {
                CheckText(CanvasHeight);
                BindingExpression binding = CanvasHeight.GetBindingExpression(TextBox.TextProperty);
                binding.UpdateSource();
            }

            FocusManager.SetFocusedElement(this, this);
        }

        private void CheckText(TextBox textBox)
        {
            if (textBox.Text == "")
            {
                textBox.Text = "0";
            }
        }

        private void ResizeCanvas_Checked(object sender, RoutedEventArgs e)
        {
            resizeCanvas = true;
            // CanvasAlign may still be null if this handler fires while the XAML is being loaded.
            if (CanvasAlign != null)
            {
                CanvasAlign.IsEnabled = true;
            }
        }

        private void ResizeImage_Checked(object sender, RoutedEventArgs e)
        {
            resizeCanvas = false;
            CanvasAlign.IsEnabled = false;
        }

        private void CanvasAlign_Checked(object sender, RoutedEventArgs e)
        {
            alignString = ((RadioButton)sender).Name;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (resizeCanvas)
            {
                // The casts truncate any fractional size toward zero.
                canvas.ResizeCanvas((int)ResizeWidth, (int)ResizeHeight, alignString);
            }
            else
            {
                canvas.ResizeImage((int)ResizeWidth, (int)ResizeHeight);
            }

            canvas.PaintWindow.InTimeInvalidate();

            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, such as the grid's bindings.
        /// </summary>
        private void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
