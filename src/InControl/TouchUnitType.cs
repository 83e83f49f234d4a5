namespace InControl
{
	/// <summary>
	/// How touch sizes are measured; Percent is the default.
	/// </summary>
	public enum TouchUnitType
	{
		Percent,
		Pixels
	}
}
