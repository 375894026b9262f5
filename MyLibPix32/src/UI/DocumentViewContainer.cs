using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MyLib.Pix32.UI
{
    /// <summary>
    /// Hosts the document view (ContentControl) inside the main window. When IsAllowMove is true
    /// the container can be dragged inside its parent with the left mouse button.
    /// </summary>
    public class DocumentViewContainer : Control
    {
        Control contentControl;
        bool isAllowMove;
        bool moving;
        Point moveStart;

        public DocumentViewContainer()
        {
            SetStyle(ControlStyles.ContainerControl, true);
        }

        /// <summary>
        /// The hosted control; the previous one is removed from Controls, null hosts nothing.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Control ContentControl
        {
            get { return contentControl; }
            set
            {
                if (contentControl == value) { return; }
                if (contentControl != null)
                {
                    Controls.Remove(contentControl);
                }
                contentControl = value;
                if (contentControl != null)
                {
                    Controls.Add(contentControl);
                }
            }
        }

        [DefaultValue(false)]
        public bool IsAllowMove
        {
            get { return isAllowMove; }
            set { isAllowMove = value; }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (isAllowMove && e.Button == MouseButtons.Left)
            {
                moving = true;
                moveStart = e.Location;
                Capture = true;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (moving)
            {
                Location = new Point(Left + e.X - moveStart.X, Top + e.Y - moveStart.Y);
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (moving)
            {
                moving = false;
                Capture = false;
            }
            base.OnMouseUp(e);
        }
    }
}
