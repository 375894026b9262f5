using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using MyLib.Pix32;

namespace Brilator.Painter.Framework
{
    /// <summary>
    /// One layer of a <see cref="Document"/>. A layer may reach beyond the document: its full
    /// extent is AllSize, and ZeroPoint is where the document origin lies inside that extent.
    /// While it is selected the layer is expanded (its surface covers AllSize); otherwise it may be
    /// compacted to the part that holds pixels, which then starts at StartPoint inside the full
    /// extent. Location is where the current surface's top-left pixel lies in document
    /// coordinates, so it is -ZeroPoint when expanded and StartPoint - ZeroPoint when compacted.
    /// </summary>
    public abstract class Layer : IDisposable
    {
        private Document document;
        private bool isOpaqueLayer;
        private bool visible = true;
        private bool isStencil;
        private string layerId;
        private string layerName;
        private BlendFilter blendFilter = new BlendFilter();
        private Point location;
        private Point startPoint;
        private Point zeroPoint;
        private Size allSize;

        protected Layer(Document document, bool isOpaqueLayer)
        {
            this.document = document;
            this.isOpaqueLayer = isOpaqueLayer;
        }

        protected Document Document
        {
            get { return document; }
        }

        /// <summary>
        /// The opaque layer is the background: it always covers exactly the document.
        /// </summary>
        public bool IsOpaqueLayer
        {
            get { return isOpaqueLayer; }
            set { isOpaqueLayer = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                if (document != null)
                {
                    Invalidate(true);
                }
            }
        }

        public bool IsStencil
        {
            get { return isStencil; }
            set { isStencil = value; }
        }

        public string LayerId
        {
            get { return layerId; }
            set { layerId = value; }
        }

        /// <summary>
        /// The name shown for the layer; a layer that was never renamed shows its id.
        /// </summary>
        public string LayerName
        {
            get { return layerName ?? layerId; }
            set { layerName = value; }
        }

        /// <summary>
        /// Layer opacity from 0 to 1, applied when the layer is blended onto the layers below.
        /// </summary>
        public float Opacity
        {
            get { return blendFilter.SourceLayerAlpha; }
            set
            {
                blendFilter.SourceLayerAlpha = value;
                if (document != null)
                {
                    Invalidate(false);
                }
            }
        }

        public BlendMode BlendMode
        {
            get { return blendFilter.BlendMode; }
            set
            {
                blendFilter.BlendMode = value;
                if (document != null)
                {
                    Invalidate(false);
                }
            }
        }

        /// <summary>
        /// Marks the layer's area for the next Workspace.Update; showing or hiding the selected
        /// layer also sets whether the workspace may edit it. Kept out of line (like
        /// BitmapLayer.GetDocumentSize) so a layer without a document never loads Document.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Invalidate(bool visibleChanged)
        {
            document.Workspace.Invalidate(Bounds);
            if (visibleChanged && document.SelectedLayer == this)
            {
                document.Workspace.Editable = visible;
            }
        }

        /// <summary>
        /// Blends this layer's pixels with its blend mode and opacity.
        /// </summary>
        public BlendFilter BlendFilter
        {
            get { return blendFilter; }
        }

        public Point Location
        {
            get { return location; }
            set { location = value; }
        }

        public Point StartPoint
        {
            get { return startPoint; }
            set { startPoint = value; }
        }

        public Point ZeroPoint
        {
            get { return zeroPoint; }
            set { zeroPoint = value; }
        }

        public Size AllSize
        {
            get { return allSize; }
            set { allSize = value; }
        }

        /// <summary>
        /// Size of the layer's current pixels (AllSize when expanded).
        /// </summary>
        public abstract Size Size { get; }

        /// <summary>
        /// The layer's current pixels in document coordinates.
        /// </summary>
        public Rectangle Bounds
        {
            get { return new Rectangle(location, Size); }
        }

        /// <summary>
        /// Draws the part of the layer inside rect (document coordinates) onto dst.
        /// </summary>
        public abstract void Draw(Surface dst, Rectangle rect);

        /// <summary>
        /// Brings the layer to its full extent so it can be edited.
        /// </summary>
        public abstract void Expand();

        /// <summary>
        /// Shrinks a non-selected layer to the part that holds pixels.
        /// </summary>
        public abstract void Compact();

        /// <summary>
        /// Resamples the layer's pixels to width x height, which becomes its full extent.
        /// </summary>
        public abstract void ResizeImage(int width, int height);

        /// <summary>
        /// Brings the layer's placement in line with a document whose size has changed.
        /// </summary>
        public abstract void OnDocumentResize();

        public abstract void Dispose();
    }
}
