/*
 * Drives a particle stream built from child particle systems: it tints them and assigns gameplay
 * layers and collision masks by StreamColor, then runs optional emission, rotation and movement
 * timelines as coroutines. Awake builds the StreamManipulation helper that every start, stop and
 * freeze call goes through. Start tints and starts the timelines itself unless IsInLayer, where an
 * owner calls InitForLayerStream and StartStream. Each timeline waits its start delay, counting
 * time only while not frozen, and polls its CoroutineController for a Finished state. ResetStream
 * stops the timelines and restores rotation and position recorded when those timelines began.
 */
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
    /// <summary>
    /// Der Stream Mechanismus erlaubt es einen Strom von Partikeln zu erstellen.
    /// Dieser Strom ist tödlich für den Player.
    /// 
    /// Grundsätzlich gibt es 2 Wege die Strömung zu initialisieren.
    /// Eine Strömung wird entweder aus einer Sequenz heraus Gestartet oder aus einer Layer heraus gestartet.
    /// </summary>
    public class StreamMechanic : iTweenable
    {
        [HideInInspector] public static readonly string EDGE_LEFT_SUBFIX = "Edge_L";
        [HideInInspector] public static readonly string EDGE_RIGHT_SUBFIX = "Edge_R";
        [HideInInspector] public static readonly string THICK_SUBFIX = "Thick_Mid";
        [HideInInspector] public static readonly string THIN_SUBFIX = "Thin_Mid";

        private delegate void SubStreamMethod(ParticleSystem sys);

        [Header("-- Basic Stream Parameters --")]
        [Tooltip("Setting the Schlicht Color of a Stream will tint the Particles with the according Color during runtime.")]
        public SchlichtColor StreamColor;
        public Color WhiteColor;
        public Color BlackColor;
        public Color OtherColor;

        /// <summary>
        /// Chosen by InitializeColor from StreamColor and applied by ApplyParticleColor; it stays
        /// default until InitializeColor runs.
        /// </summary>
        private Color ParticleColor;

        /// <summary>
        /// Shared play flag: StreamManipulation sets it before a play or stop pass and FreezePause
        /// sets it to the opposite of frozen; the per-system callbacks read it to pick play or stop
        /// and full or zero speed.
        /// </summary>
        public bool CurrentlyPlay;

        [HideInInspector]
        public bool IsInLayer;
        [HideInInspector]
        public bool EmissionTimingOn;
        /// <summary>
        /// True while a PausableDelay counts down; cleared when a delay completes or by
        /// StopStreamMechanics.
        /// </summary>
        public bool isDelaying;
        /// <summary>
        /// Completed emission-pause cycles, compared with LoopsBeforeQuit and reset only by
        /// StopStreamMechanics.
        /// </summary>
        private int _loops;
        [HideInInspector]
        public bool RotationOn;
        [HideInInspector]
        public bool MovementTweenOn;

        [HideInInspector]
        public StreamDirectionPreset DirectionPreset;
        [HideInInspector]
        public StreamAnglePreset AnglePreset;

        [HideInInspector]
        public bool UseNonStandardLifeTime;

        [HeaderAttribute("-- Prefabs Stream Parts --")]
        public GameObject Prefab_EDGE_LEFT;
        public GameObject Prefab_EDGE_RIGHT;
        public GameObject Prefab_MIDDLE_THIN;
        public GameObject Prefab_MIDDLE_THICK;
        public GameObject[] Prefab_Effects;


        public int touchesPlay;

        public ActivateCollision[] collisionActivators;

        [HideInInspector]
        public Quaternion OriginalRotation;

        [HideInInspector]
        public Vector3 OriginalPosition = new Vector3();

        public StreamManipulation StreamManipluation;


        /// <summary>
        /// Seconds counted in the current emission and pause phases; they advance only on unfrozen
        /// frames.
        /// </summary>
        private float _emissionCount;
        private float _pauseCount;

        [Range(0, 120)]
        [HideInInspector]
        public float StartEmissionDelay = 2.0f;

        /// <summary>
        /// The check is strict, so a value n allows n + 1 cycles.
        /// </summary>
        [Range(-1, 99)]
        [HideInInspector]
        public int LoopsBeforeQuit = -1; //no limit

        [Range(0, 120)]
        [HideInInspector]
        public float EmissionTime = 1.0f;

        [Range(0, 120)]
        [HideInInspector]
        public float PauseTime = 1.0f;

        // Rotation
        [HideInInspector]
        public bool RotationClockWise = true;
        [HideInInspector]
        public Vector3 RotationAxis = Vector3.zero;

        [Range(0, 120)]
        [HideInInspector]
        public float StartRotationDelay = 2.0f;
        /// <summary>
        /// Set by FreezePause; while true, delay and phase timers and the per-frame rotation stand
        /// still.
        /// </summary>
        private bool _freezePause;

        /// <summary>
        /// Degrees turned per frame, so at 1 a full turn takes 360 frames.
        /// </summary>
        [Range(0, 5.0f)]
        [HideInInspector]
        public float RotationSpeed = 1.0f;

        // MovementTween
        [HideInInspector]
        public Vector3 OffsetToPos = Vector3.zero;

        [Range(0, 120)]
        [HideInInspector]
        public float MovementTime = 1.0f;

        [Range(0, 120)]
        [HideInInspector]
        public float StartMovementDelay = 2.0f;

        //// WIDTH && LifeTime && SPEED

        [HideInInspector]
        public StreamWidthPreset WidthPreset = StreamWidthPreset.VERY_THIN;

        [HideInInspector]
        public StreamLifeTime LifeTimePreset = StreamLifeTime.ScreenHigh;

        [HideInInspector]
        public float NonStandardLifeTime = 5;

        [HideInInspector]
        public StreamSpeedPreset SpeedPreset = StreamSpeedPreset.Normal;

        /// <summary>
        /// Handles of the running timelines, filled by StartStreamMechanics and polled by each
        /// timeline for Finished.
        /// </summary>
        public CoroutineController _emissionController;
        public CoroutineController _rotationController;
        public CoroutineController _movementController;

        /// <summary>
        /// Layer path: optionally stops children from playing on awake, then applies StreamColor's
        /// tint and layers.
        /// </summary>
        public void InitForLayerStream(SchlichtColor color, bool disablePlayOnWake = true)
        {
            if (disablePlayOnWake)
            {
                DisablePlayOnAwake();
            }

            StreamColor = color;
            InitializeColor();
        }

        /// <summary>
        /// Sequence path: places the stream at the info's x and y, keeping its z, and takes
        /// direction, angle and colour from the info before tinting.
        /// </summary>
        public void InitForSequenceStream(Challenges.StreamInfo info, bool disablePlayOnWake = true)
        {
            transform.position = new Vector3(info.XPos, info.YPos, transform.position.z);

            if (disablePlayOnWake)
            {
                DisablePlayOnAwake();
            }
             DirectionPreset = info.Direction;
             AnglePreset = info.Angle;
             StreamColor = info.Color;

            InitializeColor();
        }

        /// <summary>
        /// Rotation and movement run in their coroutines. Without emission timing the particles
        /// simply start playing; with it, emission is left to its coroutine.
        /// </summary>
        public void StartStream()
        {
            if (EmissionTimingOn || MovementTweenOn || RotationOn)
            {
                StartStreamMechanics();
            }
            if (!EmissionTimingOn)
            {
                StreamManipluation.PlayParticles();
            }
        }

        public void PauseStream()
        {
            StreamManipluation.PauseParticles();
        }

        public void StopStream()
        {
            StreamManipluation.StopParticles();
        }

        private void DisablePlayOnAwake()
        {
            DoForEveryParticleSys(this.gameObject, StopPlayOnAwake);
        }

        /// <summary>
        /// Recurses only through active particle-system children: an inactive system, anything
        /// below it, and anything beneath a child without a particle system keep their playOnAwake
        /// setting.
        /// </summary>
        private void StopPlayOnAwake(ParticleSystem sys)
        {
            if (sys.gameObject.activeSelf)
            {


                ParticleSystem.MainModule main = sys.main;
                main.playOnAwake = false;
                DoForEveryParticleSys(sys.gameObject, StopPlayOnAwake);
            }
        }

        #region StreamMechanics
        /// <summary>
        /// Normalises RotationAxis once, then starts a coroutine for each timeline that is switched
        /// on and stores its controller handle.
        /// </summary>
        private void StartStreamMechanics()
        {
            RotationAxis.Normalize();

            if (EmissionTimingOn)
            {
                this.StartCoroutineEx(EmissionTiming(), out _emissionController);
            }
            if (RotationOn)
            {
                this.StartCoroutineEx(Rotation(), out _rotationController);
            }
            if (MovementTweenOn)
            {
                this.StartCoroutineEx(MovementTween(), out _movementController);
            }


        }

        /// <summary>
        /// Clears the delay flag and loop count; rotation and position are restored only for
        /// timelines that are on and have a controller, using values recorded when they began.
        /// </summary>
        private void StopStreamMechanics()
        {
            StopCoroutine("PausableDelay");

            isDelaying = false;

            _loops = 0;

            if (EmissionTimingOn && _emissionController != null)
            {
                _emissionController.Stop();
            }
            if (RotationOn && _rotationController != null)
            {
                _rotationController.Stop();
                transform.rotation = OriginalRotation;
            }

            if (MovementTweenOn && _movementController != null)
            {
                _movementController.Stop();
                iTween.Stop(this.gameObject);
                transform.position = OriginalPosition;
            }

        }

        /// <summary>
        /// After the start delay, alternates EmissionTime seconds of playing with PauseTime seconds
        /// of stopped particles, without end when LoopsBeforeQuit is -1. Example: EmissionTime 1,
        /// PauseTime 2, LoopsBeforeQuit 0 plays one unfrozen second, stops for two, then ends on
        /// the next check.
        /// </summary>
        public IEnumerator EmissionTiming()
        {
            YieldInstruction yFrame = new WaitForEndOfFrame();

            _emissionCount = 0;
            _pauseCount = 0;

            if (StartEmissionDelay > 0)
            {
                yield return this.StartCoroutine(PausableDelay(_emissionController, StartEmissionDelay));
            }

            while (true)
            {
                if (_loops > LoopsBeforeQuit && LoopsBeforeQuit != -1)
                {
                    yield break;
                }

                StreamManipluation.PlayParticles();
                while (_emissionCount < EmissionTime)
                {
                    if (!_freezePause)
                    {
                        _emissionCount += Time.deltaTime;
                    }

                    if (_emissionController.state == CoroutineState.Finished)
                    {
                        break;
                    }
                    yield return yFrame;
                }
                _emissionCount = 0;

                StreamManipluation.PauseParticles();
                while (_pauseCount < PauseTime)
                {
                    if (!_freezePause)
                    {
                        _pauseCount += Time.deltaTime;
                    }

                    if (_emissionController.state == CoroutineState.Finished)
                    {
                        break;
                    }
                    yield return yFrame;
                }
                _loops++;
                _pauseCount = 0;
            }
        }

        /// <summary>
        /// Waits the given start delay. The wait does not advance while frozen.
        /// </summary>
        private IEnumerator PausableDelay(CoroutineController controller, float delay)
        {
            YieldInstruction yFrame = new WaitForEndOfFrame();
            if (delay > 0)
            {
                isDelaying = true;
                // Time is summed only on unfrozen frames, so a 2-second delay with one second
                // frozen in the middle lasts about three seconds.
                for (float i = 0; i < delay; )
                {

                    if (!_freezePause)
                    {
                        i += Time.deltaTime;
                    }

                    if (controller.state == CoroutineState.Finished)
                    {
                        break;
                    }
                    yield return yFrame;
                }
                // A delay whose stream was reset leaves isDelaying to the restarted one.
                if (controller.state != CoroutineState.Finished)
                {
                    isDelaying = false;
                }
            }
        }

        /// <summary>
        /// Only direct child systems are set to zero or full speed here; nested systems are not
        /// visited, and later play or stop passes overwrite CurrentlyPlay.
        /// </summary>
        public void FreezePause(bool frozen)
        {
            CurrentlyPlay = !frozen;
            DoForEveryParticleSys(this.gameObject, StreamManipluation.StartStopSimulationSys);

            _freezePause = frozen;

            if (MovementTweenOn)
            {
                // Only the tween is paused through iTween; the other timelines stand still through
                // _freezePause.
                if (_freezePause)
                    iTween.Pause(this.gameObject);
                else
                    iTween.Resume(this.gameObject);
            }
        }

        /// <summary>
        /// The start position is recorded before the delay, while the target is the position after
        /// the delay plus OffsetToPos, e.g. (1, 0, 0) with offset (0, 3, 0) targets (1, 3, 0).
        /// </summary>
        private IEnumerator MovementTween()
        {
            OriginalPosition = this.transform.position;

            if (StartMovementDelay > 0)
            {
                yield return this.StartCoroutine(PausableDelay(_movementController, StartMovementDelay));
            }

            Vector3 toPos = this.transform.position + OffsetToPos;
            yield return this.StartCoroutine(MoveToAnimation (MovementTime, toPos, false, StandardEasing, StandardLooping));
        }

        private IEnumerator Rotation()
        {
            YieldInstruction yFrame = new WaitForEndOfFrame();

            // Recorded before the delay so StopStreamMechanics can turn the stream back to where
            // it stood when rotation began.
            OriginalRotation = this.transform.rotation;

            if (StartRotationDelay > 0)
            {
                yield return this.StartCoroutine(PausableDelay(_rotationController, StartRotationDelay));
            }

            // Turns once per frame until the controller reports Finished; frozen frames pass
            // without turning.
            while (true)
            {
                StreamManipluation.rotate(_freezePause);

                if (_rotationController.state == CoroutineState.Finished)
                {
                    break;
                }

                yield return yFrame;
            }
        }
        #endregion StreamMechanics

        #region Tools
        /// <summary>
        /// Resets every collision activator gathered in Awake before stopping the timelines.
        /// </summary>
        public void ResetStream()
        {

            for (int i = 0; i < collisionActivators.Length; i++)
            {
                collisionActivators[i].OnReset();
            }

            StopStreamMechanics();
        }

        /// <summary>
        /// Spends half a second ending every other live particle in the cached systems each frame.
        /// </summary>
        public void KillAllParticles()
        {
            StartCoroutine(StreamManipluation.KillParticlesOverTime(0.5f));
        }

        /// <summary>
        /// Maps a width preset to a width value; any preset not listed falls back to the VERY_THIN
        /// value of 0.05.
        /// </summary>
        public static float GetStreamWidth(StreamWidthPreset preset)
        {
            switch (preset)
            {
                case StreamWidthPreset.VERY_THIN:
                    return 0.05f;
                case StreamWidthPreset.THIN:
                    return 0.25f;
                case StreamWidthPreset.THICK:
                    return 2.5f;
                case StreamWidthPreset.VERY_THICK:
                    return 5.35f;
                default:
                    return 0.05f;
            }
        }

        /// <summary>
        /// Fixed value, independent of LifeTimePreset and NonStandardLifeTime.
        /// </summary>
        public float GetStreamScreenLifetime()
        {
            return 8.0f;
        }

        /// <summary>
        /// Calls func for every particle system among the direct children.
        /// </summary>
        /// <param name="go"> Child elements will be search</param>
        public void DoForEveryParticleSys(GameObject go, Action<ParticleSystem> func)
        {
            ParticleSystem sys;
            Transform child;

            for (int i = 0; i < go.transform.childCount; i++)
            {
                child = go.transform.GetChild(i);
                sys = child.GetComponent<ParticleSystem>();

                // Children without a particle system are skipped, and their own children are not
                // searched.
                if (sys != null)
                {
                    func(sys);
                }
            }
        }

        /// <summary>
        /// Only systems on a stream layer (generic or coloured) are moved, so a new colour moves them
        /// again. Any colour other than WHITE gets the black layers.
        /// </summary>
        public void ChangeLayerMagic(ParticleSystem sys)
        {
            // Systems on any other layer keep both their layer and their collision settings.
            if (sys.gameObject.layer == LayerMask.NameToLayer("Gameplay_Stream") || sys.gameObject.layer == LayerMask.NameToLayer("Gameplay_Stream_W") || sys.gameObject.layer == LayerMask.NameToLayer("Gameplay_Stream_B"))
            {
                sys.gameObject.layer = LayerMask.NameToLayer(StreamColor == SchlichtColor.WHITE ? "Gameplay_Stream_W" : "Gameplay_Stream_B");
                this.ApplyGameplayBlockLayers(sys);

                var subEmitters = sys.subEmitters;
                // Only the first sub-emitter slot gets the matching collision mask; its layer is
                // left as it is.
                if (subEmitters.GetSubEmitterSystem(0) != null)
                {
                    subEmitters.SetSubEmitterSystem(0, ApplyGameplayBlockLayers(subEmitters.GetSubEmitterSystem(0)));
                }
            }
        }

        private ParticleSystem ApplyGameplayBlockLayers(ParticleSystem sys)
        {
            ParticleSystem.CollisionModule coll = sys.collision;
            string layerString = StreamColor == SchlichtColor.WHITE ? "Gameplay_Block_W" : "Gameplay_Block_B";
            // Shift binds tighter than OR, so the mask holds exactly two bits; for WHITE the
            // system then collides only with Gameplay_Block_W and Player_Damage, for any other
            // colour with Gameplay_Block_B and Player_Damage.
            int mask = 1 << LayerMask.NameToLayer(layerString) | 1 << LayerMask.NameToLayer("Player_Damage");

            coll.collidesWith = mask;
            return sys;
        }

        /// <summary>
        /// Reading Renderer.material gives this renderer its own material copy, so sharing streams
        /// are not tinted; recursion reaches only children that are particle systems.
        /// </summary>
        public void ApplyParticleColor(ParticleSystem sys)
        {
            sys.GetComponent<Renderer>().material.color = this.ParticleColor;

            ParticleSystem.MainModule main = sys.main;
            main.startColor = this.ParticleColor;

            if (sys.gameObject.transform.childCount > 0)
            {
                DoForEveryParticleSys(sys.gameObject, ApplyParticleColor);
            }
        }

        #endregion Tools

        /// <summary>
        /// Waits in scaled time through WaitForSeconds, which FreezePause does not hold, then runs
        /// routine to its end.
        /// </summary>
        private IEnumerator DelayedCoroutine(IEnumerator routine, float delay)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            yield return this.StartCoroutine(routine);
        }

        /// <summary>
        /// Any colour other than BLACK or WHITE takes OtherColor; the tint reaches the tree of
        /// child systems, while layers change only on direct children.
        /// </summary>
        public void InitializeColor()
        {
            if (StreamColor == SchlichtColor.BLACK)
            {
                this.ParticleColor = this.BlackColor;
            }
            else if (StreamColor == SchlichtColor.WHITE)
            {
                this.ParticleColor = this.WhiteColor;
            }
            else
            {
                this.ParticleColor = this.OtherColor;
            }


            DoForEveryParticleSys(this.gameObject, ApplyParticleColor);
            DoForEveryParticleSys(this.gameObject, ChangeLayerMagic);

        }


        void Awake()
        {
            // Built first because start, stop and freeze calls all go through it; it caches the
            // direct child systems present at this moment.
            StreamManipluation = new StreamManipulation(this);

            // With timed emission and a start delay, children are kept from emitting until
            // EmissionTiming first plays them.
            if (EmissionTimingOn && StartEmissionDelay > 0)
            {
                DisablePlayOnAwake();
                StreamManipluation.PauseParticles();
            }

            // Gathered once here for ResetStream, from this object and those below it.
            collisionActivators = GetComponentsInChildren<ActivateCollision>();
        }

        void Start()
        {
            // Layer streams are set up through InitForLayerStream and StartStream instead; others
            // tint themselves and start whichever timelines are on.
            if (!IsInLayer)
            {
                InitializeColor();
                StartStreamMechanics();
            }
        }

        /// <summary>
        /// Truncates toward zero rather than rounding: 1.239 with 2 digits gives 1.23, and -1.239
        /// gives -1.23, within float precision.
        /// </summary>
        public static float RoundFloat(float number, int digits)
        {
            float multiple = Mathf.Pow(10, digits);
            return ((int)(number * multiple)) / multiple;
        }
    }
}
