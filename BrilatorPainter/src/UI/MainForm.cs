/*
 * Main window of a painting program: a WinForms form that hosts the drawing canvas and owns six
 * floating WPF windows for the menu, tools, tool options, colours, layers and patterns. The
 * constructor sizes the form for the screen DPI and parents the floating windows. MainForm_Load
 * builds the Canvas and DocumentManager, and MainForm_Shown displays the windows, wires the menu
 * commands and binds the tools, so later handlers assume canvas exists. Keys pass through
 * ProcessCmdKey into ProcessKeyDown, which calls the same methods as the menus and records held
 * Shift and Alt for selection modes. Pixel edits go through Workspace edit calls and the
 * UndoManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.IO;
using System.Runtime.InteropServices;
using Brilator.Painter.Framework;
using Brilator.Painter.History;
using Brilator.Painter.Properties;
using Brilator.Painter.Tools;
using Brilator.Painter.UI.WPFCtrl;
using MyLib.Pix32;
using MyLib.Pix32.Effects;
using MyLib.Pix32.UI;
using MyLib.UI;
using CommonLib.UI;
using Resources = Brilator.Painter.Properties.Resources;
using Visibility = System.Windows.Visibility;
using ScaleTransform = System.Windows.Media.ScaleTransform;
using ColorPickerCtrl = Brilator.Painter.UI.WPFCtrl.ColorPickerCtrl;
namespace Brilator.Painter.UI
{
    /// <summary>
    /// Fields are filled in three stages: the constructor creates the floating windows,
    /// MainForm_Load creates canvas and documentManager, and MainForm_Shown binds the tools and
    /// menus. Any handler that touches canvas must therefore not run before Load has finished.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude=true, ApplyToMembers=false)]
    internal class MainForm : System.Windows.Forms.Form
    {
        //保留字段，用于和系统的标题栏右键菜单功能一致，窗口最大化/最小化时改变窗体大小
        #region GetWindowLong, EnableMenuItem
        [DllImport("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetWindowLong(HandleRef hWnd, int nIndex);
        /// <summary>
        /// Paired with GetWindowLong in EnableTaskBarMenu to read the window style, OR in extra
        /// bits and write it back. HandleRef keeps the form from being collected while the native
        /// call runs.
        /// </summary>
        [DllImport("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]  
        public static extern IntPtr SetWindowLong( HandleRef	hWnd, 
            int		nIndex,
            int		dwNewLong
            );  
        #endregion

        #region BrilatorCloud
        /// 初始化
        [DllImport("BrilatorCloud", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int HC_Init(string szAppPath);

        /// 释放
        [DllImport("BrilatorCloud", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int HC_Release();

        /// 检测新版本
        [DllImport("BrilatorCloud", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int HC_CheckVersion(string softId, string curVersion, StringBuilder topVersion, StringBuilder downloadUrl, StringBuilder fileName, StringBuilder fileSize, StringBuilder checkSum);

        /// 检测软件最新版本
        [DllImport("BrilatorCloud", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int HC_CheckTopVersion(string softId, StringBuilder topVersion);

        /// 检测新版本
        [DllImport("BrilatorCloud", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int HC_DownLoadTopVersion(IntPtr hProgressWindow, string softId);

        /// 按异步方式检测新版本的代理
        private delegate int BrilatorCloud_CheckVersion_delegate(string softId, string curVersion, StringBuilder topVersion, StringBuilder downloadUrl, StringBuilder fileName, StringBuilder fileSize, StringBuilder checkSum);

        #endregion

        /// <summary>
        /// 按异步方式检测OpenCL的代理
        /// </summary>
        delegate void delegateOpenCL();
                       
        /// <summary>
        /// Horizontal DPI of the screen, replaced in the constructor. The constructor and
        /// SetToolsLoc multiply or divide by DPI/96 to convert between device pixels and WPF's
        /// 96-per-inch units; for example, 120 DPI gives a factor of 1.25.
        /// </summary>
        public static float DPI = 96;//标准的DPI.
        /// <summary>
        /// Fixed at IniSelect, which makes SetMenuOperation skip the SaveAs command binding.
        /// </summary>
        public static readonly SaveFileMode saveMode = SaveFileMode.IniSelect;
        /// <summary>
        /// Edition switch read across this class. STD shows the pattern window and the extra
        /// selection-menu items, STD and OEM allow the transform tools, and DEMO disables inverse
        /// selection. InitOpenCL and CallCheckVersion also branch on it.
        /// </summary>
        public static readonly SoftwareVersion sv = SoftwareVersion.STD;//工程要求的软件版本号

        /// <summary>
        /// Created in MainForm_Load rather than the constructor, so key, mouse and menu handlers
        /// that use it depend on Load having run first.
        /// </summary>
        private Canvas canvas;
        /// <summary>
        /// Opens and saves the document and holds its dirty flag; UndoManager_Changed sets Dirty,
        /// and MainForm_FormClosing and CreateNewDocument ask it to save.
        /// </summary>
        private DocumentManager documentManager;
        private MenuCtrl mainMenuCtrl;
        private LayerPanelCtrl layerPanel;
        private ToolBoxCtrl toolBoxCtrl;
        private PropertyCtrl propertyCtrl;
        private ColorPickerCtrl colorPickerCtrl;
        /// <summary>
        /// Shown only in the STD edition. Its IsMin and IsClosedWindow flags decide whether the
        /// show and hide helpers may reveal it again.
        /// </summary>
        private PatternWindow patternWindow;
        /// <summary>
        /// Tool button that was checked before the eraser took over, so PaintWindow_IsEraserChanged
        /// can check it again when the eraser turns off.
        /// </summary>
        private System.Windows.Controls.RadioButton preTool;
        /// <summary>
        /// Where and when the last right-button press outside a selection happened.
        /// PaintWindow_MouseUp uses both values to tell a quick tap from a drag.
        /// </summary>
        private Point downPoint;
        private DateTime downTime = DateTime.Now;
        /// <summary>
        /// Toggle flags for the two context menus. Each right click flips one of them, so alternate
        /// clicks open and close its menu.
        /// </summary>
        private bool isShownSelectionRightMenu;
        private bool isShownCurveRightMenu;
        /// <summary>
        /// Set by ProcessKeyDown while Alt (isNotAltUp) or Shift (isNotShiftUp) is held, cleared by
        /// OnKeyUp, and read by ShowSelection to pick add, subtract or XOR.
        /// </summary>
        private bool isNotAltUp;
        private bool isNotShiftUp;
        /// <summary>
        /// Layer most recently turned into a stencil by the two stencil-creation handlers;
        /// menuItemUseStencil_Click clears its IsStencil flag.
        /// </summary>
        private Layer stencilLayer;
        /// <summary>
        /// Kept in a field because CallBackCheckVersion must call EndInvoke on the same delegate
        /// instance that started the asynchronous call.
        /// </summary>
        private BrilatorCloud_CheckVersion_delegate hcd;
        private IContainer components;

        /// <summary>
        /// Setting true hides every floating window and setting false shows them again.
        /// PaintWindow_MouseUp and EnterKeyDown toggle it with !HideAllElehost.
        /// </summary>
        private bool HideAllElehost
        {
            get { return hideAllElement; }
            set
            {
                //隐藏或显示各控件
                if (value == true)//隐藏控件
                {
                    mainMenuCtrl.Visibility = Visibility.Hidden;
                    layerPanel.Visibility = Visibility.Hidden;
                    toolBoxCtrl.Visibility = Visibility.Hidden;
                    propertyCtrl.Visibility = Visibility.Hidden;
                    colorPickerCtrl.Visibility = Visibility.Hidden;

                    // A minimized pattern window was already hidden by MinMaxAllElehost, so only a
                    // full-size one needs hiding here.
                    if (patternWindow.IsMin == false)
                        ShowOrHidePatternWindow(false);
                }
                else //显示控件
                {
                    mainMenuCtrl.Visibility = Visibility.Visible;
                    toolBoxCtrl.Visibility = Visibility.Visible;
                    colorPickerCtrl.Visibility = Visibility.Visible;
                    propertyCtrl.Visibility = Visibility.Visible;//先显示主工具条、工具箱、属性和调色板；
                    // Closed or minimized pattern windows stay hidden; only one that was open at
                    // full size comes back.
                    if (patternWindow.IsClosedWindow == false && patternWindow.IsMin == false)
                    {
                        ShowOrHidePatternWindow(true);
                    }

                    layerPanel.Visibility = Visibility.Visible;
                }
                hideAllElement = value;//如果为真，说明各控件是隐藏的
            }
        }
        /// <summary>
        /// 隐藏或显示花样窗口
        /// </summary>
        /// <param name="isShow">显示标志，真显示，假隐藏</param>
        private void ShowOrHidePatternWindow(bool isShow)
        {   if (patternWindow != null && sv == SoftwareVersion.STD)
            {
                // Both paths sit behind the null check and the STD check, so in other editions
                // this helper never changes the pattern window.
                if (isShow)
                {
                    patternWindow.Visibility = Visibility.Visible;
                }
                else
                {
                    patternWindow.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Handed to BindToolCtrl by ref in MainForm_Shown, which may set it, and then given to the
        /// selection as its PenTypeSelection.
        /// </summary>
        SelectPenTypeDialog spt;
        /// <summary>
        /// Curve-tool context menu items. They are created in InitializeComponent and get their
        /// text and click handlers in SetMenuOperation.
        /// </summary>
        ToolStripMenuItem ConvertToStrokeItem;
        ToolStripMenuItem ConvertToSelectionItem;
        /// <summary>
        /// Selection-menu item that converts the selection to a stroke; it is hidden outside the
        /// STD edition.
        /// </summary>
        ToolStripMenuItem StrokeMenuItem;
        /// <summary>
        /// Backing field for HideAllElehost. PaintWindow_MouseUp reads it directly to decide
        /// whether windows hidden during a stroke should come back.
        /// </summary>
        private bool hideAllElement;
        /// <summary>
        /// Builds only the form and its floating windows; the canvas does not exist yet and is
        /// created in MainForm_Load.
        /// </summary>
        public MainForm()
        {
            // Must run first, because it creates the menu items that are given localized text
            // below.
            InitializeComponent();
            //获取当前DPI
            using (Graphics graphics = CreateGraphics())
            {
                // Replaces the static default of 96 with the real screen DPI, which every later
                // size and position calculation uses.
                DPI = graphics.DpiX;
            }
            //按当前DPI设置窗体大小和最小尺寸
            this.Size = new Size((int)((float)Width * DPI / System.Convert.ToSingle(96)), (int)((float)Height * DPI / System.Convert.ToSingle(96)));
            // The minimum size is scaled the same way, so the user cannot shrink the form below
            // the DPI-scaled designer minimum.
            this.MinimumSize = new Size((int)((float)this.MinimumSize.Width * DPI / System.Convert.ToSingle(96)), (int)((float)this.MinimumSize.Height * DPI / System.Convert.ToSingle(96)));

            // Runs before any window is built, so the user brush and pattern folders exist by the
            // time the canvas and tools are created in MainForm_Load.
            CheckBrushImages();
            
            // Menu text comes from the localized Resources rather than the designer, so it follows
            // the language setting.
            CutMenuItem.Text = Resources.MenuCtrl_Cut;
            CopyMenuItem.Text = Resources.MenuCtrl_Copy;
            PasteMenuItem.Text = Resources.MenuCtrl_Paste;
            DeleteMenuItem.Text = Resources.MenuCtrl_Clear;
            //转换为选区菜单项
            StrokeMenuItem.Text = Resources.RightMenu_ConvertToStroke;
            CropToSelectionMenuItem.Text = Resources.MenuCtrl_CropToSelection;
            Export2FileMenuItem.Text = Resources.MenuCtrl_Export2File;
            Export2ImageBrushMenuItem.Text = Resources.MenuCtrl_Export2ImageBrush;
            DeselectMenuItem.Text = Resources.MenuCtrl_Deselect;
            //窗口默认位置与最大化状态
            if (Settings.Default.Maximized)
            {
                Location = new Point(0, 0);
                FormBorderStyle = FormBorderStyle.None;
                WindowState = FormWindowState.Maximized;
            }

            // The six floating windows are separate WPF windows, not child controls, so
            // SetToolsLoc has to position them over the form.
            mainMenuCtrl = new WPFCtrl.MenuCtrl();
            toolBoxCtrl = new ToolBoxCtrl();
            propertyCtrl = new PropertyCtrl();
            colorPickerCtrl = new ColorPickerCtrl();
            layerPanel = new LayerPanelCtrl();
            patternWindow = new PatternWindow();
            // Making the form the owner of each WPF window keeps them above it and minimizes them
            // along with it.
            System.Windows.Interop.WindowInteropHelper inter = new System.Windows.Interop.WindowInteropHelper(toolBoxCtrl);
            // Reading Handle forces the form's window handle to be created here, which the
            // BeginInvoke at the end of the constructor requires.
            inter.Owner = this.Handle;
     
            System.Windows.Interop.WindowInteropHelper inter1 = new System.Windows.Interop.WindowInteropHelper(propertyCtrl);
            inter1.Owner = this.Handle;
    
            System.Windows.Interop.WindowInteropHelper inter2 = new System.Windows.Interop.WindowInteropHelper(colorPickerCtrl);
            inter2.Owner = this.Handle;
      
            System.Windows.Interop.WindowInteropHelper inter3 = new System.Windows.Interop.WindowInteropHelper(mainMenuCtrl);
            inter3.Owner = this.Handle;

            System.Windows.Interop.WindowInteropHelper inter4 = new System.Windows.Interop.WindowInteropHelper(layerPanel);
            inter4.Owner = this.Handle;

            System.Windows.Interop.WindowInteropHelper inter5 = new System.Windows.Interop.WindowInteropHelper(patternWindow);
            inter5.Owner = this.Handle;
          
            // 默认是在获得焦点且由该WindowInteropHelper设置所有者窗口的上下文中模式处理键输入的。此调用可以对其进行更新，从而允许在非模式上下文中处理键输入。
            ElementHost.EnableModelessKeyboardInterop(mainMenuCtrl);
            ElementHost.EnableModelessKeyboardInterop(layerPanel);
            ElementHost.EnableModelessKeyboardInterop(toolBoxCtrl);
            ElementHost.EnableModelessKeyboardInterop(propertyCtrl);
            ElementHost.EnableModelessKeyboardInterop(colorPickerCtrl);
            ElementHost.EnableModelessKeyboardInterop(patternWindow);
            // The tool box, tool options and colour windows pass their keys on through the menu
            // window's handler, as the other floating windows do through their own.
            toolBoxCtrl.PreviewKeyDown += mainMenuCtrl.menuWrap_PreviewKeyDown;
            propertyCtrl.PreviewKeyDown += mainMenuCtrl.menuWrap_PreviewKeyDown;
            colorPickerCtrl.PreviewKeyDown += mainMenuCtrl.menuWrap_PreviewKeyDown;
            //通过设置窗口样式，使系统标题栏的右键菜单可以用
            EnableTaskBarMenu();
            //控制显示开放型OpenCL情况，取决于是否支持和相关init函数是否正确（有时会死）
            BeginInvoke(new delegateOpenCL(this.InitOpenCL));
        }
        #region 窗体事件
        /// <summary>
        /// 窗体Loaded事件，进行相关初始化
        /// </summary>
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            // Queued rather than called directly, so the update check starts only after Load
            // returns. The delegateOpenCL type is reused as a plain no-argument callback.
            BeginInvoke(new delegateOpenCL(this.CallCheckVersion));

            // When not maximized, the frame is restored and the form is centred on the primary
            // screen. A 1200-wide form on a 1920-wide screen gets X = (1920 - 1200) / 2 = 360.
            if(WindowState != System.Windows.Forms.FormWindowState.Maximized)
            {
                FormBorderStyle = FormBorderStyle.Sizable;
                Point point = new Point((System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - this.Width)/2, (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - this.Height)/2);
                Location = point;
            }
      
            // The canvas draws into documentViewContainer and is given the layer panel and colour
            // picker, so those windows must already exist (they are made in the constructor).
            canvas = new Canvas(documentViewContainer, layerPanel, colorPickerCtrl);
            canvas.Tools.PaintbrushManager.SetCanvas(canvas);
            // Every undo-history change goes through UndoManager_Changed, which marks the document
            // dirty and refreshes the undo and redo buttons.
            canvas.UndoManager.Changed += this.UndoManager_Changed;
            canvas.Workspace.StencilEnabledChanged += this.Workspace_StencilEnabledChanged;

         // Initialized only after the canvas and its handlers are in place, because it is given
         // the canvas.
         layerPanel.Initialize(canvas, this);

            // DocumentManager needs both the form and the canvas, so it is created last of the
            // core objects.
            documentManager = new DocumentManager(this, canvas);

            // Files can be dropped either on the paint window or on its container; both routes use
            // the same two handlers.
            canvas.PaintWindow.AllowDrop = true;
            canvas.PaintWindow.DragEnter +=this.PaintWindow_DragEnter;
            canvas.PaintWindow.DragDrop += this.PaintWindow_DragDrop;
            // These mouse handlers hide floating windows during strokes, open the right-click
            // menus and pan the canvas with the right button.
            canvas.PaintWindow.MouseDown += this.PaintWindow_MouseDown;
            canvas.PaintWindow.MouseUp += this.PaintWindow_MouseUp;
            canvas.PaintWindow.MouseMove += this.PaintWindow_MouseMove;
            canvas.PaintWindow.ZoomChanged += this.PaintWindow_ZoomChanged;
            canvas.PaintWindow.RotationChanged += this.PaintWindow_RotationChanged;
            canvas.PaintWindow.IsEraserChanged += this.PaintWindow_IsEraserChanged;
	   documentViewContainer.AllowDrop=true;
	   documentViewContainer.DragEnter+=this.PaintWindow_DragEnter;
	   documentViewContainer.DragDrop+=this.PaintWindow_DragDrop;

            // Arguments after the program path are joined with spaces, which rebuilds an unquoted
            // path that was split at its spaces. For example, arguments [exe, C:\My, Pics\a.png]
            // give "C:\My Pics\a.png".
            string[] str=System.Environment.GetCommandLineArgs(); 
            StringBuilder fileName;
            if(str.Length>=2)
            {
                fileName=new StringBuilder();
                for (int i=1;i<str.Length;i++)
                {
                    if(i==str.Length-1)
                    {
                        fileName.Append(str[i]);
                    }
                    else
                    {
                        fileName.Append(str[i] + " ");
                    }
               }
               //如果可以命令行启动并打开图片
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(fileName.ToString());
                documentManager.DoOpen(dirInfo.FullName);
            }
           
            // The pattern window gets the canvas only here, after the command-line file, if any,
            // has been opened.
            patternWindow.Canvas = canvas;
            // Done at the end of Load, after any command-line document has been opened.
            layerPanel.AddLayerOperation();
            layerPanel.UpdateDisplay();
            // Hooks the layer panel's resize grip up to ResizeThumb_DragDelta.
            InitWPFLayerPanel();
        }
        //检查OpenCL情况
        private void InitOpenCL()
        {
            // Runs on the UI thread after the constructor returns, queued there by BeginInvoke.
            // The OEM edition never uses OpenCL.
            if (MainForm.sv == SoftwareVersion.OEM)
            {
                Filter.Is_Use_Ocl = false;
                mainMenuCtrl.IsCanUseOCL.IsEnabled = Filter.Is_Use_Ocl;
            }
            else if (MainForm.sv == SoftwareVersion.STD)
            {
                try
                {
                    // Is_Use_Ocl is true only when oclInitialize returns 0, and the menu check box
                    // is enabled and ticked only in that case.
                    Filter.Is_Use_Ocl = Filter.oclInitialize() == 0;
                    mainMenuCtrl.IsCanUseOCL.IsEnabled = Filter.Is_Use_Ocl;
                    mainMenuCtrl.IsCanUseOCL.IsChecked = Filter.Is_Use_Ocl;
                }
                catch (Exception)
                {
                    // Any exception from the native initialization leaves OpenCL off and the menu
                    // option disabled, instead of ending start-up.
                    Filter.Is_Use_Ocl = false;
                    mainMenuCtrl.IsCanUseOCL.IsEnabled = false;
                }
            }
            else if (MainForm.sv == SoftwareVersion.DEMO || MainForm.sv == SoftwareVersion.STD)
            {
                // In the DEMO edition the OpenCL option is removed from the menu altogether, not
                // just disabled.
                Filter.Is_Use_Ocl = false;
                mainMenuCtrl.IsCanUseOCL.Visibility = System.Windows.Visibility.Collapsed;
                mainMenuCtrl.IsCanUseOCL.IsEnabled = Filter.Is_Use_Ocl;
            }
        }
        /// <summary>
        /// 窗体Loaded事件，进行相关初始化
        /// </summary>
        private void MainForm_Shown(object sender, System.EventArgs e)
        {
            // Shown runs after Load, so canvas exists here. The main menu is shown before
            // SetMenuOperation wires its handlers.
            mainMenuCtrl.Show();
            SetMenuOperation();
            toolBoxCtrl.Show();
            propertyCtrl.Show();
            colorPickerCtrl.Show();
            // The pattern window is shown only in STD, matching the rule in
            // ShowOrHidePatternWindow.
            if (sv == SoftwareVersion.STD)
                patternWindow.Show();
            layerPanel.Show();
            // Places every window once. HasInitPos is then set true, so later SetToolsLoc calls
            // leave the pattern window wherever the user moved it.
            SetToolsLoc();
            patternWindow.HasInitPos = true;

            // Connects the tools to the floating windows. spt is passed by ref, so it may be set
            // here before the selection receives it below.
            canvas.Tools.BindToolCtrl(toolBoxCtrl, propertyCtrl, colorPickerCtrl, layerPanel, mainMenuCtrl, ref spt);
            Rectangle r = Screen.PrimaryScreen.Bounds;
            // Warns only when the primary screen is both shorter than 768 and narrower than 1024
            // pixels. An 800×600 screen warns, but a 1366×700 screen does not.
            if (r.Height < 768)
            {
                if (Screen.PrimaryScreen.Bounds.Width < 1024)
                {
                    MessageWindow.Show(Resources.ScreenTooLow, Resources.MessageBoxTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            canvas.Workspace.Selection.PenTypeSelection = spt;
            // Start-up ends with an empty selection.
            canvas.Workspace.Selection.SelectNone();
         
        }
        /// <summary>
        /// 窗体大小改变事件，主要是改变相关控件的位置
        /// </summary>
        private void MainForm_SizeChanged(System.Object sender, System.EventArgs e)
        {
            // The floating windows are moved on every resize so they stay in place relative to the
            // form.
            SetToolsLoc();

            if (layerPanel != null)
            {
                // Shrinks the layer panel when the canvas area has become shorter than it, but
                // never below 280. A 250-high canvas area gives 280, and a 500-high one gives 500.
                if (layerPanel.Height >= documentViewContainer.Height)
                {
                    if (documentViewContainer.Height >= 280)
                        layerPanel.Height = documentViewContainer.Height;
                    else
                        layerPanel.Height = 280;
                }

            }
            // Re-applies the extra window-style bits after each size change.
            EnableTaskBarMenu();
        }
        /// <summary>
        /// 设置控件位置
        /// </summary>
        private void MainForm_LocationChanged(System.Object sender, System.EventArgs e)
        {
            // The floating windows are not children of the form, so they have to be moved by hand
            // when the form moves.
            SetToolsLoc();
        }
        /// <summary>
        /// 主窗体的关闭事件
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // SaveUnsaved lets the user save, discard or cancel. Cancel keeps the form open and
            // skips all the clean-up below.
            if (documentManager.SaveUnsaved() == DialogResult.Cancel)
            {
                e.Cancel = true;
                return;
            }
            else
            {
                // The palette and the maximized state are saved here and read back at the next
                // start; the constructor reads Maximized.
                Settings.Default.Palette = ColorPicker.Palette.ToString();
                Settings.Default.Maximized = (this.WindowState == FormWindowState.Maximized);
                Settings.Default.Save();
                // The canvas is disposed before the OpenCL resources are released.
                canvas.Dispose();
            }
            // Exceptions from the native clean-up are swallowed, so a failure there does not stop
            // the form from closing.
            try
            {
                //清除Opencl使用的资源
                Filter.oclCleanUp();
            }
            catch (Exception) { }
        }
        //处理双击标题栏事件，模拟标题栏最大化/最小化功能
        protected override void WndProc(ref Message m)
        {
            // The test reads as (SYSCOMMAND with SC_MAXIMIZE) or message 163, because && binds
            // tighter than ||. Either case runs WindowStateSet instead of default handling, so
            // maximizing uses the borderless style and restoring brings the frame back.
            const int WM_SYSCOMMAND = 0x112;
            const int SC_MAXIMIZE = 0xF030;               

            if (m.Msg == WM_SYSCOMMAND && m.WParam.ToInt64() == SC_MAXIMIZE || m.Msg == 163)
            {
                WindowStateSet();
                return;
            }
            base.WndProc(ref m);
        }
        /// <summary>
        /// paintwindow的mousedown事件，保持窗体在最顶层，设置相应的画布拖放状态。
        /// </summary> 
        private void PaintWindow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only right clicks are handled here; left-button work belongs to the current tool.
            if (e.Button == MouseButtons.Right)
            {
                // With the curve tool active, a right click toggles the curve menu whatever the
                // selection state.
                if (canvas.CurrentTool is CurveTool)
                {
                    if (!isShownCurveRightMenu)
                    {
                        CurveToolMenuStrip.Show(System.Windows.Forms.Control.MousePosition);
                        isShownCurveRightMenu = true;
                    }
                    else
                    {
                        CurveToolMenuStrip.Close();
                        isShownCurveRightMenu = false;
                    }
                }
                else
                {
                    // The selection menu opens only when the selection is visible and both of its
                    // emptiness checks report it as non-empty.
                    if (canvas.Workspace.Selection.Visible && !canvas.Workspace.Selection.IsEmpty && !canvas.Workspace.Selection.IsSelectionEmpty)
                    {
                        // Paste is enabled only if the clipboard currently holds a bitmap.
                        if (ClipboardUtil.GetBitmap() == null)
                            PasteMenuItem.Enabled = false;
                        else
                            PasteMenuItem.Enabled = true;
                        if (!isShownSelectionRightMenu)
                        {
                            SelectionMenuStrip.Show(System.Windows.Forms.Control.MousePosition);
                            isShownSelectionRightMenu = true;
                        }
                        else
                        {
                            SelectionMenuStrip.Close();
                            isShownSelectionRightMenu = false;
                        }

                    }
                    else
                    {
                        // Otherwise the right button pans the canvas. The press time and point are
                        // stored for the tap test in PaintWindow_MouseUp.
                        downTime = DateTime.Now;//判断右键点击时间是否大于某个值，如果大于某个值则不隐藏相关控件
                        downPoint = e.Location;

                        //保证在右键移动时能显示所有移动痕迹
                        canvas.PaintWindow.ClearOperateFlag();
                        // Paired with RestoreOperateFlag in PaintWindow_MouseUp, which runs when
                        // the right button is released.
                        canvas.PaintWindow.MoveCanvasOfRight(e);
                        bool selectionIsEmpty = canvas.Workspace.Selection.IsSelectionEmpty;
                    }
                }
            }
        }
        /// <summary>
        /// paintwindow的mousemove事件，压缩楚工具条位置至最小，给予用户最大的操作空间
        /// </summary>
        private void PaintWindow_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // During a left-button stroke with any tool except the hand, each floating window
            // whose screen region contains the cursor is hidden, so the stroke is not drawn
            // underneath it. PaintWindow_MouseUp shows the windows again.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && !(canvas.CurrentTool is HandTool))
            {
                if (mainMenuCtrl.Visibility == Visibility.Visible && mainMenuCtrl.MenuRegion.IsVisible(System.Windows.Forms.Control.MousePosition))
                    mainMenuCtrl.Visibility = Visibility.Hidden;
                if (layerPanel.Visibility == Visibility.Visible && layerPanel.LayerRegion.IsVisible(System.Windows.Forms.Control.MousePosition))
                    layerPanel.Visibility = Visibility.Hidden;
                if (toolBoxCtrl.Visibility == Visibility.Visible && toolBoxCtrl.ToolBoxRegion.IsVisible(System.Windows.Forms.Control.MousePosition))
                    toolBoxCtrl.Visibility = Visibility.Hidden;
                if (propertyCtrl.Visibility == Visibility.Visible && propertyCtrl.PropertyRegion.IsVisible(System.Windows.Forms.Control.MousePosition))
                    propertyCtrl.Visibility = Visibility.Hidden;
                if (colorPickerCtrl.Visibility == Visibility.Visible && colorPickerCtrl.ColorPickerRegion.IsVisible(System.Windows.Forms.Control.MousePosition))
                    colorPickerCtrl.Visibility = Visibility.Hidden;
                // The pattern window is hidden here only if it is open, full size and visible.
                if (patternWindow.IsMin == false 
                    && patternWindow.IsClosedWindow == false
                    && patternWindow.Visibility == Visibility.Visible 
                    && patternWindow.PatternWindowRegion.IsVisible(System.Windows.Forms.Control.MousePosition))
                    patternWindow.Visibility = Visibility.Hidden;
            }
            
        }
        /// <summary>
        /// paintwindow的mouseup事件，给画布还原正常状态
        /// </summary>
        private void PaintWindow_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Any window hidden by PaintWindow_MouseMove comes back on button release, unless the
            // user has hidden all windows on purpose.
            if (hideAllElement == false)
                ShowElehost();

            if (e.Button == MouseButtons.Right)
	    {
                // Ends the right-button pan started in PaintWindow_MouseDown.
                canvas.PaintWindow.RestoreOperateFlag();
                // A right click counts as a tap if it lasted under 300 ms and moved less than 20
                // pixels in X plus Y. A press at (100,100) and release at (108,105) 200 ms later
                // moves 13 pixels, so all floating windows are toggled.
                if ((DateTime.Now - downTime).TotalMilliseconds < 300)
                {
                    if (Math.Abs(downPoint.X - e.Location.X) + Math.Abs(downPoint.Y - e.Location.Y) < 20)
                        HideAllElehost = !HideAllElehost;
                }
            } 
        }
        /// <summary>
        ///DragEnter事件，当前状态是拖拽点文件而非拖文件时，进行相关处理
        /// </summary>
        private void PaintWindow_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Only file drops are accepted; anything else is refused with DragDropEffects.None.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }
        /// <summary>
        ///DragDrop事件，当前状态是拖拽点文件而非拖文件时，进行相关处理
        /// </summary>
        private void PaintWindow_DragDrop(object sender, DragEventArgs e)
        {
            // Only the first dropped file is opened; any further files are ignored.
            string fileName = ((string[])e.Data.GetData(DataFormats.FileDrop))[0];
            documentManager.DoOpen(fileName);
        }
        /// <summary>
        /// Runs for each command key the form receives. The key is not marked as handled here; the
        /// base class still decides what it returns.
        /// </summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
        {
       

            if ((keyData & Keys.Control) == Keys.Control && (keyData & Keys.Shift) == Keys.Shift)
            {
                ProcessKeyDown(Keys.Control, Keys.Shift, keyData ^ Keys.Control ^ Keys.Shift);
            }
            else if ((keyData & Keys.Control) == Keys.Control)
            {
                // XOR removes the modifier bit that was found set and keeps the key code and any
                // other modifiers, so Ctrl+S becomes (Control, S).
                ProcessKeyDown(Keys.Control, keyData ^ Keys.Control);
            }
            else if ((keyData & Keys.Shift) == Keys.Shift)
            {
                ProcessKeyDown(Keys.ShiftKey, keyData ^ Keys.Shift);
            }
            else if ((keyData & Keys.Alt) == Keys.Alt)
            {
                ProcessKeyDown(Keys.Alt, keyData ^ Keys.Alt);
            }
            else
            {
                // With no modifier, plain keys such as Space, Enter and the arrows are passed on
                // as they are.
                ProcessKeyDown(Keys.None, keyData);
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // ShiftKey and Menu are the Shift and Alt key codes. Releasing Shift while both keys had
            // set XOR leaves Alt held, so the mode falls back to subtract.
            if (e.KeyValue == (int)Keys.ShiftKey)//shift
            {
                // Only selection tools use the combine modes, so with other tools Shift and Alt
                // releases change nothing.
                if (IsSelectionTool())
                {
                    if (canvas.Workspace.Selection.IsXOR)
                        canvas.Workspace.Selection.IsSubstract = true;
                    canvas.Workspace.Selection.IsAdd = false;
                    canvas.Workspace.Selection.IsXOR = false;

                    // Clears the held flag so that ShowSelection no longer counts Shift.
                    isNotShiftUp = false;
                }
            }
            else if (e.KeyValue == (int)Keys.Menu)//alt
            {
                if (IsSelectionTool())
                {
                    // XOR came from both keys being held; with Shift still down, the mode falls
                    // back to add.
                    if (canvas.Workspace.Selection.IsXOR)
                        canvas.Workspace.Selection.IsAdd = true;
                    canvas.Workspace.Selection.IsSubstract = false;
                    canvas.Workspace.Selection.IsXOR = false;

                    isNotAltUp = false;
                }
            }

            base.OnKeyUp(e);
        }
        private bool IsSelectionTool()
        {
            // Compares exact types, so a subclass of one of these tools would not count as a
            // selection tool.
            if (canvas.CurrentTool.GetType() == typeof(RectangleSelectTool) ||
                canvas.CurrentTool.GetType() == typeof(EllipseSelectTool) ||
                canvas.CurrentTool.GetType() == typeof(LassoSelectTool) ||
                canvas.CurrentTool.GetType() == typeof(PolygonLassoSelectTool) ||
                canvas.CurrentTool.GetType() == typeof(MagicWandTool))
                return true;
            else return false;
        }
        /// <summary>
        /// Shared shortcut dispatcher fed by ProcessCmdKey with the modifier split off. Ctrl
        /// shortcuts call the same handlers as the menus; keys not listed return early, without the
        /// Focus call at the end.
        /// </summary>
        public void ProcessKeyDown(Keys sysKey, Keys funKey, params Keys[] thirdKey)
        {
            // Alt with Shift selects XOR, and Alt alone selects subtract. isNotAltUp is set either
            // way so that ShowSelection sees it.
            if (sysKey == Keys.Alt)
            {
                // funKey may carry Shift as a modifier bit, or be the Shift key itself when that
                // is the key just pressed.
                if ((funKey & Keys.Shift) == Keys.Shift || funKey == Keys.ShiftKey)
                {
                    isNotShiftUp = true;
                    if (IsSelectionTool())
                        canvas.Workspace.Selection.IsXOR = true;
                }
                else
                {
                     if (IsSelectionTool())
                         canvas.Workspace.Selection.IsSubstract = true;
                }
                isNotAltUp = true;
            }
            else if (sysKey == Keys.ShiftKey)
            {
                // Shift with Alt selects XOR, and Shift alone selects add.
                if ((funKey & Keys.Alt) == Keys.Alt)
                {
                    isNotAltUp = true;
                    if (IsSelectionTool())
                        canvas.Workspace.Selection.IsXOR = true;
                }
                else
                {
                     if (IsSelectionTool())
                        canvas.Workspace.Selection.IsAdd = true;
                }
                isNotShiftUp = true;
            }
            else if (sysKey == Keys.Control)
            {
                switch (funKey)
                {
                    case Keys.Shift:
                    case Keys.ShiftKey:
                        if (thirdKey != null && thirdKey[0] == Keys.I)
                        {
                            SelectInverse();
                        }
                        break;
                    case Keys.N:
                        menuItemNew_Click(this, EventArgs.Empty);
                        break;
                    case Keys.O:
                        menuItemOpen_Click(this, EventArgs.Empty);
                        break;
                    case Keys.S:
                        menuItemSave_Click(this, EventArgs.Empty);
                        break;
                    case Keys.Q:
                        this.Close();
                        break;
                    case Keys.Z:
                        UndoMenuItem();
                        break;
                    case Keys.Y:
                        RedoMenuItem();
                        break;
                    case Keys.X:
                        canvas.CutToClipboard();
                        break;
                    case Keys.C:
                        canvas.CopyToClipboard();
                        break;
                    case Keys.V:
                        // After pasting, the move tool button is checked, as menuItemPaste_Click
                        // also does.
                        canvas.PasteFromClipboard();
                        toolBoxCtrl.MoveButton.IsChecked = true;
                        break;
                    case Keys.A:
                        SelectAll();
                        break;
                    case Keys.D:
                        menuItemDeselect_Click(this, null);//取消选区
                        break;
                    case Keys.I:
                        layerPanel.ImportImage();
                        break;
                    case Keys.E:
                        layerPanel.ExportImage();
                        break;
                    case Keys.L:
                        layerPanel.AddLayer();//创建图层
                        break;
                    case Keys.T:
                        // Ctrl+T enters the ordinary, non-perspective transform.
                        TransformToolChange(false);
                        break;
                    // With Ctrl, plus and minus zoom the view; without Ctrl, the same keys change
                    // brush flow further below.
                    case Keys.Oemplus://加号键
                        ZoomIn();
                        break;
                    case Keys.OemMinus://减号键
                        ZoomOut();
                        break;
                    default:
                        return;
                }
            }
            else
            {
                switch (funKey)
                {
                    case Keys.Back:
                        {
                            BackspaceKeyDown();
                            break;
                        }
                    case Keys.Return:
                        {
                            EnterKeyDown();
                            break;
                        }
                    case Keys.Escape:
                        {
                            // Escape undoes the pending transform change and re-checks
                            // toolBoxCtrl.CurrentTool, the button that TransformToolChange
                            // unchecked on entry.
                            if (canvas.CurrentTool is TransformTool)
                            {
                                (canvas.CurrentTool as TransformTool).Undo();
                                toolBoxCtrl.CurrentTool.IsChecked = true;
                            }
                            break;
                        }
                    case Keys.Space:
                        {
                            // Space shrinks or restores all floating windows through
                            // MinMaxAllElehost.
                            MinMaxAllElehost();
                            break;
                        }
                    case Keys.Up:
                        {
                            // Arrow keys nudge by one step through MoveSelection, which acts only
                            // for the move tool or a selection tool.
                            MoveSelection(0, -1);
                            break;
                        }
                    case Keys.Down:
                        {
                            MoveSelection(0, 1);
                            break;
                        }
                    case Keys.Left:
                        {
                            MoveSelection(-1, 0);
                            break;
                        }
                    case Keys.Right:
                        {
                            MoveSelection(1, 0);
                            break;
                        }
                    case Keys.OemOpenBrackets:
                        {
                            // The bracket keys step the brush size and plus and minus step the
                            // flow; all four act only while a paintbrush tool is current.
                            DecBrushSize();
                            break;
                        }
                    case Keys.OemCloseBrackets:
                        {
                            IncBrushSize();
                            break;
                        }
                    case Keys.Oemplus:
                        {
                            IncBrushFlow();
                            break;
                        }
                    case Keys.OemMinus:
                        {
                            DecBrushFlow();
                            break;
                        }
                    default:
                        return;
                }
            }
            // Reached only after a handled key; it returns focus to the form.
            this.Focus();
        }
        /// <summary>
        /// Back键按下
        /// </summary>
        private void BackspaceKeyDown()
        {
            // Backspace clears the selected pixels, but not while a selection is moving or while
            // the transform tool is active.
            if (!canvas.Workspace.Selection.IsMoving)
            {
                if (!(canvas.CurrentTool is TransformTool))
                {
                    // A visible selection is first completed with MoveSelectionCompleted(true),
                    // and only then does the clear run.
                    if (canvas.Workspace.Selection.Visible && !canvas.Workspace.Selection.IsEmpty)
                    {
                        canvas.Workspace.Selection.MoveSelectionCompleted(true);
                    }
                    canvas.ClearOperation();
                    // Refreshes the layer panel's picture of the current layer after its pixels
                    // change; most pixel-changing handlers here end with this call.
                    layerPanel.FlushCurrentLayerBitmap();
                }
            }
        }
       /// <summary>
        /// Enter键按下
        /// </summary>
        private void EnterKeyDown()
        {
            // Enter confirms a transform by re-checking the previous tool button; with any other
            // tool, it toggles all floating windows like a quick right click.
            if (canvas.CurrentTool is TransformTool)
            {
                toolBoxCtrl.CurrentTool.IsChecked = true;
            }
            else
            {
                HideAllElehost = !HideAllElehost;
            }
        }
      
        /// <summary>
        /// 橡皮状态改变事件,保证橡皮切换时，菜单和工具箱选项的切换
        /// </summary>
        private void PaintWindow_IsEraserChanged(object sender, EventArgs e)
        {
            // When the pen reports its eraser, the current button is remembered unless it is
            // already the eraser, so repeated eraser events do not overwrite the saved tool.
            if (canvas.PaintWindow.IsEraser)
            {
                if (toolBoxCtrl.CurrentTool.Name != toolBoxCtrl.HardEraser.Name)
                    preTool = toolBoxCtrl.CurrentTool;
                toolBoxCtrl.HardEraser.IsChecked = true;
            }
            else
            {
                // When the eraser turns off, the saved button is checked again, provided an eraser
                // switch happened earlier.
                if (preTool != null)
                    preTool.IsChecked = true;
            }
        }
        /// <summary>
        /// 旋转状态改变角度数改变事件
        /// </summary>
        private void PaintWindow_RotationChanged(object sender, EventArgs e)
        {
            // Shows the rotation in degrees, for example 90°.
            mainMenuCtrl.RotateNumber.Content = canvas.PaintWindow.Rotation.ToString() + "°";
        }
        /// <summary>
        /// 缩放状态改变百分比数改变事件
        /// </summary>
        private void PaintWindow_ZoomChanged(object sender, EventArgs e)
        {
            // Shows the zoom as a percentage, for example 150%.
            mainMenuCtrl.ScaleNumber.Content = canvas.PaintWindow.Zoom.ToString() + "%";
        }
        #region ToolBox plugin
        private void Hand_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Handles both Checked and Unchecked of the hand button (see SetMenuOperation),
            // passing mode 1 or 2 to the menu according to the current state.
            if (toolBoxCtrl.Hand.IsChecked.Value)
            {
                mainMenuCtrl.IsRotateOrMove(1);
            }
            else
            {
                mainMenuCtrl.IsRotateOrMove(2);
            }
        }
        #endregion
        private void ResizeThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Dragging the layer panel's grip keeps its height between 280 and the canvas area's
            // height. A height of 300 dragged by -40 gives 260, which is clamped to 280.
            double curHeight = layerPanel.layerWarp.Height + e.VerticalChange;
            if (curHeight < 280)
            {
                layerPanel.layerWarp.Height = 280;
            }
            else if (curHeight >= documentViewContainer.Height)
            {
                layerPanel.layerWarp.Height = documentViewContainer.Height;
            }
            else
            {
                layerPanel.layerWarp.Height = curHeight;
            }
        }
        private void MoveSelection(int x, int y)
        {
            // Arrow keys go to the move tool's own ArrowKeyDown when it is active, and otherwise
            // to the current selection tool; all other tools ignore them.
            if (canvas.CurrentTool is MoveToolV2)
            {
                (canvas.Tools.MoveTool as MoveToolV2).ArrowKeyDown(x, y);
            }
            else if(IsSelectionTool())
            {
                canvas.CurrentTool.ArrowKeyDown(x, y);
            }
        }
        #endregion
        #region meunitembind events

        private void UndoManager_Changed(object sender, EventArgs e)
        {
            // Every history change, undo and redo included, marks the document dirty, so undoing
            // back to the saved state still prompts for a save on close.
            documentManager.Dirty = true;
            mainMenuCtrl.UndoItem.IsEnabled = canvas.UndoManager.CanUndo;
            mainMenuCtrl.RedoItem.IsEnabled = canvas.UndoManager.CanRedo;
            mainMenuCtrl.EditUndoItem.IsEnabled = canvas.UndoManager.CanUndo;
            mainMenuCtrl.EditRedoItem.IsEnabled = canvas.UndoManager.CanRedo;
            canvas.Workspace.Update();
        }

        private void Workspace_StencilEnabledChanged(object sender, EventArgs e)
        {
            // Inverting and turning off the stencil are offered only while a stencil is on;
            // creating one is offered only while none is on.
            mainMenuCtrl.InvertStencilItem.IsEnabled = canvas.Workspace.StencilEnabled;
            mainMenuCtrl.UseStencil.IsEnabled = canvas.Workspace.StencilEnabled;
            mainMenuCtrl.CurLyrTransparentCreateItem.IsEnabled = !canvas.Workspace.StencilEnabled;
            mainMenuCtrl.CurLyrIntensityCreateItem.IsEnabled = !canvas.Workspace.StencilEnabled;
            canvas.Workspace.Update();
        }

        private void InitWPFLayerPanel()
        {
            layerPanel.ResizeThumb.DragDelta += this.ResizeThumb_DragDelta;
        }
        /// <summary>
        /// Public entry point that refreshes layer visibility in the panel and then runs its
        /// CheckLayerNum.
        /// </summary>
        public void UpdateLayerVisibility()
        {
            layerPanel.UpdateVisibility();
            layerPanel.CheckLayerNum();
        }

        //添加各菜单项的事件处理
        private void SetMenuOperation()
        {
            #region 主菜单栏
            //文件菜单处理
            mainMenuCtrl.menuWrap.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Open, this.menuItemOpen_Click, this.CanExecute));
            // Called once from MainForm_Shown. The command bindings on menuWrap let the standard
            // WPF commands and their keyboard shortcuts reach these handlers, and CanExecute
            // allows them only while menuWrap is enabled.
            mainMenuCtrl.menuWrap.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.New, this.menuItemNew_Click, this.CanExecute));
            mainMenuCtrl.menuWrap.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Save, this.menuItemSave_Click, this.CanExecute));
            // Skipped while saveMode is IniSelect, the value it is given, so no SaveAs binding is
            // added.
            if (saveMode!=SaveFileMode.IniSelect)
                mainMenuCtrl.menuWrap.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.SaveAs, this.menuItemSave_Click, this.CanExecute));
            mainMenuCtrl.menuWrap.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Close, this.menuItemExit_Click, this.CanExecute));
            //编辑菜单处理
            mainMenuCtrl.menuWrap.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Undo, this.menuItemUndo_Click, this.CanExecute));
            mainMenuCtrl.menuWrap.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Redo, this.menuItemRedo_Click, this.CanExecute));
            mainMenuCtrl.menuWrap.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Cut, this.menuItemCut_Click, this.CanExecute));
            mainMenuCtrl.menuWrap.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Copy, this.menuItemCopy_Click, this.CanExecute));
            mainMenuCtrl.menuWrap.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Paste, this.menuItemPaste_Click, this.CanExecute));
            mainMenuCtrl.menuWrap.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.SelectAll, this.menuItemSelectAll_Click, this.CanExecute));

            // The menu items are also wired by Click, in addition to the command bindings above.
            mainMenuCtrl.NewItem.Click += this.menuItemNew_Click;
            mainMenuCtrl.OpenItem.Click += this.menuItemOpen_Click;

            mainMenuCtrl.SaveItem.Click += this.menuItemSave_Click;
            mainMenuCtrl.ExitItem.Click += this.menuItemExit_Click;

            // Paste, cut and copy availability is worked out each time the Edit menu opens, rather
            // than being kept up to date.
            mainMenuCtrl.EditMenu.Opened += EditMenu_Opened;
            mainMenuCtrl.EditUndoItem.Click += this.menuItemUndo_Click;
            mainMenuCtrl.EditRedoItem.Click += this.menuItemRedo_Click;
            mainMenuCtrl.CutItem.Click += this.menuItemCut_Click;
            mainMenuCtrl.CopyItem.Click += this.menuItemCopy_Click;
            mainMenuCtrl.PasteItem.Click += this.menuItemPaste_Click;
            mainMenuCtrl.ClearItem.Click += this.menuItemClearSelection_Click;

            mainMenuCtrl.SelectAllItem.Click += this.menuItemSelectAll_Click;
            mainMenuCtrl.SelectInverseItem.Click += this.SelectInverseItem_Click;
            mainMenuCtrl.DeselectItem.Click += this.menuItemDeselect_Click;

            mainMenuCtrl.TransformToolItem.Click += this.TransformToolItem_Click;
            mainMenuCtrl.PerspectiveTransformToolItem.Click += this.PerspectiveTransformToolItem_Click;
            mainMenuCtrl.FlipHorizontalItem.Click += this.menuItemFlipX_Click;
            mainMenuCtrl.FlipVerticalItem.Click += this.menuItemFlipY_Click;

            mainMenuCtrl.CanvasMenu.Opened += CanvasMenu_Opened;
            mainMenuCtrl.ResizeItem.Click += menuItemImageResize_Click;
            mainMenuCtrl.CropToSelectionItem.Click += menuItemImageCrop_Click;

            mainMenuCtrl.ChangePaperTextureItem.Click += menuItemPaperTexture_Click;
            mainMenuCtrl.ResetPaperTextureItem.Click += menuItemResetPaperTexture_Click;
            mainMenuCtrl.UseStencil.Click += this.menuItemUseStencil_Click;
            mainMenuCtrl.CurLyrIntensityCreateItem.Click += menuItemStencilFromIntensity_Click;
            mainMenuCtrl.CurLyrTransparentCreateItem.Click += this.menuItemStencilFromAlpha_Click;
            mainMenuCtrl.InvertStencilItem.Click += this.menuItemInvertStencil_Click;
            mainMenuCtrl.ShowPatternItem.Click += this.ShowPatternItem_Click;

            // The effect menu is built by EffectManager; the last argument is true in the OEM and
            // STD editions.
            EffectManager.BuildEffectMenuWPF(mainMenuCtrl.EffectAllMenu, this.EffectMenuItem_Click, sv == SoftwareVersion.OEM || sv == SoftwareVersion.STD);

            mainMenuCtrl.HelpItem.Click += menuItemHelp_Click;
            mainMenuCtrl.LanguageItem.Click += this.LanguageItem_Click;
            mainMenuCtrl.AboutItem.Click += menuItemAbout_Click;

            mainMenuCtrl.MinSizeItem.Click += this.miniSizeToolStripMenuItem_Click;
            //工具栏中放大缩小撤消和重复
            mainMenuCtrl.UndoItem.Click += this.menuItemUndo_Click;
            mainMenuCtrl.RedoItem.Click += this.menuItemRedo_Click;
            mainMenuCtrl.SubtractScale.Click += this.SubtractScale_Click;
            mainMenuCtrl.ScaleNumber.Click += this.ScaleNumber_Click;
            mainMenuCtrl.AddScale.Click += this.AddScale_Click;
            mainMenuCtrl.RotateApp.Click += this.RotateApp_Click;
            mainMenuCtrl.RotateNumber.Click += this.RotateNumber_Click;
            mainMenuCtrl.MoveApp.Click += this.MoveApp_Click;

            mainMenuCtrl.WindowItem.Click += WindowItem_Click;
            mainMenuCtrl.CloseApp.Click += this.menuItemExit_Click;
            #endregion
            #region 右键菜单
           // RightMenuCtrl
            CutMenuItem.Click += new System.EventHandler(menuItemCut_Click);
            CopyMenuItem.Click += new System.EventHandler(menuItemCopy_Click);
            PasteMenuItem.Click += new System.EventHandler(menuItemPaste_Click);
            DeleteMenuItem.Click += new System.EventHandler(menuItemClearSelection_Click);

            // Outside STD, the stroke, crop and export items and their separators are hidden,
            // though they still get handlers below.
            if (sv != SoftwareVersion.STD)
            {
                Export2ImageBrushMenuItem.Visible = false;
                CropToSelectionMenuItem.Visible = false;
                Export2FileMenuItem.Visible = false;
                StrokeMenuItem.Visible = false;
                toolStripSeparator2.Visible = false;
                toolStripSeparator6.Visible = false;
            }
            Export2FileMenuItem.Click += new System.EventHandler(this.MenuItemExport2File_Click);
            Export2ImageBrushMenuItem.Click += new System.EventHandler(this.MenuItemExport2ImageBrush_Click);
            CropToSelectionMenuItem.Click += new System.EventHandler(this.CropToSelectionMenuItem_Click);
            StrokeMenuItem.Click += new System.EventHandler(this.StrokeMenuItem_Click);
            DeselectMenuItem.Click += new System.EventHandler(menuItemDeselect_Click);
            #endregion
            #region ToolBox绑定
            // Hand_Checked handles both events and reads IsChecked itself to tell them apart.
            toolBoxCtrl.Hand.Checked += Hand_Checked;
            toolBoxCtrl.Hand.Unchecked += Hand_Checked;
            #endregion

            ConvertToSelectionItem.Click += new EventHandler(ConvertToSelectionItem_Click);
            ConvertToStrokeItem.Click += new EventHandler(ConvertToStrokeItem_Click);

            // The curve-menu text is set here from Resources, so it follows the language setting.
            ConvertToSelectionItem.Text = Resources.RightMenu_ConvertToSelection;
            ConvertToStrokeItem.Text = Resources.RightMenu_ConvertToStroke;
        }
        private void StrokeMenuItem_Click(object sender, EventArgs e)
        {
            // Only a visible, non-empty selection is converted.
            if (canvas.Workspace.Selection.Visible && !canvas.Workspace.Selection.IsEmpty)
            {
                canvas.Workspace.Selection.ConvertToStroke();
            }
        }
        private void ConvertToStrokeItem_Click(object sender, EventArgs e)
        {
            // Both curve-menu handlers act only while the curve tool is current.
            if (canvas.CurrentTool is CurveTool)
            {
                (canvas.CurrentTool as CurveTool).ConvertToStroke();
            }
        }
        private void ConvertToSelectionItem_Click(object sender, EventArgs e)
        {
            if (canvas.CurrentTool is CurveTool)
            {
                (canvas.CurrentTool as CurveTool).ConvertToSelection();
            }
        }
        private void ShowPatternItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only STD has a pattern window; the canvas menu is closed after the window is shown.
            if (MainForm.sv == SoftwareVersion.STD)
            {
                patternWindow.Show();
                mainMenuCtrl.CanvasMenu.IsOpen = false;
            }
        }
        public void CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            //处理快捷键中没有item但有快捷键的情况...
            if ((sender as System.Windows.UIElement).IsEnabled == true)
                e.CanExecute = true;
            else
                e.CanExecute = false;
        }
        private void MainForm_FormClosed(Object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
        }
        //新建文档
        private void menuItemNew_Click(object sender, System.EventArgs e)
        {
            // A running transform is ended first by re-checking the previous tool button.
            if (canvas.CurrentTool is TransformTool)
            {
                toolBoxCtrl.CurrentTool.IsChecked = true;
            }
            // The move, transform and curve tools are deactivated before the document is replaced.
            if (canvas.CurrentTool is MoveToolV2 || canvas.CurrentTool is TransformTool || canvas.CurrentTool is CurveTool)
            {
                canvas.CurrentTool.OnDeactivate();
            }
            CreateNewDocument();
        }
        private void CreateNewDocument()
        {
            // Cancel in the save prompt aborts the new document; saving or discarding lets it
            // continue.
            if (documentManager.SaveUnsaved() == DialogResult.Cancel)
                return;
            // The layer list is cleared before the new document is made. The view is then reset,
            // the stencil turned off and the stored file name cleared.
            layerPanel.ClearAllListboxItem();
            canvas.NewDocument();
            canvas.PaintWindow.InitCanvasPosition();
            canvas.Workspace.StencilEnabled = false;
            documentManager.ClearDocFileName();
            mainMenuCtrl.FileMenu.IsOpen = false;
        }
        //打开文件
        private void menuItemOpen_Click(System.Object sender, System.EventArgs e)
        {
            if (canvas.CurrentTool is TransformTool)
            {
                toolBoxCtrl.CurrentTool.IsChecked = true;
            }
            // Open deactivates the same three tool kinds before loading and activates whichever of
            // them is current afterwards.
            if (canvas.CurrentTool is CurveTool || canvas.CurrentTool is TransformTool || canvas.CurrentTool is MoveToolV2)
            {
                canvas.CurrentTool.OnDeactivate();
            }
            documentManager.DoOpen();
            if (canvas.CurrentTool is CurveTool || canvas.CurrentTool is TransformTool || canvas.CurrentTool is MoveToolV2)
            {
                canvas.CurrentTool.OnActivate();
            }
        }
        //保存文件
        private void menuItemSave_Click(System.Object sender, System.EventArgs e)
        {
            // CommitToolChanges runs first, so pending tool work is part of what is saved.
            canvas.CommitToolChanges();
            if (canvas.CurrentTool is TransformTool)
            {
                toolBoxCtrl.CurrentTool.IsChecked = true;
            }
            if (canvas.CurrentTool is CurveTool || canvas.CurrentTool is TransformTool || canvas.CurrentTool is MoveToolV2)
            {
                canvas.CurrentTool.OnDeactivate();
            }
            documentManager.DoSave();
            if (canvas.CurrentTool is CurveTool || canvas.CurrentTool is TransformTool || canvas.CurrentTool is MoveToolV2)
            {
                canvas.CurrentTool.OnActivate();
            }
        }
        //另存文件
        private void menuItemSaveAs_Click(System.Object sender, System.EventArgs e)
        {
            // Same order as menuItemSave_Click, but without ending a transform first, and it calls
            // DoSaveAs.
            canvas.CommitToolChanges();
            if (canvas.CurrentTool is CurveTool || canvas.CurrentTool is TransformTool || canvas.CurrentTool is MoveToolV2)
            {
                canvas.CurrentTool.OnDeactivate();
            }
            documentManager.DoSaveAs();
            if (canvas.CurrentTool is CurveTool || canvas.CurrentTool is TransformTool || canvas.CurrentTool is MoveToolV2)
            {
                canvas.CurrentTool.OnActivate();
            }
        }
        //退出软件菜单项
        private void menuItemExit_Click(System.Object sender, System.EventArgs e)
        {
            // Goes through MainForm_FormClosing, so the unsaved-changes prompt still applies.
            this.Close();
        }
        private void EditMenu_Opened(System.Object sender, System.EventArgs e)
        {
            // Paste follows the clipboard, while cut and copy need a visible, non-empty selection.
            if (ClipboardUtil.GetBitmap() == null)
                mainMenuCtrl.PasteItem.IsEnabled = false;
            else
                mainMenuCtrl.PasteItem.IsEnabled = true;
            if (canvas.Workspace.Selection.Visible && !canvas.Workspace.Selection.IsEmpty)
            {
                mainMenuCtrl.CutItem.IsEnabled = true;
                mainMenuCtrl.CopyItem.IsEnabled = true;
            }
            else
            {
                mainMenuCtrl.CutItem.IsEnabled = false;
                mainMenuCtrl.CopyItem.IsEnabled = false;
            }
        }
        //撤消
        private void menuItemUndo_Click(System.Object sender, System.EventArgs e)
        {
            UndoMenuItem();
        }
        private void UndoMenuItem()
        {
            // The transform, curve and move tools keep their own undo steps and are asked first;
            // only other tools use the shared UndoManager. After a transform undo, Redo is enabled
            // outright while Undo follows UndoManager.CanUndo.
            if (canvas.CurrentTool is TransformTool)
            {
                (canvas.CurrentTool as TransformTool).Undo();
                mainMenuCtrl.UndoItem.IsEnabled = canvas.UndoManager.CanUndo;
                mainMenuCtrl.RedoItem.IsEnabled = true;
                mainMenuCtrl.EditUndoItem.IsEnabled = canvas.UndoManager.CanUndo;
                mainMenuCtrl.EditRedoItem.IsEnabled = true;
            }
            else if (canvas.CurrentTool is CurveTool)
            {
                (canvas.CurrentTool as CurveTool).Undo();
            }
            else if (canvas.CurrentTool is MoveToolV2)
            {
                (canvas.CurrentTool as MoveToolV2).Undo();
            }
            else
            {
                canvas.UndoManager.Undo();
            }
            // The layer picture is refreshed after every undo, whichever path ran.
            this.layerPanel.FlushCurrentLayerBitmap();
        }
        //重复
        private void menuItemRedo_Click(System.Object sender, System.EventArgs e)
        {
            RedoMenuItem();
        }
        private void RedoMenuItem()
        {
            // Mirror of UndoMenuItem: after a transform redo, Undo is enabled outright while Redo
            // follows UndoManager.CanRedo.
            if (canvas.CurrentTool is TransformTool)
            {
                (canvas.CurrentTool as TransformTool).Redo();
                mainMenuCtrl.UndoItem.IsEnabled = true;
                mainMenuCtrl.RedoItem.IsEnabled = canvas.UndoManager.CanRedo;
                mainMenuCtrl.EditUndoItem.IsEnabled = true;
                mainMenuCtrl.EditRedoItem.IsEnabled = canvas.UndoManager.CanRedo;
            }
            else if (canvas.CurrentTool is CurveTool)
            {
                (canvas.CurrentTool as CurveTool).Redo();
            }
            else if (canvas.CurrentTool is MoveToolV2)
            {
                (canvas.CurrentTool as MoveToolV2).Redo();
            }
            else
            {
                canvas.UndoManager.Redo();
            }
            this.layerPanel.FlushCurrentLayerBitmap();
        }
        //剪切
        private void menuItemCut_Click(System.Object sender, System.EventArgs e)
        {
            canvas.CutToClipboard();
        }
        //复制                   
        private void menuItemCopy_Click(System.Object sender, System.EventArgs e)
        {
            canvas.CopyToClipboard();
        }
        //粘贴                                                                                                                                                                                                                                    
        private void menuItemPaste_Click(System.Object sender, System.EventArgs e)
        {
            // After pasting, the move tool button is checked.
            canvas.PasteFromClipboard();
            toolBoxCtrl.MoveButton.IsChecked = true;
        }
        //清除
        private void menuItemClearSelection_Click(System.Object sender, System.EventArgs e)
        {
            // Clears the selected pixels and refreshes the layer picture, like Backspace but
            // without its moving and transform checks.
            canvas.ClearOperation();
            this.layerPanel.FlushCurrentLayerBitmap();
        }
        //全选
        private void menuItemSelectAll_Click(System.Object sender, System.EventArgs e)
        {
            SelectAll();
        }
        private void SelectAll()
        {
            // The rectangle selection tool is checked first, even when the method then returns
            // early because a selection is moving.
            toolBoxCtrl.RectangleSelection.IsChecked = true;
            if (canvas.Workspace.Selection.IsMoving)
            {
                return;
            }
            canvas.Workspace.Selection.SelectAll();
            canvas.Workspace.Update();
        }
        //反选
        private void SelectInverseItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SelectInverse();
        }
        private void SelectInverse()
        {
            // Not available in DEMO. Re-checks the current tool button, then inverts the selection
            // unless it is moving.
            if (MainForm.sv != SoftwareVersion.DEMO)
            {
                toolBoxCtrl.CurrentTool.IsChecked = true;
                if (canvas.Workspace.Selection.IsMoving)
                {
                    return;
                }
                canvas.Workspace.Selection.InverseSelection();
                canvas.Workspace.Update();
            }
        }
        //从选区导出为文件
        private void MenuItemExport2File_Click(object sender, System.EventArgs e)
        {
            canvas.Export2File();
        }
        //从选区导出为画笔
        private void MenuItemExport2ImageBrush_Click(object sender, EventArgs e)
        {
            canvas.Export2ImageBrush();
        }
        private void menuItemDeselect_Click(System.Object sender, EventArgs e)
        {
            // Does nothing when there is no selection.
            if (!canvas.Workspace.Selection.IsEmpty)
            {
                canvas.Workspace.Selection.SelectNone();
                // Tools are compared by identity with the instances from GetTool. A current move
                // tool is deactivated and activated again, and a current polygon lasso is reset.
                if (canvas.CurrentTool == canvas.Tools.GetTool(typeof(MoveToolV2)))
                {
                    (canvas.CurrentTool as MoveToolV2).OnDeactivate();
                    (canvas.CurrentTool as MoveToolV2).OnActivate();
                }
                if (canvas.CurrentTool == canvas.Tools.GetTool(typeof(PolygonLassoSelectTool)))
                {
                    (canvas.CurrentTool as PolygonLassoSelectTool).Reset();
                }
                canvas.Workspace.Update();
            }
        }
        //变换类型
        private void TransformToolItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            TransformToolChange(false);
        }
        private void PerspectiveTransformToolItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            TransformToolChange(true);
        }
        private void TransformToolChange(bool isPerpective)
        {
            // Only in STD and OEM. The current button is unchecked and canvas.CurrentTool is set
            // directly, not through a toolbox button; Enter, Escape and other handlers later
            // re-check toolBoxCtrl.CurrentTool to leave the transform.
            if (MainForm.sv == SoftwareVersion.STD|| MainForm.sv == SoftwareVersion.OEM)
            {
                toolBoxCtrl.CurrentTool.IsChecked = false;
                canvas.Tools.TransformTool.IsPerspective = isPerpective;
                canvas.CurrentTool = canvas.Tools.TransformTool;
            }
        }
        //水平翻转
        private void menuItemFlipX_Click(System.Object sender, System.EventArgs e)
        {
            // The transform and move tools flip their own content; with other tools, the layer
            // pixels are flipped inside a BeginEdit/EndEdit pair.
            if (canvas.CurrentTool is TransformTool)
            {
                (canvas.CurrentTool as TransformTool).FlipX();
            }
            else if (canvas.CurrentTool is MoveToolV2)
            {
                (canvas.CurrentTool as MoveToolV2).FlipX();
            }
            else
            {
                Workspace workspace = canvas.Workspace;
                workspace.BeginEdit();
                Rectangle bounds = workspace.WorkSurface.Bounds;
                // SyncSelection runs before IsEmpty and Bounds are read.
                workspace.Selection.SyncSelection();
                if (!workspace.Selection.IsEmpty)
                {
                    // Selection bounds are shifted by the layer's ZeroPoint before use on the work
                    // surface. A selection at (10,10) with ZeroPoint (5,-3) flips the surface area
                    // at (15,7).
                    bounds = workspace.Selection.Bounds;
                    bounds.Location += (Size)(workspace.Canvas.Document.SelectedLayer.ZeroPoint);
                }
                else
                {
                    // Without a selection, only the area holding non-empty pixels is flipped, so
                    // the content flips in place rather than across the whole surface.
                    bounds = SurfaceHelper.FindNonemptyArea(workspace.WorkSurface, Pixel.Empty);
                }
                workspace.WorkSurface.SubSurface(bounds).FlipX();
                // Shifted back by ZeroPoint before Touch, so (15,7) becomes (10,10) again.
                bounds.Location -= (Size)(workspace.Canvas.Document.SelectedLayer.ZeroPoint);
                workspace.Touch(bounds);
                workspace.EndEdit();
            }
        }
        //垂直翻转
        private void menuItemFlipY_Click(System.Object sender, System.EventArgs e)
        {
            if (canvas.CurrentTool is TransformTool)
            {
                (canvas.CurrentTool as TransformTool).FlipY();
            }
            else if (canvas.CurrentTool is MoveToolV2)
            {
                (canvas.CurrentTool as MoveToolV2).FlipY();
            }
            else
            {
                // Same steps as menuItemFlipX_Click, using FlipY.
                Workspace workspace = canvas.Workspace;
                workspace.BeginEdit();
                Rectangle bounds = workspace.WorkSurface.Bounds;
                workspace.Selection.SyncSelection();
                if (!workspace.Selection.IsEmpty)
                {
                    bounds = workspace.Selection.Bounds;
                    bounds.Location += (Size)(workspace.Canvas.Document.SelectedLayer.ZeroPoint);
                }
                else
                {
                    bounds = SurfaceHelper.FindNonemptyArea(workspace.WorkSurface, Pixel.Empty);
                }
                workspace.WorkSurface.SubSurface(bounds).FlipY();
                bounds.Location -= (Size)(workspace.Canvas.Document.SelectedLayer.ZeroPoint);
                workspace.Touch(bounds);
                workspace.EndEdit();
            }
        }

        //------------------------------------图像---------------------------------------
        private void CanvasMenu_Opened(object sender, System.EventArgs e)
        {
            // Crop is offered only with a visible, non-empty selection.
            mainMenuCtrl.CropToSelectionItem.IsEnabled = canvas.Workspace.Selection.Visible && !canvas.Workspace.Selection.IsEmpty;
        }
        private void  menuItemImageResize_Click(object sender, EventArgs e)
        {
            // Modal resize dialog owned by the form.
            ResizeWindow resizeWindow = new ResizeWindow(canvas);
            System.Windows.Interop.WindowInteropHelper inter = new System.Windows.Interop.WindowInteropHelper(resizeWindow);
            inter.Owner = this.Handle;
            resizeWindow.ShowDialog();
        }
        private void menuItemImageCrop_Click(System.Object sender, System.EventArgs e)
        {
            canvas.CropToSelection();
        }
        //------------------------------------图像菜单
        private void CropToSelectionMenuItem_Click(System.Object sender, EventArgs e)
        {
            canvas.CropToSelection();
        }
        //纸张纹理
        private void menuItemPaperTexture_Click(System.Object sender, System.EventArgs e)
        {
            // Opens the picker in the Paper folder under Resources; a null result means the user
            // cancelled.
            MyLib.Pix32.ImageFile imageFile = MyLib.Pix32.UI.ImageOpenSave.RunOpenDialog(this, Path.Combine(System.Windows.Forms.Application.StartupPath, "Resources\\Paper"));
            if (imageFile != null)
            {
                // The chosen texture is turned to grayscale in place before use.
                SaturationFilter.Grayscale.Apply(imageFile.Surface);

                //释放调色板纹理图像
                Bitmap myBitmap = canvas.Tools.PaintbrushManager.Painter.PaperTexture;
                // The previous texture bitmap is disposed before the new one replaces it.
                myBitmap.Dispose();
                myBitmap = null;
                myBitmap = imageFile.Surface.ToBitmap();

                canvas.Tools.PaintbrushManager.Painter.PaperTexture = myBitmap;//更新
            }
        }
        //重置纸张纹理
        private void menuItemResetPaperTexture_Click(System.Object sender, System.EventArgs e)
        {
            // Setting null clears the paper texture.
            canvas.Tools.PaintbrushManager.Painter.PaperTexture = null;
        }
        //使用蒙版
        private void menuItemUseStencil_Click(System.Object sender, System.EventArgs e)
        {
            //变换工具下使用蒙版时先退出变换工具
            if (canvas.CurrentTool is TransformTool)
            {
                (canvas.CurrentTool as TransformTool).ToolboxPanel.CurrentTool.IsChecked = true;
            }
            if (canvas.CurrentTool is MoveToolV2)
            {
                (canvas.CurrentTool as MoveToolV2).OnDeactivate();
            }
            // Tool changes are committed before stencilLayer stops being the stencil and
            // stenciling is switched off. Unlike the create handlers, this change adds no undo
            // record.
            canvas.CurrentTool.CommitChanges();
            stencilLayer.IsStencil = false;
            canvas.Workspace.StencilEnabled = false;

            WorkspaceUpdate();
            layerPanel.UpdateVisibility();
        }
        //依Alpha(透明度)创建蒙版
        private void menuItemStencilFromAlpha_Click(System.Object sender, System.EventArgs e)
        {
            // A text layer must become a bitmap layer first; if the user declines, nothing
            // changes.
            if (canvas.Document.SelectedLayer is TextLayer)
            {
                if (DialogResult.Yes == MessageWindow.Show(Resources.TextNotEdit, Resources.MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    canvas.Document.SetCurrentLayerToBitmapLayer();
                }
                else
                {
                    return;
                }
            }
            // The selected layer becomes the stencil source and is remembered in stencilLayer for
            // menuItemUseStencil_Click.
            stencilLayer = canvas.Document.SelectedLayer;
            stencilLayer.IsStencil = true;
            stencilLayer.Visible = true;
            //变换工具下使用蒙版时先退出变换工具
            if (canvas.CurrentTool is TransformTool)
            {
                (canvas.CurrentTool as TransformTool).ToolboxPanel.CurrentTool.IsChecked = true;
            }
            if (canvas.CurrentTool is MoveToolV2)
            {
                (canvas.CurrentTool as MoveToolV2).OnDeactivate();
            }
            //蒙版操作成组撤消
            canvas.CurrentTool.CommitChanges();
            // Rewriting the stencil, hiding the source layer and switching stenciling on are
            // grouped with AddComboRecord, so one undo reverses all of them. The
            // ModifyStencilUndoRecord is created before AlphaToStencil runs.
            List<UndoRecord> undos = new List<UndoRecord>();
            undos.Add(new ModifyStencilUndoRecord(canvas.Document));
            BitmapLayer bitmapLayer = canvas.Document.SelectedBitmapLayer;
            // The layer's alpha is written into the document stencil surface at the layer's
            // location.
            Stencil.AlphaToStencil(bitmapLayer.Surface, bitmapLayer.Location, canvas.Document.StencilSurface);
            undos.Add(this.layerPanel.HideSelectedLayer());
            // The toggle is recorded only when stenciling was off, so undo does not turn off a
            // stencil that was already on.
            if (!canvas.Workspace.StencilEnabled)
            {
                undos.Add(new ToggleStencilUndoRecord(canvas.Workspace));
                canvas.Workspace.StencilEnabled = true;
            }
            canvas.UndoManager.AddComboRecord(undos);
            canvas.Workspace.InvalidateAll();
            WorkspaceUpdate();
            layerPanel.FlushCurrentLayerBitmap();
            layerPanel.UpdateVisibility();

            // With the stencil now on, only turning it off is offered, matching
            // Workspace_StencilEnabledChanged.
            mainMenuCtrl.UseStencil.IsEnabled = true;
            mainMenuCtrl.CurLyrTransparentCreateItem.IsEnabled = false;
            mainMenuCtrl.CurLyrIntensityCreateItem.IsEnabled = false;
        }
        //依亮度创建蒙版
        private void menuItemStencilFromIntensity_Click(System.Object sender, System.EventArgs e)
        {
            // Same steps as menuItemStencilFromAlpha_Click, except the stencil is taken from pixel
            // intensity instead of alpha.
            if (canvas.Document.SelectedLayer is TextLayer)
            {
                if (DialogResult.Yes == MessageWindow.Show(Resources.TextNotEdit, Resources.MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    canvas.Document.SetCurrentLayerToBitmapLayer();
                }
                else
                {
                    return;
                }
            }
            stencilLayer = canvas.Document.SelectedLayer;
            stencilLayer.IsStencil = true;
            stencilLayer.Visible = true;
            //变换工具下使用蒙版时先退出变换工具
            if (canvas.CurrentTool is TransformTool)
            {
                (canvas.CurrentTool as TransformTool).ToolboxPanel.CurrentTool.IsChecked = true;
            }
            if (canvas.CurrentTool is MoveToolV2)
            {
                (canvas.CurrentTool as MoveToolV2).OnDeactivate();
            }
            //蒙版操作成组撤消
            canvas.CurrentTool.CommitChanges();
            List<UndoRecord> undos = new List<UndoRecord>();
            undos.Add(new ModifyStencilUndoRecord(canvas.Document));
            BitmapLayer bitmapLayer = canvas.Document.SelectedBitmapLayer;
            // IntensityToStencil replaces AlphaToStencil; everything else, including the combined
            // undo record, is the same.
            Stencil.IntensityToStencil(bitmapLayer.Surface, bitmapLayer.Location, canvas.Document.StencilSurface);
            undos.Add(this.layerPanel.HideSelectedLayer());
            if (!canvas.Workspace.StencilEnabled)
            {
                undos.Add(new ToggleStencilUndoRecord(canvas.Workspace));
                canvas.Workspace.StencilEnabled = true;
            }
            canvas.UndoManager.AddComboRecord(undos);
            canvas.Workspace.InvalidateAll();
            WorkspaceUpdate();
            layerPanel.FlushCurrentLayerBitmap();
            layerPanel.UpdateVisibility();
            mainMenuCtrl.UseStencil.IsEnabled = true;
            mainMenuCtrl.CurLyrTransparentCreateItem.IsEnabled = false;
            mainMenuCtrl.CurLyrIntensityCreateItem.IsEnabled = false;
        }
        //蒙版反转
        private void menuItemInvertStencil_Click(System.Object sender, System.EventArgs e)
        {
            // A single undo record is added before the stencil surface is inverted.
            canvas.UndoManager.AddRecord(new ModifyStencilUndoRecord(canvas.Document));
            Stencil.Invert(canvas.Document.StencilSurface);
            canvas.Workspace.InvalidateAll();
            WorkspaceUpdate();
            layerPanel.FlushCurrentLayerBitmap();
        }
        //效果菜单
        private void EffectMenuItem_Click(System.Object sender, System.EventArgs e)
        {
            // A text layer is converted to a bitmap first; if the user declines, the effect is
            // cancelled.
            if (canvas.Document.SelectedLayer is TextLayer)
            {
                if (DialogResult.Yes == MessageWindow.Show(Resources.TextNotEdit, Resources.MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    canvas.Document.SetCurrentLayerToBitmapLayer();
                }
                else
                {
                    return;
                }
            }
            // When CheckEditable returns false, the effect stops before any dialog opens.
            if (!canvas.Workspace.CheckEditable())
            {
                return;
            }
            // The effect is looked up from the clicked WPF menu item, so this handler must only be
            // attached to items built by BuildEffectMenuWPF.
            Effect effect = EffectManager.GetEffectFromMenuItemWPF((System.Windows.Controls.MenuItem)sender);

            canvas.CommitToolChanges();
            Workspace workspace = canvas.Workspace;
            // Floating move-tool content that is not a whole-layer move goes to
            // EffectOperationMove; everything else filters the layer directly.
            if (canvas.CurrentTool is MoveToolV2 && (canvas.CurrentTool as MoveToolV2).ContentSurface != null)
            {
                if (!(canvas.CurrentTool as MoveToolV2).IsMoveLayer)
                {
                    EffectOperationMove(effect, workspace);
                }
                else
                {
                    EffectOperation(effect, workspace);
                }
            }
            else
            {
                EffectOperation(effect, workspace);
            }
            this.layerPanel.FlushCurrentLayerBitmap();
        }
        private void EffectOperationMove(Effect effect, Workspace workspace)
        {

            // ms is an untouched copy of the floating content. Each preview applies the effect
            // from ms into ContentSurface, so repeated previews start from the same pixels instead
            // of compounding.
            MemorySurface ms = new MemorySurface((canvas.CurrentTool as MoveToolV2).ContentSurface);
            Rectangle bounds = workspace.Selection.Bounds;
            // The selection bounds are shifted by ZeroPoint, as in the flip handlers; only Width
            // and Height feed the effect rectangle.
            bounds.Location = new Point(bounds.X + canvas.Document.SelectedLayer.ZeroPoint.X, bounds.Y + canvas.Document.SelectedLayer.ZeroPoint.Y);
            // RunParameterDialog calls the lambda for the live preview and returns true when the
            // user confirms.
            bool result = effect.RunParameterDialog(this, (sender_, e_) =>
            {
                effect.Apply(ms, Point.Empty, (canvas.CurrentTool as MoveToolV2).ContentSurface, new Rectangle(0, 0,
                                                                                                bounds.Width, bounds.Height));
                (canvas.CurrentTool as MoveToolV2).UpdateBounds(bounds);
                workspace.Invalidate(bounds);
                workspace.Touch(workspace.Selection.Bounds);
                workspace.Update();
            });

            if (result == true)
            {
                // On OK, the filtered pixels are copied to msOld and the untouched copy is put
                // back for OnDeactivate. The filtered copy is then restored, and the edit is
                // closed with EndEdit(true) before the tool is activated again.
                MemorySurface msOld = new MemorySurface((canvas.CurrentTool as MoveToolV2).ContentSurface);
                (canvas.CurrentTool as MoveToolV2).ContentSurface = ms;
                (canvas.CurrentTool as MoveToolV2).UpdateBounds(bounds);
                (canvas.CurrentTool as MoveToolV2).OnDeactivate();
                (canvas.CurrentTool as MoveToolV2).ContentSurface = msOld;
                (canvas.CurrentTool as MoveToolV2).UpdateBounds(bounds);
                msOld.Dispose();
                msOld = null;

                workspace.BeginEdit();
                workspace.Invalidate(workspace.Selection.Bounds);
                workspace.Touch(workspace.Selection.Bounds);
                workspace.EndEdit(true);

                (canvas.CurrentTool as MoveToolV2).OnActivate();
                workspace.Update();
            }
            else
            {
                (canvas.CurrentTool as MoveToolV2).ContentSurface = ms;
                (canvas.CurrentTool as MoveToolV2).UpdateBounds(bounds);
                // On cancel, the untouched copy is put back as the content, and both the content
                // area and the selection area are repainted.
                workspace.Invalidate(bounds);
                workspace.Invalidate(workspace.Selection.Bounds);
                workspace.Update();
            }
            ms.Dispose();
            ms = null;

        }
        private void EffectOperation(Effect effect, Workspace workspace)
        {
            // BeginEdit opens before the dialog, so every preview and the final result belong to
            // one edit, closed by EndEdit on OK or by CancelEdit on cancel.
            workspace.BeginEdit();
            bool result = effect.RunParameterDialog(this, (sender_, e_) =>
            {
                // Each preview filters from OriginalSurface into WorkSurface, so previews never
                // build on each other. The area is the whole surface, or the selection shifted by
                // ZeroPoint.
                Rectangle bounds = workspace.WorkSurface.Bounds;
                if (!workspace.Selection.IsEmpty)
                {
                    workspace.Selection.SyncSelection();
                    bounds = workspace.Selection.Bounds;
                    bounds.Location = new Point(bounds.X + canvas.Document.SelectedLayer.ZeroPoint.X, bounds.Y + canvas.Document.SelectedLayer.ZeroPoint.Y);
                }
                //效果框实时预览是要把非选择区域也要显示出来，因为实时预览刷新频率是高的，图片数值的更新由imageControl控件处理
                if (workspace.Selection.IsEmpty)
                {
                    // Without a selection the whole surface is filtered, and Touch gets the area
                    // shifted back by ZeroPoint.
                    effect.Apply(workspace.OriginalSurface, Point.Empty, workspace.WorkSurface, bounds);
                    bounds.Location -= (Size)canvas.Document.SelectedLayer.ZeroPoint;
                    workspace.Touch(bounds);
                }
                else
                {
                    // With a selection, its mask limits the effect. If Mask is null nothing is
                    // applied, but the selection area is still touched.
                    if (workspace.Selection.Mask != null)
                    {
                        effect.Apply(workspace.OriginalSurface, Point.Empty,
                        workspace.WorkSurface, bounds, workspace.Selection.Mask.MaskSurface, workspace.Selection.Bounds);
                    }
                    workspace.Touch(workspace.Selection.Bounds);
                }
                workspace.Update();
            });

            if (result == true)
            {
                // With the move tool current, it is deactivated and the effect is applied once
                // more over the whole surface before the edit closes. Touch then gets the whole
                // surface, placed at minus ZeroPoint.
                if (canvas.CurrentTool is MoveToolV2)
                {
                    (canvas.CurrentTool as MoveToolV2).OnDeactivate();
                    workspace.Invalidate(workspace.WorkSurface.Bounds);
                    workspace.Update();
                    effect.Apply(workspace.OriginalSurface, Point.Empty, workspace.WorkSurface, workspace.WorkSurface.Bounds);
                    workspace.Touch(new Rectangle(Point.Empty - (Size)canvas.Document.SelectedLayer.ZeroPoint, workspace.WorkSurface.Size));
                }
                workspace.EndEdit();
                if (canvas.CurrentTool is MoveToolV2)
                {
                    (canvas.CurrentTool as MoveToolV2).OnActivate();
                }
            }
            else
            {
                // Cancel discards the edit and repaints the whole surface to remove the preview.
                workspace.CancelEdit();
                workspace.Invalidate(workspace.WorkSurface.Bounds);
                workspace.Update();
            }
        }
        //帮助菜单项
        private void menuItemHelp_Click(System.Object sender, System.EventArgs e)
        {
            // Opens the help file that matches the language setting; any other value falls back to
            // the default help file.
            switch (Settings.Default.Language)
            {
                case "zh-CN":
                    System.Diagnostics.Process.Start(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "CoolPaint_zh_CN.chm"));
                    break;
                case "zh-TW":
                    System.Diagnostics.Process.Start(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "CoolPaint_zh_TW.chm"));
                    break;
                case "en-US":
                    System.Diagnostics.Process.Start(Path.Combine(System.Windows.Forms.Application.StartupPath, "CoolPaint_en_US.chm"));
                    break;
                default:
                    System.Diagnostics.Process.Start(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "CoolPaint.chm"));
                    break;
            }
            
        }
        //语言菜单项
        private void LanguageItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            LanguageWindow languageWindow = new LanguageWindow();
            System.Windows.Interop.WindowInteropHelper inter = new System.Windows.Interop.WindowInteropHelper(languageWindow);
            inter.Owner = this.Handle;
            // The choice is only stored in the settings; nothing here reloads the interface.
            if (languageWindow.ShowDialog() == true)
            {
                Settings.Default.Language = languageWindow.languageString;
            }
        }
        //关于菜单项
        private void menuItemAbout_Click(System.Object sender, System.EventArgs e)
        {
            AboutWindow aboutWindow = new AboutWindow();
            System.Windows.Interop.WindowInteropHelper inter = new System.Windows.Interop.WindowInteropHelper(aboutWindow);
            inter.Owner = this.Handle;
            // The About window is modeless, unlike the resize and language dialogs.
            aboutWindow.Show();
        }
        private void ScaleNumber_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clicking the zoom figure resets the zoom to 100%.
            canvas.PaintWindow.Zoom = 100;
        }
        private void SubtractScale_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ZoomOut();
        }

        private void ZoomOut()
        {
            // Steps down to the previous multiple of 25 at or below 100%, and of 50 above it. So
            // 60 gives 50, 50 gives 25, 130 gives 100, and 150 gives 100.
            if (canvas.PaintWindow.Zoom <= 100)
            {
                if (canvas.PaintWindow.Zoom % 25 != 0)
                {
                    canvas.PaintWindow.Zoom -= canvas.PaintWindow.Zoom % 25;
                }
                else
                {
                    canvas.PaintWindow.Zoom -= 25;
                }
            }
            else
            {
                if (canvas.PaintWindow.Zoom % 50 != 0)
                {
                    canvas.PaintWindow.Zoom -= canvas.PaintWindow.Zoom % 50;
                }
                else
                {
                    canvas.PaintWindow.Zoom -= 50;
                }
            }
        }

        private void AddScale_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ZoomIn();
        }

        private void ZoomIn()
        {
            // Steps up to the next multiple of 25 below 100%, and of 50 from 100% on. So 60 gives
            // 75, 75 gives 100, 100 gives 150, and 130 gives 150.
            if (canvas.PaintWindow.Zoom < 100)
            {
                if ((canvas.PaintWindow.Zoom % 25) != 0)
                {
                    canvas.PaintWindow.Zoom += 25 - canvas.PaintWindow.Zoom % 25;
                }
                else
                {
                    canvas.PaintWindow.Zoom += 25;
                }
            }
            else
            {
                if ((canvas.PaintWindow.Zoom % 50) != 0)
                {
                    canvas.PaintWindow.Zoom += 50 - canvas.PaintWindow.Zoom % 50;
                }
                else
                {
                    canvas.PaintWindow.Zoom += 50;
                }
            }
        }
        private void IncBrushSize()
        {
            // Brush size steps by 1 below 10, then to the next multiple of 10, capped at 200. So 9
            // gives 10, 23 gives 30, 30 gives 40, 195 gives 200, and 200 stays 200.
            if (canvas.CurrentTool is PaintbrushTool)
            {
                float newValue = propertyCtrl.BrushSize;
                if (newValue < 10)
                {
                    newValue++;
                }
                else if (propertyCtrl.BrushSize >= 10)
                {
                    if ((newValue % 10) > 0)
                    {
                        newValue = Math.Min(200, (int)((newValue / 10.0f) + 1) * 10);//201,202,..209...最大只能上升至200
                    }
                    else
                    {
                        newValue = Math.Min(200, newValue += 10);//最大只能上升至200
                    }
                }
                propertyCtrl.BrushSize = newValue;
            }
        }
        private void DecBrushSize()
        {
            // Up to 10, size steps down by 1 to a minimum of 1; above 10, it drops to the previous
            // multiple of 10, never below 10. So 10 gives 9, 1 stays 1, 23 gives 20, 15 gives 10,
            // and 40 gives 30.
            if (canvas.CurrentTool is PaintbrushTool)
            {
                float newValue = propertyCtrl.BrushSize;
                if (newValue <= 10)
                {
                    newValue = Math.Max(1, newValue -= 1);
                }
                else if (propertyCtrl.BrushSize > 10)
                {
                    if ((newValue % 10) > 0)
                    {
                        newValue = Math.Max(10, (int)(newValue / 10.0f) * 10);//20,30,...
                    }
                    else
                    {
                        newValue = Math.Max(10, newValue -= 10);//最小只能将至10";
                    }

                }
                propertyCtrl.BrushSize =  newValue;
            }
        }
        private void IncBrushFlow()
        {
            // Same steps as IncBrushSize but for flow, capped at 100. So 5 gives 6, 47 gives 50,
            // 90 gives 100, and 100 stays 100.
            if (canvas.CurrentTool is PaintbrushTool)
            {
                double newValue = propertyCtrl.BrushFlow;
                if (newValue < 10)
                {
                    newValue++;
                }
                else if (propertyCtrl.BrushFlow >= 10)
                {
                    if ((newValue % 10) > 0)
                    {
                        newValue = Math.Min(100, (int)((newValue / 10) + 1) * 10);//101,102,..109...最大只能上升至100
                    }
                    else
                    {
                        newValue = Math.Min(100, newValue += 10);//最大只能上升至100
                    }
                }
                propertyCtrl.BrushFlow = newValue;
            }
        }
        private void DecBrushFlow()
        {
            // Same steps as DecBrushSize but for flow. So 10 gives 9, 55 gives 50, and 20 gives
            // 10.
            if (canvas.CurrentTool is PaintbrushTool)
            {
                double newValue = propertyCtrl.BrushFlow;
                if (newValue <= 10)
                {
                    newValue = Math.Max(1, newValue -= 1);
                }
                else if (propertyCtrl.BrushFlow > 10)
                {
                    if ((newValue % 10) > 0)
                    {
                        newValue = Math.Max(10, (int)(newValue / 10) * 10);//20,30,...
                    }
                    else
                    {
                        newValue = Math.Max(10, newValue -= 10);//最小只能将至10";
                    }

                }
                propertyCtrl.BrushFlow = newValue;
            }
        }

        private void RotateApp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Enters rotate mode: the hand button is checked and the menu gets mode 0. The paint
            // window is set to rotating, and the tool whose type is stored in the hand button's
            // Tag becomes current.
            toolBoxCtrl.Hand.IsChecked = true;
            mainMenuCtrl.IsRotateOrMove(0);
            canvas.PaintWindow.ClearOperateFlag();
            canvas.PaintWindow.IsRotating = true;
            canvas.CurrentTool = canvas.Tools.GetTool((Type)toolBoxCtrl.Hand.Tag);
        }

        private void RotateNumber_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clicking the angle figure resets the rotation to 0.
            canvas.PaintWindow.Rotation = 0;
        }

        private void MoveApp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Like RotateApp_Click, but passes mode 1 and sets panning instead of rotating, and it
            // does not change the tool.
            toolBoxCtrl.Hand.IsChecked = true;
            mainMenuCtrl.IsRotateOrMove(1);
            canvas.PaintWindow.ClearOperateFlag();
            canvas.PaintWindow.IsMoving = true;
        }
        private void miniSizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Minimizes the form, and the owned floating windows follow it.
            this.WindowState = FormWindowState.Minimized;
        }
        private void WindowItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WindowStateSet();
        }
        #endregion
        private void CheckBrushImages()
        {
            // Called from the constructor. Brush images and patterns are copied from the install's
            // Resources folder into the user's Documents folder only when the target folder does
            // not exist yet, so later changes there are kept.
            string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Brilator\CoolPaint\BrushImages");
            try
            {
                if(!Directory.Exists(filename))
                {
                    Directory.CreateDirectory(filename);
                    DirectoryInfo dirInfo = new DirectoryInfo(Path.Combine(Application.StartupPath, @"Resources\BrushImages\"));
                    FileInfo[] file = dirInfo.GetFiles();
                    // Copies only the top-level files; subfolders of BrushImages are not copied.
                    foreach (FileInfo f in file)
                    {
                        File.Copy(f.DirectoryName + "\\" + f.Name, filename + "\\" + f.Name);
                    }     
                }
               
            }
            catch (Exception)
            { 
            }	
            // The pattern folder is copied along with all its subfolders, while CustomPattern is
            // only created, empty; failures in either block are ignored.
            filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Brilator\CoolPaint\Pattern");
            string backupFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Brilator\CoolPaint\CustomPattern");
            try
            {
                if (!Directory.Exists(filename))
                {
                    Directory.CreateDirectory(filename);
                    CopyFolder(Path.Combine(Application.StartupPath, @"Resources\Pattern\"), filename);
                }
                if (!Directory.Exists(backupFilename))
                {
                    Directory.CreateDirectory(backupFilename);
                }
            }
            catch (Exception)
            {
            }
        }
        private void CopyFolder(string sourceFolder, string destFolder)
        {
            // Recursive copy: files first, then each subfolder into a folder of the same name.
            // File.Copy does not overwrite, so an existing file with the same name throws, and
            // CheckBrushImages swallows that.
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }

            // Copy Files
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                File.Copy(file, dest);
            }

            // Copy Sub folders
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest);
            }
        }
        private void WorkspaceUpdate()
        {
            canvas.Workspace.Update();
        }
        /// <summary>
        /// 窗口最大化/最小化改变，用于模拟标题栏双击事件和菜单项事件
        /// </summary>
        private void WindowStateSet()
        {
            // Toggles only between Normal and Maximized, with maximized always borderless. A
            // minimized form keeps its state, but the transform update and style steps still run.
            if (FormWindowState.Maximized == WindowState)
            {
                FormBorderStyle = FormBorderStyle.Sizable;
                WindowState = FormWindowState.Normal;
            }
            else if (WindowState == FormWindowState.Normal)
            {
                FormBorderStyle = FormBorderStyle.None;
                WindowState = FormWindowState.Maximized;
            }
            //解决最大化时，绘画点位置偏移的问题
            canvas.PaintWindow.UpdateTransformMatrices();
            // Repaints at once using the updated transforms.
            canvas.PaintWindow.InTimeInvalidate();
            // Re-applies the extra style bits after the border style has changed.
            EnableTaskBarMenu();
        }
        //设置各控件的位置
        private void SetToolsLoc()
        {
            //放缩100%为基础进行设置，因为标准分辨率96DPI为100%
            if (mainMenuCtrl != null)
            {
                // The floating windows are placed in WPF units, that is form pixels times 96/DPI.
                // At 144 DPI with Location.X at 300, the menu's Left is 300 × 96 / 144 + 10 = 210.
                mainMenuCtrl.Left = (float)Location.X * 96 / DPI + 10;
                if (FormWindowState.Maximized == WindowState)
                {
                    // The Top is the form's Bottom minus the canvas area's height, converted to
                    // WPF units, offset by -10 when maximized and by -20 otherwise.
                    mainMenuCtrl.Top = ((this.Bottom - documentViewContainer.Height) * 96 / DPI - 10 );
                }
                else
                {
                    mainMenuCtrl.Top = ((this.Bottom - documentViewContainer.Height) * 96 / DPI - 20);
                }
            }
            if (layerPanel != null)
            {
                // Right-aligned, so the panel's right edge sits 4 units inside the form's right
                // edge, using the inner layerWarp width.
                layerPanel.Left = (float)Location.X * 96 / DPI + this.Width * 96 / DPI - (float)layerPanel.layerWarp.Width - 4;
                if (FormWindowState.Maximized == WindowState)
                {
                    layerPanel.Top = ((this.Bottom - documentViewContainer.Height) * 96 / DPI + 5);
                }
                else
                {
                    layerPanel.Top = ((this.Bottom - documentViewContainer.Height) * 96 / DPI - 5);
                }
            }
            
            if (toolBoxCtrl != null)
            {
                toolBoxCtrl.Left = (float)Location.X * 96 / DPI + 10;
                // The tool box, tool options and colour picker are anchored to the form's bottom
                // by fixed offsets in WPF units; the tool options are centred by subtracting 265
                // from the form's midpoint.
                toolBoxCtrl.Top = (float)(this.Bottom * 96 / DPI - 626);
            }
            if (propertyCtrl != null)
            {
                propertyCtrl.Left = (float)(Location.X * 96 / DPI + this.Width * 96 / DPI / 2 - 265);
                propertyCtrl.Top = (float)(this.Bottom * 96 / DPI - 273);
            }
            if (colorPickerCtrl != null)
            {
                colorPickerCtrl.Left = (float)(Location.X * 96 / DPI + this.Width * 96 / DPI - 320);
                colorPickerCtrl.Top = (float)(this.Bottom * 96 / DPI - 300);
            }

            // The pattern window is placed only until MainForm_Shown sets HasInitPos.
            if (patternWindow != null && !patternWindow.HasInitPos)
            {
                patternWindow.Left = (float)(Location.X * 96 / DPI + this.Width * 96 / DPI - 360);
                patternWindow.Top = ((this.Bottom - documentViewContainer.Height) * 96 / DPI + 270);
            }
        }
        #region 隐藏或显示控件函数
        //显示所有控件
        private void ShowElehost()
        {
            mainMenuCtrl.Visibility = Visibility.Visible;
            toolBoxCtrl.Visibility = Visibility.Visible;
            propertyCtrl.Visibility = Visibility.Visible;
            colorPickerCtrl.Visibility = Visibility.Visible;
            // The pattern window is shown only if it is neither closed nor minimized; the other
            // five are always shown.
            if (patternWindow.IsClosedWindow == false && patternWindow.IsMin == false)
            {
                ShowOrHidePatternWindow(true);
            }
            layerPanel.Visibility = Visibility.Visible;
        }
        //通过最大最小化方式隐藏或显示各控件
        private void MinMaxAllElehost()
        {
            // Skipped while any mouse button is down, and also whenever the main menu is hidden,
            // as it is after HideAllElehost.
            if (Control.MouseButtons != MouseButtons.Left && Control.MouseButtons != MouseButtons.Right && Control.MouseButtons != MouseButtons.Middle)
                if (mainMenuCtrl.Visibility == Visibility.Visible)
                {
                    bool hasMin = false;
                    // A panel at ScaleX 1 is full size. Its MinStory is started and skipped to the
                    // end, so it shrinks at once without animating.
                    if (((ScaleTransform)mainMenuCtrl.mainMenuCtrl.RenderTransform).ScaleX == 1)
                    {
                        mainMenuCtrl.MinStory.Begin();
                        mainMenuCtrl.MinStory.SkipToFill();
                        hasMin = true;
                    }
                    if (((ScaleTransform)layerPanel.AllLayerPanel.RenderTransform).ScaleX == 1)
                    {
                        layerPanel.MinStory.Begin();
                        layerPanel.MinStory.SkipToFill();
                        hasMin = true;
                    }
                    if (((ScaleTransform)toolBoxCtrl.ToolBoxPanel.RenderTransform).ScaleX == 1)
                    {
                        toolBoxCtrl.MinStory.Begin();
                        toolBoxCtrl.MinStory.SkipToFill();
                        hasMin = true;
                    }
                    if (((ScaleTransform)propertyCtrl.PropertyPanel.RenderTransform).ScaleX == 1)
                    {
                        propertyCtrl.MinStory.Begin();
                        propertyCtrl.MinStory.SkipToFill();
                        hasMin = true;
                    }
                    if (((ScaleTransform)colorPickerCtrl.AllColorPicker.RenderTransform).ScaleX == 1)
                    {
                        colorPickerCtrl.MinStory.Begin(colorPickerCtrl.AllColorPicker);
                        colorPickerCtrl.MinStory.SkipToFill(colorPickerCtrl.AllColorPicker);
                        hasMin = true;
                    }
                    // The pattern window has no storyboard; it is hidden and marked IsMin instead.
                    if (patternWindow.IsClosedWindow == false && patternWindow.Visibility == Visibility.Visible)
                    {
                        patternWindow.Visibility = Visibility.Hidden;
                        patternWindow.IsMin = true;
                        hasMin = true;
                    }

                    // If nothing was full size, every window is restored, so repeated presses of
                    // Space alternate between shrinking and restoring.
                    if (hasMin == false)
                    {
                        mainMenuCtrl.MaxStory.Begin();
                        layerPanel.MaxStory.Begin();
                        toolBoxCtrl.MaxStory.Begin();
                        propertyCtrl.MaxStory.Begin();
                        colorPickerCtrl.MaxStory.Begin();
                        mainMenuCtrl.MaxStory.SkipToFill();
                        layerPanel.MaxStory.SkipToFill();
                        toolBoxCtrl.MaxStory.SkipToFill();
                        propertyCtrl.MaxStory.SkipToFill();
                        colorPickerCtrl.MaxStory.SkipToFill();

                        if (patternWindow.IsClosedWindow == false && patternWindow.Visibility == Visibility.Hidden)
                        {
                            patternWindow.Visibility = Visibility.Visible;
                            patternWindow.IsMin = false;
                        }
                    }
                }
        }
        #endregion
        /// <summary>
        /// 异步检测新版本
        /// </summary>
        private void CallCheckVersion()
        {//打开程序后，后台进行检测版本信息
            // Runs on the UI thread after Load. The native library is initialized with the install
            // path, ending in a backslash.
            HC_Init(Application.StartupPath + @"\");

            // The product identifier sent with the check depends on the edition.
            String curVersion = "CoolPaint ";
            if (sv == SoftwareVersion.OEM)
            {
                curVersion = "Coolpaint_OEM_SyvoMex";
            }
            if (sv == SoftwareVersion.STD)
            {
                curVersion = "Coolpaint_Standard";
            }
            if (sv == SoftwareVersion.DEMO)
            {
                curVersion = "Coolpaint_Basic";
            }

            Version v = new Version(Application.ProductVersion);
            string version = string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build);

            // Output buffers of 1024 characters each, for the native call to fill.
            StringBuilder topVersion = new StringBuilder(1024);
            StringBuilder downloadUrl = new StringBuilder(1024);
            StringBuilder fileName = new StringBuilder(1024);
            StringBuilder fileSize = new StringBuilder(1024);
            StringBuilder checkSum = new StringBuilder(1024);

            hcd = new BrilatorCloud_CheckVersion_delegate(HC_CheckVersion);
            AsyncCallback acd = new AsyncCallback(CallBackCheckVersion);
            // BeginInvoke on the delegate runs the native check on a thread-pool thread, so the UI
            // does not wait for it. CallBackCheckVersion runs on that same thread once the check
            // finishes.
            hcd.BeginInvoke(curVersion,version, topVersion, downloadUrl, fileName, fileSize, checkSum, acd, null);
        }
        /// <summary>
        /// 回调函数
        /// </summary>
        private void CallBackCheckVersion(IAsyncResult ar)
        {
            // Runs on a worker thread, so it must not touch windows directly.
            bool isSetting = Settings.Default.IsPopUpUpdate;

            // EndInvoke returns the native result. A positive value means a newer version exists,
            // and the prompt is shown only if the user setting allows it.
            int retVal = hcd.EndInvoke(ar);
            if (retVal > 0)//有更新
            {
                if (isSetting)//设置页面是否需要提醒
                {
                    // Control.BeginInvoke moves ShowUpdate onto the UI thread.
                    BeginInvoke(new delegateOpenCL(this.ShowUpdate));
                }
            }
        }
        /// <summary>
        /// 显示更新提示窗口
        /// </summary>
        private void ShowUpdate()
        {
                    // Modeless update prompt owned by the form.
                    IsUpdateWindow IsUpdate = new IsUpdateWindow();
                    System.Windows.Interop.WindowInteropHelper inter = new System.Windows.Interop.WindowInteropHelper(IsUpdate);
                    inter.Owner = this.Handle;
                    IsUpdate.Show();
        }
        #region EnableTaskBarMenu
        private void EnableTaskBarMenu()
        {
            int WS_SYSMENU = 0x00080000;
            int WS_MINIMIZEBOX = 0x00020000;
            // Reads the window style at index -16, ORs in the system-menu and minimize-box bits
            // and writes it back, so the borderless maximized window still keeps both.
            int style = GetWindowLong(new HandleRef(this, this.Handle), -16);
            SetWindowLong(new HandleRef(this, this.Handle), -16, style | WS_SYSMENU | WS_MINIMIZEBOX);
        }
        #endregion
        private void MainForm_Deactivate(object sender, EventArgs e)
        {
            // When the form loses activation, the combine modes are reset and the selection update
            // timer is stopped, because key releases that happen in another window do not reach
            // OnKeyUp.
            if (canvas.Workspace.Selection.Visible && !canvas.Workspace.Selection.IsEmpty)
            {
                canvas.Workspace.Selection.IsAdd = false;
                canvas.Workspace.Selection.IsSubstract = false;
                canvas.Workspace.Selection.IsXOR = false;
                canvas.PaintWindow.SelectionUpdateTimer.Stop();
            }
        }
        public void ShowSelection()
        {
            // Turns the held-key flags from ProcessKeyDown into a combine mode for the next
            // selection: both keys give XOR, Alt gives subtract, and Shift gives add. Each flag
            // that is used is cleared, and the timer restarts whenever a selection exists.
            if (!canvas.Workspace.Selection.IsEmpty)
            {
                if (isNotAltUp && isNotShiftUp)
                {
                    canvas.Workspace.Selection.IsXOR = true;
                    canvas.Workspace.Selection.IsAdd = false;
                    canvas.Workspace.Selection.IsSubstract = false;
                    isNotShiftUp = false;
                    isNotAltUp = false;
                }
                else if (isNotAltUp)
                {
                    canvas.Workspace.Selection.IsSubstract = true;
                    canvas.Workspace.Selection.IsXOR = false;
                    canvas.Workspace.Selection.IsAdd = false;
                    isNotAltUp = false;
                }
                else if (isNotShiftUp)
                {
                    canvas.Workspace.Selection.IsXOR = false;
                    canvas.Workspace.Selection.IsAdd = true;
                    canvas.Workspace.Selection.IsSubstract = false;
                    isNotShiftUp = false;
                }
                canvas.PaintWindow.SelectionUpdateTimer.Start();
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer components; the canvas is disposed separately in
            // MainForm_FormClosing.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout that builds the two context menus and the canvas container.
        /// AutoScaleMode None is why the constructor scales by DPI itself, and KeyPreview true lets
        /// the form see key events, OnKeyUp included, before the focused control.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.SelectionMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.CutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CopyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PasteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DeleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.StrokeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CropToSelectionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.Export2FileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Export2ImageBrushMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.DeselectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.documentViewContainer = new MyLib.Pix32.UI.DocumentViewContainer();
            this.CurveToolMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ConvertToSelectionItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ConvertToStrokeItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SelectionMenuStrip.SuspendLayout();
            this.CurveToolMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // SelectionMenuStrip
            // 
            this.SelectionMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CutMenuItem,
            this.CopyMenuItem,
            this.PasteMenuItem,
            this.DeleteMenuItem,
            this.toolStripSeparator1,
            this.StrokeMenuItem,
            this.CropToSelectionMenuItem,
            this.toolStripSeparator6,
            this.Export2FileMenuItem,
            this.Export2ImageBrushMenuItem,
            this.toolStripSeparator2,
            this.DeselectMenuItem});
            this.SelectionMenuStrip.Name = "SelectionMenuStrip";
            resources.ApplyResources(this.SelectionMenuStrip, "SelectionMenuStrip");
            // 
            // CutMenuItem
            // 
            this.CutMenuItem.Name = "CutMenuItem";
            resources.ApplyResources(this.CutMenuItem, "CutMenuItem");
            // 
            // CopyMenuItem
            // 
            this.CopyMenuItem.Name = "CopyMenuItem";
            resources.ApplyResources(this.CopyMenuItem, "CopyMenuItem");
            // 
            // PasteMenuItem
            // 
            this.PasteMenuItem.Name = "PasteMenuItem";
            resources.ApplyResources(this.PasteMenuItem, "PasteMenuItem");
            // 
            // DeleteMenuItem
            // 
            this.DeleteMenuItem.Name = "DeleteMenuItem";
            resources.ApplyResources(this.DeleteMenuItem, "DeleteMenuItem");
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // StrokeMenuItem
            // 
            this.StrokeMenuItem.Name = "StrokeMenuItem";
            resources.ApplyResources(this.StrokeMenuItem, "StrokeMenuItem");
            // 
            // CropToSelectionMenuItem
            // 
            this.CropToSelectionMenuItem.Name = "CropToSelectionMenuItem";
            resources.ApplyResources(this.CropToSelectionMenuItem, "CropToSelectionMenuItem");
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            // 
            // Export2FileMenuItem
            // 
            this.Export2FileMenuItem.Name = "Export2FileMenuItem";
            resources.ApplyResources(this.Export2FileMenuItem, "Export2FileMenuItem");
            // 
            // Export2ImageBrushMenuItem
            // 
            this.Export2ImageBrushMenuItem.Name = "Export2ImageBrushMenuItem";
            resources.ApplyResources(this.Export2ImageBrushMenuItem, "Export2ImageBrushMenuItem");
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // DeselectMenuItem
            // 
            this.DeselectMenuItem.Name = "DeselectMenuItem";
            resources.ApplyResources(this.DeselectMenuItem, "DeselectMenuItem");
            // 
            // documentViewContainer
            // 
            this.documentViewContainer.ContentControl = null;
            resources.ApplyResources(this.documentViewContainer, "documentViewContainer");
            this.documentViewContainer.IsAllowMove = false;
            this.documentViewContainer.Name = "documentViewContainer";
            // 
            // CurveToolMenuStrip
            // 
            this.CurveToolMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ConvertToSelectionItem,
            this.ConvertToStrokeItem});
            this.CurveToolMenuStrip.Name = "curveToolMenuStrip";
            resources.ApplyResources(this.CurveToolMenuStrip, "CurveToolMenuStrip");
            // 
            // ConvertToSelectionItem
            // 
            this.ConvertToSelectionItem.Name = "ConvertToSelectionItem";
            resources.ApplyResources(this.ConvertToSelectionItem, "ConvertToSelectionItem");
            // 
            // ConvertToStrokeItem
            // 
            this.ConvertToStrokeItem.Name = "ConvertToStrokeItem";
            resources.ApplyResources(this.ConvertToStrokeItem, "ConvertToStrokeItem");
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.documentViewContainer);
            this.DoubleBuffered = true;
            this.KeyPreview = true;
            this.Name = "MainForm";
            this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.LocationChanged += new System.EventHandler(this.MainForm_LocationChanged);
            this.SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
            this.SelectionMenuStrip.ResumeLayout(false);
            this.CurveToolMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #region 右键菜单控件声明
        /// <summary>
        /// Hosts the canvas's paint window; its height sets the layer panel limits and feeds into
        /// window placement.
        /// </summary>
        private DocumentViewContainer documentViewContainer;
        /// <summary>
        /// Selection context menu, opened and closed by PaintWindow_MouseDown.
        /// </summary>
        private ContextMenuStrip SelectionMenuStrip;
        private ToolStripMenuItem CutMenuItem;
        private ToolStripMenuItem CopyMenuItem;
        private ToolStripMenuItem PasteMenuItem;
        private ToolStripMenuItem DeleteMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem CropToSelectionMenuItem;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem DeselectMenuItem;
        private ToolStripMenuItem Export2FileMenuItem;
        private ToolStripMenuItem Export2ImageBrushMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// Context menu for the curve tool, toggled by right clicks while that tool is current.
        /// </summary>
        private ContextMenuStrip CurveToolMenuStrip;
        #endregion

    }
}
