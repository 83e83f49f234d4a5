namespace InControl
{
	/// <summary>
	/// Nine anchor positions. TopLeft is 0 and is the default.
	/// </summary>
	public enum TouchControlAnchor
	{
		TopLeft,
		CenterLeft,
		BottomLeft,
		TopCenter,
		Center,
		BottomCenter,
		TopRight,
		CenterRight,
		BottomRight
	}
}
