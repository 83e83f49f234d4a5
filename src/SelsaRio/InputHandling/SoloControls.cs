/*
 * Concrete controls asset; UpdateControls keeps SharedController for this type when two devices
 * connect.
 */
using UnityEngine;

namespace SelsaRio.InputHandling
{
    [CreateAssetMenu(fileName = "SoloControls", menuName = "DERU/SoloControls")]
    public class SoloControls : PlayerControls
    {
    }
}
