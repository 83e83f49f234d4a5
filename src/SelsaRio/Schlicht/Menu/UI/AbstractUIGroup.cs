/*
 * Menu group whose entries each carry a mode of type T: it collects only typed entries, gives them
 * its colours, routes visibility to a typed overload, and reports the chosen entry's mode.
 */
using System;

namespace SelsaRio.Schlicht.Menu.UI
{
    public abstract class AbstractUIGroup<T> : BaseUIGroup
    {
        protected override void LoadReferences()
        {
            // Entries not deriving from AbstractUIElement<T> are left out, so the cursor never
            // reaches them.
            childs = transform.GetComponentsInChildren<AbstractUIElement<T>>();

            Array.ForEach(childs, delegate (BaseUIElement element)
            {
                element.ActiveColor = ActiveColor;
                element.DisabledColor = DisabledColor;
                element.SelectedColor = SelectedColor;
                element.ChoosenColor = ChoosenColor;
            });
        }

        protected override void SetElementVisibility(BaseUIElement uiElement, bool visible)
        {
            SetElementVisibility((AbstractUIElement<T>)uiElement, visible);
        }

        protected abstract void SetElementVisibility(AbstractUIElement<T> uiElement, bool visible);
        
        /// <summary>
        /// Marks the first selected entry as chosen and returns its mode; with nothing selected it
        /// returns default(T) without recolouring anything.
        /// </summary>
        public T GetSelectedMode()
        {
            for (int i = 0; i < childs.Length; i++)
            {
                if(childs[i].IsSelected) {
                    childs[i].ChooseElement();
                    return ((AbstractUIElement<T>)childs[i]).ChooseableMode;
                }
            }
            return default(T);
        }
    }
}
