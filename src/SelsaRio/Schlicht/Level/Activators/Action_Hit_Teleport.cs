using SelsaRio.Schlicht.Mechanics;
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Activators
{
    /// <summary>
    /// This class represents the action of teleporting
    /// a stream from one object to another.
    /// </summary>
    public class Action_Hit_Teleport : Action_Base
    {
        /// <summary>
        /// The transform that the stream should be emitted from
        /// </summary>
        public Transform exit;

        /// <summary>
        /// The particle system from the exit
        /// </summary>
        public GameObject hitObject;

        /// <summary>
        /// Whether the system is hit by
        /// a common game object or a particle system
        /// </summary>
        public bool isParticles;

        /// <summary>
        /// Init
        /// </summary>
        private void Awake()
        {
        }

        /// <summary>
        /// The stream is teleported from one place to another
        ///
        /// Streams can be teleported either as a game object or
        /// as a particle system.
        ///
        /// The colliding component instantiates a replacement from the object
        /// that was hit
        /// </summary>
        /// <param name="_particle">The particle system</param>
        /// <param name="_hitObject">The hit object</param>
        /// <param name="_collisionData">The collision data</param>
        public override void Hit_Action(GameObject _particle, GameObject _hitObject,
            ParticleCollisionEvent _collisionData)
        {
            // Only the presence of a ParticleSystem decides the path; the isParticles field is not
            // read here.
            var mechanic = _particle.GetComponent<ParticleSystem>();
            // The incoming object is marked to destroy itself once its particles die out.
            _particle.AddComponent<ParticleSystem_AutoDestroy>();
            if (mechanic) TeleportParticles(_particle);
            else TeleportGameObject(_particle);
        }

        public override void Hit_Action_End()
        {
            // Stopping the copy, if there is one, lets its remaining particles fade, and clearing the
            // reference lets the next hit create a new copy.
            if (hitObject) hitObject.GetComponent<ParticleSystem>().Stop();
            hitObject = null;
        }

        /// <summary>
        /// Teleport a game object
        /// </summary>
        /// <param name="_object">The game object to teleport</param>
        public void TeleportGameObject(GameObject _object)
        {
            _object.transform.position = exit.position;
        }

        /// <summary>
        /// Teleport a particle system
        /// </summary>
        /// <param name="_particle">The particle system to teleport</param>
        public void TeleportParticles(GameObject _particle)
        {
            // Only one copy exists at the exit at a time; further hits while it is alive are
            // ignored.
            if (hitObject == null)
            {
                hitObject = Instantiate(_particle);
                hitObject.transform.position = exit.position;
                // The copy keeps the incoming rotation, so the stream leaves the exit in the same
                // direction it entered.
                hitObject.transform.rotation = _particle.transform.rotation;
            }
        }
    }
}
