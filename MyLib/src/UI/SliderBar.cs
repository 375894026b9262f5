/*
 * A horizontal slider control. A left-button press sets Value from the mouse x and starts a drag,
 * and moves keep updating it. The release sets Value once more, ends the drag and raises
 * ValuePicked. Every setter restores minimum ≤ value ≤ maximum, and a changed Value repaints the
 * track and thumb.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MyLib.UI
{
	/// <summary>
	/// A thin horizontal slider: pressing or dragging the mouse sets Value from the x position
	/// (left edge Minimum, right edge Maximum); releasing raises ValuePicked.
	/// </summary>
	public class SliderBar
		: Control
	{
		int minimum = 0;
		int maximum = 100;
		int value = 0;
		bool dragging;

		public event EventHandler ValuePicked;

		public SliderBar()
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
		}

		public int Minimum
		{
			get { return minimum; }
			set
			{
				minimum = value;
				if (maximum < minimum) maximum = minimum;
				// Re-assigning the stored value clamps it into the new range.
				Value = this.value;
			}
		}

		public int Maximum
		{
			get { return maximum; }
			set
			{
				maximum = value;
				if (minimum > maximum) minimum = maximum;
				Value = this.value;
			}
		}

		/// <summary>
		/// Kept within Minimum..Maximum.
		/// </summary>
		public int Value
		{
			get { return value; }
			set
			{
				int v = MathX.Clamp(value, minimum, maximum);
				if (v == this.value) return;
				this.value = v;
				Invalidate();
			}
		}

		/// <summary>
		/// Maps x linearly over 0..w with rounding. For example, with Minimum 0, Maximum 100 and a
		/// width of 201, w is 200 and x = 50 gives 25; x past w gives Maximum.
		/// </summary>
		int ValueFromX(int x)
		{
			// At least 1, so a width of 0 or 1 does not divide by zero.
			int w = Math.Max(1, ClientSize.Width - 1);
			return minimum + (int)Math.Round((double)(maximum - minimum) * MathX.Clamp(x, 0, w) / w);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				dragging = true;
				Value = ValueFromX(e.X);
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (dragging)
			{
				Value = ValueFromX(e.X);
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (dragging)
			{
				dragging = false;
				Value = ValueFromX(e.X);
				// Reached only for a drag begun by a left-button press.
				if (ValuePicked != null)
				{
					ValuePicked(this, EventArgs.Empty);
				}
			}
			base.OnMouseUp(e);
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			Rectangle track = new Rectangle(0, Height / 2 - 1, Width - 1, 2);
			pe.Graphics.FillRectangle(SystemBrushes.ControlDark, track);

			// When Minimum equals Maximum this is 1, so the thumb sits at the left edge.
			int range = Math.Max(1, maximum - minimum);
			int x = (int)((long)(value - minimum) * (Width - 1) / range);
			Rectangle thumb = new Rectangle(x - 3, 0, 6, Height - 1);
			pe.Graphics.FillRectangle(SystemBrushes.ControlText, thumb);

			base.OnPaint(pe);
		}
	}
}
