using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The friends menu (UI_Friends_Menu with its FriendsListManager, the UI_Friends prefab) opened in a
// scene where ann is signed in; the other players sign in on connections of their own.
public class FriendsTests : ServerTest
{
    readonly Dictionary<string, Account> players = new Dictionary<string, Account>();
    readonly List<SslStream> others = new List<SslStream>();
    UI_Friends_Menu menu;

    // ann and the named players on the server (Elo 100 a letter of the name), ann's friends with
    // the named relations, then ann signed in through the boot and the friends menu opened.
    void Open(string[] names, params (string name, bool sent, bool got)[] relations)
    {
        StartServer(s =>
        {
            foreach (string name in names.Prepend("ann"))
            {
                players[name] = s.AddAccount(name, name + "@example.com", "Password1", "token-" + name);
                players[name].Icon = "120003_105_004";
                players[name].Rank = 100 * name.Length;
            }
            foreach (var r in relations)
            {
                if (r.sent) s.FriendRequests.Add((players["ann"].Id, players[r.name].Id));
                if (r.got) s.FriendRequests.Add((players[r.name].Id, players["ann"].Id));
            }
        });
        var stored = ScriptableObject.CreateInstance<PlayerSaveObj>();
        stored.loginToken.value = "token-ann";
        stored.WriteFile();
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null));
        SceneWiring.Build<System_Rewards>("Rewards");
        menu = Object.Instantiate(Prefab()).GetComponent<UI_Friends_Menu>();
    }

    // The UI_Friends prefab: the menu and its manager on one object, the row template inactive.
    static GameObject Prefab()
    {
        GameObject menu = SceneWiring.Prefab<FriendsListManager>("UI_Friends", m =>
        {
            SceneWiring.Shared[typeof(FriendsListManager)] = m;
            m.gameObject.AddComponent<Canvas>();
            m.gameObject.AddComponent<Text_Resrouces>();
            SceneWiring.Wire(m.gameObject.AddComponent<UI_Friends_Menu>());
        }).gameObject;
        foreach (string part in new[] { "buttonRequests", "buttonAddFriend", "buttonRemoveFriend", "searchButton", "buttonClose" }) Label(menu, part, 0);
        Label(menu, "AddFriendParent", 2);
        Label(menu, "loadingComponent", 1);
        menu.transform.Find("buttonClose").gameObject.AddComponent<Button>().gameObject.AddComponent<InterfaceSFXControl>();
        GameObject row = menu.transform.Find("smallPlayerProfile").gameObject;
        row.SetActive(false);
        row.AddComponent<Text_Resrouces>();
        row.AddComponent<System_Rewards>();
        SceneWiring.Wire(row.AddComponent<UI_SmallPlayerProfile>());
        foreach (string part in new[] { "joinGameButton", "sendRequestButton", "removeFriendButton", "addDenyFriendButtonGroup/0", "addDenyFriendButtonGroup/1" })
            Label(row, part, 0).gameObject.AddComponent<Button>();
        row.transform.Find("pendingNoticeText").gameObject.AddComponent<TextMeshProUGUI>();
        return menu;
    }

    // The part at path (made when missing) with text children up to index.
    static Transform Label(GameObject owner, string path, int index)
    {
        Transform part = owner.transform;
        foreach (string name in path.Split('/'))
            part = part.Find(name) ?? Child(part, name, typeof(CanvasGroup));
        while (part.childCount <= index) Child(part, "Text", typeof(TextMeshProUGUI), typeof(CanvasGroup));
        return part;
    }

    static Transform Child(Transform parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
        go.transform.SetParent(parent, false);
        return go.transform;
    }

    // Another player signed in on a connection of their own.
    SslStream SignInOther(string name)
    {
        var stream = new SslStream(new TcpClient(Address, 26000).GetStream());
        stream.AuthenticateAsClient("game-server.example");
        others.Add(stream);
        Ask(stream, PacketKind.SignIn, "token-" + name);
        return stream;
    }

    static string Ask(SslStream stream, PacketKind kind, string text)
    {
        stream.Write(Wire.Write((int)kind, text));
        Wire.Read(stream, out _, out string reply);
        return reply;
    }

    Transform[] Rows(string group) => menu.transform.Find(group).Cast<Transform>().Where(r => r.gameObject.activeSelf).ToArray();

    string[] Names(string group) => Rows(group).Select(r => r.Find("playerName").GetComponent<TMP_Text>().text).ToArray();

    string Loading => menu.transform.Find("loadingComponent").GetChild(1).GetComponent<TMP_Text>().text;

    static void Press(Transform row, string button) => row.Find(button).GetComponent<Button>().onClick.Invoke();

    int Relation(string name) { lock (Server.Sync) return Server.Relation(players["ann"], players[name]); }

    public override void Dispose()
    {
        foreach (SslStream s in others) s.Dispose();
        base.Dispose();
    }

    [Fact]
    public void TheListShowsFriendsOnlineFirstThenByNameWithTheirRank()
    {
        Open(new[] { "cy", "bob", "al", "dan", "eve" }, ("cy", true, true), ("bob", true, true), ("al", true, true), ("dan", true, true), ("eve", true, false));
        SignInOther("dan");
        SignInOther("bob");
        Assert.True(RunUntil(() => Rows("PlayerOnlineGroup").Length == 4));
        Assert.Equal(new[] { "bob", "dan", "al", "cy" }, Names("PlayerOnlineGroup"));
        Transform bob = Rows("PlayerOnlineGroup")[0];
        Assert.Equal(System_Rewards.me.Get_Rank_String(System_Rewards.GetRank(300)), bob.Find("playerRank").GetComponent<TMP_Text>().text);
        Assert.Equal("Level 1", bob.Find("playerLevel").GetComponent<TMP_Text>().text);
        Assert.Equal(1f, bob.Find("onlineNotification").GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void TheListShowsTenAPageAndTheNextTenWhenScrolledDown()
    {
        string[] names = Enumerable.Range(0, 23).Select(i => "p" + i.ToString("00")).ToArray();
        Open(names, names.Select(n => (n, true, true)).ToArray());
        Assert.True(RunUntil(() => Rows("PlayerOnlineGroup").Length == 10));
        Assert.Equal(names.Take(10), Names("PlayerOnlineGroup"));
        var bar = new GameObject("Bar").AddComponent<Scrollbar>();
        bar.value = 0.5f;
        menu.Continue_Displaying_Players(bar);
        Assert.Equal(10, Rows("PlayerOnlineGroup").Length);
        bar.value = 0.1f;
        menu.Continue_Displaying_Players(bar);
        Assert.Equal(20, Rows("PlayerOnlineGroup").Length);
        menu.Continue_Displaying_Players(bar);
        Assert.Equal(names, Names("PlayerOnlineGroup"));
    }

    [Fact]
    public void AShortRowFromTheServerIsSkipped()
    {
        Open(new[] { "bob" }, ("bob", true, true));
        Server.Handlers[PacketKind.GetFriendsList] = (c, text) => c.Send(PacketKind.GetFriendsList,
            "9|zed|120003_105_004|0|0\n" + players["bob"].Id + "|bob|120003_105_004|300|0|1||0|3");
        menu.Open_List();
        Assert.True(RunUntil(() => Rows("PlayerOnlineGroup").Length == 1));
        Engine.RunFor(0.5f);
        Assert.Equal(new[] { "bob" }, Names("PlayerOnlineGroup"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ARequestFromAnotherPlayerIsListedThenAcceptedOrDeclined(bool accept)
    {
        Open(new[] { "bob", "cy" }, ("cy", true, true));
        Assert.Equal("1", Ask(SignInOther("bob"), PacketKind.AddFriend, players["ann"].Id.ToString()).Split('|')[8]);
        Assert.True(RunUntil(() => Rows("PlayerOnlineGroup").Length == 1));
        menu.Open_Friend_Request();
        Assert.True(RunUntil(() => Rows("PlayerRequestGroup").Length == 1));
        Assert.Equal(new[] { "bob" }, Names("PlayerRequestGroup"));

        Press(Rows("PlayerRequestGroup")[0], "addDenyFriendButtonGroup/" + (accept ? 0 : 1));
        Assert.True(RunUntil(() => Rows("PlayerOnlineGroup").Length == (accept ? 2 : 1) && BootScene.ShownNotice() != null));
        Assert.Equal(accept ? 3 : 0, Relation("bob"));
        Assert.Equal(accept ? new[] { "bob", "cy" } : new[] { "cy" }, Names("PlayerOnlineGroup"));
        Assert.StartsWith(accept ? "REQUEST SENT:" : "NO PLAYER:", BootScene.ShownNotice());
    }

    [Fact]
    public void ASearchByNameFindsAPlayerToSendARequestTo()
    {
        Open(new[] { "bob", "bobby", "cy" });
        menu.Open_Add_Friend();
        menu.transform.Find("searchField").GetComponent<TMP_InputField>().text = "BOB";
        menu.Search_Player();
        Assert.True(RunUntil(() => Rows("AddFriendGroup").Length == 2));
        Assert.Equal(new[] { "bob", "bobby" }, Names("AddFriendGroup"));

        Press(Rows("AddFriendGroup")[1], "sendRequestButton");
        Assert.True(RunUntil(() => Relation("bobby") == 1 && BootScene.ShownNotice() != null));
        Assert.StartsWith("REQUEST SENT:", BootScene.ShownNotice());
        Assert.Equal(0, Relation("bob"));
    }

    [Fact]
    public void ASearchThatFindsNobodySaysSo()
    {
        Open(new[] { "bob" });
        menu.Open_Add_Friend();
        menu.transform.Find("searchField").GetComponent<TMP_InputField>().text = "nobody";
        menu.Search_Player();
        Assert.True(RunUntil(() => Loading.Contains("SEARCH_FAIL_LABEL")));
        Assert.Empty(Rows("AddFriendGroup"));
    }

    [Fact]
    public void RemovingAFriendTakesThemOffTheList()
    {
        Open(new[] { "bob", "cy" }, ("bob", true, true), ("cy", true, true));
        Assert.True(RunUntil(() => Rows("PlayerOnlineGroup").Length == 2));
        menu.Open_Remove_Friend();
        Assert.True(RunUntil(() => Rows("PlayerRequestGroup").Length == 2));
        Press(Rows("PlayerRequestGroup")[0], "removeFriendButton");
        Assert.True(RunUntil(() => Names("PlayerOnlineGroup").SequenceEqual(new[] { "cy" })));
        Assert.Equal(0, Relation("bob"));
        Assert.Equal(3, Relation("cy"));
    }
}
