/*
 * ScriptableObject asset holding the story worlds and levels, with editor display flags and a
 * build path that defaults to the project's data folder.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelsaRio.Schlicht.Menu {
	/// <summary>
	/// <para>Works as a Model and Order for Story Levels.</para>
	/// </summary>
	[CreateAssetMenu(fileName = "WorldOrder",menuName = "DERU/WorldOrder")]
	public class WorldOrder : AbstractOrder {

		[Header("WorldOrder is for the Story Levels!")]

		[SerializeField]
		public bool EditorShowEditing;

		[SerializeField]
		public bool EditorShowMainControls;

		/// <summary>
		/// Not serialized, so it starts empty on each load and OnEnable fills it with
		/// Application.dataPath.
		/// </summary>
		[NonSerialized, HideInInspector]
		public string LastBuildPath = string.Empty;

		class MarkItem {
			public int SceneIndex;
			public bool SceneUsed;
			public MarkItem(int i) {
				SceneIndex = i;
				SceneUsed = false;
			}
		}

		public void OnEnable(){
			if (string.IsNullOrEmpty(LastBuildPath)) {
				LastBuildPath = Application.dataPath;
			}
		}

		/// <summary>
		/// checks if sceneName has the prefix of a story level
		/// </summary>
		/// <param name="sceneName"></param>
		/// <returns></returns>
		private bool HasStoryPrefixes(string sceneName) {
			if (sceneName.StartsWith(_StoryLevelScenePrefix)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// From a menu scene it loads the first level of world 0; from the credits it loads that
		/// level on exhibition builds and the start menu otherwise.
		/// </summary>
		private void CheckSpecialScene() {
			if (IsMenuScene) {
				LoadFirstLevelOfWorld(0);
				return;
			}
			if (IsCreditScene) {
				if (Bootstraper.Instance.ExhibitionBuild) {
					LoadFirstLevelOfWorld(0);
				} else {
					LoadStartMenu();
				}
				return;
			}
		}
		private void LoadCredits() {
			SceneManager.LoadScene(CreditScene_scenename);
		}
	}
}
