/*
 * Runs a level exit gate. A child trigger collider reports players entering and leaving, and the
 * gate keeps a list of who is inside. It compares each player's vehicle colour and form with its
 * own and answers with shader states, sounds and events, both for a matching player and for two
 * players inside. Init fixes the colour, creates the trigger collider and picks the material and
 * clips; StartGate then scales the gate up and enables the collider, either directly or after a
 * story delay. ResetGate and ReInitialize put the gate back at its start transform and restart it
 * without rebuilding its assets, and GateData holds the per-model materials, clips and shader
 * animation targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Menu;
using UnityEngine;
using SelsaRio.Schlicht;
using SelsaRio.Schlicht.Tools;

namespace SelsaRio.Schlicht.Mechanics.Level
{
    /// <summary>
    /// Awake runs LoadReferences before Start, and every later step reads Renderer and AudioSource
    /// from it. The required AudioSource means GetComponent finds one, and the renderer must sit on
    /// a child named Mesh.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class Gate : iTweenable
    {
        [Header("If BothColors is TRUE, the GateColor will be ignored and both Players have to enter to finish")]
        public bool BothColors;

        /// <summary>
        /// Init replaces this with OTHER when BothColors is set. OTHER takes the level's colour in
        /// InitializeMaterial and the black clips in InitializeAudio.
        /// </summary>
        public SchlichtColor GateColor;
        public GateData GateModel;

        /// <summary>
        /// Set by InitializeMaterial and true only for a BLACK gate; the OTHER branch leaves it
        /// unchanged.
        /// </summary>
        [HideInInspector]
        public bool Black;

        [Header("Shows if both players are in this Gate")]
        public bool BothInGate;

        [Header("True when the right player is in this Gate")]
        public bool SameColoredInGate;

        public AbstractLevelControl LevelControl;

        /// <summary>
        /// When true, Start skips Initialize, so the gate gets no colour, collider, material or
        /// sounds until Initialize is called.
        /// </summary>
        [HideInInspector]
        public bool IsInLayer;

        /// <summary>
        /// Selects tempGateMaterial and the MG shader names and values. A moving gate also plays
        /// SFX_Moving when a matching player enters, and it updates BothInGate on leave and reset
        /// but not on enter.
        /// </summary>
        public bool IsMovingGate = true;

        protected Renderer Renderer;

        /// <summary>
        /// Captured in Start, before any tween moves the gate, so that ResetGate can restore them.
        /// </summary>
        protected Vector3 _OriginalScale;
        protected Vector3 _StartPosition;

        /// <summary>
        /// Holds the players currently inside, each at most once, because PlayerEntersGate skips
        /// duplicates and dead players. A count of exactly two sets BothInGate.
        /// </summary>
        protected List<PlayerControl> PlayersInGates = new List<PlayerControl>();

        /// <summary>
        /// Created once by InitializeColliders as a child of the gate. It stays disabled until
        /// StartGate enables it, and ResetGate disables it again.
        /// </summary>
        [HideInInspector]
        public Collider2D PlayerCollider;

        protected AudioClip SFX_InGate;
        protected AudioClip SFX_InGateMoving;
        protected AudioClip SFX_InWrongGate;

        protected AudioSource AudioSource;

        public AnimationCurve MoveEasing;
        public float MoveDuration = 1f;

        private TrailRenderer trailRenderer;

        public Gradient whiteGradient;
        public Gradient blackGradient;

        /// <summary>
        /// Shader property names that the scale animations read and write. InitializeMaterial
        /// appends MG for moving gates, so "_Size" becomes "_SizeMG".
        /// </summary>
        private string ShaderValueSize = "_Size";
        private string ShaderValueDistance = "_Distance";
        private string ShaderValueMidSize = "_MidSize";
        private string ShaderValueAngle = "_Angle";

        /// <summary>
        /// Raised through RaiseOnPlayerEnter and RaiseOnPlayerLeave from the trigger collider, and
        /// OnEnable binds this gate's own handlers to them.
        /// </summary>
        public event OnPlayerEntersGate OnPlayerEnter;
        public event OnPlayerLeavesGate OnPlayerLeave;
        public event OnBothInGate OnBothInGate;
        public event OnSameColoredPlayerInGate OnSameColoredPlayerInGate;

        protected void Awake()
        {
            LoadReferences();
        }


        protected void Start()
        {
            _OriginalScale = transform.localScale;
            _StartPosition = transform.position;
            if (!IsInLayer)
            {
                Initialize(GateColor);
            }
        }

        protected void LoadReferences()
        {
            // The renderer and the trail share the child Mesh, and all shader states and scale
            // animations go through Renderer.material.
            Renderer = transform.Find("Mesh").GetComponent<Renderer>();
            trailRenderer = transform.Find("Mesh").GetComponent<TrailRenderer>();
            AudioSource = GetComponent<AudioSource>();
            if (AudioSource)
            {
                // Cleared so the source stays silent until a gate sound is played.
                AudioSource.playOnAwake = false;
            }

            // The Animator is optional, and StartGate checks it before use.
            gateAnimator = GetComponent<Animator>();
        }

        /// <summary>
        /// Enter and leave handlers and the sound handler that fits BothColors are bound here and
        /// removed in OnDisable, so a gate enabled again plays its sounds again.
        /// </summary>
        protected virtual void OnEnable()
        {
            //Actions
            OnPlayerEnter += new OnPlayerEntersGate(this.PlayerEntersGate);
            OnPlayerLeave += new OnPlayerLeavesGate(this.PlayerLeavesGate);
            if (BothColors)
            {
                OnBothInGate += new OnBothInGate(this.BothPlayInGateSFX);
            }
            else
            {
                OnSameColoredPlayerInGate += new OnSameColoredPlayerInGate(this.PlayInGateSFX);
            }
        }

        protected virtual void OnDisable()
        {
            //Actions
            OnPlayerEnter -= new OnPlayerEntersGate(this.PlayerEntersGate);
            OnPlayerLeave -= new OnPlayerLeavesGate(this.PlayerLeavesGate);
            if (BothColors)
            {
                OnBothInGate -= new OnBothInGate(this.BothPlayInGateSFX);
            }
            else
            {
                OnSameColoredPlayerInGate -= new OnSameColoredPlayerInGate(this.PlayInGateSFX);
            }
        }

        /// <summary>
        /// The three shader states differ only in _Distance and _Rotation: 0.5 with rotation for a
        /// matching player, 0.45 without rotation when idle, and 0.35 without rotation for a wrong
        /// player. They write the plain "_Distance" name, not the MG-suffixed name held in
        /// ShaderValueDistance.
        /// </summary>
        private void StartPlayerInGateAnimation()
        {
            Renderer.material.SetFloat("_Distance", 0.5f);
            Renderer.material.SetInt("_Rotation", 1);
        }

        private void StopPlayerInGateAnimation()
        {
            Renderer.material.SetFloat("_Distance", 0.45f);
            Renderer.material.SetInt("_Rotation", 0);
        }

        private void WrongPlayerInGateAnimation()
        {
            Renderer.material.SetFloat("_Distance", 0.35f);
            Renderer.material.SetInt("_Rotation", 0);
        }

        protected virtual void PlayerEntersGate(Gate gate, PlayerControl player)
        {
            // A dead player, or one already in the list, changes nothing, so a repeated trigger
            // enter does not replay sounds.
            if (player.IsAlive && !PlayersInGates.Contains(player))
            {
                PlayersInGates.Add(player);
                CheckSameColoredPlayer(player);
                // Moving gates skip the both-players check here.
                if (!IsMovingGate)
                {
                    CheckBothPlayerInGate();
                }
            }
        }

        protected virtual void PlayerLeavesGate(Gate gate, PlayerControl player)
        {
            if (PlayersInGates.Contains(player))
            {
                PlayersInGates.Remove(player);
                // A matching player leaving clears SameColoredInGate. Any other player leaving
                // stops the AudioSource, which ends the looping wrong-gate clip.
                if (HasRightVehicleColor(player) && HasTheRightForm(player))
                {
                    SameColoredInGate = false;
                }
                else
                {
                    AudioSource.Stop();
                }
                // The idle shader state returns only when no matching player is flagged as inside,
                // so a wrong player leaving keeps the active look.
                if (!SameColoredInGate)
                {
                    StopPlayerInGateAnimation();
                }
                // Recounts the players. For example, with two inside and one leaving, one remains,
                // so BothInGate is cleared.
                CheckBothPlayerInGate();
            }
        }

        /// <summary>
        /// A match needs both the vehicle colour and the form to equal the gate's.
        /// </summary>
        protected virtual void CheckSameColoredPlayer(PlayerControl player)
        {
            if (HasRightVehicleColor(player) && HasTheRightForm(player))
            {
                SameColoredInGate = true;
                // When BothColors is off, OnEnable bound PlayInGateSFX to this event, so this
                // raise plays the in-gate clip.
                if (OnSameColoredPlayerInGate != null)
                {
                    OnSameColoredPlayerInGate.Invoke(this, player);
                }

                if (IsMovingGate)
                {
                    SFX_InGateMoving_Play();
                }

                StartPlayerInGateAnimation();
            }
            else
            {
                // The wrong clip loops until the player leaves and PlayerLeavesGate stops the
                // source.
                PlayInGateWrongSFX(this, player);
                // A matching player who is already inside keeps the active shader state instead of
                // the wrong one.
                if (!SameColoredInGate)
                {
                    WrongPlayerInGateAnimation();
                }
            }
        }

        protected bool HasRightVehicleColor(PlayerControl player)
        {
            // A player without a vehicle never has the right colour.
            return (player.Vehicle && player.Vehicle.Interactable_Color == GateColor);
        }

        protected bool HasTheRightForm(PlayerControl player)
        {
            // Without a vehicle, a player matches only a Core-form gate; with a vehicle, the
            // vehicle model's form must equal the gate model's.
            return (player.Vehicle && player.Vehicle.VehicleModel.Form == GateModel.Form) || (!player.Vehicle && GateModel.Form == PlayerForm.Core);
        }

        protected virtual void PlayInGateSFX(Gate gate, PlayerControl player)
        {
            SFX_InGate_Play();
        }

        protected virtual void PlayInGateWrongSFX(Gate gate, PlayerControl player)
        {
            // Uses clip and Play rather than PlayOneShot so that AudioSource.Stop can end the
            // loop.
            AudioSource.clip = SFX_InWrongGate;
            AudioSource.loop = true;
            AudioSource.Play();
        }

        protected virtual void BothPlayInGateSFX(Gate gate)
        {
            SFX_InGate_Play();
        }

        private void SFX_InGate_Play()
        {
            AudioSource.PlayOneShot(SFX_InGate);
        }

        private void SFX_InGateMoving_Play()
        {
            AudioSource.PlayOneShot(SFX_InGateMoving);
        }

        protected virtual void CheckBothPlayerInGate()
        {
            // Only a count of exactly two sets the flag, and OnBothInGate fires on every call that
            // finds two, not just the first.
            if (PlayersInGates.Count == 2)
            {
                BothInGate = true;
                if (OnBothInGate != null)
                {
                    OnBothInGate.Invoke(this);
                }
            }
            else
            {
                BothInGate = false;
            }
        }

        private void InitializeMaterial(GateData data)
        {
            // Moving gates get tempGateMaterial and, below, the MG property names, while other
            // gates get QuadMeshMaterial.
            Renderer.material = IsMovingGate ? data.tempGateMaterial : data.QuadMeshMaterial;

            if (IsMovingGate)
            {
                ShaderValueSize += "MG";
                ShaderValueDistance += "MG";
                ShaderValueMidSize += "MG";
                ShaderValueAngle += "MG";
            }

            // OTHER, which BothColors forces, tints the material with the level's OtherLevelColor
            // and leaves the trail as it is. Other colours set the shader's _Color to 0 for BLACK
            // and 1 otherwise, along with the matching trail gradient.
            if (GateColor == SchlichtColor.OTHER)
            {
                Renderer.material.color = LevelControl.OtherLevelColor;
            }
            else
            {
                int colorValue = (GateColor == SchlichtColor.BLACK) ? 0 : 1;
                Black = colorValue == 0;
                Renderer.material.SetInt("_Color", colorValue);
                if (trailRenderer)
                {
                    trailRenderer.colorGradient = Black ? blackGradient : whiteGradient;
                }
                else
                {
                    Debug.LogWarning("Gate is missing Trailrenderer");
                }
            }
        }

        /// <summary>
        /// Returns the gate to its start state with the player collider off; it stays off until
        /// StartGate runs again. A move still under way is stopped, so it cannot carry the gate off.
        /// </summary>
        public void ResetGate()
        {
            iTween.Stop(gameObject);
            transform.localScale = _OriginalScale;
            transform.position = _StartPosition;
            BothInGate = false;
            SameColoredInGate = false;
            PlayerCollider.enabled = false;
            StopPlayerInGateAnimation();
            // Players are dropped without raising leave events, so no leave sound or animation
            // runs.
            PlayersInGates.Clear();
        }

        public void ReInitialize()
        {
            // Calling Init with isRestart true skips the colour, collider, material and audio
            // setup and only restarts the gate.
            ResetGate();
            Init(true, GateColor);
        }

        /// <summary>
        /// Loads references and applies the material for the current GateColor; it does not create
        /// the collider, set up sounds or start the gate.
        /// </summary>
        public void InitOnSelect()
        {
            LoadReferences();
            InitializeMaterial(GateModel);
        }

        public void Initialize(SchlichtColor color)
        {
            Init(false, color);
        }

        protected void Init(bool isRestart, SchlichtColor color)
        {
            // On first setup only, BothColors overrides the passed colour with OTHER. The object
            // is then renamed after the model, with the black suffix for BLACK and the white
            // suffix for every other colour.
            if (!isRestart)
            {
                GateColor = color;
                if (BothColors)
                {
                    GateColor = SchlichtColor.OTHER;
                }

                this.gameObject.name = GateModel.name + "_";
                this.gameObject.name += (GateColor == SchlichtColor.BLACK) ? VehicleControl.BLACK_SUBFIX : VehicleControl.WHITE_SUBFIX;

                // InitializeMaterial and InitializeAudio read GateColor, so they run after the
                // override above.
                InitializeColliders(GateModel);
                InitializeMaterial(GateModel);
                InitializeAudio(GateModel);
            }
            // A story gate with a spawnDelay of zero or less is not started here, and its collider
            // stays off until ManualGateStart.
            if (this.IsStoryGate)
            {
                // LEAVE HERE OR ACTIVER SCRIPT WILL TERMINATE IF ANIMATION IS NOT FINISHED
                if (spawnDelay > 0)
                    StartCoroutine(StoryGateDelay());
            }
            else
                StartGate();
        }

        private void InitializeColliders(GateData data)
        {
            // Runs only once, so a later Init keeps the existing collider.
            if (!PlayerCollider)
            {
                GameObject colliderObject = Instantiate(data.GateCollider);
                colliderObject.transform.parent = transform;
                colliderObject.transform.localPosition = Vector3.zero;
                colliderObject.name = "Player_Coll";

                PlayerCollider = colliderObject.GetComponent<Collider2D>();
                // The prefab's trigger script gets a reference to this gate, so its enter and exit
                // events reach RaiseOnPlayerEnter and RaiseOnPlayerLeave.
                PlayerCollider.GetComponent<GateTriggerControl>().Gate = this;
                // Stays off until StartGate enables it, so players cannot enter during setup.
                PlayerCollider.enabled = false;
            }
        }

        private void InitializeAudio(GateData data)
        {
            // WHITE gates get the W clips, and both BLACK and OTHER get the B clips.
            SFX_InGate = (GateColor == SchlichtColor.WHITE) ? data.SFX_Active_Right_W : data.SFX_Active_Right_B;
            SFX_InWrongGate = (GateColor == SchlichtColor.WHITE) ? data.SFX_Active_Wrong_W : data.SFX_Active_Wrong_B;
            SFX_InGateMoving = data.SFX_Moving;
        }

        public void ActivateVehicleColliders(bool activate)
        {
            PlayerCollider.enabled = activate;
        }

        private void SetVisible(bool visible)
        {
            Renderer.enabled = visible;
        }

        public void ManualGateStart()
        {
            StartGate();
        }


        private void StartGate()
        {
            // StartCoroutine needs an active object, so an inactive gate skips the scale-up but
            // still has its collider enabled.
            if (gameObject.activeSelf)
            {
                StartCoroutine(ScaleUpAnimation());
            }
            if (gateAnimator != null)
            {
                gateAnimator.SetBool("Gate_Manifest_1", true);
            }
            ActivateVehicleColliders(true);
        }

        public void RaiseOnPlayerEnter(PlayerControl p)
        {
            // The InGate rumble runs for every reported player, before the event is raised.
            RumbleController.Instance.RumbleSetRumble("InGate", p.Interactable_Color);
            if (OnPlayerEnter != null && p != null)
            {
                OnPlayerEnter.Invoke(this, p);
            }
        }

        public void RaiseOnPlayerLeave(PlayerControl p)
        {
            if (OnPlayerLeave != null && p != null)
            {
                OnPlayerLeave.Invoke(this, p);
            }
        }

        public void TriggerPlayerLevelFinishedAnimation()
        {
            // Only the players inside at this moment finish the level.
            foreach (PlayerControl p in PlayersInGates)
            {
                p.FinishLevel(this.transform);
                RumbleController.Instance.RumbleSetRumble("LevelEnd", p.Interactable_Color);
            }
        }

        IEnumerator StoryGateDelay()
        {
            yield return new WaitForSeconds(spawnDelay);
            StartGate();
            yield break;
        }

        public IEnumerator ScaleDownAnimation(bool resetAfterAnimation = false)
        {
            // Waits 0.1 s past the tween time so the four parallel tweens have ended before the
            // reset. With the default ScaleDownTime this is 0.2 + 0.1 = 0.3 s.
            float waitForFinishTime = GateModel.ScaleDownTime + 0.1f;
            var downSizeValue = IsMovingGate ? GateModel.MG_ScaleDown_Size : GateModel.ScaleDown_Size;
            var angleValue = IsMovingGate ? GateModel.MG_ScaleDown_Angle : GateModel.ScaleDown_Angle;
            var distanceValue = IsMovingGate ? GateModel.MG_ScaleDown_Distance : GateModel.ScaleDown_Distance;
            var midSizeValue = IsMovingGate ? GateModel.MG_ScaleDown_MidSize : GateModel.ScaleDown_MidSize;

            // Each tween starts from the material's current value under the possibly MG-suffixed
            // name, and it is given the name of the update method that writes the value back.
            StartCoroutine(this.ValueTo(Renderer.material.GetFloat(ShaderValueSize), downSizeValue, GateModel.ScaleDownTime, "UpdateSizeMG", GateModel.ScaleDownEasing));
            StartCoroutine(this.ValueTo(Renderer.material.GetFloat(ShaderValueDistance), distanceValue, GateModel.ScaleDownTime, "UpdateDistanceMG", GateModel.ScaleDownEasing));
            StartCoroutine(this.ValueTo(Renderer.material.GetFloat(ShaderValueAngle), angleValue, GateModel.ScaleDownTime, "UpdateAngleMG", GateModel.ScaleDownEasing));
            StartCoroutine(this.ValueTo(Renderer.material.GetFloat(ShaderValueMidSize), midSizeValue, GateModel.ScaleDownTime, "UpdateMidSizeMG", GateModel.ScaleDownEasing));
            yield return new WaitForSeconds(waitForFinishTime);

            if (resetAfterAnimation)
            {
                // Because the object is deactivated first, a non-story gate restarted through
                // ReInitialize skips the scale-up coroutine and only gets its collider back.
                this.gameObject.SetActive(false);
                ReInitialize();
            }
        }

        private void UpdateSizeMG(float newValue)
        {
            SetFloat(ShaderValueSize, newValue);
        }
        private void UpdateDistanceMG(float newValue)
        {
            SetFloat(ShaderValueDistance, newValue);
        }
        private void UpdateAngleMG(float newValue)
        {
            SetFloat(ShaderValueAngle, newValue);
        }
        private void UpdateMidSizeMG(float newValue)
        {
            SetFloat(ShaderValueMidSize, newValue);
        }

        /// <summary>
        /// Sets the scale-down targets at once, without tweening.
        /// </summary>
        public void ScaleDown()
        {
            if (IsMovingGate)
            {
                SetFloat(ShaderValueSize, GateModel.MG_ScaleDown_Size);
                SetFloat(ShaderValueDistance, GateModel.MG_ScaleDown_Distance);
                SetFloat(ShaderValueAngle, GateModel.MG_ScaleDown_Angle);
                SetFloat(ShaderValueMidSize, GateModel.MG_ScaleDown_MidSize);
            }
            else
            {
                SetFloat(ShaderValueSize, GateModel.ScaleDown_Size);
                SetFloat(ShaderValueDistance, GateModel.ScaleDown_Distance);
                SetFloat(ShaderValueAngle, GateModel.ScaleDown_Angle);
                SetFloat(ShaderValueMidSize, GateModel.ScaleDown_MidSize);
            }
        }

        /// <summary>
        /// Sets the scale-up targets at once, without tweening.
        /// </summary>
        public void ScaleUp()
        {
            if (IsMovingGate)
            {
                SetFloat(ShaderValueSize, GateModel.MG_ScaleUp_Size);
                SetFloat(ShaderValueDistance, GateModel.MG_ScaleUp_Distance);
                SetFloat(ShaderValueAngle, GateModel.MG_ScaleUp_Angle);
                SetFloat(ShaderValueMidSize, GateModel.MG_ScaleUp_MidSize);
            }
            else
            {
                SetFloat(ShaderValueSize, GateModel.ScaleUp_Size);
                SetFloat(ShaderValueDistance, GateModel.ScaleUp_Distance);
                SetFloat(ShaderValueAngle, GateModel.ScaleUp_Angle);
                SetFloat(ShaderValueMidSize, GateModel.ScaleUp_MidSize);
            }
        }

        private void SetFloat(string shaderValueName, float value)
        {
            Renderer.material.SetFloat(shaderValueName, value);
        }


        public IEnumerator ScaleUpAnimation()
        {
            // Uses the same timing rule as ScaleDownAnimation: ScaleUpTime plus 0.1 s.
            float waitForFinishTime = GateModel.ScaleUpTime + 0.1f;

            var downSizeValue = IsMovingGate ? GateModel.MG_ScaleUp_Size : GateModel.ScaleUp_Size;
            var angleValue = IsMovingGate ? GateModel.MG_ScaleUp_Angle : GateModel.ScaleUp_Angle;
            var distanceValue = IsMovingGate ? GateModel.MG_ScaleUp_Distance : GateModel.ScaleUp_Distance;
            var midSizeValue = IsMovingGate ? GateModel.MG_ScaleUp_MidSize : GateModel.ScaleUp_MidSize;

            StartCoroutine(this.ValueTo(Renderer.material.GetFloat(ShaderValueSize), downSizeValue, GateModel.ScaleUpTime, "UpdateSizeMG", GateModel.ScaleUpEasing));
            StartCoroutine(this.ValueTo(Renderer.material.GetFloat(ShaderValueDistance), distanceValue, GateModel.ScaleUpTime, "UpdateDistanceMG", GateModel.ScaleUpEasing));
            StartCoroutine(this.ValueTo(Renderer.material.GetFloat(ShaderValueAngle), angleValue, GateModel.ScaleUpTime, "UpdateAngleMG", GateModel.ScaleUpEasing));
            StartCoroutine(this.ValueTo(Renderer.material.GetFloat(ShaderValueMidSize), midSizeValue, GateModel.ScaleUpTime, "UpdateMidSizeMG", GateModel.ScaleUpEasing));
            yield return new WaitForSeconds(waitForFinishTime);
        }
        /// <summary>
        /// A story gate waits spawnDelay seconds in StoryGateDelay before StartGate, and Init
        /// leaves it unstarted when the delay is not positive.
        /// </summary>
        public bool IsStoryGate = false;
        public float spawnDelay = 0;

        private Animator gateAnimator;
    }


    /// <summary>
    /// A per-model asset shared by gates. It holds the trigger prefab, materials, clips and the
    /// shader targets for scale-up and scale-down, with MG-prefixed values for moving gates and
    /// unprefixed ones for other gates.
    /// </summary>
    [CreateAssetMenu(fileName = "GateData", menuName = "DERU/GateData")]
    public class GateData : ScriptableObject
    {
        /// <summary>
        /// Instantiated once per gate, and it must carry a Collider2D and a GateTriggerControl.
        /// </summary>
        public GameObject GateCollider;
        public Material QuadMeshMaterial;
        public Material tempGateMaterial;

        /// <summary>
        /// Compared with the player's vehicle form, and Core also accepts a player without a
        /// vehicle.
        /// </summary>
        public PlayerForm Form;

        [Header("The Event Transitions will happen at certain events, only AnimationTime and the easing are used by now")]
        public SimpleTransition AlifeTransition;
        public SimpleTransition LevelFinishedTransition;

        [Space]
        public AudioClip SFX_Moving;
        public AudioClip SFX_Active_Right_B;
        public AudioClip SFX_Active_Right_W;
        public AudioClip SFX_Active_Wrong_B;
        public AudioClip SFX_Active_Wrong_W;

        #region New Shader V2.0
        public float ScaleDown_Distance;
        public float ScaleDown_MidSize;

        public float MG_ScaleDown_Distance;
        public float MG_ScaleDown_MidSize;
        #endregion

        [Header("These Transitions will happen when moving or when changing the Size!")]
        public List<ShaderTransitionList> ContinuesTransitions = new List<ShaderTransitionList>();

        [Header("Normal Gate Animations")]
        [Range(0.01f, 2)]
        public float ScaleDownTime = 0.2f;
        public iTween.EaseType ScaleDownEasing = iTween.EaseType.easeInBack;
        [Space]
        public float ScaleDown_Size = 0.03f;
        public float ScaleDown_Angle = 0.43f;

        [Space]
        [Range(0.01f, 2)]
        public float ScaleUpTime = 0.2f;
        public iTween.EaseType ScaleUpEasing = iTween.EaseType.easeOutBack;
        [Space]
        public float ScaleUp_Size = 0.1f;
        public float ScaleUp_Distance = 0.45f;
        public float ScaleUp_Angle = 0.43f;
        public float ScaleUp_MidSize = 0.03f;

        [Header("Moving Gate Animation Values")]
        public float MG_ScaleDown_Size = 0.03f;
        public float MG_ScaleDown_Angle = 0.43f;

        [Space]
        public float MG_ScaleUp_Size = 0.1f;
        public float MG_ScaleUp_Distance = 0.45f;
        public float MG_ScaleUp_Angle = 0.43f;
        public float MG_ScaleUp_MidSize = 0.03f;
    }
}
