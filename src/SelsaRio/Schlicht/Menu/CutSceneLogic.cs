/*
 * Abstract base for cut-scene scripts that animate a single float through a SetValue callback.
 * Subclasses supply LoadReferences, which Awake calls, and then run TransitionMethod as a
 * coroutine. With UseEasing it hands the tween to iTween and waits out its duration, optionally
 * tweening back; otherwise it samples the transition's AnimationCurve every frame.
 * DelayPlayerToggle swaps player visibility after a delay.
 */
using SelsaRio.Schlicht.Audio;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.Schlicht.Menu {
	public abstract class CutSceneLogic : MonoBehaviour {
		protected delegate void SetValue (float newValue);
		protected abstract void LoadReferences ();

		protected virtual void Awake () {
			LoadReferences ();
		}

		protected virtual IEnumerator TransitionEasing (SimpleTransition transition, float from, float to, SetValue valueMethod) {
			Fading (transition.DelayTime, transition.AnimationTime, from, to, transition.Easing, valueMethod);
			// The coroutine only waits while iTween drives the values. Example: delay 1, time 2
			// and reverse after 0.5 give 1 + 2 + 0.5 + 2 = 5.5 seconds in total.
			yield return new WaitForSeconds (transition.DelayTime + transition.AnimationTime);
			if (transition.AutoReverse) {
				yield return new WaitForSeconds (transition.TimeUntilReverse);
				// The reverse tween has no delay because the waits above already covered it.
				Fading (0, transition.AnimationTime, to, from, transition.Easing, valueMethod);
				yield return new WaitForSeconds (transition.AnimationTime);
			}
		}
		protected virtual IEnumerator TransitionEasing (SimpleTransition transition, SetValue valueMethod) {
			Fading (transition.DelayTime, transition.AnimationTime, transition.From, transition.To, transition.Easing, valueMethod);
			yield return new WaitForSeconds (transition.DelayTime + transition.AnimationTime);
			if (transition.AutoReverse) {
				yield return new WaitForSeconds (transition.TimeUntilReverse);
				Fading (0, transition.AnimationTime, transition.To, transition.From, transition.Easing, valueMethod);
				yield return new WaitForSeconds (transition.AnimationTime);
			}
		}
		protected virtual IEnumerator TransitionCurve (SimpleTransition transition, SetValue valueMethod) {
			YieldInstruction tick = new WaitForEndOfFrame ();

			if (transition.DelayTime > 0)
				yield return new WaitForSeconds (transition.DelayTime);
			// t / AnimationTime runs from 0 toward 1, and the curve output goes straight to the
			// callback, so From, To and AutoReverse are not read on this path.
			for (float t = 0; t < transition.AnimationTime; t += Time.deltaTime) {
				valueMethod.Invoke (transition.CustoumCurve.Evaluate (t / transition.AnimationTime));
				yield return tick;
			}
			// The last loop step usually stops short of 1, so the curve's end value is applied
			// explicitly; with AnimationTime 0 the loop is skipped and only this call runs.
			valueMethod.Invoke (transition.CustoumCurve.Evaluate (1));
		}
		/// <summary>
		/// iTween receives the callback by method name only, so it must be a named method on a
		/// component of this GameObject that takes the float.
		/// </summary>
		protected virtual void Fading (float delay, float time, float from, float to, iTween.EaseType easeType, SetValue valueMethod) {
			iTween.ValueTo(gameObject,
				iTween.Hash(
					"from", from,
					"to", to,
					"delay", delay,
					"time", time,
				"easetype", easeType,
				"onupdate", valueMethod.Method.Name));
		}

		/// <summary>
		/// Players first get FirstEnabled, then its opposite after delay seconds, and only after
		/// that is the callback invoked.
		/// </summary>
		protected virtual IEnumerator DelayPlayerToggle (float delay, PlayerControl[] players, bool FirstEnabled, Action delayFinishedCallback) {
			Array.ForEach (players, item => item.SetVisible (FirstEnabled));
			yield return new WaitForSeconds (delay);
			Array.ForEach (players, item => item.SetVisible (!FirstEnabled));
			delayFinishedCallback ();
		}
		/// <summary>
		/// The from/to pair reaches only the easing branch; the curve branch ignores it.
		/// </summary>
		protected virtual IEnumerator TransitionMethod (SimpleTransition transition, float from, float to, SetValue valueMethod) {
			if (transition.UseEasing)
				yield return StartCoroutine (TransitionEasing (transition, from, to, valueMethod));
			else
				yield return StartCoroutine (TransitionCurve (transition, valueMethod));
		}
		protected virtual IEnumerator TransitionMethod (SimpleTransition transition, SetValue valueMethod) {
			if (transition.UseEasing)
				yield return StartCoroutine (TransitionEasing (transition, valueMethod));
			else
				yield return StartCoroutine (TransitionCurve (transition, valueMethod));
		}
	}
}
