using UnityEngine;

namespace SelsaRio.Schlicht.Menu
{
  /// <summary>
  /// Cycles the control scheme between TwoPlayers (2) and TwinStickMode (3), wrapping at both ends,
  /// and saves each change.
  /// </summary>
  public class MenuAction_Controls : MenuAction
  {
    int currSelection = (int)PlayerMode.TwinStickMode;

    protected override void Awake()
    {
      base.Awake();
    }

    public override void Focus()
    {
      base.Focus();
      showArrows(2);

      // The saved scheme is shown and kept; none saved yet (a new settings file) gives TwinStickMode.
      int savedScheme = Settings.SaveManager.Instance.Settings.controlSheme;
      if (savedScheme >= 2 && savedScheme <= 3)
      {
        currSelection = savedScheme;
      }
      SetControllerSheme(currSelection);
    }

    public override bool ChangeUp()
    {
      base.ChangeUp();

      currSelection++;

      if (currSelection > 3)
      {
        currSelection = 2;
      }

      SetControllerSheme(currSelection);

      return true;
    }

    public override bool ChangeDown()
    {
      base.ChangeDown();
      currSelection--;

      if (currSelection < 2)
      {
        currSelection = 3;
      }

      SetControllerSheme(currSelection);

      return true;
    }

    public void SetControllerSheme(int chosenMode)
    {
      Bootstraper.Instance.GameplayMode.PlayerMode = (PlayerMode)chosenMode;
      SettingsText.text = Bootstraper.Instance.GameplayMode.PlayerMode.ToString();
      Settings.SaveManager.Instance.SaveControlSheme(chosenMode);
    }
  }
}
