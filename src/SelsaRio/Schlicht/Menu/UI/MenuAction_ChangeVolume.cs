/*
 * Adjusts one mixer channel, named by channelName ("SfxVolume" or "MusicVolume"), in steps from 0
 * to 10 without wrapping. Focus loads the saved step for that channel. Each change converts the
 * step to decibels through the matching controller, sets the mixer parameter and saves the step.
 * The mixer is the music controller's main mixer, taken in Start.
 */
using SelsaRio.Schlicht.Settings;
using UnityEngine;
using UnityEngine.Audio;

namespace SelsaRio.Schlicht.Menu.UI
{
  public class MenuAction_ChangeVolume : MenuAction
  {
    private AudioMixer mixer;
    public string channelName = "SfxVolume";
    private float currVolume = 1;
    [Range(0, 10)]
    private int volumeSteps = 10;

    protected override void Awake()
    {
      base.Awake();
    }

    protected void Start()
    {
      mixer = Bootstraper.Instance.MusicControl.MainMixer;
    }

    public override void Focus()
    {
      base.Focus();
      LoadVolumeSettings();
      SettingsText.text = volumeSteps.ToString();
      // Ten is passed as the choice count, and any count above one makes the arrows show.
      showArrows(10);
    }

    public override bool ChangeUp()
    {
      base.ChangeUp();

      volumeSteps++;

      // Clamped at 10; false is returned and nothing is set or saved.
      if (volumeSteps > 10)
      {
        volumeSteps = 10;
        return false;
      }

      SettingsText.text = volumeSteps.ToString();

      return ChangeVolume();
    }

    public override bool ChangeDown()
    {
      base.ChangeDown();

      volumeSteps--;

      if (volumeSteps < 0)
      {
        volumeSteps = 0;
        return false;
      }

      SettingsText.text = volumeSteps.ToString();

      return ChangeVolume();
    }

    private bool ChangeVolume()
    {
      // Any other channelName leaves currVolume at its previous value, which is still written to
      // the mixer.
      if (channelName == "MusicVolume")
      {
        currVolume = Bootstraper.Instance.MusicControl.GetDBValue(volumeSteps);
      } else if (channelName == "SfxVolume")
      {
        currVolume = Bootstraper.Instance.SfxControl.GetDBValue(volumeSteps);
      }

      mixer.SetFloat(channelName, currVolume);

      SaveVolumeSettings();

      return true;
    }

    private void SaveVolumeSettings()
    {
      switch (channelName)
      {
        case "SfxVolume":
          SaveManager.Instance.SaveSFXSettings(volumeSteps);
          break;
        case "MusicVolume":
          SaveManager.Instance.SaveMusicSettings(volumeSteps);
          break;
      }
    }

    private void LoadVolumeSettings()
    {
      switch (channelName)
      {
        case "SfxVolume":
          // The int cast truncates saved volumes to whole steps.
          volumeSteps = (int)SaveManager.Instance.Settings.sfxVolume;
          break;
        case "MusicVolume":
          volumeSteps = (int)SaveManager.Instance.Settings.musicVolume;
          break;
      }
    }
  }
}
