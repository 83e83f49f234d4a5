/*
 * Saves the bug report, then moves the main menu selection one step along the horizontal axis.
 */
using SelsaRio.Schlicht.Testing;
using UnityEngine;

namespace SelsaRio.Schlicht.Menu
{
  public class MenuAction_BugSave : MenuAction
  {
    public BugReport BugReport;

    public override void Action()
    {
      BugReport.SaveBug();
      MainMenu.Instance.MoveSelection(new Vector2(1f, 0));
    }
  }
}
