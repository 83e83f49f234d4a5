/*
 * Serializable wrapper for a clip array, so MainMenu can index Menu_Move[group].layerMove[clip].
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Menu
{
	[System.Serializable]
	public class AudioArray
	{
		public AudioClip[] layerMove;
	}
}
