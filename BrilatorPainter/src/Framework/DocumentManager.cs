/*
 * Keeps the current document's file name and unsaved-changes flag for the main form, and routes
 * open and save requests to the canvas. DoOpen, DoSave and DoSaveAs get a path from a dialog or,
 * in INI-select mode, from settings read out of setfile.ini. They then call the private Open and
 * Save, which choose a loader or writer by file extension. SaveUnsaved runs before any open so
 * pending edits can be kept, and a Cancel result stops the caller. After a successful open or
 * save-as, UpdateMainForm puts the file name in the window caption.
 */
using System;
using System.Windows.Forms;
using System.IO;
using MyLib.Pix32;
using Brilator.Painter.Properties;
using Brilator.Painter.Storage;
using Brilator.Painter.UI;
using MyLib.Pix32.UI;
using CommonLib.UI;
using System.Windows;

namespace Brilator.Painter.Framework
{
    class DocumentManager
    {
        MainForm mainForm;
        Canvas canvas;
        public bool Dirty
        {
            get { return dirty; }
            set { dirty = value; }
        }
        /// <summary>
        /// Open, Save and ClearDocFileName reset this to false; no code in this class sets it to
        /// true, so it is raised only through the Dirty property.
        /// </summary>
        bool dirty;
        /// <summary>
        /// An empty name means no file backs the document, which makes DoSave fall back to
        /// DoSaveAs.
        /// </summary>
        string docFileName = "";
        /// <summary>
        /// Open and Save treat this native extension and ".sddoc" alike, as the layered document
        /// format.
        /// </summary>
        string docExtension = ".hw";
        /// <summary>
        /// Captured once in the constructor so each caption update starts from the bare caption and
        /// file names never pile up.
        /// </summary>
        string savedFormCaption;

        public DocumentManager(MainForm mainForm, Canvas canvas)
        {
            this.mainForm = mainForm;
            this.canvas = canvas;
            savedFormCaption = mainForm.Text;
        }

        void UpdateMainForm()
        {
            // For example, caption "Painter" and file "C:\a.hw" give "Painter - C:\a.hw"; an empty
            // name restores the bare caption.
            string formText = savedFormCaption;

            if ((docFileName != null) && (docFileName != ""))
            {
                formText += " - " + docFileName;
            }
            mainForm.Text = formText;
            mainForm.UpdateLayerVisibility();
        }

        public void DoOpen()
        {
            // In INI-select mode the dialog starts in a directory read from the settings file;
            // otherwise it keeps its default start folder.
            if (MainForm.saveMode == SaveFileMode.IniSelect)
            {
                INIFileHelper ini = new INIFileHelper("setfile.ini");
                string openfilepath = ini.Read("CoolPaint", "Openfilepath");
                // If the user cancels the unsaved-changes prompt, the method returns before any
                // dialog is shown.
                if (SaveUnsaved() == DialogResult.Cancel)
                {
                    return;
                }
                OpenFileDialog dlg = ImageOpenSave.PrepareOpenDialog(new string[] { Resources.SddocFilter });
                dlg.InitialDirectory = openfilepath;
                if (dlg.ShowDialog(mainForm) == DialogResult.OK)
                {
                    Open(dlg.FileName);
                }
                // The canvas is redrawn even when the dialog is dismissed without choosing a file.
                canvas.RedrawPaintControl();
            }
            else
            {
                if (SaveUnsaved() == DialogResult.Cancel)
                {
                    return;
                }
                OpenFileDialog dlg = ImageOpenSave.PrepareOpenDialog(new string[] { Resources.SddocFilter });
                if (dlg.ShowDialog(mainForm) == DialogResult.OK)
                {
                    Open(dlg.FileName);
                }
                canvas.RedrawPaintControl();
            }
        }

        /// <summary>
        /// Opens a given path without a dialog, but still offers to save pending edits first.
        /// </summary>
        public void DoOpen(string fileName)
        {
            if (SaveUnsaved() == DialogResult.Cancel)
            {
                return;
            }
            Open(fileName);
        }

        void Open(string fileName)
        {
            // Cleared first so that if loading throws, the name stays empty and a later DoSave
            // goes through DoSaveAs instead of overwriting the file that failed to load.
            docFileName = "";
            // Lower-casing makes the match case-insensitive, so "PIC.PSD" takes the ".psd" branch.
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            try
            {
                if (ext == docExtension || ext == ".sddoc")
                {
                    canvas.LoadDocument(fileName);
                }
                else if (ext == ".psd")
                {
                    canvas.LoadPSDDocument(fileName);
                }
                else
                {
                    // Any other extension is read as a flat image, and the ImageFile is disposed
                    // once the canvas has loaded it.
                    using (ImageFile imageFile = new ImageFile(fileName))
                    {
                        canvas.LoadImageFile(imageFile);
                    }
                }
                // Reached only after the load succeeded, so the name and the clean state always
                // belong to a loaded file.
                docFileName = fileName;
                UpdateMainForm();
                dirty = false;
                canvas.Workspace.StencilEnabled = false;
            }
            catch (Exception error)
            {
                // On failure the error is only shown; the caption and dirty flag are left
                // unchanged.
                MessageWindow.Show(error.Message, Resources.MessageBoxTitle, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// 点击按钮保存时保存
        /// </summary>
        public bool DoSaveAs()
        {
            if (MainForm.saveMode == SaveFileMode.IniSelect)
            {
                INIFileHelper ini = new INIFileHelper("setfile.ini");
                string filepath = ini.Read("CoolPaint", "filepath");
                string name = ini.Read("CoolPaint", "name");
                string id = ini.Read("CoolPaint", "id");
                // Throws if the id setting is not an integer.
                int idnumber = int.Parse(id);
                //构建文件名
                string filename = "";
                // The path is built by plain concatenation, so filepath must end with a separator.
                // With name "img" and id 3, the loop tries img-3.jpg, then img-4.jpg, and so on,
                // stopping at the first name that does not yet exist.
                do
                {
                    filename = filepath + name + "-" + idnumber.ToString() + ".jpg";
                    idnumber++;
                } while (System.IO.File.Exists(filename));
                if (filename.Length > 0)
                {
                    // A ".jpg" name goes through Save's export branch, so a flattened image is
                    // written rather than the layered document.
                    Save(filename);
                    docFileName = filename;
                    UpdateMainForm();
                    return (true);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("没有找到目录设置");
                }
            }
            else
            {
                SaveFileDialog dlg = ImageOpenSave.PrepareSaveDialog(
                    new string[] { Resources.SddocFilter });
                dlg.FileName = "Untitled";
                if (dlg.ShowDialog(mainForm) == DialogResult.OK)
                {
                    Save(dlg.FileName);
                    docFileName = dlg.FileName;
                    UpdateMainForm();
                    return (true);
                }
            }

            // Reached when the user cancels the save dialog; SaveUnsaved turns this into Cancel.
            return (false);
        }
        /// <summary>
        /// 直接保存
        /// </summary>
        public bool DoSave()
        {
            string ext = Path.GetExtension(docFileName).ToLowerInvariant();
            // An unnamed document, or one loaded from .pcd, .pcx or .dds, is routed to DoSaveAs so
            // a new name is chosen; any other name is overwritten in place.
            if (docFileName == "" || ext == ".pcd" || ext == ".pcx" || ext == ".dds")
            {
                return DoSaveAs();
            }
            else
            {
                Save(docFileName);
            }
            return (true);
        }
        void Save(string fileName)
        {
            Cursor.Current = Cursors.WaitCursor;
            
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            // Only the native extension and ".sddoc" write the layered document directly; every
            // other name is exported from a flattened image.
            if (ext == docExtension || ext == ".sddoc")
            {
                canvas.Document.Save(fileName);
            }
            else
            {
                // The flattened image is built for every non-native name, including ".psd",
                // although the PSD writer reads from the canvas itself.
                using (ImageFile imageFile = canvas.SaveImageFile())
                {
                    if (ext == ".psd")
                    {
                        PSDSaver.SavePSD(canvas, fileName);
                    }
                    else if (!ImageOpenSave.ExportImage(mainForm, imageFile, fileName))
                    {
                        // When export returns false, the layered document is written instead under
                        // the name plus the native extension, so "pic.xyz" becomes "pic.xyz.hw".
                        canvas.Document.Save(fileName + docExtension);
                    }
                }
            }
            // If any writer throws, this line is skipped and the document stays dirty.
            dirty = false;
        }

        public DialogResult SaveUnsaved()
        {
            // In-progress tool edits are committed first so they are applied to the document
            // before the dirty flag is tested.
            canvas.CommitToolChanges();
            if (!dirty)
            {
                // No tells callers there is nothing to save and they may go on.
                return DialogResult.No;
            }

            DialogResult result = MessageWindow.Show(mainForm, Resources.WarnUnsavedPicture,
                Resources.MessageBoxTitle, MessageBoxButtons.YesNoCancel,
                MessageBoxIcon.Question);
            // Yes tries to save; if the save-as dialog is cancelled the result becomes Cancel so
            // the caller aborts. No is passed through, and pending changes are then discarded.
            if (result == DialogResult.Yes)
            {
                if (!DoSave())
                {
                    return DialogResult.Cancel;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns to an unnamed, clean state, so the next DoSave asks for a file name.
        /// </summary>
        public void ClearDocFileName()
        {
            docFileName = "";
            UpdateMainForm();
            dirty = false;
        }
    }
}
