/*
 * Logs a console message whenever particles collide with the player core.
 */
using SelsaRio.Schlicht.Tools;
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Player
{
    public class PlayerCoreDamageControl : iTweenable
    {
        public PlayerControl Player;

        public void OnParticleCollision(GameObject other)
        {
            Debug.Log("CoreDamage!");
        }
    }
}
