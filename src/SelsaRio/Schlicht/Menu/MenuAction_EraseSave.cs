/*
 * Action resets the story progression in the save manager.
 */
using SelsaRio.Schlicht.Settings;
using UnityEngine;

namespace SelsaRio.Schlicht.Menu
{
  public class MenuAction_EraseSave : MenuAction
  {
    public override void Action()
    {
      SaveManager.Instance.ResetStoryProgression();
    }
  }
}
