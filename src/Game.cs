/*
 * Turn-level game actions on StateMachine.CurrentStates: drawing a trial card, reshuffling,
 * dealing, flagging and casting spells, playing or folding, and checking whether every player has
 * played. Most methods address players by int index into PlayerTable, while Fold goes through
 * Functions, which finds a Player by PlayerID. Each draw here treats deck index 0 as the top of
 * the deck.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fields;

public class Game  
{
    Functions functions = new Functions();
    public void Trial()
    {
        // Moves the top deck card to the end of TrialPool; an empty deck makes the indexer throw.
        StateMachine.CurrentStates.TrialPool.Add(StateMachine.CurrentStates.Deck[0]);
        StateMachine.CurrentStates.Deck.RemoveAt(0);
    }

    public void Shuffle()
    {
        // Discards go back into the deck before shuffling, so the whole deck is reordered and
        // Discard ends up empty.
        StateMachine.CurrentStates.Deck.AddRange(StateMachine.CurrentStates.Discard);
        StateMachine.CurrentStates.Discard.Clear();
        var shuffleClass = new QuickTools.Shuffle();
        StateMachine.CurrentStates.Deck = shuffleClass.ShuffleList(StateMachine.CurrentStates.Deck);
    }

    

    public void Distribute()
    {
        var NumberOfPlayers = StateMachine.CurrentStates.PlayersinGame.Count;
        // Deals one card to each player in PlayersinGame order, using each entry as a PlayerTable
        // index. The deck needs at least as many cards as there are players.
        for (int i = 0; i < NumberOfPlayers; i++)
        {
            StateMachine.CurrentStates.PlayerTable[StateMachine.CurrentStates.PlayersinGame[i]].Hand.Add(StateMachine.CurrentStates.Deck[0]);
            StateMachine.CurrentStates.Deck.RemoveAt(0);
        }
    }

    public void AskSpell() 
    //當達期望牌型可使用的牌
    {
        var PlayerList = StateMachine.CurrentStates.PlayersinGame;
        List<int> EligibleSpell = new List<int>();
        var NumberOfPlayers = PlayerList.Count;
        for (int i = 0; i < NumberOfPlayers; i++)
        {
            var TempList = StateMachine.CurrentStates.PlayerTable[PlayerList[i]].Hand;
            // The list is never cleared here and grows across calls.
            EligibleSpell = functions.AskSpell(TempList);//小括号里是单个player的手牌。
            StateMachine.CurrentStates.PlayerTable[PlayerList[i]].Hand_Eligible.AddRange(EligibleSpell);
            // Marker_AskSpell is only ever set to true here and is never cleared.
            if (StateMachine.CurrentStates.PlayerTable[PlayerList[i]].Hand_Eligible.Count != 0) { StateMachine.CurrentStates.PlayerTable[PlayerList[i]].Marker_AskSpell = true; }
        }
    }

    public void UseSpell(int CardID, int Player)
    {
        // SpellType 1 appends the card to TrialPool and then sends the oldest pool card (index 0)
        // to Discard, so a non-empty pool keeps its size. With an empty pool, the played card
        // itself goes straight to Discard. SpellType 2 only appends, so the pool grows.
        switch(StateMachine.CurrentStates.CardTable[CardID].SpellType)
        {
            case 1:
                StateMachine.CurrentStates.TrialPool.Add(CardID);
                StateMachine.CurrentStates.Discard.Add(StateMachine.CurrentStates.TrialPool[0]);
                StateMachine.CurrentStates.TrialPool.RemoveAt(0);
                break;
            case 2:
                StateMachine.CurrentStates.TrialPool.Add(CardID);
                break;
            default: break;
        }

        int SelectedIndex = 0;
        // The card must be in the player's hand; otherwise FindIndex returns -1 and RemoveAt
        // throws.
        if (StateMachine.CurrentStates.PlayerTable[Player].Hand.Contains(CardID))
        {
            SelectedIndex = StateMachine.CurrentStates.PlayerTable[Player].Hand.FindIndex(x => x.Equals(CardID));
            StateMachine.CurrentStates.PlayerTable[Player].Hand.RemoveAt(SelectedIndex);
        }
        else
        {
            SelectedIndex = StateMachine.CurrentStates.PlayerTable[Player].Hand.FindIndex(x => x.Equals(CardID));
            StateMachine.CurrentStates.PlayerTable[Player].Hand.RemoveAt(SelectedIndex);
        }
    }

    public void Play(int CardID, int Player)
    {
        // Moves the card from the hand to the end of Energy_Player and marks the player as having
        // played. The card must be in the hand, or RemoveAt(-1) throws.
        StateMachine.CurrentStates.PlayerTable[Player].Energy_Player.Add(CardID);
        int SelectedIndex = 0;
        if (StateMachine.CurrentStates.PlayerTable[Player].Hand.Contains(CardID))
        {
            SelectedIndex = StateMachine.CurrentStates.PlayerTable[Player].Hand.FindIndex(x => x.Equals(CardID));
            StateMachine.CurrentStates.PlayerTable[Player].Hand.RemoveAt(SelectedIndex);
        }
        else
        {
            SelectedIndex = StateMachine.CurrentStates.PlayerTable[Player].Hand.FindIndex(x => x.Equals(CardID));
            StateMachine.CurrentStates.PlayerTable[Player].Hand.RemoveAt(SelectedIndex);
        }
        if (StateMachine.CurrentStates.PlayerTable[Player].side == 1) { StateMachine.CurrentStates.PlayerTable[Player].Marker_Played = true; } else { StateMachine.CurrentStates.PlayerTable[Player].Marker_Played = true; };

    }
    public void Fold(Player Player)
    {
        Functions FD = new Functions();
        // The decision uses the Energy_Player of the object passed in. With energy, the first
        // energy card is removed; without it, the player switches side. Either way the player is
        // then marked as played.
        if (Player.Energy_Player.Count != 0)
        {
            FD.RemoveCard(0, Player, 0);
        }
        else { FD.FlipSide(Player); }
        FD.PlayedMark(Player, true);
    }

    public int SettlePlay()
    {
        // Returns 1 when every row in PlayerTable has Marker_Played set, and 0 if any row does
        // not. An empty table returns 1.
        var SettlePlayOID = 1;

        foreach (Player Play in StateMachine.CurrentStates.PlayerTable)
        {
            if (Play.Marker_Played == false)
            { SettlePlayOID = 0; }
        }
        return (SettlePlayOID);

    }
    
}
