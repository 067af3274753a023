/*
 * Drives the main menu by invoking its buttons' onClick handlers and writing fields through
 * reflection, then checks what follows: the panels that appear, the MainMenuPanel int in the scene
 * library, the packets the server received, and when the loading canvas comes and goes. OpenMenu's
 * callback changes the server before the menu asks it anything, which is how tests set the
 * account's EXP or hold back the Steam answer.
 */
using System;
using System.Reflection;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The main menu scene that MainMenuScene builds when the splash's start loads it: its buttons and panels,
// the loading screen and the server's answers to the menu.
public class MainMenuTests : MenuTest
{
    /// <summary>
    /// Reads an instance field, public or private, by name on the target's runtime type, writing
    /// value first when it is not null, so null can never be written through it; private fields
    /// declared on a base class are not found.
    /// </summary>
    protected static object Field(object target, string name, object value = null)
    {
        FieldInfo f = target.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (value != null) f.SetValue(target, value);
        return f.GetValue(target);
    }

    /// <summary>
    /// Unity names an instantiated prefab copy with a "(Clone)" suffix, and GameObject.Find returns
    /// only active objects, so this is null once the panel is gone.
    /// </summary>
    static GameObject Shown(string key) => GameObject.Find(key + "(Clone)");

    [Fact]
    public void TheMenuAsksForThePlayerAndOpensEachPanel()
    {
        OpenMenu(s => s.Accounts[0].Exp = 1234);
        Assert.True(RunUntil(() => Save.playerEXP.value == 1234 && UnityEngine.Object.FindObjectOfType<UI_Info_Panel>() != null));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.getMyPlayerInfo);
        Assert.Equal("Welcome", ((TMP_Text)Field(UnityEngine.Object.FindObjectOfType<UI_Info_Panel>(), "title")).text);
        Assert.Equal(-2, Scene.Library.Get_Int("MainMenuPanel").value);
        foreach (string panel in new[] { "UI_Story_Chapter", "UI_Trial_Home", "UI_Store", "UI_PlayerProfile", "UI_Settings", "UI_Friends", "UI_Deck_Options" })
        {
            Menu.Buttons[panel].onClick.Invoke();
            Assert.True(RunUntil(() => Shown(panel) != null), panel);
            Assert.True(Menu.MainScreen.activeSelf);
        }
        ((TMP_InputField)Field(Menu.Menu, "input")).text = "ab12";
        // The code is typed in lower case and must reach the server as "AB12".
        Menu.Buttons["Find Room"].onClick.Invoke();
        Assert.True(RunUntil(() => Server.Received.Exists(p => p.Type == PacketKind.FindRoomByID && p.Text == "AB12")));
    }

    [Fact]
    public void AfterTheWelcomeThePassIsCheckedUntilSteamsAccountIsKnown()
    {
        // The server answers the Steam ticket only once the welcome has closed.
        Action<GameServer.Connection, string> answer = null;
        Action reply = null;
        // The original handler is kept in answer and replaced by one that only stores a deferred
        // call in reply, so the ticket goes unanswered until the test runs it.
        OpenMenu(s =>
        {
            answer = s.Handlers[PacketKind.SteamLinkUserAcount];
            s.Handlers[PacketKind.SteamLinkUserAcount] = (c, ticket) => reply = () => answer(c, ticket);
        });
        UI_Info_Panel welcome = null;
        Assert.True(RunUntil(() => (welcome = UnityEngine.Object.FindObjectOfType<UI_Info_Panel>()) != null && reply != null));
        ((GameObject)Field(welcome, "button_A")).GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => welcome == null && UnityEngine.Object.FindObjectOfType<LoadingCanvasComponent>() != null));
        Engine.RunFor(1);
        // A second after the welcome closed the canvas is still up, because the pass check is
        // waiting on the Steam answer.
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LoadingCanvasComponent>());
        // Server.Sync is held while the held-back handler runs, as around the other reads of
        // server state here.
        lock (Server.Sync) reply();
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<LoadingCanvasComponent>() == null));
        Assert.Equal(PlayerSaveObj.GamePass.unbound_valid, Save.gpState);
        Engine.RunFor(1);
        Assert.Null(UnityEngine.Object.FindObjectOfType<LoadingCanvasComponent>());
    }

    [Fact]
    public void ADeckScreenHandsOnToTheNextPanelThroughTheMenu()
    {
        OpenMenu();
        void Press(string panel, string button) => Shown(panel).transform.Find(button).GetComponent<Button>().onClick.Invoke();
        Menu.Buttons["UI_Deck_Options"].onClick.Invoke();
        Assert.True(RunUntil(() => Shown("UI_Deck_Options") != null));
        // MainMenuPanel records each hand-off: 2 for the hero deck, 9 back on its options, 10 for
        // the custom deck, and 0 once the options close.
        Press("UI_Deck_Options", "Hero Deck");
        Assert.True(RunUntil(() => Shown("UI_Deck_Options") == null && Shown("UI_DeckMenu") != null));
        Assert.Equal(2, Scene.Library.Get_Int("MainMenuPanel").value);
        Press("UI_DeckMenu", "Close");  // the hero panel goes back to the deck options
        Assert.True(RunUntil(() => Shown("UI_DeckMenu") == null && Shown("UI_Deck_Options") != null));
        Assert.Equal(9, Scene.Library.Get_Int("MainMenuPanel").value);
        Press("UI_Deck_Options", "Customise");
        Assert.True(RunUntil(() => Shown("UI_Deck_Options") == null && Shown("UI_Deck_Custom") != null));
        Assert.Equal(10, Scene.Library.Get_Int("MainMenuPanel").value);
        Press("UI_Deck_Custom", "Close");  // no change made: straight back to the options
        Assert.True(RunUntil(() => Shown("UI_Deck_Custom") == null && Shown("UI_Deck_Options") != null));
        Press("UI_Deck_Options", "Close");
        Assert.True(RunUntil(() => Shown("UI_Deck_Options") == null));
        Assert.Equal(0, Scene.Library.Get_Int("MainMenuPanel").value);
    }

    [Fact]
    public void LoadSceneGoesThroughTheLoadingCanvas()
    {
        MainMenuScene first = OpenMenu();
        Menu.Menu.loadScene(1);
        // Menu != first shows a new MainMenuScene was built for the reloaded scene; the canvas it
        // raised stays until FinishLoading fires, then is gone within half a second.
        Assert.True(RunUntil(() => Menu != first && SceneManager.GetActiveScene().name == "MainMenu_Secene"));
        Engine.RunFor(2);
        var canvas = UnityEngine.Object.FindObjectOfType<LoadingCanvasComponent>();
        Assert.NotNull(canvas);  // waits for FinishLoading
        EventManager.TriggerEvent("FinishLoading");
        Engine.RunFor(0.5f);
        Assert.True(canvas == null);
    }

    [Fact]
    public void TheLoadingCanvasShowsItsTextAndFinishesOnTheEvent()
    {
        OpenMenu();
        bool loaded = false;
        var canvas = UnityEngine.Object.Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas")).GetComponent<LoadingCanvasComponent>();
        // The listener is added before FinishLoading fires, so loaded shows that loadEvent ran
        // before the canvas destroyed itself.
        canvas.loadEvent.AddListener(() => loaded = true);
        canvas.Start_Loading(LoadingCanvasComponent.state.overlayBar, "MenuStringTable", "POPUP_BUTTON_CONTINUE");
        Engine.RunFor(1);
        Assert.Equal("Continue", ((TMP_Text)Field(canvas, "text")).text);
        EventManager.TriggerEvent("FinishLoading");
        Engine.RunFor(0.5f);
        Assert.True(loaded && canvas == null);
    }
}
