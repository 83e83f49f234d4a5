/*
 * Choosing this entry stores Mode in the shared GameplayMode and loads the saved stats for that
 * mode; layer focus does nothing.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Menu {
    public class MenuAction_SetGameMode : MenuAction {
		public GameMode Mode;

		public MenuAction_SetGameMode () : base () {
		}

		public override void Action() {
			base.Action ();
			Bootstraper.Instance.GameplayMode.GameMode = Mode;
			Bootstraper.Instance.SaveManager.LoadStats (Mode);
		}
		public override void LayerFocus () {
			
		}
	}
}
