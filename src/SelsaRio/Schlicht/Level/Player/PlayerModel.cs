/*
 * Asset created from the editor's asset menu that stores the player's colour, core material, two
 * transitions and a goal sound effect; it holds values only and has no behaviour of its own.
 */
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Tools;
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Player {

    [CreateAssetMenu(fileName = "PlayerModel", menuName = "DERU/PlayerModel")]
    public class PlayerModel : ScriptableObject
    {
        public Color Color;
        public Material CoreMaterial;

        [Header("These Transitions will happen when moving or when changing the Size!")]
        [Header("The Event Transitions will happen at certain events, only AnimationTime and the easing are used by now")]
        public SimpleTransition AlifeTransition;
        public SimpleTransition LevelFinishedTransition;
        public AudioClip SFX_Goal_Success;
    }

}
