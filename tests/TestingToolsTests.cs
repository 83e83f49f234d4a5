/*
 * Tests for the game's testing tools: the bug report menu layer, the screenshot keys, the version
 * labels and the star-rating survey that testing builds show in levels. Small static helpers build
 * the fewest scene objects each feature looks up by name. They keep parents inactive until every
 * reference is wired, so components wake fully set up. Tap drives the keyboard through the
 * EngineTest base's Engine. Assertions such as Single on the Bugs and Screenshots folders take
 * each test to start without earlier output there, and every test ends by asserting Engine.Errors
 * is empty.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SelsaRio.Schlicht;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Menu.UI;
using SelsaRio.Schlicht.Testing;
using SelsaRio.Schlicht.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class TestingToolsTests : EngineTest
{
    /// <summary>A new child at height y (UI ones get a RectTransform); under an inactive parent nothing wakes yet.</summary>
    static GameObject Node(string name, Transform parent, bool ui = false, float y = 0)
    {
        // Passing the type to the constructor gives a UI node a RectTransform in place of the
        // plain Transform from creation.
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // With worldPositionStays false, the localPosition set next is measured from the new
        // parent. A null parent leaves the node at the scene root, as the version label test uses.
        go.transform.SetParent(parent, false);
        // Only the height is set. The bug panel helpers use it to stack their fields top to bottom
        // in the order they are listed.
        go.transform.localPosition = new Vector3(0, y, 0);
        return go;
    }

    /// <summary>
    /// Creates the node and adds T in one call, returning the component. Further components go on
    /// through component.gameObject.
    /// </summary>
    static T Add<T>(string name, Transform parent, bool ui = false, float y = 0) where T : Component => Node(name, parent, ui, y).AddComponent<T>();

    /// <summary>
    /// A full key press: pressed, held over two stepped frames, released, then settle seconds run.
    /// The survey tests pass shorter settles so that a second press lands inside a button's
    /// cooldown.
    /// </summary>
    static void Tap(KeyCode key, float settle = 1f)
    {
        Engine.Press(key);
        Engine.Step(2);
        Engine.Release(key);
        Engine.RunFor(settle);
    }

    static int[] PngSize(string file)
    {
        var b = File.ReadAllBytes(file);
        // Every PNG file begins with 0x89 followed by the ASCII letters PNG, so a file of another
        // format fails here.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, b.Take(4));
        // Width and height are the first two fields of the IHDR chunk data, starting at byte 16,
        // each four bytes big-endian. For 320, bytes 16..19 are 00 00 01 40, giving 1<<8 | 0x40 =
        // 320.
        return new[] { b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23] };
    }

    /// <summary>A menu layer with its Points (each a ring renderer and RadialElement, plus what add puts there).</summary>
    static RadialLayout Layer(string name, Transform menu, params (string name, Action<GameObject> add)[] points)
    {
        var layer = Node(name, menu);
        var pts = Node("Points", layer.transform);
        foreach (var p in points)
        {
            var go = Node(p.name, pts.transform);
            go.AddComponent<MeshRenderer>();
            // Each point's localization key is its own name, so the point names in the tests
            // double as keys.
            go.AddComponent<TextLocalizer>().Key = p.name;
            // add is null for points that need only the renderer and element; otherwise it
            // attaches the point's action before the RadialElement goes on.
            p.add?.Invoke(go);
            go.AddComponent<RadialElement>();
        }
        var l = layer.AddComponent<RadialLayout>();
        // Every layer gets the same values. Its 0.2 s animation is well inside Tap's default one
        // second settle.
        l.MaxAngle = 250;
        l.AnimationTime = 0.2f;
        return l;
    }

    /// <summary>
    /// Handles the bug report tests read or drive: the menu, the BugReport component, both input
    /// fields and the Send button placed between them.
    /// </summary>
    class BugMenu { public MainMenu Menu; public BugReport Report; public TMP_InputField Desc, Contact; public Button Send; }

    /// <summary>
    /// The fewest main menu objects MainMenu, its layers and the bug actions look up, with the bug
    /// report layer (BugReport on it, its panel under BugReportUI) behind the options layer's
    /// "Bug" point; then the menu is opened into it with the keyboard.
    /// </summary>
    static BugMenu OpenBugReport()
    {
        var m = new BugMenu();
        // Boot runs and is stepped before any menu object exists, so the localized texts the tests
        // check are available when the menu wakes.
        Boot();
        Engine.Step(2);
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var root = new GameObject("MainMenu");
        // The root stays inactive while everything under it is built; nothing under it wakes until
        // root.SetActive(true) below.
        root.SetActive(false);
        var t = root.transform;
        foreach (var n in new[] { "MenuText", "MenuText_Descriptions", "SideText_Left", "SideText_Right", "SettingsText" }) Add<TextMeshPro>(n, t);
        Add<SpriteRenderer>("SettingsSprite", t);
        Add<Camera>("_MainCamera_Menu", t);
        Node("PauseBackground_Transparent", t);
        // Every form field hangs from this panel node, so hiding the panel hides the whole form.
        var ui = Node("BugReportUI", t, true).transform;
        m.Desc = Add<TMP_InputField>("BugDescription", ui, true, 100);
        // The placeholder sits at Text Area/Placeholder under the description field, the path the
        // first test reads it from.
        Add<TextMeshProUGUI>("Placeholder", Node("Text Area", m.Desc.transform, true).transform, true);
        m.Send = Add<Button>("Send", ui, true, 0);
        m.Contact = Add<TMP_InputField>("Contact", ui, true, -100);
        // The bug camera renders into a 320 by 180 texture. The first test expects both the
        // screenshot sprite and the saved PNG to have exactly this size.
        var rt = new RenderTexture(320, 180, 24);
        var cam = Add<Camera>("BugCamera", t);
        cam.targetTexture = rt;

        var options = Layer("Options_Menu", t, ("Bug", null));
        // Bug layer points in order: Edit, Select, Save. Each D press moves one point on, so Save
        // is two presses from Edit.
        var bugLayer = Layer("BugReport_Menu", t,
            ("Edit", go => go.AddComponent<MenuAction_BugEdit>().BugTextInput = m.Desc),
            ("Select", go => go.AddComponent<MenuAction_BugSelect>()),
            ("Save", go => go.AddComponent<MenuAction_BugSave>()));
        Layer("Pause_Menu", t, ("Resume", null));
        var world = Layer("World_Menu", t, ("Back", null));
        Add<MeshRenderer>("Back_Background", Node("Backgrounds", world.transform).transform);
        // The link runs both ways: Bug leads down into the bug layer, and the bug layer's
        // PreviousLayer is options, which Backspace returns to.
        options.transform.Find("Points/Bug").GetComponent<RadialElement>().NextLayer = bugLayer;
        options.transform.Find("Points/Bug").GetComponent<RadialElement>().NextIsDown = true;
        bugLayer.PreviousLayer = options;

        var r = m.Report = bugLayer.gameObject.AddComponent<BugReport>();
        // Localization keys for the form's labels and feedback messages. The tests check the
        // English texts and, after a language switch, the German ones.
        r.TextKeyBugDesc = "BUGREPORT_DESC";
        r.TextKeyBugDescPlaceholder = "BUGREPORT_DESC_PLACEHOLDER";
        r.TextKeyBugScreenshot = "BUGREPORT_SCREENSHOT";
        r.TextKeyBugFeedback = "BUGREPORT_FEEDBACK";
        r.TextKeyBugFeedbackSend = "BUGREPORT_FEEDBACK_SEND";
        r.TextKeyBugFeedbackSendZip = "BUGREPORT_FEEDBACK_SEND_ZIP";
        r.TextKeyBugFeedbackError = "BUGREPORT_FEEDBACK_ERROR";
        r.LabelBugDesc = Add<Text>("LabelBugDesc", ui, true, 150);
        r.BugDescUI = m.Desc;
        r.BugFeedbackUI = Add<Text>("Feedback", ui, true, -200);
        r.BugFeedbackUI.color = Color.white;
        r.LabelScreenshot = Add<Text>("LabelScreenshot", ui, true, 300);
        r.ScreenshotUI = Add<Image>("Screenshot", ui, true, 400);
        r.BugCamera = cam;
        r.ButRenderTexture = rt;
        // includeInactive must be true because root is still inactive here, and inactive objects
        // are skipped otherwise. The actions on Select and Save get the BugReport created just
        // above.
        foreach (var a in bugLayer.GetComponentsInChildren<MenuAction_BugSelect>(true)) a.BugReport = r;
        foreach (var a in bugLayer.GetComponentsInChildren<MenuAction_BugSave>(true)) a.BugReport = r;

        // MainMenu is added last, still under the inactive root, so it wakes with every layer,
        // link and field already set.
        m.Menu = root.AddComponent<MainMenu>();
        m.Menu.BugReportUI = ui;
        // One AudioArray with four move clips, named Move0 to Move3.
        m.Menu.Menu_Move = new[] { new AudioArray { layerMove = Enumerable.Range(0, 4).Select(i => new AudioClip { name = "Move" + i }).ToArray() } };
        root.SetActive(true);
        Engine.Step(2);
        Assert.False(ui.gameObject.activeSelf); // the bug layer hides at start, and its panel with it
        Tap(KeyCode.Space); // the options layer's "Bug" point opens the bug report layer
        return m;
    }

    /// <summary>
    /// Name of the highlighted point on the menu's current layer, letting tests follow the
    /// selection by point name.
    /// </summary>
    static string Selected => MainMenu.Instance.MenuLayers[MainMenu.Instance.CurrentLayer].CurrentSelected.name;

    [Fact]
    public void BugReportOpensWithAScreenshotEditsMovesAndSavesADescribedBugIntoAZip()
    {
        var m = OpenBugReport();
        var r = m.Report;
        Assert.True(MainMenu.Instance.BugReportUI.gameObject.activeSelf);
        // The screenshot sprite keeps the 320 by 180 size of the bug camera's render texture.
        Assert.Equal(new[] { 320f, 180f }, new[] { r.ScreenshotUI.sprite.rect.width, r.ScreenshotUI.sprite.rect.height });
        Assert.Equal("Describe the bug", r.LabelBugDesc.text);
        Assert.Equal("What happened?", m.Desc.transform.Find("Text Area/Placeholder").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Screenshot", r.LabelScreenshot.text);
        // Opening the layer selects its first point.
        Assert.Equal("Edit", Selected);

        Tap(KeyCode.Space); // edit: the field takes the keys, the menu stays put
        // Because IgnoreMovement is true while editing, the D press below leaves the selection on
        // Edit.
        Assert.True(m.Desc.interactable && m.Desc.isFocused && MainMenu.Instance.IgnoreMovement);
        m.Desc.text = "The white gate flickers";
        Tap(KeyCode.D);
        Assert.Equal("Edit", Selected);
        // A second press on Edit ends editing: the field stops being interactable and the menu
        // moves again.
        Tap(KeyCode.Space);
        Assert.False(m.Desc.interactable || MainMenu.Instance.IgnoreMovement);

        Tap(KeyCode.D);
        Assert.Equal("Select", Selected);
        Tap(KeyCode.S); // down from the description: the button is selected
        Assert.Same(m.Send.gameObject, EventSystem.current.currentSelectedGameObject);
        Tap(KeyCode.S); // down from the button: the input field is clicked into
        Assert.True(m.Contact.isFocused);

        Tap(KeyCode.D);
        Assert.Equal("Save", Selected);
        Tap(KeyCode.Space);
        // Save writes one folder under Bugs. Its name, kept as ticks, also prefixes each file
        // inside and names the zip beside the folder.
        var folder = Directory.GetDirectories("Bugs").Single();
        string ticks = Path.GetFileName(folder);
        Assert.Equal("The white gate flickers", File.ReadAllText(Path.Combine(folder, ticks + "_BugDescription.txt")));
        Assert.Equal(new[] { 320, 180 }, PngSize(Path.Combine(folder, ticks + "_Screenshot.png")));
        using (var zip = ZipFile.OpenRead(Path.Combine("Bugs", ticks + ".zip")))
            Assert.Equal(new[] { ticks + "_BugDescription.txt", ticks + "_Screenshot.png" }, zip.Entries.Select(e => e.Name).OrderBy(n => n));
        // The feedback gives the folder's full path, and its colour stays white for a successful
        // save.
        Assert.Equal("Bug report saved in: '" + Path.GetFullPath(folder) + "'.\nPlease send us the zip file next to it.", r.BugFeedbackUI.text);
        Assert.True(r.BugFeedbackUI.gameObject.activeSelf);
        Assert.Equal(Color.white, r.BugFeedbackUI.color);
        Assert.Equal("Edit", Selected); // saving moves the selection on

        Tap(KeyCode.Backspace); // back to the options: the panel closes and is cleared
        Assert.False(MainMenu.Instance.BugReportUI.gameObject.activeSelf);
        // Leaving the layer empties the description and drops the screenshot sprite.
        Assert.Equal("", m.Desc.text);
        Assert.Null(r.ScreenshotUI.sprite);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AnEmptyDescriptionIsRefusedAndAWindowsPlayerLogGoesIntoTheReport()
    {
        var m = OpenBugReport();
        Tap(KeyCode.D);
        Tap(KeyCode.D);
        Assert.Equal("Save", Selected);
        // With the description still empty, Save is refused: the message turns red and no Bugs
        // folder is created.
        Tap(KeyCode.Space);
        Assert.Equal("Please describe the bug first.", m.Report.BugFeedbackUI.text);
        Assert.Equal(Color.red, m.Report.BugFeedbackUI.color);
        Assert.False(Directory.Exists("Bugs"));

        // A Windows player keeps its log in <process>_Data beside the Bugs folder.
        Application.platform = RuntimePlatform.WindowsPlayer;
        Directory.CreateDirectory(Process.GetCurrentProcess().ProcessName + "_Data");
        File.WriteAllText(Path.Combine(Process.GetCurrentProcess().ProcessName + "_Data", "output_log.txt"), "player log");
        // Switching the language key makes this save's feedback German.
        Bootstraper.Instance.LocalizationManager.currentLangKey = "Deutsch";
        m.Desc.text = "Stuck in a wall";
        // The refused save still moved the selection on from Save back to Edit.
        Assert.Equal("Edit", Selected);
        Tap(KeyCode.D);
        Tap(KeyCode.D);
        Assert.Equal("Save", Selected);
        Tap(KeyCode.Space);
        // The refused save left no folder, so this one is the only one.
        var folder = Directory.GetDirectories("Bugs").Single();
        Assert.Equal("player log", File.ReadAllText(Path.Combine(folder, "output_log.txt")));
        using (var zip = ZipFile.OpenRead(folder + ".zip"))
            Assert.Equal(3, zip.Entries.Count(e => e.Name == "output_log.txt" || e.Name.EndsWith("_BugDescription.txt") || e.Name.EndsWith("_Screenshot.png")));
        Assert.EndsWith("'.\nBitte schick uns die ZIP-Datei daneben.", m.Report.BugFeedbackUI.text);
        Assert.StartsWith("Fehlerbericht gespeichert in: '", m.Report.BugFeedbackUI.text);
        Assert.Equal(Color.white, m.Report.BugFeedbackUI.color);

        // A macOS player keeps its log in the home folder's Library/Logs/Unity.
        string home = Environment.GetEnvironmentVariable("HOME");
        // HOME points at the test's Dir so the report reads the log from a folder the test
        // controls. It is restored right after the save, before any assertion can fail.
        Environment.SetEnvironmentVariable("HOME", Dir);
        Application.platform = RuntimePlatform.OSXPlayer;
        Directory.CreateDirectory(Path.Combine(Dir, "Library", "Logs", "Unity"));
        File.WriteAllText(Path.Combine(Dir, "Library", "Logs", "Unity", "Player.log"), "mac log");
        Tap(KeyCode.D);
        Tap(KeyCode.D);
        Tap(KeyCode.Space);
        Environment.SetEnvironmentVariable("HOME", home);
        // The search covers all folders under Bugs, since a second report folder now sits beside
        // the first. Single shows only the macOS save picked up a Player.log.
        Assert.Equal("mac log", File.ReadAllText(Directory.GetFiles("Bugs", "Player.log", SearchOption.AllDirectories).Single()));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ScreenshotKeysWriteAPngOfTheScreenFromTheLevelCamera()
    {
        var boot = Boot();
        Engine.Step(2);
        // The screen resolution sets the PNG size here: 640 by 360.
        Screen.SetResolution(640, 360, false);
        // The camera takes the name the Bootstraper gives as its level camera.
        new GameObject(boot.LevelCamera).AddComponent<Camera>();
        // F5 alone writes one shot into Screenshots.
        Tap(KeyCode.F5, 0.1f);
        var shot = Directory.GetFiles("Screenshots").Single();
        Assert.Matches(@"^Game_\d{18}\.png$", Path.GetFileName(shot));
        Assert.Equal("00:01 05 :", SchlichtStatics.GetTimeOnly(65000));   // the same clock helpers show milliseconds as elapsed time
        Assert.Equal(new[] { 640, 360 }, PngSize(shot));
        // The last shot is also kept in memory as CurrentInstantScreenshot, at the same width.
        Assert.Equal(640, SchlichtStatics.CurrentInstantScreenshot.width);
        Tap(KeyCode.Print, 0.1f); // Print alone takes none
        Assert.Single(Directory.GetFiles("Screenshots"));
        // SysReq and Print are held together over the same frames, which Tap cannot do for two
        // keys, and together they take a second shot.
        Engine.Press(KeyCode.SysReq);
        Engine.Press(KeyCode.Print);
        Engine.Step(2);
        Engine.Release(KeyCode.SysReq);
        Engine.Release(KeyCode.Print);
        Engine.RunFor(0.1f);
        Assert.Equal(2, Directory.GetFiles("Screenshots").Length);
        // Break alone takes a third.
        Tap(KeyCode.Break, 0.1f);
        Assert.Equal(3, Directory.GetFiles("Screenshots").Length);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void VersionLabelsShowTheTrackedVersionAndTheProjectPhase()
    {
        var version = Add<Text>("Version", null, true);
        var phase = Add<Text>("Phase", null, true);
        // Both labels stay inactive while their components go on, so each wakes only after its
        // settings, such as the BETA phase, are in place.
        version.gameObject.SetActive(false);
        phase.gameObject.SetActive(false);
        version.gameObject.AddComponent<UpdateVersionUI>();
        phase.gameObject.AddComponent<GetVersionFromTrackingCode>().CurrentProjectPhase = GetVersionFromTrackingCode.ProjectPhase.BETA;
        version.gameObject.SetActive(true);
        phase.gameObject.SetActive(true);
        Engine.Step();
        // The label reads Version plus TrackedBundleVersion.Current.version, which is 1.0.12 here.
        Assert.Equal("Version " + TrackedBundleVersion.Current.version, version.text);
        Assert.Equal("Version 1.0.12", version.text);
        Assert.Equal("BETA", phase.text);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>The feedback canvas prefab: its question label and five rating stars, each labelled with its rating.</summary>
    static GameObject FeedbackPrefab()
    {
        var canvas = Engine.Prefab("FeedbackCanvas");
        var fc = canvas.AddComponent<FeedbackCanvas>();
        // The two sprite names, Off and On, are what Lit reads back from each star.
        fc.UnselectedRating = new Sprite { name = "Off" };
        fc.SelectedRating = new Sprite { name = "On" };
        fc.QuestionText = Engine.Prefab("Question", canvas.transform).AddComponent<Text>();
        var ratings = Engine.Prefab("Ratings", canvas.transform);
        for (int i = 0; i < 5; i++)
        {
            var star = Engine.Prefab("Star" + (i + 1), ratings.transform);
            star.AddComponent<Image>();
            star.AddComponent<Button>();
            var b = star.AddComponent<FeedbackButton>();
            b.IsRating = true;
            // IndexPos counts from zero, while the star's name and label count from one: Star3 has
            // IndexPos 2 and label 3.
            b.IndexPos = i;
            Engine.Prefab("Label", star.transform).AddComponent<Text>().text = (i + 1).ToString();
        }
        return canvas;
    }

    /// <summary>The objects a story level's LevelControl finds as it wakes and starts, with the survey's prefab and questions.</summary>
    static Action<Scene> Level(params string[] questions) => scene =>
    {
        // Assigned to Engine.SceneContent in BootToLevels, this builds the objects into the scene
        // loaded afterwards.
        var cam = new GameObject("_MainCamera_Standard");
        cam.AddComponent<Camera>();
        var intro = Node("Intro_Canvas", cam.transform, true);
        intro.AddComponent<Canvas>();
        foreach (var n in new[] { "WorldName", "WorldNumber", "LevelNumber" }) Add<Text>(n, intro.transform, true);
        Add<TextMeshProUGUI>("LevelName", intro.transform, true).gameObject.AddComponent<TextLocalizer>();
        Node("LoadingSpinner", intro.transform, true);
        Add<MeshRenderer>("GrayCircleFader", cam.transform).gameObject.AddComponent<Animator>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var go = new GameObject("_LevelControl");
        // _LevelControl is built inactive and woken last, so LevelControl finds the camera, intro
        // canvas and event system already present.
        go.SetActive(false);
        var cut = go.AddComponent<VisualCutSceneLogic>();
        // One SimpleTransition serves all four transition slots.
        cut.IntroScreen = cut.OutroScreen = cut.IntroLevelName = cut.IntroLevelNumber = ScriptableObject.CreateInstance<SimpleTransition>();
        var lc = go.AddComponent<LevelControl>();
        lc.OneScreenLevel = false;
        lc.Prefab_FeedbackCanvas = FeedbackPrefab();
        // Each question string becomes a FeedbackQuestions entry, in order. No strings give an
        // empty list, the case the last test checks.
        lc.Questions = questions.Select(q => new FeedbackQuestions { Question = q }).ToList();
        go.SetActive(true);
    };

    static Transform Stars => FeedbackCanvas.instance.transform.Find("Ratings");
    /// <summary>
    /// The five star sprite names from the first star on, joined by commas; a rating of 3 reads
    /// On,On,On,Off,Off.
    /// </summary>
    static string Lit => string.Join(",", Enumerable.Range(0, 5).Select(i => Stars.GetChild(i).GetComponent<Image>().sprite.name));

    static void Rate(int stars, float settle = 0.1f)
    {
        // Selects the star through the EventSystem, and Return then submits it. stars counts from
        // 1, so Rate(4) selects child index 3.
        EventSystem.current.SetSelectedGameObject(Stars.GetChild(stars - 1).gameObject, new BaseEventData(EventSystem.current));
        Tap(KeyCode.Return, settle);
    }

    static Bootstraper BootToLevels(bool testing, params string[] questions)
    {
        var boot = Boot();
        Engine.Step(2);
        // TestingBuild is set after Boot's frames and before any level loads.
        boot.TestingBuild = testing;
        Engine.SceneContent = Level(questions);
        return boot;
    }

    [Fact]
    public void TestingBuildLevelsAskTheirQuestionsLightTheStarsAndSaveTheRatings()
    {
        BootToLevels(true, "Was it fun?", "Was it hard?");
        SceneManager.LoadScene("L_01_Forest");
        Engine.Step(2);
        var survey = FeedbackCanvas.instance;
        // A testing build with questions shows the survey as the level loads, starting with the
        // first question.
        Assert.True(survey.gameObject.activeSelf && survey.SurveyVisible);
        Assert.Equal("Was it fun?", survey.QuestionText.text);
        // Rating 3 lights stars one to three and moves on to the next question.
        Rate(3);
        Assert.Equal("On,On,On,Off,Off", Lit);
        Assert.Equal("Was it hard?", survey.QuestionText.text);
        Rate(2);
        Assert.Equal("On,On,Off,Off,Off", Lit);
        // After the last answer the survey hides.
        Assert.False(survey.gameObject.activeSelf || survey.SurveyVisible);
        var file = Directory.GetFiles("Bugs", "Feedback_L_01_Forest_*.txt").Single();
        // One line per question, with the question and its rating split by a semicolon.
        Assert.Equal(new[] { "Was it fun?;3", "Was it hard?;2" }, File.ReadAllLines(file));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void OnePressGivesOneAnswerAndOnlyTestingBuildsWithQuestionsShowTheSurvey()
    {
        BootToLevels(false, "Was it fun?");
        SceneManager.LoadScene("L_01_Forest");
        Engine.Step(2);
        // Outside a testing build no FeedbackCanvas exists at all.
        Assert.Null(UnityEngine.Object.FindObjectOfType<FeedbackCanvas>());

        BootToLevels(true);
        SceneManager.LoadScene("L_01_Forest");
        Engine.Step(2);
        // A testing build with no questions builds the canvas but leaves it inactive.
        Assert.False(FeedbackCanvas.instance.gameObject.activeSelf);

        BootToLevels(true, "Was it fun?", "Was it hard?", "Again?");
        SceneManager.LoadScene("L_01_Forest");
        Engine.Step(2);
        Rate(4);
        Rate(4, 0.7f); // the same star again within its cooldown: no answer
        Assert.Equal("Was it hard?", FeedbackCanvas.instance.QuestionText.text);
        Rate(4);
        Assert.Equal("Again?", FeedbackCanvas.instance.QuestionText.text);
        Rate(5);
        // Three answers in one file: the repeated Rate(4) inside the cooldown added no line.
        Assert.Equal(new[] { "Was it fun?;4", "Was it hard?;4", "Again?;5" }, File.ReadAllLines(Directory.GetFiles("Bugs").Single()));
        Assert.Empty(Engine.Errors);
    }
}
