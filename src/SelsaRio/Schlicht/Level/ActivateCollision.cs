/*
 * Switches a particle stream's collision module on only while a vehicle or activator collider is
 * inside this trigger volume, and sizes the volume to the stream's reach. Start fetches the stream
 * from the grandparent and the particle system from the parent, resets the state and scales the
 * volume. The trigger callbacks keep a list of qualifying colliders, toggle the module when that
 * list becomes non-empty or empty, and update the stream's touch count. While forcedActivation is
 * set the callbacks do nothing, and OnReset copies it into the module.
 */
using SelsaRio.Schlicht.Mechanics;
using System.Collections.Generic;
using UnityEngine;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Level.Activators;

namespace SelsaRio.Schlicht.Level
{
    public class ActivateCollision : MonoBehaviour
    {
        private StreamMechanic _stream;
        public bool currentActive = false;
        private ParticleSystem parentParticles;
        private ParticleSystem.CollisionModule collModule;

        /// <summary>
        /// Is used to override the automatic activation of other Collision-Volumes by externs, only used by IcefieldMovingStream
        /// </summary>
        public bool forcedActivation = false;

        private ParticleSystem.CollisionModule collModules;

        public List<Collider2D> registeredColliders = new List<Collider2D>();

        /// <summary>
        /// Written to the module in Start as the cap on collider shapes the particles are tested
        /// against.
        /// </summary>
        private int maxCollisionShapes = 32;

        void Start()
        {
            _stream = transform.parent.parent.GetComponent<StreamMechanic>();
            parentParticles = transform.parent.GetComponent<ParticleSystem>();
            // Unity module structs write through to the particle system, so setting properties on
            // this copy changes the stream itself.
            collModule = parentParticles.collision;
            collModule.maxCollisionShapes = maxCollisionShapes;
            // OnReset uses collModule, so it has to run after the module is fetched.
            OnReset();


            // Reach is speed times lifetime: speed 5 and lifetime 2 give 10, so the volume is
            // scaled to 1.15 by 10 and placed at (0, 5, 5).
            float streamHeight
                = parentParticles.main.startSpeed.constant
                * parentParticles.main.startLifetime.constant;

            transform.localScale
                = new Vector3(1.15f, streamHeight, 1);

            transform.localPosition
                = new Vector3(0, streamHeight / 2, streamHeight / 2);
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (forcedActivation)
            {
                return;
            }
            // Only colliders whose parent carries VehicleControl or Activator_Object are
            // registered; any other collider still reaches the touch count below.
            if (other.transform.parent.GetComponent<VehicleControl>() || other.transform.parent.GetComponent<Activator_Object>())
            {
                registeredColliders.Add(other);
            }
            if (registeredColliders.Count > 0 && !collModule.enabled)
            { collModule.enabled = true; }
            currentActive = collModule.enabled;
            // The touch count moves for every collider that enters, whether it was registered or
            // not.
            _stream.touchesPlay += 1;
            CheckEngulfedState();
        }

        void OnTriggerExit2D(Collider2D other)
        {
            if (forcedActivation)
            {
                return;
            }
            if (registeredColliders.Contains(other))
            {
                registeredColliders.Remove(other);
            }
            if (registeredColliders.Count == 0 && collModule.enabled)
            { collModule.enabled = false; }
            currentActive = collModule.enabled;
            _stream.touchesPlay -= 1;
            CheckEngulfedState();
        }

        void CheckEngulfedState()
        {
            if (_stream.touchesPlay > 8)
            {
            }
        }

        public void OnReset()
        {
            // A forced volume starts with collisions on and any other starts with them off; both
            // start with an empty list.
            collModule.enabled = forcedActivation;
            currentActive = collModule.enabled;
            registeredColliders.Clear();
        }
    }
}
