/*
 * Sends up and down changes to the bug report's field navigation and always reports a change;
 * showArrows(0) keeps the arrows hidden on focus.
 */
using SelsaRio.Schlicht.Testing;
using UnityEngine;

namespace SelsaRio.Schlicht.Menu
{
  public class MenuAction_BugSelect : MenuAction
  {
    public BugReport BugReport;

    public override bool ChangeUp()
    {
      BugReport.MoveToNextinputField(new Vector2(0f, 1f), true);
      return true;
    }

    public override bool ChangeDown()
    {
      BugReport.MoveToNextinputField(new Vector2(0f, -1f), true);
      return true;
    }

    public override void Focus()
    {
      base.Focus();
      showArrows(0);
    }
  }
}
