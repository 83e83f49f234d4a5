using UnityEngine;
using DERU.Player;
using SelsaRio.Menu;

namespace SelsaRio.InputHandling
{
    [CreateAssetMenu(fileName = "SoloControls", menuName = "DERU/SoloControls")]
    public class SoloControls : PlayerControls
    {
    }
}
