/*
 * Delegates for player restart, death, split and transfer events, plus the numbering of the two
 * players.
 */
namespace SelsaRio.Schlicht.Level.Player
{
    public delegate void OnDoRestartLevel(PlayerControl player, bool resetFromMenu);

    public delegate void OnPlayerDeath(PlayerControl player);

    public delegate void OnPlayerSplit(PlayerControl player);

    public delegate void OnPlayerTransfer(PlayerControl player);

    /// <summary>
    /// BlackPlayerNr_0 is 0 and WhitePlayerNr_1 is 1, the same numbers as SchlichtColor BLACK and
    /// WHITE.
    /// </summary>
    public enum PlayerNumber
    {
        BlackPlayerNr_0 = 0,
        WhitePlayerNr_1 = 1
    }
}
