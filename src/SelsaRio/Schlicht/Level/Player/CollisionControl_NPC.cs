/*
 * Stuns the parent NPC movement when a player body hits it: a hit at or above
 * MiniumMagnitudeForStun stuns unless the player's vehicle is an NPC, which then also needs
 * npcStun set, and a slower hit stuns only when npcStun is set.
 */
using UnityEngine;
using SelsaRio.Schlicht.Level.Player;

namespace SelsaRio.Schlicht.Level.Player
{
    public class CollisionControl_NPC : MonoBehaviour
    {

        public NPC_Movement npcMovement;
        public float MiniumMagnitudeForStun = 1f;

        void Start()
        {
            npcMovement = this.GetComponentInParent<NPC_Movement>();
        }
        public void OnCollisionEnter2D(Collision2D Col)
        {
            PlayerControl playController = Col.gameObject.GetComponent<PlayerControl>();

            if(playController != null) //Player
            {
                // Compares the player's own rigidbody speed, not the relative collision speed, so
                // a resting player struck by the NPC falls to the slower-hit branch.
                if (npcMovement && playController && playController.PlayerRigid.velocity.magnitude >= MiniumMagnitudeForStun)
                {
                    if (playController.Vehicle.IsNPC)
                    {
                        if (npcMovement.npcStun)
                        {
                            npcMovement.Stun();
                        }
                    }
                    else
                    {
                        npcMovement.Stun();
                    }
                }
                else
                {
                    if (npcMovement.npcStun)
                    {
                        npcMovement.Stun();
                    }
                }
            }
        }

    }
}
