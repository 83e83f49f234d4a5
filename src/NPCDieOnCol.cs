/*
 * When a collider whose parent holds NPC_VehicleControl enters this trigger, tells that vehicle to
 * Die and spawns the Death prefab at the collider's position.
 */
using UnityEngine;
using SelsaRio.Schlicht.Level;

public class NPCDieOnCol : MonoBehaviour 
{

    public GameObject Death;

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.transform.parent.transform.GetComponent<NPC_VehicleControl>())
        {
            col.transform.parent.transform.GetComponent<NPC_VehicleControl>().Die();

            Vector3 pos = col.transform.position;

            Instantiate(Death, new Vector3(pos.x, pos.y, pos.z), Quaternion.identity);
        }
    }
}
