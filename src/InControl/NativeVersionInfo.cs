namespace InControl
{
	/// <summary>
	/// Four unsigned version parts; a default instance reads as 0.0.0.0.
	/// </summary>
	public struct NativeVersionInfo
	{
		public uint major;
		public uint minor;
		public uint patch;
		public uint build;
	}
}
