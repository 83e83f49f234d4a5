// The start: does the engine's part for the bootstrap scene "0_Bootstrap" (its objects, the
// WorldOrder and ChallengeOrder assets and one prefab per service that Bootstraper creates), then
// runs the player loop. Each input line names a KeyCode to press for one frame, or a number of
// seconds of game time to run; the program stops at the end of input or at Application.Quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using InControl;
using SelsaRio.InputHandling;
using SelsaRio.Platform;
using SelsaRio.Schlicht.Audio;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Settings;
using SelsaRio.Schlicht.Steam;
using UnityEngine;

/// <summary>
/// Builds the scene, lists which behaviours survived into DontDestroyOnLoad, then feeds input lines
/// to Run until input ends or the game asks to quit, and prints the final frame and time.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // Reset comes before any object is built, so everything created next lands in a fresh
        // scene of the bootstrap name and only the objects later moved out show up as kept.
        Engine.Reset(AbstractOrder.Bootstrap_scenename);
        BuildBootstrapScene();
        // A sorted set lists each object name once, in order, even when one object carries several
        // behaviours, as the one holding SteamManager and SteamServices does.
        var kept = new SortedSet<string>();
        // Each behaviour is checked by its object's scene, so only objects that were moved into
        // DontDestroyOnLoad while waking are counted.
        foreach (var b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            if (b.gameObject.scene.name == "DontDestroyOnLoad") kept.Add(b.gameObject.name);
        Console.WriteLine("Booted " + AbstractOrder.Bootstrap_scenename + "; kept across scene loads: " + string.Join(", ", kept));
        // With piped input no time passes between lines, so game time moves only through the lines
        // themselves and a run gives the same frames each time.
        if (Console.IsInputRedirected)
        {
            string line;
            // Quit is checked before each read, so lines after the one that made the game quit are
            // never run.
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
                Run(line.Trim());
        }
        else
        {
            // Interactive: frames run in real time at the target frame rate while lines are typed.
            var lines = new Queue<string>();
            bool ended = false;
            // The reader runs on a background thread so that a ReadLine still waiting for input
            // does not keep the process alive once Main returns.
            new Thread(() =>
            {
                string l;
                while ((l = Console.ReadLine()) != null) lock (lines) lines.Enqueue(l.Trim());
                ended = true;
            }) { IsBackground = true }.Start();
            while (!Engine.QuitRequested && !ended)
            {
                string next = null;
                // The lock matches the reader's, and at most one line is taken per pass, so queued
                // lines run before any idle frame.
                lock (lines) if (lines.Count > 0) next = lines.Dequeue();
                if (next != null) Run(next);
                else
                {
                    Engine.Step();
                    // Sleeps one frame's share of a second: a target of 60 gives 1000 / 60 = 16
                    // ms, while a target of 0 or -1 is raised to 1 and gives 1000 ms.
                    Thread.Sleep(1000 / Math.Max(1, Application.targetFrameRate));
                }
            }
        }
        Console.WriteLine("Stopped at frame " + Time.frameCount + ", game time " + Time.time.ToString("F2", CultureInfo.InvariantCulture) + " s");
    }

    /// <summary>
    /// Numbers are tried first, so "1" always means one second of game time and never the KeyCode
    /// with that value; key names match in any case, so "space" presses Space.
    /// </summary>
    static void Run(string line)
    {
        if (line.Length == 0) return;
        if (float.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
            Engine.RunFor(seconds);
        else if (Enum.TryParse(line, true, out KeyCode key))
        {
            // Press and release each get their own frame, so the game sees the key down in one
            // frame and up in the next; each key line costs two frames.
            Engine.Press(key);
            Engine.Step();
            Engine.Release(key);
            Engine.Step();
        }
        else
            Console.WriteLine("Not a KeyCode or a number of seconds: " + line);
    }

    /// <summary>
    /// Shorthand that keeps the long list of components below readable; the component is added to
    /// the given object and returned.
    /// </summary>
    static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

    /// <summary>
    /// Each layer gets a 120 s clip named after its channel, uses one transition for both fading in
    /// and out, and plays from level from through level 99.
    /// </summary>
    static LevelLayerFading Layer(MusicLayerChannels channel, int from, SelsaRio.Schlicht.Tools.SimpleTransition fade) => new LevelLayerFading
    {
        AudioLayer = new AudioClip { name = channel.ToString(), length = 120 },
        MixerChannel = channel,
        LayerFadeIn = fade,
        LayerFadeOut = fade,
        StartLevel = from,
        EndLevel = 99,
    };

    // Keys in GameActions order; gamepads use the left stick, the four face buttons and the bumpers.
    static DeviceMapping Mapping(params Key[] keys)
    {
        var m = ScriptableObject.CreateInstance<DeviceMapping>();
        // Takes the first keys.Length actions in enum order, so the n-th key binds the n-th
        // action; both calls below pass twelve keys.
        m.GameActions = Enum.GetValues<GameActions>()[..keys.Length];
        m.KeyboardButtons = keys;
        // Twelve buttons whatever the key count; they line up with the twelve keys passed below.
        m.Buttons = new[]
        {
            InputControlType.LeftStickLeft, InputControlType.LeftStickRight, InputControlType.LeftStickUp, InputControlType.LeftStickDown,
            InputControlType.Action1, InputControlType.Action2, InputControlType.Action3, InputControlType.Action4,
            InputControlType.LeftBumper, InputControlType.Action1, InputControlType.Action2, InputControlType.Start,
        };
        return m;
    }

    /// <summary>Builds what the bootstrap scene (the active one) holds; the Bootstraper wakes last.</summary>
    public static Bootstraper BuildBootstrapScene()
    {

        // The list order is the world order, and each name is a level or story scene in play
        // order; five worlds are set up.
        var worlds = ScriptableObject.CreateInstance<WorldOrder>();
        worlds.Worlds = new List<WorldModel>
        {
            new WorldModel(new[] { "L_01_Forest", "L_048a_T_TeamPlay", "L_081_C_Desert" }),
            new WorldModel(new[] { "Story_W2_Intro", "L_086_C_TheGreatWall", "L_090_C_Mariachi", "Story_W2_Outro" }),
            new WorldModel(new[] { "Story_W3_Intro", "L_091_C_Escort_White", "L_098_C_Renatus", "L_105b_C_BarCode" }),
            new WorldModel(new[] { "L_121f_N_SaveThePrincess", "Story_W4_Outro" }),
            new WorldModel(new[] { "L_612_N_Boss_Center_Death_Door_3", "Story_W5_Outro_B" }),
        };
        // Challenges are kept as a single world of two levels.
        var challenges = ScriptableObject.CreateInstance<ChallengeOrder>();
        challenges.Worlds = new List<WorldModel> { new WorldModel(new[] { "C_01_Ring", "C_02_Cross" }) };

        // Scene objects are deserialized before they wake: build inactive, then activate.
        var boot = new GameObject("Bootstraper");
        // While the object is inactive none of its components wake, so Bootstraper sees all the
        // fields set below when it wakes at activation.
        boot.SetActive(false);
        // The loader sits on the same object as Bootstraper and is added before it.
        Add<AssetBundleLoader>(boot);
        var b = Add<Bootstraper>(boot);
        b.WorldOrder = worlds;
        b.ChallengeOrder = challenges;

        // The Steam prefab carries both the API manager and the services that read its Initialized
        // flag.
        var steam = Engine.Prefab("SteamServices");
        Add<SteamManager>(steam);
        Add<SteamServices>(steam);
        b.Prefab_SteamServices = steam;

        b.Prefab_InControlManager = Engine.Prefab("InControlManager");
        Add<InControlManager>(b.Prefab_InControlManager);
        b.Prefab_InControlAdaptor = Engine.Prefab("InControlAdaptor");
        var input = Add<InControlAdaptor>(b.Prefab_InControlAdaptor);
        input.SingleDeviceP1 = Mapping(Key.A, Key.D, Key.W, Key.S, Key.Q, Key.E, Key.R, Key.F, Key.Tab, Key.Space, Key.Backspace, Key.Escape);
        input.SingleDeviceP2 = Mapping(Key.LeftArrow, Key.RightArrow, Key.UpArrow, Key.DownArrow, Key.RightShift, Key.RightControl,
            Key.Delete, Key.End, Key.Tab, Key.Return, Key.Backspace, Key.Escape);
        // Two-device play shares the very same mapping object as player one, so a change made
        // through either field shows in both.
        input.TwoDeviceMapping = input.SingleDeviceP1;
        input.SoloControls = ScriptableObject.CreateInstance<SoloControls>();
        input.Teamcontrols = ScriptableObject.CreateInstance<TeamControls>();
        b.Prefab_ReplayAdaptor = Engine.Prefab("ReplayAdaptor");
        Add<ReplayAdaptor>(b.Prefab_ReplayAdaptor);

        b.Prefab_MusicControl = Engine.Prefab("MusicControl");
        // One AudioSource for each music channel, all added before MusicControl.
        foreach (var _ in Enum.GetValues(typeof(MusicLayerChannels))) Add<AudioSource>(b.Prefab_MusicControl);
        var music = Add<MusicControl>(b.Prefab_MusicControl);
        music.MainMixer = new UnityEngine.Audio.AudioMixer("Main");
        music.TransitionMixer = new UnityEngine.Audio.AudioMixer("Transition");
        music.MusicOrder = ScriptableObject.CreateInstance<WorldMusicOrder>();
        music.MusicOrder.TitleMusic = new AudioClip { name = "TitleMusic", length = 120 };
        music.MusicOrder.TitleMusicAtmo = new AudioClip { name = "TitleMusicAtmo", length = 120 };
        music.MusicOrder.Title_In = ScriptableObject.CreateInstance<SelsaRio.Schlicht.Tools.SimpleTransition>();
        music.MusicOrder.Title_In.AnimationTime = 2;
        music.MusicOrder.Title_In.Easing = iTween.EaseType.linear;
        music.MusicOrder.Title_Out = ScriptableObject.CreateInstance<SelsaRio.Schlicht.Tools.SimpleTransition>();
        music.MusicOrder.Title_Out.AnimationTime = 2;
        // Title_Out keeps the default easing and runs to -80 over 2 s, while Title_In runs linear
        // over 2 s.
        music.MusicOrder.Title_Out.To = -80;
        // One chime with three clips is shared by every world set up below.
        var chime = ScriptableObject.CreateInstance<Chime>();
        chime.ChimeOrder = new[] { new AudioClip { name = "Chime1" }, new AudioClip { name = "Chime2" }, new AudioClip { name = "Chime3" } };
        // Each world (and 100, the credits) has a basis layer for all its levels and a second layer
        // from its second level on.
        foreach (int world in new[] { 0, 1, 2, 3, 4, 100 })
            music.MusicOrder.WorldAudioLayering.Add(new WorldLayerFading
            {
                WorldNumber = world,
                Chime = chime,
                BasisLayers = new List<LevelLayerFading> { Layer(MusicLayerChannels.Basis, 0, music.MusicOrder.Title_In) },
                StoryLayers = new List<LevelLayerFading> { Layer(MusicLayerChannels.Layer1, 1, music.MusicOrder.Title_In) },
                NarrationLayers = new List<LevelLayerFading> { Layer(MusicLayerChannels.Story, 0, music.MusicOrder.Title_In) },
                ChallengeLayers = new List<LevelLayerFading>(),
            });
        // Vehicles find the effects by this name ("_SfxControl(Clone)").
        b.Prefab_SfxControl = Engine.Prefab("_SfxControl");
        Add<AudioSource>(b.Prefab_SfxControl);
        // Effects play through the same main mixer as the music.
        Add<SfxControl>(b.Prefab_SfxControl).MainMixer = music.MainMixer;

        b.Prefab_Localization = Engine.Prefab("Localization");
        var loc = Add<Localization>(b.Prefab_Localization);
        // The CSV is read next to the executable while the scene is being built, so a missing file
        // throws before anything wakes.
        loc.CSV = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Localization.csv")));
        // Every LocalizationLanguage name is offered, in enum order.
        loc.Languages = Enum.GetNames(typeof(LocalizationLanguage));

        b.Prefab_SaveManager = Engine.Prefab("SaveManager");
        Add<SaveManager>(b.Prefab_SaveManager);
        b.Prefab_StatsManager = Engine.Prefab("StatsManager");
        Add<StatsManager>(b.Prefab_StatsManager);
        b.Prefab_Achievement = Engine.Prefab("AchievementsManager");
        Add<AchievementsManager>(b.Prefab_Achievement);

        // Activating wakes the loader, then Bootstraper, which creates the prefabs' instances.
        boot.SetActive(true);
        return b;
    }
}
