/*
 * Command menu group that turns each command entry active or inactive with the group's visibility,
 * leaving those in UnavailableElements unchanged, so they stay out of the cursor's path.
 */
using System.Collections.Generic;

namespace SelsaRio.Schlicht.Menu.UI
{
    public class CommandGroup : BaseUIGroup
    {
        public List<CommandUIElement> UnavailableElements;

        private CommandUIElement tempElement;

        protected override void SetElementVisibility(BaseUIElement uiElement, bool visible)
        {
            tempElement = (CommandUIElement)uiElement;

            if (!UnavailableElements.Contains(tempElement))
            {
                tempElement.IsActive = visible;
            }
        }
    }
}
