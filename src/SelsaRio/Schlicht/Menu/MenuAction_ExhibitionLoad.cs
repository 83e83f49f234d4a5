/*
 * Action fades out the menu music and loads the first level of world 0, but only in an exhibition
 * build.
 */
namespace SelsaRio.Schlicht.Menu
{
  public class MenuAction_ExhibitionLoad : MenuAction
  {
    public override void Action()
    {
      base.Action();

      if (Bootstraper.Instance.ExhibitionBuild)
      {
        Bootstraper.Instance.MusicControl.FadeOutMenuMusic();
        Bootstraper.Instance.WorldOrder.LoadFirstLevelOfWorld(0);
      }
    }
  }
}
