/*
 * Code-behind for a WPF window that serves as the painter's main menu bar and is owned by the
 * WinForms MainForm. Clicking a top item opens its Popup submenu. Once any popup is open, moving
 * the mouse over another top item switches to that item's popup, and clicking one of the listed
 * popup entries closes its popup by walking up the logical tree. Key presses are turned into
 * WinForms Keys and passed to the owner's ProcessKeyDown, and activating the window asks the owner
 * to show its selection, so both depend on the window's owner handle being MainForm. The
 * constructor trims items according to MainForm.sv, and MenuRegion reports the menu's desktop area
 * in device pixels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Interop;
using System.Drawing;
using Brilator.Painter.Framework;
using MyLib;
using Brilator.Painter.Properties;
using Microsoft.VisualBasic;
using Point = System.Windows.Point;
using Keys = System.Windows.Forms.Keys;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// MenuCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class MenuCtrl : System.Windows.Window
    {
        private Framework.Canvas mainCanvas;

        /// <summary>
        /// Builds the menu's area in device pixels. Fixed offsets of 10 and 28 are added to the
        /// window's Left and Top, then each WPF unit (1/96 inch) is scaled by MainForm.DPI / 96.
        /// For example, at DPI 144 with Left 100 and Top 50 the rectangle starts at (110·1.5,
        /// 78·1.5) = (165, 117). Every read builds a new GDI+ Region, which the caller then owns.
        /// </summary>
        public Region MenuRegion
        {
            get
            {
                Region region = new Region();
                // A newly constructed Region is infinite, so it is emptied first; the Union then
                // leaves exactly one rectangle.
                region.MakeEmpty();
                // When MinisizeMenu's horizontal scale differs from 1, the full bar's width is
                // used and 56 is taken off its height; otherwise MinisizeMenu's own size is used.
                if (MinisizeMenu.RenderTransform.Value.M11 != 1)//缩小的时候遮罩有影响
                {
                    region.Union(new RectangleF((float)(Left+10) * MainForm.DPI / 96,
                    (float)(Top + 28) * MainForm.DPI / 96,
                    (float)mainMenuCtrl.ActualWidth * MainForm.DPI / 96,
                    (float)(mainMenuCtrl.ActualHeight - 56) * MainForm.DPI / 96));
                }
                else 
                {
                    region.Union(new RectangleF((float)(Left + 10) * MainForm.DPI / 96,
                        (float)(Top + 28) * MainForm.DPI / 96,
                        (float)MinisizeMenu.ActualWidth * MainForm.DPI / 96,
                        (float)MinisizeMenu.ActualHeight * MainForm.DPI / 96));
                }
                return region;
            }
        }
        /// <summary>
        /// Passes the stored Framework.Canvas reference through unchanged; the setter does no
        /// checks, so it may hold null.
        /// </summary>
        public Framework.Canvas MainCanvas
        {
            get { return mainCanvas; }
            set { mainCanvas = value; }
        }

        /// <summary>
        /// Turns the WPF key press into WinForms Keys and hands it to the owner MainForm, so
        /// shortcuts still work while this menu window has focus. MainForm also hooks it to the
        /// tool box, tool options and colour windows, which share this owner.
        /// </summary>
        internal void menuWrap_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // Only one modifier is reported, checked in the order Ctrl, then Alt, then Shift. With
            // Ctrl+Shift held, Control is sent with ShiftKey and the key, as MainForm's own keys are.
            Keys key1 = Keys.None;
            Keys key2 = Keys.None;
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                key1 = Keys.Control;
            else if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                key1 = Keys.Alt;
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                key1 = Keys.ShiftKey;
            else
                key1 = Keys.None;
            // While Alt is held, WPF puts Key.System in e.Key and the real key in e.SystemKey, so
            // Alt+F4 and the modifier keys themselves are read here; the Ctrl keys leave key2 at
            // None.
            switch (e.SystemKey)
            {
                case Key.F4:
                    key2 = Keys.F4;
                    break;

                case Key.LeftShift:
                case Key.RightShift:
                    key2 = Keys.ShiftKey;
                    break;

                case Key.LeftAlt:
                case Key.RightAlt:
                    key2 = Keys.Alt;
                    break;

                case Key.LeftCtrl:
                case Key.RightCtrl:
                    break;
            }
            // Only the keys listed here are mapped; any other key leaves key2 as the first switch
            // set it. With Alt held, e.Key is Key.System and matches no case, so Alt+F4 reaches
            // MainForm as (Alt, F4).
            switch (e.Key)
            {
                case Key.Left:
                    key2 = Keys.Left;
                    break;

                case Key.Up:
                    key2 = Keys.Up;
                    break;

                case Key.Right:
                    key2 = Keys.Right;
                    break;

                case Key.Down:
                    key2 = Keys.Down;
                    break;

                case Key.Space:
                    key2 = Keys.Space;
                    break;

                case Key.Return:
                    key2 = Keys.Return;
                    break;

                case Key.Back:
                    key2 = Keys.Back;
                    break;

                case Key.N:
                    key2 = Keys.N;
                    break;

                case Key.O:
                    key2 = Keys.O;
                    break;

                case Key.S:
                    key2 = Keys.S;
                    break;

                case Key.Q:
                    key2 = Keys.Q;
                    break;

                case Key.Z:
                    key2 = Keys.Z;
                    break;

                case Key.Y:
                    key2 = Keys.Y;
                    break;

                case Key.X:
                    key2 = Keys.X;
                    break;

                case Key.C:
                    key2 = Keys.C;
                    break;

                case Key.V:
                    key2 = Keys.V;
                    break;

                case Key.A:
                    key2 = Keys.A;
                    break;

                case Key.D:
                    key2 = Keys.D;
                    break;

                case Key.I:
                    key2 = Keys.I;
                    break;

                case Key.T:
                    key2 = Keys.T;
                    break;

                case Key.E:
                    key2 = Keys.E;
                    break;

                case Key.L:
                    key2 = Keys.L;
                    break;

                case Key.OemMinus:
                    key2 = Keys.OemMinus;
                    break;

                case Key.OemPlus:
                    key2 = Keys.Oemplus;
                    break;

                case Key.Oem4:
                    key2 = Keys.OemOpenBrackets;
                    break;

                case Key.Oem6:
                    key2 = Keys.OemCloseBrackets;
                    break;

                default:
                    break;
            }
            // The owner handle is turned back into the WinForms MainForm, which only works when
            // this window's owner was set to MainForm's handle.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            MainForm form = System.Windows.Forms.Control.FromHandle(helper.Owner) as MainForm;

            // Ctrl+Shift with a mapped key sends three keys, so Ctrl+Shift+Z becomes (Control,
            // ShiftKey, Z). Every other case sends key1 and key2 with an empty extra-keys array,
            // so plain Space becomes (None, Space).
            if (key1 == Keys.Control && key2 != Keys.None && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                form.ProcessKeyDown(key1, Keys.ShiftKey, key2);
            else
                form.ProcessKeyDown(key1, key2, new Keys[] { });
            // Every key is marked handled, mapped or not, so no control inside this window also
            // acts on it.
            e.Handled = true;
        }

        /// <summary>
        /// PopMenuClick runs right after InitializeComponent because it needs the named items the
        /// XAML creates. OEM and STD get a 650-wide bar and DEMO a 600-wide one, with the grid 20
        /// wider in each case. Any other version keeps the XAML sizes and all its items.
        /// </summary>
        public MenuCtrl()
        {
            InitializeComponent();
            PopMenuClick();
            if (MainForm.sv == SoftwareVersion.OEM || MainForm.sv == SoftwareVersion.STD)
            {
                this.mainMenuCtrl.Width = 650;
                this.MenuGird.Width = 670;
                OEMDefault();
            }
            else if (MainForm.sv == SoftwareVersion.DEMO)
            {
                this.mainMenuCtrl.Width = 600;
                this.MenuGird.Width = 620;
                DEMOefault();
            }
        }
        /// <summary>
        /// OEM版默认值
        /// </summary>
        private void OEMDefault()
        {
            // Hides the perspective transform entry and the Canvas and Stencil top items.
            // Collapsed items are never laid out, so their ActualWidth stays 0, the hover test in
            // OpenPopupMenu cannot hit them, and their popups stay closed.
            PerspectiveTransformToolItem.IsEnabled = false;
            PerspectiveTransformToolItem.Visibility = System.Windows.Visibility.Collapsed;
            CanvasItem.Visibility = System.Windows.Visibility.Collapsed;
            StencilItem.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// DEMO版默认值
        /// </summary>
        private void DEMOefault()
        {
            // Hides everything OEMDefault hides, plus the Effect top item, the select-inverse,
            // transform and flip entries, and their separator.
            PerspectiveTransformToolItem.IsEnabled = false;
            PerspectiveTransformToolItem.Visibility = System.Windows.Visibility.Collapsed;
            CanvasItem.Visibility = System.Windows.Visibility.Collapsed;
            StencilItem.Visibility = System.Windows.Visibility.Collapsed;
            EffectItem.Visibility = Visibility.Collapsed;

            SelectInverseItem.IsEnabled = false;
            SelectInverseItem.Visibility = System.Windows.Visibility.Collapsed;

            TransformToolItem.IsEnabled = false;
            TransformToolItem.Visibility = System.Windows.Visibility.Collapsed;

            FlipHorizontalItem.IsEnabled = false;
            FlipHorizontalItem.Visibility = System.Windows.Visibility.Collapsed;

            FlipVerticalItem.IsEnabled = false;
            FlipVerticalItem.Visibility = System.Windows.Visibility.Collapsed;

            TransSeparator.Visibility = System.Windows.Visibility.Collapsed;
        }
        private void FileItem_Click(object sender, RoutedEventArgs e)
        {
            // A click is the only way to open the first popup; after that IsHasOpenPopup is true
            // and hovering other top items switches popups.
            this.FileMenu.IsOpen = true;
           
        }
        private void EditMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.EditMenu.IsOpen = true;
        }
        /// <summary>
        /// Runs on every pointer move over the grid. The six top items switch popups only while one
        /// is already open, and hovering LogoApp or UndoItem closes them all.
        /// </summary>
        private void MenuGird_MouseMove(object sender, MouseEventArgs e)
        {
            Point p = e.GetPosition(MenuGird);
            OpenPopupMenu(p, this.FileItem, this.FileMenu);
            OpenPopupMenu(p, this.EditMenuItem, this.EditMenu);
            OpenPopupMenu(p, this.CanvasItem, this.CanvasMenu);
            OpenPopupMenu(p, this.StencilItem, this.StencilMenu);
            OpenPopupMenu(p, this.MenuHelpItem, this.HelpMenu);
            OpenPopupMenu(p, this.EffectItem, this.EffectMenu);
            GetFocusOfMenu(p, this.LogoApp);
            GetFocusOfMenu(p, this.UndoItem);
        }
        private void GetFocusOfMenu(Point theMousePoint, MenuItem menuItem)
        {
            // The item's top-left corner is mapped into MenuGird coordinates so it can be compared
            // with the pointer position, which is taken relative to the same grid. The tests are
            // strict, so a point on the item's edge counts as outside.
            GeneralTransform menuItemTransform = menuItem.TransformToVisual(MenuGird);
            Point menuItemPoint = menuItemTransform.Transform(new Point(0, 0));
            if (theMousePoint.X > menuItemPoint.X && theMousePoint.X < menuItemPoint.X + menuItem.ActualWidth &&
            theMousePoint.Y > menuItemPoint.Y && theMousePoint.Y < menuItemPoint.Y + menuItem.ActualHeight)
            {
                // Nothing receives focus here: when the pointer is over the item and any popup is
                // open, all six popups are closed.
                if (this.EditMenu.IsOpen == true || this.FileMenu.IsOpen == true || this.CanvasMenu.IsOpen == true
                    || this.StencilMenu.IsOpen == true || this.HelpMenu.IsOpen == true || this.EffectMenu.IsOpen == true) 
                {
                    this.EditMenu.IsOpen = this.FileMenu.IsOpen = this.CanvasMenu.IsOpen = this.StencilMenu.IsOpen = this.HelpMenu.IsOpen = this.EffectMenu.IsOpen = false;
                }
            }
        }
        private void OpenPopupMenu( Point theMousePoint, MenuItem menuItem, Popup popupMenu)
        {
            GeneralTransform menuItemTransform = menuItem.TransformToVisual(MenuGird);
            Point menuItemPoint = menuItemTransform.Transform(new Point(0, 0));
            // IsHasOpenPopup gates the switch, so hovering alone never opens the first popup. For
            // example, with FileMenu open and the pointer moving onto EditMenuItem, FileMenu and
            // the rest are closed and EditMenu is opened.
            if (theMousePoint.X > menuItemPoint.X && theMousePoint.X < menuItemPoint.X + menuItem.ActualWidth &&
            theMousePoint.Y > menuItemPoint.Y && theMousePoint.Y < menuItemPoint.Y + menuItem.ActualHeight && IsHasOpenPopup() == true)
            {
                // Closing the others first leaves at most one of the six popups open after a
                // switch.
                ClosePopup(popupMenu);
                popupMenu.IsOpen = true;
            }
        }
        private void ClosePopup(Popup popupMenu)
        {
            // Popups are matched by Name, so each of the six must have a distinct Name. The popup
            // passed in is left as it is and every other one is closed.
            if (this.EditMenu.Name != popupMenu.Name)
            {
                this.EditMenu.IsOpen = false;
            }
            if (this.FileMenu.Name != popupMenu.Name)
            {
                FileMenu.IsOpen = false;
            }
            if (this.CanvasMenu.Name != popupMenu.Name)
            {
                this.CanvasMenu.IsOpen = false;
            }
            if (this.StencilMenu.Name != popupMenu.Name)
            {
                this.StencilMenu.IsOpen = false;
            }
            if (this.HelpMenu.Name != popupMenu.Name)
            {
                this.HelpMenu.IsOpen = false;
            }
            if (this.EffectMenu.Name != popupMenu.Name)
            {
                this.EffectMenu.IsOpen = false;
            }
        }
        /// <summary>
        /// Each listed entry closes its enclosing popup after a click. This must run only once,
        /// because a second call would attach the handler twice.
        /// </summary>
        private void PopMenuClick()
        {
            NewItem.Click += new RoutedEventHandler(PopMenuClose);
            SaveItem.Click += new RoutedEventHandler(PopMenuClose);
            EditUndoItem.Click += new RoutedEventHandler(PopMenuClose);
            EditRedoItem.Click += new RoutedEventHandler(PopMenuClose);
            CutItem.Click += new RoutedEventHandler(PopMenuClose);
            CopyItem.Click += new RoutedEventHandler(PopMenuClose);
            PasteItem.Click += new RoutedEventHandler(PopMenuClose);
            ClearItem.Click += new RoutedEventHandler(PopMenuClose);
            SelectAllItem.Click += new RoutedEventHandler(PopMenuClose);
            SelectInverseItem.Click += new RoutedEventHandler(PopMenuClose);
            TransformToolItem.Click += new RoutedEventHandler(PopMenuClose);
            PerspectiveTransformToolItem.Click += new RoutedEventHandler(PopMenuClose);
            DeselectItem.Click += new RoutedEventHandler(PopMenuClose);
            FlipHorizontalItem.Click += new RoutedEventHandler(PopMenuClose);
            FlipVerticalItem.Click += new RoutedEventHandler(PopMenuClose);
            CropToSelectionItem.Click += new RoutedEventHandler(PopMenuClose);
            ResetPaperTextureItem.Click += new RoutedEventHandler(PopMenuClose);
            UseStencil.Click += new RoutedEventHandler(PopMenuClose);
            CurLyrTransparentCreateItem.Click += new RoutedEventHandler(PopMenuClose);
            CurLyrIntensityCreateItem.Click += new RoutedEventHandler(PopMenuClose);
            InvertStencilItem.Click += new RoutedEventHandler(PopMenuClose);
           
        }
        private void PopMenuClose(object sender, RoutedEventArgs e)
        {
            // The sender is cast to MenuItem, so only MenuItems may be wired to this handler; the
            // Popup is found by walking the item's logical parents.
            Popup thePopupMenu = FindUpVisualTree<Popup>((MenuItem)sender);
            thePopupMenu.IsOpen = false;
        }
        /// <summary>
        /// Parents come from LogicalTreeHelper, not VisualTreeHelper. The start node itself is
        /// checked first, and the type must match exactly, so a subclass of T is passed over. The
        /// result is null once the walk runs out of parents.
        /// </summary>
        public static T FindUpVisualTree<T>(DependencyObject initial) where T : DependencyObject
        {
            DependencyObject current = initial;
            while (current != null && current.GetType() != typeof(T))
            {
                current = LogicalTreeHelper.GetParent(current);
            }
            return current as T;
        }
        private Boolean IsHasOpenPopup()
        {
            // True while any of the six popups is open; OpenPopupMenu uses this as its switch
            // condition.
            return (this.EditMenu.IsOpen || this.FileMenu.IsOpen || this.CanvasMenu.IsOpen || this.StencilMenu.IsOpen || this.HelpMenu.IsOpen || this.EffectMenu.IsOpen);
        }

        private void FileMenu_Closed(object sender, EventArgs e)
        {

        }
        private void CanvasItem_Click(object sender, RoutedEventArgs e)
        {
            this.CanvasMenu.IsOpen = true;
        }
        private void StencilItem_Click(object sender, RoutedEventArgs e)
        {
            this.StencilMenu.IsOpen = true;
        }
        private void MenuHelpItem_Click(object sender, RoutedEventArgs e)
        {
            this.HelpMenu.IsOpen = true;
        }
        private void EffectItem_Click(object sender, RoutedEventArgs e)
        {
            this.EffectMenu.IsOpen = true;
        }
        private void menuWrap_MouseLeave(object sender, MouseEventArgs e)
        {
        }
        private void UndoItem_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The null check skips the swap while either image field is still unset. When enabled,
            // UndoImage is shown and UndoImageDisable hidden; when disabled, the two are swapped.
            if (this.UndoImage != null && this.UndoImageDisable != null)
            {
                if (this.UndoItem.IsEnabled)
                {
                    this.UndoImage.Visibility = System.Windows.Visibility.Visible;
                    this.UndoImageDisable.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.UndoImage.Visibility = System.Windows.Visibility.Collapsed;
                    this.UndoImageDisable.Visibility = System.Windows.Visibility.Visible;
                }
            }

        }
        private void RedoItem_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Same swap as for Undo, using RedoImage and RedoImageDisable.
            if (this.RedoImage != null && this.RedoImageDisable != null)
            {
                if (this.RedoItem.IsEnabled)
                {
                    this.RedoImage.Visibility = System.Windows.Visibility.Visible;
                    this.RedoImageDisable.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.RedoImage.Visibility = System.Windows.Visibility.Collapsed;
                    this.RedoImageDisable.Visibility = System.Windows.Visibility.Visible;
                }
            }

        }
        /// <summary>
        /// Keeps RotateApp and MoveApp mutually exclusive: 0 checks rotate, 1 checks move, and any
        /// other value, for example -1, unchecks both.
        /// </summary>
        public void IsRotateOrMove(int toolType)
        {
            switch (toolType)
            {
                case 0:
                    this.RotateApp.IsChecked = true;
                    this.MoveApp.IsChecked = false;
                    break;
                case 1:
                    this.RotateApp.IsChecked = false;
                    this.MoveApp.IsChecked = true;
                    break;
                default:
                    this.RotateApp.IsChecked = false;
                    this.MoveApp.IsChecked = false;
                    break;
            }
           
        }

       
        /// <summary>
        /// Turns OpenCL on or off with the item's check, but only while the item is enabled, i.e.
        /// while MainForm.InitOpenCL found OpenCL usable.
        /// </summary>
        private void IsCanUseOCL_Click(object sender, RoutedEventArgs e)
        {
            if (IsCanUseOCL.IsEnabled)
                MyLib.Pix32.Filter.Is_Use_Ocl = IsCanUseOCL.IsChecked;
        }

        private void menuWrap_Activated(object sender, EventArgs e)
        {
            // Uses the same owner lookup as the key handler, so MainForm.ShowSelection is called
            // on the owner each time this menu window becomes active.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            MainForm mainForm = System.Windows.Forms.Control.FromHandle(helper.Owner) as MainForm;
            mainForm.ShowSelection();
        }

    }
}
