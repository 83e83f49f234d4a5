/*
 * Delegates for gate, level-loaded, level-finished and level-reset events, plus enums for the game
 * mode and the player mode.
 */
using GameAnalyticsSDK;
using SelsaRio.Platform;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Menu.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SelsaRio.Schlicht.Menu
{
    /// <summary>
    /// Gate resolves through the Mechanics namespace imported above.
    /// </summary>
    public delegate void OnBothPlayersInOneGate(Mechanics.Level.Gate gate);

    public delegate void OnLevelLoaded(string levelName, int buildNumber);

    public delegate void OnLevelFinished();

    public delegate void OnLevelReset(float resetDelay);

    public enum GameMode
    {
        None,
        StoryMode,
        ChallengeMode,
        SpeedrunMode
    }

    /// <summary>
    /// TwoPlayers is 2, so TwinStickMode is 3 and Both is 4; no member has the value 1, and the
    /// default value is None, which is 0.
    /// </summary>
    public enum PlayerMode
    {
        None,
        TwoPlayers = 2,
        TwinStickMode,
        Both
    }
}
