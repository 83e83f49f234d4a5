/*
 * Maps scene names to an ordered list of worlds and levels, answers questions about the active
 * scene, and moves the player between scenes. Lookups go through GetWorld, which scans Worlds in
 * order for an exact level name. Level numbers, names and next or previous steps come from a
 * level's position in its world's Levels list. Loading first resolves a name to a scene path
 * inside an asset bundle, either one passed in or one found among the story or challenge bundles
 * held by Bootstraper, and then hands it to SceneManager. Navigation methods let CheckSpecialScene
 * handle menu and credit scenes first, then step within a world and across worlds that have
 * levels.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;

namespace SelsaRio.Schlicht.Menu {
	/// <summary>
	/// <para>General ScriptableObject for Main Menu.</para>
	/// </summary>
	public abstract class AbstractOrder : ScriptableObject {
        public List<AssetBundle> BundleToLoadFrom;

        /// <summary>
        /// Scene names compared against the active scene's name; the scene checks below match them
        /// exactly, so they must equal the scene names in the build.
        /// </summary>
        public static readonly string Bootstrap_scenename = "0_Bootstrap";
		public static readonly string StartMenu_scenename = "1_StartMenu_demo";
		public static readonly string CreditScene_scenename = "2_CreditScene";
		public static readonly string TrailerScene_scenename = "3_TrailerScene";
		public static readonly string ChallengeMenuScene_scenename = "4_ChallengeMenu";
		public static readonly string WorldMenuScene_scenename = "5_WorldMenu";
		public static readonly string MainMenuScene_scenename = "6_MainMenu";
		public static readonly string StoryMenuScene_scenename = "7_StoryMenu";
		public string SceneAssetBundleName = "level_assets";
		/// <summary>
		/// defines which scenes are belonging together (story or challenge includes narration level)
		/// </summary>
		protected static string _StoryLevelScenePrefix = "L_";
		/// <summary>
		/// Matched anywhere in the name with Contains, while the other prefixes use StartsWith; for
		/// a name like "L_1_C_2", IsStoryLevel and IsStoryChallenge are true but IsChallengeLevel
		/// is false.
		/// </summary>
		protected static string _StoryChallengeScenePrefix = "_C_";
		protected static string _NarrationLevelScenePrefix = "Story_";
		protected static string _ChallengeScenePrefix = "C_";

		[SerializeField]
		public List<WorldModel> Worlds;

		[SerializeField]
		public int WorldSize = 2;

		public string LastLoadedLevel = string.Empty;


		class MarkItem {
			public int SceneIndex;
			public bool SceneUsed;
			public MarkItem(int i) {
				SceneIndex = i;
				SceneUsed = false;
			}
		}

		#region Properties

		/// <summary>
		/// Only these three exact names count as menu scenes; the credit, trailer, challenge, world
		/// and story menu scenes do not.
		/// </summary>
		public bool IsMenuScene {
			get {
				string name = SceneManager.GetActiveScene().name;
				return name == StartMenu_scenename ||
					name == Bootstrap_scenename ||
						  name == MainMenuScene_scenename;
			}
		}
		public bool IsBootStrapper {
			get {
				string name = SceneManager.GetActiveScene().name;
				return name == Bootstrap_scenename;
			}
		}
		public bool IsMainMenuScene {
			get {
				string name = SceneManager.GetActiveScene().name;
				return name == MainMenuScene_scenename;
			}
		}
		public bool IsChallengeLevel {
			get {
				return (SceneManager.GetActiveScene().name.StartsWith(_ChallengeScenePrefix));
			}
		}
		public bool IsNarrationLevel {
			get {
				return HasNarrationPrefixes(SceneManager.GetActiveScene().name);
			}
		}
		public bool IsStoryLevel {
			get {
				return HasStoryPrefixes(SceneManager.GetActiveScene().name);
			}
		}
		public bool IsStoryChallenge {
			get {
				return SceneManager.GetActiveScene().name.Contains(_StoryChallengeScenePrefix);
			}
		}
		public bool IsCreditScene {
			get {
				return SceneManager.GetActiveScene().name == CreditScene_scenename;
			}
		}
		public bool IsTrailerScene {
			get {
				return SceneManager.GetActiveScene().name == TrailerScene_scenename;
			}
		}
		/// <summary>
		/// True for every scene that is neither one of the three menu scenes nor the trailer, so
		/// the credit scene and the other menu scenes also count as in-game.
		/// </summary>
		public bool IsIngameLevel
		{
			get {
				return !IsMenuScene && !IsTrailerScene;
			}
		}
		#endregion

		#region Getter Methods
		/// <summary>
		/// Returns the index of the scene's world in Worlds, or -1 when no world lists it; an empty
		/// or null name means the active scene.
		/// </summary>
		public int GetWorldNumber(string sceneName = "") {
			string sceneNameToCheck = sceneName;
			if (string.IsNullOrEmpty(sceneNameToCheck)) {
				sceneNameToCheck = SceneManager.GetActiveScene().name;
			}
			WorldModel world = GetWorld(sceneNameToCheck);
			if (world != null) {
				return Worlds.IndexOf(world);
			} else {
				return -1;
			}
		}
		public bool IsFirstLvlOfWorld(string sceneName = "") {
			string sceneNameToCheck = sceneName;
			if (string.IsNullOrEmpty(sceneNameToCheck)) {
				sceneNameToCheck = SceneManager.GetActiveScene().name;
			}
			WorldModel world = GetWorld(sceneNameToCheck);
			if (world != null) {
				return world.IsFirstLvl(sceneNameToCheck);
			} else {
				return false;
			}
		}
		public string GetCurrentLevelName() {
			return GetCurrentLevelName(false);
		}
		/// <summary>
		/// Empty on the credit scene; otherwise the stored level name, or only its last
		/// underscore-separated part when shortVersion is true.
		/// </summary>
		public string GetCurrentLevelName(bool shortVersion) {
			if (IsCreditScene) {
				return string.Empty; 
			}
			return GetLvlName(SceneManager.GetActiveScene().name, shortVersion);
		}
		/// <summary>
		/// Gives the name of the level after the active scene: the next entry in its world, else
		/// the first level of the next world that has levels, else the literal "Credits".
		/// </summary>
		public string GetNextLevelName() {
			string s = SceneManager.GetActiveScene().name;
			WorldModel world = GetWorld(s);
			string levelName = world != null ? world.GetNextLevel(s) : null;
			if (string.IsNullOrEmpty(levelName)) {
				// When the scene is in no world, levelName is null and IndexOf(null) yields -1, so
				// GetNextWorld starts its search at world 0.
				int nextWorld = GetNextWorld(Worlds.IndexOf(world));
				if (nextWorld == -1) {
					levelName = "Credits";
				} else {
					levelName = Worlds[nextWorld].Levels[0].LevelName;
				}
			}
			return levelName;
		}
		/// <summary>
		/// Scenes in no world yield "Start Menu" while a menu scene is active, and a fixed fallback
		/// text otherwise.
		/// </summary>
		public string GetLvlName(string sceneName, bool shortVersion) {

			WorldModel model = GetWorld(sceneName);
			if (model == null && IsMenuScene) {
				return "Start Menu";
			}

			if (model == null) {
				return "lvl not in ";
			}

			// GetWorld found the name in this world with the same equality test, so GetLevel does
			// not return null here.
			string lvl = model.GetLevel(sceneName).LevelName;
			if (shortVersion) {
				return BeautifyLevelName(lvl);
			} else {
				return lvl;
			}
		}
		/// <summary>
		/// Keeps the text after the last underscore, e.g. "L_03_Forest" becomes "Forest"; a name
		/// without underscores is returned unchanged.
		/// </summary>
		public string BeautifyLevelName(string name) {
			string[] parts = name.Split('_');
			return parts[parts.Length-1];
		}

		/// <summary>
		/// Builds "w: &lt;world&gt; l: &lt;level&gt;"; on the credit scene both parts are empty.
		/// </summary>
		public string GetCurrentFullLevelNameForTracking() {
			return "w: " + GetCurrentWorldName() + " l: " + GetCurrentLevelName(false);
		}
		/// <summary>
		/// Returns the number of the current level within its world
		/// </summary>
		/// <returns></returns>
		public int GetCurrentLevelNumber() {
			if (IsCreditScene) {
				return -1;
			}
			return GetLvlNumberInWorldStr(SceneManager.GetActiveScene().name);
		}
		/// <summary>
		/// Returns the 1-based position of the level in its world, e.g. the second entry of Levels
		/// gives 2, or -1 when the scene is in no world.
		/// </summary>
		public int GetLvlNumberInWorld(string sceneName) {
			WorldModel world = GetWorld(sceneName);

			if (world == null) {
				return -1;
			}

			LevelModel levelModel = world.GetLevel(sceneName);
			int index = 0;
			if (levelModel != null) {
				index = world.Levels.IndexOf(levelModel);
				index++;
				return index;
			}
			return -1;
		}
		public int GetLvlNumberInWorldStr(string sceneName) {
			if (IsCreditScene) {
				return -1;
			}
			return GetLvlNumberInWorld(sceneName);
		}
		public WorldModel GetCurrentWorld() {
			string s = SceneManager.GetActiveScene().name;
			return GetWorld(s);
		}
		public string GetCurrentWorldName() {
			if (IsCreditScene) {
				return string.Empty;
			}
			return GetWorldName(SceneManager.GetActiveScene().name);
		}
		public int GetCurrentWorldNumber() {
			if (IsCreditScene) {
				return 2;
			}
			return GetWorldNumber(SceneManager.GetActiveScene().name);
		}
		/// <summary>
		/// Falls back to the first world's name when no world lists the scene, so Worlds must not
		/// be empty.
		/// </summary>
		public string GetWorldName(string sceneName) {
			WorldModel world = GetWorld(sceneName);
			if (world == null) {
				return Worlds[0].WorldName;
			} else {
				return world.WorldName;
			}
		}

		/// <summary>
		/// Counts every level entry across all worlds, duplicates included.
		/// </summary>
		public int GetLevelAmount() {
			int amount = 0;
			foreach (WorldModel world in Worlds) {
				foreach (LevelModel lvl in world.Levels) {
					amount++;
				}
			}
			return amount;
		}



		#endregion
		#region Level Loading

		/// <summary>
		/// Loads the specified level.
		/// </summary>
		public AsyncOperation LoadLevel(string levelName, AssetBundle bundleToLoadFrom = null, bool async = false) {
			// The name becomes a bundle scene path when one matches; otherwise the plain name goes
			// to SceneManager.
			string relativeLevelName = GetRelativeLevelName(levelName, bundleToLoadFrom);

			// Only the async path returns an AsyncOperation; the synchronous load returns null, so
			// callers use the result only when async is true.
			if (async) {
				return SceneManager.LoadSceneAsync(relativeLevelName);
			} else {
				SceneManager.LoadScene(relativeLevelName);
				return null;
			}
		}
		protected string GetRelativeLevelName(string levelName, AssetBundle bundleToLoadFrom){
			string relativeLevelName = levelName;

			// Without a given bundle, GetBundleForLevel searches the story or challenge bundles.
			if (bundleToLoadFrom == null) {
				bundleToLoadFrom = GetBundleForLevel(levelName);			
			}

			if (bundleToLoadFrom != null) {
				string[] scenePaths = bundleToLoadFrom.GetAllScenePaths();
				string matchingScenePath = string.Empty;
				// Takes the first path in the bundle's order that contains the name as a
				// substring, so "L_1" also matches a path ending in "L_12.unity" if that comes
				// first; with no match the plain name is kept.
				foreach (string scenePath in scenePaths) {
					if (scenePath.Contains(levelName)) {
						matchingScenePath = scenePath;
						break;
					}
				}
				if (!string.IsNullOrEmpty(matchingScenePath)) {
					relativeLevelName = matchingScenePath;
				}
			}

			return relativeLevelName;
		}

		protected AssetBundle GetBundleForLevel(string levelname) {
			string[] scenePaths;
			var bundles = Bootstraper.Instance.AssetBundleLoader.StoryAssetBundles;
			// ChallengeOrder assets search the challenge bundles and every other order searches
			// the story bundles; null entries are skipped and the first bundle holding a matching
			// path wins, else null.
			if (this is ChallengeOrder) {
				bundles = Bootstraper.Instance.AssetBundleLoader.ChallengeAssetBundles;
			}
			foreach (AssetBundle bundle in bundles) {
				if (bundle == null) { continue; }
				scenePaths = bundle.GetAllScenePaths();
				foreach (string scenePath in scenePaths) {
					if (scenePath.Contains(levelname)) {
						return bundle;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Exact, case-sensitive match in list order; if a name is listed in two worlds, the
		/// earlier world wins.
		/// </summary>
		public WorldModel GetWorld(string sceneName) {
			foreach (WorldModel world in Worlds) {
				if (world.ContainsLevel(sceneName)) {
					return world;
				}
			}
			return null;
		}
		/// <summary>
		/// Throws when world is out of range or that world has no levels.
		/// </summary>
		public void LoadFirstLevelOfWorld(int world) {
			LoadLevel(Worlds[world].Levels[0].LevelName);
		}
		/// <summary>
		/// Returns the nearest later world index that has at least one level, recursing past empty
		/// worlds, or -1. With level counts [3, 0, 2], GetNextWorld(0) skips world 1 and returns 2,
		/// and GetNextWorld(2) returns -1.
		/// </summary>
		public int GetNextWorld(int world) {
			if (world + 1 < Worlds.Count) {
				world++;
				if (Worlds[world].Levels.Count > 0){
					return world;
				} else {
					return GetNextWorld(world);
				}
			}else { 
				return -1; 
			}
		}
		/// <summary>
		/// Works like GetNextWorld going down: the nearest earlier world with levels, or -1 once
		/// the index would drop below 0.
		/// </summary>
		public int GetPreviousWorld(int world) {
			if (world - 1 >= 0) {
				world--;
				if (Worlds[world].Levels.Count > 0) {
					return world;
				} else {
					return GetPreviousWorld(world);
				}
			} else {
				return -1;
			}
		}


		public void LoadNextLevel() {
			string s = SceneManager.GetActiveScene().name;
			// Menu and credit scenes are handled by CheckSpecialScene, which starts its own load,
			// so nothing else runs.
			if (CheckSpecialScene()) { return; }
			WorldModel world = GetWorld(s);
			// Scenes outside every world only log a warning, and only when IsIngameLevel is true.
			if (world == null) {
				if (IsIngameLevel) { 
					Debug.LogWarning("LoadNextLevel: Couldn't find World for sceneName " + s);
				}
			} else {
				string levelName = world.GetNextLevel(s);
				if (string.IsNullOrEmpty(levelName)) {
					// At the end of a world, a later world with levels is not loaded directly; its
					// index goes to FocusWorldIndex and the start menu loads. With no later world,
					// the credits load.
					int nextWorld = GetNextWorld(Worlds.IndexOf(world));
					if (nextWorld == -1) {
						LoadCredits();
					}
					else {
						Bootstraper.Instance.FocusWorldIndex = nextWorld;
						// The async start menu load leaves FocusWorldIndex as set above, while
						// LoadStartMenu resets it to -1.
						LoadStartMenuAsync();
					}
				} else {
					LoadLevel(levelName);
				}
			}
		}
		public void LoadPreviousLevel() {
			string s = SceneManager.GetActiveScene().name;
			if (CheckSpecialScene()) { return; }
			WorldModel world = GetWorld(s);
			if (world == null) {
				Debug.LogError("LoadPreviousLevel: Couldn't find World for sceneName " + s);
			} else {
				string levelName = world.GetPreviousLevel(s);
			
				// At a world's first level, the previous world with levels is entered at its first
				// level, not its last; in the first world nothing happens.
				if (string.IsNullOrEmpty(levelName)) {
					int nextWorld = GetPreviousWorld(Worlds.IndexOf(world));
					if (nextWorld != -1) {
						LoadFirstLevelOfWorld(nextWorld);
					}
				} else {
					// Loads by bare name, without the bundle path lookup that LoadLevel does.
					SceneManager.LoadScene(levelName);
				}
			}
		}

		public void LoadChallengeMenu() {
            SceneManager.LoadScene(ChallengeMenuScene_scenename);
        }

        public void LoadChallenge(string challengeName) {
            SceneManager.LoadScene(challengeName);
        }
		public void LoadStoryMenu() {
			LoadFirstLevelOfWorld(0);
		}
		/// <summary>
		/// Loads the menu scene.
		/// </summary>
		public void LoadStartMenu() {
			// -1 clears any world focus before the main menu loads from the menu scene bundle.
			Bootstraper.Instance.FocusWorldIndex = -1;
			LoadLevel(MainMenuScene_scenename,Bootstraper.Instance.MenuSceneAssetBundle);
		}
		public AsyncOperation LoadStartMenuAsync() {
			 return LoadLevel(MainMenuScene_scenename, Bootstraper.Instance.MenuSceneAssetBundle, true);

		}

		/// <summary>
		/// Additive loading keeps the current scene loaded next to the main menu; LogoControl later
		/// makes the menu active and unloads its own scene.
		/// </summary>
		public AsyncOperation LoadStartMenuAsyncAdditive() {
			string relativeLevelName = GetRelativeLevelName(MainMenuScene_scenename, Bootstraper.Instance.MenuSceneAssetBundle);
			return SceneManager.LoadSceneAsync(relativeLevelName, LoadSceneMode.Additive);
		}
		public void LoadTrailer() {
			SceneManager.LoadScene(TrailerScene_scenename);
		}
		#endregion

		#region helper methods
		/// <summary>
		/// checks if sceneName has the prefix of a story level
		/// </summary>
		/// <param name="sceneName"></param>
		/// <returns></returns>
		private bool HasStoryPrefixes(string sceneName) {
			if (sceneName.StartsWith(_StoryLevelScenePrefix)) {
				return true;
			}
			return false;
		}
		private bool HasNarrationPrefixes(string sceneName) {
			if (sceneName.StartsWith(_NarrationLevelScenePrefix)) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Returns true when it has started a load itself. From a menu scene it loads the first
		/// level of world 0. From the credits it loads that level on exhibition builds and the
		/// start menu otherwise.
		/// </summary>
		private bool CheckSpecialScene() {
			if (IsMenuScene) {
				LoadFirstLevelOfWorld(0);
				return true;
			}
			if (IsCreditScene) {
				if (Bootstraper.Instance.ExhibitionBuild) {
					LoadFirstLevelOfWorld(0);
				} else {
					LoadStartMenu();
				}
				return true;
			}
			return false;
		}
		private void LoadCredits() {
			SceneManager.LoadScene(CreditScene_scenename);
		}
		#endregion
	}
}
