/*
 * Loads, migrates, holds and writes the game's save data: story and challenge level progress,
 * player settings and per-mode level stats. One MonoBehaviour instance, reached through Instance,
 * does this work. Start loads both progressions and the settings, and creates and writes blank
 * ones when nothing can be read. It then starts a coroutine that applies the settings to audio,
 * screen, language, input mode and frame rate, runs version migration and saves the settings.
 * Gameplay and menus change the public fields in memory and call the ToFile methods to persist
 * them. Every read and write goes through PlatformSaveChanger and shares the _usePersistentPath
 * flag, which Start stores in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelsaRio.Platform;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Menu;
using UnityEngine;
using UnityEngine.Serialization;

namespace SelsaRio.Schlicht.Settings
{
    public class SaveManager : MonoBehaviour
    {
		/// <summary>
		/// Maps each story level name to a LevelState and, in allLevelsPlayMode, to the PlayerMode
		/// it was finished in. InitializeProgression, the cheats and ResetStoryProgression replace
		/// the whole object, so a reference cached elsewhere can go stale after those calls.
		/// </summary>
		public LevelProgress StoryProgression;
		public LevelProgress ChallengeProgression;

        /// <summary>
        /// Assigned in Start and changed in place by the Save setters below. Every ApplySettings
        /// run writes the whole object to the settings file.
        /// </summary>
        public Settings Settings;

        /// <summary>
        /// Each of these stays null until LoadStats runs for its GameMode. SaveLevelStats logs an
        /// error and saves nothing while the matching field is null.
        /// </summary>
        public LevelStats StoryStats;
        public LevelStats ChallengeStats;
        public LevelStats SpeedRunStats;

        /// <summary>
        /// The same name is used to read and to write, so renaming a constant makes existing saves
        /// unreadable and leads to a blank file being created in their place.
        /// </summary>
        private const string _SettingsFileName = "DERU_Settings";
        private const string _StoryProgressionFileName = "DERU_Story_Saves";
        private const string _ChallengeProgressionFileName = "DERU_Challenge_Saves";
        private const string _StoryStats = "DERU_Story_Stats";
        private const string _ChallengeStats = "DERU_Challenge_Stats";
        private const string _SpeedRunStats = "DERU_SpeedRun_Stats";
        /// <summary>
        /// Given once to the PlatformSaveChanger constructor in Start. All six files above go
        /// through that one changer.
        /// </summary>
        const string _SaveGamesFolderName = "DERU_SaveGames";
        
        /// <summary>
        /// Set by the first Awake. GetStatsAndFileName reads the stats fields through it.
        /// </summary>
        private static SaveManager _instance;

        /// <summary>
        /// Created in Start. SaveToFile and LoadFromFile dereference it, so no load or save may run
        /// before Start.
        /// </summary>
        PlatformSaveChanger _platformSaveChanger;

        /// <summary>
        /// Passed as the path choice to every read and write. It starts from PlayerPrefs and is
        /// only ever changed to true, by the access fallback in SaveToFile and LoadFromFile.
        /// </summary>
        bool _usePersistentPath;

        public static SaveManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The first instance to wake keeps the singleton slot. Any later one destroys its own
        /// GameObject, so only the first instance's fields hold live data.
        /// </summary>
        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            // The changer and the path flag must exist before the loads below, because
            // InitializeProgression and InitializeSettings read and write files through both.
            _platformSaveChanger = new PlatformSaveChanger(_SaveGamesFolderName);
            _usePersistentPath =  GetUsePersistentDataPath();
			
			StoryProgression = InitializeProgression(StoryProgression, _StoryProgressionFileName);
			ChallengeProgression = InitializeProgression(ChallengeProgression, _ChallengeProgressionFileName);

            Settings = InitializeSettings();
            // This is incremented after any blank-file save and before the coroutine's save. A
            // first start therefore writes startUps 0 in InitializeSettings, and ApplySettings
            // later writes 1.
            Settings.startUps++;
            
            // All four flags are set here: language, resolution, version migration and audio. The
            // coroutine waits for the end of the frame, so its work happens after the line below.
            StartCoroutine(ApplySettings(true, true, true, true));
            
            // Stores the flag as loading left it. If the access fallback switched it to true
            // during the loads above, the next launch starts on that path.
            SetUsePersistentDataPath(_usePersistentPath);
        }

        bool GetUsePersistentDataPath()
        {
            try
            {
                // GetInt returns 0 for a missing key, so a first launch gets false. Get and Set
                // must use the same key spelling, "usePresistentDataPath".
                int usePersistentDataPathInt = PlayerPrefs.GetInt("usePresistentDataPath");
                return usePersistentDataPathInt == 1;
            }
            catch (Exception e)
            {
                Debug.LogWarning("GetUsePersistentDataPath Error: " + e + " msg: " + e.Message + " stack: " + e.StackTrace);
                return false;
            }
        }

        void SetUsePersistentDataPath(bool useIt)
        {
            try
            {
                PlayerPrefs.SetInt("usePresistentDataPath", (useIt) ? 1 : 0);
            }
            catch (Exception e)
            {
                Debug.LogWarning("SetUsePersistentDataPath Error: " + e + " msg: " + e.Message + " stack: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Loads one progression file, or creates a blank one. It unlocks every level on exhibition
        /// builds, upgrades save format 1.1 and adds levels the save lacks. The file is written
        /// again only when the migration or the added levels changed something.
        /// </summary>
        LevelProgress InitializeProgression(LevelProgress progress, string fileName)
        {
            // The progress argument is overwritten at once, so whatever the caller passes has no
            // effect.
            progress = LoadFromFile<LevelProgress>(fileName, _usePersistentPath);
            if (progress == null)
            {
                // A blank save is written immediately, so the file exists even if no later step
                // sets somethingChanged.
                progress = CreateBlankSaveFile();
                SaveToFile(fileName, progress, _usePersistentPath);
                Debug.Log("Created blank LevelProgress file for " + fileName + " usePresistentDataPath " + _usePersistentPath);
            }

            // The unlock is redone on every start. It reaches the file only if a later step in
            // this method saves, or some other save runs.
            if (Bootstraper.Instance.ExhibitionBuild)
                progress = UnlockAllLevels(progress);
            
            bool somethingChanged = false;

            // This is an exact float match on 1.1f. The migration sets saveFormat to 1.2f, so it
            // does not run again on the next start.
            if (TrackedBundleVersion.Current >= TrackedBundleVersion.Version_1_0_7 && progress.saveFormat == 1.1f)
            {
                somethingChanged = SaveGameMigration_1_2(progress);
                Debug.Log("SaveGameMigration_1_2 successfull " + somethingChanged);
            }

            //check if new levels are added (if you have a saveGame from an earlier version)
            if (AddNewWorldToProgression(progress, fileName) > 0)
            {
                somethingChanged = true;
            }

            if (somethingChanged)
            {
                // A single write covers both the format migration and any levels that were added.
                SaveToFile(fileName, progress, _usePersistentPath);
            }

            // The try stops a failure while building the log text, such as a null play-mode map
            // before migration, from aborting the load.
            try
            {
                string progressInfo = "LevelProgress " + fileName + ": \n";
                progressInfo += "saveFormat " + progress.saveFormat + " \n";
                progressInfo += "allLevels.Count " + progress.allLevels.Count + " \n";
                progressInfo += "allLevelsPlayMode.Count " + progress.allLevelsPlayMode.Count + " \n";
                progressInfo += "saveFormat " + progress.saveFormat + " \n";
                progressInfo += "usePresistentDataPath " + _usePersistentPath + " \n";
                Debug.Log(progressInfo);
            }
            catch (Exception)
            {
                Debug.Log("Couldn't log progressInfo");
            }

            return progress;
        }

        /// <summary>
        /// Loads the settings file, or builds defaults for a first start. The stored resolution is
        /// forced to a 16:9 mode whenever the current screen is not 16:9, and the file is written
        /// only when something changed.
        /// </summary>
        Settings InitializeSettings()
        {
            Settings newSettings = LoadFromFile<Settings>(_SettingsFileName, _usePersistentPath);
            
            // This is about 1.7778. Both comparisons below use exact float equality against it.
            float desiredAspectRatio = 16.0f / 9.0f;
            bool settingsChanged = false;

            if (newSettings == null)
            {
                // This is the same as new Settings(), so the field defaults apply: English, 60 fps
                // and volumes of 8.
                newSettings = Activator.CreateInstance(typeof(Settings)) as Settings;
                // A first start keeps the system language that Localization picked.
                newSettings.language = Localization.Localization.Instance.currentLangKey;
                // A settings file made by this version is of this version, so no old migration runs.
                newSettings.version = TrackedBundleVersion.Current.version;
                newSettings = EnsureResolutionRatio(newSettings, desiredAspectRatio);
                settingsChanged = true;
                Debug.Log("Created blank Settings file for DERU_Settings usePresistentDataPath " + _usePersistentPath);
            }
            else
            {
                // The check runs for existing settings too. On a 1280x1024 screen (ratio 1.25) the
                // stored resolution is replaced and saved on every start.
                float width = Screen.currentResolution.width;
                float height = Screen.currentResolution.height;
                if (width/height != desiredAspectRatio)
                {
                    newSettings = EnsureResolutionRatio(newSettings, desiredAspectRatio);
                    Debug.Log("Ensured the aspectRatio " + desiredAspectRatio + " with existing settings");
                    settingsChanged = true;
                }
            }

            if (settingsChanged)
            {
                SaveToFile(_SettingsFileName, newSettings, _usePersistentPath);
            }

            try
            {
                string settingsInfo = "Settings: \n";
                settingsInfo += "controlSheme " + newSettings.controlSheme + " \n";
                settingsInfo += "fullscreen " + newSettings.fullscreen + " \n";
                settingsInfo += "language " + newSettings.language + " \n";
                settingsInfo += "masterVolume " + newSettings.masterVolume + " \n";
                settingsInfo += "musicVolume " + newSettings.musicVolume + " \n";
                settingsInfo += "resolutionX " + newSettings.resolutionX + " \n";
                settingsInfo += "resolutionY " + newSettings.resolutionY + " \n";
                settingsInfo += "sfxVolume " + newSettings.sfxVolume + " \n";
                settingsInfo += "startUps " + newSettings.startUps + " \n";
                settingsInfo += "targetFPS " + newSettings.targetFPS + " \n";
                settingsInfo += "version " + newSettings.version + " \n";
                settingsInfo += "verisonMigrated " + newSettings.verisonMigrated + " \n";
                settingsInfo += "usePresistentDataPath " + _usePersistentPath + " \n";
                Debug.Log(settingsInfo);
            }
            catch (Exception)
            {
                Debug.Log("Couldn't log settingsInfo");
            }

            return newSettings;
        }

        /// <summary>
        /// Uses Screen.resolutions to pick a resolution whose ratio equals aspectRatio. If the
        /// current screen already has that ratio, the settings are returned untouched. The object
        /// is changed in place and also returned.
        /// </summary>
        Settings EnsureResolutionRatio(Settings settings, float aspectRatio)
        {
            //Make sure resolution has correct aspect ratio...
            float width = Screen.currentResolution.width;
            float height = Screen.currentResolution.height;
            if (width/height != aspectRatio)
            {
                Resolution[] resolutions = Screen.resolutions;
                // This is the fallback when no listed resolution matches exactly.
                Resolution aspectSetResolution = new Resolution(){width = 1280, height = 720};

                //Reverse order to get the biggest resolution with the wanted aspect ratio
                Array.Reverse(resolutions);
                // After the reversal the first match wins. If the list is [1280x720, 1600x900,
                // 1920x1080], the pick is 1920x1080.
                foreach (Resolution resolution in resolutions)
                {
                    // The float cast avoids integer division. Without it, 1920/1080 would give 1
                    // and could never match.
                    float aRatio = (float) resolution.width/resolution.height;
                    if (aRatio == aspectRatio)
                    {
                        aspectSetResolution = resolution;
                        break;
                    }
                }
                settings.resolutionX = aspectSetResolution.width;
                settings.resolutionY = aspectSetResolution.height;
            }
            return settings;
        }

        /// <summary>
        /// Returns true when no story level is in the exact unlocked state. A save where every
        /// reachable level is complete also returns true, because complete is not counted.
        /// </summary>
        public bool CheckForStart()
        {
            foreach (var level in StoryProgression.allLevels)
            {
                if (level.Value == LevelState.unlocked)
                    return false;
            }

            return true;
        }
        
        public bool CheckForWorldUnlocked(int id)
        {
            var order = Bootstraper.Instance.WorldOrder;
            
            // The id indexes Worlds directly, so an id outside the list throws instead of
            // returning false.
            for (int i = 0; i < order.Worlds[id].Levels.Count; i++)
            {
                // A world counts as unlocked once any of its levels is unlocked or complete.
                if (IsStoryLevelUnlocked(order.Worlds[id].Levels[i].LevelName))
                    return true;
            }

            return false;
        }

        public bool CheckForWorldCompleted(int id)
        {
            var order = Bootstraper.Instance.WorldOrder;
            
            for (int i = 0; i < order.Worlds[id].Levels.Count; i++)
            {
                if (!IsStoryLevelComplete(order.Worlds[id].Levels[i].LevelName))
                    return false;
            }

            return true;
        }

        public bool IsStoryLevelUnlocked(string name)
        {
            // Names missing from the map count as locked rather than throwing.
            if (StoryProgression.allLevels.TryGetValue(name, out var state))
                return state != LevelState.locked;
            return false;
        }

        public bool IsStoryLevelComplete(string name)
        {
            if (StoryProgression.allLevels.TryGetValue(name, out var state))
                return state == LevelState.complete;
            return false;
        }

		/// <summary>
		/// Records a finished level in memory only; nothing is written until
		/// SaveStoryProgressToFile. Names that are absent are ignored.
		/// </summary>
		public void SaveStoryProgress(string current, string next)
		{
			if (StoryProgression.allLevels.TryGetValue(current, out var state))
			{
				StoryProgression.allLevels[current] = LevelState.complete;
			}

			// Only a locked next level is changed, so replaying an earlier level never turns a
			// completed next level back to unlocked.
			if (StoryProgression.allLevels.TryGetValue(next, out state) && state == LevelState.locked)
			{
				StoryProgression.allLevels[next] = LevelState.unlocked;
			}

            //0.9.2:
            if (StoryProgression.allLevelsPlayMode.TryGetValue(current, out PlayerMode playMode))
            {
                var currentPlayerMode = Bootstraper.Instance.GameplayMode.PlayerMode;
                // None means the level has no recorded mode yet, so the current mode is stored.
                if (playMode ==PlayerMode.None)
                {
                    StoryProgression.allLevelsPlayMode[current] = currentPlayerMode;
                }
                else if (currentPlayerMode != playMode && playMode != PlayerMode.Both)
                {
                    StoryProgression.allLevelsPlayMode[current] = PlayerMode.Both;
                }
            }
		}

        //0.9: changed to _usePresistentDataPath
        public void SaveStoryProgressToFile()
        {
            // Writes the in-memory progression as it stands, including changes made by
            // SaveStoryProgress and by the cheats.
            SaveToFile(_StoryProgressionFileName, StoryProgression, _usePersistentPath);
        }
        
        //0.9: changed to userpresistentDataPath
        public void SaveChallengeProgressToFile()
        {
            SaveToFile(_ChallengeProgressionFileName, ChallengeProgression, _usePersistentPath);
        }

        /// <summary>
        /// Builds a new progression with every known level set to complete. The play-mode
        /// dictionary is assigned by reference, so the old and new objects share one map.
        /// </summary>
        public LevelProgress CompleteAllLevels(LevelProgress progression)
        {
            LevelProgress newProgress = new LevelProgress();
            foreach (var level in progression.allLevels)
            {
                newProgress.allLevels.Add(level.Key, LevelState.complete);
            }

            //0.9.2:
            newProgress.allLevelsPlayMode = progression.allLevelsPlayMode;

            return newProgress;
        }

        //cheat to unlock all levels
        public LevelProgress UnlockAllLevels(LevelProgress progression)
        {
            // Every state is set to unlocked, including levels that were complete. The play-mode
            // map is shared by reference, as in CompleteAllLevels.
            LevelProgress newProgress = new LevelProgress();
            foreach (var level in progression.allLevels)
            {
                newProgress.allLevels.Add(level.Key, LevelState.unlocked);
            }
            
            //0.9.2:
            newProgress.allLevelsPlayMode = progression.allLevelsPlayMode;

            return newProgress;
        }

        /// <summary>
        /// The passed progression is changed in place and returned. Removing and then adding a name
        /// amounts to setting it, and names not yet in the map are added.
        /// </summary>
        private LevelProgress UnlockAllLevelsFromWorld(WorldModel world, LevelProgress progress)
        {
            foreach (LevelModel level in world.Levels)
            {
                if (progress.allLevels.ContainsKey(level.LevelName))
                    progress.allLevels.Remove(level.LevelName);
                
                progress.allLevels.Add(level.LevelName, LevelState.unlocked);
            }

            return progress;
        }

        public void ResetStoryProgression()
        {
            // The blank save comes from CreateBlankSaveFile, so the first level of Worlds[0] is
            // unlocked and everything else is locked. It is written to the file at once.
            StoryProgression = CreateBlankSaveFile();
            SaveStoryProgressToFile();
        }

        #region Settings

        /// <summary>
        /// Each setter writes one field and starts ApplySettings with only the flags it needs. The
        /// control scheme, the frame rate and the file write are applied on every call, whatever
        /// the flags.
        /// </summary>
        public void SaveResolutionSetting(int x, int y)
        {
            Settings.resolutionX = x;
            Settings.resolutionY = y;
            // Positional arguments: updateLanguage false, updateResolution true, checkMigration
            // false. Audio keeps its default of false.
            StartCoroutine(ApplySettings(false, true, false));
        }

        public void SaveFullscrenSetting(bool fullscreen)
        {
            Settings.fullscreen = fullscreen;
            StartCoroutine(ApplySettings(false, true, false));
        }

        public void SaveSFXSettings(float volume)
        {
            Settings.sfxVolume = volume;
            StartCoroutine(ApplySettings(false, false, false, true));
        }

        public void SaveMusicSettings(float volume)
        {
            Settings.musicVolume = volume;
            StartCoroutine(ApplySettings(false, false, false, true));
        }

        public void SaveLanguageSettings(string language)
        {
            Settings.language = language;
            // Only updateLanguage is set, so the localization and any main menu texts are
            // refreshed.
            StartCoroutine(ApplySettings(true));
        }

        public void SaveControlSheme(int sheme)
        {
            Settings.controlSheme = sheme;
            StartCoroutine(ApplySettings());
        }

        public void SaveFPS(int fps)
        {
            Settings.targetFPS = fps;
            StartCoroutine(ApplySettings());
        }

        /// <summary>
        /// Pushes the settings to the running game and then writes them to the file. The flags
        /// select the more costly steps; the player mode and frame rate are always applied.
        /// </summary>
        private IEnumerator ApplySettings(bool updateLanguage = false, bool updateResolution = false, bool checkMigration = false, bool updateMusic = false)
        {
            // Waiting for the end of the frame means a call from Start acts after the other
            // objects' Awake and Start in that frame.
            yield return new WaitForEndOfFrame();
            
            if (updateMusic)
            {
                var mixer = Bootstraper.Instance.SfxControl.MainMixer;

                // The float volume is truncated to int before the dB lookup, so 7.9 is looked up
                // as 7.
                var sfxVol = Bootstraper.Instance.SfxControl.GetDBValue((int) Settings.sfxVolume);
                mixer.SetFloat("SfxVolume", sfxVol);

                var musicVol = Bootstraper.Instance.MusicControl.GetDBValue((int) Settings.musicVolume);
                mixer.SetFloat("MusicVolume", musicVol);
            }

            if (updateResolution)
            {
                // A stored resolution of 0 by 0 means none has been chosen, so the current screen
                // resolution is adopted and saved.
                if (this.Settings.resolutionX == 0 && this.Settings.resolutionY == 0)
                {
                    this.Settings.resolutionX = Screen.currentResolution.width;
                    this.Settings.resolutionY = Screen.currentResolution.height;
                }

                Screen.SetResolution(this.Settings.resolutionX, this.Settings.resolutionY, this.Settings.fullscreen);
            }

            if (updateLanguage)
            {
                UpdateLanguage(Settings);
            }

            // The stored int is cast straight to PlayerMode, so it must hold one of that enum's
            // values.
            Bootstraper.Instance.GameplayMode.PlayerMode = (PlayerMode) Settings.controlSheme;
            Application.targetFrameRate = Settings.targetFPS;

            if (checkMigration)
            {
                // This runs before the file write below, so the version and verisonMigrated values
                // it sets are saved in the same pass.
                CheckVersionMigration();
            }

            SaveToFile(_SettingsFileName, Settings, _usePersistentPath);
        }

        /// <summary>
        /// Brings old saves up to date when the running version is newer than the version stored in
        /// the settings. Each version-gated migration runs at most once per upgrade. Afterwards the
        /// stored version becomes the current one, and the progress files are written only when a
        /// migration reports a change.
        /// </summary>
        void CheckVersionMigration()
        {
            string localSettingsVersion = Settings.version;
            TrackedBundleVersionInfo currentVersion = TrackedBundleVersion.Current;
            
            bool saveStoryProgress = false;
            bool saveChallengeProgress = false;

            //versionsnummer ist höher
            if (currentVersion > localSettingsVersion)
            {
                // This is cleared while the migrations run and set to true at the end of the
                // method.
                Settings.verisonMigrated = false;

                // A save from 0.8.1 or older gets both this migration and the one below. One from
                // 0.9.0 or 0.9.1 gets only the one below.
                if (localSettingsVersion <= TrackedBundleVersion.Version_0_8_1)
                {
                    migration_0_8_1(ref saveStoryProgress, ref saveChallengeProgress);
                }

                if (localSettingsVersion <= TrackedBundleVersion.Version_0_9_0 || localSettingsVersion <= TrackedBundleVersion.Version_0_9_1)
                {
	                migration_0_9_1(ref saveStoryProgress, ref saveChallengeProgress);
                }
            }
            
            if (saveStoryProgress)
            {
                SaveStoryProgressToFile();
            }

            if (saveChallengeProgress)
            {
                SaveChallengeProgressToFile();
            }

            // These two writes stay in memory here. The settings file is saved by ApplySettings
            // after this method returns.
            Settings.version = currentVersion.version;
            Settings.verisonMigrated = true;
        }

        void migration_0_8_1(ref bool saveStoryProgress, ref bool saveChallengeProgress)
        {
            AbstractOrder order = Bootstraper.Instance.WorldOrder;
            // These lines take the last two levels of Worlds[2] by position. With 10 levels, index
            // 8 is read as the boss and index 9 as the bonus, so the world needs at least two
            // levels.
            var levels = order.Worlds[2].Levels;
            string lastW2BossLvlName = levels[levels.Count - 2].LevelName;
            string lastW2BonusLvlName = levels[levels.Count - 1].LevelName;
            
            bool isUnlocked = unlockLvlWithCheck(StoryProgression, lastW2BossLvlName, lastW2BonusLvlName); //boss alraedy unlocked? then unlock bonus
            if (isUnlocked)
                saveStoryProgress = true;
            
            // On exhibition builds the unlock into Worlds[3] is skipped.
            if (Bootstraper.Instance.ExhibitionBuild)
                return;
            
            // The check reads the bonus state written just above, so the boss unlocks the bonus,
            // and the bonus then unlocks the first level of Worlds[3] in the same pass.
            var lvls = order.Worlds[3].Levels;
            var firstW3LvlName = lvls[0].LevelName;
            
            isUnlocked = unlockLvlWithCheck(StoryProgression, lastW2BonusLvlName, firstW3LvlName); //last W2 bonus unlocked? -> unlock firstW3Level
            
            if (isUnlocked)
                saveStoryProgress = true;
        }

        //if 1st level is unlocked, unlock 2nd level
        //return true if something really changes (to save only if something changes)
        bool unlockLvlWithCheck(LevelProgress progression, string lvlHasToBeUnlocked, string lvlToUnlock)
        {
            // It returns true whenever the first level is unlocked or complete, even if the target
            // was already unlocked. That makes the caller save whenever the prerequisite is met.
            if (progression.allLevels.TryGetValue(lvlHasToBeUnlocked, out var state) && state != LevelState.locked)
            {
                
                // Removing and adding sets the target to unlocked, and that includes a target that
                // was complete.
                if (progression.allLevels.ContainsKey(lvlToUnlock))
                    progression.allLevels.Remove(lvlToUnlock);
                
                progression.allLevels.Add(lvlToUnlock, LevelState.unlocked);
                return true;
            }

            return false;
        }

        //0.9.1 + 0.9 when multipleBossFightRuns were possible
        void migration_0_9_1(ref bool saveStoryProgress, ref bool saveChallengeProgress)
        {
	        // Forces the first story level to unlocked. Outside exhibition builds, it also unlocks
	        // the first level of Worlds[4] when the last level of Worlds[3] is unlocked or
	        // complete.
	        AbstractOrder order = Bootstraper.Instance.WorldOrder;
	        var lvls = order.Worlds[0].Levels;
	        // This is index 0, the first level of Worlds[0]. It is forced to unlocked without any
	        // check.
	        var firstW0LvlName = lvls[0].LevelName;
	        
	        //unlock first level of story mode
	        if (StoryProgression.allLevels.ContainsKey(firstW0LvlName))
		        StoryProgression.allLevels.Remove(firstW0LvlName);
	        
	        StoryProgression.allLevels.Add(firstW0LvlName, LevelState.unlocked);
	        
			bool isUnlocked = true;
			
			Debug.Log("unlocked firstW0LvlName: " + firstW0LvlName + " " + isUnlocked);

	        
	        if (Bootstraper.Instance.ExhibitionBuild)
		        return;
	        
	        //unlock w5lvl1
	        //W3 bonus, W4 level1
	        lvls = order.Worlds[3].Levels;
	        // Both lists are indexed by position, so Worlds[3] and Worlds[4] must each have at
	        // least one level.
	        var lastW3LvlName = lvls[lvls.Count - 1].LevelName;

	        var w4lvls = order.Worlds[4].Levels;
	        var firstW5LvlName = w4lvls[0].LevelName;

	        isUnlocked = unlockLvlWithCheck(StoryProgression, lastW3LvlName, firstW5LvlName);
	        
	        Debug.Log("unlocked firstW5LvlName: " + firstW5LvlName + " " + isUnlocked);

	        // Only this second unlock sets saveStoryProgress. The forced unlock of the first level
	        // is written only if some save runs afterwards.
	        if (isUnlocked)
		        saveStoryProgress = true;
        }

        //0.9.2: update allLevelsPlaymode so people can see which levels were played in coop + doubleShoot (only display if UNOffical enabled)
        bool SaveGameMigration_1_2(LevelProgress progression)
        {
            // Any exception is logged and makes the method return false. If it happens before the
            // saveFormat line, the format stays 1.1 and the migration is tried again on the next
            // start.
            try
            {   
                //safety if save wasn't converted correct in version 1.1
                if (progression.allLevelsPlayMode == null)
                    progression.allLevelsPlayMode = new Dictionary<string, PlayerMode>();
                // Keys are copied with ToList so the loop does not depend on the live key
                // collection. A level that already has a play mode keeps it.
                foreach (var key in progression.allLevels.Keys.ToList()/*previous version 1.1 didn't convert correctly*/)
                {
                    // This only adds keys, so a level with a play mode already recorded keeps it.
                    if (!progression.allLevelsPlayMode.ContainsKey(key))
                        progression.allLevelsPlayMode.Add(key, PlayerMode.None);
                }
                // The method returns true even when no keys were added, so InitializeProgression
                // rewrites the file after every successful migration.
                progression.saveFormat= 1.2f;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("SaveGameMigration_1_2 Error " + e + " msg: " + e.Message + " stacktrace: " + e.StackTrace );
            }
            return false;
        }

        #endregion

        public void Update()
        {
            // The cheat keys below are read only on debug builds, on testing builds or when cheats
            // are enabled.
            if (Debug.isDebugBuild || Bootstraper.Instance.TestingBuild || Bootstraper.Instance.CheatsEnabled)
            {
                CheckCheats();
            }
        }

        /// <summary>
        /// Walks every level of every world in WorldOrder. Each level starts locked with play mode
        /// None, and then ValidateSave unlocks the very first level.
        /// </summary>
        LevelProgress CreateBlankSaveFile()
        {
            LevelProgress save = new LevelProgress();
            //0.9:
            for (int i = 0; i < Bootstraper.Instance.WorldOrder.Worlds.Count; i++)
            {
                for (int j = 0; j < Bootstraper.Instance.WorldOrder.Worlds[i].Levels.Count; j++)
                {
                    string levelName = Bootstraper.Instance.WorldOrder.Worlds[i].Levels[j].LevelName;
                    // The indexer is used rather than Add, so a level name that appears twice in
                    // the order overwrites its entry instead of throwing.
                    save.allLevels[levelName] = LevelState.locked; //0.9 levelName had to be converted to string
                    //0.9.2 PlayMode
                    save.allLevelsPlayMode[levelName] = PlayerMode.None;
                }
            }
            ValidateSave(save);
            return save;
        }

        //returns the new level count, if more than 0, then the game was changed since last saveGame
        int AddNewWorldToProgression(LevelProgress progress, string fileName)
        {
	        // Adds levels that exist in the current world order but not in the save. It returns
	        // how many it added, and InitializeProgression saves when the count is above 0.
	        List<string> lvlsToUnlock = new List<string>();
            List<string> lvlsToAdd = new List<string>();
	        //0.9.2 updated with new ChallengeOrder
	        AbstractOrder order = Bootstraper.Instance.WorldOrder;
            // Challenge saves are compared against ChallengeOrder; every other file name uses
            // WorldOrder.
            if (fileName == _ChallengeProgressionFileName)
	            order = Bootstraper.Instance.ChallengeOrder;
	        

            // When order converts to false, the scan is skipped and the method returns 0.
            if (order)
            {
                //loop through all worlds in order
                //0.9: (0.9.2: ChallengeWorld added)
	            for (int i = 0; i < order.Worlds.Count; i++)
		        {
			        WorldModel world = order.Worlds[i];

                    //loop through all existingLevels in the world
			        for (int j = 0; j < world.Levels.Count; j++)
				        {
                                LevelModel level = world.Levels[j];
                                //0.9: changed from UnlockedWorldLevels
                        if (progress.allLevels.ContainsKey(level.LevelName) == false)
					        {
						        //if first level of the new world is found
						        if (j == 0)
						        {
							        //get previous existing world
							        if (i - 1 >= 0)
							        {
								        WorldModel preW = order.Worlds[i - 1];
								        LevelModel lastPreWLvl = preW.Levels[preW.Levels.Count - 1];
							        
								        // Only the first level of a new world can start unlocked,
								        // and only when the last level of the previous world is
								        // complete. With the last level of Worlds[1] complete, the
								        // first level of a newly added Worlds[2] is unlocked and
								        // its other levels are locked.
								        if (progress.allLevels.TryGetValue(lastPreWLvl.LevelName, out LevelState state))
								        {
									        if (state == LevelState.complete)
										        lvlsToUnlock.Add(level.LevelName);
								        }
							        }
						        }
						        // The first level of Worlds[0] has no previous world, so a missing
						        // one is added as locked like any other.
						        if (!lvlsToUnlock.Contains(level.LevelName))
							        lvlsToAdd.Add(level.LevelName);
					        }
				        }
		        }
            }

            // The map is changed only after the scan, so the loops above read the save as it was
            // loaded.
            foreach (var levelName in lvlsToAdd)
            {
                progress.allLevels.Add(levelName, LevelState.locked);
            }

            foreach (var levelName in lvlsToUnlock)
            {
	            progress.allLevels.Add(levelName, LevelState.unlocked);
            }
            
            return lvlsToAdd.Count + lvlsToUnlock.Count;
        }

		/* * * * * * *
		* STATS
		* * * * * * */
		//saves all stats of the given gameMode, has to be in gameManager, since levelBoss knows which gameMode the game is running
		public void SaveLevelStats(GameMode mode, LevelStats statsToSave)
		{
			//get the correct stats file
			string fileName;
			LevelStats stats;
			// Both outputs come from the singleton's fields for the given mode. An unknown mode
			// gives an empty name and null stats.
			GetStatsAndFileName(mode, out fileName, out stats);

			if (string.IsNullOrEmpty(fileName))
			{
				Debug.LogError("SaveLevelStats. Didn't find a file for the GameMode: " + mode);
				return;
			}
			// Stats are null until LoadStats has run for this mode, so LoadStats must come before
			// any save for that mode.
			if (stats == null)
			{
				Debug.LogError("SaveLevelStats. Stats to save were null, GameMode: " + mode);
				return;
			}

			
			//0.9: since all runs are in the LevelRun dictionary, the only thing that can change (when something is saved) is the runs dictionary,
            //that means modes can't/shouldn't be overwritten...
			stats.CopyRuns(statsToSave); //advanced "adding" (you can't override all other levels)

			// The whole merged object is written, not just the runs that were passed in.
			SaveToFile(fileName, stats, _usePersistentPath);
		}
		
		/// <summary>
		/// Maps a GameMode to its file name and its stats field. Any mode without a case gets an
		/// empty file name and null stats, which both callers treat as an error.
		/// </summary>
		void GetStatsAndFileName(GameMode mode, out string fileName, out LevelStats stats)
		{
			switch (mode)
			{
				case GameMode.StoryMode:
					fileName = _StoryStats;
					stats = Instance.StoryStats;
					break;
				case GameMode.ChallengeMode:
					fileName = _ChallengeStats;
					stats = Instance.ChallengeStats;
					break;
                case GameMode.SpeedrunMode:
                    fileName = _SpeedRunStats;
                    stats = Instance.SpeedRunStats;
                    break;
                default:
					stats = null;
					fileName = string.Empty;
					break;
			}
		}

		/// <summary>
		/// Reads the stats file for one mode, or creates and writes a blank one. Only the field for
		/// that mode is replaced.
		/// </summary>
		public void LoadStats(GameMode mode)
		{
			string fileName = string.Empty;
			LevelStats stats = null;
			GetStatsAndFileName(mode, out fileName, out stats);
			if (string.IsNullOrEmpty(fileName))
			{
				Debug.LogError("LoadStats. Didn't find a file for the GameMode: " + mode);
				return;
			}
			
			// The stats found by GetStatsAndFileName are discarded; only the file name is used
			// from that call.
			stats = LoadFromFile<LevelStats>(fileName, _usePersistentPath);
			if (stats == null)
			{
				stats = Activator.CreateInstance(typeof(LevelStats)) as LevelStats;
				SaveToFile(fileName, stats, _usePersistentPath);
				Debug.Log("Created blank LevelStats file for " + fileName + " usePresistentDataPath " + _usePersistentPath);
			}

			// Each line keeps its old value unless it is the field for the requested mode.
			StoryStats = (mode == GameMode.StoryMode) ? stats : StoryStats;
			ChallengeStats = (mode == GameMode.ChallengeMode) ? stats : ChallengeStats;
			SpeedRunStats = (mode == GameMode.SpeedrunMode) ? stats : SpeedRunStats;
		}

		#region SERIALIZATION

		//0.9.3: from androidStudio build: had to use this try catch, since the apk was installed on a google drive, so the input was not allowed
		//make the data persistent or try again with default persistentDataPath
		void SaveToFile<T>(string fileName, T data, bool usePersistentDataPath) where T : class
		{
			// Only UnauthorizedAccessException is caught here; any other failure from the changer
			// reaches the caller.
			try
			{
				_platformSaveChanger.WriteFile(fileName, data, usePersistentDataPath);
			}
			catch (UnauthorizedAccessException)
			{
				// The retry happens only while the shared flag is still false. Once it is true, an
				// access failure is dropped with nothing logged and no data written.
				if (_usePersistentPath == false)
				{
					//swap to default persistentDataPath
					_usePersistentPath = true;

					try
					{
						// The retry reads the field, not the parameter. The switch to true is
						// permanent, so every later load and save uses the persistent path.
						_platformSaveChanger.WriteFile(fileName, data, _usePersistentPath);
					}
					catch (UnauthorizedAccessException e)
					{
						//no other location found 
						string exc = name + " WriteFile presistentPath swapped still ";
						exc += e.Message + " can't do anything! =[ ";
						exc += "Stack " + e.StackTrace;
						Debug.LogError(exc);
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the file cannot be read. Callers treat null as missing data and write
		/// a blank replacement.
		/// </summary>
		T LoadFromFile<T>(string fileName, bool usePersistentDataPath) where T : class
		{
			// For these class types this is null, and it is what the method returns if both
			// attempts fail.
			T data = default(T);

			try
			{
				data = _platformSaveChanger.ReadFile<T>(fileName, usePersistentDataPath);
			}
			catch (UnauthorizedAccessException)
			{
				/*
				 * Couldn't write or read file with selected persitentDataPath log
				 * retry with default persitentDataPath
				 */
				if (_usePersistentPath == false)
				{
					//swap to default persistentDataPath
					_usePersistentPath = true;

					try
					{
						// On success here the flag stays true, so later saves go to the same
						// location this read came from.
						data = _platformSaveChanger.ReadFile<T>(fileName, _usePersistentPath);
					}
					catch (UnauthorizedAccessException e)
					{
						//no other location found 
						string exc = name + " ReadFile presistentPath swapped still ";
						exc += e.Message + " can't do anything! =[ ";
						exc += "Stack " + e.StackTrace;
						Debug.LogError(exc);
					}
				}
			}
			return data;
		}


        /// <summary>
        /// Sets the first level of Worlds[0] to unlocked by indexer, overwriting any state it had,
        /// including complete. Worlds[0] must have at least one level.
        /// </summary>
        void ValidateSave(LevelProgress progression)
        {
            //check if the initial level is unlocked, if not unlock it
            var firstLevelName = Bootstraper.Instance.WorldOrder.Worlds[0].Levels[0].LevelName;
            progression.allLevels[firstLevelName] = LevelState.unlocked;
        }

        #endregion

        #region LANGUAGE

        void UpdateLanguage(Settings settings)
        {
            // The language is read from the Settings field, not from the parameter. Callers pass
            // that same object, so the result is the same.
            Localization.Localization.Instance.currentLangKey = Settings.language;
            Localization.Localization.Instance.UpdateLocalization();
            // The main menu is refreshed only when one exists, for example not during a level.
            if (Bootstraper.Instance.MainMenu)
            {
                Bootstraper.Instance.MainMenu.UpdateSideTexts();
            }
        }

        #endregion


        #region for Admin


        /// <summary>
        /// Reads the debug keys each frame; it is called only from Update. Most keys change the
        /// progression in memory only, and O writes the story progress to its file.
        /// </summary>
        void CheckCheats()
        {
            if (Input.GetKeyDown(KeyCode.U))
                StoryProgression = UnlockAllLevels(StoryProgression);
            if (Input.GetKeyDown(KeyCode.C))
                StoryProgression = CompleteAllLevels(StoryProgression);
            if (Input.GetKeyDown(KeyCode.T) && StoryProgression.allLevelsPlayMode != null)
            {
                foreach (var levelName in StoryProgression.allLevelsPlayMode.Keys.ToList())
                {
                    StoryProgression.allLevelsPlayMode[levelName] = PlayerMode.TwinStickMode;
                }
            } 
            if (Input.GetKeyDown(KeyCode.R) && StoryProgression.allLevelsPlayMode != null)
            {
                foreach (var levelName in StoryProgression.allLevelsPlayMode.Keys.ToList())
                {
                    StoryProgression.allLevelsPlayMode[levelName] = PlayerMode.TwoPlayers;
                }
            }
            if (Input.GetKeyDown(KeyCode.Z) && StoryProgression.allLevelsPlayMode != null)
            {
                foreach (var levelName in StoryProgression.allLevelsPlayMode.Keys.ToList())
                {
                    StoryProgression.allLevelsPlayMode[levelName] = PlayerMode.Both;
                }
            }
			// C was already tested above, so one press both completes every story level and
			// unlocks every challenge level in the same frame.
			if (Input.GetKeyDown(KeyCode.C))
                ChallengeProgression = UnlockAllLevels(ChallengeProgression);
			if (Input.GetKeyDown(KeyCode.I))
			{
				Debug.Log("CreateBlank");
				ResetStoryProgression();
			}
			if (Input.GetKeyDown(KeyCode.O))
			{
				Debug.Log("SaveStoryProgressToFile");
				SaveStoryProgressToFile();
			}
            if (Input.GetKeyDown(KeyCode.L))
            {
                StartCoroutine(ApplySettings());
            }
            
            //MainMenu cheat key to unlock one world
			if (Bootstraper.Instance.WorldOrder.IsMainMenuScene)
			{
                // Each number key needs the matching world to exist. The else-if chain unlocks at
                // most one world per frame.
                int worldCount = Bootstraper.Instance.WorldOrder.Worlds.Count;
				if (Input.GetKeyUp(KeyCode.Alpha1) && worldCount > 0)
				{
					StoryProgression = UnlockAllLevelsFromWorld(Bootstraper.Instance.WorldOrder.Worlds[0], StoryProgression);
				}
				else if (Input.GetKeyUp(KeyCode.Alpha2) && worldCount > 1)
				{
					StoryProgression = UnlockAllLevelsFromWorld(Bootstraper.Instance.WorldOrder.Worlds[1], StoryProgression);
				}
				else if (Input.GetKeyUp(KeyCode.Alpha3) && worldCount > 2)
				{
					StoryProgression = UnlockAllLevelsFromWorld(Bootstraper.Instance.WorldOrder.Worlds[2], StoryProgression);
				}
				else if (Input.GetKeyUp(KeyCode.Alpha4) && worldCount > 3)
				{
					StoryProgression = UnlockAllLevelsFromWorld(Bootstraper.Instance.WorldOrder.Worlds[3], StoryProgression);
				}
                else if (Input.GetKeyUp(KeyCode.Alpha5) && worldCount > 4)
                {
                    StoryProgression = UnlockAllLevelsFromWorld(Bootstraper.Instance.WorldOrder.Worlds[4], StoryProgression);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// Field initializers give the defaults that a first start writes out. The public fields are
    /// what gets stored in the settings file.
    /// </summary>
    [Serializable]
    public class Settings
    {
        /// <summary>
        /// 0 by 0 means no resolution has been chosen; ApplySettings then adopts the current screen
        /// resolution.
        /// </summary>
        public int resolutionX;
        public int resolutionY;

        public float masterVolume = 1.0f; //former default audio 0.6
        /// <summary>
        /// These scale values are truncated to int and turned into decibels by GetDBValue before
        /// they reach the mixer.
        /// </summary>
        public float sfxVolume = 8f;
        public float musicVolume = 8f;

	    public string language = "English";
		/// <summary>
		/// Applied to Application.targetFrameRate on every ApplySettings call.
		/// </summary>
		public int targetFPS = 60; //former default 900

        /// <summary>
        /// Stored as an int and cast to PlayerMode, so it must match one of that enum's values.
        /// </summary>
        public int controlSheme;
        
        /// <summary>
        /// This goes up by one in each Start and reaches the file through the save at the end of
        /// ApplySettings.
        /// </summary>
        public long startUps;
        
        /// <summary>
        /// For a first start this is set to the current version, so CheckVersionMigration finds
        /// nothing newer and no migration runs.
        /// </summary>
        public string version;
        public bool verisonMigrated;
        
        public bool fullscreen = true;
    }

}
