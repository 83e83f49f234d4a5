/*
 * Holds one world's ordered level list and answers lookups by exact level name; a level's position
 * in Levels defines its number and its neighbours.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.Schlicht.Menu {

	[Serializable]
	public class WorldModel {
		[SerializeField]
		public List<LevelModel> Levels;
		[SerializeField]
		public string WorldName;
		[SerializeField]
		public bool EditorLocked;
		[SerializeField]
		public bool ShowWorldControls;
		[SerializeField]
		public bool EditorShow = true;

		/// <summary>
		/// Creates a new LevelModel for each name, in the given order.
		/// </summary>
		public WorldModel(string[] names) {
			Levels = new List<LevelModel>();
			for (int i = 0; i < names.Length; i++) {
				Levels.Add(new LevelModel(names[i]));
			}
		}
		/// <summary>
		/// Copies the list but not its items, so the same LevelModel objects are shared with the
		/// source list.
		/// </summary>
		public WorldModel(List<LevelModel> levels) {
			Levels = new List<LevelModel>();
			for (int i = 0; i < levels.Count; i++) {
				Levels.Add(levels[i]);
			}
		}

		public bool IsFirstLvl(string sceneName) {
			LevelModel level = GetLevel(sceneName);
			return (level != null && Levels.IndexOf(level) == 0);
		}
		public bool ContainsLevel(string levelName) {
			bool contained = false;
			foreach (LevelModel level in Levels) {
				if (level.LevelName.Equals(levelName)) {
					contained = true;
					break;
				}
			}
			return contained ;
		}
		public LevelModel GetLevel(string levelName) {
			LevelModel contained = null;
			foreach (LevelModel level in Levels) {
				if (level.LevelName.Equals(levelName)) {
					contained = level;
					break;
				}
			}
			return contained;
		}

		/// <summary>
		/// Returns the following entry's name, or null after the last one; for [A, B, C], "C" gives
		/// null, which callers treat as the end of the world.
		/// </summary>
		public string GetNextLevel(string sceneName) {
			int index = 0;
			for (int i = 0; i < Levels.Count; i++) {
				if (Levels[i].LevelName == sceneName) {
					index = i + 1;
					break;
				}
			}
			if (index >= Levels.Count) {
				return null;
			}else {
				return Levels[index].LevelName;
			}
		}
		/// <summary>
		/// Returns the preceding entry's name, or null for the first one.
		/// </summary>
		public string GetPreviousLevel(string sceneName) {
			int index = 0;
			for (int i = 0; i < Levels.Count; i++) {
				if (Levels[i].LevelName == sceneName) {
					index = i - 1;
					break;
				}
			}
			if (index < 0) {
				return null;
			} else {
				return Levels[index].LevelName;
			}
		}
	}
}
