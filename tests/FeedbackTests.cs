using System.Linq;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MenuParts;

public class FeedbackTests : ServerTest
{
    WebStandIn web;

    public override void Dispose() { web?.Dispose(); base.Dispose(); }

    /// <summary>Boots, opens the feedback form from its button and picks a type and a feeling.</summary>
    UI_Feedback OpenForm()
    {
        web = new WebStandIn(Address);
        StartServer();
        SceneWiring.Prefab<UI_Feedback>("UI_Feedback", f =>
        {
            Set(f, "FEEDBACK_URL", web.Root + "/feedback_form.php");
            f.gameObject.AddComponent<Canvas>();
            f.gameObject.AddComponent<Text_Resrouces>();
            foreach (string radial in new[] { "radial_general", "radial_account", "radial_bugs" })
            {
                GameObject r = Get<GameObject>(f, radial);
                Node(r.transform, "Label", typeof(TextMeshProUGUI));
                Node(Node(r.transform, "Button", typeof(Image), typeof(Button)).transform, "Check");
            }
            foreach (string feeling in new[] { "negative_button", "neutral_button", "positive_button" }) Get<Image>(f, feeling).gameObject.AddComponent<Button>();
        });
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null));
        Scene.Library.UI_PlayerSave.playerName.value = "ann";
        Scene.Library.UI_PlayerSave.playerEmail.value = "ann@example.com";
        SceneWiring.Build<ErrorLogger>("Error Logger");
        var button = SceneWiring.Build<UI_Feedback_Button>("Feedback Button", b =>
        {
            b.gameObject.AddComponent<Button>();
            b.gameObject.AddComponent<CanvasGroup>();
            b.gameObject.AddComponent<Text_Resrouces>();
            Node(b, "Label", typeof(TextMeshProUGUI));
        });
        Engine.Step();
        Click(button);
        Assert.True(RunUntil(() => Object.FindObjectOfType<UI_Feedback>() != null));
        UI_Feedback form = Object.FindObjectOfType<UI_Feedback>();
        Engine.Step();
        Click(Get<GameObject>(form, "radial_bugs").transform.GetChild(1));
        Click(Get<Image>(form, "negative_button"));
        return form;
    }

    [Fact]
    public void FeedbackIsPostedWithTheErrorLog()
    {
        UI_Feedback form = OpenForm();
        Debug.LogError("Deck slot 3 could not be read");
        Get<TMP_InputField>(form, "inputField").text = "The deck screen froze";
        form.TextEnterCheck();
        form.Submit_Feedback();
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null));
        Assert.StartsWith("THANK YOU", BootScene.ShownNotice());
        var sent = web.Feedback.Single();
        Assert.Equal("ann@example.com", sent["email"]);
        Assert.Equal("ann", sent["user"]);
        Assert.StartsWith("The deck screen froze\n\n", sent["feedback"]);
        Assert.Contains("Deck slot 3 could not be read", sent["feedback"]);
        Assert.Equal("Negative", sent["feeling"]);
        Assert.Equal("Bug", sent["type"]);
        Assert.True(RunUntil(() => form == null));
    }

    [Fact]
    public void AFormWithoutTextIsNotSent()
    {
        UI_Feedback form = OpenForm();
        form.TextEnterCheck();
        form.Submit_Feedback();
        Engine.RunFor(1);
        Assert.False(Get<CanvasGroup>(form, "submitButton").interactable);
        Assert.Empty(web.Feedback);
        Assert.Null(Object.FindObjectOfType<LoadingCanvasComponent>());
    }
}
