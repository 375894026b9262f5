using System;
using System.Drawing;

namespace Brilator.Painter.Framework
{
    /// <summary>
    /// Where the pen (or mouse) is, in image coordinates, and how hard it presses (0 to 1; the
    /// mouse counts as full pressure). PaintWindow keeps one instance up to date and hands it to
    /// the tools.
    /// </summary>
    public class PenState
    {
        private float x;
        private float y;
        private float pressure;

        public float X
        {
            get { return x; }
            set { x = value; }
        }

        public float Y
        {
            get { return y; }
            set { y = value; }
        }

        public float Pressure
        {
            get { return pressure; }
            set { pressure = value; }
        }

        /// <summary>
        /// The position as whole pixels (fractions cut off).
        /// </summary>
        public Point LocationPoint
        {
            get { return new Point((int)x, (int)y); }
        }
    }
}
