/*
 * Switches between fullscreen and windowed. The two localized labels are loaded in Awake and
 * reloaded on each language update. Focus selects the label matching the saved setting, and
 * ChangeUp and ChangeDown move between the two without wrapping, saving each change.
 */
namespace SelsaRio.Schlicht.Menu.UI
{
  public class MenuAction_ChangeFullscreen : MenuAction
  {
    private string[] textKeys = new
      string[2]
      {
        "OPTIONSMENU_FULLSCREEN",
        "OPTIONSMENU_WINDOWED"
      };

    /// <summary>
    /// Parallel to textKeys and fullscreenTexts: index 0 is fullscreen, index 1 is windowed.
    /// </summary>
    private bool[] fullscreenChoice = new
      bool[2]
    {true, false};

    private string[] fullscreenTexts = new
      string[2];

    private int currSelected = -1;

    protected override void Awake()
    {
      base.Awake();

      // The direct call fills the labels now; the handler refreshes them on later language
      // updates.
      Bootstraper.Instance.LocalizationManager.OnLanguageUpdate += TranslateKeys;
      TranslateKeys();
    }

    public override void Focus()
    {
      base.Focus();

      bool isFullscreen = Settings.SaveManager.Instance.Settings.fullscreen;
      // A saved true gives index 0 and false gives 1; a missing value (-1) would be clamped to 0
      // below.
      currSelected = System.Array.IndexOf(fullscreenChoice, isFullscreen);

      if (currSelected <= 0)
      {
        currSelected = 0;
      }

      SettingsText.text = fullscreenTexts[currSelected].ToString();

      showArrows(fullscreenTexts.Length);
    }

    public override bool ChangeUp()
    {
      base.ChangeUp();

      currSelected++;

      // At the end the index is clamped back and false reports no change, so nothing is saved.
      if (currSelected > fullscreenChoice.Length - 1)
      {
        currSelected = fullscreenChoice.Length - 1;
        return false;
      }

      UpdateFullscreen();

      return true;
    }

    public override bool ChangeDown()
    {
      base.ChangeDown();
      currSelected--;

      if (currSelected < 0)
      {
        currSelected = 0;
        return false;
      }

      UpdateFullscreen();

      return true;
    }

    private void TranslateKeys()
    {
      for (int i = 0; i < textKeys.Length; i++)
      {
        string key = textKeys[i];

        fullscreenTexts[i] = Bootstraper.Instance.LocalizationManager.GetText(key);
      }
    }

    private void UpdateFullscreen()
    {
      Settings.SaveManager.Instance.SaveFullscrenSetting(fullscreenChoice[currSelected]);
      SettingsText.text = fullscreenTexts[currSelected];
    }
  }
}
