/*
 * Holds one color paired with a text tag, and keeps the tag from ever being null: the constructor
 * and the Tag setter each turn a null tag into an empty string, and nothing else writes the field.
 */
using System.Drawing;

namespace MyLib.Pix32
{
	/// <summary>
	/// ColorListEntry is a class that encapsulates the data
	/// for an entry in a colorlist
	/// </summary>
    public class ColorListEntry
    {
        private Color color;
        private string tag;

        public Color Color
        {
            get
            {
                return color;
            }

            set
            {
                color = value;
            }
        }

        public string Tag
        {
            get
            {
                return tag;
            }

            set
            {
                if (value == null)
                {
                	tag = "";
                }
                else
                {
	                tag = value;
				}
            }
        }


        public ColorListEntry(Color color, string tag)
        {
            this.color = color;

            // Storing an empty string instead of null lets readers of Tag call string members on
            // it without checking for null first.
            if (tag == null)
            {
                this.tag = "";
            }
            else
            {
                this.tag = tag;
            }
        }
    }
}
