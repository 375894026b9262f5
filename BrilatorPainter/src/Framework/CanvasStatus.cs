/*
 * Holds a canvas location and size, and raises LocationChanged or SizeChanged after each
 * assignment so that listeners can react to either value.
 */
namespace Brilator.Painter.Framework
{
    using System;
    using System.Drawing;

    public class CanvasStatus
    {
        private Point location;
        private Size size;

        public event EventHandler LocationChanged;

        public event EventHandler SizeChanged;

        public Point Location
        {
            get
            {
                return this.location;
            }
            set
            {
                // The field is stored before the event fires, so handlers that read Location see
                // the new value. The event fires on every set, even when the value did not change.
                this.location = value;
                // With no subscribers the event is null and is skipped.
                if (this.LocationChanged != null)
                {
                    this.LocationChanged(this, EventArgs.Empty);
                }
            }
        }

        public Size Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size = value;
                if (this.SizeChanged != null)
                {
                    this.SizeChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
