/*
 * Opens the main menu's feedback form, with a local web object standing in for the web pages, and
 * checks what gets posted. OpenForm creates the web object, points the scene at its URL and picks
 * the bug type and the negative feeling. A filled form is posted with the error log added after
 * the text, then a thank-you notice appears and the form closes. An empty form keeps its submit
 * button disabled and posts nothing.
 */
using System.Linq;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MenuParts;

// The menu's feedback button and form, posted to the web pages' feedback_form.php.
public class FeedbackTests : MenuTest
{
    /// <summary>
    /// Created in OpenForm and disposed before the base class; the null check covers tests that
    /// never open the form.
    /// </summary>
    WebStandIn web;

    public override void Dispose() { web?.Dispose(); base.Dispose(); }

    /// <summary>Opens the menu, presses the feedback button and picks a type and a feeling.</summary>
    UI_Feedback OpenForm()
    {
        web = new WebStandIn(Address);
        OpenMenu();
        Scene.UseWebPages(web.Url);
        Click(Menu.FeedbackButton);
        UI_Feedback form = null;
        Assert.True(RunUntil(() => (form = Object.FindObjectOfType<UI_Feedback>()) != null));
        Engine.Step();
        // The second child of the type group picks the type that is posted as "Bug".
        Click(Get<GameObject>(form, "radial_bugs").transform.GetChild(1));
        Click(Get<Image>(form, "negative_button"));
        return form;
    }

    void PressSubmit(UI_Feedback form) => Click(Get<CanvasGroup>(form, "submitButton"));

    [Fact]
    public void FeedbackIsPostedWithTheErrorLog()
    {
        UI_Feedback form = OpenForm();
        // Logged after the form opens and before submit; it turns up in the posted feedback after
        // the text and a blank line.
        Debug.LogError("Deck slot 3 could not be read");
        Get<TMP_InputField>(form, "inputField").text = "The deck screen froze";
        PressSubmit(form);
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null));
        Assert.StartsWith("THANK YOU", BootScene.ShownNotice());
        var sent = web.Feedback.Single();
        Assert.Equal("ann@example.com", sent["email"]);
        Assert.Equal("ann", sent["user"]);
        Assert.StartsWith("The deck screen froze\n\n", sent["feedback"]);
        Assert.Contains("Deck slot 3 could not be read", sent["feedback"]);
        Assert.Equal("Negative", sent["feeling"]);
        Assert.Equal("Bug", sent["type"]);
        // Unity's null comparison becomes true once the form's object has been destroyed.
        Assert.True(RunUntil(() => form == null));
    }

    [Fact]
    public void AFormWithoutTextIsNotSent()
    {
        UI_Feedback form = OpenForm();
        PressSubmit(form);
        Engine.RunFor(1);
        // With no text the submit button stays disabled, nothing is posted and no loading canvas
        // appears.
        Assert.False(Get<CanvasGroup>(form, "submitButton").interactable);
        Assert.Empty(web.Feedback);
        Assert.Null(Object.FindObjectOfType<LoadingCanvasComponent>());
    }
}
