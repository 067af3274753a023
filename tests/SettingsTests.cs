using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The settings screen (Settings_Master, its tabs and rows), its notices, fonts, first run and the older menu
// (NewSettingsMenu), built as the scene and prefabs would hold them.
public class SettingsTests : EngineTest
{
    readonly LocalSave save;

    public SettingsTests()
    {
        Engine.PersistentDataPath = Directory.CreateTempSubdirectory().FullName;
        save = new GameObject("Library").AddComponent<System_Scriptable_Data_Library>().UI_LocalSave;
        var cam = new GameObject("Camera", typeof(Camera)) { tag = "MainCamera" };
        new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
        Engine.RegisterAsset("FMODParameterMap", new TextAsset("name,parameter\n"));
        var audio = new GameObject("Audio");
        audio.SetActive(false);
        audio.AddComponent<AudioControlSystem>().localSave = save;
        audio.SetActive(true);
        BuildNotices();
        var bar = Node("Bar", null, false, typeof(ControlBarRemaster), typeof(Text_Resrouces));
        Set(bar.GetComponent<ControlBarRemaster>(), "playerSave", System_Scriptable_Data_Library.instance.UI_PlayerSave);
        Set(bar.GetComponent<ControlBarRemaster>(), "controlBar", Node("Strip", bar.transform, true, typeof(CanvasGroup)));
        Set(bar.GetComponent<ControlBarRemaster>(), "title", Node("Title", bar.transform, true, typeof(TextMeshProUGUI), typeof(CanvasGroup)).GetComponent<TextMeshProUGUI>());
        bar.SetActive(true);
        Engine.RegisterAsset("Backgrounds/Background7", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
    }

    static GameObject Node(string name, Transform parent, bool active, params Type[] components)
    {
        var g = new GameObject(name, typeof(RectTransform));
        g.SetActive(active);
        if (parent) g.transform.SetParent(parent, false);
        foreach (var c in components) g.AddComponent(c);
        return g;
    }

    static T Part<T>(Transform parent, params Type[] more) where T : Component =>
        Node(typeof(T).Name, parent, true, more.Prepend(typeof(T)).ToArray()).GetComponent<T>();

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

    // The notice canvas: a dim background and the notice prefab (heading, line, buttons).
    static void BuildNotices()
    {
        Engine.RegisterAsset("NotificationText", new TextAsset(string.Join("\n",
            Enumerable.Range(0, 200).Select(i => i + ",Heading " + i + ",Line " + i + ",Yes,No"))));
        var canvas = Node("Notifications", null, false, typeof(NotificationMaster));
        var notice = Node("Notice", null, true);
        Node("Back", notice.transform, true);
        Part<TextMeshProUGUI>(Part<RectTransform>(Part<RectTransform>(notice.transform)));
        Part<TextMeshProUGUI>(notice.transform, typeof(CanvasGroup));
        var buttons = Part<CanvasGroup>(notice.transform);
        Part<UIButtonUWP>(buttons.transform, typeof(CanvasGroup));
        Part<UIButtonUWP>(buttons.transform, typeof(CanvasGroup));
        Set(canvas.GetComponent<NotificationMaster>(), "Notice", notice);
        Engine.RegisterAsset("Notice", notice);
        Set(canvas.GetComponent<NotificationMaster>(), "NoticeBackground", Part<CanvasGroup>(canvas.transform));
        canvas.SetActive(true);
        Engine.Step();
    }

    // Presses the notice's yes button once it is bound.
    static void PressYes()
    {
        Engine.RunFor(1f);
        UnityEngine.Object.FindObjectsOfType<UIButtonUWP>().First(b => b.gameObject.activeInHierarchy).baseAction.Invoke();
        Engine.RunFor(0.5f);
    }

    static Button Arrow(Transform parent)
    {
        var b = Part<Button>(parent);
        Part<Image>(b.transform);
        return b;
    }

    // The option row prefab: every layout present, Init turns on the one its type uses.
    static GameObject Row(Transform list)
    {
        var row = Node("Row", list, false, typeof(UI_Settings_Option), typeof(Text_Resrouces), typeof(CanvasGroup), typeof(Button), typeof(InterfaceSFXControl));
        var o = row.GetComponent<UI_Settings_Option>();
        var t = row.transform;
        o.selectionImage = Part<CanvasGroup>(t);
        o.titleText = Part<TextMeshProUGUI>(t);
        o.list_parent = Node("List", t, false); o.list_value = Part<TextMeshProUGUI>(t);
        o.list_index_parent = Part<CanvasGroup>(t).gameObject;
        o.list_index = Node("Index", o.list_index_parent.transform, false, typeof(CanvasGroup), typeof(LayoutElement));
        o.list_left = Arrow(t); o.list_right = Arrow(t);
        o.slider_parent = Node("Slider", t, false); o.slider_value = Part<TextMeshProUGUI>(t);
        o.slider_index_parent = Part<CanvasGroup>(t).gameObject;
        o.slider_index = Node("Index", o.slider_index_parent.transform, false, typeof(CanvasGroup));
        o.slider_left = Arrow(t); o.slider_right = Arrow(t);
        o.button_parent = Node("Button", t, false);
        o.button_button_parent = Part<Image>(t, typeof(CanvasGroup)).gameObject;
        Part<TextMeshProUGUI>(o.button_button_parent.transform);
        o.toggle_parent = Node("Toggle", t, false);
        o.toggle_offText = Part<TextMeshProUGUI>(t, typeof(CanvasGroup));
        o.toggle_onText = Part<TextMeshProUGUI>(t, typeof(CanvasGroup));
        o.toggle_group = Part<RectTransform>(t).gameObject;
        Part<Image>(o.toggle_group.transform); Part<Image>(o.toggle_group.transform);
        return row;
    }

    static Settings_Master OpenScreen()
    {
        var root = Node("Settings", null, false, typeof(Settings_Master), typeof(Text_Resrouces));
        var m = root.GetComponent<Settings_Master>();
        var t = root.transform;
        m.background_art = Part<Image>(Part<RectTransform>(t).transform).GetComponent<RectTransform>();
        foreach (var name in new[] { "background_canvas", "ui_canvas" })
        {
            var c = Part<Canvas>(t);
            Part<CanvasGroup>(c.transform);
            Set(m, name, c.GetComponent<RectTransform>());
        }
        m.tabParent = Part<RectTransform>(t).gameObject;
        m.tabRef = Node("Tab", m.tabParent.transform, false, typeof(Image), typeof(Button));
        var tab = m.tabRef.AddComponent<UI_Settings_Tab>();
        tab.image = m.tabRef.GetComponent<Image>();
        tab.text = Part<TextMeshProUGUI>(m.tabRef.transform);
        m.seperatorRef = Node("Separator", m.tabParent.transform, false);
        m.listParent = Part<RectTransform>(t).gameObject;
        m.listRef = Row(m.listParent.transform);
        m.descriptionParent = Part<CanvasGroup>(t).gameObject;
        Part<TextMeshProUGUI>(m.descriptionParent.transform); Part<TextMeshProUGUI>(m.descriptionParent.transform);
        m.applyButton = Node("Apply", t, false);
        Part<TextMeshProUGUI>(m.applyButton.transform);
        m.defaultButton = Part<RectTransform>(t).gameObject;
        Part<TextMeshProUGUI>(m.defaultButton.transform);
        root.SetActive(true);
        Engine.RunFor(1f);
        return m;
    }

    static UI_Settings_Option[] Rows(Settings_Master m) =>
        m.listParent.GetComponentsInChildren<UI_Settings_Option>().Where(r => r.gameObject != m.listRef).ToArray();

    static UI_Settings_Option RowOf(Settings_Master m, string key) =>
        Rows(m).First(r => r.titleText.text.Contains("'" + key + "'"));

    static float Vca(string name)
    {
        FMODUnity.RuntimeManager.GetVCA("vca:/" + name).getVolume(out float v);
        return v;
    }

    int Saved(string key) =>
        Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, int>>(
            File.ReadAllText(Path.Combine(Application.persistentDataPath, "LocalSave.json")))[key];

    [Fact]
    public void AListChangeIsAppliedAndWritten()
    {
        var m = OpenScreen();
        Assert.Equal(4, m.tabParent.GetComponentsInChildren<UI_Settings_Tab>().Length);
        Assert.Equal(2, Rows(m).Length);
        m.SwitchTab(2);
        Engine.RunFor(1f);
        RowOf(m, "SETTING_SKIP").list_right.onClick.Invoke();
        Assert.True(m.applyButton.activeSelf);
        Assert.Equal(0, save.SkipMode);

        m.ApplyChanges();
        Assert.Equal(1, save.SkipMode);
        Assert.Equal(1, Saved("SETTING_SKIP"));
        Assert.False(m.applyButton.activeSelf);
    }

    [Fact]
    public void VolumesReachTheVcasOnApplyOnly()
    {
        var m = OpenScreen();
        RowOf(m, "SETTING_SOUND").slider_left.onClick.Invoke();
        RowOf(m, "SETTING_SOUND").slider_left.onClick.Invoke();
        Assert.Equal(1f, Vca("Sound Menu"));
        m.ApplyChanges();
        Assert.Equal(0.8f, Vca("Sound Menu"), 3);
        Assert.Equal(0.8f, Vca("New Line Sound"), 3);
        Assert.Equal(1f, Vca("Music Menu"));
        Assert.Equal(8, save.GetAudioSetting(1));
    }

    [Fact]
    public void LeavingWithoutApplyKeepsTheLiveValue()
    {
        var m = OpenScreen();
        RowOf(m, "SETTING_MUSIC").slider_left.onClick.Invoke();
        m.CloseAnim();
        PressYes();
        Assert.Equal(10, save.GetAudioSetting(0));
        Assert.Equal(1f, Vca("Music Menu"));
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "LocalSave.json")));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ATestedSettingRevertsAfter15SecondsUnlessKept(bool kept)
    {
        save.GetSetting("SETTING_AA").testRequired = true;
        var m = OpenScreen();
        m.SwitchTab(1);
        Engine.RunFor(1f);
        RowOf(m, "SETTING_AA").GetComponent<Button>().onClick.Invoke();
        m.ApplyChanges();
        Assert.Equal(0, save.GetSetting("SETTING_AA").value);
        if (kept)
            PressYes();
        Engine.RunFor(16f);
        Assert.Equal(kept ? 0 : 1, save.GetSetting("SETTING_AA").value);
        Assert.Equal(kept ? 0 : 1, Saved("SETTING_AA"));
    }

    [Fact]
    public void TabsWithEveryOptionHiddenOnPcAreLeftOut()
    {
        save.GetSetting("SETTING_MUSIC").hidePC = true;
        save.GetSetting("SETTING_SOUND").hidePC = true;
        save.GetSetting("SETTING_AUTO").hidePC = true;
        var m = OpenScreen();
        Assert.Equal(3, m.tabParent.GetComponentsInChildren<UI_Settings_Tab>().Length);
        Assert.Equal("SETTING_AA", Rows(m).Single().titleText.text.Split('\'')[1]);
        m.SwitchTab(2);
        Engine.RunFor(1f);
        Assert.Equal(2, Rows(m).Length);
    }

    [Fact]
    public void ResetAfterTheConfirmRestoresTheDefaults()
    {
        var m = OpenScreen();
        RowOf(m, "SETTING_MUSIC").slider_left.onClick.Invoke();
        m.ApplyChanges();
        Assert.Equal(9, Saved("SETTING_MUSIC"));
        m.ResetDefaults();
        PressYes();
        Assert.Equal(10, save.GetAudioSetting(0));
        Assert.Equal(10, Saved("SETTING_MUSIC"));
        Assert.Equal(1f, Vca("Music Menu"));
        Assert.Contains("10", RowOf(m, "SETTING_MUSIC").slider_value.text);
    }

    [Fact]
    public void TextsTakeTheLocaleFontOrTheAccessibleOne()
    {
        System_Scriptable_Data_Library.instance.UI_PlayerSave.SetLocale(0);
        Utility_FontSwitch.SwitchFontLocale(4, "test");
        var text = Node("Text", null, false, typeof(TextMeshProUGUI));
        text.AddComponent<Utility_FontSwitch>();
        text.SetActive(true);
        Engine.Step();
        var tmp = text.GetComponent<TextMeshProUGUI>();
        Assert.Equal("Yorkten Slab Bold Game", tmp.font.name);

        save.GetSetting("SETTING_FONT").value = 1;
        save.ApplySettings();
        Assert.Equal("OpenDyslexic-Bold", tmp.font.name);
        save.GetSetting("SETTING_FONT").value = 0;
        save.ApplySettings();
        Assert.Equal("Yorkten Slab Bold Game", tmp.font.name);

        Utility_FontSwitch.SwitchFontLocale(1, "SettingsMenu");
        Assert.Equal("Noto Sans CHT", tmp.font.name);
    }

    [Fact]
    public void FirstRunWritesTheDefaultsOnlyWithoutAFile()
    {
        var loader = Node("Loader", null, false, typeof(System_Save_Loader), typeof(Text_Resrouces));
        loader.GetComponent<System_Save_Loader>().dummyText = Part<TextMeshProUGUI>(loader.transform);
        loader.SetActive(true);
        Engine.Step(4);
        Assert.Equal(10, Saved("SETTING_MUSIC"));
        Assert.NotEqual("", loader.GetComponent<System_Save_Loader>().dummyText.text);
    }

    // The older settings menu as its prefab holds it: the panel first, the rows' list three levels
    // under the scroll, the template row (title, slider, toggle, four options, arrows, description).
    static NewSettingsMenu OlderMenu()
    {
        System_Scriptable_Data_Library.instance.UI_PlayerSave.SetLocale(0);
        SceneWiring.Build<Input_Master>("Input");
        SceneWiring.Prefab<UI_Text_Display>("UI_Text_Display", d => { d.gameObject.AddComponent<Text_Resrouces>();
            MenuParts.InButton(MenuParts.Get<TMP_Text>(d, "license_prev")); MenuParts.InButton(MenuParts.Get<TMP_Text>(d, "license_next")); });
        return SceneWiring.Build<NewSettingsMenu>("Settings Menu", m =>
        {
            m.gameObject.AddComponent<Canvas>();
            Part<MenuPanelAnimator>(m.transform, typeof(CanvasGroup)).transform.SetAsFirstSibling();
            var list = MenuParts.Get<GameObject>(m, "itemList").transform;
            list.SetParent(Part<RectTransform>(Part<RectTransform>(Part<ScrollRectEnsureVisible>(m.transform).transform)), false);
            var option = MenuParts.Get<GameObject>(m, "firstOption");
            option.transform.SetParent(list, false);
            var row = SceneWiring.Wire(Node("Row", option.transform, true, typeof(Button)).AddComponent<NewSettingsButton>());
            var slider = MenuParts.Get<GameObject>(row, "slider");
            slider.AddComponent<Slider>();
            Part<Image>(slider.transform); Part<Image>(Part<RectTransform>(slider.transform)); Part<Image>(Part<RectTransform>(slider.transform));
            Part<TextMeshProUGUI>(MenuParts.Get<GameObject>(row, "toggle").transform, typeof(Button));
            for (int i = 0; i < 4; i++)
                Part<TextMeshProUGUI>(MenuParts.Get<GameObject>(row, "selection").transform, typeof(Button), typeof(NewSettingsSelectionButton));
            var arrows = MenuParts.Get<GameObject>(row, "list").transform;
            Part<Button>(arrows, typeof(Image)); Part<TextMeshProUGUI>(arrows); Part<Button>(arrows, typeof(Image));
            MenuParts.Get<GameObject>(row, "description").AddComponent<TextMeshProUGUI>();
            Part<TextMeshProUGUI>(Part<RectTransform>(MenuParts.Get<GameObject>(m, "applyButton").transform));
        });
    }

    static NewSettingsButton MenuRow(NewSettingsMenu m, int i) =>
        MenuParts.Get<GameObject>(m, "itemList").transform.GetChild(i).GetChild(0).GetComponent<NewSettingsButton>();

    static string RowText(NewSettingsMenu m, int row, int child) =>
        MenuRow(m, row).transform.GetChild(child).GetComponent<TextMeshProUGUI>().text;

    // Opens a row and picks one of its options, as a click on each would.
    static void Pick(NewSettingsMenu m, int row, int option)
    {
        MenuRow(m, row).GetComponent<Button>().onClick.Invoke();
        MenuRow(m, row).transform.GetChild(4).GetChild(option).GetComponent<Button>().onClick.Invoke();
        Engine.RunFor(0.5f);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheOlderMenuKeepsTheLanguageOnlyWhenApplied(bool applied)
    {
        var m = OlderMenu();
        Engine.RunFor(1f);
        Assert.Equal(8, MenuParts.Get<GameObject>(m, "itemList").transform.childCount);
        Assert.Equal(new[] { "Music volume", "Effects volume", "Language", "Resolution", "Window mode", "Vsync", "Reset to defaults", "Licences" },
            Enumerable.Range(0, 8).Select(i => RowText(m, i, 1)));
        Assert.Equal("1280x720", MenuRow(m, 3).transform.GetChild(5).GetChild(1).GetComponent<TextMeshProUGUI>().text);

        Pick(m, 2, 3);
        Assert.Equal("Language [fr]", RowText(m, 2, 1));
        Assert.Equal("Fullscreen [fr]", MenuRow(m, 4).transform.GetChild(4).GetChild(0).GetComponent<TextMeshProUGUI>().text);
        if (applied) m.AskApplyChanges();
        m.Close_Menu();
        if (!applied) PressYes();
        Engine.RunFor(1f);
        Assert.False(m);
        Assert.Equal(applied ? "fr" : "en", UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal(applied ? 3 : 0, System_Scriptable_Data_Library.instance.UI_PlayerSave.GetLocale());
        Assert.Equal(applied, File.Exists(Path.Combine(Application.persistentDataPath, "PlayerSave.json")));
    }

    [Fact]
    public void TheOlderMenuSetsVolumesResetsThemAndOpensTheLicences()
    {
        var m = OlderMenu();
        Engine.RunFor(1f);
        MenuRow(m, 0).GetComponent<Button>().onClick.Invoke();
        MenuRow(m, 0).transform.GetChild(2).GetComponent<Slider>().value = 0.5f;
        Assert.Equal(0.5f, Vca("Music Trial"));
        m.AskApplyChanges();
        Assert.Equal(5, Saved("SETTING_MUSIC"));

        MenuRow(m, 6).GetComponent<Button>().onClick.Invoke();
        PressYes();
        Assert.Equal(10, Saved("SETTING_MUSIC"));
        Assert.Equal(1f, Vca("Music Trial"));
        Assert.Equal(1f, MenuRow(m, 0).transform.GetChild(2).GetComponent<Slider>().value);

        MenuRow(m, 7).GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<UI_Text_Display>() != null));
        Assert.Equal("1/5", MenuParts.Get<TMP_Text>(UnityEngine.Object.FindObjectOfType<UI_Text_Display>(), "license_count").text);
    }

    [Fact]
    public void AWindowModeChangeIsWrittenOnlyOnceConfirmed()
    {
        var m = OlderMenu();
        Engine.RunFor(1f);
        Pick(m, 4, 2);
        m.AskApplyChanges();
        Engine.RunFor(0.5f);
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "LocalSave.json")));
        PressYes();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "LocalSave.json")));
        Assert.False(MenuParts.Get<GameObject>(m, "applyButton").GetComponent<CanvasGroup>().interactable);
    }
}
