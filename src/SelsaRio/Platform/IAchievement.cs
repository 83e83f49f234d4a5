/*
 * Contract for unlocking an achievement, fetching one achievement's info, and listing the info for
 * all achievements.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelsaRio.Platform
{
    public interface IAchievement
    {
        void UnlockAchievement(SelsaRio.Schlicht.Settings.Achievement achievement);

        /// <summary>
        /// The partial name Schlicht.Settings resolves here because this code sits inside the
        /// SelsaRio namespace.
        /// </summary>
        SelsaRio.Schlicht.Settings.AchievementInfo GetAchievement(Schlicht.Settings.Achievement achievement);

        List<SelsaRio.Schlicht.Settings.AchievementInfo> AllAchievements();
    }
}
