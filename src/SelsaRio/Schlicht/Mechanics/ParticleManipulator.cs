using SelsaRio.Schlicht.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
    /// <summary>
    /// Bends registered particle streams inside RangeRadius. The effects add up, and the Update,
    /// LateUpdate and FixedUpdate flags can run it more than once per frame.
    /// </summary>
    public class ParticleManipulator : iTweenable
    {
        public bool Attract;          // pull particles to 
        public bool AttractOnX;  // only attract on x
        public bool AttractOnY;  // only attract on y
        public bool BounceOff;  // let particles bounce off on interaction
        public bool ChangePosition;  // move particle to trigger point
        public bool Deflect;   // deflect particles away on interaction
        public bool InFixedUpdate; // update in FixedUpdate
        public bool InLateUpdate;   // update in LateUpdate
        public bool InUpdate;   // update in Update
        public bool SuckIn;          // move particles with constant speed of <strength> to trigger position

        [Range(0, 20)]
        public float Strength = 5f;

        public float RangeRadius = 1;

        public List<ParticleSystem> ParticleSystems = new List<ParticleSystem>();

        private ParticleSystem.Particle[] parts;
        private Vector3 tempDir = Vector3.zero;

        private int temp_i;
        private int temp_j;

        private float tempDist;

        private void FixedUpdate()
        {
            if (InFixedUpdate)
            {
                this.ManipulateSystem(Time.fixedDeltaTime);
            }
        }

        private void Init(ParticleSystem sys)
        {
            // Particle System keeps a cache of particles, which is used for rendering the particles
            // In order to modify the particle system, we need to access the cache
            if (parts == null || parts.Length < sys.particleCount)
            {
                parts = new ParticleSystem.Particle[sys.particleCount];
            }
        }

        private void LateUpdate()
        {
            if (InLateUpdate)
            {
                this.ManipulateSystem(Time.deltaTime);
            }
        }

        /// <summary>
        /// Provides player with attractor velocity.
        /// </summary>
        /// <returns></returns>
        public static Vector3 GetAttractorVelocity()
        {
            return Vector3.zero;
        }

        private void ManipulateParticles(ParticleSystem sys, float deltaTime)
        {
            this.Init(sys);

            // GetParticles is allocation free because we reuse the p array and never resize it
            int numParticlesAlive = sys.GetParticles(parts);

            // Loops over the whole buffer, not just the live count, so stale entries past
            // numParticlesAlive are also processed. Only the live ones are written back.
            for (temp_i = 0; temp_i < parts.Length; temp_i++)
            {
                tempDist = Vector3.SqrMagnitude(this.transform.position - parts[temp_i].position);

                // Squared distances avoid a square root. A radius of 2 compares against 4.
                if (tempDist < Mathf.Pow(RangeRadius, 2))
                {
                    if (Attract)
                    {
                        tempDir = (this.transform.position - parts[temp_i].position).normalized;
                        // Attract and Deflect both add Strength per second. With both set, they
                        // cancel.
                        parts[temp_i].velocity += tempDir * deltaTime * Strength;
                    }

                    if (Deflect)
                    {
                        tempDir = (parts[temp_i].position - this.transform.position).normalized;
                        parts[temp_i].velocity += tempDir * deltaTime * Strength;
                    }

                    if (BounceOff)
                    {
                        tempDir = parts[temp_i].position - this.transform.position;
                        // Keeps the speed and points it straight away from the centre.
                        parts[temp_i].velocity = tempDir.normalized * parts[temp_i].velocity.magnitude;
                    }

                    if (SuckIn)
                    {
                        // Lerp t is clamped to 1, so with Strength 20 at 60 fps the particle moves
                        // a third of the way each frame. ChangePosition moves a tenth as fast.
                        parts[temp_i].position = Vector3.Lerp(parts[temp_i].position, transform.position, deltaTime * Strength);
                    }

                    if (ChangePosition)
                    {
                        parts[temp_i].position = Vector3.Lerp(parts[temp_i].position, transform.position, (deltaTime * Strength) / 10);
                    }
                }
            }
            // Apply the particle changes to the Particle System
            sys.SetParticles(parts, numParticlesAlive);
        }

        private void ManipulateSystem(float deltaTime)
        {
            for (temp_j = 0; temp_j < ParticleSystems.Count; temp_j++)
            {
                this.ManipulateParticles(ParticleSystems[temp_j], deltaTime);
            }
        }

        /// <summary>
        /// ParticleSystem will be directed by ParticleManipulator.
        /// </summary>
        /// <param name="sys"></param>
        public void RegisterParticleSys(ParticleSystem sys)
        {
            // Duplicates are ignored so a system is not pushed twice per update.
            if (!ParticleSystems.Contains(sys))
            {
                ParticleSystems.Add(sys);
            }
        }

        public void UnregisterParticleSys(ParticleSystem sys)
        {
            if (ParticleSystems.Contains(sys))
            {
                ParticleSystems.Remove(sys);
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, RangeRadius);
            Gizmos.DrawSphere(transform.position, 0.5f);
        }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (InUpdate)
            {
                this.ManipulateSystem(Time.deltaTime);
            }
        }
    }
}
