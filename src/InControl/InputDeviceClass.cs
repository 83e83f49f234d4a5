namespace InControl
{
	/// <summary>
	/// The categories of device; Unknown is 0 and is the default value.
	/// </summary>
	public enum InputDeviceClass
	{
		Unknown,
		Keyboard,
		Mouse,
		Controller,
		Remote,
		FlightStick
	}
}
