namespace InControl
{
	/// <summary>
	/// Holds one log entry's text together with its severity type.
	/// </summary>
	public struct LogMessage
	{
		public string text;
		public LogMessageType type;
	}
}
