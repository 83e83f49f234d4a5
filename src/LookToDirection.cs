/*
 * Each frame, turns this object smoothly toward the direction formed by the Horizontal and
 * Vertical axes, using strength as the forward component.
 */
using UnityEngine;

public class LookToDirection : MonoBehaviour
{
    public float speed = 5.0f;
    public float strength = 0.0f;
    public bool rotation = false;
    
    private Quaternion qTo;    
    public float x = 0;
    public float y = 0;
    public float z = 0;
    
    void Update()
    {
        Vector3 direction = new Vector3(
            Input.GetAxis("Horizontal"),
            Input.GetAxis("Vertical"),
            strength);

        if(rotation == true)
        {
            // Converts the stick angle from radians to degrees and negates it; Horizontal 1 with
            // Vertical 0 gives -90.
            z = -Mathf.Atan2(Input.GetAxis ("Horizontal"), Input.GetAxis("Vertical")) * 57.29578f;

            qTo = Quaternion.LookRotation(direction) * Quaternion.Euler(x, y, z);
        }		
  		else
        {
            qTo = Quaternion.LookRotation(direction);
        }
        
        // Moves a fraction speed × deltaTime of the way per frame, so the turn eases in rather
        // than snapping.
        transform.rotation = Quaternion.Slerp(transform.rotation, qTo, speed * Time.deltaTime);
    }
}
