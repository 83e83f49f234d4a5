/*
 * Asset that holds the pair of mixer snapshots, the delay and duration in seconds, and the easing
 * or curve that SoundControl.TransitionSnapshot uses to blend between them.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace SelsaRio.Schlicht.Menu
{
    [CreateAssetMenu(fileName = "SnapshotTransition", menuName = "DERU/SnapshotTransition")]
    public class SnapshotTransition : ScriptableObject
    {
        [Tooltip("From Snapshot is only used when using Custoum Easing or Curve")]
        public AudioMixerSnapshot From;
        [Tooltip("To Snapshot is always needed!")]
        public AudioMixerSnapshot To;
        /// <summary>
        /// The Range affects only the inspector slider.
        /// </summary>
        [Range(0,120)]
        public float TransitionTime;
        [Range(0, 120)]
        public float DelayTime;


        [Tooltip("When the Easing is used the Curve is ignored")]
        public bool UseEasing = true;
        public iTween.EaseType Easing;
        public AnimationCurve CustoumCurve;
    }
}
