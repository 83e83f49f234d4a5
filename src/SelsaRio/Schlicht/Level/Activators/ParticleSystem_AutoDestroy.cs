using UnityEngine;

namespace SelsaRio.Schlicht.Level.Activators
{
    /// <summary>
    /// This class checks whether a particle system is still alive
    /// and if it isnt, destroys the particle system
    /// </summary>
    public class ParticleSystem_AutoDestroy : MonoBehaviour
    {
        /// <summary>
        /// The particle system of this object
        /// </summary>
        private ParticleSystem _sys;

        /// <summary>
        /// Hooks onto the particle system
        /// </summary>
        public void Awake()
        {
            _sys = GetComponent<ParticleSystem>();
        }


        /// <summary>
        /// Destroys the object if the particle system is not ALIVE
        /// </summary>
        public void Update()
        {
            // IsAlive is false once no particles remain and emission has stopped, so stopping the
            // system leads to this object being destroyed.
            if (!_sys.IsAlive())
            {
                // The whole GameObject is destroyed, not only the component.
                Destroy(_sys.gameObject);
            }
        }
    }
}
