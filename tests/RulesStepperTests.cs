/*
 * Tests drive the rules stepper's prototype scene through its on-screen buttons and check the
 * shared StateMachine state after each press. Scene loads the scene and presses Proceed twice, so
 * the deal and the trial throw are done before any test starts. Select writes the chosen player
 * and card into Display.TextUI, where the following Play or Fold reads them. Each test then walks
 * the phases with Proceed and checks hands, pools, energy, sides and Play_Button_condition. In
 * these tests that value reads 1 after an accepted play, -1 after a refused spell and 0 when the
 * card matches no trial card.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RulesStepperTests : EngineTest
{
    PrototypeScenes scene;
    /// <summary>
    /// A property rather than a field, so each read fetches StateMachine.CurrentStates afresh.
    /// </summary>
    StateMachine S => StateMachine.CurrentStates;

    // The stepper's scene as the start plays it (cards 0-8 of RulesStepperCards: suit = id % 4, card 2 a
    // spell of type 2, card 5 of type 3; seats 10 and 11); the player deals (0,2,4,6 and 1,3,5,7) and
    // throws the trial card (8).
    void Scene()
    {
        scene = PrototypeScenes.Load(PrototypeScenes.Stepper, "127.0.0.1");
        Press("Proceed");
        Press("Proceed");
    }

    void Press(string button) { scene.Buttons[button].onClick.Invoke(); }

    /// <summary>
    /// These are static UI fields, so the selection from an earlier Select stays in place until the
    /// next one.
    /// </summary>
    void Select(int player, int card) { Display.TextUI.Selected_Player = player; Display.TextUI.Selected_Card_ID = card; }

    [Fact]
    public void ARoundGoesFromDealToTheEnd()
    {
        Scene();
        Assert.Equal(new[] { 0, 2, 4, 6 }, S.PlayerTable[0].Hand);
        Assert.Equal(new[] { 8 }, S.TrialPool);
        Press("Proceed"); // 3: spells
        Select(0, 2);
        Press("Play");
        // The played spell joins the trial pool after the thrown trial card, in play order.
        Assert.Equal(new[] { 8, 2 }, S.TrialPool);
        Assert.Equal(1, Display.TextUI.Play_Button_condition);
        Press("Proceed"); // 4: against the trial
        Select(0, 4);         // suit 0: matches the trial card 8 only
        Press("Play");
        // The side is read before player 1 folds. The fold here is expected to turn it into 1 -
        // side. Where the folding player holds energy, as in FoldCostsTheOldestEnergyCard, the
        // side is expected to stay.
        int side = S.PlayerTable[1].side;
        Select(1, 1);
        Press("Fold");
        Press("Proceed");
        // Steps the engine once after the last Proceed, before phase 5 and the screen text are
        // checked.
        Engine.Step();
        Assert.Equal(5, S.CurrentPhase);
        // Player 0's accepted card 4 ends up as that player's only energy card.
        Assert.Equal(new[] { 4 }, S.PlayerTable[0].Energy_Player);
        Assert.Equal(1 - side, S.PlayerTable[1].side);
        Assert.StartsWith("Phase 5", scene.Screen.text);
        // Seat 10 is player 0's seat in this scene.
        Assert.Contains("Player 10 side", scene.Screen.text);
    }

    [Fact]
    public void PhasesWaitForEveryPlayerAndRefuseOutOfTurnMoves()
    {
        Scene();
        // Fold is ignored in phase 2, so no player's Marker_Played is set.
        Press("Fold");                 // phase 2: no fold
        Assert.All(S.PlayerTable, p => Assert.False(p.Marker_Played));
        Press("Proceed");
        Select(1, 5);
        Press("Play");                 // spell type 3 refused
        Assert.Equal(-1, Display.TextUI.Play_Button_condition);
        Assert.Contains(5, S.PlayerTable[1].Hand);
        Press("Proceed");
        Select(0, 6);                      // suit 2: matches no trial card
        Press("Play");
        Assert.Equal(0, Display.TextUI.Play_Button_condition);
        Press("Proceed");
        // Proceed does not leave phase 4 while no play has been accepted.
        Assert.Equal(4, S.CurrentPhase);   // no one has played
        Press("Reset");
        Assert.Equal(0, S.CurrentPhase);
    }

    [Fact]
    public void FoldCostsTheOldestEnergyCard()
    {
        Scene();
        Press("Proceed");
        Press("Proceed"); // 4: against the trial
        // Energy is kept oldest first: 7 goes in before 3, so the fold removes 7 and leaves [3].
        S.PlayerTable[0].Energy_Player.AddRange(new[] { 7, 3 });
        int side = S.PlayerTable[0].side;
        Select(0, 0);
        Press("Fold");
        Assert.Equal(new[] { 3 }, S.PlayerTable[0].Energy_Player);
        Assert.Equal(side, S.PlayerTable[0].side);
        Assert.True(S.PlayerTable[0].Marker_Played);
    }

    [Fact]
    public void ShuffleKeepsEveryCardAndTakesBackTheDiscard()
    {
        Scene();
        // Moving the trial card to the discard means Shuffle must take it back; hands stay dealt,
        // so the deck then holds only card 8.
        S.Discard.Add(S.TrialPool[0]);
        S.TrialPool.Clear();
        Press("Shuffle");
        Assert.Empty(S.Discard);
        Assert.Equal(new[] { 8 }, S.Deck.OrderBy(c => c));
        // ShuffleList on 0..49 must return a permutation: sorted, it equals the input.
        Assert.Equal(Enumerable.Range(0, 50), new QuickTools.Shuffle().ShuffleList(Enumerable.Range(0, 50).ToList()).OrderBy(c => c));
    }

    [Fact]
    public void AskSpellListsEachSpellOnce()
    {
        Scene();
        // Player 0's hand 0,2,4,6 holds one spell, card 2, so that card is its only eligible one.
        // Player 1's only spell is card 5, of type 3, and that player stays unmarked.
        new Game().AskSpell();
        Assert.Equal(new[] { 2 }, S.PlayerTable[0].Hand_Eligible);
        Assert.True(S.PlayerTable[0].Marker_AskSpell);
        Assert.False(S.PlayerTable[1].Marker_AskSpell);
    }
}
