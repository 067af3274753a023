using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu's settings: the UI_Settings panel (Settings_Master with its tab and option row templates,
/// apply, defaults and close buttons, and the account tab that shows the manage tab), the manage
/// tab's text pages (the UI_Text_Display prefab) and web button, the control bar the settings title
/// goes to, the menu's music trigger, the menu camera's CameraAspect and the canvases' CanvasScaleHelper.
/// </summary>
public partial class MainMenuScene
{
    /// <summary>The community page the manage tab's web button opens.</summary>
    public const string CommunityUrl = "https://community.example/";

    /// <summary>The settings' prefabs and the background art they load.</summary>
    static void SettingsPrefabs()
    {
        SceneWiring.Prefab<Settings_Master>("UI_Settings", BuildSettingsPanel);
        SceneWiring.Prefab<UI_Text_Display>("UI_Text_Display", BuildTextDisplay);
        Engine.RegisterAsset("Backgrounds/Background7", Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f)));
    }

    /// <summary>The menu's music trigger and the screen fit on the menu's camera (the control bar the panels put
    /// their titles in is the profile part's).</summary>
    void BuildSettings()
    {
        // The menu's music: the splash's track gives way to the menu's as the menu shows.
        SceneWiring.Build<Audio_MainMenuTrigger>("Menu Music");
        FitToScreen(Camera.main);
    }

    /// <summary>Puts CameraAspect on the camera, taking the shared canvas scale before it wakes.</summary>
    public static void FitToScreen(Camera camera)
    {
        camera.gameObject.SetActive(false);
        var aspect = camera.gameObject.AddComponent<CameraAspect>();
        aspect.canvas_scale = System_Scriptable_Data_Library.instance.Get_Float_Data("CanvasScale");
        aspect.nonStandardRes = true;
        camera.gameObject.SetActive(true);
    }

    static void BuildSettingsPanel(Settings_Master m)
    {
        m.gameObject.AddComponent<Text_Resrouces>();
        // Two canvases, each scaled to the screen, each with its animated group as child 0: the art behind, the screen in front.
        Transform back = Canvas(m.background_canvas, true);
        Transform front = Canvas(m.ui_canvas, false);
        m.background_art.SetParent(Node(back, "Art").transform, false);
        foreach (GameObject part in new[] { m.tabParent, m.listParent, m.descriptionParent, m.applyButton, m.defaultButton })
            part.transform.SetParent(front, false);
        // The tab and separator templates, then the account tab; the tabs of the settings follow (UpdateText starts at child 3).
        m.tabRef.transform.SetParent(m.tabParent.transform, false);
        m.seperatorRef.transform.SetParent(m.tabParent.transform, false);
        Tab(m.tabRef);
        m.tabRef.SetActive(false);
        m.seperatorRef.SetActive(false);
        Tab(Node(m.tabParent.transform, "Account", typeof(Image)));
        // The row template stays child 0 of the list.
        m.listRef.transform.SetParent(m.listParent.transform, false);
        OptionRow(m.listRef);
        m.listRef.SetActive(false);
        Node(m.descriptionParent.transform, "Title", typeof(TextMeshProUGUI));
        Node(m.descriptionParent.transform, "Text", typeof(TextMeshProUGUI));
        foreach (GameObject button in new[] { m.applyButton, m.defaultButton })
        {
            button.AddComponent<Button>();
            Node(button.transform, "Label", typeof(TextMeshProUGUI));
        }
        m.applyButton.SetActive(false);
        Node(front, "Close", typeof(Image), typeof(Button));
        ManageTab(front);
        m.gameObject.AddComponent<SettingsCalls>();
    }

    static Transform Canvas(RectTransform canvas, bool invert)
    {
        canvas.gameObject.AddComponent<Canvas>();
        canvas.gameObject.AddComponent<CanvasScaler>();
        canvas.gameObject.AddComponent<CanvasScaleHelper>().invert = invert;
        return Node(canvas, "Group").transform;
    }

    static void Tab(GameObject go)
    {
        go.AddComponent<Button>();
        var tab = go.AddComponent<UI_Settings_Tab>();
        tab.image = go.GetComponent<Image>();
        tab.text = Node(go.transform, "Label", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
    }

    /// <summary>An option row with the four layouts; Init shows the one its setting uses.</summary>
    static void OptionRow(GameObject row)
    {
        row.AddComponent<Text_Resrouces>();
        row.AddComponent<Button>();
        row.AddComponent<InterfaceSFXControl>();
        UI_Settings_Option o = SceneWiring.Wire(row.AddComponent<UI_Settings_Option>());
        o.titleText.gameObject.AddComponent<Utility_FontSwitch>();
        foreach (GameObject layout in new[] { o.list_parent, o.slider_parent, o.button_parent, o.toggle_parent }) layout.SetActive(false);
        // Each index template is child 0 of its strip, the markers it makes follow it.
        o.list_index.transform.SetParent(o.list_index_parent.transform, false);
        o.list_index.AddComponent<LayoutElement>();
        o.list_index.SetActive(false);
        o.slider_index.transform.SetParent(o.slider_index_parent.transform, false);
        o.slider_index.SetActive(false);
        foreach (Button arrow in new[] { o.list_left, o.list_right, o.slider_left, o.slider_right }) Node(arrow.transform, "Arrow", typeof(Image));
        Node(o.button_button_parent.transform, "Label", typeof(TextMeshProUGUI));
        Node(o.toggle_group.transform, "Off", typeof(Image));
        Node(o.toggle_group.transform, "Knob", typeof(Image));
    }

    /// <summary>The manage tab, hidden until the account tab shows it: the account, credits, terms and privacy buttons, and the web button.</summary>
    static void ManageTab(Transform parent)
    {
        GameObject go = Node(parent, "Manage Tab", typeof(Text_Resrouces));
        go.SetActive(false);
        UI_Manage_Tab t = SceneWiring.Wire(go.AddComponent<UI_Manage_Tab>());
        t.accountButton.transform.SetParent(t.buttonParent.transform, false);
        t.accountButton.AddComponent<Button>();
        Node(t.accountButton.transform, "Label", typeof(TextMeshProUGUI));
        foreach (string name in new[] { "Credits", "Terms", "Privacy" })
            Node(Node(t.buttonParent.transform, name, typeof(Image), typeof(Button)).transform, "Label", typeof(TextMeshProUGUI));
        GameObject web = Node(t.transform, "Community", typeof(Image), typeof(Button));
        SceneWiring.Set(web.AddComponent<UI_Button_Web>(), "URL", CommunityUrl);
    }

    internal static void BuildTextDisplay(UI_Text_Display d)
    {
        d.gameObject.AddComponent<Canvas>();
        d.gameObject.AddComponent<Text_Resrouces>();
        // The page labels sit in their buttons.
        foreach (string label in new[] { "license_next", "license_prev", "credits_next", "credits_prev" })
        {
            var text = (TMP_Text)typeof(UI_Text_Display).GetField(label, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(d);
            GameObject button = Node(text.transform.parent, label + " Button", typeof(Image), typeof(Button));
            text.transform.SetParent(button.transform, false);
        }
        var fields = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        Node(((GameObject)typeof(UI_Text_Display).GetField("credits_listLayout", fields).GetValue(d)).transform, "Header");
        Transform entry = ((GameObject)typeof(UI_Text_Display).GetField("credits_ref", fields).GetValue(d)).transform;
        Node(entry, "Role", typeof(TextMeshProUGUI));
        Node(entry, "Name", typeof(TextMeshProUGUI));
    }

    static GameObject Node(Transform parent, string name, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
        go.transform.SetParent(parent, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// The settings prefab's button events, as the editor set them: close, apply and defaults on the
    /// screen; the account tab shows the manage tab in place of the options, any other tab hides it;
    /// the manage tab's credits, terms and privacy buttons open their text pages.
    /// </summary>
    public class SettingsCalls : MonoBehaviour
    {
        Settings_Master settings;
        UI_Manage_Tab manage;
        int shownFrame = -1;

        void Awake()
        {
            settings = GetComponent<Settings_Master>();
            manage = GetComponentInChildren<UI_Manage_Tab>(true);
            Transform front = settings.ui_canvas.GetChild(0);
            front.Find("Close").GetComponent<Button>().onClick.AddListener(settings.CloseAnim);
            settings.applyButton.GetComponent<Button>().onClick.AddListener(settings.ApplyChanges);
            settings.defaultButton.GetComponent<Button>().onClick.AddListener(settings.ResetDefaults);
            settings.tabParent.transform.Find("Account").GetComponent<Button>().onClick.AddListener(() => ShowManage(true));
            Transform buttons = manage.buttonParent.transform;
            buttons.Find("Credits").GetComponent<Button>().onClick.AddListener(manage.OpenCredits);
            buttons.Find("Terms").GetComponent<Button>().onClick.AddListener(manage.DisplayTOS);
            buttons.Find("Privacy").GetComponent<Button>().onClick.AddListener(manage.DisplayPricavyPolicy);
            EventManager.StartListening("tabClicked", HideManage);
        }

        /// <summary>Any tab's press (tabClicked) hides the manage tab, unless the account tab showed it in the same press.</summary>
        void HideManage()
        {
            if (Time.frameCount != shownFrame) ShowManage(false);
        }

        void ShowManage(bool shown)
        {
            if (shown) shownFrame = Time.frameCount;
            manage.gameObject.SetActive(shown);
            settings.listParent.SetActive(!shown);
            settings.descriptionParent.SetActive(!shown);
        }

        void OnDestroy() => EventManager.StopListening("tabClicked", HideManage);
    }
}
