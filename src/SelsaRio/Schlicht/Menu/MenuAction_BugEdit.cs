/*
 * Menu entry that toggles editing of a bug-report text field. Action flips the field's
 * interactable state and the main menu's IgnoreMovement together, and UnFocus ends editing and
 * lets the menu move again.
 */
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Settings;
using TMPro;
using UnityEngine;

namespace SelsaRio.Schlicht.Menu
{
  public class MenuAction_BugEdit : MenuAction
  {
    public TMP_InputField BugTextInput;

    protected override void Awake()
    {
      base.Awake();
      BugTextInput.interactable = false;
    }

    public override void Action()
    {
      if (BugTextInput)
      {
        BugTextInput.interactable = !BugTextInput.interactable;
        BugTextInput.ActivateInputField();

        // Flipped together with interactable, so menu navigation is ignored while the field is
        // edited and restored when editing is toggled off.
        Bootstraper.Instance.MainMenu.IgnoreMovement = !Bootstraper.Instance.MainMenu.IgnoreMovement;
      }
    }

    public override void UnFocus()
    {
      // The base call runs first, even for a disabled entry; only the field handling below is
      // skipped.
      base.UnFocus();

      if (IsDisabled())
      {
        return;
      }

      if (BugTextInput)
      {
        BugTextInput.DeactivateInputField();
        BugTextInput.interactable = false;

        Bootstraper.Instance.MainMenu.IgnoreMovement = false;
      }
    }
  }
}
