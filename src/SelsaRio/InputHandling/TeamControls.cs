/*
 * Concrete controls asset; with two devices UpdateControls keeps Controller for this type.
 */
using UnityEngine;

namespace SelsaRio.InputHandling
{
    [CreateAssetMenu(fileName = "TeamControls", menuName = "DERU/TeamControls")]
    public class TeamControls : PlayerControls
    {
    }
}
