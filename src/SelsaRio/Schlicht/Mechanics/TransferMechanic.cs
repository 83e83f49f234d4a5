/*
 * Transfers health while the button is held. Each held frame sends FloatValue through
 * TransferIsPressed, with sound and rumble, as long as the vehicle's health minus FloatValue stays
 * above MinTransferHealth. Once it would not, the blocked sound plays once per press. blockSent
 * tracks this: the press or the hold sets it, and release clears it.
 */
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Settings;

namespace SelsaRio.Schlicht.Mechanics
{
  public class TransferMechanic : PlayerMechanic
  {
    private bool blockSent;

    public override void ExecuteIsPressed()
    {
      if (Player.CanTransfer)
      {
        if (Player.Vehicle.Health - FloatValue > Player.Vehicle.MinTransferHealth)
        {
          Player.TransferIsPressed(FloatValue);
          Player.Vehicle.SFX_Update_Transfer();
          if (Player.Interactable_Color == SchlichtColor.WHITE)
          {
            RumbleController.Instance.RumbleSetRumble("Transfer", SchlichtColor.WHITE);
          } else
          {
            RumbleController.Instance.RumbleSetRumble("Transfer", SchlichtColor.BLACK);
          }

        } else if (!blockSent)
        {
          Player.Vehicle.SFX_Transfer_Blocked();
          blockSent = true;

          // Reached only when the limit is hit during a hold that began above it, because a press
          // that was already blocked sets blockSent.
          Bootstraper.Instance.AchievementsManager.UnlockAchievement(Achievement.A_01_Full_Moon);
        }
      }
    }

    public override void ExecuteOnPressed()
    {
      if (Player.Vehicle.Health - FloatValue > Player.Vehicle.MinTransferHealth)
      {
        Player.Vehicle.SFX_Transfer_Start();
      } else
      {
        Player.Vehicle.SFX_Transfer_Blocked();
        blockSent = true;
      }
    }

    public override void ExecuteOnRelease()
    {
      Player.Vehicle.SFX_Transfer_Stop();
      blockSent = false;
    }
  }
}
