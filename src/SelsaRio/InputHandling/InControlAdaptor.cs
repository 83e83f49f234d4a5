using InControl;
using SelsaRio.Schlicht;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelsaRio.InputHandling
{
    #region event handler


    #endregion

    public class InControlAdaptor : InputAdaptor
    {
        #region Variables

        public DeviceMapping SingleDeviceP1;
        public bool SP1Active;
        public DeviceMapping SingleDeviceP2;
        public bool SP2Active;
        public DeviceMapping TwoDeviceMapping;
        public bool TwoActive;
        private bool _MenuInputActive = true;
        float _MenuCoolDown = .2f;
        bool _MenuBlocked;

        public IMenu CurrentMenu;
        public bool IsSinglePlayer;
        public PlayerMode CurrentMode;

        public SoloControls SoloControls;
        public TeamControls Teamcontrols;

        #region Properties

        /// <summary>
        /// True only when the keyboard is the sole device type and both single-device sets are
        /// active with no team inputs chosen, or when both solo or both team slots are set to the
        /// shared keyboard.
        /// </summary>
        public bool IsSharedKeyboardActive
        {
            get
            {
                bool hasKeyBoard;
                bool hasController;
                GetDeviceMix(out hasKeyBoard, out hasController);

                // With a keyboard and no controller, both SP flags set and no team inputs yet
                // chosen, one keyboard is driving both characters.
                if (hasKeyBoard && !hasController && SP1Active && SP2Active)
                {
                    // Twostick keyboard
                    if (Teamcontrols.CurrentBlackInput == PlayerInput.None && Teamcontrols.CurrentWhiteInput == PlayerInput.None)
                        return true;
                }

                return hasKeyBoard && SoloControls.CurrentBlackInput == PlayerInput.SharedKeyboard && SoloControls.CurrentWhiteInput == PlayerInput.SharedKeyboard
                    || Teamcontrols.CurrentBlackInput == PlayerInput.SharedKeyboard && Teamcontrols.CurrentWhiteInput == PlayerInput.SharedKeyboard;
            }
        }
        public bool IsSharedControllerActive
        {
            get
            {
                return SoloControls.CurrentBlackInput == PlayerInput.SharedController && SoloControls.CurrentWhiteInput == PlayerInput.SharedController
                    || Teamcontrols.CurrentBlackInput == PlayerInput.SharedController && Teamcontrols.CurrentWhiteInput == PlayerInput.SharedController;
            }
        }
        /// <summary>
        /// With only controllers present and no team inputs chosen, two-stick play on one
        /// controller also counts as active here.
        /// </summary>
        public bool IsTwoControllerActive
        {
            get
            {
                bool hasKeyBoard;
                bool hasController;
                GetDeviceMix(out hasKeyBoard, out hasController);

                if (!hasKeyBoard && hasController)
                {
                    // Twostick Controller
                    if (Teamcontrols.CurrentBlackInput == PlayerInput.None && Teamcontrols.CurrentWhiteInput == PlayerInput.None)
                        return true;
                }
                return Teamcontrols.CurrentBlackInput == PlayerInput.Controller && Teamcontrols.CurrentWhiteInput == PlayerInput.Controller;
            }
        }
        public bool IsKeyAndControllerActive
        {
            get
            {
                // True when a keyboard and a controller are both present and the two solo slots
                // use different inputs, or when the two-player sets are active and the two team
                // slots differ.
                return (IsKeyAndController && SP1Active && SP2Active && SoloControls.CurrentBlackInput != SoloControls.CurrentWhiteInput) || (TwoActive && Teamcontrols.CurrentBlackInput != Teamcontrols.CurrentWhiteInput);
            }
        }
        private bool IsKeyAndController
        {
            get
            {
                bool hasKeyBoard;
                bool hasController;
                GetDeviceMix(out hasKeyBoard, out hasController);
                return (hasKeyBoard && hasController);
            }
        }

        #endregion

        public List<SchlichtActionSet> SchlichtActionSets = new List<SchlichtActionSet>();
        protected int tempI;
        protected int tempJ;
        bool tempExecuted;

        float originalLowerDeadZone;
        float originalUpperDeadZone;
        public float CurrentLowerDeadZone;
        public float CurrentUpperDeadZone;

#endregion

        /// <summary>
        /// Both flags start false and stay false when PlayerDevices is null or empty. Once a flag
        /// turns true, later devices can no longer clear it.
        /// </summary>
        public void GetDeviceMix(out bool hasKeyboard, out bool hasController)
        {
            hasKeyboard = false;
            hasController = false;
            if (PlayerDevices != null)
            {
                for (int i = 0; i < PlayerDevices.Count; i++)
                {
                    PlayerDevice playerDevice = PlayerDevices[i];
                    if (!hasKeyboard)
                        hasKeyboard = playerDevice.Keyboard;
                    if (!hasController)
                        hasController = !playerDevice.Keyboard;
                }
            }
        }

#region Events

        public event OnDevicesChanged onDevicesChanged;
        public event OnMoveAction onMoveAction;
        public event OnTransferAction onTransferAction;
        public event OnConfirmAction onConfirmAction;
        // for TitleScreen
        public event OnConfirmAction OnAnyButton;
        
        public event OnPlayerControlsUpdate onPlayerControlsUpdate;

        #endregion

        /// <summary>
        /// When at most one InControl device exists and no keyboard is registered yet, a keyboard
        /// device is created so keyboard play still works. With a keyboard already in PlayerDevices
        /// the method returns early, so it never adds a second one.
        /// </summary>
        protected override void CheckDeviceFound()
        {
            foreach (var device in InputManager.Devices)
            {
                Debug.Log(" Devices found " + device + " Meta: " + device.Meta + " IsSupportedOnThisPlatform " + device.IsSupportedOnThisPlatform);
            }
            if (InputManager.Devices.Count <= 1)
            {
                if (PlayerDevices.Count > 0)
                {
                    foreach (PlayerDevice playerDevice in PlayerDevices)
                    {
                        if (playerDevice.Keyboard)
                            return;
                    }
                }

                Debug.Log(InputManager.Devices.Count + " Devices found, adding DERUKeyboardProfile for Keyboard controls");
                // The keyboard gets player number 1 when one other device already exists, and 0
                // when there are none.
                int number = 0;
                if (InputManager.Devices.Count > 0)
                    number = 1;
                PlayerDevice keyboardDevice = new PlayerDevice(number, new UnityInputDevice(new DERUKeyboardProfile()));
                keyboardDevice.Keyboard = true;
                AddPlayerDevice(keyboardDevice);
                // The device is attached to InputManager as well as added to PlayerDevices, so it
                // is polled like a detected device.
                InputManager.AttachDevice(keyboardDevice.Device);
            }
        }

        protected override void CheckInput()
        {
            // tempI is a field, so its value is lost each frame and also when OnDestroy runs.
            tempI = 0;
            while (tempI < SchlichtActionSets.Count)
            {
                ProcessInput(tempI, SchlichtActionSets[tempI]);
                tempI++;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            tempI = 0;
            while (tempI < SchlichtActionSets.Count)
            {
                SchlichtActionSets[tempI].Destroy();
                tempI++;
            }
            // After this, SchlichtActionSets is null. Any CheckInput or ResetMapping call that
            // runs later would throw on it.
            SchlichtActionSets = null;

            InputManager.OnDeviceAttached -= DeviceAttached;
            InputManager.OnDeviceDetached -= DeviceDetached;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        /// <summary>
        /// PlayerNr is the index of the action set, not a device index. In twin-stick mode both
        /// sets share one device.
        /// </summary>
        protected void ProcessInput(int PlayerNr, SchlichtActionSet actionSet)
        {
            if (Bootstraper.Instance.WorldOrder.IsIngameLevel)
            {
                // Gameplay input is skipped while the menu is paused and during replay playback.
                // Title-screen and menu input still run.
                if ((CurrentMenu == null) || (CurrentMenu != null && !CurrentMenu.IsPaused()))
                {
                    if (!ReplayPlayModeActive)
                    {
                        ProcessPlayer(PlayerNr, actionSet);
                    }
                }
            }
                CheckOnAnyButtonTitleScreen(PlayerNr, actionSet);

            // A handled menu command starts the cooldown, and the cooldown blocks further menu
            // input for _MenuCoolDown seconds (0.2 s).
            tempExecuted = ProcessMenu(PlayerNr, actionSet);

            if (tempExecuted)
                DoMenuCoolDown();

            // for DEBUG AND TESTING BUILD
            if (Debug.isDebugBuild || Bootstraper.Instance.TestingBuild || Bootstraper.Instance.CheatsEnabled)
            {
                CheckLevelSkipping();
                CheckUnlockingProgression();
            }
        }

        protected void ProcessPlayer(int PlayerNr, SchlichtActionSet actionSet)
        {
            // Each result overwrites executed. Only the Transfer result raises onTransferAction,
            // and the other results are used only for recording.
            bool executed = DelegatePlayerMechanic(PlayerNr, actionSet.Move, actionSet.Move.TwoAxisAction.Value, 0f, actionSet.Move.TwoAxisAction);
            executed = DelegatePlayerMechanic(PlayerNr, actionSet.Transfer, Vector2.zero, actionSet.Transfer.PlayerAction.Value);
            if (executed && onTransferAction != null)
                onTransferAction(new PlayerDevice(PlayerNr, actionSet.Device));
            executed = DelegatePlayerMechanic(PlayerNr, actionSet.Reflect, Vector2.zero, actionSet.Reflect.PlayerAction.Value);
            executed = DelegatePlayerMechanic(PlayerNr, actionSet.ReflectRotate, actionSet.ReflectRotate.TwoAxisAction.Value, 0f, actionSet.ReflectRotate.TwoAxisAction);
            executed = DelegatePlayerMechanic(PlayerNr, actionSet.Split, Vector2.zero, actionSet.Split.PlayerAction.Value);
            executed = DelegatePlayerMechanic(PlayerNr, actionSet.ExitVehicle, Vector2.zero, actionSet.ExitVehicle.PlayerAction.Value);
            // Swap exists only in single-player mapping, because only SetSinglePlayerMapping sets
            // IsSinglePlayer.
            if (IsSinglePlayer)
                executed = DelegatePlayerMechanic(PlayerNr, actionSet.Swap, Vector2.zero, actionSet.Swap.PlayerAction.Value);
        }

        protected void CheckOnAnyButtonTitleScreen(int PlayerNr, SchlichtActionSet actionSet)
        {
            if (OnAnyButton != null)
            {
                bool anyReleased = false;
                foreach (PlayerAction action in actionSet.Actions)
                {
                    // Releases are checked rather than presses, so a held button fires only once,
                    // when it is let go.
                    if (action.WasReleased)
                    {
                        anyReleased = true;
                        break;
                    }
                }
                if (anyReleased)
                    OnAnyButton(new PlayerDevice(PlayerNr, actionSet.Device));
            }
        }

        protected bool ProcessMenu(int PlayerNr, SchlichtActionSet actionSet)
        {
            if (_MenuBlocked || CurrentMenu == null || !_MenuInputActive)
                return false;

            // Pause is checked before the menu-active test so that it works during gameplay while
            // the menu is hidden.
            if (Bootstraper.Instance.WorldOrder.IsIngameLevel && actionSet.Menu_Pause.WasReleased)
                return _mechanicFacade.CheckMenuCommand(CurrentMenu, Schlicht.Mechanics.Commands.Menu_pause);

            // In a level with the menu inactive, back, navigate and confirm are ignored so they do
            // not reach a hidden menu.
            if ((Bootstraper.Instance.WorldOrder.IsIngameLevel && !CurrentMenu.IsActive()))
                return false;

            // Only one command is handled per set per frame. Back wins over navigate, and navigate
            // wins over confirm.
            if (actionSet.Menu_Back.WasReleased)
                return _mechanicFacade.CheckMenuCommand(CurrentMenu, Schlicht.Mechanics.Commands.Menu_back);
            else if (actionSet.Move.TwoAxisAction.IsPressed)
            {
                tempExecuted = _mechanicFacade.CheckMenuCommand(CurrentMenu, Schlicht.Mechanics.Commands.Menu_navigate, actionSet.Move.TwoAxisAction);
                if (onMoveAction != null)
                    onMoveAction(actionSet.Move.TwoAxisAction.Value, new PlayerDevice(PlayerNr, actionSet.Device));
                return tempExecuted;
            }
            else if (actionSet.Menu_Confirm.WasReleased)
            {
                tempExecuted = _mechanicFacade.CheckMenuCommand(CurrentMenu, Schlicht.Mechanics.Commands.Menu_confirm);
                if (onConfirmAction != null)
                    onConfirmAction(new PlayerDevice(PlayerNr, actionSet.Device));
                return tempExecuted;
            }

            return false;
        }

        private bool DelegatePlayerMechanic(int playerNr, SchlichtAction action, Vector2 vector, float value, PlayerTwoAxisAction twoAxisAction = null)
        {
            bool executed = _mechanicFacade.CheckPlayerMechanic(playerNr, action, vector, value, twoAxisAction);
            // Only mechanics the facade reports as executed are recorded. The frame is relative to
            // the last level load.
            if (executed && recordActions)
            {
                RecordAction((byte)playerNr, _currentFrameCount, action.GameAction, vector, value);
            }
            return executed;
        }

        protected void CheckLevelSkipping()
        {
            // This is a debug combo: the left trigger is past 0.1 and the left bumper is held.
            // While they stay held, it keeps loading a level every frame the d-pad is pushed.
            if ((InputManager.ActiveDevice.LeftTrigger.RawValue > .1f && InputManager.ActiveDevice.LeftBumper.IsPressed))
            {
                if (!Bootstraper.Instance.WorldOrder.IsChallengeLevel)
                {
                    if (InputManager.ActiveDevice.DPad.Vector.x > 0)
                        Bootstraper.Instance.WorldOrder.LoadNextLevel();
                    if (InputManager.ActiveDevice.DPad.Vector.x < 0)
                        Bootstraper.Instance.WorldOrder.LoadPreviousLevel();
                }
            }
        }

        private void CheckUnlockingProgression()
        {
            // The same combo plus the right bumper unlocks all levels. It is re-applied on every
            // frame the combo is held.
            if ((InputManager.ActiveDevice.LeftTrigger.RawValue > .1f && InputManager.ActiveDevice.LeftBumper.IsPressed && InputManager.ActiveDevice.RightBumper.IsPressed))
            {
                SaveManager manager = Bootstraper.Instance.SaveManager;
                manager.StoryProgression = manager.UnlockAllLevels(manager.StoryProgression);
            }
        }

        #region init and set devices

        protected override void Start()
        {
            base.Start();

            InitPlayerDevice();

            if (Bootstraper.Instance.WorldOrder.IsMenuScene)
            {
                AutoSetDeviceMapping();
            }

            InputManager.OnDeviceAttached += DeviceAttached;
            InputManager.OnDeviceDetached += DeviceDetached;


            // left stick is the primary stick
            if (PlayerDevices.Count > 0)
            {
                originalLowerDeadZone = PlayerDevices[0].Device.Direction.LowerDeadZone;
                originalUpperDeadZone = PlayerDevices[0].Device.Direction.UpperDeadZone;
            }
        }

        private void RaiseOnDevicesChanged()
        {
            if (onDevicesChanged != null)
            {
                onDevicesChanged(this);
            }
        }

        /// <summary>
        /// This rebuilds the list from scratch from InputManager, so player numbers follow device
        /// order and the keyboard-to-slot-1 swap. It then lets both control sets refresh against
        /// the new list.
        /// </summary>
        private void InitPlayerDevice()
        {
            PlayerDevices = new List<PlayerDevice>();
            for (int i = 0; i < InputManager.Devices.Count; i++)
            {
                AddPlayerDevice(InputManager.Devices[i]);
            }

            SoloControls.UpdateControls(PlayerDevices);
            Teamcontrols.UpdateControls(PlayerDevices);

            if(Bootstraper.Instance.InControlAdaptor.onPlayerControlsUpdate != null)
                Bootstraper.Instance.InControlAdaptor.onPlayerControlsUpdate();
        }
        /// <summary>
        /// The player number is the list count before the insert. When this makes a third device,
        /// the keyboard (the new one or an existing one) is dropped first, or else the last entry
        /// is dropped. The return value is then the removed keyboard, or null when a controller was
        /// removed.
        /// </summary>
        private PlayerDevice AddPlayerDevice(InputDevice device)
        {
            bool keyBoard = (device.DeviceClass == InputDeviceClass.Keyboard);
            int number = 0;
            if (PlayerDevices.Count > 0)
            {
                number = PlayerDevices.Count;
            }
            
            PlayerDevice playerDevice = new PlayerDevice(number, device);
            playerDevice.Keyboard = keyBoard;
            AddPlayerDevice(playerDevice);
            // The swap runs before the limit check, so a keyboard that arrives first does not stay
            // in slot 0 once a controller appears.
            CheckKeyboardControllerSwap();
            // can only use two devices at a time
            if (PlayerDevices.Count > 2)
            {
                PlayerDevice keyboardDevice = null;

                if (keyBoard)
                    keyboardDevice = playerDevice;

                if (keyboardDevice == null)
                {
                    foreach (PlayerDevice entry in PlayerDevices)
                    {
                        if (entry.Keyboard)
                        {
                            keyboardDevice = entry;
                            break;
                        }
                    }
                }

                // if keyboard is not attached. removing last added controller
                if (keyboardDevice != null)
                {
                    RemovePlayerDevice(keyboardDevice.Device);
                } else
                    RemovePlayerDevice(PlayerDevices[PlayerDevices.Count - 1].Device);
                return keyboardDevice;
            }

            return playerDevice;
        }

        /// <summary>
        /// This keeps a controller in slot 0 and the keyboard in slot 1. The entries are rebuilt so
        /// their PlayerNumber matches their new index.
        /// </summary>
        private void CheckKeyboardControllerSwap()
        {
            if (PlayerDevices.Count >= 2 && PlayerDevices[0].Keyboard && !PlayerDevices[1].Keyboard)
            {
                PlayerDevice keyboardDevice = PlayerDevices[0];
                PlayerDevice controllerDevice = PlayerDevices[1];
                PlayerDevices[0] = new PlayerDevice(0, controllerDevice.Device);
                PlayerDevices[1] = new PlayerDevice(1, keyboardDevice.Device);
                PlayerDevices[1].Keyboard = true;
            }
        }

        /// <summary>
        /// Duplicates are skipped by Contains. Any null placeholder is removed, and the device is
        /// always appended at the end, never put into the freed slot.
        /// </summary>
        private void AddPlayerDevice(PlayerDevice playerDevice)
        {
            bool found = PlayerDevices.Contains(playerDevice);
            if (!found)
            {
                int freeIndex = GetFreeIndex();
                if (freeIndex >= 0)
                {
                    PlayerDevices.RemoveAt(freeIndex);
                }
                else
                {
                    freeIndex = PlayerDevices.Count;
                }
                PlayerDevices.Insert(PlayerDevices.Count, playerDevice);
            }
        }

        private int GetFreeIndex()
        {
            for (int i = 0; i < PlayerDevices.Count; i++)
            {
                if (PlayerDevices[i] == null)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// This uses the second set whenever SP2Active is set, which is twin-stick mode. Both
        /// twin-stick sets read the same device.
        /// </summary>
        public SchlichtActionSet GetMenuActionSet()
        {
            SchlichtActionSet actions = SchlichtActionSets[0];
            if (SP2Active)
            {
                actions = SchlichtActionSets[1];
            }
            return actions;
        }

        /// <summary>
        /// After removal, the keyboard is kept in slot 1 and every entry is renumbered to match its
        /// index. For example, removing index 0 of [c0, c1] gives [c1 renumbered to 0].
        /// </summary>
        private void RemovePlayerDevice(InputDevice device)
        {
            int deviceIndex = -1;
            for (int i = 0; i < PlayerDevices.Count; i++)
            {
                if (PlayerDevices[i].Device == device)
                {
                    deviceIndex = i;
                    break;
                }
            }
            if (deviceIndex != -1)
            {
                PlayerDevices.RemoveAt(deviceIndex);
            }
            CheckKeyboardControllerSwap();
            for (int i = 0; i < PlayerDevices.Count; i++)
            {
                PlayerDevice playerDevice = PlayerDevices[i];
                if (i != playerDevice.PlayerNumber)
                {
                    PlayerDevices[i] = new PlayerDevice(i, playerDevice.Device);
                }
            }
        }

        /// <summary>
        /// A negative argument leaves that bound unchanged. restoreToOriginal overrides both
        /// values, and the left and right sticks always get the same values. The Current fields end
        /// up holding the last device's left-stick values.
        /// </summary>
        public void ChangeControllerDeadzone(float lowerDeadZone = -1f, float upperDeadZone = -1f, bool restoreToOriginal = false)
        {
            foreach (PlayerDevice device in PlayerDevices)
            {
                if (restoreToOriginal)
                {
                    device.Device.LeftStick.LowerDeadZone = originalLowerDeadZone;
                    device.Device.LeftStick.UpperDeadZone = originalUpperDeadZone;
                    device.Device.RightStick.LowerDeadZone = originalLowerDeadZone;
                    device.Device.RightStick.UpperDeadZone = originalUpperDeadZone;
                }
                else
                {
                    if (lowerDeadZone >= 0)
                    {
                        device.Device.LeftStick.LowerDeadZone = lowerDeadZone;
                        device.Device.RightStick.LowerDeadZone = lowerDeadZone;
                    }
                    if (upperDeadZone >= 0)
                    {
                        device.Device.LeftStick.UpperDeadZone = upperDeadZone;
                        device.Device.RightStick.UpperDeadZone = upperDeadZone;
                    }
                    
                }
                CurrentLowerDeadZone = device.Device.LeftStick.LowerDeadZone;
                CurrentUpperDeadZone = device.Device.LeftStick.UpperDeadZone;
            }
        }

        #endregion

        /// <summary>
        /// All solo and team input choices are cleared before the mapping is picked. More than one
        /// device gives two-player mode, and otherwise twin-stick mode is used.
        /// </summary>
        public void AutoSetDeviceMapping()
        {
            SoloControls.CurrentBlackInput = PlayerInput.None;
            SoloControls.CurrentWhiteInput = PlayerInput.None;
            Teamcontrols.CurrentBlackInput = PlayerInput.None;
            Teamcontrols.CurrentWhiteInput = PlayerInput.None;

            ResetMapping();
            if (PlayerDevices.Count > 1)
            {
                SetTwoPlayerMapping();
                CurrentMode = PlayerMode.TwoPlayers;
            }
            else
            {
                SetTwinstickMapping();
                CurrentMode = PlayerMode.TwinStickMode;
            }
            
            RaiseOnDevicesChanged();
        }

        /// <summary>
        /// The device list is rebuilt first if it is empty. When there are still no devices,
        /// nothing is mapped and no event is raised. Any mode other than TwoPlayers or
        /// TwinStickMode falls back to auto mapping, and that raises the event itself.
        /// </summary>
        public void SetDeviceMapping(PlayerMode playerMode)
        {
            if (PlayerDevices == null || PlayerDevices.Count == 0)
                InitPlayerDevice();
            if (PlayerDevices.Count > 0)
            {
                switch (playerMode)
                {
                    case PlayerMode.TwoPlayers:
                        ResetMapping();
                        SetTwoPlayerMapping();
                        CurrentMode = playerMode;
                        break;
                    case PlayerMode.TwinStickMode:
                        ResetMapping();
                        SetTwinstickMapping();
                        CurrentMode = playerMode;
                        break;
                    default:
                        AutoSetDeviceMapping();
                        return;
                }
                
                RaiseOnDevicesChanged();
            }
        }

        private void DeviceAttached(InputDevice device)
        {
            if (Bootstraper.Instance.WorldOrder.IsMainMenuScene)
            {
                ShowControllerAppletControllerChange();
            }
            // A device change rebuilds the device list and reapplies the current mode, so action
            // sets are created again for the new devices.
            InitPlayerDevice();
            SetDeviceMapping(CurrentMode);
            // onDevicesChanged fires twice here, once inside SetDeviceMapping and once on this
            // line.
            RaiseOnDevicesChanged();
        }

        private void DeviceDetached(InputDevice device)
        {
            if (Bootstraper.Instance.WorldOrder.IsMainMenuScene)
            {
                ShowControllerAppletControllerChange();
            }
            InitPlayerDevice();
            SetDeviceMapping(CurrentMode);
            RaiseOnDevicesChanged();

            // When at most one device is left, this may add a keyboard device so input still
            // works.
            if (PlayerDevices.Count <= 1)
            {
                CheckDeviceFound();
            }
        }

        #region set up input controls


        private void ResetMapping()
        {
            // Clearing the sets drops the previous bindings, so each mapping method only has to
            // add its own sets.
            SchlichtActionSets.Clear();
            SP1Active = false;
            SP2Active = false;
            TwoActive = false;
            IsSinglePlayer = false;
        }
        private void SetSinglePlayerMapping()
        {
            IsSinglePlayer = true;
            SP1Active = true;
            if (PlayerDevices.Count > 0)
            {
                SchlichtActionSet set = GetPlatformBinding(PlayerDevices[0], SingleDeviceP1);
                SchlichtActionSets.Add(set);
            }
            CurrentMapping = "SetSinglePlayerMapping";

            // notify things like UI manager to remove not needed things that are not bindable
            _platformDeviceChanger.SetOnePlayerControls();
        }

        private void SetTwoPlayerMapping()
        {
            TwoActive = true;
            if (PlayerDevices.Count > 0)
            {
                // A keyboard in slot 0 with no second device uses the P2 layout, and with a second
                // device it uses the P1 layout. Controllers always use TwoDeviceMapping.
                DeviceMapping mapping = PlayerDevices[0].Keyboard ? SingleDeviceP1 : TwoDeviceMapping;
                if (PlayerDevices[0].Keyboard && PlayerDevices.Count == 1)
                    mapping = SingleDeviceP2;

                SchlichtActionSet set = GetPlatformBinding(PlayerDevices[0], mapping);
                SchlichtActionSets.Add(set);
            }

            if (PlayerDevices.Count > 1)
            {
                DeviceMapping mapping = PlayerDevices[1].Keyboard ? SingleDeviceP2 : TwoDeviceMapping;

                SchlichtActionSet set = GetPlatformBinding(PlayerDevices[1], mapping);
                SchlichtActionSets.Add(set);
            }
            CurrentMapping = "SetTwoPlayerMapping";

            // notify things like UI manager to add not needed things that are not bindable
            _platformDeviceChanger.SetTwoPlayerControls();
        }

        /// <summary>
        /// One device feeds two action sets, P1 and P2 layouts, one for each character.
        /// </summary>
        private void SetTwinstickMapping()
        {
            SP1Active = true;
            SP2Active = true;
            if (PlayerDevices.Count > 0)
            {
                PlayerDevice player = GetTwinStickPlayerDevice();

                SchlichtActionSet set = GetPlatformBinding(player, SingleDeviceP1);
                SchlichtActionSets.Add(set);
                set = GetPlatformBinding(player, SingleDeviceP2);
                SchlichtActionSets.Add(set);
            }
            CurrentMapping = "SetTwinstickMapping";

            // notify things like UI manager to remove not needed things that are not bindable
            if (_platformDeviceChanger != null)
                _platformDeviceChanger.SetOnePlayerControls();
        }

        // TwoStick mode needed controller
        private PlayerDevice GetTwinStickPlayerDevice()
        {
            if (SoloControls.CurrentBlackInput == PlayerInput.None && Teamcontrols.CurrentBlackInput == PlayerInput.None)
                return PlayerDevices[0];
            
            bool checkForKeyboard = (SoloControls.CurrentBlackInput == PlayerInput.SharedKeyboard || (Teamcontrols.CurrentBlackInput == PlayerInput.SharedKeyboard && Teamcontrols.CurrentWhiteInput == PlayerInput.SharedKeyboard));
            foreach (var device in PlayerDevices)
            {
                if (checkForKeyboard&&device.Keyboard|| !checkForKeyboard&&!device.Keyboard)
                    return device;
            }
            return PlayerDevices[0];
        }

        #region Platform Specific Differences

        private SchlichtActionSet GetPlatformBinding(PlayerDevice playerDevice, DeviceMapping mapping)
        {
            SchlichtActionSet set = null;
            // On Switch and consoles both flags are passed as false, whatever the device type.
            // Elsewhere the flags follow whether the device is a keyboard.
            if (Application.platform == RuntimePlatform.Switch || Application.isConsolePlatform)
            {
                set = SchlichtActionSet.CreateWithDefaultBindings(mapping, playerDevice.Device, false, false);
            }
            else
            {
                set = SchlichtActionSet.CreateWithDefaultBindings(mapping, playerDevice.Device, !playerDevice.Keyboard, playerDevice.Keyboard);
            }
            return set;
        }

        #endregion

        #endregion


        #region input action methods
        private void DoMenuCoolDown()
        {
            // This guard stops a second cooldown coroutine from starting while one is already
            // running.
            if (_MenuInputActive)
            {
                StartCoroutine(MenuCoolDown());
            }
        }

        IEnumerator MenuCoolDown()
        {
            // This is separate from _MenuBlocked, so ending the cooldown never lifts a block set
            // by BlockMenuInput.
            _MenuInputActive = false;
            yield return new WaitForSeconds(_MenuCoolDown);
            _MenuInputActive = true;
        }

        public void BlockMenuInput()
        {
            _MenuBlocked = true;
        }

        public void UnlockMenuInput()
        {
            _MenuBlocked = false;
        }

        #endregion

        #region platform specific inputs

        public bool SwitchAppletSinglePlayer;
        bool willShowControllerApplet;

        public void ShowControllerAppletControllerChange()
        {
            ShowControllerApplet(SwitchAppletSinglePlayer);
        }
        
        public void ShowControllerApplet(bool singlePlayer = false)
        {
        }

        #endregion
    }
}
