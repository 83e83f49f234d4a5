namespace InControl
{
	/// <summary>
	/// Implementers receive an update tick and a delta time on each update.
	/// </summary>
	public interface IUpdateable
	{
		void Update( ulong updateTick, float deltaTime );
	}
}
