/*
 * Challenge menu group: showing or hiding sets each challenge entry's active state, except entries
 * in UnavailableElements, which are left untouched and so stay inactive unless set elsewhere.
 */
using System.Collections.Generic;

namespace SelsaRio.Schlicht.Menu.UI
{
    public class ChallengeGroup : BaseUIGroup
    {
        public List<ChallengeUIElement> UnavailableElements;

        private ChallengeUIElement tempElement;

        protected override void SetElementVisibility(BaseUIElement uiElement, bool visible)
        {
            tempElement = (ChallengeUIElement)uiElement;

            if (!UnavailableElements.Contains(tempElement))
            {
                tempElement.IsActive = visible;
            }
        }
    }
}
