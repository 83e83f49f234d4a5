/*
 * Runs a challenge clock and, optionally, two counters for the time the white and black stream
 * interactables spend in the other stream. StartTimer sets the main clock to minus the start
 * delay, and Update counts it up, triggering the start effect near zero. The overload taking two
 * interactables also hooks their stream events. StopTimer halts counting, unhooks those events and
 * plays the finish effect, and FixedUpdate pushes all values to the UI groups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SelsaRio.Schlicht.Menu.UI;
using SelsaRio.Schlicht.Level;

namespace SelsaRio.Schlicht.Mechanics.Challenges
{
	public class ChallengeTimer : MonoBehaviour 
	{
		public TimerUIGroup MainTimerUI;
		public TimerUIGroup WhiteStreamTimer;
		public TimerUIGroup BlackStreamTimer;

		public UITextEffect StartTimerEffect;
		private bool StartEffectShown = false;

		public UITextEffect FinishTimerEffect;
		private bool FinishedEffectShown = false;

		public float MainSeconds;
		public float WhiteSeconds;
		public float BlackSeconds;

		StreamInteractable White;
		StreamInteractable Black;
		bool UseStreamCounters;

		bool _IsRunning = false;
		public bool IsRunning{ get{ return _IsRunning;}}

		public bool ShowWhiteTimer = true;
		public bool ShowBlackTimer = true;


		public void Start()
		{
			if(StartTimerEffect)
			{
				StartTimerEffect.gameObject.SetActive(false);
			}
			if(FinishTimerEffect)
			{
				FinishTimerEffect.gameObject.SetActive(false);
			}
		}

		private void resetTimerSeconds()
		{
			MainSeconds = 0;
			// Stream counters are cleared only once UseStreamCounters is set, and nothing here
			// clears that flag afterwards.
			if(UseStreamCounters)
			{
				WhiteSeconds = 0;
				BlackSeconds = 0;
			}
		}

		public void StartTimer(float delay)
		{
			resetTimerSeconds();
			// Example: a delay of 3 starts the clock at -3, so it reads 0 three seconds later.
			MainSeconds -= delay;
			this._IsRunning = true;
			if(StartTimerEffect && StartEffectShown)
			{
				StartTimerEffect.Reset();
			}
			StartEffectShown = false;

			if(FinishTimerEffect && FinishedEffectShown)
			{
				FinishTimerEffect.Reset();
				FinishTimerEffect.gameObject.SetActive(false);
			}
			FinishedEffectShown = false;
		}

		public void StartTimer(float delay, StreamInteractable white, StreamInteractable black)
		{
			UseStreamCounters = true;
			White = white;
			Black = black;
			// Handlers are added on every call, so StopTimer must run before calling this again,
			// or each event counts twice.
			RegisterOnStreams();
			StartTimer(delay);
		}

		void RegisterOnStreams()
		{
			White.onInOtherStream += StreamCount;
			White.onOtherStreamLeft += StreamLeft;
			Black.onInOtherStream += StreamCount;
			Black.onOtherStreamLeft += StreamLeft;
		}

		void UnregisterOnStreams()
		{
			White.onInOtherStream -= StreamCount;
			White.onOtherStreamLeft -= StreamLeft;
			Black.onInOtherStream -= StreamCount;
			Black.onOtherStreamLeft -= StreamLeft;
		}

		void StreamCount(StreamInteractable interactable)
		{
			if(_IsRunning)
			{
				if(interactable == White)
				{
					// Adds one frame's delta per event, so the total equals time spent only if the
					// event fires once per frame.
					WhiteSeconds += Time.deltaTime;
					ShowWhiteTimer = true;
				}
				else if(interactable == Black)
				{
					BlackSeconds += Time.deltaTime;
					ShowBlackTimer = true;
				}
			}
		}

		void StreamLeft(StreamInteractable interactable, float timeUntilLeftDetected)
		{
			if(interactable == White)
			{
				// Removes the time spent before leaving was detected, clamped at zero, e.g. 2.0
				// minus 0.3 gives 1.7, while 0.2 minus 0.3 gives 0.
				WhiteSeconds -= timeUntilLeftDetected;
				if(WhiteSeconds < 0)
				{
					WhiteSeconds = 0;
				}

				StartCoroutine(WhiteStreamUIAnimation());
				
			}
			else if(interactable == Black)
			{
				BlackSeconds -= timeUntilLeftDetected;
				if(BlackSeconds < 0)
				{
					BlackSeconds = 0;
				}

				StartCoroutine(BlackStreamUIAnimation());
			}

		}

		IEnumerator BlackStreamUIAnimation()
		{
			yield return new WaitForSeconds(1f);
		}

		IEnumerator WhiteStreamUIAnimation()
		{
			yield return new WaitForSeconds(1f);

		}

		public void StopTimer()
		{
			this._IsRunning = false;

			if(UseStreamCounters)
			{
				UnregisterOnStreams();
			}

			// The finish effect only plays while its parent (the timer canvas) is shown.
			if(FinishTimerEffect && FinishTimerEffect.transform.parent.gameObject.activeInHierarchy)
			{
				FinishTimerEffect.gameObject.SetActive(true);
				FinishTimerEffect.StartEffect();
				FinishedEffectShown = true;
			}

		}

		void Update () 
		{
			if (_IsRunning)
			{
				MainSeconds += Time.deltaTime;

				if(StartTimerEffect && StartTimerEffect.transform.parent.gameObject.activeInHierarchy && !StartEffectShown)
				{
					// Starts the effect so that its longest animation ends as the clock reaches
					// zero, e.g. delay 3 and length 1 trigger at -1.
					if(MainSeconds + StartTimerEffect.LongestAnimationTime >= 0)
					{
						StartTimerEffect.gameObject.SetActive(true);
						StartTimerEffect.StartEffect();
						StartEffectShown = true;
					}
				}

			}
		}

		void FixedUpdate()
		{
			// Runs whether or not the timer is running, so the UI keeps showing the last values
			// after StopTimer.
			MainTimerUI.UpdateTimerUI(MainSeconds);

			if(ShowBlackTimer)
			{
				BlackStreamTimer.UpdateTimerUI(BlackSeconds);
			}
			if(ShowWhiteTimer)
			{
				WhiteStreamTimer.UpdateTimerUI(WhiteSeconds);
			}
		}

		public float GetTotalTime()
		{
			// Example: 30 main seconds with 4 white and 2 black gives 36.
			return MainSeconds + WhiteSeconds + BlackSeconds;
		}

	}
}
