/*
 * Base class for menu entries. Awake does one of two things: it switches off an entry that
 * IsDisabled reports as disabled, or it finds the shared settings text and sprite by scene name,
 * the arrow renderers and the parent MainMenu. Subclasses override Focus, ChangeUp, ChangeDown and
 * Action to show and change a value in SettingsText, and call showArrows with their number of
 * choices. UnFocus clears the text, the sprite and the arrows.
 */
using SelsaRio.Schlicht.Menu;
using TMPro;
using UnityEngine;

public class MenuAction : MonoBehaviour
{
  public bool DisableOnStandalone = false,
    DisableOnSwitch = false;

  public bool HasFocus;
  protected TextMeshPro SettingsText;
  protected SpriteRenderer SettingsSprite;
  protected MeshRenderer[] arrows;
  protected MainMenu _mainMenu;

  protected virtual void Awake()
  {
    // A disabled entry is switched off before any lookup, so its SettingsText, SettingsSprite and
    // arrows stay null; LayerFocus and UnFocus check IsDisabled first for that reason.
    if (IsDisabled())
    {
      gameObject.SetActive(false);
    } else
    {
      SettingsText = GameObject.Find("SettingsText").GetComponent<TextMeshPro>();
      SettingsSprite = GameObject.Find("SettingsSprite").GetComponent<SpriteRenderer>();
      SettingsSprite.enabled = false;

      // The arrows are looked up as a child of the grandparent. If there is no "Arrows" child,
      // arrows stays null and setArrows does nothing.
      var _arrows = transform.parent.parent.Find("Arrows");
      if (_arrows)
      {
        arrows = _arrows.GetComponentsInChildren<MeshRenderer>();
      }

      _mainMenu = gameObject.GetComponentInParent<MainMenu>();
    }
  }

  public virtual void LayerFocus()
  {
    if (IsDisabled())
    {
      return;
    }

    SettingsSprite.enabled = false;
  }

  public virtual void UnFocus()
  {
    if (IsDisabled())
    {
      return;
    }

    HasFocus = false;
    SettingsSprite.enabled = false;
    SettingsText.text = string.Empty;

    setArrows(false);
  }

  public virtual void Focus()
  {
    HasFocus = true;
  }

  /// <summary>
  /// Falls back to the first entry when the value is missing, e.g. "x" in {"a","b"} gives -1, then
  /// 0.
  /// </summary>
  protected int GetIndexOfSetting(string selectedValue, string[] values)
  {
    int index = System.Array.IndexOf(values, selectedValue);

    if (index == -1)
    {
      index = 0;
    }

    return index;
  }

  public virtual void Action()
  {
  }

  public virtual bool IsDisabled()
  {
    // Only DisableOnStandalone is read here; subclasses can override this.
    return DisableOnStandalone;
  }

  public virtual void BackAction()
  {
    SettingsText.text = string.Empty;
  }

  /// <summary>
  /// The base entry has no value to change, so it returns false; the overrides in the subclasses
  /// return true after a change and false when clamped at an end.
  /// </summary>
  public virtual bool ChangeUp()
  {
    return false;
  }

  public virtual bool ChangeDown()
  {
    return false;
  }

  /// <summary>
  /// The arrows are only shown on the focused entry, and only when there are at least two choices.
  /// </summary>
  protected void showArrows(int amountOfChoices)
  {
    if (!HasFocus)
    {
      setArrows(false);
    } else if (amountOfChoices > 1)
    {
      setArrows(true);
    } else
    {
      setArrows(false);
    }
  }

  private void setArrows(bool state)
  {
    if (arrows != null)
    {
      for (var i = 0; i < arrows.Length; i++)
      {
        arrows[i].gameObject.SetActive(state);
      }
    }
  }
}
