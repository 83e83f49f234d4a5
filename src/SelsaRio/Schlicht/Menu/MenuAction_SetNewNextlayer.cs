/*
 * When its layer gains focus, points the given radial element's NextLayer at the replacement
 * layout, but only if both references are set; choosing it does nothing.
 */
using UnityEngine;
namespace SelsaRio.Schlicht.Menu {
	using UI;
	public class MenuAction_SetNewNextlayer : MenuAction {
		public RadialLayout NewNextLayer;
		public RadialElement PointToChangeNextLayer;

		public MenuAction_SetNewNextlayer () : base () {
		}

		private void Start () {
		}
		public override void Action () {
		}
		public override void LayerFocus () {
			if (PointToChangeNextLayer && NewNextLayer) {
				PointToChangeNextLayer.NextLayer = NewNextLayer;
			}
		}
	}
}
