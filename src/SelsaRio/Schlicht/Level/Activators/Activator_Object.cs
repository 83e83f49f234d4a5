using System.Collections;
using System.Collections.Generic;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Level.Player;
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Activators {

    /// <summary>
    /// This class represents an Activator (on and off) element (such as a cage)
    /// It has various streams on the object (the Colliders) which detect incoming particle streams.
    /// Each time an activation happens, the respective methods are being called.
    /// </summary>
    public class Activator_Object : MonoBehaviour {

        /// <summary>
        /// The default color for this activator
        /// </summary>
        public SchlichtColor baseColor = default(SchlichtColor);

        /// <summary>
        /// The color that is currently used to
        /// inactivate this object.
        /// This value changes based off the incoming stream(s).
        /// </summary>
        public SchlichtColor fillColor = default(SchlichtColor);
        
        private Action_Base linkedAction;
        /// <summary>
        /// The current state of the activator
        /// </summary>
        public Activator_STATE _state = Activator_STATE.no_Income;

        /// <summary>
        /// The animator of the visual blocker
        /// </summary>
        private Animator visualAnimator;

        /// <summary>
        /// A list of all incoming streams ot this object
        /// </summary>
        public List<ParticleSystem> _hittingStreams = new List<ParticleSystem>();

        /// <summary>
        /// This is used to handle the update cycle and
        /// dynamically update all registered streams
        /// </summary>
        private List<float> _hitStreamsTimeSinceHit = new List<float>();

        /// <summary>
        /// The number of black and white streams at the last update
        /// </summary>
        private int _blackStreams, _whiteStreams;
        public bool paused;

        /// <summary>
        /// Indicator for the color that is needed to
        /// inactivate the object
        /// </summary>
        public SpriteRenderer EditorIndicator;
        
        /// <summary>
        /// The time after which a stream should be considered inactive
        /// </summary>
        private float timeDeactivate = 0.2f;
        private GameObject CageAnim;

        /// <summary>
        /// Shows if vehicles hit by this object should get hurt
        /// </summary>
        public bool noDamage;

        /// <summary>
        /// Initializes the visuals
        /// </summary>
        private void Awake()
        {
            // An action assigned earlier is kept; otherwise the first Action_Base on this object
            // is used.
            if (linkedAction == null)
                linkedAction = GetComponent<Action_Base>();
            // A child named "Blocker_Visual" with an Animator is required.
            visualAnimator = transform.Find("Blocker_Visual").GetComponent<Animator>();
            fillColor = baseColor;
        }

        /// <summary>
        /// No income at the beginning and start the update cycle
        /// </summary>
        private void Start()
        {
            _state = Activator_STATE.no_Income;
            StartCoroutine(StateCheck());
        }

        /// <summary>
        /// The update cycle
        /// </summary>
        private IEnumerator StateCheck()
        {
            while (true)
            {
                // While paused, the timers do not advance, so streams are not dropped during a
                // pause.
                if (!paused)
                    for (int i = 0; i < _hittingStreams.Count; i++)
                    {
                        _hitStreamsTimeSinceHit[i] += Time.deltaTime;
                        // A stream is dropped once it has gone 0.2 seconds without a collision
                        // refreshing it.
                        if (_hitStreamsTimeSinceHit[i] > timeDeactivate)
                        {
                            UnregisterSystem(i);
                            // Removing an entry shifts the lists, so the loop stops after one
                            // removal and the rest are checked on the next frame.
                            break;
                        }
                    }

                yield return null;
            }
            // ReSharper disable once IteratorNeverReturns
        }

        /// <summary>
        /// If the vehicle's color differs to the
        /// required color for this object, damage it.
        /// </summary>
        /// <param name="_vehicle">The Vehicle that collides with the object</param>
        public void Hit(VehicleControl _vehicle)
        {
            if (noDamage)
                return;
            // Damage happens when the vehicle differs from the fill colour or when both colours hit
            // at once; a vehicle of the fill colour is not hurt.
            if (fillColor != _vehicle.Interactable_Color || _state == Activator_STATE.both_Income)
            {
                _vehicle.Health -= 10;
            }
        }

        /// <summary>
        /// Handles the different states of the object and plays the various animations
        /// </summary>
        public void ChangeVisuals()
        {
            if (_state == Activator_STATE.no_Income && transform.parent != null)
            {
                // Only a parent named "CageAnim" gets the cage animation; with any other parent,
                // CageAnim becomes this object and nothing is started.
                if (transform.parent.name == "CageAnim")
                {
                    CageAnim = transform.parent.gameObject;
                }
                else
                    CageAnim = gameObject;

                // The delay coroutine is started once, only when the parent was taken as the cage.
                if (CageAnim != gameObject)
                {
                    StartCoroutine(CageAnimationDelay());
                }
            }

            if (_state == Activator_STATE.black_Income)
            {
                visualAnimator.SetInteger("ColorState", 0);
                fillColor = SchlichtColor.BLACK;
            }
            else if (_state == Activator_STATE.white_Income)
            {
                visualAnimator.SetInteger("ColorState", 1);
                fillColor = SchlichtColor.WHITE;
            }
            else if (_state == Activator_STATE.both_Income)
            {
                // When both colours hit, the fill colour keeps its last single value.
                visualAnimator.SetInteger("ColorState", 2);
            }
        }

        private IEnumerator CageAnimationDelay()
        {
            CageAnim.GetComponent<Cage_Animation>().NoStream();
            yield return new WaitForSeconds(0.5f);
            // The cage only changes if no stream has arrived during the half second.
            if (_state == Activator_STATE.no_Income)
            {
                CageAnim.GetComponent<Cage_Animation>().ChangeAnimation();
            }
        }

        /// <summary>
        /// If a stream is colliding with the particle system, register it.
        /// If it is already registered, reset the timer to avoid inconsistency.
        /// </summary>
        /// <param name="_streamMechanic">The particle system</param>
        /// <param name="_hitObject">The collider object</param>
        /// <param name="_collisionEvent">The hit's collision, handed on to the action</param>
        public void RegisterSystem(ParticleSystem _streamMechanic, GameObject _hitObject, ParticleCollisionEvent _collisionEvent)
        {
            if (_hittingStreams.Contains(_streamMechanic))
            {
                var i = _hittingStreams.IndexOf(_streamMechanic);
                // A stream that is already known only has its timer reset, so the action is not
                // started again.
                _hitStreamsTimeSinceHit[i] = 0;
            }
            else
            {
                _hittingStreams.Add(_streamMechanic);
                _hitStreamsTimeSinceHit.Add(0);
                // The timer list is kept index-aligned with the stream list, so both must change
                // together.
                UpdateSystems();
            }
            linkedAction.Hit_Action(_streamMechanic.gameObject, _hitObject, _collisionEvent);
        }

        /// <summary>
        /// If a collision has ended, unregister it
        /// </summary>
        /// <param name="_id">The id of the stream with it's data</param>
        public void UnregisterSystem(int _id)
        {
            _hittingStreams.RemoveAt(_id);
            _hitStreamsTimeSinceHit.RemoveAt(_id);
            UpdateSystems();
            // Hit_Action_End is called after UpdateSystems, even when the remaining count is zero.
            linkedAction.Hit_Action_End();
        }

        /// <summary>
        /// Update all streams that impact this object right now and
        /// apply the respective action and change the animation accordingly
        /// </summary>
        private void UpdateSystems()
        {
            var state = _state;
            int black = 0, white = 0;
            // The empty case stops the action and returns before the count, so Start_Action is
            // never called with zero streams.
            if (_hittingStreams.Count == 0 && _state != Activator_STATE.no_Income)
            {
                _state = Activator_STATE.no_Income;
                UpdateColors(0, 0);
                linkedAction.Stop_Action();
                ChangeVisuals();
                return;
            }

            for (int i = 0; i < _hittingStreams.Count; i++)
            {
                // Each stream's colour comes from the StreamMechanic on it or above it, which must
                // exist.
                var streamControl = _hittingStreams[i].GetComponentInParent<StreamMechanic>();
                var altCol = streamControl.StreamColor;

                if (altCol == SchlichtColor.BLACK)
                    black++;
                else if (altCol == SchlichtColor.WHITE)
                {
                    white++;
                }
            }

            // When no stream is black or white, the previous state is kept.
            if (black > 0 && white == 0)
                state = Activator_STATE.black_Income;
            else if (0 < white && black == 0)
                state = Activator_STATE.white_Income;
            else if (black > 0 && white > 0)
                state = Activator_STATE.both_Income;

            _state = state;
            ChangeVisuals();
            UpdateColors(black, white);
            // The action receives the current stream count, which Action_ScaleDynamic uses as its
            // step index.
            linkedAction.Start_Action(_hittingStreams.Count);
        }

        /// <summary>
        /// Call the action's support hooks when black or white streams start or stop hitting
        /// </summary>
        private void UpdateColors(int black, int white)
        {
            if (_blackStreams == 0 && black > 0)
                linkedAction.BlackStart();
            else if (_blackStreams > 0 && black == 0)
                linkedAction.BlackStop();
            if (_whiteStreams == 0 && white > 0)
                linkedAction.WhiteStart();
            else if (_whiteStreams > 0 && white == 0)
                linkedAction.WhiteStop();
            _blackStreams = black;
            _whiteStreams = white;
        }

        /// <summary>
        /// Broadcast function that can be called
        /// via unity editor events
        /// </summary>
        public void StartAction()
        {
            linkedAction.Start_Action();
        }

        /// <summary>
        /// Broadcast function that can be called
        /// via unity editor events
        /// </summary>
        public void StopAction()
        {
            linkedAction.Stop_Action();
        }

        public void OnPause(bool state)
        {
            paused = state;
        }

        /// <summary>
        /// Reset all 
        /// </summary>
        public void ResetAllActions()
        {
            linkedAction.Reset();
        }
    }
}
