// Stand-in for UnityEngine.EventSystems: EventSystem (the current one is the first enabled; it keeps
// the selected object and tells its ISelectHandlers), the event data and the handler interfaces.
// There is no pointer: besides these calls, the only input event is submit, which the EventSystem
// sends to the selected object's ISubmitHandlers when the "Submit" button goes down, as the scene's
// standalone input module does.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        internal readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) => m_EventSystem = eventSystem;
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> s_Enabled = new List<EventSystem>();
        static EventSystem() => Engine.ResetHooks += s_Enabled.Clear;

        public static EventSystem current => s_Enabled.FirstOrDefault(s => s);

        public GameObject currentSelectedGameObject { get; private set; }

        void OnEnable() => s_Enabled.Add(this);
        void OnDisable() => s_Enabled.Remove(this);

        void Update()
        {
            if (this != current || currentSelectedGameObject == null || !Input.GetButtonDown("Submit")) return;
            foreach (var h in currentSelectedGameObject.GetComponents<ISubmitHandler>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled))
                h.OnSubmit(new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selected == currentSelectedGameObject) return;
            currentSelectedGameObject = selected;
            if (selected == null) return;
            foreach (var h in selected.GetComponents<ISelectHandler>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled))
                h.OnSelect(pointer);
        }
    }
}
