using System.Collections.Generic;
using SelsaRio.Schlicht.Menu;
using UnityEngine;

namespace SelsaRio.Schlicht.Settings
{
    /// <summary>
    /// Level progress and more props which can be save.
    /// This is an older version, which means the player must be able to continue on the latest unplayed level.
    /// </summary>
    [System.Serializable]
    public class LevelProgress
    {
        /// <summary>
        /// Unity's serializer does not store Dictionary fields, so saving these needs a serializer
        /// that supports dictionaries.
        /// </summary>
        [SerializeField]
        public Dictionary<string, LevelState> allLevels = new Dictionary<string, LevelState>();

        [SerializeField]
        public Dictionary<string, PlayerMode> allLevelsPlayMode = new Dictionary<string, PlayerMode>();

        /// <summary>
        /// Save format marker kept alongside the data.
        /// </summary>
        public float saveFormat = 1.2f;
    }
}
