/*
 * Renders tool strips in the professional style with square edges and its own color table.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Brilator.Painter.UI.Style
{
	internal class ToolStripDefaultRenderer : ToolStripProfessionalRenderer
	{
		public ToolStripDefaultRenderer() : base(new DefaultColorTable())
		{
			// Square corners instead of the default rounded ones.
			RoundedEdges = false;
 
		}


	}
    internal class DefaultColorTable : ProfessionalColorTable
	{
        private Color buttonSelectedBorder = Color.Orange;

		public DefaultColorTable()
		{
           
		}
	}
}
