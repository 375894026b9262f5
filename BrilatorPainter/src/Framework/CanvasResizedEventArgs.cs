/*
 * Carries the amount by which a canvas grew on each of its four sides. The four values are set
 * once in the constructor and can only be read through matching properties afterwards.
 */
namespace Brilator.Painter.Framework
{
    using System;

    public class CanvasResizedEventArgs : EventArgs
    {
        private int addBottom;
        private int addLeft;
        private int addRight;
        private int addTop;

        /// <summary>
        /// Parameters come in left, top, right, bottom order, which is not the order of the fields
        /// above, so callers must keep to this order.
        /// </summary>
        public CanvasResizedEventArgs(int addLeft, int addTop, int addRight, int addBottom)
        {
            this.addLeft = addLeft;
            this.addTop = addTop;
            this.addRight = addRight;
            this.addBottom = addBottom;
        }

        public int AddBottom
        {
            get
            {
                return this.addBottom;
            }
        }

        public int AddLeft
        {
            get
            {
                return this.addLeft;
            }
        }

        public int AddRight
        {
            get
            {
                return this.addRight;
            }
        }

        public int AddTop
        {
            get
            {
                return this.addTop;
            }
        }
    }
}
