/*
 * Keeps one layer's blend mode, opacity and visibility. Undo and Redo both call SwapProperties,
 * which exchanges the stored values with the layer's current ones, so alternate calls toggle
 * between the two states.
 */
using MyLib.UI;
using Brilator.Painter.Framework;
using MyLib.Pix32;

namespace Brilator.Painter.History
{
    /// <summary>
    /// 撤销和重做适应图层列表以下属性发生了变化
    /// </summary>
    class LayerPropertyUndoRecord : UndoRecord
    {
        Workspace workspace;
        Layer layer;

        bool visible;
        BlendMode blendMode;
        float opacity;

		/// <summary>
        /// 初始化LayerPropertyUndoRecord实例
		/// </summary>
        public LayerPropertyUndoRecord(Workspace workspace, Layer layer)
        {
            Description = "Change Layer Properties";
            this.workspace = workspace;
            this.layer = layer;
            visible = layer.Visible;
            blendMode = layer.BlendMode;
            opacity = layer.Opacity;
        }

        /// <summary>
		/// 交换图层特性
		/// </summary>
        private void SwapProperties()
        {
            BlendMode temp = layer.BlendMode;
            layer.BlendMode = blendMode;
            blendMode = temp;

            float tempOpacity = layer.Opacity;
            layer.Opacity = opacity;
            opacity = tempOpacity;

            bool tempVisible = layer.Visible;
            layer.Visible = visible;
            visible = tempVisible;

            // Only the layer's bounds are invalidated; Update then repaints that area at once.
            workspace.Invalidate(layer.Bounds);
            workspace.Update();
        }

        /// <summary>
        /// 撤销
        /// </summary>
        public override void Undo()
        {
            SwapProperties();
        }

        /// <summary>
        /// 重做
        /// </summary>
        public override void Redo()
        {
            SwapProperties();
        }
    }
}
