// Stand-in for UnityEngine's animation types: Animator (keeps its parameters and layer weights; the
// controller's content is not written, so the host names its layers and the clip each one plays),
// AnimationClip, AnimatorClipInfo, AnimationCurve (Hermite evaluation between keyframes), Keyframe,
// Gradient with its colour and alpha keys. Nothing is animated: there is no renderer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        /// <summary>Length in seconds; clips are not written, so the host sets it.</summary>
        public float length { get; set; } = 1f;
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        public AnimationClip clip => m_Clip;
    }

    public enum AnimatorRecorderMode { Offline, Playback, Record }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        readonly List<string> m_Layers = new List<string> { "Base Layer" };
        readonly List<float> m_Weights = new List<float> { 1f };
        readonly List<AnimationClip> m_Clips = new List<AnimationClip> { null };

        public AnimatorRecorderMode recorderMode { get; private set; }
        /// <summary>True once the animator has been enabled on an active object.</summary>
        public bool isInitialized => m_Awoken && isActiveAndEnabled;

        /// <summary>Host API: adds a layer of the controller, optionally playing a clip; returns its index.</summary>
        public int AddLayer(string layerName, AnimationClip clip = null)
        {
            m_Layers.Add(layerName);
            m_Weights.Add(0f);
            m_Clips.Add(clip);
            return m_Layers.Count - 1;
        }

        /// <summary>
        /// Any name is taken as a parameter, and an unset one reads as false or 0 with no warning.
        /// Unity instead warns when the controller has no parameter of that name.
        /// </summary>
        public void SetBool(string name, bool value) => m_Bools[name] = value;
        public bool GetBool(string name) => m_Bools.TryGetValue(name, out var v) && v;
        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetInteger(string name, int value) => m_Ints[name] = value;
        public int GetInteger(string name) => m_Ints.TryGetValue(name, out var v) ? v : 0;

        public int GetLayerIndex(string layerName) => m_Layers.IndexOf(layerName);
        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex < 0 || layerIndex >= m_Layers.Count) Debug.LogError("Invalid Layer Index '" + layerIndex + "'");
            else if (layerIndex > 0) m_Weights[layerIndex] = weight;
        }
        public float GetLayerWeight(int layerIndex) => m_Weights[layerIndex];

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            isInitialized && m_Clips[layerIndex] != null ? new[] { new AnimatorClipInfo { m_Clip = m_Clips[layerIndex] } } : new AnimatorClipInfo[0];

        public void StartPlayback() => recorderMode = AnimatorRecorderMode.Playback;
        public void StopPlayback() => recorderMode = AnimatorRecorderMode.Offline;
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        /// <summary>An empty curve, as Unity's serializer gives a serialized curve field.</summary>
        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) => m_Keys = keys.OrderBy(k => k.time).ToArray();

        public int length => m_Keys.Length;

        /// <summary>Clamped before the first and after the last key; cubic Hermite between keys.</summary>
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            var last = m_Keys[m_Keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 0;
            while (time > m_Keys[i + 1].time) i++;
            Keyframe a = m_Keys[i], b = m_Keys[i + 1];
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                   + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_Colors = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        GradientAlphaKey[] m_Alphas = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_Colors = colorKeys.OrderBy(k => k.time).ToArray();
            m_Alphas = alphaKeys.OrderBy(k => k.time).ToArray();
        }

        /// <summary>Colour and alpha each blend linearly between their neighbouring keys.</summary>
        public Color Evaluate(float time)
        {
            var c = Blend(m_Colors.Select(k => (k.time, k.color)).ToArray(), time, Color.Lerp, Color.white);
            float a = Blend(m_Alphas.Select(k => (k.time, k.alpha)).ToArray(), time, Mathf.Lerp, 1f);
            return new Color(c.r, c.g, c.b, a);
        }

        static T Blend<T>((float time, T value)[] keys, float t, Func<T, T, float, T> lerp, T none)
        {
            if (keys.Length == 0) return none;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                    return lerp(keys[i - 1].value, keys[i].value, (t - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Length - 1].value;
        }

        internal Gradient Copy() => new Gradient { m_Colors = (GradientColorKey[])m_Colors.Clone(), m_Alphas = (GradientAlphaKey[])m_Alphas.Clone() };
    }
}
