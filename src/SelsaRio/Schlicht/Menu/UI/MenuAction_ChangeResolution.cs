/*
 * Offers the screen's resolutions with duplicate sizes merged, stepping through them without
 * wrapping and saving the chosen width and height. Awake builds the merged list. Focus selects the
 * saved size, or the last entry when none matches, and ChangeUp and ChangeDown move resID and
 * save.
 */
using UnityEngine;
using System.Collections.Generic;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Settings;
using System;

namespace SelsaRio.Schlicht.Menu.UI
{
  public class MenuAction_ChangeResolution : MenuAction
  {
    Resolution[] resolutions;
    private int resID;

    protected override void Awake()
    {
      base.Awake();
      // This local array hides the field until the filtered result is assigned at the end.
      Resolution[] resolutions = Screen.resolutions;

      List<Resolution> filtered = new List<Resolution>(resolutions.Length);
      Resolution lastRes =
        new Resolution
        {
          width = 0,
          height = 0
        };

      // i counts the entries in filtered, so filtered[i - 1] is the last one added.
      int i = 0;
      foreach (Resolution res in resolutions)
      {
        bool newRes = true;

        // Only the last added entry is compared, so equal sizes merge when they are adjacent in
        // Screen.resolutions. For example, 1920x1080 at 60 and at 144 in a row become one entry at
        // 144.
        if (filtered.Count > 0)
        {
          Resolution lastEntry = filtered[i - 1];
          if (lastEntry.width == res.width && lastEntry.height == res.height)
          {
            // Resolution is a struct, so the changed copy must be written back into the list.
            lastEntry.refreshRate = Math.Max(lastEntry.refreshRate, res.refreshRate);
            filtered[i - 1] = lastEntry;

            newRes = false;
          }
        }

        if (newRes)
        {
          filtered.Add(res);
          i++;
        }
      }

      this.resolutions = filtered.ToArray();
    }

    public override void Focus()
    {
      base.Focus();

      int selectedIndex = 0;

      try
      {
        Settings.Settings settings = Bootstraper.Instance.SaveManager.Settings;
        // Defaults to the last, usually largest, entry when the saved size is not found.
        selectedIndex = resolutions.Length - 1;

        for (int i = 0; i < resolutions.Length; i++)
        {
          Resolution resolution = resolutions[i];

          if (resolution.width == settings.resolutionX &&
            resolution.height == settings.resolutionY)
          {
            selectedIndex = i;
            break;
          }
        }

        // If the lookup throws before this line, resID keeps its previous value; the error is
        // logged and Focus continues.
        resID = selectedIndex;
      } catch (Exception ex)
      {
        Debug.LogError("Change Resolution error: " + ex
        + " msg: " + ex.Message
        + " stack: " + ex.StackTrace);
      }

      // Shown as e.g. "1920 x 1080".
      SettingsText.text = resolutions[resID].width + " x " + resolutions[resID].height;

      showArrows(resolutions.Length);
    }

    public override bool ChangeUp()
    {
      base.ChangeUp();

      resID++;

      // Clamped at the last entry; false is returned and nothing is saved.
      if (resID > resolutions.Length - 1)
      {
        resID = resolutions.Length - 1;
        return false;
      }

      SettingsText.text = resolutions[resID].width + " x " + resolutions[resID].height;

      SetResolution();

      return true;
    }

    public override bool ChangeDown()
    {
      base.ChangeDown();

      resID--;

      if (resID < 0)
      {
        resID = 0;
        return false;
      }

      SettingsText.text = resolutions[resID].width + " x " + resolutions[resID].height;

      SetResolution();

      return true;

    }

    public void SetResolution()
    {
      int width = resolutions[resID].width;
      int height = resolutions[resID].height;

      Settings.SaveManager.Instance.SaveResolutionSetting(width, height);
    }

    /// <summary>
    /// Builds distinct "WxH" labels from the unfiltered Screen.resolutions, in the order they first
    /// appear.
    /// </summary>
    string[] GetResolutions()
    {
      Resolution[] resolutions = Screen.resolutions;
      List<string> resolutionTexts = new List<string>();
      string resolutionText = string.Empty;

      for (int i = 0; i < resolutions.Length; i++)
      {
        resolutionText = resolutions[i].width + "x" + resolutions[i].height;

        if (!resolutionTexts.Contains(resolutionText))
          resolutionTexts.Add(resolutionText);
      }

      return resolutionTexts.ToArray();
    }
  }
}
