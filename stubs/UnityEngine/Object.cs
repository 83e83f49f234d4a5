// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject. Destroyed objects compare equal to null; messages go through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only two HideFlags values are defined, unlike Unity's full set, which includes
    /// HideInHierarchy, HideInInspector, NotEditable and others; DontSave keeps Unity's value of
    /// 52.
    /// </summary>
    public enum HideFlags { None = 0, DontSave = 52 }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int s_NextId;
        /// <summary>
        /// Ids count up from 1 in creation order for every object; in Unity, objects created at run
        /// time get negative instance IDs.
        /// </summary>
        readonly int m_Id = ++s_NextId;
        string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;

        public virtual string name { get => m_Name; set => m_Name = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_Id;
        /// <summary>
        /// Gives the short type name, e.g. "Player (GameObject)", where Unity prints the
        /// namespace-qualified name, as in "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_Id;

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, null, null, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.Clone(original, parent, null, null, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, position, rotation, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.Clone(original, parent, position, rotation, true);
        public static Object Instantiate(Object original) => Engine.Clone(original, null, null, null, false);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj) Engine.QueueDestroy(obj, t);
        }
        public static void DestroyObject(Object obj) => Destroy(obj, 0f);
        public static void DontDestroyOnLoad(Object target) => Engine.KeepOnLoad(target);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Engine.FindObjects(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Engine.FindObjects(type).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;
        Transform m_Transform;

        /// <summary>
        /// These are plain fields, so the stub accepts any layer number and any tag string; Unity
        /// rejects layers outside 0 to 31 and throws when a tag is not in the project's tag list.
        /// </summary>
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Engine.ActiveSceneData) { }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, SceneData scene)
        {
            this.name = name;
            m_Scene = scene;
            m_Transform = new Transform { m_GameObject = this };
            m_Components.Add(m_Transform);
            Engine.Register(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);
        public SceneManagement.Scene scene => new SceneManagement.Scene(m_Scene);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
        }

        public bool CompareTag(string t) => tag == t;

        public static GameObject Find(string name) => Engine.Find(name);
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            // Apart from the RectTransform swap, every call adds a new component, including a
            // second Transform or a second copy of a DisallowMultipleComponent type; Unity refuses
            // those and returns null.
            if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) return SwapTransform(new RectTransform());
            var c = (Component)Activator.CreateInstance(type, true);
            Engine.InitSerialized(c);
            c.m_GameObject = this;
            m_Components.Add(c);
            foreach (var req in type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            Engine.ComponentAdded(c);
            return c;
        }

        internal RectTransform SwapTransform(RectTransform rt)
        {
            m_Transform.CopyInto(rt);
            rt.m_GameObject = this;
            m_Components[m_Components.IndexOf(m_Transform)] = rt;
            m_Transform.m_Destroyed = true;
            m_Transform = rt;
            return rt;
        }

        internal IEnumerable<Component> Live => m_Components.Where(c => !c.m_Destroyed);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => Live.Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            m_Transform.SelfAndDescendants().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.Live.OfType<T>()).ToArray();
        public T GetComponentInParent<T>() => GetComponentsInParent<T>(false).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = m_Transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.Live.OfType<T>());
            return list.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in Live.OfType<MonoBehaviour>().ToList())
                received |= Engine.Send(c, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject?.name; set { if (m_GameObject != null) m_GameObject.name = value; } }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string t) => m_GameObject.CompareTag(t);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);

        // Engine components that simulate something (physics, particles, audio) override these.
        internal virtual void EngineFixedUpdate() { }
        internal virtual void EngineUpdate() { }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Engine.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal readonly List<Engine.Invocation> m_Invokes = new List<Engine.Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var routine = (IEnumerator)Engine.Invoke(this, methodName, value);
            var co = StartCoroutine(routine);
            if (co != null) co.m_MethodName = methodName;
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Engine.StopCoroutine(routine); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in m_Coroutines.Where(c => c.m_Routine == routine).ToList()) Engine.StopCoroutine(c); }
        public void StopCoroutine(string methodName) { foreach (var c in m_Coroutines.Where(c => c.m_MethodName == methodName).ToList()) Engine.StopCoroutine(c); }
        public void StopAllCoroutines() { foreach (var c in m_Coroutines.ToList()) Engine.StopCoroutine(c); }

        /// <summary>
        /// Only Invoke exists in this stub; Unity's InvokeRepeating, CancelInvoke and IsInvoking
        /// have no counterpart here.
        /// </summary>
        public void Invoke(string methodName, float time) => m_Invokes.Add(new Engine.Invocation(methodName, Time.time + time));
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.InitSerialized(so);
            so.name = "";
            Engine.Send(so, "Awake");
            Engine.Send(so, "OnEnable");
            return so;
        }
    }
}
