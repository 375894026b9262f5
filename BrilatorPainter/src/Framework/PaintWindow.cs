/*
 * Turns mouse events into a pen state for an image view, which holds an image-space position and a
 * pressure, and adds stylus pressure and eraser detection from a Wintab tablet when one is
 * present. A Wintab context is opened when the window handle is created and closed when it is
 * destroyed. Each mouse handler first drains the tablet's packet queue through GetLatestPacket. It
 * then either takes pressure from the newest packet or falls back to mouse pressure. Position
 * always comes from the mouse event, never from packet coordinates, and the proximity, pen-down
 * and eraser flags shared by these handlers decide which path runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using MyLib.Pix32.UI;

namespace Brilator.Painter.Framework
{
    public class PaintWindow : ImageView
    {
        /// <summary>
        /// Raised only when packet orientation flips IsEraser; setting IsEraser directly never
        /// raises it.
        /// </summary>
        public event EventHandler IsEraserChanged;

        private WinTab.LOGCONTEXT logContext = new WinTab.LOGCONTEXT();
        private WinTab.AXIS npAxis = new WinTab.AXIS();//Stylus pressure axis
        private PenState penState = new PenState();

        /// <summary>
        /// Handle of the open Wintab context; IntPtr.Zero means no tablet, and every tablet path
        /// checks for that.
        /// </summary>
        private IntPtr hctx;
        private bool mouseInControl;
        /// <summary>
        /// True while packets keep arriving; cleared when an empty read comes more than 200 ms
        /// after the last packet and the pen is not down, which sends the mouse handlers back to
        /// plain mouse input.
        /// </summary>
        private bool proximity;
        private bool isPenDown;
        /// <summary>
        /// Makes the no-pressure message appear at most once per window.
        /// </summary>
        private bool reminded;
        /// <summary>
        /// Packets are read in batches of up to 64; a full batch tells GetLatestPacket to read
        /// again.
        /// </summary>
        private WinTab.PACKET[] penbuf = new WinTab.PACKET[64];
        private Point winOrg;
        private Size scrSize;

        public PaintWindow()
        { }

        public void RefreshEveryToolControls()
        {
            // Each child is hidden and shown again, so children that were hidden end up visible
            // too.
            foreach (Control s in Controls)
            {
                s.Visible = false;
                s.Visible = true;
            }
        }

        public bool IsEraser { get; set; }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeTablet()
        {
            if (!WinTab.IsAvailable)
            {
                return;
            }
            // Fills logContext from WTInfo, then overrides the fields below; the output extents
            // are scaled to ten times the reported range.
            WinTab.WTInfo(4, 0, logContext);
            logContext.lcName = "PaintWindow";
            logContext.lcOptions |= WinTab.CXO_SYSTEM;
            logContext.lcMsgBase = 0x7FF0;
            logContext.lcPktData = WinTab.PK.X | WinTab.PK.Y | WinTab.PK.NORMAL_PRESSURE | WinTab.PK.ORIENTATION;
            logContext.lcPktMode = 0;
            logContext.lcMoveMask = WinTab.PK.X | WinTab.PK.Y | WinTab.PK.NORMAL_PRESSURE | WinTab.PK.ORIENTATION;
            // Button releases are reported for the same buttons as presses.
            logContext.lcBtnUpMask = logContext.lcBtnDnMask;
            logContext.lcOutExtX *= 10;
            logContext.lcOutExtY *= 10;

            hctx = WinTab.WTOpen(Handle, logContext, true);

            // Reads the normal-pressure axis of this context's device into npAxis; ProcessPacket
            // divides by its axMax, and zero there means no pressure.
            WinTab.WTInfo(WinTab.WTI_DEVICES + logContext.lcDevice, WinTab.DVC_NPRESSURE, npAxis);
        }

        private void FinalizeTablet()
        {
            if (hctx != IntPtr.Zero)
            {
                WinTab.WTClose(hctx);
                hctx = IntPtr.Zero;
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            InitializeTablet();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            FinalizeTablet();
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Maps a view point to image coordinates through ViewToImage and stores it; mouse handlers
        /// add 0.5 first, UpdatePenState does not.
        /// </summary>
        private void SetPenPos(float x, float y)
        {
            PointF p = new PointF(x, y);
            p = ViewToImage(p);
            penState.X = p.X;
            penState.Y = p.Y;
        }

        private void ProcessPacket(WinTab.PACKET pkt, float mouseX, float mouseY)
        {
            // A device without a pressure axis gets constant full pressure; the first such packet
            // also shows a message and clears pen-down and proximity.
            if (npAxis.axMax == 0)
            {
                if (!reminded)
                {
                    CommonLib.UI.MessageWindow.Show(Properties.Resources.NoPressure,
                            Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    reminded = true;
                    isPenDown = false;
                    proximity = false;
                }
                penState.Pressure = 1.0f;

                SetPenPos(mouseX + 0.5f, mouseY + 0.5f);
                return;
            }
            winOrg = new Point(0, 0);
            winOrg = PointToScreen(winOrg);

            // Scales raw pressure by the axis maximum, e.g. 512 with axMax 1024 gives 0.5.
            penState.Pressure = (float)pkt.pkNormalPressure / (float)npAxis.axMax;

            SetPenPos(mouseX + 0.5f, mouseY + 0.5f);
        }

        private WinTab.PACKET? tempPacket = null;

        private WinTab.PACKET? GetLatestPacket()
        {
            if (hctx == IntPtr.Zero)
            {
                return null;
            }

            WinTab.PACKET? latest = null;
            int npkts = penbuf.Length;
            // Loops while WTPacketsGet fills the whole buffer, so the queue is drained and only
            // the newest packet is kept; e.g. 150 queued packets take reads of 64, 64 and 22.
            while (npkts == penbuf.Length)
            {
                npkts = WinTab.WTPacketsGet(hctx, penbuf.Length, penbuf);
                if (npkts > 0)
                {
                    latest = penbuf[npkts - 1];
                    tempPacket = latest;
                    packetTime = DateTime.Now;
                    proximity = true;
                    // Eraser state changes only while the pen is up, so a stroke keeps its tool; a
                    // negative altitude turns it on, a positive one turns it off, zero changes
                    // nothing.
                    if (!isPenDown)
                    {
                        if (latest.Value.pkOrientation.orAltitude < 0 && !IsEraser)
                        {
                            IsEraser = true;
                            IsEraserChanged(this, EventArgs.Empty);
                        }
                        else if (latest.Value.pkOrientation.orAltitude > 0 && IsEraser)
                        {
                            IsEraser = false;
                            IsEraserChanged(this, EventArgs.Empty);
                        }
                    }
                }
                else//npkts==0
                {
                    // During a stroke with an empty queue the last stored packet is reused, so
                    // pressure does not drop out between packets.
                    if (isPenDown && proximity)
                    {
                        latest = tempPacket;
                    }
                    else
                    {
                        if ((DateTime.Now - packetTime).TotalMilliseconds > 200)
                        {
                            proximity = false;
                        }
                    }
                }
            }
            return latest;
        }

        DateTime packetTime;
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!mouseInControl)
            {
                if (e.Button != MouseButtons.Left)
                {
                    mouseInControl = true;
                }
            }

            // Any exception from the tablet path shows the no-pressure message once and returns
            // without calling base.OnMouseMove, so that move is not passed on.
            try
            {
                var latestPkt = GetLatestPacket();
                if (proximity && hctx != IntPtr.Zero)
                {
                    // In tablet mode a move with no packet leaves position and pressure unchanged.
                    if (latestPkt != null)
                    {
                        ProcessPacket(latestPkt.Value, e.X, e.Y);
                    }
                }
                else
                {
                    // Plain mouse input leaves pressure alone while hovering and forces 1.0 while
                    // the button is held.
                    if (isPenDown)
                    {
                        penState.Pressure = 1.0f;
                    }
                    SetPenPos(e.X + 0.5f, e.Y + 0.5f);
                }
            }
            catch (Exception)
            {
                if (!reminded)
                {
                    CommonLib.UI.MessageWindow.Show(Properties.Resources.NoPressure,
                            Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    reminded = true;
                    isPenDown = false;
                }
                return;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Set before GetLatestPacket, so that call already freezes the eraser state and
                // may reuse the last packet.
                isPenDown = true;
                winOrg = new Point(0, 0);
                winOrg = PointToScreen(winOrg);
                scrSize = Screen.FromControl(this).Bounds.Size;

                var latestPkt = GetLatestPacket();
                if (proximity && hctx != IntPtr.Zero)
                {
                    if (latestPkt != null)
                    {
                        ProcessPacket(latestPkt.Value, e.X, e.Y);
                    }
                    else
                    {
                        SetPenPos(e.X + 0.5f, e.Y + 0.5f);
                        // The pen is in proximity but no packet has arrived yet, so the stroke
                        // starts at near-zero pressure instead of full.
                        penState.Pressure = 0.01f;
                    }
                }
                else
                {
                    SetPenPos(e.X + 0.5f, e.Y + 0.5f);
                    penState.Pressure = 1.0f;
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                isPenDown = false;
                // Pressure drops to zero, and the drain that follows keeps packets from this
                // stroke from being read at the next press.
                penState.Pressure = 0.0f;
                GetLatestPacket();//清空缓冲区
            }
            base.OnMouseUp(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
        }

        public override void UpdatePenState(PointF location)
        {
            SetPenPos(location.X, location.Y);
        }

        /// <summary>
        /// Hidden from the property browser; returns the same PenState instance that the handlers
        /// update.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public PenState PenState { get { return penState; } }
    }
}
