using System.Collections.Generic;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Level.Player;
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Activators
{
    /// <summary>
    /// This class is the parent for "react" objects such as vortex and beam.
    /// Handles all incoming collisions and hands it over to the parent class
    /// </summary>
    public class StreamActivationCatcher : MonoBehaviour
    {
        private Activator_Object _parent;
        private List<ParticleCollisionEvent> _collisionEvents = new List<ParticleCollisionEvent>();

        private void Start()
        {
            // The parent must carry an Activator_Object; this object only forwards hits to it.
            _parent = transform.parent.GetComponent<Activator_Object>();
        }

        protected void OnParticleCollision(GameObject other)
        {
            // Particle objects without a parent are ignored.
            if (other.transform.parent != null)
            {
                ParticleSystem _particle = other.GetComponent<ParticleSystem>();

                if (_particle != null)
                {
                    // Collisions arrive repeatedly while a stream keeps hitting, which keeps its
                    // timer below the timeout. Each hit goes on with its first collision event.
                    _particle.GetCollisionEvents(gameObject, _collisionEvents);
                    _parent.RegisterSystem(_particle, gameObject, _collisionEvents[0]);
                }
            }
        }

        public void OnCollisionStay2D(Collision2D coll)
        {
            VehicleControl player = GetVehicle(coll);

            if (player)
            {
                player.CheckStayInCollsion(true);
            }
        }

        private VehicleControl GetVehicle(Collision2D coll)
        {
            VehicleControl vehicle = null;

            // A hit on a player's part counts for that player's vehicle; otherwise the nearest
            // VehicleControl above the collider is used.
            PlayerControl player = coll.transform.GetComponentInParent<PlayerControl>();
            if (player)
            {
                vehicle = player.Vehicle;
            }
            else
            {
                vehicle = coll.transform.GetComponentInParent<VehicleControl>();
            }

            return vehicle;
        }

        public void OnCollisionEnter2D(Collision2D coll)
        {
            VehicleControl vehicle = GetVehicle(coll);

            if (vehicle)
            {
                // Damage is applied once, on entry, and the vehicle tracks this activator until it
                // leaves.
                _parent.Hit(vehicle);
                vehicle.RegisterCollision(_parent);
            }
        }

        public void OnCollisionExit2D(Collision2D coll)
        {
            VehicleControl vehicle = GetVehicle(coll);

            if (vehicle)
            {
                vehicle.UnregisterCollision(_parent);
            }
        }

        public void PushOut(Transform playerTrans, Transform otherTrans, PlayerControl player, float _force)
        {
        }
    }
}
