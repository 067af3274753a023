using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>The trial stage's rules: what each spell does, and which side a trial's failures give the match to.</summary>
public class TrialRulesTests : MatchTest
{
    /// <summary>The match scene with the trial's screens open too.</summary>
    MatchScene StartTrialScreens(params PlayerInfo[] players)
    {
        MatchScene m = Start(players);
        var menus = new[] { UI_Trial_Manager.Trial_Menus.UI_Trial_Trial, UI_Trial_Manager.Trial_Menus.UI_Trial_Turn_Title, UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar, UI_Trial_Manager.Trial_Menus.UI_Trial_AbilityNotice, UI_Trial_Manager.Trial_Menus.UI_Trial_Spell_Notice };
        foreach (var menu in menus) UI_Trial_Manager.me.Open_Menu(menu);
        Assert.True(RunUntil(() => menus.All(menu => UI_Trial_Manager.me.menuObjects.ContainsKey(menu))));
        Engine.Step();
        UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar).GetComponent<UI_Trial_Takeover_Bar>().Init(2, 2, true);
        Trial_Timer_System.me.timers = new Dictionary<string, Trial_Timer_System.countdownData>();
        m.Core.CurrentGameState.value = 2;
        return m;
    }

    /// <summary>The trial stage starts: every player takes part in a trial drawn as a Taurus energy card.</summary>
    MatchScene Trial(params PlayerInfo[] players)
    {
        MatchScene m = StartTrialScreens(players);
        m.Deck.extraCards.value.Add(40);                 // the trial card drawn: a Taurus energy card
        m.Trial.allIn();
        m.Trial.DrawTrial();
        Assert.True(RunUntil(() => m.Trial.trialActive));
        return m;
    }

    static List<CardData> TrialCards(MatchScene m) => ((CardList_Reference)MatchScene.Get(m.Trial, "trialCards")).value;

    /// <summary>The local player plays a card from the hand, as the hand screen reports it.</summary>
    static void Play(MatchScene m, int card)
    {
        m.Trial.submitedCard.value = card;
        m.Trial.processTrialCard();
    }

    [Theory]
    [InlineData(0, new[] { 0 })]        // spell A: the spell's card replaces the trial card
    [InlineData(2, new[] { 40, 2 })]    // spell B: it joins the trial card
    public void SpellsAAndBChangeTheTrialCardAndHandBackTheCardsPlayedOnIt(int spell, int[] trial)
    {
        MatchScene m = Trial(Player(1, false, 1), Player(2, true, 1));
        foreach (int card in new[] { 42, spell }) m.Deck.CardDrawDiscard(1, card, true);
        Play(m, 42);                                     // a Taurus energy card on the Taurus trial: one energy
        Assert.True(RunUntil(() => Players[0].EnergyLevel == 2));
        Assert.DoesNotContain(42, m.Deck.clientsHand.value);

        Play(m, spell);
        Assert.True(RunUntil(() => TrialCards(m).Count == trial.Length && TrialCards(m).Last() == m.Deck.cardDeck.value[spell]));
        Assert.Equal(trial.Select(i => m.Deck.cardDeck.value[i]), TrialCards(m));
        Assert.True(RunUntil(() => m.Deck.clientsHand.value.Contains(42)));   // the card played goes back to the hand
        Assert.Equal(1, Players[0].EnergyLevel);                           // and its energy is taken back
        Assert.Empty(m.Trial.submitedList.value);
        Assert.True(RunUntil(() => Server.Received.Any(p => p.Type == PacketKind.RecordGameEvent && p.Text == "SPELLCAST&1&" + (spell / 2 + 1))));
        var notice = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Spell_Notice).GetComponent<UI_Trial_Spell_Notice>();
        Assert.Equal("P1", ((PlayerInfo)MatchScene.Get(notice, "currentPlayer")).name);   // the notice showed the spell and found the local player, its caster
        Assert.True(RunUntil(() => !m.Trial.spellProcessing));   // the spell resolved: the queue is free
    }

    [Theory]
    [InlineData(4, 0, 1, 0, false)]     // spell C: the dark bot takes one energy from the light player
    [InlineData(6, 1, 1, 1, false)]     // spell D: a player of the bot's side (itself) draws a card
    [InlineData(8, 1, 2, 0, true)]      // spell E: the bot gains one energy and has passed the trial
    public void ABotsSpellCDOrEActsOnTheTrial(int spell, int lightEnergy, int botEnergy, int botCards, bool botPassed)
    {
        MatchScene m = Trial(Player(1, false, 1), Player(-2, true, 1, bot: true));
        Trial_Bot_Hand.instance.SetBotEndTurn("-2", true);  // the bot plays only the spell below
        m.Trial.trialSpell.data = new List<int> { -2, spell };  // as the host's bot plays it
        Assert.True(RunUntil(() => !m.Trial.spellProcessing && m.Trial.spellQueue.Count == 0 && Server.Received.Count(p => p.Type == PacketKind.ReceiveGameData && p.Text.StartsWith(m.Trial.trialSpell.dataID + "$")) == 1));
        Engine.RunFor(1);
        Assert.Equal(lightEnergy, Players[0].EnergyLevel);
        Assert.Equal(botEnergy, Players[1].EnergyLevel);
        Assert.Equal(botCards, Trial_Bot_Hand.instance.GetBotCardCount("-2"));
        Assert.Equal(botPassed, ((IntList_Reference)MatchScene.Get(m.Trial, "passList")).value.Contains(-2));
    }

    [Theory]
    [InlineData(false, 1)]   // the dark players fail a trial for each seal: light closes the seals and wins
    [InlineData(true, 0)]    // the light players fail a trial for each seal: the seals go to dark, who wins
    public void InTheHeroModeTheSideThatFailsTrialsLosesTheSealsAndTheMatch(bool lightFails, int winner)
    {
        MatchScene m = StartTrialScreens(Player(1, false, 1), Player(-2, true, 1, bot: true), Player(-3, true, 1, bot: true));
        System_Scriptable_Data_Library.instance.Get_Int("Room_GameType").value = 1;
        for (int trial = 0; trial < Seal_Stage.me.maxSeals.value; trial++)
        {
            Assert.False(HeroProcessing.me.gameOver);   // no winner before the last
            m.Trial.participatingList.value = lightFails ? new List<int> { 1 } : new List<int> { -2, -3 };   // none of them passed
            m.Trial.playersPassed();
        }
        Assert.True(RunUntil(() => m.Core.CurrentGameState.value == 12));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.RecordGameEvent && p.Text == "FINISH&" + winner + "&");
        Assert.All(Players, p => Assert.Equal(1, p.EnergyLevel));   // in this mode a failed trial costs no energy
    }
}
