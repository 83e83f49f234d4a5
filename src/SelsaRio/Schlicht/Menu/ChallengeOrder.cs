/*
 * ScriptableObject asset for challenge mode levels; being this type makes GetBundleForLevel search
 * the challenge asset bundles instead of the story ones.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Menu {
	[CreateAssetMenu(fileName = "ChallengeOrder", menuName = "DERU/ChallengeOrder")]
	public class ChallengeOrder : AbstractOrder {
		[Header("ChallengeOrder is for the Challenge Mode Levels!")]

		[SerializeField]
		public bool EditorShowEditing;

		[SerializeField]
		public bool EditorShowMainControls;

		public void OnEnable() {
		}
	}
}
