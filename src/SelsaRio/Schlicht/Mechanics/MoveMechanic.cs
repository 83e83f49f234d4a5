/*
 * Input mechanic that moves the player on each held-input call, passing the current VectorValue,
 * but only while the player is alive and has control.
 */
using SelsaRio.Schlicht.Level.Player;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
    public class MoveMechanic : PlayerMechanic
    {
        public override void ExecuteIsPressed()
        {
            if (Player.IsAlive && Player.HasControl)
            {
                Player.MoveIsPressed(VectorValue);
            }
        }

        public override void ExecuteOnPressed()
        {
        }

        public override void ExecuteOnRelease()
        {
        }
    }
}
