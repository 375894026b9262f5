using System;
using System.Drawing;

namespace Brilator.Painter.Framework
{
    /// <summary>
    /// A bitmap layer that also keeps the text it was rendered from, so the text tool can edit it
    /// again. The pixels are drawn by the text tool; the layer only stores them.
    /// </summary>
    public class TextLayer : BitmapLayer
    {
        private string content = "";
        private Rectangle textRect = Rectangle.Empty;
        private Font textFont = SystemFonts.DefaultFont;

        public TextLayer(Document document, bool isOpaqueLayer)
            : base(document, isOpaqueLayer)
        {
        }

        /// <summary>
        /// The text of the layer.
        /// </summary>
        public string Content
        {
            get { return content; }
            set { content = value; }
        }

        /// <summary>
        /// The text box in document coordinates.
        /// </summary>
        public Rectangle TextRect
        {
            get { return textRect; }
            set { textRect = value; }
        }

        public Font TextFont
        {
            get { return textFont; }
            set { textFont = value; }
        }
    }
}
