// Stand-in for UnityEngine's static services: Time (simulated), Debug (standard output),
// Application, Input (key state set by the host), Screen, Cursor, QualitySettings, PlayerPrefs
// (in memory), Resources (host-registered assets, blank art placeholders) and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        static float s_LevelLoad, s_FrameTime, s_FrameDelta;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Unsmoothed in this stub; Unity averages it over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad => time - s_LevelLoad;

        internal static void Reset()
        {
            time = deltaTime = fixedTime = s_LevelLoad = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
        internal static void BeginFrame()
        {
            frameCount++;
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            // Each frame advances by timeScale over the target rate, or over 60 when none is set
            // (1/60 s by default), unlike Unity, which measures real frame time.
            deltaTime = timeScale / rate;
            time += deltaTime;
        }
        internal static void BeginFixed()
        {
            s_FrameTime = time;
            s_FrameDelta = deltaTime;
            fixedTime += fixedDeltaTime;
            time = fixedTime;
            deltaTime = fixedDeltaTime;
        }
        internal static void EndFixed()
        {
            time = s_FrameTime;
            deltaTime = s_FrameDelta;
        }
        internal static void LevelLoaded() => s_LevelLoad = time;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>False, a release player; the host may set it to run as a development build.</summary>
        public static bool isDebugBuild { get; set; }
        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context is ignored in this stub; Unity uses it to link the message to that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e);
        // Lines and rays are editor drawings: there is no renderer, so nothing is drawn.
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0) { }

        static void Write(LogType type, object message)
        {
            string text = type == LogType.Log ? message?.ToString() : type + ": " + message;
            Console.Out.WriteLine(text ?? "Null");
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16, Switch = 32 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        static string Under(string folder)
        {
            var path = Path.Combine(Directory.GetCurrentDirectory(), folder);
            Directory.CreateDirectory(path);
            return path;
        }
        /// <summary>LinuxPlayer; the host may set another player platform (the engine's reset restores it).</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isConsolePlatform => false;
        public static bool isMobilePlatform => false;
        public static string productName { get; set; } = "Game";
        public static string persistentDataPath => Under("PersistentData");
        public static string dataPath => Under("Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        /// <summary>The machine's language, mapped from the current culture; the host may set it.</summary>
        public static SystemLanguage systemLanguage { get; set; } =
            Enum.TryParse<SystemLanguage>(System.Globalization.CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0], out var l) ? l : SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => Engine.QuitRequested = true;
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static void SetResolution(int w, int h, bool full)
        {
            width = w;
            height = h;
            fullScreen = full;
        }
        /// <summary>
        /// The refresh rate is ignored here, unlike Unity, which applies it.
        /// </summary>
        public static void SetResolution(int w, int h, bool full, int refreshRate) => SetResolution(w, h, full);
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static int qualityLevel { get; private set; }
        public static void SetQualityLevel(int index) => qualityLevel = index;
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        public static bool HasKey(string key) => s_Values.ContainsKey(key);
        public static int GetInt(string key, int def = 0) => s_Values.TryGetValue(key, out var v) && v is int i ? i : def;
        public static float GetFloat(string key, float def = 0) => s_Values.TryGetValue(key, out var v) && v is float f ? f : def;
        public static void SetInt(string key, int value) => s_Values[key] = value;
        public static void SetFloat(string key, float value) => s_Values[key] = value;
        public static void DeleteAll() => s_Values.Clear();
        // Kept in memory for the run: there is nothing to flush.
        public static void Save() { }
    }

    public static class Resources
    {
        static readonly Type[] s_Art = { typeof(Material), typeof(Texture2D), typeof(Sprite), typeof(AudioClip) };

        public static Object Load(string path) => Engine.Resource(path);
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            var o = Engine.Resource(path);
            if (o != null) return type.IsInstanceOfType(o) ? o : null;
            // A missing Material, Texture2D, Sprite or AudioClip gives a blank object named after
            // the path in this stub; Unity returns null.
            if (Array.IndexOf(s_Art, type) < 0) return null;
            var blank = (Object)Activator.CreateInstance(type, true);
            blank.name = Path.GetFileName(path);
            return blank;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) => this.header = header; }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) => this.tooltip = tooltip; }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute { public readonly float height; public SpaceAttribute(float height = 8) => this.height = height; }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public readonly Type m_Type0; public RequireComponent(Type t) => m_Type0 = t; }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
}
