/*
 * Shows a library of pattern bitmaps read from binary-serialized .htp files in two folders under
 * the user's Documents folder, a built-in one and a custom one. Each loaded file becomes a Photo
 * indexed twice: by tag in allFindPhoto, with a radio button per tag, and by folder name in
 * allDirPhoto. The folder tree and the tag buttons choose which Photos object the list view is
 * bound to. Scans are queued on the dispatcher, so the constructor only builds the tree and binds
 * a list that the scans fill later. Custom patterns can be added or deleted, and any pattern can
 * be pasted into the Canvas by double click. Key presses are forwarded to the owning MainForm. A
 * binder limits the types the deserializer may create, and a converter turns Bitmaps into WPF
 * images.
 */
using CommonLib;
using CommonLib.UI;
using Brilator.Painter.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using MyLib.Pix32;
using Brilator.Painter.Framework;
using RadioButton = System.Windows.Controls.RadioButton;
using ListBox = System.Windows.Controls.ListBox;

namespace Brilator.Painter.UI.WPFCtrl
{
    public partial class PatternWindow : BaseWindow
    {
        /// <summary>
        /// Pairs two left clicks on the list into a double click. The first click starts this
        /// timer, and its first tick after 300 ms clears isDoubleClick, so a later click starts
        /// over.
        /// </summary>
        private System.Windows.Forms.Timer doubleTimer = new System.Windows.Forms.Timer();

        // 新记录增加的素材列表
        public List<string> NewPattern
        {
            // After the add dialog returns true, AddPattern_Click turns every path in this list
            // into a FileInfo; the dialog receives this window in its constructor. The list is not
            // cleared there, so paths from earlier adds are passed on again.
            get { return newPattern; }
        }

        bool hasInitPos = false;
        bool isMin = false;
        
        // 所有搜索图片
        Dictionary<string, Photos> allFindPhoto = new Dictionary<string, Photos>();
        // 某一个文件夹下的所有图片
        Dictionary<string, Photos> allDirPhoto = new Dictionary<string, Photos>();
        // 所有的标签
        Dictionary<string, RadioButton> allTag = new Dictionary<string, RadioButton>();
        // 素材列表
        List<string> newPattern = new List<string>();

        /// <summary>
        /// 获取或设置窗体是否放置过位置
        /// </summary>        
        public bool HasInitPos
        {
            get { return hasInitPos; }
            set { hasInitPos = value; }
        }

        /// <summary>
        /// 获取或设置窗体是否最小化状态，这是在隐藏时的状态
        /// </summary>
        public bool IsMin
        {
            get { return isMin; }
            set { isMin = value; }
        }
        
        /// <summary>
        /// 横向滚动条
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Reaches the ListBox's ScrollViewer through its template: the first visual child must
            // be a Border whose Child is the ScrollViewer, or a cast yields null and the call
            // throws. Wheel up (Delta > 0) scrolls one line left and wheel down one line right;
            // marking the event handled stops the list from also scrolling vertically.
            ScrollViewer scrollViewer = ((System.Windows.Media.VisualTreeHelper.GetChild(sender as ListBox, 0) as Border).Child as ScrollViewer);
            if (e.Delta > 0)
                scrollViewer.LineLeft();
            else
                scrollViewer.LineRight();
            e.Handled = true;
        }

        /// <summary>
        /// 文件枚举
        /// </summary>
        /// <param name="path">文件夹路径</param>
        /// <param name="isInit">是否是第一次初始化,如果不是则先清空该文件夹已读取的图片</param>
        private void ReadAllPattern(string path, bool isInit)
        {
            // Scans path and all its subfolders breadth first, loading every pattern file into the
            // tag index and the folder index. With isInit false (the custom folder refresh) it
            // first clears the root folder's list and afterwards selects the custom folder's tree
            // node.
            var directoriesQueue = new Queue<DirectoryInfo>();
            DirectoryInfo d = new DirectoryInfo(path);
            directoriesQueue.Enqueue(d);
            // The binder below decides which types the formatter may create; any other type in a
            // file raises SerializationException, which is handled in the catch below.
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new PatternUBinder();
            FileStream stream = null;

            // Only the root folder's own list is emptied; subfolder lists and tag lists keep their
            // entries. The key must already exist, as RefreshDir or the constructor create it for
            // the two roots, or the indexer throws KeyNotFoundException.
            if (!isInit)
                allDirPhoto[d.Name].Clear();

            while (directoriesQueue.Count > 0)
            {
                DirectoryInfo dequeueDirInfo = directoriesQueue.Dequeue();

                // A missing folder, including a missing root, is skipped, so nothing is read from
                // it and no message is shown.
                if (!dequeueDirInfo.Exists)
                    continue;

                DirectoryInfo[] subDirectoriesInfo = dequeueDirInfo.GetDirectories();
                FileInfo[] fileInfos = dequeueDirInfo.GetFiles();

                foreach (var fileInfo in fileInfos)
                {
                    try
                    {
                        // The extension is compared with ordinal ==, so the test is
                        // case-sensitive: "leaf.htp" is loaded, while "leaf.HTP" is silently
                        // skipped.
                        if (fileInfo.Exists && Path.GetExtension(fileInfo.FullName) == PatternFileDoc.DOC_EXTENSION)
                        {
                            stream = fileInfo.OpenRead();
                            // If the root object is not a PatternFileDoc, "as" yields null and the
                            // next lines throw NullReferenceException; the catch handles that too,
                            // but the file is kept because the exception is not a
                            // SerializationException.
                            var typeData = formatter.Deserialize(stream) as PatternFileDoc;
                            // The stream is closed as soon as deserialization succeeds; if
                            // Deserialize throws, the catch closes it instead, which is why stream
                            // is declared outside the loop.
                            stream.Close();
                            var temp = new Photo(fileInfo);
                            temp.Image = typeData.image;
                            temp.TagList = typeData.tagList;
                            // Each tag is indexed under its text, and the first time a tag is seen
                            // its radio button and its list are created together. A null TagList
                            // throws here and is reported like a bad file, and a tag listed twice
                            // adds the photo twice.
                            foreach (var tag in temp.TagList)
                            {
                                if (!allFindPhoto.ContainsKey(tag))
                                {
                                    CreateNewLabel(tag);
                                    allFindPhoto[tag] = new Photos();
                                }
                                allFindPhoto[tag].Add(temp);

                            }

                            // Every photo goes into the root's list and into the list of the
                            // folder it sits in, but not into the folders between them. Example:
                            // for root Pattern and file Pattern\A\B\leaf.htp, leaf is added to
                            // "Pattern" and "B", not to "A". Lists are keyed by folder name only,
                            // so folders with the same name share one list.
                            allDirPhoto[d.Name].Add(temp);
                            // This test keeps a file lying directly in the root from being added
                            // to the root's list twice. A subfolder's key exists here because the
                            // loop below creates it before that folder is dequeued.
                            if (d.Name != dequeueDirInfo.Name)
                                allDirPhoto[dequeueDirInfo.Name].Add(temp);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Any failure shows a message, once per bad file; only a file whose data
                        // cannot be deserialized is deleted from disk.
                        if (stream != null)
                            stream.Close();
                        if (fileInfo.Exists && ex is SerializationException)
                            fileInfo.Delete();

                        MessageWindow.Show(Properties.Resources.DataInvalid, Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // Subfolders are walked breadth first. A list is created the first time a folder
                // name is seen so that the file loop above can add to it
                // (allDirPhoto[dequeueDirInfo.Name]).
                foreach (var subDirInfo in subDirectoriesInfo)
                {
                    if (subDirInfo.Exists)
                    {
                        directoriesQueue.Enqueue(subDirInfo);
                        if (!allDirPhoto.ContainsKey(subDirInfo.Name))
                            allDirPhoto[subDirInfo.Name] = new Photos();
                    }
                }
            }

            if (!isInit)
            {
                // Only top-level tree nodes are compared, by full path. Selecting the custom
                // folder's node lets FileTree_Selected bind the list to that folder's photos.
                foreach (TreeViewItem Item in FileTree.Items)
                {
                    if ((Item.Tag as DirectoryInfo).FullName == rootCustomPattern.FullName)
                        Item.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// 读取素材（没有扫描文件夹）
        /// </summary>
        private void ReadAllPattern(FileInfo[] addFile, string path)
        {
            // Loads only the given files, with the same per-file handling as the folder scan, and
            // adds each to the list named after path's last folder name; subfolder lists are not
            // touched. That list must already exist: AddMangPattern_Click creates it, while
            // AddPattern_Click relies on RefreshDir having made it when the custom folder existed
            // at startup. Afterwards the custom folder's node is always selected.
            DirectoryInfo d = new DirectoryInfo(path);
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new PatternUBinder();
            FileStream stream = null;
            foreach (var fileInfo in addFile)
            {
                try
                {
                    if (fileInfo.Exists && Path.GetExtension(fileInfo.FullName) == PatternFileDoc.DOC_EXTENSION)
                    {
                        stream = fileInfo.OpenRead();
                        var typeData = formatter.Deserialize(stream) as PatternFileDoc;
                        stream.Close();
                        var temp = new Photo(fileInfo);
                        temp.Image = typeData.image;
                        temp.TagList = typeData.tagList;
                        foreach (var tag in temp.TagList)
                        {
                            if (!allFindPhoto.ContainsKey(tag))
                            {
                                CreateNewLabel(tag);
                                allFindPhoto[tag] = new Photos();
                            }
                            allFindPhoto[tag].Add(temp);

                        }

                        allDirPhoto[d.Name].Add(temp);
                    }
                }
                catch (System.Exception ex)
                {
                    if (stream != null)
                        stream.Close();
                    if (fileInfo.Exists && ex is SerializationException)
                        fileInfo.Delete();
                    MessageWindow.Show(Properties.Resources.DataInvalid, Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            foreach (TreeViewItem Item in FileTree.Items)
            {
                if ((Item.Tag as DirectoryInfo).FullName == rootCustomPattern.FullName)
                    Item.IsSelected = true;
            }
        }

        /// <summary>
        /// 创建新标签
        /// </summary>
        RadioButton CreateNewLabel(string tempKey)
        {
            // Builds one styled tag button in TagGroup and returns it. The buttons have no
            // GroupName, so WPF groups them by their shared parent panel and checking one unchecks
            // the others. Checking a button runs tempLabel_Checked, which reads the tag text from
            // Content.
            var tempLabel = new RadioButton();
            tempLabel.Content = tempKey;
            tempLabel.Style = this.Resources["PatternLabel"] as System.Windows.Style;
            tempLabel.Margin = new System.Windows.Thickness(2);
            tempLabel.Padding = new System.Windows.Thickness(2);
            tempLabel.Checked += new RoutedEventHandler(tempLabel_Checked);
            TagGroup.Children.Add(tempLabel);

            // If the tag is already recorded, a second button is still added to the panel, but
            // only the first stays in allTag, and AddDelPattern_Click removes only that one when
            // the tag runs out of photos.
            if (!allTag.ContainsKey(tempKey))
                allTag.Add(tempKey, tempLabel);
            return tempLabel;
        }

        /// <summary>
        /// These delegate types let BeginInvoke call InitPattern and the two ReadAllPattern
        /// overloads; their parameter lists must match the object arrays passed below.
        /// </summary>
        public delegate void delegateInitPattern();
        public delegate void delegateRefreshCustomPattern(string s, bool init);
        public delegate void delegateRefreshCustomPattern2(FileInfo[] f, string s);

        /// <summary>
        /// 载入素材库里面的东西
        /// </summary>
        private void InitPattern()
        {
            // Built-in patterns load first, then custom ones; both scans pass isInit true, so no
            // list is cleared and no tree node is selected.
            ReadAllPattern(rootPattern.FullName, true);
            ReadAllPattern(rootCustomPattern.FullName, true);
        }

        /// <summary>
        /// 刷新素材
        /// </summary>
        private void RefreshInitPattern()
        {
            Dispatcher ImageListViewDispather = ImageListView.Dispatcher;
            // BeginInvoke only queues the call, so when it is made from the constructor the files
            // are read on the UI thread after the constructor returns, once the dispatcher reaches
            // the queued item.
            ImageListViewDispather.BeginInvoke(new delegateInitPattern(InitPattern), new object[0]);
        }

        /// <summary>
        /// 刷新所有自定义素材
        /// </summary>
        private void RefreshCustomPattern()
        {
            Dispatcher ImageListViewDispather = ImageListView.Dispatcher;
            // The argument array must follow the delegate's order, path first and then init; false
            // makes the scan clear the custom root's list first and select its tree node
            // afterwards.
            ImageListViewDispather.BeginInvoke(new delegateRefreshCustomPattern(ReadAllPattern), new object[] { rootCustomPattern.FullName, false }); 
        }

        /// <summary>
        /// 刷新所有自定义素材(带文件）
        /// </summary>
        private void RefreshCustomPattern2(FileInfo[] f)
        {
            Dispatcher ImageListViewDispather = ImageListView.Dispatcher;
            // The read is deferred through the dispatcher as well, so f must be complete when this
            // is called.
            ImageListViewDispather.BeginInvoke(new delegateRefreshCustomPattern2(ReadAllPattern), new object[] { f, rootCustomPattern.FullName });
        }

        /// <summary>
        ///加载标签
        /// </summary>
        private void AddPatternTag()
        {
            // Creates one unstyled button per current tag without recording it in allTag, so
            // AddDelPattern_Click never removes these buttons.
            foreach (string tempKey in allFindPhoto.Keys)
            {
                var tempLabel = new RadioButton();
                tempLabel.Content = tempKey;
                tempLabel.Checked += new RoutedEventHandler(tempLabel_Checked);
                TagGroup.Children.Add(tempLabel);
            }
        }

        /// <summary>
        /// WrapPanel中标签选择时响应的事件
        /// </summary>
        void tempLabel_Checked(object sender, RoutedEventArgs e)
        {
            // The button's Content is the tag text. If the tag's list was removed after its last
            // photo was deleted, the list view stays unchanged.
            string key = (sender as RadioButton).Content as string;
            if (allFindPhoto.ContainsKey(key))
            {
                // Binds the list to the tag's Photos object; selecting index 0 raises
                // ImageListView_SelectionChanged, which updates the delete button.
                ImageListView.DataContext = allFindPhoto[key];
                if (allFindPhoto[key].Count > 0)
                    ImageListView.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Both are set once in the constructor. Their Name is the key into allDirPhoto, and their
        /// FullName identifies the custom folder's tree node.
        /// </summary>
        private DirectoryInfo rootPattern;
        private DirectoryInfo rootCustomPattern;

        /// <summary>
        /// 刷新树
        /// </summary>
        private void RefreshDir(string path, string headerName, bool isSelected)
        {
            // Adds one top-level tree node only when the folder exists; the local rootPattern
            // hides the field of the same name. The "*" child is a placeholder that makes the node
            // expandable, and Item_Expanded replaces it with real subfolder nodes.
            if (Directory.Exists(path))
            {
                var rootPattern = new DirectoryInfo(path);
                var Item = new TreeViewItem();
                Item.Tag = rootPattern;
                Item.Header = headerName;
                Item.Items.Add("*");
                Item.IsSelected = isSelected;
                FileTree.Items.Add(Item);
                // Creating the empty list here lets the folder scan and FileTree_Selected index it
                // by name without a missing-key error.
                if (!allDirPhoto.ContainsKey(rootPattern.Name))
                    allDirPhoto[rootPattern.Name] = new Photos();
            }
        }

        /// <summary>
        /// 展开树
        /// </summary>
        private void Item_Expanded(object sender, RoutedEventArgs e)
        {
            // Expanded is a routed event, so OriginalSource is the node that was expanded, at any
            // depth. Selecting it triggers FileTree_Selected. Its children are rebuilt from disk
            // on every expansion, and each child gets a "*" placeholder only if it has subfolders
            // of its own.
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            item.IsSelected = true;
            item.Items.Clear();
            DirectoryInfo subRoot = item.Tag as DirectoryInfo;
            try
            {
                // Any exception, such as a folder that cannot be read, ends the loop; children
                // added before it stay, the rest are missing, and no message is shown.
                DirectoryInfo[] dirs = subRoot.GetDirectories();
                foreach (DirectoryInfo dir in dirs)
                {
                    var newItem = new TreeViewItem();
                    newItem.Tag = dir;
                    newItem.Header = dir.ToString();
                    if (dir.GetDirectories().Length > 0)
                        newItem.Items.Add("*");
                    item.Items.Add(newItem);
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        public System.Drawing.Region PatternWindowRegion
        {
            get
            {
                var region = new Region();                
                region.MakeEmpty();
                // Converts the window's bounds from WPF units to device pixels by multiplying by
                // MainForm.DPI / 96, after adding 10 and 28 units to the left and top. Example:
                // Left 100 and Top 50 at DPI 144 give x = 110 × 1.5 = 165 and y = 78 × 1.5 = 117.
                // Each read creates a new Region, which is IDisposable and belongs to the caller.
                region.Union(new RectangleF((float)(this.Left + 10) * MainForm.DPI / 96, (float)(this.Top + 28) * MainForm.DPI / 96, (float)ActualWidth * MainForm.DPI / 96, (float)ActualHeight * MainForm.DPI / 96));
                return region;
            }
        }
        public bool IsClosedWindow
        {
            get
            {
                // Reset to false by PatternWindow_IsVisibleChanged each time the window becomes
                // visible.
                return isClosedWindow;
            }
        }

        public Brilator.Painter.Framework.Canvas Canvas
        {
            // Must be set before a double click in the list, because
            // ImageListView_MouseLeftButtonDown pastes into it without a null check.
            get { return canvas; }
            set { canvas = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public PatternWindow()
        {
            InitializeComponent();
            hideNoClose = true;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PatternWindow_IsVisibleChanged);

            // 初始化素材库文件夹
            string patternPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Brilator\\CoolPaint\\Pattern");
            // Both library folders sit under the user's Documents folder (SpecialFolder.Personal).
            // The fields must be set before RefreshInitPattern's queued scans run, because the
            // scans read their FullName.
            rootPattern = new DirectoryInfo(patternPath);
            this.RefreshDir(patternPath, Properties.Resources.PatternFolder, true);

            // 初始化自定义素材库文件夹
            string customPatternPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Brilator\\CoolPaint\\CustomPattern");
            // Only the built-in folder's node starts selected; the custom node is added
            // unselected.
            rootCustomPattern = new DirectoryInfo(customPatternPath);
            this.RefreshDir(customPatternPath, Properties.Resources.CustomPatternFolder, false);

            // 刷新素材
            RefreshInitPattern(); 
         
            // 设置默认文件
            if (!allDirPhoto.ContainsKey(rootPattern.Name))
                allDirPhoto[rootPattern.Name] = new Photos();
            // The list is bound before any file is read, and the queued scan later adds to this
            // same Photos object. The key is created just above even when the folder is missing,
            // so this lookup and the later Contains checks on the built-in list never hit a
            // missing key.
            ImageListView.DataContext = allDirPhoto[rootPattern.Name];

            // 初始计时器
            doubleTimer.Tick += new EventHandler(doubleTimer_Tick);
            // A second click within 300 ms counts as a double click.
            doubleTimer.Interval = 300;
        }
        
        bool isDoubleClick;
        private Brilator.Painter.Framework.Canvas canvas;

        /// <summary>
        /// Ends the double-click window, so the next click is treated as a first click again.
        /// </summary>
        private void doubleTimer_Tick(object sender, EventArgs e)
        {
            if (isDoubleClick)
                isDoubleClick = false;
            doubleTimer.Stop();
        }

        /// <summary>
        /// 窗体显示时重置关闭状态
        /// </summary>        
        private void PatternWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility == System.Windows.Visibility.Visible)
                isClosedWindow = false;
        }
        
        /// <summary>
        /// 按键响应函数
        /// </summary>
        private void BaseWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Maps the WPF key state to WinForms Keys and forwards it to the owning MainForm's
            // ProcessKeyDown. Ctrl and Shift together give modKey Control with key2 ShiftKey;
            // otherwise Ctrl, Alt and Shift are checked in that order and the first one held
            // becomes the single modifier.
            Keys modKey = Keys.None;
            Keys key = Keys.None;
            Keys key2 = Keys.None;

            if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) &&
                 (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                modKey = Keys.Control;
                key2 = Keys.ShiftKey;
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                modKey = Keys.Control;
            }
            else if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                modKey = Keys.Alt;
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                modKey = Keys.ShiftKey;
            }
            else
            {
                modKey = Keys.None;
            }

            // SystemKey is set when Alt is involved. Example: with Alt+F4, e.Key is Key.System,
            // which falls through the next switch, so key stays F4 and the call is
            // ProcessKeyDown(Alt, F4).
            switch (e.SystemKey)
            {
                case Key.F4:
                    key = Keys.F4;
                    break;
                case Key.LeftShift:
                    key = Keys.ShiftKey;
                    break;
                case Key.RightShift:
                    key = Keys.ShiftKey;
                    break;
                case Key.LeftAlt:
                    key = Keys.Alt;
                    break;
                case Key.RightAlt:
                    key = Keys.Alt;
                    break;
                case Key.LeftCtrl:
                    break;
                case Key.RightCtrl:
                    break;
            }

            // Only these keys get a value here; any other key leaves key as the SystemKey switch
            // set it, usually None, and is still forwarded.
            switch (e.Key)
            {
                case Key.Up:
                    key = Keys.Up;
                    break;
                case Key.Down:
                    key = Keys.Down;
                    break;
                case Key.Left:
                    key = Keys.Left;
                    break;
                case Key.Right:
                    key = Keys.Right;
                    break;
                case Key.Space:
                    key = Keys.Space;
                    break;
                case Key.Return:
                    key = Keys.Return;
                    break;
                case Key.Back:
                    key = Keys.Back;
                    break;
                case Key.N:
                    key = Keys.N;
                    break;
                case Key.O:
                    key = Keys.O;
                    break;
                case Key.S:
                    key = Keys.S;
                    break;
                case Key.Q:
                    key = Keys.Q;
                    break;
                case Key.Z:
                    key = Keys.Z;
                    break;
                case Key.Y:
                    key = Keys.Y;
                    break;
                case Key.X:
                    key = Keys.X;
                    break;
                case Key.C:
                    key = Keys.C;
                    break;
                case Key.V:
                    key = Keys.V;
                    break;
                case Key.A:
                    key = Keys.A;
                    break;
                case Key.D:
                    key = Keys.D;
                    break;
                case Key.I:
                    key = Keys.I;
                    break;
                case Key.T:
                    key = Keys.T;
                    break;
                case Key.E:
                    key = Keys.E;
                    break;
                case Key.L:
                    key = Keys.L;
                    break;
                case Key.OemMinus:
                    key = Keys.OemMinus;
                    break;
                case Key.OemPlus:
                    key = Keys.Oemplus;
                    break;
                case Key.Oem4:
                    key = Keys.OemOpenBrackets;
                    break;
                case Key.Oem6:
                    key = Keys.OemCloseBrackets;
                    break;
                default:
                    break;
            }
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // The owner handle must belong to a MainForm; any other owner makes f null and the
            // call below throws.
            MainForm f = System.Windows.Forms.Control.FromHandle(helper.Owner) as MainForm;
            // The three-argument overload is used only when Ctrl and Shift are held and a mapped
            // key is pressed. Example: Ctrl+Shift+Z calls ProcessKeyDown(Control, ShiftKey, Z),
            // Ctrl+Z calls ProcessKeyDown(Control, Z), and Ctrl+Shift with an unmapped key calls
            // ProcessKeyDown(Control, None).
            if (key2 != Keys.None && key != Keys.None)
                f.ProcessKeyDown(modKey, key2, key);
            else
                f.ProcessKeyDown(modKey, key);
            // Every key is marked handled, so no key press reaches this window's own controls as
            // KeyDown; all go to the main form instead.
            e.Handled = true;
        }
        
        /// <summary>
        /// 双击将素材粘贴到画布
        /// </summary>
        private void ImageListView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A second click within the timer's 300 ms pastes the selected item's bitmap into
            // canvas; the first click only sets the flag and starts the timer.
            if (isDoubleClick)
            {
                if (ImageListView.SelectedItem != null)
                {
                    var _img = (ImageListView.SelectedItem as Photo).Image;
                    if (_img != null)
                    {
                        // The bitmap is locked read-only for the paste, and the surface is
                        // disposed as soon as PasteImage returns; the Photo keeps its Image.
                        using (var img = BitmapSurface.LockBits(_img, System.Drawing.Imaging.ImageLockMode.ReadOnly))
                            canvas.PasteImage(img);
                    }
                }
                // The flag is cleared even when nothing was selected, so a third quick click
                // starts a new pair.
                isDoubleClick = false;
            }
            else
            {
                isDoubleClick = true;
                doubleTimer.Start();
            }
        }

        /// <summary>
        /// 文件树选择改变时显示对应文件夹的素材
        /// </summary>
        private void FileTree_Selected(object sender, RoutedEventArgs e)
        {
            // Selected bubbles from the newly selected node, at any depth. A folder whose list
            // already has photos is shown directly; otherwise its list is built from its own list
            // and those of all its descendants.
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            var dirName = (item.Tag as DirectoryInfo).Name;
            // 判断该节点所对应的文件夹是否已经读取
            if (allDirPhoto.ContainsKey(dirName) && allDirPhoto[dirName].Count != 0)
            {
                ImageListView.DataContext = allDirPhoto[dirName];
                if(allDirPhoto[dirName].Count!=0)
                    ImageListView.SelectedIndex = 0;
            }
            else
            {
                // 将该节点下所有的资源添加到此节点上
                var subRoot = item.Tag as DirectoryInfo;
                // Collects photos breadth first from every descendant folder whose list has items.
                // Example: selecting A, whose files all sit in A\B, gives A's list B's photos. The
                // result is kept, so A is shown directly the next time; a folder with no photos
                // anywhere below it is scanned again on each selection.
                Queue<DirectoryInfo> directoriesQueue = new Queue<DirectoryInfo>();
                directoriesQueue.Enqueue(subRoot);
                if (!allDirPhoto.ContainsKey(subRoot.Name))
                    allDirPhoto[subRoot.Name] = new Photos();
                while (directoriesQueue.Count > 0)
                {
                    var dirInfo = directoriesQueue.Dequeue();
                    if (allDirPhoto.ContainsKey(dirInfo.Name) && allDirPhoto[dirInfo.Name].Count > 0)
                    {
                        foreach (var temp in allDirPhoto[dirInfo.Name])
                        {
                            // Adding to subRoot's own list during its first pass is safe here only
                            // because that list was empty when the first test of this method
                            // checked it.
                            allDirPhoto[subRoot.Name].Add(temp);
                        }
                    }

                    foreach (var subDir in dirInfo.GetDirectories())
                    {
                        directoriesQueue.Enqueue(subDir);
                    }
                }
                // The list is bound even when it is empty, so a folder without patterns shows no
                // items.
                ImageListView.DataContext = allDirPhoto[subRoot.Name];
                if (allDirPhoto[subRoot.Name].Count != 0)
                    ImageListView.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 更新文件树节点
        /// </summary>
        private void FreshDir(TreeViewItem item, DirectoryInfo subRoot)
        {
            // Rebuilds a node's children from disk like Item_Expanded, but it neither selects the
            // node nor catches exceptions, so a folder that cannot be read throws to the caller.
            item.Items.Clear();
            DirectoryInfo[] dirs = subRoot.GetDirectories();
            foreach (DirectoryInfo dir in dirs)
            {
                var newItem = new TreeViewItem();
                newItem.Tag = dir;
                newItem.Header = dir.ToString();
                if (dir.GetDirectories().Length > 0)
                    newItem.Items.Add("*");
                item.Items.Add(newItem);
            }
        }

        /// <summary>
        /// 添加素材
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddPattern_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives this window through its constructor. Its owner is set to the
            // process's main window handle, so the modal dialog belongs to the main form. Value is
            // true only when the dialog's result was set to true.
            AddPatternDialog addPattern = new AddPatternDialog(this);
            WindowInteropHelper helper = new WindowInteropHelper(addPattern);
            helper.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            if (addPattern.ShowDialog().Value)
            {
                // Every path currently in newPattern becomes a FileInfo; the files are read later,
                // through the dispatcher, into the custom folder's list.
                FileInfo[] f = new FileInfo[newPattern.Count];
                int i = 0;
                foreach (string s in newPattern)
                {
                    f[i++] = new FileInfo(s);
                }
                // 重新刷新素材
                RefreshCustomPattern2(f);
            }

        }

        /// <summary>
        /// 删除图片素材按钮响应
        /// </summary>  
        private void AddDelPattern_Click(object sender, RoutedEventArgs e)
        {
            // Only patterns outside the built-in folder's list can be deleted, and
            // ImageListView_SelectionChanged also disables the button for built-in ones. With
            // nothing selected, pattern is null and nothing happens.
            var pattern = ImageListView.SelectedItem as Photo;
            if (pattern != null && !allDirPhoto[rootPattern.Name].Contains(pattern))
            {
                // The photo is removed from each of its tags' lists; when a list becomes empty,
                // the tag, its list and its recorded button are dropped, so the tag no longer
                // appears.
                foreach (var tag in pattern.TagList)
                {
                    allFindPhoto[tag].Remove(pattern);
                    if (allFindPhoto[tag].Count == 0)
                    {
                        allFindPhoto.Remove(tag);
                        if (allTag.ContainsKey(tag))
                        {
                            TagGroup.Children.Remove(allTag[tag]);
                            allTag.Remove(tag);
                        }
                    }
                }
                // The photo is removed from every folder list, including the root list and any
                // combined parent lists built by FileTree_Selected.
                foreach (var dirPhotos in allDirPhoto.Values)
                    if (dirPhotos.Contains(pattern))
                        dirPhotos.Remove(pattern);
                if (pattern.Image != null)
                {
                    // The bitmap is disposed and cleared before the file is deleted.
                    pattern.Image.Dispose();
                    pattern.Image = null;
                }
                if (File.Exists(pattern.FullPath))
                    File.Delete(pattern.FullPath);
            }
        }

        /// <summary>
        /// 批量添加图片素材
        /// </summary>  
        private void AddMangPattern_Click(object sender, RoutedEventArgs e)
        {
            // Copies the chosen .htp files into the custom folder, overwriting files with the same
            // name, then loads only those copies. Create() does nothing if the folder already
            // exists, and the list key is made so the file-array read can add to it.
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = "*.htp|*.htp";

            if (openFileDialog.ShowDialog(this).Value)
            {
                rootCustomPattern.Create();
                if (!allDirPhoto.ContainsKey(rootCustomPattern.Name))
                    allDirPhoto[rootCustomPattern.Name] = new Photos();
                FileInfo[] f = new FileInfo[openFileDialog.FileNames.Length];
                for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                {
                    // SafeFileNames holds bare names, so every selected file lands directly in the
                    // custom folder; a leaf.htp chosen from elsewhere becomes leaf.htp there. The
                    // copy is skipped when the source already is that file, compared
                    // case-insensitively, because copying a file onto itself would fail.
                    f[i] = new FileInfo(rootCustomPattern.FullName + "\\" + openFileDialog.SafeFileNames[i]);
                    if (!string.Equals(Path.GetFullPath(openFileDialog.FileNames[i]), f[i].FullName, StringComparison.OrdinalIgnoreCase))
                        File.Copy(openFileDialog.FileNames[i], rootCustomPattern.FullName + "\\" + openFileDialog.SafeFileNames[i], true);
                }
                RefreshCustomPattern2(f);
            }
        }

        /// <summary>
        /// 当列表选择项改变时
        /// </summary>
        private void ImageListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Disables the delete button for photos in the built-in folder's list. For custom
            // photos, and for an empty selection (Contains(null) is false), it is enabled.
            if (allDirPhoto[rootPattern.Name].Contains(this.ImageListView.SelectedItem as Photo))
                AddDelPattern.IsEnabled = false;
            else
                AddDelPattern.IsEnabled = true;
        }

        /// <summary>
        /// BinaryFormatter asks this binder for each type named in the stream. The assembly name in
        /// the file is ignored, and PatternFileDoc is resolved in the running assembly, so files
        /// naming another assembly still load. Only PatternFileDoc, Bitmap and List&lt;string&gt;
        /// resolve; any other name throws SerializationException, which the readers catch by
        /// deleting the file.
        /// </summary>
        public class PatternUBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = null;
                assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                switch (typeName)
                {
                    // Both type names resolve to this assembly's PatternFileDoc.
                    case "PatternTagSaveTest.PatternFileDoc":
                    case "Brilator.Painter.UI.WPFCtrl.PatternFileDoc":
                        type = Type.GetType(
                         String.Format("{0},{1}", "Brilator.Painter.UI.WPFCtrl.PatternFileDoc", assemblyName));
                        break;
                    case "System.Drawing.Bitmap":
                        type = typeof(Bitmap);
                        break;
                    default:
                        // The generic list's type name embeds the assembly-qualified string type
                        // argument, so it is matched by an ordinal prefix test rather than by
                        // equality.
                        if (typeName.StartsWith("System.Collections.Generic.List`1[[System.String, mscorlib", StringComparison.Ordinal))
                            type = typeof(List<string>);
                        break;
                }
                if (type == null)
                    throw new SerializationException("Unexpected type in pattern file: " + typeName);
                return type;
            }
        }
    }

    public class UriToBitmapConverterTag : System.Windows.Data.IValueConverter
    {
        [System.Runtime.InteropServices.DllImport("gdi32")]
        static extern bool DeleteObject(IntPtr o);

        /// <summary>
        /// Converts a GDI+ Bitmap into a WPF BitmapSource for use in bindings. GetHbitmap creates a
        /// GDI handle, and CreateBitmapSourceFromHBitmap copies its pixels, so the handle is freed
        /// with DeleteObject right after. A value that is not a Bitmap makes the cast yield null
        /// and the call throw.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IntPtr ip = (value as Bitmap).GetHbitmap();
            System.Windows.Media.Imaging.BitmapSource bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(ip);
            return bs;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back always throws, so only one-way bindings can use this converter.
            throw new System.Exception("The method or operation is not implemented.");
        }
    }

    /// <summary>
    /// Stored in .htp files by BinaryFormatter. Its public field names are part of the serialized
    /// data, so renaming the fields or the type stops existing files from loading; the binder above
    /// maps both accepted type names onto this class.
    /// </summary>
    [Serializable()]
    public class PatternFileDoc
    {
        /// <summary>
        /// Both readers compare against this value case-sensitively; the file dialog filter in
        /// AddMangPattern_Click spells out the same text.
        /// </summary>
        public const string DOC_EXTENSION = ".htp";
        //图片存储功能实现
        public Bitmap image;
        // 所用到的标签.
        public List<string> tagList;
        /// <summary>
        /// Deserialization does not call this constructor; BinaryFormatter fills the fields
        /// directly.
        /// </summary>
        public PatternFileDoc(Bitmap image,List<string> tagList)
        {
            this.image = image;
            this.tagList = tagList;
        }
    }


}
