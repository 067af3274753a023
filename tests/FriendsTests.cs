/*
 * Sets up accounts and friend requests on the local server, opens the main menu as the signed-in
 * player, opens the friends menu and reads its rows from the scene's transforms. Open runs its
 * setup before the menu opens, so the menu's first friends list already reflects those relations.
 * Other players sign in over their own TLS connections to appear online, and the streams are kept
 * until Dispose. Rows are read only from active children, and Relation reads the server's state
 * under its lock to check what the menu's buttons changed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using GameServer;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The friends menu (UI_Friends_Menu with its FriendsListManager) opened from the main menu that the
// program builds, where ann is signed in; the other players sign in on connections of their own.
public class FriendsTests : MenuTest
{
    /// <summary>
    /// Maps each name to its account, including the signed-in player's own.
    /// </summary>
    readonly Dictionary<string, Account> players = new Dictionary<string, Account>();
    readonly List<SslStream> others = new List<SslStream>();
    UI_Friends_Menu menu;

    // ann and the named players on the server (Elo 100 a letter of the name), ann's friends with
    // the named relations, then the menu and its friends panel opened from the main screen.
    void Open(string[] names, params (string name, bool sent, bool got)[] relations)
    {
        // Each account's Rank is 100 times its name length, so "bob" gets 300. A sent relation
        // adds a request from the signed-in player, and a got relation adds one towards them; both
        // together make a mutual friend.
        OpenMenu(s =>
        {
            players["ann"] = Player;
            foreach (string name in names)
                players[name] = s.AddAccount(name, name + "@example.com", "Password1", "token-" + name);
            foreach (Account a in players.Values)
            {
                a.Icon = "120003_105_004";
                a.Rank = 100 * a.Username.Length;
            }
            foreach (var r in relations)
            {
                if (r.sent) s.FriendRequests.Add((Player.Id, players[r.name].Id));
                if (r.got) s.FriendRequests.Add((players[r.name].Id, Player.Id));
            }
        });
    }

    // The friends panel opened from the main screen's button.
    void OpenFriends()
    {
        Menu.Buttons["UI_Friends"].onClick.Invoke();
        Assert.True(RunUntil(() => (menu = Object.FindObjectOfType<UI_Friends_Menu>()) != null));
    }

    /// <summary>
    /// Reads a private GameObject field of the menu by reflection; a wrong field name makes
    /// GetField return null and the call throw.
    /// </summary>
    GameObject Part(string field) => (GameObject)typeof(UI_Friends_Menu).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);

    // Another player signed in on a connection of their own.
    SslStream SignInOther(string name)
    {
        // Connects to port 26000 on the server's address over TLS; the stream goes into the list
        // so that Dispose closes it.
        var stream = new SslStream(new TcpClient(Address, 26000).GetStream());
        stream.AuthenticateAsClient("game-server.example");
        others.Add(stream);
        // Signs in with the token given to that name's account in Open.
        Ask(stream, PacketKind.SignIn, "token-" + name);
        return stream;
    }

    static string Ask(SslStream stream, PacketKind kind, string text)
    {
        // Writes one packet, then blocks until one reply has been read.
        stream.Write(Wire.Write((int)kind, text));
        Wire.Read(stream, out _, out string reply);
        return reply;
    }

    /// <summary>
    /// Only active children count, so hidden rows under the group are not returned.
    /// </summary>
    Transform[] Rows(string group) => menu.transform.Find(group).Cast<Transform>().Where(r => r.gameObject.activeSelf).ToArray();

    string[] Names(string group) => Rows(group).Select(r => r.Find("playerName").GetComponent<TMP_Text>().text).ToArray();

    string Loading => menu.transform.Find("loadingComponent").GetChild(1).GetComponent<TMP_Text>().text;

    static void Press(Transform button) => button.GetComponent<Button>().onClick.Invoke();

    // Types into the add-friend view's search field and presses its search button.
    void Search(string text)
    {
        menu.transform.Find("searchField").GetComponent<TMP_InputField>().text = text;
        Press(menu.transform.Find("searchButton"));
    }

    /// <summary>
    /// Locks Server.Sync because the server changes its relations on its own threads. In these
    /// tests 0 means none, 1 a sent request and 3 mutual friends.
    /// </summary>
    int Relation(string name) { lock (Server.Sync) return Server.Relation(players["ann"], players[name]); }

    public override void Dispose()
    {
        foreach (SslStream s in others) s.Dispose();
        base.Dispose();
    }

    [Fact]
    public void TheListShowsFriendsOnlineFirstThenByNameWithTheirRank()
    {
        // eve only has a request from the signed-in player, so four of the five are mutual
        // friends.
        Open(new[] { "cy", "bob", "al", "dan", "eve" }, ("cy", true, true), ("bob", true, true), ("al", true, true), ("dan", true, true), ("eve", true, false));
        // The menu asks for the friends list when it loads.
        Assert.True(RunUntil(() => Scene.Library.friendsList.value.Count(f => f.relation == FRIEND_LIST_STATUS.MUTUAL_FRIENDS) == 4));
        SignInOther("dan");
        SignInOther("bob");
        OpenFriends();
        Assert.True(RunUntil(() => Rows("PlayerOnlineGroup").Length == 4));
        // bob and dan are online and come first by name, followed by the offline al and cy.
        Assert.Equal(new[] { "bob", "dan", "al", "cy" }, Names("PlayerOnlineGroup"));
        Transform bob = Rows("PlayerOnlineGroup")[0];
        // bob's Rank of 300 comes from his three-letter name.
        Assert.Equal(System_Rewards.me.Get_Rank_String(System_Rewards.GetRank(300)), bob.Find("playerRank").GetComponent<TMP_Text>().text);
        Assert.Equal("Level 1", bob.Find("playerLevel").GetComponent<TMP_Text>().text);
        Assert.Equal(1f, bob.Find("onlineNotification").GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void TheListShowsTenAPageAndTheNextTenWhenScrolledDown()
    {
        // The names are zero-padded (p00 to p22), so their name order matches their number order.
        string[] names = Enumerable.Range(0, 23).Select(i => "p" + i.ToString("00")).ToArray();
        Open(names, names.Select(n => (n, true, true)).ToArray());
        OpenFriends();
        Assert.True(RunUntil(() => Rows("PlayerOnlineGroup").Length == 10));
        Assert.Equal(names.Take(10), Names("PlayerOnlineGroup"));
        Scrollbar bar = Part("PlayerOnlineParent").GetComponentInChildren<Scrollbar>();
        // Halfway down still shows ten rows; near the bottom shows twenty, and at the very bottom
        // all 23 names.
        bar.value = 0.5f;
        Assert.Equal(10, Rows("PlayerOnlineGroup").Length);
        bar.value = 0.1f;
        Assert.Equal(20, Rows("PlayerOnlineGroup").Length);
        bar.value = 0;
        Assert.Equal(names, Names("PlayerOnlineGroup"));
    }

    [Fact]
    public void AShortRowFromTheServerIsSkipped()
    {
        Open(new[] { "bob" }, ("bob", true, true));
        // The first row has five fields against bob's nine, and only bob's row is expected on the
        // list.
        Server.Handlers[PacketKind.GetFriendsList] = (c, text) => c.Send(PacketKind.GetFriendsList,
            "9|zed|120003_105_004|0|0\n" + players["bob"].Id + "|bob|120003_105_004|300|0|1||0|3");
        OpenFriends();
        Assert.True(RunUntil(() => Rows("PlayerOnlineGroup").Length == 1));
        Engine.RunFor(0.5f);
        Assert.Equal(new[] { "bob" }, Names("PlayerOnlineGroup"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ARequestFromAnotherPlayerIsListedThenAcceptedOrDeclined(bool accept)
    {
        Open(new[] { "bob", "cy" }, ("cy", true, true), ("bob", false, true));  // bob's request waits on the server
        OpenFriends();
        Assert.True(RunUntil(() => Rows("PlayerOnlineGroup").Length == 1));
        Press(Part("buttonRequests").transform);
        Assert.True(RunUntil(() => Rows("PlayerRequestGroup").Length == 1));
        Assert.Equal(new[] { "bob" }, Names("PlayerRequestGroup"));
        // A request row shows only the accept/deny buttons.
        Assert.Equal(new[] { "addDenyFriendButtonGroup" }, MenuParts.Actions(Rows("PlayerRequestGroup")[0]));

        // Child 0 accepts the request and child 1 declines it.
        Press(Rows("PlayerRequestGroup")[0].Find("addDenyFriendButtonGroup").GetChild(accept ? 0 : 1));
        Assert.True(RunUntil(() => Rows("PlayerOnlineGroup").Length == (accept ? 2 : 1) && BootScene.ShownNotice() != null));
        Assert.Equal(accept ? 3 : 0, Relation("bob"));
        Assert.Equal(accept ? new[] { "bob", "cy" } : new[] { "cy" }, Names("PlayerOnlineGroup"));
        Assert.StartsWith(accept ? "FRIEND REQUEST:" : "REMOVED:", BootScene.ShownNotice());
    }

    [Fact]
    public void ASearchByNameFindsAPlayerToSendARequestTo()
    {
        Open(new[] { "bob", "bobby", "cy" });
        OpenFriends();
        Press(Part("buttonAddFriend").transform);
        // The upper-case query still finds bob and bobby but not cy.
        Search("BOB");
        Assert.True(RunUntil(() => Rows("AddFriendGroup").Length == 2));
        Assert.Equal(new[] { "bob", "bobby" }, Names("AddFriendGroup"));
        Assert.Equal(new[] { "sendRequestButton" }, MenuParts.Actions(Rows("AddFriendGroup")[1]));

        Press(Rows("AddFriendGroup")[1].Find("sendRequestButton"));
        // Only bobby gets a request (relation 1); bob stays at 0.
        Assert.True(RunUntil(() => Relation("bobby") == 1 && BootScene.ShownNotice() != null));
        Assert.StartsWith("FRIEND REQUEST:", BootScene.ShownNotice());
        Assert.Equal(0, Relation("bob"));
    }

    [Fact]
    public void ASearchThatFindsNobodySaysSo()
    {
        Open(new[] { "bob" });
        OpenFriends();
        Press(Part("buttonAddFriend").transform);
        Search("nobody");
        // The loading label shows the search-failed key, and no rows are listed.
        Assert.True(RunUntil(() => Loading.Contains("SEARCH_FAIL_LABEL")));
        Assert.Empty(Rows("AddFriendGroup"));
    }

    [Fact]
    public void RemovingAFriendTakesThemOffTheList()
    {
        Open(new[] { "bob", "cy" }, ("bob", true, true), ("cy", true, true));
        OpenFriends();
        Assert.True(RunUntil(() => Rows("PlayerOnlineGroup").Length == 2));
        Press(Part("buttonRemoveFriend").transform);
        // In remove mode the friends are listed in the request group, each with only a remove
        // button.
        Assert.True(RunUntil(() => Rows("PlayerRequestGroup").Length == 2));
        Assert.Equal(new[] { "removeFriendButton" }, MenuParts.Actions(Rows("PlayerRequestGroup")[0]));
        Press(Rows("PlayerRequestGroup")[0].Find("removeFriendButton"));
        Assert.True(RunUntil(() => Names("PlayerOnlineGroup").SequenceEqual(new[] { "cy" }) && BootScene.ShownNotice() != null));
        Assert.StartsWith("REMOVED:", BootScene.ShownNotice());
        Assert.Equal(0, Relation("bob"));
        Assert.Equal(3, Relation("cy"));
    }
}
