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
        SceneWiring.Build<UnityEngine.EventSystems.EventSystem>("EventSystem");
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
        stream.ReadTimeout = 15000;
        others.Add(stream);
        Ask(stream, PacketKind.SignIn, who.LoginToken);
        return stream;
    }

    /// <summary>Another player hosts a room (type&amp;max&amp;game type&amp;expansions): its id and code.</summary>
    protected string[] Host(SslStream stream, string room)
    {
        Send(stream, PacketKind.NewRoom, room);
        return Next(stream, PacketKind.RoomReady).Split('&');
    }

    protected void Search(string code)
    {
        Get<TMP_InputField>(home, "roomCode_input_field").text = code;
        home.Search_With_Room_Code();
    }

    protected int Int(string name) => Library.Get_Int(name).value;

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

    [Fact]
    public void MadePublicTheRoomStartsByItselfAfterTheCountdown()
    {
        Boot();
        home.Set_Privacy_Toggle(true);
        home.Click_Host_Standard();
        Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 1));
        Bot_System.me.add_bot(1, 1);
        Bot_System.me.add_bot(2, 2);
        Assert.True(RunUntil(() => Shown().Length == 3));
        OpenLobby.MatchmakingSwitch();
        Assert.True(RunUntil(() => Int("RoomType") == 0));
        Assert.Equal("&2", Sent(PacketKind.ChangeRoomState).Single());
        Assert.Equal(0, RoomOf(ann).Type);
        Assert.False(StartAllowed);
        Assert.True(RunUntil(() => gameStarts == 1));
        Assert.Single(Sent(PacketKind.StartRoom));
    }

    [Fact]
    public void QuickPlayPutsTwoTakeoverPlayersInOneRoomThatStartsAtOnce()
    {
        Boot();
        home.Click_Quick_Play_Takeover();
        Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 1));
        Assert.Equal("2&1&", Sent(PacketKind.FindFirstRoom).Single());
        SslStream other = Other(bob);
        Send(other, PacketKind.FindFirstRoom, "2&1&");
        Assert.Equal(RoomOf(ann).Id.ToString(), Next(other, PacketKind.RoomReady).Split('&')[0]);
        Assert.True(RunUntil(() => gameStarts == 1 && Shown().Length == 2));
        Assert.Equal(new[] { "ann", "bob" }, Shown());
        Next(other, PacketKind.GameStart);
    }

    [Fact]
    public void ASearchTheServerDoesNotAnswerGivesNotice63AfterTenSeconds()
    {
        Boot();
        Server.Handlers.Remove(PacketKind.FindFirstRoom);
        home.Click_Quick_Play_Standard();
        Engine.RunFor(9.5f);
        Assert.Null(BootScene.ShownNotice());
        Engine.RunFor(1);
        Assert.StartsWith("NO ANSWER:", BootScene.ShownNotice());
    }

    [Fact]
    public void AWrongCodeFindsNoRoomAndTheRightOneJoinsIt()
    {
        Boot();
        SslStream other = Other(bob);
        string[] room = Host(other, "1&8&0&");
        Search("ZZZZZ");
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null));
        Assert.StartsWith("ROOM NOT FOUND:", BootScene.ShownNotice());
        Search(room[1].ToLower());
        Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 2));
        Assert.Equal(new[] { "bob", "ann" }, Shown());
        Assert.Equal(0, Int("Player_Host"));
        Assert.Equal(room[1], Get<TextMeshProUGUI>(OpenLobby, "roomCode").text);
        Assert.False(Get<GameObject>(OpenLobby, "startButton").activeSelf);
        // The client answers the server's time check with its room's id.
        Server.SendToAll(PacketKind.TimeCheck, "");
        Assert.True(RunUntil(() => Sent(PacketKind.TimeCheck).Count == 1));
        Assert.Equal(room[0], Sent(PacketKind.TimeCheck)[0]);
    }

    [Fact]
    public void AFullRoomIsRefused()
    {
        Boot();
        SslStream b = Other(bob), c = Other(cy);
        string[] room = Host(b, "1&2&1&");
        Send(c, PacketKind.FindRoomByID, room[1]);
        Next(c, PacketKind.RoomReady);
        Search(room[1]);
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null));
        Assert.StartsWith("ROOM FULL:", BootScene.ShownNotice());
        Assert.Equal(new[] { bob.Id, cy.Id }, RoomOf(bob).Members);
        Assert.Null(OpenLobby);
    }

    [Fact]
    public void WhenTheHostLeavesTheNextPlayerHostsAndLeavingClosesTheLobby()
    {
        Boot();
        SslStream other = Other(bob);
        string[] room = Host(other, "1&8&0&");
        Send(other, PacketKind.AddBotToRoom, "-107101");
        Search(room[1]);
        Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 3));
        Send(other, PacketKind.PlayerLeftRoom, room[0]);
        // The cards' order follows which of the leave, the new host and the users' reply is shown first.
        Assert.True(RunUntil(() => Int("Player_Host") == 1 && Shown().OrderBy(n => n).SequenceEqual(new[] { "Ada the Bold", "ann" })));
        Assert.Equal(new[] { ann.Id, -107101 }, RoomOf(ann).Members);

        Click(Get<GameObject>(OpenLobby, "leaveButton").transform);
        Assert.True(RunUntil(() => OpenLobby == null));
        Assert.Equal(room[0], Sent(PacketKind.PlayerLeftRoom).Single());
        Assert.Empty(Server.Rooms);
    }

    UI_Invite_Notification Invite => UI_Invite_Notification.instance;

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AnInvitationIsAcceptedOrDeclinedByItsTimer(bool accept)
    {
        Boot();
        SslStream other = Other(bob);
        string[] room = Host(other, "1&8&1&");
        Send(other, PacketKind.InviteFriend, ann.Id.ToString());
        Assert.True(RunUntil(() => Get<TextMeshProUGUI>(Invite, "playerName").text == "bob"));
        Assert.Equal(1f, Invite.transform.GetChild(0).GetComponent<CanvasGroup>().alpha);
        if (accept)
        {
            Click(Get<Button>(Invite, "accept"));
            Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 2));
            Assert.Equal(room[0], Sent(PacketKind.FindRoomByID).Single());
            Assert.Equal(new[] { bob.Id, ann.Id }, RoomOf(bob).Members);
        }
        else
        {
            Engine.RunFor(11.5f);
            Assert.Empty(Sent(PacketKind.RespondToFriendInvite));
            Engine.RunFor(1);
            Assert.Equal(ann.Id.ToString(), Next(other, PacketKind.RespondToFriendInvite));
            Assert.Equal(room[0], Sent(PacketKind.RespondToFriendInvite).Single());
        }
        Assert.Empty(Server.Invites.Where(i => !accept).ToList());
    }

    [Fact]
    public void AnInvitationOutsideTheMenuAndStoryIsDeclinedAtOnce()
    {
        Boot(menu: false);
        MenuParts.Reply(Scene, 28, Scene.ClientSetup.OnPlayerInvite);
        SslStream other = Other(bob);
        Host(other, "1&8&0&");
        Send(other, PacketKind.InviteFriend, ann.Id.ToString());
        Assert.True(RunUntil(() => Sent(PacketKind.RespondToFriendInvite).Count == 1));
        Assert.Equal(ann.Id.ToString(), Next(other, PacketKind.RespondToFriendInvite));
        Assert.Equal("", Get<TextMeshProUGUI>(Invite, "playerName").text);
    }

    [Fact]
    public void ThePlayersOnlineAreAskedForEveryTenSeconds()
    {
        Boot();
        Assert.True(RunUntil(() => Int("numLoggedInPlayers") == 1));
        SslStream other = Other(bob);
        Host(other, "0&2&1&");
        Engine.RunFor(10);
        Assert.True(RunUntil(() => Int("numLoggedInPlayers") == 2));
        Assert.Equal(new[] { 0, 0, 0, 1 }, new[] { "standardGames", "takeoverGames", "openStandardGames", "openTakeoverGames" }.Select(Int));
        Assert.Equal(new[] { "", "" }, Sent(PacketKind.GetNumberOfOnlinePlayers));
    }

    [Fact]
    public void TheExpansionChipsAndThePrivacyToggleSetWhatTheSearchSends()
    {
        Boot();
        Library.UI_PlayerSave.unlocks.Add("EX1");
        UI_Menu_Trial_Expansion_Button Chip(int expansion)
        {
            GameObject go = Label(new GameObject("Chip", typeof(RectTransform), typeof(Button), typeof(Text_Resrouces)), 1, typeof(Image));
            go.SetActive(false);
            Label(go, 0, typeof(Image));
            var chip = go.AddComponent<UI_Menu_Trial_Expansion_Button>();
            Set(chip, "EXP_VAL", expansion);
            go.SetActive(true);
            return chip;
        }
        UI_Menu_Trial_Expansion_Button ex1 = Chip(1), ex2 = Chip(2);
        Assert.False(ex2.GetComponent<Button>().interactable);
        ex1.OnClick();
        ex2.OnClick();
        var toggle = SceneWiring.Build<Button>("Privacy", b => b.gameObject.AddComponent<Text_Resrouces>()).gameObject.AddComponent<UI_Menu_Trial_Toggle>();
        SceneWiring.Wire(toggle);
        Get<UnityEngine.Events.UnityEvent>(toggle, "EventOnChange").AddListener(() => home.Set_Privacy_Toggle(true));
        Engine.Step();
        Click(toggle);
        home.Click_Host_Standard();
        home.Click_Quick_Play_Standard();
        Assert.True(RunUntil(() => Sent(PacketKind.FindFirstRoom).Count == 1));
        Assert.Equal(new[] { 0, 1, 0, 0, 0 }, home.standardExpansionsSelected.value);
        Assert.Equal("1&8&0&EX1", Sent(PacketKind.NewRoom).Single());
        Assert.Equal("8&0&EX1", Sent(PacketKind.FindFirstRoom).Single());
    }

    [Theory]
    [InlineData(GAME_TYPE.STANDARD, 2, false)]
    [InlineData(GAME_TYPE.STANDARD, 3, true)]
    [InlineData(GAME_TYPE.TAKEOVER, 2, true)]
    [InlineData(GAME_TYPE.TAKEOVER, 3, false)]
    public void TheHostMayStartAStandardRoomOfThreeOrMoreAndATakeoverRoomOfTwo(GAME_TYPE game, int players, bool allowed)
    {
        Boot();
        Library.Get_Int("RoomType").value = (int)ROOM_TYPES.PRIVATE;
        Library.Get_Int("Room_GameType").value = (int)game;
        Library.Get_Int("RoomMaxPlayers").value = 8;
        Library.Get_Int("Player_Host").value = 1;
        Library.Get_Player_List("PlayersInGame").value.AddRange(Enumerable.Range(1, players).Select(i => new PlayerInfo(i.ToString(), "p" + i)));
        processing.OpenLobby();
        Engine.RunFor(0.6f);
        Assert.Equal(allowed, StartAllowed);
    }
}

public class BotTests : EngineTest
{
    [Fact]
    public void ABotsIdCarriesItsPowersAndDecodesToItsNameAndTitle()
    {
        PacketMaker maker = SceneWiring.Build<PacketMaker>("PacketMaker");
        Bot_System bots = SceneWiring.Build<Bot_System>("Bots", b => { b.names = new List<string> { "Ada", "Bram" }; b.title = new List<string> { "Bold", "Calm", "Wise" }; });
        Engine.Step();
        bots.add_bot(12, 2);
        bots.add_bot(12, 2);
        bots.add_bot(3, 2);
        string[] ids = maker.data.Value.Select(p => System.Text.Encoding.UTF8.GetString(p.Data.data)).ToArray();
        Assert.Equal(new[] { "-112102", "-212202", "-103302" }, ids);
        Assert.All(maker.data.Value, p => Assert.Equal(PacketType.AddBotToRoom, p.Type));
        PlayerInfo bot = bots.getBotInfo(ids[1]);
        Assert.Equal(("Bram the Calm", 12, 2, "Profile_1_2", true), (bot.name, bot.heroPower, bot.trialPower, bot.Icon, bot.bot));
        Assert.Equal("Ada the Calm", bots.getBotInfo(ids[0]).name);
    }
}
