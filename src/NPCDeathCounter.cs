/*
 * Counts NPC vehicle hits and player hits entering this trigger and mirrors both counts into
 * HubAnim parameters.
 */
using UnityEngine;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Level.Player;

public class NPCDeathCounter : MonoBehaviour {

    public Animator HubAnim;
    public int Hits;
    public int PlayerHits;
    public bool PlayerCanHit;


    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.transform.parent.transform.GetComponent<NPC_VehicleControl>())
        {
            HubAnim.SetBool("Hit", true);
            Hits = Hits + 1;
            HubAnim.SetInteger("Hits", Hits);
        }

        if (col.gameObject.transform.GetComponentInParent<PlayerControl>() != null && PlayerCanHit == true)
        {
            PlayerHits = PlayerHits + 1;
            HubAnim.SetInteger("PlayerHits", PlayerHits);
            // A player hit counts only once until SetPlayerHitOnTrue sets PlayerCanHit again.
            PlayerCanHit = false;
        }

    }
}
