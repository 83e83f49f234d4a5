/*
 * Chooses and fades the game's music. Serializable per-world data lists the clips and the level
 * ranges in which each mixer channel plays, and MusicControl applies that data as scenes load. A
 * menu scene mutes the game layers and may fade the menu group in. An ingame scene rebinds the
 * level-finished handler, restarts world music when needed, swaps narration clips and fades in the
 * layers whose range covers the level. Finishing a level fades out the layers that end on it.
 * AudioSources are picked by the numeric value of MusicLayerChannels, and volumes go through
 * TransitionMixer parameters named after each channel plus "Volume".
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using SelsaRio.Schlicht.Menu;
using UnityEngine.Audio;
using System;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Tools;

namespace SelsaRio.Schlicht.Audio
{
    /// <summary>
    /// Music setup for one world. Chime is handed to SfxControl when this world's music starts, and
    /// the StartLevel and EndLevel of each LevelLayerFading decide when its channel fades in or
    /// out.
    /// </summary>
    [System.Serializable]
    public class WorldLayerFading
    {
        [SerializeField] public Chime Chime;
        [SerializeField] public int WorldNumber;
        [SerializeField] public List<LevelLayerFading> BasisLayers;
        [SerializeField] public List<LevelLayerFading> NarrationLayers;
        [SerializeField] public List<LevelLayerFading> StoryLayers;
        [SerializeField] public List<LevelLayerFading> ChallengeLayers;
    }

    [System.Serializable]
    public class WorldMusicModel
    {
        [SerializeField] public AudioClip Basis;
        [SerializeField] public AudioClip ChallengeLayer;
        [SerializeField] public SimpleTransition Basis_In;
        [SerializeField] public SimpleTransition Basis_Out;
        [SerializeField] public List<AudioClip> Layers;
        [SerializeField] public List<int> LayerLevelTrigger;
        [SerializeField] public List<SimpleTransition> Layers_In;
        [SerializeField] public List<SimpleTransition> Layers_Out;
        
        /// <summary>
        /// LayerLevelTrigger and Layers are read as parallel lists, so the trigger's position picks
        /// the clip. For example, triggers [2,5] with lvl 5 give index 1 and return Layers[1],
        /// while lvl 3 returns null; with a duplicate trigger the first position wins.
        /// </summary>
        public AudioClip GetLevelLayer(int lvl)
        {
            if (LayerLevelTrigger.Contains(lvl))
            {
                int idx = LayerLevelTrigger.IndexOf(lvl);
                return Layers[idx];
            }
            return null;            
        }
    }

    [CreateAssetMenu(fileName = "WorldMusicOrder", menuName = "DERU/WorldMusicOrder")]
    public class WorldMusicOrder : ScriptableObject
    {
        public AudioClip TitleMusicAtmo;
        public AudioClip TitleMusic;

        public SimpleTransition Title_In;
        public SimpleTransition Title_Out;
        public List<WorldLayerFading> WorldAudioLayering;
      
        /// <summary>
        /// Linear search that returns the first entry whose WorldNumber matches, or null when none
        /// does; callers test for null before use.
        /// </summary>
        public WorldLayerFading GetWorldFading(int world)
        {
            foreach (WorldLayerFading wrf in WorldAudioLayering)
            {
                if(wrf.WorldNumber == world)
                {
                    return wrf;
                }
            }
            return null;
        }        
    }

    [RequireComponent(typeof(AudioSource))]
    public class MusicControl : SoundControl
    {
        public WorldMusicOrder MusicOrder;       
        public SnapshotTransition Basis_Intro;
        public SnapshotTransition Layers_Intro;

        /// <summary>
        /// Set by FadeOutMenuMusic and cleared on the next ingame scene load, which forces the
        /// world music to restart after leaving the menu.
        /// </summary>
        public bool exitFromMenu = false;

        /// <summary>
        /// Filled from every AudioSource on this object in GetComponents order and indexed by
        /// (int)MusicLayerChannels, so the component order must line up with the channel values
        /// used.
        /// </summary>
        List<AudioSource> LayerSources = new List<AudioSource>();
        AbstractLevelControl CurrentLevelControl;

        /// <summary>
        /// These names stay empty until LoadReferences builds them from the channel enum.
        /// </summary>
        string StoryVolume = string.Empty;
        string Layer1Volume = string.Empty;
        string Layer2Volume = string.Empty;
        string Layer3Volume = string.Empty;
        string BasisVolume = string.Empty;

        /// <summary>
        /// Unlike the other names, this one is a literal and not derived from MusicLayerChannels.
        /// </summary>
        string MenuGroupVolume = "MenuGroupVolume";
        string MenuMusicVolume = string.Empty;
        string MenuAtmoVolume = string.Empty;


        /// <summary>
        /// Hooks the scene-load events on Bootstraper.Instance; OnDisable removes the same
        /// handlers, so a disabled object gets no scene callbacks.
        /// </summary>
        public void OnEnable()
        {
            Bootstraper.Instance.OnIngameSceneLoaded += OnIngameSceneLoaded;
            Bootstraper.Instance.OnMenuSceneLoaded += OnMenuSceneLoaded;
        }

        public void OnDisable()
        {
            Bootstraper.Instance.OnIngameSceneLoaded -= OnIngameSceneLoaded;
            Bootstraper.Instance.OnMenuSceneLoaded -= OnMenuSceneLoaded;
        }

        /// <summary>
        /// Runs base first so WorldOrder is set, then names the main mixer parameter. Each layer
        /// name is the enum name plus "Volume", so MusicLayerChannels.Layer1 gives "Layer1Volume",
        /// which has to match an exposed TransitionMixer parameter.
        /// </summary>
        protected override void LoadReferences()
        {
            base.LoadReferences();
            VolumeParameterName = "MusicVolume";            
            AudioSource[] sources = GetComponents<AudioSource>();
            foreach (AudioSource src in sources) LayerSources.Add(src);

            BasisVolume = Enum.GetName(typeof(MusicLayerChannels), MusicLayerChannels.Basis) + "Volume";
            Layer1Volume = Enum.GetName(typeof(MusicLayerChannels), MusicLayerChannels.Layer1) + "Volume";
            Layer2Volume = Enum.GetName(typeof(MusicLayerChannels), MusicLayerChannels.Layer2) + "Volume";
            Layer3Volume = Enum.GetName(typeof(MusicLayerChannels), MusicLayerChannels.Layer3) + "Volume";
            StoryVolume = Enum.GetName(typeof(MusicLayerChannels), MusicLayerChannels.Story) + "Volume";

            MenuMusicVolume = Enum.GetName(typeof(MusicLayerChannels), MusicLayerChannels.MenuMusic) + "Volume";
            MenuAtmoVolume = Enum.GetName(typeof(MusicLayerChannels), MusicLayerChannels.MenuAtmo) + "Volume";
        }

        /// <summary>
        /// Only acts on ingame levels. The handler is detached from the previous control before the
        /// lookup so CheckFadeOutLayers stays attached to one control; a LevelControl is preferred,
        /// with ChallengeIngameMenuControl as the fallback.
        /// </summary>
        void ReloadLevelControlReference()
        {
            if(WorldOrder.IsIngameLevel)
            {
                if(CurrentLevelControl)
                {
                    CurrentLevelControl.OnLevelFinished -= CheckFadeOutLayers;                    
                }

                CurrentLevelControl = FindObjectOfType<LevelControl>();
                if (CurrentLevelControl == null) CurrentLevelControl = FindObjectOfType<ChallengeIngameMenuControl>();              

                if (CurrentLevelControl)
                {
                    CurrentLevelControl.OnLevelFinished += CheckFadeOutLayers;
                }
                else
                {
                    Debug.LogError("Can't find a LevelControl or ChallengeControl! ");
                }
            }
        }

        #region Menu Music
        /// <summary>
        /// Both menu sources are restarted; a null clip in MusicOrder leaves the source's current
        /// clip in place.
        /// </summary>
        public void LoadMenuAudio()
        {
            OverwriteAndPlayClip(LayerSources[(int)MusicLayerChannels.MenuAtmo], MusicOrder.TitleMusicAtmo);
            OverwriteAndPlayClip(LayerSources[(int)MusicLayerChannels.MenuMusic], MusicOrder.TitleMusic);
        }

        /// <summary>
        /// The three fade-ins share Title_In's From and To and differ only in the mixer parameter
        /// they drive.
        /// </summary>
        public void FadeInTitleAtmo()
        {
            StartCoroutine(
                TransitionMethod(MusicOrder.Title_In, MusicOrder.Title_In.From, MusicOrder.Title_In.To, SetMenuAtmoVolume)
            );
        }

        public void FadeInTitleMusic()
        {
            StartCoroutine(TransitionMethod(MusicOrder.Title_In, MusicOrder.Title_In.From, MusicOrder.Title_In.To, SetMenuMusicVolume)
            );
        }

        public void FadeInMenuMusic()
        {
            StartCoroutine(TransitionMethod(MusicOrder.Title_In, MusicOrder.Title_In.From, MusicOrder.Title_In.To, SetMenuGroupVolume));
        }
        /// <summary>
        /// The flag is set before the fade starts so that the next ingame load restarts the world
        /// music.
        /// </summary>
        public void FadeOutMenuMusic()
        {
            exitFromMenu = true;
            StartCoroutine(TransitionMethod(MusicOrder.Title_Out, MusicOrder.Title_Out.From, MusicOrder.Title_Out.To, SetMenuGroupVolume));
        }
        #endregion

        #region Ingame Audio
        /// <summary>
        /// A negative world is ignored without a log, while a world that is not in MusicOrder only
        /// logs a warning. The chime is swapped before the layers start.
        /// </summary>
        public void CheckPlayMusic(int world)
        {
            if (world >= 0)
            {
                WorldLayerFading wlf = MusicOrder.GetWorldFading(world);
                if (wlf != null)
                {
                    Bootstraper.Instance.SfxControl.chime = MusicOrder.GetWorldFading(world).Chime;
                    StartWorldMusic(wlf);
                }
                else
                {
                    Debug.LogWarning("Can't find world " + world + " in MusicOrder");
                }
            }
        }

        /// <summary>
        /// Any negative world or level, or a world missing from MusicOrder, does nothing.
        /// </summary>
        public void CheckFadeLayers(int world, int lvl, Action<int,LevelLayerFading,int> CheckFadingMethod)
        {
            // Basis and story layers are always checked; challenge layers only on challenge or
            // story-challenge levels, and narration layers only on narration levels.
            if (world >= 0 && lvl >= 0 && MusicOrder.GetWorldFading(world) != null)
            {
                WorldLayerFading wlf = MusicOrder.GetWorldFading(world);

                CheckLayers(wlf.BasisLayers, lvl, CheckFadingMethod);
                CheckLayers(wlf.StoryLayers, lvl, CheckFadingMethod);
                if (WorldOrder.IsChallengeLevel || WorldOrder.IsStoryChallenge) CheckChallengeLayers(wlf.ChallengeLayers, lvl, CheckFadingMethod);
                if (WorldOrder.IsNarrationLevel) CheckLayers(wlf.NarrationLayers, lvl, CheckFadingMethod);
            }

        }
        
        /// <summary>
        /// Passes each entry's position in the list as the layer index.
        /// </summary>
        void CheckLayers(List<LevelLayerFading> layerFadings, int lvl, Action<int,LevelLayerFading,int> CheckFadingMethod)
        {
            for (int layerIndex = 0; layerIndex < layerFadings.Count; layerIndex++)
            {
                CheckFadingMethod(layerIndex, layerFadings[layerIndex], lvl);
            }
        }

        /// <summary>
        /// Passes the fixed value 2 as the index for every entry instead of the loop position.
        /// </summary>
        void CheckChallengeLayers(List<LevelLayerFading> layerFadings, int lvl, Action<int, LevelLayerFading, int> CheckFadingMethod)
        {
            for (int layerIndex = 0; layerIndex < layerFadings.Count; layerIndex++)
            {
                CheckFadingMethod(2, layerFadings[layerIndex], lvl);
            }
        }

        /// <summary>
        /// Fades in only when lvl lies in the inclusive range and the target is louder than the
        /// channel's current dB. This keeps a layer that is already up from restarting its fade.
        /// For example, with StartLevel 2, EndLevel 4 and lvl 3, a channel at -80 rises to a target
        /// of 0, while a channel already at 0 is skipped.
        /// </summary>
        void CheckFadeIn(int layerIndex, LevelLayerFading layerFading, int lvl)
        {
            if (layerFading.StartLevel <= lvl && layerFading.EndLevel >= lvl)
            {
                float volume = -100f;
                TransitionMixer.GetFloat(layerFading.MixerChannel.ToString() + "Volume", out volume);

                if(layerFading.LayerFadeIn.To > volume)
                    StartCoroutine(FadeLayer(layerFading.MixerChannel, layerFading.LayerFadeIn));
            }
        }
               
        /// <summary>
        /// Reached from the level-finished event, so a layer whose EndLevel is 4 fades out only
        /// when level 4 finishes; ranges are not checked here.
        /// </summary>
        void CheckFadeOut(int layerIndex, LevelLayerFading layerFading, int lvl)
        {
            if(layerFading.EndLevel == lvl)
            {
                StartCoroutine(FadeLayer(layerFading.MixerChannel, layerFading.LayerFadeOut));
            }
        }

        /// <summary>
        /// Plays Layers_Intro forward; TransitionOutLayer plays it reversed. Both do nothing when
        /// it is unassigned.
        /// </summary>
        void TransitionInLayer()
        {
            if (Layers_Intro != null) StartCoroutine(TransitionSnapshot(Layers_Intro));
        }

        void TransitionOutLayer()
        {
            if (Layers_Intro != null) StartCoroutine(TransitionSnapshot(Layers_Intro, true));
        }

        /// <summary>
        /// Mutes every game layer first, so the new clips start silent and only the later
        /// CheckFadeIn raises them. Narration layers are not started here. When two entries share a
        /// channel, the later one's clip replaces the earlier one's on that source.
        /// </summary>
        void StartWorldMusic(WorldLayerFading worldLayer)
        {
            MuteMusicLayers();

            MusicLayerChannels chn;
            for (int i = 0; i < worldLayer.BasisLayers.Count; i++)
            {
                chn = worldLayer.BasisLayers[i].MixerChannel;
                OverwriteAndPlayClip(LayerSources[(int)chn], worldLayer.BasisLayers[i].AudioLayer);
            }

            for (int i = 0; i < worldLayer.StoryLayers.Count; i++)
            {
                chn = worldLayer.StoryLayers[i].MixerChannel;
                OverwriteAndPlayClip(LayerSources[(int)chn], worldLayer.StoryLayers[i].AudioLayer);
            }

            for (int i = 0; i < worldLayer.ChallengeLayers.Count; i++)
            {
                chn = worldLayer.ChallengeLayers[i].MixerChannel;
                OverwriteAndPlayClip(LayerSources[(int)chn], worldLayer.ChallengeLayers[i].AudioLayer);
            }
        }  
      
        /// <summary>
        /// Every narration entry with StartLevel at or below lvl is played, so when several share a
        /// channel the last qualifying one stays. For example, Story entries starting at 0 and 3
        /// with lvl 4 both qualify, and the second is left playing. Volumes are not touched.
        /// </summary>
        void ChangeStoryMusic(WorldLayerFading worldLayer, int lvl)     
        {                  
            MusicLayerChannels chn;
            for (int i = 0; i < worldLayer.NarrationLayers.Count; i++)
            {
                if (worldLayer.NarrationLayers[i].StartLevel <= lvl)
                {
                    chn = worldLayer.NarrationLayers[i].MixerChannel;
                    OverwriteAndPlayClip(LayerSources[(int)chn], worldLayer.NarrationLayers[i].AudioLayer);
                }
            }
        }

        #region Transition Methods
        /// <summary>
        /// These setters are the SetValue callbacks that TransitionMethod calls with each
        /// interpolated dB value.
        /// </summary>
        void SetBasisVolume(float newValue)
        {
            TransitionMixer.SetFloat(BasisVolume, newValue);
        }
        void SetLayer1Volume(float newValue)
        {
            TransitionMixer.SetFloat(Layer1Volume, newValue);
        }
        void SetLayer2Volume(float newValue)
        {
            TransitionMixer.SetFloat(Layer2Volume, newValue);
        }
        void SetLayer3Volume(float newValue)
        {
            TransitionMixer.SetFloat(Layer3Volume, newValue);
        }
        void SetStoryVolume(float newValue)
        {
            TransitionMixer.SetFloat(StoryVolume, newValue);
        }

        void SetMenuGroupVolume(float newValue)
        {
            TransitionMixer.SetFloat(MenuGroupVolume, newValue);
        }
        void SetMenuMusicVolume(float newValue)
        {
            TransitionMixer.SetFloat(MenuMusicVolume, newValue);
        }
        void SetMenuAtmoVolume(float newValue)
        {
            TransitionMixer.SetFloat(MenuAtmoVolume, newValue);
        }


        /// <summary>
        /// Casts the index to a channel, so it must be a defined MusicLayerChannels value.
        /// </summary>
        IEnumerator FadeLayer(int layerIndex, SimpleTransition transition)
        {
            MusicLayerChannels channel = (MusicLayerChannels)layerIndex;
            yield return StartCoroutine(FadeLayer(channel, transition));
        }

        /// <summary>
        /// Any channel without a case keeps the SetBasisVolume default. The coroutine yields until
        /// the transition coroutine has finished.
        /// </summary>
        IEnumerator FadeLayer(MusicLayerChannels channel, SimpleTransition transition)
        {
            SetValue transitionMethod = SetBasisVolume;
            switch (channel)
            {
                case MusicLayerChannels.Basis: transitionMethod = SetBasisVolume;  break;
                case MusicLayerChannels.Layer1: transitionMethod = SetLayer1Volume; break;
                case MusicLayerChannels.Layer2: transitionMethod = SetLayer2Volume; break;
                case MusicLayerChannels.Layer3: transitionMethod = SetLayer3Volume; break;
                case MusicLayerChannels.Story: transitionMethod = SetStoryVolume; break;
                case MusicLayerChannels.MenuMusic: transitionMethod = SetMenuMusicVolume; break;
                case MusicLayerChannels.MenuAtmo: transitionMethod = SetMenuAtmoVolume; break;
            }

            yield return StartCoroutine(TransitionMethod(transition, transition.From, transition.To, transitionMethod));
        }

        /// <summary>
        /// -80 dB is the lowest volume a Unity mixer parameter takes; the menu parameters are left
        /// untouched.
        /// </summary>
        public void MuteMusicLayers()
        {
            SetBasisVolume(-80f);
            SetLayer1Volume(-80f);
            SetLayer2Volume(-80f);
            SetLayer3Volume(-80f);
            SetStoryVolume(-80f);
        }

        public void MuteMenuMusic()
        {
            SetMenuGroupVolume(-80f);
        }

        public void MuteMusicBasicLayer()
        {
            SetBasisVolume(-80f);
        }

        /// <summary>
        /// Raises only the basis parameter, to 1 dB; the other layers keep their current level.
        /// </summary>
        public void UnmuteMusic()
        {
            SetBasisVolume(1f);
        }
        #endregion                   
        
        /// <summary>
        /// -1 stops every source; any other value stops the source at that index.
        /// </summary>
        void StopLayer(int layer = -1)
        {
            if(layer == -1)
            {
                foreach (AudioSource src in LayerSources)
                {
                    src.Stop();
                }
            }else
            {
                LayerSources[layer].Stop();
            }
        }

        /// <summary>
        /// With a null clip the source keeps its current clip, and Play is still called.
        /// </summary>
        void OverwriteAndPlayClip(AudioSource source, AudioClip clip = null)
        {
            if (clip)
            {
                if (source.isPlaying) source.Stop();
                source.clip = clip;
            }
            source.Play();
        }
        #endregion

        /// <summary>
        /// Mutes the game layers, then fades the menu group in only when it sits below -79 dB. A
        /// group at -80 after MuteMenuMusic fades in, while one already at 0 is left as it is, so
        /// its fade does not restart.
        /// </summary>
        void OnMenuSceneLoaded(string levelName, int level)
        {
            MuteMusicLayers();
            float menuGroupValue;
            TransitionMixer.GetFloat(MenuGroupVolume, out menuGroupValue);

            if (menuGroupValue < -79f)
            {
                FadeInMenuMusic();
            }
        }

        /// <summary>
        /// StartWorldMusic mutes all layers, so it runs before CheckFadeLayers, which then sees -80
        /// dB and raises the layers that are in range. A scene whose name gives no world is handled
        /// as credits when the name matches, using world 100 at level 0.
        /// </summary>
        void OnIngameSceneLoaded(string levelName, int level)
        {
            ReloadLevelControlReference();
            int worldNumber = WorldOrder.GetWorldNumber(levelName);

            if (WorldOrder.IsFirstLvlOfWorld(levelName) || !LayerSources[(int)MusicLayerChannels.Basis].isPlaying)
            {
                CheckPlayMusic(worldNumber);
            }           

            if (exitFromMenu)
            {
                CheckPlayMusic(worldNumber);
                exitFromMenu = false;
            }
                                 
            int lvlNumber = WorldOrder.GetLvlNumberInWorld(levelName);
            if(WorldOrder.IsNarrationLevel && MusicOrder.GetWorldFading(worldNumber) != null)
            {
                ChangeStoryMusic(MusicOrder.GetWorldFading(worldNumber), lvlNumber);
            }

            if (worldNumber != -1)
            {
                CheckFadeLayers(worldNumber, lvlNumber, CheckFadeIn);
            }
            else if (levelName == "2_CreditScene")
            {
                CheckPlayMusic(100);
                CheckFadeLayers(100, 0, CheckFadeIn);
            }
            else
            {
                Debug.LogWarning("Can't find world " + worldNumber + " in MusicOrder for FadeIn Layers");
            }
        }

        /// <summary>
        /// Attached to the current level control's OnLevelFinished by ReloadLevelControlReference;
        /// it takes the world and level from WorldOrder at the moment the event fires.
        /// </summary>
        public void CheckFadeOutLayers()
        {
            int lvl = WorldOrder.GetCurrentLevelNumber();
            int world = WorldOrder.GetCurrentWorldNumber();
            CheckFadeLayers(world, lvl, CheckFadeOut);
        }

        /// <summary>
        /// Always plays the music set for world 1, with the layers of its first level faded in.
        /// </summary>
        public void PlayChallengeMusic()
        {
            CheckPlayMusic(1);
            CheckFadeLayers(1, 0, CheckFadeIn);
        }
    }
}
