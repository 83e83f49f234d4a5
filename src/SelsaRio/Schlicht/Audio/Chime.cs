/*
 * Asset created from the editor's asset menu, holding an ordered array of audio clips.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Audio
{
	[CreateAssetMenu(fileName = "Chime", menuName = "DERU/Chime")]
	public class Chime : ScriptableObject
	{
		public AudioClip[] ChimeOrder;
	}
}
