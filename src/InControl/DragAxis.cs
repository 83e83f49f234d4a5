namespace InControl
{
	/// <summary>
	/// The axes a drag may follow; Both is 0, the default.
	/// </summary>
	public enum DragAxis
	{
		Both,
		Horizontal,
		Vertical
	}
}
