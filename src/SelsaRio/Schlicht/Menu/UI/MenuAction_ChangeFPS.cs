/*
 * Cycles the target frame rate between 30 and 60, wrapping at both ends. Each change is saved at
 * once through SaveManager and shown in SettingsText.
 */
using UnityEngine;
using SelsaRio.Schlicht.Settings;

namespace SelsaRio.Schlicht.Menu.UI
{
  public class MenuAction_ChangeFPS : MenuAction
  {
    private int currSelected = -1;

    int[] fpsList = new int[2] { 30, 60 };

    protected override void Awake()
    {
      base.Awake();
    }

    public override void Focus()
    {
      base.Focus();

      int fps = SaveManager.Instance.Settings.targetFPS;
      // A saved value not in the list gives -1, which the check below turns into index 0, i.e. 30.
      currSelected = System.Array.IndexOf(fpsList, fps);

      if (currSelected <= 0)
      {
        currSelected = 0;
      }

      SettingsText.text = fpsList[currSelected].ToString();

      showArrows(fpsList.Length);
    }

    public override bool ChangeUp()
    {
      base.ChangeUp();

      // Wraps around: up from 60 goes to 30, and down from 30 goes to 60.
      currSelected++;

      if (currSelected > fpsList.Length - 1)
      {
        currSelected = 0;
      }

      UpdateFPS();

      return true;
    }

    public override bool ChangeDown()
    {
      base.ChangeDown();
      currSelected--;

      if (currSelected < 0)
      {
        currSelected = fpsList.Length - 1;
      }

      UpdateFPS();

      return true;
    }

    private void UpdateFPS()
    {
      SaveManager.Instance.SaveFPS(fpsList[currSelected]);

      SettingsText.text = fpsList[currSelected].ToString();
    }
  }
}
