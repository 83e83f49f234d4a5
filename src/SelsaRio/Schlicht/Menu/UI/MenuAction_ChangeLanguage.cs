/*
 * Steps through the localization's language list without wrapping. Focus shows the saved language,
 * or the first one if it is not in the list. Each step sets the current language key, saves it and
 * refreshes the texts of the main menu's current layer.
 */
using UnityEngine;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Settings;

namespace SelsaRio.Schlicht.Menu.UI
{
  public class MenuAction_ChangeLanguage : MenuAction
  {
    private Localization.Localization _loc;
    private int currSelected = -1;

    protected override void Awake()
    {
      base.Awake();
      _loc = Bootstraper.Instance.LocalizationManager;
    }

    public override void Focus()
    {
      base.Focus();
      string language = Bootstraper.Instance.SaveManager.Settings.language;
      // Falls back to index 0 when the saved language is not in Languages.
      int selectedIndex = GetIndexOfSetting(language, _loc.Languages);

      SettingsText.text = _loc.Languages[selectedIndex];
      currSelected = selectedIndex;
      showArrows(_loc.Languages.Length);
    }

    public override bool ChangeUp()
    {
      base.ChangeUp();

      currSelected++;

      // Clamped at the last language; false is returned and the language stays as it was.
      if (currSelected > _loc.Languages.Length - 1)
      {
        currSelected = _loc.Languages.Length - 1;
        return false;
      }

      UpdateLanguage();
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

      UpdateLanguage();
      return true;
    }

    void UpdateLanguage()
    {
      _loc.currentLangKey = _loc.Languages[currSelected];
      Settings.SaveManager.Instance.SaveLanguageSettings(_loc.currentLangKey);

      SettingsText.text = _loc.Languages[currSelected];
      // Refreshes the current layer's texts so the new language shows at once.
      MainMenu.Instance.MenuLayers[MainMenu.Instance.CurrentLayer].UpdateMenuText();
    }
  }
}
