using System;
using System.Linq;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Level.Activators;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Mechanics.Level;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Settings;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

public class LevelTests : PlayerLevelTest
{
    readonly ITestOutputHelper Out;
    public LevelTests(ITestOutputHelper o) => Out = o;

    /// <summary>A stream over one colliding world-space particle system, as a scene object under root.</summary>
    static StreamMechanic SceneStream(Transform root, SchlichtColor color, Vector3 pos, float life = 0.5f, bool play = true)
    {
        var s = Node("Stream", root, typeof(StreamMechanic));
        s.transform.position = pos;
        var ps = Node("Stream_Thin_Mid", s.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        ps.gameObject.layer = LayerMask.NameToLayer("Gameplay_Stream");
        var c = ps.collision;
        c.enabled = true;
        var main = ps.main;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        var m = s.GetComponent<StreamMechanic>();
        m.StreamColor = color;
        m.WhiteColor = Color.red;
        main.startLifetime = new ParticleSystem.MinMaxCurve(life);
        main.playOnAwake = play;
        return m;
    }

    static int Layer(string name) => LayerMask.NameToLayer(name);
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);

    [Fact]
    public void StreamsWaitTheirOwnDelaysEmitInCyclesFreezeWithThePauseAndReset()
    {
        StreamMechanic s = null, plain = null;
        float t0 = 0;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            t0 = Time.time;
            s = SceneStream(root, SchlichtColor.WHITE, new Vector3(0, -4, 0));
            s.EmissionTimingOn = s.RotationOn = s.MovementTweenOn = true;
            s.StartEmissionDelay = 3; s.EmissionTime = 1; s.PauseTime = 1; s.LoopsBeforeQuit = 1;
            s.StartRotationDelay = 2; s.RotationAxis = new Vector3(0, 0, 2);
            s.StartMovementDelay = 2.5f; s.MovementTime = 1; s.OffsetToPos = new Vector3(2, 0, 0);
            plain = SceneStream(root, SchlichtColor.BLACK, new Vector3(6, -4, 0), 5);
        });
        var ps = s.GetComponentInChildren<ParticleSystem>();
        Assert.Equal(Layer("Gameplay_Stream_W"), ps.gameObject.layer);
        Assert.Equal(1 << Layer("Gameplay_Block_W") | 1 << Layer("Player_Damage"), ps.collision.collidesWith.value);
        Assert.Equal(Color.red, ps.main.startColor.color);
        // Turn, move and emission each wait their own start delay.
        Assert.True(Engine.RunUntil(() => s.transform.eulerAngles.z > 0, 200));
        Assert.InRange(Time.time - t0, 2f, 2.1f);
        Assert.True(Engine.RunUntil(() => s.transform.position.x > 0, 200));
        Assert.InRange(Time.time - t0, 2.5f, 2.6f);
        Assert.True(Engine.RunUntil(() => ps.particleCount > 0, 200));
        Assert.InRange(Time.time - t0, 3f, 3.2f);

        // The pause menu's call freezes particles, turn, move and the emission clock.
        Level.OnPause(true);
        float z = s.transform.eulerAngles.z, x = s.transform.position.x;
        int n = ps.particleCount;
        Engine.RunFor(1);
        Assert.Equal((z, x, n, 0f), (s.transform.eulerAngles.z, s.transform.position.x, ps.particleCount, ps.main.simulationSpeed));
        Level.OnPause(false);
        // One second of emission, one of pause, then the second and last cycle.
        Assert.True(Engine.RunUntil(() => ps.particleCount == 0, 150));
        Assert.InRange(Time.time - t0, 5.3f, 5.7f);
        Assert.True(Engine.RunUntil(() => ps.particleCount > 0, 150));
        Assert.InRange(Time.time - t0, 6f, 6.2f);
        Engine.RunFor(2);
        Assert.Equal(0, ps.particleCount);
        Engine.RunFor(1);
        Assert.Equal(0, ps.particleCount);
        // A reset (the challenge menu's) puts the stream back where it started.
        s.ResetStream();
        Assert.Equal((0f, 0f), (s.transform.eulerAngles.z, s.transform.position.x));

        // A stream without timing plays from the start; pausing keeps its particles, killing ends them.
        var pp = plain.GetComponentInChildren<ParticleSystem>();
        Assert.Equal(Layer("Gameplay_Stream_B"), pp.gameObject.layer);
        plain.PauseStream();
        n = pp.particleCount;
        Assert.True(n > 20);
        plain.KillAllParticles();
        Engine.RunFor(0.5f);
        Assert.Equal(0, pp.particleCount);
        // Taken for a sequence (as a pooled stream is), it moves there and changes colour and layers.
        plain.InitForSequenceStream(new SelsaRio.Schlicht.Mechanics.Challenges.StreamInfo { XPos = 3, Color = SchlichtColor.WHITE }, false);
        plain.StartStream();
        Engine.Step(10);
        Assert.Equal(3, plain.transform.position.x);
        Assert.Equal(Layer("Gameplay_Stream_W"), pp.gameObject.layer);
        Assert.Equal(1 << Layer("Gameplay_Block_W") | 1 << Layer("Player_Damage"), pp.collision.collidesWith.value);
        Assert.True(pp.particleCount > 0);
        Assert.Empty(Engine.Errors);
    }

    static ParticleSystem.Particle[] Parts(ParticleSystem ps)
    {
        var a = new ParticleSystem.Particle[ps.particleCount];
        ps.GetParticles(a);
        return a;
    }

    [Fact]
    public void ParticlesAreBentKilledAndSpreadOnTheirWay()
    {
        var streams = new ParticleSystem[6];
        var manipulators = new ParticleManipulator[4];
        StreamPositioner rows = null, sweep = null;
        ParticleSystem mine = null;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            for (int i = 0; i < 6; i++)
                streams[i] = SceneStream(root, SchlichtColor.BLACK, new Vector3(-7.5f + 2.5f * i, -4, 0)).GetComponentInChildren<ParticleSystem>(true);
            for (int i = 0; i < 4; i++)
            {
                var m = manipulators[i] = Node("Manipulator", root, typeof(ParticleManipulator)).GetComponent<ParticleManipulator>();
                m.transform.position = streams[i].transform.position + new Vector3(0.5f, 1.5f, 0);
                m.ParticleSystems.Add(streams[i]);
                m.Strength = 20;
            }
            manipulators[0].Attract = manipulators[0].InUpdate = true;
            manipulators[1].Deflect = manipulators[1].InLateUpdate = true;
            manipulators[2].BounceOff = manipulators[2].InFixedUpdate = true;
            manipulators[3].SuckIn = manipulators[3].InUpdate = true;
            rows = streams[4].gameObject.AddComponent<StreamPositioner>();
            rows.UseParticleRows = true;
            sweep = streams[5].gameObject.AddComponent<StreamPositioner>();
            foreach (var p in new[] { rows, sweep }) { p.Width = 2; p.Steps = 4; }
            // The black vehicle kills the particles that come near it.
            Black.Prefab_Vehicle.AddComponent<PlayerStreamCollsion>();
            mine = SceneStream(root, SchlichtColor.BLACK, new Vector3(-3, -2, 0)).GetComponentInChildren<ParticleSystem>(true);
        });
        Engine.RunFor(1);
        float x(ParticleSystem.Particle p, int i) => p.position.x - streams[i].transform.position.x;
        Assert.True(Parts(streams[0]).Max(p => p.velocity.x) > 1);
        Assert.True(Parts(streams[1]).Min(p => p.velocity.x) < -1);
        Assert.True(Parts(streams[2]).Min(p => p.velocity.y) < 0);
        Assert.True(Parts(streams[3]).Max(p => x(p, 3)) > 0.4f);
        // Rows put each new particle one step further across the width; the sweep moves the emitter.
        var placed = Parts(streams[4]).Select(p => x(p, 4)).Distinct().ToArray();
        Assert.True(placed.Length > 2 && placed.All(v => new[] { 0, 0.5f, 1, 1.5f, 2 }.Contains(v)), string.Join(" ", placed));
        var steps = Enumerable.Range(0, 6).Select(i => { Engine.Step(); return streams[5].transform.localPosition.x; }).ToArray();
        Assert.Equal(Enumerable.Range(0, 6).Select(i => (steps[0] / 0.5f + i) % 5 * 0.5f), steps);

        // The black vehicle's stream collision kills what comes within its radius (0.9 at half the health).
        Assert.True(Parts(mine).Max(p => p.position.y) > 0);
        Black.Vehicle.GetComponent<PlayerStreamCollsion>().RegisterParticleSys(mine);
        Engine.RunFor(0.6f);
        Assert.InRange(Parts(mine).Max(p => p.position.y), -0.95f, -0.75f);
        Assert.Empty(Engine.Errors);
    }

    static GameObject Box(string name, Transform parent, string layer = "Gameplay_Block_B", params Type[] types)
    {
        var go = Node(name, parent, types.Prepend(typeof(BoxCollider2D)).ToArray());
        go.layer = Layer(layer);
        return go;
    }

    [Fact]
    public void BlockersTurnTowardsAFlowingStreamAndCollisionVolumesSwitchCollisionOn()
    {
        StreamMechanic flow = null, near = null, forced = null;
        StreamBlocker blocker = null;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            flow = SceneStream(root, SchlichtColor.BLACK, new Vector3(0, -4, 0));
            blocker = Node("Blocker", root, typeof(StreamBlocker)).GetComponent<StreamBlocker>();
            blocker.transform.position = new Vector3(0, -2.8f, 0);
            Box("Block", blocker.transform, "Gameplay_Block_B", typeof(StreamBlockerBlock)).SetActive(false);
            Node("Visual", blocker.transform).SetActive(false);
            Box("Activator", blocker.transform, "Gameplay_Block_B", typeof(StreamBlockerActivator));
            blocker.CheckerPrefab = Engine.Prefab("Checker");
            blocker.CheckerPrefab.AddComponent<StreamBlockerChecker>();
            blocker.CheckerPrefab.AddComponent<BoxCollider2D>();
            blocker.CheckerPrefab.layer = Layer("Gameplay_Block_B");
            // Collision volumes: one below the black player, one forced on by its stream.
            near = SceneStream(root, SchlichtColor.BLACK, new Vector3(-3, -2, 0));
            forced = SceneStream(root, SchlichtColor.BLACK, new Vector3(6, -4, 0));
            forced.gameObject.AddComponent<ForceCollision>();
            foreach (var st in new[] { near, forced })
                Node("Volume", st.transform.GetChild(0), typeof(BoxCollider2D), typeof(ActivateCollision)).GetComponent<BoxCollider2D>().isTrigger = true;
        });
        // The stream hit the activator: the blocker turned to it and shows its block; checkers find it flowing.
        Transform block = blocker.transform.GetChild(0), activator = blocker.transform.GetChild(2);
        Assert.Equal(90, blocker.transform.eulerAngles.z, 3);
        Assert.True(block.gameObject.activeSelf && !activator.GetComponent<BoxCollider2D>().enabled);
        Assert.Same(flow.transform.GetChild(0).gameObject, blocker.CurrentlyAllowed);
        flow.PauseStream();
        // The first checker that no particle reaches resets the blocker.
        Assert.True(Engine.RunUntil(() => !blocker.CurrentlyAllowed, 150));
        Assert.True(!block.gameObject.activeSelf && activator.GetComponent<BoxCollider2D>().enabled);

        ParticleSystem.CollisionModule Near() => near.GetComponentInChildren<ParticleSystem>().collision;
        ParticleSystem.CollisionModule Forced() => forced.GetComponentInChildren<ParticleSystem>().collision;
        Assert.True(Near().enabled && Forced().enabled);
        near.transform.position = new Vector3(0, -4, 0);
        Engine.Step(2);
        Assert.False(Near().enabled);
        Assert.Equal(0, near.touchesPlay);
        forced.ResetStream();
        Assert.True(Forced().enabled);
        Assert.Empty(Engine.Errors);
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    /// <summary>A goal gate (not moving) of the given colour, as a scene object under root.</summary>
    static Gate GateNode(Transform root, SchlichtColor color, Vector3 pos)
    {
        var d = ScriptableObject.CreateInstance<GateData>();
        d.name = "Gate";
        d.Form = PlayerForm.Circle;
        d.QuadMeshMaterial = new Material((Shader)null);
        d.GateCollider = Engine.Prefab("GateCollider");
        d.GateCollider.AddComponent<CircleCollider2D>().isTrigger = true;
        d.GateCollider.AddComponent<GateTriggerControl>();
        (d.SFX_Active_Right_B, d.SFX_Active_Right_W, d.SFX_Active_Wrong_B, d.SFX_Active_Wrong_W) = (Clip("RightB"), Clip("RightW"), Clip("WrongB"), Clip("WrongW"));
        var g = Node("Gate", root, typeof(AudioSource), typeof(Gate)).GetComponent<Gate>();
        Node("Mesh", g.transform, typeof(MeshRenderer), typeof(TrailRenderer));
        g.transform.position = pos;
        (g.GateColor, g.GateModel, g.IsMovingGate) = (color, d, false);
        return g;
    }

    /// <summary>Story level with cheats on, a black and a white gate above the players and an outro.</summary>
    Gate[] StartGateLevel(Action<Transform, Gate[]> content = null)
    {
        var gates = new Gate[2];
        StartLevel(VehicleMechanic.Transfer, () => Bootstraper.Instance.CheatsEnabled = true, root =>
        {
            gates[0] = GateNode(root, SchlichtColor.BLACK, new Vector3(-3, 3, 0));
            gates[1] = GateNode(root, SchlichtColor.WHITE, new Vector3(3, 3, 0));
            var outro = ScriptableObject.CreateInstance<SelsaRio.Schlicht.Tools.SimpleTransition>();
            outro.AnimationTime = 0.5f;
            Level.GetComponent<VisualCutSceneLogic>().OutroScreen = outro;
            content?.Invoke(root, gates);
        });
        return gates;
    }

    static void Tap(KeyCode key)
    {
        Engine.Press(key);
        Engine.Step(2);
        Engine.Release(key);
        Engine.Step(2);
    }

    [Fact]
    public void BothPlayersInTheirGatesFinishTheLevelAndTheNextOneLoads()
    {
        var zones = new TriangleCollision[4];
        var gates = StartGateLevel((root, _) =>
        {
            // Zones around the black player's start, left when it goes to its gate.
            for (int i = 0; i < 4; i++)
            {
                var z = zones[i] = Node("Zone", root, typeof(BoxCollider2D), typeof(TriangleCollision)).GetComponent<TriangleCollision>();
                (z.transform.position, z.GetComponent<BoxCollider2D>().isTrigger, z.TriggerAchievement) = (new Vector3(-3, 0, 0), true, i == 0);
            }
        });
        Gate black = gates[0], white = gates[1];
        var source = black.GetComponent<AudioSource>();
        int entered = 0, left = 0;
        black.OnPlayerEnter += (g, p) => entered++;
        black.OnPlayerLeave += (g, p) => left++;
        // The black player drives the white vehicle: in the black gate it hears the wrong-gate loop until it leaves.
        Vector3 start = Black.transform.position;
        Black.transform.position = black.transform.position;
        Engine.Step(3);
        Assert.True(entered > 0 && !black.SameColoredInGate);
        Assert.True(source.isPlaying && source.loop);
        Assert.Equal("WrongB", source.clip.name);
        Black.transform.position = start;
        Engine.Step(3);
        Assert.True(left > 0 && !source.isPlaying);

        // A gate stopped and started again (as a challenge layer does) still plays its in-gate sound.
        white.gameObject.SetActive(false);
        white.gameObject.SetActive(true);
        Engine.Step(3);
        // The debug key puts both players into their gates: they play the finish, the level is saved and left.
        Tap(KeyCode.Alpha9);
        Assert.True(black.SameColoredInGate && white.SameColoredInGate);
        Assert.Equal("RightB", Assert.Single(source.PlayedOneShots).name);
        Assert.Equal("RightW", Assert.Single(white.GetComponent<AudioSource>().PlayedOneShots).name);
        Assert.False(Black.HasControl || White.HasControl);
        var save = SaveManager.Instance;
        Assert.True(save.IsStoryLevelComplete("L_01_Forest") && save.IsStoryLevelUnlocked("L_048a_T_TeamPlay"));
        Steamworks.SteamUserStats.GetAchievement("A_15_Proud_Sensei", out bool proud);
        Assert.True(proud);
        Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "L_048a_T_TeamPlay", 300));
        Assert.Contains(GameAnalyticsSDK.GameAnalytics.Events, e => e.EventId == "Complete:0:L_01_Forest");
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheLevelRunsItsIntroKeepsPlayersOnScreenResetsAfterADeathAndTakesDebugKeys()
    {
        float t0 = 0;
        GameObject activator = null;
        var gates = StartGateLevel((root, g) =>
        {
            t0 = Time.time;
            Level.InitialLevelStartDelay = 2;
            // The black gate opens on a story event; the white one moves up.
            g[0].IsStoryGate = true;
            activator = Node("GateActivator", root, typeof(GateActivator));
            activator.GetComponent<GateActivator>().LevelControl = Level.gameObject;
            activator.SetActive(false);
            var move = g[1].gameObject.AddComponent<SelsaRio.Schlicht.Movable>();
            (move.OffsetToPos, move.DelayTime, move.animationTime) = (Vector3.up, 0, 0.5f);
        });
        // The intro names the level; players get control after the start delay.
        var cut = Level.GetComponent<VisualCutSceneLogic>();
        Assert.Equal(("1", "1", "L_01_Forest"), (cut.WorldNumber.text, cut.LevelNumber.text, cut.LevelName.Key));
        Assert.InRange(Time.time - t0, 2, 2.5f);
        // The screen edges push a player back.
        Engine.Press(KeyCode.RightArrow);
        Engine.RunFor(2);
        Assert.InRange(White.transform.position.x, 8, 9);
        Engine.Release(KeyCode.RightArrow);

        Assert.False(gates[0].PlayerCollider.enabled);
        activator.SetActive(true);
        Assert.True(gates[0].PlayerCollider.enabled);
        Assert.Equal(4, gates[1].transform.position.y, 3);
        // A death resets the level: the gates are back as they started.
        var stream = Stream(SchlichtColor.WHITE, Black.transform.position - new Vector3(0, 2, 0));
        stream.StartStream();
        Assert.True(Engine.RunUntil(() => !Black.IsAlive, 120));
        stream.gameObject.SetActive(false);
        Assert.True(Engine.RunUntil(() => Black.IsAlive && Black.HasControl, 400));
        Assert.Equal(3, gates[1].transform.position.y, 3);
        Assert.True(gates[1].PlayerCollider.enabled);

        // Debug keys: a world that does not exist is refused, an existing one loads its first level.
        Tap(KeyCode.Alpha8);
        Engine.Step(5);
        Assert.Equal("L_01_Forest", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Tap(KeyCode.Alpha3);
        Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Story_W3_Intro", 100));
        Assert.Empty(Engine.Errors);
    }

    /// <summary>An activator with the given action at pos, catching streams on a box child; streams below shoot at it.</summary>
    static Activator_Object Activator(Transform parent, Vector3 pos, Type action)
    {
        var a = Node("Activator", parent, typeof(Activator_Object), action);
        a.transform.position = pos;
        Node("Blocker_Visual", a.transform, typeof(Animator));
        Box("Catcher", a.transform, "Player_Damage", typeof(StreamActivationCatcher));
        return a.GetComponent<Activator_Object>();
    }

    [Fact]
    public void ActivatorsTakeTheColoursOfIncomingStreamsAndRunTheirActions()
    {
        Activator_Object color = null, rotate = null, scale = null, dynamic = null;
        StreamMechanic black = null, white = null, white2 = null, white3 = null, white4 = null;
        Animator cage = null;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            var cageGo = Node("CageAnim", root, typeof(Animator), typeof(AudioSource), typeof(Cage_Animation));
            cage = cageGo.GetComponent<Animator>();
            cage.AddLayer("NoStream");
            cage.AddLayer("Cage");
            color = Activator(cageGo.transform, new Vector3(-7, -2.5f, 0), typeof(Action_Color));
            color.gameObject.AddComponent<SpriteRenderer>();
            black = SceneStream(root, SchlichtColor.BLACK, new Vector3(-7.2f, -4, 0), play: false);
            white = SceneStream(root, SchlichtColor.WHITE, new Vector3(-6.8f, -4, 0), play: false);
            rotate = Activator(root, new Vector3(-4.5f, -2.5f, 0), typeof(Action_Rotate));
            rotate.GetComponent<Action_Rotate>().rotationVector = Vector3.forward * 0.5f;
            white2 = SceneStream(root, SchlichtColor.WHITE, new Vector3(-4.5f, -4, 0), play: false);
            scale = Activator(root, new Vector3(0, -2.5f, 0), typeof(Action_Scale));
            var target = Node("TargetSize", scale.transform).transform;
            (target.localScale, target.localPosition) = (Vector3.one * 2, new Vector3(1, 0, 0));
            scale.GetComponent<Action_Scale>().transitionTime = 0.5f;
            white3 = SceneStream(root, SchlichtColor.WHITE, new Vector3(0, -4, 0), play: false);
            dynamic = Activator(root, new Vector3(5, -2.5f, 0), typeof(Action_ScaleDynamic));
            dynamic.GetComponent<Action_ScaleDynamic>().transitionTime = 0.5f;
            white4 = SceneStream(root, SchlichtColor.WHITE, new Vector3(5, -4, 0), play: false);
        });
        var visual = color.transform.Find("Blocker_Visual").GetComponent<Animator>();
        var sprite = color.GetComponent<SpriteRenderer>();
        (Activator_STATE, int, SchlichtColor) State() => (color._state, visual.GetInteger("ColorState"), color.fillColor);
        black.StartStream();
        Assert.True(Engine.RunUntil(() => color._state == Activator_STATE.black_Income, 60));
        Assert.Equal((Activator_STATE.black_Income, 0, SchlichtColor.BLACK), State());
        Assert.Equal(Color.green, sprite.color);
        white.StartStream();
        Assert.True(Engine.RunUntil(() => color._state == Activator_STATE.both_Income, 60));
        Assert.Equal((Activator_STATE.both_Income, 2, SchlichtColor.BLACK), State());
        black.PauseStream();
        Assert.True(Engine.RunUntil(() => color._state == Activator_STATE.white_Income, 60));
        Assert.Equal((Activator_STATE.white_Income, 1, SchlichtColor.WHITE), State());
        // Without streams the action stops, and the cage blends to its no-stream layer, then transforms.
        white.PauseStream();
        Assert.True(Engine.RunUntil(() => color._state == Activator_STATE.no_Income, 60));
        Assert.Equal(Color.red, sprite.color);
        Engine.Step();
        Assert.True(cage.GetBool("NoStream"));
        Assert.Equal((1f, 0f), (cage.GetLayerWeight(cage.GetLayerIndex("NoStream")), cage.GetLayerWeight(cage.GetLayerIndex("Cage"))));
        Assert.False(cage.GetBool("Transform"));
        Engine.RunFor(0.5f);
        Assert.True(cage.GetBool("Transform") && !cage.GetBool("NoStream"));

        // Rotation, scale to the target child and a scale by the number of streams, while streams come in.
        foreach (var st in new[] { white2, white3, white4 }) st.StartStream();
        Engine.RunFor(1);
        float z = rotate.transform.eulerAngles.z;
        Assert.True(z > 0);
        Assert.Equal((Vector3.one * 2, new Vector3(1, -2.5f, 0)), (scale.transform.localScale, scale.transform.position));
        Near(Vector3.one * 2.7f, dynamic.transform.localScale);
        // Paused, the activator keeps its streams though no particle moves.
        Level.OnPause(true);
        Engine.RunFor(1);
        Assert.Equal(Activator_STATE.white_Income, rotate._state);
        Level.OnPause(false);
        foreach (var st in new[] { white2, white3, white4 }) st.PauseStream();
        Engine.RunFor(2);
        z = rotate.transform.eulerAngles.z;
        Engine.Step(5);
        Assert.Equal(z, rotate.transform.eulerAngles.z);
        Assert.Equal((Vector3.one, new Vector3(0, -2.5f, 0)), (scale.transform.localScale, scale.transform.position));
        Near(Vector3.one * 0.9f, dynamic.transform.localScale);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AFusionFedAndLeftByItsStreamsStopsThemAllAndLeadsOn()
    {
        Action_Fusion fusion = null;
        Activator_Object reflect = null, teleport = null;
        StreamMechanic feed = null, other = null, toReflect = null, toTeleport = null;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            fusion = Activator(root, new Vector3(-6, -2.5f, 0), typeof(Action_Fusion)).GetComponent<Action_Fusion>();
            fusion.colorBlob = Node("Blob", root, typeof(MeshRenderer));
            fusion.WorldOverText = Node("WorldOver", root);
            fusion.WorldOverText.SetActive(false);
            feed = SceneStream(root, SchlichtColor.BLACK, new Vector3(-6, -4, 0));
            other = SceneStream(root, SchlichtColor.WHITE, new Vector3(6, 3, 0));
            fusion.allStreams = new[] { feed, other };
            reflect = Activator(root, new Vector3(0, -2.5f, 0), typeof(Action_Reflect));
            toReflect = SceneStream(root, SchlichtColor.BLACK, new Vector3(0, -4, 0));
            teleport = Activator(root, new Vector3(6, -2.5f, 0), typeof(Action_Hit_Teleport));
            teleport.GetComponent<Action_Hit_Teleport>().exit = Node("Exit", root).transform;
            toTeleport = SceneStream(root, SchlichtColor.WHITE, new Vector3(6, -4, 0));
        });
        Assert.Equal(Activator_STATE.black_Income, fusion.GetComponent<Activator_Object>()._state);
        Assert.True(reflect._state == Activator_STATE.black_Income && teleport._state == Activator_STATE.white_Income);
        // The streams leave: the fusion stops every stream and shows the world's end; reflection and teleport end.
        foreach (var st in new[] { feed, toReflect, toTeleport }) st.PauseStream();
        Assert.True(Engine.RunUntil(() => fusion.WorldOverText.activeSelf, 60));
        float left = Time.time;
        Assert.False(other.CurrentlyPlay);
        var blob = fusion.colorBlob.GetComponent<MeshRenderer>().material;
        Assert.Equal(5, blob.GetFloat("_WaveHeight"));
        Engine.RunFor(2.1f);
        Assert.Equal(30, blob.GetFloat("_MaskSpeedV"));
        Assert.True(reflect._state == Activator_STATE.no_Income && teleport._state == Activator_STATE.no_Income);
        Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "L_048a_T_TeamPlay", 300));
        Assert.InRange(Time.time - left, 6, 6.2f);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>The NPC vehicle prefab with the children VehicleControl and the creator look up, and its data.</summary>
    static GameObject NpcPrefab(out VehicleData data)
    {
        var n = Engine.Prefab("NPC");
        n.AddComponent<Rigidbody2D>().gravityScale = 0;
        n.AddComponent<AudioSource>();
        n.AddComponent<NPC_VehicleControl>();
        Node("Vehicle_Model", n.transform, typeof(MeshRenderer), typeof(MeshFilter));
        Node("pt_deathchroma", Node("Damage", Node("Visual_Feedback", n.transform).transform, typeof(ParticleSystem)).transform, typeof(ParticleSystem));
        var core = Node("Core", n.transform, typeof(SpriteRenderer), typeof(NPCCore)).GetComponent<NPCCore>();
        (core.Core, core.Col) = (new[] { new Sprite(), new Sprite() }, new[] { Color.black, Color.white });
        data = ScriptableObject.CreateInstance<VehicleData>();
        data.name = "NPC";
        data.VehicleCollider = Engine.Prefab("NPCCollider");
        data.VehicleCollider.AddComponent<CircleCollider2D>();
        data.AlifeTransition = ScriptableObject.CreateInstance<SelsaRio.Schlicht.Tools.SimpleTransition>();
        data.SFX_Death = Clip("Death");
        return n;
    }

    [Fact]
    public void NpcsAreSpawnedInIntervalsSteerToTheirTargetFleeAreStunnedAndReplacedWhenDead()
    {
        NPC_Creator creator = null;
        NPC_Movement movement = null;
        Transform target = null, fear = null;
        float t0 = 0;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            t0 = Time.time;
            var go = Node("Creator", root, typeof(NPC_Movement), typeof(NPC_Creator));
            go.transform.position = new Vector3(0, -3, 0);
            creator = go.GetComponent<NPC_Creator>();
            creator.NPC_Prefab = NpcPrefab(out creator.VehicleModel);
            (creator.creationInterval, creator.maxNumberOfAgents, creator.canRestartAfterDeath, creator.randomHealthVariance) = (1.5f, 2, true, 0);
            // One NPC is placed in the scene already.
            var placed = Object.Instantiate(creator.NPC_Prefab, go.transform).GetComponent<NPC_VehicleControl>();
            placed.VehicleModel = creator.VehicleModel;
            placed.transform.localPosition = new Vector3(1, 0, 0);
            movement = placed.movementCoordinator = go.GetComponent<NPC_Movement>();
            target = Node("Target", root).transform;
            target.position = new Vector3(0, -1, 0);
            fear = Node("Fear", root).transform;
            fear.position = new Vector3(8, -3, 0);
            (movement.targetObject, movement.useRandomTargetOffset, movement.RandomDelayFromTo) = (target, true, new Vector2(1, 1));
            (movement.Fear, movement.fearObject, movement.RandomFearRange, movement.RandomStun) = (true, fear.gameObject, new Vector2(2, 2), new Vector2(1, 1));
        });
        // The placed NPC waits its delay and steers to the target; the creator adds one NPC per interval.
        Assert.Single(movement.MyNpcs);
        Assert.True(movement.started);
        // Paused near the target, it waits its delay again before it goes on.
        Assert.True(Engine.RunUntil(() => !movement.started, 200));
        float paused = Time.time;
        Assert.True(Engine.RunUntil(() => movement.started, 200));
        Assert.InRange(Time.time - paused, 0.99f, 1.1f);
        Assert.Equal(2, movement.MyNpcs.Count);
        Assert.True(Engine.RunUntil(() => movement.MyNpcs.Count > 2, 200));
        Assert.InRange(Time.time - t0, 2.95f, 3.1f);
        movement.pauseDistance = 0;
        Engine.RunFor(1.6f);
        Assert.Equal(3, movement.MyNpcs.Count);
        Assert.Equal(3, movement.targetRandomOffset.Count);

        // A fear object close to the first NPC drives them all away from it.
        var n0 = movement.MyNpcs[0];
        fear.position = n0.transform.position + Vector3.right;
        float vx = n0.VehicleRigid.velocity.x;
        Engine.Step(20);
        Assert.True(n0.VehicleRigid.velocity.x < vx - 1);
        fear.position = new Vector3(8, -3, 0);
        // A moving player bumping into an NPC stuns them: no steering while stunned.
        var n1 = movement.MyNpcs[1];
        Engine.Press(KeyCode.D);
        Engine.Step(20);
        n1.transform.position = Black.transform.position + new Vector3(0.5f, 0, 0);
        n1.VehicleRigid.velocity = Vector2.zero;
        Engine.Step(1);
        Engine.Release(KeyCode.D);
        Assert.True(movement._isStunned);
        var v = movement.MyNpcs.Select(n => n.VehicleRigid.velocity).ToArray();
        Engine.Step(10);
        Assert.Equal(v, movement.MyNpcs.Select(n => n.VehicleRigid.velocity));

        // An NPC killed in a death zone: its core goes out, it leaves the coordinator with its offset,
        // and the creator makes one new NPC after an interval.
        var die = Node("Die", null, typeof(BoxCollider2D), typeof(NPCDieOnCol));
        (die.GetComponent<BoxCollider2D>().isTrigger, die.GetComponent<NPCDieOnCol>().Death, die.transform.position) = (true, Engine.Prefab("Death"), new Vector3(7, 3, 0));
        var offsets = movement.targetRandomOffset.ToList();
        n1.transform.position = die.transform.position;
        Engine.Step(2);
        Assert.False(n1.IsAlive || n1.GetComponentInChildren<SpriteRenderer>().enabled);
        offsets.RemoveAt(1);
        Assert.Equal(offsets, movement.targetRandomOffset);
        Assert.Equal(2, movement.MyNpcs.Count);
        Assert.NotNull(GameObject.Find("Death(Clone)"));
        Engine.RunFor(0.6f);
        Assert.False(n1);
        Assert.True(Engine.RunUntil(() => movement.MyNpcs.Count == 3, 200));
        Engine.RunFor(3.2f);
        Assert.Equal(3, movement.MyNpcs.Count);
        Assert.Empty(Engine.Errors);
    }

    static T Add<T>(string name, Transform parent, params Type[] more) where T : Component =>
        Node(name, parent, more.Prepend(typeof(T)).ToArray()).GetComponent<T>();

    [Fact]
    public void SetPiecesRunOnTheirOwnByAnimationEventsAndOnStreams()
    {
        StreamStartSpeedUp speedUp = null;
        BGSwapper swapper = null;
        Animator anim = null, boss = null;
        Rotator rotator = null;
        ParticleDeactivator group = null;
        AnimStreamManager manager = null;
        LayerAnimControl layers = null;
        UnityEngine.UI.Text number = null;
        GameObject temporary = null;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            speedUp = Add<StreamStartSpeedUp>("SpeedUp", root);
            for (int i = 1; i <= 2; i++) { var m = Add<ParticleSystem>("pt", speedUp.transform).main; m.simulationSpeed = i; }
            speedUp.SpeedUpPeriod = 2;
            swapper = Add<BGSwapper>("BG", root);
            swapper.BG = Enumerable.Range(0, 3).Select(i => Node("bg" + i, root)).ToArray();
            (swapper.startDelay, swapper.waitDelay, swapper.DisableOnNext) = (2, 0.5f, true);
            anim = Add<Animator>("Anim", root, typeof(AnimSetBool), typeof(AnimParameter), typeof(ChooseDummyGateAnim), typeof(LayerAnimControl));
            (anim.GetComponent<AnimSetBool>().ParameterName, anim.GetComponent<AnimSetBool>().Value) = ("Open", true);
            (anim.GetComponent<AnimParameter>().Parameter, anim.GetComponent<AnimParameter>().Value) = ("Stage", 4);
            (anim.GetComponent<ChooseDummyGateAnim>().Name, anim.GetComponent<ChooseDummyGateAnim>().Active) = (new[] { "W", "B" }, new[] { false, true });
            layers = anim.GetComponent<LayerAnimControl>();
            (layers.WhiteParameter, layers.WhiteIndex, layers.BlackParameter, layers.BlackIndex) = ("White", new[] { 5, 6 }, "Black", new[] { 7, 8 });
            boss = Add<Animator>("BossCamera", root, typeof(Camera), typeof(ChangeAnimParameter));
            boss.tag = "MainCamera";
            rotator = Add<Rotator>("Rotator", root);
            (rotator.RotationTo, rotator.MoveTo, rotator.AnimationTime) = (new Vector3(0, 0, 3), new Vector3(2, 2, 0), 2);
            group = Add<ParticleDeactivator>("StreamGroup", root);
            var life = Add<ParticleSystem>("pt", group.transform).main;
            life.startLifetime = new ParticleSystem.MinMaxCurve(100);
            manager = Add<AnimStreamManager>("StreamManager", root);
            manager.Streams = new[] { group.gameObject };
            var texts = Add<TextCutscenes>("TextCutscenes", root);
            foreach (var n in new[] { "text_worldname", "text_levelname", "text_levelnumber" }) number = Add<UnityEngine.UI.Text>(n, root);
            var temp = Add<Utils.Behaviours.DestroyWithDelay>("Temporary", root);
            (temporary, temp.Delay) = (temp.gameObject, 1.5f);
        });
        float Speed(int i) => speedUp.transform.GetChild(i).GetComponent<ParticleSystem>().main.simulationSpeed;
        bool[] Shown() => swapper.BG.Select(b => b.activeSelf).ToArray();
        var fader = GameObject.Find("GrayCircleFader").GetComponent<Renderer>().material;
        // Set on start: the animator values, streams sped up, backgrounds hidden, titles fading.
        Assert.Equal((true, 4, false, true), (anim.GetBool("Open"), anim.GetInteger("Stage"), anim.GetBool("W"), anim.GetBool("B")));
        Assert.Equal((90f, 90f), (Speed(0), Speed(1)));
        Assert.Equal(new[] { false, false, false }, Shown());
        Assert.True(number.color.a < 1 && fader.GetFloat("_Opacity") < 1);
        Assert.True(rotator.transform.position.x is > 0 and < 2);
        Assert.True(temporary);
        float z = rotator.transform.eulerAngles.z;
        // Speed 5 degrees a physics step (50 a second) about the normalized axis.
        Engine.Step(6);
        Assert.InRange((rotator.transform.eulerAngles.z - z + 360) % 360, 19.9f, 30.1f);
        Engine.RunFor(1);
        Assert.Equal((1f, 2f), (Speed(0), Speed(1)));
        Assert.Equal(new[] { true, false, false }, Shown());
        Assert.Equal(new Vector3(2, 2, 0), rotator.transform.position);
        Assert.False(temporary);
        Engine.RunFor(0.5f);
        Assert.Equal(new[] { false, true, false }, Shown());
        Engine.RunFor(4);
        Assert.Equal(new[] { false, false, true }, Shown());
        Assert.True(number.color.a <= 0);
        float opacity = fader.GetFloat("_Opacity");
        Engine.Step(3);
        Assert.Equal(opacity, fader.GetFloat("_Opacity"));
        // Animation events: stream groups off and on, the boss level, the layer stages, their pause.
        var pt = group.GetComponentInChildren<ParticleSystem>();
        manager.DeactivateStream(0);
        int count = pt.particleCount;
        Engine.Step(30);
        Assert.Equal(count, pt.particleCount);
        manager.ActivateStream(0);
        Engine.Step(30);
        Assert.True(pt.particleCount > count);
        boss.GetComponent<ChangeAnimParameter>().ChangeLevel(3);
        Assert.Equal(3, boss.GetInteger("BossLevel"));
        layers.UpdateLayerAnimation(1, 0);
        Assert.Equal((6, 7), (anim.GetInteger("White"), anim.GetInteger("Black")));
        layers.PauseLayerAnimation(true);
        Assert.False(anim.enabled);

        Assert.Empty(Engine.Errors);
    }

    static T Zone<T>(Transform root, Vector3 pos, params Type[] more) where T : Component
    {
        var z = Add<T>("Zone", root, more.Prepend(typeof(BoxCollider2D)).ToArray());
        (z.transform.position, z.transform.localScale, z.GetComponent<BoxCollider2D>().isTrigger) = (pos, Vector3.one * 2, true);
        return z;
    }

    [Fact]
    public void SetPiecesReactToPlayersAndTheirInput()
    {
        AnimPlayerColTrigger stage = null;
        NPCDeathCounter cage = null;
        DistanceVal distance = null;
        SetAsPlayerChild child = null;
        AnimSetFloat mix = null;
        LookToDirection look = null;
        AnimInt count = null;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            stage = Zone<AnimPlayerColTrigger>(root, new Vector3(-3, 0, 0), typeof(AnimPlayerColTriggerPlus), typeof(Animator));
            (stage.Anim, stage.AnimParameter, stage.AnimDelay) = (stage.GetComponent<Animator>(), "Stage", 0.5f);
            var plus = stage.GetComponent<AnimPlayerColTriggerPlus>();
            (plus.Anim, plus.AnimParameter, plus.AnimDelay) = (new[] { stage.Anim }, "Plus", 1);
            cage = Zone<NPCDeathCounter>(root, new Vector3(3, 0, 0), typeof(Animator));
            (cage.HubAnim, cage.PlayerCanHit) = (cage.GetComponent<Animator>(), true);
            Add<SetPlayerHitAnimTrue>("Rearm", root).Cage = new[] { cage.gameObject };
            distance = Add<DistanceVal>("Distance", root, typeof(MeshRenderer));
            (distance.Black, distance.White) = (Black.transform, White.transform);
            child = Add<SetAsPlayerChild>("Child", root);
            child.parent = Black.gameObject;
            mix = Add<AnimSetFloat>("Mix", root, typeof(Animator));
            (mix.anim, mix.floatParameter, mix.nameParameter) = (mix.GetComponent<Animator>(), 0.5f, "Mix");
            look = Add<LookToDirection>("Look", root);
            count = Add<AnimInt>("Count", root, typeof(Animator));
            count.Parameter = "Count";
            Add<Utils.Behaviours.ApplicationQuitController>("Quit", root);
        });
        // Staying in the zone steps the stages on after each delay; the cage counts one player hit until re-armed.
        int stages = stage.Anim.GetInteger("Stage"), plusStages = stage.Anim.GetInteger("Plus");
        Engine.RunFor(1);
        Assert.Equal((stages + 2, plusStages + 1), (stage.Anim.GetInteger("Stage"), stage.Anim.GetInteger("Plus")));
        void Bump() { White.transform.position += Vector3.up * 3; Engine.Step(3); White.transform.position -= Vector3.up * 3; Engine.Step(3); }
        Assert.Equal(1, cage.HubAnim.GetInteger("PlayerHits"));
        Bump();
        Assert.Equal(1, cage.PlayerHits);
        GameObject.Find("Rearm").GetComponent<SetPlayerHitAnimTrue>().SetPlayerHitOnTrue();
        Bump();
        Assert.Equal(2, cage.HubAnim.GetInteger("PlayerHits"));
        // Distances to the players less the object's reach (1 + 1.5) go to the shader; the child rides the vehicle.
        var m = distance.GetComponent<Renderer>().material;
        Assert.Equal((0.5f, 0.5f), (m.GetFloat("_Scale1"), m.GetFloat("_Scale2")));
        Assert.Equal((Black.Vehicle.transform, Vector3.zero), (child.transform.parent, child.transform.localPosition));
        // Transfers by player 0 lower the float, by player 1 raise it; the look follows the stick.
        Hold(10, KeyCode.Q);
        Assert.Equal(0.39f, mix.anim.GetFloat("Mix"), 3);
        Hold(10, KeyCode.RightShift);
        Assert.Equal(0.5f, mix.anim.GetFloat("Mix"), 3);
        Hold(30, KeyCode.D);
        Assert.True(look.transform.forward.x > 0.9f);
        Hold(2, KeyCode.Space);
        Assert.Equal(1, count.GetComponent<Animator>().GetInteger("Count"));
        Hold(2, KeyCode.Escape);
        Assert.True(Engine.QuitRequested);
        Assert.Empty(Engine.Errors);
    }

    static void Hold(int frames, KeyCode key)
    {
        Engine.Press(key);
        Engine.Step(frames);
        Engine.Release(key);
        Engine.Step(2);
    }

    [Fact]
    public void SetPiecesReactToNpcs()
    {
        NPC_Movement movement = null;
        AnimPlayerNPCCol a = null, b = null;
        NPCStayAnimTimer stay = null;
        NPCDeathCounter cage = null;
        CircleInstantiate circle = null;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            var creator = Add<NPC_Creator>("Creator", root, typeof(NPC_Movement));
            creator.NPC_Prefab = NpcPrefab(out creator.VehicleModel);
            creator.NPC_Prefab.tag = "NPC";
            creator.NPC_Prefab.AddComponent<ScaleNPCChild>().ChildScale = 0.4f;
            (creator.creationInterval, creator.maxNumberOfAgents) = (0.5f, 1);
            movement = creator.GetComponent<NPC_Movement>();
            var story = Add<Animator>("Story", root, typeof(AnimStoryActivator));
            a = Zone<AnimPlayerNPCCol>(root, new Vector3(-6, 3, 0), typeof(AudioSource));
            b = Zone<AnimPlayerNPCCol>(root, new Vector3(-6, -3, 0));
            a.Force = a.GetComponent<AudioSource>();
            a.Force.clip = Clip("Force");
            foreach (var (z, other) in new[] { (a, b), (b, a) }) (z.Anim, z.Parameter, z.otherStoryCollider) = (new[] { story }, "Story", other.gameObject);
            story.GetComponent<AnimStoryActivator>().StoryCollider = new[] { a.gameObject, b.gameObject };
            stay = Zone<NPCStayAnimTimer>(root, new Vector3(0, 3, 0), typeof(Animator));
            (stay.StayNPC, stay.delay, stay.Anim, stay.ParameterName) = (creator.gameObject, 0.5f, stay.GetComponent<Animator>(), "Stayed");
            cage = Zone<NPCDeathCounter>(root, new Vector3(6, 3, 0), typeof(Animator), typeof(SetHitAnimFalse));
            cage.HubAnim = cage.GetComponent<Animator>();
            var destroy = Add<DestroyNPCOnCol>("Destroy", root, typeof(BoxCollider2D));
            (destroy.transform.position, destroy.Death) = (new Vector3(6, -3, 0), Engine.Prefab("Death"));
            circle = Add<CircleInstantiate>("Circle", root);
            circle.transform.position = new Vector3(0, -3, 0);
            var shape = Engine.Prefab("Shape");
            Node("0", shape.transform);
            Node("1", shape.transform);
            circle.prefab_triangle = circle.prefab_square = circle.prefab_circle = new[] { shape, shape };
            (circle.rings, circle.numberOfObjects, circle.radius, circle.NPC) = (2, new[] { 2, 3 }, new[] { 1f, 2 }, new GameObject[5]);
            Add<AnimNPCRing>("Rings", root).Object = new[] { circle.gameObject };
        });
        // The core takes a sprite and the creator's colour; the model child keeps its scale.
        var npc = movement.MyNpcs.Single();
        var core = npc.GetComponentInChildren<SpriteRenderer>();
        Assert.True(core.color == Color.black && npc.GetComponentInChildren<NPCCore>().Core.Contains(core.sprite));
        Assert.Equal(new Vector3(0.4f, 0.4f, 1), npc.transform.Find("Vehicle_Model").localScale);
        void Put(Vector3 at) { npc.transform.position = at; Engine.Step(3); }
        // The story colliders count an NPC only when armed, then disarm both.
        Put(a.transform.position);
        Put(Vector3.zero);
        Assert.Equal(0, a.Anim[0].GetInteger("Story"));
        GameObject.Find("Story").GetComponent<AnimStoryActivator>().ActivateStoryCollider();
        Put(a.transform.position);
        Assert.True(a.Force.isPlaying && !a.ActivateCollision && !b.ActivateCollision);
        Put(b.transform.position);
        Assert.Equal(1, a.Anim[0].GetInteger("Story"));
        Put(stay.transform.position);
        Assert.False(stay.Anim.GetBool("Stayed"));
        Engine.RunFor(0.5f);
        Assert.True(stay.Anim.GetBool("Stayed"));
        // Each of the NPC's colliders counts as a hit on the cage; an animation event clears the hit.
        Put(cage.transform.position);
        Assert.True(cage.HubAnim.GetBool("Hit"));
        Assert.Equal((4, 4), (cage.Hits, cage.HubAnim.GetInteger("Hits")));
        cage.GetComponent<SetHitAnimFalse>().SetHitOnFalse();
        Assert.False(cage.HubAnim.GetBool("Hit"));
        // Destroyed on contact, the NPC leaves a death effect; the coordinator drops it with its offset.
        Put(new Vector3(6, -3, 0));
        Assert.False(npc);
        Assert.NotNull(GameObject.Find("Death(Clone)"));
        movement.targetObject = circle.transform;
        Engine.Step(3);
        Assert.Equal((0, 0), (movement.MyNpcs.Count, movement.targetRandomOffset.Count));

        // Rings laid out at start, and again by the ring animation with the rings in reverse.
        float R(int i) => (circle.NPC[i].transform.position - circle.transform.position).magnitude;
        Assert.Equal(new[] { 1f, 1, 2, 2, 2 }, Enumerable.Range(0, 5).Select(i => (float)Math.Round(R(i), 3)));
        GameObject.Find("Rings").GetComponent<AnimNPCRing>().AnimRing(2);
        Assert.Equal(new[] { 2f, 2, 2, 1, 1 }, Enumerable.Range(0, 5).Select(i => (float)Math.Round(R(i), 3)));
        Assert.Empty(Engine.Errors);
    }
}
