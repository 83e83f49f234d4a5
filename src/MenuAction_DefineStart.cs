/*
 * When focused, points this RadialElement's next layer at StartGameLayer if
 * SaveManager.CheckForStart returns true, otherwise at WorldSelectionLayer, so the choice follows
 * the save state each time focus arrives.
 */
using SelsaRio.Schlicht.Settings;
using SelsaRio.Schlicht.Menu.UI;

public class MenuAction_DefineStart : MenuAction
{
  public RadialLayout StartGameLayer,
    WorldSelectionLayer;

  public override void Focus()
  {
    base.Focus();

    if (SelsaRio.Schlicht.Settings.SaveManager.Instance.CheckForStart())
    {
      gameObject.GetComponent<RadialElement>().NextLayer =
        StartGameLayer;
    } else
    {
      gameObject.GetComponent<RadialElement>().NextLayer =
        WorldSelectionLayer;
    }
  }
}
