/*
 * Plays a fade and a scale transition on a text and an optional background image, and can then
 * reset and hide the object. StartEffect activates the object and runs both transitions at once
 * through TransitionMethod, which is given SetAlpha and SetScale to apply. Reset sets both back to
 * their From values.
 */
namespace SelsaRio.Schlicht.Menu.UI
{
    using System.Collections;
    using Tools;
    using UnityEngine;
    using UnityEngine.UI;

    public class UITextEffect : CutSceneLogic
    {
        public SimpleTransition FadeTransition;
        public SimpleTransition ScaleTransition;


        [HideInInspector] public float LongestAnimationTime;

        public bool HideAfterEffect = true;
        public bool IncludeBackground = true;
        private Image Background;
        private Text Text;

        protected override void Awake()
        {
            base.Awake();
            // Largest animation time of the two transitions, without their delays; a missing
            // transition counts as 0.
            var fadeTime = FadeTransition ? FadeTransition.AnimationTime : 0;
            var scaleTime = ScaleTransition ? ScaleTransition.AnimationTime : 0;

            LongestAnimationTime = Mathf.Max(fadeTime, scaleTime);
        }

        public void StartEffect()
        {
            // The object is activated first because Unity cannot start coroutines on an inactive
            // object.
            if (!gameObject.activeSelf) gameObject.SetActive(true);

            StartCoroutine(EffectTransitions());
        }

        private IEnumerator TextEffect()
        {
            yield return null;
        }

        private IEnumerator EffectTransitions()
        {
            float totalAnimationTime = 0;

            if (FadeTransition)
            {
                StartCoroutine(TransitionMethod(FadeTransition, SetAlpha));
                // The hide wait adds both delay-plus-duration totals, even though the transitions
                // run together; a fade of 0.5 + 1 and a scale of 0 + 2 give a 3.5 second wait.
                totalAnimationTime += FadeTransition.DelayTime + FadeTransition.AnimationTime;
            }

            if (ScaleTransition)
            {
                StartCoroutine(TransitionMethod(ScaleTransition, SetScale));
                totalAnimationTime += ScaleTransition.DelayTime + ScaleTransition.AnimationTime;
            }


            if (HideAfterEffect)
            {
                yield return new WaitForSeconds(totalAnimationTime);

                Reset();

                gameObject.SetActive(false);
            }
        }

        private void setScale(float newfactor)
        {
            transform.localScale = Vector3.one * newfactor;
        }

        protected override void LoadReferences()
        {
            Text = GetComponentInChildren<Text>();

            // Only looked up when IncludeBackground is set; SetAlpha uses it under the same
            // condition.
            if (IncludeBackground) Background = GetComponentInChildren<Image>();
        }

        private void SetAlpha(float newValue)
        {
            // Changes only the alpha channel; the background follows when IncludeBackground is
            // set.
            Text.color = SchlichtStatics.GetColorAlpha(Text.color, newValue);

            if (IncludeBackground)
                Background.color = SchlichtStatics.GetColorAlpha(Background.color, newValue);
        }

        private void SetScale(float newValue)
        {
            transform.localScale = Vector3.one * newValue;
        }

        public void Reset()
        {
            if (FadeTransition) SetAlpha(FadeTransition.From);

            if (ScaleTransition) setScale(ScaleTransition.From);
        }
    }
}
