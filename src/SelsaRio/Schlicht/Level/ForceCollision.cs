/*
 * On Awake, sets forcedActivation on every ActivateCollision found on active objects in this
 * object and its children.
 */
namespace SelsaRio.Schlicht.Level {
	using UnityEngine;
	using SelsaRio.Schlicht.Level;

	public class ForceCollision : MonoBehaviour {
		private ActivateCollision[] _all;

		private void Awake() {
			_all = GetComponentsInChildren<ActivateCollision>();

			for (int i = 0; i < _all.Length; i++) {
				_all[i].forcedActivation = true;
			}

		}
	}
}
