/*
 * Plays a recorded ReplayData back through the mechanic facade in place of live device input,
 * whose checks are overridden to do nothing. Setting the static CurrentPlayingReplay before the
 * scene starts makes Start begin playback. StartReplay builds one action set per recorded player
 * from the mapping method. ExecuteReplay then runs ExecuteActions between setting and clearing the
 * running flags, and clears CurrentPlayingReplay when done. ExecuteActions pushes each recorded
 * value into the matching action and hands it to the facade in the frame it was recorded for.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InControl;
using UnityEngine.SceneManagement;
using SelsaRio.Schlicht.Mechanics;

namespace SelsaRio.InputHandling
{
    [ExecuteInEditMode]
    public class ReplayAdaptor : InputAdaptor
    {
        public static ReplayData CurrentPlayingReplay;

        public bool ReplayIsRunning;

        public string LevelName;

        public DeviceMapping SingleDeviceP1;
        public bool SP1Active;
        public DeviceMapping SingleDeviceP2;
        public bool SP2Active;

        public DeviceMapping TwoDeviceMapping;
        public bool TwoActive;

        public bool IsSinglePlayer;

        private SchlichtAction tempSchlichtAction;

        /// <summary>
        /// Indexed by a recorded PlayerNr; sets are appended and never cleared, so a second
        /// StartReplay on the same adaptor adds more sets after the first ones.
        /// </summary>
        [HideInInspector]
        public List<SchlichtActionSet> SchlichtActionSets = new List<SchlichtActionSet>();

        protected override void Start()
        {
            base.Start();
            LevelName = SceneManager.GetActiveScene().name;

            SaveReplay = false;

            if (CurrentPlayingReplay != null)
                StartReplay(CurrentPlayingReplay);
        }

        public void StartReplay(ReplayData data)
        {
            CurrentPlayingReplay = data;

            SetupSchlichtActionSet(CurrentPlayingReplay.DeviceMappingMethod, CurrentPlayingReplay.KeyBoardControls);
            StartCoroutine(ExecuteReplay(CurrentPlayingReplay));
        }

        protected override void CheckDeviceFound()
        {
        }

        protected override void CheckInput()
        {
        }

        IEnumerator ExecuteReplay(ReplayData data, bool reverse = false)
        {
            Debug.LogWarning("REPLAY Start: " + data.ReplayName + " world: " + data.World + " level: " + data.Level);

            ReplayIsRunning = true;
            // Live input stays away from the players while the replay plays them.
            Schlicht.Menu.Bootstraper.Instance.InControlAdaptor.ReplayPlayModeActive = true;

            Debug.Log("WaitForPlaying");
            Debug.Log("ExecuteActions");
            yield return StartCoroutine(ExecuteActions(data));

            ReplayIsRunning = false;
            Schlicht.Menu.Bootstraper.Instance.InControlAdaptor.ReplayPlayModeActive = false;

            Debug.LogWarning("REPLAY Finished!");
            CurrentPlayingReplay = null;
        }

        IEnumerator ExecuteActions(ReplayData replay)
        {
            // One instance is reused for every wait; replay frames count end-of-frame waits, not
            // elapsed time.
            YieldInstruction w8 = new WaitForEndOfFrame();

            uint frameIndex = 0;

            // Actions must be sorted by ascending FrameCount: an entry whose frame has already
            // passed is never matched, so i stops advancing.
            for (int i = 0; i < replay.Actions.Count;)
            {
                // For example, actions at frames 0, 0 and 2 fire the first two at frame 0, the
                // third at frame 2, and nothing at frame 1.
                while (i < replay.Actions.Count && replay.Actions[i].FrameCount == frameIndex)
                {
                    GameActionValues action = replay.Actions[i];

                    TriggerPlayerMechanic(action.PlayerNr, action.GameAction, action.StickValue, action.ButtionValue);

                    ++i;
                }

                yield return w8;

                ++frameIndex;
            }
        }

        private void TriggerPlayerMechanic(int playerNr, GameActions gameAction, Vector2 vector, float value)
        {
            // PlayerNr must be a valid index into SchlichtActionSets; the single-player mapping
            // creates only index 0.
            tempSchlichtAction = SchlichtActionSet.GetSchlichtAction(gameAction, SchlichtActionSets[playerNr]);
            // The facade reads the action's state, so the recorded values are put into the action
            // first.
            tempSchlichtAction.PlayerAction.SetReplayValue(value);
            // Only Move and ReflectRotate carry a two-axis action.
            if (tempSchlichtAction.TwoAxisAction != null)
                tempSchlichtAction.TwoAxisAction.SetReplayValue(vector);
            _mechanicFacade.CheckPlayerMechanic(playerNr, tempSchlichtAction, vector, value, tempSchlichtAction.TwoAxisAction);
        }

        private void SetupSchlichtActionSet(string deviceMappingMethod, bool keyboardControls)
        {
            // An unknown method name adds no sets, so every later lookup by PlayerNr is out of
            // range. The two-player case builds both sets from the same TwoDeviceMapping, and no
            // set is given a device or D-pad bindings.
            switch (deviceMappingMethod)
            {
                case "SetSinglePlayerMapping":
                    IsSinglePlayer = true;
                    SP1Active = true;
                    SchlichtActionSets.Add(SchlichtActionSet.CreateWithDefaultBindings(SingleDeviceP1, null, false, keyboardControls));
                    break;
                case "SetTwoPlayerMapping":
                    TwoActive = true;
                    SchlichtActionSets.Add(SchlichtActionSet.CreateWithDefaultBindings(TwoDeviceMapping, null, false, keyboardControls));
                    SchlichtActionSets.Add(SchlichtActionSet.CreateWithDefaultBindings(TwoDeviceMapping, null, false, keyboardControls));
                    break;
                case "SetTwinstickMapping":
                    SP1Active = true;
                    SP2Active = true;
                    SchlichtActionSets.Add(SchlichtActionSet.CreateWithDefaultBindings(SingleDeviceP1, null, false, keyboardControls));
                    SchlichtActionSets.Add(SchlichtActionSet.CreateWithDefaultBindings(SingleDeviceP2, null, false, keyboardControls));
                    break;
            }
        }
    }
}
