/*
 * Runs one vehicle in the level. It builds the vehicle's colliders, colours, particles and audio
 * from a VehicleData model, keeps health, collider size and mass in step, and handles entering,
 * exiting, splitting, crushing and dying. Each vehicle has one of three roles, set by IsClone and
 * IsNPC, and most methods branch on them. A PlayerControl can enter a player vehicle; the vehicle
 * then becomes the player's child and its own Rigidbody2D is destroyed. Clones made by SplitUp and
 * NPC vehicles keep their rigidbody and are destroyed when they die or reset. Coroutine cooldowns
 * set and clear _CanEnterVehicle and _splitOnCooldown, and base-class stream, pause and size
 * callbacks drive damage, crush checks and sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Level.Activators;
using SelsaRio.Schlicht.Audio;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Settings;
using SelsaRio.Schlicht.Menu;

namespace SelsaRio.Schlicht.Level
{
    public class VehicleControl : HealthInteractable
    {
        #region Pulic Serialized Fields

        /// <summary>
        /// Seconds after ExitVehicle before DoEnterCoolDown sets _CanEnterVehicle back to true, so
        /// a vehicle that was just left cannot be entered again at once.
        /// </summary>
        [Header("Long does it take to Enter a Vehicle after exiting")]
        [Range(0.0f, 2.0f)]
        public float EnterCoolDown = 1.0f;
        /// <summary>
        /// Seconds DoSplitCoolDown waits after SplitUp before _splitOnCooldown becomes true again
        /// and CanSplitVehicle can pass.
        /// </summary>
        [Header("Long does it take to do another Split")]
        [Range(0.0f, 2.0f)]
        public float SplitCoolDown = 1.0f;
        /// <summary>
        /// Share of _OriginalHealth that one split moves into a clone. SplitUp copies it to the
        /// clone, so clones split by the same share.
        /// </summary>
        protected float SplitFactor = 0.3f;
        /// <summary>
        /// Upper bound of the random delay, in seconds, that DelayedDestroy waits before a clone
        /// plays its death animation during a reset; the lower bound is 0.1.
        /// </summary>
        [Range(0.1f, 1.0f)]
        public float ResetCoolDown = 0.5f;
        /// <summary>
        /// Extra reach, on top of half the vehicle's x scale, that IsInSplitRange allows when
        /// deciding whether a clone is close enough to merge back.
        /// </summary>
        [Range(0.0f, 2.0f)]
        public float SplitpickupRadius = 1.5f;
        /// <summary>
        /// SplitUp instantiates this prefab, so it must carry a VehicleControl component, which
        /// Clone returns.
        /// </summary>
        [HeaderAttribute("A reference to it's prefab for creating more")]
        public GameObject Prefab_VehicleClone;

        /// <summary>
        /// Colours are used crosswise: a WHITE interactable draws its body with VehicleBlack and
        /// its shadow with VehicleWhite, and any other colour does the reverse.
        /// </summary>
        public Color VehicleWhite = Color.white;
        public Color VehicleBlack = Color.black;
        /// <summary>
        /// Impulse size used by PushUpwards, as the clamp length and random axis size in PushAway,
        /// and copied to clones in SplitUp.
        /// </summary>
        public float PushStrength = 5;
        #endregion

        /// <summary>
        /// Layer names are built from these strings with LayerMask.NameToLayer, so layers with
        /// exactly these names, plus the W and B suffixed block layers, must exist in the project.
        /// </summary>
        public static readonly string LAYER_BLOCK_PREFIX = "Gameplay_Block_";
        public static readonly string LAYER_PLAYER_DMG = "Player_Damage";
        public static readonly string LAYER_PLAYER_EDGE = "Player_Edge";
        /// <summary>
        /// One-letter colour suffixes shared by the object name, the block layer name and the
        /// Resources audio paths.
        /// </summary>
        public static readonly string WHITE_SUBFIX = "W";
        public static readonly string BLACK_SUBFIX = "B";
        #region Protected Serialize Fields
        /// <summary>
        /// Particle senders for the transfer effect. They are found under Visual_Feedback/Transfer
        /// in LoadReferences, and NPCs never set them.
        /// </summary>
        protected ParticleAdjuster subsSender;
        protected ParticleAdjuster subsReceiver;

        [HideInInspector]
        public Transform SplitUpPreviewParent;
        [HideInInspector]
        public Transform SplitUpPreview;
        public Transform SplitInObject;
        public LayerMask SplitBlockingLayers;
        [HideInInspector]
        public bool IsClone = false;
        /// <summary>
        /// NPC vehicles skip the reflector, transfer, split and full audio setup, and only get
        /// player and damage colliders toggled in ActivateVehicleColliders.
        /// </summary>
        public bool IsNPC = false;
        /// <summary>
        /// Set by SplitUp on a clone to the splitting vehicle's transform. Update measures the
        /// distance to it every frame, so a clone needs it set.
        /// </summary>
        [HideInInspector]
        public Transform creatorVehicle;
        #endregion

        #region Fields
        [HideInInspector]
        public PlayerControl PlayerOwner;

        [HideInInspector]
        public Rigidbody2D VehicleRigid;
        [HideInInspector]
        public Renderer VehicleRenderer;

        public VehicleData VehicleModel;

        /// <summary>
        /// Rigidbody settings saved in EnterVehicle before the rigidbody is destroyed, so
        /// ReaddVehicleRigid can build an identical one on exit.
        /// </summary>
        protected float _mass;
        protected float _drag;

        protected RigidbodyInterpolation2D _interpol;
        protected RigidbodyConstraints2D _contraints;
        protected CollisionDetectionMode2D _collisionMode;

        /// <summary>
        /// Loop counter kept as a field and reused by AnimateVehicleModel each frame.
        /// </summary>
        protected int _tempI = 0;
        #endregion
        #region Core

        /// <summary>
        /// Collider scale bounds used by UpdateColliderRadius: 1.1 up to full health, rising to 1.3
        /// as the health ratio climbs from 1 to 2.
        /// </summary>
        private float _smallColliderScale = 1.1f;
        private float _bigColliderScale = 1.3f;
        /// <summary>
        /// Extra scale added to the stream edge collider so it reaches slightly past the body
        /// collider; 0.05 gives 1.05 at spawn.
        /// </summary>
        protected float EdgeColliderMargin = 0.05f;
        #endregion

        #region SFX
        public AudioClip SFX_TransferStart;
        public AudioClip SFX_TransferEnd;

        private SfxControl sfxControl;
        #endregion

        #region Mass & Scale
        /// <summary>
        /// Rigidbody mass range that UpdateMass interpolates over by health ratio.
        /// </summary>
        protected float _maxMass = 10.0f;
        protected float _minMass = 0.5f;
        protected float _currentScale = 0f;
        #endregion

        #region References        
        [HideInInspector]
        public CollisionControl CollisionControl;
        [HideInInspector]
        public VehicleDamageControl PlayerControlDamage;

        /// Colliders for touching other vehicles or stuff
        #region Colliders of Vehicle
        [HideInInspector]
        public Collider2D PlayerCollider;

        [HideInInspector]
        public Collider2D BlockCollider;

        public Collider2D StreamEdgeCollider;


        #endregion

        [HideInInspector]
        public Reflector Reflector;
        #endregion

        #region Caching

        /// <summary>
        /// False during the start-health animation, during death and clone destruction, while owned
        /// and for EnterCoolDown seconds after exit. EnterVehicle only proceeds when it is true.
        /// </summary>
        protected bool _CanEnterVehicle = true;
        /// <summary>
        /// Despite its name, true means a split is allowed. SplitUp sets it to false, and
        /// DoSplitCoolDown sets it back after SplitCoolDown seconds.
        /// </summary>
        protected bool _splitOnCooldown = true;
        [Range(0.0f, 1.0f)]
        [Tooltip("The Multiplier is the % of the MovementSpeed")]
        public float MovementMultiplier = 1f;

        /// <summary>
        /// Reused list that GetCollisionEvents fills on each particle hit.
        /// </summary>
        List<ParticleCollisionEvent> _tempCollisionEvents = new List<ParticleCollisionEvent>();
        ParticleSystem _tempPartSys;
        private float _tempLastDistance = -1f;
        private float _tempCurrentDistance = -1f;
        private Vector3 _tempHitPosition;
        Activator_Object _tempClosestActivator;

        protected Collider2D DamageCollider;
        protected Transform VisualFeedback;
        private ParticleSystem damageEffect;
        private Transform deathEffect;
        private Transform SplitPosition;
        /// <summary>
        /// Radius of the circle SplitLocationIsFree tests at the split preview's check point; the
        /// gizmo draws it too.
        /// </summary>
        private float SplitPositionCheckRadius = 0.25f;

        /// <summary>
        /// State for SmoothInOtherStreamCounting: the frame gap since the last call, the
        /// accumulated seconds spent in another stream, and the last frame counted.
        /// </summary>
        private float diff;
        private float inOtherStreamTime = 0f;
        private float lastFrameCount;

        /// <summary>
        /// Velocity saved by OnPause for clones and NPCs so it can be restored when the pause ends.
        /// </summary>
        Vector2 oldVelocity;

        /// <summary>
        /// Objects currently touching this vehicle, filled and emptied by the RegisterCollision and
        /// UnregisterCollision overloads; CheckStayInCollsion reads the edge and activator lists.
        /// </summary>
        private List<Activator_Object> _activatorInCollision = new List<Activator_Object>();
        private List<LevelEdge> _levelEdgeInCollision = new List<LevelEdge>();
        private List<VehicleControl> _vehicleInCollision = new List<VehicleControl>();

        // SFX audio sources
        protected AudioSource StreamSource;
        protected AudioSource VehicleSource;
        public AudioSource MechanicSource;
        protected AudioSource CollisionSource;
        protected AudioSource MoveSource;

        /// <summary>
        /// One instance shared by every DeathAnimation loop step, so each collider growth step
        /// waits for the end of a frame.
        /// </summary>
        private YieldInstruction DeathAnimationTick = new WaitForEndOfFrame();

        /// <summary>
        /// Pitch read from and written back to the mechanics mixer each SFX_Update_Transfer call;
        /// pitchChange is the step per call.
        /// </summary>
        private float pitch = 1.0f;
        private float pitchChange = 0.002f;

        #endregion

        #region Animation

        /// <summary>
        /// Animation coroutine to be run inside the tweenqueue
        /// </summary>
        /// <param name="animationCoroutine"></param>
        [HideInInspector]
        protected void StartAnimation(IEnumerator animationCoroutine)
        {
            // The coroutine is only queued here, not started, so animations run one after another
            // through the queue that Start begins checking with CheckTweenQueue.
            tweenQueue.Enqueue(animationCoroutine);
        }

        protected IEnumerator AddStartHealthAnimation(float animationTime, iTween.EaseType easing)
        {
            // Entering is blocked until the health tween ends. Non-clones also raise _isAnimating,
            // while clones leave it unchanged.
            VehicleRenderer.enabled = true;
            //For blocking enter and exit commands if they press it normally but the animation is supposed to run
            _CanEnterVehicle = false;
            if (!IsClone)
            {
                _isAnimating = true;
            }


            // Health is tweened from 1.0 to StartHealth. UpdateHealthForAnimation is referenced
            // only by this string name, so renaming it means changing this argument too.
            yield return StartCoroutine(ValueTo(1.0f, StartHealth, animationTime, "UpdateHealthForAnimation", easing));
            _CanEnterVehicle = true;
            _isAnimating = false;
        }

        /// <summary>
        /// Called by the AddStartHealthAnimation animation couroutine 
        /// </summary>
        /// <param name="newHealth"></param>
        private void UpdateHealthForAnimation(float newHealth)
        {
            // Writes through the Health property rather than the field, so whatever the setter
            // does runs on every tween step.
            Health = newHealth;
        }

        protected override IEnumerator ResetAnimation()
        {
            // The rigidbody is checked first because it is destroyed while a player owns the
            // vehicle.
            if (VehicleRigid)
            {
                VehicleRigid.velocity = Vector2.zero;
            }

            yield return null;
        }

        protected override IEnumerator DeathAnimation()
        {
            // Both flags block input and entering for the whole animation; they are only cleared
            // at the end.
            _isAnimating = true;
            _CanEnterVehicle = false;
            SFX_Death();


            // Player vehicles and clones are hidden at once. NPCs stay visible until they are
            // destroyed.
            if (!IsNPC)
            {
                SetVisible(false);
            }

            if (IsClone)
            {
                // A dying clone stops its merge wobble; only the non-clone, non-NPC path plays the
                // collider burst.
                this.triggerWobbling(false);
            }
            else
            {
                if (!IsNPC)
                {
                    // First jump adds 1.4 times the spawn scale. With a spawn scale of 1, each
                    // collider goes to 2.4, then grows by DeathAnimationStrength per frame until
                    // DeathAnimationTime has passed.
                    float explosionMultiplier = 1.4f;
                    BlockCollider.transform.localScale += _OriginalScale * explosionMultiplier;
                    StreamEdgeCollider.transform.localScale += _OriginalScale * explosionMultiplier;
                    DamageCollider.transform.localScale += _OriginalScale * explosionMultiplier;

                    // smoothDeltaTime is added per step while each step waits one frame, so the
                    // loop lasts roughly DeathAnimationTime seconds.
                    for (float i = 0f; i < VehicleModel.DeathAnimationTime; i += Time.smoothDeltaTime)
                    {

                        BlockCollider.transform.localScale += _OriginalScale * VehicleModel.DeathAnimationStrength;
                        StreamEdgeCollider.transform.localScale += _OriginalScale * VehicleModel.DeathAnimationStrength;
                        DamageCollider.transform.localScale += _OriginalScale * VehicleModel.DeathAnimationStrength;
                        yield return DeathAnimationTick;
                    }

                    // Restores the three colliders to the scale recorded in Start so a later
                    // ReInitialize begins from normal size.
                    BlockCollider.transform.localScale = _OriginalScale;
                    StreamEdgeCollider.transform.localScale = _OriginalScale;
                    DamageCollider.transform.localScale = _OriginalScale;
                }

            }

            // Colliders go off after the burst, so the growing colliders still act in the world
            // during the animation.
            ActivateVehicleColliders(false);

            if (PlayerOwner)
            {
                // An owned vehicle is ejected from its player unless that player must keep a
                // vehicle from the start.
                if (!PlayerOwner.VehicleAtStartNeeded)
                {
                    PlayerOwner.ExitVehicle(false);
                }
            }
            else if (IsClone)
            {
                // Clones and NPCs are removed half a second after the animation; owned player
                // vehicles are kept for Reset.
                Destroy(gameObject, 0.5f);
            }
            else if (IsNPC)
            {
                Destroy(gameObject, 0.5f);
            }

            _isAnimating = false;
        }

        public void TransferAnimation()
        {
            // Plays the sender particles; subsSender is only set for non-NPC vehicles.
            subsSender.EmitSubparticles();
        }

        public void ReceiveAnimation()
        {
            subsReceiver.EmitSubparticles();
        }

        private void SplitUpBurstAnimation()
        {

        }
        #endregion

        #region Propterties

        public bool CanEnterVehicle
        {
            get { return _CanEnterVehicle; }
        }

        public bool CanSplitVehicle
        {
            // Example: _OriginalHealth 10 and SplitFactor 0.3 give SplitUpHealth 3; with _Health 5
            // and _MinimumHealth 1, 5 − 3 = 2 > 1, so a split is allowed once the cooldown is
            // over.
            get { return (_splitOnCooldown && _Health - SplitUpHealth > _MinimumHealth); }
        }

        /// <summary>
        /// Returns the minimum 
        /// to transfer
        /// </summary>
        public float MinTransferHealth
        {
            // Transfers are limited by the same minimum health that CanSplitVehicle guards.
            get { return this._MinimumHealth; }
        }

        protected float SplitUpHealth
        {
            // Depends on _OriginalHealth, not on current health, so every split and every SplitIn
            // moves the same fixed amount.
            get { return this._OriginalHealth * SplitFactor; }
        }
        #endregion

        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();
            // References are loaded in Awake so other objects can use them in their own Start; the
            // lookups depend on IsNPC and IsClone as set at this point.
            LoadReferences();
        }

        protected override void Start()
        {
            // Captured before base.Start runs. DeathAnimation scales colliders relative to it and
            // later restores them to it.
            _OriginalScale = transform.localScale;

            base.Start();

            if (IsClone)
            {
                // SplitUp sets IsClone after Instantiate, when Unity has already run the clone's
                // Awake but not its Start, so this check still sees the clone flag.
                DisableForClone();
            }

            StartCoroutine(CheckTweenQueue());

        }
        #endregion

        #region Awake methods

        public void PreloadReferences()
        {
            // Lets other code run the same child lookups from outside, for example after changing
            // IsNPC or IsClone.
            LoadReferences();
        }

        /// <summary>
        /// Load all connected refernces
        /// </summary>
        protected virtual void LoadReferences()
        {

            VehicleRigid = GetComponent<Rigidbody2D>();
            // Child objects are found by exact name: Vehicle_Model and Visual_Feedback always,
            // plus Reflectors, Transfer/Receiver, Transfer/Sender,
            // SplitUp/SplitUpPreview/SplitPositionCheck and SplitIn for player vehicles. A missing
            // child leaves Find returning null, and the following GetComponent throws.
            VehicleRenderer = transform.Find("Vehicle_Model").GetComponent<Renderer>();
            VisualFeedback = transform.Find("Visual_Feedback");
            if (!IsNPC)
            {
                Reflector = transform.Find("Reflectors").GetComponent<Reflector>();

                Transform tempTransfer = VisualFeedback.Find("Transfer");
                Transform tempReceiver = tempTransfer.Find("Receiver");
                subsReceiver = tempReceiver.GetComponent<ParticleAdjuster>();
                subsSender = tempTransfer.Find("Sender").GetComponent<ParticleAdjuster>();
                if (!IsClone)
                {
                    SplitUpPreviewParent = VisualFeedback.Find("SplitUp");
                    SplitUpPreview = SplitUpPreviewParent.Find("SplitUpPreview");
                    // The split preview starts hidden; SetVisible and the split mechanic decide
                    // when parts of it show.
                    SplitUpPreviewParent.gameObject.SetActive(false);
                    SplitPosition = SplitUpPreview.Find("SplitPositionCheck");
                    SplitInObject = VisualFeedback.Find("SplitIn");
                }
            }

            // Finds the audio controller by the name Unity gives an instantiated copy, so it must
            // be spawned from a prefab named _SfxControl before any vehicle wakes.
            sfxControl = GameObject.Find("_SfxControl(Clone)").GetComponent<SfxControl>();
        }

        private void DisableForClone()
        {
            // Clones keep no reflector, transfer particles or split preview of their own; this
            // relies on LoadReferences having found them, which needs IsNPC to be false.
            Reflector.enabled = false;
            Reflector.gameObject.SetActive(false);
            subsSender.gameObject.SetActive(false);
            subsReceiver.gameObject.SetActive(false);
            SplitUpPreviewParent.gameObject.SetActive(false);
        }


        #endregion

        #region Start methods

        private void RegisterOnPlayerEvents(StreamInteractable interactable)
        {
            // Only player vehicles react to the owner's stream events. The vehicle's own in-stream
            // handlers are removed while owned and restored by UnregisterOnPlayerEvents.
            if (!IsClone && !IsNPC)
            {
                UnregisterOnInStream();
                interactable.onInOwnStream += InOwnStreamLogic;
                interactable.onInOtherStream += InOtherStreamLogic;
                // On death the crush lists are checked once without extra damage, so a death
                // caused by squashing can still unlock the achievement.
                this.onDeath += CheckDeathThroughSquashing;
            }
        }

        private void UnregisterOnPlayerEvents(StreamInteractable interactable)
        {
            if (!IsClone && !IsNPC)
            {

                interactable.onInOwnStream -= InOwnStreamLogic;
                interactable.onInOtherStream -= InOtherStreamLogic;
                this.onDeath -= CheckDeathThroughSquashing;
                // Restores the vehicle's own stream handlers once the player's events are dropped.
                RegisterOnInStream();
            }
        }

        /// <summary>
        /// Sets the name of the vehicle instance
        /// </summary>
        protected void SetVehicleName()
        {
            // Example: model Cube on a clone whose colour is WHITE gives C_of_Cube_B. The suffix
            // is the opposite of the colour that decides it, matching the swapped body colour.
            gameObject.name = VehicleModel.name + "_";

            if (IsClone)
            {

                gameObject.name = "C_of_" + gameObject.name;
            }

            if (PlayerOwner)
            {
                // When owned, the owner's colour decides the suffix instead of the vehicle's own.
                gameObject.name += PlayerOwner.Interactable_Color == SchlichtColor.WHITE ? BLACK_SUBFIX : WHITE_SUBFIX;
            }
            else
            {
                gameObject.name += Interactable_Color == SchlichtColor.WHITE ? BLACK_SUBFIX : WHITE_SUBFIX;
            }
        }

        /// <summary>
        /// Does the same as Start does by default.
        /// </summary>
        protected override void ReInitialize()
        {
            // Passes true so only collider activation, health, alive state, death effect and the
            // start animation are redone; mesh, colours, audio, colliders and name are not
            // rebuilt.
            Initialize(true);
        }

        protected override void Initialize(bool isRestart)
        {
            if (!isRestart)
            {
                // One-time setup: mesh, colours, audio and colliders are created only on the first
                // run, since InitializeColliders instantiates new collider objects each time it is
                // called.
                VehicleRenderer.GetComponent<MeshFilter>().mesh = VehicleModel.Visuals;
                Color vehicleColor = Interactable_Color == SchlichtColor.WHITE ? VehicleBlack : VehicleWhite;
                Color shadowColor = Interactable_Color == SchlichtColor.WHITE ? VehicleWhite : VehicleBlack;

                InitializeVisualFeedback();
                InitializeColors(vehicleColor, shadowColor);
                if (!IsNPC)
                {
                    LoadAudioSources();
                }
                else
                {
                    LoadAudioNPC();
                }
                InitializeColliders(VehicleModel);

                if (!IsNPC)
                {
                    if (VehicleModel.Form != PlayerForm.Circle)
                    {
                        // Only circle-shaped models keep the ReceiveSkin child of the receiver
                        // particles.
                        subsReceiver.transform.Find("ReceiveSkin").gameObject.SetActive(false);
                    }
                }
                SetVehicleName();
            }

            ActivateVehicleColliders(true);

            // Health starts at 1 so the queued AddStartHealthAnimation can tween it up to
            // StartHealth.
            Health = 1f; //Health the vehicle starts with after spawning
            _IsAlive = true;

            // deathEffect is only set for non-NPC vehicles; on a restart this stops leftover
            // damage particles and hides the death effect shown by Die.
            if (deathEffect != null)
            {
                damageEffect.Stop();
                deathEffect.gameObject.SetActive(false);
            }

            StartAnimation(AddStartHealthAnimation(VehicleModel.AlifeTransition.AnimationTime, VehicleModel.AlifeTransition.Easing));

        }

        private void InitializeVisualFeedback()
        {
            if (!IsNPC)
            {
                // Looks up Visual_Feedback again and reassigns subsReceiver, the same object
                // LoadReferences found.
                Transform tempTransfer = transform.Find("Visual_Feedback");

                Transform tempReceiver = tempTransfer.Find("Transfer").Find("Receiver");
                subsReceiver = tempReceiver.GetComponent<ParticleAdjuster>();

                if (VehicleModel.Form != PlayerForm.Circle)
                {
                    tempReceiver.Find("ReceiveSkin").gameObject.SetActive(false);
                }

                //Prepare death effect
                string deathString = Interactable_Color == SchlichtColor.WHITE ? "DeathW" : "DeathB";
                deathEffect = VisualFeedback.Find(deathString);
            }

            //Prepare damage effect
            Transform damageEffectObject = VisualFeedback.Find("Damage");
            if (damageEffectObject != null)
            {
                damageEffect = damageEffectObject.GetComponent<ParticleSystem>();

                // Every particle renderer under Damage gets the model's damage material, so the
                // damage look follows the VehicleData in use.
                ParticleSystemRenderer[] renderer = damageEffectObject.GetComponentsInChildren<ParticleSystemRenderer>();
                foreach (ParticleSystemRenderer r in renderer)
                {
                    r.material = VehicleModel.damageMaterial;
                }
            }
        }

        /// <summary>
        /// Sets the color values of most of the seperat vehicle visual parts.
        /// </summary>
        /// <param name="vehicleColor"></param>
        /// <param name="shadowColor"></param>
        private void InitializeColors(Color vehicleColor, Color shadowColor)
        {
            // Vehicles of colour OTHER get the NPC material array from the model and skip the
            // colour tint and transfer particle colours.
            if (Interactable_Color == SchlichtColor.OTHER)
            {
                VehicleRenderer.materials = VehicleModel.NPC_Material;
            }
            else
            {
                // Reading material gives this renderer its own material instance, so tinting does
                // not change other vehicles that share the source material.
                VehicleRenderer.material.color = vehicleColor;

                if (!IsNPC)
                {
                    // Transfer particles use the material of the opposite colour to the vehicle's
                    // own, as the body colour does.
                    Material transferMaterial = Interactable_Color == SchlichtColor.WHITE ? VehicleModel.BlackTransferMaterial : VehicleModel.WhiteTransferMaterial;
                    subsSender.SetParticleColors(transferMaterial);
                    subsReceiver.SetParticleColors(transferMaterial);
                }
            }

            if (!IsClone && !IsNPC)
            {
                // The split preview shows the body colour at half alpha; preview, trail and
                // split-in particles are only set up for player vehicles.
                SplitUpPreview.GetComponent<Renderer>().material.color = SchlichtStatics.GetColorAlpha(vehicleColor, 0.5f);
                InitializeColorOfTrail(vehicleColor);

                ParticleSystem[] sp = SplitUpPreviewParent.GetComponentsInChildren<ParticleSystem>();
                if (sp!=null)
                {
                    foreach (ParticleSystem temp in sp)
                    {
                        var tempMain = temp.main;
                        tempMain.startColor = new ParticleSystem.MinMaxGradient(vehicleColor);
                    }
                }

                ParticleSystem tempPS = SplitInObject.GetComponentInChildren<ParticleSystem>();
                if (tempPS)
                {
                    var tempMain2 = tempPS.main;
                    tempMain2.startColor = new ParticleSystem.MinMaxGradient(vehicleColor);
                }
            }

            Transform tempDamage = VisualFeedback.Find("Damage");
            // Expects a Damage child with a pt_deathchroma particle system for every vehicle type,
            // NPCs included.
            ParticleSystem.MainModule tempmod = tempDamage.Find("pt_deathchroma").GetComponent<ParticleSystem>().main;
            tempmod.startColor = new ParticleSystem.MinMaxGradient(vehicleColor);

        }

        private void InitializeColorOfTrail(Color vehicleColor)
        {
            Gradient gradient = new Gradient();

            // Both colour keys share the body colour, so only alpha changes: the trail fades from
            // opaque at its head to transparent at its end.
            GradientColorKey[] colorKey = new GradientColorKey[2];
            colorKey[0].color = vehicleColor;
            colorKey[0].time = 0.0f;
            colorKey[1].color = vehicleColor;
            colorKey[1].time = 1.0f;

            GradientAlphaKey[] alphaKey = new GradientAlphaKey[2];
            alphaKey[0].alpha = 1.0f;
            alphaKey[0].time = 0.0f;
            alphaKey[1].alpha = 0.0f;
            alphaKey[1].time = 1.0f;

            gradient.SetKeys(colorKey, alphaKey);

            SplitUpPreview.Find("SplitTrail").GetComponent<TrailRenderer>().colorGradient = gradient;
        }

        /// <summary>
        /// Initializes all vehicle's colliders
        /// </summary>
        /// <param name="vehicleData"></param>
        private void InitializeColliders(VehicleData vehicleData)
        {
            // Four separate copies of the model's collider prefab are made, one per role. No
            // colliders are created when the model has none.
            if (vehicleData.VehicleCollider)
            {
                //Physical Collider
                GameObject tempCollObj = Instantiate(vehicleData.VehicleCollider);
                if (!IsNPC)
                {
                    // Player and clone vehicles get CollisionControl, kept for other code; NPCs
                    // get CollisionControl_NPC and no stored reference.
                    CollisionControl = tempCollObj.AddComponent<CollisionControl>();
                }
                else
                {
                    tempCollObj.AddComponent<CollisionControl_NPC>();
                }

                tempCollObj.transform.parent = transform.transform;
                tempCollObj.transform.localPosition = Vector3.zero;
                tempCollObj.name = "Player_Coll";
                PlayerCollider = tempCollObj.GetComponent<Collider2D>();

                //Edge Collider
                GameObject tempEdgeCollObj = Instantiate(vehicleData.VehicleCollider);
                tempEdgeCollObj.transform.parent = this.transform;
                tempEdgeCollObj.transform.localPosition = Vector3.zero;
                // Starts at 1 + EdgeColliderMargin. UpdateColliderRadius later sets it to the
                // current scale plus the margin on each axis.
                tempEdgeCollObj.transform.localScale = Vector3.one * (1 + EdgeColliderMargin);
                tempEdgeCollObj.name = "StreamEdge_Coll";
                tempEdgeCollObj.layer = LayerMask.NameToLayer(LAYER_PLAYER_EDGE); //EdgeTrigger
                StreamEdgeCollider = tempEdgeCollObj.GetComponent<Collider2D>();


                //Block Gameplay Collider
                GameObject tempPlayerBlockObj = Instantiate(vehicleData.VehicleCollider);
                tempPlayerBlockObj.transform.parent = this.transform;
                tempPlayerBlockObj.transform.localPosition = Vector3.zero;
                tempPlayerBlockObj.name = "Block_Coll";
                // The block layer uses the vehicle's own colour suffix, for example
                // Gameplay_Block_W for WHITE, unlike the opposite-colour suffix used in the object
                // name.
                string subfix = Interactable_Color == SchlichtColor.WHITE ? WHITE_SUBFIX : BLACK_SUBFIX;
                tempPlayerBlockObj.layer = LayerMask.NameToLayer(LAYER_BLOCK_PREFIX + subfix); //Block Gameplay Object Color Layer
                BlockCollider = tempPlayerBlockObj.GetComponent<Collider2D>();


                //Damage Collider
                GameObject tempDamageBlockObj = Instantiate(vehicleData.VehicleCollider);
                tempDamageBlockObj.transform.parent = this.transform;
                tempDamageBlockObj.transform.localPosition = Vector3.zero;
                tempDamageBlockObj.name = "Damage_Coll";
                tempDamageBlockObj.layer = LayerMask.NameToLayer(LAYER_PLAYER_DMG); //Damage out of stream
                DamageCollider = tempDamageBlockObj.GetComponent<Collider2D>();
                // The damage child carries VehicleDamageControl, which UpdateSize resizes through
                // PlayerControlDamage.
                PlayerControlDamage = tempDamageBlockObj.AddComponent<VehicleDamageControl>();
            }

        }

        #endregion

        #region Vehicle Methods

        public override IEnumerator Reset(float resetTime)
        {
            if (IsClone || IsNPC)
            {
                if (IsNPC)
                {
                }
                else
                {
                    // Clones are destroyed after a random delay instead of being reset.
                    StartCoroutine(DelayedDestroy());
                }
            }
            else
            {
                // Player vehicles wait resetTime, stop their velocity, and only return to
                // _StartPosition when an owner is present who does not need a vehicle from the
                // start; unowned vehicles keep their position.
                yield return new WaitForSeconds(resetTime);
                yield return StartCoroutine(ResetAnimation());

                if (PlayerOwner)
                {
                    if (!PlayerOwner.VehicleAtStartNeeded)
                    {
                        transform.position = _StartPosition;
                    }

                }

                ReInitialize();
            }

            yield return null;
        }

        /// <summary>
        /// Enter the vehicle with the player
        /// </summary>
        /// <param name="player"></param>
        public bool EnterVehicle(PlayerControl player, bool canExit = false)
        {
            if (CanEnterVehicle)
            {
                // Every step below runs only when entering is allowed; otherwise the call returns
                // false and nothing changes.
                RumbleController.Instance.RumbleSetRumble("EnterVehicle", player.Interactable_Color);
                _CanEnterVehicle = false;

                // PlayerOwner must be set first: SetVehicleName, LoadAudioSources (for transfer
                // clips), RegisterOnPlayerEvents and the particle Init calls all read it.
                PlayerOwner = player;

                SetVehicleName();

                LoadAudioSources();

                RegisterOnPlayerEvents(PlayerOwner);

                // Parenting to the player makes the vehicle follow the player's transform, which
                // is why its own rigidbody is removed below.
                transform.parent = PlayerOwner.transform;

                AddVehicleMechanic(canExit);

                //Initialize Partiicle Systems
                SplitUpPreviewParent.GetComponent<ParticleAdjuster>().Init(PlayerOwner);
                SplitUpPreviewParent.Find("Sender").GetComponent<ParticleAdjuster>().Init(PlayerOwner);
                subsSender.Init(PlayerOwner);
                subsReceiver.Init(PlayerOwner);

                //Delete Rigidbody2D
                _mass = VehicleRigid.mass;
                _drag = VehicleRigid.drag;
                _interpol = VehicleRigid.interpolation;
                _contraints = VehicleRigid.constraints;
                _collisionMode = VehicleRigid.collisionDetectionMode;

                // After this, mass changes go to the owner's rigidbody in UpdateMass until
                // ExitVehicle adds a new rigidbody.
                Destroy(VehicleRigid);

                UpdateMass();

                if (VehicleModel.Mechanic == VehicleMechanic.Reflect)
                {
                    // Only reflect vehicles keep the reflector active while owned.
                    Reflector.enabled = true; Reflector.gameObject.SetActive(true);
                }
                else
                {
                    Reflector.enabled = false; Reflector.gameObject.SetActive(false);
                }

                return true;
            }

            return false;

        }

        /// <summary>
        /// Exits the vehicle with the player
        /// </summary>
        public bool ExitVehicle(bool normalExit)
        {
            // The steps run in a fixed order: mechanics come off while PlayerOwner is still set,
            // the rigidbody is rebuilt before PushAway uses it, and PlayerOwner is cleared only
            // after the event handlers are removed.
            RemoveVehicleMechanic();

            transform.parent = null;

            ReaddVehicleRigid();


            if (normalExit)
            {
                // Only a normal exit pushes the vehicle away; an exit forced by death leaves it in
                // place.
                PushAway(VehicleRigid);
            }

            Reflector.enabled = false;

            // Runs while PlayerOwner is still set, so for a player vehicle this writes the
            // player's rigidbody mass, not the new vehicle rigidbody's.
            UpdateMass();

            UnregisterOnPlayerEvents(PlayerOwner);

            PlayerOwner = null;

            _CanEnterVehicle = false;
            // ExitVehicle has no precondition of its own and always returns true, after starting
            // the enter cooldown.
            StartCoroutine(DoEnterCoolDown());

            return true;
        }

        public void SetVisible(bool visible)
        {
            VehicleRenderer.enabled = visible;

            // Hiding also hides an active split preview; showing leaves the preview as it is.
            if (!visible && SplitUpPreview && SplitUpPreview.gameObject.activeInHierarchy)
            {
                SplitUpPreview.gameObject.SetActive(visible);
            }

            _IsVisible = visible;
        }

        /// <summary>
        /// Add's the vehicle's mechanics to the playercontrol
        /// </summary>
        protected void AddVehicleMechanic(bool canExit = false)
        {
            if (VehicleModel.Mechanic == VehicleMechanic.Transfer)
            {
                // Each mechanic type maps to PlayerControl mechanic components: Reflect adds both
                // a reflect and a rotate mechanic, and an exit mechanic is added only when canExit
                // is true.
                PlayerOwner.AddMechanic(typeof(TransferMechanic));
            }
            else if (VehicleModel.Mechanic == VehicleMechanic.Split)
            {
                PlayerOwner.AddMechanic(typeof(SplitMechanic));
            }
            else if (VehicleModel.Mechanic == VehicleMechanic.Reflect)
            {
                PlayerOwner.AddMechanic(typeof(ReflectMechanic));
                PlayerOwner.AddMechanic(typeof(ReflectRotateMechanic));
            }

            if (canExit)
            {
                PlayerOwner.AddMechanic(typeof(ExitVehicleMechanic));
            }
        }

        /// <summary>
        /// Removes the vehicle Mechanics from the PlayerControl
        /// </summary>
        protected void RemoveVehicleMechanic()
        {
            if (PlayerOwner)
            {
                if (VehicleModel.Mechanic == VehicleMechanic.Transfer)
                {
                    PlayerOwner.RemoveMechanic(typeof(TransferMechanic));
                }
                else if (VehicleModel.Mechanic == VehicleMechanic.Split)
                {

                    PlayerOwner.RemoveMechanic(typeof(SplitMechanic));
                }
                else if (VehicleModel.Mechanic == VehicleMechanic.Reflect)
                {
                    PlayerOwner.RemoveMechanic(typeof(ReflectMechanic));
                    PlayerOwner.RemoveMechanic(typeof(ReflectRotateMechanic));
                }

                // The exit mechanic is always removed, whether or not it was added on enter.
                PlayerOwner.RemoveMechanic(typeof(ExitVehicleMechanic));
            }

        }

        #endregion

        #region Transition Methods
        void Update()
        {
            AnimateVehicleModel();

            if (IsClone)
            {
                // The clone measures with its own scale and radius, which SplitUp copied from the
                // creator, and wobbles while a merge would be possible.
                if (IsInSplitRange(creatorVehicle.position))
                {
                    triggerWobbling(true);
                }
                else
                {
                    triggerWobbling(false);
                }
            }
        }

        private void triggerWobbling(bool wobbling)
        {
            // Sets the Animator's wobble bool each frame, so the clone needs an Animator
            // component.
            this.GetComponent<Animator>().SetBool("wobble", wobbling);
        }

        /// <summary>
        /// Plays all animations that are managed by the animations themselves. 
        /// This means that they need a constant update to work so they can animate.
        /// </summary>
        private void AnimateVehicleModel()
        {
            for (_tempI = 0; _tempI < VehicleModel.ContinuesTransitions.Count; _tempI++)
            {
                // Each continuous transition in the model is called with this vehicle every frame
                // so it can animate itself.
                VehicleModel.ContinuesTransitions[_tempI].Animate(this);
            }
        }

        #endregion

        #region Damage and Health Methods

        protected void TakeDamage()
        {

            // Repeated hits while the effect plays do not restart it or replay the sound; a new
            // burst starts only after the previous one ends.
            if (!damageEffect.isPlaying)
            {
                damageEffect.Play();
                SFX_Damage();
                var tempMain = damageEffect.main;
                // Particle size follows the vehicle's world x scale, so bigger vehicles show
                // larger damage particles.
                tempMain.startSize = new ParticleSystem.MinMaxCurve(this.transform.lossyScale.x);
            }
        }
        #endregion

        #region Size and Mass methods
        protected override void UpdateSize(HealthInteractable interactableHealth, float healthDifference)
        {
            base.UpdateSize(interactableHealth, healthDifference);

            // Collider scale, mass, the owner's core size, the damage collider and the reflector
            // are all resized after the base class updates the health ratio.
            UpdateColliderRadius(_HealthRatio);
            UpdateMass();


            if (PlayerOwner)
            {
                PlayerOwner.UpdateCoreSize();
            }

            PlayerControlDamage.UpdateDamageSize();
            if (Reflector)
            {
                Reflector.UpdateSize(transform.localScale.x);
            }
        }

        protected virtual void UpdateMass()
        {
            if (IsNPC || IsClone || !PlayerOwner)
            {
                // Mass follows health linearly between 0.5 and 10. Example: ratio 0.5 gives 0.5 +
                // 9.5 * 0.5 = 5.25. Clones, NPCs and a vehicle with no owner have their own
                // rigidbody.
                VehicleRigid.mass = Mathf.Lerp(_minMass, _maxMass, _HealthRatio);
            }
            else
            {
                // An owned player vehicle has no rigidbody, so mass goes to the player's
                // rigidbody, based on the combined health ratio of both players.
                PlayerOwner.PlayerRigid.mass = Mathf.Lerp(_minMass, _maxMass, _BothPlayerHealthRatio);
            }
        }

        public void UpdateColliderRadius(float healthRatio)
        {
            // Example: ratio 0.8 gives 1.1; ratio 1.5 gives Lerp(1.1, 1.3, 0.5) = 1.2; ratio 2 or
            // more gives 1.3 because Lerp clamps.
            if (healthRatio < 1.0f)
            {
                _currentScale = _smallColliderScale;
            }
            else if (healthRatio >= 1.0f)
            {
                _currentScale = Mathf.Lerp(_smallColliderScale, _bigColliderScale, healthRatio - 1.0f);
            }

            if (!IsNPC)
            {
                // NPCs have their block and edge colliders left unscaled.
                BlockCollider.transform.localScale = Vector3.one * _currentScale;
                StreamEdgeCollider.transform.localScale = (Vector3.one * _currentScale) + new Vector3(EdgeColliderMargin, EdgeColliderMargin, EdgeColliderMargin);
            }
        }

        #endregion

        #region Crush Methods

        public void RegisterCollision(VehicleControl v)
        {
            // Null entries and duplicates are ignored, so each object is listed once however often
            // its collision callback fires.
            if (v && !_vehicleInCollision.Contains(v))
            {
                _vehicleInCollision.Add(v);
            }
        }
        public void RegisterCollision(LevelEdge e)
        {
            if (e && !_levelEdgeInCollision.Contains(e))
            {
                _levelEdgeInCollision.Add(e);
            }
        }

        public void RegisterCollision(Activator_Object a)
        {
            if (a && !_activatorInCollision.Contains(a))
            {
                _activatorInCollision.Add(a);
            }
        }

        private void CheckDeathThroughSquashing(HealthInteractable interactableHealth)
        {
            // Called on death with damage turned off, so only the achievement check runs.
            CheckStayInCollsion(false);
        }

        public void CheckStayInCollsion(bool applyDmg = true)
        {
            // All level edges together count as one; each activator counts on its own. Example:
            // one edge and one activator give 2, so the vehicle is squeezed; two edges alone give
            // 1, so it is not.
            int objectCounter = 0;

            if (_levelEdgeInCollision.Count >= 1)
            {
                objectCounter += 1;
            }

            objectCounter += _activatorInCollision.Count;

            if (objectCounter >= 2)
            {
                if (_levelEdgeInCollision.Count > 0 || _activatorInCollision.Count > 0)
                {
                    if (applyDmg)
                    {
                        // Each squeezed check with damage on removes a flat 10 health.
                        Health -= 10;
                    }

                    // Falling below the minimum while squeezed unlocks the squash achievement, for
                    // player vehicles only.
                    if (Health < _MinimumHealth)
                    {
                        if (!IsClone && !IsNPC)
                        {
                            Bootstraper.Instance.AchievementsManager.UnlockAchievement(Achievement.A_22_Lemons);
                        }
                    }
                }
            }
        }

        public void UnregisterCollision(VehicleControl v)
        {
            // Removing an object that is not listed does nothing.
            if (_vehicleInCollision.Contains(v))
            {
                _vehicleInCollision.Remove(v);
            }
        }
        public void UnregisterCollision(LevelEdge e)
        {
            if (_levelEdgeInCollision.Contains(e))
            {
                _levelEdgeInCollision.Remove(e);
            }
        }
        public void UnregisterCollision(Activator_Object a)
        {
            if (_activatorInCollision.Contains(a))
            {
                _activatorInCollision.Remove(a);
            }
        }
        #endregion

        #region Stream Methodls

        public override void OnParticleCollision(GameObject other)
        {
            base.OnParticleCollision(other);

            // Expects the colliding object to carry a ParticleSystem; the hit events are collected
            // for this vehicle's root object.
            _tempPartSys = other.GetComponent<ParticleSystem>();
            _tempPartSys.GetCollisionEvents(transform.root.gameObject, _tempCollisionEvents);

            if (!IsClone && !IsNPC && PlayerOwner)
            {
                // Only an owned player vehicle rumbles the owner's controller when hit by stream
                // particles.
                RumbleController.Instance.RumbleSetRumble("InStream", PlayerOwner.Interactable_Color);
            }
        }

        private void ActivateActivator(GameObject other, StreamMechanic streamMechanic, ParticleCollisionEvent collEvent)
        {
            // The hit point is rounded to two decimals, then the reflector's activators are
            // scanned for the one nearest to it, with −1 marking that no distance has been
            // measured yet.
            _tempHitPosition = SchlichtStatics.GetRoundVector3(collEvent.intersection, 2);
            _tempLastDistance = -1;
            _tempClosestActivator = null;

            for (int i = 0; i < Reflector.activators.Count; i++)
            {
                _tempCurrentDistance = Vector3.Distance(Reflector.activators[i].transform.position, _tempHitPosition);
                if (_tempLastDistance < 0 || _tempCurrentDistance < _tempLastDistance)
                {
                    _tempClosestActivator = Reflector.activators[i];
                    _tempLastDistance = _tempCurrentDistance;
                }
            }
        }

        protected override void ResetInOwnStreamLogic()
        {
            if (!IsClone && !IsNPC)
            {
                SFX_InStream_Stop();
            }
            // Leaving the own-colour stream resets the in-stream damage back to its starting
            // value.
            _CurrentInStreamDamage = _OriginalInStreamDamage;
        }

        protected override void InOwnStreamLogic(StreamInteractable interactable)
        {
            // An invincible owner makes the vehicle ignore its own stream; an unowned vehicle
            // always takes stream damage and shows the damage effect.
            if (!PlayerOwner || (PlayerOwner && !PlayerOwner.IsInvincible))
            {
                base.InOwnStreamLogic(interactable);

                TakeDamage();
            }
        }

        public override void Die()
        {
            // The death effect is shown before base.Die runs the rest of the death handling.
            if (deathEffect != null && deathEffect.gameObject != null)
            {
                deathEffect.gameObject.SetActive(true);
            }

            base.Die();


        }

        /// <summary>
        /// Updates the timer how long the player has been in another stream.
        /// </summary>
        /// <param name="interactable"></param>
        protected override void InOtherStreamLogic(StreamInteractable interactable)
        {
            if (!IsClone && !IsNPC)
            {
                SmoothInOtherStreamCounting();
                SFX_InStream_Start();
            }
        }

        private void SmoothInOtherStreamCounting()
        {

            //System that lets the timer only count one second for each frame, because this method is sometimes invoked by multiple particles in one frame.
            diff = Time.frameCount - lastFrameCount;
            // Example: the last counted call was 3 frames ago and deltaTime is 0.016, so 0.048 s
            // is added. Later calls in the same frame add 0, and gaps over 10 frames add nothing
            // but restart the count.
            if (diff <= 10.0F)
                inOtherStreamTime += diff * Time.deltaTime;
            lastFrameCount = Time.frameCount;
        }

        protected override void ResetInOtherStreamLogic()
        {
            if (!IsClone && !IsNPC)
            {
                SFX_InStream_Stop();
            }
            // Same reset as for the own stream: stops the stream sound for player vehicles and
            // restores the in-stream damage.
            _CurrentInStreamDamage = _OriginalInStreamDamage;
        }

        private IEnumerator DelayedDestroy()
        {
            _isAnimating = true;
            _CanEnterVehicle = false;

            // A random wait between 0.1 s and ResetCoolDown means clones reset at the same moment
            // disappear at different times.
            yield return new WaitForSeconds(Random.Range(0.1f, ResetCoolDown));

            yield return StartCoroutine(DeathAnimation());
            _isAnimating = true;
            Destroy(gameObject);
        }
        #endregion

        #region Reset and Split Methods

        /// <summary>
        /// Helper method to turn a components collider offf and on
        /// </summary>
        /// <param name="activate"></param>
        public void ActivateVehicleColliders(bool activate)
        {
            // Player and damage colliders always switch; block and edge colliders only switch for
            // non-NPC vehicles.
            PlayerCollider.enabled = activate;
            DamageCollider.enabled = activate;
            if (!IsNPC)
            {
                BlockCollider.enabled = activate;
                StreamEdgeCollider.enabled = activate;
            }
        }

        /// <summary>
        /// Readde the player rigidbody after leaving a vehicle
        /// </summary>
        private void ReaddVehicleRigid()
        {
            Rigidbody2D rigid = gameObject.AddComponent<Rigidbody2D>();
            rigid.mass = _mass;
            rigid.drag = _drag;
            // Gravity is set to zero rather than restored from saved values.
            rigid.gravityScale = 0;
            rigid.interpolation = _interpol;
            rigid.constraints = _contraints;
            rigid.collisionDetectionMode = _collisionMode;

            VehicleRigid = rigid;
        }

        #region Split Transfer Method

        public void SplitUp()
        {
            _splitOnCooldown = false;
            // The clone spawns at the split preview's current position.
            VehicleControl tempVehicle = Clone(SplitUpPreview.position);
            tempVehicle.Interactable_Color = Interactable_Color;
            tempVehicle.VehicleModel = VehicleModel;
            // Settings are copied after Instantiate, when the clone's Awake has run but not its
            // Start.
            tempVehicle.SplitFactor = SplitFactor;
            tempVehicle.SplitpickupRadius = SplitpickupRadius;
            tempVehicle.PushStrength = PushStrength;
            tempVehicle.IsClone = true;
            tempVehicle.creatorVehicle = transform;


            // Example: _OriginalHealth 10 and SplitFactor 0.3 move 3 health: the clone starts at 3
            // and this vehicle loses 3.
            tempVehicle.StartHealth = SplitUpHealth;
            tempVehicle.SetVehicleName();
            tempVehicle.SetVisible(true);
            // The clone's name, visibility and audio are set here because the clone runs through
            // its own Start separately.
            tempVehicle.LoadAudioSources();

            Health -= SplitUpHealth;

            StartCoroutine(DoSplitCoolDown());

        }

        /// <summary>
        /// Plays the effects when a Split Off gets merged back into the vehicle.
        /// </summary>
        public void SplitIn(Transform _clone)
        {
            //Visuals + SFX

            SplitInObject.GetComponentInChildren<ParticleSystem>().Play();
            // The split-in particles face from the clone toward this vehicle and play at the
            // clone's position.
            SplitInObject.right = (transform.position - _clone.position);
            SplitInObject.position = _clone.position;


            Destroy(_clone.gameObject);

            // Adds back this vehicle's SplitUpHealth, the same amount SplitUp removed when the
            // clone was made.
            Health += SplitUpHealth;
        }

        public VehicleControl Clone(Vector3 clonePos)
        {
            // Keeps the prefab's own rotation and only places it at clonePos.
            GameObject tempVehicleObj = Instantiate(Prefab_VehicleClone, clonePos, Prefab_VehicleClone.transform.rotation);
            return tempVehicleObj.GetComponent<VehicleControl>();
        }

        /// <summary>
        /// Method for checking if the location for a split off is available
        /// </summary>
        /// <returns></returns>
        public bool SplitLocationIsFree()
        {
            Collider2D result = Physics2D.OverlapCircle(SplitPosition.position, SplitPositionCheckRadius, SplitBlockingLayers);
            // Only one overlapping collider is checked. The spot counts as free when nothing is
            // there or when that collider belongs to this vehicle's own hierarchy, such as its own
            // colliders.
            return result == null || result.transform.root == transform.root;
        }
        #endregion
        #endregion

        #region CoolDowns

        /// <summary>
        /// Adds a Cooldown before you can enter this vehicle
        /// </summary>
        /// <returns></returns>
        private IEnumerator DoEnterCoolDown()
        {
            // Uses scaled time, so the cooldown also waits while Time.timeScale is zero.
            yield return new WaitForSeconds(EnterCoolDown);
            _CanEnterVehicle = true;
        }

        /// <summary>
        /// Adds a Cooldown before you can split again
        /// </summary>
        /// <returns></returns>
        private IEnumerator DoSplitCoolDown()
        {
            yield return new WaitForSeconds(SplitCoolDown);
            _splitOnCooldown = true;
        }

        #endregion

        #region Push Methods

        /// <summary>
        /// Pushes Upwards the rigidbodyr
        /// </summary>
        /// <param name="rigid"></param>
        protected void PushUpwards(Rigidbody2D rigid)
        {
            // A single upward impulse of PushStrength.
            rigid.AddForce(new Vector2(0, PushStrength), ForceMode2D.Impulse);
        }

        /// <summary>
        /// Push away the rigidbodys
        /// </summary>
        /// <param name="rigid"></param>
        protected void PushAway(Rigidbody2D rigid)
        {
            Vector2 toUse;
            // Needs PlayerOwner and its rigidbody, which is why ExitVehicle calls this before
            // clearing the owner.
            if (PlayerOwner.PlayerRigid.velocity.magnitude != 0)
            {
                // Example with PushStrength 5: owner velocity (8, 6), length 10, is clamped to (4,
                // 3). A standing owner gives a random diagonal instead.
                toUse = Vector2.ClampMagnitude(PlayerOwner.PlayerRigid.velocity, PushStrength);
            }
            else
            {
                toUse = GetRandomPush();
            }

            rigid.AddForce(toUse, ForceMode2D.Impulse);
        }

        protected Vector2 GetRandomPush()
        {
            // Each axis picks −1 or 1 on its own, so the result is one of four diagonals such as
            // (−5, 5) for PushStrength 5.
            int multX = Random.Range(0, 2) == 0 ? -1 : 1;
            int multY = Random.Range(0, 2) == 0 ? -1 : 1;

            return new Vector2(multX * PushStrength, multY * PushStrength);
        }

        /// <summary>
        /// Returns wether or not a location is in the range to call SplitIn Method
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool IsInSplitRange(Vector3 position)
        {
            // Example: x scale 2 and SplitpickupRadius 1.5 give a range of 2.5 units from this
            // vehicle's centre.
            return Mathf.Abs(Vector3.Distance(position, this.transform.position)) <= this.transform.localScale.x * 0.5f + SplitpickupRadius;
        }

        #endregion

        #region Gizmos
        /// <summary>
        /// TESTING ONLY
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            // Draws the pickup radius without the half-scale part that IsInSplitRange adds, plus
            // the split location check circle when it is set.
            Gizmos.DrawWireSphere(this.transform.position, SplitpickupRadius);

            if (SplitPosition)
            {
                Gizmos.DrawWireSphere(SplitPosition.position, SplitPositionCheckRadius);
            }
        }

        #endregion

        public float CurrentVelocityForTransition()
        {
            if (PlayerOwner)
            {
                // Example: owner speed 3 with MaxVelocity 6 gives 0.5; without an owner the method
                // returns a fixed 0.5.
                return PlayerOwner.PlayerRigid.velocity.magnitude / PlayerOwner.MaxVelocity;
            }
            else
            {
                return .5f;
            }
            //Giving you some backup in case called by player on drop attempt. this is a suboptimal fix for a bigger oversight but works for the jam.
        }
        #region Pause
        public override void OnPause(bool _state)
        {
            if (IsClone || IsNPC)
            {
                // Only clones and NPCs have their velocity saved and restored; an owned player
                // vehicle has no rigidbody of its own.
                Rigidbody2D rigidTemp = GetComponent<Rigidbody2D>();
                // With true (pause), the clone or NPC velocity is stored and the vehicle is
                // stopped. With false, the stored velocity is applied again.
                if (_state)
                {
                    oldVelocity = GetComponent<Rigidbody2D>().velocity;
                    rigidTemp.velocity = Vector2.zero;

                }
                else
                {
                    rigidTemp.velocity = oldVelocity;
                }
            }

            // Sound pauses for every vehicle; PauseSFX itself only acts on player vehicles.
            PauseSFX();
        }
        #endregion

        #region SFX Methods
        protected void PauseSFX()
        {
            // Clones and NPCs have no move, stream or transfer sounds to stop.
            if (!IsClone && !IsNPC)
            {
                SFX_Move_Stop();
                SFX_InStream_Stop();
                SFX_Transfer_Stop();
            }
        }

        public void SFX_Move_Start()
        {
            if (MoveSource)
            {
                MoveSource.Play();
            }
        }

        public void SFX_Move_Update(float moveVolume)
        {
            if (MoveSource)
            {
                // Starts the loop if needed, then maps moveVolume to decibels: 1 gives −12, 0.5
                // gives −42, 0 gives −72.
                if (!MoveSource.isPlaying)
                {
                    MoveSource.Play();
                }
                // Writes the exposed mixer parameter MoveVolume, so it affects every source routed
                // through that mixer.
                MoveSource.outputAudioMixerGroup.audioMixer.SetFloat("MoveVolume", -12 + (1 - moveVolume) * -60);
            }
        }

        public void SFX_Move_Stop()
        {
            if (MoveSource)
            {
                MoveSource.Stop();
            }
        }

        private void SFX_Death()
        {
            // Player vehicles cut the movement and stream sounds before the death sound; clones
            // play nothing.
            if (!IsClone && !IsNPC)
            {
                SFX_Move_Stop();
                StreamSource.Stop();
                VehicleSource.PlayOneShot(VehicleModel.SFX_Death);
            }

            if (IsNPC)
            {
                VehicleSource.PlayOneShot(VehicleModel.SFX_Death);
            }
        }

        private void SFX_InStream_Start()
        {
            // Plays only while in a stream of the other colour and not already playing, so
            // repeated particle hits start the clip once.
            if (_InStream && !_InOwnStreamColor && !StreamSource.isPlaying)
            {
                StreamSource.Play();
            }
        }

        private void SFX_InStream_Stop()
        {
            if (!_InOwnStreamColor && StreamSource.isPlaying)
            {
                StreamSource.Stop();
            }
        }

        public void SFX_Bounce(bool bouncedWithNpc)
        {
            try
            {
                // Failures in the chime call are logged and not thrown, so a bounce never
                // interrupts the collision handling.
                sfxControl.PlayChime(bouncedWithNpc);
            }
            catch (System.Exception e)
            {
                Debug.LogError("SFX_Bounce Error " + e);
            }
        }

        public void SFX_Start_Intimacy()
        {
        }

        public void SFX_Stop_Intimacy()
        {
        }

        public void SFX_EngulfInStream()
        {
        }

        public void SFX_Create_Cube()
        {
            // Each cube sound is a one-shot on the mechanics source and is skipped when no such
            // source was found.
            if (MechanicSource)
            {
                MechanicSource.PlayOneShot(VehicleModel.SFX_DropCube);
            }
        }

        public void SFX_Prepare_Cube()
        {
            if (MechanicSource)
            {
                MechanicSource.PlayOneShot(VehicleModel.SFX_PrepareCube);
            }
        }

        public void SFX_Pickup_Cube()
        {
            if (MechanicSource)
            {
                MechanicSource.PlayOneShot(VehicleModel.SFX_PickCube);
            }

        }

        public void SFX_BlockedLocation_Cube()
        {
            if (MechanicSource)
            {
                MechanicSource.PlayOneShot(VehicleModel.SFX_BlockedLocation);
            }
        }

        public void SFX_Update_Transfer()
        {
            try
            {
                // Each call nudges the mixer's exposed Pitch parameter by 0.002: down when the
                // owner is WHITE, up otherwise.
                float sign = PlayerOwner.Interactable_Color == SchlichtColor.WHITE ? -1 : 1;
                MechanicSource.outputAudioMixerGroup.audioMixer.GetFloat("Pitch", out pitch);
                pitch = pitch + (pitchChange * sign);
                MechanicSource.outputAudioMixerGroup.audioMixer.SetFloat("Pitch", pitch);
            }
            catch (System.Exception e)
            {
                string msg = "ERROR: " + e.Message + " \n " + e.StackTrace;
                // On Switch debug builds the error is logged as a normal message; everywhere else
                // it is logged as an error.
                if (Application.platform == RuntimePlatform.Switch && Debug.isDebugBuild)
                {
                    Debug.Log(msg);
                }
                else
                {
                    Debug.LogError(msg);
                }
            }
        }

        public void SFX_Transfer_Start()
        {
            if (MechanicSource)
            {
                // The looping mechanics source starts, together with a one-shot of the transfer
                // start clip on the vehicle source.
                MechanicSource.Play();
            }

            if (VehicleSource)
            {
                VehicleSource.PlayOneShot(SFX_TransferStart);
            }
        }

        public void SFX_Transfer_Stop()
        {
            if (MechanicSource)
            {
                MechanicSource.Stop();
            }

        }

        public void SFX_Transfer_Blocked()
        {
            if (MechanicSource)
            {
                MechanicSource.Stop();
            }

            if (VehicleSource)
            {
                VehicleSource.PlayOneShot(SFX_TransferEnd);
            }
        }

        public void SFX_Damage()
        {
            if (VehicleSource && !IsNPC)
            {
                // Plays the collision source's clip, which LoadAudioSources set to the model's
                // damage sound.
                CollisionSource.PlayOneShot(CollisionSource.clip);
            }
        }

        private void LoadAudioSources()
        {
            // Sorts the object's AudioSources by the name of their mixer group, ignoring case:
            // stream, vehicle, mechanics, collision and playermove each fill one field. A later
            // match of the same kind replaces an earlier one.
            AudioSource[] audioArray = GetComponents<AudioSource>();
            AudioSource currentSource = null;
            for (int i = 0; i < audioArray.Length; i++)
            {
                currentSource = audioArray[i];
                if (currentSource == null)
                {
                    continue;
                }

                CheckStreamSFX(currentSource);

                if (currentSource.outputAudioMixerGroup.name.ToLower().StartsWith("vehicle"))
                {
                    VehicleSource = currentSource;
                    VehicleSource.Stop();
                }

                if (currentSource.outputAudioMixerGroup.name.ToLower().StartsWith("mechanics"))
                {
                    MechanicSource = currentSource;
                    MechanicSource.Stop();
                }

                // EnterVehicle calls this after PlayerOwner is set; the transfer clips are chosen
                // by that owner's colour.
                if (VehicleModel.Mechanic == VehicleMechanic.Transfer)
                {
                    CheckTransferSFX(currentSource);
                }

                if (currentSource.outputAudioMixerGroup.name.ToLower().StartsWith("collision"))
                {
                    CollisionSource = currentSource;
                    CollisionSource.clip = VehicleModel.SFX_Damage;
                    CollisionSource.Stop();
                }
                CheckMoveSFX(currentSource);
            }
        }

        private void LoadAudioNPC()
        {
            // NPCs use just the first AudioSource, and only for the death sound.
            VehicleSource = GetComponent<AudioSource>();
        }

        private void CheckStreamSFX(AudioSource currentSource)
        {
            if (currentSource.outputAudioMixerGroup.name.ToLower().StartsWith("stream"))
            {
                StreamSource = currentSource;
                StreamSource.clip = GetInStreamAudioclip();
                StreamSource.Stop();

                //Set Mixer For stream
                if (Interactable_Color == SchlichtColor.WHITE)
                {
                    // Routes the stream source to the Stream/White or Stream/Black mixer group;
                    // every non-WHITE colour gets the black group, and the first match found is
                    // used.
                    currentSource.outputAudioMixerGroup = currentSource.outputAudioMixerGroup.audioMixer.FindMatchingGroups("Stream/White")[0];
                }
                else
                {
                    currentSource.outputAudioMixerGroup = currentSource.outputAudioMixerGroup.audioMixer.FindMatchingGroups("Stream/Black")[0];
                }
            }
        }

        private void CheckTransferSFX(AudioSource currentSource)
        {
            if (currentSource.outputAudioMixerGroup.name.ToLower().StartsWith("mechanics"))
            {
                MechanicSource = currentSource;
                SFX_TransferStart = GetTransferStartAudioclip();
                SFX_TransferEnd = GetTransferEndAudioclip();
                MechanicSource.Stop();
            }
        }

        private void CheckMoveSFX(AudioSource currentSource)
        {
            if (currentSource.outputAudioMixerGroup.name.ToLower().StartsWith("playermove"))
            {
                MoveSource = currentSource;
                MoveSource.clip = GetMoveAudioClip();
                // Movement sound loops until SFX_Move_Stop, pause or death stops it.
                MoveSource.loop = true;
                MoveSource.Stop();
            }
        }

        private AudioClip GetInStreamAudioclip()
        {
            if (Interactable_Color == SchlichtColor.WHITE)
            {
                // Clips load from Resources at Audio/ followed by the model's prefix and the
                // colour suffix: a prefix P on a WHITE vehicle loads Audio/PW. Colour OTHER
                // returns null.
                return Resources.Load<AudioClip>("Audio/" + VehicleModel.SFX_InStream_Prefix + WHITE_SUBFIX);
            }
            else if (Interactable_Color == SchlichtColor.BLACK)
            {
                return Resources.Load<AudioClip>("Audio/" + VehicleModel.SFX_InStream_Prefix + BLACK_SUBFIX);
            }

            return null;
        }

        private AudioClip GetMoveAudioClip()
        {
            if (Interactable_Color == SchlichtColor.WHITE)
            {
                return Resources.Load<AudioClip>("Audio/" + VehicleModel.SFX_Move_Prefix + WHITE_SUBFIX);
            }
            else if (Interactable_Color == SchlichtColor.BLACK)
            {
                return Resources.Load<AudioClip>("Audio/" + VehicleModel.SFX_Move_Prefix + BLACK_SUBFIX);
            }

            return null;

        }

        private AudioClip GetTransferStartAudioclip()
        {
            // Uses the owner's colour, so PlayerOwner must be set before this is called.
            if (PlayerOwner.Interactable_Color == SchlichtColor.WHITE)
            {
                return Resources.Load<AudioClip>("Audio/" + VehicleModel.SFX_Transfer_Prefix + WHITE_SUBFIX);
            }
            else if (PlayerOwner.Interactable_Color == SchlichtColor.BLACK)
            {
                return Resources.Load<AudioClip>("Audio/" + VehicleModel.SFX_Transfer_Prefix + BLACK_SUBFIX);
            }
            return null;
        }

        private AudioClip GetTransferEndAudioclip()
        {
            if (PlayerOwner.Interactable_Color == SchlichtColor.WHITE)
            {
                return Resources.Load<AudioClip>("Audio/" + VehicleModel.SFX_TransferEnd_Prefix + WHITE_SUBFIX);

            }
            else if (PlayerOwner.Interactable_Color == SchlichtColor.BLACK)
            {
                return Resources.Load<AudioClip>("Audio/" + VehicleModel.SFX_TransferEnd_Prefix + BLACK_SUBFIX);
            }
            return null;
        }

        #endregion
    }
}
