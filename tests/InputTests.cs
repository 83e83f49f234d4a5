/*
 * Drives the input adaptor through a booted bootstrap scene with a simulated keyboard and pads.
 * BootWith attaches any pads before the scene is built, gives the adaptor its control schemes and
 * steps two frames. Each test then presses keys or sets pad controls, steps the engine, and checks
 * device mapping, player mechanics, menu calls, dead zones, rumble or a cheat combo. Player builds
 * the child hierarchy a player core's Awake looks up. LoadLevelWithPlayers places such players
 * through Engine.SceneContent before loading a level, so their mechanics exist when input is read.
 * Most tests end by asserting the engine logged no errors.
 */
using System.Collections.Generic;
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

/// <summary>A menu that records what the input adaptor asks of it.</summary>
class RecordingMenu : IMenu
{
    /// <summary>
    /// IsActive and IsPaused return these, so a test can hide or pause the menu between frames. The
    /// menu starts active and unpaused.
    /// </summary>
    public bool Active = true, Paused;
    /// <summary>
    /// Calls records every request by name, in order. Moves keeps only the directions, so one move
    /// appears in both lists.
    /// </summary>
    public readonly List<string> Calls = new List<string>();
    public readonly List<Vector2> Moves = new List<Vector2>();
    public void MoveSelection(Vector2 direction) { Calls.Add("Move"); Moves.Add(direction); }
    public void Confirm() => Calls.Add("Confirm");
    public void Back() => Calls.Add("Back");
    public void Pause() => Calls.Add("Pause");
    public bool IsPaused() => Paused;
    public bool IsActive() => Active;
}

public class InputTests : EngineTest
{
    /// <summary>
    /// Read through the bootstrapper on every use, so it always follows the scene the latest Boot
    /// built.
    /// </summary>
    static InControlAdaptor Adaptor => Bootstraper.Instance.InControlAdaptor;

    /// <summary>
    /// Two frames down, then two up, so the press and the release each land in frames of their own
    /// and the adaptor sees a whole tap.
    /// </summary>
    static void Tap(KeyCode key)
    {
        Engine.Press(key);
        Engine.Step(2);
        Engine.Release(key);
        Engine.Step(2);
    }

    /// <summary>
    /// Sets one pad control's raw value and steps so the adaptor reads it. The value stays until it
    /// is set again, which the pad combo relies on for the held trigger and bumper.
    /// </summary>
    static void Set(InputDevice pad, InputControlType control, float value, int frames = 2)
    {
        pad.GetControl(control).SetValue(value);
        Engine.Step(frames);
    }

    // The control schemes of the solo and team assets: one sprite a scheme.
    static void ControlSchemes(InControlAdaptor a)
    {
        // Solo mode offers only the two shared schemes, the same pair for each colour, with one
        // sprite per scheme index.
        a.SoloControls.PossibleBlackPlayer = a.SoloControls.PossibleWhitePlayer = new[] { PlayerInput.SharedKeyboard, PlayerInput.SharedController };
        a.SoloControls.Sprites = new[] { new Sprite { name = "SharedKeyboard" }, new Sprite { name = "SharedController" } };
        // The team lists pair up index by index. They match in their first three entries and
        // differ only in the last, Keyboard for black against Controller for white.
        a.Teamcontrols.PossibleBlackPlayer = new[] { PlayerInput.SharedKeyboard, PlayerInput.SharedController, PlayerInput.Controller, PlayerInput.Keyboard };
        a.Teamcontrols.PossibleWhitePlayer = new[] { PlayerInput.SharedKeyboard, PlayerInput.SharedController, PlayerInput.Controller, PlayerInput.Controller };
        // Team sprites are named after black's entries, index for index. GetSprite(2) is therefore
        // named Controller, whatever is currently available.
        a.Teamcontrols.Sprites = a.Teamcontrols.PossibleBlackPlayer.Select(p => new Sprite { name = p.ToString() }).ToArray();
    }

    /// <summary>
    /// Packs CurrentMode and the four Is...Active flags into one string, so a single assertion
    /// checks the whole mapping state.
    /// </summary>
    static string Flags(InControlAdaptor a) =>
        $"{a.CurrentMode} SK={a.IsSharedKeyboardActive} SC={a.IsSharedControllerActive} TC={a.IsTwoControllerActive} KC={a.IsKeyAndControllerActive}";

    /// <summary>
    /// Pads are attached inside the build callback, so they are present when the bootstrap scene is
    /// built and not seen as later device changes. The schemes are set afterwards, and two frames
    /// let the adaptor apply them.
    /// </summary>
    static Bootstraper BootWith(params InputDevice[] pads)
    {
        var boot = Boot(() => { foreach (var pad in pads) InputManager.AttachDevice(pad); });
        ControlSchemes(boot.InControlAdaptor);
        Engine.Step(2);
        return boot;
    }

    [Fact]
    public void DevicesAreFoundAndMappedForKeyboardPadsAndPadPlusKeyboard()
    {
        BootWith();
        var a = Adaptor;
        int changed = 0, controlsUpdated = 0;
        // The handlers are hooked after boot, so they count only changes made from here on.
        a.onDevicesChanged += _ => changed++;
        a.onPlayerControlsUpdate += () => controlsUpdated++;

        // Keyboard only: the start adds the keyboard device; both twin-stick sets read it.
        var keyboard = a.PlayerDevices.Single().Device;
        Assert.Equal(InputDeviceClass.Keyboard, keyboard.DeviceClass);
        Assert.Contains(keyboard, InputManager.Devices);
        Assert.Equal("TwinStickMode SK=True SC=False TC=False KC=False", Flags(a));
        Assert.All(a.SchlichtActionSets, s => Assert.Same(keyboard, s.Device));
        // Black is offered only SharedKeyboard with no pad present. The second sprite is therefore
        // expected to be null rather than the controller sprite.
        Assert.Equal(new[] { PlayerInput.SharedKeyboard }, a.SoloControls.GetAvailableInput(true));
        Assert.Equal("SharedKeyboard", a.SoloControls.GetSprite(0).name);
        Assert.Null(a.SoloControls.GetSprite(1));

        // A pad joins: it takes slot 0, the keyboard slot 1; the twin-stick sets now read the pad.
        var pad1 = new NativeInputDevice("Pad1");
        InputManager.AttachDevice(pad1);
        // A single attach is expected to raise onDevicesChanged twice but onPlayerControlsUpdate
        // only once.
        Assert.Equal(2, changed);
        Assert.Equal(1, controlsUpdated);
        Assert.Equal(new[] { "Pad1", "Unity Keyboard" }, a.PlayerDevices.Select(d => d.Device.Name));
        Assert.All(a.SchlichtActionSets, s => Assert.Same(pad1, s.Device));

        // Pad plus keyboard in two-player mode: the pad plays the first layout, the keyboard the second.
        a.AutoSetDeviceMapping();
        // With one pad and the keyboard, automatic mapping picks the two-player mapping: the first
        // action set reads the pad, the second the keyboard.
        Assert.Equal("SetTwoPlayerMapping", a.CurrentMapping);
        Assert.Equal(new InputDevice[] { pad1, keyboard }, a.SchlichtActionSets.Select(s => s.Device));
        // At available index 2, black gets Keyboard and white gets Controller. Index 3 is past
        // what is available and yields None, not an exception.
        Assert.Equal(PlayerInput.Keyboard, a.Teamcontrols.GetAvailablePlayerInput(true, 2));
        Assert.Equal(PlayerInput.Controller, a.Teamcontrols.GetAvailablePlayerInput(false, 2));
        Assert.Equal(PlayerInput.None, a.Teamcontrols.GetAvailablePlayerInput(false, 3));
        Assert.Equal("Controller", a.Teamcontrols.GetSprite(2).name);
        // Choosing that pair as the current team inputs is what sets TwoPlayers with only the
        // key-and-controller flag on.
        a.Teamcontrols.CurrentBlackInput = a.Teamcontrols.GetAvailablePlayerInput(true, 2);
        a.Teamcontrols.CurrentWhiteInput = a.Teamcontrols.GetAvailablePlayerInput(false, 2);
        Assert.Equal("TwoPlayers SK=False SC=False TC=False KC=True", Flags(a));

        // Two pads: only two devices play, so the keyboard drops out.
        var pad2 = new NativeInputDevice("Pad2");
        InputManager.AttachDevice(pad2);
        // Remapping after the second pad fills both action sets with pads, and the flags flip to
        // two controllers.
        a.AutoSetDeviceMapping();
        Assert.Equal(new InputDevice[] { pad1, pad2 }, a.SchlichtActionSets.Select(s => s.Device));
        Assert.Equal("TwoPlayers SK=False SC=False TC=True KC=False", Flags(a));
        // Each kept scheme is offered, though not in its asset's first slot; a null second entry counts as one device.
        Assert.Equal((PlayerInput.SharedController, PlayerInput.Controller), (a.SoloControls.GetAvailablePlayerInput(true, 0), a.Teamcontrols.GetAvailablePlayerInput(false, 0)));
        a.Teamcontrols.UpdateControls(new List<PlayerDevice> { a.PlayerDevices[0], null });
        Assert.Equal(new[] { PlayerInput.SharedController }, a.Teamcontrols.GetAvailableInput(true));
        // Both solo colours are set to black's first available control, the shared controller
        // here, which turns IsSharedControllerActive on.
        a.SoloControls.CurrentBlackInput = a.SoloControls.CurrentWhiteInput = a.SoloControls.AvailableBlackControls[0];
        Assert.True(a.IsSharedControllerActive);

        // Unplugging both pads leaves the keyboard; with the shared pad chosen, twin-stick falls back to it.
        a.SetDeviceMapping(PlayerMode.TwinStickMode);
        // No frame is stepped after detaching. The device list and action sets are checked at
        // once, so they must update within the detach calls.
        InputManager.DetachDevice(pad1);
        InputManager.DetachDevice(pad2);
        Assert.Same(keyboard, a.PlayerDevices.Single().Device);
        // Both action sets now read the same keyboard device.
        Assert.Equal(new[] { keyboard, keyboard }, a.SchlichtActionSets.Select(s => s.Device));
        a.AutoSetDeviceMapping();
        Assert.Equal("TwinStickMode SK=True SC=False TC=False KC=False", Flags(a));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void OnePadAtTheStartPlaysWithTheKeyboardAsTwoPlayers()
    {
        var pad = new NativeInputDevice("Pad");
        // Attached before boot, the pad alone makes start-up choose the two-player mapping.
        // PlayerDevices list the pad first and the keyboard second.
        BootWith(pad);
        var a = Adaptor;
        Assert.Equal("SetTwoPlayerMapping", a.CurrentMapping);
        Assert.Equal(new[] { false, true }, a.PlayerDevices.Select(d => d.Keyboard));
        Assert.Same(pad, a.SchlichtActionSets[0].Device);
        // GetAvailableInput(false) asks for white. With a pad present, both shared schemes are
        // offered.
        Assert.Equal(new[] { PlayerInput.SharedKeyboard, PlayerInput.SharedController }, a.SoloControls.GetAvailableInput(false));
    }

    // A player core as its scene object holds it: the children its Awake looks up, and a vehicle.
    // The behaviour stays disabled, so it wakes but does not start (starting needs a whole level).
    internal static PlayerControl Player(SchlichtColor color, Transform parent)
    {
        var go = new GameObject("Player");
        go.transform.SetParent(parent, false);
        // FreezeRotation is the constraint the reflect check expects to see restored after
        // release.
        go.AddComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
        Transform Child(string name, Transform p) { var c = new GameObject(name); c.transform.SetParent(p, false); return c.transform; }
        var core = Child("Core", go.transform);
        var coreCollider = Child("Core_Collider", core).gameObject;
        // The core collider carries both PlayerCoreVehicleControl and a circle. Damage_Collider is
        // a separate circle beside it.
        coreCollider.AddComponent<PlayerCoreVehicleControl>();
        coreCollider.AddComponent<CircleCollider2D>();
        Child("Damage_Collider", core).gameObject.AddComponent<CircleCollider2D>();
        Child("RoundCore", core);
        Child("QuadCore", core);
        Child("pt_Steps", core).gameObject.AddComponent<ParticleSystem>();
        var feedback = Child("Visual_Feedback", go.transform);
        Child("pt_Parts", feedback).gameObject.AddComponent<ParticleSystem>();
        Child("DeathFeedback", Child("Death", feedback)).gameObject.AddComponent<ParticleSystem>();
        var vehicle = Child("Vehicle", go.transform).gameObject;
        // The vehicle object starts inactive. Its VehicleControl is handed to pc.Vehicle directly
        // rather than found by lookup.
        vehicle.SetActive(false);
        var pc = go.AddComponent<PlayerControl>();
        pc.enabled = false;
        pc.Interactable_Color = color;
        pc.Vehicle = vehicle.AddComponent<VehicleControl>();
        pc.Vehicle.SplitUpPreviewParent = Child("SplitUp", vehicle.transform);
        return pc;
    }

    /// <summary>
    /// SceneContent runs as the level scene is built. Players go under an inactive root, so their
    /// Awake runs only at SetActive(true), after every player exists with its fields set. The list
    /// is filled inside that callback, so it holds players only once LoadLevel and the two steps
    /// have run.
    /// </summary>
    static PlayerControl[] LoadLevelWithPlayers(params SchlichtColor[] colors)
    {
        var players = new List<PlayerControl>();
        Engine.SceneContent = scene =>
        {
            var root = new GameObject("Players");
            root.SetActive(false);
            foreach (var c in colors) players.Add(Player(c, root.transform));
            root.SetActive(true);
            // The vehicles' mechanics, as entering a vehicle adds them.
            foreach (var p in players)
                foreach (var m in p.Interactable_Color == SchlichtColor.BLACK
                    ? new[] { typeof(TransferMechanic), typeof(SplitMechanic) }
                    : new[] { typeof(ReflectMechanic), typeof(ReflectRotateMechanic) })
                    p.AddMechanic(m);
        };
        Bootstraper.Instance.WorldOrder.LoadLevel("L_01_Forest");
        Engine.Step(2);
        return players.ToArray();
    }

    /// <summary>
    /// Reads the move vector of the player's MoveMechanic. LoadLevelWithPlayers never adds that
    /// mechanic, so these tests rely on it already being present.
    /// </summary>
    static Vector2 MoveValue(PlayerControl p) => p.AvailableMechanics[typeof(MoveMechanic)].VectorValue;

    [Fact]
    public void KeysDriveEachPlayersMechanicsInALevelButNotWhileTheMenuIsPaused()
    {
        BootWith();
        var players = LoadLevelWithPlayers(SchlichtColor.BLACK, SchlichtColor.WHITE);
        PlayerControl black = players[0], white = players[1];
        var transfers = new List<PlayerDevice>();
        Adaptor.onTransferAction += d => transfers.Add(d);

        // Twin-stick on one keyboard: the first layout steers black, the second white.
        Engine.Press(KeyCode.D);
        // Three frames let the press reach the mechanic. D belongs to the first layout, so only
        // black moves.
        Engine.Step(3);
        Assert.Equal(new Vector2(1, 0), MoveValue(black));
        Assert.Equal(Vector2.zero, MoveValue(white));
        Engine.Release(KeyCode.D);
        Engine.Step(2);
        Assert.Equal(Vector2.zero, MoveValue(black));

        // Held Q drives black's TransferMechanic to 1. Every transfer reported by the time of
        // release carries player number 0.
        Engine.Press(KeyCode.Q);
        Engine.Step(3);
        Assert.Equal(1f, black.AvailableMechanics[typeof(TransferMechanic)].FloatValue);
        Engine.Release(KeyCode.Q);
        Engine.Step(2);
        Assert.NotEmpty(transfers);
        Assert.All(transfers, d => Assert.Equal(0, d.PlayerNumber));

        // Split with too little health: the release is blocked and hides the preview.
        Assert.True(black.Vehicle.SplitUpPreviewParent.gameObject.activeSelf);
        Tap(KeyCode.F);
        Assert.False(black.Vehicle.SplitUpPreviewParent.gameObject.activeSelf);

        // Reflect frees the white core's rotation while held; the arrows turn it meanwhile.
        Engine.Press(KeyCode.RightControl);
        Engine.Press(KeyCode.UpArrow);
        Engine.Step(3);
        Assert.Equal(RigidbodyConstraints2D.None, white.PlayerRigid.constraints);
        Assert.Equal(new Vector2(0, 1), white.AvailableMechanics[typeof(ReflectRotateMechanic)].VectorValue);
        Engine.Release(KeyCode.RightControl);
        Engine.Release(KeyCode.UpArrow);
        Engine.Step(2);
        Assert.Equal(RigidbodyConstraints2D.FreezeRotation, white.PlayerRigid.constraints);

        // While the menu is paused nothing reaches the players.
        var menu = new RecordingMenu { Paused = true };
        Adaptor.CurrentMenu = menu;
        Engine.Press(KeyCode.A);
        Engine.Step(3);
        Assert.Equal(Vector2.zero, MoveValue(black));
        // A is still held, so once the menu unpauses, the next frames move black left with no new
        // press.
        menu.Paused = false;
        Engine.Step(2);
        Assert.Equal(new Vector2(-1, 0), MoveValue(black));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MenuInputNavigatesConfirmsAndGoesBackWithACooldownAndPausesInALevel()
    {
        BootWith();
        var a = Adaptor;
        var menu = new RecordingMenu();
        a.CurrentMenu = menu;
        var anyButton = new List<PlayerDevice>();
        var confirms = new List<PlayerDevice>();
        a.OnAnyButton += d => anyButton.Add(d);
        a.onConfirmAction += d => confirms.Add(d);

        // Space in the first layout confirms once, and OnAnyButton reports player 0.
        Tap(KeyCode.Space);
        Assert.Equal(new[] { "Confirm" }, menu.Calls);
        Assert.Equal(0, anyButton.Single().PlayerNumber);

        // The second layout confirms with Return: its set is the second, on the same keyboard.
        Engine.RunFor(0.3f);
        // The 0.3 s before this tap outlasts the 0.2 s menu cooldown left by the earlier confirm.
        Tap(KeyCode.Return);
        Assert.Equal(1, confirms.Last().PlayerNumber);
        Assert.Same(a.PlayerDevices[0].Device, confirms.Last().Device);

        // Holding a direction moves the selection once per 0.2 s cooldown.
        menu.Calls.Clear();
        Engine.Press(KeyCode.D);
        Engine.RunFor(0.5f);
        Engine.Release(KeyCode.D);
        // Held for 0.5 s with a 0.2 s cooldown, the selection moves about three times, at roughly
        // 0, 0.2 and 0.4 s. The range 2 to 4 allows for frame timing.
        Assert.InRange(menu.Calls.Count, 2, 4);
        Assert.All(menu.Moves, m => Assert.Equal(new Vector2(1, 0), m));

        // Both layouts bind Backspace; the cooldown lets only one Back through.
        Engine.RunFor(0.3f);
        menu.Calls.Clear();
        Tap(KeyCode.Backspace);
        Assert.Equal(new[] { "Back" }, menu.Calls);

        // While blocked, Space does nothing and Calls still holds only Back. After unlocking, the
        // next Space confirms again.
        a.BlockMenuInput();
        Engine.RunFor(0.3f);
        Tap(KeyCode.Space);
        Assert.Equal(new[] { "Back" }, menu.Calls);
        a.UnlockMenuInput();
        Tap(KeyCode.Space);
        Assert.Equal(new[] { "Back", "Confirm" }, menu.Calls);

        // In a level a hidden menu ignores navigation, but Escape pauses.
        LoadLevelWithPlayers();
        menu.Active = false;
        menu.Calls.Clear();
        Engine.RunFor(0.3f);
        Tap(KeyCode.S);
        Tap(KeyCode.Escape);
        Assert.Equal(new[] { "Pause" }, menu.Calls);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void StickDeadZoneOptionDecidesWhetherAPushNavigatesTheMenu()
    {
        var pad = new NativeInputDevice("Pad");
        BootWith(pad);
        var menu = new RecordingMenu();
        Adaptor.CurrentMenu = menu;

        // The menu's dead zone (as MainMenu.ActivateMenuControllerDeadzone sets it): 0.5 both ways.
        Adaptor.ChangeControllerDeadzone(0.5f, 0.5f);
        // The dead zone is applied to the right stick as well, not only to the left stick pushed
        // below.
        Assert.Equal(0.5f, pad.RightStick.LowerDeadZone);
        // A push of 0.4 stays inside the 0.5 lower dead zone and gives no move. A push of 0.6
        // passes it and gives one (1, 0) move.
        Set(pad, InputControlType.LeftStickRight, 0.4f, 3);
        Assert.Empty(menu.Moves);
        Set(pad, InputControlType.LeftStickRight, 0.6f, 3);
        Assert.Equal(new Vector2(1, 0), menu.Moves.Single());
        // Ten frames at rest let the stick settle and the cooldown pass before the next push.
        Set(pad, InputControlType.LeftStickRight, 0f, 10);

        // Restoring brings back the stick's own dead zones, and the small push counts again.
        Adaptor.ChangeControllerDeadzone(-1, -1, true);
        Assert.Equal((0.2f, 0.9f), (Adaptor.CurrentLowerDeadZone, Adaptor.CurrentUpperDeadZone));
        Set(pad, InputControlType.LeftStickRight, 0.4f, 3);
        Assert.Equal(2, menu.Moves.Count);
        // The value is rescaled between the restored zones: (0.4 − 0.2) / (0.9 − 0.2) = 0.2 / 0.7
        // ≈ 0.286, compared to three decimals.
        Assert.Equal(0.2f / 0.7f, menu.Moves[1].x, 3);
    }

    /// <summary>
    /// Starts a named rumble for a colour, then steps one frame at a time for the given seconds.
    /// Returns the highest left-motor value seen and the value at the end; the right motor is not
    /// sampled.
    /// </summary>
    static (float max, float end) Rumble(string label, SchlichtColor color, NativeInputDevice pad, float seconds = 0.7f)
    {
        RumbleController.Instance.RumbleSetRumble(label, color);
        float max = 0;
        for (float t = 0; t < seconds; t += Time.deltaTime)
        {
            Engine.Step();
            max = Mathf.Max(max, pad.LeftMotor);
        }
        return (max, pad.LeftMotor);
    }

    [Fact]
    public void RumbleSetsVibrateThePlayersPadAlongTheirCurveAndStop()
    {
        BootWith();
        // The controller is created after boot and reached through RumbleController.Instance.
        var rumble = Make<RumbleController>();
        rumble.allowRumble = true;
        // A straight line from (0, 0) to (1, 1) with slope 1 at both keys. It serves as the
        // default easing and as the Transfer set's easing.
        var linear = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        rumble.DefaultEasing = linear;
        rumble.RumbleSets.Add(new RumbleSet { Lable = "Transfer", Strength = 0.8f, Duration = 0.5f, RumbleEasing = linear });
        NativeInputDevice pad1 = new NativeInputDevice("Pad1"), pad2 = new NativeInputDevice("Pad2");
        InputManager.AttachDevice(pad1);

        // Twin-stick: either colour rumbles the one pad.
        RumbleController.Instance.RumbleSetRumble("Transfer", SchlichtColor.WHITE);
        Engine.RunFor(0.25f);
        // A quarter second into the 0.5 s set, a value near 0.4 is expected, half of the 0.8
        // strength on the linear curve. The range leaves room for frame steps, and both motors
        // must match.
        Assert.InRange(pad1.LeftMotor, 0.3f, 0.5f);
        Assert.Equal(pad1.LeftMotor, pad1.RightMotor);
        // After 0.65 s in all, past the 0.5 s duration, the motor must be fully stopped.
        Engine.RunFor(0.4f);
        Assert.Equal(0f, pad1.LeftMotor);

        // An unknown label rumbles softly and briefly.
        Assert.Equal(0.1f, Rumble("Nothing", SchlichtColor.BLACK, pad1).max, 1);

        // Two players: white's rumble goes to the second pad only.
        InputManager.AttachDevice(pad2);
        // With two pads mapped as two players, white's rumble peaks between 0.7 and 0.8 on pad2,
        // near the set's 0.8 strength, and ends at zero. The final call shows pad1 never moves.
        Adaptor.SetDeviceMapping(PlayerMode.TwoPlayers);
        var (max, end) = Rumble("Transfer", SchlichtColor.WHITE, pad2);
        Assert.InRange(max, 0.7f, 0.8f);
        Assert.Equal(0f, end);
        Assert.Equal(0f, Rumble("Transfer", SchlichtColor.WHITE, pad1).max);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PadComboSkipsLevelsOnlyWithCheats()
    {
        var pad = new NativeInputDevice("Pad");
        var boot = BootWith(pad);
        LoadLevelWithPlayers();
        // Holds the left trigger and bumper, presses the d-pad direction for one frame and
        // releases it over three. The trigger and bumper stay held between calls.
        void Combo(InputControlType dpad)
        {
            pad.GetControl(InputControlType.LeftTrigger).SetValue(1);
            pad.GetControl(InputControlType.LeftBumper).SetValue(1);
            Set(pad, dpad, 1, 1);
            Set(pad, dpad, 0, 3);
        }

        // Without cheats the combo leaves the active scene unchanged. With CheatsEnabled, right
        // goes to the next level and left goes back.
        Combo(InputControlType.DPadRight);
        Assert.Equal("L_01_Forest", SceneManager.GetActiveScene().name);
        boot.CheatsEnabled = true;
        Combo(InputControlType.DPadRight);
        Assert.Equal("L_048a_T_TeamPlay", SceneManager.GetActiveScene().name);
        Combo(InputControlType.DPadLeft);
        Assert.Equal("L_01_Forest", SceneManager.GetActiveScene().name);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ALoneWhitePlayerIsFoundByItsNumber()
    {
        BootWith();
        // The only player is white, yet it still answers RightArrow from the second layout.
        var white = LoadLevelWithPlayers(SchlichtColor.WHITE).Single();
        Engine.Press(KeyCode.RightArrow);
        Engine.Step(3);
        Assert.Equal(new Vector2(1, 0), MoveValue(white));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ADestroyedAdaptorNoLongerAnswersDeviceChanges()
    {
        BootWith();
        var a = Adaptor;
        int changed = 0;
        a.onDevicesChanged += _ => changed++;
        // Destroy takes effect at the end of a frame, so one step runs before the pad is attached.
        // The handler must then never fire.
        Object.Destroy(a.gameObject);
        Engine.Step();
        InputManager.AttachDevice(new NativeInputDevice("Pad"));
        Assert.Equal(0, changed);
        Assert.Empty(Engine.Errors);
    }
}
