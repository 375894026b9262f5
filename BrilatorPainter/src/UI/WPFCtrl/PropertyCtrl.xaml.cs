using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Brilator.Painter.Painting;
using Brilator.Painter.Tools;


namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// Interaction logic for PropertyCtrl.xaml: the options of the current tool or brush. The
    /// detailed settings are edited in BrushPropertyWindow, JitterWindow, FillPropertyWindow,
    /// TextPropertyWindow, SelectionPropertyWindow and LassoPropertyWindow.
    /// </summary>
    public partial class PropertyCtrl : Window
    {
        /// <summary>
        /// Values of TextAlign. Constants rather than an enum, because TextAlign is an int that
        /// TextPropertyWindow binds to its alignment choice (0 left, 1 centre, 2 right).
        /// </summary>
        public static class TextAlignment
        {
            public const int Left = 0;
            public const int Center = 1;
            public const int Right = 2;
        }

        #region Declaration

        /// <summary>
        /// The brush list of PaintbrushManager (the same list object), set by BindToolStrip.
        /// </summary>
        public List<Paintbrush> paintBrushes;

        /// <summary>
        /// The brush or tool type chosen here for the current toolbox button; read by the
        /// paintBrushChanged handler, which puts it on that button.
        /// </summary>
        public object changedTool;

        public event EventHandler paintBrushChanged;
        /// <summary>
        /// Fill-bucket Tolerance or Antialias changed.
        /// </summary>
        public event EventHandler FilterChanged;
        /// <summary>
        /// Magic-wand MagicTolerance or MagicAntialias changed.
        /// </summary>
        public event EventHandler MagicChanged;
        public event EventHandler TextPropertyChanged;

        private Paintbrush currentBrush;
        private Type currentToolType;
        /// <summary>
        /// Set while the controls are filled from a brush, so their change handlers do not write
        /// back or report a brush change.
        /// </summary>
        private bool settingBrush;

        private string textFontFamily;
        private int textSize;
        private bool? textBold = false;
        private bool? textItalic = false;
        private bool? textUnderLine = false;
        private System.Drawing.Font textFont;

        #endregion

        #region Properties

        public System.Drawing.Region PropertyRegion
        {
            get { return PanelRegion.Of(this, NormalProperty, PropertyPanel); }
        }

        /// <summary>
        /// Size of the current brush (Paintbrush.Size, 1 to 200).
        /// </summary>
        public float BrushSize
        {
            get { return (float)SizeSlider.Value; }
            set { SizeSlider.Value = value; }
        }

        /// <summary>
        /// Flow of the current brush as a percentage, 1 to 100 (Paintbrush.Flow 0.01 to 1).
        /// </summary>
        public double BrushFlow
        {
            get { return FlowSlider.Value; }
            set { FlowSlider.Value = value; }
        }

        /// <summary>
        /// Fill-bucket tolerance as a percentage (0 to 100).
        /// </summary>
        public double Tolerance { get; set; }

        public bool Antialias { get; set; }

        /// <summary>
        /// Magic-wand tolerance as a percentage (0 to 100).
        /// </summary>
        public double MagicTolerance { get; set; }

        public bool MagicAntialias { get; set; }

        public string TextFontFamily
        {
            get { return textFontFamily; }
            set { textFontFamily = value; ResetTextFont(); }
        }

        public int TextSize
        {
            get { return textSize; }
            set { textSize = value; ResetTextFont(); }
        }

        public bool? TextBold
        {
            get { return textBold; }
            set { textBold = value; ResetTextFont(); }
        }

        public bool? TextItalic
        {
            get { return textItalic; }
            set { textItalic = value; ResetTextFont(); }
        }

        public bool? TextUnderLine
        {
            get { return textUnderLine; }
            set { textUnderLine = value; ResetTextFont(); }
        }

        /// <summary>
        /// One of the TextAlignment constants.
        /// </summary>
        public int TextAlign { get; set; }

        /// <summary>
        /// The text settings as a GDI+ font. The size is in pixels, as the WPF text box of the
        /// text tool measures it, so the drawn text matches the text being typed.
        /// </summary>
        public System.Drawing.Font TextFont
        {
            get
            {
                if (textFont == null)
                {
                    System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;
                    if (textBold == true)
                        style |= System.Drawing.FontStyle.Bold;
                    if (textItalic == true)
                        style |= System.Drawing.FontStyle.Italic;
                    if (textUnderLine == true)
                        style |= System.Drawing.FontStyle.Underline;
                    textFont = new System.Drawing.Font(textFontFamily, textSize, style, System.Drawing.GraphicsUnit.Pixel);
                }
                return textFont;
            }
        }

        #endregion

        #region Constructor

        public PropertyCtrl()
        {
            InitializeComponent();
        }

        #endregion

        #region Actions

        /// <summary>
        /// Shows the options of a tool that is not a brush.
        /// </summary>
        public void SetPaintbrush(Type toolType)
        {
            currentBrush = null;
            currentToolType = toolType;
            BrushGroup.Visibility = Visibility.Collapsed;
            FillPropertyBtn.Visibility = (toolType == typeof(FillTool) || toolType == typeof(MagicWandTool)) ? Visibility.Visible : Visibility.Collapsed;
            TextPropertyBtn.Visibility = toolType == typeof(TextTool) ? Visibility.Visible : Visibility.Collapsed;
            SelectionPropertyBtn.Visibility = (IsRectOrEllipseSelection(toolType) || IsLassoSelection(toolType)) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the size, flow and list entry of a brush.
        /// </summary>
        public void SetPaintbrush(Paintbrush paintbrush)
        {
            currentToolType = null;
            FillPropertyBtn.Visibility = Visibility.Collapsed;
            TextPropertyBtn.Visibility = Visibility.Collapsed;
            SelectionPropertyBtn.Visibility = Visibility.Collapsed;
            BrushGroup.Visibility = Visibility.Visible;

            settingBrush = true;
            currentBrush = paintbrush;
            if (BrushList.ItemsSource != paintBrushes)
                BrushList.ItemsSource = paintBrushes;
            BrushList.SelectedItem = paintbrush;
            SizeSlider.Value = paintbrush.Size;
            FlowSlider.Value = paintbrush.Flow * 100;
            JitterBtn.IsEnabled = paintbrush.IsJitterTunable;
            settingBrush = false;
        }

        public void FillChangedEvent()
        {
            if (FilterChanged != null)
                FilterChanged(this, EventArgs.Empty);
        }

        public void MagicChangedEvent()
        {
            if (MagicChanged != null)
                MagicChanged(this, EventArgs.Empty);
        }

        public void TextChangedEvent()
        {
            if (TextPropertyChanged != null)
                TextPropertyChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hands a new brush or tool type to the current toolbox button.
        /// </summary>
        private void ChangeTool(object tool)
        {
            changedTool = tool;
            if (paintBrushChanged != null)
                paintBrushChanged(this, EventArgs.Empty);
        }

        private void ResetTextFont()
        {
            if (textFont != null)
            {
                textFont.Dispose();
                textFont = null;
            }
        }

        private static bool IsRectOrEllipseSelection(Type toolType)
        {
            return toolType == typeof(RectangleSelectTool) || toolType == typeof(EllipseSelectTool);
        }

        private static bool IsLassoSelection(Type toolType)
        {
            return toolType == typeof(LassoSelectTool) || toolType == typeof(PolygonLassoSelectTool);
        }

        #endregion

        #region Events

        private void SizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!settingBrush && currentBrush != null)
                currentBrush.Size = (float)SizeSlider.Value;
        }

        private void FlowSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider shows a percentage; the brush keeps a fraction, so 35 becomes 0.35.
            if (!settingBrush && currentBrush != null)
                currentBrush.Flow = (float)(FlowSlider.Value / 100);
        }

        private void BrushList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Paintbrush brush = BrushList.SelectedItem as Paintbrush;
            if (!settingBrush && brush != null && brush != currentBrush)
                ChangeTool(brush);
        }

        private void BrushPropertyBtn_Click(object sender, RoutedEventArgs e)
        {
            BrushPropertyWindow window = new BrushPropertyWindow(currentBrush, paintBrushes);
            window.Owner = this;
            if (window.ShowDialog() == true)
            {
                // The window may have switched to another variant of the same family (e.g. the 2B
                // pencil instead of the digital pencil); that brush then goes on the button.
                if (window.paintBrush != currentBrush)
                    ChangeTool(window.paintBrush);
            }
        }

        private void JitterBtn_Click(object sender, RoutedEventArgs e)
        {
            JitterWindow window = new JitterWindow(currentBrush);
            window.Owner = this;
            window.ShowDialog();
        }

        private void FillPropertyBtn_Click(object sender, RoutedEventArgs e)
        {
            FillPropertyWindow window = new FillPropertyWindow(this, currentToolType == typeof(MagicWandTool));
            window.Owner = this;
            window.ShowDialog();
        }

        private void TextPropertyBtn_Click(object sender, RoutedEventArgs e)
        {
            TextPropertyWindow window = new TextPropertyWindow(this);
            window.Owner = this;
            window.ShowDialog();
        }

        private void SelectionPropertyBtn_Click(object sender, RoutedEventArgs e)
        {
            Type chosen = null;
            if (IsLassoSelection(currentToolType))
            {
                LassoPropertyWindow window = new LassoPropertyWindow(currentToolType);
                window.Owner = this;
                if (window.ShowDialog() == true)
                    chosen = window.paintBrush;
            }
            else
            {
                SelectionPropertyWindow window = new SelectionPropertyWindow(currentToolType);
                window.Owner = this;
                if (window.ShowDialog() == true)
                    chosen = window.paintBrush;
            }
            if (chosen != null && chosen != currentToolType)
                ChangeTool(chosen);
        }

        #endregion
    }
}
