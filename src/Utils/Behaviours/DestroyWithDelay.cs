/*
 * Destroys its own game object once the accumulated frame time reaches Delay seconds.
 */
using UnityEngine;


namespace Utils.Behaviours
{
    public class DestroyWithDelay : MonoBehaviour
    {
        private float currentTime;

        [Tooltip("The delay in seconds with which the object will be destroyed.")]
        public float Delay = 1f;

        void Start()
        {
            // The count starts at one frame's delta. Example: with Delay 1 and steady 0.25-second
            // frames, the totals run 0.5, 0.75, 1.0, so the object is destroyed on the third
            // Update.
            currentTime = Time.deltaTime;
        }

        void Update()
        {
            currentTime += Time.deltaTime;
            if (currentTime >= Delay)
            {
                Destroy(this.gameObject);
            }
        }
    }
}
