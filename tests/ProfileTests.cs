/*
 * Opens the main menu with a seeded account and checks the profile box, the profile panel's icon
 * and title sub menus, and the level and rank panels against values worked out from that account.
 * A change made in a menu is confirmed from both ends: by the UpdateProfile packet the server
 * received, whose text is a field number, an ampersand and the new value, and by the Player
 * account and the profile box picking the change up. LevelRankTests calls System_Rewards' level
 * and rank rules directly at their edges.
 */
using System;
using System.Linq;
using System.Reflection;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The profile from the main menu: the profile box, the profile panel's icons and titles, the level and rank panels.
public class ProfileTests : MenuTest
{
    /// <summary>
    /// Hides the inherited helper. It reads an instance field of any visibility by reflection on
    /// the object's runtime type. A private field declared only in a base class is not found, and a
    /// missing name ends in a NullReferenceException from GetValue.
    /// </summary>
    static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

    static void Press(Component panel, string button) => panel.transform.Find(button).GetComponent<Button>().onClick.Invoke();

    static GameObject Prefab(string key) => Engine.TryGetAsset(key, out Object prefab) ? (GameObject)prefab : null;

    /// <summary>
    /// Polls frames until some received packet has exactly this kind and text; the result is false
    /// if none arrives before RunUntil gives up.
    /// </summary>
    bool ServerGets(PacketKind kind, string text) => RunUntil(() => Server.Received.Exists(p => p.Type == kind && p.Text == text));

    /// <summary>The profile panel, opened from the main screen, with one of its sub menus shown.</summary>
    PlayerProfile_Interface OpenProfile(string menu)
    {
        Menu.Buttons["UI_PlayerProfile"].onClick.Invoke();
        PlayerProfile_Interface profile = null;
        // The panel is not there at once after the click, so the lookup repeats each frame, and
        // the assignment inside the condition keeps the instance it found.
        Assert.True(RunUntil(() => (profile = Object.FindObjectOfType<PlayerProfile_Interface>()) != null));
        Press(profile, menu);
        return profile;
    }

    [Fact]
    public void TheProfileBoxShowsTheAccountAndTheStartPrintsIt()
    {
        OpenMenu(s => { Player.Exp = 150; Player.Rank = 501; Player.Coins = 1200; Player.Icon = "Profile_1_50"; Player.Title = "3"; });
        Menu_Profile_Box box = Menu.ProfileBox;
        // Waiting on the grouped coin text and the loaded sprite together means the later checks
        // read a box that has already been filled.
        Assert.True(RunUntil(() => box.Coin.text == "1,200" && box.ProfileImage.sprite != null));
        Assert.Equal("ann", box.Name.text);
        Assert.Equal("<sprite=21> Level 3", box.Level.text);  // 150 EXP: past 103 (level 1), below 166
        // Worked: 150 EXP is 47 past 103 in a 63 EXP step, so the bar's right inset is 100 − 47/63
        // × 100 ≈ 25.40, checked to two decimals.
        Assert.Equal(100f - 4700f / 63f, box.levelBar.transform.GetChild(0).GetComponent<RectTransform>().GetRight(), 2);
        Assert.Equal("<sprite=20> Rank C", box.Rank.text);     // 501 Elo: just past rank 2 (500)
        Assert.Contains("'3'", box.Title.text);
        Assert.Equal("Profile_1_50", box.ProfileImage.sprite.name);
        Assert.StartsWith("player ann, Level 3, 1,200 coins, ", Menu.State());
    }

    [Fact]
    public void TheIconPickerOffersUnlockedIconsAndKeepsTheChosenOne()
    {
        OpenMenu(s => { Player.Icon = "Profile_1_10"; Player.Unlocks.AddRange(new[] { "PIC_Profile_1_10", "PIC_Profile_1_30" }); });  // Profile_1_20 stays locked
        PlayerIconMenuMaster menu = null;
        PlayerProfile_Interface profile = OpenProfile("Icons");
        UIIconMenuIconElement[] tiles = null;
        // Exactly two tiles are expected, one per unlocked icon, and the second tile's sprite must
        // be loaded before the names are compared.
        Assert.True(RunUntil(() => (menu = Object.FindObjectOfType<PlayerIconMenuMaster>()) != null
            && (tiles = menu.content.GetComponentsInChildren<UIIconMenuIconElement>()).Length == 2 && tiles[1].icon.GetComponent<Image>().sprite != null));
        string Shown(UIIconMenuIconElement e) => e.icon.GetComponent<Image>().sprite.name;
        Assert.Equal(new[] { "Profile_1_10", "Profile_1_30" }, tiles.Select(Shown));
        Assert.True(tiles[0].outline.activeSelf);

        tiles[1].GetComponent<Button>().onClick.Invoke();
        // Field 0 of UpdateProfile carries the icon name.
        Assert.True(ServerGets(PacketKind.UpdateProfile, "0&Profile_1_30"));
        Assert.Equal("Profile_1_30", Player.Icon);
        Assert.False(tiles[0].outline.activeSelf);
        Assert.True(tiles[1].outline.activeSelf);
        Assert.True(RunUntil(() => Menu.ProfileBox.ProfileImage.sprite.name == "Profile_1_30"));

        menu.swapThemeButton.onClick.Invoke();   // to the dark skin: the tiles and the box show the next variant
        // Field 1 carries the skin, with 0 for the dark one; after it, the same tile shows the
        // Profile_2 name for the Profile_1_30 icon chosen.
        Assert.True(ServerGets(PacketKind.UpdateProfile, "1&0"));
        Assert.False(Player.LightSkin);
        Assert.Equal("Profile_2_30", Shown(tiles[1]));
        Assert.True(RunUntil(() => Menu.ProfileBox.ProfileImage.sprite.name == "Profile_2_30"));

        Press(profile, "Close");  // closing destroys the tiles, which stop hearing skin changes
        Assert.True(RunUntil(() => profile == null));
        var events = Get<System.Collections.Generic.Dictionary<string, UnityEngine.Events.UnityAction>>(EventManager.instance, "events");
        // The indexer throws KeyNotFoundException if no updateSkin entry exists. A null delegate
        // is read as an empty list, so the check passes when nobody is listening.
        Assert.DoesNotContain(events["updateSkin"]?.GetInvocationList() ?? new Delegate[0], d => d.Target is UIIconMenuIconElement);
    }

    [Fact]
    public void TheTitleMenuShowsEachTitlesProgressFromTheServersStatsAndEquipsAFinishedOne()
    {
        OpenMenu(s =>
        {
            Player.Exp = 150;
            Player.Unlocks.Add("TITLES_PLAYER");  // only the first section is shown
            PlayerStatsRecord r = s.StatsOf(Player);
            (r.StandardGames, r.StandardGamesWon, r.TakeOverGames, r.TakeOverGamesWon) = (9, 3, 5, 2);
            r.SpellsUsed[0] = (3, 0); r.SpellsUsed[5] = (2, 1); r.SpellsUsed[4] = (0, 4);
            r.HeroSummoned[4] = (2, 3); r.HeroSummoned[1] = (1, 0);
            r.HeroUsed[2] = (4, 0);
            r.HeroFlipped[0] = (1, 2); r.HeroFlipped[1] = (0, 6);
            (r.StandardEnergy, r.TakeOverEnergy, r.StandardTrialsWon, r.StandardTrials, r.TakeOverTrialsWon, r.TakeOverTrials) = (10, 20, 3, 7, 1, 2);
        });
        Assert.True(RunUntil(() => Menu.PlayerStatistics.statsUpdated));
        PlayerStats stats = Menu.PlayerStatistics;
        Assert.Equal((10, 20, 3, 7, 1, 2), (stats.standardEnergy, stats.takeOverEnergy, stats.standardTrialsWon, stats.standardTrials, stats.takeOverTrialsWon, stats.takeOverTrials));
        Assert.Equal(5, stats.achievements.Single(t => t.titleID == 4).currentProgress);  // pushed on to Steam, whose stand-in keeps no stats

        OpenProfile("Titles");
        UI_Profile_Title_Menu menu = null;
        Assert.True(RunUntil(() => (menu = Object.FindObjectOfType<UI_Profile_Title_Menu>()) != null && Get<RectTransform>(menu, "sectionParent").childCount == 2));
        // Each unlock type's progress (titleID: progress): games, wins, spells, heroes summoned, used and flipped, by mode.
        int[] progress = { 1, 3, 14, 5, 3, 2, 10, 5, 4, 6, 4, 5, 9, 8 };
        foreach (Title_Data t in menu.sections.SelectMany(s => s.titles))
            Assert.True(progress[t.titleID - 1] == t.currentProgress, t.titleID + ": " + t.currentProgress);
        Transform section = Get<RectTransform>(menu, "sectionParent").GetChild(1);
        Assert.Equal("3/6", Get<CanvasGroup>(section.GetComponent<UI_Profile_Title_Button>(), "barParent").transform.GetChild(1).GetChild(0).GetComponent<TMP_Text>().text);

        section.GetComponent<Button>().onClick.Invoke();
        RectTransform list = Get<RectTransform>(menu, "listParent");
        // Opening the second section fills the list with seven title buttons.
        Assert.True(RunUntil(() => list.childCount == 7));
        string Shown(int i) => Get<TextMeshProUGUI>(list.GetChild(i).GetComponent<UI_Profile_Title_Achievement_Button>(), "buttonText").text;
        Assert.Equal("3/20", Shown(5));           // title 5: standard wins
        Assert.Contains("COMPLETE_TEXT", Shown(4));  // title 4: five wins

        list.GetChild(4).GetComponent<UI_Profile_Title_Achievement_Button>().OnPointerEnter(null);  // the player points at it and clicks
        list.GetChild(4).GetComponent<Button>().onClick.Invoke();
        // Field 3 carries the title id.
        Assert.True(ServerGets(PacketKind.UpdateProfile, "3&4"));
        Assert.Equal("4", Player.Title);
        Assert.Contains("EQUIPPED_TEXT", Shown(4));
        Assert.True(RunUntil(() => Menu.ProfileBox.Title.text.Contains("'4'")));
        list.GetChild(4).GetComponent<Button>().onClick.Invoke();  // the equipped title is not sent again
        Engine.RunFor(1);
        // Only one title packet stands after both clicks, which shows that the second click on the
        // equipped title sent nothing.
        Assert.Single(Server.Received, p => p.Type == PacketKind.UpdateProfile && p.Text.StartsWith("3&"));

        Get<Button>(menu, "returnButton").onClick.Invoke();  // back to the sections
        Engine.RunFor(1);
        CanvasGroup sections = Get<CanvasGroup>(menu, "sectionGroup"), titles = Get<CanvasGroup>(menu, "listGroup");
        // A second after the return button is pressed, the section group is fully visible and the
        // title list is hidden.
        Assert.Equal((1f, 0f), (sections.alpha, titles.alpha));
    }

    [Fact]
    public void TheLevelAndRankPanelsShowTheProgressToTheNextStep()
    {
        OpenMenu(s => { Player.Exp = 134; Player.Rank = 520; });  // level 2 spans 103..166: 31 of 63; rank 2 (500) to 2.5 (661)
        // As the trial home's ranking buttons open them.
        var level = Object.Instantiate(Prefab("UI_Level_Progress")).GetComponent<UI_Level_Progress>();
        var rank = Object.Instantiate(Prefab("UI_Rank_Progress")).GetComponent<UI_Rank_Progress>();
        Engine.RunFor(1.5f);
        Assert.Equal("Level 3", level.current_level.text);
        Assert.Equal("x100", level.rewardA.text);
        // Worked: 134 − 103 = 31 EXP of a 63 EXP step, so the 1669 wide bar is inset from the
        // right by 1669 × (1 − 31/63) ≈ 847.75.
        Assert.Equal(1669f - 31f / 63f * 1669f, level.barParent.GetComponent<RectTransform>().GetRight(), 2);
        Assert.Equal("Rank C", rank.current_rank.text);
        Assert.Equal("Rank C <sprite=23>", rank.rankA.text);
        // Worked: 520 − 500 = 20 of the 161 Elo between rank 2 and rank 2.5, so the inset is 1669
        // × (1 − 20/161) ≈ 1461.67, checked to one decimal.
        Assert.Equal(1669f - 20f / 161f * 1669f, rank.barParent.GetComponent<RectTransform>().GetRight(), 1);
        var rewards = rank.GetComponent<System_Rewards>();
        Assert.Equal("Rank SS", rewards.Get_Rank_String(10f));
        Assert.Equal("Rank SSS <sprite=28> 2", rewards.Get_Rank_String(16f, true));
        // GetEloRank(10) + 1 is the first Elo past rank 10, and the next rank from there is 11.
        Assert.Equal(11f, rewards.GetNextRank(System_Rewards.GetEloRank(10f) + 1));

        level.button_close.onClick.Invoke();
        // Unity's overloaded equality makes a destroyed component compare equal to null, so this
        // waits for the close to destroy the panel.
        Assert.True(RunUntil(() => level == null));
    }
}

// The level and rank steps: System_Rewards' rules.
public class LevelRankTests
{
    [Fact]
    public void LevelAndRankAtTheirEdges()
    {
        Assert.Equal(0, System_Rewards.Get_Level(0));
        Assert.Equal(1, System_Rewards.Get_Level(103));
        // 103 EXP is still level 1 and 104 is the first EXP of level 2, so a level is reached only
        // past its threshold.
        Assert.Equal(2, System_Rewards.Get_Level(104));
        // At exactly the threshold the percentage is 1, a full bar, not 0; one EXP later it is
        // 1/63 of the next step.
        Assert.Equal(1f, System_Rewards.Get_Level_Percentage(103));
        Assert.Equal(1f / 63f, System_Rewards.Get_Level_Percentage(104), 4);
        // 0 Elo gives 0.875 and 500 gives 1.875, while 501 gives 2, so ranks move in fractional
        // steps.
        Assert.Equal(0.875f, System_Rewards.GetRank(0));
        Assert.Equal(1.875f, System_Rewards.GetRank(500));   // a step is reached only past its Elo
        Assert.Equal(2f, System_Rewards.GetRank(501));
        // Round trip: one Elo past the value that GetEloRank gives for rank 10 lands on rank 10
        // itself.
        Assert.Equal(10f, System_Rewards.GetRank(System_Rewards.GetEloRank(10f) + 1));
    }
}
