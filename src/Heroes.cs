/*
 * Hero effects applied to a list of players relative to a side code, each built on the card-group
 * helpers in Functions.
 */
using System.Collections.Generic;
using UnityEngine;
using Fields;

public class Heroes
{
    // 短剑手
    public void Hero_Spearman(List<Player> PlayerList,int SideCode)
    {
        var Functions = new Functions();
        foreach (var Player in PlayerList)
        {
            // Each opposing player that has energy loses the first card of Energy_Player; players
            // with no energy are skipped.
            if(Player.side != SideCode && Player.Energy_Player.Count!=0)
            {
                Functions.RemoveCard(0, Player, 0);
            }
        }
    }

    // 牧师
    public void Hero_Priest(List<Player> PlayerList,int SideCode)
    {
        var Functions = new Functions();
        foreach (var Player in PlayerList)
        {
            if (Player.side != SideCode)
            {
                var CardPicked = new List<int>();
                var PlayerHand = Player.Hand;
                // The picked IDs are copied into a new list because RemoveCard shrinks the hand
                // while the loop runs. Each removal looks up the card's current position by its
                // ID.
                CardPicked = new List<int>(Functions.PickCards(PlayerHand, 2,0));
                foreach (var CardID in CardPicked)
                {
                    Functions.RemoveCard(1, Player, PlayerHand.IndexOf(CardID));
                }
            }
        }
    }

    // 外科医生
    public void Hero_Chirurgeon (List<Player> PlayerList, int SideCode)
    {
        var Functions = new Functions();
        foreach (var Player in PlayerList)
        {
            if (Player.side == SideCode)
            {
                // Duplicate must come before Remove: Deck[0] is copied into the hand first and
                // then deleted, so successive players on the side draw successive deck cards.
                Functions.DuplicateCard(10, 0, 1, Player);
                Functions.RemoveCard(10, Player, 0);
            }
        }
        
    }
}
