/*
 * Collects images the user picks and lets them type space-separated tags for each one. It then
 * saves every image with its tags as a binary-serialized file in a custom pattern folder under the
 * user's documents. The tag text box always belongs to the image that was selected before;
 * selection changes, opening another image and the add button each flush the typed text into that
 * image's tag list first. oldSelectPattern tracks that image. Each saved path is added to the
 * PatternWindow's NewPattern list, which the constructor clears, so the owner can read back
 * exactly the files written here.
 */
using System;
using CommonLib.UI;
using Brilator.Painter.Properties;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Brilator.Painter.UI.WPFCtrl
{
    public partial class AddPatternDialog : CommonLib.BaseWindow
    {
        /// <summary>
        /// The image whose tags the text box shows. It is set by a mouse press on an image and by a
        /// selection change, and it receives the typed tags before the selection switches away.
        /// </summary>
        private Photo oldSelectPattern;

        /// <summary>
        /// Together with MAX_HEIGHT, this makes open refuse images larger than 2048 × 1536 pixels.
        /// </summary>
        private const int MAX_WIDTH = 2048;

        private const int MAX_HEIGHT = 1536;

        /// <summary>
        /// Owner window whose NewPattern list receives the path of every file saved here.
        /// </summary>
        private PatternWindow patternWindow;

        public Photos PatternImages
        {
            get
            {
                return this.patternImages;
            }
        }
        private Photos patternImages = new Photos();

        public AddPatternDialog(PatternWindow pw)
        {
            this.InitializeComponent();

            this.patternWindow = pw;
            // Cleared so that NewPattern holds only the files this dialog writes.
            this.patternWindow.NewPattern.Clear();

            // The list view is bound to patternImages, so it shows the images added by open and
            // removed by DelFile_Click.
            this.ImageListViewOfPattern.DataContext = this.patternImages;
            // Tag entry stays disabled until an image has been selected.
            this.TagText.IsEnabled = false;
            this.ImageListViewOfPattern.SelectionMode = SelectionMode.Single;
        }

        public void SetOpenFileEnable(bool isEnable)
        {
            this.OpenFile.IsEnabled = isEnable;
        }

        private void AddPattern_Click(object sender, RoutedEventArgs e)
        {
            // For example, the text "sky  blue" splits into sky, an empty entry and blue. The
            // empty entry fails the check below, which clears the text, shows a message and stops
            // without saving.
            if (this.TagText.Text != "")
            {
                string[] tags = this.TagText.Text.Split(new char[]
				{
					' '
				});
                Photo selected = (Photo)this.ImageListViewOfPattern.SelectedItem;
                for (int i = 0; i < tags.Length; i++)
                {
                    string tag = tags[i];
                    if (tag.Trim().Length == 0)
                    {
                        this.ImageListViewOfPattern.SelectedItem = tag;
                        this.TagText.Text = "";
                        MessageWindow.Show("素材名称无效", Properties.Resources.MessageBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        return;
                    }
                    // Tags are trimmed before the duplicate check, so a repeated tag is stored
                    // only once.
                    if (!selected.TagList.Contains(tag.Trim()))
                    {
                        selected.TagList.Add(tag.Trim());
                    }
                }
            }
            // Saving is refused while any image has no tags; that image is selected so the user
            // can tag it.
            foreach (Photo pattern in this.patternImages)
            {
                if (pattern.TagList.Count == 0)
                {
                    this.ImageListViewOfPattern.SelectedItem = pattern;
                    this.TagText.Text = "";
                    MessageWindow.Show("每个素材都需要添加标签", Properties.Resources.MessageBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return;
                }
            }
            if (this.ImageListViewOfPattern.SelectedItem != null)
            {
                Photo selected = (Photo)this.ImageListViewOfPattern.SelectedItem;
                // Merges the text into the selected image's tags again, skipping blanks and
                // duplicates, and then clears the box.
                if (this.TagText.Text != "")
                {
                    string[] tags = this.TagText.Text.Split(new char[]
					{
						' '
					});
                    for (int j = 0; j < tags.Length; j++)
                    {
                        string tag = tags[j];
                        if (tag.Trim() != "" && !selected.TagList.Contains(tag.Trim()))
                        {
                            selected.TagList.Add(tag.Trim());
                        }
                    }
                    this.TagText.Text = "";
                }
            }
            if (this.patternImages != null)
            {
                FileStream fileStream = null;
                try
                {
                    // Files go under the user's documents folder; if the folder does not exist,
                    // FileStream throws and the catch below ends saving and reports the error.
                    string path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Brilator\\CoolPaint\\CustomPattern");
                    // Each image is written as its file name with the extension replaced by .htp,
                    // overwriting any existing file. Two images whose names differ only in
                    // extension therefore end up in the same file.
                    foreach (Photo pattern in this.patternImages)
                    {
                        string patternPath = path + "\\" + Path.GetFileNameWithoutExtension(pattern.Name) + ".htp";
                        // Each stream is disposed inside the loop; the finally block disposes
                        // whichever stream was still open when an exception left the loop.
                        fileStream = new FileStream(patternPath, FileMode.Create);
                        Bitmap bitmap = new Bitmap(pattern.FullPath);
                        PatternFileDoc patternDoc = new PatternFileDoc(bitmap, pattern.TagList);
                        IFormatter formatter = new BinaryFormatter();
                        // The PatternFileDoc holding the bitmap and tag list is serialized with
                        // BinaryFormatter, and its path is recorded only after the write has
                        // succeeded.
                        formatter.Serialize(fileStream, patternDoc);
                        fileStream.Dispose();
                        this.patternWindow.NewPattern.Add(patternPath);
                    }
                }
                catch (System.Exception ex)
                {
                    // On failure the dialog stays open, while files written before the error
                    // remain and their paths are already in NewPattern.
                    MessageWindow.Show(ex.Message, Properties.Resources.MessageBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    return;
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Dispose();
                        fileStream = null;
                    }
                }
            }
            // The dialog closes with success once saving has completed.
            base.DialogResult = true;
        }

        private void CancelAdd_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with a false result.
            base.DialogResult = false;
        }

        private void ImageListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Photo photo = (Photo)this.ImageListViewOfPattern.SelectedItem;
            // When no image has been recorded yet, a selection only enables the text box;
            // oldSelectPattern is set later by Image_PreviewMouseDown.
            if (this.oldSelectPattern == null)
            {
                this.TagText.Text = "";
                this.TagText.IsEnabled = true;
                return;
            }
            // When the selection moves to another image, the typed text is first added to the
            // previous image's tags. The box is then refilled with the new image's tags joined by
            // single spaces; for example, the tags sky and sea show as "sky sea".
            if (!object.ReferenceEquals(this.oldSelectPattern, photo) && photo != null)
            {
                if (this.TagText.Text != "")
                {
                    string[] tags = this.TagText.Text.Split(new char[]
					{
						' '
					});
                    for (int i = 0; i < tags.Length; i++)
                    {
                        string tag = tags[i];
                        if (tag.Trim() != "" && !this.oldSelectPattern.TagList.Contains(tag.Trim()))
                        {
                            this.oldSelectPattern.TagList.Add(tag.Trim());
                        }
                    }
                }
                this.TagText.Text = "";
                foreach (string tag in photo.TagList)
                {
                    this.TagText.Text += tag;
                    this.TagText.Text += ' ';
                }
                this.TagText.Text = this.TagText.Text.TrimEnd(' ');
                this.oldSelectPattern = photo;
                return;
            }
            // When the selection is cleared, for example after the last image is deleted, the text
            // box is emptied and disabled.
            if (photo == null)
            {
                this.TagText.Text = "";
                this.TagText.IsEnabled = false;
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Reaches the ScrollViewer inside the ListBox template, whose first child is a Border,
            // and turns the wheel into horizontal scrolling: wheel up scrolls left and wheel down
            // scrolls right. Setting Handled stops the default vertical scroll.
            System.Windows.Controls.ScrollViewer scrollViewer = ((VisualTreeHelper.GetChild(sender as ListBox, 0) as Border).Child as System.Windows.Controls.ScrollViewer);
            if (e.Delta > 0)
            {
                scrollViewer.LineLeft();
            }
            else
            {
                scrollViewer.LineRight();
            }
            e.Handled = true;
        }

        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image Files(*.png;*.bmp;*.jpg;*.jpeg)|*.png;*.bmp;*.jpg;*.jpeg";

            if (openFileDialog.ShowDialog(this).Value)
            {
                try
                {
                    // An ApplicationException carries the too-large message; any other failure,
                    // such as a file that is not a readable image, shows the generic invalid-data
                    // message.
                    open(openFileDialog.FileName);
                }
                catch (ApplicationException ex)
                {
                    CommonLib.UI.MessageWindow.Show(ex.Message, Properties.Resources.MessageBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
                catch (System.Exception)
                {
                    CommonLib.UI.MessageWindow.Show(Properties.Resources.DataInvalid, Properties.Resources.MessageBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
            }
        }

        private void open(string FileName)
        {
            Photo photo = new Photo(FileName);
            // The Bitmap constructor throws for files that are not valid images, and
            // OpenFile_Click reports that error.
            photo.Image = new Bitmap(FileName);
            // For example, a 2048 × 1536 image is accepted, while one 2049 pixels wide is refused
            // and its bitmap is disposed before the exception is thrown.
            if (photo.Image.Width < 0 || photo.Image.Width > MAX_WIDTH
                || photo.Image.Height < 0 || photo.Image.Height > MAX_HEIGHT)
            {
                photo.Image.Dispose();
                throw new System.ApplicationException(Properties.Resources.PatternSizeToLarge);
            }
            photo.TagList = new List<string>();
            this.patternImages.Add(photo);
            // Before the new image is selected, any pending text is added to the currently
            // selected image's tags.
            if (this.ImageListViewOfPattern.SelectedItem != null)
            {
                Photo selected = (Photo)this.ImageListViewOfPattern.SelectedItem;
                if (this.TagText.Text != "")
                {
                    string[] tags = this.TagText.Text.Split(new char[]
					{
						' '
					});
                    for (int i = 0; i < tags.Length; i++)
                    {
                        string tag = tags[i];
                        if (!selected.TagList.Contains(tag.Trim()))
                        {
                            selected.TagList.Add(tag.Trim());
                        }
                    }
                    this.TagText.Text = "";
                }
            }
            // Selecting the new image raises ImageListView_SelectionChanged, which updates the
            // text box.
            this.ImageListViewOfPattern.SelectedIndex = this.patternImages.IndexOf(photo);
        }

        /// <summary>
        /// Records the selected image as the one being edited, so the next selection change adds
        /// the typed text to it.
        /// </summary>
        private void Image_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ImageListViewOfPattern.SelectedItem == null)
            {
                this.TagText.IsEnabled = false;
                return;
            }
            this.TagText.IsEnabled = true;
            this.oldSelectPattern = (Photo)this.ImageListViewOfPattern.SelectedItem;
        }

        private void DelFile_Click(object sender, RoutedEventArgs e)
        {
            if (this.ImageListViewOfPattern.SelectedItem != null)
            {
                Photo item = this.ImageListViewOfPattern.SelectedItem as Photo;
                // The selection moves to the previous item before the removal, so deleting the
                // first item leaves the index at -1, which means no selection.
                this.ImageListViewOfPattern.SelectedIndex--;
                this.patternImages.Remove(item);
            }
        }
    }
}
