/*
 * Plain serializable inspector data: an audio layer clip, its mixer channel, fade-in and fade-out
 * transitions, and two integer level bounds.
 */
using SelsaRio.Schlicht.Tools;
using UnityEngine;

namespace SelsaRio.Schlicht.Audio
{
	[System.Serializable]
	public class LevelLayerFading
	{
		[SerializeField]
		public AudioClip AudioLayer;

		[SerializeField]
		public MusicLayerChannels MixerChannel;

		[SerializeField]
		public SimpleTransition LayerFadeIn;

		[SerializeField]
		public SimpleTransition LayerFadeOut;

		[SerializeField]
		public int StartLevel;

		[SerializeField]
		public int EndLevel;
	}
}
