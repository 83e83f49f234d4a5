/*
 * Vertical menu of entries with a wrap-around cursor that skips inactive entries. Awake gathers
 * the entries and hands them the group's colours. SetVisible shows or hides each one, lets the
 * subclass set its active state, and on a fresh showing moves the cursor to the first active
 * entry.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SelsaRio.Schlicht.Menu.UI
{
    public abstract class BaseUIGroup : MonoBehaviour
    {
        public bool IsActive { get; private set; }
        public Color DisabledColor = Color.gray;
        public Color ActiveColor = Color.black;
        public Color SelectedColor = Color.cyan;
        public Color ChoosenColor = Color.magenta;

        protected BaseUIElement[] childs;
        /// <summary>
        /// -1 means no cursor yet, so the next IncreaseSelection lands on index 0; _LastElement
        /// holds the index to clear on the next move.
        /// </summary>
        protected int _ElementSelection = -1;
        protected int _LastElement = -1;

        public void SetVisible(bool visible)
        {
            // Tells a fresh showing from a repeat: SetVisible(true) on a group already shown
            // leaves the cursor where it was.
            var tempActive = IsActive;
            foreach (var child in childs)
            {
                child.gameObject.SetActive(visible);
                SetElementVisibility(child, visible);
            }
            IsActive = visible;

            if (!visible)
            {
                // Only the index is reset; the entries' own selected flags are left as they were.
                _ElementSelection = -1;
            }
            else if (tempActive != visible)
            {
                IncreaseSelection();
            }
        }

        void Awake()
        {
            LoadReferences();

            _ElementSelection = -1;
        }

        void Update()
        {
            // Shown command and challenge groups (result screen, challenge menu) read the menu keys here.
            if (!IsActive || !(this is CommandGroup || this is ChallengeGroup))
                return;
            var actions = Bootstraper.Instance.InControlAdaptor.GetMenuActionSet();
            // One action per frame, tested in the order up, down, confirm; the arrows react on
            // press and confirm on release.
            if (actions.Up.PlayerAction.WasPressed)
                DecreaseSelection();
            else if (actions.Down.PlayerAction.WasPressed)
                IncreaseSelection();
            else if (actions.Menu_Confirm.WasReleased)
                GetSelectedElement().ChooseElement();
        }

        protected virtual void LoadReferences()
        {
            childs = transform.GetComponentsInChildren<BaseUIElement>();

            Array.ForEach(childs, delegate (BaseUIElement element)
            {
                element.ActiveColor = ActiveColor;
                element.DisabledColor = DisabledColor;
                element.SelectedColor = SelectedColor;
                element.ChoosenColor = ChoosenColor;
            });
        }

        protected abstract void SetElementVisibility(BaseUIElement uiElement, bool visible);

        /// <summary>
        /// Moves forward with wrap, e.g. with three entries index 2 goes to 0; an inactive landing
        /// spot is skipped by recursion, so at least one entry must be active for the call to stop.
        /// </summary>
        public void IncreaseSelection()
        {
            _LastElement = _ElementSelection;
            _ElementSelection++;
            if (_ElementSelection > childs.Length - 1)
            {
                _ElementSelection = 0;
            }

            if (childs[_ElementSelection].IsActive)
            {
                SelectCurrentElement();
            }
            else
            {
                // The recursive call overwrites _LastElement with the skipped index, so the entry
                // selected before this move must be cleared now.
                DeselectLastElement();
                IncreaseSelection();
            }
        }

        /// <summary>
        /// Mirror of IncreaseSelection: index 0 wraps to the last entry, and inactive entries are
        /// skipped the same way.
        /// </summary>
        public void DecreaseSelection()
        {
            _LastElement = _ElementSelection;
            _ElementSelection--;
            if (_ElementSelection < 0)
            {
                _ElementSelection = childs.Length - 1;
            }

            if (childs[_ElementSelection].IsActive)
            {
                SelectCurrentElement();
            }
            else
            {
                DeselectLastElement();
                DecreaseSelection();
            }
        }

        private void DeselectLastElement()
        {
            if (_LastElement != -1)
            {
                childs[_LastElement].IsSelected = false;
            }
        }

        private void SelectCurrentElement()
        {
            // The last entry is cleared first, so an entry the cursor wraps back onto stays
            // selected.
            DeselectLastElement();
            childs[_ElementSelection].IsSelected = true;
        }
        
        /// <summary>
        /// Returns the first entry in child order whose flag is set, or null when none is.
        /// </summary>
        public BaseUIElement GetSelectedElement()
        {
            for (int i = 0; i < childs.Length; i++)
            {
                if (childs[i].IsSelected)
                {
                    return childs[i];
                }
            }

            return null;
        }
    }
}
