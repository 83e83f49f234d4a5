using System.Collections.Generic;
using SelsaRio.Schlicht.Mechanics;
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Activators
{
    /// <summary>
    /// This class represents a stream that hit an object,
    /// is being reflected and and an exact copy of it is being
    /// instantiated and reflected
    /// </summary>
    public class Action_Reflect : Action_Base
    {
        /// <summary>
        /// The new object, that is being reflected
        /// </summary>
        public GameObject hitObject;

        /// <summary>
        /// Whether it is a particle system or 
        /// a standard game object
        /// </summary>
        public bool isParticles;


        /// <summary>
        /// A registry Helper, so that only one exact copy is being
        /// reflected per stream
        /// </summary>
        public List<GameObject> registeredSystems;

        /// <summary>
        /// Initialize the registered systems
        /// </summary>
        private void Awake()
        {
            registeredSystems = new List<GameObject>();
        }

        /// <summary>
        /// Handles the action of the stream being hit
        /// 
        /// If it is a particle system, an exact copy is being
        /// rotated based on the collision. 
        /// By default the new stream "bounces" off the object,
        /// depending on the angle of its incoming.
        /// If the object as to react in a different way,
        /// overwrite this method in the extending class
        /// </summary>
        /// <param name="_particle">The reflection system</param>
        /// <param name="_hitObject">The object that was hit</param>
        /// <param name="_collisionData">The collision data</param>
        public override void Hit_Action(GameObject _particle, GameObject _hitObject,
            ParticleCollisionEvent _collisionData)
        {
            var mechanic = _particle.GetComponent<ParticleSystem>();
            // if the object is a particle system, reflect it
            if (mechanic && !registeredSystems.Contains(_particle))
            {
                registeredSystems.Add(_particle);
                hitObject = Instantiate(_particle);
                hitObject.AddComponent<ParticleSystem_AutoDestroy>();
                hitObject.transform.position = _collisionData.intersection;
                Debug.DrawRay(_collisionData.intersection, _collisionData.normal, Color.blue, 100);
                // The outgoing direction mirrors the particle velocity about the surface normal,
                // as on a mirror.
                var reflectionVector = Vector3.Reflect(_collisionData.velocity, _collisionData.normal);
                Debug.DrawRay(_collisionData.intersection, reflectionVector, Color.red, 100);
                // Atan2 gives the angle of the reflection in the XY plane; for a reflection of (0,
                // 1) it gives 90, which becomes a Z rotation of 0.
                var rot = Mathf.Rad2Deg * Mathf.Atan2(reflectionVector.y, reflectionVector.x);
                // The 90 degree offset assumes the particle system emits along its local up axis.
                hitObject.transform.eulerAngles = new Vector3(0, 0, rot - 90);
            }
        }

        public override void Hit_Action_End()
        {
            // A copy, if there is one, is stopped so its particles fade out, and the reference and
            // the registry are cleared before the next reflection.
            if (hitObject) hitObject.GetComponent<ParticleSystem>().Stop();
            hitObject = null;
            registeredSystems.Clear();
        }
    }
}
