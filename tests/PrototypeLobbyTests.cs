using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>The prototype's lobby, chat and web pages against their stand-ins on GAME_SERVER_ADDRESS.</summary>
public class PrototypeLobbyTests : EngineTest
{
    public static readonly string Address = Environment.GetEnvironmentVariable("GAME_SERVER_ADDRESS") ?? "127.0.0.1";
    public static string WebAddress => "https://" + Address + ":8080/";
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

    /// <summary>Plays the prototype's sign-in page as the start does, types the name and password (TMP ends
    /// each with its end character, which the page cuts off) and presses button.</summary>
    static PrototypeScenes SignIn(string name, string password, string button = "Login")
    {
        PrototypeScenes page = PrototypeScenes.Load(PrototypeScenes.Login, Address);
        page.Username.text = name + "\u200B";
        page.Password.text = password + "\u200B";
        page.Buttons[button].onClick.Invoke();
        return page;
    }

    /// <summary>Waits for the lobby that signing in as name opens.</summary>
    static PrototypeScenes Lobby(string name)
    {
        Assert.True(Wait(() => PrototypeScenes.Current?.Main != null && PrototypeScenes.Current.Main.playerText.text == name));
        return PrototypeScenes.Current;
    }

    /// <summary>The names in the room's players' boxes, in order.</summary>
    static string Boxes(PrototypeScenes lobby) => string.Join(",", lobby.Main.UI.playerProfileDisplayBox.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text));

    [Fact]
    public void TwoClientsMeetInARoomAndChat()
    {
        MVP_TestConection ann = SignIn("ann", "pw").Connection;
        PrototypeScenes lobby = Lobby("ann");
        Assert.False(lobby.Main.loginPage.activeSelf);
        lobby.Buttons["Host"].onClick.Invoke();
        Assert.True(Wait(() => ann.RoomId > 0 && Boxes(lobby) == "ann"));
        Assert.False(lobby.Main.UI.startButton.activeInHierarchy);   // one player is too few to start

        // bob signs in on a second client (the client is a program's one connection), and ann's stays connected.
        MVP_TestConection.mainClientInterface = null;
        MVP_TestConection bob = SignIn("bob", "pw").Connection;
        lobby = Lobby("bob");
        lobby.Buttons["Find Room"].onClick.Invoke();
        Assert.True(Wait(() => bob.RoomId == ann.RoomId && ann.playersInRoom.Count == 2 && Boxes(lobby) == "ann,bob"));
        Assert.Equal(new[] { 1, 2 }, ann.playersInRoom);

        lobby.Main.chatBox.text = "hi";
        lobby.Buttons["Send"].onClick.Invoke();
        Assert.True(Wait(() => lobby.Main.chatText.chatText.text == "bob:hi\n" && ann.words.Contains("2:hi")));
        // ann's lobby's Send: her connection sends the chat box.
        lobby.Main.chatBox.text = "hello";
        ann.SendChatData(lobby.Main.chatBox);
        Assert.True(Wait(() => lobby.Main.chatText.chatText.text == "bob:hi\nann:hello\n"));
        lobby.Buttons["Start"].onClick.Invoke();
        Assert.True(Wait(() => server.Received.Any(p => p.Type == PacketKind.GameStart)));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PrototypeSignUpThenLoginConnects()
    {
        SignIn("cat", "meow", "Sign Up");
        Assert.True(Wait(() => web.Accounts.Any(a => a.Username == "cat")));
        PrototypeScenes.Current.Buttons["Login"].onClick.Invoke();
        Lobby("cat");
        Assert.Equal(3, MVP_TestConection.mainClientInterface.myID);
        Assert.True(Wait(() => server.Clients.Any(x => x.UserId == 3)));
    }

    [Fact]
    public void WebAccountCallsAnswerFromTheAccounts()
    {
        Sydavik_DataBase_System db = PrototypeScenes.Load(PrototypeScenes.DataBase, Address).Accounts;
        db.StartCoroutine(db.signIn("ann", "bad"));
        Assert.True(Wait(() => db.lastDataString.value == "0"));
        Assert.Equal(0, db.dataBaseID.value);
        db.StartCoroutine(db.signUpUser("ann", "x"));
        Assert.True(Wait(() => db.lastDataString.value == "User Already Exists"));
        db.StartCoroutine(db.signIn("bob", "pw"));
        Assert.True(Wait(() => db.dataBaseID.value == 2));
        Assert.Equal("2,bob,0", db.lastDataString.value);

        // The icon is sent with the name and password signed in with.
        db.lastDataString.value = "7";
        db.updateIconCall(db.lastDataString.data);
        Assert.True(Wait(() => web.Accounts[1].Icon == "7"));
        db.StartCoroutine(db.getUser(2, db.lastDataString.data));
        Assert.True(Wait(() => db.lastDataString.value == "bob,7,0"));
        db.StartCoroutine(db.getUserProfile(2, db.dataBaseID.data));
        Assert.True(Wait(() => db.dataBaseID.value == 7));
    }

    [Fact]
    public void TestPhpLogsTheFirstUser()
    {
        var log = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (line, trace, type) => log.Add(line);
        PrototypeScenes.Load(PrototypeScenes.Php, Address);
        Assert.True(Wait(() => log.Contains("ann,0,0")));
    }
}

/// <summary>The client test scripts' scenes (ClientTest, TestScript): they drive the game's own client against the stand-in server.</summary>
public class ClientTestScriptsTests : ServerTest
{
    PrototypeScenes scene;

    [Fact]
    public void ClientTestConnectsSendsChatThenChangesScene()
    {
        StartServer();
        scene = PrototypeScenes.Load(PrototypeScenes.ClientTest, Address);
        scene.Buttons["Connect"].onClick.Invoke();
        Assert.True(RunUntil(() => Server.Connections.Count == 1 && scene.Client.canSend));
        scene.Buttons["Send"].onClick.Invoke();
        Assert.True(RunUntil(() => Server.Received.Any(p => p.Type == PacketKind.Chat && p.Text == "hello")));
        scene.Buttons["Change Scene"].onClick.Invoke();
        Engine.Step();
        Assert.Equal("MainMenu_Secene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(scene.Client.canSend);
    }

    [Fact]
    public void TestScriptsSignInReachesTheServerAndIsAnswered()
    {
        Account a = StartServer().AddAccount("a", "a@example.com", "a", "");
        scene = PrototypeScenes.Load(PrototypeScenes.Script, Address);
        scene.Buttons["Sign In A"].onClick.Invoke();
        Assert.True(RunUntil(() => scene.ClientSetup.databaseID.value == a.Id));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.SignIn && p.Text == "a&a");
    }

    public override void Dispose()
    {
        // The client closes before the server (see ServerTest.Dispose).
        Thread.Sleep(300);
        if (scene?.Client?.stream != null) scene.Client.Shutdown();
        base.Dispose();
    }
}
