/*
 * Asset describing one challenge by id, name and scene. LoadScene loads that scene by name, and
 * BestTime starts at BestTimeDefault until something sets it.
 */
using UnityEngine;
using SelsaRio.Schlicht.Menu.UI;
using UnityEngine.SceneManagement;

namespace SelsaRio.Schlicht.Mechanics.Challenges
{
	[CreateAssetMenu(fileName = "Challenge", menuName = "DERU/Challenge")]
	public class Challenge : ScriptableObject 
	{
		public static float BestTimeDefault = -1;

		public long ChallengeId = -1;
		public string ChallengeName = string.Empty;
		public string SceneName = string.Empty;
		public float BestTime {get; set;} = BestTimeDefault;

		public void LoadScene()
		{
			SceneManager.LoadScene(SceneName);
		}
	}
}
