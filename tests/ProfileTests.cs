using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Builds what the profile screens' prefabs hold: a save in a data library, UI parts, blank art,
/// and when a test goes online the client's objects, signed in to the stand-in server on 127.0.0.N.</summary>
public abstract class ProfileTest : EngineTest
{
    protected readonly PlayerSaveObj save;
    protected StandInServer server;
    protected Account account;
    Sydavik_Client_System client;

    protected ProfileTest()
    {
        Engine.PersistentDataPath = Directory.CreateTempSubdirectory().FullName;
        save = new GameObject("Library").AddComponent<System_Scriptable_Data_Library>().UI_PlayerSave;
        save.Init();
        save.lightSkin = true;
    }

    public override void Dispose()
    {
        if (client != null && client.stream != null) client.Shutdown();
        server?.Dispose();
        base.Dispose();
    }

    /// <summary>The client's objects (packet maker, sender, setup, method processor with the profile's reply ids),
    /// signed in as "ann".</summary>
    protected PacketMaker Online()
    {
        string address = Environment.GetEnvironmentVariable("GAME_SERVER_ADDRESS") ?? "127.0.0.1";
        server = new StandInServer(new ServerOptions { Address = address });
        server.Start();
        account = server.AddAccount("ann", "ann@example.com", "pw", "");
        client = Engine.CreateAsset<Sydavik_Client_System>(c => c.serverAddress = address);
        var packets = ScriptableObject.CreateInstance<NetworKPacket_Queue_Data>();
        var methods = ScriptableObject.CreateInstance<MethodInfoQue_Data>();
        var library = System_Scriptable_Data_Library.instance;
        var net = new GameObject("Net");
        net.SetActive(false);
        var maker = net.AddComponent<PacketMaker>(); maker.data = packets;
        var send = net.AddComponent<SendPacket_System>();
        send.packetQueue = packets; send.client = client; send.clientSetupDone = library.Get_Int("ClientSetupDone");
        var setup = net.AddComponent<Sydavik_ClientSetup_Interface>();
        setup.client = client; setup.packetMaker = maker; setup.methodQueue = methods;
        setup.clientSetupDone = library.Get_Int("ClientSetupDone"); setup.databaseID = library.Get_Int("DatabaseID");
        var processing = net.AddComponent<Sydavik_methodProcessing_Interface>();
        var processor = net.AddComponent<Method_Processor_Syetem>();
        processor.methodQue = methods;
        processor.methodEvents = new List<Method_Processor_Syetem.Method_Event>();
        foreach (var (id, call) in new (int, UnityEngine.Events.UnityAction<object>)[] { (43, processing.setPlayerStats), (44, processing.setPlayerInfoLogin) })
        {
            var e = new Method_Processor_Syetem.ObjectEvent();
            e.AddListener(call);
            processor.methodEvents.Add(new Method_Processor_Syetem.Method_Event { id = id, someEvent = e });
        }
        net.SetActive(true);
        setup.connectToServer();
        maker.makePacket(PacketType.SignIn, "ann&pw");
        Assert.True(RunUntil(() => server.Connections.Exists(c => c.Account == account)));
        return maker;
    }

    /// <summary>Runs frames, a little slower than real time so the server keeps up, until done or 10 s are out.</summary>
    protected static bool RunUntil(Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done())
        {
            if (clock.Elapsed.TotalSeconds > 10) return false;
            Engine.Step();
            System.Threading.Thread.Sleep(1);
        }
        return true;
    }

    protected bool ServerGets(PacketKind kind, string text) => RunUntil(() => server.Received.Exists(p => p.Type == kind && p.Text == text));

    /// <summary>A UI object holding T and the extra components, under parent.</summary>
    protected static T Ui<T>(string name, Component parent, params Type[] extra) where T : Component
    {
        var g = new GameObject(name, typeof(RectTransform));
        foreach (var t in extra) g.AddComponent(t);
        if (parent) g.transform.SetParent(parent.transform, false);
        return g.GetComponent<T>() ?? g.AddComponent<T>();
    }

    /// <summary>An inactive object with the screen's components; activate it once its fields are set.</summary>
    protected T Screen<T>(params Type[] extra) where T : Component
    {
        var g = new GameObject(typeof(T).Name, typeof(RectTransform));
        g.SetActive(false);
        foreach (var t in extra) g.AddComponent(t);
        return Fill(g.AddComponent<T>());
    }

    /// <summary>Gives each empty serialized field of c a part as the prefab would: texts, images (child 0 of a part),
    /// parts (a CanvasGroup and Image, child 0 an image/text, child 1 a label with two texts under it), buttons, the save.</summary>
    protected T Fill<T>(T c) where T : Component
    {
        foreach (var f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
        {
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.GetValue(c) is UnityEngine.Object o && o) continue;
            Type t = f.FieldType;
            object v = t == typeof(TextMeshProUGUI) ? Text(f.Name, c) : t == typeof(PlayerSaveObj) ? save
                : t == typeof(Image) ? Part(f.Name, c).GetChild(0).GetComponent<Image>() : t == typeof(Button) ? Part(f.Name, c).gameObject.AddComponent<Button>()
                : t == typeof(GameObject) ? Part(f.Name, c).gameObject : typeof(Component).IsAssignableFrom(t) ? Part(f.Name, c).GetComponent(t) : null;
            if (v != null) f.SetValue(c, v);
        }
        return c;
    }

    static Transform Part(string name, Component parent)
    {
        var part = Ui<CanvasGroup>(name, parent, typeof(Image), typeof(TextMeshProUGUI));
        Ui<Image>("0", part, typeof(CanvasGroup), typeof(TextMeshProUGUI));
        var label = Ui<Image>("1", part, typeof(CanvasGroup), typeof(TextMeshProUGUI));
        Text("0", label); Text("1", label);
        return part.transform;
    }

    protected static TextMeshProUGUI Text(string name, Component parent) => Ui<TextMeshProUGUI>(name, parent, typeof(CanvasGroup));

    protected static Sprite Art(string key)
    {
        var s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        s.name = key;
        Engine.RegisterAsset(key, s);
        return s;
    }
}

public class ProfileBoxTests : ProfileTest
{
    [Fact]
    public void ProfileBoxShowsTheSaveAndFollowsItsEvents()
    {
        var light10 = Art("Profile_1_10"); var light30 = Art("Profile_1_30");
        save.playerName.value = "Ann"; save.playerIcon.value = "Profile_1_10"; save.playerTitle.value = 3;
        save.AddCoins(1200); save.playerEXP.value = 150; save.playerRank.value = 501;

        var box = Screen<Menu_Profile_Box>(typeof(System_Rewards), typeof(Text_Resrouces));
        box.gameObject.SetActive(true);
        Engine.RunFor(1f);

        Assert.Equal("Ann", box.Name.text);
        Assert.Equal("1,200", box.Coin.text);
        Assert.Equal("<sprite=21> Level 3", box.Level.text);   // 150 EXP: past 103 (level 1), below 166
        Assert.Equal("<sprite=20> Rank C", box.Rank.text);      // 501 Elo: just past rank 2 (500)
        Assert.Contains("'3'", box.Title.text);
        Assert.Same(light10, box.ProfileImage.sprite);

        save.AddCoins(300); EventManager.TriggerEvent("updateCoins");
        save.playerTitle.value = 4; EventManager.TriggerEvent("updateTitle");
        save.ChangeSaveIcon("Profile_1_30"); EventManager.TriggerEvent("updateIcon");
        Engine.RunFor(1f);
        Assert.Equal("1,500", box.Coin.text);
        Assert.Contains("'4'", box.Title.text);
        Assert.Same(light30, box.ProfileImage.sprite);
    }
}

public class LevelRankTests : ProfileTest
{
    T Panel<T>(out GameObject bar) where T : Component
    {
        var panel = Screen<T>(typeof(Canvas), typeof(System_Rewards), typeof(Text_Resrouces));
        bar = (GameObject)typeof(T).GetField("barParent").GetValue(panel);
        panel.gameObject.SetActive(true);
        Engine.RunFor(1.5f);
        return panel;
    }

    static float Right(GameObject bar) => bar.GetComponent<RectTransform>().GetRight();

    [Fact]
    public void LevelPanelFillsTheBarFromExp()
    {
        save.playerEXP.value = 134;   // level 2 spans 103..166: 31 of 63
        var panel = Panel<UI_Level_Progress>(out var bar);
        Assert.Equal("Level 3", panel.current_level.text);
        Assert.Equal("x100", panel.rewardA.text);
        Assert.Equal(1669f - 31f / 63f * 1669f, Right(bar), 2);

        save.playerEXP.value = 166;   // the top of level 2 fills the bar
        Panel<UI_Level_Progress>(out bar);
        Assert.Equal(0f, Right(bar), 2);
    }

    [Fact]
    public void RankPanelShowsRankNextRankAndShare()
    {
        save.playerRank.value = 520;  // rank 2 (500) to 2.5 (661)
        var panel = Panel<UI_Rank_Progress>(out var bar);
        Assert.Equal("Rank C", panel.current_rank.text);
        Assert.Equal("Rank C <sprite=23>", panel.rankA.text);
        Assert.Equal(1669f - 20f / 161f * 1669f, Right(bar), 1);
    }

    [Fact]
    public void LevelAndRankAtTheirEdges()
    {
        Assert.Equal(0, System_Rewards.Get_Level(0));
        Assert.Equal(1, System_Rewards.Get_Level(103));
        Assert.Equal(2, System_Rewards.Get_Level(104));
        Assert.Equal(1f, System_Rewards.Get_Level_Percentage(103));
        Assert.Equal(1f / 63f, System_Rewards.Get_Level_Percentage(104), 4);
        Assert.Equal(0.875f, System_Rewards.GetRank(0));
        Assert.Equal(1.875f, System_Rewards.GetRank(500));   // a step is reached only past its Elo
        Assert.Equal(2f, System_Rewards.GetRank(501));
        Assert.Equal(10f, System_Rewards.GetRank(GetEloPlusOne(10f)));
        var rewards = new GameObject("R").AddComponent<System_Rewards>();
        Assert.Equal("Rank SS", rewards.Get_Rank_String(10f));
        Assert.Equal("Rank SSS <sprite=28> 2", rewards.Get_Rank_String(16f, true));
        Assert.Equal(11f, rewards.GetNextRank(GetEloPlusOne(10f)));
    }

    static int GetEloPlusOne(float rank) => System_Rewards.GetEloRank(rank) + 1;
}

public class IconPickerTests : ProfileTest
{
    [Fact]
    public void PickerOffersUnlockedIconsAndTheServerKeepsTheClickedOne()
    {
        Online();
        foreach (var k in new[] { "Profile_1_10", "Profile_2_10", "Profile_1_30", "Profile_2_30", "Profile_1_20", "Profile_2_20" }) Art(k);
        save.AddUnlock("PIC_Profile_1_10"); save.AddUnlock("PIC_Profile_1_30");   // Profile_1_20 stays locked
        save.playerIcon.value = "Profile_1_10";
        var tile = new GameObject("Tile", typeof(RectTransform), typeof(CanvasGroup));
        for (int i = 0; i < 3; i++) Ui<RectTransform>(i.ToString(), tile.transform);
        Fill(Ui<UIIconMenuIconElement>("3", tile.transform, typeof(Button), typeof(Text_Resrouces)));
        Engine.MakeAsset(tile);
        var menu = Screen<PlayerIconMenuMaster>(typeof(Text_Resrouces));
        menu.iconRef = tile;
        menu.gameObject.SetActive(true);
        Engine.RunFor(1f);

        var tiles = menu.content.GetComponentsInChildren<UIIconMenuIconElement>();
        Sprite Shown(UIIconMenuIconElement e) => e.icon.GetComponent<Image>().sprite;
        Assert.Equal(new[] { "Profile_1_10", "Profile_1_30" }, Array.ConvertAll(tiles, e => Shown(e).name));
        Assert.True(tiles[0].outline.activeSelf);
        Assert.True(tiles[1].GetComponent<Button>().interactable);

        tiles[1].GetComponent<Button>().onClick.Invoke();
        Assert.True(ServerGets(PacketKind.UpdateProfile, "0&Profile_1_30"));
        Assert.Equal("Profile_1_30", account.Icon);
        Assert.Equal("Profile_1_30", save.playerIcon.value);
        Assert.False(tiles[0].outline.activeSelf);
        Assert.True(tiles[1].outline.activeSelf);

        menu.swapThemeButton.onClick.Invoke();   // to the dark skin: tiles show the next variant
        Assert.True(ServerGets(PacketKind.UpdateProfile, "1&0"));
        Assert.False(account.LightSkin);
        Assert.Equal("Profile_2_30", Shown(tiles[1]).name);

        menu.gameObject.SetActive(false);        // closing destroys the tiles, which stop hearing skin changes
        Engine.Step();
        var events = (Dictionary<string, UnityEngine.Events.UnityAction>)typeof(EventManager)
            .GetField("events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(EventManager.instance);
        Assert.DoesNotContain(events["updateSkin"]?.GetInvocationList() ?? new Delegate[0], d => d.Target is UIIconMenuIconElement);
    }
}
