/*
 * Menu entry that shows its state only through its Text colour: disabled, active, selected or
 * chosen. Groups copy their four colours in before use, only an active entry accepts selection,
 * and a subclass may replace choosing with its own action.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SelsaRio.Schlicht.Menu.UI
{
    public abstract class BaseUIElement : MonoBehaviour
    {
        [HideInInspector]
        public Color DisabledColor;
        [HideInInspector]
        public Color ActiveColor;
        [HideInInspector]
        public Color SelectedColor;
        [HideInInspector]
        public Color ChoosenColor;

        public bool HasInfo;
        public Transform InfoText;

        public Text UIText;

        private bool _IsActive = false;
        private bool _IsSelected = false;

        /// <summary>
        /// Writes made while the entry is inactive are dropped, so neither the flag nor the colour
        /// changes.
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (IsActive)
                {
                    _IsSelected = value;

                    if (_IsSelected)
                    {
                        UIText.color = SelectedColor;
                    }
                    else
                    {
                        UIText.color = ActiveColor;
                    }
                }
            }
        }

        /// <summary>
        /// Switching off does not clear the selected flag, so an entry made inactive while selected
        /// still reports IsSelected.
        /// </summary>
        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                _IsActive = value;

                if (_IsActive)
                {
                    UIText.color = ActiveColor;
                }
                else
                {
                    UIText.color = DisabledColor;
                }
            }
        }

        protected virtual void Awake()
        {
            // The setters above write to UIText, so they need a Text on this same object.
            UIText = GetComponent<Text>();

            // Only a direct child named Info counts; with no children at all HasInfo keeps its
            // inspector value.
            if (transform.childCount > 0)
            {
                InfoText = transform.Find("Info");
                HasInfo = InfoText != null;
            }
        }

        public virtual void ChooseElement()
        {
            UIText.color = ChoosenColor;
        }
    }
}
