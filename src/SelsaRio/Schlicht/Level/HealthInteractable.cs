/*
 * Declares the stream and health event delegates and an abstract stream interactable whose Health
 * setter clamps at -50, caches the integer value and raises gain or loss events with the
 * difference. Start subscribes UpdateSize to both events and CheckDeath to losses, so each change
 * rescales the object and can cause death. A polling coroutine plays queued tweens while the
 * object is visible and not animating, and subclasses supply the death animation.
 */
namespace SelsaRio.Schlicht.Level {
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;

	public delegate void OnInStreamLeft(StreamInteractable interactable, float timeUntilLeftDetected);

	public delegate void OnInStream(StreamInteractable interactable);

	public delegate void OnLoseHealth(HealthInteractable interactableHealth, float healthDifference);

	public delegate void OnGainHealth(HealthInteractable interactableHealth, float healthDifference);

	public delegate void OnDeath(HealthInteractable interactableHealth);

	public abstract class HealthInteractable : StreamInteractable {
		public event OnGainHealth onGainHealth;
		public event OnLoseHealth onLoseHealth;
		public event OnDeath onDeath;

		protected float StartHealth = 100f;
		protected float _MinimumHealth = 20f;

		protected float _OriginalInStreamDamage = 15f;
		protected float _CurrentInStreamDamage = 15;
		protected float _InStreamMultiplier = 1.5f;

		protected bool _IsVisible = false;

		protected float _OriginalHealth;

		protected float _Health;
		protected int _HealthAsInt;
		protected float _HealthRatio;
		protected float _BothPlayerHealthRatio;

		protected float _tempDiff;

		protected Vector3 _OriginalScale;
		protected float _maxScale = 4.1f;
		protected float _minScale = 0.325f;

		public float Health {
			get {
				return _Health;
			}

			set {
				// The difference is taken before the clamp, so it can exceed the real change:
				// going from 10 to a set value of -100 reports -110 while health becomes -50.
				// Setting the same value raises no event.
				_tempDiff = value - _Health;
				_Health = value;

				if(_Health < -50) {
					_Health = -50;
				}

				_HealthAsInt = (int)_Health;

				if(_tempDiff > 0) {
					RaiseOnGainHealth(_tempDiff);
				}
				if(_tempDiff < 0) {
					RaiseOnLoseHealth(_tempDiff);
				}
			}
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			UnregisterOnEvents();
		}

		/// <summary>
		/// _OriginalHealth is copied from StartHealth here, and it is the divisor in
		/// UpdateHealthRatio.
		/// </summary>
		protected virtual void Awake() {
			_OriginalHealth = StartHealth;
		}

		protected override void Start() {
			base.Start();

			RegisterOnEvents();
			Initialize(false);

			StartCoroutine(CheckTweenQueue());
		}

		protected virtual void UpdateSize(HealthInteractable interactableHealth, float healthDifference) {
			UpdateHealthRatio();
			UpdateScale();
		}

		protected void UpdateHealthRatio() {
			// For example, health 150 with an original of 100 gives a ratio of 1.5, and the
			// both-player ratio is 150 / 200 = 0.75.
			_HealthRatio = _Health / _OriginalHealth;
			_BothPlayerHealthRatio = _Health / (StartHealth * 2);
		}

		/// <summary>
		/// A ratio of 1.5 scales by lerp(1, 4.1, 0.5) = 2.55, and 0.5 scales by lerp(0.325, 1, 0.5)
		/// = 0.6625. Because the lerp is unclamped, a ratio of 3 gives 7.2 and negative health
		/// shrinks below 0.325.
		/// </summary>
		protected virtual void UpdateScale() {
			if(_HealthRatio > 1) {
				transform.localScale = _OriginalScale * Mathf.LerpUnclamped(1f, _maxScale, _HealthRatio - 1);
			} else {
				transform.localScale = _OriginalScale * Mathf.LerpUnclamped(_minScale, 1, _HealthRatio);
			}
		}

		/// <summary>
		/// Compares the truncated integer, so 19.9 becomes 19 and dies. A loss that happens while
		/// animating is ignored until a later loss.
		/// </summary>
		protected void CheckDeath(HealthInteractable interactableHealth, float healthDiff) {
			if(!_isAnimating && _IsAlive && _HealthAsInt < _MinimumHealth) {
				Die();
			}
		}

		/// <summary>
		/// The IsAlive guard makes repeated calls do nothing; onDeath is raised before the death
		/// animation starts.
		/// </summary>
		public override void Die() {
			if(IsAlive) {
				_IsAlive = false;
				RaiseOnDeath();
				StartCoroutine(DeathAnimation());
			}
		}

		/// <summary>
		/// Each hit in the object's own stream costs the current damage and then raises it by 1.5
		/// times: starting at 100, health goes to 85, 62.5, 28.75 (int 28, still alive), then
		/// -21.875, which dies.
		/// </summary>
		protected override void InOwnStreamLogic(StreamInteractable interactable) {
			if(_IsAlive) {
				Health -= _CurrentInStreamDamage;
				_CurrentInStreamDamage = _CurrentInStreamDamage * _InStreamMultiplier;

				_InOwnStreamColor = false;
			}
		}

		protected void RaiseOnGainHealth(float healthDifference) {
			if(onGainHealth != null) {
				onGainHealth(this, healthDifference);
			}
		}

		protected void RaiseOnLoseHealth(float healthDifference) {
			if(onLoseHealth != null) {
				onLoseHealth(this, healthDifference);
			}
		}

		protected void RaiseOnDeath() {
			if(onDeath != null) {
				onDeath(this);
			}
		}

		/// <summary>
		/// The queue is checked every five fixed timesteps until this component is destroyed, and
		/// each dequeued tween runs to its end before the next check.
		/// </summary>
		protected virtual IEnumerator CheckTweenQueue() {
			YieldInstruction tick = new WaitForSeconds(Time.fixedDeltaTime * 5);

			while(this) {
				// Add current size after Tween from Queue
				if(tweenQueue.Count > 0 && !_isAnimating && _IsVisible) {
					yield return StartCoroutine(tweenQueue.Dequeue());
				}
				yield return tick;
			}
		}

		protected abstract IEnumerator DeathAnimation();

		protected virtual void RegisterOnEvents() {
			onGainHealth += UpdateSize;
			onLoseHealth += UpdateSize;
			onLoseHealth += CheckDeath;
		}

		protected virtual void UnregisterOnEvents() {
			onGainHealth -= UpdateSize;
			onLoseHealth -= UpdateSize;
			onLoseHealth -= CheckDeath;
		}

		public float HealthRatio {
			get {
				return _HealthRatio;
			}
		}

		public float BothPlayerHealthRatio {
			get {
				return _BothPlayerHealthRatio;
			}
		}

		public int HealthAsInt {
			get {
				return _HealthAsInt;
			}
		}

		public float MinimumHealth {
			get {
				return _MinimumHealth;
			}
		}

		public bool IsVisible {
			get {
				return _IsVisible;
			}
			set {
				_IsVisible = value;
			}
		}
	}
}
