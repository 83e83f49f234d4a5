using SelsaRio.InputHandling;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Menu;
using InControl;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics
{
    /// <summary>
    /// Sends menu commands and player actions to their receivers; every executed command resets the
    /// exhibition countdown.
    /// </summary>
    public class GameMechanicFacade
    {
        private Dictionary<int, PlayerControl> players;
        private PlayerControl receiver;

        /// <summary>
        /// Shared result field; calls on one instance must not overlap.
        /// </summary>
        private bool tempExecuted = false;

        /// <summary>
        /// Checks for menu commands, executes them if the menu exists
        /// </summary>
        /// <param name="menu">The menu to check it on</param>
        /// <param name="command">The command that should be checked for</param>
        /// <param name="direction">The direction field is used if no InControl Two-Axis-Action is used</param>
        /// <returns></returns>
        public bool CheckMenuCommand(IMenu menu, Commands command, Vector2 direction)
        {
            tempExecuted = false;
            switch (command)
            {
                // Only navigation uses the direction; all other commands return false from this
                // overload.
                case Commands.Menu_navigate:
                    menu.MoveSelection(direction);
                    tempExecuted = true;
                    break;
            }
            if (tempExecuted)
                Bootstraper.Instance.ResetExhibitionCountDown();
            return tempExecuted;
        }
        /// <summary>
        /// Overload for the other CheckMenu without a direction
        /// </summary>
        public bool CheckMenuCommand(IMenu menu, Commands command)
        {
            tempExecuted = false;
            switch (command)
            {
                case Commands.Menu_confirm:
                    menu.Confirm();
                    tempExecuted = true;
                    break;
                case Commands.Menu_back:
                    menu.Back();
                    tempExecuted = true;
                    break;
                case Commands.Menu_pause:
                    menu.Pause();
                    tempExecuted = true;
                    break;
            }
            if (tempExecuted)
                Bootstraper.Instance.ResetExhibitionCountDown();
            return tempExecuted;
        }


        /// <summary>
        /// Checks the player mechanik and executes it if one of the players has it as command
        /// </summary>
        /// <param name="playerNr">The player-number</param>
        /// <param name="action">The SchlichtAction of the player</param>
        /// <param name="vector">The vector of the action if it is one</param>
        /// <param name="value">The value of the action</param>
        /// <returns></returns>
        public bool CheckPlayerMechanic(int playerNr, SchlichtAction action, Vector2 vector, float value, PlayerTwoAxisAction twoAxisAction = null)
        {
            tempExecuted = false;
            if (players.Count > 0)
            {
                // players must have been filled by ReloadPlayers first; a null dictionary throws
                // on the Count check.
                receiver = GetPlayerWithPlayerNumber((PlayerNumber)playerNr);
                if (twoAxisAction == null)
                {
                    // Press and hold rule each other out within a frame, but release is checked on
                    // its own and overwrites the result if it also fired.
                    if (action.PlayerAction.HasChanged && action.PlayerAction.WasPressed)
                        tempExecuted = receiver.ExecuteOnPressMechanic(action.Mechanic, vector, value);
                    else if (action.PlayerAction.IsPressed)
                        tempExecuted = receiver.ExecuteIsPressedMechanic(action.Mechanic, vector, value);
                    if (action.PlayerAction.WasReleased)
                        tempExecuted = receiver.ExecuteOnReleaseMechanic(action.Mechanic, vector, value);
                }
                else
                {
                    // Same rules as above, but the button state comes from the two-axis action
                    // instead of the single action.
                    if (twoAxisAction.HasChanged && twoAxisAction.WasPressed)
                        tempExecuted = receiver.ExecuteOnPressMechanic(action.Mechanic, vector, value);
                    else if (twoAxisAction.IsPressed)
                        tempExecuted = receiver.ExecuteIsPressedMechanic(action.Mechanic, vector, value);
                    if (twoAxisAction.WasReleased)
                        tempExecuted = receiver.ExecuteOnReleaseMechanic(action.Mechanic, vector, value);
                }

                if (tempExecuted)
                    Bootstraper.Instance.ResetExhibitionCountDown();
            }
            return tempExecuted;
        }

        public void ExecuteReplayPlayerMechanic()
        {

        }



        public void ReloadPlayers(PlayerControl[] players)
        {
            this.players = new Dictionary<int, PlayerControl>();
            LoadPlayers(players);
        }

        #region Helper
        /// <summary>
        /// Loads the players into the dictionary
        /// </summary>
        /// <param name="players">The playres in the scene</param>
        protected void LoadPlayers(PlayerControl[] players)
        {
            foreach (var player in players)
            {
                try
                {
                    // Keyed by player number; a repeated number throws, is logged, and the later
                    // player is dropped.
                    this.players.Add((int)player.Player_Number, player);
                }
                catch (System.ArgumentException e)
                {
                    Debug.LogError($"ERROR (you proably haven't setup both players correctly: one WHITE, one BLACK, not with the same Player Number!): {e.Message}");
                }
            }
        }
        /// <summary>
        /// Looks for the desired player in the dictionary
        /// </summary>
        /// <param name="number">Thae player number to look for</param>
        /// <returns></returns>
        protected PlayerControl GetPlayerWithPlayerNumber(PlayerNumber number)
        {
            foreach (PlayerControl player in players.Values)
            {
                if (player.Player_Number == number)
                {
                    return player;
                }
            }
            return null;
        }

        #endregion
    }
}
