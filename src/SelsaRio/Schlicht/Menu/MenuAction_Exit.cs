/*
 * Action quits the application through Application.Quit.
 */
using UnityEngine;
using SelsaRio.Schlicht.Settings;

namespace SelsaRio.Schlicht.Menu
{
  public class MenuAction_Exit : MenuAction
  {
    public override void Action()
    {
      Application.Quit();
    }
  }
}
