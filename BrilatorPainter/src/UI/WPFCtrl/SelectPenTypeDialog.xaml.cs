/*
 * Lets the user pick a paintbrush from a list and makes it the PaintbrushManager's current brush.
 * The constructor fills the PenType list with one Label per tool. Each Label's Tag is the Tag of
 * the matching ToolBoxCtrl button, so the list carries the brush objects themselves. Confirming
 * copies the selected Label's Tag into CurrentPaintbrush and sets IsReturnOk before closing.
 * Cancelling clears IsReturnOk, which the caller can read once the window has closed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brilator.Painter.Painting;
using CommonLib;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// SelectPenTypeDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SelectPenTypeDialog : BaseWindow
    {
        private ToolBoxCtrl toolBoxCtrl;
        private PaintbrushManager paintbrushManager;
        /// <summary>
        /// Set true only by the select button and false by the cancel button, so it reflects
        /// whichever of the two was used last.
        /// </summary>
        private bool isReturnOk;
        public bool IsReturnOk
        {
            get { return isReturnOk; }
            set { isReturnOk = value; }
        }
        public SelectPenTypeDialog(ToolBoxCtrl toolBoxCtrl, PaintbrushManager paintbrushManager)
        {

            InitializeComponent();
            this.toolBoxCtrl = toolBoxCtrl;
            this.paintbrushManager = paintbrushManager;
            hideNoClose = true;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(SelectPenTypeDialog_IsVisibleChanged);

            // Sixteen entries in fixed order, starting with the pencil; each entry's index in the
            // list is its position in this sequence.
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.ToolBoxCtrl_Pencil, toolBoxCtrl._2BPencil.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.DigitalPencil, toolBoxCtrl.DigitalPencil.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.ToolBoxCtrl_Pen, toolBoxCtrl.Pen.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.WritingBrush, toolBoxCtrl.WritingBrush.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.BristleBrush, toolBoxCtrl.BristleBrush.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.ToolBoxCtrl_KindOfWaterColor, toolBoxCtrl.KindOfWaterColor.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.ToolBoxCtrl_FeltPen, toolBoxCtrl.FeltPen.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.ToolBoxCtrl_LeakyPen, toolBoxCtrl.LeakyPen.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.FineSprayAirbrush, toolBoxCtrl.FineSprayAirbrush.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.DigitalAirbrush, toolBoxCtrl.DigitalAirbrush.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.Graffiti, toolBoxCtrl.GraffitiAirbrush.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.ToolBoxCtrl_DryMedia, toolBoxCtrl.DryMedia.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.ToolBoxCtrl_ImageHose, toolBoxCtrl.ImageHose.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.ToolBoxCtrl_HatchBrush, toolBoxCtrl.HatchBrush.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.HardEraser, toolBoxCtrl.HardEraser.Tag));
            PenType.Items.Add(InitPenTypeLabel(Properties.Resources.SoftEraser, toolBoxCtrl.SoftEraser.Tag));

            // Selecting the first entry up front gives SelectType_Click an item to read even if
            // the user never picks one.
            PenType.SelectedIndex = 0;
        }

        void SelectPenTypeDialog_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every visibility change but acts only when the window is being shown, not
            // when it is hidden.
            if (this.Visibility == Visibility.Visible)
            {
                isClosedWindow = false;
            }
        }

        /// <summary>
        /// Wraps a display name and its brush object in a Label; the Tag set here is what
        /// SelectType_Click reads back.
        /// </summary>
        private Label InitPenTypeLabel(string content, object tag)
        {
            Label label = new Label();
            label.Content = content;
            label.Tag = tag;
            return label;
        }

        private void SelectType_Click(object sender, RoutedEventArgs e)
        {
            // The Tag is cast with as, so a Tag that is not a Paintbrush sets CurrentPaintbrush to
            // null rather than throwing.
            paintbrushManager.CurrentPaintbrush = (PenType.SelectedItem as Label).Tag as Paintbrush;
            isReturnOk = true;
            Close();
        }

        private void CancelSelect_Click(object sender, RoutedEventArgs e)
        {
            isReturnOk = false;
            Close();
        }
    }
}
