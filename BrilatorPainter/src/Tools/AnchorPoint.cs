using System;
using System.Drawing;

namespace Brilator.Painter.Tools
{
    /// <summary>
    /// One anchor of a Bezier path drawn by the curve tool: the point the curve passes through and
    /// the two handles that shape the segments before and after it.
    /// </summary>
    public class AnchorPoint
    {
        private Point bezierPoint;
        private Point controlPoint1;
        private Point controlPoint2;

        public AnchorPoint(Point bezierPoint, Point controlPoint1, Point controlPoint2)
        {
            this.bezierPoint = bezierPoint;
            this.controlPoint1 = controlPoint1;
            this.controlPoint2 = controlPoint2;
        }

        /// <summary>
        /// The point the curve passes through.
        /// </summary>
        public Point BezierPoint
        {
            get { return bezierPoint; }
            set { bezierPoint = value; }
        }

        /// <summary>
        /// Handle of the segment that ends at this anchor.
        /// </summary>
        public Point ControlPoint1
        {
            get { return controlPoint1; }
            set { controlPoint1 = value; }
        }

        /// <summary>
        /// Handle of the segment that starts at this anchor.
        /// </summary>
        public Point ControlPoint2
        {
            get { return controlPoint2; }
            set { controlPoint2 = value; }
        }
    }
}
