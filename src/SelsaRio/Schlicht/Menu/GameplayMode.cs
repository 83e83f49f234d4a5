/*
 * Serializable pair of game mode and player mode, defaulting to story mode with twin stick
 * controls.
 */
using System;
using UnityEngine;

namespace SelsaRio.Schlicht.Menu {
	[Serializable]
	public class GameplayMode
	{
		public GameMode GameMode = GameMode.StoryMode;
		public PlayerMode PlayerMode = PlayerMode.TwinStickMode;
	}
}
