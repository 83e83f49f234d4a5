/*
 * Checks a world rather than a level. Awake reads the world number from the second character of
 * the game object's name, and LayerFocus then sets the RadialElement's state and style to
 * complete, locked or unlocked, tested in that order.
 */
using SelsaRio.Schlicht.Menu.UI;
using SelsaRio.Schlicht.Settings;

namespace SelsaRio.Schlicht.Menu
{
  public class MenuAction_CheckWorldUnlock : MenuAction
  {
    private int worldID = -1;

    protected override void Awake()
    {
      base.Awake();

      int newParsed = -1;
      // Only a single digit is read, e.g. a name "W3" gives 3. A non-digit leaves worldID at -1,
      // and LayerFocus then changes nothing.
      if (int.TryParse(gameObject.name[1].ToString(), out newParsed))
      {
        worldID = newParsed;
      }
    }

    public override void LayerFocus()
    {
      RadialElement element = GetComponent<RadialElement>();

      if (worldID > -1)
      {
        if (SaveManager.Instance.CheckForWorldCompleted(worldID))
        {
          element.elementSaveState = LevelState.complete;
          element.SetElementStyle(elementStyles.complete);
        } else if (!SaveManager.Instance.CheckForWorldUnlocked(worldID))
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
}
