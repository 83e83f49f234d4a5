// Stand-in for TextMesh Pro's TMP_InputField: a Selectable that keeps its text and whether it has
// the keyboard focus. Activating focuses it if it is active and interactable; selecting it (Select,
// or the event system's OnSelect) and a pointer click activate it. No keys are typed into it here.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISelectHandler, IPointerClickHandler
    {
        [SerializeField] string m_Text = "";

        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public bool isFocused { get; private set; }

        public void ActivateInputField()
        {
            if (isActiveAndEnabled && interactable) isFocused = true;
        }

        public void DeactivateInputField() => isFocused = false;

        /// <summary>Makes this the event system's selected object, which activates the field.</summary>
        public void Select()
        {
            var system = EventSystem.current;
            if (system != null) system.SetSelectedGameObject(gameObject, new BaseEventData(system));
        }

        public void OnSelect(BaseEventData eventData) => ActivateInputField();

        public void OnPointerClick(PointerEventData eventData) => ActivateInputField();
    }
}
