/*
 * Base for objects that react to stream particles. Each particle hit from a StreamMechanic marks
 * the object as in a stream, compares the stream's colour with Interactable_Color and raises
 * onInOwnStream or onInOtherStream, and Start subscribes the subclass handlers to those events. A
 * fixed-step loop ends the contact once no hit has arrived for _StreamResetTime, then calls the
 * matching reset handler. Start also stores position and scale for Reset and registers the object
 * with a LevelControl or, failing that, a ChallengeIngameMenuControl.
 */
using System.Collections;
using UnityEngine;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Tools;
using SelsaRio.Schlicht.Menu;

namespace SelsaRio.Schlicht.Level
{
    public abstract class StreamInteractable : iTweenable, ILevelObject
    {
        #region properties
        [Header("If this is used on the Player it defines the Core Color!")]
        public SchlichtColor Interactable_Color;

        /// <summary>
        /// Captured in Start and restored by Reset once its animation has finished.
        /// </summary>
        protected Vector3 _StartPosition;
        protected Vector3 _OriginalSize;

        protected bool _InStream;
        protected bool _InOwnStreamColor;

        /// <summary>
        /// Seconds since the last particle hit while in a stream; each hit sets it back to zero.
        /// </summary>
        protected float _StreamResetCount = 0;
        /// <summary>
        /// With 0.02-second fixed steps, the contact ends on about the eighth step without a hit (8
        /// × 0.02 = 0.16 ≥ 0.15).
        /// </summary>
        protected float _StreamResetTime = 0.15f;

        protected bool _IsAlive = true;

        public bool IsAlive
        {
            get
            {
                return _IsAlive;
            }
        }

        protected bool _isAnimating;

        public bool IsAnimating
        {
            get
            {
                return _isAnimating;
            }
        }

        public event OnInStream onInOwnStream;

        public event OnInStream onInOtherStream;

        public event OnInStreamLeft onOtherStreamLeft;

        protected AbstractLevelControl _LevelControl;   

        #endregion

        #region methods

        /// <summary>
        /// Called on every Particle Hit from the Streams
        /// </summary>
        public virtual void OnParticleCollision(GameObject other)
        {
            // Dead objects and particles without a parent are ignored; that parent must hold the
            // StreamMechanic for the hit to count.
            if (_IsAlive && other.transform.parent != null)
            {
                if (other.transform.parent.GetComponent<StreamMechanic>() != null)
                {
                    _InOwnStreamColor = other.transform.parent.GetComponent<StreamMechanic>().StreamColor == Interactable_Color;

                    // OTHER counts as the object's own colour for any stream, so for such an
                    // object InStreamLogic never raises onInOtherStream.
                    if (Interactable_Color == SchlichtColor.OTHER)
                    {
                        _InOwnStreamColor = true;
                    }

                    _InStream = true;
                    _StreamResetCount = 0;

                    InStreamLogic();
                }
            }
        }


        /// <summary>
        /// Resets the Vehicle after a death
        /// </summary>
        /// <param name="resetDelay">Wait Time before the reseting starts</param>
        public virtual IEnumerator Reset(float resetDelay)
        {
            yield return new WaitForSeconds(resetDelay);
            // The subclass animation runs to completion first, so the jump back to the start
            // position and scale comes after it.
            yield return StartCoroutine(ResetAnimation());
            transform.position = _StartPosition;
            transform.localScale = _OriginalSize;
            ReInitialize();
        }


        /// <summary>
        /// Sets this Object to its death State!
        /// </summary>
        public virtual void Die()
        {
            // Only clears the flag, which makes OnParticleCollision ignore hits; nothing in this
            // class sets it back.
            if (IsAlive)
            {
                _IsAlive = false;
            }
        }

        protected virtual void OnDestroy()
        {
            UnregisterOnInStream();
            _LevelControl.allInteractables.Remove(this);
        }

        /// <summary>
        /// Unity Start
        /// </summary>
        protected virtual void Start()
        {
            _StartPosition = transform.position;
            _OriginalSize = transform.localScale;
            RegisterOnInStream();
            StartCoroutine(InStreamCooldownLoop());
            // One of the two controls must exist in the scene, since _LevelControl is used right
            // after this.
            _LevelControl = FindObjectOfType<LevelControl>();
            if (_LevelControl == null)
            {
                _LevelControl = FindObjectOfType<ChallengeIngameMenuControl>();
            }

            _LevelControl.allInteractables.Add(this);
        }

        protected void InStreamLogic()
        {
            if (_InStream)
            {
                if (_InOwnStreamColor)
                {
                    if (onInOwnStream != null)
                    {
                        onInOwnStream(this);
                    }
                }
                else
                {
                    if (onInOtherStream != null)
                    {
                        onInOtherStream(this);
                    }
                }
            }
        }

        protected IEnumerator InStreamCooldownLoop()
        {
            YieldInstruction tick = new WaitForFixedUpdate();
            while (this)
            {
                if (_InStream)
                {
                    _StreamResetCount += Time.fixedDeltaTime;
                    if (_StreamResetCount >= _StreamResetTime)
                    {
                        ResetInStream();
                    }
                }
                yield return tick;
            }
        }

        /// <summary>
        /// Overrides should keep these two subscriptions, because InStreamLogic reaches the
        /// abstract handlers only through the events.
        /// </summary>
        protected virtual void RegisterOnInStream()
        {
            onInOwnStream += InOwnStreamLogic;
            onInOtherStream += InOtherStreamLogic;
        }

        protected virtual void UnregisterOnInStream()
        {
            onInOwnStream -= InOwnStreamLogic;
            onInOtherStream -= InOtherStreamLogic;
        }

        private void ResetInStream()
        {
            // Uses the colour of the last hit; only leaving another colour raises
            // onOtherStreamLeft, with _StreamResetTime as its second argument.
            if (_InOwnStreamColor)
            {
                ResetInOwnStreamLogic();
            }
            else
            {
                ResetInOtherStreamLogic();
                RaiseOnOtherStreamLeft();
            }
            // Flags are cleared after the handlers run, so the handlers still see the state of the
            // contact that just ended.
            _InStream = false;
            _InOwnStreamColor = false;
            _StreamResetCount = 0;
        }

        private void RaiseOnOtherStreamLeft()
        {
            if (onOtherStreamLeft != null)
            {                
                onOtherStreamLeft(this, _StreamResetTime);
            }
        }

        /// <summary>
        /// Subclass hooks: ResetAnimation runs inside Reset, ReInitialize after it, and the stream
        /// handlers through the events and the cooldown loop.
        /// </summary>
        protected abstract IEnumerator ResetAnimation();
        protected abstract void ReInitialize();
        protected abstract void Initialize(bool isRestart);
        protected abstract void InOwnStreamLogic(StreamInteractable interactable);
        protected abstract void ResetInOwnStreamLogic();
        protected abstract void InOtherStreamLogic(StreamInteractable interactable);
        protected abstract void ResetInOtherStreamLogic();
        public abstract void OnPause(bool _state);


        #endregion
    }
}
