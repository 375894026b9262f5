using System.Drawing;

namespace MyLib.OpenPSDLib.Photoshop
{
	/// <summary>
	/// One layer read by PSDDocument: its pixels at the size of its rectangle, and the rectangle
	/// placing them on the document.
	/// </summary>
	public class PSDLayer
	{
		/// <summary>
		/// A 32bpp ARGB copy of the layer pixels; the layer's opacity is not applied to it.
		/// </summary>
		public Bitmap Bitmap { get; internal set; }

		/// <summary>
		/// Left, top, width and height in document pixels.
		/// </summary>
		public Rectangle Rectangle { get; internal set; }

		internal string Name { get; set; }
		internal byte Opacity { get; set; }
		internal bool Visible { get; set; }
		internal string BlendModeKey { get; set; }

		internal PSDLayer() { }
	}
}
