namespace InControl
{
	/// <summary>
	/// Log severity levels; Info is 0, the default severity.
	/// </summary>
	public enum LogMessageType
	{
		Info,
		Warning,
		Error
	}
}
