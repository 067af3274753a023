/*
 * Builds the main menu with bob and cy added to the server, then drives ann's client through the
 * trial home's and the lobby's buttons while bob and cy act over TLS connections of their own.
 * Results are read from three sides: the lobby's visible cards and controls, the packets ann's own
 * connection sent (Sent), and the server's rooms read under its lock (RoomOf). Send, Next and Ask
 * speak the wire format directly. Next drops packets of other kinds, so each other player's stream
 * must be read for its answers in the order they arrive. Every stream opened is disposed before
 * the base cleanup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static MenuParts;

// Rooms from the main menu that the program builds: ann opens the trials from the main screen and
// hosts, searches or joins rooms through the trial home's and the lobby's buttons; the other players
// are plain connections of their own to the server.
public class RoomTests : MenuTest
{
    Account bob, cy;
    /// <summary>
    /// Holds every connection made by Other, so that Dispose can close them before the base class
    /// ends the server.
    /// </summary>
    readonly List<SslStream> others = new List<SslStream>();
    System_Scriptable_Data_Library Library => System_Scriptable_Data_Library.instance;

    /// <summary>The menu with bob and cy on the server (bob ann's friend).</summary>
    void Open(System.Action<StandInServer> set = null)
    {
        OpenMenu(s =>
        {
            bob = s.AddAccount("bob", "bob@example.com", "Password1", "token-bob");
            cy = s.AddAccount("cy", "cy@example.com", "Password1", "token-cy");
            foreach (Account a in s.Accounts) a.Icon = "120003_105_004";
            // A request in each direction is what this setup uses to make bob ann's friend.
            s.FriendRequests.UnionWith(new[] { (Player.Id, bob.Id), (bob.Id, Player.Id) });
            set?.Invoke(s);
        });
    }

    /// <summary>The menu, then the trial home opened from the main screen.</summary>
    UI_Trial_Home OpenTrials(System.Action<StandInServer> set = null)
    {
        Open(set);
        Menu.Buttons["UI_Trial_Home"].onClick.Invoke();
        UI_Trial_Home home = null;
        Assert.True(RunUntil(() => (home = Object.FindObjectOfType<UI_Trial_Home>()) != null && Get<List<GameObject>>(home, "breadcrumbs") != null));
        return home;
    }

    static void Press(Component owner, string button) => Get<Button>(owner, button).onClick.Invoke();

    /// <summary>Opens the trial home's standard or takeover panel, as its home panel's buttons do.</summary>
    static void Panel(UI_Trial_Home home, bool standard) => Press(home, standard ? "home_standard_trial" : "home_takeover_trial");

    /// <summary>
    /// Searched for on every access, so it turns null as soon as the lobby is destroyed and can be
    /// polled for that.
    /// </summary>
    UI_Lobby_Manager OpenLobby => Object.FindObjectOfType<UI_Lobby_Manager>();

    void AddBot() => Click(OpenLobby.transform.Find("Add Bot"));

    /// <summary>The lobby's player cards that are shown, and their names.</summary>
    UI_SmallPlayerProfile[] Cards() => Get<GameObject>(OpenLobby, "playerObjectParents").GetComponentsInChildren<UI_SmallPlayerProfile>()
        .Where(p => p.GetComponent<CanvasGroup>().alpha > 0.5f).ToArray();

    string[] Shown() => Cards().Select(p => Get<TextMeshProUGUI>(p, "playerName").text).ToArray();

    bool StartAllowed => Get<GameObject>(OpenLobby, "startButton").GetComponent<CanvasGroup>().interactable;

    bool InMatchScene => SceneManager.GetActiveScene().name == "Trial_Scene";

    /// <summary>
    /// Reading under Server.Sync keeps this read consistent with the server's own updates to its
    /// rooms; the result is null when the account is in no room.
    /// </summary>
    Room RoomOf(Account a) { lock (Server.Sync) return Server.Rooms.Values.FirstOrDefault(r => r.Members.Contains(a.Id)); }

    /// <summary>
    /// Only packets from the connection signed in as ann count; First throws if ann has no
    /// connection.
    /// </summary>
    List<string> Sent(PacketKind kind) => Server.Received.Where(p => p.Type == kind && p.ConnectionId == Server.Connections.First(c => c.Account == Player).Id).Select(p => p.Text).ToList();

    /// <summary>Another player signed in on a connection of their own.</summary>
    SslStream Other(Account who)
    {
        var stream = new SslStream(new TcpClient(Address, 26000).GetStream());
        // The TLS handshake names the server's host. The 15 second read timeout makes a missing
        // answer end Next with an IOException instead of hanging.
        stream.AuthenticateAsClient("game-server.example");
        stream.ReadTimeout = 15000;
        others.Add(stream);
        // Signs in with the account's login token and blocks until the SignIn answer arrives.
        Ask(stream, PacketKind.SignIn, who.LoginToken);
        return stream;
    }

    /// <summary>Another player hosts a room (type&amp;max&amp;game type&amp;expansions): its id and code.</summary>
    static string[] Host(SslStream stream, string room)
    {
        Send(stream, PacketKind.NewRoom, room);
        // RoomReady's text is split on ampersands; the tests use element 0 as the room id and
        // element 1 as its code.
        return Next(stream, PacketKind.RoomReady).Split('&');
    }

    /// <summary>Types the code into the trial home's room code field and presses its search button.</summary>
    static void Search(UI_Trial_Home home, string code)
    {
        Get<TMP_InputField>(home, "roomCode_input_field").text = code;
        Press(home, "roomCode_search_button");
    }

    int Int(string name) => Library.Get_Int(name).value;

    static void Send(SslStream stream, PacketKind kind, string text) => stream.Write(Wire.Write((int)kind, text));

    static string Ask(SslStream stream, PacketKind kind, string text)
    {
        Send(stream, kind, text);
        return Next(stream, kind);
    }

    /// <summary>The next packet of that kind on the stream (others before it are passed over).</summary>
    static string Next(SslStream stream, PacketKind kind)
    {
        string text;
        int type;
        // Reads whole packets until one of the wanted kind arrives; every packet of another kind
        // on the way is dropped.
        do Wire.Read(stream, out type, out text); while (type != (int)kind);
        return text;
    }

    public override void Dispose()
    {
        // The other players' connections close first, while the server the base class owns is
        // still running.
        foreach (SslStream s in others) s.Dispose();
        base.Dispose();
    }

    [Fact]
    public void TheHostFillsTheRoomWithBotsAndStartsIt()
    {
        UI_Trial_Home home = OpenTrials(s => Player.Icon = "Profile_1_10");  // the picture sign-up gives first
        Panel(home, true);
        // The toggle's word: public until pressed, then private (the room it hosts).
        TextMeshProUGUI privacy = Get<TextMeshProUGUI>(Get<UI_Menu_Trial_Toggle>(home, "standard_privacy_toggle"), "text");
        Assert.True(RunUntil(() => privacy.text.Contains("MENU_TRIAL_TOGGLE_PUBLIC")));
        Click(Get<UI_Menu_Trial_Toggle>(home, "standard_privacy_toggle"));
        Assert.True(RunUntil(() => privacy.text.Contains("MENU_TRIAL_TOGGLE_PRIVATE")));
        Press(home, "standard_host");
        // home == null holds once the trial home has been destroyed on entering the lobby.
        Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 1 && home == null));
        // Type&max&game type&expansions: 1 for private after the toggle, 8 players, game type 0
        // for standard, and no expansions.
        Assert.Equal("1&8&0&", Sent(PacketKind.NewRoom).Single());
        Assert.Equal(new[] { "ann" }, Shown());
        // The lobby shows the code the server gave ann's room.
        Assert.Equal(RoomOf(Player).Code, Get<TextMeshProUGUI>(OpenLobby, "roomCode").text);
        TextMeshProUGUI lobbyPrivacy = Get<TextMeshProUGUI>(Get<GameObject>(OpenLobby, "privacyToggle").GetComponent<UI_Menu_Trial_Toggle>(), "text");
        Assert.True(RunUntil(() => lobbyPrivacy.text.Contains("MENU_TRIAL_TOGGLE_PRIVATE")));

        AddBot();
        Assert.True(RunUntil(() => Shown().Length == 2));
        Engine.RunFor(0.6f);
        // With two players the standard room cannot start yet; the short wait before this lets the
        // button's state settle first.
        Assert.False(StartAllowed);
        AddBot();
        Assert.True(RunUntil(() => Shown().Length == 3));
        // Each bot's id carries its powers (the players in the room when it was added); its title comes from the shipped list.
        Assert.Equal(new[] { "ann", "Ada the Novice", "Ada the Hopeful" }, Shown());
        // Members are in join order: ann, then each bot by the id it was added with.
        Assert.Equal(new[] { Player.Id, -101101, -102102 }, RoomOf(Player).Members);
        Assert.True(RunUntil(() => Cards().Select(p => Get<Image>(p, "profileImg").sprite?.name).SequenceEqual(new[] { "Profile_1_10", "Profile_1_1", "Profile_1_1" })));
        Engine.RunFor(0.6f);
        // A third player makes the standard room startable.
        Assert.True(StartAllowed);

        Click(Get<GameObject>(OpenLobby, "startButton").transform);
        Assert.True(RunUntil(() => InMatchScene));
        // StartRoom carries the room id and is sent once.
        Assert.Equal(RoomOf(Player).Id.ToString(), Sent(PacketKind.StartRoom).Single());
        Assert.True(RoomOf(Player).Started);
    }

    [Fact]
    public void MadePublicTheRoomStartsByItselfAfterTheCountdown()
    {
        UI_Trial_Home home = OpenTrials();
        Panel(home, true);
        Click(Get<UI_Menu_Trial_Toggle>(home, "standard_privacy_toggle"));
        Press(home, "standard_host");
        Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 1));
        AddBot();
        AddBot();
        Assert.True(RunUntil(() => Shown().Length == 3));
        Click(Get<GameObject>(OpenLobby, "matchmakingToggle").transform);
        // The matchmaking toggle makes the room public: RoomType becomes 0 on the client and Type
        // becomes 0 on the server.
        Assert.True(RunUntil(() => Int("RoomType") == 0));
        Assert.Equal("&2", Sent(PacketKind.ChangeRoomState).Single());
        Assert.Equal(0, RoomOf(Player).Type);
        // Once the room is public the start button is not interactable; the start has to come from
        // the countdown.
        Assert.False(StartAllowed);
        Assert.True(RunUntil(() => InMatchScene));
        // ann's client sends exactly one StartRoom even though the start button was never clicked.
        Assert.Single(Sent(PacketKind.StartRoom));
    }

    [Fact]
    public void ATakeoverRoomStartsWithTwo()
    {
        UI_Trial_Home home = OpenTrials();
        Panel(home, false);
        Click(Get<UI_Menu_Trial_Toggle>(home, "takeover_privacy_toggle"));
        Press(home, "takeover_host");
        Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 1));
        // Takeover: private, 2 players, game type 1, and no expansions.
        Assert.Equal("1&2&1&", Sent(PacketKind.NewRoom).Single());
        Engine.RunFor(0.6f);
        // One player alone is too few for a takeover room.
        Assert.False(StartAllowed);
        AddBot();
        Assert.True(RunUntil(() => Shown().Length == 2));
        Engine.RunFor(0.6f);
        // A bot as the second player is enough.
        Assert.True(StartAllowed);
    }

    [Fact]
    public void QuickPlayPutsTwoTakeoverPlayersInOneRoomThatStartsAtOnce()
    {
        UI_Trial_Home home = OpenTrials();
        Panel(home, false);
        Press(home, "takeover_quick_play");
        Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 1));
        // Quick play sends max&game type&expansions without a room type: 2 players, takeover, and
        // no expansions.
        Assert.Equal("2&1&", Sent(PacketKind.FindFirstRoom).Single());
        SslStream other = Other(bob);
        Send(other, PacketKind.FindFirstRoom, "2&1&");
        // bob's RoomReady names ann's room, so the server placed both searches in one room.
        Assert.Equal(RoomOf(Player).Id.ToString(), Next(other, PacketKind.RoomReady).Split('&')[0]);
        Assert.True(RunUntil(() => Shown().Length == 2));
        Assert.Equal(new[] { "ann", "bob" }, Shown());
        Assert.True(RunUntil(() => InMatchScene));
        // Blocks until bob's connection gets GameStart, or fails on the read timeout.
        Next(other, PacketKind.GameStart);
    }

    [Fact]
    public void ASearchTheServerDoesNotAnswerGivesNotice63AfterTenSeconds()
    {
        UI_Trial_Home home = OpenTrials();
        // With no handler for FindFirstRoom, the server never answers the search.
        Server.Handlers.Remove(PacketKind.FindFirstRoom);
        Panel(home, true);
        Press(home, "standard_quick_play");
        Engine.RunFor(9.5f);
        // Worked: at 9.5 s nothing is shown, and by 10.5 s the no-answer notice is up, so the
        // timeout falls between the two.
        Assert.Null(BootScene.ShownNotice());
        Engine.RunFor(1);
        Assert.StartsWith("NO ANSWER:", BootScene.ShownNotice());
    }

    [Fact]
    public void AWrongCodeFindsNoRoomAndTheRightOneJoinsIt()
    {
        UI_Trial_Home home = OpenTrials();
        SslStream other = Other(bob);
        string[] room = Host(other, "1&8&0&");
        Search(home, "ZZZZZ");
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null));
        Assert.StartsWith("ROOM NOT FOUND:", BootScene.ShownNotice());
        // The code is typed in lower case, and the join still succeeds.
        Search(home, room[1].ToLower());
        Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 2));
        // Index 1 is the second search. The code sent matches the server's code, not the
        // lower-case text that was typed.
        Assert.Equal(room[1], Sent(PacketKind.FindRoomByID)[1]);
        // The host's card comes first, then ann's.
        Assert.Equal(new[] { "bob", "ann" }, Shown());
        Assert.Equal(0, Int("Player_Host"));
        Assert.Equal(room[1], Get<TextMeshProUGUI>(OpenLobby, "roomCode").text);
        // Only the host sees the start button.
        Assert.False(Get<GameObject>(OpenLobby, "startButton").activeSelf);
        // The client answers the server's time check with its room's id.
        Server.SendToAll(PacketKind.TimeCheck, "");
        Assert.True(RunUntil(() => Sent(PacketKind.TimeCheck).Count == 1));
        // The answer carries the room id, element 0, not the code.
        Assert.Equal(room[0], Sent(PacketKind.TimeCheck)[0]);
    }

    [Fact]
    public void AFullRoomIsRefused()
    {
        UI_Trial_Home home = OpenTrials();
        SslStream b = Other(bob), c = Other(cy);
        string[] room = Host(b, "1&2&1&");
        Send(c, PacketKind.FindRoomByID, room[1]);
        // Waiting for cy's RoomReady makes the two-player room full before ann searches.
        Next(c, PacketKind.RoomReady);
        Search(home, room[1]);
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null));
        Assert.StartsWith("ROOM FULL:", BootScene.ShownNotice());
        // The refusal leaves the room's members as they were.
        Assert.Equal(new[] { bob.Id, cy.Id }, RoomOf(bob).Members);
        Assert.Null(OpenLobby);
    }

    [Fact]
    public void WhenTheHostLeavesTheNextPlayerHostsAndLeavingClosesTheLobby()
    {
        UI_Trial_Home home = OpenTrials();
        SslStream other = Other(bob);
        string[] room = Host(other, "1&8&0&");
        Send(other, PacketKind.AddBotToRoom, "-107101");
        Search(home, room[1]);
        Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 3));
        // bob leaves with his room id, leaving ann and the bot.
        Send(other, PacketKind.PlayerLeftRoom, room[0]);
        // The cards' order follows which of the leave, the new host and the users' reply is shown first.
        Assert.True(RunUntil(() => Int("Player_Host") == 1 && Shown().OrderBy(n => n).SequenceEqual(new[] { "Ada the Novice", "ann" })));
        Assert.Equal(new[] { Player.Id, -107101 }, RoomOf(Player).Members);

        Click(Get<GameObject>(OpenLobby, "leaveButton").transform);
        Assert.True(RunUntil(() => OpenLobby == null));
        Assert.Equal(room[0], Sent(PacketKind.PlayerLeftRoom).Single());
        // Once ann leaves, the room holding only the bot is removed from the server.
        Assert.Empty(Server.Rooms);
    }

    [Fact]
    public void TheHostInvitesAFriendFromTheLobby()
    {
        UI_Trial_Home home = OpenTrials();
        SslStream other = Other(bob);
        Panel(home, true);
        Press(home, "standard_host");
        Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 1));
        // Child 1 of the invite group opens the friends menu.
        Click(Get<GameObject>(OpenLobby, "inviteFriendsGroup").transform.GetChild(1));
        UI_Friends_Menu friends = null;
        // One online friend card is expected: bob, the only friend signed in.
        Assert.True(RunUntil(() => (friends = Object.FindObjectOfType<UI_Friends_Menu>()) != null && Get<GameObject>(friends, "PlayerOnlineGroup").transform.childCount == 1));
        // Inside the lobby, the card offers only the invite action, through the button named
        // joinGameButton.
        Assert.Equal(new[] { "joinGameButton" }, Actions(Get<GameObject>(friends, "PlayerOnlineGroup").transform.GetChild(0)));
        Click(Get<GameObject>(friends, "PlayerOnlineGroup").transform.GetChild(0).Find("joinGameButton"));
        Assert.True(RunUntil(() => Sent(PacketKind.InviteFriend).Count == 1));
        // bob's invite starts with the room id, a 0 field, then ann's id and name separated by a
        // bar.
        Assert.StartsWith(RoomOf(Player).Id + "&0&" + Player.Id + "|ann|", Next(other, PacketKind.InviteFriend));
        // ann's own packet carries only bob's id.
        Assert.Equal(bob.Id.ToString(), Sent(PacketKind.InviteFriend).Single());
        // bob declines: the friends menu tells who.
        Send(other, PacketKind.RespondToFriendInvite, RoomOf(Player).Id.ToString());
        // The decline notice names bob and carries the decline text key.
        Assert.True(RunUntil(() => friends.noticeParent.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == "bob")));
        Assert.Contains(friends.noticeParent.GetComponentsInChildren<TextMeshProUGUI>(), t => t.text.Contains("FRIEND_INVITE_DECLINE"));
    }

    [Fact]
    public void TheTrialHomesButtonsAndItsBackButtonLightUpWhenPointedAt()
    {
        UI_Trial_Home home = OpenTrials();
        Panel(home, true);
        var pointer = new PointerEventData(EventSystem.current);
        Transform back = Get<GameObject>(home, "returnButton").transform, host = Get<Button>(home, "standard_host").transform;
        Assert.True(RunUntil(() => back.gameObject.activeInHierarchy && host.gameObject.activeInHierarchy));
        ExecuteEvents.Execute(back.gameObject, pointer, ExecuteEvents.pointerEnterHandler);
        // The host button gets a select event rather than a pointer enter; both must light up
        // gold.
        ExecuteEvents.Execute(host.gameObject, pointer, ExecuteEvents.selectHandler);
        ColorUtility.TryParseHtmlString("#E9C668", out Color gold);
        // The back button's gold is on its icon two levels down, while the host button's gold is
        // on its own image, with a black label.
        Assert.Equal(gold, back.GetChild(0).GetChild(0).GetComponent<Image>().color);
        Assert.Equal((gold, Color.black), (host.GetComponent<Image>().color, host.GetChild(1).GetComponent<TextMeshProUGUI>().color));
        Assert.Empty(Engine.Exceptions);
    }

    UI_Invite_Notification Invite => UI_Invite_Notification.instance;

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AnInvitationIsAcceptedOrDeclinedByItsTimer(bool accept)
    {
        Open();
        SslStream other = Other(bob);
        string[] room = Host(other, "1&8&1&");
        Send(other, PacketKind.InviteFriend, Player.Id.ToString());
        Assert.True(RunUntil(() => Get<TextMeshProUGUI>(Invite, "playerName").text == "bob"));
        // The invite's first child is fully visible while it waits for an answer.
        Assert.Equal(1f, Invite.transform.GetChild(0).GetComponent<CanvasGroup>().alpha);
        if (accept)
        {
            Click(Get<Button>(Invite, "accept"));
            Assert.True(RunUntil(() => OpenLobby != null && Shown().Length == 2));
            // Accepting joins by the room id from the invite, not by a code.
            Assert.Equal(room[0], Sent(PacketKind.FindRoomByID).Single());
            // bob, the host, stays first.
            Assert.Equal(new[] { bob.Id, Player.Id }, RoomOf(bob).Members);
        }
        else
        {
            // Worked: after 11.5 s ann has sent no answer, and after 12.5 s the timer has
            // declined, so it fires between the two.
            Engine.RunFor(11.5f);
            Assert.Empty(Sent(PacketKind.RespondToFriendInvite));
            Engine.RunFor(1);
            // The server passes the decline on to bob with ann's id.
            Assert.Equal(Player.Id.ToString(), Next(other, PacketKind.RespondToFriendInvite));
            // ann's decline carries the room id.
            Assert.Equal(room[0], Sent(PacketKind.RespondToFriendInvite).Single());
        }
    }

    [Fact]
    public void ThePlayersOnlineAreAskedForEveryTenSeconds()
    {
        Open();
        Assert.True(RunUntil(() => Int("numLoggedInPlayers") == 1));
        // Counts the asks made so far, so that only the one from the next ten seconds is checked.
        int asked = Sent(PacketKind.GetNumberOfOnlinePlayers).Count;
        SslStream other = Other(bob);
        // bob hosts a public takeover room for two, which the counts should show as one open
        // takeover game.
        Host(other, "0&2&1&");
        Engine.RunFor(10);
        Assert.True(RunUntil(() => Int("numLoggedInPlayers") == 2));
        // Only the open takeover count is 1, since bob's room has not started.
        Assert.Equal(new[] { 0, 0, 0, 1 }, new[] { "standardGames", "takeoverGames", "openStandardGames", "openTakeoverGames" }.Select(Int));
        // Exactly one more ask is made in the ten seconds.
        Assert.Equal(asked + 1, Sent(PacketKind.GetNumberOfOnlinePlayers).Count);
    }

    [Fact]
    public void TheExpansionButtonsSetWhatTheSearchSends()
    {
        UI_Trial_Home home = OpenTrials(s => Player.Unlocks.Add("EX1"));
        Panel(home, true);
        Transform chips = Get<GameObject>(home, "standard_expansionParent").transform;
        // Only unlocked expansions can be pressed; ann has EX1 alone.
        Assert.False(chips.Find("EX2").GetComponent<Button>().interactable);
        Click(chips.Find("EX1"));
        Press(home, "standard_quick_play");
        Assert.True(RunUntil(() => Sent(PacketKind.FindFirstRoom).Count == 1));
        // The search list marks the chosen expansion at index 1, and the others stay 0.
        Assert.Equal(new[] { 0, 1, 0, 0, 0 }, Library.Get_Int_List("Search_Standard_EXP").value);
        // Max&game type&expansions: 8 players, standard, and EX1.
        Assert.Equal("8&0&EX1", Sent(PacketKind.FindFirstRoom).Single());
    }
}
