/*
 * Serializable color pairs, ColorA and ColorB, one per level, plus an array of such pairs grouping
 * the levels of a world.
 */
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Tools;
using System;
using UnityEngine;

namespace SelsaRio.Schlicht.Menu
{
    [Serializable]
    public class MainMenuLevelColors
    {
        public Color ColorA;
        public Color ColorB;
    }
    [Serializable]
    public class MainMenuLevelColorsWorld
    {
        public MainMenuLevelColors[] levelColorsWorld;
    }
}
