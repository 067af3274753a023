/*
 * Tests open the settings from the main menu, and the older settings menu from its prototype
 * scene, and press their controls the way the pointer does. They check each change in three
 * places: the LocalSave values, the FMOD VCA volumes and the JSON files under persistentDataPath.
 * SettingsScreen is shared by both test classes. Its Open presses the menu's settings button and
 * waits for a Settings_Master, and its Press sends pointer-enter before pointer-click on one
 * PointerEventData. The internal statics PressYes, Vca and Saved belong to SettingsTests but are
 * also used by OlderSettingsMenuTests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The settings opened from the main menu, and the pointer on their buttons (a tab counts a click only while pointed at).</summary>
static class SettingsScreen
{
    /// <summary>Presses the main menu's settings button; the screen once it is in.</summary>
    public static Settings_Master Open(MainMenuScene menu)
    {
        menu.Buttons["UI_Settings"].onClick.Invoke();
        Settings_Master m = null;
        // The lambda stores the found screen in m while polling, and the assert fails if no
        // Settings_Master appears.
        Assert.True(Engine.RunUntil(() => (m = Object.FindObjectOfType<Settings_Master>()) != null));
        // The extra second lets the screen build its first tab before the caller looks for rows.
        Engine.RunFor(1f);
        return m;
    }

    /// <summary>Points at a button and clicks it, as the pointer does.</summary>
    public static void Press(Component button)
    {
        var pointer = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerEnterHandler);
        ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerClickHandler);
    }
}

// The settings screen (Settings_Master, its tabs and rows) opened from the main menu's settings button:
// a change applied, tested, left or reset to the defaults, and the fonts the accessibility option picks.
public class SettingsTests : MenuTest
{
    /// <summary>
    /// Read through Scene.Library on each access, so it always reflects the current LocalSave
    /// object.
    /// </summary>
    LocalSave Local => Scene.Library.UI_LocalSave;

    /// <summary>Opens the menu and presses its settings button; the screen once it has built its first tab.</summary>
    Settings_Master OpenSettings()
    {
        OpenMenu();
        return SettingsScreen.Open(Menu);
    }

    static void PressTab(Settings_Master m, string titleKey)
    {
        // The tab is matched by the key wrapped in single quotes within its text, and Single
        // throws unless exactly one tab matches.
        SettingsScreen.Press(m.tabParent.GetComponentsInChildren<UI_Settings_Tab>().Single(t => t.text.text.Contains("'" + titleKey + "'")));
        Engine.RunFor(1f);
    }

    /// <summary>
    /// Rows whose GameObject is m.listRef are left out; only the other rows are returned.
    /// </summary>
    static UI_Settings_Option[] Rows(Settings_Master m) =>
        m.listParent.GetComponentsInChildren<UI_Settings_Option>().Where(r => r.gameObject != m.listRef).ToArray();

    /// <summary>
    /// First throws when no row's title contains the quoted key.
    /// </summary>
    static UI_Settings_Option RowOf(Settings_Master m, string key) =>
        Rows(m).First(r => r.titleText.text.Contains("'" + key + "'"));

    static void Apply(Settings_Master m) => SettingsScreen.Press(m.applyButton.GetComponent<Button>());

    /// <summary>Presses the notice's yes button once it is bound.</summary>
    internal static void PressYes()
    {
        Engine.RunFor(1f);
        // Invokes the first active UIButtonUWP's baseAction directly instead of sending pointer
        // events.
        Object.FindObjectsOfType<UIButtonUWP>().First(b => b.gameObject.activeInHierarchy).baseAction.Invoke();
        Engine.RunFor(0.5f);
    }

    internal static float Vca(string name)
    {
        // Reads the volume of the VCA at path vca:/name into v.
        FMODUnity.RuntimeManager.GetVCA("vca:/" + name).getVolume(out float v);
        return v;
    }

    /// <summary>
    /// Parses the whole of LocalSave.json as a string-to-int map; a key that was never written
    /// throws KeyNotFoundException.
    /// </summary>
    internal static int Saved(string key) =>
        Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, int>>(
            File.ReadAllText(Path.Combine(Application.persistentDataPath, "LocalSave.json")))[key];

    [Fact]
    public void AListChangeIsAppliedAndWritten()
    {
        Settings_Master m = OpenSettings();
        Assert.Equal(4, m.tabParent.GetComponentsInChildren<UI_Settings_Tab>().Length - 1);
        PressTab(m, "SETTING_TAB_STORY");
        SettingsScreen.Press(RowOf(m, "SETTING_SKIP").list_right);
        Assert.True(m.applyButton.activeSelf);
        // Before Apply the change is only pending: the apply button shows and LocalSave still
        // holds 0.
        Assert.Equal(0, Local.SkipMode);
        Apply(m);
        Assert.Equal(1, Local.SkipMode);
        Assert.Equal(1, Saved("SETTING_SKIP"));
        Assert.False(m.applyButton.activeSelf);
    }

    [Fact]
    public void VolumesReachTheVcasOnApplyOnly()
    {
        Settings_Master m = OpenSettings();
        // Two presses take the sound setting from 10 to 8. The VCA stays at 1 until Apply, then
        // reads 8 / 10 = 0.8. That value also reaches New Line Sound, while Music Menu is left
        // alone.
        SettingsScreen.Press(RowOf(m, "SETTING_SOUND").slider_left);
        SettingsScreen.Press(RowOf(m, "SETTING_SOUND").slider_left);
        Assert.Equal(1f, Vca("Sound Menu"));
        Apply(m);
        Assert.Equal(0.8f, Vca("Sound Menu"), 3);
        Assert.Equal(0.8f, Vca("New Line Sound"), 3);
        Assert.Equal(1f, Vca("Music Menu"));
        Assert.Equal(8, Saved("SETTING_SOUND"));
    }

    [Fact]
    public void LeavingWithoutApplyKeepsTheLiveValue()
    {
        Settings_Master m = OpenSettings();
        SettingsScreen.Press(RowOf(m, "SETTING_MUSIC").slider_left);
        SettingsScreen.Press(m.ui_canvas.GetChild(0).Find("Close").GetComponent<Button>());
        // Answering yes leaves the screen without applying. The pending 9 is dropped, so music
        // stays 10 live, on the VCA and on disk, and MainMenuPanel returns to 0.
        PressYes();
        Assert.True(RunUntil(() => m == null));
        Assert.Equal(10, Local.GetAudioSetting(0));
        Assert.Equal(1f, Vca("Music Menu"));
        Assert.Equal(10, Saved("SETTING_MUSIC"));
        Assert.Equal(0, Scene.Library.Get_Int("MainMenuPanel").value);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ATestedSettingRevertsAfter15SecondsUnlessKept(bool kept)
    {
        Settings_Master m = OpenSettings();
        // Marks anti-aliasing as needing a test before it is kept. Pressing the row turns it from
        // 1 to 0, and Apply puts 0 in place at once.
        Local.GetSetting("SETTING_AA").testRequired = true;
        PressTab(m, "SETTING_TAB_GRAPHICS");
        SettingsScreen.Press(RowOf(m, "SETTING_AA"));
        Apply(m);
        Assert.Equal(0, Local.GetSetting("SETTING_AA").value);
        if (kept)
            PressYes();
        // 16 seconds is one past the 15-second window. Without the yes, the value returns to 1
        // both live and in the file.
        Engine.RunFor(16f);
        Assert.Equal(kept ? 0 : 1, Local.GetSetting("SETTING_AA").value);
        Assert.Equal(kept ? 0 : 1, Saved("SETTING_AA"));
    }

    [Fact]
    public void ResetAfterTheConfirmRestoresTheDefaults()
    {
        Settings_Master m = OpenSettings();
        SettingsScreen.Press(RowOf(m, "SETTING_MUSIC").slider_left);
        Apply(m);
        // One left press from the default 10 gives 9. The reset then puts 10 back in LocalSave,
        // the file, the VCA and the row's label.
        Assert.Equal(9, Saved("SETTING_MUSIC"));
        SettingsScreen.Press(m.defaultButton.GetComponent<Button>());
        PressYes();
        Assert.Equal(10, Local.GetAudioSetting(0));
        Assert.Equal(10, Saved("SETTING_MUSIC"));
        Assert.Equal(1f, Vca("Music Menu"));
        Assert.Contains("10", RowOf(m, "SETTING_MUSIC").slider_value.text);
    }

    [Fact]
    public void TheAccessibleFontReplacesTheGameFontOnceApplied()
    {
        Settings_Master m = OpenSettings();
        // The player's language is English (the first start's choice), the one with an accessible font.
        PressTab(m, "SETTING_TAB_ACCESSIBILITY");
        TMPro.TextMeshProUGUI title = RowOf(m, "SETTING_FONT").titleText;
        // Before Apply the title uses the game font. The accessible font only appears after Apply
        // and a further second.
        Assert.Equal("Yorkten Slab Bold Game", title.font.name);
        SettingsScreen.Press(RowOf(m, "SETTING_FONT"));
        Apply(m);
        Engine.RunFor(1f);
        Assert.Equal("OpenDyslexic-Bold", RowOf(m, "SETTING_FONT").titleText.font.name);
    }

    [Fact]
    public void TheFirstStartWritesTheDefaultSettings()
    {
        OpenMenu();
        // Opening the menu the first time already writes LocalSave.json with the default 10,
        // before any Apply.
        Assert.Equal(10, Saved("SETTING_MUSIC"));
    }
}

/// <summary>The older settings menu (NewSettingsMenu) as its prototype scene builds it, through its own buttons and keys.</summary>
public class OlderSettingsMenuTests : EngineTest
{
    readonly PrototypeScenes scene;
    readonly NewSettingsButton[] rows;

    /// <summary>
    /// xUnit builds a new instance for each test, so each test loads its own prototype scene.
    /// </summary>
    public OlderSettingsMenuTests()
    {
        scene = PrototypeScenes.Load(PrototypeScenes.Settings, "127.0.0.1");
        Engine.RunFor(1f);
        // Rows are used by position: 0 music, 2 language, 4 the row showing Fullscreen, 6 defaults
        // and 7 licences.
        rows = scene.SettingsRows();
    }

    static GameObject Part(NewSettingsButton row, string field) => SceneWiring.Get<GameObject>(row, field);

    /// <summary>Opens the music row and drags its slider to half.</summary>
    void MusicToHalf()
    {
        SettingsScreen.Press(rows[0]);
        // Sets the slider's value directly rather than dragging it.
        Part(rows[0], "slider").GetComponent<Slider>().value = 0.5f;
    }

    void Apply()
    {
        SettingsScreen.Press(scene.Buttons["Apply"]);
        Engine.RunFor(0.5f);
    }

    [Fact]
    public void TheMusicAndTheLanguageAreKeptOnApply()
    {
        Assert.Equal("Licences", SceneWiring.Get<TMPro.TextMeshProUGUI>(rows[7], "title").text);
        MusicToHalf();
        // Unlike the newer screen, this VCA follows the slider before Apply. The saved value is
        // 0.5 × 10 = 5.
        Assert.Equal(0.5f, SettingsTests.Vca("Music Trial"));
        Apply();
        Assert.Equal(5, SettingsTests.Saved("SETTING_MUSIC"));

        SettingsScreen.Press(rows[2]);
        // Option 3 of the language list is French; PlayerSave.json then stores locale 3.
        SettingsScreen.Press(Part(rows[2], "selection").transform.GetChild(3));
        Engine.RunFor(0.5f);
        Assert.Equal("Language [fr]", SceneWiring.Get<TMPro.TextMeshProUGUI>(rows[2], "title").text);
        Assert.Equal("Fullscreen [fr]", Part(rows[4], "selection").transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text);
        Apply();
        Assert.Equal("fr", UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal(3, (int)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerSave.json")))["locale"]);
    }

    [Fact]
    public void TheLicencesRowOpensTheLicencesPage()
    {
        SettingsScreen.Press(rows[7]);
        UI_Text_Display page = null;
        Assert.True(Engine.RunUntil(() => (page = Object.FindObjectOfType<UI_Text_Display>()) != null));
        Assert.Equal("LeanTween", SceneWiring.Get<TMPro.TMP_Text>(page, "license_title").text);
        // The licence count starts at 1 of 5, and pressing the next label's parent moves to the
        // second title.
        Assert.Equal("1/5", SceneWiring.Get<TMPro.TMP_Text>(page, "license_count").text);
        SettingsScreen.Press(SceneWiring.Get<TMPro.TMP_Text>(page, "license_next").transform.parent);
        Assert.Equal("DOTween", SceneWiring.Get<TMPro.TMP_Text>(page, "license_title").text);
    }

    [Fact]
    public void DefaultsAreRestoredOnceConfirmed()
    {
        MusicToHalf();
        Apply();
        SettingsScreen.Press(rows[6]);
        SettingsTests.PressYes();
        Assert.Equal(10, SettingsTests.Saved("SETTING_MUSIC"));
        Assert.Equal(1f, SettingsTests.Vca("Music Trial"));
        // The defaults put the slider back at 1, which matches the saved 10 and the VCA at 1.
        Assert.Equal(1f, Part(rows[0], "slider").GetComponent<Slider>().value);
    }

    [Fact]
    public void ClosingWithAnUnappliedChangeAsksFirst()
    {
        MusicToHalf();
        // The cancel key closes the open row, then the menu.
        for (int i = 0; i < 2 && BootScene.ShownNotice() == null; i++)
        {
            // The key is held for one step and then released. The loop stops early once a notice
            // shows, after at most two presses.
            Engine.PressKey(KeyCode.Escape);
            Engine.Step();
            Engine.ReleaseKey(KeyCode.Escape);
            Engine.RunFor(0.5f);
        }
        Assert.StartsWith("UNSAVED CHANGES:", BootScene.ShownNotice());
        SettingsTests.PressYes();
        Assert.True(Engine.RunUntil(() => scene.SettingsMenu == null));
        // The unapplied half volume is undone once the menu is left.
        Assert.Equal(1f, SettingsTests.Vca("Music Trial"));
    }
}
