/*
 * Runs a two-color challenge in which the white and black players each advance through their own
 * ordered array of layers. Each started layer's gate raises an event when a player of its color
 * reaches it. The handler moves that gate onto the next gate, then starts the next layer and
 * subscribes to that layer's gate. Pause layers hold both colors until each has reached one, then
 * wait out PauseTime before advancing. The menu's level-reset event stops every layer, rewinds
 * both indices and restarts after a delay. Update ends the run and records a best time once both
 * colors are on their last layer with both players in their gates.
 */
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Mechanics.Level;
using SelsaRio.Schlicht.Menu;
using System.Collections;
using UnityEngine;

using Challenge = SelsaRio.Schlicht.Mechanics.Challenges.Challenge;
using System.Collections.Generic;

namespace SelsaRio.Schlicht.Mechanics.Challenges
{
    public class LayerControl : MonoBehaviour
    {
        #region Public Propertys (Need to be Set In Editor)

        [Header("Link the Challenge here")]
        public Challenge Challenge;
        /// <summary>
        /// Hidden from the inspector and not assigned in this class, yet Start, CheckIfStory, the
        /// reset and Update all dereference it.
        /// </summary>
        [HideInInspector] public ChallengeTimer ChallengeTimer;

        [Space(5)]
        [Range(0f, 10f)]
        public float ResetTime = 1.5f;
        [Range(0f, 10f)]
        public float InitialLevelStartDelay = 1f;

        [Space(10)]
        public ChallengeLayer[] WhiteGateLayers;

        public ChallengeLayer[] BlackGateLayers;

        /// <summary>
        /// Position of the current white layer in WhiteGateLayers; changed only by ResetIndex and
        /// StartNextWhiteLayer.
        /// </summary>
        private int whiteIndex;

        #endregion

        #region White Layer

        /// <summary>
        /// Set when an advance is requested while white is already on its last layer; Update needs
        /// both last flags for the finish check.
        /// </summary>
        public bool IsLastWhiteLayer = false;
        /// <summary>
        /// Transform of the current white layer's gate, or null if that layer has no gate;
        /// StartLayer writes it through its ref parameter.
        /// </summary>
        [HideInInspector] public Transform LastWhiteGate;

        #endregion

        #region Black Layer

        private int blackIndex;


        public bool IsLastBlackLayer = false;
        [HideInInspector] public Transform LastBlackGate;

        #endregion

        //Flag for restart delay
        private bool _IsResetting = false;

        private ChallengeIngameMenuControl ChallengeMenu;
        private LayerAnimControl AnimLayer;


        // Challenge stats
        public float TotalTime = 0f;
        public float CurrentBestTime = 0f;
        public bool IsNewBestTime = false;

        private float FinishedDelay = 0f;

        // Pause stream mechanic
        public bool FreezePause = false;

        private bool _WaitForBothLayersToPause = false;
        /// <summary>
        /// Counts how many colors have reached a pause layer; each pause waits until it reaches 2,
        /// and it goes back to 0 when a pause ends or the level resets.
        /// </summary>
        private int _WaitingPauseLayers = 0;

        #region Event Handling
        //Initialize Event Handling
        protected void Awake()
        {
            LoadReferences();
        }

        //Load the scene references
        private void LoadReferences()
        {
            ChallengeMenu = FindObjectOfType<ChallengeIngameMenuControl>();
            // The animation controller is optional; UpdateAnimLayerControl skips it when none is
            // on this object.
            if (GetComponent<LayerAnimControl>())
            {
                AnimLayer = GetComponent<LayerAnimControl>();
            }
            // Indices are still 0 here, so the animation starts on the first layer of each color.
            UpdateAnimLayerControl();
        }

        //Initialize start method
        protected void Start()
        {
            CheckIfStory();

            // Stores the finish effect's longest animation time in FinishedDelay when the timer
            // has such an effect.
            if (ChallengeTimer.FinishTimerEffect)
            {
                FinishedDelay = ChallengeTimer.FinishTimerEffect.LongestAnimationTime;
            }

            StartChallenge();

        }

        private void CheckIfStory()
        {
            // In story mode the timer and result canvases are found by child name and hidden; the
            // timer itself still runs.
            if (Bootstraper.Instance.GameplayMode.GameMode == GameMode.StoryMode)
            {
                ChallengeTimer.transform.Find("TimerCanvas").GetComponent<Canvas>().enabled = false;
                ChallengeTimer.transform.Find("ResultCanvas").GetComponent<Canvas>().enabled = false;

            }
        }
#endregion

        //Subscribed on enable and removed on disable, so a re-enabled object takes resets again.
        protected void OnEnable()
        {
            // OnEnable runs after Awake, so ChallengeMenu has already been found when the handler
            // is added.
            ChallengeMenu.onLevelReset += ResetChallenge;
        }

        //Initialize on disable
        protected void OnDisable()
        {
            ChallengeMenu.onLevelReset -= ResetChallenge;
        }

        //Reset Challenge
        private void ResetChallenge(float resetDelay)
        {
            if (!_IsResetting)
            {
                // The old run's pause waits and gate moves end here, with the pause count they
                // kept.
                StopAllCoroutines();
                // The stopped pause coroutines can no longer lower the count, so it is cleared
                // here; a leftover 1 would let the next pause start after only one color arrived.
                _WaitingPauseLayers = 0;
                StartCoroutine(RestartChallenge(resetDelay));
            }
        }


        //Stop and restart all active layers
        private IEnumerator RestartChallenge(float resetDelay)
        {
            _IsResetting = true;
            LoadBestTime();
            // Stops every layer of both colors and removes the advance handlers from all of their
            // gates.
            StopAllLayers(including: true);

            ChallengeTimer.StopTimer();
            // Rewinds both indices to the first layer before the gates of index 0 are read below.
            ResetIndex();

            // Makes sure the first gates hold no advance handler before StartLayers subscribes
            // again, since a doubled subscription would advance that color twice per gate event.
            var whiteGate = WhiteGateLayers[whiteIndex].LayerGate;
            var blackGate = BlackGateLayers[blackIndex].LayerGate;
            if (whiteGate)
            {
                whiteGate.OnSameColoredPlayerInGate -= StartCoroutineNextWhiteLayer;
            }

            if (blackGate)
            {

                blackGate.OnSameColoredPlayerInGate -= StartCoroutineNextBlackLayer;
            }

            // The timer starts with the reset delay added, while the layers start only after that
            // delay has passed.
            StartUpTimer(resetDelay);


            yield return new WaitForSeconds(resetDelay);
            StartLayers();
            _IsResetting = false;


        }

        #region Starup and Initialize

        /// <summary>
        /// Starts the first Layers and marks them as the current active layer.
        /// </summary>
        private void StartChallenge()
        {
            // Runs once from Start; later runs go through RestartChallenge.
            LoadBestTime();
            ResetIndex();
            InitLayers();
            StartLayers();
            // Uses the delay from the in-game menu for the first start, whereas resets use the
            // delay carried by the reset event.
            StartUpTimer(ChallengeMenu.InitialLevelStartDelay);
        }
        

        private void StartLayers()
        {
            //White
            StartLayer(WhiteGateLayers, whiteIndex, StartCoroutineNextWhiteLayer, ref LastWhiteGate);
            // StartLayer has already subscribed to this gate; the gate is then reactivated and
            // reinitialized, since an earlier run may have moved it and switched it off.
            var whiteGate = WhiteGateLayers[whiteIndex].LayerGate;
            if (whiteGate)
            {
                whiteGate.gameObject.SetActive(true);
                whiteGate.ReInitialize();
            }

            //Black
            StartLayer(BlackGateLayers, blackIndex, StartCoroutineNextBlackLayer, ref LastBlackGate);
            var blackGate = BlackGateLayers[blackIndex].LayerGate;
            if (blackGate)
            {
                blackGate.gameObject.SetActive(true);
                blackGate.ReInitialize();
            }
        }

        /// <summary>
        /// Initialize the gameplay timer.
        /// 
        /// </summary>
        /// <param name="delay">The delay time before the players gets automatically switched to Ingame-Input</param>
        private void StartUpTimer(float delay)
        {
            // Each color's timer target is its player's vehicle when there is one and the player
            // otherwise; if several players share a color, the last one in the array is used, and
            // a missing color is passed as null.
            TotalTime = 0f;
            SelsaRio.Schlicht.Level.StreamInteractable whitePlayer = null;
            SelsaRio.Schlicht.Level.StreamInteractable blackPlayer = null;

            PlayerControl[] players = ChallengeMenu.PlayersInScene;
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].Interactable_Color == SchlichtColor.BLACK)
                {
                    if (players[i].Vehicle)
                        blackPlayer = players[i].Vehicle;
                    else
                        blackPlayer = players[i];

                }
                else if (players[i].Interactable_Color == SchlichtColor.WHITE)
                {
                    if (players[i].Vehicle)
                        whitePlayer = players[i].Vehicle;
                    else
                        whitePlayer = players[i];
                }
            }
            // The timer receives the full wait before input is possible, not only the start delay.
            ChallengeTimer.StartTimer(GetTimeUntilPlayerCanMove(startDelay: delay), whitePlayer, blackPlayer);
        }

        private float GetTimeUntilPlayerCanMove(float startDelay = 0f)
        {
            // Adds the first player's spawn transition to the delay: a delay of 1 s and a 0.5 s
            // transition give 1.5 s. The vehicle's model is used when a vehicle exists, otherwise
            // the player's model, and only the first player in the scene is checked.
            float result = startDelay;

            PlayerControl firstPlayer = ChallengeMenu.PlayersInScene[0];

            if (firstPlayer)
            {
                if (firstPlayer.Vehicle)
                {
                    result += firstPlayer.Vehicle.VehicleModel.AlifeTransition.AnimationTime;
                }
                else
                {
                    result += firstPlayer.PlayerModel.AlifeTransition.AnimationTime;
                }
            }

            return result;
        }

        /// <summary>
        /// Initialize all layers with the right color and indicator
        /// </summary>
        private void InitLayers()
        {
            ResetIndex();
            DoForEveryBlackLayer(layer =>
            {
                // Only the layer at the last index is flagged as final: with four layers, index 3
                // gets true and indices 0 to 2 get false.
                var index = System.Array.IndexOf(BlackGateLayers, layer);
                layer.InitializeLayer(SchlichtColor.BLACK, index == BlackGateLayers.Length - 1);
            });

            DoForEveryWhiteLayer(layer =>
            {
                var index = System.Array.IndexOf(WhiteGateLayers, layer);
                layer.InitializeLayer(SchlichtColor.WHITE, index == WhiteGateLayers.Length - 1);
            });
        }


        #endregion

        #region Layer Handling

        /// <summary>
        /// Resets Index to the first layer.
        /// </summary>
        private void ResetIndex()
        {
            IsLastWhiteLayer = false;
            IsLastBlackLayer = false;
            whiteIndex = 0;
            blackIndex = 0;
            // Keeps the layer animation in step with the indices that were just rewound.
            UpdateAnimLayerControl();
        }

        private void StopAllLayers(bool including = true)
        {
            int firstIndex = 0;
            // With including false, the first layer of each color is skipped; the only call here
            // passes true, so every layer is stopped.
            if (!including)
                firstIndex = 1;
            for (int i = firstIndex; i < WhiteGateLayers.Length; i++)
            {
                var layer = WhiteGateLayers[i];
                StopLayer(layer, StartCoroutineNextWhiteLayer);
            }
            if (including)
                firstIndex = 0;
            else
                firstIndex = 1;

            for (int i = firstIndex; i < BlackGateLayers.Length; i++)
            {
                var layer = BlackGateLayers[i];
                StopLayer(layer, StartCoroutineNextBlackLayer);
            }
        }

        /// <summary>
        /// Stops a single layer (for use on reset)
        /// </summary>
        /// <param name="layer">The layer to stop</param>
        /// <param name="deregisterDelegate">Dereference the delegate from the layer to prevent many triggers for the same function on multiple layers (example Challenge I)</param>
        private void StopLayer(AbstractLayer layer, OnSameColoredPlayerInGate deregisterDelegate = null)
        {
            layer.StopLayer(true);

            // Layers without a gate are stopped but have no handler to remove.
            if (layer.LayerGate != null && deregisterDelegate != null)
            {
                layer.LayerGate.OnSameColoredPlayerInGate -= deregisterDelegate;
            }
        }

        #endregion

        #region Layer looping

        private void DoForEveryWhiteLayer(System.Action<AbstractLayer> action)
        {
            System.Array.ForEach(WhiteGateLayers, action);
        }

        private void DoForEveryBlackLayer(System.Action<AbstractLayer> action)
        {
            System.Array.ForEach(BlackGateLayers, action);
        }

        #endregion

        #region Layer Cycling

        private void StartLayer(AbstractLayer[] layers, int index, OnSameColoredPlayerInGate startNextLayerFunc, ref Transform lastGate)
        {
            // Start actual layer
            AbstractLayer layer = layers[index];
            // A pause layer is not started directly; its coroutine waits for the other color and
            // then advances on its own.
            if (layer is ChallengePauseLayer)
            {
                ChallengePauseLayer pauseLayer = (ChallengePauseLayer)layer;
                StartCoroutine(DoPausingLayer(layers, index, pauseLayer, startNextLayerFunc));
            }
            else
                layer.StartLayer();


            // listen to the current gate.
            if (layer.LayerGate)
            {
                if (startNextLayerFunc != null)
                {
                    // The handler is added to every started gate, so reaching any of them advances
                    // this color.
                    layer.LayerGate.OnSameColoredPlayerInGate += startNextLayerFunc;
                }

                lastGate = layer.LayerGate.transform;
            }
            else
                lastGate = null;
        }

        /// <summary>
        /// Both colors reach this coroutine separately: if white arrives first the count becomes 1
        /// and it waits each frame until black brings it to 2, and then both continue. The
        /// PauseTime countdown accumulates frame time only while FreezePause is off. Afterwards the
        /// color's advance handler is called with no gate and no player, just as a gate event would
        /// call it, and the count is cleared for the next pair of pauses.
        /// </summary>
        private IEnumerator DoPausingLayer(AbstractLayer[] layers, int index, ChallengePauseLayer pauseLayer, OnSameColoredPlayerInGate startNextLayerFunc)
        {
            WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();

            float pauseCount = 0f;

            if (!_WaitForBothLayersToPause)
            {
                _WaitForBothLayersToPause = true;
            }

            _WaitingPauseLayers++;
            while (_WaitingPauseLayers < 2)
            {
                yield return endOfFrame;
            }

            if (pauseLayer.DestoryLayersBefore)
            {
                // Stopping the earlier layers happens once both colors have arrived, before the
                // pause time starts.
                DestroyLayersBeforePause(layers, index, startNextLayerFunc);
            }


            // Wait for pause time
            while (pauseCount < pauseLayer.PauseTime)
            {
                if (!FreezePause)
                {
                    pauseCount += Time.deltaTime;
                }
                yield return endOfFrame;
            }

            startNextLayerFunc.Invoke(null, null);
            _WaitForBothLayersToPause = false;
            _WaitingPauseLayers = 0;
        }

        private void DestroyLayersBeforePause(AbstractLayer[] layers, int pauseLayerIndex, OnSameColoredPlayerInGate startNextLayerFunc)
        {
            // Walks back from the layer before the pause and stops at the previous pause layer or
            // at the start: for layers A, Pause1, B, C, Pause2 with the pause at index 4, C and B
            // are stopped and the loop ends at Pause1.
            for (int i = pauseLayerIndex - 1; i >= 0; i--)
            {
                // Do not disable other pause layers
                if (layers[i] is ChallengePauseLayer)
                {
                    break;
                }

                // Also removes the advance handler from each stopped layer's gate.
                StopLayer(layers[i], startNextLayerFunc);
            }
        }

        /// <summary>
        /// Wrapper to be abled to reference it in the event delegate 
        /// </summary>
        /// <param name="gate">The reached gate</param>
        /// <param name="player">The player who reached the gate</param>
        private void StartCoroutineNextWhiteLayer(Gate gate, PlayerControl player)
        {
            // Event handlers cannot yield, so the advance runs as a coroutine.
            StartCoroutine(StartNextWhiteLayer(gate, player));
        }

        private IEnumerator StartNextWhiteLayer(Gate gate, PlayerControl player)
        {
            // Index changes and the animation update happen at once, but the next layer starts
            // only after the old gate has finished moving.
            if (CanIncrease(WhiteGateLayers, whiteIndex))
            {
                Gate currentGate = WhiteGateLayers[whiteIndex].LayerGate;
                whiteIndex++;

                var nextGate = WhiteGateLayers[whiteIndex].LayerGate;
                UpdateAnimLayerControl();
                if (currentGate)
                {
                    yield return StartCoroutine(MoveGateToNextGateRoutine(currentGate,
                                                                          nextGate, currentGate.MoveDuration,
                                                                          currentGate.MoveEasing));
                }

                StartLayer(WhiteGateLayers, whiteIndex, StartCoroutineNextWhiteLayer, ref LastWhiteGate);

            }
            else
            {
                // Asking for another layer while already on the last one marks white as finished
                // instead of advancing.
                IsLastWhiteLayer = true;
            }
        }

        /// <summary>
        /// Wrapper to be abled to reference it in the event delegate 
        /// </summary>
        /// <param name="gate">The reached gate</param>
        /// <param name="player">The player who reached the gate</param>
        private void StartCoroutineNextBlackLayer(Gate gate, PlayerControl player)
        {
            StartCoroutine(StartNextBlackLayer(gate, player));
        }

        private IEnumerator StartNextBlackLayer(Gate gate, PlayerControl player)
        {
            if (CanIncrease(BlackGateLayers, blackIndex))
            {
                Gate currentGate = BlackGateLayers[blackIndex].LayerGate;
                blackIndex++;

                var nextGate = BlackGateLayers[blackIndex].LayerGate;
                UpdateAnimLayerControl();
                // Unlike white, black skips the move when its current gate is inactive, and then
                // starts the next layer in the same frame.
                if (currentGate && currentGate.gameObject.activeSelf)
                {
                    yield return StartCoroutine(MoveGateToNextGateRoutine(currentGate,
                                                                              nextGate, currentGate.MoveDuration,
                                                                              currentGate.MoveEasing));
                }

                StartLayer(BlackGateLayers, blackIndex, StartCoroutineNextBlackLayer, ref LastBlackGate);


            }
            else
            {
                IsLastBlackLayer = true;
            }
        }

        /// <summary>
        /// With a target, the gate turns off its vehicle colliders, scales down, moves to the
        /// target's position using its own StandardEasing, then resets and switches itself off.
        /// Without a target it only runs the scale-down variant selected by true.
        /// </summary>
        private IEnumerator MoveGateToNextGateRoutine(Gate GateToMove, Gate TargetGate, float duration, AnimationCurve easing)
        {
            if (TargetGate)
            {
                GateToMove.ActivateVehicleColliders(false);
                yield return StartCoroutine(GateToMove.ScaleDownAnimation(false));
                yield return StartCoroutine(GateToMove.MoveToAnimation(duration,
                                                                  TargetGate.transform.position,
                                                                  useheight: true,
                                                                  easetype: GateToMove.StandardEasing));
                GateToMove.ResetGate();
                GateToMove.gameObject.SetActive(false);
            }
            else
                yield return StartCoroutine(GateToMove.ScaleDownAnimation(true));

        }

        private void ActivateNextWhiteGoal()
        {
            if (LastWhiteGate)
            {

            }

        }

        #endregion

        #region Helper

        private bool CanIncrease(ChallengeLayer[] layers, int index)
        {
            // Two layers: index 0 may advance to 1 (1 < 2), while index 1 may not (2 < 2 is
            // false).
            return index + 1 < layers.Length;
        }

        private void LoadBestTime()
        {
            // Without a linked Challenge the previous best time and the new-best flag stay as they
            // are.
            if (Challenge)
            {
                CurrentBestTime = Challenge.BestTime;
                IsNewBestTime = false;
            }
        }

        #endregion

        #region Finish


        /// <summary>
        /// Executes the activity when a challenge is finished (mostly saving stuff)
        /// </summary>
        private void ChallengeFinished()
        {
            TotalTime = ChallengeTimer.GetTotalTime();
            // A run is recorded when the stored best still equals the challenge's default value or
            // when it beats it: a best of 42.0 and a run of 39.5 give a new best of 39.5.
            if (CurrentBestTime == Challenge.BestTimeDefault || TotalTime < CurrentBestTime)
            {
                Challenge.BestTime = CurrentBestTime = TotalTime;
                IsNewBestTime = true;
            }
        }




        #endregion

        private bool BothPlayersAreInGate()
        {
            // Both colors' current layers must have a gate, since each one is read directly.
            return WhiteGateLayers[whiteIndex].LayerGate.SameColoredInGate
                && BlackGateLayers[blackIndex].LayerGate.SameColoredInGate;
        }


        private void Update()
        {
            // The timer is stopped before the result is taken, so GetTotalTime reads the stopped
            // time.
            if (ChallengeTimer.IsRunning && IsLastWhiteLayer && IsLastBlackLayer && BothPlayersAreInGate())
            {
                ChallengeTimer.StopTimer();
                ChallengeFinished();
            }

            // DEBUG FORCE NEXT LAYER
            if (Input.GetKeyDown(KeyCode.L))
            {
                // The debug keys advance exactly as a gate event would: L advances both colors, V
                // white only and B black only.
                StartCoroutineNextWhiteLayer(null, null);
                StartCoroutineNextBlackLayer(null, null);
            }
            if (Input.GetKeyDown(KeyCode.V))
            {
                StartCoroutineNextWhiteLayer(null, null);
            }
            if (Input.GetKeyDown(KeyCode.B))
            {
                StartCoroutineNextBlackLayer(null, null);
            }
        }

        private void UpdateAnimLayerControl()
        {

            if (AnimLayer != null)
            {
                // Called after every index change so the animation shows the current white and
                // black layers.
                AnimLayer.UpdateLayerAnimation(whiteIndex, blackIndex);
            }
        }
    }
}
