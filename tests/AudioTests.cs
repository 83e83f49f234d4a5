/*
 * Exercises the game's music and sound-effect control by booting the game, loading scenes by name
 * and advancing simulated time with Engine.Step, RunFor and RunUntil, then reading exposed mixer
 * parameters through Vol. BootToLevels installs Level as Engine.SceneContent, so each scene whose
 * name starts with "L_" or "Story_" gets the camera, intro canvas and LevelControl objects that
 * level logic looks up by name. FinishLevel then completes a level through reflection, which makes
 * the next story level load. Fade builds linear SimpleTransition assets that tests put into music
 * layers and UI effects in place of the configured ones. Each test but the volume-step test ends
 * by asserting that Engine.Errors stayed empty.
 */
using System;
using System.Linq;
using System.Reflection;
using SelsaRio.Schlicht.Audio;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Menu.UI;
using SelsaRio.Schlicht.Tools;
using Steamworks;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AudioTests : EngineTest
{
    /// <summary>
    /// Creates the named object with the given components and parents it with worldPositionStays
    /// false, so its local position, rotation and scale stay as created under the parent.
    /// </summary>
    static GameObject Child(string name, Transform parent, params Type[] comps)
    {
        var go = new GameObject(name, comps);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>The objects a story level's LevelControl finds by name as it wakes and starts.</summary>
    static void Level(Scene scene)
    {
        // Other scenes, such as the main menu or a "C_" challenge scene, get no level objects and
        // so run no LevelControl.
        if (!scene.name.StartsWith("L_") && !scene.name.StartsWith("Story_")) return;
        var cam = new GameObject("_MainCamera_Standard", typeof(Camera));
        var intro = Child("Intro_Canvas", cam.transform, typeof(RectTransform), typeof(Canvas));
        foreach (var n in new[] { "WorldName", "WorldNumber", "LevelNumber" }) Child(n, intro.transform, typeof(RectTransform), typeof(Text));
        Child("LevelName", intro.transform, typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(SelsaRio.Schlicht.Localization.TextLocalizer));
        Child("LoadingSpinner", intro.transform, typeof(RectTransform));
        Child("GrayCircleFader", cam.transform, typeof(MeshRenderer), typeof(Animator));
        // The object starts inactive so that both components are added and their fields set before
        // Awake runs; SetActive(true) then wakes them together.
        var go = new GameObject("LevelControl");
        go.SetActive(false);
        var cut = go.AddComponent<VisualCutSceneLogic>();
        // A single transition asset serves all four cut-scene screens through the chained
        // assignment.
        cut.IntroScreen = cut.OutroScreen = cut.IntroLevelName = cut.IntroLevelNumber = ScriptableObject.CreateInstance<SimpleTransition>();
        go.AddComponent<LevelControl>().OneScreenLevel = false;
        go.SetActive(true);
    }

    /// <summary>Both players reached their gates: the level control raises its finish.</summary>
    static void FinishLevel() =>
        typeof(AbstractLevelControl).GetMethod("RaiseBothPlayerInGate", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(UnityEngine.Object.FindObjectOfType<LevelControl>(), null);

    /// <summary>
    /// Fails the test with the parameter's name when the mixer reports no value for it, so a
    /// misspelled or unexposed name is reported directly instead of reading as zero.
    /// </summary>
    static float Vol(AudioMixer mixer, string name)
    {
        Assert.True(mixer.GetFloat(name, out float v), name + " was never set");
        return v;
    }

    /// <summary>
    /// Linear easing makes the midpoint predictable: Fade(0, -80, 1) is near -40 after half a
    /// second, which the InRange checks rely on.
    /// </summary>
    static SimpleTransition Fade(float from, float to, float time, float delay = 0)
    {
        var t = ScriptableObject.CreateInstance<SimpleTransition>();
        t.From = from; t.To = to; t.AnimationTime = time; t.DelayTime = delay; t.Easing = iTween.EaseType.linear;
        return t;
    }

    /// <summary>
    /// Level is installed only after two boot steps, so it applies to the scenes the tests load
    /// afterwards.
    /// </summary>
    static Bootstraper BootToLevels()
    {
        var boot = Boot();
        Engine.Step(2);
        Engine.SceneContent = Level;
        return boot;
    }

    [Fact]
    public void WorldLayersStartAndFadeByLevelAndFadeOutWhenTheLevelFinishes()
    {
        var boot = BootToLevels();
        var music = boot.MusicControl;
        var mix = music.TransitionMixer;
        // World 0: the second layer plays on level 2 only, faded in by a curve from -80 to 0 dB.
        var layer = music.MusicOrder.GetWorldFading(0).StoryLayers[0];
        // Level 1 is L_01_Forest and level 2 the L_048a_T_TeamPlay scene that follows it, so the
        // layer's range covers only the second scene.
        layer.StartLevel = layer.EndLevel = 2;
        layer.LayerFadeIn = Fade(0, 0, 1);
        // With easing off, the layer's volume follows CustoumCurve rather than the From and To
        // values, which are both 0 here.
        layer.LayerFadeIn.UseEasing = false;
        layer.LayerFadeIn.CustoumCurve = new AnimationCurve(new Keyframe(0, -80), new Keyframe(1, 0));
        layer.LayerFadeOut = Fade(0, -80, 1);

        SceneManager.LoadScene("L_01_Forest");
        Engine.Step();
        var sources = music.GetComponents<AudioSource>();
        // Layer1 already plays on level 1, but its volume stays at -80 dB outside its range, as
        // the check after two seconds shows.
        Assert.Equal(new[] { "Basis", "Layer1" }, sources.Where(s => s.isPlaying).Take(2).Select(s => s.clip.name));
        Assert.False(sources[(int)MusicLayerChannels.Story].isPlaying);
        // Starting a world's music hands that world's chime set to the sound-effect control.
        Assert.Same(music.MusicOrder.GetWorldFading(0).Chime, boot.SfxControl.chime);
        Engine.RunFor(1);
        Assert.InRange(Vol(mix, "BasisVolume"), 0.3f, 0.7f); // Title_In: 0 to 1 dB in 2 s
        // 1.1 further seconds pass the 2 s end of the title fade, with 0.1 s to spare for frame
        // steps.
        Engine.RunFor(1.1f);
        Assert.Equal(1f, Vol(mix, "BasisVolume"));
        Assert.Equal(-80f, Vol(mix, "Layer1Volume"));

        FinishLevel(); // the next level loads after the outro
        // RunUntil's result is asserted, so a level that never advances fails here rather than at
        // a later volume check.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "L_048a_T_TeamPlay"));
        Engine.RunFor(0.5f);
        // Half a second into the one-second curve from -80 to 0, the value should be near -40; the
        // wide range allows for frame timing.
        Assert.InRange(Vol(mix, "Layer1Volume"), -70f, -10f);
        Engine.RunFor(0.6f);
        Assert.Equal(0f, Vol(mix, "Layer1Volume"));
        Assert.Equal(1f, Vol(mix, "BasisVolume"));

        FinishLevel(); // level 2 ends the layer's range: it fades out, the basis stays
        // 1.1 s covers the one-second LayerFadeOut from 0 to -80.
        Engine.RunFor(1.1f);
        Assert.Equal(-80f, Vol(mix, "Layer1Volume"));
        Assert.Equal(1f, Vol(mix, "BasisVolume"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void NarrationLevelsPlayTheStoryLayerAndAWorldWithoutMusicIsSkipped()
    {
        var boot = BootToLevels();
        var music = boot.MusicControl;
        // The story source is picked by its MusicLayerChannels index among the music control's
        // AudioSources.
        var story = music.GetComponents<AudioSource>()[(int)MusicLayerChannels.Story];
        SceneManager.LoadScene("L_01_Forest");
        // L_01_Forest is not a narration scene, so after its fades the story layer is silent and
        // held at -80 dB.
        Engine.RunFor(2.1f);
        Assert.False(story.isPlaying);
        Assert.Equal(-80f, Vol(music.TransitionMixer, "StoryVolume"));

        // A "Story_" scene also gets its level objects through Level and starts the story layer at
        // full volume.
        SceneManager.LoadScene("Story_W2_Intro");
        Engine.RunFor(2.1f);
        Assert.True(story.isPlaying);
        Assert.Equal(1f, Vol(music.TransitionMixer, "StoryVolume"));

        // World 1 without music: the scene loads with a warning, the running music is left alone.
        music.MusicOrder.WorldAudioLayering.RemoveAll(w => w.WorldNumber == 1);
        music.FadeOutMenuMusic(); // back from the menu: the music would restart
        SceneManager.LoadScene("Story_W2_Intro");
        Engine.RunFor(1);
        // A second later the story volume is unchanged at 1.
        Assert.Equal(1f, Vol(music.TransitionMixer, "StoryVolume"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TitleAndMenuMusicFadeInAndOut()
    {
        var boot = Boot();
        // A single step after boot is enough for both menu sources to be playing.
        Engine.Step();
        var music = boot.MusicControl;
        var mix = music.TransitionMixer;
        var sources = music.GetComponents<AudioSource>();
        Assert.Equal("TitleMusicAtmo", sources[(int)MusicLayerChannels.MenuAtmo].clip.name);
        Assert.True(sources[(int)MusicLayerChannels.MenuAtmo].isPlaying && sources[(int)MusicLayerChannels.MenuMusic].isPlaying);
        // One second in, the atmo volume is partway through its fade, between 0.3 and 0.7.
        Engine.RunFor(1);
        Assert.InRange(Vol(mix, "MenuAtmoVolume"), 0.3f, 0.7f);
        music.FadeInTitleMusic(); // the logo intro's call
        Engine.RunFor(2.1f);
        Assert.Equal(1f, Vol(mix, "MenuAtmoVolume"));
        Assert.Equal(1f, Vol(mix, "MenuMusicVolume"));

        // Back in the main menu with the menu group muted: the layers mute, the menu fades in.
        music.MuteMenuMusic();
        music.MuteMusicBasicLayer();
        // Muting takes effect at once: no time passes between the call and the check.
        Assert.Equal(-80f, Vol(mix, "BasisVolume"));
        music.UnmuteMusic();
        Assert.Equal(1f, Vol(mix, "BasisVolume"));
        // Loading the main menu mutes the basis again within one step, and the menu group reaches
        // full volume within 2.1 s.
        SceneManager.LoadScene(AbstractOrder.MainMenuScene_scenename);
        Engine.Step();
        Assert.Equal(-80f, Vol(mix, "BasisVolume"));
        Engine.RunFor(2.1f);
        Assert.Equal(1f, Vol(mix, "MenuGroupVolume"));

        music.FadeOutMenuMusic(); // a level is chosen
        Engine.RunFor(1);
        // One second into the fade the group is near its midpoint: a fade from 1 dB toward -80
        // over about two seconds passes about -40.
        Assert.InRange(Vol(mix, "MenuGroupVolume"), -50f, -30f);
        Engine.RunFor(1.1f);
        Assert.Equal(-80f, Vol(mix, "MenuGroupVolume"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void LeavingTheMenuRestartsTheWorldMusicOnceAndChallengesPlayWorldOnesMusic()
    {
        var boot = BootToLevels();
        var music = boot.MusicControl;
        SceneManager.LoadScene("L_01_Forest");
        Engine.Step();
        // Clearing the chime marks whether a world start happens, because a restart of the world
        // music assigns the chime again.
        boot.SfxControl.chime = null;
        SceneManager.LoadScene("L_048a_T_TeamPlay"); // music goes on: not restarted
        Engine.Step();
        Assert.Null(boot.SfxControl.chime);

        // After FadeOutMenuMusic, the next level load restarts the world music, and exitFromMenu
        // is false again afterwards, so the restart happens once.
        music.FadeOutMenuMusic();
        SceneManager.LoadScene("L_048a_T_TeamPlay");
        Engine.Step();
        Assert.NotNull(boot.SfxControl.chime);
        Assert.False(music.exitFromMenu);

        // World 1's first basis layer gets a recognizable clip, so the music the challenge scene
        // starts can be identified by name.
        music.MusicOrder.GetWorldFading(1).BasisLayers[0].AudioLayer = new AudioClip { name = "W1", length = 60 };
        Engine.RunFor(2.1f); // world 0's fades end before the challenge mutes the layers
        SceneManager.LoadScene("C_01_Ring");
        Engine.Step();
        // GetComponent returns the first AudioSource on the music control, the one carrying the
        // basis clip.
        Assert.Equal("W1", music.GetComponent<AudioSource>().clip.name);
        Engine.RunFor(2.1f); // then world 1's first-level layers fade in
        Assert.Equal(1f, Vol(music.TransitionMixer, "BasisVolume"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SnapshotTransitionsBlendTheMixerAndReverse()
    {
        var boot = Boot();
        Engine.Step();
        var music = boot.MusicControl;
        // The transition blends from the Menu snapshot to the Ingame snapshot over one second
        // after a half-second delay, with linear easing.
        var intro = ScriptableObject.CreateInstance<SnapshotTransition>();
        var mix = music.TransitionMixer;
        intro.From = new AudioMixerSnapshot(mix, "Menu");
        intro.To = new AudioMixerSnapshot(mix, "Ingame");
        intro.TransitionTime = 1;
        intro.DelayTime = 0.5f;
        intro.Easing = iTween.EaseType.linear;
        music.Layers_Intro = intro;

        music.SendMessage("TransitionInLayer"); // by name, as the game's content calls it
        // At 0.4 s the 0.5 s delay is still running, so From keeps its full weight.
        Engine.RunFor(0.4f);
        Assert.Equal(1f, intro.From.Weight);
        // At 1.0 s the blend is halfway through its one second, so To's weight is mid-range.
        Engine.RunFor(0.6f);
        Assert.InRange(intro.To.Weight, 0.3f, 0.7f);
        // At 1.7 s the blend has ended at 1.5 s; the weights are compared to three decimal places.
        Engine.RunFor(0.7f);
        Assert.Equal(1f, intro.To.Weight, 3);
        Assert.Equal(0f, intro.From.Weight, 3);

        intro.UseEasing = false; // the curve drives the first snapshot's weight
        intro.CustoumCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
        // Reversing brings From back to full weight and To to zero.
        music.SendMessage("TransitionOutLayer");
        Engine.RunFor(2.3f); // each curve step waits a fixed step, two frames at 60 fps
        Assert.Equal(1f, intro.From.Weight, 3);
        Assert.Equal(0f, intro.To.Weight, 3);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ChimesFollowTheWorldsOrderAndACompletedSequenceUnlocksTheMusician()
    {
        var boot = BootToLevels();
        SceneManager.LoadScene("L_01_Forest");
        Engine.Step();
        var sfx = boot.SfxControl;
        var source = sfx.GetComponent<AudioSource>();
        // Reads the achievement through the Steamworks user stats API; it is true only when the
        // call succeeds and the achievement is set.
        bool Musician() => SteamUserStats.GetAchievement("A_08_Musician", out bool a) && a;

        // The first chime plays Chime1.
        sfx.PlayChime(false);
        sfx.PlayChime(false); // within 0.1 s: dropped
        // Each further chime comes 0.15 s after the last, outside the 0.1 s drop window, giving
        // Chime2 and Chime3.
        for (int i = 0; i < 2; i++) { Engine.RunFor(0.15f); sfx.PlayChime(true); }
        Assert.Equal(new[] { "Chime1", "Chime2", "Chime3" }, source.PlayedOneShots.Select(c => c.name));
        Engine.RunFor(0.15f);
        sfx.PlayChime(true); // a bounce with an NPC starts it over without the achievement
        Assert.False(Musician());
        // Three chimes without an NPC bounce follow, and the last one shot heard is Chime1, so the
        // order starts again after Chime3.
        for (int i = 0; i < 3; i++) { Engine.RunFor(0.15f); sfx.PlayChime(false); }
        Assert.Equal("Chime1", source.PlayedOneShots.Last().name);
        // The achievement is checked only after two more frames.
        Engine.Step(2);
        Assert.True(Musician());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void VolumeStepsSetTheMixerInDecibels()
    {
        var boot = Boot();
        Engine.Step(2);
        var mix = boot.MusicControl.MainMixer;
        // Step 8 of 10 gives 20·log10(0.001 + 0.8·1.049) = 20·log10(0.8402), about -1.51 dB.
        Assert.Equal(20 * Math.Log10(0.001 + 0.8 * 1.049), Vol(mix, "MusicVolume"), 3); // settings: 8 of 10
        boot.SaveManager.SaveMusicSettings(0);
        boot.SaveManager.SaveSFXSettings(10);
        // One step lets the saved settings reach the mixer.
        Engine.Step();
        // Step 0 leaves only the 0.001 term, and 20·log10(0.001) is -60 dB; step 10 gives 0.001 +
        // 1.049 = 1.05, about +0.42 dB.
        Assert.Equal(-60f, Vol(mix, "MusicVolume"), 3);
        Assert.Equal(20 * Math.Log10(1.05), Vol(mix, "SfxVolume"), 3);
        // A step below zero gives the same decibels as step 0.
        Assert.Equal(boot.SfxControl.GetDBValue(0), boot.SfxControl.GetDBValue(-3));

        // SetVolume takes the decibel value that GetDBValue returns for a step.
        boot.MusicControl.SetVolume(boot.MusicControl.GetDBValue(5));
        boot.SfxControl.SetVolume(boot.SfxControl.GetDBValue(1));
        // Step 5 gives 20·log10(0.5255), about -5.59 dB, and step 1 gives 20·log10(0.1059), about
        // -19.50 dB.
        Assert.Equal(20 * Math.Log10(0.001 + 0.5 * 1.049), Vol(mix, "MusicVolume"), 3);
        Assert.Equal(20 * Math.Log10(0.001 + 0.1 * 1.049), Vol(mix, "SfxVolume"), 3);
    }

    [Fact]
    public void AnAutoReversedTransitionWaitsForItsDelayBeforeReversing()
    {
        Boot();
        var go = new GameObject("Effect", typeof(RectTransform));
        // The effect object stays inactive until its text child and fields are in place.
        go.SetActive(false);
        Child("Text", go.transform, typeof(RectTransform), typeof(Text));
        var effect = go.AddComponent<UITextEffect>();
        // No background, and the object stays shown after the effect, so the text's alpha alone
        // carries the result.
        effect.IncludeBackground = effect.HideAfterEffect = false;
        effect.FadeTransition = Fade(0, 1, 1, delay: 1);
        effect.FadeTransition.AutoReverse = true;
        effect.FadeTransition.TimeUntilReverse = 1;
        go.SetActive(true);
        var text = go.GetComponentInChildren<Text>();

        effect.StartEffect();
        Engine.RunFor(2.5f); // faded in at 2 s, reverses at 3 s
        Assert.Equal(1f, text.color.a);
        // At 4.1 s the reverse that started at 3 s has run its one second, bringing the alpha back
        // to 0.
        Engine.RunFor(1.6f);
        Assert.Equal(0f, text.color.a);
        Assert.Empty(Engine.Errors);
    }
}
