/*
 * Defines an InControl device profile that marks a device as a keyboard with an unknown style.
 */
namespace SelsaRio.InputHandling
{
    public class DERUKeyboardProfile : InControl.UnityInputDeviceProfile
    {
        public DERUKeyboardProfile()
        {
            Name = "Unity Keyboard";
            Meta = "UnityKeyboardProfile";

            DeviceClass = InControl.InputDeviceClass.Keyboard;
            DeviceStyle = InControl.InputDeviceStyle.Unknown;
        }
    }
}
