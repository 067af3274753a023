using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;


/// <summary>A test on the match scene that MatchScene builds when Trial_Scene loads: its players, and the scene loaded with its screens started.</summary>
public abstract class MatchTest : ServerTest
{
    protected static PlayerInfo Player(int id, bool dark, int energy, bool bot = false) =>
        new PlayerInfo(id.ToString(), "P" + id) { Icon = "Profile_1_1", _Dark_DO_NOT_USE = dark, EnergyLevel = energy, bot = bot };

    protected static List<PlayerInfo> Players => System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame").value;

    /// <summary>The boot scene against the stand-in server, then the match loaded for the players (the first of them this client and the host).</summary>
    protected MatchScene Start(params PlayerInfo[] players)
    {
        StartServer();
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null || BootScene.ShownNotice() != null));
        return Load(int.Parse(players[0].id), true, players);
    }

    /// <summary>The room as the menu leaves it (its players, this client's id, whether it hosts), then
    /// Trial_Scene loaded as the code loads it, its screens cached and the match's first screens open.</summary>
    protected MatchScene Load(int myId, bool host, params PlayerInfo[] players)
    {
        var lib = System_Scriptable_Data_Library.instance;
        lib.Get_Player_List("PlayersInGame").value = players.ToList();
        lib.Get_Int("DataBaseId").value = myId;
        lib.Get_Int("Player_Host").value = host ? 1 : 0;
        SceneWiring.Asset<Int_Data>("hostId").runtimeValue = int.Parse(players[0].id);
        SceneWiring.Asset<IntList_data>("outputList").runtimeValue = players.Select(p => int.Parse(p.id)).ToList();
        UnityEngine.SceneManagement.SceneManager.LoadScene(MatchScene.Name);
        Engine.Step();
        MatchScene match = MatchScene.Current;
        // The side pick waits on this player, who does not pick: the sides stay as given.
        match.TimerLengths.definitions[System.Array.FindIndex(match.TimerLengths.definitions, d => d.key == "IdentityStage")].time = 100000;
        // The other players' clients load in as well: what each sends in the selection stage, passed on by the server.
        Selection_Stage st = match.Selection;
        string skins = string.Concat(Enumerable.Repeat("$0", System.Enum.GetValues(typeof(MainMenuHeroScoll.Heroes)).Length));
        foreach (int id in players.Where(p => !p.bot).Select(p => int.Parse(p.id)).Where(id => id != myId))
            foreach (string text in new[] { st.playerLoadIn.dataID + "$" + id, st.skinPoint.dataID + "$" + id + skins, st.waitDonePoint.dataID + "$" + id, st.cachePoint.dataID.ToString(), st.vitialUI.dataID.ToString() })
                Server.SendToAll(PacketKind.ReceiveGameData, text);
        // The selection stage: the players load in, the trial's screens are cached, the side pick opens.
        Assert.True(RunUntil(() => match.Core.CurrentGameState.value == 1 && UI_Trial_Manager.me.menuObjects.ContainsKey(UI_Trial_Manager.Trial_Menus.UI_Identity_Cards)));
        UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand);
        Assert.True(RunUntil(() => UI_Trial_Manager.me.menuObjects.ContainsKey(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand)));
        Engine.Step();   // the screens start
        Players_To_UI.me.startPlayers();
        Hand_To_UI.me.getHand();   // as the side pick's end does
        return match;
    }

    protected static UI_Trial_Mat Mat => UI_Trial_Manager.me.Open_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>();
}

public class MatchTests : MatchTest
{

    [Fact]
    public void ASummonTakesTheCostFromThePlayersAndIsRefusedWhenEnergyIsShort()
    {
        MatchScene m = Start(Player(1, false, 0), Player(2, false, 0));
        var lib = System_Scriptable_Data_Library.instance;
        int cost = lib.Get_Int("heroCost").value, makari = (int)MainMenuHeroScoll.Heroes.base_makari;
        Players[0].EnergyLevel = cost - 1;

        // The local player clicks the hero's summon card with all of it (UI_Trial_Summon_Card reports SummonID and SummonEvent).
        lib.Get_Int("SummonID").value = makari;
        for (int i = 0; i < cost - 1; i++) lib.Get_Event_Data("SummonEvent").value.Invoke();
        Assert.True(RunUntil(() => Players[0].EnergyLevel == 0));
        Assert.Null(m.Heroes.getMatHero(makari));   // one short of the cost: not summoned yet
        m.Heroes.BuyHero(2, makari);                // no energy: refused
        m.Heroes.BuyHero(1, makari);                // none left: refused
        Engine.RunFor(1);
        Assert.Null(m.Heroes.getMatHero(makari));
        Assert.Equal(cost - 1, m.Heroes.herosEnergyTracker[makari]);

        Players[1].EnergyLevel = 1;
        m.Heroes.BuyHero(2, makari);
        Assert.True(RunUntil(() => m.Heroes.getMatHero(makari) != null));
        Assert.Contains(makari, m.Heroes.lightHeros.value);
        Assert.False(m.Heroes.herosEnergyTracker.ContainsKey(makari));
    }

    [Fact]
    public void TheHeroStageRunsTheBotsAndItsTimerPassesTheIdlePlayer()
    {
        Engine.SeedRandom(7);   // the bot's choices from a fixed seed: its first move puts energy on a hero
        MatchScene m = Start(Player(1, false, 2), Player(-2, true, 0, bot: true));
        Players[1].EnergyLevel = System_Scriptable_Data_Library.instance.Get_Int("heroCost").value;   // a hero's cost
        Players[1].heroPower = 2;   // the room's second bot
        m.Core.CurrentGameState.value = 5;

        int i = System.Array.FindIndex(m.TimerLengths.definitions, d => d.key == "HeroStage");
        m.TimerLengths.definitions[i].time = 6;
        m.Heroes.startHeroStage();
        Engine.RunFor(4);
        Assert.Equal(1, m.Heroes.turnOrderInt.value);   // the light side's player has not moved
        Assert.True(RunUntil(() => m.Core.CurrentGameState.value != 5));   // the timer passes them; then the bot's side plays and the stage ends
        Assert.Equal(2, m.Heroes.turnOrderInt.value);
        Assert.Equal(new[] { -2 }, m.Heroes.readyToEnd.value);  // the bot's side played and was ready
        Assert.Equal(2, Players[0].EnergyLevel);
        Assert.Single(m.Heroes.darkHeros.value);                // the bot put all its energy on one hero and summoned it
        Assert.Equal(0, Players[1].EnergyLevel);
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text.EndsWith("$HeroStage|1"));
    }

    [Fact]
    public void TheKingIsDrawnOnTheHostFromTheHerosSideAndTakenWhenItComesBack()
    {
        MatchScene m = Start(Player(1, false, 0), Player(2, true, 0), Player(3, true, 0));
        int dark = (int)MainMenuHeroScoll.Heroes.base_mukaki, light = (int)MainMenuHeroScoll.Heroes.base_makari;
        m.Heroes.darkHeros.value.Add(dark);
        m.King.kingId.value = -1;

        m.King.syncKing(dark);
        Assert.Equal(-1, m.King.kingId.value);                 // taken only when the server passes it back
        Assert.True(RunUntil(() => m.King.kingId.value != -1));
        int first = m.King.kingId.value;
        Assert.Contains(first, new[] { 2, 3 });
        Assert.Equal(2, m.King.playerKingTurns[first]);        // a king's next chance is halved
        Assert.Equal(1, m.King.playerKingTurns[5 - first]);

        m.King.syncKing(light);
        Assert.True(RunUntil(() => m.King.kingId.value == 1));  // the light side's only player
    }

    [Fact]
    public void TheHostShufflesTheDeckAndEveryClientTakesItsOrder()
    {
        MatchScene m = Start(Player(1, false, 0), Player(-2, true, 0, bot: true));
        List<int> shuffled = new List<int>(m.Deck.deckOrder.value);
        Assert.Equal(80, m.Deck.cardDeck.value.Count);
        Assert.Equal(Enumerable.Range(0, 80), shuffled.OrderBy(i => i));
        Assert.NotEqual(Enumerable.Range(0, 80), shuffled);
        Assert.True(RunUntil(() => Server.Received.Any(p => p.Type == PacketKind.ReceiveGameData && p.Text.StartsWith(m.Deck.deck.dataID + "$"))));
        string sent = Server.Received.First(p => p.Type == PacketKind.ReceiveGameData && p.Text.StartsWith(m.Deck.deck.dataID + "$")).Text;
        Assert.Equal(m.Deck.deck.dataID + "$" + string.Join("$", shuffled), sent);

        // A client holding no order takes the host's from what the server passes on.
        m.Deck.deckOrder.value = new List<int>();
        m.Web.processData(sent);
        Assert.Equal(shuffled, m.Deck.deckOrder.value);
    }

    [Fact]
    public void AStepListGivenAsInputRunsOnTheScenesSystemsByTheirIds()
    {
        Start(Player(1, false, 0), Player(-2, true, 0, bot: true));
        Seal_Stage.me.flipSeal(true);
        Seal_Stage.me.flipSeal(true);
        // A step that no hero's list names: close a seal (system 3, the seals), for hero 0.
        var steps = new List<method_Call> { new method_Call { methodName = "closeSeal", id = 3, parameters = new List<ScriptableObject> { ScriptableObject.CreateInstance<Int_Data>() } } };
        HeroProcessing.me.processingStep = 0;
        HeroProcessing.me.process_Hero_Method_List(steps);
        Assert.Equal(1, Seal_Stage.me.sealCount);
    }

    [Fact]
    public void TheMatchDealsTheDeckThePlayerEquipped()
    {
        StartServer();
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null || BootScene.ShownNotice() != null));
        // The player's save: slot 1 equipped, a deck of 40 Aries energy cards (61) and 40 Aries spells E (25).
        var lib = System_Scriptable_Data_Library.instance;
        lib.Get_Int_List("deckSave").value = new[] { 0, 11, -1, 1 }.Concat(Enumerable.Repeat(61, 40)).Concat(Enumerable.Repeat(25, 40)).Append(-1).ToList();
        lib.Get_Int("CurrentDeckSlot").value = 1;
        MatchScene m = Load(1, true, Player(1, false, 0), Player(-2, true, 0, bot: true));
        Assert.Equal(80, m.Deck.cardDeck.value.Count);
        Assert.Equal(40, m.Deck.cardDeck.value.Count(c => c.CardType == 5 && c.CardSuit == 1 && c.SpellType == 1));
        Assert.Equal(40, m.Deck.cardDeck.value.Count(c => c.CardType == 6 && c.CardSuit == 1 && c.SpellType == 5));
        Assert.Equal(Enumerable.Range(0, 80), m.Deck.deckOrder.value.OrderBy(i => i));
    }

    [Fact]
    public void AHerosAbilityRunsWhenItsSideIsDoneAndUnspentSummonEnergyGoesBack()
    {
        MatchScene m = Start(Player(1, false, 0), Player(2, false, 1));
        var lib = System_Scriptable_Data_Library.instance;
        int cost = lib.Get_Int("heroCost").value;
        Players[0].EnergyLevel = cost + 1;
        int makari = (int)MainMenuHeroScoll.Heroes.base_makari, herclaus = (int)MainMenuHeroScoll.Heroes.base_herclaus;
        var started = new List<int>();
        HeroProcessing.me.currentHeroID.value = -1;
        m.Heroes.startHeroStage();
        for (int i = 0; i < cost; i++) m.Heroes.BuyHero(1, makari);
        m.Heroes.BuyHero(2, herclaus);
        Assert.True(RunUntil(() => m.Heroes.getMatHero(makari) != null && Players[1].EnergyLevel == 0));

        lib.Get_Int("MatHeroClickedID").value = makari;
        lib.Get_Event_Data("MatHeroClickedEvent").value.Invoke();   // a click on the mat hero gives it energy
        Assert.True(RunUntil(() => m.Heroes.getMatHero(makari).energy == cost + 1));
        lib.Get_Event_Data("UnityLongEvent").value.Invoke();        // a long tap turns its ability on
        Assert.True(RunUntil(() => m.Heroes.lightActiveHeros.value.Contains(makari)));

        Engine.RunFor(1.5f);                                          // the end-turn button shows
        UI_Trial_Hand.me.transform.GetChild(4).GetChild(0).GetComponent<Button>().onClick.Invoke();   // the player ends the side's turn
        Assert.True(RunUntil(() => m.Heroes.readyToEnd.value.Contains(1), 2));                        // well before the stage's timer
        m.Heroes.sendReady(2);
        Assert.True(RunUntil(() => !m.Heroes.herosActive));
        Assert.Equal(makari, HeroProcessing.me.currentHeroID.value);  // the ability ran through HeroProcessing
        Assert.Empty(m.Heroes.lightActiveHeros.value);
        Assert.Equal(1, Players[1].EnergyLevel);                    // herclaus was not summoned: its energy is back
        Assert.Equal(0, Players[0].EnergyLevel);
        Assert.Equal((1, true), (Seal_Stage.me.sealCount, Seal_Stage.me.godSide));   // makari's step: one seal for light
    }

    [Fact]
    public void ALightPlayerWhoFailsTheTrialWithNoEnergyTurnsDarkAndTheLastOneGivesDarkTheWin()
    {
        MatchScene m = Start(Player(1, true, 2), Player(-2, false, 0, bot: true), Player(-3, false, 1, bot: true));
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();
        m.Core.CurrentGameState.value = 2;
        m.Trial.participatingList.value = new List<int> { -2, -3 };   // both light bots were in the trial; neither passed it
        m.Trial.playersPassed();
        Assert.True(Players[1]._Dark_DO_NOT_USE);                      // no energy left: to the dark side
        Assert.False(Players[2]._Dark_DO_NOT_USE);                     // paid with its energy
        Assert.Equal(0, Players[2].EnergyLevel);

        m.Trial.participatingList.value = new List<int> { -3 };
        m.Trial.playersPassed();
        Assert.True(Players[2]._Dark_DO_NOT_USE);
        Assert.True(RunUntil(() => m.Core.CurrentGameState.value == 12));  // no light player left: dark wins, the match ends
        Assert.Contains(Server.Received, p => p.Type == PacketKind.RecordGameEvent && p.Text == "FINISH&0&");
    }

    [Fact]
    public void ATrialEndsOnceTheLocalPlayerAndTheBotHaveBothPassed()
    {
        MatchScene m = Start(Player(1, false, 1), Player(-2, true, 1, bot: true));
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();
        m.Core.CurrentGameState.value = 2;
        m.Trial.trialActive = true;
        m.Trial.participatingList.value = new List<int> { 1, -2 };
        var done = (IntList_Reference)MatchScene.Get(m.Trial, "playersDone");

        m.Trial.passTurn();                          // the player's end-turn button
        Assert.True(RunUntil(() => done.value.Contains(1)));
        Assert.True(m.Trial.trialActive);
        m.Trial.BotPassTurn(-2);
        Assert.True(RunUntil(() => !m.Trial.trialActive));   // the trial is done
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text == m.Trial.doneNet.dataID + "$1");
    }

    /// <summary>The first draw dealt: the local player and a bot hold five cards each, the mulligan open.</summary>
    MatchScene Deal()
    {
        MatchScene m = Start(Player(1, false, 2), Player(-2, true, 2, bot: true));
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();   // as the side pick's timer leaves them
        m.Core.changeState(3);
        Assert.True(RunUntil(() => m.Core.CurrentGameState.value == 10 && m.Deck.clientsHand.value.Count == 5 && m.Deck.cardCount.value == 10));
        return m;
    }

    /// <summary>The player picks the cards to redraw and presses the hand's done button; the redraws are dealt.</summary>
    void Redraw(MatchScene m, params int[] cards)
    {
        var mulligan = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mulligan).GetComponent<UI_Trial_Mulligan>();
        ((List<int>)MatchScene.Get(mulligan, "redrawList")).AddRange(cards);
        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand).transform.GetChild(4).GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => m.Core.CurrentGameState.value == 2, 40));  // the bot's pick comes in; the host deals the redraws
        Assert.Equal(5, m.Deck.clientsHand.value.Count);
    }

    [Fact]
    public void TheFirstDrawDealsEveryPlayerAndTheMulliganRedrawsTheCardsPicked()
    {
        MatchScene m = Deal();
        List<int> hand = new List<int>(m.Deck.clientsHand.value);
        Redraw(m, hand[0]);   // the player picks the first card to redraw
        Assert.DoesNotContain(hand[0], m.Deck.clientsHand.value);
    }

    [Fact]
    public void TwoCopiesOfACardPickedForTheMulliganAreTheOnesRedrawn()
    {
        MatchScene m = Deal();
        List<int> hand = m.Deck.clientsHand.value;
        hand[2] = hand[0];                                  // the hand holds two copies of its first card
        hand[1] = hand[0] == 41 ? 42 : 41;                  // and another card between them
        List<int> kept = new List<int> { hand[1], hand[3], hand[4] };
        Redraw(m, hand[0], hand[0]);                        // both copies picked
        Assert.Equal(kept, m.Deck.clientsHand.value.Take(3));
    }

    /// <summary>The trial card drawn and the trial started, as the trial state does.</summary>
    static void StartTrial(MatchScene m)
    {
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();
        m.Core.CurrentGameState.value = 2;
        m.Trial.allIn();
        m.Trial.DrawTrial();
        Assert.True(RunUntil(() => m.Trial.trialActive));
    }

    [Fact]
    public void ACardPlayedFromTheHandLeavesItAndComesBackPlayedForEveryone()
    {
        MatchScene m = Start(Player(1, false, 1), Player(-2, true, 1, bot: true));
        StartTrial(m);
        int suit = Trial_To_UI.me.trialCards.value[0].CardSuit;
        int card = m.Deck.cardDeck.value.FindIndex(c => c.CardType == (int)TypeOfCards.Energy && c.CardSuit == suit);
        m.Deck.clientsHand.value.Add(card);
        Hand_To_UI.me.checkHandCards();
        Engine.Step();
        Trial_To_UI.me.updateTrialPlayerClicks();   // the trial's rules: a card of the trial's element is playable

        UI_Trial_Hand hand = UI_Trial_Hand.me;
        hand.cards[0].cardInHand.GetComponent<Button>().onClick.Invoke();
        Assert.Empty(hand.cards);
        Assert.DoesNotContain(card, m.Deck.clientsHand.value);
        Assert.True(RunUntil(() => m.Trial.submitedList.value.Contains(card)));   // back from the server: played
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text == m.Trial.trialCardDataLink.dataID + "$1$" + card);
        Assert.Contains(1, ((IntList_Reference)MatchScene.Get(m.Trial, "passList")).value);   // the element card passes the trial
        Assert.Equal(2, Players[0].EnergyLevel);
        Assert.Equal(1, Players[0].cardsPlayed);
    }
    [Fact]
    public void ThePlayerPassesWithTheEndTurnButtonAndTheOthersSeeItWhenItComesBack()
    {
        MatchScene m = Start(Player(1, false, 1), Player(2, true, 1));
        StartTrial(m);
        var done = (IntList_Reference)MatchScene.Get(m.Trial, "playersDone");
        var icon = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Players).GetComponent<UI_Trial_Player_Parent>().getPlayer(1);

        UI_Trial_Hand.me.transform.GetChild(4).GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.Empty(done.value);                                     // taken only when it comes back
        Assert.True(RunUntil(() => done.value.Contains(1) && (bool)MatchScene.Get(icon, "isCancel")));
        Assert.True(m.Trial.trialActive);                             // player 2 has not passed
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text == m.Trial.doneNet.dataID + "$1");
    }
    [Fact]
    public void ThePlayerSummonsAHeroThroughTheSummonButtonAndScreen()
    {
        MatchScene m = Start(Player(1, false, 0), Player(-2, true, 0, bot: true));
        int cost = System_Scriptable_Data_Library.instance.Get_Int("heroCost").value;
        Players[0].EnergyLevel = cost;
        UI_Trial_Mat mat = Mat;
        Button button = ((GameObject)MatchScene.Get(mat, "godSummonButton")).GetComponent<Button>();
        m.Heroes.startHeroStage();
        Assert.True(button.enabled);                                     // the light player's turn

        button.onClick.Invoke();
        var summon = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon).GetComponent<UI_Trial_Summon>();
        Assert.True(summon.menuVisible);
        int hero = (int)MatchScene.Get(summon, "SelectedCardID");       // the middle card
        Engine.RunFor(1);                                                // its click lock
        for (int i = 0; i < cost; i++) summon.cards[hero].GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => m.Heroes.getMatHero(hero) != null));
        Assert.Contains(hero, m.Heroes.lightHeros.value);
        Assert.DoesNotContain((MainMenuHeroScoll.Heroes)hero, mat.Get_Unsummoned_Heroes());   // no longer offered
        Assert.Equal(0, Players[0].EnergyLevel);
        Assert.Equal(cost, Server.Received.Count(p => p.Type == PacketKind.ReceiveGameData && p.Text == m.Heroes.summonWebPoint.dataID + "$1$" + hero));
        // The summoned hero's card on the mat: its art and frame set, once the energy's trails have run.
        Transform card = m.Heroes.getMatHero(hero).transform;
        Assert.True(RunUntil(() => card.GetChild(0).GetComponent<Image>().sprite != null && card.GetChild(1).GetComponent<Image>().sprite != null, 5));
        Engine.RunFor(1);
        Assert.Empty(Engine.Exceptions);   // the tooltip, the trails and the card as the code reads them
    }
    [Fact]
    public void TheKingHandsOutTheCollectedCardsAsEnergyByPickingPlayers()
    {
        MatchScene m = Start(Player(1, false, 0), Player(2, false, 0), Player(-3, true, 0, bot: true));
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();
        m.King.kingId.value = 1;
        Trial_To_UI ui = Trial_To_UI.me;
        ui.submitedCards.value = new List<int> { 0, 1, 2 };               // three cards collected by the ability
        ui.playersToDistrabute.value = new List<int> { 1, 2 };
        ui.hand_out_cards_as_Energy(ScriptableObject.CreateInstance<Int_Data>());   // the ability's step
        Assert.True(HeroProcessing.me.wait);
        Engine.Step();                                                      // the screen starts

        var pick = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick).GetComponent<UI_Trial_Pick>();
        Button player2 = pick.transform.GetComponentsInChildren<UI_Trial_Distribute_Cards_Button>().Single(b => (int)MatchScene.Get(b, "PlayerID") == 2).GetComponent<Button>();
        Button player1 = pick.transform.GetComponentsInChildren<UI_Trial_Distribute_Cards_Button>().Single(b => (int)MatchScene.Get(b, "PlayerID") == 1).GetComponent<Button>();
        player2.onClick.Invoke();
        player2.onClick.Invoke();
        player1.onClick.Invoke();                                           // the last pick closes the screen
        Assert.True(RunUntil(() => !HeroProcessing.me.wait));             // the screen closed and the ability goes on
        Assert.Null(UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick));
        Assert.Equal(new[] { 1, 2, 0 }, Players.Select(p => p.EnergyLevel));
        Assert.Equal(2, Server.Received.Count(p => p.Type == PacketKind.ReceiveGameData && p.Text.EndsWith("$1$2$1$1")));   // sent to every client
    }
    [Fact]
    public void TheKingHandsOutTheCollectedCardsToThePlayersHePicks()
    {
        MatchScene m = Start(Player(1, false, 0), Player(2, false, 0), Player(-3, true, 0, bot: true));
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();
        m.King.kingId.value = 1;
        Trial_To_UI ui = Trial_To_UI.me;
        ui.submitedCards.value = new List<int> { 10, 11 };                  // two cards collected by the ability
        ui.playersToDistrabute.value = new List<int> { 1, 2 };
        ui.hand_out_cards(false);                                           // the ability's step
        Engine.Step();                                                      // the screen starts

        var buttons = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Distribute_Card).GetComponentsInChildren<UI_Trial_Distribute_Cards_Button>();
        buttons.Single(b => (int)MatchScene.Get(b, "PlayerID") == 2).GetComponent<Button>().onClick.Invoke();
        buttons.Single(b => (int)MatchScene.Get(b, "PlayerID") == 1).GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => !HeroProcessing.me.wait && m.Deck.clientsHand.value.Contains(11)));   // given when it comes back; then the ability goes on
        Assert.Equal(new[] { 11 }, m.Deck.clientsHand.value);
        Assert.Equal(new[] { 1, 1, 0 }, Players.Select(p => p.cardCount));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text == ui.cardGivePoint.dataID + "$2$10$-1");
    }
    [Fact]
    public void ThePlayerPicksTheHeroASpellTargetsOnThePickScreen()
    {
        MatchScene m = Start(Player(1, false, 1), Player(-2, true, 0, bot: true));
        var mukaki = MainMenuHeroScoll.Heroes.base_mukaki;
        Mat.Add_Hero(mukaki, false, 0, Players[1]);
        m.Heroes.getMatHero((int)mukaki).Set_Energy(2);
        ((IntList_Reference)MatchScene.Get(m.Trial, "darkHeros")).value.Add((int)mukaki);
        m.Trial.trialActive = true;
        m.Trial.myPlayerInfo = m.Trial.getMyPlayerData();
        int spellC = m.Deck.cardDeck.value.FindIndex(c => c.CardType == 6 && c.SpellType == 3);
        m.Trial.spellC(new[] { 1, spellC });                              // the player's spell C, back from the server: pick a target
        Engine.Step();                                                      // the screen starts

        var buttons = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick).GetComponentsInChildren<UI_Trial_Distribute_Cards_Button>();
        Assert.Single(buttons, b => b.GetActive());                         // the bot has no energy: only the hero
        buttons.Single(b => b.GetActive()).GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => m.Heroes.getMatHero((int)mukaki).energy == 1 && UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick) == null));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text == m.Heroes.energyWebPoint.dataID + "$-1$0$-1");
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ReceiveGameData && p.Text == m.Trial.popupWebpoint.dataID + "$LOG_SPELL_C/spell/P1/base_mukaki");   // the log line every player sees
    }
}
