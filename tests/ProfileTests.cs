using System;
using System.Collections.Generic;
using System.Reflection;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Builds what the profile screens' prefabs hold: a save in a data library, UI parts, blank art,
/// and when a test goes online the boot scene, signed in to the stand-in server on 127.0.0.N.</summary>
public abstract class ProfileTest : ServerTest
{
    protected readonly PlayerSaveObj save;
    protected Account account;

    protected ProfileTest()
    {
        save = new GameObject("Library").AddComponent<System_Scriptable_Data_Library>().UI_PlayerSave;
        save.Init();
        save.lightSkin = true;
    }

    /// <summary>The boot scene signed in as "ann" by a stored token, its reply table given the profile's replies.</summary>
    protected PacketMaker Online()
    {
        StartServer(s => account = s.AddAccount("ann", "ann@example.com", "pw", "token-1"));
        save.loginToken.value = "token-1";
        save.WriteFile();
        Scene = BootScene.Load(Address);
        var processing = SceneWiring.Build<Sydavik_methodProcessing_Interface>("MethodProcessing");
        foreach (var (id, call) in new (int, UnityEngine.Events.UnityAction<object>)[] { (43, processing.setPlayerStats), (44, processing.setPlayerInfoLogin) })
        {
            var e = new Method_Processor_Syetem.ObjectEvent();
            e.AddListener(call);
            Scene.Replies.methodEvents.Add(new Method_Processor_Syetem.Method_Event { id = id, someEvent = e });
        }
        Assert.True(RunUntil(() => save.isLoggedIn));
        return PacketMaker.me;
    }

    protected bool ServerGets(PacketKind kind, string text) => RunUntil(() => Server.Received.Exists(p => p.Type == kind && p.Text == text));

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

    /// <summary>A prefab of a list entry: T with the image, button, texts and CanvasGroup it reaches for.</summary>
    protected GameObject Prefab<T>() where T : Component
    {
        var g = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(Image), typeof(Button), typeof(Text_Resrouces), typeof(CanvasGroup));
        Fill(g.AddComponent<T>());
        Engine.MakeAsset(g);
        return g;
    }

    protected static object Get(object o, string field) => o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    protected static void Set(object o, string field, object v) => o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, v);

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
        Assert.Equal(100f - 4700f / 63f, box.levelBar.transform.GetChild(0).GetComponent<RectTransform>().GetRight(), 2);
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

public class TitleTests : ProfileTest
{
    static Title_Data NewTitle(int id, TITLE_UNLOCK_TYPE type, TITLE_GAME_TYPE game, int total, string param = "", string achievement = "") =>
        Engine.CreateAsset<Title_Data>(t => { t.titleID = id; t.titleUnlockType = type; t.gameType = game; t.totalToUnlock = total; t.unlockParam = param; t.achievementTitle = achievement; });

    PlayerStats LoadStats(PlayerStatsRecord s)
    {
        s.StandardGames = 9; s.StandardGamesWon = 3; s.TakeOverGames = 5; s.TakeOverGamesWon = 2;
        s.SpellsUsed[12] = (3, 4); s.StandardEnergy = 10; s.TakeOverTrials = 2; s.TakeOverTrialsWon = 1;
        var stats = new GameObject("Stats").AddComponent<PlayerStats>();   // its Start asks for the stats
        stats.achievements.Add(NewTitle(1, TITLE_UNLOCK_TYPE.WIN_GAMES, TITLE_GAME_TYPE.ANY, 5, achievement: "ACH_WINS"));
        Assert.True(RunUntil(() => stats.statsUpdated));
        return stats;
    }

    [Fact]
    public void StatsFromTheServerReachPlayerStatsAndAchievements()
    {
        var maker = Online();
        account.Exp = 150;
        maker.makePacket(PacketType.getMyPlayerInfo);
        var stats = LoadStats(Server.StatsOf(account));
        Assert.Equal(150, save.playerEXP.value);
        Assert.Equal((9, 3, 5, 2), (stats.standardGames, stats.standardGamesWon, stats.takeOverGames, stats.takeOverGamesWon));
        Assert.Equal((3, 4), (stats.spellsUsedStandard[12], stats.spellsUsedTakeover[12]));
        Assert.Equal((10, 1, 2), (stats.standardEnergy, stats.takeOverTrialsWon, stats.takeOverTrials));
        Assert.Equal(5, stats.achievements[0].currentProgress);   // pushed on to Steam, which is not initialised
    }

    [Fact]
    public void TitleMenuListsASectionAndEquipsAFinishedTitle()
    {
        Online();
        LoadStats(Server.StatsOf(account));
        save.AddUnlock("TITLES_WINS");
        var menu = Screen<UI_Profile_Title_Menu>(typeof(Text_Resrouces));
        foreach (var f in new[] { "sectionParent", "listParent" }) Set(menu, f, Ui<RectTransform>("0", Ui<RectTransform>(f, menu)).parent);
        Set(menu, "sectionObj", Prefab<UI_Profile_Title_Button>());
        Set(menu, "listingObj", Prefab<UI_Profile_Title_Achievement_Button>());
        menu.sections = new List<UI_Profile_Title_Menu.Sections> { new UI_Profile_Title_Menu.Sections { title = "WINS", subtitle = "", graphicKey = "", requirementKey = "TITLES_WINS",
            titles = new List<Title_Data> { NewTitle(7, TITLE_UNLOCK_TYPE.WIN_GAMES, TITLE_GAME_TYPE.ANY, 5), NewTitle(8, TITLE_UNLOCK_TYPE.PLAY_GAMES, TITLE_GAME_TYPE.STANDARD, 20) } } };
        menu.gameObject.SetActive(true);
        Engine.RunFor(1f);
        var section = ((RectTransform)Get(menu, "sectionParent")).GetChild(1);
        var count = ((CanvasGroup)Get(section.GetComponent<UI_Profile_Title_Button>(), "barParent")).transform.GetChild(1).GetChild(0);
        Assert.Equal("1/2", count.GetComponent<TextMeshProUGUI>().text);

        var (sections, list) = ((CanvasGroup)Get(menu, "sectionGroup"), (CanvasGroup)Get(menu, "listGroup"));
        section.GetComponent<Button>().onClick.Invoke();
        Engine.Step();   // a frame in, the sections are fading out and the list zooming in
        Assert.True(sections.alpha > 0f && list.transform.localScale.x > 1f, sections.alpha + " " + list.transform.localScale.x);
        Engine.RunFor(1f);
        var listParent = (RectTransform)Get(menu, "listParent");
        void Click(int i) { var e = listParent.GetChild(i).GetComponent<UI_Profile_Title_Achievement_Button>(); e.OnPointerEnter(null); e.GetComponent<Button>().onClick.Invoke(); }
        string Shown(int i) => ((TextMeshProUGUI)Get(listParent.GetChild(i).GetComponent<UI_Profile_Title_Achievement_Button>(), "buttonText")).text;
        Assert.Contains("COMPLETE_TEXT", Shown(1));
        Assert.Equal("9/20", Shown(2));
        Assert.Equal((0f, 1f, 1f), (sections.alpha, list.alpha, list.transform.localScale.x));

        Click(1);
        Assert.True(ServerGets(PacketKind.UpdateProfile, "3&7"));
        Assert.Equal("7", account.Title);
        Assert.Equal(7, save.playerTitle.value);
        Assert.Contains("EQUIPPED_TEXT", Shown(1));

        menu.Open_Menu(UI_Profile_Title_Menu.OpenType.list);   // reopened: the equipped title is not offered again
        Engine.RunFor(1f);
        Assert.Contains("EQUIPPED_TEXT", Shown(1));
        Click(1);
        Assert.Empty(PacketMaker.me.data.Value);

        ((Button)Get(menu, "returnButton")).onClick.Invoke();   // back to the sections, which open in place
        Engine.RunFor(1f);
        Assert.Equal((1f, 1f, 0f), (sections.alpha, sections.transform.localScale.x, list.alpha));
    }

    [Fact]
    public void TitleProgressFromGivenStats()
    {
        PlayerStats.me = new GameObject("Stats").AddComponent<PlayerStats>();
        PlayerStats.me.updateStats("1|2|5|3|9$4,2,0|4,1,1|5,1,0$12,3,0|13,4,1$$4,6,0$10|20$3,7|1,2");
        save.playerEXP.value = 150;
        var cases = new (Title_Data title, int progress)[]
        {
            (NewTitle(1, TITLE_UNLOCK_TYPE.PLAY_GAMES, TITLE_GAME_TYPE.ANY, 1), 14),
            (NewTitle(2, TITLE_UNLOCK_TYPE.WIN_GAMES, TITLE_GAME_TYPE.TAKEOVER, 1), 2),
            (NewTitle(3, TITLE_UNLOCK_TYPE.CAST_ANY_SPELL, TITLE_GAME_TYPE.STANDARD, 1), 3),
            (NewTitle(4, TITLE_UNLOCK_TYPE.CAST_SPECIFIC_SPELL, TITLE_GAME_TYPE.ANY, 1, "12|13"), 7),
            (NewTitle(5, TITLE_UNLOCK_TYPE.SUMMON_ANY_HERO, TITLE_GAME_TYPE.ANY, 1), 4),
            (NewTitle(6, TITLE_UNLOCK_TYPE.SUMMON_SPECIFIC_HERO, TITLE_GAME_TYPE.TAKEOVER, 1, "4|5"), 1),
            (NewTitle(7, TITLE_UNLOCK_TYPE.USE_ANY_HERO, TITLE_GAME_TYPE.ANY, 1), 0),
            (NewTitle(8, TITLE_UNLOCK_TYPE.FLIP_SPECIFIC_HERO, TITLE_GAME_TYPE.STANDARD, 1, "4"), 6),
            (NewTitle(9, TITLE_UNLOCK_TYPE.REACH_LEVEL, TITLE_GAME_TYPE.ANY, 1), 3),
            (NewTitle(10, TITLE_UNLOCK_TYPE.ALWAYS_UNLOCKED, TITLE_GAME_TYPE.ANY, 1), 1),
        };
        foreach (var (title, progress) in cases)
        {
            UI_Profile_Title_Menu.UpdateTitleProgress(title);
            Assert.True(progress == title.currentProgress, title.titleUnlockType + ": " + title.currentProgress);
        }
        Assert.True(cases[^1].title.unlocked);
        Assert.Equal((10, 20, 3, 7), (PlayerStats.me.standardEnergy, PlayerStats.me.takeOverEnergy, PlayerStats.me.standardTrialsWon, PlayerStats.me.standardTrials));
    }
}
