/// <summary>
/// On focus, sets this RadialElement's level to load to the first level of the first world in the
/// Bootstraper's world order.
/// </summary>
public class MenuAction_GetStartLevel : MenuAction
{
  public override void Focus()
  {
    base.Focus();
    GetComponent<SelsaRio.Schlicht.Menu.UI.RadialElement>().LoadLevelName =
      SelsaRio.Schlicht.Menu.Bootstraper.Instance.WorldOrder.Worlds[0].Levels[0].LevelName;
  }
}
