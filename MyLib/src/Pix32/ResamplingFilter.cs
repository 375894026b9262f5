namespace MyLib.Pix32
{
	/// <summary>
	/// The interpolation Surface.Resample uses.
	/// </summary>
	public enum ResamplingFilter
	{
		Point,
		Linear,
		Bicubic
	}
}
