// Stand-in for UnityEngine's audio components: AudioClip (a blank clip with a length), AudioSource
// (keeps its clip and settings; isPlaying holds until the clip's length has passed unless it loops,
// advanced each frame by the engine; play on awake starts the clip it woke with) and AudioListener.
// Nothing is heard: there is no audio output.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Length in seconds; art and audio are not written, so a clip is 1 s unless the host sets it.</summary>
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool m_Playing;
        float m_Time;
        int m_WokenBy, m_ClipSetAfterWakeBy;
        readonly List<float> m_OneShotsLeft = new List<float>();
        readonly List<AudioClip> m_OneShots = new List<AudioClip>();

        public AudioClip clip
        {
            get => m_Clip;
            set { m_Clip = value; m_ClipSetAfterWakeBy = m_Awoken ? GetInstanceID() : 0; }
        }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>Host API: every clip given to PlayOneShot since the source woke, in order.</summary>
        public IReadOnlyList<AudioClip> PlayedOneShots => m_OneShots;

        public bool isPlaying
        {
            get { Wake(); return isActiveAndEnabled && (m_Playing || m_OneShotsLeft.Count > 0); }
        }

        // Unity starts a play-on-awake source as it wakes, with the clip it woke with; here that start
        // is taken at the first use or frame after waking. A clone wakes afresh: the original's
        // playback does not carry over.
        void Wake()
        {
            int id = GetInstanceID();
            if (m_WokenBy == id || !m_Awoken || !isActiveAndEnabled) return;
            m_WokenBy = id;
            m_OneShots.Clear();
            m_OneShotsLeft.Clear();
            m_Time = 0;
            m_Playing = playOnAwake && m_Clip != null && m_ClipSetAfterWakeBy != id;
        }

        bool CanPlay()
        {
            Wake();
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        public void Play()
        {
            if (!CanPlay()) return;
            m_Playing = m_Clip != null;
            m_Time = 0;
        }

        public void Stop()
        {
            Wake();
            m_Playing = false;
            m_Time = 0;
            m_OneShotsLeft.Clear();
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!CanPlay()) return;
            m_OneShots.Add(clip);
            m_OneShotsLeft.Add(clip.length);
        }

        // Playback time follows game time.
        internal override void EngineUpdate()
        {
            Wake();
            if (!enabled) return;
            float dt = Time.deltaTime;
            for (int i = m_OneShotsLeft.Count - 1; i >= 0; i--)
                if ((m_OneShotsLeft[i] -= dt) <= 0) m_OneShotsLeft.RemoveAt(i);
            if (!m_Playing) return;
            if (m_Clip == null) { m_Playing = false; return; }
            m_Time += dt;
            if (m_Time < m_Clip.length) return;
            if (loop && m_Clip.length > 0) m_Time %= m_Clip.length;
            else { m_Playing = false; m_Time = 0; }
        }
    }

    public sealed class AudioListener : Behaviour { }
}
