/*
 * Supports undo and redo of a document change by keeping a full serialized snapshot of the
 * document in memory. The constructor captures the state before the change. Each SwapData call
 * saves the current state, loads the stored snapshot into the same Document, and keeps the
 * just-saved state, so repeated calls toggle between the two states.
 */
namespace Brilator.Painter.History
{
    using Brilator.Painter.Framework;
    using MyLib.UI;
    using System.IO;

    public class ModifyDocumentUndoRecord : UndoRecord
    {
        private MemoryStream data;
        private Document document;

        public ModifyDocumentUndoRecord(Document doc)
        {
            base.Description = "Modify Document";
            this.document = doc;
            this.data = this.SaveDocument(doc);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the snapshot stream is disposed here. The Document is shared with the rest
                // of the program and is left alone.
                this.data.Dispose();
            }
            base.Dispose(disposing);
        }

        private void RestoreDocument(Stream stream)
        {
            // Rewinding is needed because earlier writing or reading leaves the position past the
            // data, and Load would otherwise start there.
            stream.Position = 0L;
            this.document.Load(stream);
            this.document.UpdateLayerPanel();
        }

        private MemoryStream SaveDocument(Document doc)
        {
            MemoryStream stream = new MemoryStream();
            doc.Save(stream);
            return stream;
        }

        protected override void SwapData()
        {
            // The current state must be captured before the restore, because the restore
            // overwrites it.
            MemoryStream stream = this.SaveDocument(this.document);
            this.RestoreDocument(this.data);
            this.data.Dispose();
            this.data = stream;
        }
    }
}
