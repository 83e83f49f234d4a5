/*
 * Runs challenge levels on top of PlayerLevelTest. AddLevelControl builds the timer, the result
 * and timer canvases and the result commands on the level control object, and builds one layer
 * chain per colour beside it from the position arrays. StartChallenge stores those arrays, creates
 * a fresh Challenge asset and sets the game mode for StartLevel, then adds _LayerControl wired to
 * the chains. Tests move players onto gates with Enter, advance time, and check gate activity,
 * animator indices, timer values and result texts. Two tests instead build a stream pool sequence
 * and a challenge menu directly, without a level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaRio.Schlicht;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Mechanics.Challenges;
using SelsaRio.Schlicht.Mechanics.Level;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Menu.UI;
using SelsaRio.Schlicht.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Challenge levels: ChallengeIngameMenuControl with ChallengeTimer on the level control object (its
/// "ResultCanvas" and "TimerCanvas" below it), one layer chain per colour (a null position is a
/// pause layer) and "_LayerControl" with LayerControl and LayerAnimControl; the players of PlayerLevelTest.
/// </summary>
public class ChallengeTests : PlayerLevelTest
{
    static readonly Type RT = typeof(RectTransform);
    ChallengeIngameMenuControl Menu;
    ChallengeTimer Timer;
    LayerControl Layers;
    /// <summary>
    /// A fresh asset is created on each StartChallenge, so BestTime starts unset and the first
    /// finished run counts as a new best.
    /// </summary>
    Challenge Challenge;
    /// <summary>
    /// A test may change the scene before StartChallenge, because LevelScene reads this field.
    /// </summary>
    string Scene = "C_01_Ring";
    /// <summary>
    /// These must be set before StartLevel runs, since AddLevelControl reads them to build the
    /// chains; a null entry becomes a pause layer.
    /// </summary>
    Vector3?[] whiteChain, blackChain;
    /// <summary>
    /// Layer components built from the position arrays, in the same order, so a pause keeps its
    /// slot in the index.
    /// </summary>
    ChallengeLayer[] white, black;

    protected override string LevelScene => Scene;

    /// <summary>
    /// Only the animation time is set; the other fields keep their defaults.
    /// </summary>
    static SimpleTransition Transition(float time)
    {
        var t = ScriptableObject.CreateInstance<SimpleTransition>();
        t.AnimationTime = time;
        return t;
    }

    /// <summary>
    /// The Prefix, Secs and Millis children are found by these names when the timer's display is
    /// checked.
    /// </summary>
    static TimerUIGroup TimerGroup(string name, Transform parent)
    {
        var g = Node(name, parent, RT);
        foreach (var n in new[] { "Prefix", "Secs", "Millis" }) Node(n, g.transform, RT, typeof(Text));
        return g.AddComponent<TimerUIGroup>();
    }

    /// <summary>
    /// The Text and Background children are the parts the effect fades, over 0.5 s.
    /// </summary>
    static UITextEffect Effect(string name, Transform parent)
    {
        var e = Node(name, parent, RT);
        Node("Text", e.transform, RT, typeof(Text));
        Node("Background", e.transform, RT, typeof(Image));
        var effect = e.AddComponent<UITextEffect>();
        effect.FadeTransition = Transition(0.5f);
        effect.HideAfterEffect = false; // up until the timer resets it
        return effect;
    }

    /// <summary>
    /// A circle gate asset: both materials are created with a null shader, all five sounds share
    /// one empty clip, and the collider prefab gets a trigger circle and a GateTriggerControl.
    /// </summary>
    static GateData GateModel()
    {
        var d = ScriptableObject.CreateInstance<GateData>();
        d.name = "Gate";
        d.Form = PlayerForm.Circle;
        d.QuadMeshMaterial = new Material((Shader)null);
        d.tempGateMaterial = new Material((Shader)null);
        d.SFX_Moving = d.SFX_Active_Right_B = d.SFX_Active_Right_W = d.SFX_Active_Wrong_B = d.SFX_Active_Wrong_W = new AudioClip();
        d.GateCollider = Engine.Prefab("GateCollider");
        d.GateCollider.AddComponent<CircleCollider2D>().isTrigger = true;
        d.GateCollider.AddComponent<GateTriggerControl>();
        return d;
    }

    /// <summary>
    /// Each position yields one object named by the chain name and its index under root; a gate
    /// position gets a Gate child with a Mesh child, and every gate in the chain shares one
    /// GateModel.
    /// </summary>
    static ChallengeLayer[] Chain(string name, Vector3?[] gates, Transform root)
    {
        var model = GateModel();
        return gates.Select((pos, i) =>
        {
            var layer = Node(name + i, root);
            if (pos == null)
            {
                var pause = layer.AddComponent<ChallengePauseLayer>();
                // The one-second pause is what the final timing check measures, counted from the
                // second chain's arrival.
                pause.PauseTime = 1;
                return pause;
            }
            var g = Node("Gate", layer.transform, typeof(AudioSource));
            g.transform.position = pos.Value;
            Node("Mesh", g.transform, typeof(MeshRenderer));
            g.AddComponent<Gate>().GateModel = model;
            return layer.AddComponent<ChallengeLayer>();
        }).ToArray();
    }

    /// <summary>The level control object: timer, canvases, result commands (Retry, Back); the layers go beside it.</summary>
    protected override AbstractLevelControl AddLevelControl(GameObject lc)
    {
        // A short 0.2 s outro, so a finished run reaches its result quickly.
        lc.GetComponent<VisualCutSceneLogic>().OutroScreen = Transition(0.2f);
        Timer = lc.AddComponent<ChallengeTimer>();
        var result = Node("ResultCanvas", lc.transform, RT, typeof(Canvas)).transform;
        // The grid and text names are the paths that Result looks up under ResultCanvas.
        foreach (var (grid, names) in new[] { ("ResultGrid", "MainScore BlackScore WhiteScore lWhite lBlack"), ("BestGrid", "TotalScore BestScore") })
        {
            var g = Node(grid, result, RT).transform;
            foreach (var n in names.Split(' ')) Node(n, g, RT, typeof(Text));
        }
        var options = Node("InputOptions", result, RT, typeof(CommandGroup)).GetComponent<CommandGroup>();
        // Retry comes first, so it is selected when the options appear, and a single down step
        // reaches Back.
        var commands = new[] { "Retry", "Back" }.Select(n => Node(n, options.transform, RT, typeof(Text), typeof(CommandUIElement)).GetComponent<CommandUIElement>()).ToArray();
        var canvas = Node("TimerCanvas", lc.transform, RT, typeof(Canvas)).transform;
        Timer.MainTimerUI = TimerGroup("Main", canvas);
        Timer.WhiteStreamTimer = TimerGroup("White", canvas);
        Timer.BlackStreamTimer = TimerGroup("Black", canvas);
        Timer.StartTimerEffect = Effect("Start", canvas);
        Timer.FinishTimerEffect = Effect("Finish", canvas);
        Menu = lc.AddComponent<ChallengeIngameMenuControl>();
        Menu.ChallengeTimer = Timer;
        Menu.InputCommandGroup = options;
        // Retry restarts through the menu control; Back loads the challenge menu scene.
        commands[0].Command.AddListener(Menu.OnResultRetry);
        commands[1].Command.AddListener(Bootstraper.Instance.ChallengeOrder.LoadChallengeMenu);
        // Both chains are built here, before StartChallenge's callback reads their lengths for the
        // animator indices.
        white = Chain("White", whiteChain, lc.transform.parent);
        black = Chain("Black", blackChain, lc.transform.parent);
        return Menu;
    }

    /// <summary>Boots and loads the challenge level in challenge mode (the players wake before _LayerControl, as its Start needs their vehicles).</summary>
    void StartChallenge(Vector3?[] whiteGates, Vector3?[] blackGates, GameMode mode = GameMode.ChallengeMode)
    {
        whiteChain = whiteGates;
        blackChain = blackGates;
        Challenge = ScriptableObject.CreateInstance<Challenge>();
        StartLevel(VehicleMechanic.Transfer, () => Bootstraper.Instance.GameplayMode.GameMode = mode, root =>
        {
            var go = Node("_LayerControl", root, typeof(Animator), typeof(LayerAnimControl));
            var anim = go.GetComponent<LayerAnimControl>();
            anim.WhiteParameter = "White";
            anim.BlackParameter = "Black";
            // White layers map to animator indices from 10 and black ones from 20; a four-layer
            // white chain gets 10 to 13.
            anim.WhiteIndex = Enumerable.Range(10, white.Length).ToArray();
            anim.BlackIndex = Enumerable.Range(20, black.Length).ToArray();
            Layers = go.AddComponent<LayerControl>();
            Layers.Challenge = Challenge;
            Layers.WhiteGateLayers = white;
            Layers.BlackGateLayers = black;
        });
        // The main menu is only asked whether it is paused (MainMenu.IsPaused) on resets from a menu.
        Bootstraper.Instance.MainMenu = Engine.Prefab("MainMenu").AddComponent<MainMenu>();
    }

    /// <summary>A gate takes the player whose vehicle has its colour: the black core drives the white vehicle.</summary>
    PlayerControl PlayerFor(Gate gate) => Black.Vehicle.Interactable_Color == gate.GateColor ? Black : White;

    /// <summary>
    /// Places the player whose vehicle matches the gate's colour directly on the gate's position.
    /// </summary>
    void Enter(Gate gate) => PlayerFor(gate).transform.position = gate.transform.position;

    (int, int) AnimIndices => (Layers.GetComponent<Animator>().GetInteger("White"), Layers.GetComponent<Animator>().GetInteger("Black"));

    /// <summary>
    /// True only if every given gate's object is itself active.
    /// </summary>
    static bool Active(params Gate[] gates) => gates.All(g => g.gameObject.activeSelf);

    [Fact]
    public void APlayerInItsGateAdvancesItsChainPausesWaitForEachOtherAndAResetStartsOver()
    {
        // White is gate, gate, pause, gate and black is gate, pause, gate, so white[3] and
        // black[2] are the gates after the pauses.
        StartChallenge(new Vector3?[] { new Vector3(5, 3, 0), new Vector3(7, -3, 0), null, new Vector3(5, -4, 0) },
            new Vector3?[] { new Vector3(-5, 3, 0), null, new Vector3(-5, -4, 0) });
        Gate w0 = white[0].LayerGate, w1 = white[1].LayerGate, w2 = white[3].LayerGate, b0 = black[0].LayerGate, b1 = black[2].LayerGate;
        // The black core's vehicle takes the white chain's gates.
        Assert.Same(Black, PlayerFor(w0));
        Assert.True(Active(w0, b0));
        Assert.False(w1.gameObject.activeSelf || w2.gameObject.activeSelf || b1.gameObject.activeSelf);
        // Both chains start at their first layers, indices 10 and 20.
        Assert.Equal((10, 20), AnimIndices);

        // The pause menu's restart while the gate flies: it starts over from its place.
        Vector3 start = w0.transform.position;
        Enter(w0);
        // The second argument limits how many frames RunUntil waits.
        Assert.True(Engine.RunUntil(() => w0.transform.position != start, 60));
        Menu.ResetLevelMenu();
        Assert.True(Engine.RunUntil(() => Active(w0, b0) && Black.HasControl, 300));
        Engine.RunFor(1);
        // A second after the reset, the gate rests where it started.
        Assert.Equal(start, w0.transform.position);

        // The gate flies to the next layer's gate, then goes back and hides while that one starts.
        Enter(w0);
        Assert.True(Engine.RunUntil(() => w0.transform.position == w1.transform.position, 120));
        // Only the white index moves on, from 10 to 11; black stays at 20.
        Assert.Equal((11, 20), AnimIndices);
        Assert.True(Engine.RunUntil(() => w1.gameObject.activeSelf, 10));
        Assert.False(w0.gameObject.activeSelf);
        Assert.Equal(start, w0.transform.position);
        Assert.Same(w1.transform, Layers.LastWhiteGate);

        // Before a pause the gate only shrinks; the white pause waits for the black chain's.
        Enter(w1);
        Assert.True(Engine.RunUntil(() => Layers.LastWhiteGate == null, 60));
        Assert.False(w1.gameObject.activeSelf);
        Engine.RunFor(2);
        // Two seconds exceed the one-second pause, yet the gate after it stays hidden while black
        // has not reached its own pause.
        Assert.False(w2.gameObject.activeSelf);

        // A restart within the pause time: both chains start at their first layers again and the pauses
        // wait for each other anew.
        Enter(b0);
        Assert.True(Engine.RunUntil(() => Layers.LastBlackGate == null, 60));
        Engine.RunFor(0.5f);
        Menu.ResetLevelMenu();
        Assert.True(Engine.RunUntil(() => Active(w0, b0), 200));
        Assert.False(w2.gameObject.activeSelf || b1.gameObject.activeSelf);
        Assert.Equal((10, 20), AnimIndices);
        Assert.True(Engine.RunUntil(() => Black.HasControl, 200));
        Enter(w0);
        Assert.True(Engine.RunUntil(() => w1.gameObject.activeSelf, 200));
        Assert.Equal((11, 20), AnimIndices);
        Enter(w1);
        Engine.RunFor(2);
        Assert.False(w2.gameObject.activeSelf);
        Enter(b0);
        // Time of the second chain's arrival, from which the pause is measured.
        float arrived = Time.time;
        Assert.True(Engine.RunUntil(() => Active(w2, b1), 200));
        Assert.True(Time.time - arrived > 1); // the pause time, counted from the second chain's arrival
        // White's fourth layer gives 10 + 3 = 13 and black's third gives 20 + 2 = 22.
        Assert.Equal((13, 22), AnimIndices);
        Assert.Empty(Engine.Errors);
    }

    Text Result(string path) => Menu.transform.Find("ResultCanvas/" + path).GetComponent<Text>();

    /// <summary>
    /// Formats seconds the way the result and timer texts show them.
    /// </summary>
    static string Shown(float seconds) => SchlichtStatics.GetChallengeTime(SchlichtStatics.FORMAT_TIMER_0M_2S_2m, seconds);

    /// <summary>Holds the black core's (white) vehicle in a black stream, harmless to it, for the given time.</summary>
    void InOtherStream(float seconds)
    {
        // The stream starts two units below the black core, so its vehicle lies in the stream.
        var stream = Stream(SchlichtColor.BLACK, Black.transform.position - new Vector3(0, 2, 0));
        stream.StartStream();
        Engine.RunFor(seconds);
        stream.PauseStream();
        // Half a second after the stream pauses, the timer has registered that the vehicle left
        // before the caller reads it.
        Engine.RunFor(0.5f);
    }

    [Fact]
    public void BothLastGatesHeldFinishTheRunTheResultCountsUpAndANewBestTimeIsKept()
    {
        StartChallenge(new Vector3?[] { new Vector3(5, 3, 0) }, new Vector3?[] { new Vector3(-5, 3, 0) });
        Gate w = white[0].LayerGate, b = black[0].LayerGate;
        // About a second in the black stream adds to BlackSeconds before any gate is entered.
        InOtherStream(1);
        float stream = Timer.BlackSeconds;
        Assert.True(stream > 0.5f);
        Enter(w);
        Enter(b);
        Assert.True(Engine.RunUntil(() => !Timer.IsRunning, 30));
        // The total adds the stream time to the main time: a 3.00 s run with 0.85 s in the stream
        // gives 3.85 s.
        float main = Timer.MainSeconds, total = main + stream;
        Assert.Equal(total, Layers.TotalTime);
        Assert.True(Layers.IsNewBestTime);
        Assert.Equal(total, Challenge.BestTime);
        Assert.True(Timer.FinishTimerEffect.gameObject.activeSelf);

        // The result canvas counts up line by line, then hands input to its commands.
        var options = Menu.InputCommandGroup;
        // Up to 600 frames are allowed for the line-by-line count-up to end.
        Assert.True(Engine.RunUntil(() => options.gameObject.activeSelf, 600));
        Assert.False(Menu.transform.Find("TimerCanvas").gameObject.activeSelf);
        Assert.Equal(Shown(main), Result("ResultGrid/MainScore").text);
        Assert.Matches(@"^\d\d:\d\d$", Result("ResultGrid/MainScore").text); // seconds and hundredths
        Assert.Equal(Shown(stream), Result("ResultGrid/BlackScore").text);
        // The white core's vehicle never entered the other stream, so its time shows as zero.
        Assert.Equal(Shown(0), Result("ResultGrid/WhiteScore").text);
        Assert.Equal(Shown(total), Result("BestGrid/TotalScore").text);
        Assert.Equal(Shown(total), Result("BestGrid/BestScore").text);
        // A new best time is shown enlarged by 1.5.
        Assert.Equal(Vector3.one * 1.5f, Result("BestGrid/BestScore").rectTransform.localScale);

        // Retry, by the menu's confirm key, starts over: the count-in covers the reset time and the players'
        // spawn; the finish pop-up goes.
        Assert.Equal("Retry", options.GetSelectedElement().name);
        Tap(KeyCode.Return);
        Engine.Step(3);
        Assert.True(Timer.IsRunning);
        Assert.False(Timer.FinishTimerEffect.gameObject.activeSelf);
        // The main timer starts negative by the reset time, with 0.2 s of slack for the steps
        // taken.
        Assert.InRange(Timer.MainSeconds, -(Menu.ResetTime + 0.2f), -Menu.ResetTime);
        // Negative time carries a "- " prefix.
        Assert.Equal("- ", Timer.MainTimerUI.transform.Find("Prefix").GetComponent<Text>().text);
        Assert.True(Engine.RunUntil(() => Active(w, b) && Black.HasControl && White.HasControl, 300));
        Assert.False(Menu.transform.Find("ResultCanvas").gameObject.activeSelf);
        Assert.True(Menu.transform.Find("TimerCanvas").gameObject.activeSelf);
        Assert.True(Timer.StartTimerEffect.gameObject.activeSelf);
        // Waiting longer than the first total makes the second run slower, so it sets no new best
        // and BestTime stays unchanged.
        Engine.RunFor(total + 1);
        Enter(w);
        Enter(b);
        Assert.True(Engine.RunUntil(() => options.gameObject.activeSelf, 900));
        Assert.False(Layers.IsNewBestTime);
        Assert.Equal(total, Challenge.BestTime);
        Assert.Equal(Shown(total), Result("BestGrid/BestScore").text);
        // Without a new best, the best score keeps its normal scale.
        Assert.Equal(Vector3.one, Result("BestGrid/BestScore").rectTransform.localScale);

        // Down, then confirm: Back goes to the challenge menu.
        Tap(KeyCode.DownArrow);
        Assert.Equal("Back", options.GetSelectedElement().name);
        Tap(KeyCode.Return);
        Engine.Step(2);
        Assert.Equal(AbstractOrder.ChallengeMenuScene_scenename, SceneManager.GetActiveScene().name);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheTimerCountsInToTheStartAndAddsEachPlayersTimeInTheOtherStream()
    {
        StartChallenge(new Vector3?[] { new Vector3(5, 3, 0) }, new Vector3?[] { new Vector3(-5, 3, 0) });
        // Control comes as the count-in (the start delay plus the spawn animation) reaches zero; the start pop-up has faded in.
        Assert.InRange(Timer.MainSeconds, -0.1f, 0.1f);
        Assert.True(Timer.StartTimerEffect.gameObject.activeSelf);
        // The pop-up's text is at full alpha once control arrives.
        Assert.Equal(1, Timer.StartTimerEffect.GetComponentInChildren<Text>().color.a);

        var stream = Stream(SchlichtColor.BLACK, Black.transform.position - new Vector3(0, 2, 0));
        stream.StartStream();
        Engine.RunFor(1);
        stream.PauseStream();
        // Leaving (no hit for a while) takes back the time it took to notice.
        float counted = 0;
        // Records the highest BlackSeconds seen until the value drops; the drop is the correction
        // made on leaving.
        Assert.True(Engine.RunUntil(() => { bool left = Timer.BlackSeconds < counted; if (!left) counted = Timer.BlackSeconds; return left; }, 120));
        Assert.True(counted > 0.5f);
        // The correction is exactly 0.15 s, to three decimal places.
        Assert.Equal(counted - 0.15f, Timer.BlackSeconds, 3);
        Assert.Equal(0, Timer.WhiteSeconds);
        // With WhiteSeconds at 0, the total is the main time plus the black stream time.
        Assert.Equal(Timer.MainSeconds + Timer.BlackSeconds, Timer.GetTotalTime());
        Engine.Step(3);
        string shown = Shown(Timer.BlackSeconds);
        Transform ui = Timer.BlackStreamTimer.transform;
        // The shown string has the form of two seconds digits, a separator and two hundredths
        // digits; for "01:85", Secs shows "01" and Millis ":85".
        Assert.Equal(shown.Substring(0, 2), ui.Find("Secs").GetComponent<Text>().text);
        Assert.Equal(shown.Substring(2, 3), ui.Find("Millis").GetComponent<Text>().text);
        // Once the main time is positive, the prefix is empty.
        Assert.Equal("", Timer.MainTimerUI.transform.Find("Prefix").GetComponent<Text>().text);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void InStoryModeTheChallengeHidesItsTimerAndGoesOnToTheNextLevel()
    {
        // Set before StartChallenge, so LevelScene returns this story-mode challenge.
        Scene = "L_086_C_TheGreatWall";
        StartChallenge(new Vector3?[] { new Vector3(5, 3, 0) }, new Vector3?[] { new Vector3(-5, 3, 0) }, GameMode.StoryMode);
        Assert.False(Menu.transform.Find("TimerCanvas").gameObject.activeSelf);
        Assert.False(Menu.transform.Find("TimerCanvas").GetComponent<Canvas>().enabled);
        Assert.False(Menu.transform.Find("ResultCanvas").GetComponent<Canvas>().enabled);
        Assert.False(Timer.StartTimerEffect.gameObject.activeSelf);
        // A reset keeps it hidden.
        Menu.ResetLevelMenu();
        Engine.Step(3);
        Assert.False(Menu.transform.Find("TimerCanvas").gameObject.activeSelf);
        Enter(white[0].LayerGate);
        Enter(black[0].LayerGate);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name != Scene, 600));
        // Finishing in story mode loads the following story level instead of showing results.
        Assert.Equal("L_090_C_Mariachi", SceneManager.GetActiveScene().name);
        Assert.Empty(Engine.Errors);
    }

    static StreamInfo Info(int x, int y, SchlichtColor color) => new StreamInfo { XPos = x, YPos = y, Color = color };

    [Fact]
    public void ASequencePlaysItsGroupsWithStreamsFromThePoolAndUsesReturnedOnesAgain()
    {
        Boot();
        Engine.Step(2);
        // The prefab holds a StreamMechanic and a particle child named Stream_Thin_Mid on the
        // Gameplay_Stream layer.
        var prefab = Engine.Prefab("Stream");
        prefab.AddComponent<StreamMechanic>();
        var ps = Node("Stream_Thin_Mid", prefab.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        ps.gameObject.layer = LayerMask.NameToLayer("Gameplay_Stream");
        var main = ps.main;
        main.playOnAwake = false;
        // The half-second particle lifetime is what returned streams wait out before rejoining the
        // pool.
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f);
        var go = new GameObject("Sequence");
        // The object stays inactive until the pool and the sequence are wired.
        go.SetActive(false);
        var pool = go.AddComponent<StreamPool>();
        pool.StreamPrefab = prefab;
        // Two streams: the first group uses both, and the second group must reuse one of them.
        pool.PoolSize = 2;
        var sequence = go.AddComponent<SquenceControl>();
        sequence.Pool = pool;
        // The pattern waits 0.5 s, plays two streams for a second, waits a second, then plays one
        // stream for a second.
        sequence.Sequence = new PatternSequence { Patterns = new List<Pattern> { new Pattern
        {
            StartDelay = 0.5f,
            StreamGroups = new List<StreamGroup>
            {
                new StreamGroup { Duration = 1, StreamInfos = new List<StreamInfo> { Info(4, -3, SchlichtColor.BLACK), Info(-4, -3, SchlichtColor.WHITE) } },
                new StreamGroup { Duration = 1, StreamInfos = new List<StreamInfo> { Info(0, 5, SchlichtColor.WHITE) } },
            },
            DelayAfterGroup = new List<float> { 1, 0 },
        } } };
        go.SetActive(true);
        Engine.Step();
        // On start the pool has created both streams as its children.
        Assert.Equal(2, pool.transform.childCount);

        // A stream counts as out of the pool when it has no parent.
        StreamMechanic[] Out() => Object.FindObjectsOfType<StreamMechanic>().Where(s => s.transform.parent == null).ToArray();
        Assert.True(Engine.RunUntil(() => Out().Length == 2, 60));
        Engine.RunFor(0.3f);
        // Ordering by x puts the white stream at -4 first and the black one at +4 second.
        var first = Out().OrderBy(s => s.transform.position.x).ToArray();
        Assert.Equal(new Vector3(-4, -3, 0), first[0].transform.position);
        Assert.Equal(SchlichtColor.WHITE, first[0].StreamColor);
        // The black stream's particle child is moved to the Gameplay_Stream_B layer.
        Assert.Equal(LayerMask.NameToLayer("Gameplay_Stream_B"), first[1].transform.GetChild(0).gameObject.layer);
        Assert.All(first, s => Assert.True(s.GetComponentInChildren<ParticleSystem>().particleCount > 0));

        // Returned after the group's time, they wait out their particles' lifetime before going back.
        Assert.True(Engine.RunUntil(() => !first[0].CurrentlyPlay, 90));
        Assert.True(Engine.RunUntil(() => first.All(s => s.transform.parent == pool.transform), 60));
        Assert.All(first, s => Assert.Equal(0, s.GetComponentInChildren<ParticleSystem>().particleCount));
        // The second group takes one stream out again, and it is one of the first pair.
        Assert.True(Engine.RunUntil(() => Out().Length == 1, 120));
        var again = Out()[0];
        Assert.Contains(again, first);
        Assert.Equal(new Vector3(0, 5, 0), again.transform.position);
        Engine.RunFor(0.3f);
        // Reuse keeps a single particle child.
        Assert.Equal(1, again.transform.childCount);
        Assert.True(again.GetComponentInChildren<ParticleSystem>().particleCount > 0);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>A menu group with one entry (Text, "Info" child) per item.</summary>
    static TGroup Group<TGroup, TEntry>(string name, params Action<TEntry>[] entries) where TGroup : BaseUIGroup where TEntry : BaseUIElement
    {
        // The root stays inactive while entries are added and configured; the caller activates it
        // later.
        var root = new GameObject(name, RT);
        root.SetActive(false);
        for (int i = 0; i < entries.Length; i++)
        {
            var e = Node(name + i, root.transform, RT, typeof(Text));
            Node("Info", e.transform, RT, typeof(Text));
            entries[i](e.AddComponent<TEntry>());
        }
        return root.AddComponent<TGroup>();
    }

    /// <summary>
    /// The scene name is "C_" plus the name; BestTime is set only for a positive value, so 0 leaves
    /// the asset without a best time.
    /// </summary>
    static Challenge Asset(string name, float best)
    {
        var c = ScriptableObject.CreateInstance<Challenge>();
        c.ChallengeName = name;
        c.SceneName = "C_" + name;
        if (best > 0) c.BestTime = best;
        return c;
    }

    [Fact]
    public void TheChallengeMenuListsBestTimesOffersTheAvailableEntriesAndLoadsTheChosenChallenge()
    {
        Boot();
        Engine.Step(2);
        // The challenge menu scene is loaded before its groups are created.
        Bootstraper.Instance.ChallengeOrder.LoadChallengeMenu();
        Engine.Step(2);
        Challenge ring = Asset("Ring", 0), locked = Asset("Locked", 0), cross = Asset("Cross", 75.5f);
        var challenges = Group<ChallengeGroup, ChallengeUIElement>("Challenges", e => e.Challenge = ring, e => e.Challenge = locked, e => e.Challenge = cross);
        var modes = Group<GameModeGroup, GameModeUIElement>("Modes", e => e.ChooseableMode = GameMode.StoryMode, e => e.ChooseableMode = GameMode.ChallengeMode);
        var players = Group<PlayerModeGroup, PlayerModeUIElement>("Players",
            e => e.ChooseableMode = PlayerMode.TwinStickMode, e => e.ChooseableMode = PlayerMode.Both, e => e.ChooseableMode = PlayerMode.TwoPlayers);
        var single = Group<ChallengeGroup, ChallengeUIElement>("Single", e => e.Challenge = ring);
        var entries = challenges.GetComponentsInChildren<ChallengeUIElement>(true);
        // The second challenge entry is marked unavailable.
        challenges.UnavailableElements.Add(entries[1]);
        players.UnavailableElements.Add(players.GetComponentsInChildren<PlayerModeUIElement>(true)[1]);
        foreach (var g in new BaseUIGroup[] { challenges, modes, players, single }) g.gameObject.SetActive(true);

        string Info(int i) => entries[i].transform.Find("Info").GetComponent<Text>().text;
        Assert.Equal("Ring", entries[0].UIText.text);
        Assert.Equal("Best Time: \nNo Best Time yet!", Info(0));
        // 75.5 s is shown as "075.500".
        Assert.Equal("Best Time: \n075.500", Info(2));

        // Shown, the first entry is selected; the menu's up and down keys step over the unavailable one.
        foreach (var g in new BaseUIGroup[] { challenges, modes, players, single }) g.SetVisible(true);
        Assert.Same(entries[0], challenges.GetSelectedElement());
        // The unavailable entry is not active.
        Assert.False(entries[1].IsActive);
        Tap(KeyCode.DownArrow);
        Assert.Same(entries[2], challenges.GetSelectedElement());
        Tap(KeyCode.UpArrow);
        Assert.Same(entries[0], challenges.GetSelectedElement());
        // Up from the first entry wraps to the last, again skipping the unavailable one.
        Tap(KeyCode.UpArrow);
        Assert.Same(entries[2], challenges.GetSelectedElement());
        Assert.Equal(challenges.SelectedColor, entries[2].UIText.color);
        // A list of one keeps its entry selected as the cursor wraps onto it.
        Assert.NotNull(single.GetSelectedElement());
        single.SetVisible(false);
        // Modes step from StoryMode to ChallengeMode; players step from TwinStickMode past the
        // unavailable Both to TwoPlayers.
        modes.IncreaseSelection();
        players.IncreaseSelection();
        Assert.Equal(GameMode.ChallengeMode, modes.GetSelectedMode());
        Assert.Equal(PlayerMode.TwoPlayers, players.GetSelectedMode());
        Assert.Equal(players.ChoosenColor, players.GetSelectedElement().UIText.color);

        // Confirming with Cross selected loads its scene, C_Cross.
        Tap(KeyCode.Return);
        Engine.Step(2);
        Assert.Equal("C_Cross", SceneManager.GetActiveScene().name);
        Assert.Empty(Engine.Errors);
    }
}
