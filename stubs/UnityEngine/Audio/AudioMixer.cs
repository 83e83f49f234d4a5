// Stand-in for UnityEngine.Audio: AudioMixer keeps named float parameters, its groups (found by
// path) and snapshots; TransitionToSnapshots blends the snapshots' weights linearly over the given
// time. Mixers are engine content, so the host builds them: new AudioMixer(name), then groups and
// snapshots with their constructors.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        internal readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
        internal readonly List<AudioMixerSnapshot> m_Snapshots = new List<AudioMixerSnapshot>();
        float m_BlendStart, m_BlendTime;

        public AudioMixer(string name) => this.name = name;

        public bool SetFloat(string name, float value)
        {
            m_Floats[name] = value;
            return true;
        }

        /// <summary>False (and 0) for a parameter that was never set.</summary>
        public bool GetFloat(string name, out float value) => m_Floats.TryGetValue(name, out value);

        /// <summary>Groups whose path ("Master/Stream/White") contains subPath.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            m_Groups.Where(g => g.m_Path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            if (snapshots == null || weights == null || snapshots.Length != weights.Length)
                throw new ArgumentException("TransitionToSnapshots needs one weight for each snapshot.");
            if (snapshots.Any(s => s != null && s.audioMixer != this))
                throw new ArgumentException("Snapshots must belong to the mixer they transition.");
            foreach (var s in m_Snapshots)
            {
                s.m_From = s.Weight;
                int i = Array.IndexOf(snapshots, s);
                s.m_To = i < 0 ? 0 : weights[i];
            }
            m_BlendStart = Time.time;
            m_BlendTime = timeToReach;
        }

        internal float Blend => m_BlendTime <= 0 ? 1f : Mathf.Clamp01((Time.time - m_BlendStart) / m_BlendTime);
    }

    public class AudioMixerGroup : Object
    {
        internal readonly string m_Path;

        /// <summary>Host API: a group at the given path ("Master/Stream/White"); its name is the last part.</summary>
        public AudioMixerGroup(AudioMixer mixer, string path)
        {
            audioMixer = mixer;
            m_Path = path;
            name = path.Substring(path.LastIndexOf('/') + 1);
            mixer.m_Groups.Add(this);
        }

        public AudioMixer audioMixer { get; }
    }

    public class AudioMixerSnapshot : Object
    {
        internal float m_From, m_To;

        /// <summary>Host API: a snapshot of the mixer; the mixer's first snapshot starts at full weight.</summary>
        public AudioMixerSnapshot(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
            m_From = m_To = mixer.m_Snapshots.Count == 0 ? 1f : 0f;
            mixer.m_Snapshots.Add(this);
        }

        public AudioMixer audioMixer { get; }

        /// <summary>Host API: this snapshot's share of the mix now, moving toward the last transition's weight.</summary>
        public float Weight => Mathf.Lerp(m_From, m_To, audioMixer.Blend);
    }
}
