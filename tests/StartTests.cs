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
        var boot = Program.BuildBootstrapScene();
        Engine.Step(2);
        var services = new Object[] { boot.InControlManager, boot.InControlAdaptor, boot.ReplayAdaptor, boot.MusicControl, boot.SfxControl,
            boot.LocalizationManager, boot.SaveManager, boot.StatsManager, boot.AchievementsManager };
        Assert.All(services, s => Assert.True(s));
        Assert.Single(Object.FindObjectsOfType<SaveManager>());

        var second = new GameObject("Bootstraper").AddComponent<Bootstraper>();
        Engine.Step();
        Assert.False(second);
        Assert.Same(boot, Bootstraper.Instance);

        string ingame = null, menu = null;
        boot.OnIngameSceneLoaded += (name, index) => ingame = name;
        boot.OnMenuSceneLoaded += (name, index) => menu = name;
        SceneManager.LoadScene("L_01_Forest");
        Engine.Step();
        Assert.Equal("L_01_Forest", ingame);
        SceneManager.LoadScene(AbstractOrder.MainMenuScene_scenename);
        Engine.Step();
        Assert.Equal(AbstractOrder.MainMenuScene_scenename, menu);
        Assert.All(services, s => Assert.True(s));
        Assert.Single(Object.FindObjectsOfType<SaveManager>());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SaveAndSettingsFilesAreCreatedOnFirstStartAndReadOnTheNext()
    {
        var boot = Program.BuildBootstrapScene();
        Engine.Step(2);
        Assert.Equal(1, boot.SaveManager.Settings.startUps);
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(Dir, "DERU_SaveGames")));

        Engine.Reset();
        ClearSingletons();
        boot = Program.BuildBootstrapScene();
        Engine.Step(2);
        Assert.Equal(2, boot.SaveManager.Settings.startUps);
        Assert.Equal(TrackedBundleVersion.Current.version, boot.SaveManager.Settings.version);
    }
}
