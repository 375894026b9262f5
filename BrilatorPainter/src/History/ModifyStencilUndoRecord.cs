/*
 * Holds two undo records for the stencil. ModifyStencilUndoRecord keeps a separate surface filled
 * from the document's stencil and swaps the surface objects. ToggleStencilUndoRecord swaps the
 * workspace's stencil-enabled flag.
 */
using Brilator.Painter.Framework;
using MyLib.Pix32;
using MyLib.UI;

namespace Brilator.Painter.History
{
    public class ModifyStencilUndoRecord : UndoRecord
    {
        Document document;
        MemorySurface savedSurface;

        public ModifyStencilUndoRecord(Document document)
        {
            Description = "Modify Stencil";
            this.document = document;
            // A separate surface of the same size is filled from the live stencil, so later edits
            // to the live stencil leave the saved surface unchanged.
            savedSurface = new MemorySurface(
                document.StencilSurface.Size);
            savedSurface.CopyFrom(document.StencilSurface);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && savedSurface != null)
            {
                savedSurface.Dispose();
                savedSurface = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// References are swapped rather than pixels, so after each swap the record holds the
        /// surface that was live, and that is the one Dispose releases.
        /// </summary>
        protected override void SwapData()
        {
            MemorySurface temp = document.StencilSurface;
            document.StencilSurface = savedSurface;
            savedSurface = temp;
            Workspace workspace = document.Workspace;
            // The whole workspace is invalidated because the stencil can affect any area.
            workspace.InvalidateAll();
            workspace.Update();
        }
    }

    public class ToggleStencilUndoRecord : UndoRecord
    {
        Workspace workspace;
        bool savedEnabled;

        public ToggleStencilUndoRecord(Workspace workspace)
        {
            Description = "Toggle Use Stencil";
            this.workspace = workspace;
            savedEnabled = workspace.StencilEnabled;
        }

        protected override void SwapData()
        {
            bool temp = workspace.StencilEnabled;
            workspace.StencilEnabled = savedEnabled;
            // Keeping the replaced flag makes the next swap restore it, so undo and redo share
            // this method.
            savedEnabled = temp;
            workspace.Update();
        }
    }
}
