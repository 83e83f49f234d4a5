using UnityEngine;

namespace SelsaRio.Schlicht.Menu
{
  /// <summary>
  /// Cycles the control scheme through the values 1 to 3, wrapping at both ends, and saves each
  /// change.
  /// </summary>
  public class MenuAction_Controls : MenuAction
  {
    int currSelection;

    protected override void Awake()
    {
      base.Awake();
    }

    public override void Focus()
    {
      base.Focus();
      showArrows(2);

      // currSelection starts at 0, so the first focus applies scheme 0, which lies outside the
      // range that ChangeUp and ChangeDown use.
      SetControllerSheme(currSelection);
    }

    public override bool ChangeUp()
    {
      base.ChangeUp();

      currSelection++;

      if (currSelection > 3)
      {
        currSelection = 1;
      }

      SetControllerSheme(currSelection);

      return true;
    }

    public override bool ChangeDown()
    {
      base.ChangeDown();
      currSelection--;

      if (currSelection < 1)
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
