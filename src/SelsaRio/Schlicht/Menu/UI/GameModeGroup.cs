/*
 * Game mode menu group: the typed visibility overload turns each GameModeUIElement active or
 * inactive with the group, except those in UnavailableElements, which stay as they were and are
 * skipped while inactive.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace SelsaRio.Schlicht.Menu.UI
{
    public class GameModeGroup : AbstractUIGroup<GameMode>
    {
        public List<GameModeUIElement> UnavailableElements;

        private GameModeUIElement tempElement;
        
        protected override void SetElementVisibility(AbstractUIElement<GameMode> uiElement, bool visible)
        {
            tempElement = (GameModeUIElement)uiElement;

            if (!UnavailableElements.Contains(tempElement))
            {
                tempElement.IsActive = visible;
            }
        }
    }
}
