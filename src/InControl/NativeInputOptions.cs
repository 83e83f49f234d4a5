namespace InControl
{
	/// <summary>
	/// Option values stored in a plain struct; a default instance has every field zero.
	/// </summary>
	public struct NativeInputOptions
	{
		public ushort updateRate;
		public int enableXInput;
		public int preventSleep;
	}
}
