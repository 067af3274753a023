using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A deck: its cards in order, each CardID the card's kind as UnshuffledDeck numbers it (spells
/// (suit-1)*5 + spell-1, energy 20 more), which the hand and the bots read. A deck is saved as one number a
/// card, UI_Deck_Custom.MakeCardID's (tens: spell 1-4 or energy 5-8 for blue, red, yellow, green;
/// units: SpellType). The deck save list holds each slot as its number, its cards, then -1, as
/// MainMenu_Interface.LoadAllDecks writes it.
/// </summary>
[CreateAssetMenu(fileName = "deckList", menuName = "System/Deck List")]
public class DeckListObj : ScriptableObject
{
    public List<CardData> values = new List<CardData>();

    static readonly int[] suitOfTens = { 3, 1, 2, 4 };

    public static List<CardData> SaveToDeck(int[] save)
    {
        List<CardData> deck = new List<CardData>();
        foreach (int code in save)
        {
            int tens = code / 10;
            int suit = suitOfTens[(tens + 3) % 4];
            deck.Add(new CardData
            {
                CardType = tens > 4 ? 5 : 6,
                CardSuit = suit,
                SpellType = code % 10,
                CardID = (tens > 4 ? 20 : 0) + (suit - 1) * 5 + code % 10 - 1
            });
        }
        return deck;
    }

    public static List<int> DeckToSave(DeckListObj deck)
    {
        return deck.values.ConvertAll(card => UI_Deck_Custom.MakeCardID(card.CardType, card.CardSuit, card.SpellType));
    }

    /// <summary>
    /// The slot's deck from the save list; empty when the list holds no deck for the slot.
    /// </summary>
    public static DeckListObj GetSlotFromSave(IntList_Reference deckSave, int slot)
    {
        DeckListObj deck = CreateInstance<DeckListObj>();
        List<int> save = deckSave.value;
        for (int start = 0; start < save.Count; start++)
        {
            int end = save.IndexOf(-1, start);
            if (end == -1) end = save.Count;
            if (save[start] == slot)
                deck.values = SaveToDeck(save.GetRange(start + 1, end - start - 1).ToArray());
            start = end;
        }
        return deck;
    }

    /// <summary>
    /// The save list with the slot's deck replaced by this deck, or added at the end.
    /// </summary>
    public static List<int> GenerateDeckString(IntList_Reference deckSave, DeckListObj deck, int slot)
    {
        List<int> save = new List<int>(deckSave.value);
        List<int> entry = new List<int> { slot };
        entry.AddRange(DeckToSave(deck));
        entry.Add(-1);
        for (int start = 0; start < save.Count; start++)
        {
            int end = save.IndexOf(-1, start);
            if (end == -1) end = save.Count - 1;
            if (save[start] == slot)
            {
                save.RemoveRange(start, end - start + 1);
                save.InsertRange(start, entry);
                return save;
            }
            start = end;
        }
        save.AddRange(entry);
        return save;
    }

    /// <summary>
    /// The starting deck, within UI_Deck_Custom's limits: for each element two energy cards of each
    /// variation 1 to 5 and two of each spell A to E, 80 cards with 40 spells.
    /// </summary>
    public static DeckListObj GenerateDefaultDeck(DeckListObj deck)
    {
        List<int> save = new List<int>();
        for (int tens = 1; tens <= 4; tens++)
            for (int i = 0; i < 10; i++)
            {
                save.Add((tens + 4) * 10 + 1 + i / 2);
                save.Add(tens * 10 + 1 + i / 2);
            }
        deck.values = SaveToDeck(save.ToArray());
        return deck;
    }
}
