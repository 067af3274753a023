using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The early prototypes' scenes, each a scene of its own that a developer played in the editor:
/// the rules stepper (RulesStepper), the prototype's sign-in page (MVP_Login) and its lobby and chat
/// (MVP_Main), the web account calls (DataBase_System), the test scripts (TestScript, ClientTest,
/// Test_PHP), and the older settings menu (NewSettingsMenu). Each is built as its scene held it when the
/// code loads it by name: its objects, their fields, and the buttons' calls. Their addresses point at the
/// stand-ins on this machine.
/// </summary>
public class PrototypeScenes
{
    public const string Stepper = "RulesStepper";
    public const string Login = "MVP_Login";
    public const string Lobby = "MVP_Main";
    public const string DataBase = "DataBase_System";
    public const string Script = "TestScript";
    public const string ClientTest = "ClientTest";
    public const string Php = "Test_PHP";
    public const string Settings = "NewSettingsMenu";
    /// <summary>The names the start plays (MVP_Main is reached by signing in on MVP_Login).</summary>
    public static readonly string[] Names = { Stepper, Login, DataBase, Script, ClientTest, Php, Settings };
    /// <summary>The stepper's seats: the player IDs its round is dealt to.</summary>
    public static readonly int[] Seats = { 10, 11 };

    /// <summary>The prototype scene loaded last; null before the first load.</summary>
    public static PrototypeScenes Current;
    /// <summary>The prototype's server (plain TCP, port 26000) and its web pages (port 8080).</summary>
    public static string ServerAddress;
    public static string WebAddress;
    /// <summary>The game's own server (TLS, port 26000) and web pages (port 26080), for the test scripts.</summary>
    public static string GameServerAddress;
    public static string GameWebAddress;

    /// <summary>The scene's buttons by name.</summary>
    public readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();
    public Run Run;
    public Text Screen;
    public MVP_TestConection Connection;
    public DataBase_MVP SignIn;
    public TextMeshProUGUI Username;
    public TextMeshProUGUI Password;
    public MVP_Main Main;
    public Sydavik_DataBase_System Accounts;
    public TestScript Tests;
    public Sydavik_Client_System Client;
    public Sydavik_ClientSetup_Interface ClientSetup;
    public ClientTest_Interface Connect;
    public WebCommunicationTestB_Interface Chat;
    public Test_PHP Page;
    public NewSettingsMenu SettingsMenu;

    static PrototypeScenes() { Engine.Resetting += () => Current = null; }

    /// <summary>Registers the prototypes' scenes beside the game's four, their stand-ins at address.</summary>
    public static void Register(string address)
    {
        ServerAddress = address;
        WebAddress = "https://" + address + ":8080/";
        GameServerAddress = address;
        GameWebAddress = "http://" + address + ":26080/";
        Engine.BuildScenes.Clear();
        Engine.BuildScenes.AddRange(BootScene.Scenes);
        Engine.BuildScenes.AddRange(Names);
        Engine.BuildScenes.Add(Lobby);
        Engine.SceneBuilders[Stepper] = () => (Current = new PrototypeScenes()).BuildStepper();
        Engine.SceneBuilders[Login] = () => (Current = new PrototypeScenes()).BuildLogin();
        Engine.SceneBuilders[Lobby] = () => (Current = new PrototypeScenes()).BuildLobby();
        Engine.SceneBuilders[DataBase] = () => (Current = new PrototypeScenes()).BuildDataBase();
        Engine.SceneBuilders[Script] = () => (Current = new PrototypeScenes()).BuildTestScript();
        Engine.SceneBuilders[ClientTest] = () => (Current = new PrototypeScenes()).BuildClientTest();
        Engine.SceneBuilders[Php] = () => (Current = new PrototypeScenes()).BuildPhp();
        Engine.SceneBuilders[Settings] = () => (Current = new PrototypeScenes()).BuildSettingsMenu();
    }

    /// <summary>Registers the scenes and plays the one named, as the editor plays it; its objects have woken.</summary>
    public static PrototypeScenes Load(string name, string address)
    {
        Register(address);
        SceneManager.LoadScene(name);
        Engine.Step();
        if (name == Stepper) Current.DealTable();
        return Current;
    }

    Button AddButton(Transform parent, string name, UnityEngine.Events.UnityAction call)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
        go.transform.SetParent(parent, false);
        Button button = go.GetComponent<Button>();
        button.onClick.AddListener(call);
        return Buttons[name] = button;
    }

    static T Part<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>The rules stepper: Run's buttons and the Display.TextUI screen.</summary>
    void BuildStepper()
    {
        var go = new GameObject("Stepper", typeof(RectTransform));
        Run = go.AddComponent<Run>();
        Screen = go.AddComponent<Text>();
        go.AddComponent<Display.TextUI>().text = Screen;
        AddButton(go.transform, "Proceed", Run.Button_Proceed);
        AddButton(go.transform, "Play", Run.Button_Play);
        AddButton(go.transform, "Fold", Run.Button_Fold);
        AddButton(go.transform, "Shuffle", Run.Button_Shuffle);
        AddButton(go.transform, "Reset", Run.Button_Reset);
    }

    /// <summary>The stepper's table, which the scene held: the card table (RulesStepperCards) and a round
    /// for its seats over those cards, from phase 0 (the phase is static and outlives an earlier round).</summary>
    void DealTable()
    {
        string[] rows = Resources.Load<TextAsset>("RulesStepperCards").text.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        var cards = new List<CardData>();
        foreach (string row in rows.Skip(1))
        {
            string[] f = row.Trim().Split(',');
            cards.Add(new CardData { CardID = int.Parse(f[0]), CardName = f[1], CardSuit = int.Parse(f[2]), SpellType = int.Parse(f[3]) });
        }
        StateMachine.CurrentStates.CardTable = cards;
        StateMachine.CurrentStates.CurrentPhase = 0;
        new StateMachine().InitialStates(cards.Select(c => c.CardID).ToList(), Seats.ToList());
        StateMachine.CurrentStates.DisplayChecker = true;
    }

    /// <summary>The prototype's sign-in page: its connection to the prototype's server and the login page
    /// (name, password, Login and Sign Up); once connected it takes the player to the lobby.</summary>
    void BuildLogin()
    {
        Connection = new GameObject("Connection", typeof(RectTransform)).AddComponent<MVP_TestConection>();
        Connection.serverAddress = ServerAddress;
        var page = new GameObject("Login Page", typeof(RectTransform));
        SignIn = page.AddComponent<DataBase_MVP>();
        SignIn.webAddress = WebAddress;
        SignIn.page = page;
        SignIn.con = Connection;
        SignIn.username = Username = Part<TextMeshProUGUI>(page.transform, "Username");
        SignIn.password = Password = Part<TextMeshProUGUI>(page.transform, "Password");
        SignIn.UserConnected.AddListener(() => SceneManager.LoadScene(Lobby));
        AddButton(page.transform, "Login", SignIn.login);
        AddButton(page.transform, "Sign Up", SignIn.signUp);
    }

    /// <summary>The prototype's lobby and chat: MVP_Main with its web UI, the player's name and icon, the
    /// chat box and chat text, and the room buttons; it takes the connection kept from the sign-in page.</summary>
    void BuildLobby()
    {
        var menu = new GameObject("MainMenu", typeof(RectTransform));
        menu.SetActive(false);
        Main = menu.AddComponent<MVP_Main>();
        Main.UI = menu.AddComponent<MVP_WebUI>();
        Main.UI.webAddress = WebAddress;
        Main.loginPage = Part<RectTransform>(menu.transform, "Login").gameObject;
        Main.playerIcon = Part<Image>(menu.transform, "YourName");
        Main.playerText = Part<TextMeshProUGUI>(menu.transform, "PlayerName");
        Main.chatBox = Part<InputField>(menu.transform, "ChatBox");
        Main.chatText = menu.AddComponent<Test_ChatText>();
        Main.chatText.webAddress = WebAddress;
        Main.chatText.chatText = Part<TextMeshProUGUI>(menu.transform, "ChatText");
        AddButton(menu.transform, "Host", Main.hostRoom);
        AddButton(menu.transform, "Find Room", Main.findRoom);
        AddButton(menu.transform, "Send", Main.sendChat);
        Main.UI.startButton = AddButton(menu.transform, "Start", Main.startGame).gameObject;
        AddButton(menu.transform, "Exit Room", Main.ExitRoom);
        AddButton(menu.transform, "Quit", Main.ExitGame);
        // The room: a player's box (name and picture) for each player in it, redrawn when the room is ready or
        // a player joins. The game's start (gameStartEvent) is left unjoined: the prototype's game classes are empty.
        Main.UI.playerProfileDisplayBox = Part<RectTransform>(menu.transform, "Players").gameObject;
        Main.UI.playerProfilePrefab = Engine.NewPrefab("PlayerProfile", typeof(RectTransform), typeof(Image));
        Part<Image>(Main.UI.playerProfilePrefab.transform, "Picture");
        Part<TextMeshProUGUI>(Main.UI.playerProfilePrefab.transform, "Name");
        UnityEditor.Events.UnityEventTools.AddPersistentListener(Main.roomReadyEvent, Main.UI.reDrawRoomUIElements);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(Main.onPlayerJoinedEvent, Main.UI.reDrawRoomUIElements);
        menu.SetActive(true);
    }

    /// <summary>The web account calls: Sydavik_DataBase_System with its data assets, both addresses at the prototype's pages.</summary>
    void BuildDataBase()
    {
        Accounts = SceneWiring.Build<Sydavik_DataBase_System>("DataBase", d => d.webAddress = d.profileAddress = WebAddress);
    }

    /// <summary>TestScript with its image (from the game's web pages) and the game's client as the menu has it: the
    /// packet maker and SendPacket_System on one packet queue, and the client set-up that queues the server's answers;
    /// the client connects on load, as the boot connects it before the menu.</summary>
    void BuildTestScript()
    {
        Client = SceneWiring.Asset<Sydavik_Client_System>("Network_Client");
        Client.serverAddress = GameServerAddress;
        SceneWiring.Shared[typeof(Sydavik_Client_System)] = Client;
        SceneWiring.Shared[typeof(NetworKPacket_Queue_Data)] = SceneWiring.Asset<NetworKPacket_Queue_Data>("PacketQueue");
        SceneWiring.Shared[typeof(MethodInfoQue_Data)] = SceneWiring.Asset<MethodInfoQue_Data>("MethodQueue");
        PacketMaker packets = SceneWiring.Build<PacketMaker>("PacketMaker");
        // Its notices field, which it never reads, is left empty.
        SceneWiring.Build<SendPacket_System>("SendPacket", p => UnityEngine.Object.DestroyImmediate(p.noteMaster.gameObject));
        ClientSetup = SceneWiring.Build<Sydavik_ClientSetup_Interface>("ClientSetup");
        ClientSetup.connectToServer();
        var go = new GameObject("Tests", typeof(RectTransform));
        go.SetActive(false);
        Tests = go.AddComponent<TestScript>();
        Tests.packetMaker = packets;
        Tests.image = Part<Image>(go.transform, "Image");
        Tests.imageUrl = GameWebAddress + "test.png";
        AddButton(go.transform, "Sign In A", Tests.SignInA);
        AddButton(go.transform, "Sign In B", Tests.SignInB);
        AddButton(go.transform, "Sign In C", Tests.SignInC);
        AddButton(go.transform, "Quick Match", Tests.QuickMatch);
        AddButton(go.transform, "Start Game", Tests.StartGame);
        AddButton(go.transform, "End Game", Tests.EndGame);
        go.SetActive(true);
    }

    /// <summary>The client test scripts over the game's own client: ClientTest_Interface (connect, change
    /// scene to build index 1) and WebCommunicationTestB_Interface (sends the text "hello" as chat).</summary>
    void BuildClientTest()
    {
        Client = SceneWiring.Asset<Sydavik_Client_System>("Network_Client");
        Client.serverAddress = GameServerAddress;
        var go = new GameObject("ClientTest", typeof(RectTransform));
        Connect = go.AddComponent<ClientTest_Interface>();
        Connect.s = Client;
        Chat = go.AddComponent<WebCommunicationTestB_Interface>();
        Chat.client = Client;
        AddButton(go.transform, "Connect", Connect.EstablishConnection);
        AddButton(go.transform, "Change Scene", () => Connect.changeScene(1));
        AddButton(go.transform, "Send", () => Chat.sendWrapper("hello"));
    }

    /// <summary>Test_PHP: on start it asks the prototype's GetUserByID.php for user 1 and logs the answer.</summary>
    void BuildPhp()
    {
        Page = new GameObject("Test_PHP", typeof(RectTransform)).AddComponent<Test_PHP>();
        Page.webAddress = WebAddress;
    }

    /// <summary>The older settings menu over the systems it reads (the data library with the save and local save,
    /// the notices, the control bar, Input_Master for the cancel key, the localisation, the UI camera, the licences
    /// page's prefab): its root canvas holds the panel's animator first, the rows' list three levels under the
    /// scroll, the template row (selection image, title, slider, toggle, four options, the list's arrows and
    /// value, description) and the apply button, which applies.</summary>
    void BuildSettingsMenu()
    {
        System_Scriptable_Data_Library library = SceneWiring.Build<System_Scriptable_Data_Library>("Data Library");
        SceneWiring.Shared[typeof(PlayerSaveObj)] = library.UI_PlayerSave;
        SceneWiring.Shared[typeof(LocalSave)] = library.UI_LocalSave;
        SceneWiring.Build<UnityEngine.EventSystems.EventSystem>("EventSystem");
        SceneWiring.Build<Camera>("Main Camera", c => c.gameObject.tag = "MainCamera");
        SceneWiring.Build<CameraManager>("UI Camera", c => c.gameObject.AddComponent<Camera>());
        SceneWiring.Build<NotificationMaster>("Notifications", BootScene.BuildNoticeParts);
        SceneWiring.Build<Input_Master>("Input");
        SceneWiring.Build<LocalizationInitializer>("Localization");
        SceneWiring.Build<ControlBarRemaster>("Control Bar", bar => { bar.gameObject.AddComponent<Camera>(); bar.gameObject.AddComponent<Text_Resrouces>(); });
        SceneWiring.Prefab<UI_Text_Display>("UI_Text_Display", MainMenuScene.BuildTextDisplay);
        SettingsMenu = SceneWiring.Build<NewSettingsMenu>("Settings Menu", m =>
        {
            m.gameObject.AddComponent<Canvas>();
            StoryScene.Node(m.gameObject, "Panel", typeof(MenuPanelAnimator)).transform.SetAsFirstSibling();
            GameObject scroll = StoryScene.Node(m.gameObject, "Scroll", typeof(ScrollRectEnsureVisible));
            Transform list = StoryScene.Part(m, "itemList").transform;
            list.SetParent(StoryScene.Node(StoryScene.Node(scroll, "Viewport"), "Content").transform, false);
            GameObject option = StoryScene.Part(m, "firstOption");
            option.transform.SetParent(list, false);
            var row = SceneWiring.Wire(StoryScene.Node(option, "Row", typeof(Button)).AddComponent<NewSettingsButton>());
            GameObject slider = StoryScene.Part(row, "slider", typeof(Slider));
            StoryScene.Node(slider, "Back");
            StoryScene.Node(StoryScene.Node(slider, "Fill Area"), "Fill");
            StoryScene.Node(StoryScene.Node(slider, "Handle Area"), "Handle");
            StoryScene.Node(StoryScene.Part(row, "toggle"), "Value", typeof(TextMeshProUGUI), typeof(Button));
            for (int i = 0; i < 4; i++)
                StoryScene.Node(StoryScene.Part(row, "selection"), "Option", typeof(TextMeshProUGUI), typeof(Button), typeof(NewSettingsSelectionButton));
            GameObject arrows = StoryScene.Part(row, "list");
            StoryScene.Node(arrows, "Previous", typeof(Image), typeof(Button));
            StoryScene.Node(arrows, "Value", typeof(TextMeshProUGUI));
            StoryScene.Node(arrows, "Next", typeof(Image), typeof(Button));
            StoryScene.Part(row, "description", typeof(TextMeshProUGUI));
            GameObject apply = StoryScene.Part(m, "applyButton", typeof(Button));
            StoryScene.Node(StoryScene.Node(apply, "Frame"), "Label", typeof(TextMeshProUGUI));
            Buttons["Apply"] = apply.GetComponent<Button>();
            Buttons["Apply"].onClick.AddListener(m.AskApplyChanges);
        });
    }

    /// <summary>The older settings menu's rows in order, once its Start has built them.</summary>
    public NewSettingsButton[] SettingsRows() =>
        StoryScene.Part(SettingsMenu, "itemList").transform.Cast<Transform>().Select(o => o.GetChild(0).GetComponent<NewSettingsButton>()).ToArray();

    /// <summary>The start's --scene NAME: starts the stand-ins the scene needs, plays it, prints what its
    /// screen shows once it has started, and ends.</summary>
    public static int Play(string name, string address, string data)
    {
        if (!Names.Contains(name))
        {
            Console.WriteLine("== Unknown scene " + name + "; the prototypes' scenes: " + string.Join(", ", Names));
            return 1;
        }
        Engine.Reset();
        Engine.PersistentDataPath = Path.GetFullPath(data ?? "host-data");
        Directory.CreateDirectory(Engine.PersistentDataPath);
        var log = new List<string>();
        Application.logMessageReceived += (line, trace, type) => log.Add(line);
        PrototypeServer server = null;
        PrototypeWeb web = null;
        StandInServer gameServer = null;
        WebStandIn gameWeb = null;
        if (name == Login)
        {
            server = new PrototypeServer(address);
            server.Start();
        }
        if (name == Login || name == DataBase || name == Php)
        {
            web = new PrototypeWeb("https://" + address + ":8080/");
            web.Start();
            web.Add("player", "Password1");
        }
        if (name == ClientTest || name == Script)
        {
            gameServer = new StandInServer(new ServerOptions { Address = address });
            gameServer.Start();
        }
        if (name == Script)
        {
            gameWeb = new WebStandIn(address);
            gameWeb.Files["/test.png"] = new Texture2D(400, 300).EncodeToPNG();
        }

        PrototypeScenes scene = Load(name, address);
        string shown = null;
        bool Wait(Func<bool> done)
        {
            for (int frame = 0; !done() && frame < 60 * 20; frame++)
            {
                Engine.Step();
                Thread.Sleep((int)(Engine.FrameTime * 1000));
            }
            return done();
        }
        if (name == Stepper)
        {
            // The player deals and throws the trial card.
            scene.Buttons["Proceed"].onClick.Invoke();
            scene.Buttons["Proceed"].onClick.Invoke();
            Engine.Step();
            shown = scene.Screen.text.TrimEnd();
        }
        else if (name == Login)
        {
            // The player types the account's name and password (TMP ends each with its end character) and logs in.
            scene.Username.text = "player\u200B";
            scene.Password.text = "Password1\u200B";
            scene.Buttons["Login"].onClick.Invoke();
            MVP_TestConection connection = scene.Connection;
            if (Wait(() => Current?.Main != null && Current.Main.playerText.text != "" && server.Clients.Any(c => c.UserId == connection.myID)))
                shown = "Lobby: signed in as " + Current.Main.playerText.text + " (id " + connection.myID + "), connected to " + address + ":26000, sign-in page "
                    + (Current.Main.loginPage.activeSelf ? "shown" : "hidden") + "; buttons " + string.Join(", ", Current.Buttons.Keys);
            // Then Host: the room shows the player's box and the start button.
            Transform players = Current?.Main?.UI.playerProfileDisplayBox?.transform;
            if (shown != null) Current.Buttons["Host"].onClick.Invoke();
            if (shown != null && Wait(() => players.childCount == 1 && players.GetChild(0).GetComponentInChildren<TextMeshProUGUI>().text != ""))
                shown += "; Host: room " + connection.RoomId + " shows " + players.GetChild(0).GetComponentInChildren<TextMeshProUGUI>().text
                    + "'s box, start button " + (Current.Main.UI.startButton.activeInHierarchy ? "shown" : "hidden");
            else shown = null;
        }
        else if (name == DataBase)
        {
            // Its callers sign in through it.
            scene.Accounts.StartCoroutine(scene.Accounts.signIn("player", "Password1"));
            if (Wait(() => scene.Accounts.lastDataString.value != ""))
                shown = "LoginUser.php answered " + scene.Accounts.lastDataString.value + ": signed in with id " + scene.Accounts.dataBaseID.value;
        }
        else if (name == Script)
        {
            // The player presses Sign In A: account a (password a) on the server answers with its id.
            Account a = gameServer.AddAccount("a", "a@example.com", "a", "");
            scene.Buttons["Sign In A"].onClick.Invoke();
            if (Wait(() => scene.Tests.image.sprite != null && scene.ClientSetup.databaseID.value == a.Id))
                shown = "Image " + scene.Tests.imageUrl + " shown at " + scene.Tests.image.rectTransform.sizeDelta.x + "x" + scene.Tests.image.rectTransform.sizeDelta.y
                    + "; Sign In A answered: signed in as id " + a.Id + "; buttons " + string.Join(", ", scene.Buttons.Keys);
        }
        else if (name == ClientTest)
        {
            scene.Buttons["Connect"].onClick.Invoke();
            if (Wait(() => gameServer.Connections.Count == 1 && scene.Client.canSend))
                shown = "Connected to the game server at " + address + ":26000; buttons " + string.Join(", ", scene.Buttons.Keys);
        }
        else if (name == Settings)
        {
            if (Wait(() => scene.SettingsRows().Length == 8))
                shown = "Rows: " + string.Join(", ", scene.SettingsRows().Select(r => SceneWiring.Get<TextMeshProUGUI>(r, "title").text)) + "; buttons " + string.Join(", ", scene.Buttons.Keys);
        }
        else if (name == Php)
        {
            if (Wait(() => log.Count > 0))
                shown = "GetUserByID.php for user 1 answered: " + log[0];
        }
        Console.WriteLine("== " + name + ": " + (shown ?? "its screen did not show in 20 seconds"));
        foreach (Exception e in Engine.Exceptions)
            Console.WriteLine("Exception: " + e.Message);
        if (scene.Client != null && scene.Client.stream != null) scene.Client.Shutdown();
        gameServer?.Dispose();
        gameWeb?.Dispose();
        server?.Dispose();
        web?.Dispose();
        Engine.Reset();
        return shown != null ? 0 : 1;
    }
}
