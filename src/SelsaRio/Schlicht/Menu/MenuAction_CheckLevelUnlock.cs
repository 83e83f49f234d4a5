/*
 * When its layer is focused, sets this RadialElement's save state and style from the save data for
 * its level name.
 */
using SelsaRio.Schlicht.Menu.UI;
using SelsaRio.Schlicht.Settings;

namespace SelsaRio.Schlicht.Menu
{
  public class MenuAction_CheckLevelUnlock : MenuAction
  {
    public override void LayerFocus()
    {
      RadialElement element = GetComponent<RadialElement>();
      string levelName = element.LoadLevelName;

      // Completion is tested first, so a completed level shows as complete. Only a level that is
      // neither complete nor unlocked shows as locked.
      if (SaveManager.Instance.IsStoryLevelComplete(levelName))
      {
        element.elementSaveState = LevelState.complete;
        element.SetElementStyle(elementStyles.complete);
      } else if (!SaveManager.Instance.IsStoryLevelUnlocked(levelName))
      {
        element.elementSaveState = LevelState.locked;
        element.SetElementStyle(elementStyles.locked);
      } else
      {
        element.elementSaveState = LevelState.unlocked;
        element.SetElementStyle(elementStyles.unlocked);
      }
    }
  }
}
