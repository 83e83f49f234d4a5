// Stand-in for the Unity engine's runtime: the object registry, message dispatch by reflection,
// Instantiate's hierarchy clone, destruction, coroutines, Invoke, scenes and the player loop with
// simulated time. Engine's public members are the host API (the start and the tests): reset,
// step frames, press and release keys, register Resources, build prefabs and scene content.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        static int s_Next;
        public readonly int handle = ++s_Next;
        public string name;
        public bool isLoaded = true;
    }

    public static class Engine
    {
        static List<GameObject> s_Objects = new List<GameObject>();
        static List<SceneData> s_Scenes = new List<SceneData>();
        static SceneData s_Active, s_DontDestroy;
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<(Object obj, float time)> s_TimedDestroy = new List<(Object, float)>();
        static readonly List<Action> s_SceneOps = new List<Action>();
        static readonly List<AsyncOperation> s_AsyncOps = new List<AsyncOperation>();
        static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>();
        static int s_FixedSteps;
        static bool s_InFrame;

        /// <summary>Exceptions thrown by game code inside messages and coroutines (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        /// <summary>Set by Application.Quit: Step and RunFor run no more frames.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>Builds a scene's content when it loads, before sceneLoaded fires (scenes are names only).</summary>
        public static Action<Scene> SceneContent;

        static Engine() => Reset();

        internal static SceneData ActiveSceneData => s_Active;

        /// <summary>Empties the engine: no objects, one scene of the given name, time and input at zero.</summary>
        public static void Reset(string firstScene = "Untitled")
        {
            // Like quitting the player: live objects get OnDisable and OnDestroy before they go.
            foreach (var go in SceneObjects().Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            foreach (var go in s_Objects) go.m_Destroyed = true;
            s_Objects = new List<GameObject>();
            s_Active = new SceneData { name = firstScene };
            s_DontDestroy = new SceneData { name = "DontDestroyOnLoad" };
            s_Scenes = new List<SceneData> { s_Active };
            s_PendingDestroy.Clear(); s_TimedDestroy.Clear(); s_SceneOps.Clear(); s_AsyncOps.Clear(); s_Resources.Clear();
            Errors.Clear();
            SceneContent = null;
            QuitRequested = false;
            s_FixedSteps = 0;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.DeleteAll();
            Random.Reset();
            Application.targetFrameRate = -1;
            // Application.platform is set to LinuxPlayer on every reset, whatever system the host
            // runs on; in Unity it reports the platform the player is actually running on.
            Application.platform = RuntimePlatform.LinuxPlayer;
            Screen.SetResolution(1920, 1080, true);
            SceneManager.ResetEvents();
            ResetHooks?.Invoke();
        }
        /// <summary>Other stand-ins with static state clear it here.</summary>
        internal static event Action ResetHooks;

        // ---- host API -------------------------------------------------------------------------

        public static void Press(KeyCode key) => Input.SetKey(key, true);
        public static void Release(KeyCode key) => Input.SetKey(key, false);
        public static void RegisterResource(string path, Object asset) => s_Resources[path] = asset;
        internal static Object Resource(string path) => s_Resources.TryGetValue(path, out var o) ? o : null;

        /// <summary>A GameObject outside every scene (a prefab): it gets no messages until instantiated.</summary>
        public static GameObject Prefab(string name, Transform parent = null)
        {
            var go = new GameObject(name, (SceneData)null);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        /// <summary>Runs frames until the given game time has passed.</summary>
        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds - 1e-5f;
            while (Time.time < end && !QuitRequested) Frame();
        }

        /// <summary>Runs frames until the condition holds; false if it never did within maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames && !QuitRequested; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        // ---- the player loop ------------------------------------------------------------------

        static List<MonoBehaviour> Behaviours() => SceneObjects().SelectMany(g => g.Live.OfType<MonoBehaviour>()).ToList();
        static List<Component> Components() => SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.Live).ToList();

        /// <summary>
        /// Frame itself sends only FixedUpdate, Update and LateUpdate, with the 2D physics step,
        /// invokes and coroutines between them. It sends none of the rendering or OnGUI messages
        /// that Unity's loop sends each frame.
        /// </summary>
        static void Frame()
        {
            s_InFrame = true;
            Input.NextFrame();
            Time.BeginFrame();
            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.BeginFixed();
                s_FixedSteps++;
                foreach (var b in Behaviours()) if (Ready(b)) Send(b, "FixedUpdate");
                foreach (var c in Components()) if (!c.m_Destroyed) Guard(c.EngineFixedUpdate);
                Physics2D.EngineStep();
                ResumeCoroutines(Phase.Fixed);
                Time.EndFixed();
            }
            RunStarts();
            foreach (var b in Behaviours()) if (Ready(b)) Send(b, "Update");
            foreach (var c in Components()) if (!c.m_Destroyed) Guard(c.EngineUpdate);
            ResumeCoroutines(Phase.Update);
            RunInvokes();
            foreach (var b in Behaviours()) if (Ready(b)) Send(b, "LateUpdate");
            ResumeCoroutines(Phase.EndOfFrame);
            foreach (var t in s_TimedDestroy.Where(t => t.time <= Time.time).ToList())
            {
                s_TimedDestroy.Remove(t);
                if (t.obj) DestroyNow(t.obj);
            }
            foreach (var o in s_PendingDestroy.ToList()) if (o) DestroyNow(o);
            s_PendingDestroy.Clear();
            foreach (var op in s_AsyncOps.ToList()) op.Advance();
            var ops = s_SceneOps.ToList();
            s_SceneOps.Clear();
            foreach (var op in ops) op();
            s_InFrame = false;
        }

        static bool Ready(MonoBehaviour b) => b.m_Started && b.isActiveAndEnabled && !Doomed(b);

        // A behaviour whose object was given to Destroy gets no more Start or Update calls.
        static bool Doomed(Component c)
        {
            if (c.m_DestroyQueued) return true;
            for (var t = c.transform; t != null; t = t.parent)
                if (t.gameObject.m_DestroyQueued) return true;
            return false;
        }

        static void RunStarts()
        {
            foreach (var b in Behaviours())
                if (!b.m_Started && b.m_Awoken && b.isActiveAndEnabled && !Doomed(b))
                {
                    b.m_Started = true;
                    Send(b, "Start");
                }
        }

        static void RunInvokes()
        {
            foreach (var b in Behaviours())
            {
                if (!b.gameObject.activeInHierarchy) continue;
                foreach (var inv in b.m_Invokes.Where(i => i.Time <= Time.time).ToList())
                {
                    b.m_Invokes.Remove(inv);
                    Send(b, inv.Method);
                }
            }
        }

        internal sealed class Invocation
        {
            public readonly string Method;
            public readonly float Time;
            public Invocation(string method, float time) { Method = method; Time = time; }
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Fail(e); }
        }

        internal static void Fail(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Errors.Add(e);
            Debug.LogException(e);
        }

        // ---- messages -------------------------------------------------------------------------

        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMethod(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return s_Methods[(type, name)] = m;
        }

        /// <summary>Calls a message by name (private ones too); false if the target has no such method.</summary>
        internal static bool Send(Object target, string method, object value = null)
        {
            var m = FindMethod(target.GetType(), method);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                var result = m.Invoke(target, ps.Length == 0 ? null : new[] { value });
                if (result is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (Exception e) { Fail(e); }
            return true;
        }

        internal static object Invoke(Object target, string method, object value)
        {
            var m = FindMethod(target.GetType(), method);
            if (m == null) throw new MissingMethodException(target.GetType().Name, method);
            return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value });
        }

        // ---- registry and lifecycle -----------------------------------------------------------

        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static IEnumerable<GameObject> SceneObjects() => s_Objects.Where(g => !g.m_Destroyed && g.m_Scene != null);

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            var active = SceneObjects().Where(g => g.activeInHierarchy);
            if (typeof(GameObject).IsAssignableFrom(type)) return active;
            return active.SelectMany(g => g.Live).Where(type.IsInstanceOfType);
        }

        internal static GameObject Find(string name)
        {
            if (!name.Contains('/'))
                return SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var root in SceneObjects().Where(g => g.transform.parent == null && g.name == parts[0]))
            {
                var t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        static void Awaken(Component c)
        {
            if (c.m_Awoken || c.m_Destroyed) return;
            c.m_Awoken = true;
            if (c is MonoBehaviour) Send(c, "Awake");
        }

        static void Enable(Component c)
        {
            if (c is MonoBehaviour b && b.m_Enabled && !b.m_Destroyed) Send(b, "OnEnable");
        }

        internal static void ComponentAdded(Component c)
        {
            var go = c.gameObject;
            if (go.m_Scene == null || !go.activeInHierarchy) return;
            Awaken(c);
            if (go.activeInHierarchy) Enable(c);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.m_Awoken || b.m_GameObject == null || !b.m_GameObject.activeInHierarchy || b.m_GameObject.m_Scene == null) return;
            Send(b, b.m_Enabled ? "OnEnable" : "OnDisable");
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (go.m_Scene == null) return;
            foreach (var g in go.transform.SelfAndDescendants().Where(g => g == go || g.m_ActiveSelf).ToList())
            {
                if (g != go && !IsActivePath(g, go)) continue;
                foreach (var c in g.Live.ToList())
                {
                    if (nowActive)
                    {
                        Awaken(c);
                        if (g.activeInHierarchy) Enable(c);
                    }
                    else if (c is MonoBehaviour b)
                    {
                        if (b.m_Awoken && b.m_Enabled) Send(b, "OnDisable");
                        foreach (var co in b.m_Coroutines.ToList()) StopCoroutine(co);
                    }
                }
            }
        }

        // True when every object between g and top (exclusive) is active itself.
        static bool IsActivePath(GameObject g, GameObject top)
        {
            for (var t = g.transform; t != null && t.gameObject != top; t = t.parent)
                if (!t.gameObject.m_ActiveSelf) return false;
            return true;
        }

        internal static void ParentChanged(GameObject go, bool wasActive)
        {
            var scene = go.transform.parent != null ? go.transform.parent.gameObject.m_Scene : go.m_Scene ?? s_Active;
            bool hadScene = go.m_Scene != null;
            if (go.transform.parent != null || !hadScene)
                foreach (var g in go.transform.SelfAndDescendants()) g.m_Scene = scene;
            if (!hadScene) return;
            bool now = go.activeInHierarchy;
            if (now != wasActive) ActivationChanged(go, now);
        }

        internal static void KeepOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // A child given to DontDestroyOnLoad here carries its whole root hierarchy across
            // loads. Unity keeps only root objects, and logs a warning for a child.
            go = go.transform.root.gameObject;
            if (go.m_Scene == null) return;
            foreach (var g in go.transform.SelfAndDescendants()) g.m_Scene = s_DontDestroy;
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (t > 0) s_TimedDestroy.Add((obj, Time.time + t));
            else if (!obj.m_DestroyQueued)
            {
                obj.m_DestroyQueued = true;
                s_PendingDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) ActivationChanged(go, false);
                    foreach (var g in go.transform.SelfAndDescendants().ToList())
                        foreach (var c in g.Live.ToList()) DestroyComponent(c, false);
                    foreach (var g in go.transform.SelfAndDescendants().ToList()) g.m_Destroyed = true;
                    go.transform.m_Parent?.m_Children.Remove(go.transform);
                    s_Objects.RemoveAll(g => g.m_Destroyed);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    DestroyComponent(c, true);
                    c.gameObject.m_Components.Remove(c);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c, bool disable)
        {
            if (c is MonoBehaviour b)
            {
                if (disable && b.m_Awoken && b.m_Enabled && b.gameObject.activeInHierarchy) Send(b, "OnDisable");
                foreach (var co in b.m_Coroutines.ToList()) StopCoroutine(co);
                if (b.m_Awoken && b.gameObject.m_Scene != null) Send(b, "OnDestroy");
            }
            c.m_Destroyed = true;
        }

        // ---- Instantiate ----------------------------------------------------------------------

        internal static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var root = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            if (root == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                Send(copy, "Awake");
                Send(copy, "OnEnable");
                return copy;
            }
            var pairs = new List<(Component from, Component to)>();
            var newRoot = CloneTree(root, null, map, pairs);
            newRoot.name = root.name + "(Clone)";
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            if (parent != null)
            {
                newRoot.transform.m_Parent = parent;
                parent.m_Children.Add(newRoot.transform);
                if (worldStays && !pos.HasValue)
                {
                    newRoot.transform.position = root.transform.position;
                    newRoot.transform.rotation = root.transform.rotation;
                }
            }
            if (pos.HasValue) newRoot.transform.position = pos.Value;
            if (rot.HasValue) newRoot.transform.rotation = rot.Value;
            var scene = parent != null ? parent.gameObject.m_Scene : s_Active;
            foreach (var g in newRoot.transform.SelfAndDescendants()) g.m_Scene = scene;
            if (scene != null && newRoot.activeInHierarchy) ActivationChanged(newRoot, true);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, (SceneData)null) { layer = src.layer, tag = src.tag };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            if (src.transform is RectTransform) go.SwapTransform(new RectTransform());
            var t = go.transform;
            map[src.transform] = t;
            pairs.Add((src.transform, t));
            t.localPosition = src.transform.localPosition;
            t.localRotation = src.transform.localRotation;
            t.localScale = src.transform.localScale;
            if (parent != null) { t.m_Parent = parent; parent.m_Children.Add(t); }
            foreach (var c in src.Live.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.m_Children.ToList())
                if (!child.m_Destroyed) CloneTree(child.gameObject, t, map, pairs);
            return go;
        }

        static readonly Assembly s_EngineAssembly = typeof(Engine).Assembly;

        // Game scripts: Unity's serialized fields (public or [SerializeField]); engine components: all their own fields.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour)
                 && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Transform)) continue;
                bool engine = t.Assembly == s_EngineAssembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engine && !Serialized(f)) continue;
                    if (f.IsInitOnly && !engine) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        /// <summary>
        /// Unity's serializer leaves no serialized field null on a new script or asset: strings
        /// become empty, arrays and lists empty, [Serializable] classes new instances.
        /// </summary>
        internal static void InitSerialized(object target, int depth = 0)
        {
            if (depth > 7) return;
            for (var t = target.GetType(); t != null && t.Assembly != s_EngineAssembly && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || !Serialized(f) || f.GetValue(target) != null) continue;
                    var ft = f.FieldType;
                    object v = null;
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType) v = Activator.CreateInstance(ft);
                    else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        v = Activator.CreateInstance(ft);
                        InitSerialized(v, depth + 1);
                    }
                    if (v != null) f.SetValue(target, v);
                }
        }

        static bool Serialized(FieldInfo f) =>
            (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && SerializableType(f.FieldType);

        static bool SerializableType(Type t)
        {
            if (t.IsArray) return SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)
                   || (t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType);
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                // A null field stays null in the copy. Unity's Instantiate goes through its
                // serializer, which gives a script's null serialized string, array, List or
                // [Serializable] class field an empty value or a new instance, as InitSerialized
                // does here for new scripts.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var l = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in list) l.Add(CopyValue(x, map));
                    return l;
                case IDictionary dict when v.GetType().IsGenericType:
                    var d = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry e in dict) d[e.Key] = CopyValue(e.Value, map);
                    return d;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || type.Assembly == typeof(object).Assembly || typeof(Delegate).IsAssignableFrom(type)) return v;
            if (type.IsValueType || type.IsSerializable)
            {
                var copy = type.IsValueType ? Activator.CreateInstance(type) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                // Every field of a nested struct or [Serializable] class is copied, including
                // private ones without [SerializeField] and [NonSerialized] ones. Unity's
                // Instantiate copies only the fields its serializer keeps.
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, CopyValue(f.GetValue(v), map));
                return copy;
            }
            return v;
        }

        // ---- coroutines -----------------------------------------------------------------------

        enum Phase { Update, Fixed, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            owner.m_Coroutines.Add(co);
            Run(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            co.m_Done = true;
            co.m_Owner.m_Coroutines.Remove(co);
        }

        static void Run(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { StopCoroutine(co); return; }
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Fail(e); StopCoroutine(co); return; }
                if (co.m_Done) return;
                if (!more) { co.m_Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = y;
                co.m_WaitFrame = Time.frameCount;
                co.m_WaitFixed = s_FixedSteps;
                co.m_WaitUntil = y is WaitForSeconds w ? Time.time + w.m_Seconds : 0;
                return;
            }
        }

        static void ResumeCoroutines(Phase phase)
        {
            foreach (var b in Behaviours())
            {
                if (!b.gameObject.activeInHierarchy) continue;
                foreach (var co in b.m_Coroutines.ToList())
                    if (!co.m_Done && Due(co, phase)) Run(co);
            }
        }

        static bool Due(Coroutine co, Phase phase)
        {
            switch (co.m_Wait)
            {
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Phase.Fixed && s_FixedSteps > co.m_WaitFixed;
                case WaitForSeconds _: return phase == Phase.Update && Time.frameCount > co.m_WaitFrame && Time.time >= co.m_WaitUntil - 1e-5f;
                case Coroutine other: return phase == Phase.Update && other.m_Done;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                default: return phase == Phase.Update && Time.frameCount > co.m_WaitFrame;
            }
        }

        // ---- scenes ---------------------------------------------------------------------------

        internal static Scene ActiveScene => new Scene(s_Active);
        internal static Scene SceneByName(string name) => new Scene(s_Scenes.FirstOrDefault(s => s.name == name && s.isLoaded));
        internal static GameObject[] Roots(SceneData s) => SceneObjects().Where(g => g.m_Scene == s && g.transform.parent == null).ToArray();

        internal static bool SetActive(SceneData s)
        {
            if (s == null || !s.isLoaded || !s_Scenes.Contains(s)) return false;
            s_Active = s;
            return true;
        }

        internal static AsyncOperation QueueLoad(string name, LoadSceneMode mode, bool async)
        {
            var op = new AsyncOperation();
            op.m_Activate = () => LoadNow(name, mode);
            if (async) s_AsyncOps.Add(op);
            else if (s_InFrame) s_SceneOps.Add(op.Finish);
            else op.Finish();
            return op;
        }

        internal static void ProgressDone(AsyncOperation op) => s_AsyncOps.Remove(op);

        static void LoadNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var g in SceneObjects().Where(g => g.m_Scene != s_DontDestroy && g.transform.parent == null).ToList())
                    DestroyNow(g);
                foreach (var s in s_Scenes) s.isLoaded = false;
                s_Scenes.Clear();
            }
            // A scene given by its path is named after its file, as Unity names it.
            var scene = new SceneData { name = System.IO.Path.GetFileNameWithoutExtension(name) };
            // Any name makes a scene here: no list of built scenes is checked, so an unknown name
            // loads a scene holding only what SceneContent builds. Unity logs an error and loads
            // nothing for a scene that is neither in the build settings nor in a loaded bundle.
            s_Scenes.Add(scene);
            if (mode == LoadSceneMode.Single)
            {
                s_Active = scene;
                Time.LevelLoaded();
            }
            var prev = s_Active;
            s_Active = scene;
            SceneContent?.Invoke(new Scene(scene));
            if (mode == LoadSceneMode.Additive) s_Active = prev;
            SceneManager.RaiseLoaded(new Scene(scene), mode);
        }

        internal static AsyncOperation Unload(SceneData s)
        {
            var op = new AsyncOperation();
            // The last loaded scene can be unloaded here, which leaves the scene list empty and no
            // active scene. Unity does not unload the last loaded scene.
            if (s == null || !s_Scenes.Contains(s)) return null;
            op.m_Activate = () =>
            {
                foreach (var g in Roots(s)) DestroyNow(g);
                s.isLoaded = false;
                s_Scenes.Remove(s);
                if (s_Active == s) s_Active = s_Scenes.FirstOrDefault();
            };
            s_AsyncOps.Add(op);
            return op;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal string m_MethodName;
        internal bool m_Done;
        internal object m_Wait;
        internal int m_WaitFrame, m_WaitFixed;
        internal float m_WaitUntil;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>A scene load or unload that finishes on a later frame.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal Action m_Activate;
        int m_Frames;
        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public bool allowSceneActivation { get; set; } = true;

        internal void Advance()
        {
            if (isDone) return;
            m_Frames++;
            progress = 0.9f;
            // Progress jumps to 0.9 at the first frame end that advances the operation, and the
            // operation finishes at the second (or at the first after allowSceneActivation turns
            // true), a fixed pace. In Unity, the load time and the progress steps depend on what
            // is loaded.
            if (m_Frames >= 2 && allowSceneActivation) Finish();
        }

        internal void Finish()
        {
            if (isDone) return;
            Engine.ProgressDone(this);
            m_Activate?.Invoke();
            progress = 1f;
            isDone = true;
        }
    }
}
