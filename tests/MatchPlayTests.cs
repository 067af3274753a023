using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static MenuParts;

// A match as a player plays it: ann signs in, hosts a room from the trial home, adds bots and starts;
// the code loads the match scene, the selection stage runs, ann picks a side card, and the match runs
// on the scene's own joins: a standard room through its stages, a takeover room to its winner and
// the victory screen. (A standard match ends only when every player is dark at once; ann and the bots
// turn side on each trial they fail, so whether it ends rests on the bots' plays.)
public class MatchPlayTests : MenuTest
{
    UI_Lobby_Manager Lobby => Object.FindObjectOfType<UI_Lobby_Manager>();

    /// <summary>The trial home opened from the main screen, a private room of the mode hosted, the bots added and the room started.</summary>
    void HostAndStart(string mode = "standard", int botCount = 2)
    {
        OpenMenu(s => Player.Icon = "120003_105_004");   // a picture the lobby's player card shows
        Menu.Buttons["UI_Trial_Home"].onClick.Invoke();
        UI_Trial_Home home = null;
        Assert.True(RunUntil(() => (home = Object.FindObjectOfType<UI_Trial_Home>()) != null && Get<List<GameObject>>(home, "breadcrumbs") != null));
        Get<Button>(home, "home_" + mode + "_trial").onClick.Invoke();
        Click(Get<UI_Menu_Trial_Toggle>(home, mode + "_privacy_toggle"));   // a private room: it starts when its host presses start
        Get<Button>(home, mode + "_host").onClick.Invoke();
        Assert.True(RunUntil(() => Lobby != null && home == null));
        for (int bots = 1; bots <= botCount; bots++)
        {
            Assert.True(RunUntil(() => Get<List<PlayerInfo>>(Lobby, "players").Count == bots));   // the lobby shows everyone in the room so far
            Click(Lobby.transform.Find("Add Bot"));
            int members = bots + 1;
            Assert.True(RunUntil(() => { lock (Server.Sync) return Server.Rooms.Values.Single().Members.Count == members; }));
        }
        GameObject start = Get<GameObject>(Lobby, "startButton");
        Assert.True(RunUntil(() => start.GetComponent<CanvasGroup>().interactable));
        Click(start.transform);
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == MatchScene.Name && MatchScene.Current != null));
    }

    /// <summary>The match's timers made short (the idle player is passed quickly at each stage); then the side pick: the players'
    /// cards are dealt face down and ann picks one that is still face down, and the match goes on to its first trial.</summary>
    MatchScene PickASide(int players)
    {
        MatchScene m = MatchScene.Current;
        for (int i = 0; i < m.TimerLengths.definitions.Length; i++) m.TimerLengths.definitions[i].time = 2;
        UI_Trial_Identity_Select pick = null;
        Assert.True(RunUntil(() => (pick = Object.FindObjectOfType<UI_Trial_Identity_Select>()) != null && m.Selection.orderList.value.Count == players && pick.Cards.Count == players, 40));
        Assert.Equal(24, Resource_Master.objectCache.Count);   // every trial menu cached by the selection stage
        Engine.RunFor(1);
        pick.Cards.First(c => c.GetComponent<UI_Trial_Identity_Card>().GetActive()).GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => m.Core.CurrentGameState.value >= 2, 60));   // every side known, the deck drawn onto the mat, the first draw dealt
        return m;
    }

    [Fact]
    public void AHostedRoomWithTwoBotsPlaysItsStagesInTurnFromTheSidePick()
    {
        Engine.SeedRandom(3);
        HostAndStart();
        MatchScene m = PickASide(3);
        Assert.Contains(Server.Received, p => p.Type == PacketKind.UpdateGameInfo);
        Assert.Equal(3, Players.Count);

        var started = new List<int>();   // the states in the order the core goes through them
        var pressed = new List<int>();   // the states in which ann pressed the hand's end-turn button
        bool wasShown = false;
        Assert.True(RunUntil(() =>
        {
            int state = m.Core.CurrentGameState.value;
            if (started.Count == 0 || started.Last() != state) started.Add(state);
            // ann ends each trial and hero turn with the hand's end-turn button, once each time it is shown.
            Button skip = UI_Trial_Hand.me?.transform.GetChild(4).GetChild(0).GetComponent<Button>();
            bool shown = skip != null && skip.gameObject.activeInHierarchy && skip.enabled && skip.interactable && skip.transform.parent.GetComponent<CanvasGroup>().alpha > 0;
            if (shown && !wasShown && (state == 2 || state == 5)) { pressed.Add(state); skip.onClick.Invoke(); }
            wasShown = shown;
            // The bots' cards counted: a bot's card played on a trial went round to every client.
            return pressed.Contains(2) && pressed.Contains(5) && started.Count(s => s == 3) >= 2
                && Server.Received.Any(p => p.Type == PacketKind.ReceiveGameData && p.Text.StartsWith(m.Trial.trialCardDataLink.dataID + "$-"));
        }, 150));
        // The stages that wait on the players, in their order (a stage that ends within its frame is not seen).
        Assert.Equal(new[] { 3, 2, 5 }, started.SkipWhile(s => s != 3).Where(s => s == 3 || s == 2 || s == 5).Take(3));
    }

    static List<PlayerInfo> Players => System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame").value;

    [Fact]
    public void AHostedTakeoverRoomWithABotReachesItsTrialsWithEachSidesSealsOnTheBarAndEndsWithAWinnerOnTheVictoryScreen()
    {
        Engine.SeedRandom(3);
        HostAndStart("takeover", 1);
        MatchScene m = PickASide(2);
        Assert.True(RunUntil(() => m.Trial.trialActive, 30));   // the first trial is drawn
        var bar = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar).GetComponent<UI_Trial_Takeover_Bar>();
        int seals = m.Seals.maxSeals.value;
        Assert.True(seals > 0);
        Assert.Equal((seals, seals), (Get<int>(bar, "godHealth"), Get<int>(bar, "devilHealth")));
        Assert.Equal((seals, seals), (Get<GameObject>(bar, "GodDashParent").transform.childCount, Get<GameObject>(bar, "DevilDashParent").transform.childCount));
        Assert.True(RunUntil(() => m.Core.CurrentGameState.value == 12, 300));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.RecordGameEvent && p.Text.StartsWith("EOGROUNDS&"));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.RecordGameEvent && p.Text.StartsWith("FINISH&"));
        Assert.True(RunUntil(() => UI_Trial_Manager.me.menuObjects.ContainsKey(UI_Trial_Manager.Trial_Menus.UI_Trial_Victory)));
    }
}
