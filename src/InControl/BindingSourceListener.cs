/*
 * A listener that can be reset and that listens for a binding source.
 */
namespace InControl
{
	public interface BindingSourceListener
	{
		void Reset();
		BindingSource Listen( BindingListenOptions listenOptions, InputDevice device );
	}
}
