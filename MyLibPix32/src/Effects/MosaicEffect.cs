/*
 * Defines a mosaic effect whose only setting is a square cell size; each Apply call builds a new
 * MosaicFilter from the current cellSize value and runs it.
 */
using System.Drawing;
using MyLib.Pix32.Properties;

namespace MyLib.Pix32.Effects
{
    class MosaicEffect : Effect
    {
        /// <summary>
        /// Range 2 to 100, default 4; a value of 8 becomes an 8 by 8 cell in Apply.
        /// </summary>
        Int32Parameter cellSize = new Int32Parameter(Resources.CellSize, 2, 100, 4);

        public MosaicEffect()
        {
            Name = Resources.Mosaic;
            Parameters.Add(cellSize);
        }

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
        {
            MosaicFilter filter = new MosaicFilter();

            filter.CellSize = new Size(cellSize.Value, cellSize.Value);

            filter.Apply(src, srcOffset, dst, dstDirtyRect);
        }

        public override void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
        {
            MosaicFilter filter = new MosaicFilter();

            filter.CellSize = new Size(cellSize.Value, cellSize.Value);

            filter.Apply(src, srcOffset, dst, dstDirtyRect, selectionMask, selectionBounds);
        }
    }
}
