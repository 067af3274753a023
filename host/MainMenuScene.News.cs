using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The menu's news, manual and feedback: the news callback and the notice board that lists the
/// server's articles, the feedback button, and the prefabs they and the trial home's tutorial
/// button instantiate (an article's button, the manual, the feedback form).
/// </summary>
public partial class MainMenuScene
{
    /// <summary>The prefabs of the manual and the feedback form (a news article's button is a core prefab the boot registers).</summary>
    static void NewsPrefabs()
    {
        SceneWiring.Prefab<UI_Manual>("UI_Manual", m =>
        {
            var entry = (UI_Manual_Entry_Button)typeof(UI_Manual).GetField("entryPrefab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(m);
            entry.gameObject.AddComponent<Button>();
            entry.gameObject.AddComponent<Text_Resrouces>();
        });
        SceneWiring.Prefab<UI_Feedback>("UI_Feedback", BuildFeedback);
    }

    /// <summary>The feedback form's pieces: each type a label (child 0) and a button (child 1) holding its check
    /// mark; a button on each feeling; the calls its text field, submit and close buttons make.</summary>
    static void BuildFeedback(UI_Feedback form)
    {
        form.gameObject.AddComponent<Canvas>();
        form.gameObject.AddComponent<Text_Resrouces>();
        foreach (string radial in new[] { "radial_general", "radial_account", "radial_bugs" })
        {
            Transform type = SceneWiring.Get<GameObject>(form, radial).transform;
            NewsNode(type, "Label", typeof(TextMeshProUGUI));
            NewsNode(NewsNode(type, "Button", typeof(Image), typeof(Button)), "Check", typeof(Image));
        }
        foreach (string feeling in new[] { "negative_button", "neutral_button", "positive_button" })
            SceneWiring.Get<Image>(form, feeling).gameObject.AddComponent<Button>();
        SceneWiring.Get<CanvasGroup>(form, "submitButton").gameObject.AddComponent<Button>();
        NewsNode(form.transform, "Close", typeof(Image), typeof(Button));
        form.gameObject.AddComponent<FeedbackCalls>();
    }

    /// <summary>Points the feedback form at the web pages' feedback_form.php.</summary>
    public static void UseFeedbackPage(string url)
    {
        Engine.TryGetAsset("UI_Feedback", out Object form);
        SceneWiring.Set(((GameObject)form).GetComponent<UI_Feedback>(), "FEEDBACK_URL", url + "feedback_form.php");
    }

    /// <summary>The news callback (before the board asks for the articles), the notice board and the feedback button.</summary>
    void BuildNews()
    {
        News = SceneWiring.Build<News_Callback>("News");
        // The board's text box is 400 wide: an article's pictures shrink to fit it.
        NoticeBoard = SceneWiring.Build<UI_Notice>("Notices", n =>
        {
            n.gameObject.AddComponent<Text_Resrouces>();
            n.descriptionHolder.sizeDelta = new Vector2(400, 800);
        });
        FeedbackButton = SceneWiring.Build<UI_Feedback_Button>("Feedback Button", b =>
        {
            b.gameObject.AddComponent<CanvasGroup>();
            b.gameObject.AddComponent<Image>();
            b.gameObject.AddComponent<Button>();
            b.gameObject.AddComponent<Text_Resrouces>();
            NewsNode(b.transform, "Label", typeof(TextMeshProUGUI));
        });
    }

    static Transform NewsNode(Transform parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
        go.transform.SetParent(parent, false);
        foreach (System.Type t in components) go.AddComponent(t);
        return go.transform;
    }

    /// <summary>The feedback prefab's events: the text field checks the form, submit sends it, close closes it.</summary>
    public class FeedbackCalls : MonoBehaviour
    {
        void Awake()
        {
            var form = GetComponent<UI_Feedback>();
            SceneWiring.Get<TMP_InputField>(form, "inputField").onValueChanged.AddListener(text => form.TextEnterCheck());
            SceneWiring.Get<CanvasGroup>(form, "submitButton").GetComponent<Button>().onClick.AddListener(form.Submit_Feedback);
            transform.Find("Close").GetComponent<Button>().onClick.AddListener(form.Close_Menu);
        }
    }
}
