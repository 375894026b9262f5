/*
 * Records one edit so it can be undone and redone, in one of three forms chosen by the
 * constructor: a pixel edit, a layer move, or a selection change. Each form stores the state from
 * before the edit. Each SwapData call exchanges the stored state with the live workspace or layer
 * and keeps the replaced state, so a second call reverses the first. The pixel and selection forms
 * save the workspace's touched rectangle, widened by the selection bounds when the selection is
 * visible. The layer-move form stores a whole layer surface and its geometry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Brilator.Painter.Framework;
using MyLib.Pix32;
using MyLib.UI;

namespace Brilator.Painter.History
{
    /// <summary>
    /// Paint.NET中撤销类，做撤销的操作
    /// </summary>
    public class ModifySurfaceUndoRecord
        : UndoRecord
    {
        #region Variants
        /// <summary>
        /// Shared by every branch of SwapData; the record writes back into this workspace's
        /// surfaces, selection and document.
        /// </summary>
        private Workspace workspace;

        /// <summary>
        /// Region of the document whose pixels savedSurface holds; SwapData copies saved pixels
        /// back at bounds.Location.
        /// </summary>
        private Rectangle bounds;
      
        /// <summary>
        /// Saved pixels for the bounds region, or the whole layer surface in the layer-move form;
        /// after each swap it holds the state that was replaced.
        /// </summary>
        private MemorySurface savedSurface;
        /// <summary>
        /// Only the selection-change constructor sets this, and SwapData uses it to choose the
        /// selection branch; it holds the other state of the selection's source mask.
        /// </summary>
        private MemorySurface selectionChangeSurface;

        private string layerID = "";

        private Rectangle textRect;
        private int oldAllDeltaX;
        private int oldAllDeltaY;
        private Point zeroPoint;
        /// <summary>
        /// Holds references to the caller's GraphicsPath objects, not copies.
        /// </summary>
        private List<GraphicsPath> oldAllSelectedPath = new List<GraphicsPath>();

        #region add
        private bool isMoveEffect;
        public bool IsMoveEffect
        {
            get { return isMoveEffect; }
            set { isMoveEffect = value; }
        }

        private Point swapStartPoint;
        private Point swapLocation;
        private Size swapAllSize;
        /// <summary>
        /// Set only by the layer-move constructor; it makes SwapData ignore the pixel and selection
        /// fields.
        /// </summary>
        private bool isMoveLayer = false;
        #endregion

        #endregion

        #region Constructors
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="workspace">Workspace</param>
        public ModifySurfaceUndoRecord(Workspace workspace)
        {
            //Init fields
            Description = "Edit";
            this.workspace = workspace;

            // Example: touched (10,10,20,20) and a visible selection with bounds (25,25,10,10)
            // give bounds (10,10,25,25).
            bounds = workspace.TouchedRectangle;
            if (workspace.Selection.Visible == true)
            {
                bounds = bounds.IsEmpty ? workspace.Selection.Bounds : Rectangle.Union(workspace.Selection.Bounds, bounds);
            }
            // A record with empty bounds would save no pixels, so creating one before any edit is
            // refused.
            if (bounds.IsEmpty)
                throw new InvalidOperationException("Touched rectangle is empty. No edit is made yet.");

            // The negative offset aligns the bounds' top-left with the saved surface's origin,
            // matching the copy back at bounds.Location in SwapData.
            Point location = new Point(-bounds.X, -bounds.Y);
            savedSurface = new MemorySurface(bounds.Size);
            savedSurface.CopyFrom(workspace.OriginalSurface, location);

            // Saved so SwapData can shift the invalidated region into the layer's coordinates.
            zeroPoint = workspace.Canvas.Document.SelectedBitmapLayer.ZeroPoint;
        }
        /// <summary>
        /// Layer-move form: the caller passes the layer's geometry, surface, text rectangle and ID
        /// from before the move; the surface is copied, so the caller keeps ownership of
        /// oldSurface.
        /// </summary>
        public ModifySurfaceUndoRecord(Workspace workspace, Point oldZeroPoint, Point oldStartPoint, Point oldLocation, Size oldAllSize, Surface oldSurface, string layerID, Rectangle textRect)
        {
            //Init fields
            Description = "Edit";
            this.workspace = workspace;
            zeroPoint = oldZeroPoint;
            swapStartPoint = oldStartPoint;
            swapAllSize = oldAllSize;
            swapLocation = oldLocation;
            savedSurface = new MemorySurface(oldSurface);
            isMoveLayer = true;
            this.layerID = layerID;
            this.textRect = textRect;
        }
        /// <summary>
        /// Selection-change form: srcMask is the source mask from before the change, oldPath and
        /// the deltas are the previous paths and offsets; oldPath must not be null.
        /// </summary>
        public ModifySurfaceUndoRecord(Workspace workspace, MemorySurface srcMask, List<GraphicsPath> oldPath, int oldAllDeltaX, int oldAllDeltaY)
        {
            //Init fields
            Description = "Edit";
            this.workspace = workspace;
            bounds = workspace.TouchedRectangle;
            if (workspace.Selection.Visible == true)
            {
                bounds = bounds.IsEmpty ? workspace.Selection.Bounds : Rectangle.Union(workspace.Selection.Bounds, bounds);
            }
            // A deselect leaves bounds empty: then no pixels are saved, only the old mask and paths.

            Point location = new Point(-bounds.X, -bounds.Y);
            savedSurface = new MemorySurface(bounds.Size);
            savedSurface.CopyFrom(workspace.OriginalSurface, location);

            // The mask is copied, so the caller may dispose srcMask afterwards.
            if (srcMask != null)
                selectionChangeSurface = new MemorySurface(srcMask);
            else
            {
                // With no previous mask, a black surface the size of the document stands for the
                // old mask.
                selectionChangeSurface = new MemorySurface(workspace.Canvas.Document.Size);
                selectionChangeSurface.Fill(Pixel.FromColor(Color.Black));
            }
            oldAllSelectedPath.Clear();
            if (oldPath.Count > 0)
            {
                oldAllSelectedPath.AddRange(oldPath);
            }
            this.oldAllDeltaX = oldAllDeltaX;
            this.oldAllDeltaY = oldAllDeltaY;

            zeroPoint = workspace.Canvas.Document.SelectedBitmapLayer.ZeroPoint;
        }
        #endregion
        #region Implementation
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (savedSurface != null)
                {
                    savedSurface.Dispose();
                    savedSurface = null;
                }
                if (selectionChangeSurface != null)
                {
                    selectionChangeSurface.Dispose();
                    selectionChangeSurface = null;
                }
                // Clearing drops the path references only; the GraphicsPath objects are not
                // disposed here.
                if ((oldAllSelectedPath != null) && (oldAllSelectedPath.Count != 0))
                {
                    oldAllSelectedPath.Clear();
                    oldAllSelectedPath = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Exchanges the stored state with the live state; the branch depends on which constructor
        /// built the record.
        /// </summary>
        protected override void SwapData()
        {
            if (isMoveLayer)
            {
                // The selected layer is remembered because the stored layer is made current for
                // the swap, and the old selection is put back at the end.
                int index = workspace.Canvas.Document.SelectedIndex;
                workspace.Canvas.Document.SetCurrentLayer(layerID);
                Point oldLocation = workspace.Canvas.Document.SelectedBitmapLayer.Location;
                Point oldStartPoint = workspace.Canvas.Document.SelectedBitmapLayer.StartPoint;
                Point oldZeroPoint=workspace.Canvas.Document.SelectedBitmapLayer.ZeroPoint;
                Size oldAllSize = workspace.Canvas.Document.SelectedBitmapLayer.AllSize;

                // The layer's current surface is copied before Assign replaces it, so it can
                // become the stored state for the next swap.
                MemorySurface temporarysurface = new MemorySurface(workspace.Canvas.Document.SelectedBitmapLayer.Surface);
                workspace.Canvas.Document.SelectedBitmapLayer.Assign(savedSurface);
                workspace.Canvas.Document.SelectedBitmapLayer.Location = swapLocation;
                workspace.Canvas.Document.SelectedBitmapLayer.StartPoint = swapStartPoint;
                workspace.Canvas.Document.SelectedBitmapLayer.ZeroPoint = zeroPoint;
                workspace.Canvas.Document.SelectedBitmapLayer.AllSize = swapAllSize;
              

                // Invalidated before savedSurface is replaced below, so the region matches the
                // surface just assigned.
                workspace.Invalidate(savedSurface.Bounds);
                workspace.Restore();

                this.savedSurface.Dispose();
                savedSurface = new MemorySurface(temporarysurface);
                swapLocation = oldLocation;
                swapStartPoint = oldStartPoint;
                zeroPoint = oldZeroPoint;
                swapAllSize = oldAllSize;
                temporarysurface.Dispose();
                temporarysurface = null;
                // Only when the restored layer is a TextLayer are the text rectangles exchanged as
                // well.
                if (workspace.Canvas.Document.SelectedLayer is TextLayer)
                {
                    Rectangle oldTextRect = ((TextLayer)(workspace.Canvas.Document.SelectedLayer)).TextRect;
                    ((TextLayer)(workspace.Canvas.Document.SelectedLayer)).TextRect = textRect;
                    textRect = oldTextRect;
                }
                workspace.Canvas.Document.SelectedIndex = index;
            }
            else
            if (selectionChangeSurface != null)
            {
                // The current paths and deltas are captured first, because they are overwritten
                // below and then kept as the stored state.
                Rectangle selectionBounds = workspace.Selection.Bounds;
                List<GraphicsPath> curSelectPath = new List<GraphicsPath>();
                if (workspace.Selection.AllSelectedPath != null)
                {
                    curSelectPath.AddRange(workspace.Selection.AllSelectedPath);
                }
                int allDx = workspace.Selection.AllDeltaX;
                int allDy = workspace.Selection.AllDeltaY;
                if (selectionChangeSurface != null)
                {
                    // A three-way copy through a temporary surface exchanges the stored source
                    // mask with the live one.
                    using (MemorySurface temporarysurface = new MemorySurface(selectionChangeSurface.Size))
                    {
                        temporarysurface.CopyFrom(workspace.Selection.Mask.SrcMaskSurface);
                        workspace.Selection.Mask.SrcMaskSurface.CopyFrom(selectionChangeSurface);
                        selectionChangeSurface.CopyFrom(temporarysurface);
                    }
                    using (Bitmap srcMask = workspace.Selection.Mask.SrcMaskSurface.CreateWrapperBitmap())
                    {
                        using (Bitmap mask = workspace.Selection.Mask.MaskSurface.CreateWrapperBitmap())
                        {
                            // The visible mask is rebuilt from the restored source mask, shifted
                            // by the deltas being restored; oldAllDeltaX and oldAllDeltaY still
                            // hold those values until they are swapped below.
                            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(mask))
                            {
                                g.Clear(Color.Black);
                                g.DrawImage(srcMask, oldAllDeltaX, oldAllDeltaY);
                            }
                        }
                    }
                }
                workspace.Selection.AllSelectedPath.Clear();
                if (oldAllSelectedPath != null)
                {
                    workspace.Selection.AllSelectedPath.AddRange(oldAllSelectedPath);
                }
                workspace.Selection.AllDeltaX = oldAllDeltaX;
                workspace.Selection.AllDeltaY = oldAllDeltaY;

                oldAllSelectedPath.Clear();
                oldAllSelectedPath.AddRange(curSelectPath);
                oldAllDeltaX = allDx;
                oldAllDeltaY = allDy;

                // Order matters: the saved pixels go into OriginalSurface, then the replaced
                // pixels are read from WorkSurface, which Restore has not yet refreshed.
                workspace.OriginalSurface.CopyFrom(savedSurface, bounds.Location);
                savedSurface.CopyFrom(workspace.WorkSurface, new Point(-bounds.X, -bounds.Y));

                workspace.Restore(bounds);
                if (workspace.Selection.Visible != true)
                    workspace.Selection.Visible = true;

                Rectangle boundsWithZeroPoint = bounds;
                // Example: bounds at (100,50) and zeroPoint (20,10) invalidate the region starting
                // at (80,40).
                boundsWithZeroPoint.Location -= (Size)zeroPoint;
                workspace.Invalidate(boundsWithZeroPoint);
            }
            else if (savedSurface != null)
            {

                // Pixel-edit branch: the same exchange as above without the mask and path swap.
                workspace.OriginalSurface.CopyFrom(savedSurface, bounds.Location);
                savedSurface.CopyFrom(workspace.WorkSurface, new Point(-bounds.X, -bounds.Y));

                workspace.Restore(bounds);
                if (workspace.Selection.Visible != true)
                    workspace.Selection.Visible = true;

                Rectangle boundsWithZeroPoint = bounds;
                boundsWithZeroPoint.Location -= (Size)zeroPoint;
                workspace.Invalidate(boundsWithZeroPoint);
                // Also restores the selection's region.
                workspace.Restore(workspace.Selection.Bounds);
            }
            // Runs after every branch so the invalidated regions are repainted.
            workspace.Update();
        }
        #endregion
    }
}
