/*
 * Runs the shared life cycle of a level scene. Awake gathers scene references and subscribes to
 * controller attach and detach. Start builds optional screen borders, binds gate, player and reset
 * events, and starts replay and analytics tracking. Once two or more fixed same-coloured gates are
 * filled, OnLevelFinished drives the FinishingLevel coroutine, which stops timing, records stats,
 * saves progress and then calls the subclass through LevelEndedEvent. Player deaths and restart
 * requests feed the death counts, the stats runs and a reset coroutine, and a new timed run begins
 * ResetTime seconds after each reset. Every LateUpdate, registered bodies near the screen edge get
 * their outward velocity replaced by a push-back, and OnPause freezes or resumes streams,
 * animators, NPC bodies and other scene systems together.
 */
using InControl;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Level.Activators;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Menu.UI;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Mechanics.Challenges;
using SelsaRio.Schlicht.Mechanics.Level;
using SelsaRio.Schlicht.Settings;
using SelsaRio.Schlicht.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SelsaRio.Schlicht.Menu
{
    /// <summary>
    /// Subclasses supply LevelEndedEvent and CheckCheats. Awake, Start, OnDisable, PlayerSetup and
    /// LevelResetCoroutine are virtual, and an override that skips the base call loses the event
    /// wiring done there.
    /// </summary>
    public abstract class AbstractLevelControl : MonoBehaviour
	{
        public bool IamActive;
        public event OnLevelFinished OnLevelFinished;
        public event OnBothPlayersInOneGate OnBothPlayersInOneGate;
        public event OnLevelReset onLevelReset;

        protected static string INTRO_CANVAS = "Intro_Canvas";
        protected static string TUTORIAL_CANVAS_NAME = "Tutorial_Canvas";
        protected static string CHALLENGE_TIMER_CANVAS_NAME = "TimerCanvas";
        protected static string CHALLENGE_RESULT_CANVAS_NAME = "ResultCanvas";
        protected static string CHALLENGE_MENU_CANVAS_NAME = "ChallengeMenuCanvas";

        protected static string TUTORIAL_MOVE = "Move";
        protected static string TUTORIAL_CREDIT = "Credit";
        protected static string TUTORIAL_TRANSFER = "Transfer";

        public bool OneScreenLevel = true;
        public Color BlackLevelColor = Color.black;
        public Color WhiteLevelColor = Color.white;
        public Color OtherLevelColor = Color.grey;

        /// <summary>
        /// Fraction of Screen.width, further scaled by each object's localScale.x, that marks the
        /// push-back zone; 0.01 on a 1920 px screen gives 19.2 px for a unit-scale object.
        /// </summary>
        [Range(0.0001f, 0.1f)]
        public float PushbackPCTMargin = 0.01f;
        /// <summary>
        /// Speed written into any velocity component that points out of the screen inside the
        /// push-back zone, with its sign turned so the body moves back in.
        /// </summary>
        [Range(0.5f, 3f)]
        public float PushBackForce = 1.25f;
        /// <summary>
        /// Fraction of the level camera's pixel width by which each border is moved in from its
        /// screen edge, before CreateBorder adds its world-unit offset.
        /// </summary>
        [Range(0.001f, 0.25f)]
        public float TriggerPCTMargin = 0.01f;
        /// <summary>
        /// Seconds handed to reset listeners and to every interactable's Reset, and also the delay
        /// before StartNewRun begins the next timed run.
        /// </summary>
        [Range(0f, 10f)]
        public float ResetTime = 1.5f;
        [Space(10)]
        public GameObject Prefab_LevelBorder;
        /// <summary>
        /// Both pixel margins are recomputed on each use: TriggerPixelMargin once in
        /// CreateLevelBorder, and PushbackPixelMargin per object on every LateUpdate.
        /// </summary>
        private float PushbackPixelMargin;
        private float TriggerPixelMargin;
        /// <summary>
        /// Scratch values overwritten by CheckObjectTransform for each object it checks.
        /// </summary>
        private Vector3 tempCutVelocity;
        private Vector3 tmpPos;
        [HideInInspector]
        public PlayerControl[] PlayersInScene;

        [Space(10)]
        public SimpleTransition TutorialTransition;
        public SimpleTransition CreditTransition;
        public SimpleTransition CreditElementsTransition;

        protected CommandGroup CommandGroup;
        /// <summary>
        /// Bodies currently near the screen edge, keyed by transform so each one is held once;
        /// CheckPlayersOutsideScreen walks this every LateUpdate.
        /// </summary>
        private Dictionary<Transform, Rigidbody2D> ObjectCloseToScreenEdge = new Dictionary<Transform, Rigidbody2D>();
        public StreamMechanic[] allStreams;
        protected Activator_Object[] allActivators;
        /// <summary>
        /// Set by the first death and cleared doubleDeathCooldown seconds later, so deaths inside
        /// that window end no further stats run.
        /// </summary>
        private bool trackedOneDeath;
        private float doubleDeathCooldown = 1.5f;
        protected bool IsStoryChallenge;
        public List<StreamInteractable> allInteractables = new List<StreamInteractable>();

        protected GameObject LoadingSpinner;
        protected WorldOrder WorldOrder;
        public LayerControl LayerControl;

        /// <summary>
        /// Another AbstractLevelControl found in the scene, or null when the search returns this
        /// one; a challenge control with a non-null value skips FinishingLevel.
        /// </summary>
        private AbstractLevelControl otherLevelControl;
        public Gate[] Gates;

        protected VisualCutSceneLogic CutScener;
        protected Camera LevelCamera;
        protected Canvas IntroCanvas;
        protected Canvas ResultCanvas;
        protected Canvas TimerCanvas;

        [Header("Animators for pausing")]
        public Animator[] Animators;
        public Rigidbody2D[] npcRigids;
        public GameObject[] npcGroup;
        public NPC_Creator[] NPC_Creators;

        // Play time
        [Space(10)]
        protected DateTime PlayTimeStart;
        /// <summary>
        /// DateTime.MinValue marks an unset time stamp. The stream times are seconds counted from
        /// the vehicles' onInOtherStream events for the current run, split by the interactable's
        /// colour.
        /// </summary>
        protected DateTime PlayTimeFinished;
        public float whiteStreamTime;
        public float blackStreamTime;

        /// <summary>
        /// _IsResetting is only read in this class, as the guard in ResetLevel.
        /// </summary>
        protected bool _IsResetting;
        protected int _DeathCount;
        protected int _BlackDeathCount;
        protected int _WhiteDeathCount;

        public TimeSpan CurrentLevelPlayTime
        {
            get
            {
                // Three cases: nothing started gives zero, started but not finished gives live
                // time since the start, and finished gives the frozen span; BeginnPlayTime clears
                // the finish stamp, so a restart reports live time again.
                if (PlayTimeFinished == DateTime.MinValue)
                {
                    if (PlayTimeStart == DateTime.MinValue)
                    {
                        return TimeSpan.Zero;
                    }
                    return DateTime.Now.Subtract(PlayTimeStart);
                }
                return PlayTimeFinished.Subtract(PlayTimeStart);
            }
        }

        public int DeathCount
        {
            get
            {
                // Each death event adds one and a shared death is counted for both players, so the
                // raw count is halved with integer division: 2 gives 1, and 3 also gives 1.
                return _DeathCount / 2;
            }
        }

        public int BlackDeathCount
        {
            get
            {
                return _BlackDeathCount;
            }
            set
            {
                _BlackDeathCount = value;
            }
        }

        public int WhiteDeathCount
        {
            get
            {
                return _WhiteDeathCount;
            }
            set
            {
                _WhiteDeathCount = value;
            }
        }

        protected void OnBothInOneGate(Gate gate)
        {
            // Only forwards the gate to subscribers; unlike the same-coloured path, this one does
            // not finish the level here.
            if (OnBothPlayersInOneGate != null)
            {
                OnBothPlayersInOneGate(gate);
            }
        }

        protected void RaiseBothPlayerInGate()
        {
            // The replay stops only when OnLevelFinished has subscribers; Start adds
            // LevelFinishedEvent, so after Start that holds until OnDisable removes it.
            if (OnLevelFinished != null)
            {
                OnLevelFinished();

                // End recording
                if (Bootstraper.Instance.SaveReplay)
                {
                    GameplayMode gp = Bootstraper.Instance.GameplayMode;
                    Bootstraper.Instance.InControlAdaptor.StopTrackingReplay(gp.PlayerMode.ToString(), gp.GameMode.ToString());
                }
            }
        }
        protected abstract void LevelEndedEvent();

        protected void RaiseOnLevelReset()
        {
            // Activators are reset only when the reset event has subscribers; Start adds
            // StartNewRun, so from then on they are reset with every raised reset.
            if (onLevelReset != null)
            {
                onLevelReset(ResetTime);
                foreach (var actor in allActivators)
                {
                    actor.ResetAllActions();
                }
            }
        }

        protected void SameColoredPlayerInGate(Gate gate, PlayerControl player)
        {
            // The result rests only on the gate states, not on the arguments: every fixed gate
            // flagged SameColoredInGate counts, so two filled fixed gates give 2 and finish the
            // level, while a filled moving gate adds nothing.
            int count = 0;
            foreach (Gate g in Gates)
            {
                if (g.SameColoredInGate && !g.IsMovingGate)
                {
                    count++;
                }
            }

            if (count >= 2)
            {
                RaiseBothPlayerInGate();
            }
        }

        protected virtual void LoadReferences()
        {
            // Gates set in the inspector are kept, and only an empty array triggers a scene-wide
            // search; every gate then gets this control as its LevelControl.
            if (Gates.Length <= 0)
            {

                Gates = FindObjectsOfType<Gate>();
            }

            Array.ForEach(Gates, (gate) => { gate.LevelControl = this; });
            PlayersInScene = FindObjectsOfType<PlayerControl>();
            WorldOrder = Bootstraper.Instance.WorldOrder;
            CutScener = GetComponent<VisualCutSceneLogic>();
            allStreams = FindObjectsOfType<StreamMechanic>();
            allActivators = FindObjectsOfType<Activator_Object>();
            GameObject layerControlObject = GameObject.Find("_LayerControl");
            if (layerControlObject)
            {
                LayerControl = layerControlObject.GetComponent<LayerControl>();
            }

            // FindObjectOfType returns a single instance, which may be this one; it is cleared in
            // that case, so a non-null value always means a different control.
            otherLevelControl = FindObjectOfType<AbstractLevelControl>();
            if (otherLevelControl && otherLevelControl == this)
            {
                otherLevelControl = null;
            }
            // The device subscriptions made here are removed in OnDestroy, not in OnDisable.
            RegisterControllerChange();
        }

        public void OnDestroy()
        {
            UnregisterControllerChange();
        }

        #region InControl Events
        public void RegisterControllerChange()
        {
            InputManager.OnDeviceAttached += IngameDeviceAttached;
            InputManager.OnDeviceDetached += IngameDeviceDetached;
        }

        public void UnregisterControllerChange()
        {
            InputManager.OnDeviceAttached -= IngameDeviceAttached;
            InputManager.OnDeviceDetached -= IngameDeviceDetached;
        }

        /// <summary>
        /// Attaching and detaching a device are handled the same way: the game is paused if it is
        /// running, then the controller applet is shown.
        /// </summary>
        private void IngameDeviceAttached(InputDevice device)
        {
            if (Bootstraper.Instance.MainMenu && !Bootstraper.Instance.MainMenu.IsPaused())
            {
                Bootstraper.Instance.MainMenu.Pause();
            }

            Bootstraper.Instance.InControlAdaptor.ShowControllerAppletControllerChange();
        }

        private void IngameDeviceDetached(InputDevice device)
        {
            if (Bootstraper.Instance.MainMenu && !Bootstraper.Instance.MainMenu.IsPaused())
            {
                Bootstraper.Instance.MainMenu.Pause();
            }

            Bootstraper.Instance.InControlAdaptor.ShowControllerAppletControllerChange();
        }
        #endregion

        protected void LoadIntroCanvas()
        {
            // Depends on exact object names: _MainCamera_Standard holding Intro_Canvas with
            // WorldName, WorldNumber, LevelNumber, LevelName and LoadingSpinner, plus a
            // GrayCircleFader under the level camera. A missing name makes the chained
            // GetComponent call throw.
            IntroCanvas = GameObject.Find("_MainCamera_Standard").transform.Find(INTRO_CANVAS).GetComponent<Canvas>();
            CutScener.WorldName = IntroCanvas.transform.Find("WorldName").GetComponent<Text>();
            CutScener.WorldNumber = IntroCanvas.transform.Find("WorldNumber").GetComponent<Text>();
            CutScener.LevelNumber = IntroCanvas.transform.Find("LevelNumber").GetComponent<Text>();
            CutScener.LevelName = IntroCanvas.transform.Find("LevelName").GetComponent<TextLocalizer>();

            CutScener.ScreenFaderRenderer = GameObject.Find(Bootstraper.Instance.LevelCamera).transform.Find("GrayCircleFader").GetComponent<Renderer>();
            CutScener.ScreenFaderRenderer.enabled = true;

            LoadingSpinner = IntroCanvas.transform.Find("LoadingSpinner").gameObject;
            LoadingSpinner.SetActive(false);

            int worldNumber = WorldOrder.GetCurrentWorldNumber();
            // The displayed world number is one-based: index 0 shows 1, index 2 shows 3, and a
            // negative index leaves the field blank.
            string worldName = (worldNumber >= 0) ? (worldNumber + 1).ToString() : "";
            string levelNumber = WorldOrder.GetCurrentLevelNumber().ToString();
            CutScener.SetupIntroScreen(WorldOrder.GetCurrentWorldName(), worldName, levelNumber, WorldOrder.GetCurrentLevelName());
        }

        protected void SetupIntroCanvas()
        {
            // Credit elements fade in only in credit scenes, delayed by
            // CreditTransition.DelayTime, before the normal intro transition starts.
            FadeCreditElements();
            CutScener.IntroTransition();
        }

        protected void LoadResultCanvas()
        {
            // Both canvases are looked up as direct children of this object by the constant names,
            // so these calls need that structure in the level control's own hierarchy.
            ResultCanvas = transform.Find(CHALLENGE_RESULT_CANVAS_NAME).GetComponent<Canvas>();
            CommandGroup = ResultCanvas.transform.Find("InputOptions").GetComponent<CommandGroup>();
        }

        protected void LoadTimerCanvas()
        {
            TimerCanvas = transform.Find(CHALLENGE_TIMER_CANVAS_NAME).GetComponent<Canvas>();
        }

        protected void SetupResultCanvas()
        {
            CutScener.IntroTransition();
        }

        protected void FadeCreditElements()
        {
            if (Bootstraper.Instance.WorldOrder.IsCreditScene)
            {
                CutScener.FadeInIngameElements(CreditTransition.DelayTime, CreditElementsTransition);
            }
        }

        protected virtual void OnDisable()
        {
            // Undoes the gate bindings and the finish handler added in Start; onLevelReset and the
            // player events stay bound.
            RegisterOnGates(false);
            OnLevelFinished -= LevelFinishedEvent;
        }

        protected void RegisterOnGates(bool register)
        {
            // Bind to events
            for (int i = 0; i < Gates.Length; i++)
            {
                if (register)
                {
                    // Each gate is bound to exactly one handler, chosen by BothColors, and removal
                    // makes the same choice, so BothColors has to match between the two calls.
                    // Removal through a new delegate works because delegates compare by target and
                    // method.
                    if (Gates[i].BothColors)
                    {
                        Gates[i].OnBothInGate += new OnBothInGate(OnBothInOneGate);
                    }
                    else
                    {
                        Gates[i].OnSameColoredPlayerInGate += new OnSameColoredPlayerInGate(SameColoredPlayerInGate);
                    }
                }
                else
                {
                    if (Gates[i].BothColors)
                    {
                        Gates[i].OnBothInGate -= new OnBothInGate(OnBothInOneGate);
                    }
                    else
                    {
                        Gates[i].OnSameColoredPlayerInGate -= new OnSameColoredPlayerInGate(SameColoredPlayerInGate);
                    }
                }
            }
        }

        protected void BeginnPlayTime()
        {
            // Resetting the finish stamp to MinValue makes CurrentLevelPlayTime report live time
            // again.
            PlayTimeStart = DateTime.Now;
            PlayTimeFinished = DateTime.MinValue;
            // Story levels, meaning LevelControl or its subclasses, check timing achievements;
            // every other control starts counting challenge time instead.
            if (this is LevelControl)
            {
                Bootstraper.Instance.AchievementsManager.CheckTimingLevelAchievementActivation();
            }
            else
            {
                Bootstraper.Instance.AchievementsManager.CountChallengeTime = true;
            }
            BeginRunTime();

            // Menu input is unlocked only after timing has started.
            Bootstraper.Instance.InControlAdaptor.UnlockMenuInput();
        }

        /// <summary>
        /// Begins new run time for cube objects until finished
        /// </summary>
        protected void BeginRunTime()
        {
            // Called at level start and after each reset through StartNewRun, so the stream times
            // and the analytics run restart together.
            resetPlayerTimerSeconds();
            RegisterOnStreams();

            // Analytics: Start
            if(Bootstraper.Instance.StatsManager)
            {
                Bootstraper.Instance.StatsManager.StartLevelRun();
            }
        }


        protected void CreateLevelBorder()
        {
            // Setup camera and pixel ranges
            Camera cam = GameObject.Find(Bootstraper.Instance.LevelCamera).GetComponent<Camera>();
            Vector3 borderPos;
            Vector3 borderScale;
            float yMargin = 0.75f;
            float xMargin = 0.75f;
            // Example: a camera 1920 px wide with TriggerPCTMargin 0.01 places the borders 19.2 px
            // in from each edge.
            TriggerPixelMargin = cam.pixelWidth * TriggerPCTMargin;

            // Make four borders
            for (int i = 0; i < 4; i++)
            {
                // Index 0 falls to default and builds the top border; 1 is right, 2 is bottom and
                // 3 is left. Horizontal bars are orthographicSize*4 wide and vertical bars
                // orthographicSize*2 tall, the full view height; with size 5 that is 20 and 10
                // world units. Each bar is then moved 0.75 units outward.
                switch (i)
                {
                    default:
                        borderPos = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth * 0.5f, cam.pixelHeight - TriggerPixelMargin, 0f));
                        borderScale = new Vector3(cam.orthographicSize * 4f, 1f, 1f);
                        CreateBorder(borderPos, borderScale, i, 0, yMargin);
                        break;
                    case 1:
                        borderPos = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth - TriggerPixelMargin, cam.pixelHeight * 0.5f, 0f));
                        borderScale = new Vector3(1f, cam.orthographicSize * 2f, 1f);
                        CreateBorder(borderPos, borderScale, i, xMargin, 0);
                        break;
                    case 2:
                        borderPos = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth * 0.5f, TriggerPixelMargin, 0f));
                        borderScale = new Vector3(cam.orthographicSize * 4f, 1f, 1f);
                        CreateBorder(borderPos, borderScale, i, 0, -yMargin);
                        break;
                    case 3:
                        borderPos = cam.ScreenToWorldPoint(new Vector3(TriggerPixelMargin, cam.pixelHeight * 0.5f, 0f));
                        borderScale = new Vector3(1f, cam.orthographicSize * 2f, 1f);
                        CreateBorder(borderPos, borderScale, i, -xMargin, 0);
                        break;
                }
            }
        }

        protected void JumpToWorld(int world)
        {
            // Indices at or beyond Worlds.Count only log a warning and load nothing.
            if (world < WorldOrder.Worlds.Count)
            {
                WorldOrder.LoadFirstLevelOfWorld(world);
            }
            else
            {
                Debug.LogWarning("Can't jump to world " + world + " because it doesn't exist");
            }
        }

        protected virtual void Awake()
        {
            // References are gathered in Awake, so Start, which binds gates and players, finds
            // them already filled.
            LoadReferences();
        }

        protected virtual void Start()
        {

            // Setup level size if enabled
            if (OneScreenLevel)
            {
                CreateLevelBorder();
            }

            // The gates come from LoadReferences in Awake, so the binding here sees the final
            // array.
            RegisterOnGates(true);

            // Begin recording
            if (Bootstraper.Instance.SaveReplay)
            {
                WorldOrder wo = Bootstraper.Instance.WorldOrder;
                // World and level numbers are narrowed to byte for the replay call, so a negative
                // world number wraps: -1 becomes 255.
                Bootstraper.Instance.InControlAdaptor.StartTrackingReplay(wo.GetCurrentLevelName(), (byte)wo.GetCurrentWorldNumber(), (byte)wo.GetCurrentLevelNumber());
            }

            PlayerSetup();

            // Analytics: Start
            if (Bootstraper.Instance.StatsManager)
            {
                Bootstraper.Instance.StatsManager.TrackLevelStart();
            }

            onLevelReset += StartNewRun;

            OnLevelFinished += LevelFinishedEvent;
            // True only when this exact type is ChallengeIngameMenuControl, not a subclass, and
            // the world order marks a story challenge; FinishingLevel then also saves story
            // progress.
            IsStoryChallenge = this.GetType() == typeof(ChallengeIngameMenuControl) && Bootstraper.Instance.WorldOrder.IsStoryChallenge;
        }

        protected virtual void PlayerSetup()
        {
            // Each player gets the level colours and six handlers. A death feeds both the death
            // count and the stats run, a split also updates cube spawns, splits and transfers stop
            // mechanic timing, and a restart request calls ResetLevel.
            Array.ForEach(PlayersInScene, (PlayerControl player) =>
            {
                player.BlackPlayerColor = BlackLevelColor;
                player.WhitePlayerColor = WhiteLevelColor;

                player.onPlayerDeath += IncreaseDeathCount;
                player.onPlayerDeath += PlayerDied;
                player.onPlayerSplit += checkDisableAchievementCount;
                player.onPlayerSplit += checkSplitCount;
                player.onPlayerTransfer += checkDisableAchievementCount;
                player.onDoRestartLevel += ResetLevel;
            });
        }

        private void checkSplitCount(PlayerControl player)
        {
            Bootstraper.Instance.AchievementsManager.UpdateCubeSpawn();
        }

        private void checkDisableAchievementCount(PlayerControl player)
        {
            AchievementsManager am = Bootstraper.Instance.AchievementsManager;
            // The first split or transfer clears CountTimeToMechanic; later calls find it already
            // false.
            if (am.CountTimeToMechanic)
            {
                am.CountTimeToMechanic = false;
            }
        }

        public void ActivateGates()
        {
            foreach (Gate gate in Gates)
            {
                gate.ManualGateStart();
            }
        }

        public void ResetLevelMenu()
        {
            string lvlName = WorldOrder.GetCurrentLevelName();
            if (Bootstraper.Instance.StatsManager)
            {
                PlayerMode pm = Bootstraper.Instance.GameplayMode.PlayerMode;
                // The run is closed with SchlichtColor.OTHER and the first flag true, unlike
                // deaths and finishing, which pass false there.
                Bootstraper.Instance.StatsManager.EndLevelRun(lvlName, whiteStreamTime, blackStreamTime, pm, SchlichtColor.OTHER, true, false);
            }

            ResetLevel(null, true);
        }

        protected void ResetLevel(PlayerControl player, bool resetFromMenu)
        {
            // A reset is ignored while _IsResetting is set. For a reset from the menu, Pause() is
            // called when the menu reports paused, before the reset coroutine starts.
            if (!_IsResetting)
            {
                if (resetFromMenu)
                {
                    if (Bootstraper.Instance.MainMenu.IsPaused())
                    {
                        Bootstraper.Instance.MainMenu.Pause();
                    }
                }
                StartCoroutine(LevelResetCoroutine(ResetTime, resetFromMenu));
            }
        }

        protected virtual IEnumerator LevelResetCoroutine(float resetTime, bool resetFromMenu)
        {
            // Listeners get ResetTime first and activators reset, then every StreamInteractable in
            // the scene runs its own Reset coroutine with the same time.
            RaiseOnLevelReset();

            StreamInteractable[] LevelInteractables = UnityEngine.Object.FindObjectsOfType<StreamInteractable>();
            Array.ForEach(LevelInteractables, (actable => {
                if(resetFromMenu)
                {
                    // The exact-type check means only VehicleControl itself, not a subclass, gets
                    // Health set to 1, and only on resets from the menu.
                    if(actable.GetType() == typeof(VehicleControl))
                    {
                        ((VehicleControl)actable).Health = 1;
                    }
                }
                actable.StartCoroutine(actable.Reset(resetTime));
            }));

            // This coroutine ends after one frame, while the interactables' Reset coroutines keep
            // running on their own objects.
            yield return null;
        }

        private void LevelFinishedEvent()
        {
            // A challenge control that found another level control does not start FinishingLevel.
            if (this.GetType() == typeof(ChallengeIngameMenuControl) && otherLevelControl != null)
            {
                return;
            }

            StartCoroutine(FinishingLevel());
        }

        protected IEnumerator FinishingLevel()
        {
            // Play time
            PlayTimeFinished = DateTime.Now;
            // With the finish stamp set, CurrentLevelPlayTime is frozen, and unbinding the
            // vehicles' stream events stops the stream times from changing before they are sent.
            UnregisterOnStreams();

            // Analytics: Stop
            if (Bootstraper.Instance.StatsManager)
            {
                PlayerMode pm = Bootstraper.Instance.GameplayMode.PlayerMode;
                Bootstraper.Instance.StatsManager.EndLevelRun(WorldOrder.GetCurrentLevelName(), whiteStreamTime, blackStreamTime, pm, SchlichtColor.OTHER, false, false);
            }

            string currentLvlName = WorldOrder.GetCurrentLevelName();
            // Story progress is handed over here with the current and next level names; the file
            // write comes later through SaveProgressionAsync.
            SaveManager.Instance.SaveStoryProgress(currentLvlName, WorldOrder.GetNextLevelName());

            TriggerPlayerFinishedAnimation();

            AchievementsManager am = Bootstraper.Instance.AchievementsManager;
            am.LevelFinishedAchievements(currentLvlName);

            // Waits for the length of the cut-scene outro, plays the outro, then waits 1.5 s more
            // before showing the spinner for the save phase.
            float delayedLoading = CutScener.GetOutroTotalTime();
            yield return new WaitForSeconds(delayedLoading);

            CutScener.OutroTransition();
            yield return new WaitForSeconds(1.5f);
            LoadingSpinner.SetActive(true);

            yield return StartCoroutine(SendLevelAnalytics());

            // The save routine is picked by exact type: LevelControl saves story progress and
            // ChallengeIngameMenuControl saves challenge progress.
            Action method = null;
            if (this.GetType() == typeof(LevelControl))
            {
                method = SaveManager.Instance.SaveStoryProgressToFile;
            }
            else if (this.GetType() == typeof(ChallengeIngameMenuControl))
            {
                method = SaveManager.Instance.SaveChallengeProgressToFile;
            }
            yield return StartCoroutine(SaveProgressionAsync(method));

            // A story challenge saves both files, challenge first, one after the other.
            if (IsStoryChallenge)
            {
                method = SaveManager.Instance.SaveStoryProgressToFile;
                yield return StartCoroutine(SaveProgressionAsync(method));
            }

            Bootstraper.Instance.AchievementsManager.CheckSoloAchievement();

            LoadingSpinner.SetActive(false);

            // The subclass is called last, after both saves have finished and the spinner is
            // hidden.
            LevelEndedEvent();
        }

        private void TriggerPlayerFinishedAnimation()
        {
            Gate[] gates = Gates;
            // With more than two gates and a LayerControl, only the last black and white gates
            // play the finish animation; otherwise every gate plays it.
            if (Gates.Length > 2 && LayerControl)
            {
                Transform[] lastGates = { LayerControl.LastBlackGate, LayerControl.LastWhiteGate };
                gates = new Gate[lastGates.Length];


                for (int i = 0; i < lastGates.Length; i++)
                {
                    gates[i] = lastGates[i].GetComponent<Gate>();
                }
            }

            foreach (Gate gate in gates)
            {
                gate.TriggerPlayerLevelFinishedAnimation();
            }
        }

        protected IEnumerator SaveProgressionAsync(Action method)
        {
            // On Switch the save runs on the main thread and blocks this frame; on other platforms
            // it runs on a worker thread while the coroutine waits.
            if (Application.platform == RuntimePlatform.Switch)
            {
                method();
            }
            else
            {
                yield return StartCoroutine(AsyncCoroutine(method));
            }
        }

        protected IEnumerator AsyncCoroutine(Action method)
        {
            // The worker thread runs the save once. The coroutine yields to the end of the frame,
            // then keeps waiting while the thread is alive and in the Running state, so any other
            // state, including finished, ends the wait.
            System.Threading.Thread writer = new System.Threading.Thread(() =>
            {
                method();
            });
            YieldInstruction waiter = new WaitForEndOfFrame();
            writer.Start();
            yield return waiter;

            if (writer != null)
            {
                while (writer.IsAlive && writer.ThreadState == System.Threading.ThreadState.Running)
                {
                    yield return waiter;
                }
            }
        }

        private IEnumerator SendLevelAnalytics()
        {
            Bootstraper bootstraper = Bootstraper.Instance;
            AbstractOrder order = bootstraper.WorldOrder;
            // In challenge mode the world number and level name come from ChallengeOrder instead
            // of WorldOrder.
            if (Bootstraper.Instance.GameplayMode.GameMode == GameMode.ChallengeMode)
            {
                order = bootstraper.ChallengeOrder;
            }

            int worldNumber = order.GetCurrentWorldNumber();
            string levelName = order.GetCurrentLevelName();
            if (Bootstraper.Instance.StatsManager)
            {
                Bootstraper.Instance.StatsManager.TrackLevelFinish(worldNumber, levelName, false);
                Bootstraper.Instance.StatsManager.SaveLevelRuns(Bootstraper.Instance.GameplayMode.GameMode);
            }
            yield return null;
        }

        protected void Update()
        {
            // Cheat input is checked only in debug, testing or cheat-enabled builds.
            if (Debug.isDebugBuild || Bootstraper.Instance.TestingBuild || Bootstraper.Instance.CheatsEnabled)
            {
                CheckCheats();
            }
        }

        protected abstract void CheckCheats();

        protected void LateUpdate()
        {
            // Runs in LateUpdate, after the frame's Update calls, so the changed velocities apply
            // from the next physics step.
            CheckPlayersOutsideScreen();
        }

        public void RegisterObjectCloseToScreen(Transform trans, Rigidbody2D rigid)
        {
            // Registering a transform that is already tracked keeps its first body, and
            // unregistering an unknown one does nothing.
            if (!ObjectCloseToScreenEdge.ContainsKey(trans))
            {
                ObjectCloseToScreenEdge.Add(trans, rigid);
            }
        }

        public void UnregisterObjectCloseToScreen(Transform trans)
        {
            if (ObjectCloseToScreenEdge.ContainsKey(trans))
            {
                ObjectCloseToScreenEdge.Remove(trans);
            }
        }

        private void CheckPlayersOutsideScreen()
        {
            if (!LevelCamera)
            {
                // The camera is looked up by name on every LateUpdate until it is found; no object
                // is checked while it is missing.
                LevelCamera = GameObject.Find(Bootstraper.Instance.LevelCamera).GetComponent<Camera>();
            }

            if (LevelCamera)
            {
                foreach (KeyValuePair<Transform, Rigidbody2D> pair in ObjectCloseToScreenEdge)
                {
                    CheckObjectTransform(pair.Key, pair.Value);
                }
            }
        }

        private void CheckObjectTransform(Transform trans, Rigidbody2D rb)
        {
            // The position is converted to the level camera's screen pixels, while the margin
            // below uses Screen.width and Screen.height.
            tmpPos = LevelCamera.WorldToScreenPoint(new Vector3(trans.transform.position.x, trans.transform.position.y, trans.transform.position.z));
            tempCutVelocity = rb.velocity;

            // Example: Screen.width 1920, PushbackPCTMargin 0.01 and localScale.x 2 give a 38.4 px
            // zone on every side.
            PushbackPixelMargin = Screen.width * PushbackPCTMargin * trans.localScale.x;

            // Screen right
            if (tmpPos.x > (Screen.width - PushbackPixelMargin))
            {
                // Only velocity toward the edge is replaced: at x 1900 on a 1920 px screen with a
                // 38.4 px zone, an x velocity of 3 becomes -1.25, while -3 stays as it is.
                if (rb.velocity.x > 0)
                {
                    tempCutVelocity.x = -PushBackForce;
                }
            }

            // Screen left
            if (tmpPos.x < (PushbackPixelMargin))
            {
                if (rb.velocity.x < 0)
                {
                    tempCutVelocity.x = PushBackForce;
                }
            }

            // Top
            if (tmpPos.y > (Screen.height - PushbackPixelMargin))
            {
                if (rb.velocity.y > 0)
                {
                    tempCutVelocity.y = -PushBackForce;
                }
            }

            // Bottom
            if (tmpPos.y < (PushbackPixelMargin))
            {
                if (rb.velocity.y < 0)
                {
                    tempCutVelocity.y = PushBackForce;
                }
            }

            // At a corner both axes can change in one call, and the velocity is written back every
            // time, even when it is unchanged.
            rb.velocity = tempCutVelocity;
        }

        private void CreateBorder(Vector3 pos, Vector3 size, int i, float xMargin, float yMargin)
        {
            // The border is placed at z 0, given this control as its LevelControl, sized, named
            // with the prefab name plus its index such as _2, and parented under this object.
            GameObject edge = Instantiate(Prefab_LevelBorder, new Vector3(pos.x + xMargin, pos.y + yMargin, 0f), Quaternion.identity);
            edge.GetComponent<LevelEdge>().LevelControl = this;
            edge.transform.localScale = size;
            edge.name = Prefab_LevelBorder.name + "_" + i;
            edge.transform.parent = transform;
        }

        // Death counts once for both
        protected virtual void IncreaseDeathCount(PlayerControl player)
        {
            // Counts every death event from every player; DeathCount halves this total.
            _DeathCount++;
        }

        #region Pause/Resume
        public virtual void OnPause(bool state)
        {
            // Pausing freezes streams, interactables and activators, puts animators into playback
            // mode, makes the listed NPC bodies and the children of NPC groups static, and flags
            // NPC creators, LayerControl and achievements; resuming reverses each step.
            for (int i = 0; i < allStreams.Length; i++)
            {
                allStreams[i].FreezePause(state);
            }

            for (int i = 0; i < allInteractables.Count; i++)
            {
                allInteractables[i].OnPause(state);
            }

            for (int i = 0; i < allActivators.Length; i++)
            {
                allActivators[i].OnPause(state);
            }

            for (int i = 0; i < Animators.Length; i++)
            {
                if (Animators[i])
                {
                    if (state)
                    {
                        Animators[i].StartPlayback();
                    }
                    else
                    {
                        Animators[i].StopPlayback();
                    }
                }
            }

            for (int i = 0; i < npcRigids.Length; i++)
            {
                if (state)
                {
                    // Static bodies are not moved by the physics step while the game is paused.
                    npcRigids[i].bodyType = RigidbodyType2D.Static;
                }
                else
                {
                    npcRigids[i].bodyType = RigidbodyType2D.Dynamic;
                }
            }

            for (int i = 0; i < npcGroup.Length; i++)
            {
                GameObject npcs = npcGroup[i];
                if (npcs != null && npcs.transform.childCount > 0)
                {
                    // Only direct children that have a Rigidbody2D are switched; deeper
                    // descendants are left as they are.
                    for (int k = 0; k < npcs.transform.childCount; k++)
                    {
                        Rigidbody2D tmpRigid = npcs.transform.GetChild(k).GetComponent<Rigidbody2D>();
                        if (tmpRigid)
                        {
                            if (state)
                            {
                                tmpRigid.bodyType = RigidbodyType2D.Static;
                            }
                            else
                            {
                                tmpRigid.bodyType = RigidbodyType2D.Dynamic;
                            }
                        }
                    }
                }
            }

            if (NPC_Creators != null)
            {
                for (int i = 0; i < NPC_Creators.Length; i++)
                {
                    NPC_Creator npc_creator = NPC_Creators[i];
                    if (npc_creator)
                    {
                        npc_creator.Paused = state;
                    }
                }
            }

            if (LayerControl)
            {
                LayerControl.FreezePause = state;
            }

            if (Bootstraper.Instance.AchievementsManager)
            {
                Bootstraper.Instance.AchievementsManager.isPaused = state;
            }
        }
        #endregion

        /// <summary>
        /// Only the first death within doubleDeathCooldown ends the stats run, so both players
        /// dying together are logged once. The run is attributed to the vehicle colour of the first
        /// player who died, the opposite of its core's, with or without the vehicle.
        /// </summary>
        private void PlayerDied(PlayerControl player)
        {

            // Example with the 1.5 s cooldown: a death at 10.0 s ends the run, one at 10.4 s is
            // ignored, and one at 12.0 s ends another run.
            if (!trackedOneDeath)
            {
                if (Bootstraper.Instance.StatsManager)
                {
                    PlayerMode pm = Bootstraper.Instance.GameplayMode.PlayerMode;
                    Bootstraper.Instance.StatsManager.EndLevelRun(WorldOrder.GetCurrentLevelName(), whiteStreamTime, blackStreamTime, pm, player.Vehicle ? player.Vehicle.Interactable_Color : (player.Interactable_Color == SchlichtColor.BLACK ? SchlichtColor.WHITE : SchlichtColor.BLACK), false, false);
                }
                trackedOneDeath = true;
                StartCoroutine(DelayedMethodCall(doubleDeathCooldown, () => { trackedOneDeath = false; }));
            }
        }

        private void StartNewRun(float delay)
        {
            // With ResetTime 1.5, the new run and its stream timers begin 1.5 s after the reset
            // event.
            StartCoroutine(DelayedMethodCall(delay, () => BeginRunTime()));
        }

        private IEnumerator DelayedMethodCall(float delay, Action method)
        {
            // WaitForSeconds uses scaled time, so a time scale of zero holds the call back.
            yield return new WaitForSeconds(delay);
            method();
        }

        private void resetPlayerTimerSeconds()
        {
            whiteStreamTime = 0f;
            blackStreamTime = 0f;
        }

        private void RegisterOnStreams()
        {
            // Players without a vehicle are skipped.
            for(int i = 0; i < PlayersInScene.Length; i++)
            {
                // Removed first, so each run leaves one registration per vehicle.
                if (PlayersInScene[i].Vehicle)
                {
                    PlayersInScene[i].Vehicle.onInOtherStream -= StreamCount;
                    PlayersInScene[i].Vehicle.onInOtherStream += StreamCount;
                    PlayersInScene[i].Vehicle.onOtherStreamLeft -= StreamLeft;
                    PlayersInScene[i].Vehicle.onOtherStreamLeft += StreamLeft;
                }
            }
        }

        private void UnregisterOnStreams()
        {
            for (int i = 0; i < PlayersInScene.Length; i++)
            {
                PlayersInScene[i].Vehicle.onInOtherStream -= StreamCount;
                PlayersInScene[i].Vehicle.onOtherStreamLeft -= StreamLeft;
            }
        }

        private void StreamCount(StreamInteractable interactable)
        {
            if (interactable.Interactable_Color == SchlichtColor.WHITE)
            {
                // Each call adds one frame's deltaTime, so the total is in seconds when the event
                // fires once per frame; colours other than white and black are ignored.
                whiteStreamTime += Time.deltaTime;
            }
            else if (interactable.Interactable_Color == SchlichtColor.BLACK)
            {
                blackStreamTime += Time.deltaTime;
            }
        }

        private void StreamLeft(StreamInteractable interactable, float timeUntilLeftDetected)
        {
            if (interactable.Interactable_Color == SchlichtColor.WHITE)
            {
                // Subtracts the time it took to detect the exit and clamps at zero: 0.3 s minus
                // 0.5 s leaves 0.
                whiteStreamTime -= timeUntilLeftDetected;
                if(whiteStreamTime < 0)
                {
                    whiteStreamTime = 0;
                }
            }
            else if (interactable.Interactable_Color == SchlichtColor.BLACK)
            {
                blackStreamTime -= timeUntilLeftDetected;
                if(blackStreamTime < 0)
                {
                    blackStreamTime = 0;
                }
            }
        }
    }
}
