/*
 * Handles player input for splitting a vehicle. A press either picks up a nearby clone of the
 * other color with SplitIn or starts split preparation. Holding calls SplitUpIsPressed each frame
 * with a one-time rumble. Release completes the split if the location is free, or reports it as
 * blocked. allowSplit is cleared after a pickup so the same press cannot also split, and it is set
 * again by the next release that takes the non-split path.
 */
using SelsaRio.Schlicht.Level.Player;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
  public class SplitMechanic : PlayerMechanic
  {
    Vector3 placePos;
    /// <summary>
    /// Set on the first held frame that rumbles and cleared on release, so the press rumble plays
    /// once per hold and the release rumble only follows it.
    /// </summary>
    private bool vibrated;
    // This is to block another split-in until the button has been refreshed
    private bool allowSplit = true;

    public override void ExecuteIsPressed()
    {
      if (Player.HasControl && Player.Vehicle && Player.Vehicle.CanSplitVehicle && allowSplit)
      {
        Player.SplitUpIsPressed();

        if (!vibrated)
        {
          if (Player.Interactable_Color == SchlichtColor.WHITE)
          {
            RumbleController.Instance.RumbleSetRumble("SplitPressed", SchlichtColor.WHITE);
          } else
          {
            RumbleController.Instance.RumbleSetRumble("SplitPressed", SchlichtColor.BLACK);
          }

          vibrated = true;
        }
      }
    }

    private Transform getNearClone(float radius)
    {
      // Returns the parent transform of the first collider in the circle that belongs to a clone
      // vehicle of a different color within split range, otherwise null.
      Collider2D[] cols = Physics2D.OverlapCircleAll(Player.transform.position, radius);
      Schlicht.Level.VehicleControl otherVehicle = null;

      foreach (Collider2D col in cols)
      {
        otherVehicle = col.gameObject.GetComponentInParent<Schlicht.Level.VehicleControl>();

        if (otherVehicle && otherVehicle.IsClone &&
          otherVehicle.Interactable_Color != Player.Interactable_Color &&
          Player.Vehicle.IsInSplitRange(otherVehicle.transform.position))
        {
          return col.transform.parent;
        }
      }

      return null;
    }

    public override void ExecuteOnPressed()
    {
      if (!Player.HasControl || !Player.Vehicle)
      {
        return;
      }

      Transform nearClone;
      // The search radius is half the vehicle's x scale plus the pickup radius, e.g. scale 2 and
      // pickup 0.5 give 1.5.
      nearClone = getNearClone(Player.Vehicle.transform.localScale.x * 0.5f + Player.Vehicle.SplitpickupRadius);

      if (nearClone != null)
      {
        // Blocks the hold and release split paths for this press, so a pickup does not also start
        // a split.
        allowSplit = false;
        Player.Vehicle.SplitIn(nearClone);
        Player.Vehicle.SFX_Pickup_Cube();
      } else if (Player.HasControl && Player.Vehicle &&
        Player.Vehicle.CanSplitVehicle && allowSplit)
      {
        Player.Vehicle.SFX_Prepare_Cube();
      }
    }


    public override void ExecuteOnRelease()
    {
      if (Player.HasControl && Player.Vehicle &&
        Player.Vehicle.CanSplitVehicle && allowSplit)
      {
        if (Player.Vehicle.SplitLocationIsFree())
        {
          Player.SplitUpOnRelease();
        } else
        {
          Player.SplitUpOnReleaseBlocked();
        }

        if (vibrated)
        {
          if (Player.Interactable_Color == SchlichtColor.WHITE)
          {
            RumbleController.Instance.RumbleSetRumble("SplitReleased", SchlichtColor.WHITE);
          } else
          {
            RumbleController.Instance.RumbleSetRumble("SplitReleased", SchlichtColor.BLACK);
          }

          vibrated = false;
        }
      } else
      {
        // Reached when splitting is not allowed. A vehicle that cannot split gets the blocked
        // feedback, and allowSplit is restored for the next press.
        if (Player.Vehicle && !Player.Vehicle.CanSplitVehicle)
        {
          Player.SplitUpOnReleaseBlocked();
        }

        allowSplit = true;
      }
    }
  }
}
