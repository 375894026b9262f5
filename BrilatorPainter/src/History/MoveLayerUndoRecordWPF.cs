using MyLib.UI;
using Brilator.Painter.UI.WPFCtrl;

namespace Brilator.Painter.History
{
    /// <summary>
    /// Record of moving a layer up or down the layer stack in the layer panel. It is made before
    /// the layer goes from oldIndex to newIndex.
    /// </summary>
    public class MoveLayerUndoRecordWPF : UndoRecord
    {
        LayerPanelCtrl layerPanel;
        int oldIndex;
        int newIndex;

        public MoveLayerUndoRecordWPF(LayerPanelCtrl layerPanel, int oldIndex, int newIndex)
        {
            Description = "Move Layer";
            this.layerPanel = layerPanel;
            this.oldIndex = oldIndex;
            this.newIndex = newIndex;
        }

        /// <summary>
        /// Moves the layer back from newIndex to oldIndex and swaps the two, so the next call moves
        /// it forward again. The panel's list is rebuilt from the document and the moved layer is
        /// selected.
        /// </summary>
        protected override void SwapData()
        {
            layerPanel.Document.Layers.Move(newIndex, oldIndex);
            layerPanel.ClearAllListboxItem();
            layerPanel.SetCurrentLayer(oldIndex);

            int t = oldIndex;
            oldIndex = newIndex;
            newIndex = t;
            layerPanel.Canvas.Workspace.Update();
        }
    }
}
