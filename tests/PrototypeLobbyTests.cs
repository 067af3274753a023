using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>The prototype's lobby, chat and web pages against their stand-ins on GAME_SERVER_ADDRESS.</summary>
public class PrototypeLobbyTests : EngineTest
{
    public static readonly string Address = Environment.GetEnvironmentVariable("GAME_SERVER_ADDRESS") ?? "127.0.0.1";
    public static string WebAddress => "http://" + Address + ":8080/";
    readonly PrototypeServer server = new PrototypeServer(Address);
    readonly PrototypeWeb web = new PrototypeWeb(WebAddress);

    public PrototypeLobbyTests()
    {
        server.Start();
        web.Start();
        web.Add("ann", "pw");
        web.Add("bob", "pw");
        MVP_TestConection.mainClientInterface = null;
        MVP_TestConection.isHost = false;
    }

    public override void Dispose()
    {
        base.Dispose();
        server.Dispose();
        web.Dispose();
    }

    /// <summary>Runs frames until the condition holds; the network answers in real time.</summary>
    public static bool Wait(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.ElapsedMilliseconds < 5000) { Engine.Step(); Thread.Sleep(2); }
        return condition();
    }

    MVP_TestConection Client(int id, bool connect = true)
    {
        var c = new GameObject("Connection" + id).AddComponent<MVP_TestConection>();
        c.serverAddress = Address;
        c.myID = id;
        Engine.Step();
        if (!connect) return c;
        c.Connect();
        Assert.True(Wait(() => server.Clients.Any(x => x.UserId == id)));
        return c;
    }

    static T Add<T>(GameObject parent) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    [Fact]
    public void TwoClientsMeetInARoomAndChat()
    {
        var ann = Client(1);
        var menu = new GameObject("MainMenu");
        var main = menu.AddComponent<MVP_Main>();
        main.UI = menu.AddComponent<MVP_WebUI>();
        main.UI.webAddress = WebAddress;
        main.loginPage = new GameObject("Login");
        main.playerIcon = Add<Image>(menu);
        main.playerText = Add<TextMeshProUGUI>(menu);
        main.chatBox = Add<InputField>(menu);
        main.chatText = menu.AddComponent<Test_ChatText>();
        main.chatText.webAddress = WebAddress;
        main.chatText.chatText = Add<TextMeshProUGUI>(menu);
        int joined = 0, started = 0;
        main.onPlayerJoinedEvent.AddListener(() => joined++);
        main.gameStartEvent.AddListener(() => started++);
        Assert.True(Wait(() => main.playerText.text == "ann"));
        Assert.False(main.loginPage.activeSelf);

        main.hostRoom();
        Assert.True(Wait(() => ann.RoomId > 0 && joined == 1));
        MVP_TestConection.mainClientInterface = null;
        var bob = Client(2);
        MVP_TestConection.mainClientInterface = ann;
        bob.FindFirstRoom();
        Assert.True(Wait(() => joined == 2 && bob.RoomId == ann.RoomId));
        Assert.Equal(new[] { 1, 2 }, ann.playersInRoom);

        main.chatBox.text = "hi";
        main.sendChat();
        Assert.True(Wait(() => main.chatText.chatText.text == "ann:hi\n" && bob.words.Contains("1:hi")));
        bob.SendChatData(main.chatBox);
        Assert.True(Wait(() => main.chatText.chatText.text == "ann:hi\nbob:hi\n"));
        main.startGame();
        Assert.True(Wait(() => started == 1));
        Assert.Empty(Engine.Exceptions);
    }

    static TextMeshProUGUI Typed(string text)
    {
        var t = new GameObject("Field").AddComponent<TextMeshProUGUI>();
        t.text = text + "\u200B"; // TMP's end character, which the prototype cuts off
        return t;
    }

    [Fact]
    public void PrototypeSignUpThenLoginConnects()
    {
        var login = new GameObject("Login").AddComponent<DataBase_MVP>();
        login.webAddress = WebAddress;
        login.page = new GameObject("Page");
        login.username = Typed("cat");
        login.password = Typed("meow");
        login.con = Client(0, false);
        int connected = 0;
        login.UserConnected.AddListener(() => connected++);
        Engine.Step();
        login.signUp();
        Assert.True(Wait(() => web.Accounts.Any(a => a.Username == "cat")));
        login.login();
        Assert.True(Wait(() => connected == 1));
        Assert.Equal(3, login.Id);
        Assert.False(login.page.activeSelf);
        Assert.True(Wait(() => server.Clients.Any(x => x.UserId == 3)));
    }

    [Fact]
    public void WebAccountCallsAnswerFromTheAccounts()
    {
        var db = new GameObject("DataBase").AddComponent<Sydavik_DataBase_System>();
        db.webAddress = db.profileAddress = WebAddress;
        db.dataBaseID.data = ScriptableObject.CreateInstance<Int_Data>();
        db.lastDataString.data = ScriptableObject.CreateInstance<String_Data>();
        db.savedUser = ScriptableObject.CreateInstance<String_Data>();
        db.savedPass = ScriptableObject.CreateInstance<String_Data>();
        int failed = 0, taken = 0, ok = 0;
        db.LoginFailed.AddListener(() => failed++);
        db.SignUpFailed.AddListener(() => taken++);
        db.LoginSuccess.AddListener(() => ok++);
        Engine.Step();

        db.StartCoroutine(db.signIn("ann", "bad"));
        Assert.True(Wait(() => failed == 1));
        db.StartCoroutine(db.getId("ann", "bad"));
        Assert.True(Wait(() => failed == 2));
        db.StartCoroutine(db.signUpUser("ann", "x"));
        Assert.True(Wait(() => taken == 1));
        db.StartCoroutine(db.signIn("bob", "pw"));
        Assert.True(Wait(() => ok == 1));
        Assert.Equal(2, db.dataBaseID.value);

        var icon = ScriptableObject.CreateInstance<String_Data>();
        icon.runtimeValue = "7";
        db.updateIconCall(icon);
        var user = ScriptableObject.CreateInstance<String_Data>();
        Assert.True(Wait(() => web.Accounts[1].Icon == "7"));
        db.StartCoroutine(db.getUser(2, user));
        Assert.True(Wait(() => user.runtimeValue == "bob,7,0"));
        var number = ScriptableObject.CreateInstance<Int_Data>();
        db.StartCoroutine(db.getUserProfile(2, number));
        Assert.True(Wait(() => number.runtimeValue == 7));
    }
}

public class TestScriptButtonsTests : EngineTest
{
    [Fact]
    public void TestScriptButtonsQueueWhatTheyName()
    {
        var go = new GameObject("Tests");
        var script = go.AddComponent<TestScript>();
        script.packetMaker = go.AddComponent<PacketMaker>();
        script.packetMaker.data = ScriptableObject.CreateInstance<NetworKPacket_Queue_Data>();
        script.SignInB();
        script.QuickMatch();
        script.EndGame();
        var sent = script.packetMaker.data.Value.Select(p => p.Type + " " + System.Text.Encoding.UTF8.GetString(p.Data.data)).ToArray();
        Assert.Equal(new[] { "SignIn b&b", "FindFirstRoom 8&0", "RecordGameEvent EOGROUNDS&0&10", "RecordGameEvent EOGTRIAL&0&21,10|22,10|23,10",
            "RecordGameEvent EOGENERGY&0&21,10|22,10|23,10", "RecordGameEvent FINISH&1&" }, sent);
    }
}

/// <summary>The test scripts that drive the game's own client against the stand-in server.</summary>
public class ClientTestScriptsTests : ServerTest
{
    T Script<T>() where T : Component
    {
        StartServer();
        Scene = new BootScene { Client = SceneWiring.Asset<Sydavik_Client_System>("Network_Client") };
        Scene.Client.serverAddress = Address;
        SceneWiring.Shared[typeof(Sydavik_Client_System)] = Scene.Client;
        return SceneWiring.Build<T>(typeof(T).Name);
    }

    [Fact]
    public void ClientTestConnectsThenChangesScene()
    {
        var test = Script<ClientTest_Interface>();
        Engine.BuildScenes.Clear();
        Engine.BuildScenes.AddRange(BootScene.Scenes);
        test.EstablishConnection();
        Assert.True(RunUntil(() => Server.Connections.Count == 1));
        test.changeScene(1);
        Engine.Step();
        Assert.Equal("MainMenu_Secene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(Scene.Client.canSend);
    }

    [Fact]
    public void WebCommunicationTestBSendsItsTextAsChat()
    {
        var test = Script<WebCommunicationTestB_Interface>();
        Scene.Client.StartClient();
        test.sendWrapper("hello");
        Assert.True(RunUntil(() => Server.Received.Any(p => p.Type == PacketKind.Chat && p.Text == "hello")));
    }
}
