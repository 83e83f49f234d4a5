/*
 * Defines an asset, created from the DERU editor menu, that holds arrays of game actions,
 * controller buttons and keyboard keys.
 */
using UnityEngine;
namespace SelsaRio.InputHandling
{
    [CreateAssetMenu(fileName = "DeviceMapping", menuName = "DERU/DeviceMapping")]
    public class DeviceMapping : ScriptableObject
    {
        public GameActions[] GameActions;
        public InControl.InputControlType[] Buttons;
        public InControl.Key[] KeyboardButtons;
    }

}
