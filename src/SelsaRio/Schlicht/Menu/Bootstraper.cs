/*
 * Persistent singleton that starts the game. The first instance to wake creates the shared service
 * objects (input, replay, music, sound, localization, saving, stats, achievements, platform),
 * starts asset bundle loading and the logo intro, and survives scene loads; any later copy
 * destroys itself. Other code reaches these services through Instance. On every scene load it asks
 * WorldOrder whether an in-game level is current and raises the in-game or the menu event, and
 * their handlers reload players, device mapping, challenge music and main menu state. In
 * exhibition builds a fixed-step idle timer returns the game to the start menu or the trailer, and
 * screenshot keys are polled every frame.
 */
using InControl;
using SelsaRio.InputHandling;
using SelsaRio.Platform;
using SelsaRio.Schlicht.Audio;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Settings;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelsaRio.Schlicht.Menu {
    public class Bootstraper : MonoBehaviour{
        public string MenuSceneAssetBundleName;
        public AssetBundleLoader AssetBundleLoader;
        public AssetBundle MenuSceneAssetBundle;
        /// <summary>
        /// this is a bootstrap scene that is always to load first into every scene
        ///  </summary>
        // Facades which encapusle functionality from the controll
        public GameMechanicFacade MechanicFacade;
        // Set the exhibition build
        public bool ExhibitionBuild = false;
        /// <summary>
        /// Seconds of exhibition time allowed before FixedUpdate forces a scene change; compared
        /// with _exhibitionCount, which grows by the fixed time step.
        /// </summary>
        [Range(20,360)]
        public int ExhibitionCountDown = 180;
        /// <summary>
        /// Seconds accumulated since the last reset; ResetExhibitionCountDown sets it back to zero.
        /// </summary>
        protected float _exhibitionCount = 0;

        // The following defines the underlying logic to estimate correct GameplayMode for the current play
        [Header("This is set via the Menu")]
        public GameplayMode GameplayMode;
        /// <summary>
        /// Forced to true in Awake whenever ExhibitionBuild is set, whatever the inspector shows.
        /// </summary>
        public bool CheatsEnabled = false;
        public bool TestingBuild = false;
        public bool DebugAnalytics = false;
        /// <summary>
        /// Copied into the input and replay adaptors only when CreateControllers instantiates them,
        /// so a change after Awake does not reach them.
        /// </summary>
        public bool SaveReplay = false;

        // Ordering of the diffrent levels
        [Header("StoryMode Levels order")]
        public WorldOrder WorldOrder;
        [Header("Challenge Mode is locked if the ChallengeOrder is null")]
        public ChallengeOrder ChallengeOrder;

        /// <summary>
        /// Set by the first Bootstraper to run Awake; any later instance finds it non-null and
        /// destroys its own GameObject.
        /// </summary>
        private static Bootstraper _instance;

        // Controller prefabs
        [Space]
        public GameObject Prefab_InControlManager;
        public GameObject Prefab_InControlAdaptor;
        public GameObject Prefab_ReplayAdaptor;

        public GameObject Prefab_MusicControl;
        public GameObject Prefab_SfxControl;
        public GameObject Prefab_Localization;
        public GameObject Prefab_SaveManager;
        public GameObject Prefab_MainMenu;        // Start menu

        public GameObject Prefab_StatsManager;
        public GameObject Prefab_Achievement;
        public GameObject Prefab_SteamServices;

        // Controllers
        [Header("Main setups up on this world")]
        public int FocusWorldIndex = -1; // Should be the main world that loads the main controller for the game. -1 means all worlds will load the same main components. 
        // e.g. this should be setted to 2 if NewWorld1/Scene1 is loaded. To reload NewWorld1/Scene2, FocusWorldIndex should be 3.... etc.
        public string LevelCamera = "_MainCamera_Standard";
        public  string LevelControl = "_LevelControl";
        // Localizatio
        [HideInInspector]
        public Localization.Localization LocalizationManager;
        [HideInInspector]
        public InControlManager InControlManager;
        [HideInInspector]
        public InControlAdaptor InControlAdaptor;
        [HideInInspector]
        public ReplayAdaptor ReplayAdaptor;

        [HideInInspector]
        public MusicControl MusicControl;
        [HideInInspector]
        public SfxControl SfxControl;
        [HideInInspector]
        public SaveManager SaveManager;
        [HideInInspector]
        public AchievementsManager AchievementsManager;

        /// <summary>
        /// Built in CreateControllers from the instantiated Steam services object.
        /// </summary>
        public PlatformDeviceChanger PlatformChanger;
        
        [HideInInspector]
        public MainMenu MainMenu;
        [HideInInspector]
        public StatsManager StatsManager;
        [HideInInspector]
        public IMenu PauseMenu;

        private bool _winBuild = false;
        [HideInInspector]
        public bool WinBuild {
            get { return _winBuild; }
            // The setter keeps the two flags opposite: WinBuild = true makes OSXBuild false, and a
            // later OSXBuild = true flips WinBuild back to false. Before either setter runs, both
            // are false.
            set { _winBuild = value; _osxBuild = !_winBuild; }
        }

        private bool _osxBuild = false;
        [HideInInspector]
        public bool OSXBuild {
            get { return _osxBuild; }
            set { _osxBuild = value; _winBuild = !_osxBuild; }
        }

        /// <summary>
        /// Null until the first Bootstraper's Awake; Unity does not order Awake calls across
        /// objects, so another object's Awake can still see null.
        /// </summary>
        public static Bootstraper Instance { get { return _instance; } }

        /// <summary>
        /// Raised by CheckOnLevelLoaded when WorldOrder reports an in-game level, with the loaded
        /// scene's name and build index.
        /// </summary>
        public event OnLevelLoaded OnIngameSceneLoaded;
        public event OnLevelLoaded OnMenuSceneLoaded;

        void Awake()
        {

            if (_instance == null)
            {
                _instance = this;
                // Caps the frame rate at 30 for the whole game, set once by the surviving
                // instance.
                Application.targetFrameRate = 30;
                if (ExhibitionBuild)
                    CheatsEnabled = true;

                // Services are created before InitializeBootstrapScene runs, and the facade is
                // built here so that Start can hand it the scene's players.
                CreateControllers();
                MechanicFacade = new GameMechanicFacade();
                GameplayMode = new GameplayMode();
                InitializeBootstrapScene();

                // Only the first instance is kept across loads; its service objects are marked the
                // same way in CreateControllers.
                DontDestroyOnLoad(this.gameObject);
           
                
            }
            else
            {
                // Destroys the whole GameObject, so a Bootstraper placed in a scene that loads
                // later does not replace the running one or its services.
                Destroy(gameObject);
            }

        }

        void Start()
        {
            LinkAssetBundles();
            // Start runs after the Awake calls of the objects in the first scene, so
            // FindObjectsOfType here sees that scene's players.
            MechanicFacade.ReloadPlayers(GameObject.FindObjectsOfType<PlayerControl>());

        }

        /// <summary>
        /// Make sure to link yourself correctly in editor, as we want you to know what we are doing!
        /// </summary>
        private void LinkAssetBundles()
        {
            if (WorldOrder.BundleToLoadFrom == null)
            {
            }
            if (ChallengeOrder && ChallengeOrder.BundleToLoadFrom == null)
            {
            }
        }

        /// <summary>
        /// Reload Control On IngameScene and MenueScene
        /// </summary>
        public void OnEnable()
        {
            // Paired with the removals in OnDisable, so a disabled or destroyed Bootstraper stops
            // reacting to loads; the two internal events are wired to this object's own reload
            // handlers.
            SceneManager.sceneLoaded += CheckOnLevelLoaded;

            OnIngameSceneLoaded += ReloadOnIngameScene;
            OnMenuSceneLoaded += ReloadOnMenuScene;
        }

        public void OnDisable()
        {
            SceneManager.sceneLoaded -= CheckOnLevelLoaded;
            OnIngameSceneLoaded -= ReloadOnIngameScene;
            OnMenuSceneLoaded -= ReloadOnMenuScene;
        }

        private void InitializeBootstrapScene()
        {
            // The loader is fetched from this same GameObject, overwriting whatever the inspector
            // field held.
            AssetBundleLoader = GetComponent<AssetBundleLoader>();
            if (Application.isEditor)
            {
                // Dont load the AssetBundle is not debug, to be more realistic in editor.
                if (!WorldOrder.IsStoryLevel && !WorldOrder.IsStoryChallenge && !WorldOrder.IsChallengeLevel)
                {
                    AssetBundleLoader.BootstrapAssetBundles();
                }
            }
            else
            {
                AssetBundleLoader.BootstrapAssetBundles();
                // Only in players is the cursor locked and hidden; the editor keeps its cursor.
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            

            // A LogoControl is optional: when the scene has one it receives the WorldOrder before
            // its intro animation starts, and otherwise nothing happens.
            LogoControl logoControl = GameObject.FindObjectOfType<LogoControl>();
            if (logoControl)
            {
                logoControl.WorldOrder = WorldOrder;
                logoControl.LogoIntroAnimation();
            }
         
        }
        
        private void InitializeSaveManager()
        {
        }
        
        private void CreateControllers()
        {
            GameObject serviceObject = null;

            // serviceObject stays null without the Steam prefab, and PlatformDeviceChanger receives
            // that null.
            if (Prefab_SteamServices)
            {
                serviceObject = Instantiate(Prefab_SteamServices);
                DontDestroyOnLoad(serviceObject);
            }
            PlatformChanger = new PlatformDeviceChanger(serviceObject);

            // Each service below is instantiated only when its field is still empty and its prefab
            // is assigned, and each instance is kept across scene loads; serviceObject is only
            // reused as a temporary.
            if (!InControlAdaptor && Prefab_InControlAdaptor)
            {
                serviceObject = Instantiate(Prefab_InControlAdaptor);
                InControlAdaptor = serviceObject.GetComponent<InControlAdaptor>();
                InControlAdaptor.SaveReplay = SaveReplay;
                DontDestroyOnLoad(serviceObject);
            }

            if(!ReplayAdaptor && Prefab_ReplayAdaptor)
            {
                serviceObject = Instantiate(Prefab_ReplayAdaptor);
                ReplayAdaptor = serviceObject.GetComponent<ReplayAdaptor>();
                ReplayAdaptor.SaveReplay = SaveReplay;
                DontDestroyOnLoad(serviceObject);
            }

            if (!MusicControl && Prefab_MusicControl)
            {
                serviceObject = Instantiate(Prefab_MusicControl);
                MusicControl = serviceObject.GetComponent<MusicControl>();
                DontDestroyOnLoad(serviceObject);
                // Menu audio and the title atmosphere start only when the game boots on a menu
                // scene; booting into a level leaves music to later calls such as
                // CheckPlayingMenuMusic.
                if (WorldOrder.IsMenuScene)
                {
                    MusicControl.LoadMenuAudio();
                    MusicControl.FadeInTitleAtmo();
                }
            }

            if (!SfxControl && Prefab_SfxControl)
            {
                serviceObject = Instantiate(Prefab_SfxControl);
                SfxControl = serviceObject.GetComponent<SfxControl>();
                DontDestroyOnLoad(serviceObject);
            }

            if (!InControlManager && Prefab_InControlManager)
            {
                serviceObject = Instantiate(Prefab_InControlManager);
                InControlManager = serviceObject.GetComponent<InControlManager>();
                DontDestroyOnLoad(serviceObject);
            }

            if(!LocalizationManager && Prefab_Localization)
            {
                serviceObject = Instantiate(Prefab_Localization);
                LocalizationManager = serviceObject.GetComponent<Localization.Localization>();
                DontDestroyOnLoad(serviceObject);
            }

            if (!SaveManager && Prefab_SaveManager)
            {
                serviceObject = Instantiate(Prefab_SaveManager);
                SaveManager = serviceObject.GetComponent<SaveManager>();
                DontDestroyOnLoad(serviceObject);
            }

            if (!StatsManager && Prefab_StatsManager)
            {
                serviceObject = Instantiate(Prefab_StatsManager);
                StatsManager = serviceObject.GetComponent<StatsManager>();
                DontDestroyOnLoad(serviceObject);
                // Analytics are initialized only together with the stats manager, so without
                // Prefab_StatsManager GameAnalytics is not initialized here.
                GameAnalyticsSDK.GameAnalytics.Initialize();
            }

            if (!AchievementsManager && Prefab_Achievement)
            {
                serviceObject = Instantiate(Prefab_Achievement);
                AchievementsManager = serviceObject.GetComponent<AchievementsManager>();
                DontDestroyOnLoad(serviceObject);
            }

        }

        /// <summary>
        /// Called from ReloadOnIngameScene, so the main menu prefab is instantiated the first time
        /// an in-game scene loads with no menu present.
        /// </summary>
        private void CreateMainMenu()
        {
            // Create Main Menu Prefab
            if (!MainMenu && Prefab_MainMenu)
            {
                GameObject menuObject = Instantiate(Prefab_MainMenu);
                MainMenu = menuObject.GetComponent<MainMenu>();
                DontDestroyOnLoad(menuObject);
            }
        }

        void FixedUpdate()
        {
            if (ExhibitionBuild)
            {
                // Example: with ExhibitionCountDown 180 and a 0.02 s fixed step, the reset and the
                // scene load fire after 9000 fixed updates without a call to
                // ResetExhibitionCountDown.
                _exhibitionCount += Time.fixedDeltaTime;
                if (_exhibitionCount >= ExhibitionCountDown)
                {
                    // The counter is zeroed before the load so the next idle period starts from
                    // zero.
                    ResetExhibitionCountDown();
                    // On Switch the timeout returns to the start menu; every other platform plays
                    // the trailer.
                    if (Application.platform==RuntimePlatform.Switch)
                        WorldOrder.LoadStartMenu();
                    else
                    {
                        WorldOrder.LoadTrailer();
                    }
                }
            } 
        }

        void LateUpdate()
        {
            // The first clause needs SysReq and Print both released in the same frame; F5 or Break
            // alone also starts the screenshot coroutine.
            if ((Input.GetKeyUp(KeyCode.SysReq) && Input.GetKeyUp(KeyCode.Print)) || 
                (Input.GetKeyUp(KeyCode.F5) || Input.GetKeyUp(KeyCode.Break))) {
                StartCoroutine(SchlichtStatics.InstantScreenshotCoroutine(null,string.Empty,true,-1,-1)); 
            }
        }

        /// <summary>
        /// Public entry point that restarts the idle countdown from zero.
        /// </summary>
        public void ResetExhibitionCountDown() {
            _exhibitionCount = 0;
        }


        private void ReloadDeviceMapping() {
            // Menu scenes let the adaptor choose the mapping itself; levels map devices by the
            // PlayerMode chosen in the menu.
            if (WorldOrder.IsMenuScene)
               InControlAdaptor.AutoSetDeviceMapping();
            else
                InControlAdaptor.SetDeviceMapping(GameplayMode.PlayerMode);
		}
		
        /// <summary>
        /// Only starts challenge music, and only on challenge levels; on any other scene the music
        /// is left unchanged.
        /// </summary>
        private void CheckPlayingMenuMusic()
        {
            if (WorldOrder.IsChallengeLevel)
            {
                MusicControl.PlayChallengeMusic();
            }
        }

        private void SceneLoadedAnalytics() {
            
        }
        

        // Event Method
        private void ReloadOnIngameScene(string levelName, int buildNumber)
        {
            // Only the registered singleton reloads players, device mapping and music; the
            // achievement and main menu steps below run regardless.
            if (_instance == this)
            {
                MechanicFacade.ReloadPlayers(GameObject.FindObjectsOfType<PlayerControl>());
                ReloadDeviceMapping();
                CheckPlayingMenuMusic();
				
            }
			// Level-reached achievements are checked by scene name on each in-game load, when an
			// achievements manager exists.
			if (AchievementsManager)
			{
				AchievementsManager.LevelReachedAchievements (levelName);
			}
			// When no menu is referenced, one is created here and flagged IsCreatedDuringScene,
			// marking it as made on an in-game load rather than at boot.
			if (MainMenu == null && MainMenu.Instance == null)
            {
                CreateMainMenu();
                if (MainMenu != null)
                {
                    MainMenu.IsCreatedDuringScene = true;
                }
            }
            if (MainMenu != null)
            {
                // In-game scenes turn the menu controller deadzone on; ReloadOnMenuScene turns it
                // off again.
                MainMenu.ActivateMenuControllerDeadzone(true);
            }

        }

        // Event Method
        private void ReloadOnMenuScene(string levelName, int buildNumber)
        {
            if (_instance == this)
            {
                // Among menu scenes, players are reloaded only on the credits scene.
                if (WorldOrder.IsCreditScene)
                {
                    MechanicFacade.ReloadPlayers(GameObject.FindObjectsOfType<PlayerControl>());
                }
                CheckPlayingMenuMusic();

                if (MainMenu != null)
                {

                    MainMenu.ActivateMenuControllerDeadzone(false);
                }
            }



        }

        /// <summary>
        /// Checks if the loaded level was a IngameScene or MenuScene and Invokes corresponding Event
        /// </summary>
        private void CheckOnLevelLoaded(Scene scene,LoadSceneMode sceneMode)
        {
            // The choice comes from WorldOrder's state, not from the scene argument, which only
            // supplies the name and build index passed to the handlers.
            if (WorldOrder.IsIngameLevel)
            {
                // With no handler attached the event is null and invoking it would throw; OnEnable
                // normally attaches the reload handlers.
                if (OnIngameSceneLoaded != null)
                {
                    OnIngameSceneLoaded.Invoke(scene.name, scene.buildIndex);
                }
            }
            else
            {
                if (OnMenuSceneLoaded != null)
                {
                    OnMenuSceneLoaded.Invoke(scene.name, scene.buildIndex);
                }
            }


        }

    }

}
