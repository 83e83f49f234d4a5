/*
 * Checks start-up behaviour in three parts. A single bootstrap keeps its services across scene
 * loads, removes any extra copies and reports each scene load as an ingame or menu event. The logo
 * intro fades its logos, loads the main menu while the bootstrap scene stays active, and hands
 * over to the menu after a key press. The asset bundle loader, run synchronously or
 * asynchronously, leaves a null entry for each absent bundle and lets levels and the menu load
 * from the loaded bundles.
 */
using SelsaRio.Schlicht.Tools;
using UnityEngine.UI;
using System.IO;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Settings;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : EngineTest
{
    [Fact]
    public void BootCreatesEachServiceOnceKeepsThemAndRoutesSceneLoads()
    {
        var boot = Boot();
        boot.ChallengeOrder = null;   // challenge mode locked
        Engine.Step(2);
        var services = new Object[] { boot.InControlManager, boot.InControlAdaptor, boot.ReplayAdaptor, boot.MusicControl, boot.SfxControl,
            boot.LocalizationManager, boot.SaveManager, boot.StatsManager, boot.AchievementsManager };
        // Unity's bool conversion of an Object is false once it is destroyed, so this checks that
        // every service exists.
        Assert.All(services, s => Assert.True(s));
        Assert.Single(Object.FindObjectsOfType<SaveManager>());

        var second = new GameObject("Bootstraper").AddComponent<Bootstraper>();
        Engine.Step();
        // Within one frame the second bootstrap destroys itself and Instance stays the first one.
        Assert.False(second);
        Assert.Same(boot, Bootstraper.Instance);

        string ingame = null, menu = null;
        // The handlers only note the scene name; the index is ignored.
        boot.OnIngameSceneLoaded += (name, index) => ingame = name;
        boot.OnMenuSceneLoaded += (name, index) => menu = name;
        // Scenes holding their own bootstrap: the copy hears the load before it is gone.
        Engine.SceneContent = scene =>
        {
            // Kept inactive while WorldOrder is set, so the copy's Awake runs with it assigned.
            var copy = new GameObject("Bootstraper");
            copy.SetActive(false);
            copy.AddComponent<Bootstraper>().WorldOrder = boot.WorldOrder;
            copy.SetActive(true);
        };
        SceneManager.LoadScene("L_01_Forest");
        Engine.Step();
        // A level scene raises OnIngameSceneLoaded on the surviving bootstrap.
        Assert.Equal("L_01_Forest", ingame);
        SceneManager.LoadScene(AbstractOrder.MainMenuScene_scenename);
        Engine.Step();
        Assert.Equal(AbstractOrder.MainMenuScene_scenename, menu);
        // After both loads the services still exist and there is still just one SaveManager.
        Assert.All(services, s => Assert.True(s));
        Assert.Single(Object.FindObjectsOfType<SaveManager>());
        Assert.Empty(Engine.Errors);
    }
}

public class LogoIntroTests : EngineTest
{
    /// <summary>
    /// A half-second transition between two values, used for fades and for the title move.
    /// </summary>
    static SimpleTransition Fade(float from, float to)
    {
        var t = ScriptableObject.CreateInstance<SimpleTransition>();
        t.AnimationTime = 0.5f;
        t.From = from;
        t.To = to;
        return t;
    }

    static GameObject Child(string name, Transform parent)
    {
        // UI children need a RectTransform, so it is added at creation.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    static LogoControl BuildLogoControl()
    {
        var go = new GameObject("LogoControl");
        // Inactive until every field is set, so LogoControl's Awake and OnEnable see a complete
        // setup.
        go.SetActive(false);
        var logo = go.AddComponent<LogoControl>();
        logo.Anim = go.AddComponent<Animator>();
        logo.AnimParameter = "Phase";
        logo.IntroLogo = Fade(0, 1);
        // One transition instance serves both the outro logo and the title fade-out.
        logo.OutroLogo = logo.TitleScreenFadeOut = Fade(1, 0);
        // Moving from 0 to 1000 is checked later as Top's final local y.
        logo.TitleScreenMove = Fade(0, 1000);
        logo.ShowLogoTime = 0.5f;
        logo.Logos = new[] { Child("Logo1", go.transform).AddComponent<Image>(), Child("Logo2", go.transform).AddComponent<Image>() };
        logo.Top = Child("Top", go.transform);
        logo.Circle = Child("Circle", go.transform);
        logo.DERULogo = Child("DERULogo", go.transform);
        logo.GARDERIOLogo = Child("GARDERIOLogo", go.transform);
        logo.GARDERIOLogo.AddComponent<Image>();
        logo.Circle.AddComponent<Image>();
        logo.PressKeyControllers = Child("PressKeyControllers", go.transform);
        logo.PressKeyBoard = Child("PressKeyBoard", go.transform);
        logo.KeyboardContollerRecommend = Child("KeyboardContollerRecommend", go.transform);
        logo.CopyRight = Child("CopyRight", go.transform);
        logo.Loading = Child("Loading", go.transform);
        logo.LoadingText = Child("LoadingText", go.transform);
        logo.PostEffCanvas = Child("PostEffCanvas", go.transform).AddComponent<Canvas>();
        logo.BootstrapCam = Child("BootstrapCam", go.transform).AddComponent<Camera>();
        go.SetActive(true);
        return logo;
    }

    [Fact]
    public void LogosFadeThenTheMenuLoadsBehindTheTitleAndAKeyActivatesIt()
    {
        LogoControl logo = null;
        // Built inside Boot, so LogoControl lives in the bootstrap scene.
        var boot = Boot(() => logo = BuildLogoControl());
        Engine.SceneContent = scene =>
        {
            if (scene.name == AbstractOrder.MainMenuScene_scenename)
                new GameObject("_MainCamera_Menu").AddComponent<Camera>();
        };

        Engine.RunFor(1.0f);
        // After one second the first logo is more than half visible and the second has not
        // started.
        Assert.True(logo.Logos[0].color.a > 0.5f);
        Assert.Equal(0f, logo.Logos[1].color.a);

        Engine.RunFor(3.5f);
        Assert.Equal(0f, logo.Logos[1].color.a, 2);
        // After 4.5 s the logos are done, the animator reports AssetbundleLoaded and the menu is
        // loaded while the bootstrap scene stays active.
        Assert.Equal((int)MainMenu.Anim_Phase.AssetbundleLoaded, logo.Anim.GetInteger("Phase"));
        Assert.True(SceneManager.GetSceneByName(AbstractOrder.MainMenuScene_scenename).isLoaded);
        Assert.Equal(AbstractOrder.Bootstrap_scenename, SceneManager.GetActiveScene().name);

        Engine.Press(KeyCode.Space);
        Engine.Step(2);
        Engine.Release(KeyCode.Space);
        Engine.Step(2);
        // The key press starts the hand-over, which shows the GARDERIO logo.
        Assert.True(logo.GARDERIOLogo.activeSelf);
        Engine.RunFor(2f);

        Assert.Equal((int)MainMenu.Anim_Phase.TitleScreenFadeOut, logo.Anim.GetInteger("Phase"));
        Assert.Equal(1000f, logo.Top.transform.localPosition.y, 1);
        // The title has moved fully and the menu scene is now active.
        Assert.Equal(AbstractOrder.MainMenuScene_scenename, SceneManager.GetActiveScene().name);
        Engine.Step(2);
        // Two frames later LogoControl is destroyed while the bootstrap remains.
        Assert.False(logo);
        Assert.True(boot);
        Assert.Empty(Engine.Errors);
    }
}

public class AssetBundleTests : EngineTest
{
    static string StreamingFile(string name, string scenePath)
    {
        // Writes one line, the scene path, into a streaming assets file; its name is what goes
        // into the load lists.
        Directory.CreateDirectory(Application.streamingAssetsPath);
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, name), scenePath + "\n");
        return name;
    }

    [Fact]
    public void SyncLoadKeepsAbsentBundlesAsNullAndLevelsLoadByTheirBundlePath()
    {
        var boot = Boot();
        var loader = boot.AssetBundleLoader;
        loader.StoryBundlesToLoad.Add(StreamingFile("story_w1", "Assets/Scenes/W1/L_01_Forest.unity"));
        loader.StoryBundlesToLoad.Add("absent_bundle");
        loader.ChallengeBundlesToLoad.Add("absent_challenges");

        loader.BootstrapAssetBundles();

        // Entries keep the order of the list, and an absent bundle leaves null in its slot.
        Assert.Equal("story_w1", loader.StoryAssetBundles[0].name);
        Assert.Null(loader.StoryAssetBundles[1]);
        Assert.Equal(new AssetBundle[] { null }, loader.ChallengeAssetBundles);
        Assert.False(loader.LoadingBundles);
        Assert.Equal("StandaloneLinuxUniversal", loader.PlatformPrefix);

        boot.WorldOrder.LoadLevel("L_01_Forest");
        Engine.Step();
        // Each level becomes the active scene one frame after LoadLevel.
        Assert.Equal("L_01_Forest", SceneManager.GetActiveScene().name);
        boot.WorldOrder.LoadLevel("L_048a_T_TeamPlay");
        Engine.Step();
        Assert.Equal("L_048a_T_TeamPlay", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void AsyncLoadFindsTheMenuBundleAndTheMenuSceneLoadsThroughIt()
    {
        var boot = Boot();
        var loader = boot.AssetBundleLoader;
        loader.LoadAsync = true;
        loader.AssetBundlesToLoad.Add("absent_general");
        loader.AssetBundlesToLoad.Add(StreamingFile("menu", "Assets/Scenes/" + AbstractOrder.MainMenuScene_scenename + ".unity"));
        boot.MenuSceneAssetBundleName = "menu";

        loader.BootstrapAssetBundles();
        // An async load is still running right after the call; RunUntil allows at most 100 tries
        // before it must finish.
        Assert.True(loader.LoadingBundles);
        Assert.True(Engine.RunUntil(() => !loader.LoadingBundles, 100));

        Assert.Null(loader.LoadedBundles[0]);
        // The absent bundle leaves null; the menu bundle, whose name matches
        // MenuSceneAssetBundleName, is also handed to the bootstrap.
        Assert.Same(loader.LoadedBundles[1], boot.MenuSceneAssetBundle);
        boot.WorldOrder.LoadStartMenu();
        Engine.Step();
        // LoadStartMenu makes the menu the active scene within one frame.
        Assert.Equal(AbstractOrder.MainMenuScene_scenename, SceneManager.GetActiveScene().name);
    }
}
