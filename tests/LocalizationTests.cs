/*
 * Tests of the localization layer on a booted engine. They cover looking up texts by key in the
 * current language, redrawing labels and the selected menu point when the saved language changes,
 * and switching labels between keyboard and controller text as pads attach and detach. They also
 * cover picking the first language from the system language and swapping sprite tags for button
 * icons. Most tests build their labels with the Label helper after Started and end by checking
 * that the engine logged no errors.
 */
using System.IO;
using System;
using InControl;
using SelsaRio.Platform;
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Menu.UI;
using TMPro;
using UnityEngine;
using Xunit;

public class LocalizationTests : EngineTest
{
    /// <summary>
    /// Only the first test reads these keys. For every LocalizationLanguage name it requires each
    /// key to return non-empty text when the second GetText argument is true, so adding a key here
    /// means it needs a translation in every language.
    /// </summary>
    static readonly string[] Keys =
    {
        "OPTIONSMENU_FULLSCREEN", "OPTIONSMENU_WINDOWED", "BUGREPORT_DESC", "BUGREPORT_DESC_PLACEHOLDER", "BUGREPORT_SCREENSHOT",
        "BUGREPORT_FEEDBACK", "BUGREPORT_FEEDBACK_SEND", "BUGREPORT_FEEDBACK_SEND_ZIP", "BUGREPORT_FEEDBACK_ERROR",
    };

    /// <summary>A scene label (TextMeshPro + TextLocalizer, plus what add puts on it), built inactive and then woken.</summary>
    static TextLocalizer Label(string key, Action<GameObject, TextLocalizer> add = null)
    {
        var go = new GameObject(key);
        // The object stays inactive while its components are added, so TextLocalizer wakes only
        // after Key and the add callback have set its fields. The pad test relies on this when it
        // builds a second label that must start with the controller text.
        go.SetActive(false);
        go.AddComponent<TextMeshPro>();
        var tl = go.AddComponent<TextLocalizer>();
        tl.Key = key;
        add?.Invoke(go, tl);
        go.SetActive(true);
        return tl;
    }

    /// <summary>
    /// Steps two frames after booting so the localization manager has finished its start work
    /// before a test reads texts. Tests that need the boot object itself repeat these two calls
    /// inline.
    /// </summary>
    static Localization Started()
    {
        var loc = Boot().LocalizationManager;
        Engine.Step(2);
        return loc;
    }

    [Fact]
    public void GetTextLooksUpTheShippedTableInTheCurrentLanguage()
    {
        var loc = Started();
        Assert.Equal("Fullscreen", loc.GetText("OPTIONSMENU_FULLSCREEN"));
        loc.currentLangKey = "Japanese";
        Assert.Equal("フルスクリーン", loc.GetText("OPTIONSMENU_FULLSCREEN"));
        // An unknown language name is expected to fall back: after the lookup, currentLangKey
        // itself reads English again.
        loc.currentLangKey = "Klingon";
        Assert.Equal("Windowed", loc.GetText("OPTIONSMENU_WINDOWED"));
        Assert.Equal("English", loc.currentLangKey);
        // A missing key returns the key unchanged unless the second argument is true, in which
        // case it returns an empty string. An empty key returns an empty string.
        Assert.Equal("NO_SUCH_KEY", loc.GetText("NO_SUCH_KEY"));
        Assert.Equal("", loc.GetText("NO_SUCH_KEY", true));
        Assert.Equal("", loc.GetText(""));
        // Every key the code names has its own text in every language.
        foreach (var lang in Enum.GetNames(typeof(LocalizationLanguage)))
        {
            loc.currentLangKey = lang;
            Assert.All(Keys, k => Assert.NotEqual("", loc.GetText(k, true)));
        }
        loc.currentLangKey = "Chinese";
        Assert.Equal("窗口", loc.GetText("OPTIONSMENU_WINDOWED"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SavedLanguageSettingRedrawsEveryLabelAndTheSelectedMenuPoint()
    {
        var boot = Boot();
        Engine.Step(2);
        var label = Label("OPTIONSMENU_WINDOWED");
        // The layer is never activated, so its components never wake. It only serves as the
        // point's ParentLayer, whose two text fields the selected point is expected to fill.
        var layerGo = new GameObject("Options_Menu");
        layerGo.SetActive(false);
        var layer = layerGo.AddComponent<RadialLayout>();
        layer.MenuText = Make<TextMeshPro>("MenuText");
        layer.MenuDescriptionText = Make<TextMeshPro>("MenuDescriptionText");
        var point = Label("OPTIONSMENU_FULLSCREEN", (go, tl) =>
        {
            tl.DescriptionKey = "BUGREPORT_SCREENSHOT";
            go.AddComponent<MeshRenderer>();
            var el = go.AddComponent<RadialElement>();
            el.ParentLayer = layer;
            // Because the point is selected, the language change must also rewrite the layer's
            // MenuText with the point's text and its MenuDescriptionText with the DescriptionKey
            // text.
            el.selected = true;
        });
        Engine.Step();
        Assert.Equal("Windowed", label.target.text);

        // Saving the language and stepping once is expected to redraw labels that already exist,
        // not only labels created afterward.
        boot.SaveManager.SaveLanguageSettings("Deutsch");
        Engine.Step();
        Assert.Equal("Fenster", label.target.text);
        Assert.Equal("Vollbild", point.target.text);
        Assert.Equal("Vollbild", layer.MenuText.text);
        Assert.Equal("Bildschirmfoto", layer.MenuDescriptionText.text);

        // The next start reads the saved language.
        var loc = Started();
        Assert.Equal("Deutsch", loc.currentLangKey);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void LabelsShowTheirKeyboardOrControllerTextAsPadsComeAndGo()
    {
        Started();
        Action<GameObject, TextLocalizer> variants = (go, tl) =>
        {
            // With both flags set, the label has a keyboard key and a controller key besides its
            // main Key. With no pad attached, the keyboard text is expected.
            tl.SpecifyKeyboardText = tl.SpecifyControllerText = true;
            tl.KeyboardText = "BUGREPORT_FEEDBACK_SEND_ZIP";
            tl.Controller = "BUGREPORT_FEEDBACK_SEND";
        };
        var label = Label("BUGREPORT_FEEDBACK", variants);
        Assert.Equal("Please send us the zip file next to it.", label.target.text);

        var pad = new NativeInputDevice("Pad");
        // Attaching an InControl device and stepping once is expected to switch existing labels to
        // the controller text. Detaching it switches them back.
        InputManager.AttachDevice(pad);
        Engine.Step();
        Assert.Equal("Please send us this folder.", label.target.text);
        // A label woken while a pad is there starts with the controller text.
        Assert.Equal("Please send us this folder.", Label("BUGREPORT_FEEDBACK", variants).target.text);

        InputManager.DetachDevice(pad);
        Engine.Step();
        Assert.Equal("Please send us the zip file next to it.", label.target.text);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FirstStartPicksTheSystemLanguage()
    {
        // The test assigns the system language, so the old value is restored in finally for the
        // tests that run after it.
        var old = Application.systemLanguage;
        try
        {
            // Each pair is a system language and the language key expected on a first start.
            // Korean is expected to fall back to English.
            foreach (var (system, lang) in new[] { (SystemLanguage.German, "Deutsch"), (SystemLanguage.Italian, "Italiano"),
                (SystemLanguage.ChineseSimplified, "Chinese"), (SystemLanguage.French, "French"), (SystemLanguage.Korean, "English") })
            {
                Application.systemLanguage = system;
                // Deleting the save folder makes every pass a first start. Without it, the
                // language saved by the previous pass would be read instead of the system
                // language.
                if (Directory.Exists("DERU_SaveGames")) Directory.Delete("DERU_SaveGames", true);
                var loc = Boot().LocalizationManager;
                Engine.Step(2);
                loc.GetText("OPTIONSMENU_FULLSCREEN");
                Assert.Equal(lang, loc.currentLangKey);
            }
        }
        finally { Application.systemLanguage = old; }
    }

    [Fact]
    public void LabelsExchangeButtonIconsForTheDesktopAndTheBlackSet()
    {
        Started();
        // The key is a literal with sprite tags and has no table entry, so GetText returns it
        // unchanged and PlatformIconFlipp rewrites the tags. By default 14 and 15 are swapped.
        var label = Label("Confirm <sprite=14> Back <sprite=15>", (go, tl) => go.AddComponent<PlatformIconFlipp>());
        Assert.Equal("Confirm <sprite=15> Back <sprite=14>", label.target.text);
        label.GetComponent<PlatformIconFlipp>().UseBlackIcon = true;
        // UpdateText is called explicitly after setting UseBlackIcon, before the text is read.
        // With the black set, 14 becomes 43 and 15 becomes 42.
        label.UpdateText();
        Assert.Equal("Confirm <sprite=43> Back <sprite=42>", label.target.text);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void IconExchangeTouchesOnlySpriteTagsAndKeepsItsPlaceAfterLongerIds()
    {
        // Only numbers inside sprite tags change, so the 14 in the size tag stays. 9 becomes 12
        // and 10 becomes 11. The first swap lengthens the string by one character, yet the second
        // tag must still be found. Ids with no swap, such as 99, pass through.
        var flipp = Make<PlatformIconFlipp>();
        Assert.Equal("<size=14>Boost <sprite=12> or <sprite=11>", flipp.ExchangeIcons("<size=14>Boost <sprite=9> or <sprite=10>"));
        Assert.Equal("<b>Go</b> <sprite=15> <sprite=99>", flipp.ExchangeIcons("<b>Go</b> <sprite=14> <sprite=99>"));
        Assert.Equal("no tags", flipp.ExchangeIcons("no tags"));
    }

    [Fact]
    public void ContextualTextNamesTheMissingControllerOrTheMode()
    {
        Started();
        var go = new GameObject("Hint");
        go.SetActive(false);
        // The TextMeshPro holds text before the component wakes. With CombineText set, the mode
        // text is expected in front of it, as "No pad Menu" shows.
        go.AddComponent<TextMeshPro>().text = " Menu";
        var hint = go.AddComponent<ControllerModeContextualText>();
        hint.CombineText = true;
        hint.NoControllerText = "No pad";
        hint.SharedControllerText = "Shared pad";
        go.SetActive(true);
        Engine.Step();
        Assert.Equal("No pad Menu", go.GetComponent<TextMeshPro>().text);

        // With a pad attached, the shared-controller text replaces the no-controller text while
        // the original text stays appended.
        InputManager.AttachDevice(new NativeInputDevice("Pad"));
        Engine.Step();
        Assert.Equal("Shared pad Menu", go.GetComponent<TextMeshPro>().text);
        Assert.Empty(Engine.Errors);
    }
}
