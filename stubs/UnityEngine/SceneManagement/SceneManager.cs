// Stand-in for UnityEngine.SceneManagement: scenes are names only (their content is not written);
// loads and unloads go through Engine, which runs them between frames.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) => m_Data = data;
        public string name => m_Data?.name;
        public int handle => m_Data?.handle ?? 0;
        // Scenes come from asset bundles, which Unity gives no build index.
        public int buildIndex => -1;
        public bool isLoaded => m_Data != null && m_Data.isLoaded;
        public static bool operator ==(Scene a, Scene b) => a.m_Data == b.m_Data;
        public static bool operator !=(Scene a, Scene b) => a.m_Data != b.m_Data;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void ResetEvents() { sceneLoaded = null; }
        // Like the engine, a handler that throws is logged and the others still run.
        internal static void RaiseLoaded(Scene s, LoadSceneMode mode) => Raise(sceneLoaded, s, mode);

        static void Raise(Delegate handlers, Scene s, object mode)
        {
            foreach (var h in handlers?.GetInvocationList() ?? new Delegate[0])
            {
                try { h.DynamicInvoke(s, mode); }
                catch (Exception e) { Engine.Fail(e); }
            }
        }

        public static Scene GetActiveScene() => Engine.ActiveScene;
        public static Scene GetSceneByName(string name) => Engine.SceneByName(name);
        public static bool SetActiveScene(Scene scene) => Engine.SetActive(scene.m_Data);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.QueueLoad(sceneName, mode, false);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.QueueLoad(sceneName, mode, true);
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Engine.Unload(scene.m_Data);
        public static AsyncOperation UnloadSceneAsync(string sceneName) => Engine.Unload(Engine.SceneByName(sceneName).m_Data);
    }
}
