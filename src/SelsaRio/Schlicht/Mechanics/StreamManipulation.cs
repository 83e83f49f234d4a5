/*
 * Helper for a stream mechanic that plays, stops and freezes its child particle systems, turns its
 * transform and ends particles. Play and stop set the mechanic's shared CurrentlyPlay flag first,
 * then walk its direct children, whose callbacks read that flag. KillParticlesOverTime instead
 * uses the list of direct-child systems taken once at construction. One particle buffer is reused
 * across calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
    public class StreamManipulation
    {
        private StreamMechanic _mechanic;
        private int _i;
        private int _j;
        private ParticleSystem.Particle[] _particles;
        private List<ParticleSystem> _particleSystems;

        private IEnumerator _rotationRoutine;
        private IEnumerator _moveRoutine;

        public StreamManipulation(StreamMechanic mechanic)
        {
            this._mechanic = mechanic;
            LoadParticleSystems();
        }


        private void LoadParticleSystems()
        {
            _particleSystems = new List<ParticleSystem>();

            ParticleSystem sys = null;

            for (int i = 0; i < _mechanic.transform.childCount; i++)
            {
                sys = _mechanic.transform.GetChild(i).GetComponent<ParticleSystem>();
                if (sys)
                {
                    _particleSystems.Add(sys);
                }
            }
        }

        /// <summary>
        /// Turns by RotationSpeed degrees about RotationAxis per call, negated for
        /// counter-clockwise; nothing turns while freezePause is true.
        /// </summary>
        public void rotate(bool freezePause)
        {
            if (!freezePause)
            {
                if (_mechanic.RotationClockWise)
                {
                    _mechanic.transform.Rotate(_mechanic.RotationAxis, _mechanic.RotationSpeed);
                }
                else
                {
                    _mechanic.transform.Rotate(_mechanic.RotationAxis, -_mechanic.RotationSpeed);
                }
            }
        }

        /// <summary>
        /// Setting CurrentlyPlay before the walk is what makes StartStopParticleSys play rather
        /// than stop each direct child system.
        /// </summary>
        public void PlayParticles()
        {
            _mechanic.CurrentlyPlay = true;
            _mechanic.DoForEveryParticleSys(_mechanic.gameObject, StartStopParticleSys);
        }

        public void PauseParticles()
        {
            _mechanic.CurrentlyPlay = false;
            _mechanic.DoForEveryParticleSys(_mechanic.gameObject, StartStopParticleSys);
        }

        public void StopParticles()
        {
            _mechanic.CurrentlyPlay = false;
            _mechanic.DoForEveryParticleSys(_mechanic.gameObject, StartStopParticleSys);
        }

        private void StartStopParticleSys(ParticleSystem sys)
        {
            if (_mechanic.CurrentlyPlay)
            {
                sys.Play();
            }
            else
            {
                sys.Stop();
            }
        }

        /// <summary>
        /// Freezes by simulation speed rather than Stop, so live particles hold their place;
        /// resuming sets speed 1, not any earlier value.
        /// </summary>
        public void StartStopSimulationSys(ParticleSystem sys)
        {
            ParticleSystem.MainModule main = sys.main;

            if (_mechanic.CurrentlyPlay)
            {
                main.simulationSpeed = 1f;
            }
            else
            {
                main.simulationSpeed = 0;
            }
        }


        /// <summary>
        /// Runs KillParticles on each cached system once per frame until the summed frame times
        /// reach howLongToKillAll, e.g. about 30 frames at 60 per second for 0.5.
        /// </summary>
        public IEnumerator KillParticlesOverTime(float howLongToKillAll)
        {
            YieldInstruction endOfFrame = new WaitForEndOfFrame();
            for (float i = 0; i < howLongToKillAll; i += Time.deltaTime)
            {
                for (_j = 0; _j < _particleSystems.Count; _j++)
                {
                    KillParticles(_particleSystems[_j]);
                }
                yield return endOfFrame;
            }
        }

        /// <summary>
        /// A howmany of -1 becomes the live count; only even indices are ended and counted, so of 7
        /// live particles, 0, 2, 4 and 6 end, and with howmany 2, only 0 and 2.
        /// </summary>
        private void KillParticles(ParticleSystem sys, int howmany = -1)
        {
            Init(sys);

            // GetParticles is allocation free because we reuse the p array and never resize it
            int numParticlesAlive = sys.GetParticles(_particles);

            if (howmany == -1)
            {
                howmany = numParticlesAlive;
            }

            // Change only the particles that are alive
            for (_i = 0; _i < numParticlesAlive; _i++)
            {
                if (_i % 2 == 0)
                {
                    _particles[_i].remainingLifetime = 0.0f;
                    howmany--;
                }

                if (howmany <= 0)
                {
                    break;
                }
            }
            // Apply the particle changes to the Particle System
            sys.SetParticles(_particles, numParticlesAlive);
        }

        /// <summary>
        /// Grows, never shrinks, the shared buffer so GetParticles can return every live particle.
        /// </summary>
        private void Init(ParticleSystem sys)
        {
            if (_particles == null || _particles.Length < sys.particleCount)
            {
                _particles = new ParticleSystem.Particle[sys.particleCount];
            }
        }
    }
}
