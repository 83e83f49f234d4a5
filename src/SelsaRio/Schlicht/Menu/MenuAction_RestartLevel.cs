/*
 * Choosing this entry makes the main menu singleton's current level control reset the level.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Menu {
    public class  MenuAction_RestartLevel : MenuAction {

        public MenuAction_RestartLevel () : base () {
        }

        public override void Action() {
            MainMenu.Instance.CurrentLevelControl.ResetLevelMenu();
 
        }
    }
}
