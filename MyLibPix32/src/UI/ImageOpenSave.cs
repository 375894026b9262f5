using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using MyLib.Pix32.Properties;

namespace MyLib.Pix32.UI
{
    /// <summary>
    /// Open and save dialogs for image files, on top of ImageFile.
    /// </summary>
    public static class ImageOpenSave
    {
        /// <summary>
        /// Formats read through ImageFile (FreeImage).
        /// </summary>
        static readonly string[] openFilters = new string[] {
            "Image Files (*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff;*.tga;*.ico;*.psd;*.pcx;*.pcd;*.dds)|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff;*.tga;*.ico;*.psd;*.pcx;*.pcd;*.dds",
        };

        /// <summary>
        /// Formats ImageFile.Save writes.
        /// </summary>
        static readonly string[] saveFilters = new string[] {
            "PNG (*.png)|*.png",
            "JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg",
            "Bitmap (*.bmp)|*.bmp",
            "GIF (*.gif)|*.gif",
        };

        /// <summary>
        /// An open dialog listing first all supported files, then the given filters
        /// ("Name|*.ext") and the image formats, then all files.
        /// </summary>
        public static OpenFileDialog PrepareOpenDialog(string[] filters)
        {
            List<string> all = new List<string>(filters);
            all.AddRange(openFilters);

            StringBuilder patterns = new StringBuilder();
            foreach (string filter in all)
            {
                string[] parts = filter.Split('|');
                for (int i = 1; i < parts.Length; i += 2)
                {
                    if (patterns.Length > 0) { patterns.Append(';'); }
                    patterns.Append(parts[i]);
                }
            }

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "All Supported Files|" + patterns + "|" + string.Join("|", all.ToArray()) + "|All Files (*.*)|*.*";
            dlg.FilterIndex = 1;
            return dlg;
        }

        /// <summary>
        /// A save dialog listing the given filters, then the image formats.
        /// </summary>
        public static SaveFileDialog PrepareSaveDialog(string[] filters)
        {
            List<string> all = new List<string>(filters);
            all.AddRange(saveFilters);

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = string.Join("|", all.ToArray());
            dlg.FilterIndex = 1;
            dlg.AddExtension = true;
            dlg.OverwritePrompt = true;
            return dlg;
        }

        /// <summary>
        /// Asks for one image file and opens it. Returns null when cancelled or when the file
        /// can't be loaded (the error is shown).
        /// </summary>
        public static ImageFile RunOpenDialog(IWin32Window owner, string initialDirectory)
        {
            using (OpenFileDialog dlg = PrepareOpenDialog(new string[0]))
            {
                dlg.InitialDirectory = initialDirectory;
                if (dlg.ShowDialog(owner) != DialogResult.OK) { return null; }
                return Load(owner, dlg.FileName);
            }
        }

        /// <summary>
        /// Asks for image files and opens them; files that can't be loaded are reported and
        /// skipped. Returns null when cancelled or when none could be loaded.
        /// </summary>
        public static ImageFile[] RunOpenDialogMulti(IWin32Window owner)
        {
            using (OpenFileDialog dlg = PrepareOpenDialog(new string[0]))
            {
                dlg.Multiselect = true;
                if (dlg.ShowDialog(owner) != DialogResult.OK) { return null; }

                List<ImageFile> files = new List<ImageFile>();
                foreach (string fileName in dlg.FileNames)
                {
                    ImageFile imageFile = Load(owner, fileName);
                    if (imageFile != null) { files.Add(imageFile); }
                }
                return files.Count > 0 ? files.ToArray() : null;
            }
        }

        /// <summary>
        /// Asks for a file name and saves the image to it in the format its extension names.
        /// </summary>
        public static void RunSaveDialog(IWin32Window owner, ImageFile imageFile)
        {
            using (SaveFileDialog dlg = PrepareSaveDialog(new string[0]))
            {
                if (dlg.ShowDialog(owner) != DialogResult.OK) { return; }
                try
                {
                    imageFile.Save(dlg.FileName);
                }
                catch (Exception e)
                {
                    ShowError(owner, Resources.SaveFailed, e);
                }
            }
        }

        /// <summary>
        /// Saves the image in the format named by the file's extension. Returns false when the
        /// extension names no image format (nothing is shown then) or when writing failed (the
        /// error is shown).
        /// </summary>
        public static bool ExportImage(IWin32Window owner, ImageFile imageFile, string fileName)
        {
            try
            {
                imageFile.Save(fileName);
                return true;
            }
            catch (NotSupportedException)
            {
                return false;
            }
            catch (Exception e)
            {
                ShowError(owner, Resources.SaveFailed, e);
                return false;
            }
        }

        static ImageFile Load(IWin32Window owner, string fileName)
        {
            try
            {
                return new ImageFile(fileName);
            }
            catch (Exception e)
            {
                ShowError(owner, Resources.LoadFailed, e);
                return null;
            }
        }

        static void ShowError(IWin32Window owner, string what, Exception e)
        {
            MyLib.UI.ErrorBox.Show(owner, what + "\n" + e.Message);
        }
    }
}
