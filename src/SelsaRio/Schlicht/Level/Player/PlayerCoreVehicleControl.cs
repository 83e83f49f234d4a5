/*
 * When the player core collides with a vehicle whose colour differs from the player's and which
 * allows entry, makes the player enter that vehicle.
 */
using SelsaRio.Schlicht.Tools;
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Player
{
    public class PlayerCoreVehicleControl : iTweenable
    {
        public PlayerControl Player;

        public void OnCollisionEnter2D(Collision2D collision)
        {
            VehicleControl vControl = collision.gameObject.GetComponent<VehicleControl>();

            if (vControl && vControl.Interactable_Color != Player.Interactable_Color
                && vControl.CanEnterVehicle)
            {
                Player.EnterVehicle(vControl, true);
            }
        }
    }
}
