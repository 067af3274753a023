using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static MenuParts;

// Rooms from the main menu scene: ann signs in through the boot, then the menu scene is loaded with
// what it holds for rooms (the client setup and reply table, the room's method processing, bots,
// player counts) and the lobby prefab; other players are plain connections of their own.
public class RoomTests : ServerTest
{
    const string Menu = "MainMenu_Secene";
    protected Account ann, bob, cy;
    protected Sydavik_methodProcessing_Interface processing;
    protected Sydavik_ClientSetup_Interface client;
    protected UI_Trial_Home home;
    protected int gameStarts;
    readonly List<SslStream> others = new List<SslStream>();
    System_Scriptable_Data_Library Library => System_Scriptable_Data_Library.instance;

    protected void Boot(bool menu = true)
    {
        StartServer(s =>
        {
            ann = s.AddAccount("ann", "ann@example.com", "Password1", "token-ann");
            bob = s.AddAccount("bob", "bob@example.com", "Password1", "token-bob");
            cy = s.AddAccount("cy", "cy@example.com", "Password1", "token-cy");
            foreach (Account a in s.Accounts) a.Icon = "120003_105_004";
            s.FriendRequests.UnionWith(new[] { (ann.Id, bob.Id), (bob.Id, ann.Id) });
        });
        var stored = ScriptableObject.CreateInstance<PlayerSaveObj>();
        stored.loginToken.value = "token-ann";
        stored.WriteFile();
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null));
        InviteNotice();
        Lobby();
        foreach (string list in new[] { "GameExpansions", "Search_Standard_EXP", "Search_Takeover_EXP" }) Library.Get_Int_List(list).value.AddRange(new int[5]);
        if (!menu) return;
        Engine.SceneBuilders[Menu] = BuildMenu;
        SceneManager.LoadScene(Menu);
        Engine.Step();
        Engine.Step();
        // The trial home's screen is not built: only what its room buttons read.
        var go = new GameObject("Trial Home");
        go.SetActive(false);
        home = go.AddComponent<UI_Trial_Home>();
        Set(home, "clientSystem", client);
        home.standardExpansionsSelected = Library.Get_Int_List("Search_Standard_EXP");
        home.takeoverExpansionsSelected = Library.Get_Int_List("Search_Takeover_EXP");
        Set(home, "roomCode_input_field", home.gameObject.AddComponent<TMP_InputField>());
        for (int i = 0; i < 2; i++) Node(Node(home, "Canvas").transform, "Panel");
        go.AddComponent<Text_Resrouces>();
        foreach (string host in new[] { "standard_host", "takeover_host" }) Set(home, host, Label(Node(home, host), 2).AddComponent<Button>());
    }

    void BuildMenu()
    {
        SceneWiring.Build<Camera>("Main Camera", c => c.gameObject.tag = "MainCamera");
        SceneWiring.Build<PacketMaker>("PacketMaker");
        SceneWiring.Build<SendPacket_System>("SendPacket");
        client = SceneWiring.Build<Sydavik_ClientSetup_Interface>("ClientSetup");
        SceneWiring.Build<Input_Master>("Input");
        SceneWiring.Build<Bot_System>("Bots", b => { b.names = new List<string> { "Ada", "Bram" }; b.title = new List<string> { "Bold", "Calm", "Wise" }; });
        processing = SceneWiring.Build<Sydavik_methodProcessing_Interface>("Room", p =>
        {
            p.players = Library.Get_Player_List("PlayersInGame");
            p.playerID = Library.Get_Int("DataBaseId");
            p.roomMaxPlayers = Library.Get_Int("RoomMaxPlayers");
            p.enabledExpansions = Library.Get_Int_List("GameExpansions");
            p.roomData.roomId = SceneWiring.Asset<Int_Data>("roomId");
            p.roomData.hostId = p.hostId.data;
        });
        GameStats stats = SceneWiring.Build<GameStats>("Stats");
        SceneWiring.Build<Method_Processor_Syetem>("MethodProcessor", p => p.methodEvents = new List<Method_Processor_Syetem.Method_Event>());
        var scene = new BootScene { Replies = Object.FindObjectOfType<Method_Processor_Syetem>() };
        Reply(scene, 0, o => { processing.setRoomDetails(o); processing.OpenLobby(); });
        Reply(scene, 1, processing.setIntList);
        Reply(scene, 3, processing.HostChange);
        Reply(scene, 5, o => gameStarts++);  // the match scene's (issue 7)
        Reply(scene, 12, processing.updatePlayersInfo);
        Reply(scene, 21, processing.TriggerFindRoomFailed);
        Reply(scene, 22, processing.TriggerOnPlayerLeaveEvent);
        Reply(scene, 27, processing.setRoomDetails);
        Reply(scene, 28, client.OnPlayerInvite);
        Reply(scene, 29, client.OnPlayerInviteDeclined);
        Reply(scene, 54, stats.ParseStats);
    }

    // The UI_Lobby prefab: the pieces UI_Lobby_Manager reaches by child index.
    static void Lobby()
    {
        SceneWiring.Prefab<UI_Lobby_Manager>("UI_Lobby", m =>
        {
            m.gameObject.tag = "UI_Lobby";
            m.gameObject.AddComponent<Text_Resrouces>();
            foreach (string part in new[] { "backgroundParent", "uiParent" })
            {
                Get<CanvasGroup>(m, part).gameObject.AddComponent<Canvas>();
                Node(Get<CanvasGroup>(m, part), "Panel");
            }
            foreach (string part in new[] { "playerBackgroundParents", "playerObjectParents" })
                for (int i = 0; i < 8; i++)
                {
                    GameObject slot = Node(Get<GameObject>(m, part).transform, "Slot");
                    slot.SetActive(false);
                    if (part == "playerBackgroundParents") continue;
                    GameObject profile = Node(slot.transform, "Profile", typeof(Image), typeof(Text_Resrouces), typeof(System_Rewards));
                    SceneWiring.Wire(profile.AddComponent<UI_SmallPlayerProfile>());
                    profile.GetComponent<CanvasGroup>().alpha = 0;
                }
            Label(Get<GameObject>(m, "leaveButton")).AddComponent<Button>();
            Label(Get<GameObject>(m, "startButton"));
            for (int i = 0; i < 2; i++) Label(Node(Get<GameObject>(m, "inviteFriendsGroup").transform, "Button"), 1);
            for (int i = 0; i < 6; i++) Label(Node(Get<GameObject>(m, "expansionParent").transform, "Chip"), 0, typeof(Image));
            GameObject code = Node(m, "Code");
            Get<TextMeshProUGUI>(m, "roomCode").transform.SetParent(code.transform, false);
            Label(Node(code.transform, "Copied"));
            SceneWiring.Wire(Get<GameObject>(m, "privacyToggle").AddComponent<Text_Resrouces>().gameObject.AddComponent<Button>().gameObject.AddComponent<UI_Menu_Trial_Toggle>());
            SceneWiring.Wire(Get<GameObject>(m, "timer").AddComponent<UI_Trial_Timer>());
        });
    }

    // The invitation panel kept from the boot scene.
    static void InviteNotice()
    {
        SceneWiring.Build<UI_Invite_Notification>("Invite", n =>
        {
            n.gameObject.AddComponent<CanvasGroup>();
            n.gameObject.AddComponent<Text_Resrouces>();
            Image picture = Get<Image>(n, "profilePic");
            picture.transform.SetParent(Node(Node(n, "Frame").transform, "Picture").transform, false);
            Node(Get<GameObject>(n, "barParent").transform, "Back");
            Node(Get<GameObject>(n, "barParent").transform, "Fill");
        });
    }

    // A child with a text label at index (and labels before it), the label made with the components.
    static GameObject Label(GameObject owner, int index = 0, params System.Type[] components)
    {
        while (owner.transform.childCount <= index) Node(owner.transform, "Text", components.Length == 0 ? new[] { typeof(TextMeshProUGUI) } : components);
        GameObject last = owner.transform.GetChild(index).gameObject;
        if (components.Length > 0) Node(last.transform, "Text", typeof(TextMeshProUGUI));
        return owner;
    }

    protected UI_Lobby_Manager OpenLobby => Object.FindObjectOfType<UI_Lobby_Manager>();

    /// <summary>The names on the lobby's player cards that are shown.</summary>
    protected string[] Shown() => Get<GameObject>(OpenLobby, "playerObjectParents").GetComponentsInChildren<UI_SmallPlayerProfile>()
        .Where(p => p.GetComponent<CanvasGroup>().alpha > 0.5f).Select(p => Get<TextMeshProUGUI>(p, "playerName").text).ToArray();

    protected bool StartAllowed => Get<GameObject>(OpenLobby, "startButton").GetComponent<CanvasGroup>().interactable;

    protected Room RoomOf(Account a) { lock (Server.Sync) return Server.Rooms.Values.FirstOrDefault(r => r.Members.Contains(a.Id)); }

    protected List<string> Sent(PacketKind kind) => Server.Received.Where(p => p.Type == kind && p.ConnectionId == Server.Connections.First(c => c.Account == ann).Id).Select(p => p.Text).ToList();

    /// <summary>Another player signed in on a connection of their own.</summary>
    protected SslStream Other(Account who)
    {
        var stream = new SslStream(new TcpClient(Address, 26000).GetStream());
        stream.AuthenticateAsClient("game-server.example");
        others.Add(stream);
        Ask(stream, PacketKind.SignIn, who.LoginToken);
        return stream;
    }

    protected static void Send(SslStream stream, PacketKind kind, string text) => stream.Write(Wire.Write((int)kind, text));

    protected static string Ask(SslStream stream, PacketKind kind, string text)
    {
        Send(stream, kind, text);
        return Next(stream, kind);
    }

    /// <summary>The next packet of that kind on the stream (others before it are passed over).</summary>
    protected static string Next(SslStream stream, PacketKind kind)
    {
        string text;
        int type;
        do Wire.Read(stream, out type, out text); while (type != (int)kind);
        return text;
    }

    public override void Dispose()
    {
        foreach (SslStream s in others) s.Dispose();
        base.Dispose();
    }

    [Fact]
    public void TheHostFillsTheRoomWithBotsAndStartsIt()
    {
        Boot();
        home.Set_Privacy_Toggle(true);
        home.Click_Host_Standard();
        Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 1));
        Assert.Equal("1&8&0&", Sent(PacketKind.NewRoom).Single());
        Assert.Equal(new[] { "ann" }, Shown());
        Assert.Equal(RoomOf(ann).Code, Get<TextMeshProUGUI>(OpenLobby, "roomCode").text);
        Assert.False(StartAllowed);

        Bot_System.me.add_bot(7, 1);
        Bot_System.me.add_bot(7, 3);
        Assert.True(RunUntil(() => Shown().Length == 3));
        Assert.Equal(new[] { "ann", "Ada the Bold", "Ada the Wise" }, Shown());
        Assert.Equal(new[] { ann.Id, -107101, -207103 }, RoomOf(ann).Members);
        Engine.RunFor(0.6f);
        Assert.True(StartAllowed);

        OpenLobby.StartGame();  // the start button
        Assert.True(RunUntil(() => gameStarts == 1));
        Assert.Equal(RoomOf(ann).Id.ToString(), Sent(PacketKind.StartRoom).Single());
        Assert.True(RoomOf(ann).Started);
    }
}
