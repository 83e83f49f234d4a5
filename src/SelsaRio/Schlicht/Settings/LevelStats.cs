/*
 * Keeps a list of level runs and the index of the best one. AddRun appends a run and updates that
 * index. CopyRuns replays another set's runs through AddRun, and Remove uses it to rebuild the
 * best index after deleting a run.
 */
using SelsaRio.Schlicht.Menu;
using System.Collections.Generic;

namespace SelsaRio.Schlicht.Settings
{
    [System.Serializable]
    public class LevelRun
    {
        public string LevelName = string.Empty;
        /// <summary>
        /// AddRun lets a run compete for best only while this stays -1.
        /// </summary>
        public int PlayerDeath = -1;
        public float Time;
        public float TimeInW;
        public float TimeInB;
        public bool WasPlayerReset;
        public bool WasPlayerQuit;
        public PlayerMode PlayerMode;
    }

    [System.Serializable]
    public class LevelStats
    {
        /// <summary>
        /// -1 means no run has qualified yet, and GetBestRun then returns null.
        /// </summary>
        public int bestRunId = -1;
        public List<LevelRun> allRuns = new List<LevelRun>();

        public void CopyRuns(LevelStats otherStats)
        {
            foreach (var run in otherStats.allRuns)
            {
                // Each run is rebuilt as a new object and judged against this set's current best.
                AddRun(run.LevelName, run.Time, run.TimeInW, run.TimeInB, run.PlayerDeath, run.WasPlayerReset, run.WasPlayerQuit, run.PlayerMode);
            }
        }

        public void AddRun(string levelName, float time, float timeInW, float timeInB, int playerDeath, bool wasPlayerReset, bool wasPlayerQuit, PlayerMode playerMode)
        {
            var newRun = new LevelRun() { LevelName = levelName, Time = time, TimeInW = timeInW, TimeInB = timeInB, PlayerDeath = playerDeath, WasPlayerReset = wasPlayerReset, WasPlayerQuit = wasPlayerQuit, PlayerMode = playerMode };
            allRuns.Add(newRun);

            // Reset or death runs are stored but never become best; the quit flag is not checked.
            if(newRun.WasPlayerReset || newRun.PlayerDeath != -1)
            {
                return;
            }

            if (bestRunId == -1)
            {   // The first run counts as the best run
                bestRunId = allRuns.IndexOf(newRun);
            }
            else
            {
                var prevBestRun = allRuns[bestRunId];
                // With <=, a later tie wins. For example, after times 12.0 and then 10.5 with a
                // death, a clean 10.5 becomes best at index 2.
                if (newRun.Time <= prevBestRun.Time)
                {   // Update the best run if the time is less than or equal to the previous best run
                    bestRunId = allRuns.IndexOf(newRun);
                }
            }
        }

        public void Remove(string lvlName)
        {
            LevelRun toRemove = null;
            foreach (var run in allRuns)
            {
                if (run.LevelName == lvlName)
                {
                    toRemove = run;
                    break;
                }
            }
            if (toRemove != null)
            {
                allRuns.Remove(toRemove);
                // The best run is kept by index, so it is chosen again from the runs left.
                var left = new LevelStats { allRuns = allRuns };
                // Reset gives allRuns a new list, so left still holds the old one and CopyRuns
                // never adds to the list it reads.
                Reset();
                CopyRuns(left);
            }
        }

        public LevelRun GetBestRun()
        {
            if (bestRunId >= 0)
            {
                return allRuns[bestRunId];
            }
            return null;
        }

        public void Reset()
        {
            bestRunId = -1;
            allRuns = new List<LevelRun>();
        }
    }
}
