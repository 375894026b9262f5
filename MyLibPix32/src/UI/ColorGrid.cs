using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace MyLib.Pix32.UI
{
        /// <summary>
        /// منبسط ساز رنگها
        /// </summary>
    public class ColorGrid : Control
    {
        /// <summary>
        /// رنگها
        /// </summary>
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public ColorList Colors
        {
                // Replacing the list repaints at once. Readers such as HotEntry assume a valid
                // index into it, so the hot cell is cleared until the mouse
                // moves.
                get { return colorList; }
                set { colorList = value; hotIndex = -1; Refresh(); }
        }
            
        /// <summary>
        /// اندازه سلها
        /// </summary>
        [DefaultValue(13)]
        public int CellSize
        {
                get { return cellSize; }
                // Unlike CellSpacing, this setter does not repaint, so a new size shows only on
                // the next paint.
                set { cellSize = value; }
        }

        /// <summary>
        /// فاصله بين سلها
        /// </summary>
        [DefaultValue(3)]
        public int CellSpacing
        {
                get { return cellSpacing; }
                set { cellSpacing = value; Refresh(); }
        }

        /// <summary>
        /// نمایه رنگ لغزیده
        /// </summary>
        [Browsable(false)]
        public int HotIndex
        {
                get { return hotIndex; }
        }

        /// <summary>
        /// رنگ لغزیده
        /// </summary>
        [Browsable(false)]
        public ColorListEntry HotEntry
        {
                get
                {
                        // Negative means no cell is under the mouse; hotIndex is set by
                        // IndexFromPoint, which returns -1 or a valid index, or reset to -1.
                        if (hotIndex < 0) { return null; }
                        return colorList[hotIndex];
                }
        }

        /// <summary>
        /// متوقف کردن
        /// </summary>
        [DefaultValue(false)]
        public new bool TabStop
        {
                get { return base.TabStop; }
                set { base.TabStop = value; }
        }


        ColorList colorList = new ColorList();

        int cellSize = 13;
        int cellSpacing = 3;
        int hotIndex = -1;        
        ToolTip toolTip;

        /// <summary>
        /// سازنده پیش فرض
        /// </summary>
        public ColorGrid()
        {
                DoubleBuffered = true;
                toolTip = new ToolTip();
                this.TabStop = false;
                // Six gray steps from black to white, then 64 white cells, give 70 entries in all.
                colorList.Add(Color.Black);
                colorList.Add(Color.FromArgb(unchecked((int)0xff333333)));
                colorList.Add(Color.FromArgb(unchecked((int)0xff666666)));
                colorList.Add(Color.FromArgb(unchecked((int)0xff999999)));
                colorList.Add(Color.FromArgb(unchecked((int)0xffcccccc)));
                colorList.Add(Color.White);
                for (int i = 0; i < 64; ++i) { colorList.Add(Color.White); }
        }

        /// <summary>
        /// از بین بردن
        /// </summary>
        /// <param name="disposing">آیا از بین برده می شود؟</param>
        protected override void Dispose(bool disposing)
        {
                // The tooltip is created in the constructor, so it is never null here.
                if (disposing) { toolTip.Dispose(); }
                base.Dispose(disposing);
        }

        /// <summary>
        /// مرحله رنگ کردن
        /// </summary>
        /// <param name="e">داده مرحله رنگ کردن</param>
        protected override void OnPaint(PaintEventArgs e)
        {
                if (colorList.Count > 0)
                {
                        Pen pen = new Pen(ForeColor);
                        int x = cellSpacing;
                        int y = cellSpacing;
                        for (int i = 0; i < colorList.Count; ++i)
                        {
                                // Wrap when the next cell plus its trailing gap would pass the
                                // right edge. With size 13 and spacing 3, each cell takes 16
                                // pixels.
                                if (x + cellSize + cellSpacing > Width)
                                {
                                        x = cellSpacing;
                                        y += cellSize + cellSpacing;
                                        // Rows that start below the control are not drawn; the
                                        // remaining entries are skipped.
                                        if (y > Height) { break; }
                                }
                                Rectangle cell = new Rectangle(x, y, cellSize, cellSize);
                                using (Brush brush = new SolidBrush(colorList[i].Color))
                                {
                                        e.Graphics.FillRectangle(brush, cell);
                                }
                                e.Graphics.DrawRectangle(pen, cell);
                                x += cellSize + cellSpacing;
                        }
                        pen.Dispose();
                }
                if (this.DesignMode)
                {
                        e.Graphics.DrawRectangle(Pens.Black, new Rectangle(0, 0, Width - 1, Height - 1));
                }
                base.OnPaint(e);
        }

        private int IndexFromPoint(Point pt)
        {
                // This counts the cells per row the same way OnPaint wraps them. For example,
                // width 100 with size 13 and spacing 3 gives (100-3)/16 = 6.
                int xCells = (Width - cellSpacing) / (cellSize + cellSpacing);
                if (xCells <= 0) { return -1; }
                if (pt.X < cellSpacing || pt.Y < cellSpacing) { return -1; }
                int x = (pt.X - cellSpacing) / (cellSize + cellSpacing);
                // A remainder above cellSize lands in the gap. A remainder equal to cellSize still
                // counts as inside, matching the border DrawRectangle puts on the right edge.
                if ((pt.X - cellSpacing) % (cellSize + cellSpacing) > cellSize) { return -1; }
                if (x >= xCells) { return -1; }
                int y = (pt.Y - cellSpacing) / (cellSize + cellSpacing);
                if ((pt.Y - cellSpacing) % (cellSize + cellSpacing) > cellSize) { return -1; }
                // Cells are laid out row by row. Row 2, column 1 with 6 per row gives index 13.
                int i = y * xCells + x;
                if (i < colorList.Count) { return i; }
                return -1;
        }

        /// <summary>
        /// لغزیدن ماوس فوق منبسط ساز رنگ
        /// </summary>
        /// <param name="e">داده مربوط به این مجموعه</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
                int newHotIndex = IndexFromPoint(e.Location);
                // The tip is reset only when the hot cell changes, so it does not flicker on every
                // mouse move.
                if (newHotIndex != hotIndex)
                {
                        hotIndex = newHotIndex;
                        if (newHotIndex >= 0)
                        {
                                toolTip.SetToolTip(this, colorList[newHotIndex].Tag);
                        }
                        else
                        {
                                // An empty tip hides the tooltip over gaps and over positions past
                                // the last entry.
                                toolTip.SetToolTip(this, "");
                        }
                }
                base.OnMouseMove(e);
        }
    }
}
