using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InControl;
using SelsaRio.InputHandling;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Menu;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A level control with nothing but the base class's own parts; Finish ends the level as its gates do.</summary>
class ReplayLevel : AbstractLevelControl
{
    protected override void LevelEndedEvent() { }
    protected override void CheckCheats() { }
    public void Finish() => RaiseBothPlayerInGate();
}

// Mechanics that note each call (frame since the level loaded, player, mechanic, kind, values).
class LogMove : MoveMechanic
{
    public override void ExecuteOnPressed() => ReplayTests.Log(this, "press");
    public override void ExecuteIsPressed() => ReplayTests.Log(this, "held");
    public override void ExecuteOnRelease() => ReplayTests.Log(this, "release");
}
class LogTransfer : TransferMechanic
{
    public override void ExecuteOnPressed() => ReplayTests.Log(this, "press");
    public override void ExecuteIsPressed() => ReplayTests.Log(this, "held");
    public override void ExecuteOnRelease() => ReplayTests.Log(this, "release");
}
class LogReflectRotate : ReflectRotateMechanic
{
    public override void ExecuteOnPressed() => ReplayTests.Log(this, "press");
    public override void ExecuteIsPressed() => ReplayTests.Log(this, "held");
    public override void ExecuteOnRelease() => ReplayTests.Log(this, "release");
}

public class ReplayTests : EngineTest
{
    static readonly List<string> Calls = new List<string>();
    static int s_LoadFrame;
    static ReplayLevel s_Level;

    public ReplayTests() { Calls.Clear(); ReplayAdaptor.CurrentPlayingReplay = null; }

    internal static void Log(PlayerMechanic m, string kind) =>
        Calls.Add($"{Time.frameCount - s_LoadFrame} {m.Player.Interactable_Color} {m.GetType().BaseType.Name} {kind} {m.VectorValue} {m.FloatValue}");

    static InControlAdaptor Adaptor => Bootstraper.Instance.InControlAdaptor;

    /// <summary>Boots on the keyboard and the given pads (keyboard alone plays twin-stick: the first layout black, the second white).</summary>
    static Bootstraper BootKeyboard(bool record, params InputDevice[] pads)
    {
        var boot = Boot(() => { foreach (var pad in pads) InputManager.AttachDevice(pad); });
        // Set in the bootstrap's inspector; Awake hands it on to the adaptors.
        boot.SaveReplay = boot.InControlAdaptor.SaveReplay = boot.ReplayAdaptor.SaveReplay = record;
        // The replay adaptor's prefab holds the same mappings as the input adaptor's.
        var replay = boot.ReplayAdaptor;
        replay.SingleDeviceP1 = Adaptor.SingleDeviceP1;
        replay.SingleDeviceP2 = Adaptor.SingleDeviceP2;
        replay.TwoDeviceMapping = Adaptor.TwoDeviceMapping;
        Engine.Step(2);
        return boot;
    }

    /// <summary>Loads the level: two players whose mechanics note their calls, its camera and its level control.</summary>
    static void LoadLevel()
    {
        var players = new List<PlayerControl>();
        Engine.SceneContent = scene =>
        {
            s_LoadFrame = Time.frameCount;
            var root = new GameObject("Players");
            root.SetActive(false);
            players.Add(InputTests.Player(SchlichtColor.BLACK, root.transform));
            players.Add(InputTests.Player(SchlichtColor.WHITE, root.transform));
            root.SetActive(true);
            players[0].AvailableMechanics[typeof(MoveMechanic)] = new LogMove { Player = players[0] };
            players[0].AvailableMechanics[typeof(TransferMechanic)] = new LogTransfer { Player = players[0] };
            players[1].AvailableMechanics[typeof(MoveMechanic)] = new LogMove { Player = players[1] };
            players[1].AvailableMechanics[typeof(ReflectRotateMechanic)] = new LogReflectRotate { Player = players[1] };
            var camera = new GameObject("_MainCamera_Standard").AddComponent<Camera>();
            var fader = new GameObject("GrayCircleFader");
            fader.transform.SetParent(camera.transform, false);
            fader.AddComponent<Animator>();
            var level = new GameObject("_LevelControl");
            level.SetActive(false);
            level.AddComponent<VisualCutSceneLogic>().OutroScreen = ScriptableObject.CreateInstance<SelsaRio.Schlicht.Tools.SimpleTransition>();
            s_Level = level.AddComponent<ReplayLevel>();
            s_Level.OneScreenLevel = false;
            level.SetActive(true);
        };
        Bootstraper.Instance.WorldOrder.LoadLevel("L_01_Forest");
    }

    static void Hold(int frames, params KeyCode[] keys)
    {
        foreach (var k in keys) Engine.Press(k);
        Engine.Step(frames);
        foreach (var k in keys) Engine.Release(k);
    }

    /// <summary>A short run: black moves right, then transfers while white steers up, then left.</summary>
    static void Play()
    {
        Engine.Step(3);
        Hold(4, KeyCode.D);
        Engine.Step(2);
        Hold(3, KeyCode.Q, KeyCode.UpArrow);
        Engine.Step(1);
        Hold(2, KeyCode.LeftArrow);
        Engine.Step(3);
    }

    static string Text(GameActionValues a) => $"{a.FrameCount} {a.PlayerNr} {a.GameAction} {a.StickValue} {a.ButtionValue}";

    /// <summary>Records a run (the level's start and end start and stop the recording); the calls it made.</summary>
    static List<string> Record(Action play, params InputDevice[] pads)
    {
        BootKeyboard(true, pads);
        LoadLevel();
        play();
        s_Level.Finish();
        return Calls.ToList();
    }

    /// <summary>A new start without input; the replay read from its file starts as the level loads. The calls it made.</summary>
    static List<string> PlayBack(int frames)
    {
        var data = InputAdaptor.GetReplayListData().Single();
        BootKeyboard(false);
        Calls.Clear();
        var replay = Bootstraper.Instance.ReplayAdaptor;
        SceneManager.sceneLoaded += (scene, mode) => replay.StartReplay(data);
        LoadLevel();
        Assert.True(replay.ReplayIsRunning);
        Engine.Press(KeyCode.A); // live input: must not reach the replayed players
        Engine.Step(5);
        Engine.Release(KeyCode.A);
        Engine.Step(frames - 5);
        Assert.False(replay.ReplayIsRunning);
        Assert.Null(ReplayAdaptor.CurrentPlayingReplay);
        return Calls.ToList();
    }

    [Fact]
    public void ALevelsKeysAreRecordedIntoAReplayFileFoundAgain()
    {
        var calls = Record(Play);

        // The JSON text and its zip lie under Replays/; the lists find the text.
        var file = Path.Combine(Dir, "Replays", "L_01_Forest_" + InputAdaptor.GetReplayListData().Single().ReplayStart);
        Assert.Equal(new[] { file + ".txt" }, InputAdaptor.GetReplayList());
        Assert.Equal(1, Adaptor.TotalReplays);
        using (var zip = System.IO.Compression.ZipFile.OpenRead(file + ".zip"))
            Assert.Equal(Path.GetFileName(file) + ".txt", zip.Entries.Single().Name);

        var data = InputAdaptor.LoadReplayFromJSON(file + ".txt");
        Assert.Equal(("InControlAdaptor", "SetTwinstickMapping", "StoryMode", (byte)0, (byte)1),
            (data.InputAdaptorType, data.DeviceMappingMethod, data.GameMode, data.World, data.Level));
        // One action for each mechanic call, counted in frames since the level loaded.
        Assert.Equal(calls.Count, data.Actions.Count);
        Assert.Equal("5 0 Move (1.00, 0.00) 0", Text(data.Actions[0]));
        Assert.Equal("9 0 Move (0.00, 0.00) 0", Text(data.Actions[4]));
        Assert.Equal(new[] { "11 0 Transfer (0.00, 0.00) 1", "11 1 Move (0.00, 1.00) 0", "11 1 ReflectRotate (0.00, 1.00) 0" },
            data.Actions.Skip(5).Take(3).Select(Text));
        Assert.Equal("17 1 ReflectRotate (0.00, 0.00) 0", Text(data.Actions.Last()));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AReplayMakesThePlayersDoTheRecordedMovesAtTheRecordedFrames()
    {
        var recorded = Record(Play);
        Assert.Contains("5 BLACK MoveMechanic press (1.00, 0.00) 0", recorded);
        Assert.Equal(recorded, PlayBack(20));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void APadAndKeyboardRunAsTwoPlayersIsPlayedBackWithItsStickValues()
    {
        var pad = new NativeInputDevice("Pad");
        void Set(float stick, float button)
        {
            pad.GetControl(InputControlType.LeftStickRight).SetValue(stick);
            pad.GetControl(InputControlType.Action1).SetValue(button);
        }
        var recorded = Record(() =>
        {
            Engine.Step(2);
            Set(0.6f, 1);
            Hold(3, KeyCode.DownArrow);
            Set(0, 0);
            Engine.Step(3);
        }, pad);
        Assert.Equal("SetTwoPlayerMapping", InputAdaptor.GetReplayListData().Single().DeviceMappingMethod);
        // The pad plays black: its stick past the dead zone gives a shorter vector.
        Assert.Contains("4 BLACK MoveMechanic press (0.57, 0.00) 0", recorded);
        Assert.Contains("4 WHITE MoveMechanic press (0.00, -1.00) 0", recorded);
        Assert.Equal(recorded, PlayBack(12));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void NothingIsRecordedWithoutSaveReplayAndUnreadableReplaysAreCountedButSkipped()
    {
        BootKeyboard(false);
        LoadLevel();
        Play();
        s_Level.Finish();
        Assert.Empty(InputAdaptor.GetReplayList());

        var broken = Path.Combine(InputAdaptor.GetReplayFolderPath(), "broken.txt");
        File.WriteAllText(broken, "{ not json");
        Assert.Equal(1, Adaptor.TotalReplays);
        Assert.Empty(InputAdaptor.GetReplayListData());
        Assert.ThrowsAny<Exception>(() => InputAdaptor.LoadReplayFromJSON(broken));
        Assert.Empty(Engine.Errors);
    }
}
