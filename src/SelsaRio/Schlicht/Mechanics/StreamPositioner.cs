/*
 * Spreads a world-space particle stream sideways into evenly spaced lanes. Each Update either
 * moves newly emitted particles onto lane positions across Width, or, when neither rows nor mesh
 * mode is set, steps the object's own local x through those lanes one per frame. Lane offsets are
 * step times Width / Steps for step 0 to Steps, so Width 2 and Steps 10 give eleven lanes 0.2
 * apart.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;

namespace SelsaRio.Schlicht.Mechanics
{
    public class StreamPositioner : MonoBehaviour
    {
        public enum FunctionOption
        {
            Linear,
            Exponential,
            Parabola,
            Sine
        };

        #region Setup
        public bool UseParticleRows;
        public bool UseMesh;

        [Range(1, 100)]
        public int ParticleRows = 4;

        [Range(3, 10)]
        public int MeshDensity = 5;

        public float Width;
        public int ParticlePerEmit = 1;

        [Range(1, 20)]
        public int Steps = 10;

        public FunctionOption function;
        [Range(0.01f, 1.0f)]
        public float lifeTimeMargin = 0.25f;

        /// <summary>
        /// Local x taken in Awake, the left edge that transform mode sweeps from.
        /// </summary>
        private float originalX;
        #endregion Setup

        #region ParticlePath
        private static float Linear(float x)
        {
            return x;
        }
        private static float Exponential(float x)
        {
            return x * x;
        }
        /// <summary>
        /// Remaps 0..1 to -1..1 and squares: 0 and 1 give 1, 0.5 gives 0.
        /// </summary>
        private static float Parabola(float x)
        {
            x = 2f * x - 1f;
            return x * x;
        }

        /// <summary>
        /// Stays within 0 to 1 with one full wave per unit of x, shifting with time since the level
        /// loaded.
        /// </summary>
        private static float Sine(float x)
        {
            return 0.5f + 0.5f * Mathf.Sin(6.28318530718f * x + Time.timeSinceLevelLoad);
        }

        private static float Linear(Vector3 p, float t)
        {
            return p.x;
        }
        private static float Exponential(Vector3 p, float t)
        {
            return p.x * p.x;
        }
        /// <summary>
        /// Remaps x and z to -1..1 each; the result is 1 wherever x or z is 0.5 and 0 at the four
        /// corners.
        /// </summary>
        private static float Parabola(Vector3 p, float t)
        {
            p.x += p.x - 1f;
            p.z += p.z - 1f;
            return 1f - p.x * p.x * p.z * p.z;
        }
        /// <summary>
        /// Three waves in x, z and t with amplitudes summing to 0.5 around 0.5, so the result stays
        /// within 0 to 1.
        /// </summary>
        private static float Sine(Vector3 p, float t)
        {
            return 0.5f + 0.25f * Mathf.Sin(4f * Mathf.PI * p.x + 4f * t) * Mathf.Sin(2f * Mathf.PI * p.z + t) + 0.1f * Mathf.Cos(3f * Mathf.PI * p.x + 5f * t) * Mathf.Cos(5f * Mathf.PI * p.z + 3f * t) + 0.15f * Mathf.Sin(Mathf.PI * p.x + 0.6f * t);
        }
        #endregion ParticlePath

        void Awake()
        {
            // ManipulateParticles writes world x values, which needs a world-space system; a
            // local-space one only logs an error.
            if (GetComponent<ParticleSystem>().main.simulationSpace == ParticleSystemSimulationSpace.Local)
            {
                Debug.LogError("ERROR: ParticleSystem of " + this.gameObject + " has to be in WorldSpace!");
            }

            originalX = transform.localPosition.x;
        }

        private void CreateMesh()
        {

        }

        #region ParticleRowLogic
        /// <summary>
        /// Initializes the Particle Array.
        /// </summary>
        private void Init(ParticleSystem sys)
        {
            // Particle System keeps a cache of particles, which is used for rendering the particles
            // In order to modify the particle system, we need to access the cache
            if (particles == null || particles.Length < sys.particleCount)
            {
                particles = new ParticleSystem.Particle[sys.particleCount];
            }
        }

        /// <summary>
        /// Manipulates all Particles of the System.
        /// </summary>
        /// <param name="sys"></param>
        private void ManipulateParticles(ParticleSystem sys)
        {
            //Gets particles of the current system
            int count = sys.GetParticles(particles);

            // The lane counter restarts each frame, so the first fresh particle of every frame
            // lands on the left edge.
            temp_step = 0;

            // Change only the particles that are alive
            for (temp_i = 0; temp_i < count; temp_i++)
            {
                // Only particles emitted within the last lifeTimeMargin seconds qualify: with
                // start lifetime 5 and margin 0.25, those with 4.75 or more left are moved, older
                // ones drift freely.
                if (particles[temp_i].remainingLifetime >= sys.main.startLifetime.constant - lifeTimeMargin)
                {
                    // Only x is replaced; y and z stay as simulated.
                    tempV = new Vector3(transform.position.x + temp_step * Width / Steps,
                                                           particles[temp_i].position.y, particles[temp_i].position.z);

                    particles[temp_i].position = tempV;

                    temp_step++;
                    // Step runs 0 to Steps inclusive, giving Steps + 1 lanes before wrapping to
                    // the left edge.
                    if (temp_step > Steps)
                    {
                        temp_step = 0;
                    }
                }
            }

            // Apply the particle changes to the Particle System
            sys.SetParticles(particles, count);
        }
        #endregion ParticleRowLogic

        // Update is called once per frame
        void Update()
        {
            // Rows mode takes priority over mesh mode; the buffer is sized before each read.
            if (UseParticleRows)
            {
                this.Init(this.GetComponent<ParticleSystem>());
                this.ManipulateParticles(this.GetComponent<ParticleSystem>());
            }
            else if (UseMesh)
            {
                this.ManipulateMesh();
            }
            else
            {
                this.ManipulateTransform();
            }
        }

        #region MeshLogic
        private void ManipulateMesh()
        {

        }
        #endregion MeshLogic

        #region TransformLogic
        /// <summary>
        /// Unlike rows mode, the step persists across frames, so the object visits one lane per
        /// frame and jumps back after Steps + 1 frames.
        /// </summary>
        private void ManipulateTransform()
        {
            transform.localPosition = new Vector3(originalX + temp_step * Width / Steps,
                                                           transform.localPosition.y, transform.localPosition.z);
            Debug.DrawLine(transform.position, transform.position + new Vector3(0, 3, 0), Color.green);

            temp_step++;
            if (temp_step > Steps)
            {
                temp_step = 0;
            }
        }
        #endregion TransformLogic

        #region MemberVars
        private int temp_i;
        private int temp_step;
        private Vector3 tempV;

        private ParticleSystem.Particle[] particles;
        #endregion MemberVars
    }
}
