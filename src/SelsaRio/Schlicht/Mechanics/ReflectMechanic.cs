/*
 * Input mechanic for reflecting: press and release reach the player only while it has control and
 * is in a vehicle, and a release that reaches it also clears VectorValue.
 */
using SelsaRio.Schlicht.Level.Player;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
    public class ReflectMechanic : PlayerMechanic
    {
        public override void ExecuteIsPressed()
        {
        }

        public override void ExecuteOnPressed()
        {
            if (Player.HasControl && Player.Vehicle)
            {
                Player.ReflectOnPress();
            }
        }

        public override void ExecuteOnRelease()
        {

            if (Player.HasControl && Player.Vehicle)
            {
                Player.ReflectOnRelease();
                this.VectorValue = Vector2.zero;
            }
        }
    }
}
