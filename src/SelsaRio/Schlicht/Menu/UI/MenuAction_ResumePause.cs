/*
 * Choosing this entry calls Pause on the main menu singleton.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Menu.UI {
    public class MenuAction_ResumePause : MenuAction {

        public MenuAction_ResumePause () : base () {
        }

        public override void Action() {
            MainMenu.Instance.Pause ();
        }
    }
}
