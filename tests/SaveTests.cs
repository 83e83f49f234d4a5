/*
 * Boots the game again and again over one save folder, so each later start reads what the one
 * before it wrote, and checks story progress, settings and run statistics after such a round trip.
 * The Start helper builds the bootstrap and lets a test change it before any frame runs. It then
 * steps two frames and hands back the SaveManager, whose methods the tests call directly. Cases
 * cover unlocking and merging play modes, levels added to the world order, one-time migration of
 * older saves by their settings version, settings applied at start, the resolution choice,
 * erasing, and stats per game mode with the best-run rule. Further cases cover exhibition and
 * cheat unlocks, unreadable files replaced by fresh ones, and falling back to the persistent data
 * path.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using InControl;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Settings;
using UnityEngine;
using Xunit;

public class SaveTests : EngineTest
{
    /// <summary>
    /// The first three are story levels that follow each other in the order the tests save them;
    /// after Desert comes W2Intro, and once it is unlocked, world index 1 counts as unlocked.
    /// </summary>
    const string Forest = "L_01_Forest", TeamPlay = "L_048a_T_TeamPlay", Desert = "L_081_C_Desert", W2Intro = "Story_W2_Intro";
    /// <summary>
    /// Save files are looked for here unless the start falls back to
    /// Application.persistentDataPath, as the last test shows.
    /// </summary>
    string SaveDir => Path.Combine(Dir, "DERU_SaveGames");

    /// <summary>A start of the game on the save folder left by earlier starts: boot, then Start and the first ApplySettings.</summary>
    static SaveManager Start(Action build = null, Action<Bootstraper> beforeStart = null)
    {
        var boot = Boot(build);
        // Runs between Boot and the first Step, so changes such as added levels or ExhibitionBuild
        // are in place before the save files are read.
        beforeStart?.Invoke(boot);
        Engine.Step(2);
        return boot.SaveManager;
    }

    /// <summary>
    /// Reads the loaded story state straight from the dictionary, not from the file.
    /// </summary>
    static LevelState State(SaveManager sm, string level) => sm.StoryProgression.allLevels[level];

    [Fact]
    public void ProgressIsSavedAndReadBackByTheNextStart()
    {
        var sm = Start();
        Assert.Equal(LevelState.unlocked, State(sm, Forest));
        Assert.Equal(LevelState.locked, State(sm, TeamPlay));
        Assert.Equal(LevelState.locked, sm.ChallengeProgression.allLevels["C_01_Ring"]);
        // On the first start on an empty folder, the challenge save file is already written.
        Assert.True(File.Exists(Path.Combine(SaveDir, "DERU_Challenge_Saves")));
        Assert.False(sm.CheckForStart());
        Assert.True(sm.CheckForWorldUnlocked(0));
        Assert.False(sm.CheckForWorldUnlocked(1));

        // Set before saving, so every level saved below records TwoPlayers, as checked for Forest
        // further down.
        Bootstraper.Instance.GameplayMode.PlayerMode = PlayerMode.TwoPlayers;
        // Each call marks the first level complete and unlocks the second; only
        // SaveStoryProgressToFile writes this to disk for the next start.
        sm.SaveStoryProgress(Forest, TeamPlay);
        sm.SaveStoryProgress(TeamPlay, Desert);
        sm.SaveStoryProgress(Desert, W2Intro);
        sm.SaveStoryProgressToFile();

        sm = Start();
        Assert.True(sm.IsStoryLevelComplete(Forest));
        Assert.False(sm.IsStoryLevelComplete(W2Intro));
        Assert.True(sm.IsStoryLevelUnlocked(W2Intro));
        // A level not reached yet and a name that is not in the world order both give false rather
        // than an error.
        Assert.False(sm.IsStoryLevelUnlocked("Story_W2_Outro"));
        Assert.False(sm.IsStoryLevelUnlocked("NoSuchLevel"));
        Assert.True(sm.CheckForWorldCompleted(0));
        Assert.False(sm.CheckForWorldCompleted(1));
        Assert.True(sm.CheckForWorldUnlocked(1));
        Assert.Equal(PlayerMode.TwoPlayers, sm.StoryProgression.allLevelsPlayMode[Forest]);
        // W2Intro was only unlocked and never finished, so no play mode was recorded for it.
        Assert.Equal(PlayerMode.None, sm.StoryProgression.allLevelsPlayMode[W2Intro]);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ReplayingALevelKeepsItsStateAndMergesThePlayModes()
    {
        var sm = Start();
        var mode = Bootstraper.Instance.GameplayMode;
        mode.PlayerMode = PlayerMode.TwinStickMode;
        sm.SaveStoryProgress(Forest, TeamPlay);
        sm.SaveStoryProgress(TeamPlay, Desert);
        // Saving Forest again must not lower TeamPlay from complete back to unlocked.
        sm.SaveStoryProgress(Forest, TeamPlay);   // replay: the complete next level stays complete
        Assert.Equal(LevelState.complete, State(sm, TeamPlay));
        Assert.Equal(PlayerMode.TwinStickMode, sm.StoryProgression.allLevelsPlayMode[Forest]);
        mode.PlayerMode = PlayerMode.TwoPlayers;
        sm.SaveStoryProgress(Forest, TeamPlay);
        // A level finished in TwinStickMode and later in TwoPlayers records Both.
        Assert.Equal(PlayerMode.Both, sm.StoryProgression.allLevelsPlayMode[Forest]);
        mode.PlayerMode = PlayerMode.TwinStickMode;
        sm.SaveStoryProgress(Forest, TeamPlay);
        // Once Both, finishing again in a single mode keeps Both.
        Assert.Equal(PlayerMode.Both, sm.StoryProgression.allLevelsPlayMode[Forest]);
    }

    [Fact]
    public void LevelsAddedToTheWorldOrderAfterASaveAreAdded()
    {
        var sm = Start();
        // An empty next name unlocks nothing; the file written holds only the levels that exist at
        // this start.
        sm.SaveStoryProgress("Story_W5_Outro_B", "");
        sm.SaveStoryProgressToFile();

        sm = Start(beforeStart: boot =>
        {
            // These changes come before the file is read, so the loaded progress must gain the
            // missing entries.
            boot.WorldOrder.Worlds[0].Levels.Add(new LevelModel("L_New_Forest"));
            boot.WorldOrder.Worlds.Add(new WorldModel(new[] { "W6_First", "W6_Second" }));
        });
        // The new level in world 0 comes out locked, while the first level of the new world after
        // the completed final level comes out unlocked.
        Assert.Equal(LevelState.locked, State(sm, "L_New_Forest"));
        Assert.Equal(LevelState.unlocked, State(sm, "W6_First"));
        Assert.Equal(LevelState.locked, State(sm, "W6_Second"));
        Assert.Equal(LevelState.complete, State(sm, "Story_W5_Outro_B"));

        // No additions this time: the states of the new levels come from the file the previous
        // start wrote.
        sm = Start();   // the file was written with them
        Assert.Equal(LevelState.unlocked, State(sm, "W6_First"));
    }

    [Fact]
    public void OldSavesAreMigratedOnce()
    {
        // A save of 0.9.1 in the 1.1 format: the last level of world 3 (index) unlocked, no play modes.
        var sm = Start();
        // Builds a save in the older shape: levels set by hand, the play-mode dictionary emptied
        // and the format set to 1.1.
        sm.StoryProgression.allLevels["Story_W4_Outro"] = LevelState.unlocked;
        sm.StoryProgression.allLevels["L_098_C_Renatus"] = LevelState.unlocked;
        sm.StoryProgression.allLevels[Forest] = LevelState.locked;
        sm.StoryProgression.allLevelsPlayMode.Clear();
        sm.StoryProgression.saveFormat = 1.1f;
        sm.SaveStoryProgressToFile();
        // SaveFPS writes the settings, so the old version string reaches the file the next start
        // checks.
        sm.Settings.version = "0.9.1";
        sm.SaveFPS(60);
        Engine.Step();

        sm = Start();
        // Migration raises the format to 1.2 and gives every level key a play-mode entry.
        Assert.Equal(1.2f, sm.StoryProgression.saveFormat);
        Assert.Equal(sm.StoryProgression.allLevels.Keys.OrderBy(k => k), sm.StoryProgression.allLevelsPlayMode.Keys.OrderBy(k => k));
        // The 0.9.1 step unlocks this level and Forest again; the 0.8.1 step does not run for a
        // 0.9.1 save.
        Assert.Equal(LevelState.unlocked, State(sm, "L_612_N_Boss_Center_Death_Door_3"));   // 0.9.1 step
        Assert.Equal(LevelState.unlocked, State(sm, Forest));
        Assert.Equal(LevelState.locked, State(sm, "L_105b_C_BarCode"));   // the 0.8.1 step is older
        // After migrating, the settings take the current version and set verisonMigrated.
        Assert.Equal(TrackedBundleVersion.Current.version, sm.Settings.version);
        Assert.True(sm.Settings.verisonMigrated);

        // Relocking after migration and restarting checks that the step does not run a second
        // time.
        sm.StoryProgression.allLevels["L_612_N_Boss_Center_Death_Door_3"] = LevelState.locked;
        sm.SaveStoryProgressToFile();
        sm = Start();
        Assert.Equal(LevelState.locked, State(sm, "L_612_N_Boss_Center_Death_Door_3"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ASaveOf081RunsBothMigrationSteps()
    {
        var sm = Start();
        // Renatus is complete here rather than unlocked; starting from version 0.8.1, both steps
        // run.
        sm.StoryProgression.allLevels["L_098_C_Renatus"] = LevelState.complete;
        sm.SaveStoryProgressToFile();
        sm.Settings.version = "0.8.1";
        sm.SaveFPS(60);
        Engine.Step();

        sm = Start();
        Assert.Equal(LevelState.unlocked, State(sm, "L_105b_C_BarCode"));
        Assert.Equal(LevelState.unlocked, State(sm, "L_121f_N_SaveThePrincess"));
        // Even with both steps run, this level stays locked, so the 0.9.1 step depends on the
        // saved states and not only on the version.
        Assert.Equal(LevelState.locked, State(sm, "L_612_N_Boss_Center_Death_Door_3"));
    }

    [Fact]
    public void SettingsAreSavedAndAppliedAtTheNextStart()
    {
        var sm = Start();
        var boot = Bootstraper.Instance;
        // startUps counts boots with this settings file: 1 now, 2 after the next start.
        Assert.Equal(1, sm.Settings.startUps);
        Assert.Equal(1920, sm.Settings.resolutionX);
        boot.SfxControl.MainMixer.GetFloat("SfxVolume", out float sfx);
        // The default SFX level is 8, applied to the mixer as that level's dB value.
        Assert.Equal(boot.SfxControl.GetDBValue(8), sfx);

        sm.SaveResolutionSetting(1280, 720);
        sm.SaveFullscrenSetting(false);
        // Stored so that 3.7 yields the same mixer value as 3 at the next start, so the fraction
        // does not reach the mixer.
        sm.SaveSFXSettings(3.7f);
        sm.SaveMusicSettings(5);
        sm.SaveLanguageSettings("Deutsch");
        sm.SaveControlSheme((int)PlayerMode.TwoPlayers);
        sm.SaveFPS(30);
        Engine.Step();
        // The frame rate takes effect within one stepped frame, without a restart.
        Assert.Equal(30, Application.targetFrameRate);

        sm = Start();
        boot = Bootstraper.Instance;
        Assert.Equal(2, sm.Settings.startUps);
        // The next start applies the saved resolution, window mode, volumes, language and control
        // scheme.
        Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
        boot.SfxControl.MainMixer.GetFloat("SfxVolume", out sfx);
        boot.SfxControl.MainMixer.GetFloat("MusicVolume", out float music);
        Assert.Equal(boot.SfxControl.GetDBValue(3), sfx);
        Assert.Equal(boot.MusicControl.GetDBValue(5), music);
        Assert.Equal("Deutsch", boot.LocalizationManager.currentLangKey);
        Assert.Equal(PlayerMode.TwoPlayers, boot.GameplayMode.PlayerMode);
        Assert.Equal(30, Application.targetFrameRate);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AScreenThatIsNot16To9GetsTheBiggest16To9Resolution()
    {
        // The screen is set inside Boot, before the resolution is chosen; 1366·9 = 12294 but
        // 768·16 = 12288, so it is not 16:9 and 1920×1080 is used.
        var sm = Start(() => Screen.SetResolution(1366, 768, true));
        Assert.Equal((1920, 1080), (sm.Settings.resolutionX, sm.Settings.resolutionY));
        Assert.Equal(1920, Screen.width);
        sm.SaveResolutionSetting(1280, 720);
        Engine.Step();

        // The default test screen is 16:9, so the saved 1280×720 is applied.
        sm = Start();   // a 16:9 screen keeps the saved resolution
        Assert.Equal((1280, 720), (Screen.width, Screen.height));
        // On a screen that is not 16:9, the saved 1280×720 gives way to 1920×1080 again.
        sm = Start(() => Screen.SetResolution(1366, 768, true));
        Assert.Equal((1920, 1080), (Screen.width, Screen.height));
    }

    [Fact]
    public void EraseSaveGivesAFreshProgressFile()
    {
        var sm = Start();
        sm.SaveStoryProgress(Forest, TeamPlay);
        sm.SaveStoryProgressToFile();

        // Resetting changes the loaded state at once and writes a fresh file, which the next start
        // reads with Forest unlocked and no play modes.
        sm.ResetStoryProgression();
        Assert.Equal(LevelState.unlocked, State(sm, Forest));
        sm = Start();
        Assert.Equal(LevelState.unlocked, State(sm, Forest));
        Assert.Equal(LevelState.locked, State(sm, TeamPlay));
        Assert.All(sm.StoryProgression.allLevelsPlayMode.Values, m => Assert.Equal(PlayerMode.None, m));
    }

    [Fact]
    public void LevelRunsAreSavedPerGameModeAndReadBack()
    {
        var sm = Start();
        var stats = Bootstraper.Instance.StatsManager;
        // LoadStats picks the mode whose file later runs are saved to; StatsManager gathers new
        // runs in CurrentMemoryStats.
        sm.LoadStats(GameMode.StoryMode);
        stats.StartLevelRun();
        // Moves the start 90 seconds back so the stored Time comes out near 90; the range allows
        // for real time passing.
        stats.RunTimeStart = DateTime.Now.AddSeconds(-90);
        stats.EndLevelRun(Forest, 40, 50, PlayerMode.TwinStickMode);
        stats.TrackLevelFinish(0, Forest, false);
        stats.SaveLevelRuns(GameMode.StoryMode);
        // Saving moves the runs out of memory stats and empties the list.
        Assert.Empty(stats.CurrentMemoryStats.allRuns);

        sm.LoadStats(GameMode.ChallengeMode);
        stats.StartLevelRun();
        // This challenge run is marked as ended by quitting.
        stats.EndLevelRun("C_01_Ring", 1, 2, PlayerMode.TwoPlayers, wasPlayerQuit: true);
        stats.SaveLevelRuns(GameMode.ChallengeMode);

        sm = Start();
        sm.LoadStats(GameMode.StoryMode);
        var run = Assert.Single(sm.StoryStats.allRuns);
        Assert.Equal((Forest, 40f, 50f, -1), (run.LevelName, run.TimeInW, run.TimeInB, run.PlayerDeath));
        Assert.InRange(run.Time, 89.5f, 95f);
        Assert.Same(run, sm.StoryStats.GetBestRun());
        sm.LoadStats(GameMode.ChallengeMode);
        Assert.True(Assert.Single(sm.ChallengeStats.allRuns).WasPlayerQuit);
        // Loading the challenge stats leaves the story stats loaded.
        Assert.Single(sm.StoryStats.allRuns);   // the other mode's stats stay loaded
        sm.LoadStats(GameMode.SpeedrunMode);
        Assert.Empty(sm.SpeedRunStats.allRuns);
        // Achievement checks read StoryStats; the stepped frames check they log no error.
        Bootstraper.Instance.AchievementsManager.LevelFinishedAchievements("Story_W5_Outro_B");   // reads StoryStats
        Engine.Step(3);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheBestRunIsTheFastestWithoutResetOrDeathAndTheLaterOnATie()
    {
        var sm = Start();
        var stats = Bootstraper.Instance.StatsManager;
        sm.LoadStats(GameMode.StoryMode);
        var memory = stats.CurrentMemoryStats;
        // The runs are 20 s clean, 5 s with a WHITE death and 4 s with a reset, so index 0 is the
        // only clean run and becomes best.
        memory.AddRun(Forest, 20, 0, 0, -1, false, false, PlayerMode.TwoPlayers);
        memory.AddRun(Forest, 5, 0, 0, (int)SchlichtColor.WHITE, false, false, PlayerMode.TwoPlayers);
        memory.AddRun(Forest, 4, 0, 0, -1, true, false, PlayerMode.TwoPlayers);
        stats.SaveLevelRuns(GameMode.StoryMode);
        Assert.Equal(0, sm.StoryStats.bestRunId);

        memory = stats.CurrentMemoryStats;
        // A clean 20 s run that ended by quitting ties run 0; it is appended after the three saved
        // runs as index 3, and the later run wins the tie.
        memory.AddRun(Forest, 20, 0, 0, -1, false, true, PlayerMode.TwoPlayers);
        stats.SaveLevelRuns(GameMode.StoryMode);
        Assert.Equal(3, sm.StoryStats.bestRunId);   // appended to the saved runs, a quit counts
        sm = Start();
        sm.LoadStats(GameMode.StoryMode);
        Assert.Equal((4, 3), (sm.StoryStats.allRuns.Count, sm.StoryStats.bestRunId));
        // Removing a run lowers the count from 4 to 3 and the best index from 3 to 2, still
        // pointing at the quit run.
        sm.StoryStats.Remove(Forest);   // a run before the best one goes: the same run stays best
        Assert.Equal((3, 2), (sm.StoryStats.allRuns.Count, sm.StoryStats.bestRunId));
        Assert.True(sm.StoryStats.GetBestRun().WasPlayerQuit);
    }

    [Fact]
    public void AnExhibitionBuildStartsWithEveryLevelUnlocked()
    {
        // Set before the first frames, so the unlocking happens as the progress is loaded.
        var sm = Start(beforeStart: boot => boot.ExhibitionBuild = true);
        Assert.All(sm.StoryProgression.allLevels.Values, s => Assert.Equal(LevelState.unlocked, s));
        Assert.True(sm.IsStoryLevelUnlocked("Story_W5_Outro_B"));
    }

    [Fact]
    public void CheatKeysUnlockAllLevelsOnlyWhenCheatsAreOn()
    {
        var sm = Start();
        var boot = Bootstraper.Instance;
        Engine.Press(KeyCode.U);
        Engine.Step();
        Engine.Release(KeyCode.U);
        // Without CheatsEnabled the U key changes nothing.
        Assert.Equal(LevelState.locked, State(sm, TeamPlay));

        boot.CheatsEnabled = true;
        // A frame passes after enabling cheats, before the key goes down.
        Engine.Step();
        Engine.Press(KeyCode.U);
        Engine.Step();
        Engine.Release(KeyCode.U);
        Assert.All(sm.StoryProgression.allLevels.Values, s => Assert.Equal(LevelState.unlocked, s));

        sm = Start();
        // In a testing build, holding the left trigger and both bumpers on a pad for two frames
        // unlocks levels as well.
        Bootstraper.Instance.TestingBuild = true;
        var pad = new NativeInputDevice("Pad");
        InputManager.AttachDevice(pad);
        pad.GetControl(InputControlType.LeftTrigger).SetValue(1f);
        pad.GetControl(InputControlType.LeftBumper).SetValue(1f);
        pad.GetControl(InputControlType.RightBumper).SetValue(1f);
        Engine.Step(2);
        Assert.Equal(LevelState.unlocked, State(sm, TeamPlay));
    }

    /// <summary>A type no save file holds: it counts how often the formatter builds one.</summary>
    [Serializable]
    class NotASave
    {
        /// <summary>
        /// Static, so the count spans every start in a test; it stays 0 unless the formatter
        /// completes an object.
        /// </summary>
        public static int Built;
        /// <summary>
        /// Runs only after the formatter has built a NotASave and filled it.
        /// </summary>
        [OnDeserialized] void Done(StreamingContext context) => Built++;
    }

    [Fact]
    public void UnreadableSaveFilesAreReplacedByFreshOnes()
    {
        Directory.CreateDirectory(SaveDir);
        // The same bytes go into three save files, none of which can be read as a save.
        foreach (var f in new[] { "DERU_Story_Saves", "DERU_Settings", "DERU_Story_Stats" })
            File.WriteAllBytes(Path.Combine(SaveDir, f), new byte[] { 0, 1, 2, 3, 0xFF, 0x42, 7, 7 });

        var sm = Start();
        sm.LoadStats(GameMode.StoryMode);
        // Each unreadable file is replaced by a fresh default without an error being logged.
        Assert.Equal(LevelState.unlocked, State(sm, Forest));
        Assert.Equal(1, sm.Settings.startUps);
        Assert.Empty(sm.StoryStats.allRuns);
        Assert.Empty(Engine.Errors);

        sm = Start();
        // The replaced settings file is read normally at the next start.
        Assert.Equal(2, sm.Settings.startUps);

        // A settings file holding another type is refused before any object of that type is built.
        using (var file = File.Create(Path.Combine(SaveDir, "DERU_Settings")))
            new BinaryFormatter().Serialize(file, new NotASave());
        sm = Start();
        // The count stays 0, so no object was built from the file, and fresh settings begin again
        // at one start-up.
        Assert.Equal(0, NotASave.Built);
        Assert.Equal(1, sm.Settings.startUps);

        // A new settings file beside a finished story is of this version: no old migration undoes a level.
        sm.StoryProgression = sm.CompleteAllLevels(sm.StoryProgression);
        sm.SaveStoryProgressToFile();
        File.WriteAllBytes(Path.Combine(SaveDir, "DERU_Settings"), new byte[] { 0, 1, 2, 3 });
        sm = Start();
        // The fresh settings carry the current version, so no migration step relocks any of the
        // completed levels.
        Assert.All(sm.StoryProgression.allLevels.Values, s => Assert.Equal(LevelState.complete, s));
    }

    [Fact]
    public void AFolderThatCannotBeWrittenSwitchesToThePersistentDataPath()
    {
        // A directory in the place of the progress file: creating the file is refused.
        Directory.CreateDirectory(Path.Combine(SaveDir, "DERU_Story_Saves"));
        // Unable to write the progress file, the start writes its files under the persistent data
        // path and records the switch in PlayerPrefs.
        var sm = Start();
        string persistent = Path.Combine(Application.persistentDataPath, "DERU_SaveGames");
        Assert.True(File.Exists(Path.Combine(persistent, "DERU_Story_Saves")));
        Assert.True(File.Exists(Path.Combine(persistent, "DERU_Settings")));
        Assert.Equal(1, PlayerPrefs.GetInt("usePresistentDataPath"));
        sm.SaveStoryProgress(Forest, TeamPlay);
        sm.SaveStoryProgressToFile();
        Bootstraper.Instance.StatsManager.CurrentMemoryStats.AddRun(Forest, 9, 0, 0, -1, false, false, PlayerMode.TwoPlayers);
        sm.LoadStats(GameMode.StoryMode);
        // Progress and stats saved after the switch also go to the persistent path.
        Bootstraper.Instance.StatsManager.SaveLevelRuns(GameMode.StoryMode);

        // PlayerPrefs outlive the start; here they are kept by hand.
        sm = Start(() => PlayerPrefs.SetInt("usePresistentDataPath", 1));
        // With the flag set, the next start reads progress, settings and stats from the persistent
        // path.
        Assert.True(sm.IsStoryLevelComplete(Forest));
        Assert.Equal(2, sm.Settings.startUps);
        sm.LoadStats(GameMode.StoryMode);
        Assert.Single(sm.StoryStats.allRuns);
    }
}
