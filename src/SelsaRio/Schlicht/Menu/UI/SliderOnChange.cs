/*
 * Binds a UI slider either to a list of display strings or to a 0 to 100 percentage, shows the
 * chosen value in a text field and stores it in PlayerPrefs under saveKey. Awake sets the slider
 * range, Start loads and shows the stored value, and OnChange displays and saves later edits. The
 * Set methods apply the current value to quality, resolution, mixer volume or anti-aliasing.
 */
namespace SelsaRio.Schlicht.Menu.UI
{
    using UnityEngine;
    using UnityEngine.Audio;
    using UnityEngine.UI;

    public class SliderOnChange : MonoBehaviour
    {
        public Text ValueDisplay;

        public string[] DisplayStrings;

        private Slider slider;


        [Header("Special Cases")] public bool IsDisplayResolution;
        public bool IsPercentage;
        public bool WholeNumbers = true;

        public string saveKey;

        /// <summary>
        /// Time accumulated by Update; OnChange ignores edits until this exceeds MinTimeInMenu.
        /// </summary>
        private float currentTimeInMenu;
        private float MinTimeInMenu = .5f;

        public AudioMixerGroup MusicVolume;
        public AudioMixerGroup SFXVolume;

        private void Awake()
        {
            slider = GetComponent<Slider>();

            if (IsDisplayResolution) DisplayStrings = GetResolutions();


            // The slider value serves as an index into DisplayStrings, so the range runs from 0 to
            // Length - 1; percentage sliders replace it with 0 to 100.
            slider.maxValue = DisplayStrings.Length - 1;

            if (IsPercentage)
            {
                slider.minValue = 0;
                slider.maxValue = 100;
            }

            slider.wholeNumbers = WholeNumbers;
        }

        private void Start()
        {
            loadValue();
            updateDisplayValue();
        }

        private void Update()
        {
            if (currentTimeInMenu <= MinTimeInMenu) currentTimeInMenu += Time.deltaTime;
        }

        /// <summary>
        ///     Using Screen.resolutions return all resolutions with the right string format for the slider.
        /// </summary>
        private string[] GetResolutions()
        {
            // Builds one "WIDTHxHEIGHT" string per entry, such as "1920x1080", in the same order
            // as Screen.resolutions, so SetResolution can index both with the same slider value.
            var allResolutions = Screen.resolutions;
            var allResolutionsStrings = new System.Collections.Generic.List<string>();

            for (var i = 0; i < allResolutions.Length; i++)
                allResolutionsStrings.Add(allResolutions[i].width + "x" + allResolutions[i].height);


            return allResolutionsStrings.ToArray();
        }

        public void OnSelect()
        {
            slider.handleRect.GetComponent<Image>().color = slider.colors.highlightedColor;
        }

        public void OnDeselect()
        {
            slider.handleRect.GetComponent<Image>().color = slider.colors.normalColor;
            // Writes pending PlayerPrefs changes to disk when the slider loses selection.
            PlayerPrefs.Save();
        }

        public void OnChange()
        {
            if (currentTimeInMenu > MinTimeInMenu)
            {
                updateDisplayValue();
                saveValue();
            }
        }

        private void saveValue()
        {
            if (!IsPercentage)
                SaveInt();
            else
                SaveFloat();
        }

        private void loadValue()
        {
            if (!IsPercentage)
                LoadInt();
            else
                LoadFloat();
        }

        private void updateDisplayValue()
        {
            if (!IsPercentage)
                ValueDisplay.text = DisplayStrings[Mathf.RoundToInt(slider.value)];
            else
                ValueDisplay.text = GetComponent<Slider>().value + "%";
        }

        public void SetQuality()
        {
            QualitySettings.SetQualityLevel(Mathf.RoundToInt(slider.value));
        }

        public void SetResolution()
        {
            // Uses the slider value as an index into Screen.resolutions and always switches to
            // fullscreen.
            var width = Screen.resolutions[Mathf.RoundToInt(slider.value)].width;
            var height = Screen.resolutions[Mathf.RoundToInt(slider.value)].height;
            Screen.SetResolution(width, height, true);
        }

        public void SetMusicVolume()
        {
            // Maps 0 to 100 linearly onto -20 to 20 for the mixer's exposed BasisVolume parameter;
            // 50 gives 0 and 25 gives -10.
            var volume = Mathf.Lerp(-20f, 20f, GetComponent<Slider>().value / 100f);
            MusicVolume.audioMixer.SetFloat("BasisVolume", volume);
        }

        public void SetSFXVolume()
        {
            var volume = Mathf.Lerp(-20f, 20f, GetComponent<Slider>().value / 100f);
            SFXVolume.audioMixer.SetFloat("BasisVolume", volume);
        }

        public void SetAA()
        {
            // The first character of the selected display string is read as the sample count, so a
            // string that starts with 4 sets 4.
            var sampleCount = int.Parse(DisplayStrings[Mathf.RoundToInt(GetComponent<Slider>().value)].Substring(0, 1));
            QualitySettings.antiAliasing = sampleCount;
        }

        private void SaveFloat()
        {
            PlayerPrefs.SetFloat(saveKey, GetComponent<Slider>().value);
        }

        private void LoadFloat()
        {
            if (!PlayerPrefs.HasKey(saveKey))
            {
                // Without a stored value, the slider starts at half its maximum, which is 50 for a
                // percentage slider.
                GetComponent<Slider>().value = GetComponent<Slider>().maxValue / 2;
                return;
            }

            // Stored floats are rounded to whole numbers on load.
            GetComponent<Slider>().value = Mathf.RoundToInt(PlayerPrefs.GetFloat(saveKey));
        }

        private void SaveInt()
        {
            PlayerPrefs.SetInt(saveKey, Mathf.RoundToInt(GetComponent<Slider>().value));
        }

        private void LoadInt()
        {
            if (!PlayerPrefs.HasKey(saveKey))
            {
                // The default is half of maxValue, rounded; with five display strings maxValue is
                // 4, so the index is 2.
                GetComponent<Slider>().value = Mathf.RoundToInt(GetComponent<Slider>().maxValue / 2);
                return;
            }

            GetComponent<Slider>().value = PlayerPrefs.GetInt(saveKey);
        }
    }
}
