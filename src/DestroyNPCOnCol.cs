/*
 * When an object tagged NPC collides, spawns the Death prefab at that object's position and then
 * destroys the object.
 */
using UnityEngine;

public class DestroyNPCOnCol : MonoBehaviour {

    public GameObject Death;

    void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject.tag == "NPC") 
        {
            Vector3 pos = col.transform.position;

            Instantiate(Death, new Vector3(pos.x, pos.y, pos.z), Quaternion.identity);
            DestroyObject(col.gameObject);
        }

    }
}
