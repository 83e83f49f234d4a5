/*
 * On release, if the player has control and has an other player, swaps both players' numbers
 * between BlackPlayerNr_0 and WhitePlayerNr_1; press and hold do nothing.
 */
using SelsaRio.Schlicht.Level.Player;

namespace SelsaRio.Schlicht.Mechanics
{
  public class SwapPlayerMechanic : PlayerMechanic
  {
    public override void ExecuteIsPressed()
    {
    }

    public override void ExecuteOnPressed()
    {
    }

    public override void ExecuteOnRelease()
    {
      if (Player.HasControl && Player.OtherPlayer != null)
      {
        TogglePlayerNumber(Player);
        TogglePlayerNumber(Player.OtherPlayer);
      }
    }

    private void TogglePlayerNumber(PlayerControl player)
    {
      // Numbers other than these two are left unchanged.
      if(player.Player_Number == PlayerNumber.BlackPlayerNr_0)
      {
        player.Player_Number = PlayerNumber.WhitePlayerNr_1;
      } else if (player.Player_Number == PlayerNumber.WhitePlayerNr_1)
      {
        player.Player_Number = PlayerNumber.BlackPlayerNr_0;
      }
    }
  }
}
