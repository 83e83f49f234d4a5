/*
 * Builds a small two-player story level inside the engine test harness and drives it with
 * simulated keys and pads, checking movement, health transfer, splitting, pausing, swapping,
 * leaving and re-entering vehicles, reflection, stream damage, death with reset, and crushing.
 * StartLevel boots, creates the audio groups, registers both player models and assigns
 * Engine.SceneContent a builder that assembles the camera, level control, both players and any
 * extra test content under an inactive root. Activating that root wakes everything at once, and
 * its children are then moved to the scene root. StartLevel loads the scene and waits until both
 * players have control. The builder fills Black, White, Level and Rumble. It also reads Groups, so
 * Groups must be set before the builder runs. Each test then steps frames through Hold, Tap or the
 * Engine calls, and most end by checking that Engine.Errors is empty.
 */
using System;
using System.Linq;
using InControl;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Level.Activators;
using SelsaRio.Schlicht.Level.Player;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// A level with both players: the objects LevelControl, PlayerControl and VehicleControl look up by
/// name, the VehicleData and PlayerModel assets, and a stream to aim at them.
/// </summary>
public abstract class PlayerLevelTest : EngineTest
{
    /// <summary>
    /// Assigned by the scene builder in StartLevel, so they are null until a level has been loaded.
    /// </summary>
    protected PlayerControl Black, White;
    /// <summary>
    /// Assigned only by the default AddLevelControl; an override must assign it itself if its tests
    /// use Level.
    /// </summary>
    protected LevelControl Level;
    /// <summary>
    /// The scene's RumbleController; TwoPads switches rumble on through it.
    /// </summary>
    protected RumbleController Rumble;

    /// <summary>
    /// All keys go down in the same frame and stay down for the given number of frames. The release
    /// happens after the last step, so the next step is the first to see the keys up.
    /// </summary>
    protected static void Hold(int frames, params KeyCode[] keys)
    {
        foreach (var k in keys) Engine.Press(k);
        Engine.Step(frames);
        foreach (var k in keys) Engine.Release(k);
    }

    /// <summary>
    /// Six frames down, then six frames up, so the release is seen before any later input; two Taps
    /// in a row are two separate presses.
    /// </summary>
    protected static void Tap(KeyCode key)
    {
        Hold(6, key);
        Engine.Step(6);
    }

    /// <summary>
    /// A RectTransform is passed to the constructor so the object is made with it instead of a
    /// plain Transform. The loop skips it so it is not added a second time.
    /// </summary>
    protected static GameObject Node(string name, Transform parent, params Type[] types)
    {
        // Built inside a prefab or an inactive scene root, so nothing wakes before it is complete.
        var go = types.Contains(typeof(RectTransform)) ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // worldPositionStays false keeps the local position at zero under the parent; with no
        // parent the object stays at the scene root.
        if (parent != null) go.transform.SetParent(parent, false);
        // Components are added in the order given.
        foreach (var t in types.Where(t => t != typeof(RectTransform))) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// A SimpleTransition asset with only its AnimationTime set; every caller here uses 0.2
    /// seconds.
    /// </summary>
    static SimpleTransition Transition(float time)
    {
        var t = ScriptableObject.CreateInstance<SimpleTransition>();
        t.AnimationTime = time;
        return t;
    }

    /// <summary>
    /// A child object holding only a ParticleSystem, named so the tests can find it by path.
    /// </summary>
    static ParticleSystem Particles(string name, Transform parent) => Node(name, parent, typeof(ParticleSystem)).GetComponent<ParticleSystem>();

    /// <summary>
    /// A ParticleAdjuster with a single child system named "pt" in TriggeredSystems, which is why
    /// the tests look up paths ending in ".../Sender/pt" or ".../Receiver/pt".
    /// </summary>
    static ParticleAdjuster Adjuster(string name, Transform parent)
    {
        var a = Node(name, parent, typeof(ParticleAdjuster)).GetComponent<ParticleAdjuster>();
        a.TriggeredSystems.Add(Particles("pt", a.transform));
        return a;
    }

    // The vehicle's sources by their groups' names; the stream source moves to Stream/White or Stream/Black.
    AudioMixerGroup[] Groups;

    /// <summary>A vehicle prefab (its clone prefab is one more of the same).</summary>
    GameObject VehiclePrefab(VehicleData data, bool withClone = true)
    {
        // The vehicle's audio sources are created in the order of Groups. The tests find them by
        // group name through Source.
        var v = Engine.Prefab("Vehicle");
        v.AddComponent<Rigidbody2D>().gravityScale = 0;
        v.AddComponent<Animator>();
        // Take(5) gives one source each for Vehicle, Mechanics, Collision, Stream and PlayerMove,
        // in that order. The two colour groups get no source of their own here.
        foreach (var g in Groups.Take(5)) v.AddComponent<AudioSource>().outputAudioMixerGroup = g;
        // Index 1 is the Mechanics source, following the order of Groups.
        v.GetComponents<AudioSource>()[1].clip = new AudioClip();
        var control = v.AddComponent<VehicleControl>();
        control.VehicleModel = data;
        // A mask with the bits of both blocking layers. The split test places a wall on
        // Gameplay_Block_B to have a split refused.
        control.SplitBlockingLayers = 1 << LayerMask.NameToLayer("Gameplay_Block_W") | 1 << LayerMask.NameToLayer("Gameplay_Block_B");
        // The recursive call passes withClone false, so the clone prefab has no clone prefab of
        // its own and the recursion stops after one level.
        if (withClone) control.Prefab_VehicleClone = VehiclePrefab(data, false);
        Node("Vehicle_Model", v.transform, typeof(MeshRenderer), typeof(MeshFilter));
        var reflector = Node("Reflectors", v.transform, typeof(Reflector)).GetComponent<Reflector>();
        reflector.Prefab_TransformOnly = Engine.Prefab("Empty");
        reflector.Prefab_EmptyStream = StreamPrefab();
        // Builds the path Reflectors/Side_0/Triangle_0, and places Side_0 three units along x from
        // the vehicle.
        var triangle = Node("Triangle_0", Node("Side_0", reflector.transform).transform, typeof(Activator_Object), typeof(Action_PlayParticles));
        triangle.transform.parent.localPosition = new Vector3(3, 0, 0);
        Node("Blocker_Visual", triangle.transform, typeof(Animator));
        // The catcher sits on Player_Damage, the same layer as the player's Damage_Collider.
        var catcher = Node("Catcher_0", triangle.transform, typeof(CircleCollider2D), typeof(StreamActivationCatcher));
        catcher.layer = LayerMask.NameToLayer("Player_Damage");
        // The Visual_Feedback tree matches the paths the tests look up, such as
        // Visual_Feedback/Transfer/Sender/pt, Visual_Feedback/Damage and Visual_Feedback/DeathW.
        var feedback = Node("Visual_Feedback", v.transform).transform;
        var transfer = Node("Transfer", feedback).transform;
        Node("ReceiveSkin", Adjuster("Receiver", transfer).transform);
        Adjuster("Sender", transfer);
        // The split preview hangs 1.5 units above SplitUp. Its world position is where the split
        // test expects the clone to appear.
        var split = Adjuster("SplitUp", feedback).transform;
        var preview = Node("SplitUpPreview", split, typeof(MeshRenderer)).transform;
        preview.localPosition = new Vector3(0, 1.5f, 0);
        Node("SplitPositionCheck", preview);
        Node("SplitTrail", preview, typeof(TrailRenderer));
        Adjuster("Sender", split);
        Particles("pt", Node("SplitIn", feedback).transform);
        Node("DeathW", feedback);
        Node("DeathB", feedback);
        // Damage is itself a particle system and holds pt_deathchroma as a child system.
        Particles("pt_deathchroma", Particles("Damage", feedback).transform);
        return v;
    }

    /// <summary>A StreamMechanic over one particle system that shoots up and collides.</summary>
    static GameObject StreamPrefab()
    {
        // StreamPrefab builds a new prefab on every call, including each call made through Stream.
        var s = Engine.Prefab("EmptyStream");
        s.AddComponent<StreamMechanic>();
        var ps = Particles("Stream_Thin_Mid", s.transform);
        // Puts the stream particles on the Gameplay_Stream layer.
        ps.gameObject.layer = LayerMask.NameToLayer("Gameplay_Stream");
        var collision = ps.collision;
        // Collision is switched on for the stream's particles.
        collision.enabled = true;
        var main = ps.main;
        // The system stays idle after waking. The reflect test relies on this when it checks that
        // a side stream is not playing before it is hit.
        main.playOnAwake = false;
        return s;
    }

    /// <summary>A stream of the given colour in the level, shooting up from pos.</summary>
    protected static StreamMechanic Stream(SchlichtColor color, Vector3 pos)
    {
        // Placed at pos with no rotation. The caller still has to call StartStream.
        var s = Object.Instantiate(StreamPrefab(), pos, Quaternion.identity).GetComponent<StreamMechanic>();
        s.StreamColor = color;
        return s;
    }

    /// <summary>
    /// The name joins "Vehicle" with the mechanic's enum name, for example "VehicleTransfer".
    /// </summary>
    static VehicleData Data(VehicleMechanic mechanic)
    {
        var d = ScriptableObject.CreateInstance<VehicleData>();
        d.name = "Vehicle" + mechanic;
        d.Mechanic = mechanic;
        d.Form = PlayerForm.Circle;
        // The collider prefab holds a single CircleCollider2D.
        d.VehicleCollider = Engine.Prefab("VehicleCollider");
        d.VehicleCollider.AddComponent<CircleCollider2D>();
        d.AlifeTransition = Transition(0.2f);
        // A separate clip per sound effect. The tests find a played effect by looking for that
        // clip in a source's PlayedOneShots.
        d.SFX_Death = new AudioClip();
        d.SFX_Damage = new AudioClip();
        d.SFX_DropCube = new AudioClip();
        d.SFX_BlockedLocation = new AudioClip();
        d.SFX_PickCube = new AudioClip();
        return d;
    }

    /// <summary>
    /// Black is placed at x = -3 and White at x = 3, both under the inactive scene root.
    /// </summary>
    PlayerControl Player(SchlichtColor color, Vector3 pos, VehicleData data, Transform parent)
    {
        // The player body gets its own Rigidbody2D with gravity off, like the vehicle.
        var p = Node("Player", parent, typeof(Rigidbody2D));
        p.GetComponent<Rigidbody2D>().gravityScale = 0;
        p.transform.position = pos;
        var core = Node("Core", p.transform).transform;
        // Core_Collider carries the PlayerCoreVehicleControl. Damage_Collider beside it is on the
        // Player_Damage layer.
        Node("Core_Collider", core, typeof(CircleCollider2D), typeof(PlayerCoreVehicleControl));
        Node("Damage_Collider", core, typeof(CircleCollider2D)).layer = LayerMask.NameToLayer("Player_Damage");
        Node("RoundCore", core, typeof(Animator));
        Node("QuadCore", core, typeof(Animator));
        Particles("pt_Steps", core);
        var feedback = Node("Visual_Feedback", p.transform).transform;
        Particles("pt_Parts", feedback);
        Particles("DeathFeedback", Node("Death", feedback).transform);
        var control = p.AddComponent<PlayerControl>();
        control.Interactable_Color = color;
        control.VehicleModel = data;
        // Each player gets its own vehicle prefab (and clone prefab), built from that player's
        // VehicleData.
        control.Prefab_Vehicle = VehiclePrefab(data);
        return control;
    }

    static void LevelCamera(Transform root)
    {
        // The camera carries the fader and the intro canvas as children.
        var cam = Node("_MainCamera_Standard", root, typeof(Camera));
        var fader = Node("GrayCircleFader", cam.transform, typeof(MeshRenderer), typeof(Animator));
        // The fader starts inactive.
        fader.SetActive(false);
        var canvas = Node("Intro_Canvas", cam.transform, typeof(RectTransform), typeof(Canvas)).transform;
        // Three plain Text fields. LevelName below is a TextMeshPro text with a TextLocalizer.
        foreach (var n in new[] { "WorldName", "WorldNumber", "LevelNumber" }) Node(n, canvas, typeof(RectTransform), typeof(Text));
        Node("LevelName", canvas, typeof(RectTransform), typeof(TextMeshProUGUI), typeof(TextLocalizer));
        Node("LoadingSpinner", canvas, typeof(RectTransform));
    }

    /// <summary>
    /// The scene name handed to SceneManager.LoadScene. Subclasses override it to load another
    /// level.
    /// </summary>
    protected virtual string LevelScene => "L_01_Forest";

    /// <summary>The level's control on its object (the challenge tests put their own there).</summary>
    protected virtual SelsaRio.Schlicht.Menu.AbstractLevelControl AddLevelControl(GameObject lc) => Level = lc.AddComponent<LevelControl>();

    /// <summary>Boots, then loads a story level: black drives the given vehicle, white a transfer vehicle.</summary>
    protected void StartLevel(VehicleMechanic black, Action beforeLoad = null, Action<Transform> content = null)
    {
        // Two frames after Boot pass before beforeLoad runs, so the hook can use
        // Bootstraper.Instance, as the swap test does.
        Boot();
        Engine.Step(2);
        beforeLoad?.Invoke();
        // Every group path starts with "Master/". Source(mine, "White") finds the group created
        // from "Stream/White", so Source matches on the last segment.
        var mixer = new AudioMixer("Main");
        Groups = new[] { "Vehicle", "Mechanics", "Collision", "Stream", "PlayerMove", "Stream/White", "Stream/Black" }
            .Select(g => new AudioMixerGroup(mixer, "Master/" + g)).ToArray();
        // Models are registered under Levels/BlackPlayer and Levels/WhitePlayer, each with
        // 0.2-second start and finish transitions.
        foreach (var (color, name) in new[] { (SchlichtColor.BLACK, "Levels/BlackPlayer"), (SchlichtColor.WHITE, "Levels/WhitePlayer") })
        {
            var model = ScriptableObject.CreateInstance<PlayerModel>();
            model.AlifeTransition = Transition(0.2f);
            model.LevelFinishedTransition = Transition(0.2f);
            Engine.RegisterResource(name, model);
        }
        Engine.SceneContent = scene =>
        {
            // Scene objects all exist before the first wakes: build under an inactive root.
            var root = new GameObject("Scene");
            root.SetActive(false);
            LevelCamera(root.transform);
            // Rumble is assigned here, while the root is still inactive.
            Rumble = Node("RumbleController", root.transform, typeof(RumbleController)).GetComponent<RumbleController>();
            var lc = Node("LevelControl", root.transform, typeof(VisualCutSceneLogic));
            var cut = lc.GetComponent<VisualCutSceneLogic>();
            // The intro screen, level number and level name share a single 0.2-second transition
            // asset.
            cut.IntroScreen = cut.IntroLevelNumber = cut.IntroLevelName = Transition(0.2f);
            // Called after VisualCutSceneLogic is added, so the level control is on the same
            // object alongside it.
            var control = AddLevelControl(lc);
            // The level border prefab gets a trigger BoxCollider2D and a LevelEdge.
            control.Prefab_LevelBorder = Engine.Prefab("LevelBorder");
            control.Prefab_LevelBorder.AddComponent<BoxCollider2D>().isTrigger = true;
            control.Prefab_LevelBorder.AddComponent<LevelEdge>();
            // Black drives the requested mechanic; White always drives a Transfer vehicle.
            Black = Player(SchlichtColor.BLACK, new Vector3(-3, 0, 0), Data(black), root.transform);
            White = Player(SchlichtColor.WHITE, new Vector3(3, 0, 0), Data(VehicleMechanic.Transfer), root.transform);
            // Test content is built while the root is still inactive, so it wakes together with
            // the level.
            content?.Invoke(root.transform);
            // Activating the root wakes every object built above in one pass.
            root.SetActive(true);
            // ToList takes a copy of the children first, because reparenting each child changes
            // the collection being walked. Passing true keeps each object's world position.
            foreach (Transform t in root.transform.Cast<Transform>().ToList()) t.SetParent(null, true);
        };
        // The scene builder assigned above builds the level's objects.
        SceneManager.LoadScene(LevelScene);
        // The intro: players appear after InitialLevelStartDelay and get control after their start-up.
        Assert.True(Engine.RunUntil(() => Time.time > 0.1f && Black.HasControl && White.HasControl && !Black.IsInvincible && !White.IsInvincible, 300));
    }
}

/// <summary>
/// Each test starts its own level, drives it through keys, pads or direct calls on Level, and
/// checks the resulting state.
/// </summary>
public class PlayerTests : PlayerLevelTest
{
    /// <summary>
    /// Uses First, so it throws if no source on the vehicle outputs to a group with that name.
    /// </summary>
    static AudioSource Source(VehicleControl v, string group) => v.GetComponents<AudioSource>().First(a => a.outputAudioMixerGroup.name == group);

    /// <summary>Two pads in two-player mode, black on the first; rumble on.</summary>
    (NativeInputDevice, NativeInputDevice) TwoPads()
    {
        // Pad0 becomes the black player's pad and Pad1 the white player's once the mapping is set.
        NativeInputDevice black = new NativeInputDevice("Pad0"), white = new NativeInputDevice("Pad1");
        InputManager.AttachDevice(black);
        InputManager.AttachDevice(white);
        // The mapping is applied after both pads are attached, so both are assigned.
        Bootstraper.Instance.InControlAdaptor.SetDeviceMapping(PlayerMode.TwoPlayers);
        // Rumble is allowed, with a linear easing curve from 0 to 1.
        Rumble.allowRumble = true;
        Rumble.DefaultEasing = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        return (black, white);
    }

    [Fact]
    public void MoveKeysPushThePlayersAtTheSpeedOfTheirHealthAndIdleDragStopsThem()
    {
        StartLevel(VehicleMechanic.Transfer);
        // White drops to 50 health while Black stays at 100.
        White.Vehicle.Health -= 50;
        float x = Black.transform.position.x;
        // D drives Black to the right and LeftArrow drives White to the left, so both x velocities
        // should have opposite signs.
        Engine.Press(KeyCode.D);
        Engine.Press(KeyCode.LeftArrow);
        Engine.Step(6);
        // Speed is Lerp(2.75, 25, 1 - BothPlayerHealthRatio): 13.875 at 100 health, 19.4375 at 50.
        Assert.Equal(19.4375f / 13.875f, -White.PlayerRigid.velocity.x / Black.PlayerRigid.velocity.x, 3);
        Engine.RunFor(1);
        // One second of holding must carry Black more than three units to the right.
        Assert.True(Black.transform.position.x > x + 3);
        var move = Source(Black.Vehicle, "PlayerMove");
        Assert.True(move.isPlaying);
        // While the player moves, the mixer's MoveVolume reads -12.
        Assert.True(move.outputAudioMixerGroup.audioMixer.GetFloat("MoveVolume", out float volume));
        Assert.Equal(-12f, volume);

        Engine.Release(KeyCode.D);
        Engine.Release(KeyCode.LeftArrow);
        Engine.Step(5);
        // Five frames after the release, the body's drag has switched to NoMovementDrag.
        Assert.Equal(Black.NoMovementDrag, Black.PlayerRigid.drag);
        // The move sound stops within the frame limit, and the drag has brought Black close to a
        // standstill.
        Assert.True(Engine.RunUntil(() => !move.isPlaying, 150));
        Assert.True(Black.PlayerRigid.velocity.magnitude < 0.01f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TransferKeyMovesHealthToThePartnerDownToTheMinimum()
    {
        StartLevel(VehicleMechanic.Transfer);
        var (pad, partnerPad) = TwoPads();
        int transfers = 0;
        float rumble = 0, partnerRumble = 0;
        // Counts each onPlayerTransfer event; one transfer moves one health point.
        Black.onPlayerTransfer += p => transfers++;
        VehicleControl mine = Black.Vehicle, partner = White.Vehicle;
        var sender = mine.transform.Find("Visual_Feedback/Transfer/Sender/pt").GetComponent<ParticleSystem>();
        var receiver = partner.transform.Find("Visual_Feedback/Transfer/Receiver/pt").GetComponent<ParticleSystem>();
        // Holds Action1 on Black's pad and keeps it held until it is set back to 0 further down.
        pad.GetControl(InputControlType.Action1).SetValue(1);
        float end = Time.time + 1;
        // Records the highest left-motor value of each pad over one second of holding.
        Engine.RunUntil(() => { rumble = Math.Max(rumble, pad.LeftMotor); partnerRumble = Math.Max(partnerRumble, partnerPad.LeftMotor); return Time.time > end; });
        // The player's own pad rumbles, not the partner's.
        Assert.True(rumble > 0);
        Assert.Equal(0, partnerRumble);
        Assert.True(sender.emission.enabled && sender.particleCount > 0);
        Assert.True(receiver.emission.enabled && receiver.particleCount > 0);
        Assert.True(mine.MechanicSource.isPlaying);
        Assert.Contains(mine.SFX_TransferStart, Source(mine, "Vehicle").PlayedOneShots);

        // With 79 single-point transfers, Black goes from 100 to 21 and White from 100 to 179, so
        // the assertions below imply a MinTransferHealth of 20.
        Engine.RunFor(3);
        // One point at a time until one more would leave no more than MinTransferHealth.
        Assert.Equal(mine.MinTransferHealth + 1, mine.Health);
        Assert.Equal(200 - mine.Health, partner.Health);
        Assert.Equal(79, transfers);
        // Once the minimum is reached, the mechanic sound stops and the end sound has been played.
        Assert.False(mine.MechanicSource.isPlaying);
        Assert.Contains(mine.SFX_TransferEnd, Source(mine, "Vehicle").PlayedOneShots);

        // After the button is released, the sender's emission is off within 0.3 seconds.
        pad.GetControl(InputControlType.Action1).SetValue(0);
        Engine.RunFor(0.3f);
        Assert.False(sender.emission.enabled);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Every VehicleControl in the scene that reports IsClone.
    /// </summary>
    static VehicleControl[] Clones() => Object.FindObjectsOfType<VehicleControl>().Where(v => v.IsClone).ToArray();

    [Fact]
    public void SplitKeyPlacesACloneWherePreviewedPicksItUpAndRefusesATakenSpot()
    {
        StartLevel(VehicleMechanic.Split);
        var mine = Black.Vehicle;
        int splits = 0;
        Black.onPlayerSplit += p => splits++;
        // While F is held, the split preview is shown. Its position is recorded as the spot where
        // the clone should appear.
        Engine.Press(KeyCode.F);
        Engine.Step(6);
        Assert.True(mine.SplitUpPreviewParent.gameObject.activeSelf);
        Vector3 spot = mine.SplitUpPreview.position;
        Engine.Release(KeyCode.F);
        // Releasing F drops the clone.
        Engine.RunFor(1);
        var clone = Assert.Single(Clones());
        Assert.Equal(spot, clone.transform.position);
        // The 100 health is split 70 to 30 between the vehicle and its clone.
        Assert.Equal(70, mine.Health);
        Assert.Equal(30, clone.Health, 3);
        Assert.Equal(1, splits);
        var mechanics = mine.MechanicSource.PlayedOneShots;
        Assert.Contains(mine.VehicleModel.SFX_DropCube, mechanics);

        // Paused, a press next to the clone leaves it; then a press takes it back.
        Level.OnPause(true);
        // A tap while paused must leave the clone in place.
        Tap(KeyCode.F);
        Level.OnPause(false);
        Assert.Single(Clones());
        // A tap next to the clone picks it up and gives its 30 health back: 70 + 30 = 100.
        Tap(KeyCode.F);
        Assert.Empty(Clones());
        Assert.Equal(100, mine.Health);
        Assert.Contains(mine.VehicleModel.SFX_PickCube, mechanics);
        Assert.True(mine.SplitInObject.GetComponentInChildren<ParticleSystem>().isPlaying);

        // Something on a blocking layer at the spot refuses the next split.
        var wall = new GameObject("Wall");
        wall.layer = LayerMask.NameToLayer("Gameplay_Block_B");
        wall.transform.position = spot;
        wall.AddComponent<BoxCollider2D>();
        Tap(KeyCode.F);
        Assert.Empty(Clones());
        Assert.Equal(100, mine.Health);
        Assert.Contains(mine.VehicleModel.SFX_BlockedLocation, mechanics);
        // A refused split plays the blocked sound but fires no onPlayerSplit.
        Assert.Equal(1, splits);

        // On two pads, the press and the release rumble the player's own pad, not the partner's.
        var (pad, partnerPad) = TwoPads();
        // Action4 is the split button on the pad.
        var split = pad.GetControl(InputControlType.Action4);
        split.SetValue(1);
        Engine.Step(6);
        // The pad rumbles on the press and again after the release, while White's pad stays still.
        Assert.True(pad.LeftMotor > 0);
        Engine.Step(6);
        split.SetValue(0);
        Engine.Step(3);
        Assert.True(pad.LeftMotor > 0);
        Assert.Equal(0, partnerPad.LeftMotor);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PauseStopsPlayersAndClonesAndResumeGivesThemTheirVelocityBack()
    {
        StartLevel(VehicleMechanic.Split);
        Tap(KeyCode.F);
        Engine.RunFor(1);
        // The clone's own rigidbody is given a speed directly, so its restored velocity can be
        // checked exactly.
        var clone = Clones().Single().VehicleRigid;
        clone.velocity = new Vector2(1, 0);
        // After holding D, Black is moving. That velocity is what resume must restore.
        Hold(10, KeyCode.D);
        var moving = Black.PlayerRigid.velocity;
        // What the pause menu calls on the level.
        Level.OnPause(true);
        Engine.Step(3);
        // Both bodies stand still while paused.
        Assert.Equal(Vector2.zero, clone.velocity);
        Assert.Equal(Vector2.zero, Black.PlayerRigid.velocity);
        Level.OnPause(false);
        // Velocities come back on the resume call itself, before any further step.
        Assert.Equal(new Vector2(1, 0), clone.velocity);
        Assert.Equal(moving, Black.PlayerRigid.velocity);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SwapKeyHandsThePlayersControlsToThePartnerInSinglePlayer()
    {
        StartLevel(VehicleMechanic.Transfer, () =>
        {
            // One keyboard set for player number 0, flagged single-player as SetSinglePlayerMapping
            // (which has no caller) would flag it.
            var input = Bootstraper.Instance.InControlAdaptor;
            // PlayerMode is set to TwoPlayers in the bootstrap's gameplay mode.
            Bootstraper.Instance.GameplayMode.PlayerMode = PlayerMode.TwoPlayers;
            SceneManager.sceneLoaded += (scene, mode) => input.IsSinglePlayer = true;
        });
        Assert.Contains(typeof(SwapPlayerMechanic), Black.AvailableMechanics.Keys);
        // Before the swap, RightArrow moves only Black.
        Hold(10, KeyCode.RightArrow);
        Assert.True(Black.PlayerRigid.velocity.x > 0);
        Assert.Equal(0, White.PlayerRigid.velocity.x);

        // Tab swaps the player numbers of the two players.
        Tap(KeyCode.Tab);
        Assert.Equal(PlayerNumber.WhitePlayerNr_1, Black.Player_Number);
        Assert.Equal(PlayerNumber.BlackPlayerNr_0, White.Player_Number);
        // Black's speed right after the swap; with no key driving it any more, it should slow down
        // from here.
        float coasting = Black.PlayerRigid.velocity.x;
        Engine.Press(KeyCode.RightArrow);
        Engine.Step(10);
        // The same key now drives White, while Black slows down.
        Assert.True(White.PlayerRigid.velocity.x > 0);
        Assert.True(Black.PlayerRigid.velocity.x < coasting);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>Taps R, handing player 0's ExitVehicle action to the facade each frame as the input adaptor
    /// does with the actions it processes (it has no line for this one).</summary>
    static void TapExit()
    {
        // Uses the same timing as Tap: six frames down, then six frames up.
        Engine.Press(KeyCode.R);
        Engine.Step(6);
        Engine.Release(KeyCode.R);
        Engine.Step(6);
    }

    /// <summary>Steers the black player with W, A, S and D towards the target until done.</summary>
    bool DriveTo(Transform target, Func<bool> done)
    {
        // The keys are in the same order as the entries of want: right, left, up, down.
        var keys = new[] { KeyCode.D, KeyCode.A, KeyCode.W, KeyCode.S };
        bool reached = Engine.RunUntil(() =>
        {
            Vector3 d = target.position - Black.transform.position;
            // A dead zone of 0.1 units on each axis keeps the keys from flickering once the player
            // is lined up with the target.
            var want = new[] { d.x > 0.1f, d.x < -0.1f, d.y > 0.1f, d.y < -0.1f };
            // Every frame, each key toward the target is pressed and every other key is released.
            for (int i = 0; i < 4; i++) if (want[i]) Engine.Press(keys[i]); else Engine.Release(keys[i]);
            return done();
        }, 600);
        // All keys are released afterwards, whatever the result, so later steps do not keep
        // steering.
        foreach (var k in keys) Engine.Release(k);
        return reached;
    }

    /// <summary>A level whose players may leave their vehicles (a LevelMechanicControl adds the mechanic).</summary>
    void StartLevelWithExit() => StartLevel(VehicleMechanic.Transfer, content: root =>
        Node("LevelMechanics", root, typeof(LevelMechanicControl)).GetComponent<LevelMechanicControl>().AddMechanic = "ExitVehicleMechanic");

    [Fact]
    public void ExitLeavesTheVehicleForItsCooldownAndTouchingItEntersAgain()
    {
        StartLevelWithExit();
        var vehicle = Black.Vehicle;
        Assert.Contains(typeof(TransferMechanic), Black.AvailableMechanics.Keys);
        TapExit();
        // Right after the exit, the vehicle has no owner and no parent, cannot be entered yet, has
        // lost the transfer mechanic and has been pushed away.
        Assert.Null(vehicle.PlayerOwner);
        Assert.Null(vehicle.transform.parent);
        Assert.False(vehicle.CanEnterVehicle);
        Assert.DoesNotContain(typeof(TransferMechanic), Black.AvailableMechanics.Keys);
        Assert.NotEqual(Vector2.zero, vehicle.VehicleRigid.velocity);
        // Black.Vehicle becomes false through Unity's object truth test once the player is out,
        // and the core's collider is back on.
        Assert.True(Engine.RunUntil(() => !Black.Vehicle, 60));
        Assert.True(Black.CoreCollider.enabled);
        // A split given by the level does nothing without a vehicle.
        Make<LevelMechanicControl>().AddMechanic = "SplitMechanic";
        Tap(KeyCode.F);
        Assert.Empty(Engine.Errors);
        // After one more second the cooldown is over and the vehicle can be entered again.
        Engine.RunFor(1);
        Assert.True(vehicle.CanEnterVehicle);

        // A hit on the vehicle left behind: its own rigidbody takes the mass of its health.
        var hit = Stream(SchlichtColor.WHITE, vehicle.transform.position - new Vector3(0, 2, 0));
        hit.StartStream();
        // The stream is moved under the drifting vehicle every frame until the vehicle loses
        // health.
        Assert.True(Engine.RunUntil(() => { hit.transform.position = vehicle.transform.position - new Vector3(0, 2, 0); return vehicle.Health < 100; }, 60));
        hit.gameObject.SetActive(false);
        // A lone vehicle's mass uses health over 100. For example, 85 health gives 0.5 + 9.5 *
        // 0.85 = 8.575.
        Assert.Equal(Mathf.Lerp(0.5f, 10, vehicle.Health / 100), vehicle.VehicleRigid.mass, 4);

        // Black is steered onto the vehicle until it is entered again.
        Assert.True(DriveTo(vehicle.transform, () => Black.Vehicle));
        Assert.Same(vehicle, Black.Vehicle);
        Assert.Same(Black.transform, vehicle.transform.parent);
        // On entering, the vehicle's own Rigidbody2D is removed and the player's core collider is
        // switched off.
        Assert.Null(vehicle.GetComponent<Rigidbody2D>());
        Assert.Contains(typeof(TransferMechanic), Black.AvailableMechanics.Keys);
        Assert.False(Black.CoreCollider.enabled);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ReflectTurnsTheVehicleAndAStreamHittingASideIsSentOnInTheWidthOfItsSize()
    {
        StartLevel(VehicleMechanic.Reflect);
        Assert.Contains(typeof(ReflectRotateMechanic), Black.AvailableMechanics.Keys);
        float x = Black.transform.position.x;
        // E is held alone for six frames, then together with D for forty frames.
        Engine.Press(KeyCode.E);
        Engine.Step(6);
        Hold(40, KeyCode.E, KeyCode.D);
        Engine.Step(6);
        float angle = Black.transform.rotation.eulerAngles.z;
        Assert.True(angle > 10);
        // The position does not change while E is held and the vehicle turns, and the body keeps
        // its rotation frozen.
        Assert.Equal(x, Black.transform.position.x, 3);
        Assert.Equal(0, Black.PlayerRigid.angularVelocity);
        Assert.Equal(RigidbodyConstraints2D.FreezeRotation, Black.PlayerRigid.constraints);

        // At scale 1 only the very thin side stream is shown.
        var reflector = Black.Vehicle.Reflector;
        // The vehicle has one side, with three linked streams. At scale 1 only one of them, the
        // very thin one, is active.
        var side = Assert.Single(reflector.Sides);
        Assert.Equal(3, side.linkedStreams.Count);
        Assert.Equal(StreamWidthPreset.VERY_THIN, Assert.Single(side.linkedStreams, s => s.gameObject.activeSelf).WidthPreset);

        // The partner's transfer grows the vehicle past scale 1: the thin side streams take over.
        Engine.Press(KeyCode.RightShift);
        Assert.True(Engine.RunUntil(() => Black.Vehicle.Health >= 110, 100));
        Engine.Release(KeyCode.RightShift);
        var shown = Assert.Single(side.linkedStreams, s => s.gameObject.activeSelf);
        Assert.Equal(StreamWidthPreset.THIN, shown.WidthPreset);
        // The active side stream takes Black's colour but does not play until something hits the
        // side.
        Assert.Equal(SchlichtColor.BLACK, shown.StreamColor);
        Assert.False(shown.GetComponentInChildren<ParticleSystem>().isPlaying);

        var catcher = side.transform.Find("Catcher_0");
        // A black stream starts two units below the side's catcher.
        Stream(SchlichtColor.BLACK, catcher.position - new Vector3(0, 2, 0)).StartStream();
        // Waits until the first activator reports a black stream coming in.
        Assert.True(Engine.RunUntil(() => reflector.activators[0]._state == Activator_STATE.black_Income, 120));
        Engine.Step(10);
        // Ten frames later the side stream is emitting, and the vehicle's angle is unchanged.
        Assert.True(shown.GetComponentInChildren<ParticleSystem>().particleCount > 0);
        Assert.Equal(angle, Black.transform.rotation.eulerAngles.z, 3);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void OtherColouredStreamsHurtTheVehicleAndItsSizeAndMassFollowItsHealth()
    {
        StartLevel(VehicleMechanic.Transfer);
        var mine = Black.Vehicle;
        Vector3 below = mine.transform.position - new Vector3(0, 2, 0);
        // Its own (drawn) colour: time in the stream is counted, no harm.
        var safe = Stream(SchlichtColor.BLACK, below);
        safe.StartStream();
        // The stream source plays on the group named White while the vehicle sits in a black
        // stream.
        var streamSound = Source(mine, "White");
        Assert.True(Engine.RunUntil(() => streamSound.isPlaying, 60));
        Engine.Step(10);
        // Time counts up in whiteStreamTime, while blackStreamTime stays 0.
        Assert.True(Level.whiteStreamTime > 0);
        Assert.Equal(0, Level.blackStreamTime);
        Assert.Equal(100, mine.Health);
        // Pausing the stream stops the stream sound.
        safe.PauseStream();
        Assert.True(Engine.RunUntil(() => !streamSound.isPlaying, 60));

        // The other colour hurts, more with every hit.
        Stream(SchlichtColor.WHITE, below).StartStream();
        Assert.True(Engine.RunUntil(() => mine.Health < 100, 60));
        // The first white hit takes 15 health: 100 to 85.
        Assert.Equal(85, mine.Health);
        // The scale is Lerp(0.325, 1, 0.85) = 0.325 + 0.675 * 0.85 = 0.89875.
        Assert.Equal(Mathf.Lerp(0.325f, 1, 0.85f), mine.transform.localScale.x, 4);
        // The player's mass uses health over 200: Lerp(0.5, 10, 0.425) = 4.5375.
        Assert.Equal(Mathf.Lerp(0.5f, 10, 85 / 200f), Black.PlayerRigid.mass, 4);
        Assert.Equal(Vector3.one * 1.1f, mine.BlockCollider.transform.localScale);
        Assert.True(mine.transform.Find("Visual_Feedback/Damage").GetComponent<ParticleSystem>().isPlaying);
        Assert.Contains(mine.VehicleModel.SFX_Damage, Source(mine, "Collision").PlayedOneShots);
        // One frame later the second hit takes 22.5, half as much again as the first, leaving
        // 62.5.
        Engine.Step();
        Assert.Equal(62.5f, mine.Health);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AVehicleWithoutHealthDiesAndBothPlayersAreReset()
    {
        StartLevel(VehicleMechanic.Transfer);
        var mine = Black.Vehicle;
        int restarts = 0;
        // Both players' restart events add to the same counter.
        Black.onDoRestartLevel += (p, all) => restarts++;
        White.onDoRestartLevel += (p, all) => restarts++;
        // The start position is recorded before W moves Black upward, so the reset can be checked
        // against it.
        Vector3 start = Black.transform.position;
        Hold(10, KeyCode.W);
        var stream = Stream(SchlichtColor.WHITE, Black.transform.position - new Vector3(0, 2, 0));
        stream.StartStream();
        Assert.True(Engine.RunUntil(() => !mine.IsAlive, 120));
        stream.gameObject.SetActive(false);
        // Death shows up as HealthAsInt below MinimumHealth, the DeathW feedback and the death
        // sound, and the partner dies too.
        Assert.True(mine.HealthAsInt < mine.MinimumHealth);
        Assert.False(Black.IsAlive);
        Assert.True(mine.transform.Find("Visual_Feedback/DeathW").gameObject.activeSelf);
        Assert.Contains(mine.VehicleModel.SFX_Death, Source(mine, "Vehicle").PlayedOneShots);
        Assert.False(White.IsAlive);
        Engine.RunFor(0.3f);
        // About 0.3 seconds after the death, the vehicle's renderer is off.
        Assert.False(mine.VehicleRenderer.enabled);
        Assert.True(Engine.RunUntil(() => restarts > 0, 90));

        // The level resets both: back at the start, alive and grown to full health again.
        Assert.True(Engine.RunUntil(() => Black.HasControl && White.HasControl && !Black.IsInvincible && mine.Health == 100, 300));
        Assert.True(White.IsAlive && mine.IsAlive);
        Assert.Same(mine, Black.Vehicle);
        // After the reset, Black is back at its recorded start, DeathW is hidden again and one
        // death has been counted, attributed to white.
        Assert.Equal(start, Black.transform.position);
        Assert.False(mine.transform.Find("Visual_Feedback/DeathW").gameObject.activeSelf);
        Assert.Equal(1, Level.DeathCount);
        Assert.Equal(1, Level.WhiteDeathCount);

        // The new run counts the time in a stream once a frame, as the first did.
        Stream(SchlichtColor.BLACK, start - new Vector3(0, 2, 0)).StartStream();
        Assert.True(Engine.RunUntil(() => Level.whiteStreamTime > 0, 60));
        float counted = Level.whiteStreamTime;
        Engine.Step(10);
        // Each frame adds one Time.deltaTime, so ten steps add ten of them.
        Assert.Equal(counted + 10 * Time.deltaTime, Level.whiteStreamTime, 4);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>Also: the vehicle left behind drifts into the partner with no driver to bounce.</summary>
    [Fact]
    public void ACoreInAStreamOfItsOwnColourDiesAndTakesThePartnerAlong()
    {
        StartLevelWithExit();
        bool restart = false;
        Black.onDoRestartLevel += (p, all) => restart = true;
        // Black leaves its vehicle first, so the stream below hits the bare core.
        TapExit();
        Assert.True(Engine.RunUntil(() => !Black.Vehicle, 60));
        Stream(SchlichtColor.BLACK, Black.transform.position - new Vector3(0, 2, 0)).StartStream();
        // A black stream under Black's bare core kills it, and White dies with it.
        Assert.True(Engine.RunUntil(() => !Black.IsAlive, 120));
        Assert.False(White.IsAlive);
        Assert.True(Engine.RunUntil(() => restart, 90));
        Assert.Equal(1, Level.WhiteDeathCount);
        // The run's death has the colour of black's vehicle, as it would in the vehicle.
        var run = Assert.Single(Bootstraper.Instance.StatsManager.CurrentMemoryStats.allRuns);
        // The run stores the death as the integer value of SchlichtColor.WHITE.
        Assert.Equal((int)SchlichtColor.WHITE, run.PlayerDeath);
        // The new run begins with black still out of its vehicle.
        Assert.True(Engine.RunUntil(() => Black.HasControl && White.HasControl && !Black.IsInvincible, 300));
        // After the restart, Black still has no vehicle.
        Assert.Null(Black.Vehicle);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AVehiclePressedBetweenTheScreenEdgeAndABlockIsCrushed()
    {
        Transform block = null;
        StartLevel(VehicleMechanic.Transfer, content: root =>
        {
            block = Node("Block", root, typeof(Activator_Object), typeof(Action_Base)).transform;
            // noDamage is set on the block's activator.
            block.GetComponent<Activator_Object>().noDamage = true;
            // The block starts four units above the middle of the level.
            block.position = new Vector3(0, 4, 0);
            Node("Blocker_Visual", block, typeof(Animator));
            Node("Catcher", block, typeof(BoxCollider2D), typeof(StreamActivationCatcher));
        });
        var mine = Black.Vehicle;
        // Held against the left screen edge alone, nothing happens.
        Engine.Press(KeyCode.A);
        Engine.RunFor(1.5f);
        // Black ends up past x = -8.5 with its health untouched.
        Assert.True(Black.transform.position.x < -8.5f);
        Assert.Equal(100, mine.Health);

        // A block pressing from the other side crushes it.
        Func<bool> press(Func<bool> until) => () => { block.position = Black.transform.position + new Vector3(0.5f, 0, 0); return until(); };
        Assert.True(Engine.RunUntil(press(() => mine.Health < 100), 10));
        // Health is lost in whole steps of 10.
        Assert.Equal(0, (100 - mine.Health) % 10);
        Assert.True(Engine.RunUntil(press(() => !mine.IsAlive), 60));
        // Reads the achievement flag through the Steamworks SteamUserStats API.
        Steamworks.SteamUserStats.GetAchievement("A_22_Lemons", out bool lemons);
        Assert.True(lemons);
        Assert.Empty(Engine.Errors);
    }
}
