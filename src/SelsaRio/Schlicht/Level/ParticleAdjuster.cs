/*
 * Drives a group of particle systems: it switches their emission on when told and off again after
 * a short quiet period, turns itself in the XY plane to face the other player, and reshapes
 * particle positions and an arc emitter from the vehicle's shared health ratio. Init must supply a
 * PlayerControl before the rotation and curve steps run; until then Update and FixedUpdate skip
 * them. EmitSubparticles resets a counter shared with the coroutine started in Start, which polls
 * every fixed step and disables emission once the counter passes ParticleResetTime.
 */
using SelsaRio.Schlicht.Level.Player;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.Schlicht.Level
{
    public class ParticleAdjuster : MonoBehaviour
    {
        /// <summary>
        /// Selects which local position component CurvePositionScaling replaces with the curve
        /// value.
        /// </summary>
        public enum PositionScalingAxis
        {
            X,
            Y,
            Z
        }

        [Header("To this Transform the childrend ParticleSystem will adjust")]
        [HideInInspector]
        public Transform AdjustingReference = null;

        [Header("Defines if this Transform should rotate to the Other player")]
        public bool ParticleSystemRotate = true;
        /// <summary>
        /// When true, Update copies AdjustingReference's localScale onto this transform every
        /// frame.
        /// </summary>
        public bool DirectScaling = false;

        [Header("The time it takes for the Emission to stop after an input")]
        [Range(0.01f, 1f)]
        public float ParticleResetTime = 0.15f;


        [Header("These ParticleSystems will be trigger with Emission")]
        public List<ParticleSystem> TriggeredSystems = new List<ParticleSystem>();
        public List<Transform> PositionScaling;

        public ParticleAdjuster.PositionScalingAxis Axis;

        /// <summary>
        /// Needs more than one key for Update to apply position or arc scaling; its value at the
        /// health ratio becomes the chosen axis coordinate.
        /// </summary>
        public AnimationCurve LocalPositionCurve;

        [Header("This Transform has to have a ParticleSystem")]
        public Transform ArcScalingTransform;

        #region Private Attributes
        /// <summary>
        /// Seconds of fixed time since the last input; EmitSubparticles sets it to zero and the
        /// coroutine advances it.
        /// </summary>
        private float ParticleResetCount;
        private bool ParticlesAreEmitting;
        private ParticleSystem ArcScaling;
        private ParticleSystem.ShapeModule tempShape;
        /// <summary>
        /// Particle system modules are structs that write through to their system, so setting
        /// enabled on this copy still changes the system.
        /// </summary>
        private ParticleSystem.EmissionModule _tempEmission;

        /// <summary>
        /// Maps the health ratio to the arc angle in degrees set on ArcScaling's shape.
        /// </summary>
        public AnimationCurve ShapeArcCurve;
        protected float _rotZ = 0f;
        private Vector3 tempScaledPosition;
        /// <summary>
        /// Created once in Start and reused on each loop pass, so the coroutine resumes after every
        /// physics step without a new allocation.
        /// </summary>
        private YieldInstruction ParticleResetTick;
        private int _tempI;
        private Vector3 _tempVector3;
        private PlayerControl PlayerControl;
        #endregion

        #region MonoBehaviour Functions
        /// <summary>
        /// Called per input: resetting the count before enabling keeps emission alive for a full
        /// ParticleResetTime after this call.
        /// </summary>
        public void EmitSubparticles()
        {
            ParticleResetCount = 0;
            PlayStopParticles(true);
        }
        /// <summary>
        /// Initiaites the ParticleSystems and starts emission.
        /// </summary>
        /// <param name="playerControl"></param>
        /// <param name="play"></param>
        public void Init(PlayerControl playerControl, bool play = false)
        {
            // Stores the player that Update's curve scaling and RotateToPlayer need; emission
            // stays off unless play is true.
            this.PlayerControl = playerControl;

            PlayStopParticles(play);
        }
        /// <summary>
        /// Sets the Material of the triggered ParticleSystems.
        /// </summary>
        /// <param name="particleMat"></param>
        public void SetParticleColors(Material particleMat)
        {
            for (_tempI = 0; _tempI < TriggeredSystems.Count; _tempI++)
            {
                // Sets the renderer material of each system in the same list whose emission
                // PlayStopParticles toggles.
                TriggeredSystems[_tempI].GetComponent<ParticleSystemRenderer>().material = particleMat;
            }
        }

        void Start()
        {
            if (!AdjustingReference)
            {
                AdjustingReference = this.transform;
            }

            //if we have an arc scaling then we setup the particle system for it
            if (ArcScalingTransform)
            {
                ArcScaling = ArcScalingTransform.GetComponent<ParticleSystem>();
            }

            ParticleResetTick = new WaitForFixedUpdate();
            StartCoroutine(ParticleCoolingdown());

        }

        void Update()
        {
            if (DirectScaling && AdjustingReference)
            {
                this.ScaleToReference();
            }

            if (PlayerControl)
            {
                if (LocalPositionCurve.length > 1)
                {
                    // Both curve steps read the same BothPlayerHealthRatio, so positions and arc
                    // follow one value each frame.
                    this.CurvePositionScaling(PlayerControl.Vehicle.BothPlayerHealthRatio);
                }
                if (ArcScalingTransform && LocalPositionCurve.length > 1)
                {
                    this.CurveArcScaling(PlayerControl.Vehicle.BothPlayerHealthRatio);
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets the local scale to the same as the assigned refernce transform.
        /// </summary>
        private void ScaleToReference()
        {
            this.transform.localScale = AdjustingReference.localScale;
        }
        /// <summary>
        /// Handles the de-emission when a certain time has passed.
        /// </summary>
        /// <returns></returns>
        private IEnumerator ParticleCoolingdown()
        {
            // Counts only while emitting; each input restarts the count, so emission stops
            // ParticleResetTime after the last input.
            while (true)
            {
                if (this.ParticlesAreEmitting)
                {
                    // Uses fixedDeltaTime because the loop yields WaitForFixedUpdate, so each pass
                    // advances by one physics step.
                    ParticleResetCount += Time.fixedDeltaTime;

                    if (ParticleResetCount > ParticleResetTime)
                    {
                        PlayStopParticles(false);
                        ParticleResetCount = 0;
                    }
                }

                yield return this.ParticleResetTick;

            }

        }
        /// <summary>
        /// Starts or stops emissions from all triggered bodies.
        /// </summary>
        /// <param name="play"></param>
        private void PlayStopParticles(bool play)
        {
            for (_tempI = 0; _tempI < TriggeredSystems.Count; _tempI++)
            {
                _tempEmission = TriggeredSystems[_tempI].emission;
                _tempEmission.enabled = play;
            }

            // This flag gates the coroutine's counting, so the count stands still while emission
            // is off.
            ParticlesAreEmitting = play;
        }

        void FixedUpdate()
        {
            // Runs once per physics step rather than once per frame.
            this.RotateToPlayer();
        }
        /// <summary>
        /// Rotates this ParticleSystem towards the cluster.
        /// </summary>
        private void RotateToPlayer()
        {
            if (ParticleSystemRotate && PlayerControl && PlayerControl.OtherPlayer)
            {
                _tempVector3 = PlayerControl.OtherPlayer.transform.position - this.transform.position;
                // Atan2 gives the direction angle in the XY plane; with the other player straight
                // above, the offset (0, 1) gives 90 degrees, so the transform's +X axis points at
                // it.
                _rotZ = Mathf.Atan2(_tempVector3.y, _tempVector3.x) * Mathf.Rad2Deg;

                this.transform.rotation = Quaternion.Euler(0f, 0f, _rotZ);
            }
        }
        /// <summary>
        /// Rotates the ArcScaling Tranform and changes its particle System's arc.
        /// </summary>
        /// <param name="scaleValue"></param>
        private void CurveArcScaling(float scaleValue)
        {
            tempShape = ArcScaling.shape;
            tempShape.arc = ShapeArcCurve.Evaluate(scaleValue);
            // Rotating by minus half the arc centres it on local +X; an arc of 60 gives -30, so
            // the shape spans -30 to +30 degrees.
            ArcScalingTransform.localRotation = Quaternion.Euler(0, 0, tempShape.arc / -2);
        }
        /// <summary>
        /// Changes the position of a set of Transforms depending on a scaleValue.
        /// </summary>
        /// <param name="scaleValue"></param>
        private void CurvePositionScaling(float scaleValue)
        {
            for (int i = 0; i < PositionScaling.Count; i++)
            {
                if (Axis == PositionScalingAxis.X)
                {
                    // The two unchanged components come from this object's own localPosition, not
                    // the target's, so every target gets the same vector.
                    tempScaledPosition = new Vector3(LocalPositionCurve.Evaluate(scaleValue), this.transform.localPosition.y, this.transform.localPosition.z);
                }
                else if (Axis == PositionScalingAxis.Y)
                {
                    tempScaledPosition = new Vector3(this.transform.localPosition.x, LocalPositionCurve.Evaluate(scaleValue), this.transform.localPosition.z);
                }
                else if (Axis == PositionScalingAxis.Z)
                {
                    tempScaledPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, LocalPositionCurve.Evaluate(scaleValue));
                }
                PositionScaling[i].localPosition = tempScaledPosition;
            }

        }
    }
}
