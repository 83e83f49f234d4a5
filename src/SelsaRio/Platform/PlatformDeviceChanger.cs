/*
 * Exposes platform services behind one IAchievement. Achievement calls go to a SteamServices
 * component taken from a GameObject passed in at construction, and player-control changes go to an
 * IDeviceChanger. Each forwarded call checks its target first. With no target, control calls do
 * nothing, and achievement calls log a warning and return null where a value is expected.
 */
using SelsaRio.Platform;
using SelsaRio.Schlicht.Settings;
using SelsaRio.Schlicht.Steam;
using System.Collections.Generic;
using UnityEngine;
namespace SelsaRio.Platform
{
    public class PlatformDeviceChanger : IAchievement
    {
        private IDeviceChanger DeviceChanger;
        private IAchievement AchievementUnlocker;

        /// <summary>
        /// Unity's bool test on achievementUnlocker is false for a missing or destroyed object. In
        /// that case AchievementUnlocker stays null and every later achievement call takes the
        /// warning path.
        /// </summary>
        public PlatformDeviceChanger(GameObject achievementUnlocker)
        {
            DeviceChanger = null;
            if (achievementUnlocker)
                this.AchievementUnlocker = achievementUnlocker.GetComponent<SteamServices>();
        }
        /// <summary>
        /// Forwards to DeviceChanger when one is set; otherwise the call has no effect.
        /// </summary>
        public void SetTwoPlayerControls()
        {
            if (DeviceChanger != null)
            {
                DeviceChanger.SetTwoPlayerControls();
            }
            else
            {
                
            }
        }

        public void SetOnePlayerControls()
        {
            if (DeviceChanger != null)
            {
                DeviceChanger.SetOnePlayerControls();
            }
            else
            {
               
            }
        }

        public void UnlockAchievement(Achievement achievement)
        {
            if (AchievementUnlocker != null)
            {
                AchievementUnlocker.UnlockAchievement(achievement);
                return;
            }
            Debug.LogWarning("AchievementUnlocker aka SteamSerivces not loaded!");
        }

        public AchievementInfo GetAchievement(Achievement achievement)
        {
            if (AchievementUnlocker != null)
            {
                return AchievementUnlocker.GetAchievement(achievement);
            }
            Debug.LogWarning("AchievementUnlocker aka SteamSerivces not loaded!");
            return null;
        }

        /// <summary>
        /// Returns whatever list the unlocker gives, or null when there is no unlocker, so callers
        /// must handle null.
        /// </summary>
        public List<AchievementInfo> AllAchievements()
        {
            if (AchievementUnlocker != null)
            {
                return AchievementUnlocker.AllAchievements();
            }
            Debug.LogWarning("AchievementUnlocker aka SteamSerivces not loaded!");
            return null;
        }
    }
}
