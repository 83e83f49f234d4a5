/*
 * Forwards 2D trigger enters and exits on a gate's collider to that gate. A collider counts as a
 * player only when its grandparent transform carries a PlayerControl; colliders with no
 * grandparent, or whose grandparent has none, are ignored. The creating gate sets Gate.
 */
using UnityEngine;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Level;

namespace SelsaRio.Schlicht.Mechanics.Level
{
    public class GateTriggerControl : MonoBehaviour
    {
        public Gate Gate;

        protected virtual void OnTriggerEnter2D(Collider2D other)
        {
            if (other.transform.parent && other.transform.parent.parent)
            {
                PlayerControl player = other.transform.parent.parent.GetComponent<PlayerControl>();
                if (player)
                {
                    this.Gate.RaiseOnPlayerEnter(player);
                }
            }
        }

        protected virtual void OnTriggerExit2D(Collider2D other)
        {
            if (other.transform.parent && other.transform.parent.parent)
            {
                PlayerControl player = other.transform.parent.parent.GetComponent<PlayerControl>();
                if (player)
                {
                    this.Gate.RaiseOnPlayerLeave(player);
                }
            }
        }
    }
}
