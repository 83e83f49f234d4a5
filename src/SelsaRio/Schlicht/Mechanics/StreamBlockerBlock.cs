/*
 * Passes particle hits on to the StreamBlocker on its parent.
 */
using UnityEngine;
namespace SelsaRio.Schlicht.Mechanics
{
    public class StreamBlockerBlock : MonoBehaviour
    {
        void Start()
        {
        }

        void FixedUpdate()
        {

        }


        void OnParticleCollision(GameObject other)
        {
            transform.parent.gameObject.GetComponent<StreamBlocker>().OnParticleCollision(other);
        }

        /// <summary>
        /// Casts a 0.001-unit ray along its local down direction. It returns the hit collider's
        /// object, or this object when nothing is hit.
        /// </summary>
        GameObject GetFlowingStream()
        {
            RaycastHit2D hit;

            Ray2D ray = new Ray2D(transform.position, transform.up * -1);

            hit = Physics2D.Raycast(ray.origin, ray.direction, 0.001f, 11);
            Debug.DrawRay(ray.origin, ray.direction, Color.red);
            if (hit.collider != null)
            {
                return hit.collider.gameObject;
            }

            return gameObject;
        }

    }
}
