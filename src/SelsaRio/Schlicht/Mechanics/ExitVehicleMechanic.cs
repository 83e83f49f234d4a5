/*
 * Input mechanic that acts only on release: when the player is in a vehicle and has control, it
 * asks the player to exit.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
    public class ExitVehicleMechanic : PlayerMechanic
    {

        public override void ExecuteIsPressed()
        {
        }

        public override void ExecuteOnPressed()
        {
        }

        public override void ExecuteOnRelease()
        {
            if (Player.Vehicle && Player.HasControl)
            {
                Player.ExitVehicle(true);
            }
        }
    }
}
