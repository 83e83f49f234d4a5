/*
 * Tests the achievement, stats and Steam code by booting the game through EngineTest, stepping
 * engine frames and checking which achievements the Steam stub reports as stored. Start writes the
 * app id file, boots, records every stored-achievement callback in Stored and steps until the
 * stats arrive. Run and Finish replay the stats and achievement calls the level flow makes, in the
 * order it makes them. AssertStored compares the stored names with the expected ones as sorted
 * lists, so their order does not matter but a second store of the same one fails. TrackingTests
 * captures console output to check what Tracking logs in release and debug builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameAnalyticsSDK;
using SelsaRio.Platform;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Settings;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AchievementTests : EngineTest
{
    /// <summary>The achievements Steam reports as newly stored, in order.</summary>
    protected readonly List<string> Stored = new List<string>();
    protected Bootstraper B;
    protected AchievementsManager Am => B.AchievementsManager;
    protected StatsManager Stats => B.StatsManager;

    /// <summary>Boots with the given Steam app id (and achievements defined on the service) until the stats have arrived.</summary>
    protected void Start(string appId = "2000", int frames = 3, params Achievement[] defined)
    {
        // The app id is written before Boot because it decides the GameID that SteamServices
        // reports (2000 here) and whether the stats are valid (480 is refused).
        File.WriteAllText("steam_appid.txt", appId);
        // The list of achievements on the service is only replaced when some are given. With none,
        // every Achievement value is expected to be found.
        B = Boot(() => { if (defined.Length > 0) SteamUserStats.DefineAchievements(defined.Select(a => a.ToString()).ToArray()); });
        // Each store callback adds a name, so an achievement stored twice would appear twice here
        // and fail AssertStored.
        Callback<UserAchievementStored_t>.Create(e => Stored.Add(e.m_rgchAchievementName));
        // Passing frames = 0 leaves the stats not yet arrived when the test starts acting.
        Engine.Step(frames);
        B.GameplayMode.PlayerMode = PlayerMode.TwinStickMode; // as the menu's control choice sets it
    }

    protected static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        // One frame lets the scene load take effect before the test calls into the managers.
        Engine.Step();
    }

    /// <summary>A run of the current level ending as the level control ends it (a death, or OTHER when finished).</summary>
    protected void Run(SchlichtColor died, float white = 1, float black = 2)
    {
        Stats.StartLevelRun();
        Stats.EndLevelRun(B.WorldOrder.GetCurrentLevelName(), white, black, B.GameplayMode.PlayerMode, died);
    }

    /// <summary>What the level control's FinishingLevel does when the current level is finished (an outro of 0 s).</summary>
    protected void Finish()
    {
        var level = B.WorldOrder.GetCurrentLevelName();
        // OTHER is the colour for a run that ends by finishing the level rather than by a death.
        Run(SchlichtColor.OTHER);
        B.SaveManager.SaveStoryProgress(level, B.WorldOrder.GetNextLevelName());
        Am.LevelFinishedAchievements(level);
        // Lets 1.5 s of engine time pass between the achievement check and the stats calls.
        Engine.RunFor(1.5f);
        Stats.TrackLevelFinish(B.WorldOrder.GetCurrentWorldNumber(), level, false);
        Stats.SaveLevelRuns(B.GameplayMode.GameMode);
        Am.CheckSoloAchievement();
        Engine.Step(2);
    }

    protected void AssertStored(params Achievement[] expected)
    {
        // Two frames first so stores started by the last calls have reported back.
        Engine.Step(2);
        Assert.Equal(expected.Select(a => a.ToString()).OrderBy(n => n), Stored.OrderBy(n => n));
        // Beyond the callbacks, the platform must also report each expected achievement as
        // achieved.
        Assert.All(expected, a => Assert.True(B.PlatformChanger.GetAchievement(a).Achieved));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void RulesUnlockEachEarnedAchievementOnSteamOnce()
    {
        Start();
        Load("L_612_N_Boss_Center_Death_Door_3");
        Am.LevelFinishedAchievements("Story_W2_Intro");
        Am.UpdateTransferAmount(600);
        // The first round stops just short of several counts: 19 cube spawns, 495 touch updates
        // and 600 transferred.
        for (int i = 0; i < 19; i++) Am.UpdateCubeSpawn();
        for (int i = 0; i < 495; i++) Am.UpdateTouchTime();
        AssertStored(Achievement.A_19_Kindergarten, Achievement.A_10_World1);

        // This round crosses those counts (20 spawns, 505 touches, 1200 transferred) and adds two
        // white deaths on the team-play level. The achievements from the first round must not be
        // stored a second time.
        Am.UpdateTransferAmount(600);
        Am.UpdateCubeSpawn();
        for (int i = 0; i < 10; i++) Am.UpdateTouchTime();
        Load("L_048a_T_TeamPlay");
        Run(SchlichtColor.WHITE);
        Run(SchlichtColor.WHITE);
        AssertStored(Achievement.A_19_Kindergarten, Achievement.A_10_World1, Achievement.A_06_Air_Snapper, Achievement.A_07_Starbuck,
            Achievement.A_04_Lovers, Achievement.A_17_So_Easy);

        // Four more white deaths make six in all.
        for (int i = 0; i < 4; i++) Run(SchlichtColor.WHITE);
        AssertStored(Achievement.A_19_Kindergarten, Achievement.A_10_World1, Achievement.A_06_Air_Snapper, Achievement.A_07_Starbuck,
            Achievement.A_04_Lovers, Achievement.A_17_So_Easy, Achievement.A_18_Not_Easier, Achievement.A_05_Millstone);
    }

    [Fact]
    public void TimersCountFixedStepsAfterTheirStoryScenesAndPause()
    {
        Start();
        // Lowered so that the Bored Sensei timer fires after 3 s instead of its normal wait.
        Am.BoredSenseiTime = 3;
        Load("L_091_C_Escort_White");
        Am.CheckTimingLevelAchievementActivation();
        // At 29.9 s nothing has unlocked, and the further 0.2 s crosses 30 s.
        Engine.RunFor(29.9f);
        AssertStored();
        Engine.RunFor(0.2f);
        AssertStored(Achievement.A_23_Memory);

        Load("L_086_C_TheGreatWall");
        Am.CheckTimingLevelAchievementActivation();
        // The Great Wall starts no mechanic timer, so the challenge timer is switched on by hand.
        Assert.False(Am.CountTimeToMechanic);
        Am.CountChallengeTime = true;
        Am.isPaused = true;
        // Five seconds while paused must add nothing to the count.
        Engine.RunFor(5);
        Assert.Equal(0, Am.BoredSenseiCount);
        Am.isPaused = false;
        // 3.1 s unpaused crosses the 3 s set above.
        Engine.RunFor(3.1f);
        AssertStored(Achievement.A_23_Memory, Achievement.A_20_Bored_Sensei);
    }

    [Fact]
    public void FinishingTheStoryChecksWorldsSoloRunsAndTotalTime()
    {
        Start();
        // Every level of every world, in world order.
        var levels = B.WorldOrder.Worlds.SelectMany(w => w.Levels).Select(l => l.LevelName).ToList();
        foreach (var level in levels)
        {
            Load(level);
            // Enough runs that summing them at the last finish outlasts the wait before the runs are saved.
            for (int i = 0; i < 6; i++) Run(i % 2 == 0 ? SchlichtColor.BLACK : SchlichtColor.WHITE);
            Finish();
        }
        // Thirty frames let the delayed run saves finish.
        Engine.Step(30);
        // Each level gives its six runs plus the finishing run from Finish: 7 per level.
        Assert.Equal(levels.Count * 7, B.SaveManager.StoryStats.allRuns.Count);
        AssertStored(Achievement.A_10_World1, Achievement.A_11_World2, Achievement.A_13_World4, Achievement.A_14_Boss, Achievement.A_19_Kindergarten,
            Achievement.A_17_So_Easy, Achievement.A_18_Not_Easier, Achievement.A_09_Berserker, Achievement.A_03_Runner);
    }

    [Fact]
    public void GoodFriendNeedsTheLevelFinishedWithoutDying()
    {
        Start();
        Load("L_081_C_Desert");
        Run(SchlichtColor.WHITE);
        // One white death on the way keeps Good Friend from unlocking.
        Finish();
        AssertStored(Achievement.A_17_So_Easy);
        Load("L_086_C_TheGreatWall");
        // No runs at all before finishing, so no deaths.
        Finish();
        AssertStored(Achievement.A_17_So_Easy, Achievement.A_02_Good_Friend);
    }

    [Fact]
    public void MillstoneTakesTwoThirdsOfTheDeathsInEitherColour()
    {
        Start();
        Load("L_01_Forest");
        // Three black and three white is an even split, which does not unlock Millstone.
        for (int i = 0; i < 6; i++) Run(i % 2 == 0 ? SchlichtColor.BLACK : SchlichtColor.WHITE);
        Finish();
        AssertStored(Achievement.A_17_So_Easy);
        // Four black deaths out of six is two thirds.
        for (int i = 0; i < 6; i++) Run(i < 4 ? SchlichtColor.BLACK : SchlichtColor.WHITE);
        AssertStored(Achievement.A_17_So_Easy, Achievement.A_05_Millstone);
    }

    [Fact]
    public void TimersStartedBeforeTheStatsArriveKeepCountingAndStopWithoutSteam()
    {
        Start(frames: 0);
        Am.BoredSenseiTime = 1;
        Am.CountChallengeTime = true;
        Am.UpdateTouchTime();
        // 1.1 s passes the 1 s timer even though the stats had not arrived when it started.
        Engine.RunFor(1.1f);
        // Together with the call before the wait, this makes 501 touch updates.
        for (int i = 0; i < 500; i++) Am.UpdateTouchTime();
        AssertStored(Achievement.A_20_Bored_Sensei, Achievement.A_04_Lovers);

        B.PlatformChanger = new PlatformDeviceChanger(null); // what Bootstraper makes without the Steam prefab
        Am.CountTimeToMechanic = true;
        // Without Steam the mechanic timer switches itself off on the next step and counts
        // nothing.
        Engine.Step();
        Assert.False(Am.CountTimeToMechanic);
        Assert.Equal(0, Am.MemoryCount);
    }

    [Fact]
    public void SteamServicesLoadTheAppsAchievementsAndStoreUnlocks()
    {
        Start();
        var steam = UnityEngine.Object.FindObjectOfType<SteamServices>();
        Assert.Equal(2000ul, (ulong)steam.GameID);
        // All enum names, in declaration order.
        Assert.Equal(Enum.GetNames(typeof(Achievement)), B.PlatformChanger.AllAchievements().Select(a => a.Name));
        Assert.False(B.PlatformChanger.GetAchievement(Achievement.A_08_Musician).Achieved);
        B.PlatformChanger.UnlockAchievement(Achievement.A_08_Musician);
        AssertStored(Achievement.A_08_Musician);
        Assert.False(B.PlatformChanger.GetAchievement(Achievement.A_09_Berserker).Achieved);
    }

    [Fact]
    public void TheTestAppIsRefusedAndMissingAchievementsLeaveTheOthersFound()
    {
        Start("480");
        Assert.False(UnityEngine.Object.FindObjectOfType<SteamServices>().StatsAreValid);
        Assert.Empty(B.PlatformChanger.AllAchievements());
        Assert.Null(B.PlatformChanger.GetAchievement(Achievement.A_01_Full_Moon));

        // Every achievement except Musician, which makes 23 of the 24.
        var defined = Enum.GetValues<Achievement>().Where(a => a != Achievement.A_08_Musician).ToArray();
        Start("2000", 3, defined);
        Assert.Equal(23, B.PlatformChanger.AllAchievements().Count);
        Assert.Null(B.PlatformChanger.GetAchievement(Achievement.A_08_Musician));
        Assert.Equal(Achievement.A_24_Dreamteam, B.PlatformChanger.GetAchievement(Achievement.A_24_Dreamteam).Id);
        // Unlocking one the service lacks stores nothing and does not keep the next unlock from
        // being stored.
        Am.UnlockAchievement(Achievement.A_08_Musician);
        Am.UnlockAchievement(Achievement.A_09_Berserker);
        AssertStored(Achievement.A_09_Berserker);
    }

    [Fact]
    public void AnalyticsGetTheProgressionAndDesignEventsOfTheRuns()
    {
        Start();
        Load("L_048a_T_TeamPlay");
        Stats.TrackLevelStart();
        Run(SchlichtColor.WHITE);
        Stats.StartLevelRun();
        // A reset run and a quit run each add their own design event after totalTime.
        Stats.EndLevelRun("L_048a_T_TeamPlay", 1, 1, PlayerMode.TwinStickMode, SchlichtColor.OTHER, wasPlayerReset: true);
        Stats.StartLevelRun();
        Stats.EndLevelRun("L_048a_T_TeamPlay", 1, 1, PlayerMode.TwinStickMode, SchlichtColor.OTHER, wasPlayerQuit: true);
        Run(SchlichtColor.OTHER, 5, 6);
        // The run events land between Complete and Fail, so they are sent by SaveLevelRuns and not
        // by EndLevelRun.
        Stats.TrackLevelFinish(0, "L_048a_T_TeamPlay", false);
        Stats.SaveLevelRuns(GameMode.StoryMode);
        Stats.TrackLevelFinish(0, "L_048a_T_TeamPlay", true);
        string L(string e) => "L_048a_T_TeamPlay:" + e;
        Assert.Equal(new[] { "Start:0:L_048a_T_TeamPlay", "Complete:0:L_048a_T_TeamPlay", L("totalTime"), L("death"), L("totalTime"), L("WasPlayerReset"),
            L("totalTime"), L("WasPlayerQuit"), L("totalTime"), L("whiteTime"), L("blackTime"), "Fail:0:L_048a_T_TeamPlay" },
            GameAnalytics.Events.Select(e => e.EventId));
        // Besides the run times, the only valued events are the death (1) and the finished run's
        // white and black times (5 and 6).
        Assert.Equal(new float?[] { 1, 5, 6 }, GameAnalytics.Events.Where(e => e.Value.HasValue && !e.EventId.EndsWith("totalTime")).Select(e => e.Value));
        Assert.All(GameAnalytics.Events.Where(e => e.EventId.EndsWith("totalTime")), e => Assert.InRange(e.Value.Value, 0f, 5f));
        Assert.Empty(Engine.Errors);
    }
}

public class TrackingTests : EngineTest
{
    [Fact]
    public void TrackingLogsNothingInAReleaseAndOnlyThatItIsOffInADebugBuild()
    {
        var log = new StringWriter();
        var console = Console.Out;
        // Console output is captured here and restored in finally, even when an assertion fails.
        Console.SetOut(log);
        try
        {
            var track = Make<Tracking>();
            Make<LogSession>();
            track.Screen("Menu");
            track.Event("Start", "Level", "L_01_Forest", 1);
            // Tracking is on, yet a release build logs nothing.
            Assert.True(track.DoTrack);
            Assert.Equal("", log.ToString());

            // Reset in finally so later tests run as a release build.
            Debug.isDebugBuild = true;
            Make<LogSession>();
            track.Screen("Menu");
            track.Event("Start", "Level", "L_01_Forest", 1);
            Assert.Equal(3, log.ToString().Split('\n').Count(l => l == "Tracking disabled due to EditorMode or Debug-Build"));
            Assert.DoesNotContain("Track:", log.ToString());
        }
        finally
        {
            Debug.isDebugBuild = false;
            Console.SetOut(console);
        }
        Assert.Empty(Engine.Errors);
    }
}
