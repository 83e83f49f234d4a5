/*
 * Connects the game's achievements to Steam. On enable it registers Steam callbacks, and Update
 * keeps asking for the current user stats until Steam accepts the request. The stats-received
 * callback then rebuilds AchievementInfos from the Achievement enum. UnlockAchievement sets and
 * stores an achievement, and a successful store triggers another rebuild through
 * OnUserStatsStored. GetAchievement and AllAchievements only read the cached list, so they return
 * nothing useful until stats have arrived.
 */
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Settings;
using SelsaRio.Schlicht.Steam;
using SelsaRio.Schlicht.Tools;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace SelsaRio.Platform
{
    public class SteamServices : MonoBehaviour, IAchievement
    {
        public CGameID GameID;

        /// <summary>
        /// RequestedStats turns true once RequestCurrentStats accepts the request; StatsAreValid
        /// records whether the last received stats were accepted.
        /// </summary>
        public Boolean RequestedStats;
        public Boolean StatsAreValid;
        public Boolean HasToStoreStats;

        /// <summary>
        /// Kept in fields so the callbacks stay referenced while the component lives.
        /// </summary>
        protected Callback<GameOverlayActivated_t> _GameOverlayActivated;
        protected Callback<UserStatsReceived_t> _UserStatsReceived;
        protected Callback<UserStatsStored_t> _UserStatsStored;
        protected Callback<UserAchievementStored_t> _UserAchievementStored;

        [Header("Will be loaded at runtime via Steam")]
        public List<SelsaRio.Schlicht.Settings.AchievementInfo> AchievementInfos = new List<AchievementInfo>(23);
        void Start()
        {
        }
        void OnEnable()
        {
            if (!SteamManager.Initialized)
                return;
            // Each callback compares its game id with this one before acting.
            GameID = new CGameID(SteamUtils.GetAppID());
            _GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
            _UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            _UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
            _UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
        }

        // Update is called once per frame
        void Update()
        {
            if (!SteamManager.Initialized)
            {
                return;
            }
            if (!RequestedStats)
            {
                // Is Steam loaded? If not we can't get stats.
                if (!SteamManager.Initialized)
                {
                    RequestedStats = true;
                    return;
                }
                // Called every frame until it returns true, so a refused request is retried on the
                // next frame.
                RequestedStats = SteamUserStats.RequestCurrentStats();
            }
        }

        private void OnUserStatsReceived(UserStatsReceived_t pCallback)
        {
            if (!SteamManager.Initialized)
                return;

            // we may get callbacks for other games' stats arriving, ignore them
            if ((ulong)GameID != pCallback.m_nGameID)
                return;

            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                StatsAreValid = true;
                // For game id 480, StatsAreValid is cleared again and the list is not rebuilt.
                if (pCallback.m_nGameID == 480)
                {
                    StatsAreValid = false;
                    return;
                }
                ReloadAchievements();

            }
            else
            {
                Debug.LogWarning("RequestStats - failed, " + pCallback.m_eResult + " GameId "+ pCallback.m_nGameID);
            }
        }
        /// <summary>
        /// Clears and refills AchievementInfos, using each Achievement enum name as the Steam API
        /// name. Names Steam doesn't know are logged and left out, so the list can be shorter than
        /// the enum.
        /// </summary>
        private void ReloadAchievements()
        {
            //data is iniated at enabling with not initiated values, for that we want to set new true values with the gamedata
            AchievementInfos.Clear();
            IEnumerable<Achievement> allAchievements = Enum.GetValues(typeof(Achievement)).Cast<Achievement>();
            bool achieved = false;
            string tempAchievementId = string.Empty;
            string tempDisplayName = string.Empty;
            string tempDescription = string.Empty;
            int tempIconNumber = -1;
            int foundAchievements = 0;
            foreach (Achievement achievement in allAchievements)
            {
                tempAchievementId = achievement.ToString();
                // The return value tells whether Steam knows the name; achieved receives the
                // unlock state.
                bool success = SteamUserStats.GetAchievement(tempAchievementId, out achieved);
                if (success)
                {
                    tempDisplayName = Steamworks.SteamUserStats.GetAchievementDisplayAttribute(tempAchievementId, "name");
                    tempDescription = Steamworks.SteamUserStats.GetAchievementDisplayAttribute(tempAchievementId, "desc");
                    tempIconNumber = Steamworks.SteamUserStats.GetAchievementIcon(tempAchievementId);
                    AchievementInfo info = new AchievementInfo(achievement, tempDisplayName, tempDescription, tempIconNumber, achieved);
                    AchievementInfos.Add(info);
                    if (info.Achieved)
                    {
                        foundAchievements++;
                    }
                }
                else
                {
                    Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + tempAchievementId + "\nIs it registered in the Steam Partner site?");
                }
            }
        }
        private void OnUserStatsStored(UserStatsStored_t pCallback)
        {
            // we may get callbacks for other games' stats arriving, ignore them
            if ((ulong)GameID != pCallback.m_nGameID)
                return;

            // A successful store refreshes the cache, so unlocks made by UnlockAchievement show up
            // in AchievementInfos.
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                ReloadAchievements();
            }
            else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
            {
                // One or more stats we set broke a constraint and got reverted.
            }
            else
            {
                Debug.LogWarning("StoreStats - failed, " + pCallback.m_eResult);
            }
        }

        private void OnAchievementStored(UserAchievementStored_t pCallback)
        {
            // we may get callbacks for other games' stats arriving, ignore them
            if ((ulong)GameID != pCallback.m_nGameID)
                return;

            if (0 == pCallback.m_nMaxProgress)
            {
            }
            else
            {
            }
        }
        void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
        {
            if (pCallback.m_bActive != 0)
            {
                // m_bActive is nonzero when the overlay opens; closing it doesn't unpause here.
                Bootstraper.Instance.MainMenu.StoreOverlayPause();
            }
            else
            {
            }
        }

        public void UnlockAchievement(Achievement achievement)
        {
            String name = achievement.ToString();

            // SetAchievement changes the local state, and StoreStats then sends it to Steam, with
            // the result arriving later in OnUserStatsStored. A failed set still attempts the
            // store.
            bool ret = SteamUserStats.SetAchievement(name);
            if (!ret)
            {
                Debug.LogWarning(name + " couldn't be unlocked");
            }
            ret = SteamUserStats.StoreStats();
            if (!ret)
            {
                Debug.LogWarning("UnlockAchievement SteamUserStats.StoreStats didn't work.");
            }
        }

        public AchievementInfo GetAchievement(Achievement achievement)
        {
            if(AchievementInfos.Count > 0)
            {
                // Find yields null when no entry has this Id.
                return AchievementInfos.Find(info => info.Id == achievement);
            }
            return null;
        }
        public List<AchievementInfo> AllAchievements()
        {
            // Returns the cached list itself, so later reloads clear and refill what callers hold.
            return AchievementInfos;
        }
    }
}
