using System.Linq;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Around the match's end, in the match scene that MatchScene builds, signed in as "ann" to
/// the stand-in server on 127.0.0.N.</summary>
public class MatchEndTests : MatchTest
{
    Account ann;

    /// <summary>The boot scene signed in as ann by a stored token.</summary>
    void Online(System.Action<StandInServer> set = null)
    {
        StartServer(s => { ann = s.AddAccount("ann", "ann@example.com", "pw", "token-ann"); set?.Invoke(s); });
        var stored = ScriptableObject.CreateInstance<PlayerSaveObj>();
        stored.loginToken.value = "token-ann";
        stored.WriteFile();
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => Scene.Library.UI_PlayerSave.isLoggedIn));
    }

    MatchScene match;
    System_Scriptable_Data_Library Lib => System_Scriptable_Data_Library.instance;

    /// <summary>Ann (light) against a dark bot, in the match scene with its
    /// end-of-match parts: the victory screen, state 12 starting it, the replies of the match's end.</summary>
    void Match(int gameType, System.Action<StandInServer> set = null, bool bobHosts = false)
    {
        Online(set);
        Lib.Get_Int("Room_GameType").value = gameType;
        var players = new System.Collections.Generic.List<PlayerInfo> { Player(ann.Id, false), Player(-2, true, true) };
        players[0].player = true;
        if (bobHosts) players.Insert(0, Player(ann.Id + 1, false));   // another player, the match's host
        match = Load(ann.Id, !bobHosts, players.ToArray());
        Trial_Timer_System.me.timers = new System.Collections.Generic.Dictionary<string, Trial_Timer_System.countdownData>();
        // The sides on the server, as the host's selection stage sent them.
        lock (Server.Sync) Server.MatchRoomOf(Server.Connections.First(c => c.Account == ann)).Sides = "Dark&-2&Light&" + ann.Id;
    }

    static PlayerInfo Player(int id, bool dark, bool bot = false) => Player(id, dark, 0, bot);

    UI_Trial_Victory Shown => UI_Trial_Manager.me.menuObjects.TryGetValue(UI_Trial_Manager.Trial_Menus.UI_Trial_Victory, out GameObject v) ? v.GetComponent<UI_Trial_Victory>() : null;

    string[] Rewards() => MenuParts.Get<GameObject>(Shown, "rewardParent").transform.Cast<Transform>()
        .Select(r => r.GetChild(2).GetChild(0).GetComponent<TMP_Text>().text + r.GetChild(2).GetChild(1).GetComponent<TMP_Text>().text.Split('\'')[1]).ToArray();  // the amount, the label's key

    [Fact]
    public void AWonMatchEndsOnTheVictoryScreenWithTheRewardsCredited()
    {
        Match(0);
        PlayerSaveObj save = Lib.UI_PlayerSave;
        int coins = save.GetCoins(), exp = save.playerEXP.value, points = save.GetRewardPoints();
        for (int i = 0; i < 5; i++) Seal_Stage.me.flipSeal(true);   // the fifth seal: the light side wins
        Assert.True(RunUntil(() => Shown != null && Rewards().Length == 2, 30));
        // The screen shows and the save keeps what the server's rewards gave.
        (int Exp, int Rank, int Coins, int Points) server;
        lock (Server.Sync) server = (ann.Exp, ann.Rank, ann.Coins, ann.RewardPoints);
        Assert.Equal(new[] { "x" + (server.Coins - coins) + " VICTORY_REWARD_MONERA", "x" + (server.Points - points) + " VICTORY_REWARD_POINTS" }, Rewards());
        Assert.Equal((server.Coins, server.Exp, server.Rank, server.Points), (save.GetCoins(), save.playerEXP.value, save.playerRank.value, save.GetRewardPoints()));
        Assert.Equal("+" + (server.Exp - exp) + " EXP", MenuParts.Get<TMP_Text>(Shown, "text_rank_value").transform.GetChild(0).GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void TakeoverIsWonWhenOneSideHoldsEverySealAndTheLoserKeepsWithinTheCaps()
    {
        string day = System.DateTime.UtcNow.ToString("yyyy-MM-dd");
        Match(1, set: s => { ann.Rank = 100; s.Today[ann.Id] = (day, 480, 3); });   // coins and points near today's caps
        foreach (var menu in new[] { UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar, UI_Trial_Manager.Trial_Menus.UI_Trial_Turn_Title })
            UI_Trial_Manager.me.Open_Menu(menu);
        var bar = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar).GetComponent<UI_Trial_Takeover_Bar>();
        bar.Init(5, 5, true);
        Lib.Get_Int("PlayerRank").value = 100;
        Lib.Get_Int("TodaysRewardPoints").value = 3;
        Seal_Stage.me.lightHerosActivated.value = new System.Collections.Generic.List<int> { 0 };
        int coins = Lib.UI_PlayerSave.GetCoins();
        Int_Data light = ScriptableObject.CreateInstance<Int_Data>(), dark = ScriptableObject.CreateInstance<Int_Data>();
        light.runtimeValue = 0;
        dark.runtimeValue = 1;

        Seal_Stage.me.flipSeal(light);
        Seal_Stage.me.flipSeal(light);
        Assert.Equal((2, 7), (Seal_Stage.me.sealCount, MenuParts.Get<int>(bar, "godHealth")));
        for (int i = 0; i < 5; i++) Seal_Stage.me.flipSeal(dark);   // takes light's two back, then holds four of its own
        Assert.False(Seal_Stage.me.godSide);
        Assert.Equal((4, 2), (Seal_Stage.me.sealCount, MenuParts.Get<int>(bar, "godHealth")));
        Seal_Stage.me.flipSeal(dark);
        Assert.True(MenuParts.Get<bool>(bar, "gameWon"));           // the bar is dark's
        Assert.True(RunUntil(() => Shown != null && Rewards().Length == 2, 30));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.RecordGameEvent && p.Text == "FINISH&0&");
        (int Rank, int Coins) server;
        lock (Server.Sync) server = (ann.Rank, ann.Coins);
        Assert.Equal(new[] { "x" + (server.Coins - coins) + " VICTORY_REWARD_MONERA", "x0 VICTORY_REWARD_POINTS_CAP" }, Rewards());
        Assert.Equal(server.Rank, Lib.UI_PlayerSave.playerRank.value);
        Assert.Contains("VICTORY_RANK_DECREASING", MenuParts.Get<TMP_Text>(Shown, "text_rank_value").transform.GetChild(0).GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void AWinDuringTheHeroStageEndsItUnderTheVictoryScreenWhateverIsPressed()
    {
        Match(0);
        Players[0].EnergyLevel = 2;
        match.Core.CurrentGameState.value = 5;
        match.Heroes.startHeroStage();   // ann's side turn: the summon button and the end-turn button
        for (int i = 0; i < 5; i++) Seal_Stage.me.flipSeal(true);
        Assert.True(RunUntil(() => match.Core.CurrentGameState.value == 12, 30));

        ((GameObject)MatchScene.Get(Mat, "godSummonButton")).GetComponent<Button>().onClick.Invoke();
        var summon = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon).GetComponent<UI_Trial_Summon>();
        Engine.RunFor(1);
        summon.cards[(int)MatchScene.Get(summon, "SelectedCardID")].GetComponent<Button>().onClick.Invoke();
        UI_Trial_Hand.me.transform.GetChild(4).GetChild(0).GetComponent<Button>().onClick.Invoke();
        Engine.RunFor(3);
        Assert.Equal(12, match.Core.CurrentGameState.value);   // the stage did not end and move the core on
        Assert.Equal(2, Players[0].EnergyLevel);               // no energy taken
    }

    /// <summary>Ann's side wins; the victory screen is on show.</summary>
    UI_Trial_Victory Won()
    {
        Match(0);
        for (int i = 0; i < 5; i++) Seal_Stage.me.flipSeal(true);
        Assert.True(RunUntil(() => Shown != null, 30));
        return Shown;
    }

    MatchRoom Room { get { lock (Server.Sync) return Server.MatchRooms.Values.SingleOrDefault(); } }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ARematchStartsWhenEveryPlayerVotedInTime(bool anotherPlayerInTheRoom)
    {
        UI_Trial_Victory shown = Won();
        if (anotherPlayerInTheRoom) lock (Server.Sync) Room.Members.Add(ann.Id + 1);   // a player who does not vote
        shown.Click_Rematch();
        Assert.True(RunUntil(() => Victory_System.me.playersWantingRematch.value.Contains(ann.Id)));   // the server passed the vote on
        Assert.Equal(1f, MenuParts.Get<CanvasGroup>(shown.fetch_Victory_Player_Profile(ann.Id), "tick").alpha, 1);
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu_Secene", 40));   // the 20 s are up
        Assert.True(RunUntil(() => Server.Received.Exists(p => p.Type == PacketKind.Rematch && p.Text == ann.Id + "&")));
        Assert.Equal(0, Lib.Get_Int("MainMenuPanel").value);
        lock (Server.Sync) Assert.Equal(anotherPlayerInTheRoom, Room.Events.Count > 0);   // the match starts again only on every vote
    }

    [Fact]
    public void LeavingTheVictoryScreenLeavesTheRoomForTheMenu()
    {
        Won().Click_Leave();
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu_Secene"));
        Assert.Equal(3, Lib.Get_Int("MainMenuPanel").value);
        Assert.True(RunUntil(() => Room == null));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.PlayerLeftRoom);
    }

    [Fact]
    public void WhenTheHostAndThenTheBotDropTheHostMovesOnAndTheLastPlayerWins()
    {
        Match(0, bobHosts: true);
        int bob = ann.Id + 1, fired = 0;
        var gone = Object.FindObjectOfType<Disconection_System>();
        // Herclaus's ability is waiting on its chooser, bob.
        match.Core.CurrentGameState.value = 5;
        match.Heroes.herosActive = HeroProcessing.me.wait = true;
        HeroProcessing.me.currentHeroID.value = 2;
        match.King.kingId.value = bob;
        // The stage's timer, waiting on bob (ann is done).
        Trial_Timer_System.me.timers["HeroStage"] = new Trial_Timer_System.countdownData { action = () => fired++, waitForPlayers = new System.Collections.Generic.List<int> { bob, ann.Id }, playersDone = new System.Collections.Generic.List<int> { ann.Id } };
        Assert.True(RunUntil(() => Room != null));
        lock (Server.Sync) { Room.Members.Insert(0, bob); Room.Members.Add(-2); }   // the room as its host made it, with the bot

        Server.Drop(bob);
        Assert.True(RunUntil(() => gone.hostID.value == ann.Id));   // the next connected player hosts
        Assert.Equal(1, gone.amHost.value);
        Assert.True(Players[0].disconected);
        Assert.Equal(1, fired);
        Assert.True(Trial_Timer_System.me.timers["HeroStage"].done);
        Assert.Equal(ann.Id, match.King.kingId.value);              // the new host chooses, and finishes the step for bob
        Assert.True(RunUntil(() => Server.Received.Exists(p => p.Type == PacketKind.ReceiveGameData && p.Text == HeroProcessing.me.continueWebPoint.dataID + "$1")));

        UI_Trial_Player_Parent icons = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>();
        CanvasGroup Mark(int id, int child) => MenuParts.Get<GameObject>(icons.getPlayer(id), "profileImage").transform.parent.GetChild(child).GetComponent<CanvasGroup>();
        Server.TimingOut(-2, true);
        Assert.True(RunUntil(() => Mark(-2, 2).alpha == 1));        // the bot may be gone
        Server.Drop(-2);
        Assert.True(RunUntil(() => Server.Received.Exists(p => p.Type == PacketKind.RecordGameEvent && p.Text == "FINISH&1&")));   // ann is the last: light wins
        Assert.True(RunUntil(() => Shown != null, 30));
    }

    [Fact]
    public void RewardScaleLevelsFromTheFirstExp()
    {
        // The harsher penalty of each pair applies at its own bound.
        Assert.Equal(0.5f, System_Rewards.Get_Match_Reward_Scale(3, 3, 3, false));
        Assert.Equal(0.3f, System_Rewards.Get_Match_Reward_Scale(2, 3, 3, false));
        Assert.Equal(0.3f, System_Rewards.Get_Match_Reward_Scale(6, 1, 5, false));
        Assert.Equal(0.5f, System_Rewards.Get_Match_Reward_Scale(6, 5, 2, false));
        Assert.Equal(0.3f, System_Rewards.Get_Match_Reward_Scale(6, 5, 1, false));
        // Up to 45 EXP is level 0, filled in proportion; 46 starts level 1.
        Assert.Equal(0, System_Rewards.Get_Level(1));
        Assert.Equal(1f / 45f, System_Rewards.Get_Level_Percentage(1), 4);
        Assert.Equal(0, System_Rewards.Get_Level(45));
        Assert.Equal(1f, System_Rewards.Get_Level_Percentage(45));
        Assert.Equal(1, System_Rewards.Get_Level(46));
    }

    [Fact]
    public void PauseResumesOrLeavesTheMatch()
    {
        Match(0);
        var pauseButton = match.PauseButton;
        UI_Trial_Pause Open()
        {
            pauseButton.GetComponent<Button>().onClick.Invoke();
            Assert.True(RunUntil(() => Object.FindObjectOfType<UI_Trial_Pause>() != null));
            Engine.RunFor(0.5f);
            return Object.FindObjectOfType<UI_Trial_Pause>();
        }
        UI_Trial_Pause shown = Open();
        Assert.Equal(1f, shown.GetComponent<CanvasGroup>().alpha);
        MenuParts.Click(MenuParts.Get<Button>(shown, "closeMenu"));
        Engine.RunFor(0.5f);
        Assert.True(shown == null);

        MenuParts.Click(MenuParts.Get<Button>(Open(), "exitScene"));
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu_Secene"));
        Assert.Equal(3, Scene.Library.Get_Int("MainMenuPanel").value);
        Assert.Contains(Server.Received, p => p.Type == PacketKind.PlayerLeftRoom);
    }
}
