namespace InControl
{
	/// <summary>
	/// Reads a device control both as a float value and as a bool state.
	/// </summary>
	public interface InputControlSource
	{
		float GetValue( InputDevice inputDevice );
		bool GetState( InputDevice inputDevice );
	}
}
