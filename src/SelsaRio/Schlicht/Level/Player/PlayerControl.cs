/*
 * Drives one player core by turning input from its mechanics into forces on a Rigidbody2D, running
 * queued animation coroutines, and linking the core to a vehicle it can enter, leave, split or
 * transfer health from. Awake loads child references, finds the other PlayerControl and builds the
 * mechanic table. Start registers events, starts the tween-queue loop and runs Initialize, which
 * may spawn and enter a vehicle. Input methods only set flags and vectors such as _HasMovement,
 * _MoveDirection, _HasRotation and _HasTransfer, and FixedUpdate acts on them each physics step
 * while the core has control and is alive. A death of the core or its vehicle kills both cores.
 */
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Menu;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Player {

    /// <summary>
    /// Control the player cores and it's behaviour.
    /// </summary>
    public class PlayerControl : StreamInteractable {

        #region VARIABLES
        #region STATIC VARIABLES
        #region Animation Vars
        public static string CORE_ANI_BOUNCE = "Bounce";
        public static string CORE_ANI_IDLE = "Idle";
        public static string CORE_ANI_WIGGLE = "Wiggle";
        /// <summary>
        /// Integer parameter paired with CORE_ANI_WIGGLE. It matches the name CoreAnimation builds
        /// by appending "typ", so DamageAnimationRoutine and StartCoreAnimation(CORE_ANI_WIGGLE)
        /// drive the same parameter.
        /// </summary>
        private static string CORE_ANI_WIGGLETYPE = "Wiggletyp";
        #endregion Animation Vars
        #endregion STATIC VARIABLES

        #region PUBLIC VARIABLES
        #region Animation Vars
        /// <summary>
        /// Seconds without placement, movement or rotation input before FixedUpdate plays the idle
        /// animation. idleTime grows by Time.deltaTime inside FixedUpdate, where it equals the
        /// fixed step, so with 7 the idle plays every 7 seconds of physics time while the core
        /// stays still.
        /// </summary>
        public float TimeToIdle = 7;

        /// <summary>
        /// Time the core has been idle.
        /// </summary>
        private float idleTime;

        /// <summary>
        /// Animator for the core.
        /// </summary>
        protected Animator CoreAnimator;
        #endregion Animation Vars
        #region Feedback Vars
        #region Shake Vars
        /// <summary>
        /// Minimum amount of shake.
        /// </summary>
        private float shakeStrengthMin = .2f;

        /// <summary>
        /// Maximum amount of shake.
        /// </summary>
        private float shakeStrengthMax = .75f;

        /// <summary>
        /// Time until player is gone.
        /// </summary>
        private float finishedDelay = 2.7f;
        #endregion Shake Vars

        #region Particle Vars
        /// <summary>
        /// Minimum number of particles when player reaches the goal.
        /// </summary>
        private int finishParticleAmountMin = 35;

        /// <summary>
        /// Maximum number of particles when player reaches the goal.
        /// </summary>
        private int finishParticleAmountMax = 50;
        #endregion Particle Vars
        #region Fedbacks Vars
        #region Color Vars
        /// <summary>
        /// The player's color for the black player
        /// </summary>
        [HideInInspector]
        public Color BlackPlayerColor;

        /// <summary>
        /// The player's color for the white player
        /// </summary>
        [HideInInspector]
        public Color WhitePlayerColor;
        #endregion Color Vars
        #endregion Fedbacks Vars
        #endregion Feedback Vars
        #region Gameplay Vars
        /// <summary>
        /// Replaced in LoadReferences by the asset loaded from Resources for this core's color, so
        /// an inspector value does not survive Awake.
        /// </summary>
        [HideInInspector]
        /// <summary>
        /// Holds all the model information about level design.
        /// </summary>
        public PlayerModel PlayerModel;

        /// <summary>
        /// When true, SetPlayersColor takes BlackPlayerColor or WhitePlayerColor instead of
        /// PlayerModel.Color. It picks by the vehicle's color if VehicleAtStartNeeded is set,
        /// otherwise by this core's own color.
        /// </summary>
        public bool UseLevelColors = false;

        /// <summary>
        /// Set in LoadReferences from Interactable_Color: black gives BlackPlayerNr_0, anything
        /// else WhitePlayerNr_1.
        /// </summary>
        [HideInInspector]
        /// <summary>
        /// The player's number.
        /// </summary>
        public PlayerNumber Player_Number;

        /// <summary>
        /// Found on the child Core/Core_Collider and disabled in Awake. ActivateColliders(true)
        /// runs only when the core leaves a vehicle.
        /// </summary>
        [HideInInspector]
        /// <summary>
        /// Collider for core collisions.
        /// </summary>
        public CircleCollider2D CoreCollider;

        /// <summary>
        /// Fetched in LoadReferences; its mass and drag at that moment become the core defaults
        /// that ExitVehicle restores.
        /// </summary>
        [HideInInspector]
        /// <summary>
        /// Physics backend.
        /// </summary>
        public Rigidbody2D PlayerRigid;

        /// <summary>
        /// When true, the first Initialize spawns Prefab_Vehicle and enters it if no vehicle is
        /// set. When false, ResetPlayer pulls the core out of its vehicle after a death.
        /// </summary>
        [HideInInspector, Header("If true the Editor will stop if there is on VehicleData")]
        public bool VehicleAtStartNeeded = true;
        /// <summary>
        /// Instantiated by CreateVehicle at the core's position with the prefab's own rotation; it
        /// must carry a VehicleControl component.
        /// </summary>
        public GameObject Prefab_Vehicle;

        /// <summary>
        /// Handed to each vehicle CreateVehicle spawns. It also supplies the startup timing in
        /// Initialize and the form used by SetParticleShape.
        /// </summary>
        public VehicleData VehicleModel;
        /// <summary>
        /// Null while the core is on its own. DoTransfer, DoPlacement, UpdateCoreSize and the
        /// SplitUp methods use it without a check, so they may only run while it is set.
        /// </summary>
        public VehicleControl Vehicle;

        public bool ScaleCore = true;

        /// <summary>
        /// SetVisible switches each of these objects on or off. A renderer left out of the list
        /// stays visible when the core is hidden.
        /// </summary>
        [Header("Everything which is visible has to be in here!")]
        public List<GameObject> VisibleChilds = new List<GameObject>();
        /// <summary>
        /// Scratch value reused by UpdateCoreSize so that no new vector is kept between calls.
        /// </summary>
        private Vector3 tempCoreScale = Vector3.one;

        #region Movement Vars
        /// <summary>
        /// Only used when there is no vehicle. For example, 0.5 turns the core speed of 25 into
        /// 12.5.
        /// </summary>
        [Tooltip("The Multiplier is the % of the MovementSpeed")]
        [Range(0, 1)]
        public float MovementMultiplier = 1f;
        private float _startDrag = 0;

        /// <summary>
        /// Added to the core drag during physics steps without movement input or while placing a
        /// clone, so the core stops quickly. For example, a base drag of 1 becomes 5.
        /// </summary>
        [Range(0, 10)]
        public float NoMovementDrag = 4f;
        #endregion Movement Vars

        /// <summary>
        /// Top level parent of core renderers.
        /// </summary>
        private Transform RoundCore;

        /// <summary>
        /// Top level parent of core renderers.
        /// </summary>
        private Transform QuadCore;

        /// <summary>
        /// Collider for core damage.
        /// </summary>
        protected CircleCollider2D DamageCollider;

        protected int _tempI = 0;
        /// <summary>
        /// Component on Core/Core_Collider that is told its owning player in Awake; its position is
        /// the target EnterVehicleAnimation moves the vehicle to.
        /// </summary>
        private PlayerCoreVehicleControl CoreVehicleControl;
        #endregion Gameplay Vars
        #endregion PUBLIC VARIABLES

        #region PROTECED VARIABLES
        #region Mechanic Vars
        /// <summary>
        /// Indicates that the player shall be visible or not.
        /// </summary>
        protected bool _IsVisible;

        /// <summary>
        /// True if the player can create its clone.
        /// </summary>
        protected bool _CanPlaceClone;

        /// <summary>
        /// Bounds that GetMovementSpeed interpolates between while in a vehicle: 2.75 at full
        /// combined health and 25 at none.
        /// </summary>
        protected float _minMoveSpeed = 2.75f;
        protected float _maxMoveSpeed = 25f;
        ///<summary>
        /// True if the player is invincible.
        /// </summary>
        protected bool _IsInvincible = true;

        /// <summary>
        /// True if the player has control.
        /// </summary>
        protected bool _HasControl = true;

        /// <summary>
        /// The movement speed of the core.
        /// </summary>
        private float _coreMovementSpeed = 25f;

        /// <summary>
        /// Mass of the core.
        /// </summary>
        private float _coreMass;

        /// <summary>
        /// Drag of the core.
        /// </summary>
        private float _coreDrag;

        /// <summary>
        /// DoMovement clamps the linear velocity to this magnitude after each push.
        /// </summary>
        protected float _maxVelocity = 6.93f;

        /// <summary>
        /// Limit for PlayerRigid.angularVelocity in DoRotation, which Rigidbody2D measures in
        /// degrees per second.
        /// </summary>
        protected float _maxAngularVelocity = 20f;

        protected float _TransferStrength = 1f;

        /// <summary>
        /// Reference to the other player.
        /// </summary>
        protected PlayerControl _OtherPlayer;
        #endregion Mechanic Vars
        #region Feedback Vars
        /// <summary>
        /// Sound of the player.
        /// </summary>
        protected AudioSource PlayerSource;

        /// <summary>
        /// Sound of the stream.
        /// </summary>
        protected AudioSource StreamSource;
        #endregion Feedback Vars
        #region Gameplay Vars
        protected VehicleDamageControl PlayerControlDamage;
        private Vector3 placePos;

        /// <summary>
        /// Particle emitter for core.
        /// </summary>
        protected ParticleSystem DeathFeedback;
        protected ParticleSystem SplitUpFeedback;

        /// <summary>
        /// If the player has a movement.
        /// </summary>
        protected bool _HasMovement;

        /// <summary>
        /// Direction of the movement the player shall have during the next FixedUpdate.
        /// </summary>
        protected Vector2 _MoveDirection;

        /// <summary>
        /// If the player has a Rotation.
        /// </summary>
        protected bool _HasRotation;

        /// <summary>
        /// Rotation-Direction
        /// </summary>
        protected Vector2 _Rotation;

        /// <summary>
        /// If the player has to transfer health to the other player.
        /// </summary>
        protected bool _HasTransfer;

        /// <summary>
        /// The health which shall be transfered
        /// </summary>
        protected float _HealthTransfer;

        /// <summary>
        /// A dictionary of all player mechanics for executing them based on the controls.
        /// </summary>
        protected Dictionary<Type, PlayerMechanic> _availableMechanics = new Dictionary<Type, PlayerMechanic>();
        #endregion Gameplay Vars
        #region Movement Vars
        /// <summary>
        /// Velocity saved by OnPause and written back on unpause.
        /// </summary>
        private Vector2 oldVelocity = Vector2.zero;
        #endregion Movement Vars
        #region Particle Vars
        /// <summary>
        /// Step particles found under Core; SetParticleColors tints them with the player color.
        /// </summary>
        private ParticleSystem ptSteps;
        /// <summary>
        /// Goal particles under Visual_Feedback, emitted by FinishInGoalEmission; SetParticleColors
        /// tints them only when present.
        /// </summary>
        private ParticleSystem ptParts;
        #endregion Particle Vars
        #endregion PROTECED VARIABLES
        #endregion VARIABLES

        #region Delegates
        /// <summary>
        /// Get called when the player dies.
        /// </summary>
        /// <param name="player"></param>
        public delegate void OnPlayerDeath(PlayerControl player);
        /// <summary>
        /// Raised by RaiseOnDeath inside DieAndReset. Start subscribes this core's own ResetPlayer
        /// to it.
        /// </summary>
        public event OnPlayerDeath onPlayerDeath;
        /// <summary>
        /// Raised in SplitUpOnRelease on the vehicle's PlayerOwner before the vehicle splits.
        /// </summary>
        public event OnPlayerDeath onPlayerSplit;
        /// <summary>
        /// Raised after every health transfer DoTransfer applies.
        /// </summary>
        public event OnPlayerDeath onPlayerTransfer;
        /// <summary>
        /// Get called when the level shall be restarted.
        /// </summary>
        /// <param name="player"></param>
        /// <param name="doRestartAll"></param>
        public delegate void OnDoRestartLevel(PlayerControl player, bool doRestartAll);
        /// <summary>
        /// Raised by RaiseOnDoRestart with doRestartAll false, once a death animation ends while
        /// the other core is not alive.
        /// </summary>
        public event OnDoRestartLevel onDoRestartLevel;
        #endregion Delegates
        #region PROPERTIES
        #region PUBLIC PROPERTIES

        /// <summary>
        /// Reference to the other player object.
        /// </summary>
        public PlayerControl OtherPlayer { get { return _OtherPlayer; } }
        /// <summary>
        /// Read-only view of _TransferStrength; nothing here changes the value from 1.
        /// </summary>
        public float TransferStrength { get { return _TransferStrength; } }

        /// <summary>
        /// Can perform a transfer? if this player can and the other players vehicle is alive the return value is true.
        /// </summary>
        /// <returns>True if the player has control and the other player has control too.</returns>
        public bool CanTransfer
        {
            // Each operand uses UnityEngine.Object's implicit bool, which is false for null or
            // destroyed objects. So a transfer needs this core in control and alive, plus both
            // cores' vehicles present.
            get { return HasControl && IsAlive && Vehicle && OtherPlayer && OtherPlayer.Vehicle; }
        }

        /// <summary>
        /// Can this player be damaged?
        /// </summary>
        /// <returns>If the player is invincible.</returns>
        public bool IsInvincible { get { return _IsInvincible; } }

        /// <summary>
        /// The player has control if the game object is active and control is granted.
        /// </summary>
        /// <returns>True if the game object is active and the player has control.</returns>
        public bool HasControl { get { return gameObject.activeSelf && _HasControl; } }

        /// <summary>
        /// If the user can place the clone.
        /// </summary>
        public bool CanPlaceClone { get { return gameObject.activeSelf && _CanPlaceClone; } }

        /// <summary>
        /// Gets the current forward movement speed of a player.
        /// </summary>
        /// <returns>The movement speed.</returns>
        public float GetMovementSpeed()
        {
            // In a vehicle, speed rises as combined health falls. For example,
            // BothPlayerHealthRatio 0.8 gives t 0.2 and 2.75 + 0.2 × 22.25 = 7.2; Mathf.Lerp
            // clamps t to 0..1. Without a vehicle it returns 25 × MovementMultiplier.
            return Vehicle ? Mathf.Lerp(_minMoveSpeed, _maxMoveSpeed, (1f - Vehicle.BothPlayerHealthRatio)) : _coreMovementSpeed * MovementMultiplier;
        }
        /// <summary>
        /// Gets the maximum velocity.
        /// </summary>
        /// <returns>The maximum velocity.</returns>
        public float MaxVelocity { get { return _maxVelocity; } }

        public Dictionary<Type, PlayerMechanic> AvailableMechanics { get { return _availableMechanics; } }
        #endregion PUBLIC PROPERTIES
        #endregion PROPERTIES
        #region METHODS
        /// <summary>
        /// Finishes the level.
        /// </summary>
        /// <param name="gateTransform">Transform of the goal the core is targeting.</param>
        public void FinishLevel(Transform gateTransform)
        {
            // Control is taken and invincibility set at once, so no input or damage lands while
            // the shake waits in the queue. That queue runs only while the core is visible and not
            // animating.
            _HasControl = false;
            _IsInvincible = true;
            PlayerRigid.velocity = Vector2.zero;

            #region ANIMATION
            EnqueAnimation(
                LevelFinishedShakeAnimation(
                    PlayerModel.LevelFinishedTransition.AnimationTime,
                    PlayerModel.LevelFinishedTransition.Easing,
                    new Vector3(gateTransform.position.x, gateTransform.position.y, transform.position.z)
                )
            );
            #endregion ANIMATION
        }

        /// <summary>
        /// Besides toggling objects, this stores _IsVisible, which gates CheckTweenQueue. Queued
        /// animations therefore wait while the core is hidden.
        /// </summary>
        public void SetVisible(bool visible)
        {
            if (Vehicle)
            {
                Vehicle.SetVisible(visible);
            }

            VisibleChilds.ForEach(item => item.SetActive(visible));

            _IsVisible = visible;
        }

        /// <summary>
        /// Scales both core shapes to the vehicle's horizontal collider half-width, never below 1.
        /// For example, extents.x 1.5 gives scale 1.5 and 0.8 gives 1. It needs Vehicle to be set.
        /// </summary>
        public void UpdateCoreSize()
        {
            if (ScaleCore)
            {
                tempCoreScale = Vector3.one;
                if (Vehicle.BlockCollider.bounds.extents.x > 1)
                {
                    tempCoreScale = Vector3.one * Vehicle.BlockCollider.bounds.extents.x;
                }
                RoundCore.localScale = tempCoreScale;
                QuadCore.localScale = tempCoreScale;
            }
        }
        #region PROTECTED METHODS
        #region Animation
        /// <summary>
        /// Picks wiggle variant 0, 1 or 2, since the integer Random.Range excludes the maximum. It
        /// keeps the wiggle flag on for the length of the clip on layer 0 at that moment, plus 0.01
        /// s, then clears it and restarts the idle timer.
        /// </summary>
        protected IEnumerator DamageAnimationRoutine()
        {
            CoreAnimator.SetInteger(CORE_ANI_WIGGLETYPE, UnityEngine.Random.Range(0, 3));
            CoreAnimator.SetBool(CORE_ANI_WIGGLE, true);
            AnimatorClipInfo[] clip = CoreAnimator.GetCurrentAnimatorClipInfo(0);
            if (clip.Length > 0) yield return new WaitForSeconds(clip[0].clip.length + 0.01f);
            if (!CoreAnimator.isInitialized)
                yield return new WaitForEndOfFrame();

            CoreAnimator.SetBool(CORE_ANI_WIGGLE, false);
            idleTime = 0;
            Debug.Log("H2");
        }
        /// <summary>
        /// Starts the animation directly, not through tweenQueue, so it can overlap queued
        /// animations and ignores _IsVisible.
        /// </summary>
        public void StartCoreAnimation(string property)
        {
            StartCoroutine(CoreAnimation(property));
        }
        /// <summary>
        /// Generic form of the wiggle routine: the integer parameter is the bool's name plus "typ".
        /// The bool is cleared only while the object is active; idleTime is reset either way.
        /// </summary>
        protected IEnumerator CoreAnimation(string property)
        {
            CoreAnimator.SetInteger(property + "typ", UnityEngine.Random.Range(0, 3));
            CoreAnimator.SetBool(property, true);
            AnimatorClipInfo[] clip = CoreAnimator.GetCurrentAnimatorClipInfo(0);
            if (clip.Length > 0) yield return new WaitForSeconds(clip[0].clip.length + 0.01f);
            if (!CoreAnimator.isInitialized)
                yield return new WaitForEndOfFrame();

            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                CoreAnimator.SetBool(property, false);
            }
            idleTime = 0;
        }

        /// <summary>
        /// Only stores the routine. It does not begin until CheckTweenQueue dequeues it, so
        /// routines run one after another in the order queued.
        /// </summary>
        protected void EnqueAnimation(IEnumerator animationCoroutine)
        {
            tweenQueue.Enqueue(animationCoroutine);
        }

        /// <summary>
        /// Polls every five fixed steps (0.1 s at the default 0.02 step) and waits for each started
        /// routine to finish before the next. It starts nothing while _isAnimating is set or the
        /// core is hidden. The loop ends once the component is destroyed, because `this` then tests
        /// false.
        /// </summary>
        protected virtual IEnumerator CheckTweenQueue()
        {
            YieldInstruction tick = new WaitForSeconds(Time.fixedDeltaTime * 5);
            while (this)
            {
                if (tweenQueue.Count > 0 && !_isAnimating && _IsVisible)
                    yield return StartCoroutine(tweenQueue.Dequeue());
                yield return tick;
            }
        }

        /// <summary>
        /// Plays the goal sound and runs the shake to the gate, then hides the core. Hiding also
        /// sets _IsVisible false, which holds back anything left in the queue.
        /// </summary>
        protected IEnumerator LevelFinishedShakeAnimation(float animationTime, iTween.EaseType easing, Vector3 goalPosition)
        {
            SFX_Goal_Success();
            _HasControl = false;
            _isAnimating = true;
            yield return StartCoroutine(ShakeFinishAnimation(goalPosition));
            SetVisible(false);
            _isAnimating = false;
        }
        /// <summary>
        /// Timeline with finishedDelay 2.7: move to the goal over 0.675 s; shake from 0.675 s for
        /// 1.35 s; at 2.025 s colliders turn off and the scale eases to zero over 0.675 s;
        /// particles at 2.43 s; done at 2.7 s. The shake uses random x and z strengths in 0.2..0.75
        /// and none on y.
        /// </summary>
        protected IEnumerator ShakeFinishAnimation(Vector3 goalPosition)
        {
            Vector3 shakeAmount = new Vector3(UnityEngine.Random.Range(shakeStrengthMin, shakeStrengthMax), 0, UnityEngine.Random.Range(shakeStrengthMin, shakeStrengthMax));

            iTween.MoveTo(gameObject, iTween.Hash("position", goalPosition, "time", finishedDelay * 0.25f, "easetype", iTween.EaseType.easeOutCirc));
            iTween.ShakeScale(gameObject, iTween.Hash("amount", shakeAmount, "delay", finishedDelay * 0.25f, "time", finishedDelay * 0.5f));

            yield return new WaitForSeconds(finishedDelay * 0.75f);

            ActivateColliders(false);
            if (Vehicle)
                Vehicle.ActivateVehicleColliders(false);

            iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.zero, "time", finishedDelay * 0.25f, "easetype", iTween.EaseType.easeOutElastic));

            yield return new WaitForSeconds(finishedDelay * 0.15f);
            FinishInGoalEmission();
            yield return new WaitForSeconds(finishedDelay * 0.10f);
        }
        /// <summary>
        /// The integer Random.Range excludes the maximum, so 35 to 49 particles are emitted.
        /// </summary>
        private void FinishInGoalEmission()
        {
            ptParts.Emit(UnityEngine.Random.Range(finishParticleAmountMin, finishParticleAmountMax));
        }
        /// <summary>
        /// ValueTo is given UpdateScaleForAnimation by name to grow the core from 0 to 1. The
        /// routine then waits animationTime again, and only then restores control and drops
        /// invincibility.
        /// </summary>
        protected IEnumerator StartupAnimation(float animationTime, iTween.EaseType easing)
        {
            _HasControl = false;
            _isAnimating = true;
            yield return StartCoroutine(ValueTo(0f, 1f, animationTime, "UpdateScaleForAnimation", easing));
            yield return new WaitForSeconds(animationTime);

            _HasControl = true;
            _IsInvincible = false;
            _isAnimating = false;
        }
        /// <summary>
        /// Same control and invincibility hand-over as StartupAnimation, but without scaling: the
        /// core just waits animationTime.
        /// </summary>
        protected IEnumerator StartupWithVehicleAnimation(float animationTime, iTween.EaseType easing)
        {
            _HasControl = false;
            _isAnimating = true;
            yield return new WaitForSeconds(animationTime);

            _HasControl = true;
            _IsInvincible = false;
            _isAnimating = false;
        }

        /// <summary>
        /// Private and reached only through the method name string in StartupAnimation, so renaming
        /// it breaks the scale-in.
        /// </summary>
        private void UpdateScaleForAnimation(float newScale)
        {
            transform.localScale = new Vector3(newScale, newScale, newScale);
        }
        /// <summary>
        /// Halves the current velocity, since normalized × magnitude equals the velocity. It then
        /// waits for the vehicle to move onto the core collider's position and, after a short wait,
        /// zeroes the vehicle's local position.
        /// </summary>
        protected IEnumerator EnterVehicleAnimation()
        {
            _HasControl = false;
            _isAnimating = true;
            PlayerRigid.velocity = PlayerRigid.velocity.normalized * PlayerRigid.velocity.magnitude * .5f;
            yield return StartCoroutine(Vehicle.MoveToAnimation(Vehicle.VehicleModel.EnterAnimationTime, CoreVehicleControl.transform.position, false, Vehicle.VehicleModel.EnterTween));
            yield return new WaitForSeconds(0.01f);
            Vehicle.transform.localPosition = Vector3.zero;

            _HasControl = true;
            _isAnimating = false;
        }
        /// <summary>
        /// Vehicle stays set during the exit time so the vehicle can still be reached. After that
        /// it is cleared and the core colliders come back on.
        /// </summary>
        protected IEnumerator ExitVehicleAnimation()
        {
            _HasControl = false;
            _isAnimating = true;
            yield return new WaitForSeconds(Vehicle.VehicleModel.ExitAnimationTime);
            Vehicle = null;
            ActivateColliders(true);

            _HasControl = true;
            _isAnimating = false;
        }


        /// <summary>
        /// Yields one frame and does nothing else.
        /// </summary>
        protected override IEnumerator ResetAnimation()
        {
            yield return null;
        }
        /// <summary>
        /// The _IsAlive guard makes repeated calls within one life do nothing, which matters
        /// because both cores trigger each other's death. Pending movement and transfer input is
        /// cleared before the death event fires.
        /// </summary>
        protected void DieAndReset(float delay, float resetTime)
        {
            if (_IsAlive)
            {
                _IsAlive = false;
                _HasTransfer = false;
                _HealthTransfer = 0;
                _HasMovement = false;
                _MoveDirection = Vector2.zero;
                RaiseOnDeath();

                StartCoroutine(DeathAnimation(delay, resetTime));
            }
        }
        protected void RaiseOnDeath()
        {
            if (onPlayerDeath != null)
                onPlayerDeath(this);
        }
        /// <summary>
        /// Hides the core, disables colliders and kills the vehicle after delay, then waits
        /// resetTime before checking the other core. From TriggerBothPlayerDeath this core hides at
        /// once and checks at 1 s, while the other hides at 0.25 s and checks at 1.25 s.
        /// </summary>
        protected IEnumerator DeathAnimation(float delay, float resetTime)
        {
            _HasControl = false;
            _isAnimating = true;
            _IsInvincible = true;


            if (delay > 0)
                yield return new WaitForSeconds(delay);

            SetVisible(false);
            ActivateColliders(false);
            if (Vehicle)
                Vehicle.Die();

            yield return new WaitForSeconds(resetTime);

            _isAnimating = false;


            // Needs _OtherPlayer to have been found in Awake.
            if (!OtherPlayer.IsAlive)
                RaiseOnDoRestart();
        }
        protected void RaiseOnDoRestart()
        {
            if (onDoRestartLevel != null)
                onDoRestartLevel(this, false);
        }

        #endregion Animation
        /// <summary>
        /// Goes through the queue, so the wiggle waits for a running animation and for the core to
        /// be visible.
        /// </summary>
        public void DamageAnimation()
        {
            EnqueAnimation(DamageAnimationRoutine());
        }


        #endregion PROTECTED METHODS

        /// <summary>
        /// Called when anything is receiving particle collision damage.
        /// </summary>
        /// <param name="other">The particle causing damage.</param>
        /// <see>http://docs.unity3d.com/ScriptReference/MonoBehaviour.OnParticleCollision.html</see>
        public override void OnParticleCollision(GameObject other)
        {
            // While in a vehicle, the vehicle takes the particle hit instead of the core.
            if (Vehicle)
            {
                Vehicle.OnParticleCollision(other);
            }
            else
            {
                base.OnParticleCollision(other);
            }
        }         
        #region PRIVATE METHODS

        /// <summary>
        /// Finds the other player.
        /// </summary>
        protected void FindOtherPlayer()
        {
            // Takes the first PlayerControl other than this one. FindObjectsOfType only returns
            // active objects, so the partner must be active when Awake runs.
            PlayerControl[] players = FindObjectsOfType<PlayerControl>();
            foreach (PlayerControl player in players)
            {
                if (player != this)
                {
                    _OtherPlayer = player;
                    break;
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Removes the ResetPlayer handler added in Start.
            UnregisterOnEvents();
        }

        #region UNITY
        protected void Awake()
        {
            // Runs before Start, so colliders, models and the partner exist by the time Initialize
            // uses them.
            LoadReferences();
        }
        protected override void Start()
        {
            // Order matters: events are registered and the queue loop is running before Initialize
            // queues the startup animation.
            base.Start();
            RegisterOnEvents();
            StartCoroutine(CheckTweenQueue());
            Initialize(false);
        }
        protected void FixedUpdate()
        {
            if (HasControl && IsAlive)
            {
                // Extra drag applies whenever there is no movement this step or a clone is being
                // placed, even while rotating.
                AddExtraDrag(!_HasMovement || _CanPlaceClone);

                // Priority is placement, then movement, then rotation; only when none applies does
                // the idle timer advance.
                if (_CanPlaceClone)
                {
                    DoPlacement();
                }
                else if (_HasMovement)
                {
                    idleTime = 0;
                    DoMovement();
                }
                else if (_HasRotation)
                {
                    idleTime = 0;
                    DoRotation();
                }
                else
                {
                    // Inside FixedUpdate, Time.deltaTime returns the fixed step.
                    idleTime += Time.deltaTime;
                    if (idleTime >= TimeToIdle)
                    {
                        idleTime = 0;
                        StartCoreAnimation(CORE_ANI_IDLE);
                    }
                }

                // Runs regardless of which branch above was taken.
                DoTransfer();
                if (Vehicle)
                {
                    // Move sound volume: full above 1.6, scaled between 0.01 and 1.6 (velocity 0.8
                    // gives 0.5), and stopped below that.
                    if (PlayerRigid.velocity.magnitude > 1.6f)
                    {
                        Vehicle.SFX_Move_Update(1f);
                    }
                    else if (PlayerRigid.velocity.magnitude > 0.01f)
                    {
                        Vehicle.SFX_Move_Update(PlayerRigid.velocity.magnitude / 1.6f);
                    }
                    else
                    {
                        Vehicle.SFX_Move_Stop();
                    }
                }
            }
        }
        #endregion UNITY
        /// <summary>
        /// Aims the split preview along the move input. With no input it uses (0, localScale.x),
        /// which points up while the scale is positive. The x component is negated before Angle so
        /// Atan2's clockwise angle becomes Unity's counter-clockwise z rotation.
        /// </summary>
        private void DoPlacement()
        {
            Vector2 degree = new Vector2(0, transform.localScale.x);

            if (_MoveDirection != Vector2.zero)
            {
                degree = _MoveDirection;
                degree = degree.normalized;
                degree.x = degree.x * -1;
            }

            Vector3 goal = new Vector3(0f, 0f, Angle(degree));

            iTween.RotateTo(Vehicle.SplitUpPreviewParent.gameObject, iTween.Hash("rotation", goal, "time", 0.05f, "easetype", iTween.EaseType.easeOutSine));
            // Turns a world vector of 0.5 per axis into the vehicle's local space, so the
            // preview's local scale works against the vehicle's own transform.
            Vehicle.SplitUpPreview.transform.localScale = Vehicle.transform.InverseTransformVector(Vector3.one * 0.5f);
        }

        /// <summary>
        /// Atan2(x, y) is the angle from +y toward +x; 57.29578 converts radians to degrees. For
        /// example (-1, 0) gives -90 and (1, 1) gives 360 + 45 = 405, which is the same turn as 45.
        /// </summary>
        private float Angle(Vector2 p_vector2)
        {
            if (p_vector2.x > 0)
            {
                return 360 - (Mathf.Atan2(p_vector2.x, p_vector2.y) * 57.29578f * -1f);
            }
            else
            {
                return Mathf.Atan2(p_vector2.x, p_vector2.y) * 57.29578f;
            }
        }
        /// <summary>
        /// Adds some extra drag if <paramref name="addExtraDrag"/> is true.
        /// </summary>
        /// <param name="addExtraDrag">If the core should have a movement.</param>
        private void AddExtraDrag(bool addExtraDrag)
        {
            // Builds on _coreDrag captured in Awake, so the extra drag never stacks over several
            // steps.
            PlayerRigid.drag = addExtraDrag ? _coreDrag + NoMovementDrag : _coreDrag;
        }
        private void DoMovement()
        {
            // Force = direction × speed × mass × 50 × fixed step. At a 0.02 step the factors 50 ×
            // 0.02 cancel, so (1, 0) at speed 25 with mass 2 pushes with 50.
            PlayerRigid.AddForce(_MoveDirection * GetMovementSpeed() * PlayerRigid.mass * 50 * Time.fixedDeltaTime);
            PlayerRigid.velocity = Vector2.ClampMagnitude(PlayerRigid.velocity, _maxVelocity);
            // Each push uses up the input, so movement continues only while MoveIsPressed keeps
            // being called.
            _HasMovement = false;
        }
        private void DoRotation()
        {
            // Only the sign of x matters. Torque is speed / 10 × mass, so speed 25 gives 2.5 ×
            // mass, counter-clockwise for positive x.
            if (_Rotation.x != 0)
            {
                if (_Rotation.x > 0)
                {
                    PlayerRigid.AddTorque((GetMovementSpeed() / 10) * PlayerRigid.mass);
                }
                else
                {
                    PlayerRigid.AddTorque(-1f * ((GetMovementSpeed() / 10) * PlayerRigid.mass));
                }
                PlayerRigid.angularVelocity = Mathf.Clamp(PlayerRigid.angularVelocity, -_maxAngularVelocity, _maxAngularVelocity);
            }
        }
        private void DoTransfer()
        {
            // Moves _HealthTransfer from this vehicle to the other one in a single step, then
            // clears the flag. Several TransferIsPressed calls between physics steps apply only
            // the last amount, once. Both vehicles must exist, which CanTransfer checks.
            if (_HasTransfer)
            {
                Vehicle.Health -= _HealthTransfer;
                Vehicle.TransferAnimation();

                OtherPlayer.Vehicle.Health += _HealthTransfer;
                OtherPlayer.Vehicle.ReceiveAnimation();

                if (onPlayerTransfer != null)
                    onPlayerTransfer(this);

                _HasTransfer = false;
            }
        }

        /// <summary>
        /// Subscribed to the vehicle's onDeath, so a vehicle death kills both cores.
        /// </summary>
        protected void ResetPlayerFromVehicle(HealthInteractable interactableHealth)
        {
            TriggerBothPlayerDeath(false);
        }
        /// <summary>
        /// Handler for this core's own death event: when no vehicle is required at start, the core
        /// leaves its vehicle without animation.
        /// </summary>
        protected void ResetPlayer(PlayerControl player)
        {
            if (!VehicleAtStartNeeded && Vehicle)
            {
                ExitVehicle(false);
            }
        }
        protected override void ReInitialize()
        {
            Initialize(true);
        }
        /// <summary>
        /// Control starts off and is handed back only by the queued startup animation. A vehicle is
        /// created only on the first run, never on a restart. On a first run outside the menu,
        /// visibility is left as it is, and the queued startup waits until the core is shown.
        /// </summary>
        protected override void Initialize(bool isRestart)
        {

            PlayerRigid.velocity = Vector3.zero;
            _IsAlive = true;
            _HasControl = false;
            _CanPlaceClone = false;


            if (!isRestart && VehicleAtStartNeeded && !Vehicle)
            {
                EnterVehicle(CreateVehicle());
            }

            SetPlayersColor();

            if (isRestart || Bootstraper.Instance.WorldOrder.IsMenuScene)
                SetVisible(true);

            #region ANIMATION
            if (Vehicle)
            {
                EnqueAnimation(
                    StartupWithVehicleAnimation(
                        VehicleModel.AlifeTransition.AnimationTime,
                        VehicleModel.AlifeTransition.Easing
                    )
                );
            }
            else
            {
                EnqueAnimation(
                    StartupAnimation(
                        PlayerModel.AlifeTransition.AnimationTime,
                        PlayerModel.AlifeTransition.Easing
                    )
                );
            }

            #endregion ANIMATION

        }
        /// <summary>
        /// The vehicle gets the color opposite to the core. Vehicle is assigned here already,
        /// before EnterVehicle confirms the entry.
        /// </summary>
        protected virtual VehicleControl CreateVehicle()
        {
            GameObject tempVehicleObject = Instantiate(Prefab_Vehicle, transform.position, Prefab_Vehicle.transform.rotation);
            VehicleControl tempVehicleControl = tempVehicleObject.GetComponent<VehicleControl>();
            Vehicle = tempVehicleControl;
            tempVehicleControl.Interactable_Color = (Interactable_Color == SchlichtColor.BLACK) ? SchlichtColor.WHITE : SchlichtColor.BLACK;
            tempVehicleControl.VehicleModel = VehicleModel;
            return tempVehicleControl;
        }

        /// <summary>
        /// Touching its own color's stream kills both cores.
        /// </summary>
        protected override void InOwnStreamLogic(StreamInteractable interactable)
        {
            TriggerBothPlayerDeath(false);
        }
        /// <summary>
        /// Counts the death against the opposite color: a black core raises WhiteDeathCount.
        /// Counting happens only while alive, but both DieAndReset calls always run and their own
        /// guards stop repeats.
        /// </summary>
        protected void TriggerBothPlayerDeath(bool isResetViaMenu = false)
        {
            if (IsAlive)
            {
                if (Vehicle && Vehicle.CollisionControl && Vehicle.CollisionControl.intimacyCooling && !Vehicle.CollisionControl.intimacyCooled)
                {
                    Bootstraper.Instance.AchievementsManager.UnlockAchievement(Settings.Achievement.A_21_Apology);
                }
                if (Interactable_Color == SchlichtColor.BLACK)
                {
                    _LevelControl.WhiteDeathCount++;
                }
                else
                {
                    _LevelControl.BlackDeathCount++;
                }
            }



            DieAndReset(0f, 1f);
            _OtherPlayer.DieAndReset(.25f, 1f);
        }

        protected override void ResetInOwnStreamLogic()
        {
        }
        protected override void InOtherStreamLogic(StreamInteractable interactable)
        {
        }
        protected override void ResetInOtherStreamLogic()
        {
        }
        private bool IsMechanicAvailable(Type playerMechanicType)
        {
            // Lookup is by exact Type, so a subclass of a registered mechanic does not match.
            return _availableMechanics.ContainsKey(playerMechanicType);
        }
        /// <summary>
        /// Expects the children Core/Core_Collider, Core/Damage_Collider, Core/RoundCore,
        /// Core/QuadCore, Core/pt_Steps and Visual_Feedback/pt_Parts and
        /// Visual_Feedback/Death/DeathFeedback. Interactable_Color must already be set, because it
        /// selects the model, the object name and the player number.
        /// </summary>
        private void LoadReferences()
        {
            FindOtherPlayer();
            InitializeMechanics();
            PlayerRigid = GetComponent<Rigidbody2D>();
            // Read right after fetching the body; ExitVehicle and AddExtraDrag depend on these
            // core values.
            _coreMass = PlayerRigid.mass;
            _coreDrag = PlayerRigid.drag;
            Transform core = transform.Find("Core");

            CoreVehicleControl = core.Find("Core_Collider").gameObject.GetComponent<PlayerCoreVehicleControl>();
            CoreVehicleControl.Player = this;
            CoreCollider = core.Find("Core_Collider").GetComponent<CircleCollider2D>();
            DamageCollider = core.Find("Damage_Collider").GetComponent<CircleCollider2D>();
            ActivateColliders(false);
            RoundCore = core.Find("RoundCore");
            QuadCore = core.Find("QuadCore");

            Transform visualFeedback = transform.Find("Visual_Feedback");
            ptSteps = core.transform.Find("pt_Steps").GetComponent<ParticleSystem>();
            ptParts = visualFeedback.Find("pt_Parts").GetComponent<ParticleSystem>();
            Transform deathParent = visualFeedback.Find("Death");
            DeathFeedback = deathParent.Find("DeathFeedback").GetComponent<ParticleSystem>();

            PlayerModel = Interactable_Color == SchlichtColor.BLACK ? Resources.Load("Levels/BlackPlayer") as PlayerModel : Resources.Load("Levels/WhitePlayer") as PlayerModel;
            gameObject.name = Interactable_Color == SchlichtColor.BLACK ? "Player" + VehicleControl.BLACK_SUBFIX : "Player" + VehicleControl.WHITE_SUBFIX;
            Player_Number = Interactable_Color == SchlichtColor.BLACK ? PlayerNumber.BlackPlayerNr_0 : PlayerNumber.WhitePlayerNr_1;
            LoadAudioSources();
        }
        private void LoadAudioSources()
        {
            // Keeps the last AudioSource whose mixer group name starts with "player" in any letter
            // case. Every AudioSource here needs an output group, since its name is read.
            AudioSource[] sources = GetComponents<AudioSource>();

            for (int i = 0; i < sources.Length; i++)
            {
                if (sources[i].outputAudioMixerGroup.name.ToLower().StartsWith("player"))
                {
                    PlayerSource = sources[i];
                }
            }
        }
        private void SetPlayersColor()
        {
            Color playerColor;

            // The color starts as the core's own. Only with UseLevelColors and
            // VehicleAtStartNeeded does the vehicle's color decide it, so Vehicle must exist then.
            SchlichtColor playerSchlichtColor = Interactable_Color;
            if (UseLevelColors)
            {
                if (VehicleAtStartNeeded)
                {
                    playerSchlichtColor = Vehicle.Interactable_Color;
                }
                playerColor = (playerSchlichtColor == SchlichtColor.BLACK) ? BlackPlayerColor : WhitePlayerColor;
            }
            else
            {
                playerColor = PlayerModel.Color;
            }
            SetParticleColors(playerColor);

            // The shape always follows the core's own color: black shows QuadCore and white shows
            // RoundCore. CoreAnimator is set only here, so core animations need Initialize to have
            // run first.
            if (Interactable_Color == SchlichtColor.BLACK)
            {
                QuadCore.gameObject.SetActive(true);
                CoreAnimator = QuadCore.transform.GetComponent<Animator>();
                RoundCore.gameObject.SetActive(false);
            }
            else
            {
                RoundCore.gameObject.SetActive(true);
                CoreAnimator = RoundCore.transform.GetComponent<Animator>();
                QuadCore.gameObject.SetActive(false);
            }
        }
        private void SetParticleColors(Color playerCol)
        {
            // Only the goal particles are null-checked; the death and step systems must exist.
            if (ptParts != null)
            {
                ParticleSystem.MainModule ptPartMain = ptParts.main;
                ptPartMain.startColor = playerCol;
            }

            ParticleSystem.MainModule deathMain = DeathFeedback.main;
            deathMain.startColor = playerCol;

            ParticleSystem.MainModule ptStepsMain = ptSteps.main;
            ptStepsMain.startColor = playerCol;
        }
        private void SetParticleShape()
        {
            ParticleSystem.ShapeModule deathShape = DeathFeedback.shape;
            // Circle and V1 use a circle of radius 0.3 and Rectangle uses a 0.5 box; any other
            // form keeps the previous shape.
            if (VehicleModel.Form == PlayerForm.Circle || VehicleModel.Form == PlayerForm.V1)
            {
                deathShape.shapeType = ParticleSystemShapeType.Circle;
                deathShape.radius = 0.3f;
            }
            else if (VehicleModel.Form == PlayerForm.Rectangle)
            {
                deathShape.shapeType = ParticleSystemShapeType.Box;
                deathShape.scale = new Vector3(0.5f, 0.5f, 0.5f);
            }
        }
        private void RegisterOnVehicle()
        {
            // Binds to the current Vehicle, so UnregisterOnVehicle must run before Vehicle
            // changes, as ExitVehicle does.
            Vehicle.onDeath += ResetPlayerFromVehicle;
        }
        private void UnregisterOnVehicle()
        {
            Vehicle.onDeath -= ResetPlayerFromVehicle;
        }
        private void RegisterOnEvents()
        {
            onPlayerDeath += ResetPlayer;
        }

        private void UnregisterOnEvents()
        {
            onPlayerDeath -= ResetPlayer;
        }
        private void ActivateColliders(bool activate)
        {
            CoreCollider.enabled = activate;
            DamageCollider.enabled = activate;
        }
        #endregion PRIVATE METHODS

        #region INTERFACE PUBLIC METHODS

        #region Pause
        public override void OnPause(bool _state)
        {
            // The pause state itself chooses the branch, so an inactive core gets its stored
            // velocity back too. Pausing twice in a row overwrites the stored velocity with zero.
            _HasControl = !_state;
            if (_state)
            {
                oldVelocity = PlayerRigid.velocity;
                PlayerRigid.velocity = Vector2.zero;
            }
            else
            {
                PlayerRigid.velocity = oldVelocity;
            }
        }
        #endregion Pause

        #region Mechanic
        /// <summary>
        /// Initializes all available player mechanics.
        /// </summary>
        protected virtual void InitializeMechanics()
        {
            // Cleared first so a repeat call does not hit a duplicate key in AddMechanic; only
            // MoveMechanic is registered by default.
            _availableMechanics.Clear();
            AddMechanic(typeof(MoveMechanic));
        }

        /// <summary>
        /// Executes the given player mechanic if it is available.
        /// </summary>
        /// <param name="playerMechanicType">Type of the player mechanic.</param>
        /// <param name="vector">The calculated new Vector.</param>
        /// <param name="value">A calcuated new Value.</param>
        /// <returns>True if the player mechanic was availabe.</returns>
        public bool ExecuteOnPressMechanic(Type playerMechanicType, Vector2 vector, float value)
        {
            if (IsMechanicAvailable(playerMechanicType))
            {
                // The values are stored on the mechanic before it runs, so ExecuteOnPressed reads
                // this call's input. An unregistered type returns false with no effect.
                _availableMechanics[playerMechanicType].VectorValue = vector;
                _availableMechanics[playerMechanicType].FloatValue = value;
                _availableMechanics[playerMechanicType].ExecuteOnPressed();
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Executes the given player mechanic if it is available.
        /// </summary>
        /// <param name="playerMechanicType">Type of the player mechanic.</param>
        /// <param name="vector">The calculated new Vector.</param>
        /// <param name="value">A calcuated new Value.</param>
        /// <returns>True if the player mechanic was availabe.</returns>
        public bool ExecuteIsPressedMechanic(Type playerMechanicType, Vector2 vector, float value)
        {
            if (IsMechanicAvailable(playerMechanicType))
            {
                // Same flow as the press variant, for every frame the input stays held.
                _availableMechanics[playerMechanicType].VectorValue = vector;
                _availableMechanics[playerMechanicType].FloatValue = value;
                _availableMechanics[playerMechanicType].ExecuteIsPressed();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Executes the given player mechanic if it is available.
        /// </summary>
        /// <param name="playerMechanicType">Type of the player mechanic.</param>
        /// <param name="vector">The calculated new Vector.</param>
        /// <param name="value">A calcuated new Value.</param>
        /// <returns>True if the player mechanic was availabe.</returns>
        public bool ExecuteOnReleaseMechanic(Type playerMechanicType, Vector2 vector, float value)
        {
            if (IsMechanicAvailable(playerMechanicType))
            {
                // Same flow again for the release, letting a mechanic finish what the press began.
                _availableMechanics[playerMechanicType].VectorValue = vector;
                _availableMechanics[playerMechanicType].FloatValue = value;
                _availableMechanics[playerMechanicType].ExecuteOnRelease();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Defines a new movement if the player shall move.
        /// </summary>
        /// <param name="direction">The new direction of movement.</param>
        public void MoveIsPressed(Vector2 direction)
        {

            // Movement is dropped while rotating, but the direction is still stored because
            // DoPlacement reads it.
            _HasMovement = !_HasRotation;
            _MoveDirection = direction;
        }
        #endregion Mechanic
        #region Gamplay

        #region Reflect
        public void ReflectOnPress()
        {
            // Rotation is unfrozen only while reflecting; the release zeroes the spin and freezes
            // it again.
            _HasRotation = true;
            PlayerRigid.constraints = RigidbodyConstraints2D.None;
        }
        public void ReflectRotateIsPressed(Vector2 rotation)
        {
            // DoRotation uses only the sign of x from this vector.
            _Rotation = rotation;
        }
        public void ReflectOnRelease()
        {
            _HasRotation = false;
            _Rotation = Vector2.zero;
            PlayerRigid.angularVelocity = 0;
            PlayerRigid.constraints = RigidbodyConstraints2D.FreezeRotation;
        }
        #endregion Reflect
        #region Transfer
        public void SplitUpIsPressed()
        {

            // activeInHierarchy is false while the preview parent is off, so the first press
            // enters placement and later presses change nothing.
            if (!Vehicle.SplitUpPreview.gameObject.activeInHierarchy)
            {
                _CanPlaceClone = true;
                Vehicle.SplitUpPreviewParent.gameObject.SetActive(true);
            }
        }
        public void SplitUpOnRelease()
        {
            // Order: hide the preview, raise the split event on the vehicle's owner, split, play
            // the sound, then leave placement mode.
            Vehicle.SplitUpPreviewParent.gameObject.SetActive(false);
            if (Vehicle.PlayerOwner.onPlayerSplit != null)
            {
                Vehicle.PlayerOwner.onPlayerSplit(Vehicle.PlayerOwner);
            }
            Vehicle.SplitUp();
            Vehicle.SFX_Create_Cube();
            _CanPlaceClone = false;
        }

        public void SplitUpOnReleaseBlocked()
        {
            // Leaves placement like a normal release but plays the blocked sound and does not
            // split.
            Vehicle.SplitUpPreviewParent.gameObject.SetActive(false);
            Vehicle.SFX_BlockedLocation_Cube();
            _CanPlaceClone = false;
        }
        /// <summary>
        /// A health transfer from one player to another. Get called often, because a player can transfer an amount of health per second.
        /// </summary>
        /// <param name="healthTransfer">The amount of health which shall be transfered.</param>
        public void TransferIsPressed(float healthTransfer)
        {
            _HasTransfer = true;
            _HealthTransfer = healthTransfer;

            // The amount is reported on every call, before FixedUpdate applies it.
            Bootstraper.Instance.AchievementsManager.UpdateTransferAmount(_HealthTransfer);
        }
        #endregion Transfer      

        #region Vehicle
        public void EnterVehicle(VehicleControl vehicle, bool doEnterAnimation = false)
        {
            // Nothing changes unless the vehicle accepts the core. The core then switches off its
            // colliders and its own stream reactions and takes the vehicle's color for its
            // particles.
            if (vehicle.EnterVehicle(this))
            {
                ActivateColliders(false);
                Vehicle = vehicle;
                RegisterOnVehicle();
                UnregisterOnInStream();
                Color newCol = Vehicle.Interactable_Color == SchlichtColor.BLACK ? Vehicle.VehicleBlack : Vehicle.VehicleWhite;
                SetParticleColors(newCol);
                SetParticleShape();
                if (doEnterAnimation)
                {
                    EnqueAnimation(EnterVehicleAnimation());
                }
                else
                {
                    // Without the enter animation, the vehicle's renderer follows the core's
                    // current visibility at once.
                    Vehicle.VehicleRenderer.enabled = _IsVisible;
                }

            }
        }
        public void ExitVehicle(bool normalExit = true)
        {
            // Vehicle must be set. Mass and drag go back to the values captured in Awake.
            Vehicle.ExitVehicle(normalExit);
            UnregisterOnVehicle();
            RegisterOnInStream();
            PlayerRigid.mass = _coreMass;
            PlayerRigid.drag = _coreDrag;


            // A normal exit keeps Vehicle until ExitVehicleAnimation ends; an abrupt exit clears
            // it and turns the colliders on at once.
            if (normalExit)
            {
                EnqueAnimation(ExitVehicleAnimation());
            }
            else
            {

                Vehicle = null;
                ActivateColliders(true);
            }
        }
        #endregion Vehicle
        #region Mechanic
        public void AddMechanic(Type playerMechanicType)
        {
            // The type needs a public parameterless constructor and must derive from
            // PlayerMechanic. Dictionary.Add throws if the type is already registered.
            PlayerMechanic playerMechanic = (PlayerMechanic)Activator.CreateInstance(playerMechanicType);
            playerMechanic.Player = this;
            _availableMechanics.Add(playerMechanicType, playerMechanic);
        }
        public void RemoveMechanic(Type playerMechanicType)
        {
            // Does nothing if the type is not registered.
            _availableMechanics.Remove(playerMechanicType);
        }
        #endregion Mechanic
        #endregion Gamplay
        #region Feedback
        #region SFX
        private void SFX_Goal_Success()
        {
            // Skipped when the model has no goal clip; PlayerSource must have been found in
            // LoadAudioSources.
            if (PlayerModel.SFX_Goal_Success != null)
            {
                PlayerSource.PlayOneShot(PlayerModel.SFX_Goal_Success);
            }
        }
        #endregion SFX
        #endregion Feedback
        #endregion INTERFACE PUBLIC METHODS

        #endregion METHODS
    }
}
