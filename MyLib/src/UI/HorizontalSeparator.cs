/*
 * Draws a two-pixel etched line across the control's vertical middle: a grey line fading in from
 * transparent over the left half and out over the right, with a white line one pixel below.
 * OnResize pins the height to 8 pixels, and ResizeRedraw repaints the gradients when the width
 * changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

using MyLib.Pix32;

namespace MyLib.UI
{
	public class HorizontalSeparator
		: Control
	{
		private System.ComponentModel.IContainer components = null;
	
		public HorizontalSeparator()
		{
			InitializeComponent();
			SetStyle(ControlStyles.ResizeRedraw, true);
		}
	
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		protected override void OnPaint(PaintEventArgs pe)
		{
			// With Width 100 and Height 8, rect spans x 0 to 50 and rect2 x 50 to 100, both at y
			// 4; the white pair moves to y 5.
			Rectangle rect = new Rectangle(0, Height / 2, Width / 2, 1);
			Rectangle rect2 = new Rectangle(rect.Right, rect.Top, Width - rect.Right, 1);

			DrawingUtil.DrawGradientRectangle(
				pe.Graphics, rect, Color.Transparent, Color.Gray, LinearGradientMode.Horizontal);

			DrawingUtil.DrawGradientRectangle(
				pe.Graphics, rect2, Color.Gray, Color.Transparent, LinearGradientMode.Horizontal);
			
			rect.Offset(0, 1);
			rect2.Offset(0, 1);

			DrawingUtil.DrawGradientRectangle(
				pe.Graphics, rect, Color.Transparent, Color.White, LinearGradientMode.Horizontal);

			DrawingUtil.DrawGradientRectangle(
				pe.Graphics, rect2, Color.White, Color.Transparent, LinearGradientMode.Horizontal);

			base.OnPaint(pe);
		}

		protected override void OnResize(EventArgs e)
		{
			// Setting Height raises another resize, where this check stops the recursion.
			if (this.Height != 8)
			{
				this.Height = 8;
			}

			base.OnResize(e);
		}
	}
}
