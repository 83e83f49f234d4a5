namespace InControl
{
	/// <summary>
	/// Axes that can be locked; None is 0, the default.
	/// </summary>
	public enum LockAxis
	{
		None,
		Horizontal,
		Vertical
	}
}
