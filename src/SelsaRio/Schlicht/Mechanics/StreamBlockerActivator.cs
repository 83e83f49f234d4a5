/*
 * Opens the stream blocker when particles hit this child. It turns off its own collider, rotates
 * the parent about z so that the parent's x axis points from the emitting object toward this one,
 * and activates every sibling. For example, a source directly below gives diff (0, 1) and
 * therefore 90°.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
    public class StreamBlockerActivator : MonoBehaviour
    {
        public float WaitTime = 1f;

        void OnParticleCollision(GameObject other)
        {
            GetComponent<BoxCollider2D>().enabled = false;
            Vector3 diff = transform.position - other.transform.position;
            // Signed degrees, so hits from below and from above turn the blocker opposite ways.
            float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
            transform.parent.transform.rotation = Quaternion.Euler(0, 0, angle);

            Activate();
        }

        void Activate()
        {
            for (int i = 0; i < transform.parent.childCount; i++)
            {
                transform.parent.GetChild(i).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides every child of the parent, including this one.
        /// </summary>
        public void Deactivate()
        {

            for (int i = 0; i < transform.parent.childCount; i++) {
                transform.parent.GetChild(i).gameObject.SetActive(false);
            }
        }

    }
}
