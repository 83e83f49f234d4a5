/*
 * Persistent singleton that drives a radial menu. It collects the child RadialLayout layers and
 * adds one generated level layer per story world and challenge world, taken from the Bootstraper's
 * world and challenge orders. Input calls MoveSelection, Confirm and Back, which move the
 * selection, change values or switch layers. ActivateLayer leaves only one layer active and
 * records its index in CurrentLayer, which the sound and side-text code then read. Pausing during
 * a level shows the pause layer and the menu camera and points the settings layer's way back at
 * the pause layer. The Bootstraper's scene-load events undo the pause and choose which layer or
 * world the menu shows.
 */
using System.Collections;
using System.Collections.Generic;
using SelsaRio.InputHandling;
using SelsaRio.Schlicht;
using SelsaRio.Schlicht.Audio;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Menu.UI;
using TMPro;
using UnityEngine;

namespace SelsaRio.Schlicht.Menu
{
	public class MainMenu : MonoBehaviour, IMenu
	{
		/// <summary>
		/// The title screen's animation phases, set as the logo animator's integer parameter.
		/// </summary>
		public enum Anim_Phase { Loading, AssetbundleLoaded, TitleScreenFadeOut }

		public AudioClip Menu_Enter;

		public AudioClip Menu_Back;

		public AudioClip Menu_Locked;

		public AudioClip Menu_Unlocked;

		/// <summary>
		/// One entry per move-sound group, chosen by MoveLayer (0 to 2 from GetMoveID); each
		/// layerMove needs at least four clips, since SFX_MenuChange picks indices 0 to 3.
		/// </summary>
		public AudioArray[] Menu_Move;

		/// <summary>
		/// Move-sound group in use; it changes only in SFX_MenuEnter, so going back up keeps the
		/// group of the deeper layer.
		/// </summary>
		public int MoveLayer;

		/// <summary>
		/// Index of the last move clip played; it starts at 0, so the first pick is always 1, 2 or
		/// 3.
		/// </summary>
		private int oldMoveID;

		/// <summary>
		/// Index into MenuLayers of the shown layer, set by ActivateLayer.
		/// </summary>
		public int CurrentLayer;

		/// <summary>
		/// Filled in build order: first the child layouts from SetupMenuLayers, then each generated
		/// level layer. That order fixes the indices that GetMoveID and the locked/unlocked cues
		/// test.
		/// </summary>
		public List<RadialLayout> MenuLayers = new List<RadialLayout>();

		public TextMeshPro MenuText;

		public TextMeshPro MenuDescriptionText;

		public TextMeshPro RightPreviewText;

		public TextMeshPro LeftPreviewText;

		/// <summary>
		/// Set while ChangeLayer(RadialElement) waits on a transition, so a repeated confirm in
		/// that time runs nothing.
		/// </summary>
		private bool _isAnimating;

		public bool _isPause;

		/// <summary>
		/// When set, Start hides the menu camera.
		/// </summary>
		[HideInInspector]
		public bool IsCreatedDuringScene;

		private RadialLayout _pauseLayer;

		private RadialLayout _settingsLayer;

		/// <summary>
		/// The settings layer's back target as loaded; restored on unpause and when the menu scene
		/// loads.
		/// </summary>
		private RadialLayout _originalSettingsBackLayer;

		private RadialLayout _worldsLayer;

		public GameObject Prefab_LevelLayer;

		public GameObject Prefab_MenuPoint;

		public GameObject Prefab_Background;

		private WorldOrder order;

		private ChallengeOrder challengeOrder;

		public Transform BugReportUI;

		private List<RadialElement> leftObjects = new List<RadialElement>();

		private List<RadialElement> rightObjects = new List<RadialElement>();

		public string spacer = "  ";

		protected AudioSource menuAudioSource;

		private Camera MainmenuCamera;

		private GameObject _pauseTransparent;

		/// <summary>
		/// Per world, then per level, background color pairs; a missing entry falls back to cyan
		/// and magenta.
		/// </summary>
		public MainMenuLevelColorsWorld[] allworldsLevelBGColors;

		/// <summary>
		/// While true, MoveSelection ignores all input.
		/// </summary>
		public bool IgnoreMovement { get; set; }

		public Camera CurrentLevelCamera { get; private set; }

		public AbstractLevelControl CurrentLevelControl { get; private set; }

		private void SFX_MenuEnter()
		{
			menuAudioSource.PlayOneShot(Menu_Enter);
			// ChangeLayer activates the new layer before calling this, so CurrentLayer already
			// names the layer just entered.
			MoveLayer = GetMoveID();
		}

		private void SFX_MenuExit()
		{
			menuAudioSource.PlayOneShot(Menu_Back);
		}

		public void SFX_MenuChange()
		{
			// Random.Range with ints excludes the maximum, so this draws 0 to 3 and redraws until
			// it differs from the last clip; e.g. after 2 it keeps drawing until it gets 0, 1 or
			// 3.
			int moveClipIndex = Random.Range(0, 4);
			while (moveClipIndex == oldMoveID)
			{
				moveClipIndex = Random.Range(0, 4);
			}
			menuAudioSource.PlayOneShot(Menu_Move[MoveLayer].layerMove[moveClipIndex]);
			oldMoveID = moveClipIndex;
		}

		public void SFX_MenuLevelLocked()
		{
			// The cue plays, at half volume, only when CurrentLayer is 4 or above 9.
			if (CurrentLayer == 4 || CurrentLayer > 9)
			{
				menuAudioSource.PlayOneShot(Menu_Locked, 0.5f);
			}
		}

		public void SFX_MenuLevelUnlocked()
		{
			if (CurrentLayer == 4 || CurrentLayer > 9)
			{
				menuAudioSource.PlayOneShot(Menu_Unlocked, 0.5f);
			}
		}

		public int GetMoveID()
		{
			// Maps the layer index to a move-sound group: e.g. layer 5 gives 1, layer 12 gives 2,
			// and layer 0 or 17 falls to the default 0.
			switch (CurrentLayer)
			{
			case 1:
			case 3:
			case 4:
			case 6:
			case 7:
			case 8:
			case 9:
				return 0;
			case 2:
			case 5:
			case 10:
				return 1;
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
			case 16:
				return 2;
			default:
				return 0;
			}
		}

		public static MainMenu Instance { get; private set; }

		private void Awake()
		{
			// The first instance becomes the singleton, survives scene loads and registers with
			// the Bootstraper; any later copy destroys its whole game object, so LoadReferences
			// runs only once.
			if (Instance == null)
			{
				Instance = this;
				Object.DontDestroyOnLoad(this);
				Bootstraper.Instance.MainMenu = this;
				LoadReferences();
			}
			else
			{
				Object.Destroy(base.gameObject);
			}
		}

		protected void Start()
		{
			if (Instance == this)
			{
				// A world focus index other than -1 means no layer is activated here.
				if (Bootstraper.Instance.FocusWorldIndex == -1)
				{
					ActivateLayer(MenuLayers[CurrentLayer], true);
				}
				Bootstraper.Instance.InControlAdaptor.CurrentMenu = this;
				// Device changes reapply the menu deadzone to match whether a layer is showing.
				Bootstraper.Instance.InControlAdaptor.onDevicesChanged += UpdateControlIcons;
				Bootstraper.Instance.InControlAdaptor.onDevicesChanged += ApplyDeadZone;
				if (IsCreatedDuringScene)
				{
					MainmenuCamera.gameObject.SetActive(false);
				}
			}
		}

		protected virtual void LoadReferences()
		{
			// Each named child must exist; a missing one makes Find return null and the chained
			// GetComponent throw.
			MenuText = base.transform.Find("MenuText").GetComponent<TextMeshPro>();
			MenuDescriptionText = base.transform.Find("MenuText_Descriptions").GetComponent<TextMeshPro>();
			LeftPreviewText = base.transform.Find("SideText_Left").GetComponent<TextMeshPro>();
			RightPreviewText = base.transform.Find("SideText_Right").GetComponent<TextMeshPro>();
			MainmenuCamera = base.transform.Find("_MainCamera_Menu").GetComponent<Camera>();
			// Runs before the settings and world layers are read, so CurrentLevelCamera and
			// CurrentLevelControl are set first when a level scene is already loaded.
			SetupIngameReferences();
			_pauseTransparent = base.transform.Find("PauseBackground_Transparent").gameObject;
			_pauseLayer = base.transform.Find("Pause_Menu").GetComponent<RadialLayout>();
			_settingsLayer = base.transform.Find("Options_Menu").GetComponent<RadialLayout>();
			_worldsLayer = base.transform.Find("World_Menu").GetComponent<RadialLayout>();
			// Captured before any ChangeSettingBacklayer call rewrites it.
			_originalSettingsBackLayer = _settingsLayer.PreviousLayer;
			order = Bootstraper.Instance.WorldOrder;
			challengeOrder = Bootstraper.Instance.ChallengeOrder;
			Bootstraper.Instance.OnMenuSceneLoaded += OnMenuSceneLoaded;
			Bootstraper.Instance.OnIngameSceneLoaded += OnIngameSceneLoaded;
			menuAudioSource = GetComponent<AudioSource>();
			// Reuses an AudioSource on this object, or adds one, before routing it to the SFX
			// mixer group.
			if (menuAudioSource == null)
			{
				menuAudioSource = base.gameObject.AddComponent<AudioSource>();
			}
			menuAudioSource.outputAudioMixerGroup = Bootstraper.Instance.SfxControl.audioMixer;
			// Must precede SetupWorldLayers, which finds "World_Menu" by searching MenuLayers.
			SetupMenuLayers();
			SetupWorldLayers();
		}

		private void SetupMenuLayers()
		{
			RadialLayout radialLayout = null;
			for (int i = 0; i < base.transform.childCount; i++)
			{
				// Each direct child adds at most one layer, the first RadialLayout in its subtree,
				// so child order decides layer indices.
				radialLayout = base.transform.GetChild(i).GetComponentInChildren<RadialLayout>();
				if (radialLayout)
				{
					if (radialLayout.name == "Start_Menu")
					{
						GameObject exitPoint = radialLayout.transform.Find("Points/Exit").gameObject;
						// An exit point whose action reports disabled is left as it is; otherwise
						// it is shown only outside exhibition builds.
						if (!exitPoint.GetComponent<MenuAction_Exit>().IsDisabled())
						{
							exitPoint.SetActive(!Bootstraper.Instance.ExhibitionBuild);
						}
					}
					radialLayout.MenuText = MenuText;
					radialLayout.MenuDescriptionText = MenuDescriptionText;
					MenuLayers.Add(radialLayout);
				}
			}
		}

		private void SetupIngameReferences()
		{
			// In a menu scene these objects may be absent, leaving the camera unset and the level
			// control to the scene-wide search.
			GameObject levelCameraObject = GameObject.Find(Bootstraper.Instance.LevelCamera);
			if (levelCameraObject)
			{
				CurrentLevelCamera = levelCameraObject.GetComponent<Camera>();
			}
			GameObject levelControlObject = GameObject.Find(Bootstraper.Instance.LevelControl);
			if (levelControlObject)
			{
				CurrentLevelControl = levelControlObject.GetComponent<AbstractLevelControl>();
			}
			else
			{
				CurrentLevelControl = Object.FindObjectOfType<AbstractLevelControl>();
			}
		}

		private void SetupWorldLayers()
		{
			RadialLayout worldLayer = GetLayer("World_Menu").GetComponent<RadialLayout>();
			Transform points = worldLayer.transform.Find("Points");
			// Points and Backgrounds are paired by child index, so Backgrounds needs at least as
			// many children as Points.
			Transform backgrounds = worldLayer.transform.Find("Backgrounds");
			RadialElement radialElement = null;
			int challengeIndex = 0;
			int storyWorldIndex = 0;
			for (int i = 0; i < points.childCount; i++)
			{
				radialElement = points.GetChild(i).GetComponent<RadialElement>();
				MeshRenderer backgroundRenderer = backgrounds.GetChild(i).GetComponent<MeshRenderer>();
				// Each world point takes its color from the "_Color3" of its paired background
				// material, and the generated level layer reuses it.
				Color worldColor = backgroundRenderer.material.GetColor("_Color3");
				radialElement.WorldColor = worldColor;
				radialElement.SetElementStyle(radialElement.elementStyle);
				// Story indices count "W" points in child order, not the number in the name; the
				// same holds for challenge indices and "CM" points.
				if (radialElement.name.StartsWith("W"))
				{
					CreateStoryLayers(worldLayer, storyWorldIndex, radialElement);
					storyWorldIndex++;
				}
				else if (radialElement.name.StartsWith("CM"))
				{
					if (challengeOrder == null)
					{
						radialElement.SetElementStyle(elementStyles.locked);
					}
					else
					{
						CreateChallengeLayers(worldLayer, challengeIndex, radialElement);
						challengeIndex++;
					}
				}
			}
		}

		private void CreateStoryLayers(RadialLayout worldLayer, int worldIndex, RadialElement worldPoint)
		{
			// A world beyond the order or with no levels hides its point; e.g. with three worlds
			// in the order, the fourth and fifth "W" points are hidden.
			if (worldIndex < order.Worlds.Count && order.Worlds[worldIndex].Levels.Count > 0)
			{
				string layerName = "W" + worldIndex + "_LevelMenu_" + order.Worlds[worldIndex].WorldName;
				worldPoint.ParentLayer = worldLayer;
				worldPoint.NextLayer = CreateLevelLayer(layerName, order.Worlds[worldIndex], worldLayer, worldIndex, worldPoint.WorldColor);
				worldPoint.NextIsDown = true;
			}
			else
			{
				worldPoint.gameObject.SetActive(false);
			}
		}

		private void CreateChallengeLayers(RadialLayout worldLayer, int challengeIndex, RadialElement worldPoint)
		{
			// challengeOrder.Worlds needs an entry for every "CM" point reached, and the point is
			// renamed to match its layer.
			string layerName = "Challenges" + challengeIndex + "_LevelMenu_" + challengeOrder.Worlds[challengeIndex].WorldName;
			worldPoint.gameObject.name = layerName;
			worldPoint.ParentLayer = worldLayer;
			worldPoint.NextLayer = CreateLevelLayer(layerName, challengeOrder.Worlds[challengeIndex], worldLayer, challengeIndex, worldPoint.WorldColor);
			worldPoint.NextIsDown = true;
		}

		private RadialLayout CreateLevelLayer(string layerName, WorldModel world, RadialLayout backLayer, int worldIndex, Color worldColor)
		{
			GameObject layerObject = Object.Instantiate(Prefab_LevelLayer, base.transform);
			layerObject.name = layerName;
			RadialLayout levelLayer = layerObject.GetComponent<RadialLayout>();
			levelLayer.MenuText = MenuText;
			levelLayer.MenuDescriptionText = MenuDescriptionText;
			levelLayer.IsLevelLayer = true;
			// PreviousLayer feeds Back(), and the Back point's NextLayer feeds a confirm on that
			// point, so both lead up to the world layer.
			levelLayer.PreviousLayer = backLayer;
			MenuLayers.Add(levelLayer);
			RadialElement backPoint = layerObject.transform.Find("Points").Find("Back").GetComponent<RadialElement>();
			backPoint.ParentLayer = levelLayer;
			backPoint.NextLayer = backLayer;
			backPoint.NextIsUp = true;
			Transform backgrounds = levelLayer.transform.Find("Backgrounds");
			Transform points = levelLayer.transform.Find("Points");
			for (int i = 0; i < world.Levels.Count; i++)
			{
				CreateLevelBackground(levelLayer, world.Levels[i], backgrounds, worldIndex, i);
				// Every level gets one background and one point, in the same order, so Backgrounds
				// and Points stay index-aligned.
				CreateLevelPoints(levelLayer, i, world.Levels[i], backLayer, points, world, worldColor);
			}
			// The Back element is moved to the end of the hierarchy before InitPoints lays the
			// points out.
			backPoint.transform.SetAsLastSibling();
			levelLayer.InitPoints();
			int index = 0;
			// The first point starts selected.
			levelLayer.CurrentSelected = levelLayer.Points[index].GetComponent<RadialElement>();
			levelLayer.Backgrounds[index].gameObject.SetActive(false);
			return levelLayer;
		}

		private void CreateLevelPoints(RadialLayout parentLayer, int lvlCount, LevelModel lvl, RadialLayout backLayer, Transform parent, WorldModel world, Color worldColor)
		{
			GameObject pointObject = Object.Instantiate(Prefab_MenuPoint, parent);
			// A point is named after the last underscore segment of the level name; e.g. "A_B_07"
			// gives "07".
			string[] nameParts = lvl.LevelName.Split('_');
			string name = nameParts[nameParts.Length - 1];
			pointObject.name = name;
			RadialElement levelPoint = pointObject.GetComponent<RadialElement>();
			levelPoint.LoadLevelName = lvl.LevelName;
			levelPoint.levelID = (lvlCount + 1).ToString();
			// Any level name containing "_c_", in any case, marks a challenge point.
			levelPoint.IsChallenge = lvl.LevelName.ToLower().Contains("_c_");
			levelPoint.WorldColor = worldColor;
			TextLocalizer textLocalizer = pointObject.GetComponent<TextLocalizer>();
			textLocalizer.DescriptionKey = lvl.LevelName;
			textLocalizer.Key = (lvlCount + 1).ToString();
			textLocalizer.UpdateText();
			// Inserting at Count - 1 keeps the list's last entry last; e.g. starting from a list
			// holding only Back, level 0 goes to index 0 with pointID 2, and level 1 goes to index
			// 1 with pointID 3.
			parentLayer.Points.Insert(parentLayer.Points.Count - 1, pointObject.transform);
			levelPoint.pointID = parentLayer.Points.Count;
		}

		private void CreateLevelBackground(RadialLayout parentLayer, LevelModel lvl, Transform parent, int worldID, int lvlID)
		{
			GameObject backgroundObject = Object.Instantiate(Prefab_Background, parent);
			string[] nameParts = lvl.LevelName.Split('_');
			backgroundObject.name = nameParts[nameParts.Length - 1] + "_Background";
			MeshRenderer backgroundRenderer = backgroundObject.GetComponent<MeshRenderer>();
			// Paths are built from the index passed in; challenge layers pass their challenge
			// index, so they load the same "W" paths as the story world with that number. E.g.
			// worldID 2, lvlID 0 loads "WorldMenu/Textures/W2/0".
			backgroundRenderer.material = Resources.Load("WorldMenu/Materials/bg_Menu_W" + worldID) as Material;
			backgroundRenderer.material.SetTexture("_Texture1", Resources.Load("WorldMenu/Textures/W" + worldID + "/" + lvlID) as Texture2D);
			Color colorA = Color.cyan;
			Color colorB = Color.magenta;
			// Colors are used only when both the world and the level index fall inside the
			// configured arrays.
			if (allworldsLevelBGColors != null && worldID < allworldsLevelBGColors.Length && lvlID < allworldsLevelBGColors[worldID].levelColorsWorld.Length)
			{
				colorA = allworldsLevelBGColors[worldID].levelColorsWorld[lvlID].ColorA;
				colorB = allworldsLevelBGColors[worldID].levelColorsWorld[lvlID].ColorB;
			}
			backgroundRenderer.material.SetColor("_Color1", colorA);
			backgroundRenderer.material.SetColor("_Color2", colorB);
			parentLayer.Backgrounds.Add(backgroundObject.transform);
		}

		private RadialLayout GetLayer(string layerName)
		{
			// Matches the game object name exactly and returns the first hit, or null.
			foreach (RadialLayout menuLayer in MenuLayers)
			{
				if (menuLayer.gameObject.name == layerName)
				{
					return menuLayer;
				}
			}
			return null;
		}

		public void Back()
		{
			// Layers with no PreviousLayer ignore Back.
			if (MenuLayers[CurrentLayer].PreviousLayer != null)
			{
				MenuLayers[CurrentLayer].LayerUnFocus();
				StartCoroutine(ChangeLayer(MenuLayers[CurrentLayer].PreviousLayer, false));
			}
		}

		public void Confirm()
		{
			// Acts only when paused or outside an in-game level, once the selection has cooled and
			// is not locked.
			if ((IsPaused() || !Bootstraper.Instance.WorldOrder.IsIngameLevel) && MenuLayers[CurrentLayer].CurrentSelected._cooled && MenuLayers[CurrentLayer].CurrentSelected.elementSaveState != Settings.LevelState.locked)
			{
				RadialElement currentSelected = MenuLayers[CurrentLayer].CurrentSelected;
				// A point carrying a level name loads that level; any other point runs its actions
				// and may open its next layer.
				if (!string.IsNullOrEmpty(currentSelected.LoadLevelName))
				{
					StartCoroutine(StartLevel(currentSelected.LoadLevelName));
					Bootstraper.Instance.MusicControl.FadeOutMenuMusic();
				}
				else
				{
					StartCoroutine(ChangeLayer(currentSelected));
				}
			}
		}

		private IEnumerator StartLevel(string lvlName)
		{
			order.LoadLevel(lvlName, null, false);
			// The current layer is unfocused a short moment after the load request.
			yield return new WaitForSeconds(0.1f);
			MenuLayers[CurrentLayer].LayerUnFocus();
		}

		public bool IsActive()
		{
			foreach (RadialLayout menuLayer in MenuLayers)
			{
				// True as soon as any layer is active in the hierarchy.
				if (menuLayer.gameObject.activeInHierarchy)
				{
					return true;
				}
			}
			return false;
		}

		public bool IsPaused()
		{
			return _isPause;
		}

		public void MoveSelection(Vector2 direction)
		{
			if ((IsPaused() || !Bootstraper.Instance.WorldOrder.IsIngameLevel) && !IgnoreMovement && MenuLayers[CurrentLayer].CurrentSelected._cooled && !MenuLayers[CurrentLayer].CurrentSelected.isTweening)
			{
				bool selectionMoved = false;
				// A horizontal component always wins: e.g. (0.3, 0.9) moves the selection and
				// never changes a value.
				if (direction.x > 0f)
				{
					MenuLayers[CurrentLayer].SelectNext();
					selectionMoved = true;
				}
				else if (direction.x < 0f)
				{
					MenuLayers[CurrentLayer].SelectPrevious();
					selectionMoved = true;
				}
				if (!selectionMoved)
				{
					bool valueChanged = false;
					if (direction.y > 0f)
					{
						// The first action that accepts the change ends the search, and only an
						// accepted change plays the move sound.
						for (int i = 0; i < MenuLayers[CurrentLayer].CurrentSelected.allActions.Length; i++)
						{
							if (MenuLayers[CurrentLayer].CurrentSelected.allActions[i].ChangeUp())
							{
								valueChanged = true;
								break;
							}
						}
					}
					else if (direction.y < 0f)
					{
						for (int j = 0; j < MenuLayers[CurrentLayer].CurrentSelected.allActions.Length; j++)
						{
							if (MenuLayers[CurrentLayer].CurrentSelected.allActions[j].ChangeDown())
							{
								valueChanged = true;
								break;
							}
						}
					}
					if (valueChanged)
					{
						SFX_MenuChange();
					}
				}
			}
		}

		public void StoreOverlayPause()
		{
			// Only pauses: does nothing while a menu layer is showing or the game is already
			// paused, and never unpauses.
			if (!IsActive() && !_isPause)
			{
				Pause();
			}
		}

		public void Pause()
		{
			_isPause = !_isPause;
			// Pausing applies the 0.5 menu deadzone; unpausing restores the controller's own
			// values.
			ActivateMenuControllerDeadzone(!_isPause);
			if (_isPause)
			{
				ActivateLayer(_pauseLayer, true, 0);
			}
			else
			{
				ActivateAllLayers(false);
			}
			// Needs CurrentLevelCamera and CurrentLevelControl set; while paused, the level
			// camera's listener is off and the menu camera is on.
			CurrentLevelCamera.GetComponent<AudioListener>().enabled = !_isPause;
			MainmenuCamera.gameObject.SetActive(_isPause);
			_pauseTransparent.gameObject.SetActive(_isPause);
			if (_isPause)
			{
				// While paused, the settings layer leads back to the pause layer instead of its
				// loaded target.
				ChangeSettingBacklayer(_settingsLayer, _pauseLayer);
			}
			else
			{
				ChangeSettingBacklayer(_settingsLayer, _originalSettingsBackLayer);
			}
			CurrentLevelControl.OnPause(_isPause);
		}

		private void OnIngameSceneLoaded(string levelName, int buildNumber)
		{
			if (Instance == this)
			{
				// Each level load refreshes the camera and level control; when no
				// AbstractLevelControl is found, the challenge menu control is used.
				CurrentLevelCamera = GameObject.Find(Bootstraper.Instance.LevelCamera).GetComponent<Camera>();
				AbstractLevelControl abstractLevelControl = Object.FindObjectOfType<AbstractLevelControl>();
				if (!abstractLevelControl)
				{
					CurrentLevelControl = Object.FindObjectOfType<ChallengeIngameMenuControl>();
				}
				else
				{
					CurrentLevelControl = abstractLevelControl;
				}
				if (_isPause)
				{
					_isPause = false;
				}
				MainmenuCamera.gameObject.SetActive(false);
				_pauseTransparent.gameObject.SetActive(false);
				// Entering a level clears the pause flag and hides every layer, the menu camera
				// and the backdrop without going through Pause.
				ActivateAllLayers(false);
			}
		}

		private void OnMenuSceneLoaded(string levelName, int buildNumber)
		{
			if (Instance == this)
			{
				CurrentLevelCamera = null;
				if (_isPause)
				{
					_isPause = false;
				}
				MainmenuCamera.gameObject.SetActive(true);
				ChangeSettingBacklayer(_settingsLayer, _originalSettingsBackLayer);
				// A focus index above -1 opens the worlds layer on that world; otherwise the first
				// collected layer opens.
				if (Bootstraper.Instance.FocusWorldIndex > -1)
				{
					FocusNewWorld(Bootstraper.Instance.FocusWorldIndex);
				}
				else
				{
					ActivateLayer(MenuLayers[0], true);
				}
			}
		}

		public void ActivateMenuControllerDeadzone(bool restore)
		{
			// Restore passes -1 for both bounds along with the restore flag; otherwise the menu
			// uses 0.5 for both.
			float lowerDeadZone = -1f;
			float upperDeadZone = -1f;
			if (!restore)
			{
				lowerDeadZone = 0.5f;
				upperDeadZone = 0.5f;
			}
			Bootstraper.Instance.InControlAdaptor.ChangeControllerDeadzone(lowerDeadZone, upperDeadZone, restore);
		}

		private void ChangeSettingBacklayer(RadialLayout layer, RadialLayout newBacklayer)
		{
			layer.PreviousLayer = newBacklayer;
			foreach (Transform point in layer.Points)
			{
				// Every point whose name starts with "back", in any case, is rewired, so Back()
				// and confirming such a point lead to the same layer.
				if (point.gameObject.name.ToLower().StartsWith("back"))
				{
					RadialElement backPoint = point.GetComponent<RadialElement>();
					backPoint.NextLayer = newBacklayer;
				}
			}
		}

		private void ActivateAllLayers(bool active)
		{
			foreach (RadialLayout menuLayer in MenuLayers)
			{
				menuLayer.gameObject.SetActive(active);
			}
		}

		private IEnumerator ChangeLayer(RadialLayout newLayer, bool down)
		{
			// Unfocus, activate, then play the sound: SFX_MenuEnter reads the new CurrentLayer.
			MenuLayers[CurrentLayer].LayerUnFocus();
			ActivateLayer(newLayer, down);
			if (down)
			{
				SFX_MenuEnter();
			}
			else
			{
				SFX_MenuExit();
			}
			// Callers that wait on this coroutine are held 0.2 s after the switch.
			yield return new WaitForSeconds(0.2f);
		}

		private IEnumerator ChangeLayer(RadialElement pickedElement, bool down = true)
		{
			// While a transition runs, the whole call does nothing, actions included.
			if (!_isAnimating)
			{
				MenuAction[] allActions = pickedElement.allActions;
				// Actions run even when the element has no next layer.
				foreach (MenuAction menuAction in allActions)
				{
					menuAction.Action();
				}
				if (pickedElement.NextLayer != null)
				{
					_isAnimating = true;
					yield return new WaitForSeconds(0.1f);
					// The element picks the direction; _isAnimating stays set for about 0.3 s in
					// all.
					yield return StartCoroutine(ChangeLayer(pickedElement.NextLayer, pickedElement.NextIsDown));
					_isAnimating = false;
				}
			}
		}

		private void ActivateLayer(RadialLayout nextLayer, bool _down)
		{
			ActivateLayer(nextLayer, _down, -1);
		}

		private void ActivateLayer(RadialLayout nextLayer, bool _down, int selected)
		{
			// nextLayer must be in MenuLayers; IndexOf would return -1 and the indexing below
			// would throw.
			int layerIndex = MenuLayers.IndexOf(nextLayer);
			for (int i = 0; i < MenuLayers.Count; i++)
			{
				MenuLayers[i].gameObject.SetActive(i == layerIndex);
			}
			MenuLayers[layerIndex].LayerInFocus();
			MenuLayers[layerIndex].UpdateMenuText();
			// Set before UpdateSideTexts, which reads CurrentLayer.
			CurrentLayer = layerIndex;
			UpdateSideTexts();
		}

		public void UpdateSideTexts()
		{
			leftObjects.Clear();
			rightObjects.Clear();
			LeftPreviewText.text = string.Empty;
			RightPreviewText.text = string.Empty;
			for (int i = 0; i < MenuLayers[CurrentLayer].RadialElements.Count; i++)
			{
				RadialElement radialElement = MenuLayers[CurrentLayer].RadialElements[i];
				if (radialElement.gameObject.activeSelf && radialElement != MenuLayers[CurrentLayer].CurrentSelected)
				{
					// Elements strictly between 90 and 270 degrees go left; all others, including
					// exactly 90 and 270, go right.
					if (radialElement.Angle < 270f && radialElement.Angle > 90f)
					{
						leftObjects.Add(radialElement);
					}
					else
					{
						rightObjects.Add(radialElement);
					}
				}
			}
			leftObjects.Sort((RadialElement p1, RadialElement p2) => p1.Angle.CompareTo(p2.Angle));
			rightObjects.Sort((RadialElement p1, RadialElement p2) => p1.Angle.CompareTo(p2.Angle));
			// Right elements are reordered so those from 270 up come first, then those from 0 to
			// 90. E.g. sorted [30, 80, 300, 330] gives firstAbove270Index 2; removing the first
			// two and appending them yields [300, 330, 30, 80].
			List<RadialElement> firstQuadrant = new List<RadialElement>(rightObjects.Count);
			int firstAbove270Index = -1;
			for (int j = 0; j < rightObjects.Count; j++)
			{
				RadialElement rightElement = rightObjects[j];
				if (rightElement.Angle >= 0f && rightElement.Angle <= 90f)
				{
					firstQuadrant.Add(rightElement);
				}
				else if (firstAbove270Index == -1)
				{
					firstAbove270Index = j;
				}
			}
			if (firstAbove270Index > -1)
			{
				rightObjects.RemoveRange(0, firstAbove270Index);
				rightObjects.AddRange(firstQuadrant);
			}
			string leftText = string.Empty;
			string rightText = string.Empty;
			// The spacer goes before each left name and after each right name; each element needs
			// a TextLocalizer.
			foreach (RadialElement leftObject in leftObjects)
			{
				leftText = leftText + spacer + leftObject.GetComponent<TextLocalizer>().currText;
			}
			foreach (RadialElement rightObject in rightObjects)
			{
				rightText = rightText + rightObject.GetComponent<TextLocalizer>().currText + spacer;
			}
			LeftPreviewText.SetText(leftText);
			RightPreviewText.SetText(rightText);
		}

		public void UpdateControlIcons(InControlAdaptor adaptor)
		{
		}

		public void ApplyDeadZone(InControlAdaptor adaptor)
		{
			// While a menu layer is showing, the 0.5 deadzone applies; otherwise the controller's
			// values are restored.
			ActivateMenuControllerDeadzone(!IsActive());
		}

		/// <summary>
		/// The world layer opens and turns on, one step at a time, until the point of nextWorld
		/// (named "W" and its number) is selected.
		/// </summary>
		public void FocusNewWorld(int nextWorld)
		{
			// ActivateLayer sets CurrentLayer to the worlds layer before SelectWorld reads
			// MenuLayers[CurrentLayer].
			ActivateLayer(_worldsLayer, false);
			StartCoroutine(SelectWorld(MenuLayers[CurrentLayer], "W" + nextWorld));
			Bootstraper.Instance.MusicControl.MuteMusicLayers();
			Bootstraper.Instance.MusicControl.FadeInMenuMusic();
		}

		private IEnumerator SelectWorld(RadialLayout layer, string pointName)
		{
			// A step is asked for again each frame until it has turned and cooled down, as a held
			// direction does.
			for (int i = 0; i < layer.RadialElements.Count && !layer.CurrentSelected.name.StartsWith(pointName); i++)
			{
				// At most one full turn of steps; if the layer becomes inactive, the inner wait
				// ends at once and the remaining steps finish in the same frame.
				RadialElement from = layer.CurrentSelected;
				while (layer.gameObject.activeInHierarchy && (layer.CurrentSelected == from || !layer.CurrentSelected._cooled))
				{
					if (layer.CurrentSelected == from)
					{
						layer.SelectNext();
					}
					yield return null;
				}
			}
		}
	}
}
