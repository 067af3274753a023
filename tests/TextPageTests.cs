using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static MenuParts;

public class TextPageTests : EngineTest
{
    UI_Manage_Tab tab;

    public TextPageTests()
    {
        SceneWiring.Build<System_Scriptable_Data_Library>("Data Library");
        SceneWiring.Prefab<UI_Text_Display>("UI_Text_Display", d =>
        {
            d.gameObject.AddComponent<Text_Resrouces>();
            foreach (string label in new[] { "license_next", "license_prev", "credits_next", "credits_prev" }) InButton(Get<TMP_Text>(d, label));
            Node(Get<GameObject>(d, "credits_listLayout").transform, "Header");
            GameObject entry = Get<GameObject>(d, "credits_ref");
            Node(entry.transform, "Role", typeof(TextMeshProUGUI));
            Node(entry.transform, "Name", typeof(TextMeshProUGUI));
        });
        tab = SceneWiring.Build<UI_Manage_Tab>("Manage Tab", t =>
        {
            t.gameObject.AddComponent<Text_Resrouces>();
            for (int i = 0; i < 4; i++) Node(t.buttonParent, "Button " + i, typeof(TextMeshProUGUI));
        });
    }

    static UI_Text_Display Shown() => Object.FindObjectsOfType<UI_Text_Display>().SingleOrDefault();
    static string Text(UI_Text_Display d, string field) => Get<TMP_Text>(d, field).text;

    [Fact]
    public void TheManageTabOpensCreditsTermsAndPrivacyAndTheWebButtonItsAddress()
    {
        tab.OpenCredits();
        Assert.True(Engine.RunUntil(() => Shown() != null && Text(Shown(), "credits_count") != ""));
        UI_Text_Display credits = Shown();
        Transform list = Get<GameObject>(credits, "credits_listLayout").transform;
        Assert.Equal("1/2", Text(credits, "credits_count"));
        Assert.Equal(new[] { "Game design", "Programming", "Art" }, Enumerable.Range(1, list.childCount - 1).Select(i => list.GetChild(i).GetChild(0).GetComponent<TMP_Text>().text));
        Click(Get<TMP_Text>(credits, "credits_next").transform.parent);
        Engine.Step();
        Assert.Equal("2/2", Text(credits, "credits_count"));
        Assert.Equal("Music and sound", list.GetChild(1).GetChild(0).GetComponent<TMP_Text>().text);
        Click(Get<UnityEngine.UI.Button>(credits, "closeButton"));
        Assert.True(Engine.RunUntil(() => Shown() == null));

        tab.DisplayTOS();
        Assert.True(Engine.RunUntil(() => Shown() != null));
        Assert.Equal("Terms of Use", Text(Shown(), "agreements_title"));
        Assert.StartsWith("By playing the game", Text(Shown(), "agreements_description"));
        Object.Destroy(Shown().gameObject);
        Engine.Step();
        tab.DisplayPricavyPolicy();
        Assert.True(Engine.RunUntil(() => Shown() != null));
        Assert.Equal("Privacy Policy", Text(Shown(), "agreements_title"));

        var web = SceneWiring.Build<UI_Button_Web>("Web Button", b => { b.gameObject.AddComponent<UnityEngine.UI.Button>(); Set(b, "URL", "https://example.com/community"); });
        Engine.Step();
        Click(web);
        Assert.Equal(new[] { "https://example.com/community" }, Engine.OpenedUrls);
    }

    [Fact]
    public void LicencesPageThroughAndWrapAround()
    {
        UI_Text_Display licences = Object.Instantiate(Resources.Load<GameObject>("UI_Text_Display")).GetComponent<UI_Text_Display>();
        licences.Open_Menu(UI_Text_Display.display.licenses);
        Assert.Equal("1/5", Text(licences, "license_count"));
        Assert.Equal("LeanTween", Text(licences, "license_title"));
        Click(Get<TMP_Text>(licences, "license_prev").transform.parent);
        Assert.Equal("5/5", Text(licences, "license_count"));
        Assert.Equal("Steamworks.NET", Text(licences, "license_title"));
        Click(Get<TMP_Text>(licences, "license_next").transform.parent);
        Assert.Equal("1/5", Text(licences, "license_count"));
    }
}
