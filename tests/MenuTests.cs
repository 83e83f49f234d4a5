/*
 * End-to-end tests of the main menu on a booted engine. A MainMenu prefab and a minimal story
 * level are built in code from named parts. OpenMenu registers them as scene content, so loading
 * the menu scene or a level scene instantiates them. Tests then drive the menu with key presses or
 * with MoveSelection, Confirm and Back, and Settle runs the engine after each input until the ring
 * stops turning and any layer change ends, so assertions see final angles, texts and scenes.
 * Together they check navigation, unlock states, the world and challenge order, saved options,
 * pause, exhibition mode and reopening after a world ends.
 */
using System;
using System.Linq;
using InControl;
using SelsaRio.InputHandling;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Menu.UI;
using SelsaRio.Schlicht.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The menu prefab's parts that MainMenu, RadialLayout, RadialElement and MenuAction look up by
/// name: the texts, the menu camera, the layers with their Points and Backgrounds, the settings text
/// and sprite, and the level layer, point and background prefabs.
/// </summary>
public class MenuTests : EngineTest
{
    /// <summary>
    /// The tests expect this world order: Forest is first, TeamPlay follows it, and Desert is a
    /// story challenge whose next level returns to the menu.
    /// </summary>
    const string Forest = "L_01_Forest", TeamPlay = "L_048a_T_TeamPlay", Desert = "L_081_C_Desert";
    static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>
    /// Looked up on every read, because each menu scene load instantiates a fresh copy of the
    /// prefab.
    /// </summary>
    static TextMeshPro SettingsText => GameObject.Find("SettingsText").GetComponent<TextMeshPro>();

    static GameObject Part(string name, Transform parent, params Type[] components)
    {
        var go = Engine.Prefab(name, parent);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    /// <summary>
    /// Points go under the layer's Points child, so that child must exist first. RadialElement is
    /// added after the renderer, the localizer and any action components given here.
    /// </summary>
    static GameObject Point(string name, Transform layer, params Type[] actions) =>
        Part(name, layer.Find("Points"), new[] { typeof(MeshRenderer), typeof(TextLocalizer) }.Concat(actions).Append(typeof(RadialElement)).ToArray());

    /// <summary>
    /// Each ring starts at 270 degrees and allows 50 degrees per gap between points. Five points
    /// give MaxAngle 200; one point still gives 50 because of Math.Max. Points and Backgrounds are
    /// created before the points, which Point needs.
    /// </summary>
    static RadialLayout Layer(string name, Transform menu, params string[] points)
    {
        var layer = Part(name, menu).AddComponent<RadialLayout>();
        layer.StartAngle = layer.SelectionAngle = 270;
        layer.MinAngle = 0;
        layer.MaxAngle = 50 * Math.Max(1, points.Length - 1);
        layer.AnimationTime = 0.3f;
        Part("Points", layer.transform);
        Part("Backgrounds", layer.transform);
        foreach (var p in points) Point(p, layer.transform);
        return layer;
    }

    /// <summary>
    /// Adds the component to an existing point, so unlike actions passed to Point, it comes after
    /// that point's RadialElement.
    /// </summary>
    static T Action<T>(RadialLayout layer, string point) where T : Component =>
        layer.transform.Find("Points/" + point).gameObject.AddComponent<T>();

    /// <summary>
    /// Sets the point's next layer and makes exactly one of NextIsDown and NextIsUp true. The Back
    /// points pass false.
    /// </summary>
    static void Link(RadialLayout from, string point, RadialLayout to, bool down = true)
    {
        var e = from.transform.Find("Points/" + point).GetComponent<RadialElement>();
        e.NextLayer = to;
        e.NextIsDown = down;
        e.NextIsUp = !down;
    }

    /// <summary>The MainMenu prefab: Start, World, Options, Pause, NewGame and Players layers.</summary>
    static GameObject MenuPrefab()
    {
        var root = Part("MainMenu", null, typeof(AudioSource));
        foreach (var n in new[] { "MenuText", "MenuText_Descriptions", "SideText_Left", "SideText_Right", "SettingsText" })
            Part(n, root.transform, typeof(TextMeshPro));
        Part("SettingsSprite", root.transform, typeof(SpriteRenderer));
        Part("_MainCamera_Menu", root.transform, typeof(Camera));
        Part("PauseBackground_Transparent", root.transform);

        // Point order is ring order: the first point sits at StartAngle and is the one shown on
        // open. That is why MenuText starts as Start and a first Confirm hits Start.
        var start = Layer("Start_Menu", root.transform, "Start", "Options", "Challenges", "Exhibition", "Exit");
        var worlds = Layer("World_Menu", root.transform, "W0", "W1", "W2", "W3", "W4", "CM0", "Back");
        var options = Layer("Options_Menu", root.transform, "Music", "Resolution", "Fullscreen", "FPS", "Language", "Controls", "Erase", "Back");
        var pause = Layer("Pause_Menu", root.transform, "Resume", "Restart", "Options", "Quit");
        var newGame = Layer("NewGame_Menu", root.transform, "NewGame", "Back");
        var players = Layer("Players_Menu", root.transform, "Team", "Back");
        // Every world point, including CM0 and Back, gets a background named after it with
        // _Background appended.
        foreach (Transform p in worlds.transform.Find("Points")) Part(p.name + "_Background", worlds.transform.Find("Backgrounds"), typeof(MeshRenderer));
        // Only the five world points check unlock state, so CM0 and Back are never locked by it.
        foreach (var w in new[] { "W0", "W1", "W2", "W3", "W4" }) Action<MenuAction_CheckWorldUnlock>(worlds, w);
        Action<MenuAction_SetGameMode>(start, "Start").Mode = GameMode.StoryMode;
        // Start carries both a game-mode action and MenuAction_DefineStart with two target layers.
        // A later test expects NewGame only once all levels are complete, and the world layer
        // otherwise.
        var define = Action<MenuAction_DefineStart>(start, "Start");
        define.StartGameLayer = newGame;
        define.WorldSelectionLayer = worlds;
        Link(start, "Options", options);
        Action<MenuAction_SetGameMode>(start, "Challenges").Mode = GameMode.ChallengeMode;
        Link(start, "Challenges", players);
        Action<MenuAction_ExhibitionLoad>(start, "Exhibition");
        Action<MenuAction_Exit>(start, "Exit");
        // All four sub-layers lead back to Start. Pause gets no PreviousLayer here.
        worlds.PreviousLayer = options.PreviousLayer = newGame.PreviousLayer = players.PreviousLayer = start;
        foreach (var l in new[] { worlds, options, newGame, players }) Link(l, "Back", start, false);
        Action<MenuAction_ChangeVolume>(options, "Music").channelName = "MusicVolume";
        Action<MenuAction_ChangeResolution>(options, "Resolution");
        Action<MenuAction_ChangeFullscreen>(options, "Fullscreen");
        Action<MenuAction_ChangeFPS>(options, "FPS");
        Action<MenuAction_ChangeLanguage>(options, "Language");
        Action<MenuAction_Controls>(options, "Controls");
        Action<MenuAction_EraseSave>(options, "Erase");
        Action<MenuAction_ResumePause>(pause, "Resume");
        Action<MenuAction_RestartLevel>(pause, "Restart");
        Link(pause, "Options", options);
        Action<MenuAction_PauseMainMenu>(pause, "Quit");
        Action<MenuAction_GetStartLevel>(newGame, "NewGame");
        Action<MenuAction_SetPlayerControls>(players, "Team").PlayStyle = PlayerMode.TwoPlayers;
        // Team sets player controls and then points its own NextLayer at the world layer. It has
        // no Link, so this is how confirming Team reaches World_Menu in the challenge test.
        var next = Action<MenuAction_SetNewNextlayer>(players, "Team");
        next.PointToChangeNextLayer = players.transform.Find("Points/Team").GetComponent<RadialElement>();
        next.NewNextLayer = worlds;

        var menu = root.AddComponent<MainMenu>();
        menu.Menu_Enter = new AudioClip { name = "Enter" };
        menu.Menu_Back = new AudioClip { name = "Back" };
        menu.Menu_Locked = new AudioClip { name = "Locked" };
        menu.Menu_Unlocked = new AudioClip { name = "Unlocked" };
        // Three arrays of four clips, named Move plus the two indexes. The key test only checks
        // that a move sound starts with Move0.
        menu.Menu_Move = Enumerable.Range(0, 3).Select(i => new AudioArray { layerMove = Enumerable.Range(0, 4).Select(j => new AudioClip { name = "Move" + i + j }).ToArray() }).ToArray();
        // The level layer, point and background are separate roots handed to the menu. The
        // expected layers such as W0_LevelMenu_ are built from them. MaxAngle 150 fits four points
        // 50 degrees apart.
        var levelLayer = Part("LevelLayer", null);
        Part("Points", levelLayer.transform);
        Part("Backgrounds", levelLayer.transform);
        // Back is the template's only fixed point and is marked as a back element. Level points
        // come before it, as the expected order Forest, TeamPlay, Desert, Back shows.
        Point("Back", levelLayer.transform).GetComponent<RadialElement>().elementType = elementTypes.back;
        var l2 = levelLayer.AddComponent<RadialLayout>();
        l2.StartAngle = l2.SelectionAngle = 270;
        l2.MinAngle = 0;
        l2.MaxAngle = 150;
        l2.AnimationTime = 0.3f;
        menu.Prefab_LevelLayer = levelLayer;
        menu.Prefab_MenuPoint = Part("Point", null, typeof(MeshRenderer), typeof(TextLocalizer), typeof(MenuAction_CheckLevelUnlock), typeof(RadialElement));
        menu.Prefab_Background = Part("Background", null, typeof(MeshRenderer));
        return root;
    }

    static GameObject Child(string name, Transform parent, params Type[] components)
    {
        // UI children use a RectTransform and SetParent with worldPositionStays false, and do not
        // go through Engine.Prefab the way Part does.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    /// <summary>A story level's objects that LevelControl finds: the level camera with its intro canvas and fader.</summary>
    static SelsaRio.Schlicht.Level.LevelControl BuildLevel()
    {
        var cam = new GameObject("_MainCamera_Standard", typeof(Camera), typeof(AudioListener)).transform;
        Child("GrayCircleFader", cam, typeof(MeshRenderer), typeof(Animator));
        var intro = Child("Intro_Canvas", cam, typeof(Canvas)).transform;
        foreach (var n in new[] { "WorldName", "WorldNumber", "LevelNumber" }) Child(n, intro, typeof(UnityEngine.UI.Text));
        Child("LevelName", intro, typeof(TextMeshProUGUI), typeof(TextLocalizer));
        Child("LoadingSpinner", intro);
        var go = new GameObject("_LevelControl");
        // Kept inactive until every field is set, so LevelControl and VisualCutSceneLogic wake
        // with the transitions, OneScreenLevel and npcRigids already assigned.
        go.SetActive(false);
        var cut = go.AddComponent<VisualCutSceneLogic>();
        cut.IntroScreen = cut.IntroLevelNumber = cut.IntroLevelName = ScriptableObject.CreateInstance<SelsaRio.Schlicht.Tools.SimpleTransition>();
        var level = go.AddComponent<SelsaRio.Schlicht.Level.LevelControl>();
        level.OneScreenLevel = false;
        // One NPC body, whose type the pause test expects to be Static while paused and Dynamic
        // after resuming.
        level.npcRigids = new[] { new GameObject("NPC").AddComponent<Rigidbody2D>() };
        go.SetActive(true);
        return level;
    }

    /// <summary>Boots, then loads the start menu scene, which holds the menu.</summary>
    static MainMenu OpenMenu(Action<Bootstraper> before = null)
    {
        var boot = Boot();
        var prefab = MenuPrefab();
        // Each of the five world background resource paths is registered to the same bg material.
        for (int i = 0; i < 5; i++) Engine.RegisterResource("WorldMenu/Materials/bg_Menu_W" + i, Resources.Load<Material>("bg"));
        // Runs on each scene load: the menu scene gets a new copy of the prefab, and level or
        // story scenes get the level objects.
        Engine.SceneContent = s =>
        {
            if (s.name == AbstractOrder.MainMenuScene_scenename) UnityEngine.Object.Instantiate(prefab);
            else if (s.name.StartsWith("L_") || s.name.StartsWith("Story_")) BuildLevel();
        };
        var fade = boot.MusicControl.MusicOrder.Title_Out = ScriptableObject.CreateInstance<SelsaRio.Schlicht.Tools.SimpleTransition>();
        fade.From = 1;
        fade.To = 0;
        // The boot gets two steps to finish starting before the callback changes it, and only then
        // is the start menu loaded. Callbacks therefore act on a started boot but an unopened
        // menu.
        Engine.Step(2);
        before?.Invoke(boot);
        boot.WorldOrder.LoadStartMenu();
        Engine.Step(2);
        return MainMenu.Instance;
    }

    /// <summary>
    /// The layer being shown, indexed by CurrentLayer into MenuLayers.
    /// </summary>
    static RadialLayout Current(MainMenu m) => m.MenuLayers[m.CurrentLayer];
    static string Selected(MainMenu m) => Current(m).CurrentSelected.name;

    /// <summary>Waits until the ring's points have stopped turning, then for a layer change (0.3 s) to end.</summary>
    static void Settle()
    {
        Engine.Step(2);
        // RunUntil stops once every element of the current layer is cooled and not tweening, with
        // 600 as its limit. RunFor then covers a 0.3 s layer change with 0.05 s to spare.
        Engine.RunUntil(() => Current(MainMenu.Instance).RadialElements.All(e => e._cooled && !e.isTweening), 600);
        Engine.RunFor(0.35f);
    }

    static void Move(MainMenu m, float x, float y = 0)
    {
        m.MoveSelection(new Vector2(x, y));
        Settle();
    }

    static void Back(MainMenu m)
    {
        m.Back();
        Settle();
    }

    static void Confirm(MainMenu m)
    {
        m.Confirm();
        Settle();
    }

    static void Key(MainMenu m, KeyCode key)
    {
        // The key is held over one engine step and released before settling, so each call is a
        // single press.
        Engine.Press(key);
        Engine.Step();
        Engine.Release(key);
        Settle();
    }

    [Fact]
    public void KeysTurnTheRingFocusTheEntriesChangeLayersAndPlayTheirSounds()
    {
        var m = OpenMenu();
        var sounds = m.GetComponent<AudioSource>().PlayedOneShots;
        // In the menu the lower dead zone is expected at 0.5; the pause test expects 0.2 inside a
        // level.
        Assert.Equal(0.5f, Bootstraper.Instance.InControlAdaptor.CurrentLowerDeadZone);
        Assert.Equal("Start", m.MenuText.text);
        // A from Start wraps the selection to the last point, Exit. The previews then list the
        // other points without Exit, and a move sound plays.
        Key(m, KeyCode.A);
        Assert.Equal("Exit", Selected(m));
        Assert.Equal("Exit", m.MenuText.text);
        Assert.StartsWith("Start  Options  Challenges  ", m.RightPreviewText.text);
        Assert.DoesNotContain("Exit", m.LeftPreviewText.text + m.RightPreviewText.text);
        Assert.StartsWith("Move0", sounds.Last().name);
        Key(m, KeyCode.D);
        Key(m, KeyCode.D);
        Key(m, KeyCode.D);
        // Right turns push the points clockwise one after another and keep them 50° apart, as left turns do.
        Assert.Equal(new[] { 170f, 220f, 270f, 60f, 120f }, Current(m).RadialElements.Select(e => e.Angle));
        Key(m, KeyCode.A);
        Assert.Equal("Options", Selected(m));
        // Space confirms Options, which links down to the options layer. Its first point, Music,
        // shows the stored volume 8, and W raises it to 9.
        Key(m, KeyCode.Space);
        Assert.Equal("Options_Menu", Current(m).name);
        Assert.Contains(sounds, c => c.name == "Enter");
        Assert.Equal("8", SettingsText.text);
        Key(m, KeyCode.W);
        Assert.Equal("9", SettingsText.text);
        Key(m, KeyCode.D);
        Assert.Equal("Resolution", Selected(m));
        Assert.Equal("1920 x 1080", SettingsText.text);
        // Backspace returns to Start, plays the back clip and clears the settings text.
        Key(m, KeyCode.Backspace);
        Assert.Equal("Start_Menu", Current(m).name);
        Assert.Equal("Back", sounds.Last().name);
        Assert.Equal("", SettingsText.text);
        // A left turn from above 270 to a smaller angle runs up through 360; one ending just below 360 pushes its left neighbour past 0.
        var (options, challenges) = (Point(m, "Options"), Point(m, "Challenges"));
        // RotateAnimation is started directly on single points, bypassing MoveSelection, to test
        // the wrap at 360 degrees.
        challenges.StartCoroutine(challenges.RotateAnimation(20, 0.3f, false));
        Engine.Step(3);
        Assert.InRange(challenges.Angle, 321, 359);
        Settle();
        options.StartCoroutine(options.RotateAnimation(350, 0.3f, false));
        Settle();
        Assert.Equal(new[] { 220f, 350f, 70f, 110f, 170f }, Current(m).RadialElements.Select(e => e.Angle));
        Assert.Empty(Engine.Errors);
    }

    static RadialElement Point(MainMenu m, string name) => Current(m).RadialElements.Single(e => e.name == name);

    [Fact]
    public void TheRingsShowTheSavedProgressAndOnlyAnUnlockedLevelStarts()
    {
        var m = OpenMenu();
        // The test then expects Forest complete, TeamPlay unlocked, W0 unlocked and W1 locked.
        SaveManager.Instance.SaveStoryProgress(Forest, TeamPlay);
        Confirm(m);
        Assert.Equal("World_Menu", Current(m).name);
        Assert.Equal(LevelState.unlocked, Point(m, "W0").elementSaveState);
        Assert.Equal(LevelState.locked, Point(m, "W1").elementSaveState);
        Move(m, 1);
        // Confirming the locked W1 keeps the world layer open.
        Confirm(m);
        Assert.Equal("World_Menu", Current(m).name);
        // Seven points spaced 50 degrees from 270 wrap past 360: 270, 320, then 370 minus 360
        // gives 10, and so on up to 210.
        Move(m, -1);
        Assert.Equal(new[] { 270f, 320f, 10f, 60f, 110f, 160f, 210f }, Current(m).RadialElements.Select(e => e.Angle));   // the left turn back undoes the right one
        Confirm(m);
        // The level layer is named after the world point with _LevelMenu_ appended. A
        // Challenges0_LevelMenu_ layer holding Ring and Cross is expected as well.
        Assert.Equal("W0_LevelMenu_", Current(m).name);
        Assert.Equal(new[] { "Forest", "TeamPlay", "Desert", "Back" }, Current(m).RadialElements.Select(e => e.name));
        Assert.Equal(new[] { LevelState.complete, LevelState.unlocked, LevelState.locked }, Current(m).RadialElements.Take(3).Select(e => e.elementSaveState));
        Assert.Equal(new[] { false, false, true }, Current(m).RadialElements.Take(3).Select(e => e.IsChallenge));
        Assert.Equal(new[] { "Ring", "Cross", "Back" }, m.MenuLayers.Single(l => l.name == "Challenges0_LevelMenu_").RadialElements.Select(e => e.name));
        // Two right moves select the locked Desert, and confirming it keeps the menu scene. One
        // left move selects TeamPlay, whose Confirm loads its scene, sets exitFromMenu and
        // deactivates the menu.
        Move(m, 1);
        Move(m, 1);
        Confirm(m);
        Assert.Equal(AbstractOrder.MainMenuScene_scenename, Scene);
        Move(m, -1);
        Confirm(m);
        Assert.Equal(TeamPlay, Scene);
        Assert.True(Bootstraper.Instance.MusicControl.exitFromMenu);
        Assert.False(m.IsActive());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void LevelsFollowTheWorldOrderIntoTheMenuTheCreditsAndBack()
    {
        var boot = Boot();
        Engine.Step(2);
        var order = boot.WorldOrder;
        order.LoadLevel(Forest);
        Assert.True(order.IsStoryLevel && order.IsIngameLevel && !order.IsMenuScene);
        order.LoadNextLevel();
        Assert.Equal(TeamPlay, Scene);
        order.LoadPreviousLevel();
        Assert.Equal(Forest, Scene);
        order.LoadPreviousLevel();   // nothing comes before the first level
        Assert.Equal(Forest, Scene);
        order.LoadLevel(Desert);
        Assert.True(order.IsStoryChallenge);
        // Leaving the challenge that ends the first world returns to the menu after a few steps,
        // with FocusWorldIndex at 1.
        order.LoadNextLevel();
        Engine.Step(3);
        Assert.Equal(AbstractOrder.MainMenuScene_scenename, Scene);
        Assert.Equal(1, boot.FocusWorldIndex);
        Assert.True(order.IsMenuScene && !order.IsIngameLevel);
        // From the menu scene, LoadNextLevel is expected to load Forest.
        order.LoadNextLevel();
        Assert.Equal(Forest, Scene);
        order.LoadLevel("Story_W2_Intro");
        Assert.True(order.IsNarrationLevel);
        order.LoadPreviousLevel();
        Assert.Equal(Forest, Scene);
        // The last outro's next level is Credits, a scene that counts as in-game.
        order.LoadLevel("Story_W5_Outro_B");
        Assert.Equal("Credits", order.GetNextLevelName());
        order.LoadNextLevel();
        Assert.True(order.IsCreditScene && order.IsIngameLevel);

        // Console output is captured while stepping back from the credits, so the test can check
        // that no world lookup failure was printed. The writer is restored in finally.
        var log = new System.IO.StringWriter();
        var stdout = Console.Out;
        Console.SetOut(log);
        try { order.LoadPreviousLevel(); }
        finally { Console.SetOut(stdout); }
        Assert.Equal(AbstractOrder.MainMenuScene_scenename, Scene);
        // After the credits, FocusWorldIndex is expected to be -1.
        Assert.Equal(-1, boot.FocusWorldIndex);
        Assert.DoesNotContain("Couldn't find World", log.ToString());

        order.LoadTrailer();
        Assert.True(order.IsTrailerScene && !order.IsIngameLevel);
        order.LoadChallengeMenu();
        Assert.Equal(AbstractOrder.ChallengeMenuScene_scenename, Scene);
        // Challenge levels go through ChallengeOrder, where C_02_Cross follows C_01_Ring.
        boot.ChallengeOrder.LoadLevel("C_01_Ring");
        Assert.True(order.IsChallengeLevel);
        Assert.Equal("C_02_Cross", boot.ChallengeOrder.GetNextLevelName());
        // World index 2 is expected to start at Story_W3_Intro.
        order.LoadFirstLevelOfWorld(2);
        Assert.Equal("Story_W3_Intro", Scene);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void OptionsChangeShowAndSaveTheirSettings()
    {
        var m = OpenMenu();
        var boot = Bootstraper.Instance;
        var shown = new System.Collections.Generic.List<string>();
        // Change moves up or down on the selected option, records the shown value and moves right
        // to the next option. The sequence gives Music 9, Resolution 1600 x 900, Windowed, 30 FPS
        // and Deutsch.
        void Change(float up) { Move(m, 0, up); shown.Add(SettingsText.text); Move(m, 1); }
        Move(m, 1);
        Confirm(m);
        Change(1);
        Assert.True(boot.MusicControl.MainMixer.GetFloat("MusicVolume", out float db));
        // The volume of 9 is checked in decibels, through GetDBValue, on the mixer's MusicVolume
        // parameter.
        Assert.Equal(boot.MusicControl.GetDBValue(9), db);
        Change(-1);
        Change(1);
        Change(-1);
        Change(1);
        // Controls starts at TwinStickMode. Up, down and up again step to TwoPlayers, back, and to
        // TwoPlayers, which is kept.
        Assert.Equal("TwinStickMode", SettingsText.text);
        Move(m, 0, 1);
        shown.Add(SettingsText.text);
        Move(m, 0, -1);
        shown.Add(SettingsText.text);
        Change(1);
        Assert.Equal(new[] { "9", "1600 x 900", "Windowed", "30", "Deutsch", "TwoPlayers", "TwinStickMode", "TwoPlayers" }, shown);
        // The choices are expected to take effect at once on the screen, the frame rate, the
        // language and the player mode.
        Assert.Equal((1600, 900, false, 30), (Screen.width, Screen.height, Screen.fullScreen, Application.targetFrameRate));
        Assert.Equal("Deutsch", boot.LocalizationManager.currentLangKey);
        Assert.Equal(PlayerMode.TwoPlayers, boot.GameplayMode.PlayerMode);

        // A restart: passing over the options shows the saved values and keeps them.
        m = OpenMenu();
        Move(m, 1);
        Confirm(m);
        for (int i = 0; i < 5; i++) Move(m, 1);
        Assert.Equal("TwoPlayers", SettingsText.text);
        Move(m, 1);
        var s = SaveManager.Instance.Settings;
        Assert.Equal((9f, 1600, 900, false, 30, "Deutsch", (int)PlayerMode.TwoPlayers), (s.musicVolume, s.resolutionX, s.resolutionY, s.fullscreen, s.targetFPS, s.language, s.controlSheme));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ChallengesSetTheGameModeAndTheTeamPicksItsControls()
    {
        var m = OpenMenu(b =>
        {
            foreach (var c in new PlayerControls[] { b.InControlAdaptor.SoloControls, b.InControlAdaptor.Teamcontrols })
            {
                c.PossibleBlackPlayer = new[] { PlayerInput.SharedKeyboard, PlayerInput.Keyboard, PlayerInput.Controller };
                c.PossibleWhitePlayer = new[] { PlayerInput.SharedKeyboard, PlayerInput.Controller, PlayerInput.Controller };
                c.Sprites = new[] { Sprite.Create(null, default, default), Sprite.Create(null, default, default), null };
            }
        });
        var boot = Bootstraper.Instance;
        InputManager.AttachDevice(new NativeInputDevice("Pad"));
        Move(m, 1);
        Move(m, 1);
        // Two right moves reach Challenges. Confirming sets ChallengeMode, writes the challenge
        // stats file and opens the Players layer.
        Confirm(m);
        Assert.Equal(GameMode.ChallengeMode, boot.GameplayMode.GameMode);
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Dir, "DERU_SaveGames", "DERU_Challenge_Stats")));
        Assert.Equal("Players_Menu", Current(m).name);
        var sprite = GameObject.Find("SettingsSprite").GetComponent<SpriteRenderer>();
        Assert.True(sprite.enabled);
        // The settings sprite follows the team choice index: 0 on entering, 1 after moving down.
        Assert.Same(boot.InControlAdaptor.Teamcontrols.GetSprite(0), sprite.sprite);
        Move(m, 0, -1);
        Assert.Same(boot.InControlAdaptor.Teamcontrols.GetSprite(1), sprite.sprite);
        Confirm(m);
        var team = boot.InControlAdaptor.Teamcontrols;
        // Choice 1 pairs Keyboard for black with Controller for white, and the Team point's
        // PlayStyle gives TwoPlayers.
        Assert.Equal((PlayerInput.Keyboard, PlayerInput.Controller, PlayerMode.TwoPlayers), (team.CurrentBlackInput, team.CurrentWhiteInput, boot.GameplayMode.PlayerMode));
        Assert.Equal("World_Menu", Current(m).name);
        // Back on Start, Challenges is confirmed again. Moving up selects the SharedKeyboard
        // choice, which is expected to give TwinStickMode instead of TwoPlayers.
        Back(m);
        Confirm(m);
        Move(m, 0, 1);
        Confirm(m);
        Assert.Equal((PlayerInput.SharedKeyboard, PlayerMode.TwinStickMode), (team.CurrentBlackInput, boot.GameplayMode.PlayerMode));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PauseFreezesTheLevelAndItsMenuResumesRestartsOrQuits()
    {
        var m = OpenMenu();
        var boot = Bootstraper.Instance;
        // Start opens World_Menu, W0 opens its level ring, and Forest loads the level.
        Confirm(m);
        Confirm(m);
        Confirm(m);
        Engine.RunFor(2);
        var level = m.CurrentLevelControl;
        int resets = 0;
        level.onLevelReset += delay => resets++;
        Assert.Equal(0.2f, boot.InControlAdaptor.CurrentLowerDeadZone);
        // Escape is expected to pause the level: it freezes the NPC body, marks achievements
        // paused and restores the menu dead zone of 0.5.
        Key(m, KeyCode.Escape);
        Assert.True(m.IsPaused());
        Assert.Equal("Pause_Menu", Current(m).name);
        Assert.Equal((RigidbodyType2D.Static, true, 0.5f), (level.npcRigids[0].bodyType, boot.AchievementsManager.isPaused, boot.InControlAdaptor.CurrentLowerDeadZone));
        Confirm(m);
        Assert.False(m.IsPaused());
        Assert.Equal((RigidbodyType2D.Dynamic, false, 0.2f), (level.npcRigids[0].bodyType, boot.AchievementsManager.isPaused, boot.InControlAdaptor.CurrentLowerDeadZone));
        Steamworks.SteamFriends.ActivateGameOverlay("Friends"); // the player opens the Steam overlay
        // Opening the overlay and stepping once is expected to pause again without a key press.
        Engine.Step();
        Assert.True(m.IsPaused());
        // Restart is one move right from Resume. It resets the level once and records the run as a
        // player reset.
        Move(m, 1);
        Confirm(m);
        Assert.False(m.IsPaused());
        Assert.Equal(1, resets);
        Assert.True(boot.StatsManager.CurrentMemoryStats.allRuns.Single().WasPlayerReset);
        Key(m, KeyCode.Escape);
        // Quit is two moves right. It returns to the Start layer unpaused, records the run as quit
        // and writes the story stats file.
        Move(m, 1);
        Move(m, 1);
        Confirm(m);
        Assert.Equal(AbstractOrder.MainMenuScene_scenename, Scene);
        Assert.False(m.IsPaused());
        Assert.Equal("Start_Menu", Current(m).name);
        var run = SaveManager.Instance.StoryStats.allRuns.Last();
        Assert.Equal((Forest, true), (run.LevelName, run.WasPlayerQuit));
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Dir, "DERU_SaveGames", "DERU_Story_Stats")));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void StartLeadsToANewGameOnlyWhenAllIsCompleteErasingTheSaveUndoesItAndExitQuits()
    {
        var m = OpenMenu();
        var sm = SaveManager.Instance;
        // With every level complete, Start is expected to lead to NewGame, whose point loads
        // Forest.
        sm.StoryProgression = sm.CompleteAllLevels(sm.StoryProgression);
        Move(m, 1);
        Move(m, -1);
        Confirm(m);
        Assert.Equal("NewGame_Menu", Current(m).name);
        Assert.Equal(Forest, Point(m, "NewGame").LoadLevelName);
        Back(m);
        // In Options, two left moves from Music wrap past Back to Erase. Confirming it resets
        // progress to Forest unlocked and TeamPlay locked.
        Move(m, 1);
        Confirm(m);
        Move(m, -1);
        Move(m, -1);
        Confirm(m);
        Assert.Equal((LevelState.unlocked, LevelState.locked), (sm.StoryProgression.allLevels[Forest], sm.StoryProgression.allLevels[TeamPlay]));
        Back(m);
        // With progress erased, Start leads to the world layer again.
        Move(m, -1);
        Confirm(m);
        Assert.Equal("World_Menu", Current(m).name);
        Back(m);
        // One left move from Start reaches Exit, and only its Confirm requests quitting.
        Move(m, -1);
        Assert.False(Engine.QuitRequested);
        Confirm(m);
        Assert.True(Engine.QuitRequested);

        // A fresh boot reads the erased save, so Forest is not complete.
        Boot();
        Engine.Step(2);
        Assert.False(SaveManager.Instance.IsStoryLevelComplete(Forest));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AnIdleExhibitionPlaysTheTrailerAndItsEntryStartsTheFirstWorld()
    {
        var m = OpenMenu(b => { b.ExhibitionBuild = true; b.ExhibitionCountDown = 20; });
        // In an exhibition build the Exit point is inactive. One left move from Start therefore
        // lands on Exhibition, which loads Forest.
        Assert.False(m.MenuLayers[0].transform.Find("Points/Exit").gameObject.activeSelf);
        Move(m, -1);
        Assert.Equal("Exhibition", Selected(m));
        Confirm(m);
        Assert.Equal(Forest, Scene);
        // The countdown is 20 s. Forest is still loaded 30 s after loading, because the Escape
        // presses in between are expected to restart the countdown. Only 6 s more, 21 in all,
        // reach the trailer.
        Engine.RunFor(15);
        Key(m, KeyCode.Escape);
        Key(m, KeyCode.Escape);
        Engine.RunFor(15);
        Assert.Equal(Forest, Scene);
        Engine.RunFor(6);
        Assert.Equal(AbstractOrder.TrailerScene_scenename, Scene);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FinishingAWorldReopensTheMenuOnTheNextWorldWhereverItsRingWasLeft()
    {
        var m = OpenMenu();
        // W2 is left selected on the world ring before the level is played.
        Confirm(m);
        Move(m, 1);
        Move(m, 1);
        Assert.Equal("W2", Selected(m));
        Back(m);
        var order = Bootstraper.Instance.WorldOrder;
        order.LoadLevel(Desert);
        Engine.RunFor(2);
        // Finishing Desert ends the first world. The menu is expected to reopen on W1, the next
        // world, instead of the W2 left selected.
        order.LoadNextLevel();
        Engine.RunFor(5);
        Assert.Equal(AbstractOrder.MainMenuScene_scenename, Scene);
        Assert.Equal("World_Menu", Current(m).name);
        Assert.Equal("W1", Selected(m));
        Assert.Empty(Engine.Errors);
    }
}
