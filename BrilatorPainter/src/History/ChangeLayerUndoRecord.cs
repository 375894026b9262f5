/*
 * Undo record that snapshots the selected layer index and every layer's visibility. Each SwapData
 * call exchanges that snapshot with the live state, so the same method serves both undo and redo.
 */
using System.Windows.Forms;
using Brilator.Painter.Framework;
using Brilator.Painter.UI.WPFCtrl;
using MyLib.UI;

namespace Brilator.Painter.History
{
    /// <summary>
    /// Record to change layers
    /// </summary>
    class ChangeLayerUndoRecord : UndoRecord
    {
        LayerPanelCtrl layersPanel;
        int layerIndex;
        bool[] layerVisible;

		/// <summary>
        /// 初始化ChangeLayerUndoRecord实例
		/// </summary>
        public ChangeLayerUndoRecord(LayerPanelCtrl layersPanel)
        {
            this.layersPanel = layersPanel;
            Description = "Change Layer";
            layerIndex = layersPanel.Document.SelectedIndex;
            layerVisible = new bool[layersPanel.Document.Layers.Count];
            for (int i = 0; i < layerVisible.Length; ++i)
            {
                // The snapshot is taken at construction, before the change being recorded is made.
                layerVisible[i] = layersPanel.Document.Layers[i].Visible;
            }
        }

        protected override void SwapData()
        {
            // The current visibility is captured before it is overwritten, so the next swap can
            // restore it.
            bool[] temp = new bool[layersPanel.Document.Layers.Count];
            int i;
            for (i = 0; i < temp.Length; ++i)
            {
                temp[i] = layersPanel.Document.Layers[i].Visible;
            }

            int t = layersPanel.Document.SelectedIndex;

            // Indexes layers by the saved array's length, so the layer count must be unchanged
            // since the snapshot.
            for (i = 0; i < layerVisible.Length; ++i)
            {
                layersPanel.Document.Layers[i].Visible = layerVisible[i];
            }
            layerVisible = temp;

            // The stored selection is applied, and the one it replaced is kept for the next swap.
            layersPanel.SetCurrentLayer(layerIndex);
            layerIndex = t;
			layersPanel.Canvas.Workspace.Update();
        }
    }
}
