/*
 * Defines a player's InControl actions and ties each one to a game action and the mechanic type it
 * can trigger. The SchlichtActionSet constructor creates every action unbound, building Move and
 * ReflectRotate as two-axis actions over the same four directional actions.
 * CreateWithDefaultBindings then walks a DeviceMapping, whose GameActions, Buttons and
 * KeyboardButtons arrays are read at the same index, and adds default bindings. GetSchlichtAction
 * turns a recorded GameActions value back into the matching action, as replay playback does.
 */
using InControl;
using SelsaRio.Schlicht.Mechanics;
using System;
using UnityEngine;

namespace SelsaRio.InputHandling
{
    /// <summary>
    /// A helper class for saving the actions for a player.
    /// </summary>
    public class SchlichtAction
    {
        /// <summary>
        /// Set by CreateWithDefaultBindings when the action is bound, and in the constructor for
        /// Move and ReflectRotate; otherwise it keeps the enum's default value.
        /// </summary>
        public GameActions GameAction;

        public PlayerAction PlayerAction;
        /// <summary>
        /// Set only for Move and ReflectRotate; null for all other actions.
        /// </summary>
        public PlayerTwoAxisAction TwoAxisAction;
        /// <summary>
        /// Mechanic that can be triggered by this action.
        /// </summary>
        public System.Type Mechanic;

        /// <summary>
        /// GameAction and TwoAxisAction are left for the caller to set.
        /// </summary>
        public SchlichtAction(PlayerAction PlayerAction, System.Type mechanic)
        {
            this.PlayerAction = PlayerAction;
            this.Mechanic = mechanic;
        }
    }

    public class SchlichtActionSet : PlayerActionSet
    {
        public SchlichtAction Left;
        public SchlichtAction Right;
        public SchlichtAction Up;
        public SchlichtAction Down;
        public SchlichtAction Move;

        public SchlichtAction ReflectRotate;
        public SchlichtAction Transfer;
        public SchlichtAction Split;
        public SchlichtAction Reflect;
        public SchlichtAction Swap;
        public SchlichtAction ExitVehicle;

        public PlayerAction Menu_Confirm;
        public PlayerAction Menu_Back;
        public PlayerAction Menu_Pause;

        /// <summary>
        /// Creates every action with no bindings; bindings are added afterwards, as
        /// CreateWithDefaultBindings does.
        /// </summary>
        public SchlichtActionSet()
        {
            Left = CreateSchlichtAction("Move Left", typeof(MoveMechanic));
            Right = CreateSchlichtAction("Move Right", typeof(MoveMechanic));
            Up = CreateSchlichtAction("Move Up", typeof(MoveMechanic));
            Down = CreateSchlichtAction("Move Down", typeof(MoveMechanic));
            Move = CreateSchlichtAction("Move", typeof(MoveMechanic));
            // Left and Right form the x axis and Down and Up the y axis, so binding the four
            // directions also drives Move and ReflectRotate.
            Move.TwoAxisAction = CreateTwoAxisPlayerAction(Left.PlayerAction, Right.PlayerAction, Down.PlayerAction, Up.PlayerAction);
            Move.GameAction = GameActions.Move;

            Transfer = CreateSchlichtAction("Transfer", typeof(TransferMechanic));
            Split = CreateSchlichtAction("Spilt", typeof(SplitMechanic));
            Reflect = CreateSchlichtAction("Reflect", typeof(ReflectMechanic));
            ReflectRotate = CreateSchlichtAction("ReflectRotate", typeof(ReflectRotateMechanic));
            // Shares its four source actions with Move, so both read the same stick or key input.
            ReflectRotate.TwoAxisAction = CreateTwoAxisPlayerAction(Left.PlayerAction, Right.PlayerAction, Down.PlayerAction, Up.PlayerAction);
            ReflectRotate.GameAction = GameActions.ReflectRotate;
            Swap = CreateSchlichtAction("Swap", typeof(SwapPlayerMechanic));
            ExitVehicle = CreateSchlichtAction("ExitVehicle", typeof(ExitVehicleMechanic));

            // The menu actions are plain PlayerActions with no SchlichtAction wrapper, so
            // GetSchlichtAction cannot return them.
            Menu_Confirm = CreatePlayerAction("Menu_Confirm");
            Menu_Back = CreatePlayerAction("Menu_Back");
            Menu_Pause = CreatePlayerAction("Menu_Pause");
        }

        /// <summary>
        /// Create a player action set with default bindings to the configured devices.
        /// </summary>
        /// <param name="EnableDPad">Map dPad also on PlayerMovement</param>
        /// <param name="EnableKeyboard">Also bind the keyboard buttons of the mapping</param>
        public static SchlichtActionSet CreateWithDefaultBindings(DeviceMapping deviceMapping, InputDevice device, bool EnableDPad = false, bool EnableKeyboard = false)
        {
            SchlichtActionSet sAS = new SchlichtActionSet();
            // The device is stored as given; replay passes null.
            sAS.Device = device;

            InputControlType iCT;
            // Buttons, and with EnableKeyboard also KeyboardButtons, must have at least as many
            // entries as GameActions, since all three are read at index i.
            for (int i = 0; i < deviceMapping.GameActions.Length; i++)
            {
                iCT = deviceMapping.Buttons[i];
                // A GameAction listed twice adds a second binding to the same action. Move and
                // ReflectRotate have no case here, so listing them logs an error; they are driven
                // through the directional bindings.
                switch (deviceMapping.GameActions[i])
                {
                    case GameActions.MoveLeft:
                        sAS.Left.PlayerAction.AddDefaultBinding(iCT);
                        sAS.Left.GameAction = deviceMapping.GameActions[i];

                        // The D-pad is added only for the four directions, never for buttons.
                        if (EnableDPad)
                            sAS.Left.PlayerAction.AddDefaultBinding(InputControlType.DPadLeft);
                        if (EnableKeyboard)
                            sAS.Left.PlayerAction.AddDefaultBinding(deviceMapping.KeyboardButtons[i]);
                        break;
                    case GameActions.MoveRight:
                        sAS.Right.PlayerAction.AddDefaultBinding(iCT);
                        sAS.Right.GameAction = deviceMapping.GameActions[i];
                        if (EnableDPad)
                            sAS.Right.PlayerAction.AddDefaultBinding(InputControlType.DPadRight);
                        if (EnableKeyboard)
                            sAS.Right.PlayerAction.AddDefaultBinding(deviceMapping.KeyboardButtons[i]);
                        break;
                    case GameActions.MoveUp:
                        sAS.Up.PlayerAction.AddDefaultBinding(iCT);
                        sAS.Up.GameAction = deviceMapping.GameActions[i];
                        if (EnableDPad)
                            sAS.Up.PlayerAction.AddDefaultBinding(InputControlType.DPadUp);
                        if (EnableKeyboard)
                            sAS.Up.PlayerAction.AddDefaultBinding(deviceMapping.KeyboardButtons[i]);
                        break;
                    case GameActions.MoveDown:
                        sAS.Down.PlayerAction.AddDefaultBinding(iCT);
                        sAS.Down.GameAction = deviceMapping.GameActions[i];
                        if (EnableDPad)
                            sAS.Down.PlayerAction.AddDefaultBinding(InputControlType.DPadDown);
                        if (EnableKeyboard)
                            sAS.Down.PlayerAction.AddDefaultBinding(deviceMapping.KeyboardButtons[i]);
                        break;
                    case GameActions.Transfer:
                        sAS.Transfer.PlayerAction.AddDefaultBinding(iCT);
                        sAS.Transfer.GameAction = deviceMapping.GameActions[i];
                        if (EnableKeyboard)
                            sAS.Transfer.PlayerAction.AddDefaultBinding(deviceMapping.KeyboardButtons[i]);
                        break;
                    case GameActions.Split:
                        sAS.Split.PlayerAction.AddDefaultBinding(iCT);
                        sAS.Split.GameAction = deviceMapping.GameActions[i];
                        if (EnableKeyboard)
                            sAS.Split.PlayerAction.AddDefaultBinding(deviceMapping.KeyboardButtons[i]);
                        break;
                    case GameActions.Reflect:
                        sAS.Reflect.PlayerAction.AddDefaultBinding(iCT);
                        sAS.Reflect.GameAction = deviceMapping.GameActions[i];
                        if (EnableKeyboard)
                            sAS.Reflect.PlayerAction.AddDefaultBinding(deviceMapping.KeyboardButtons[i]);
                        break;
                    case GameActions.Swap:
                        sAS.Swap.PlayerAction.AddDefaultBinding(iCT);
                        sAS.Swap.GameAction = deviceMapping.GameActions[i];
                        if (EnableKeyboard)
                            sAS.Swap.PlayerAction.AddDefaultBinding(deviceMapping.KeyboardButtons[i]);
                        break;
                    case GameActions.ExitVehicle:
                        sAS.ExitVehicle.PlayerAction.AddDefaultBinding(iCT);
                        sAS.ExitVehicle.GameAction = deviceMapping.GameActions[i];
                        if (EnableKeyboard)
                            sAS.ExitVehicle.PlayerAction.AddDefaultBinding(deviceMapping.KeyboardButtons[i]);
                        break;

                    // Menu actions get bindings but no GameAction tag.
                    case GameActions.Menu_Confirm:
                        sAS.Menu_Confirm.AddDefaultBinding(iCT);
                        if (EnableKeyboard)
                            sAS.Menu_Confirm.AddDefaultBinding(deviceMapping.KeyboardButtons[i]);
                        break;
                    case GameActions.Menu_Back:
                        sAS.Menu_Back.AddDefaultBinding(iCT);
                        if (EnableKeyboard)
                            sAS.Menu_Back.AddDefaultBinding(deviceMapping.KeyboardButtons[i]);
                        break;
                    case GameActions.Menu_Pause:
                        sAS.Menu_Pause.AddDefaultBinding(iCT);
                        if (EnableKeyboard)
                            sAS.Menu_Pause.AddDefaultBinding(deviceMapping.KeyboardButtons[i]);
                        break;

                    // Any unhandled value is reported and skipped, and the loop goes on with the
                    // next entry.
                    default:
                        Debug.LogError("GameAction " + deviceMapping.GameActions[i] + " is not binded!");
                        break;
                }
            }

            return sAS;
        }

        /// <summary>
        /// Wraps an action created through the inherited CreatePlayerAction, so it belongs to this
        /// set.
        /// </summary>
        protected SchlichtAction CreateSchlichtAction(string name, Type Mechanic)
        {
            return new SchlichtAction(CreatePlayerAction(name), Mechanic);
        }

        /// <summary>
        /// Every value without its own case, including the menu actions, returns ExitVehicle.
        /// </summary>
        public static SchlichtAction GetSchlichtAction(GameActions gameAction, SchlichtActionSet actionSet)
        {
            switch (gameAction)
            {
                case GameActions.MoveLeft:
                    return actionSet.Left;
                case GameActions.MoveRight:
                    return actionSet.Right;
                case GameActions.MoveUp:
                    return actionSet.Up;
                case GameActions.MoveDown:
                    return actionSet.Down;
                case GameActions.Transfer:
                    return actionSet.Transfer;
                case GameActions.Split:
                    return actionSet.Split;
                case GameActions.Reflect:
                    return actionSet.Reflect;
                case GameActions.Swap:
                    return actionSet.Swap;
                case GameActions.Move:
                    return actionSet.Move;
                case GameActions.ReflectRotate:
                    return actionSet.ReflectRotate;
                default:
                    return actionSet.ExitVehicle;
            }
        }
    }
}
