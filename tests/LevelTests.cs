/*
 * Builds small story levels from scene objects and checks how streams, blockers, gates,
 * activators, NPCs and set pieces behave as the engine steps time. Each test passes StartLevel a
 * content callback that adds objects under a root and stores them in locals. The test then reads
 * positions, particle counts, animator parameters, saves and the active scene, with Black and
 * White as the level's two players. Helpers build the recurring pieces: SceneStream a colliding
 * stream, Box and Zone colliders, GateNode a gate with its data, Activator an activator with a
 * catcher, and NpcPrefab an NPC. Every test ends by asserting no engine errors.
 */
using System;
using System.Linq;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Level.Activators;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Mechanics.Level;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Settings;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>PlayerLevelTest's story level with streams, gates, activators, NPCs and set pieces in it.</summary>
public class LevelTests : PlayerLevelTest
{
    /// <summary>
    /// Builds the node through Node with T listed first, followed by any extra component types, and
    /// returns its T.
    /// </summary>
    static T Add<T>(string name, Transform parent, params Type[] more) where T : Component =>
        Node(name, parent, more.Prepend(typeof(T)).ToArray()).GetComponent<T>();
    const SchlichtColor BLACK = SchlichtColor.BLACK, WHITE = SchlichtColor.WHITE;
    static Vector3 V(float x, float y) => new Vector3(x, y, 0);
    /// <summary>
    /// Runs frames until the condition holds and fails the test if the frame limit runs out first.
    /// </summary>
    static void Until(Func<bool> done, int frames) => Assert.True(Engine.RunUntil(done, frames));
    static int Layer(string name) => LayerMask.NameToLayer(name);
    /// <summary>
    /// The bits a white stream is expected to collide with: the white block layer and the player
    /// damage layer.
    /// </summary>
    static int WhiteMask => 1 << Layer("Gameplay_Block_W") | 1 << Layer("Player_Damage");
    static string Active => SceneManager.GetActiveScene().name;
    static AudioClip Clip(string name) => new AudioClip { name = name };
    /// <summary>
    /// Passes when the two vectors lie within 1e-3 of each other, and prints both on failure.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);
    /// <summary>
    /// Sized by particleCount, so GetParticles fills the array with exactly the live particles.
    /// </summary>
    static ParticleSystem.Particle[] Parts(ParticleSystem ps)
    {
        var a = new ParticleSystem.Particle[ps.particleCount];
        ps.GetParticles(a);
        return a;
    }

    /// <summary>
    /// Holds the key for the given frames, then releases it and steps two more frames so the
    /// release is also seen.
    /// </summary>
    static void Hold(int frames, KeyCode key)
    {
        Engine.Press(key);
        Engine.Step(frames);
        Engine.Release(key);
        Engine.Step(2);
    }

    /// <summary>A stream shooting up from pos: one colliding world-space particle system.</summary>
    static StreamMechanic SceneStream(Transform root, SchlichtColor color, Vector3 pos, float life = 0.5f, bool play = true)
    {
        var m = Add<StreamMechanic>("Stream", root);
        (m.transform.position, m.StreamColor, m.WhiteColor) = (pos, color, Color.red);
        var ps = Add<ParticleSystem>("Stream_Thin_Mid", m.transform);
        // The child starts on the neutral stream layer. The stream is expected to move it to a
        // coloured layer and set its collision mask.
        ps.gameObject.layer = Layer("Gameplay_Stream");
        var c = ps.collision;
        c.enabled = true;
        var main = ps.main;
        (main.simulationSpace, main.startLifetime, main.playOnAwake) = (ParticleSystemSimulationSpace.World, new ParticleSystem.MinMaxCurve(life), play);
        return m;
    }

    static GameObject Box(string name, Transform parent, string layer, params Type[] types)
    {
        var go = Node(name, parent, types.Prepend(typeof(BoxCollider2D)).ToArray());
        go.layer = Layer(layer);
        return go;
    }

    /// <summary>
    /// A 2 × 2 trigger box at pos carrying T and any extra types. The root may be null, as for the
    /// death zone made after the level starts.
    /// </summary>
    static T Zone<T>(Transform root, Vector3 pos, params Type[] more) where T : Component
    {
        var z = Add<T>("Zone", root, more.Prepend(typeof(BoxCollider2D)).ToArray());
        (z.transform.position, z.transform.localScale, z.GetComponent<BoxCollider2D>().isTrigger) = (pos, Vector3.one * 2, true);
        return z;
    }

    [Fact]
    public void StreamsWaitTheirOwnDelaysEmitInCyclesFreezeWithThePauseAndReset()
    {
        StreamMechanic s = null, plain = null;
        float t0 = 0;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            // Taken while the content is built, so every delay below is measured from level
            // creation.
            t0 = Time.time;
            s = SceneStream(root, WHITE, V(0, -4));
            s.EmissionTimingOn = s.RotationOn = s.MovementTweenOn = true;
            (s.StartEmissionDelay, s.EmissionTime, s.PauseTime, s.LoopsBeforeQuit) = (3, 1, 1, 1);
            (s.StartRotationDelay, s.RotationAxis) = (2, new Vector3(0, 0, 2));
            (s.StartMovementDelay, s.MovementTime, s.OffsetToPos) = (2.5f, 1, V(2, 0));
            // The black stream has no timing and a five-second life, so it keeps many particles
            // alive.
            plain = SceneStream(root, BLACK, V(6, -4), 5);
        });
        var ps = s.GetComponentInChildren<ParticleSystem>();
        // Being white, the stream must be on the white stream layer, collide with WhiteMask and
        // start red.
        Assert.Equal((Layer("Gameplay_Stream_W"), WhiteMask, Color.red), (ps.gameObject.layer, ps.collision.collidesWith.value, ps.main.startColor.color));
        // Turn, move and emission each wait their own start delay.
        Until(() => s.transform.eulerAngles.z > 0, 200);
        Assert.InRange(Time.time - t0, 2f, 2.1f);
        Until(() => s.transform.position.x > 0, 200);
        Assert.InRange(Time.time - t0, 2.5f, 2.6f);
        Until(() => ps.particleCount > 0, 200);
        Assert.InRange(Time.time - t0, 3f, 3.2f);
        // The pause menu's call freezes particles, turn, move and the emission clock.
        Level.OnPause(true);
        // The expected tuple ends in 0, so the same comparison also checks that the simulation
        // speed dropped to zero during the pause.
        var frozen = (s.transform.eulerAngles.z, s.transform.position.x, ps.particleCount, 0f);
        Engine.RunFor(1);
        Assert.Equal(frozen, (s.transform.eulerAngles.z, s.transform.position.x, ps.particleCount, ps.main.simulationSpeed));
        Level.OnPause(false);
        // One second of emission, one of pause, then the second and last cycle.
        Until(() => ps.particleCount == 0, 150);
        // The one-second pause shifted the emission clock. Emission from 3 s ends near 5 s, its
        // last 0.5 s particles are gone near 5.5 s, and after the 1 s pause the next cycle starts
        // near 6 s.
        Assert.InRange(Time.time - t0, 5.3f, 5.7f);
        Until(() => ps.particleCount > 0, 150);
        Assert.InRange(Time.time - t0, 6f, 6.2f);
        Engine.RunFor(3);
        // Three more seconds outlast the final cycle, and nothing is emitted after it.
        Assert.Equal(0, ps.particleCount);
        // A reset (the challenge menu's) puts the stream back where it started.
        s.ResetStream();
        Assert.Equal((0f, 0f), (s.transform.eulerAngles.z, s.transform.position.x));
        // Started again as a layer stream that turns and moves without timing, it emits at once.
        s.EmissionTimingOn = false;
        s.InitForLayerStream(WHITE);
        s.StartStream();
        Engine.Step(10);
        Assert.True(ps.particleCount > 0);

        // Untimed, a stream plays from the start; paused it keeps its particles, killed they end.
        var pp = plain.GetComponentInChildren<ParticleSystem>();
        Assert.Equal(Layer("Gameplay_Stream_B"), pp.gameObject.layer);
        plain.PauseStream();
        // Untimed since the start with a five-second life, the stream still holds more than 20
        // particles after pausing. KillAllParticles then clears them within 0.5 s.
        Assert.True(pp.particleCount > 20);
        plain.KillAllParticles();
        Engine.RunFor(0.5f);
        Assert.Equal(0, pp.particleCount);
        // Taken for a sequence (as a pooled stream is), it moves and takes the new colour's layers.
        plain.InitForSequenceStream(new SelsaRio.Schlicht.Mechanics.Challenges.StreamInfo { XPos = 3, Color = WHITE }, false);
        plain.StartStream();
        Engine.Step(10);
        // The stream is expected at x 3, with the white layer and mask taken over from the new
        // colour.
        Assert.Equal((3f, Layer("Gameplay_Stream_W"), WhiteMask), (plain.transform.position.x, pp.gameObject.layer, pp.collision.collidesWith.value));
        Assert.True(pp.particleCount > 0);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ParticlesAreBentKilledAndSpreadOnTheirWay()
    {
        var streams = new ParticleSystem[7];
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            for (int i = 0; i < 7; i++)
                streams[i] = SceneStream(root, BLACK, i < 6 ? V(-7.5f + 2.5f * i, -4) : V(-3, -2)).GetComponentInChildren<ParticleSystem>(true);
            var m = Enumerable.Range(0, 4).Select(i => Add<ParticleManipulator>("Manipulator", root)).ToArray();
            for (int i = 0; i < 4; i++)
            {
                (m[i].transform.position, m[i].Strength) = (streams[i].transform.position + V(0.5f, 1.5f), 20);
                m[i].ParticleSystems.Add(streams[i]);
            }
            // Four modes, each updated at a different point: attract in Update, deflect in
            // LateUpdate, bounce in FixedUpdate and suck-in in Update.
            m[0].Attract = m[0].InUpdate = m[1].Deflect = m[1].InLateUpdate = m[2].BounceOff = m[2].InFixedUpdate = m[3].SuckIn = m[3].InUpdate = true;
            var p = streams.Skip(4).Take(2).Select(st => st.gameObject.AddComponent<StreamPositioner>()).ToArray();
            (p[0].UseParticleRows, p[0].Width, p[0].Steps, p[1].Width, p[1].Steps) = (true, 2, 4, 2, 4);
            // Added to the prefab, so the black vehicle built from it already carries the
            // collision component.
            Black.Prefab_Vehicle.AddComponent<PlayerStreamCollsion>();
        });
        Engine.RunFor(1);
        float x(ParticleSystem.Particle p, int i) => p.position.x - streams[i].transform.position.x;
        // Attract pushes particles rightward, deflect leftward, bounce sends some downward, and
        // suck-in pulls them more than 0.4 to the right of their stream.
        Assert.True(Parts(streams[0]).Max(p => p.velocity.x) > 1);
        Assert.True(Parts(streams[1]).Min(p => p.velocity.x) < -1);
        Assert.True(Parts(streams[2]).Min(p => p.velocity.y) < 0);
        Assert.True(Parts(streams[3]).Max(p => x(p, 3)) > 0.4f);
        // Rows put each new particle a step further across; the sweep moves the emitter.
        var placed = Parts(streams[4]).Select(p => x(p, 4)).Distinct().ToArray();
        Assert.True(placed.Length > 2 && placed.All(v => new[] { 0, 0.5f, 1, 1.5f, 2 }.Contains(v)));
        var steps = Enumerable.Range(0, 6).Select(i => { Engine.Step(); return streams[5].transform.localPosition.x; }).ToArray();
        // The sweep moves one 0.5 step per frame and wraps after five positions. If the first
        // reading is 1, the next readings are 1.5, 2, 0, 0.5 and 1.
        Assert.Equal(Enumerable.Range(0, 6).Select(i => (steps[0] / 0.5f + i) % 5 * 0.5f), steps);
        // The black vehicle kills what comes within its radius (0.9 at half the health).
        Assert.True(Parts(streams[6]).Max(p => p.position.y) > 0);
        Black.Vehicle.GetComponent<PlayerStreamCollsion>().RegisterParticleSys(streams[6]);
        Engine.RunFor(0.6f);
        // Before registering, particles rise above 0. Afterwards the highest remaining particle
        // must stop in a narrow band below zero, cut at the vehicle's radius.
        Assert.InRange(Parts(streams[6]).Max(p => p.position.y), -0.95f, -0.75f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void BlockersTurnTowardsAFlowingStreamAndCollisionVolumesSwitchCollisionOn()
    {
        StreamMechanic flow = null, near = null, forced = null;
        StreamBlocker blocker = null;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            flow = SceneStream(root, BLACK, V(0, -4));
            blocker = Add<StreamBlocker>("Blocker", root);
            blocker.transform.position = V(0, -2.8f);
            // The children are, in order, Block, Visual and Activator, so GetChild(0) and
            // GetChild(2) below pick Block and Activator. Block and Visual start hidden.
            Box("Block", blocker.transform, "Gameplay_Block_B", typeof(StreamBlockerBlock)).SetActive(false);
            Node("Visual", blocker.transform).SetActive(false);
            Box("Activator", blocker.transform, "Gameplay_Block_B", typeof(StreamBlockerActivator));
            // The blocker makes its checkers from this prefab on the black block layer; the reset
            // further down depends on them.
            blocker.CheckerPrefab = Engine.Prefab("Checker");
            blocker.CheckerPrefab.AddComponent<StreamBlockerChecker>();
            blocker.CheckerPrefab.AddComponent<BoxCollider2D>();
            blocker.CheckerPrefab.layer = Layer("Gameplay_Block_B");
            // Collision volumes: one below the black player, one forced on by its stream.
            near = SceneStream(root, BLACK, V(-3, -2));
            forced = SceneStream(root, BLACK, V(6, -4));
            forced.gameObject.AddComponent<ForceCollision>();
            foreach (var st in new[] { near, forced })
                Add<BoxCollider2D>("Volume", st.transform.GetChild(0), typeof(ActivateCollision)).isTrigger = true;
        });
        // Hit, the activator turned the blocker to the stream and showed the block.
        Transform block = blocker.transform.GetChild(0), activator = blocker.transform.GetChild(2);
        // The stream shoots up from below, so the blocker is expected to turn to 90 degrees.
        Assert.Equal(90, blocker.transform.eulerAngles.z, 3);
        Assert.True(block.gameObject.activeSelf && !activator.GetComponent<BoxCollider2D>().enabled);
        Assert.Same(flow.transform.GetChild(0).gameObject, blocker.CurrentlyAllowed);
        // The first checker no particle reaches resets the blocker.
        flow.PauseStream();
        Until(() => !blocker.CurrentlyAllowed, 150);
        Assert.True(!block.gameObject.activeSelf && activator.GetComponent<BoxCollider2D>().enabled);

        bool On(StreamMechanic st) => st.GetComponentInChildren<ParticleSystem>().collision.enabled;
        Assert.True(On(near) && On(forced));
        // Moved away from the black player, near loses collision and its touchesPlay count drops
        // to 0. The forced stream keeps collision even after a reset.
        near.transform.position = V(0, -4);
        Engine.Step(2);
        Assert.False(On(near));
        Assert.Equal(0, near.touchesPlay);
        forced.ResetStream();
        Assert.True(On(forced));
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Builds a fixed circle gate with its GateData. The trigger collider prefab carries
    /// GateTriggerControl, and three named clips let the tests check which sound played.
    /// </summary>
    static Gate GateNode(Transform root, SchlichtColor color, Vector3 pos)
    {
        var d = ScriptableObject.CreateInstance<GateData>();
        (d.name, d.Form, d.QuadMeshMaterial, d.GateCollider) = ("Gate", PlayerForm.Circle, new Material((Shader)null), Engine.Prefab("GateCollider"));
        d.GateCollider.AddComponent<CircleCollider2D>().isTrigger = true;
        d.GateCollider.AddComponent<GateTriggerControl>();
        (d.SFX_Active_Right_B, d.SFX_Active_Right_W, d.SFX_Active_Wrong_B) = (Clip("RightB"), Clip("RightW"), Clip("WrongB"));
        var g = Add<Gate>("Gate", root, typeof(AudioSource));
        Node("Mesh", g.transform, typeof(MeshRenderer), typeof(TrailRenderer));
        (g.transform.position, g.GateColor, g.GateModel, g.IsMovingGate) = (pos, color, d, false);
        return g;
    }

    /// <summary>Cheats on, a black and a white gate above the players, an outro.</summary>
    Gate[] StartGateLevel(Action<Transform, Gate[]> content)
    {
        var gates = new Gate[2];
        // Cheats are switched on before the level starts, and the outro transition lasts 0.5 s.
        StartLevel(VehicleMechanic.Transfer, () => Bootstraper.Instance.CheatsEnabled = true, root =>
        {
            gates[0] = GateNode(root, BLACK, V(-3, 3));
            gates[1] = GateNode(root, WHITE, V(3, 3));
            var outro = Level.GetComponent<VisualCutSceneLogic>().OutroScreen = ScriptableObject.CreateInstance<SelsaRio.Schlicht.Tools.SimpleTransition>();
            outro.AnimationTime = 0.5f;
            content(root, gates);
        });
        return gates;
    }

    [Fact]
    public void BothPlayersInTheirGatesFinishTheLevelAndTheNextOneLoads()
    {
        var gates = StartGateLevel((root, _) =>
        {
            // Zones around the black player's start, left when it goes to its gate.
            for (int i = 0; i < 4; i++)
                Zone<TriangleCollision>(root, V(-3, 0)).TriggerAchievement = i == 0;
        });
        Gate black = gates[0], white = gates[1];
        var source = black.GetComponent<AudioSource>();
        int entered = 0, left = 0;
        black.OnPlayerEnter += (g, p) => entered++;
        black.OnPlayerLeave += (g, p) => left++;
        // The black player (white vehicle) hears the wrong-gate loop in the black gate until it leaves.
        Vector3 start = Black.transform.position;
        Black.transform.position = black.transform.position;
        Engine.Step(3);
        // The gate must count an entry without a same-colour player and loop the wrong-gate clip.
        Assert.True(entered > 0 && !black.SameColoredInGate && source.isPlaying && source.loop);
        Assert.Equal("WrongB", source.clip.name);
        Black.transform.position = start;
        Engine.Step(3);
        Assert.True(left > 0 && !source.isPlaying);
        // A gate stopped and started again (as a challenge layer does) still plays its in-gate sound.
        white.gameObject.SetActive(false);
        white.gameObject.SetActive(true);
        // The debug key puts both players into their gates: the finish plays, the level is saved and left.
        Hold(2, KeyCode.Alpha9);
        Assert.True(black.SameColoredInGate && white.SameColoredInGate);
        Assert.Equal("RightB", Assert.Single(source.PlayedOneShots).name);
        Assert.Equal("RightW", Assert.Single(white.GetComponent<AudioSource>().PlayedOneShots).name);
        Assert.False(Black.HasControl || White.HasControl);
        // Finishing marks this level complete, unlocks the next one and grants the achievement.
        Assert.True(SaveManager.Instance.IsStoryLevelComplete("L_01_Forest") && SaveManager.Instance.IsStoryLevelUnlocked("L_048a_T_TeamPlay"));
        Steamworks.SteamUserStats.GetAchievement("A_15_Proud_Sensei", out bool proud);
        Assert.True(proud);
        Until(() => Active == "L_048a_T_TeamPlay", 300);
        // The analytics event id is built as Complete, then 0, then the level name, separated by
        // colons.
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
            // The level gives players control after a 2 s start delay. IntroLevelNumber is cleared
            // before the level starts.
            Level.InitialLevelStartDelay = 2;
            Level.GetComponent<VisualCutSceneLogic>().IntroLevelNumber = null;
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
        // The intro texts must read world 1, level 1, and the level name's key.
        Assert.Equal(("1", "1", "L_01_Forest"), (cut.WorldNumber.text, cut.LevelNumber.text, cut.LevelName.Key));
        Assert.InRange(Time.time - t0, 2, 2.5f);
        // The screen edge pushes a player back.
        Engine.Press(KeyCode.RightArrow);
        Engine.RunFor(2);
        // After 2 s held to the right, the screen edge is expected to keep White between x 8 and
        // 9.
        Assert.InRange(White.transform.position.x, 8, 9);
        Engine.Release(KeyCode.RightArrow);
        // The story gate's collider stays off until its activator object wakes. The white gate's
        // Movable has meanwhile lifted it from y 3 to 4.
        Assert.False(gates[0].PlayerCollider.enabled);
        activator.SetActive(true);
        Assert.True(gates[0].PlayerCollider.enabled);
        Assert.Equal(4, gates[1].transform.position.y, 3);
        // A death resets the level: the gates are back as they started.
        var stream = Stream(WHITE, Black.transform.position - V(0, 2));
        stream.StartStream();
        Until(() => !Black.IsAlive, 120);
        stream.gameObject.SetActive(false);
        Until(() => Black.IsAlive && Black.HasControl, 400);
        Assert.Equal(3, gates[1].transform.position.y, 3);
        Assert.True(gates[1].PlayerCollider.enabled);
        // Debug keys: a world that does not exist is refused, an existing one loads its first level.
        Hold(5, KeyCode.Alpha8);
        Assert.Equal("L_01_Forest", Active);
        Hold(2, KeyCode.Alpha3);
        Until(() => Active == "Story_W3_Intro", 100);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>An activator with the given action, catching streams of both colours on a box child.</summary>
    static Activator_Object Activator(Transform parent, Vector3 pos, Type action)
    {
        var a = Add<Activator_Object>("Activator", parent, action);
        a.transform.position = pos;
        Node("Blocker_Visual", a.transform, typeof(Animator));
        // The catcher sits on the Player_Damage layer, one of the layers in WhiteMask, so white
        // streams collide with it.
        Box("Catcher", a.transform, "Player_Damage", typeof(StreamActivationCatcher));
        return a;
    }

    [Fact]
    public void ActivatorsTakeTheColoursOfIncomingStreamsAndRunTheirActions()
    {
        Activator_Object color = null, rotate = null, scale = null, dynamic = null;
        StreamMechanic[] s = null;
        Animator cage = null;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            cage = Add<Animator>("CageAnim", root, typeof(AudioSource), typeof(Cage_Animation));
            // Named layers let the test read each layer's weight through GetLayerIndex.
            cage.AddLayer("NoStream");
            cage.AddLayer("Cage");
            // The colour activator is parented to the cage, whose no-stream blend follows it.
            color = Activator(cage.transform, V(-7, -2.5f), typeof(Action_Color));
            color.gameObject.AddComponent<SpriteRenderer>();
            rotate = Activator(root, V(-4.5f, -2.5f), typeof(Action_Rotate));
            rotate.GetComponent<Action_Rotate>().rotationVector = Vector3.forward * 0.5f;
            scale = Activator(root, V(0, -2.5f), typeof(Action_Scale));
            var target = Node("TargetSize", scale.transform).transform;
            (target.localScale, target.localPosition, scale.GetComponent<Action_Scale>().transitionTime) = (Vector3.one * 2, V(1, 0), 0.5f);
            dynamic = Activator(root, V(5, -2.5f), typeof(Action_ScaleDynamic));
            dynamic.GetComponent<Action_ScaleDynamic>().transitionTime = 0.5f;
            // Streams at −7.2 and −6.8 hit the colour activator, black first. Streams at −4.5 and
            // −4.3 both hit the rotator, 0 hits the scaler and 5 the dynamic scaler. None plays
            // until started.
            s = new[] { -7.2f, -6.8f, -4.5f, 0, 5, -4.3f }.Select((x, i) => SceneStream(root, i == 0 ? BLACK : WHITE, V(x, -4), play: false)).ToArray();
        });
        var visual = color.transform.Find("Blocker_Visual").GetComponent<Animator>();
        var sprite = color.GetComponent<SpriteRenderer>();
        // Waits for the activator state, then checks the ColorState integer and the fill colour
        // together.
        void Expect(Activator_STATE state, int animState, SchlichtColor fill)
        {
            Until(() => color._state == state, 60);
            Assert.Equal((animState, fill), (visual.GetInteger("ColorState"), color.fillColor));
        }
        s[0].StartStream();
        // ColorState is expected at 0 for black, 1 for white and 2 for both. With both, the fill
        // stays black; alone, white takes over.
        Expect(Activator_STATE.black_Income, 0, BLACK);
        // The sprite shows green while a stream comes in and red once none does.
        Assert.Equal(Color.green, sprite.color);
        s[1].StartStream();
        Expect(Activator_STATE.both_Income, 2, BLACK);
        s[0].PauseStream();
        Expect(Activator_STATE.white_Income, 1, WHITE);
        // Without streams the action stops, and the cage blends to its no-stream layer, then transforms.
        s[1].PauseStream();
        Until(() => color._state == Activator_STATE.no_Income, 60);
        Assert.Equal(Color.red, sprite.color);
        Engine.Step();
        Assert.True(cage.GetBool("NoStream") && !cage.GetBool("Transform"));
        Assert.Equal((1f, 0f), (cage.GetLayerWeight(cage.GetLayerIndex("NoStream")), cage.GetLayerWeight(cage.GetLayerIndex("Cage"))));
        Engine.RunFor(0.5f);
        Assert.True(cage.GetBool("Transform") && !cage.GetBool("NoStream"));

        // Streams in: a turn at one speed however many streams hit it, a scale to the target child,
        // a scale by the number of streams.
        foreach (var st in s.Skip(2)) st.StartStream();
        Engine.RunFor(1);
        float z = rotate.transform.eulerAngles.z;
        Engine.Step(10);
        Assert.Equal(2, rotate._hittingStreams.Count);
        // Two streams are hitting, yet ten frames turn the activator by 30 degrees. Adding 360
        // before the modulo keeps the difference positive across the wrap.
        Assert.Equal(30, (rotate.transform.eulerAngles.z - z + 360) % 360, 3);
        // The scaler takes its TargetSize child's scale of 2 and moves by its local offset of 1,
        // from (0, −2.5) to (1, −2.5).
        Assert.Equal((Vector3.one * 2, V(1, -2.5f)), (scale.transform.localScale, scale.transform.position));
        // With its single stream, the dynamic scaler is expected at 2.7, and at 0.9 once the
        // streams stop.
        Near(Vector3.one * 2.7f, dynamic.transform.localScale);
        // Paused, an activator keeps its streams though no particle moves.
        Level.OnPause(true);
        Engine.RunFor(1);
        Assert.Equal(Activator_STATE.white_Income, rotate._state);
        Level.OnPause(false);
        foreach (var st in s.Skip(2)) st.PauseStream();
        Engine.RunFor(2);
        z = rotate.transform.eulerAngles.z;
        Engine.Step(5);
        // With the streams stopped, the rotator stops turning and the scaler returns to scale 1 at
        // its start.
        Assert.Equal(z, rotate.transform.eulerAngles.z);
        Assert.Equal((Vector3.one, V(0, -2.5f)), (scale.transform.localScale, scale.transform.position));
        Near(Vector3.one * 0.9f, dynamic.transform.localScale);
        // Touching an activator hurts only a vehicle whose colour differs from its fill (white).
        foreach (var p in new[] { Black, White })
        {
            var at = p.transform.position;
            p.transform.position = rotate.transform.position;
            Engine.Step(2);
            p.transform.position = at;
        }
        // The black player's vehicle is white, the same as the fill, so only White's vehicle loses
        // health.
        Assert.True(Black.Vehicle.Health == 100 && White.Vehicle.Health < 100);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AFusionLeftByItsStreamStopsThemAllAndLeadsOnReflectionAndTeleportEnd()
    {
        Action_Fusion fusion = null;
        Activator_Object reflect = null, teleport = null;
        StreamMechanic[] s = null;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            fusion = Activator(root, V(-6, -2.5f), typeof(Action_Fusion)).GetComponent<Action_Fusion>();
            (fusion.colorBlob, fusion.WorldOverText) = (Node("Blob", root, typeof(MeshRenderer)), Node("WorldOver", root));
            fusion.WorldOverText.SetActive(false);
            (fusion.blackVortex, fusion.whiteVortex) = (Node("BlackVortex", root, typeof(Rotator)), Node("WhiteVortex", root, typeof(Rotator)));
            reflect = Activator(root, V(0, -2.5f), typeof(Action_Reflect));
            teleport = Activator(root, V(6, -2.5f), typeof(Action_Hit_Teleport));
            teleport.GetComponent<Action_Hit_Teleport>().exit = Node("Exit", root).transform;
            // Black at −6 and white at −5.8 feed the fusion, 0 feeds the reflector, 6 the
            // teleport, and one stream stands at (6, 3). The first four play at once; the −5.8
            // stream waits.
            s = new[] { -6f, 0, 6, 6, -5.8f }.Select((x, i) => SceneStream(root, i == 0 ? BLACK : WHITE, V(x, i == 3 ? 3 : -4), play: i < 4)).ToArray();
            // allStreams holds the black fusion stream and the raised one. When the fusion is
            // left, the raised one stops too.
            fusion.allStreams = new[] { s[0], s[3] };
        });
        Assert.True(fusion.GetComponent<Activator_Object>()._state == Activator_STATE.black_Income && reflect._state == Activator_STATE.white_Income);
        // Each colour that starts hitting the fusion spins its vortex and lowers the blob's waves by 2.
        var blob = fusion.colorBlob.GetComponent<MeshRenderer>().material;
        Rotator black = fusion.blackVortex.GetComponent<Rotator>(), white = fusion.whiteVortex.GetComponent<Rotator>();
        // With only black coming in, the waves sit at −2. White joining brings them to −4.
        Assert.Equal(-2, blob.GetFloat("_WaveHeight"));
        s[4].StartStream();
        Until(() => blob.GetFloat("_WaveHeight") == -4, 60);
        // A colour that stops stills its vortex and raises the waves again.
        s[4].PauseStream();
        Until(() => !white.enabled, 60);
        Assert.Equal((true, -2f), (black.enabled, blob.GetFloat("_WaveHeight")));
        // Hits reach the actions: a copy reflected down off the catcher, a copy out of the exit.
        var copies = new[] { reflect.GetComponent<Action_Reflect>().hitObject, teleport.GetComponent<Action_Hit_Teleport>().hitObject };
        Assert.True(copies.All(c => c.GetComponent<ParticleSystem>().isPlaying));
        Near(V(0, -3), copies[0].transform.position);
        Assert.Equal(180, copies[0].transform.eulerAngles.z, 3);
        Near(teleport.GetComponent<Action_Hit_Teleport>().exit.position, copies[1].transform.position);
        foreach (var st in s.Take(3)) st.PauseStream();
        // Pausing the first three streams empties the fusion, reflector and teleport. This must
        // show the world-over text, stop the raised stream, set the waves to 5 and still the black
        // vortex.
        Until(() => fusion.WorldOverText.activeSelf, 60);
        float left = Time.time;
        Assert.False(s[3].CurrentlyPlay);
        Assert.Equal((5f, false), (blob.GetFloat("_WaveHeight"), black.enabled));
        Engine.RunFor(2.1f);
        // The copies stopped with their streams and are gone; the black vortex turned back to its angle.
        Assert.True(copies.All(c => !c));
        Assert.Equal(30, blob.GetFloat("_MaskSpeedV"));
        // After 2.1 s the copies are destroyed, the mask speed reads 30, and the black vortex
        // rests at 75 degrees.
        Assert.Equal(75, fusion.blackVortex.transform.eulerAngles.z, 3);
        Assert.True(reflect._state == Activator_STATE.no_Income && teleport._state == Activator_STATE.no_Income);
        // The reflector's stream coming back is reflected again; with a second stream there, both
        // leaving end the reflection.
        var second = Stream(WHITE, V(0.3f, -4));
        s[1].StartStream();
        Until(() => reflect.GetComponent<Action_Reflect>().hitObject != null, 60);
        second.StartStream();
        Until(() => reflect._hittingStreams.Count == 2, 60);
        s[1].PauseStream();
        second.PauseStream();
        Until(() => reflect._state == Activator_STATE.no_Income, 60);
        Until(() => Active == "L_048a_T_TeamPlay", 300);
        // The next level loads about six seconds after the fusion was left.
        Assert.InRange(Time.time - left, 6, 6.2f);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>The NPC prefab, children named as VehicleControl and NPCCore look them up, and its data.</summary>
    static GameObject NpcPrefab(out VehicleData data)
    {
        var n = Engine.Prefab("NPC");
        n.AddComponent<Rigidbody2D>().gravityScale = 0;
        n.AddComponent<AudioSource>();
        n.AddComponent<NPC_VehicleControl>();
        Node("Vehicle_Model", n.transform, typeof(MeshRenderer), typeof(MeshFilter));
        // Damage sits under Visual_Feedback and holds a particle system, with pt_deathchroma
        // nested below it.
        Node("pt_deathchroma", Node("Damage", Node("Visual_Feedback", n.transform).transform, typeof(ParticleSystem)).transform, typeof(ParticleSystem));
        var core = Add<NPCCore>("Core", n.transform, typeof(SpriteRenderer));
        (core.Core, core.Col) = (new[] { new Sprite(), new Sprite() }, new[] { Color.black, Color.white });
        data = ScriptableObject.CreateInstance<VehicleData>();
        (data.name, data.VehicleCollider, data.SFX_Death) = ("NPC", Engine.Prefab("NPCCollider"), Clip("Death"));
        data.VehicleCollider.AddComponent<CircleCollider2D>();
        data.AlifeTransition = ScriptableObject.CreateInstance<SelsaRio.Schlicht.Tools.SimpleTransition>();
        return n;
    }

    [Fact]
    public void NpcsAreSpawnedInIntervalsSteerToTheirTargetFleeAreStunnedAndReplacedWhenDead()
    {
        NPC_Movement movement = null;
        Transform fear = null;
        float t0 = 0;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            t0 = Time.time;
            var creator = Add<NPC_Creator>("Creator", root, typeof(NPC_Movement));
            creator.transform.position = V(0, -3);
            creator.NPC_Prefab = NpcPrefab(out creator.VehicleModel);
            (creator.creationInterval, creator.maxNumberOfAgents, creator.canRestartAfterDeath, creator.randomHealthVariance) = (1.5f, 2, true, 0);
            // One NPC is placed in the scene already.
            var placed = Object.Instantiate(creator.NPC_Prefab, creator.transform).GetComponent<NPC_VehicleControl>();
            (placed.VehicleModel, placed.transform.localPosition) = (creator.VehicleModel, V(1, 0));
            movement = placed.movementCoordinator = creator.GetComponent<NPC_Movement>();
            var target = Node("Target", root).transform;
            (fear, target.position) = (Node("Fear", root).transform, V(0, -1));
            fear.position = V(8, -3);
            (movement.targetObject, movement.useRandomTargetOffset, movement.RandomDelayFromTo) = (target, true, new Vector2(1, 1));
            (movement.Fear, movement.fearObject, movement.RandomFearRange, movement.RandomStun) = (true, fear.gameObject, new Vector2(2, 2), new Vector2(1, 1));
        });
        // The placed NPC has waited its delay; paused near the target it waits it again.
        Assert.True(movement.started);
        Assert.Single(movement.MyNpcs);
        Until(() => !movement.started, 200);
        float paused = Time.time;
        Until(() => movement.started, 200);
        // The pause near the target lasts exactly the fixed 1 s delay.
        Assert.InRange(Time.time - paused, 0.99f, 1.1f);
        // The creator adds one NPC per interval, up to its maximum.
        Assert.Equal(2, movement.MyNpcs.Count);
        Until(() => movement.MyNpcs.Count > 2, 200);
        Assert.InRange(Time.time - t0, 2.95f, 3.1f);
        movement.pauseDistance = 0;
        Engine.RunFor(1.6f);
        Assert.Equal((3, 3), (movement.MyNpcs.Count, movement.targetRandomOffset.Count));
        // Each NPC is steered once a physics step, by a force per mass of 120 times its gap to its spot.
        var n0 = movement.MyNpcs[0];
        n0.VehicleRigid.velocity = Vector2.zero;
        // The steering gap is the target minus the NPC position plus its own random offset scaled
        // by randomOffsetMax.
        var gap = (Vector2)(movement.targetObject.position - n0.transform.position) + movement.targetRandomOffset[0] * movement.randomOffsetMax;
        float step = Time.fixedTime;
        Until(() => Time.fixedTime > step, 3);
        // Zeroing the velocity first makes one physics step's change the only thing compared: 120
        // times the gap times the fixed step squared.
        Near(gap * 120 * Time.fixedDeltaTime * Time.fixedDeltaTime, n0.VehicleRigid.velocity);

        // A fear object close to the first NPC drives them away from it.
        fear.position = n0.transform.position + Vector3.right;
        float vx = n0.VehicleRigid.velocity.x;
        Engine.Step(20);
        // Fear one unit to the right must lower the NPC's x velocity by more than 0.5 within 20
        // frames.
        Assert.True(n0.VehicleRigid.velocity.x < vx - 0.5f);
        fear.position = V(8, -3);
        // A moving player bumping into an NPC stuns them: no steering while stunned.
        var n1 = movement.MyNpcs[1];
        Engine.Press(KeyCode.D);
        Engine.Step(20);
        (n1.transform.position, n1.VehicleRigid.velocity) = (Black.transform.position + V(0.5f, 0), Vector2.zero);
        Hold(1, KeyCode.D);
        Assert.True(movement._isStunned);
        var v = movement.MyNpcs.Select(n => n.VehicleRigid.velocity).ToArray();
        Engine.Step(10);
        // While stunned, no NPC's velocity changes over ten frames.
        Assert.Equal(v, movement.MyNpcs.Select(n => n.VehicleRigid.velocity));

        // Killed in a death zone: the core goes out, the NPC leaves the coordinator with its offset,
        // and the creator makes one new NPC after an interval.
        var die = Zone<NPCDieOnCol>(null, V(7, 3));
        die.Death = Engine.Prefab("Death");
        var offsets = movement.targetRandomOffset.ToList();
        n1.transform.position = die.transform.position;
        Engine.Step(2);
        Assert.False(n1.IsAlive || n1.GetComponentInChildren<SpriteRenderer>().enabled);
        // The dead NPC's offset at index 1 goes, and the remaining offsets keep their order.
        offsets.RemoveAt(1);
        Assert.Equal(offsets, movement.targetRandomOffset);
        Assert.Equal(2, movement.MyNpcs.Count);
        Assert.NotNull(GameObject.Find("Death(Clone)"));
        Engine.RunFor(0.6f);
        // After 0.6 s the dead NPC's object is destroyed.
        Assert.False(n1);
        Until(() => movement.MyNpcs.Count == 3, 200);
        Engine.RunFor(3.2f);
        // The count holds at 3 over another 3.2 s.
        Assert.Equal(3, movement.MyNpcs.Count);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SetPiecesRunOnTheirOwnByAnimationEventsAndOnStreams()
    {
        StreamStartSpeedUp speedUp = null;
        BGSwapper swapper = null;
        Animator anim = null, boss = null;
        Rotator rotator = null;
        ParticleDeactivator group = null;
        UnityEngine.UI.Text number = null;
        GameObject temporary = null;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            speedUp = Add<StreamStartSpeedUp>("SpeedUp", root);
            speedUp.SpeedUpPeriod = 2;
            // Two child systems at simulation speeds 1 and 2. The speed-up runs both at 90 for its
            // 2 s period, then restores 1 and 2.
            for (int i = 1; i <= 2; i++) { var m = Add<ParticleSystem>("pt", speedUp.transform).main; m.simulationSpeed = i; }
            swapper = Add<BGSwapper>("BG", root);
            (swapper.BG, swapper.startDelay, swapper.waitDelay, swapper.DisableOnNext) = (Enumerable.Range(0, 3).Select(i => Node("bg", root)).ToArray(), 2, 0.5f, true);
            anim = Add<Animator>("Anim", root, typeof(AnimSetBool), typeof(AnimParameter), typeof(ChooseDummyGateAnim), typeof(LayerAnimControl));
            (anim.GetComponent<AnimSetBool>().ParameterName, anim.GetComponent<AnimSetBool>().Value) = ("Open", true);
            (anim.GetComponent<AnimParameter>().Parameter, anim.GetComponent<AnimParameter>().Value) = ("Stage", 4);
            (anim.GetComponent<ChooseDummyGateAnim>().Name, anim.GetComponent<ChooseDummyGateAnim>().Active) = (new[] { "W", "B" }, new[] { false, true });
            var layers = anim.GetComponent<LayerAnimControl>();
            (layers.WhiteParameter, layers.WhiteIndex, layers.BlackParameter, layers.BlackIndex) = ("White", new[] { 5, 6 }, "Black", new[] { 7, 8 });
            boss = Add<Animator>("BossCamera", root, typeof(Camera), typeof(ChangeAnimParameter));
            boss.tag = "MainCamera";
            rotator = Add<Rotator>("Rotator", root);
            (rotator.RotationTo, rotator.MoveTo, rotator.AnimationTime) = (new Vector3(0, 0, 3), V(2, 2), 2);
            group = Add<ParticleDeactivator>("StreamGroup", root);
            var life = Add<ParticleSystem>("pt", group.transform).main;
            life.startLifetime = new ParticleSystem.MinMaxCurve(100);
            Add<AnimStreamManager>("StreamManager", root).Streams = new[] { group.gameObject };
            Add<TextCutscenes>("TextCutscenes", root);
            // Only the last of the three texts, text_levelnumber, is kept in number for the fade
            // check.
            foreach (var n in new[] { "text_worldname", "text_levelname", "text_levelnumber" }) number = Add<UnityEngine.UI.Text>(n, root);
            var temp = Add<Utils.Behaviours.DestroyWithDelay>("Temporary", root);
            (temporary, temp.Delay) = (temp.gameObject, 1.5f);
        });
        float Speed(int i) => speedUp.transform.GetChild(i).GetComponent<ParticleSystem>().main.simulationSpeed;
        bool[] Shown() => swapper.BG.Select(b => b.activeSelf).ToArray();
        var fader = GameObject.Find("GrayCircleFader").GetComponent<Renderer>().material;
        // On start: animator values set, streams sped up, backgrounds hidden, titles fading.
        Assert.Equal((true, 4, false, true), (anim.GetBool("Open"), anim.GetInteger("Stage"), anim.GetBool("W"), anim.GetBool("B")));
        Assert.Equal((90f, 90f), (Speed(0), Speed(1)));
        Assert.Equal(new[] { false, false, false }, Shown());
        Assert.True(number.color.a < 1 && fader.GetFloat("_Opacity") < 1 && temporary);
        // The rotator is partway along its 2 s move to (2, 2).
        Assert.True(rotator.transform.position.x is > 0 and < 2);
        // The rotator turns 5 degrees a physics step about its normalized axis.
        float z = rotator.transform.eulerAngles.z;
        Engine.Step(6);
        // Six frames hold four to six physics steps, so the turn lands between 20 and 30 degrees.
        Assert.InRange((rotator.transform.eulerAngles.z - z + 360) % 360, 19.9f, 30.1f);
        Engine.RunFor(1);
        Assert.Equal((1f, 2f), (Speed(0), Speed(1)));
        Assert.Equal(new[] { true, false, false }, Shown());
        Assert.Equal(V(2, 2), rotator.transform.position);
        // The DestroyWithDelay object is gone after its 1.5 s.
        Assert.False(temporary);
        Engine.RunFor(4.5f);
        // Later only the third background shows, the earlier ones hidden because DisableOnNext is
        // set.
        Assert.Equal(new[] { false, false, true }, Shown());
        Assert.True(number.color.a <= 0);
        // Animation events: a stream group off and on, the boss level, the layer stages and their pause.
        var pt = group.GetComponentInChildren<ParticleSystem>();
        var manager = GameObject.Find("StreamManager").GetComponent<AnimStreamManager>();
        manager.DeactivateStream(0);
        int count = pt.particleCount;
        Engine.Step(30);
        // Deactivated, the group's particles, with a 100 s life, neither die nor grow in number.
        Assert.Equal(count, pt.particleCount);
        manager.ActivateStream(0);
        Engine.Step(30);
        Assert.True(pt.particleCount > count);
        boss.GetComponent<ChangeAnimParameter>().ChangeLevel(3);
        Assert.Equal(3, boss.GetInteger("BossLevel"));
        anim.GetComponent<LayerAnimControl>().UpdateLayerAnimation(1, 0);
        // Stage 1 for white and stage 0 for black pick WhiteIndex[1] = 6 and BlackIndex[0] = 7.
        Assert.Equal((6, 7), (anim.GetInteger("White"), anim.GetInteger("Black")));
        anim.GetComponent<LayerAnimControl>().PauseLayerAnimation(true);
        Assert.False(anim.enabled);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SetPiecesReactToPlayersAndTheirInput()
    {
        AnimPlayerColTrigger stage = null;
        NPCDeathCounter cage = null;
        DistanceVal distance = null;
        SetAsPlayerChild child = null;
        Animator mix = null, count = null;
        LookToDirection look = null;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            // A trigger at the black start steps Stage after each 0.5 s and Plus after each 1 s of
            // staying.
            stage = Zone<AnimPlayerColTrigger>(root, V(-3, 0), typeof(AnimPlayerColTriggerPlus), typeof(Animator));
            (stage.Anim, stage.AnimParameter, stage.AnimDelay) = (stage.GetComponent<Animator>(), "Stage", 0.5f);
            var plus = stage.GetComponent<AnimPlayerColTriggerPlus>();
            (plus.Anim, plus.AnimParameter, plus.AnimDelay) = (new[] { stage.Anim }, "Plus", 1);
            cage = Zone<NPCDeathCounter>(root, V(3, 0), typeof(Animator));
            (cage.HubAnim, cage.PlayerCanHit) = (cage.GetComponent<Animator>(), true);
            Add<SetPlayerHitAnimTrue>("Rearm", root).Cage = new[] { cage.gameObject };
            distance = Add<DistanceVal>("Distance", root, typeof(MeshRenderer));
            (distance.Black, distance.White) = (Black.transform, White.transform);
            child = Add<SetAsPlayerChild>("Child", root);
            child.parent = Black.gameObject;
            mix = Add<Animator>("Mix", root, typeof(AnimSetFloat));
            (mix.GetComponent<AnimSetFloat>().anim, mix.GetComponent<AnimSetFloat>().floatParameter, mix.GetComponent<AnimSetFloat>().nameParameter) = (mix, 0.5f, "Mix");
            look = Add<LookToDirection>("Look", root);
            count = Add<Animator>("Count", root, typeof(AnimInt));
            count.GetComponent<AnimInt>().Parameter = "Count";
            Add<Utils.Behaviours.ApplicationQuitController>("Quit", root);
        });
        // Staying steps the stages on after each delay; the cage counts one player hit until re-armed.
        int stages = stage.Anim.GetInteger("Stage"), plusStages = stage.Anim.GetInteger("Plus");
        Engine.RunFor(1);
        // One second of staying gives two Stage steps and one Plus step.
        Assert.Equal((stages + 2, plusStages + 1), (stage.Anim.GetInteger("Stage"), stage.Anim.GetInteger("Plus")));
        // Moves White 3 up and back with three frames each way, leaving and re-entering the cage
        // zone.
        void Bump() { White.transform.position += Vector3.up * 3; Engine.Step(3); White.transform.position -= Vector3.up * 3; Engine.Step(3); }
        Assert.Equal(1, cage.HubAnim.GetInteger("PlayerHits"));
        Bump();
        Assert.Equal(1, cage.PlayerHits);
        // Re-arming lets the next bump count as a second player hit.
        GameObject.Find("Rearm").GetComponent<SetPlayerHitAnimTrue>().SetPlayerHitOnTrue();
        Bump();
        Assert.Equal(2, cage.HubAnim.GetInteger("PlayerHits"));
        // Distances to the players less 1 + 1.5 go to the shader; the child rides the vehicle.
        var m = distance.GetComponent<Renderer>().material;
        Assert.Equal((0.5f, 0.5f), (m.GetFloat("_Scale1"), m.GetFloat("_Scale2")));
        Assert.Equal((Black.Vehicle.transform, Vector3.zero), (child.transform.parent, child.transform.localPosition));
        // Player 0's transfers lower the float, player 1's raise it; the look follows the stick.
        Hold(10, KeyCode.Q);
        // Ten frames of Q lower Mix from 0.5 to 0.39. Ten frames of RightShift bring it back to
        // 0.5.
        Assert.Equal(0.39f, mix.GetFloat("Mix"), 3);
        Hold(10, KeyCode.RightShift);
        Assert.Equal(0.5f, mix.GetFloat("Mix"), 3);
        Hold(30, KeyCode.D);
        Assert.True(look.transform.forward.x > 0.9f);
        // Space adds one to Count, and Escape in this level requests a quit through
        // ApplicationQuitController.
        Hold(2, KeyCode.Space);
        Assert.Equal(1, count.GetInteger("Count"));
        Hold(2, KeyCode.Escape);
        Assert.True(Engine.QuitRequested);
        Assert.Empty(Engine.Errors);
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
            // The model child is scaled to 0.4 on x and y, while z stays at 1.
            creator.NPC_Prefab.AddComponent<ScaleNPCChild>().ChildScale = 0.4f;
            (creator.creationInterval, creator.maxNumberOfAgents, movement) = (0.5f, 1, creator.GetComponent<NPC_Movement>());
            var story = Add<Animator>("Story", root, typeof(AnimStoryActivator));
            a = Zone<AnimPlayerNPCCol>(root, V(-6, 3), typeof(AudioSource));
            b = Zone<AnimPlayerNPCCol>(root, V(-6, -3));
            a.Force = a.GetComponent<AudioSource>();
            a.Force.clip = Clip("Force");
            // Each story zone points at the other through otherStoryCollider, so one counted visit
            // can disarm both.
            foreach (var (z, other) in new[] { (a, b), (b, a) }) (z.Anim, z.Parameter, z.otherStoryCollider) = (new[] { story }, "Story", other.gameObject);
            story.GetComponent<AnimStoryActivator>().StoryCollider = new[] { a.gameObject, b.gameObject };
            stay = Zone<NPCStayAnimTimer>(root, V(0, 3), typeof(Animator));
            (stay.StayNPC, stay.delay, stay.Anim, stay.ParameterName) = (creator.gameObject, 0.5f, stay.GetComponent<Animator>(), "Stayed");
            cage = Zone<NPCDeathCounter>(root, V(6, 3), typeof(Animator), typeof(SetHitAnimFalse));
            cage.HubAnim = cage.GetComponent<Animator>();
            var destroy = Add<DestroyNPCOnCol>("Destroy", root, typeof(BoxCollider2D));
            (destroy.transform.position, destroy.Death) = (V(6, -3), Engine.Prefab("Death"));
            circle = Add<CircleInstantiate>("Circle", root);
            circle.transform.position = V(0, -3);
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
        // The core must be black and show one of the NPCCore sprites.
        Assert.True(core.color == Color.black && npc.GetComponentInChildren<NPCCore>().Core.Contains(core.sprite));
        Assert.Equal(new Vector3(0.4f, 0.4f, 1), npc.transform.Find("Vehicle_Model").localScale);
        void Put(Vector3 at) { npc.transform.position = at; Engine.Step(3); }
        // The story colliders count an NPC only when armed, then disarm both.
        Put(a.transform.position);
        Put(Vector3.zero);
        // Before arming, a visit to a leaves Story at 0.
        Assert.Equal(0, a.Anim[0].GetInteger("Story"));
        GameObject.Find("Story").GetComponent<AnimStoryActivator>().ActivateStoryCollider();
        Put(a.transform.position);
        // Once armed, a's hit plays the force sound and disarms both zones. Story ends at 1,
        // because b's later visit is not counted.
        Assert.True(a.Force.isPlaying && !a.ActivateCollision && !b.ActivateCollision);
        Put(b.transform.position);
        Assert.Equal(1, a.Anim[0].GetInteger("Story"));
        Put(stay.transform.position);
        Assert.False(stay.Anim.GetBool("Stayed"));
        Engine.RunFor(0.5f);
        Assert.True(stay.Anim.GetBool("Stayed"));
        // Each of the NPC's colliders counts as a hit on the cage; an animation event clears the hit.
        Put(cage.transform.position);
        Assert.Equal((true, 4, 4), (cage.HubAnim.GetBool("Hit"), cage.Hits, cage.HubAnim.GetInteger("Hits")));
        cage.GetComponent<SetHitAnimFalse>().SetHitOnFalse();
        Assert.False(cage.HubAnim.GetBool("Hit"));
        // Destroyed on contact, the NPC leaves a death effect; the coordinator drops it with its offset.
        Put(V(6, -3));
        Assert.False(npc);
        Assert.NotNull(GameObject.Find("Death(Clone)"));
        // The target is repointed to the circle, and three frames let the coordinator drop the
        // destroyed NPC and its offset.
        movement.targetObject = circle.transform;
        Engine.Step(3);
        Assert.Equal((0, 0), (movement.MyNpcs.Count, movement.targetRandomOffset.Count));
        // Rings laid out at start, and again by the ring animation, the rings in reverse.
        float[] Radii() => circle.NPC.Select(o => (float)Math.Round((o.transform.position - circle.transform.position).magnitude, 3)).ToArray();
        Assert.Equal(new[] { 1f, 1, 2, 2, 2 }, Radii());
        GameObject.Find("Rings").GetComponent<AnimNPCRing>().AnimRing(2);
        // AnimRing(2) lays the rings out in reverse order: the three slots that were at radius 2
        // move to radius 2 first, and the last two to radius 1.
        Assert.Equal(new[] { 2f, 2, 2, 1, 1 }, Radii());
        Assert.Empty(Engine.Errors);
    }
}
