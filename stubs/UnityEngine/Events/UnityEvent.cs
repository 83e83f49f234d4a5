// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent, a list of listeners
// invoked in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [System.Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> m_Listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_Listeners.Add(call);
        public void Invoke() { foreach (var l in m_Listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => m_Listeners.Add(call);
        public void Invoke(T0 arg) { foreach (var l in m_Listeners.ToArray()) l(arg); }
    }
}
