namespace InControl
{
	/// <summary>
	/// The kinds of binding source. None is 0 and is the default.
	/// </summary>
	public enum BindingSourceType
	{
		None,
		DeviceBindingSource,
		KeyBindingSource,
		MouseBindingSource,
		UnknownDeviceBindingSource
	}
}
