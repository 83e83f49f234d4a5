// Stand-in for UnityEngine's rendering types: Renderer and its kinds, Material (keeps its shader
// properties), Shader, Mesh, MeshFilter, Sprite, TextMesh, Camera (orthographic screen/world maths
// for the screen or its target texture), Canvas, Graphics and Gizmos. There is no renderer: these
// keep the state that the code reads back, and drawing calls draw nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        internal static readonly List<string> s_Names = new List<string>();

        Shader() { }

        /// <summary>The player holds every shader the game names, so each name gives its one Shader (null for no name).</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!s_Shaders.TryGetValue(name, out var s) || s == null) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name, out int id))
            {
                s_Ids[name] = id = s_Names.Count;
                s_Names.Add(name);
            }
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        Material() { }
        public Material(Shader shader) => this.shader = shader;
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
        }

        public Shader shader { get; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.s_Names[nameID], value);
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out var v) ? v : 0f;
        public float GetFloat(int nameID) => GetFloat(Shader.s_Names[nameID]);
        // Shaders keep integer properties as floats.
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out var v) ? v : default;
        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        int m_OwnedBy;

        public bool enabled { get; set; } = true;

        /// <summary>A material assigned here is used as is; otherwise the first use makes this renderer's own
        /// copy of its material (of a blank one if none was set), as a clone of the renderer does too.</summary>
        public Material material
        {
            get { Own(); return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { m_Materials = new[] { value }; m_OwnedBy = GetInstanceID(); }
        }
        public Material[] materials
        {
            get { Own(); return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); m_OwnedBy = GetInstanceID(); }
        }

        // A clone (Instantiate) copies the array but not the ownership, so it makes its own copies too.
        void Own()
        {
            if (m_OwnedBy == GetInstanceID()) return;
            if (m_Materials.Length == 0) m_Materials = new[] { new Material((Shader)null) { name = "Default-Material" } };
            m_Materials = m_Materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
            m_OwnedBy = GetInstanceID();
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        Gradient m_Gradient = new Gradient();
        /// <summary>Kept as a copy of the given gradient, as Unity does.</summary>
        public Gradient colorGradient { get => m_Gradient; set => m_Gradient = value.Copy(); }
    }

    public class Mesh : Object { }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public sealed class TextMesh : Component
    {
        public Color color { get; set; } = Color.white;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
    }

    /// <summary>An orthographic camera: orthographicSize is half the view's height in world units.</summary>
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        float UnitsPerPixel => 2f * orthographicSize / pixelHeight;

        // Screen z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var local = new Vector3((position.x - pixelWidth * 0.5f) * UnitsPerPixel, (position.y - pixelHeight * 0.5f) * UnitsPerPixel, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x / UnitsPerPixel + pixelWidth * 0.5f, local.y / UnitsPerPixel + pixelHeight * 0.5f, local.z);
        }

        // There is no renderer: a render leaves the target as it was (blank).
        public void Render() { }
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public static class Graphics
    {
        // There is no renderer: render textures hold no pixels, so nothing is copied.
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    /// <summary>Editor drawings: nothing is drawn, but the drawing colour is kept.</summary>
    public static class Gizmos
    {
        static Gizmos() => Engine.ResetHooks += () => color = Color.white;

        public static Color color { get; set; } = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
