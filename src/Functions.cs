/*
 * Helper routines that read and change the shared game state in StateMachine.CurrentStates. They
 * look up a player's row in PlayerTable, assign sides, filter hand cards by suit or spell type,
 * and copy or remove card IDs between numbered card groups. Methods that take a Player find its
 * PlayerTable index by PlayerID and change that row, so the object passed in does not have to be
 * the row itself. Cards are int IDs that index CardTable, and the group codes are 0 for
 * Energy_Player, 1 for Hand, 10 for Deck and 11 for Discard. Calling DuplicateCard and then
 * RemoveCard moves a card from one group to another.
 */
using System.Collections.Generic;
using UnityEngine;
using Fields;

public class Functions
{
    /// <summary>
    /// Returns the position of the row whose PlayerID matches, or -1 when none does. Callers here
    /// index PlayerTable with the result directly, so the player must be present or the indexer
    /// throws.
    /// </summary>
    public int PlayerIndex(Player Player)
    {
        return StateMachine.CurrentStates.PlayerTable.FindIndex(x => x.PlayerID == Player.PlayerID);
    }

    public void PlayedMark(Player Player, bool MarkOn)
    {
        int PlayerIndex = this.PlayerIndex(Player);
        StateMachine.CurrentStates.PlayerTable[PlayerIndex].Marker_Played = MarkOn;
    }
    /// <summary>
    /// Builds one side code per player: a 0 and a 1 for each full pair, plus an extra 0 when the
    /// count is odd, and returns the list after passing it through ShuffleList. For 5 players,
    /// (5-1)/2 = 2 pairs give [0,1,0,1,0], so side 0 gets three seats and side 1 gets two. An empty
    /// list gives an empty result.
    /// </summary>
    public List<int> DetermineSide(List<int> PlayerList)
    {
        var NumberOfPlayers = PlayerList.Count;
        List<int> SideSequence = new List<int>();
        if (NumberOfPlayers%2 == 0)
        {
            for (int i = 0; i < NumberOfPlayers / 2; i++)
            {
                SideSequence.Add(0);
                SideSequence.Add(1);
            }
        }
        else
        {
            for (int i = 0; i < (NumberOfPlayers - 1) / 2; i++)
            {
                SideSequence.Add(0);
                SideSequence.Add(1);
            }
            SideSequence.Add(0);
        }

        var shuffleClass = new QuickTools.Shuffle();
        return shuffleClass.ShuffleList(SideSequence);
    }

    /// <summary>
    /// Writes SideCode into PlayerTable position i for every i whose sequence entry equals
    /// SideCode, and leaves positions with another code unchanged. It must therefore be called once
    /// per code (0 and 1) to assign every player. The sequence must not be longer than PlayerTable.
    /// </summary>
    public void RegisterSide(List<int> SideSequence, int SideCode)
    {
        var Counter = SideSequence.Count;
        for (int i = 0; i < Counter; i++)
        {
            if (SideSequence[i] == SideCode)
            { StateMachine.CurrentStates.PlayerTable[i].side = SideCode; }
        }
    }

    public int CardSelected(List<int> CardGroup, int CardNo)
    {
        return (CardGroup[CardNo]);
    }

    public bool CompareSuit (CardData Card_1, CardData Card_2)
    {
        if (Card_1.CardSuit == Card_2.CardSuit)
        {
            return (true);
        }
        else { return (false); }
    }

    /// <summary>
    /// Keeps, in hand order, each card that shares the trial card's suit or whose SpellType is 5.
    /// The trial card is only looked up in CardTable and is not added. An empty hand yields an
    /// empty list.
    /// </summary>
    public List<int> CardsEligible(List<int> HandCards, int TrialCard)
    {
        List<int> EligibleCards = new List<int>();
        for (int i = 0; i < HandCards.Count; i++)
        {
            var Card_1 = StateMachine.CurrentStates.CardTable[HandCards[i]];
            var Card_2 = StateMachine.CurrentStates.CardTable[TrialCard];
            if (CompareSuit(Card_1,Card_2))
            {
                EligibleCards.Add(HandCards[i]);
            }
            else if (Card_1.SpellType == 5)
            {
                EligibleCards.Add(HandCards[i]);
            }
        }
        return (EligibleCards);
    }

    /// <summary>
    /// Collects the hand cards with SpellType 1 or 2 and keeps them in hand order; these are the
    /// two types Game.UseSpell handles.
    /// </summary>
    public List<int> AskSpell(List<int> HandCards) 
    {
        List<int> EligibleCards = new List<int>();
        EligibleCards = new List<int>();
        for (int i = 0; i < HandCards.Count; i++)
        {
            var Card_1 = StateMachine.CurrentStates.CardTable[HandCards[i]];
            if (Card_1.SpellType == 1 || Card_1.SpellType == 2)
            {
                EligibleCards.Add(HandCards[i]);
            }
        }
        return (EligibleCards);
    }

    public void Hero_Realignment(int CardSide, int PlayerAffected, int CardGroupAffected, int SelectedBy, int CardGoesTo) 
    {
        List<int> AffectedPlayers = new List<int>();

        // PlayerAffected 1 selects every player whose side differs from CardSide, 2 selects the
        // players on CardSide, and any other value selects nobody.
        switch (PlayerAffected)
        {
            case 1:
                foreach(var item in StateMachine.CurrentStates.PlayerTable)
                {
                    if (item.side != CardSide)
                    { AffectedPlayers.Add(item.PlayerID); } 
                }
                break;
            case 2:
                foreach (var item in StateMachine.CurrentStates.PlayerTable)
                {
                    if (item.side == CardSide)
                    { AffectedPlayers.Add(item.PlayerID); }
                }
                break;

            default:
                break;
        }

        switch (CardGroupAffected)
        {
            case 0:
                // 本體為能量
                switch (SelectedBy)
                {
                    case 0:
                        foreach (var Playerid in AffectedPlayers)
                        {
                            var EnergyCardAffected = StateMachine.CurrentStates.PlayerTable[Playerid].Energy_Player[0];
                        }
                        break;

                    // Only SelectedBy 0 is handled; any other value just logs a message.
                    default:
                        Debug.Log("Wrong value set to SelectedBy");
                        break;
                }
                break;

            default:
                break;
        }

        
    }

    /// <summary>
    /// Appends the card ID found at OriginIndex of the origin group to the end of the destination
    /// group without taking it out of the origin, so the same ID exists twice until RemoveCard is
    /// called.
    /// </summary>
    public void DuplicateCard(int OriginGroup, int OriginIndex, int DestinationGroup,Player Player)
    {
        var PlayerIndex = this.PlayerIndex(Player);

        int CardID = 0;
        switch (OriginGroup)
        {
            case 0:
                CardID = StateMachine.CurrentStates.PlayerTable[PlayerIndex].Energy_Player[OriginIndex];
                break;
            case 1:
                CardID = StateMachine.CurrentStates.PlayerTable[PlayerIndex].Hand[OriginIndex];
                break;
            case 10:
                CardID = StateMachine.CurrentStates.Deck[OriginIndex];
                break;
            case 11:
                CardID = StateMachine.CurrentStates.Discard[OriginIndex];
                break;
            // An unrecognised origin code leaves CardID at 0, and that 0 is still appended to the
            // destination.
            default: break;
        }

        switch (DestinationGroup)
        {
            case 0:
                StateMachine.CurrentStates.PlayerTable[PlayerIndex].Energy_Player.Add(CardID);
                break;
            case 1:
                StateMachine.CurrentStates.PlayerTable[PlayerIndex].Hand.Add(CardID);
                break;
            case 10:
                StateMachine.CurrentStates.Deck.Add(CardID);
                break;
            case 11:
                StateMachine.CurrentStates.Discard.Add(CardID);
                break;
            default: break;
        }
    }

    /// <summary>
    /// Removes by position, not by card ID. An index outside the group throws, and an unknown group
    /// code does nothing.
    /// </summary>
    public void RemoveCard(int Group,Player Player,int Card_No)
    { 
        var PlayerIndex = this.PlayerIndex(Player);
        switch(Group)
        {
            case 0:
                StateMachine.CurrentStates.PlayerTable[PlayerIndex].Energy_Player.RemoveAt(Card_No);
                break;
            case 1:
                StateMachine.CurrentStates.PlayerTable[PlayerIndex].Hand.RemoveAt(Card_No);
                break;
            case 10:
                StateMachine.CurrentStates.Deck.RemoveAt(Card_No);
                break;
            case 11:
                StateMachine.CurrentStates.Discard.RemoveAt(Card_No);
                break;
            default: break;
        }
    }

    public List<int> PickCards(List<int> CardList, int Qty,int Indicator)
    //牌组 + 数量 + 指示位
    {
        return (CardList);
    }

    public void FlipSide(Player Player)
    {
        var PlayerIndex = this.PlayerIndex(Player);
        // Subtracting from 1 swaps 0 and 1, so sides must be coded as 0 or 1.
        StateMachine.CurrentStates.PlayerTable[PlayerIndex].side = 1-StateMachine.CurrentStates.PlayerTable[PlayerIndex].side;
    }
}
