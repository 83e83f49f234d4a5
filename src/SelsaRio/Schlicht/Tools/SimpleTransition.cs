/*
 * Editor asset holding the settings for a timed value change from From to To: duration, start
 * delay, optional auto-reverse, and either an iTween easing or a custom AnimationCurve. It holds
 * data only.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Tools
{
    [CreateAssetMenu(fileName = "SimpleTransition", menuName = "FENLETIX/SimpleTransition")]
    public class SimpleTransition : ScriptableObject
    {
        /// <summary>
        /// Range limits entry in the inspector to 0–120 seconds, as it does for DelayTime; values
        /// assigned from code are not clamped.
        /// </summary>
        [SerializeField]
        [Range(0f, 120f)]
        public float AnimationTime;

        [SerializeField]
        [Range(0f, 120f)]
        public float DelayTime;

        [SerializeField]
        [Tooltip("When the AutoReverse is set, the transition is reversed after the TimeUntilReverse")]
        public bool AutoReverse;

        [SerializeField]
        [Range(0f,360f)]
        public float TimeUntilReverse;

        [SerializeField]
        public float From;

        [SerializeField]
        public iTween.EaseType Easing;

        [SerializeField]
        public AnimationCurve CustoumCurve;

        [SerializeField]
        public float To = 1;

        [SerializeField]
        [Tooltip("When the Easing is used the AnimationCurve is ignored and the From & To Values are used")]
        public bool UseEasing = true;
    }
}
