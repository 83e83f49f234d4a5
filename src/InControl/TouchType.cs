namespace InControl
{
	/// <summary>
	/// Kinds of touch input; Direct is 0 and is the default.
	/// </summary>
	public enum TouchType
	{
		Direct,
		Indirect,
		Stylus,
		Mouse
	}
}
