using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RulesStepperTests : EngineTest
{
    Run run;
    Text screen;
    StateMachine S => StateMachine.CurrentStates;

    // The stepper's scene: Run's buttons and the Display.TextUI screen. Cards 0-8: suit = id % 4,
    // card 2 a spell of type 2, card 5 of type 3; two players (IDs 10, 11) dealt 0,2,4,6 and 1,3,5,7.
    void Scene()
    {
        var go = new GameObject("Stepper");
        run = go.AddComponent<Run>();
        screen = go.AddComponent<Text>();
        go.AddComponent<Display.TextUI>().text = screen;
        Engine.Step();
        run.Button_Reset(); // the phase is static and outlives the last round
        S.CardTable = Enumerable.Range(0, 9).Select(i => new CardData { CardID = i, CardName = "C" + i, CardSuit = i % 4, SpellType = i == 2 ? 2 : i == 5 ? 3 : 0 }).ToList();
        new StateMachine().InitialStates(Enumerable.Range(0, 9).ToList(), new List<int> { 10, 11 });
        run.Button_Proceed(); // deal
        run.Button_Proceed(); // trial: card 8
    }

    void Select(int player, int card) { Display.TextUI.Selected_Player = player; Display.TextUI.Selected_Card_ID = card; }

    [Fact]
    public void ARoundGoesFromDealToTheEnd()
    {
        Scene();
        Assert.Equal(new[] { 0, 2, 4, 6 }, S.PlayerTable[0].Hand);
        Assert.Equal(new[] { 8 }, S.TrialPool);
        run.Button_Proceed(); // 3: spells
        Select(0, 2);
        run.Button_Play();
        Assert.Equal(new[] { 8, 2 }, S.TrialPool);
        Assert.Equal(1, Display.TextUI.Play_Button_condition);
        run.Button_Proceed(); // 4: against the trial
        Select(0, 4);         // suit 0: matches the trial card 8 only
        run.Button_Play();
        int side = S.PlayerTable[1].side;
        Select(1, 1);
        run.Button_Fold();
        run.Button_Proceed();
        Engine.Step();
        Assert.Equal(5, S.CurrentPhase);
        Assert.Equal(new[] { 4 }, S.PlayerTable[0].Energy_Player);
        Assert.Equal(1 - side, S.PlayerTable[1].side);
        Assert.StartsWith("Phase 5", screen.text);
        Assert.Contains("Player 10 side", screen.text);
    }

    [Fact]
    public void PhasesWaitForEveryPlayerAndRefuseOutOfTurnMoves()
    {
        Scene();
        run.Button_Fold();                 // phase 2: no fold
        Assert.All(S.PlayerTable, p => Assert.False(p.Marker_Played));
        run.Button_Proceed();
        Select(1, 5);
        run.Button_Play();                 // spell type 3 refused
        Assert.Equal(-1, Display.TextUI.Play_Button_condition);
        Assert.Contains(5, S.PlayerTable[1].Hand);
        run.Button_Proceed();
        Select(0, 6);                      // suit 2: matches no trial card
        run.Button_Play();
        Assert.Equal(0, Display.TextUI.Play_Button_condition);
        run.Button_Proceed();
        Assert.Equal(4, S.CurrentPhase);   // no one has played
        run.Button_Reset();
        Assert.Equal(0, S.CurrentPhase);
    }

    [Fact]
    public void FoldCostsTheOldestEnergyCard()
    {
        Scene();
        S.PlayerTable[0].Energy_Player.AddRange(new[] { 7, 3 });
        int side = S.PlayerTable[0].side;
        new Game().Fold(S.PlayerTable[0]);
        Assert.Equal(new[] { 3 }, S.PlayerTable[0].Energy_Player);
        Assert.Equal(side, S.PlayerTable[0].side);
        Assert.True(S.PlayerTable[0].Marker_Played);
    }

    [Fact]
    public void ShuffleKeepsEveryCardAndTakesBackTheDiscard()
    {
        Scene();
        S.Discard.Add(S.TrialPool[0]);
        S.TrialPool.Clear();
        run.Button_Shuffle();
        Assert.Empty(S.Discard);
        Assert.Equal(new[] { 8 }, S.Deck.OrderBy(c => c));
        Assert.Equal(Enumerable.Range(0, 50), new QuickTools.Shuffle().ShuffleList(Enumerable.Range(0, 50).ToList()).OrderBy(c => c));
    }

    [Fact]
    public void AskSpellListsEachSpellOnce()
    {
        Scene();
        new Game().AskSpell();
        Assert.Equal(new[] { 2 }, S.PlayerTable[0].Hand_Eligible);
        Assert.True(S.PlayerTable[0].Marker_AskSpell);
        Assert.False(S.PlayerTable[1].Marker_AskSpell);
    }
}
