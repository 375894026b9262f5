namespace MyLib.Pix32
{
	/// <summary>
	/// Int channels for summing many pixels (kernels, averages) without byte overflow.
	/// </summary>
	public struct IntPixel
	{
		public int B;
		public int G;
		public int R;
		public int A;
	}
}
