namespace InControl
{
	/// <summary>
	/// Named device styles; Unknown is 0, so a style that was never set reads as Unknown.
	/// </summary>
	public enum InputDeviceStyle
	{
		Unknown,

		// Gamepads.
		Xbox360,
		XboxOne,
		PlayStation2,
		PlayStation3,
		PlayStation4,
		PlayStationVita,
		PlayStationMove,
		Ouya,
		Steam,
		AppleMFi,
		AmazonFireTV,
		NVIDIAShield,
		NintendoNES,
		NintendoSNES,
		Nintendo64,
		NintendoGameCube,
		NintendoWii,
		NintendoWiiU,
		NintendoSwitch,
		Vive,
		Oculus
	}
}
