/*
 * Base for the music and SFX controllers. Awake calls the virtual LoadReferences, where subclasses
 * set VolumeParameterName, and builds an 11-step volume-to-dB table. Snapshot transitions run as
 * two coroutines that share state: a tween or curve writes blend weights into
 * _CurrentSnapshotWeighting, and SpecificMixerUpdating pushes those weights to TransitionMixer on
 * every tick. A new TransitionSnapshot call replaces the shared arrays that a running updater
 * reads.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using SelsaRio.Schlicht.Menu;
using System.Collections.Generic;
using SelsaRio.Schlicht.Tools;
using System.Linq;

namespace SelsaRio.Schlicht.Audio
{
    public abstract class SoundControl : CutSceneLogic
    {
        //assign Audio Mixers
        public AudioMixer MainMixer;
        public AudioMixer TransitionMixer;

        protected string VolumeParameterName;
        protected WorldOrder WorldOrder;

        // Transition Stuff
        protected float _TempWeightFrom;
        protected AudioMixerSnapshot[] _CurrentFromToSnapshots;
        protected float[] _CurrentSnapshotWeighting;        

        /// <summary>
        /// Linear gain range mapped to dB steps. For example, i=10 gives 20*log10(1.05) ≈ 0.42.
        /// </summary>
        public Vector2 dbRange = new Vector2(0.001f, 1.05f);
        List<float> dbValues = new List<float>();

        /// <summary>
        /// Writes to MainMixer under the name a subclass set in LoadReferences.
        /// </summary>
        public void SetVolume(float newVolume)
        {
            MainMixer.SetFloat(VolumeParameterName, newVolume);
        }       

        protected override void Awake()
        {
            LoadReferences();

            // Builds 11 entries, volume 0 to 10. For example, i=0 gives 20*log10(0.001) = -60.
            for (int i = 0; i <= 10; i++)
            {
                float gain = Mathf.Lerp(dbRange.x, dbRange.y, i * 0.1f);
                float db = 20 * Mathf.Log10(gain);
                dbValues.Add(db);
            }
        }

        /// <summary>
        /// Out-of-range input is clamped, so 15 returns the last entry. Volume 5 uses gain
        /// Lerp(0.001, 1.05, 0.5) = 0.5255, which gives 20*log10(0.5255) ≈ -5.59 dB.
        /// </summary>
        public float GetDBValue(int volume)
        {
            volume = Mathf.Clamp(volume, 0, 10);
            return dbValues[volume];
        }

        protected override void LoadReferences()
        {
            WorldOrder = Bootstraper.Instance.WorldOrder;
        }

        /// <summary>
        /// Samples the curve every fixedDeltaTime, then sets the value at 1 so the end state is
        /// exact. With TransitionTime 1 and a step of 0.02 that is about 50 samples; with
        /// TransitionTime 0 the loop is skipped and only the end value is set.
        /// </summary>
        protected IEnumerator TransitionCurve(SnapshotTransition transition)
        {
            YieldInstruction tick = new WaitForSeconds(Time.fixedDeltaTime);

            if (transition.DelayTime > 0) yield return new WaitForSeconds(transition.DelayTime);

            for (float timer = 0; timer < transition.TransitionTime; timer += Time.fixedDeltaTime)
            {
                SetWeighting(transition.CustoumCurve.Evaluate(timer / transition.TransitionTime));
                yield return tick;
            }
            SetWeighting(transition.CustoumCurve.Evaluate(1));
        }

        protected IEnumerator TransitioningWithTween(float delay, float time, float from, float to, iTween.EaseType easeType)
        {
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", from,
                "to", to,
                "delay", delay,
                "time", time,
                "easetype", easeType,
                "onupdate", "SetWeighting"
                ));

            yield return new WaitForSeconds(time);
        }

        /// <summary>
        /// Runs alongside the tween or curve and hands the mixer the latest weights on each tick;
        /// the extra tick and the final call apply the last weights written.
        /// </summary>
        protected IEnumerator SpecificMixerUpdating(float delay, float time)
        {
            YieldInstruction tick = new WaitForSeconds(Time.fixedDeltaTime);

            if (delay > 0) yield return new WaitForSeconds(delay);

            for (float timer = 0; timer < time; timer += Time.fixedDeltaTime )
            {
                TransitionMixer.TransitionToSnapshots(_CurrentFromToSnapshots, _CurrentSnapshotWeighting, Time.fixedDeltaTime);
                yield return tick;
            }
            yield return tick;
            TransitionMixer.TransitionToSnapshots(_CurrentFromToSnapshots, _CurrentSnapshotWeighting, Time.fixedDeltaTime);
        }

        /// <summary>
        /// The value weights the first snapshot and its complement the second, so 0.25 gives {0.25,
        /// 0.75}.
        /// </summary>
        protected void SetWeighting(float newValue)
        {
            _CurrentSnapshotWeighting[0] = newValue;
            _CurrentSnapshotWeighting[1] = 1-newValue;
        }
               
        /// <summary>
        /// Weights start at {1, 0}, fully on the first snapshot, and the tween runs from 1 to 0
        /// toward the second; reverse swaps which snapshot is first. forceInit jumps the mixer to
        /// the start state almost instantly before blending.
        /// </summary>
        protected virtual IEnumerator TransitionSnapshot(SnapshotTransition transition, bool reverse = false, bool forceInit = false)
        {
            _CurrentSnapshotWeighting = new float[] { 1, 0 };
            _CurrentFromToSnapshots = new AudioMixerSnapshot[] { transition.From, transition.To };

            if (reverse) _CurrentFromToSnapshots = new AudioMixerSnapshot[] { transition.To, transition.From };

            if(forceInit)
                TransitionMixer.TransitionToSnapshots(_CurrentFromToSnapshots, _CurrentSnapshotWeighting, 0.0001f);

            StartCoroutine(SpecificMixerUpdating(transition.DelayTime, transition.TransitionTime));

            if (transition.UseEasing)            
                yield return StartCoroutine(TransitioningWithTween(transition.DelayTime, transition.TransitionTime, 1, 0, transition.Easing));                            
            else            
                yield return StartCoroutine(TransitionCurve(transition));
        }
    }
}
