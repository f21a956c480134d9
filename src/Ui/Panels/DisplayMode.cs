namespace Ui.Panels
{
	/// <summary>
	/// How a CaptionPanel paints itself: a header strip of 64 pixels at the top, a welcome or
	/// finish page with the side image, or nothing.
	/// </summary>
	public enum DisplayMode
	{
		Header,
		Welcome,
		Finish,
		Custom
	}
}
