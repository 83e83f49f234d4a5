/*
 * Re-enables player hit counting on the NPCDeathCounter of each object in Cage.
 */
using UnityEngine;

public class SetPlayerHitAnimTrue : MonoBehaviour {

    public GameObject[] Cage;

    public void SetPlayerHitOnTrue()
    {
        for (int i = 0; i < Cage.Length; i++)
        {
            Cage[i].GetComponent<NPCDeathCounter>().PlayerCanHit = true;
        }
    }
}
