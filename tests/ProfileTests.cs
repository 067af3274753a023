using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Builds what the profile screens' prefabs hold: a save in a data library, UI parts, blank art.</summary>
public abstract class ProfileTest : EngineTest
{
    protected readonly PlayerSaveObj save;

    protected ProfileTest()
    {
        Engine.PersistentDataPath = Directory.CreateTempSubdirectory().FullName;
        save = new GameObject("Library").AddComponent<System_Scriptable_Data_Library>().UI_PlayerSave;
        save.Init();
        save.lightSkin = true;
    }

    /// <summary>A UI object holding T and the extra components, under parent.</summary>
    protected static T Ui<T>(string name, Component parent, params Type[] extra) where T : Component
    {
        var g = new GameObject(name, typeof(RectTransform));
        foreach (var t in extra) g.AddComponent(t);
        if (parent) g.transform.SetParent(parent.transform, false);
        return g.GetComponent<T>() ?? g.AddComponent<T>();
    }

    /// <summary>An inactive object with the screen's components; activate it once its fields are set.</summary>
    protected static T Screen<T>(params Type[] extra) where T : Component
    {
        var g = new GameObject(typeof(T).Name, typeof(RectTransform));
        g.SetActive(false);
        foreach (var t in extra) g.AddComponent(t);
        return g.AddComponent<T>();
    }

    protected static Sprite Art(string key)
    {
        var s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        s.name = key;
        Engine.RegisterAsset(key, s);
        return s;
    }

    protected static TextMeshProUGUI Text(string name, Component parent) => Ui<TextMeshProUGUI>(name, parent, typeof(CanvasGroup));

    /// <summary>A bar object whose child 1 is the label (a text with a CanvasGroup, child 0 and 1 texts under it).</summary>
    protected static GameObject Bar(Component parent)
    {
        var bar = Ui<CanvasGroup>("Bar", parent);
        Ui<Image>("Fill", bar);
        var label = Text("Label", bar);
        Text("Count", label); Text("Caption", label);
        return bar.gameObject;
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
        box.mainBG = Ui<Image>("BG", box); box.ProfileImage = Ui<Image>("Icon", box, typeof(CanvasGroup));
        box.Name = Text("Name", box); box.Rank = Text("Rank", box); box.Coin = Text("Coin", box);
        box.Level = Text("Level", box); box.Title = Text("Title", box);
        box.levelBar = Bar(box);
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
    static T Panel<T>(out GameObject bar) where T : Component
    {
        var panel = Screen<T>(typeof(Canvas), typeof(System_Rewards), typeof(Text_Resrouces));
        foreach (var f in new[] { "backgroundPanel", "animationParent", "RewardParent" })
        {
            var g = Ui<CanvasGroup>(f, panel, typeof(Image));
            Ui<Image>("0", g); Ui<Image>("1", Ui<CanvasGroup>("1", g));
            typeof(T).GetField(f).SetValue(panel, g.gameObject);
        }
        foreach (var f in typeof(T).GetFields())
            if (f.FieldType == typeof(TextMeshProUGUI)) f.SetValue(panel, Text(f.Name, panel));
        typeof(T).GetField("button_close").SetValue(panel, Ui<Button>("Close", panel));
        typeof(T).GetField("barParent").SetValue(panel, bar = Bar(panel));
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
