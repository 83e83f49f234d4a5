/*
 * A short-lived probe that is destroyed after lifetime seconds or on its first particle hit,
 * whichever comes first. OnDestroy reports the hitting object, or null after a timeout, to the
 * parent's StreamBlocker, where null resets the blocker.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
    public class StreamBlockerChecker : MonoBehaviour
    {
        float elapsedTime = 0;
        GameObject flow;
        public float lifetime = 100;

        void Start()
        {
            Destroy(this.gameObject, lifetime);
        }

        // Update is called once per frame
        void Update()
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime <= lifetime) {
            }
        }

        void OnParticleCollision(GameObject other)
        {
            flow = other;
            Destroy(this.gameObject);
        }

        void OnDestroy()
        {
            //check the flow
            StreamBlocker blocker = transform.parent.gameObject.GetComponent<StreamBlocker>();
            // The parent must carry a StreamBlocker, or this lookup returns null.
            blocker.CurrentlyAllowed = flow;

        }
    }
}
