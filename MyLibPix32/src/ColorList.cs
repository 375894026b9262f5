using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace MyLib.Pix32
{
    /// <summary>
    /// ColorList is an ordered list of ColorListEntry objects (the palette behind ColorGrid
    /// and ColorPicker.Palette).
    /// </summary>
    public class ColorList
    {
        private List<ColorListEntry> entries = new List<ColorListEntry>();

        /// <summary>
        /// Raised by RaiseChanged when the colors of the list have been edited.
        /// </summary>
        public event EventHandler Changed;

        public int Count
        {
            get
            {
                return entries.Count;
            }
        }

        public ColorListEntry this[int index]
        {
            get
            {
                return entries[index];
            }
        }

        /// <summary>
        /// Appends a new entry with the given color and an empty tag.
        /// </summary>
        public void Add(Color color)
        {
            entries.Add(new ColorListEntry(color, null));
        }

        /// <summary>
        /// Cuts the list to count entries, or pads it with white entries up to count.
        /// </summary>
        public void Resize(int count)
        {
            if (count < entries.Count)
            {
                entries.RemoveRange(count, entries.Count - count);
            }

            while (entries.Count < count)
            {
                Add(Color.White);
            }
        }

        public void RaiseChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The colors as HTML strings separated by commas, e.g. "#000000,#FFFFFF".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < entries.Count; ++i)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }

                sb.Append(ColorSpace.ToHtml(entries[i].Color));
            }

            return sb.ToString();
        }
    }
}
