namespace InControl
{
	/// <summary>
	/// Transport kinds stored as ushort; Unknown is 0, the default.
	/// </summary>
	public enum NativeDeviceTransportType : ushort
	{
		Unknown,
		USB,
		Bluetooth
	}
}
