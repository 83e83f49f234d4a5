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
      if (savedScheme >= (int)PlayerMode.TwoPlayers && savedScheme <= (int)PlayerMode.TwinStickMode)
      {
        currSelection = savedScheme;
      }
      SetControllerSheme(currSelection);
    }

    public override bool ChangeUp()
    {
      base.ChangeUp();

      currSelection++;

      if (currSelection > (int)PlayerMode.TwinStickMode)
      {
        currSelection = (int)PlayerMode.TwoPlayers;
      }

      SetControllerSheme(currSelection);

      return true;
    }

    public override bool ChangeDown()
    {
      base.ChangeDown();
      currSelection--;

      if (currSelection < (int)PlayerMode.TwoPlayers)
      {
        currSelection = (int)PlayerMode.TwinStickMode;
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
