using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using MyLib.Pix32;

namespace Brilator.Painter.Framework
{
    /// <summary>
    /// A layer of pixels. See <see cref="Layer"/> for how Location, ZeroPoint, StartPoint and
    /// AllSize place the surface.
    /// </summary>
    public class BitmapLayer : Layer
    {
        private MemorySurface surface;

        /// <summary>
        /// A new layer covers the document; the opaque (background) layer starts white, any other
        /// layer transparent.
        /// </summary>
        public BitmapLayer(Document document, bool isOpaqueLayer)
            : base(document, isOpaqueLayer)
        {
            // A layer built for a snapshot may have no document; its pixels come from Assign.
            Size size = document != null ? GetDocumentSize() : Size.Empty;
            surface = new MemorySurface(size);
            if (isOpaqueLayer)
            {
                surface.Fill(Pixel.White);
            }
            AllSize = size;
        }

        /// <summary>
        /// Only called with a document. Kept out of line so that code running without a document
        /// never loads the Document type (whose panel fields need WPF).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Size GetDocumentSize()
        {
            return Document.Size;
        }

        public MemorySurface Surface
        {
            get { return surface; }
        }

        public override Size Size
        {
            // A disposed layer (one a whole-document undo replaced) has no pixels left.
            get { return surface != null ? surface.Size : Size.Empty; }
        }

        /// <summary>
        /// Replaces the pixels with a copy of src; the placement is left as it is.
        /// </summary>
        public void Assign(Surface src)
        {
            SetSurface(new MemorySurface(src));
        }

        /// <summary>
        /// Replaces the pixels with a copy of src, which becomes the full extent of the layer with
        /// the document origin at zeroPoint inside it.
        /// </summary>
        public void Assign(Surface src, Point zeroPoint)
        {
            SetSurface(new MemorySurface(src));
            ZeroPoint = zeroPoint;
            AllSize = src.Size;
            StartPoint = Point.Empty;
            Location = new Point(-zeroPoint.X, -zeroPoint.Y);
        }

        /// <summary>
        /// Places src at location (document coordinates) in a layer that covers both the document
        /// of size allSize and the whole of src.
        /// </summary>
        public void Assign(Bitmap src, Point location, Size allSize)
        {
            using (BitmapSurface s = BitmapSurface.LockBits(src, ImageLockMode.ReadOnly))
            {
                PlaceOnDocument(s, location, allSize);
            }
        }

        /// <summary>
        /// After the move tool has shifted Location, rebuilds the layer so that its full extent
        /// covers the document and the moved pixels, with ZeroPoint updated to match.
        /// </summary>
        public void MoveExpand()
        {
            Rectangle area = SurfaceHelper.FindNonemptyArea(surface, Pixel.Empty);
            using (MemorySurface old = surface)
            {
                surface = null;
                // An empty layer (area of size 0) just gets the document's extent back.
                PlaceOnDocument(old.SubSurface(area), Location + (Size)area.Location, GetDocumentSize());
            }
        }

        /// <summary>
        /// Makes the full extent the union of the document (0, 0, docSize) and src placed at
        /// location, and copies src there.
        /// </summary>
        private void PlaceOnDocument(Surface src, Point location, Size docSize)
        {
            Rectangle extent = new Rectangle(Point.Empty, docSize);
            if (src.Width > 0 && src.Height > 0)
            {
                extent = Rectangle.Union(extent, new Rectangle(location, src.Size));
            }
            MemorySurface full = new MemorySurface(extent.Size);
            full.CopyFrom(src, new Point(location.X - extent.X, location.Y - extent.Y));
            SetSurface(full);
            ZeroPoint = new Point(-extent.X, -extent.Y);
            AllSize = extent.Size;
            StartPoint = Point.Empty;
            Location = extent.Location;
        }

        private void SetSurface(MemorySurface newSurface)
        {
            if (surface != null && surface != newSurface)
            {
                surface.Dispose();
            }
            surface = newSurface;
        }

        public override void Draw(Surface dst, Rectangle rect)
        {
            if (IsOpaqueLayer)
            {
                // Like the workspace, the background is copied rather than blended.
                Rectangle srcRect = rect;
                srcRect.Offset(-Location.X, -Location.Y);
                dst.CopyFrom(surface, srcRect, rect.Location);
            }
            else
            {
                BlendFilter.Apply(surface, Location, dst, rect);
            }
        }

        /// <summary>
        /// A compacted layer gets back its full extent (AllSize) with its pixels at StartPoint. The
        /// background always covers the document: when the document has been resized it gets a
        /// new white surface with the old pixels at StartPoint.
        /// </summary>
        public override void Expand()
        {
            Size target = IsOpaqueLayer && Document != null ? GetDocumentSize() : AllSize;
            if (surface.Size == target)
            {
                // Already full: only the placement is brought back, e.g. after a crop moved it.
                StartPoint = Point.Empty;
                Location = new Point(-ZeroPoint.X, -ZeroPoint.Y);
                return;
            }
            MemorySurface full = new MemorySurface(target);
            if (IsOpaqueLayer)
            {
                full.Fill(Pixel.White);
            }
            full.CopyFrom(surface, StartPoint);
            SetSurface(full);
            AllSize = target;
            StartPoint = Point.Empty;
            Location = new Point(-ZeroPoint.X, -ZeroPoint.Y);
        }

        /// <summary>
        /// Keeps only the part of an expanded layer that holds pixels. The background and empty
        /// layers stay as they are.
        /// </summary>
        public override void Compact()
        {
            if (IsOpaqueLayer || surface.Size != AllSize)
            {
                return;
            }
            Rectangle area = SurfaceHelper.FindNonemptyArea(surface, Pixel.Empty);
            if (area.IsEmpty || area.Size == surface.Size)
            {
                return;
            }
            MemorySurface part = new MemorySurface(area.Size);
            part.CopyFrom(surface, area, Point.Empty);
            SetSurface(part);
            StartPoint = area.Location;
            Location = new Point(area.X - ZeroPoint.X, area.Y - ZeroPoint.Y);
        }

        public override void ResizeImage(int width, int height)
        {
            Size newSize = new Size(width, height);
            if (surface.Size != newSize)
            {
                MemorySurface resized = new MemorySurface(newSize);
                MyLib.Pix32.Surface.Resample(surface, resized);
                SetSurface(resized);
            }
            AllSize = newSize;
        }

        /// <summary>
        /// The background takes the document's size; the layer is placed by its (possibly moved
        /// or rescaled) ZeroPoint again.
        /// </summary>
        public override void OnDocumentResize()
        {
            if (IsOpaqueLayer && Document != null)
            {
                AllSize = GetDocumentSize();
            }
            if (surface.Size == AllSize)
            {
                StartPoint = Point.Empty;
            }
            Location = new Point(StartPoint.X - ZeroPoint.X, StartPoint.Y - ZeroPoint.Y);
        }

        public override void Dispose()
        {
            if (surface != null)
            {
                surface.Dispose();
                surface = null;
            }
        }
    }
}
