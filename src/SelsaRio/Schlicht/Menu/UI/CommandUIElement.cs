/*
 * Menu entry that fires its inspector-wired UnityEvent when chosen, instead of recolouring.
 */
using UnityEngine.Events;

namespace SelsaRio.Schlicht.Menu.UI
{
    public class CommandUIElement : BaseUIElement
    {
        public UnityEvent Command;

        public override void ChooseElement()
        {
            Command.Invoke();
        }
    }
}
