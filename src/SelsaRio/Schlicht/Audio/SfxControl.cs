/*
 * Plays the current chime's notes in turn through the AudioSource on this object, which
 * LoadReferences stores in ChimeSource, and sets SFX volume through "SfxVolume". MusicControl
 * replaces chime when a world's music starts.
 */
using System.Collections.Generic;
using UnityEngine;
using SelsaRio.Schlicht.Menu;
using System.Collections;
using SelsaRio.Schlicht.Settings;

namespace SelsaRio.Schlicht.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class SfxControl : SoundControl
    {
        public AudioSource ChimeSource;

        public UnityEngine.Audio.AudioMixerGroup audioMixer;
        public Chime chime;
        public bool chimeLocked = false;

        public int chimePos = -1;

        protected override void LoadReferences()
        {
            base.LoadReferences();
            ChimeSource = gameObject.GetComponent<AudioSource>();
            VolumeParameterName = "SfxVolume";
        }
               

        public void Update()
        {
            // In debug builds, the C key plays the next note as if the bounce had not been with an
            // NPC.
            if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.C))
            {                
                PlayChime(false);
            }
        }

        /// <summary>
        /// chimePos starts at -1, so the first call plays note 0. After the last note it wraps to 0
        /// and, unless the bounce was with an NPC, unlocks the achievement; with 3 notes, the
        /// fourth call plays note 0 again. The 0.1 s ChimeLock drops calls that come during it.
        /// </summary>
        public void PlayChime(bool bouncedWithNpc)
        {
            if(!chimeLocked)
            {
                chimePos += 1;
                if (chimePos > chime.ChimeOrder.Length - 1)
                {            
                    chimePos = 0;
                    if (!bouncedWithNpc) Bootstraper.Instance.AchievementsManager.UnlockAchievement(Achievement.A_08_Musician);
                }

                ChimeSource.PlayOneShot(chime.ChimeOrder[chimePos]);                
                StartCoroutine(ChimeLock());
            }
        }

        IEnumerator DestroyChime(float _duration, AudioSource _source)
        {
            yield return new WaitForSeconds(_duration);
        }

        IEnumerator ChimeLock()
        {
            chimeLocked = true;
            yield return new WaitForSeconds(.1f);
            chimeLocked = false;              
        }

    }
}
