using System;

namespace SelsaRio.Schlicht.Menu {
	/// <summary>
	/// <para>helper class for each level in a schlicht game</para>
	/// </summary>
	[Serializable]
	public class LevelModel {
		[UnityEngine.SerializeField]
		public string LevelName;

		[UnityEngine.SerializeField]
		public bool Unlocked;

		public LevelModel(string levelName) {
			LevelName = levelName;
		}
	}
}
