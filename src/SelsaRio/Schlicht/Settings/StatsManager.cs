using GameAnalyticsSDK;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Mechanics;
using System;
using UnityEngine;

namespace SelsaRio.Schlicht.Settings
{
    /// <summary>
    /// Records level attempts in memory, reports progress and per-run design events to
    /// GameAnalytics, and hands the buffered runs to the save manager.
    /// </summary>
    public class StatsManager : MonoBehaviour
    {
        /// <summary>
        /// the current statistics of this session(since last time we saved this data to the disk)
        /// </summary>
        public LevelStats CurrentMemoryStats = new LevelStats();

        /// <summary>
        /// Wall-clock start of the current attempt; EndLevelRun measures elapsed seconds from it,
        /// so StartLevelRun must be called before every attempt.
        /// </summary>
        public DateTime RunTimeStart;
        public DateTime RunTimeFinished;

        private WorldOrder worldOrder;

        /// <summary>
        /// Start tracking a level start event
        /// </summary>
        public void TrackLevelStart()
        {
            //log new start
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, worldOrder.GetCurrentWorldNumber().ToString(), worldOrder.GetCurrentLevelName());
        }

        /// <summary>
        /// start tracking run data
        /// </summary>
        public void StartLevelRun()
        {
            RunTimeStart = DateTime.Now; 
            // MinValue marks the attempt as still running until EndLevelRun stamps the real finish
            // time.
            RunTimeFinished = DateTime.MinValue;
        }

        /// <summary>
        /// Determines when a level is finished and adds it to the rundata
        /// </summary>
        /// <param name="levelName"></param>
        /// <param name="whiteStreamTime"></param>
        /// <param name="blackStreamTime"></param>
        /// <param name="whichPlayerDied"></param>
        /// <param name="wasPlayerReset"></param>
        /// <param name="wasPlayerQuit"></param>
        /// <param name="playerMode"></param>
        public void EndLevelRun(string levelName, float whiteStreamTime, float blackStreamTime, PlayerMode playerMode, SchlichtColor whichPlayerDied = SchlichtColor.OTHER, bool wasPlayerReset = false, bool wasPlayerQuit = false)
        {
            RunTimeFinished = DateTime.Now;

            // Elapsed wall-clock seconds, e.g. a start at 12:00:00 and an end at 12:01:30.5 give
            // 90.5. A missing StartLevelRun leaves RunTimeStart at MinValue and yields a huge
            // value.
            float timeSpend = (float)RunTimeFinished.Subtract(RunTimeStart).TotalSeconds;
            // The death colour is stored as its int value; TrackLevelRun reads -1 as "no death",
            // so SchlichtColor.OTHER is expected to map to -1.
            CurrentMemoryStats.AddRun(levelName, timeSpend, whiteStreamTime, blackStreamTime, (int)whichPlayerDied, wasPlayerReset, wasPlayerQuit, playerMode);

            //Add death to Achievements if it was an actual death and not a reset or quit
            if(!wasPlayerQuit && !wasPlayerReset && whichPlayerDied != SchlichtColor.OTHER)
                Bootstraper.Instance.AchievementsManager.PlayerDies(levelName, timeSpend, (int)whichPlayerDied);
        }

        /// <summary>
        /// Finishes up tracking for a level and tracks level execution events in GameAnalytics
        /// </summary>
        /// <param name="worldNumber"></param>
        /// <param name="levelName"></param>
        /// <param name="leaveLevelToMenu"></param>
        public void TrackLevelFinish(int worldNumber, string levelName, bool leaveLevelToMenu)
        {
            string worldNumberText = worldNumber.ToString();

            //check if the player finishes through main menu or next level
            if (leaveLevelToMenu)
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, worldNumberText, levelName);
            else
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, worldNumberText, levelName);

            // Every buffered run is sent again on each finish until SaveLevelRuns clears the
            // buffer, so SaveLevelRuns should follow this call.
            foreach (var run in CurrentMemoryStats.allRuns)
            {
                TrackLevelRun(run);
            }
        }

        /// <summary>
        /// retrieves existing rundata and saves the current stats in the save file
        /// </summary>
        /// <param name="mode"></param>
        public void SaveLevelRuns(GameMode mode)
        {
            SaveManager.Instance.SaveLevelStats(mode, CurrentMemoryStats);
            // Cleared only after the save call, so the runs are written before the buffer is
            // emptied.
            CurrentMemoryStats.Reset();
        }

        /// <summary>
        /// log a run in GameAnalytics
        /// </summary>
        private void TrackLevelRun(LevelRun run)
        {
            //send totaltime
            GameAnalytics.NewDesignEvent(run.LevelName + ":totalTime", run.Time);

            // The order matters: reset and quit take precedence over death, and stream times are
            // sent only for a run with none of the three.
            if (run.WasPlayerReset)
                GameAnalytics.NewDesignEvent(run.LevelName + ":WasPlayerReset");
            else if (run.WasPlayerQuit)
                GameAnalytics.NewDesignEvent(run.LevelName + ":WasPlayerQuit");
            else if (run.PlayerDeath == -1)
            {
                //also send the individual streaming stats, if the player completed the level
                GameAnalytics.NewDesignEvent(run.LevelName + ":whiteTime", run.TimeInW);
                GameAnalytics.NewDesignEvent(run.LevelName + ":blackTime", run.TimeInB);
            }
            else
                GameAnalytics.NewDesignEvent(run.LevelName + ":death", run.PlayerDeath);
        }

        // Use this for initialization
        private void Start()
        {
            // Cached in Start, so TrackLevelStart throws if called before this component has
            // started.
            worldOrder = Bootstraper.Instance.WorldOrder;
        }
    }
}
