/*
 * Runs a level's intro and outro presentation. It hides and then fades in the world and level
 * texts, drives StartLvl and EndLvl on the gray circle fader's animator, plays the intro and
 * level-finished clips, and fades in tutorial and in-game texts. Timing comes from
 * SimpleTransition fields, and each fade passes an alpha setter to the base class's
 * TransitionMethod inside coroutines. LoadReferences must run before any transition, since the
 * animator and audio source it sets are used throughout. SetupIntroScreen sets the texts to alpha
 * zero so the intro can fade them in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelsaRio.Schlicht.Menu
{
    [RequireComponent(typeof(AudioSource))]
    public class VisualCutSceneLogic : CutSceneLogic
    {
        [HideInInspector]
        public TextLocalizer LevelName;
        public TextMeshProUGUI LevelNameUI;
        public SimpleTransition IntroLevelName;

        [HideInInspector]
        public Text LevelNumber;
        public SimpleTransition IntroLevelNumber;

        [HideInInspector]
        public Renderer ScreenFaderRenderer;
        /// <summary>
        /// Its delay and animation time time the StartLvl animator steps, and they serve as the
        /// fallback wait in LevelUITransition.
        /// </summary>
        [Header("Only IntroScreen.Delay & IntroScreen.AnimationTime is used!")]
        public SimpleTransition IntroScreen;
        public SimpleTransition OutroScreen;
        [HideInInspector]
        public Text WorldName;
        public SimpleTransition IntroWorldName;
        [HideInInspector]
        public Text WorldNumber;
        public SimpleTransition IntroWorldNumber;
        public AudioClip IntroScreenSFX;
        public AudioClip LevelFinishedSFX;
        private Animator IntroAnimator;
        protected AudioSource AudioSource;
        //Ingame
        private GameObject CurrentIngameElement = null;
        /// <summary>
        /// Scratch field reused for each child by SetIngameElementAlpha; CurrentIngameElement above
        /// names the object whose children get faded.
        /// </summary>
        private TextMesh _TempTextMeshElement = null;
        //Tutorial
        private GameObject CurrentTutorialParent = null;
        private Text _TempTextElement = null;

        protected override void LoadReferences()
        {
            AudioSource = GetComponent<AudioSource>();
            // Finds the level camera by the name in Bootstraper.Instance.LevelCamera, then its
            // child GrayCircleFader. If either is missing this throws, and every later transition
            // depends on IntroAnimator.
            IntroAnimator = GameObject.Find(Bootstraper.Instance.LevelCamera).transform.Find("GrayCircleFader").GetComponent<Animator>();
            IntroAnimator.gameObject.SetActive(true);
        }
        public float GetOutroTotalTime()
        {
            // Example: AnimationTime 1.5 and DelayTime 0.5 give 2 seconds.
            return this.OutroScreen.AnimationTime + this.OutroScreen.DelayTime;
        }
        public void ChangeTextColor(Color col)
        {
            this.WorldName.color = col;
            this.LevelNumber.color = col;
            if (this.LevelNameUI != null)
                this.LevelNameUI.color = col;
        }
        public void SetupIntroScreen(string worldName, string worldNumber, string lvlNr, string lvlName)
        {
            // All texts start at alpha zero so the intro fades bring them in from invisible.
            this.WorldName.color = SchlichtStatics.GetColorAlpha(this.WorldName.color, 0);
            this.WorldNumber.color = SchlichtStatics.GetColorAlpha(this.WorldNumber.color, 0);
            // LevelNameUI is refetched from LevelName here, replacing any inspector value.
            this.LevelNameUI = LevelName.GetComponent<TextMeshProUGUI>();
            if (this.LevelNameUI != null)
                this.LevelNameUI.color = SchlichtStatics.GetColorAlpha(this.LevelNameUI.color, 0);
            this.LevelNumber.color = SchlichtStatics.GetColorAlpha(this.LevelNumber.color, 0);
            if (!string.IsNullOrEmpty(worldNumber))
            {
                this.WorldName.text = worldName;
                this.WorldNumber.text = worldNumber;
            }
            else
            {
                this.WorldName.text = string.Empty;
                this.WorldNumber.text = string.Empty;
            }
            // The key is set before UpdateText so the refresh uses lvlName.
            this.LevelName.Key = lvlName;
            this.LevelName.UpdateText();
            // An empty lvlName blanks the level number and also the world texts filled above.
            if (!string.IsNullOrEmpty(lvlName))
            {
                this.LevelNumber.text = lvlNr;
            }
            else
            {
                this.LevelNumber.text = string.Empty;
                this.WorldName.text = string.Empty;
                this.WorldNumber.text = string.Empty;
            }
            // Unless this returns true, the world name and number components are disabled, not
            // just emptied.
            if (Bootstraper.Instance.WorldOrder.IsFirstLvlOfWorld(string.Empty))
            {
                return;
            }
            this.WorldName.enabled = false;
            this.WorldNumber.enabled = false;
        }
        private void PlayIntroSFX()
        {
            // PlayOneShot lets the clip overlap anything else playing on this AudioSource.
            AudioSource.PlayOneShot(IntroScreenSFX);
        }
        private void PlayLevelFinishedSFX(float delay = 0)
        {
            AudioSource.PlayOneShot(LevelFinishedSFX);
        }
        //Tutorial
        private void SetTutorialAlpha(float newValue)
        {
            // Only direct children are visited; children without a Text component are skipped, and
            // only their alpha changes.
            for (int i = 0; i < CurrentTutorialParent.transform.childCount; i++)
            {
                _TempTextElement = CurrentTutorialParent.transform.GetChild(i).GetComponent<Text>();
                if (_TempTextElement != null)
                {
                    _TempTextElement.color = new Color(_TempTextElement.color.r, _TempTextElement.color.g, _TempTextElement.color.b, newValue);
                }
            }
        }
        //Ingame
        private void SetIngameElementAlpha(float newValue)
        {
            for (int i = 0; i < CurrentIngameElement.transform.childCount; i++)
            {
                _TempTextMeshElement = CurrentIngameElement.transform.GetChild(i).GetComponent<TextMesh>();
                if (_TempTextMeshElement != null)
                {
                    _TempTextMeshElement.color = new Color(_TempTextMeshElement.color.r, _TempTextMeshElement.color.g, _TempTextMeshElement.color.b, newValue);
                }
            }
        }
        private void SetLevelNameAlpha(float newValue)
        {
            // Keeps the color's rgb and replaces only alpha; the component is fetched anew on each
            // call.
            this.LevelName.GetComponent<TextMeshProUGUI>().color = new Color(this.LevelName.GetComponent<TextMeshProUGUI>().color.r, this.LevelName.GetComponent<TextMeshProUGUI>().color.g, this.LevelName.GetComponent<TextMeshProUGUI>().color.b, newValue);
        }
        private void SetLevelNumberAlpha(float newValue)
        {
            this.LevelNumber.color = new Color(this.LevelNumber.color.r, this.LevelNumber.color.g, this.LevelNumber.color.b, newValue);
        }
        private void SetOpacity(float newValue)
        {
            // Renderer.material gives this renderer its own material copy, so the change doesn't
            // reach other objects sharing the material.
            ScreenFaderRenderer.material.SetFloat("_Opacity", newValue); //0 -1
        }
        private void SetWorldNameAlpha(float newValue)
        {
            this.WorldName.color = new Color(this.WorldName.color.r, this.WorldName.color.g, this.WorldName.color.b, newValue);
        }
        private void SetWorldNumberAlpha(float newValue)
        {
            this.WorldNumber.color = new Color(this.WorldName.color.r, this.WorldName.color.g, this.WorldName.color.b, newValue);
        }
        public void InitialPlayerDelay(float delay, PlayerControl[] players, Action delayFinishedCallback)
        {
            StartCoroutine(DelayPlayerToggle(delay, players, false, delayFinishedCallback));
        }
        private void SetFadingVisible(bool visible)
        {
            // Toggles only the fader's MeshRenderer; its GameObject stays active.
            IntroAnimator.gameObject.GetComponent<MeshRenderer>().enabled = visible;
        }
        public void IntroTransition()
        {
            StartCoroutine(LevelUITransition());
        }
        public void IntroTransitionWithTutorial(GameObject tutorial , SimpleTransition transition)
        {
            StartCoroutine(StackIntroTransitionWithTutorial(tutorial, transition));
        }

        private IEnumerator StackIntroTransitionWithTutorial(GameObject tutorial, SimpleTransition transition)
        {
            // Waiting on the nested coroutine delays the tutorial fade until LevelUITransition's
            // wait has passed; the tutorial parent is set only then, right before its setter is
            // used.
            yield return StartCoroutine(LevelUITransition());
            CurrentTutorialParent = tutorial;
            yield return StartCoroutine(TransitionMethod(transition, transition.From, transition.To, SetTutorialAlpha));
        }
        
        public void OutroTransition()
        {
            // Nothing happens unless OutroScreen evaluates true. EndLvl goes true after 0.3 s and
            // back after another 1 s, while the finished clip plays at once.
            if (OutroScreen)
            {

                this.SetFadingVisible(true);
                StartCoroutine(DelayedAnimatorValue(0.3f, "EndLvl", true, 1f));
                this.PlayLevelFinishedSFX();
            }
        }
        private IEnumerator LevelUITransition()
        {
            // The wait uses IntroLevelNumber's delay plus animation time, or else IntroScreen's.
            // For example, delay 1 and animation 2 make callers wait 3 s, even if the level name
            // fade runs longer.
            float transitionTimeLevelName = 0;
            if (IntroLevelNumber)
            {
                transitionTimeLevelName = IntroLevelNumber.DelayTime + IntroLevelNumber.AnimationTime;
            } else if (IntroScreen)
            {
                transitionTimeLevelName = IntroScreen.DelayTime + IntroScreen.AnimationTime;
            }
            // Both StartLvl coroutines start now and time from now. With delay 0.2 and animation
            // 1, StartLvl is true at 0.2 s and false at 0.7 s. It is true again with the intro
            // clip at 1 s, false at 1.5 s, and the fader is hidden at 2.5 s. IntroScreen is read
            // here even when IntroLevelNumber is set.
            StartCoroutine(DelayedAnimatorValue(IntroScreen.DelayTime, "StartLvl", true, 0.5f));
            StartCoroutine(IntroStartLevelWithSFX(IntroScreen.AnimationTime, "StartLvl", true, 0.5f));
            if (IntroLevelNumber)
                StartCoroutine(TransitionMethod(IntroLevelNumber, IntroLevelNumber.From, IntroLevelNumber.To, SetLevelNumberAlpha));
            // These fades are started, not awaited, so they run alongside the wait below.
            StartCoroutine(TransitionMethod(IntroLevelName, IntroLevelName.From, IntroLevelName.To, SetLevelNameAlpha));
            yield return new WaitForSeconds(transitionTimeLevelName);
        }
        private IEnumerator IntroStartLevelWithSFX(float delay,string valueName, bool value, float resetTime)
        {
            yield return new WaitForSeconds(delay);
            IntroAnimator.SetBool(valueName, value);
            PlayIntroSFX();
            yield return new WaitForSeconds(resetTime);
            IntroAnimator.SetBool(valueName, !value);
            yield return new WaitForSeconds(1);
            SetFadingVisible(false); //disable the fader logic cuz of performance issues in the level
        }
        private IEnumerator DelayedAnimatorValue(float delay, string valueName, bool value, float resetTime)
        {
            yield return new WaitForSeconds(delay);
            IntroAnimator.SetBool(valueName, value);
            // A resetTime of zero or less leaves the value set.
            if (resetTime > 0)
            {
                yield return new WaitForSeconds(resetTime);
                IntroAnimator.SetBool(valueName, !value);
            }
        }
        public void FadeInIngameElements(float maindelay, SimpleTransition transition)
        {
            StartCoroutine(StackedIngameElements(maindelay, transition));
        }
        private IEnumerator StackedIngameElements(float maindelay, SimpleTransition transition)
        {
            IComparer myComparer = new IngameElementSorter();
            // Sorted by name, case-insensitively, so the fade order follows names: A1 before b2.
            GameObject[] elements = GameObject.FindGameObjectsWithTag("IngameText");
            Array.Sort(elements, myComparer);
            // Every element is set to the From alpha first, so none shows before its turn.
            foreach (GameObject element in elements)
            {
                CurrentIngameElement = element;
                SetIngameElementAlpha(transition.From);


            }

            yield return new WaitForSeconds(maindelay);
            foreach (GameObject element in elements)
            {
                CurrentIngameElement = element;
                // Each element finishes its fade, then 0.1 s passes, before the next one starts;
                // CurrentIngameElement must point at that element for the setter.
                yield return StartCoroutine(TransitionMethod(transition, transition.From, transition.To, SetIngameElementAlpha));
                yield return new WaitForSeconds(0.1f);
            }
        }
        //Compare two GameObjects for Sorting
        public class IngameElementSorter : IComparer
        {
            int IComparer.Compare(object x, object y)
            {
                // Arguments that aren't GameObjects throw on the cast; names are compared with
                // CaseInsensitiveComparer under the current culture.
                return (new CaseInsensitiveComparer().Compare(((GameObject)x).name, ((GameObject)y).name));

            }
        }
    }
}
