/*
 * The input sources a player can use. None is 0, so a player with no assigned input reads as None.
 */
using InControl;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Settings;
using UnityEngine;

namespace SelsaRio.InputHandling
{
    public enum PlayerInput
    {
        None,
        Keyboard,
        SharedKeyboard,
        SharedController,
        Controller,
        Mouse,
        Touch
    }
}
