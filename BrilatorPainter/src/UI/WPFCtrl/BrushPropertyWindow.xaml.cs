/*
 * A WPF dialog lets the user tune a brush's minimum size and flow, its grain, and, for two
 * particular brushes, its dab image or hatch pattern. The constructor copies the passed brush's
 * values into sliders. It matches the brush's Name against fixed positions in the brush list to
 * check the right variant radio button and to choose which image list to show. Radio changes
 * repoint paintBrush to another list entry, and OK writes the slider values back into whichever
 * brush paintBrush refers to at that moment before closing with DialogResult true. The user image
 * list mirrors a folder under the user's Documents that AddButton_Click copies into and
 * DelButton_Click deletes from, and UriToBitmapConverter decodes each list item into a thumbnail
 * 60 pixels high.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using Brilator.Painter.Painting;
using Brilator.Painter.Properties;
using CommonLib;
using CommonLib.UI;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// Interaction logic for BrushPropertyWindow.xaml
    /// </summary>
    public partial class BrushPropertyWindow : BaseWindow
    {
        #region Declaration

        /// <summary>
        /// Brush being edited. Selection_Changed can reassign it to another list entry, so after
        /// the dialog closes this public field refers to the brush that received the edits, which
        /// may not be the one passed in.
        /// </summary>
        public Paintbrush paintBrush;
        /// <summary>
        /// The code depends on fixed positions in this list: 2/3, 6/7/8, 9/12 and 18/19 form radio
        /// groups, 13 is the image-dab brush and 15 the hatch brush. The list therefore needs at
        /// least 20 entries.
        /// </summary>
        private List<Paintbrush> paintBrushes;

        /// <summary>
        /// Files from the user's brush-image folder, rebuilt by RefreshImage and shown in the list
        /// for the brush at index 13.
        /// </summary>
        private Photos brushImages = new Photos();
        /// <summary>
        /// Hatch previews loaded as 0.png upward, so a list index equals the HatchStyle value used
        /// in BaseWindow_Activated and OkBtn_Click.
        /// </summary>
        private Photos brushHatches = new Photos();

        #endregion


        #region Constructor

        public BrushPropertyWindow(Paintbrush brush, List<Paintbrush> brushes)
        {
            InitializeComponent();
            hideWindowResizeGrip = true;
            AllGrid.DataContext = this;
            paintBrush = brush;
            paintBrushes = brushes;

            // The sliders work in percent while the brush stores fractions, so a MinSizePercent of
            // 0.25 shows as 25. OkBtn_Click divides by 100 again.
            MinSize.Value = paintBrush.MinSizePercent * 100.0f;
            MinFlow.Value = paintBrush.MinFlowPercent * 100.0f;
            // The grain slider is shown only for grain-tunable brushes. For other brushes it keeps
            // its XAML state and is not written back.
            if (paintBrush.IsGrainTunable)
            {
                PaperEffect.Visibility = Visibility.Visible;
                PaperEffect.Value = paintBrush.Grain * 100.0f;
            }

            // Brushes are identified by comparing Name with list entries, not by reference. Each
            // branch checks the radio button that matches the current variant.
            if (paintBrush.Name == paintBrushes[2].Name || paintBrush.Name == paintBrushes[3].Name)
            {
                PencilSelection.Visibility = Visibility.Collapsed;
                if (paintBrush.Name == paintBrushes[3].Name)
                    _2BPencil.IsChecked = true;
                else
                    DigitalPencil.IsChecked = true;
            }
            else if (paintBrush.Name == paintBrushes[18].Name || paintBrush.Name == paintBrushes[19].Name)
            {
                EraserSelection.Visibility = Visibility.Collapsed;
                if (paintBrush.Name == paintBrushes[19].Name)
                    HardEraser.IsChecked = true;
                else
                    SoftEraser.IsChecked = true;
            }
            else if (paintBrush.Name == paintBrushes[12].Name || paintBrush.Name == paintBrushes[9].Name)
            {
                WritingBrushSelection.Visibility = Visibility.Collapsed;
                if (paintBrush.Name == paintBrushes[12].Name)
                    WritingBrush.IsChecked = true;
                else
                    BristleBrush.IsChecked = true;
            }
            else if (paintBrush.Name == paintBrushes[6].Name || paintBrush.Name == paintBrushes[7].Name || paintBrush.Name == paintBrushes[8].Name)
            {
                SpraygunSelection.Visibility = Visibility.Collapsed;
                if (paintBrush.Name == paintBrushes[6].Name)
                    FineSprayAirbrush.IsChecked = true;
                else if (paintBrush.Name == paintBrushes[7].Name)
                    DigitalAirbrush.IsChecked = true;
                else
                    Graffiti.IsChecked = true;
            }
            else if (paintBrush.Name == paintBrushes[13].Name || paintBrush.Name == paintBrushes[15].Name)
            {
                // The image list appears only for the image-dab brush (13) and the hatch brush
                // (15).
                ImageSelection.Visibility = Visibility.Visible;
                if (paintBrush.Name == paintBrushes[13].Name)
                {
                    ImageTypeSelection.Visibility = Visibility.Visible;
                    ImageSpacing.Visibility = Visibility.Visible;
                    // Any DabType other than Captured selects the plain image option.
                    if (paintBrush.DabType == BrushDabType.Captured)
                        CapturedType.IsChecked = true;
                    else
                        ImageType.IsChecked = true;
                    ImageSpacing.Value = paintBrush.Spacing * 100.0f;
                    RefreshImage();
                    // The DataContext is set after RefreshImage has filled the collection.
                    ImageListView.DataContext = brushImages;
                }
                else
                {
                    // The hatch set is fixed, so the add and delete buttons are hidden for it.
                    AddImage.Visibility = Visibility.Collapsed;
                    DelImage.Visibility = Visibility.Collapsed;
                    // If adding a file throws, the loop stops silently and the list keeps only the
                    // entries loaded before the failure.
                    try
                    {
                        for (int i = 0; i < 53; i++)
                        {
                            // Builds paths such as Resources\HatchSelect\0.png through 52.png
                            // under the application's startup folder.
                            string file = Path.Combine(System.Windows.Forms.Application.StartupPath, "Resources\\HatchSelect\\") + i.ToString() + ".png";
                            brushHatches.Add(new Photo(file));
                        }
                    }
                    catch (Exception)
                    { }

                    ImageListView.DataContext = brushHatches;
                }
            }
        }

        #endregion


        #region Events

        private void BaseWindow_Activated(object sender, EventArgs e)
        {
            // Runs on every activation and restores the list selection from the brush. For hatches
            // the enum value is the list index.
            if (paintBrush.Name == paintBrushes.ToArray()[15].Name)
            {
                ImageListView.SelectedIndex = (int)paintBrush.HatchStyle;
                ImageListView.ScrollIntoView(ImageListView.SelectedItem);
                ImageListView.Focus();
            }
            else if (paintBrush.Name == paintBrushes.ToArray()[13].Name)
            {
                // Selects the photo whose Name equals the tag that OkBtn_Click stored on DabImage.
                // The loop has no break, so the last match wins.
                foreach (Photo photo in ImageListView.Items)
                {
                    if (photo.Name == paintBrush.DabImage.Tag.ToString())
                    {
                        ImageListView.SelectedItem = photo;
                        ImageListView.ScrollIntoView(ImageListView.SelectedItem);
                        ImageListView.Focus();
                    }
                }
            }
        }

        private void RefreshImage()
        {
            try
            {
                brushImages.Clear();
                string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Brilator\\CoolPaint\\BrushImages");
                // Deletes Thumbs.db first so the following listing does not show it as a brush
                // image.
                string[] tempFile = Directory.GetFiles(folderPath, "Thumbs.db");
                if (tempFile.Length > 0)
                    File.Delete(tempFile[0]);
                foreach (string path in Directory.GetFiles(folderPath))
                {
                    brushImages.Add(new Photo(path));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shared handler for all variant radio buttons. It loads the chosen entry's minimums into
        /// the sliders and repoints paintBrush, so OK writes into that entry. Only the two pencil
        /// cases change the grain slider's visibility.
        /// </summary>
        private void Selection_Changed(object sender, RoutedEventArgs e)
        {
            switch (((RadioButton)sender).Name)
            {
                case "DigitalPencil":
                    MinSize.Value = paintBrushes[2].MinSizePercent * 100.0f;
                    MinFlow.Value = paintBrushes[2].MinFlowPercent * 100.0f;
                    PaperEffect.Visibility = Visibility.Collapsed;
                    paintBrush = paintBrushes[2];
                    break;
                case "_2BPencil":
                    MinSize.Value = paintBrushes[3].MinSizePercent * 100.0f;
                    MinFlow.Value = paintBrushes[3].MinFlowPercent * 100.0f;
                    PaperEffect.Visibility = Visibility.Visible;
                    PaperEffect.Value = paintBrushes[3].Grain * 100.0f;
                    paintBrush = paintBrushes[3];
                    break;
                case "SoftEraser":
                    MinSize.Value = paintBrushes[18].MinSizePercent * 100.0f;
                    MinFlow.Value = paintBrushes[18].MinFlowPercent * 100.0f;
                    paintBrush = paintBrushes[18];
                    break;
                case "HardEraser":
                    MinSize.Value = paintBrushes[19].MinSizePercent * 100.0f;
                    MinFlow.Value = paintBrushes[19].MinFlowPercent * 100.0f;
                    paintBrush = paintBrushes[19];
                    break;
                case "WritingBrush":
                    MinSize.Value = paintBrushes[12].MinSizePercent * 100.0f;
                    MinFlow.Value = paintBrushes[12].MinFlowPercent * 100.0f;
                    paintBrush = paintBrushes[12];
                    break;
                case "BristleBrush":
                    MinSize.Value = paintBrushes[9].MinSizePercent * 100.0f;
                    MinFlow.Value = paintBrushes[9].MinFlowPercent * 100.0f;
                    paintBrush = paintBrushes[9];
                    break;
                case "FineSprayAirbrush":
                    MinSize.Value = paintBrushes[6].MinSizePercent * 100.0f;
                    MinFlow.Value = paintBrushes[6].MinFlowPercent * 100.0f;
                    paintBrush = paintBrushes[6];
                    break;
                case "DigitalAirbrush":
                    MinSize.Value = paintBrushes[7].MinSizePercent * 100.0f;
                    MinFlow.Value = paintBrushes[7].MinFlowPercent * 100.0f;
                    paintBrush = paintBrushes[7];
                    break;
                case "Graffiti":
                    MinSize.Value = paintBrushes[8].MinSizePercent * 100.0f;
                    MinFlow.Value = paintBrushes[8].MinFlowPercent * 100.0f;
                    paintBrush = paintBrushes[8];
                    break;
                default:
                    break;
            }
        }

        private void BaseWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdateTextValue();
        }

        /// <summary>
        /// Filters the numeric text boxes. Digits and minus are allowed without Shift, and editing
        /// and arrow keys pass through. Up and Down step the value and Enter commits it. Every
        /// other key, including Shift plus a digit, is swallowed at the end.
        /// </summary>
        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // With an IME active, the real key is taken from ImeProcessedKey.
            Key key = e.Key == Key.ImeProcessed ? e.ImeProcessedKey : e.Key;

            if ((key >= Key.NumPad0 && key <= Key.NumPad9) || (key >= Key.D0 && key <= Key.D9) || key == Key.Subtract)
            {
                if (e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
                {
                    if (key == Key.Subtract)
                    {
                        // Minus is accepted only at the start, and not when a leading minus exists
                        // outside the selection. For example, with "-5" and the caret at 0 it is
                        // blocked, but it is allowed if the "-" is selected and will be replaced.
                        if (textBox.SelectionStart != 0 || (textBox.Text.StartsWith("-") && !textBox.SelectedText.Contains("-")))
                        {
                            e.Handled = true;
                            return;
                        }
                    }

                    // Blocks digits typed in front of an existing leading minus, unless that minus
                    // is selected.
                    if (key != Key.Subtract && textBox.Text.Contains("-") && !textBox.SelectedText.Contains("-") && textBox.SelectionStart == 0)
                    {
                        e.Handled = true;
                        return;
                    }
                    e.Handled = false;
                    return;
                }
            }
            else if (key == Key.Delete || key == Key.Back || key == Key.Tab || key == Key.Left || key == Key.Right)
            {
                e.Handled = false;
                return;
            }
            else if (key == Key.Down)
            {
                // Parses the text as an integer and subtracts one. Text that does not parse, such
                // as "" or "12.5", becomes "0".
                try
                {
                    textBox.Text = (Int32.Parse(textBox.Text) - 1).ToString();
                }
                catch (Exception)
                {
                    textBox.Text = "0";
                }
                return;
            }
            else if (key == Key.Up)
            {
                try
                {
                    // Same as Down but adds one, so "9" becomes "10".
                    textBox.Text = (Int32.Parse(textBox.Text) + 1).ToString();
                }
                catch (Exception)
                {
                    textBox.Text = "0";
                }
                return;
            }
            else if (key == Key.Return)
            {
                // Enter pushes the text to its binding through UpdateTextValue.
                UpdateTextValue();
                return;
            }

            e.Handled = true;
        }

        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Blocks clipboard commands so pasting cannot get past the key filter. A command
                // that is not a RoutedUICommand throws on the cast and is ignored.
                string name = ((RoutedUICommand)(e.Command)).Name;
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
        /// Only the focused box is committed. An empty box becomes "0" before its binding source is
        /// updated. Afterwards focus moves to the window, so the box loses focus. It is called on a
        /// window mouse-down and on Enter.
        /// </summary>
        private void UpdateTextValue()
        {
            BindingExpression be;
            if (MinSizeText.IsFocused)
            {
                CheckText(MinSizeText);
                be = MinSizeText.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
            }
            else if (MinFlowText.IsFocused)
            {
                CheckText(MinFlowText);
                be = MinFlowText.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
            }
            else if (PaperEffectText.IsFocused)
            {
                CheckText(PaperEffectText);
                be = PaperEffectText.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
            }
            else if (ImageSpacingText.IsFocused)
            {
                CheckText(ImageSpacingText);
                be = ImageSpacingText.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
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

        private void ImageListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection that is cleared, for example while items are removed, leaves the delete
            // button as it was.
            if (ImageListView.SelectedItem == null)
                return;
            string text = ((Photo)ImageListView.SelectedItem).Name;
            // The delete button is disabled when the selection is the file named by the tag on the
            // image brush's current DabImage. Otherwise it is enabled.
            if (paintBrush.Name == paintBrushes.ToArray()[13].Name && text == paintBrush.DabImage.Tag.ToString())
                DelImage.IsEnabled = false;
            else
                DelImage.IsEnabled = true;
        }

        /// <summary>
        /// 使鼠标滚轮可以滚动水平ListBox
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Reaches the ScrollViewer through the ListBox template, whose first child must be a
            // Border. Wheel up scrolls one line left, and marking the event handled stops the
            // default vertical scroll.
            ScrollViewer sv = ((VisualTreeHelper.GetChild(sender as ListBox, 0) as Border).Child as ScrollViewer);
            if (e.Delta > 0)
                sv.LineLeft();
            else
                sv.LineRight();
            e.Handled = true;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Image Files(*.png;*.bmp;*.jpg;*.jpeg)|*.png;*.bmp;*.jpg;*.jpeg";
            // ShowDialog returns a nullable bool, and .Value reads it.
            if (dialog.ShowDialog(this).Value)
            {
                string filePath = dialog.FileName;
                try
                {
                    using (System.Drawing.Image image = System.Drawing.Image.FromFile(filePath))
                    {
                        // Images wider or taller than 500 pixels are rejected and are not copied.
                        if (image.Width > 500 || image.Height > 500)
                        {
                            MessageWindow.Show(Properties.Resources.ImageTooLarge, Properties.Resources.MessageBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        }
                        else
                        {
                            // The extension is the text after the last dot, so "a.b.png" gives
                            // "png". The new name is a timestamp in yyMMddhhmmss format. Because
                            // the copy overwrites, a second add within the same second replaces
                            // the earlier file.
                            string[] temp = dialog.SafeFileName.Split(new char[] { '.' });
                            string newPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Brilator\\CoolPaint\\BrushImages\\") + DateTime.Now.ToString("yyMMddhhmmss") + "." + temp[temp.Length - 1];
                            File.Copy(filePath, newPath, true);
                            brushImages.Add(new Photo(newPath));
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while loading or copying the image shows the invalid-data
                    // message.
                    MessageWindow.Show(Properties.Resources.DataInvalid, Properties.Resources.MessageBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
            }
        }

        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int index = ImageListView.SelectedIndex;
                Photo temp = (Photo)ImageListView.SelectedItem;
                // Moves the selection to the previous item before removal. From index 0 this
                // becomes -1, which clears the selection.
                ImageListView.SelectedIndex = index - 1;
                ImageListView.ScrollIntoView(ImageListView.SelectedItem);
                brushImages.Remove(temp);
                // The item is removed from the list before its file is deleted. Exceptions are
                // swallowed, but focus still returns to the list.
                File.Delete(temp.FullPath);
            }
            catch (Exception)
            {
            }
            ImageListView.Focus();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (paintBrush.Name == paintBrushes[15].Name)
            {
                // The hatch style is the selected list index, matching the 0.png numbering.
                HatchStyle style = (HatchStyle)ImageListView.SelectedIndex;
                paintBrush.SetHatchDabImage(style);
            }
            else if (paintBrush.Name == paintBrushes[13].Name)
            {
                if (ImageListView.SelectedItem != null)
                {
                    // The tag stores the photo's Name so that BaseWindow_Activated and
                    // ImageListView_SelectionChanged can find this file later. If nothing is
                    // selected, the old dab image is kept.
                    paintBrush.DabImage = new Bitmap(((Photo)ImageListView.SelectedItem).FullPath);
                    paintBrush.DabImage.Tag = ((Photo)ImageListView.SelectedItem).Name;
                }
                // Converts the spacing from percent back to a fraction, so 150 becomes 1.5.
                paintBrush.DabType = CapturedType.IsChecked.Value ? BrushDabType.Captured : BrushDabType.Default;
                paintBrush.Spacing = (float)ImageSpacing.Value / 100.0f;
            }

            if (paintBrush.IsGrainTunable)
            {
                paintBrush.Grain = (float)PaperEffect.Value / 100.0f;
            }
            // Writes the minimums back as fractions, so a slider at 40 gives 0.4. Setting
            // DialogResult closes the dialog.
            paintBrush.MinSizePercent = (float)MinSize.Value / 100.0f;
            paintBrush.MinFlowPercent = (float)MinFlow.Value / 100.0f;
            this.DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #endregion
    }

    /// <summary>
    /// Turns a bound path or URI string into a BitmapImage thumbnail. value.ToString() must form an
    /// absolute URI.
    /// </summary>
    public class UriToBitmapConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapImage bit = new BitmapImage();
            bit.BeginInit();
            bit.DecodePixelHeight = 60;
            // OnLoad reads the whole image into memory during EndInit, so the file is not held
            // open afterwards.
            bit.CacheOption = BitmapCacheOption.OnLoad;
            bit.UriSource = new Uri(value.ToString());
            bit.EndInit();

            return bit;
        }

        /// <summary>
        /// Only one-way binding is supported. Converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
