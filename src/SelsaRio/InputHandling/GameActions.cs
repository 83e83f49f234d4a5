using InControl;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Settings;
using UnityEngine;

namespace SelsaRio.InputHandling
{
    public enum GameActions
    {
        /// <summary>
        /// Gameplay actions come first, then the Menu_ entries; declaration order sets each numeric
        /// value.
        /// </summary>
        MoveLeft,
        MoveRight,
        MoveUp,
        MoveDown,
        Transfer,
        Reflect,
        ExitVehicle,
        Split,
        Swap,
        Menu_Confirm,
        Menu_Back,
        Menu_Pause,
        // The two-axis actions come last, so the values above keep their numbers.
        Move,
        ReflectRotate
    }
}
