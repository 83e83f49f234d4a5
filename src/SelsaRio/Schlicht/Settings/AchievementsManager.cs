/*
 * Tracks gameplay events and unlocks platform achievements through
 * Bootstraper.Instance.PlatformChanger. Other code reports level starts and finishes, deaths,
 * transfers, touches and cube spawns through public methods, and FixedUpdate advances two timed
 * counters every physics step while their flags are set. Per-level counters build up during a
 * level and are cleared when LevelFinishedAchievements runs; timer counts carry over. Two
 * coroutines scan saved story runs and play modes to award the fast-run and solo or team
 * achievements. Most entry points catch exceptions and log warnings instead of passing them on.
 */
using SelsaRio.Schlicht.Menu;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SelsaRio.Schlicht.Settings
{
    public class AchievementsManager : MonoBehaviour
    {
        /// <summary>
        /// Color Blind 
        /// </summary>
        [Range(0, 50)]
        public float touchTimeForAchievement = 10f; //the time for player have to touch a color changer

        /// <summary>
        /// Cleared by CheckCountingAchievement once Lovers is achieved or the platform has no
        /// achievement list, and never set again, so touch counting then stays off.
        /// </summary>
        private bool checkTouchTime = true;
        /// <summary>
        /// Adds one fixed time step per UpdateTouchTime call and is cleared at level end.
        /// </summary>
        private float touchTime;
        /// <summary>
        /// Bored Sensei
        /// </summary>
        [Header("Bored Sensei Achievement")]
        public bool CountChallengeTime = false;
        /// <summary>
        /// Seconds counted while CountChallengeTime is on and the game is not paused; it is set
        /// back to 0 after an unlock, and level completion does not clear it.
        /// </summary>
        public float BoredSenseiCount;

        public float BoredSenseiTime = 300;

        [Header("SoQuickInDeath Achievement")]
        public float quickDeathTime = 3f;

        /// <summary>
        /// Starbuck
        /// </summary>
        [Header("A_07_Starbuck Achievement")]
        public int spawnedCubesForAchivement = 20; //number of cubes that have to spawn
        /// <summary>
        /// Air Snapper
        /// </summary>
        [Header("A_06_Air_Snapper Achievement")]
        public float transferAmountForAchievement = 1000;
        /// <summary>
        /// Sum of the UpdateTransferAmount arguments since the last level completion.
        /// </summary>
        private float transferAmount;
        /// <summary>
        /// Runner
        /// </summary>
        [Header("A_03_Runner Achievement")]
        [SerializeField]
        public float totalPlayTimeNeeded = 4500f;//75 min;

        /// <summary>
        /// Memory
        /// </summary>
        [Header("Short-term Memory Achievement")]
        public bool CountTimeToMechanic = false;

        /// <summary>
        /// Seconds that MemoryCount has to reach for A_23_Memory.
        /// </summary>
        public float MemoryTime = 30f;

        /// <summary>
        /// Millstone
        /// </summary>
        private int blackDeaths;
        /// <summary>
        /// Deaths counted per colour since the last level completion; PlayerDies uses their ratio
        /// for Millstone.
        /// </summary>
        private int whiteDeaths;
        /// <summary>
        /// No Dying
        /// </summary>
        private int deathCountPerLevel;

        /// <summary>
        /// While true, Count adds nothing but still compares, so a counter already at its target
        /// can still unlock.
        /// </summary>
        public bool isPaused = false;

        public void LevelReachedAchievements(string levelSceneName)
        {
            // Only the one named scene unlocks anything here; every other scene name does nothing.
            switch (levelSceneName)
            {
                case "L_612_N_Boss_Center_Death_Door_3":
                    UnlockAchievement(Achievement.A_19_Kindergarten);
                    break;
                default:
                    break;
            }
        }

        public void CheckTimingLevelAchievementActivation()
        {
            try
            {
                var worldOrder = Bootstraper.Instance.WorldOrder;
                WorldModel currentWorldInWorldOrder = worldOrder.GetCurrentWorld();
                if (currentWorldInWorldOrder == null)
                {
                    // Returns without changing CountTimeToMechanic when there is no current world.
                    return;
                }
                string currentLevelName = worldOrder.GetCurrentLevelName();
                string prevLevelName = currentWorldInWorldOrder.GetPreviousLevel(currentLevelName);

                // The Memory timer is armed from zero only when the level before the current one
                // is one of these two story scenes; any other case stops it but keeps MemoryCount.
                switch (prevLevelName)
                {
                    case "Story_W2_Mitro":
                    case "Story_W3_Intro":
                        CountTimeToMechanic = true;
                        MemoryCount = 0;
                        break;
                    default:
                        CountTimeToMechanic = false;
                        break;
                }


            }
            catch (Exception e)
            {
                Debug.LogWarning("CheckTimingLevelAchievementActivation Error Msg: " + e.Message + " Src: " + e.Source + " StackTrace: " + e.StackTrace);
            }
        }

        public void LevelFinishedAchievements(string levelSceneName)
        {
            try
            {
                switch (levelSceneName)
                {
                    //story
                    case "Story_W2_Intro":
                        UnlockAchievement(Achievement.A_10_World1);
                        break;
                    case "Story_W2_Outro":
                        UnlockAchievement(Achievement.A_11_World2);
                        break;
                    case "Story_W3_Outro":
                        UnlockAchievement(Achievement.A_12_World3);
                        break;
                    case "Story_W4_Outro":
                        UnlockAchievement(Achievement.A_13_World4);
                        break;
                    case "Story_W5_Outro_B":
                        UnlockAchievement(Achievement.A_14_Boss);
                        // The boss outro also starts the run-time scan, which checks all saved
                        // story runs over the next frames.
                        CheckFullGameTimeAchievement();
                        break;

                    //komode
                    case "L_105b_C_BarCode":
                    case "L_086_C_TheGreatWall":
                    case "L_091_C_Escort_White":
                    case "L_090_C_Mariachi":
                    case "L_081_C_Desert":
                    case "L_098_C_Renatus":
                        // deathCountPerLevel counts PlayerDies calls since the last reset, so
                        // these levels award Good Friend only after a run with no deaths.
                        if (deathCountPerLevel == 0)
                        {
                            UnlockAchievement(Achievement.A_02_Good_Friend);
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("LevelFinishedAchievements Error Msg: " + e.Message + " Src: " + e.Source + " StackTrace: " + e.StackTrace);
            }

            // Sits outside the try block, so the per-level counters are cleared even when an
            // unlock throws.
            ResetAfterLevelComplete();
        }

        private void CheckFullGameTimeAchievement()
        {
            StartCoroutine(CheckTotalTimeAchievement());
        }

        /// <summary>
        /// Sums the Time of every entry in allRuns, waiting one frame per entry. ToArray takes a
        /// copy, so changes to the list during those frames do not break the loop. With at least as
        /// many runs as levels, a total below totalPlayTimeNeeded unlocks Runner: for example, 60
        /// runs of 70 s give 4200, which is under 4500.
        /// </summary>
        IEnumerator CheckTotalTimeAchievement()
        {
            var wait = new WaitForEndOfFrame();

            LevelStats allStoryStats = Bootstraper.Instance.SaveManager.StoryStats;
            int levelCount = Bootstraper.Instance.WorldOrder.GetLevelAmount();
            float fullRunTime = 0f;
            int runCount = 0;

            foreach (LevelRun run in allStoryStats.allRuns.ToArray())
            {
                fullRunTime += run.Time;
                runCount++;
                yield return wait;
            }

            if (runCount >= levelCount)
            {
                if (fullRunTime < totalPlayTimeNeeded)
                {
                    UnlockAchievement(Achievement.A_03_Runner);
                }
            }
            else
            {
                Debug.LogWarning("CheckTotalTimeAchievement less runs (" + runCount + ") that levels (" + levelCount + ") ");
            }
        }

        public void UpdateTransferAmount(float amount)
        {
            try
            {
                transferAmount += amount;
                // The test is strictly greater, so a total of exactly 1000 does not unlock Air
                // Snapper.
                if (transferAmount > transferAmountForAchievement)
                {
                    UnlockAchievement(Achievement.A_06_Air_Snapper);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("UpdateTransferAmount Error Msg: " + e.Message + " Src: " + e.Source + " StackTrace: " + e.StackTrace);
            }
        }

        public void UpdateTouchTime()
        {
            try
            {
                // Each call adds one fixedDeltaTime no matter how much real time passed: with a
                // step of 0.02 and a target of 10, the 500th call unlocks.
                CheckCountingAchievement(ref checkTouchTime, Achievement.A_04_Lovers, ref touchTime, Time.fixedDeltaTime, touchTimeForAchievement);
            }
            catch (Exception e)
            {
                Debug.LogWarning("UpdateTouchTime Error Msg: " + e.Message + " Src: " + e.Source + " StackTrace: " + e.StackTrace);
            }
        }

        private int spawnedCubes = 0;

        public void UpdateCubeSpawn()
        {
            spawnedCubes++;
            // spawnedCubes is cleared at level end, so the 20 spawns must happen within one level.
            if (spawnedCubes >= spawnedCubesForAchivement)
            {
                UnlockAchievement(Achievement.A_07_Starbuck);
            }
        }

        public void PlayerDies(string levelName, float timeInLevel, int playerDies)
        {
            try
            {
                deathCountPerLevel++;
                // Any value other than the BLACK colour number counts as a white death.
                if (playerDies == (int)Mechanics.SchlichtColor.BLACK)
                {
                    blackDeaths++;
                }
                else
                {
                    whiteDeaths++;
                }
                int deaths = whiteDeaths + blackDeaths;

                // Below six deaths the colour ratio is not checked at all.
                int minForMemory = 6;
                // After at least six deaths, unlocks when one colour has two thirds or more of
                // them: 2 white of 6 is 0.333, which is at or below 0.3334.
                if (deaths >= minForMemory)
                {
                    float memoryCheck = (float)whiteDeaths / deaths;
                    if (memoryCheck <= 0.3334f || memoryCheck >= 0.6666f)
                    {
                        UnlockAchievement(Achievement.A_05_Millstone);
                    }
                }

                //A_18_Not_Easier
                //Abschnitt 8 Schwierigster Level "TeamPlay" nach 3 Versuchen
                //A_16_Kingdomes
                //Abschnitt 22 "B_2_04_SaveThePrincess" Level nach 10 Versuchen
                // A_17_So_Easy
                //"Death_So_Quick" in Level sterben innerhalb 3 sec nach Level start`
                var round = deaths;
                var worldOrder = Bootstraper.Instance.WorldOrder;
                var currentLevelName = worldOrder.GetCurrentLevelName();
                switch (currentLevelName)
                {
                    case "L_048a_T_TeamPlay":
                        if (round >= 3)
                        {
                            UnlockAchievement(Achievement.A_18_Not_Easier);
                        }
                        break;
                    case "L_121f_N_SaveThePrincess":
                        if (round >= 10)
                        {
                            UnlockAchievement(Achievement.A_16_Kingdomes);
                        }
                        break;
                    default:
                        break;
                }

                // Independent of the level and the death count: any death less than quickDeathTime
                // seconds into the level unlocks So_Easy.
                if (timeInLevel < quickDeathTime)
                {
                    UnlockAchievement(Achievement.A_17_So_Easy);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerDies Error Msg: " + e.Message + " Src: " + e.Source + " StackTrace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Leaves the timer counts untouched.
        /// </summary>
        private void ResetAfterLevelComplete()
        {
            // checkTouchTime is not reset here, so Lovers counting stays off once it has been
            // cleared.
            deathCountPerLevel = 0;
            touchTime = 0f;
            transferAmount = 0f;
            spawnedCubes = 0;
            whiteDeaths = 0;
            blackDeaths = 0;
        }

        public void UnlockAchievement(Achievement achievement)
        {
            try
            {
                // PlatformChanger receives every request, and any exception it throws is logged
                // here instead of passed on.
                Bootstraper.Instance.PlatformChanger.UnlockAchievement(achievement);
            }
            catch (Exception e)
            {
                Debug.LogWarning("UnlockAchievement Error Msg: " + e.Message + " Src: " + e.Source + " StackTrace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Limits FixedUpdate warnings to five; it is never cleared, so later failures stay
        /// unlogged.
        /// </summary>
        private int preventTonsOfErrorCount = 0;

        /// <summary>
        /// Both timers share one try block, so an exception in the Bored Sensei check also skips
        /// the Memory check for that step.
        /// </summary>
        private void FixedUpdate()
        {
            try
            {
                CheckCountingAchievement(ref CountChallengeTime, Achievement.A_20_Bored_Sensei, ref BoredSenseiCount, Time.fixedDeltaTime, BoredSenseiTime);
                CheckCountingAchievement(ref CountTimeToMechanic, Achievement.A_23_Memory, ref MemoryCount, Time.fixedDeltaTime, MemoryTime);
            }
            catch (Exception e)
            {
                preventTonsOfErrorCount++;
                if (preventTonsOfErrorCount <= 5)
                {
                    Debug.LogWarning("CheckCountingAchievement Error Msg: " + e.Message + " Src: " + e.Source + " StackTrace: " + e.StackTrace);
                }
            }
        }
        public float MemoryCount;

        /// <summary>
        /// While the flag is set, it asks the platform whether the achievement is already held and
        /// stops checking for good when it is, or when no achievement list exists. Otherwise it
        /// advances the counter, and once the target is reached it unlocks and sets the counter
        /// back to 0. The flag stays on until a later step finds the achievement achieved.
        /// </summary>
        private void CheckCountingAchievement(ref bool hasToBeChecked, Achievement achievement, ref float countTime, float timeStep, float timeToReach)
        {
            if (hasToBeChecked == false)
            {
                return;
            }

            bool stopCheck;
            // A platform without achievements disables the check, so it is not looked up again
            // every step.
            var isAchievementAchieved = IsAchievementAchieved(achievement, out stopCheck);
            if (stopCheck)
            {
                hasToBeChecked = false;
                return;
            }
            if (isAchievementAchieved)
            {
                hasToBeChecked = false;
                return;
            }

            if (Count(ref countTime, timeStep, timeToReach))
            {
                UnlockAchievement(achievement);
                countTime = 0;
            }
        }

        /// <summary>
        /// Returns whether the counter has reached the target: 0.02 steps toward 300 return true on
        /// the 15000th call.
        /// </summary>
        private bool Count(ref float counter, float timeStep, float timeToReach)
        {
            if (isPaused == false)
            {
                counter = counter + timeStep;
            }
            return counter >= timeToReach;
        }

        /// <summary>
        /// A null info with an existing achievement list only returns false, so checking continues;
        /// canNotCheck is set only when the whole list is null.
        /// </summary>
        private bool IsAchievementAchieved(Achievement achievement, out bool canNotCheck)
        {
            canNotCheck = false;
            var info = Bootstraper.Instance.PlatformChanger.GetAchievement(achievement);
            if (info != null)
            {
                return info.Achieved;
            }

            //stop pingpong between check achievement
            canNotCheck = Bootstraper.Instance.PlatformChanger.AllAchievements() == null;

            return false;
        }

        public void CheckSoloAchievement()
        {
            try
            {
                //cannot be performed directly because Pause.OnEnable is triggered after game is resumend
                StartCoroutine(CheckAllStoryRuns());

            }
            catch (Exception e)
            {
                Debug.LogWarning("CheckSoloAchievement Error " + e + " msg: " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Every world index must report completed; the first incomplete world stops the scan
        /// without awarding anything. Then Both counts toward solo and team, TwinStickMode toward
        /// solo only, and TwoPlayers toward team only. For example, Both, TwoPlayers and Both give
        /// team 3 of 3 for Dreamteam and solo 2 of 3, so no Berserker.
        /// </summary>
        IEnumerator CheckAllStoryRuns()
        {
            var wait = new WaitForEndOfFrame();

            var worldOrder = Bootstraper.Instance.WorldOrder;
            var worldModels = worldOrder.Worlds;
            var isUncomplete = false;

            for (int index = 0; index < worldModels.Count; index++)
            {
                var isWorldCompleted = Bootstraper.Instance.SaveManager.CheckForWorldCompleted(index);
                if (isWorldCompleted == false)
                {
                    isUncomplete = true;
                    break;
                }
                yield return wait;
            }

            if (isUncomplete == false)
            {
                LevelProgress storyProgression = Bootstraper.Instance.SaveManager.StoryProgression;

                // A missing play-mode table gets one frame to appear before the second test
                // decides, and it logs a warning if the table is still null.
                if (storyProgression.allLevelsPlayMode == null)
                {
                    yield return null;
                }

                if (storyProgression.allLevelsPlayMode != null)
                {
                    // The values are copied to a list because the loop yields between entries.
                    var lvlPlayMode = (storyProgression.allLevelsPlayMode.Values).ToList();

                    if (lvlPlayMode.Count > 0)
                    {
                        int soloCount = 0;
                        int teamCount = 0;
                        foreach (var value in lvlPlayMode)
                        {
                            if (value == PlayerMode.Both)
                            {
                                soloCount++;
                                teamCount++;
                            }
                            else if (value == PlayerMode.TwinStickMode)
                            {
                                soloCount++;
                            }
                            else if (value == PlayerMode.TwoPlayers)
                            {
                                teamCount++;
                            }
                            yield return wait;
                        }


                        if (teamCount > 0)
                        {
                            // Dreamteam needs every stored level played as TwoPlayers or Both;
                            // Berserker below needs every level played as TwinStickMode or Both.
                            if (teamCount == lvlPlayMode.Count)
                            {
                                Bootstraper.Instance.AchievementsManager.UnlockAchievement(Achievement.A_24_Dreamteam);
                                yield return wait;
                            }
                        }
                        if (soloCount > 0)
                        {
                            if (soloCount == lvlPlayMode.Count)
                            {
                                Bootstraper.Instance.AchievementsManager.UnlockAchievement(Achievement.A_09_Berserker);
                                yield return wait;
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("CheckAllStoryRuns storyProgression.allLevelsPlayMode null!");
                }
            }
        }
    }
}
