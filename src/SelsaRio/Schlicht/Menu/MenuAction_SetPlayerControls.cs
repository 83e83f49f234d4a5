/*
 * Menu entry that picks the input pair for the black and white players, from the solo control set
 * when PlayStyle is TwinStickMode and from the team set otherwise. Focus refreshes both sets from
 * the shared InControlAdaptor and shows the preview sprite and arrows. ChangeUp and ChangeDown
 * move a clamped index, and Action stores the chosen pair as current and sets the gameplay
 * PlayerMode. From Awake until OnDestroy it listens for control updates, resetting the index and
 * refocusing.
 */
using SelsaRio.InputHandling;
using SelsaRio.Schlicht.Audio;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.Schlicht.Menu {
    public class MenuAction_SetPlayerControls : MenuAction {

        /// <summary>
        /// One index selects the same position in both the black and the white list.
        /// </summary>
        private int SelectedInput = 0;
        public PlayerMode PlayStyle;

        public SoloControls solo;
        public TeamControls team;

        public MenuAction_SetPlayerControls () : base () {
        }

        protected override void Awake() {
            base.Awake();
            // The Bootstraper and its input adaptor must already exist when this menu wakes.
            Bootstraper.Instance.InControlAdaptor.onPlayerControlsUpdate += ControlsUpdated;
        }
        private void Start () {
            solo = Bootstraper.Instance.InControlAdaptor.SoloControls;
            team = Bootstraper.Instance.InControlAdaptor.Teamcontrols;
        }
        private void OnDestroy () {
            Bootstraper.Instance.InControlAdaptor.onPlayerControlsUpdate -= ControlsUpdated;
        }

        public override void Action() {
            base.Action ();
            // Starts as PlayStyle and may be changed below.
            var PlayerMode = PlayStyle;

            PlayerInput blackController;
            PlayerInput whiteController;
            if (PlayStyle == PlayerMode.TwinStickMode) {
                blackController = solo.AvailableBlackControls [SelectedInput];
                whiteController = solo.AvailableWhiteControls [SelectedInput];
                solo.CurrentBlackInput = blackController;
                solo.CurrentWhiteInput = whiteController;
            } else {
                blackController = team.AvailableBlackControls [SelectedInput];
                whiteController = team.AvailableWhiteControls [SelectedInput];
                team.CurrentBlackInput = blackController;
                team.CurrentWhiteInput = whiteController;
            }
            
            // When both picks are SharedKeyboard or SharedController values, PlayerMode becomes
            // TwinStickMode even in team style; for example black SharedKeyboard with white
            // SharedController.
            if (blackController == PlayerInput.SharedKeyboard || blackController == PlayerInput.SharedController) {
                if (whiteController == PlayerInput.SharedKeyboard || whiteController == PlayerInput.SharedController) {
                    PlayerMode = PlayerMode.TwinStickMode;
                }
            }

            Bootstraper.Instance.GameplayMode.PlayerMode = PlayerMode;
            // The preview sprite is hidden after confirming; Focus shows it again.
            SettingsSprite.enabled = false;
        }

        private void SwitchSetControls() {
        }
        
        public override void LayerFocus () {
        }

        public override void Focus() {
            base.Focus();
            SettingsSprite.enabled = true;
            solo = Bootstraper.Instance.InControlAdaptor.SoloControls;
            team = Bootstraper.Instance.InControlAdaptor.Teamcontrols;
            UpdateSprite ();
            int count = 0;
            List<PlayerInput> inputs = null;
            if (PlayStyle == PlayerMode.TwinStickMode) {
                inputs = solo.GetAvailableInput (true);
            } else {
                inputs = team.GetAvailableInput (true);
            }
            // The arrows follow the count from GetAvailableInput(true), not the black list that
            // ChangeSelection clamps against.
            count = inputs.Count;

            showArrows (count);

        }

        public override bool ChangeUp() {
            var success = ChangeSelection (-1);
            UpdateSprite();
            return success;
        }

        public override bool ChangeDown() {
            var success = ChangeSelection (1);
            UpdateSprite ();
            return success;
        }

        /// <summary>
        /// Returns false whenever the index had to be clamped. Example: with three black inputs and
        /// index 2, ChangeDown gives 3, which is clamped back to 2 and returns false; an empty list
        /// forces 0 and returns false.
        /// </summary>
        private bool ChangeSelection (int incremention) {
            SelectedInput += incremention;

            List<PlayerInput> list = solo.AvailableBlackControls;
            // Uses the solo list unless PlayStyle is TwoPlayers.
            if (PlayStyle == PlayerMode.TwoPlayers) {
                list = team.AvailableBlackControls;
            }

            if (list.Count == 0) {
                SelectedInput = 0;
                return false;
            }

            if (SelectedInput > list.Count - 1) {
                SelectedInput = list.Count - 1;
                return false;
            }

            if (SelectedInput < 0) {
                SelectedInput = 0;
                return false;
            }
            return true;
        }

        private void UpdateSprite () {
            // Does nothing unless focused; PlayStyle values other than the two below leave the
            // sprite unchanged.
            if (!HasFocus) {
                return;
            }
            if (PlayStyle == PlayerMode.TwinStickMode) {
                SettingsSprite.sprite = Bootstraper.Instance.InControlAdaptor.SoloControls.GetSprite (SelectedInput);

            } else if (PlayStyle == PlayerMode.TwoPlayers) {
                SettingsSprite.sprite = Bootstraper.Instance.InControlAdaptor.Teamcontrols.GetSprite (SelectedInput);
            }
        }
        private void ControlsUpdated () {
            // Reset to 0 because the old index may be past the end of the new lists.
            SelectedInput = 0;
            if (HasFocus) {
                Focus();
            }
        }
    }
}
