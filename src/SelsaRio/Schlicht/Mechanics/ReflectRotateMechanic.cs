/*
 * Input mechanic that, while input is held and the player has control and is in a vehicle, passes
 * VectorValue to the player's reflect rotation.
 */
using SelsaRio.Schlicht.Level.Player;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
    public class ReflectRotateMechanic : PlayerMechanic
    {
        protected float rotationSpeed = 2;

        public override void ExecuteIsPressed()
        {
            if (Player.HasControl && Player.Vehicle)
            {
                Player.ReflectRotateIsPressed(VectorValue);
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
