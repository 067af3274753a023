using System;
using System.Reflection;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The main menu scene (MainMenu_Interface and the reply handler beside it) on the booted client, its panels,
// the loading screen and the server's answers to the menu.
public class MainMenuTests : ServerTest
{
    static readonly string[] Panels = { "UI_Story_Chapter", "UI_DeckMenu", "UI_Trial_Home", "UI_Lobby", "UI_Store",
        "UI_PlayerProfile", "UI_Settings", "UI_Friends", "UI_Deck_Options", "UI_Deck_Custom" };
    protected Account Player;
    protected PlayerSaveObj Save => Scene.Library.UI_PlayerSave;

    /// <summary>Boots the client signed in as a server account, to the splash.</summary>
    protected void BootSignedIn(Action<StandInServer> set = null)
    {
        StartServer(s => { Player = s.AddAccount("ann", "ann@example.com", "Password1", "token-1"); set?.Invoke(s); });
        var stored = ScriptableObject.CreateInstance<PlayerSaveObj>();
        stored.loginToken.value = "token-1";
        stored.WriteFile();
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null && Save.isLoggedIn));
    }

    /// <summary>What the main menu scene holds: the menu with its panel prefabs, and its rows of the reply table.</summary>
    protected MainMenu_Interface BuildMainMenu(int panel)
    {
        foreach (string key in Panels) Engine.RegisterAsset(key, Engine.NewPrefab(key, typeof(RectTransform)));
        SceneWiring.Prefab<UI_Info_Panel>("UI_Info_Panel", p =>
        {
            p.gameObject.AddComponent<Text_Resrouces>();
            p.gameObject.AddComponent<Canvas>();
            var button = (GameObject)Field(p, "button_A");
            button.AddComponent<Button>();
            new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(button.transform, false);
        });
        Scene.Library.Get_Int("MainMenuPanel").value = panel;
        var net = SceneWiring.Build<Sydavik_methodProcessing_Interface>("NetCode");
        MainMenu_Interface menu = SceneWiring.Build<MainMenu_Interface>("MainMenu_Interface",
            m => Field(m, "menuToOpen", Scene.Library.Get_Int("MainMenuPanel")));
        Reply(44, "getMyPlayerInfo", net.setPlayerInfoLogin);
        Reply(50, "UnlockedReward", menu.OnUnlockedReward);
        Reply(52, "ClaimReward", menu.OnClaimedReward);
        return menu;
    }

    void Reply(int id, string name, Action<object> handler)
    {
        var e = new Method_Processor_Syetem.ObjectEvent();
        e.AddListener(o => handler(o));
        Scene.Replies.methodEvents.Add(new Method_Processor_Syetem.Method_Event { id = id, name = name, someEvent = e });
    }

    protected static object Field(object target, string name, object value = null)
    {
        FieldInfo f = target.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (value != null) f.SetValue(target, value);
        return f.GetValue(target);
    }

    // A scene load leaves no ClientSetup to close the connection on quit: close it here, before the server goes.
    static GameObject Shown(string key) => GameObject.Find(key + "(Clone)");

    [Fact]
    public void TheMenuAsksForThePlayerAndOpensEachPanel()
    {
        BootSignedIn(s => s.Accounts[0].Exp = 1234);
        Save.playerEXP.value = 0;
        MainMenu_Interface menu = BuildMainMenu(-1);
        Assert.True(RunUntil(() => Save.playerEXP.value == 1234 && UnityEngine.Object.FindObjectOfType<UI_Info_Panel>() != null));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.getMyPlayerInfo);
        Assert.Equal("Welcome", ((TMP_Text)Field(UnityEngine.Object.FindObjectOfType<UI_Info_Panel>(), "title")).text);
        Assert.Equal(-2, Scene.Library.Get_Int("MainMenuPanel").value);
        var mainMenu = (GameObject)Field(menu, "mainMenu");
        for (int panel = 1; panel <= Panels.Length; panel++)
        {
            Scene.Library.Get_Int("MainMenuPanel").value = panel;
            EventManager.TriggerEvent("mainMenuOpen");
            Assert.True(RunUntil(() => Shown(Panels[panel - 1]) != null), Panels[panel - 1]);
            Assert.Equal(panel != 4, mainMenu.activeSelf);
            mainMenu.SetActive(true);
        }
        ((TMP_InputField)Field(menu, "input")).text = "ab12";
        menu.FindRoomByID();
        Assert.True(RunUntil(() => Server.Received.Exists(p => p.Type == PacketKind.FindRoomByID && p.Text == "AB12")));
    }

    [Fact]
    public void AfterTheWelcomeThePassIsCheckedUntilItIsKnown()
    {
        BootSignedIn();
        BuildMainMenu(-1);
        UI_Info_Panel welcome = null;
        Assert.True(RunUntil(() => (welcome = UnityEngine.Object.FindObjectOfType<UI_Info_Panel>()) != null));
        ((GameObject)Field(welcome, "button_A")).GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => welcome == null && UnityEngine.Object.FindObjectOfType<LoadingCanvasComponent>() != null));
        Save.gpState = PlayerSaveObj.GamePass.disabled;
        EventManager.TriggerEvent("purchaseLoadClose");
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<LoadingCanvasComponent>() == null && UnityEngine.Object.FindObjectOfType<UI_Info_Panel>() != null));
    }

    [Fact]
    public void ADeckScreenHandsOnToTheNextPanelThroughTheMenu()
    {
        BootSignedIn();
        BuildMainMenu(0);
        var options = SceneWiring.Build<UI_Deck_Options>("UI_Deck_Options", o =>
        {
            o.gameObject.AddComponent<Canvas>();
            o.background.AddComponent<MenuPanelAnimator>();
        });
        Engine.Step();
        options.OpenDeckCustomise();
        Assert.True(RunUntil(() => options == null && Shown("UI_Deck_Custom") != null));
        Assert.Equal(10, Scene.Library.Get_Int("MainMenuPanel").value);
        var custom = SceneWiring.Build<MenuPanelAnimator>("Background", null, Shown("UI_Deck_Custom").transform);
        custom.ReturnToMain();
        Assert.True(RunUntil(() => Shown("UI_Deck_Custom") == null));
        Assert.Equal(0, Scene.Library.Get_Int("MainMenuPanel").value);
    }

    [Fact]
    public void LoadSceneGoesThroughTheLoadingCanvas()
    {
        BootSignedIn();
        bool built = false;
        Engine.SceneBuilders["MainMenu_Secene"] = () => built = true;
        MainMenu_Interface menu = BuildMainMenu(0);
        menu.loadScene(1);
        Assert.True(RunUntil(() => built && SceneManager.GetActiveScene().name == "MainMenu_Secene"));
        Engine.RunFor(2);
        var canvas = UnityEngine.Object.FindObjectOfType<LoadingCanvasComponent>();
        Assert.NotNull(canvas);  // waits for FinishLoading
        EventManager.TriggerEvent("FinishLoading");
        Engine.RunFor(0.5f);
        Assert.True(canvas == null);
    }

    [Fact]
    public void TheLoadingCanvasWithoutWaitFinishesByItself()
    {
        BootSignedIn();
        Engine.SceneBuilders["MainMenu_Secene"] = () => { };
        var canvas = UnityEngine.Object.Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas")).GetComponent<LoadingCanvasComponent>();
        canvas.Start_Loading(LoadingCanvasComponent.state.overlayBar, 1);
        Assert.True(RunUntil(() => canvas == null));
        Assert.Equal("MainMenu_Secene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheLoadingCanvasShowsItsTextAndFinishesOnTheEvent()
    {
        BootSignedIn();
        bool loaded = false;
        var canvas = UnityEngine.Object.Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas")).GetComponent<LoadingCanvasComponent>();
        canvas.loadEvent.AddListener(() => loaded = true);
        canvas.Start_Loading(LoadingCanvasComponent.state.overlayBar, "MenuStringTable", "POPUP_BUTTON_CONTINUE");
        Engine.RunFor(1);
        Assert.Equal("Continue", ((TMP_Text)Field(canvas, "text")).text);
        EventManager.TriggerEvent("FinishLoading");
        Engine.RunFor(0.5f);
        Assert.True(loaded && canvas == null);
    }

    [Theory]
    [InlineData(1700, 1100, 120, "")]
    [InlineData(1500, 1500, 20, "NO REWARD: There is no reward to claim.")]
    public void ThePointsExchangeUpdatesTheSave(int points, int pointsAfter, int coinsAfter, string notice)
    {
        BootSignedIn(s => { s.Accounts[0].RewardPoints = points; s.Accounts[0].Coins = 20; s.MonthlyPointsCap = 1000; });
        BuildMainMenu(0);
        PacketMaker.me.makePacket(PacketType.ClaimReward, MainMenu_Interface.EXCHANGE_POINTS_MSG);
        Assert.True(RunUntil(() => Server.Received.Exists(p => p.Type == PacketKind.ClaimReward)));
        Assert.True(RunUntil(() => Save.coins.value == coinsAfter && Save.rewardPoints.value == pointsAfter && (notice == "" || BootScene.ShownNotice() == notice)));
        Assert.Equal(notice == "", ((GameObject)Field(Scene.Notices, "ResourceCoin")).activeSelf);
    }

    [Theory]
    [InlineData(50, 10, true)]
    [InlineData(30, 30, false)]
    public void BuyingWithCoinsUnlocksTheItem(int coins, int coinsAfter, bool bought)
    {
        BootSignedIn(s => { s.Accounts[0].Coins = coins; s.Offers["SKIN_RED"] = new Offer { Price = 40, Key = "SKIN_RED" }; });
        BuildMainMenu(0);
        bool answered = false;
        EventManager.StartListening("updateCoins", () => answered = true);
        Save.Send_Purchase_Request("SKIN_RED");
        Assert.True(RunUntil(() => answered));
        Assert.Equal(coinsAfter, Save.GetCoins());
        Assert.Equal(bought, Save.CheckUnlock("SKIN_RED"));
    }
}
