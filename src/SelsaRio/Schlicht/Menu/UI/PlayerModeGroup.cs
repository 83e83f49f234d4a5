/*
 * Player mode menu group: as the group is shown or hidden, each PlayerModeUIElement turns active
 * or inactive, apart from those in UnavailableElements, which are never changed here and so keep
 * their state.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace SelsaRio.Schlicht.Menu.UI
{
    public class PlayerModeGroup : AbstractUIGroup<PlayerMode>
    {
        public List<PlayerModeUIElement> UnavailableElements;

        private PlayerModeUIElement tempElement;
        
        protected override void SetElementVisibility(AbstractUIElement<PlayerMode> uiElement, bool visible)
        {
            tempElement = (PlayerModeUIElement)uiElement;

            if (!UnavailableElements.Contains(tempElement))
            {
                tempElement.IsActive = visible;
            }
        }
    }
}
