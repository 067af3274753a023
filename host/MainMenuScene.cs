using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// What the main menu scene (MainMenu_Secene, build index 1) holds, built each time the code loads it:
/// its systems (client set-up, packet maker, reply processor and its reply table, the room's
/// processing), the main menu with its buttons, and the parts of each of the menu's jobs (the other
/// files of this class). The prefabs the menu instantiates by key are registered once, with the
/// boot scene.
/// </summary>
public partial class MainMenuScene
{
    public const string Name = "MainMenu_Secene";
    /// <summary>The menu scene loaded last; null before the first load.</summary>
    public static MainMenuScene Current;
    /// <summary>The ten panels MainMenu_Interface opens by MainMenuPanel (1 to 10).</summary>
    public static readonly string[] Panels = { "UI_Story_Chapter", "UI_DeckMenu", "UI_Trial_Home", "UI_Lobby", "UI_Store",
        "UI_PlayerProfile", "UI_Settings", "UI_Friends", "UI_Deck_Options", "UI_Deck_Custom" };

    public System_Scriptable_Data_Library Library;
    public PacketMaker Packets;
    public Sydavik_ClientSetup_Interface ClientSetup;
    public Method_Processor_Syetem Replies;
    public Sydavik_methodProcessing_Interface Processing;
    public MainMenu_Interface Menu;
    /// <summary>The main menu's own screen (MainMenu_Interface.mainMenu) and its buttons by panel.</summary>
    public GameObject MainScreen;
    public readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();
    public Bot_System Bots;
    public GameStats Stats;
    /// <summary>The profile box on the main screen and the player's stats (MainMenuScene.Profile.cs).</summary>
    public Menu_Profile_Box ProfileBox;
    public PlayerStats PlayerStatistics;
    public News_Callback News;
    public UI_Notice NoticeBoard;
    public UI_Feedback_Button FeedbackButton;

    static MainMenuScene() { Engine.Resetting += () => Current = null; }

    /// <summary>Registers the menu's prefabs and the scene's builder; called by BootScene.Load.</summary>
    public static void Register()
    {
        RegisterPrefabs();
        foreach (string key in Panels)
            if (!Engine.TryGetAsset(key, out _)) Engine.RegisterAsset(key, Engine.NewPrefab(key, typeof(RectTransform)));
        Engine.SceneBuilders[Name] = () => (Current = new MainMenuScene()).Build();
    }

    /// <summary>The prefabs of the menu's jobs, each from its own file.</summary>
    static void RegisterPrefabs()
    {
        MenuPrefabs();
        RoomsPrefabs();
        ProfilePrefabs();
        StorePrefabs();
        NewsPrefabs();
        StoryPrefabs();
        SettingsPrefabs();
    }

    void Build()
    {
        Library = System_Scriptable_Data_Library.instance;
        SceneWiring.Build<Camera>("Main Camera", c => c.gameObject.tag = "MainCamera");
        SceneWiring.Build<EventSystem>("EventSystem");
        Packets = SceneWiring.Build<PacketMaker>("PacketMaker");
        SceneWiring.Build<SendPacket_System>("SendPacket");
        ClientSetup = SceneWiring.Build<Sydavik_ClientSetup_Interface>("ClientSetup");
        Bots = SceneWiring.Build<Bot_System>("Bots");
        Stats = SceneWiring.Build<GameStats>("Stats");
        // Money purchases and the Steam account's pass state (replies 34 and 35).
        SceneWiring.Build<SteamTransactionHandler>("TransactionHandler");
        Processing = SceneWiring.Build<Sydavik_methodProcessing_Interface>("NetCode", p =>
        {
            p.players = Library.Get_Player_List("PlayersInGame");
            p.playerID = Library.Get_Int("DataBaseId");
            p.roomMaxPlayers = Library.Get_Int("RoomMaxPlayers");
            p.enabledExpansions = Library.Get_Int_List("GameExpansions");
            p.roomData.roomId = SceneWiring.Asset<Int_Data>("roomId");
            p.roomData.hostId = p.hostId.data;
        });
        Menu = SceneWiring.Build<MainMenu_Interface>("MainMenu_Interface", m =>
        {
            SceneWiring.Set(m, "menuToOpen", Library.Get_Int("MainMenuPanel"));
            SceneWiring.Set(m, "deckLists", Library.Get_Int_List("deckSave"));
            MainScreen = (GameObject)typeof(MainMenu_Interface).GetField("mainMenu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(m);
            MainScreenButtons(m);
        });
        // A closed lobby (which hid the main screen) goes back to the trials.
        Processing.OnCloseLobby.AddListener(Menu.OpenTrials);
        BuildParts();
        Replies = SceneWiring.Build<Method_Processor_Syetem>("MethodProcessor", p => p.methodEvents = ReplyTable());
    }

    /// <summary>The parts of the menu's jobs, each from its own file.</summary>
    void BuildParts()
    {
        BuildRooms();
        BuildProfile();
        BuildNews();
        BuildStory();
        BuildSettings();
    }

    /// <summary>The main screen's buttons: each opens its panel as the menu's panels do (MenuPanelAnimator.OpenPanel).</summary>
    void MainScreenButtons(MainMenu_Interface menu)
    {
        var opener = MainScreen.AddComponent<MenuPanelAnimator>();
        foreach (int panel in new[] { 1, 3, 5, 6, 7, 8, 9 })
        {
            // The lobby (4) opens from a room; the hero panel (2) and deck building (10) from the deck options (9).
            int index = panel;
            Button button = Button(MainScreen, Panels[panel - 1]);
            if (panel == 3) button.onClick.AddListener(menu.OpenTrials);
            else button.onClick.AddListener(() => opener.OpenPanel(index));
        }
        Button(MainScreen, "Find Room").onClick.AddListener(menu.FindRoomByID);
    }

    Button Button(GameObject parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(Button));
        go.transform.SetParent(parent.transform, false);
        return Buttons[name] = go.GetComponent<Button>();
    }

    /// <summary>
    /// The menu's reply table: one row per id that Sydavik_ClientSetup_Interface queues while the menu
    /// is loaded, each calling every handler in the menu's scripts that reads that reply.
    /// </summary>
    List<Method_Processor_Syetem.Method_Event> ReplyTable()
    {
        var table = new List<Method_Processor_Syetem.Method_Event>();
        void On(int id, string name, params Action<object>[] handlers) => SceneWiring.Row(table, id, name, handlers);
        PlayerSaveObj save = Library.UI_PlayerSave;
        On(0, "RoomReady", o => Processing.setRoomDetails(o), o => Processing.OpenLobby());
        On(1, "PlayerJoinedRoom", o => Processing.setIntList(o));
        On(3, "HostLeft", o => Processing.HostChange(o));
        On(5, "GameStart", o => Menu.loadScene(2));
        On(7, "GetInfo", o => ClientSetup.respondGetInfo());
        On(9, "GetUser", o => Processing.updatePlayerInfo(o));
        On(11, "GetNews", o => News.LoadArticles(o));
        On(12, "GetUsers", o => Processing.updatePlayersInfo(o));
        On(16, "GetCloudSave", o => ClientSetup.ResyncTransactions(o));  // asked for after a Steam purchase
        On(21, "FindRoomByID", o => Processing.TriggerFindRoomFailed(o));
        On(22, "PlayerLeftRoom", o => Processing.TriggerOnPlayerLeaveEvent(o));
        On(24, "SaveDeck", o => Menu.LoadAllDecks(o));
        On(25, "UpdatePassword", o => Menu.UpdatePasswordCallback(o));
        On(26, "UpdateEmail", o => Menu.UpdateEmailCallback(o));
        On(27, "ChangeRoomState", o => Processing.setRoomDetails(o));
        On(28, "InviteFriend", o => ClientSetup.OnPlayerInvite(o));
        On(29, "RespondToFriendInvite", o => ClientSetup.OnPlayerInviteDeclined(o));
        On(32, "GetManualFlags", o => Processing.Recive_Manual(o));
        On(34, "SteamAcountStatusResponse", o => save.SetGamePass(o));
        On(35, "BindSteamToUser", o => save.SetGamePass(o));
        On(39, "getSaveSlotList", o => ClientSetup.GetSaveSLotListReturn(o), o => ClientSetup.CheckSlotCount());
        On(40, "makeNewSaveSlot", o => ClientSetup.GetSaveSLotListReturn(o));
        On(41, "getSaveSlotData", o => ClientSetup.SaveSlotLoadReturn(o));
        On(42, "pushSaveSlotData", o => ClientSetup.StorySavePushComplete());
        On(43, "GetPlayerStats", o => Processing.setPlayerStats(o));
        On(44, "getMyPlayerInfo", o => Processing.setPlayerInfoLogin(o));
        On(45, "GetPendingRewards", o => save.SetPendingRewards(o));
        On(49, "GooglePlayConfirmMTX", o => Find<GooglePlayTransactionHandler>()?.FinishPurchase(o));
        On(50, "UnlockedReward", o => Menu.OnUnlockedReward(o));
        On(52, "ClaimReward", o => Menu.OnClaimedReward(o));
        On(54, "GetNumberOfOnlinePlayers", o => Stats.ParseStats(o));
        return table;
    }

    /// <summary>The ten panels and the pieces every panel shares, as blank prefabs until their jobs build them.</summary>
    static void MenuPrefabs()
    {
        SceneWiring.Prefab<UI_Info_Panel>("UI_Info_Panel", p =>
        {
            p.gameObject.AddComponent<Text_Resrouces>();
            p.gameObject.AddComponent<Canvas>();
            foreach (string name in new[] { "button_A", "button_B" })
            {
                var button = (GameObject)typeof(UI_Info_Panel).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(p);
                button.AddComponent<Button>();
                new GameObject("Text", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).transform.SetParent(button.transform, false);
                // Hidden until Init shows the buttons its kind of panel uses.
                button.SetActive(false);
            }
            // Its close button closes it, as the prefab's inspector joined it.
            UnityEditor.Events.UnityEventTools.AddPersistentListener(SceneWiring.Get<GameObject>(p, "close_button").AddComponent<Button>().onClick, p.Close_Menu);
        });
        // The welcome panel's picture: art, a blank placeholder.
        Engine.RegisterAsset("EarlyAccess", Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f)));
    }

    /// <summary>What the menu shows once its first replies are in: the player's name, level and coins, and
    /// how many decks, news articles and store items it lists.</summary>
    public string State()
    {
        int decks = Library.Get_Int_List("deckSave").value.FindAll(v => v == -1).Count;
        int news = News_System.initialized ? News_System.GetArticles().Count : 0;
        int items = Engine.TryGetAsset("UI_Store", out Object store) ? ((GameObject)store).GetComponentInChildren<ShopMaster>(true)?.items?.Length ?? 0 : 0;
        // The name, level and coins as the profile box shows them, its text marks left out.
        string Shown(TMPro.TMP_Text text) => System.Text.RegularExpressions.Regex.Replace(text.text, "<[^>]*>", "").Trim();
        return "player " + Shown(ProfileBox.Name) + ", " + Shown(ProfileBox.Level) + ", " + Shown(ProfileBox.Coin) + " coins, "
            + decks + " decks, " + news + " news articles, " + items + " store items";
    }

    /// <summary>An object of the scene by type, or null.</summary>
    public static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
}
