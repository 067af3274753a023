using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Deck building from the main menu: the owned cards, the deck's limits, saving and equipping a slot.
public class DeckTests : MenuTest
{
    static readonly string DefaultDeck = string.Join(",", DeckListObj.DeckToSave(DeckListObj.GenerateDefaultDeck(ScriptableObject.CreateInstance<DeckListObj>())));

    static void Press(Component panel, string button) => panel.transform.Find(button).GetComponent<Button>().onClick.Invoke();

    /// <summary>Deck building as the player reaches it: the main screen's deck button opens the deck options,
    /// then customise; open once slot A's cards are listed.</summary>
    UI_Deck_Custom OpenDeckBuilding()
    {
        Menu.Buttons["UI_Deck_Options"].onClick.Invoke();
        UI_Deck_Options options = null;
        Assert.True(RunUntil(() => (options = Object.FindObjectOfType<UI_Deck_Options>()) != null));
        Press(options, "Customise");
        UI_Deck_Custom screen = null;
        Assert.True(RunUntil(() => (screen = Object.FindObjectOfType<UI_Deck_Custom>()) != null && screen.storageParent.childCount > 1 && screen.deckParent.childCount > 1));
        Engine.RunFor(1);
        return screen;
    }

    static List<T> Shown<T>(RectTransform parent) where T : Component =>
        Enumerable.Range(1, parent.childCount - 1).Select(i => parent.GetChild(i).GetComponent<T>()).ToList();

    static void Click(Component c)
    {
        c.GetComponent<Button>().onClick.Invoke();
        Engine.RunFor(1);
    }

    [Fact]
    public void CardsMoveBetweenTheOwnedCardsAndTheDeckWithinTheLimits()
    {
        OpenMenu(s => Player.Decks[0] = DefaultDeck);
        UI_Deck_Custom screen = OpenDeckBuilding();
        Assert.Equal(new[] { "80", "40", "40" }, new[] { screen.totalCurrent.text, screen.elementCurrent.text, screen.spellCurrent.text });
        var storage = Shown<UI_Deck_Custom_StorageCard>(screen.storageParent);
        Assert.Equal(6, storage.Count);  // red: the energy, then spells A-E
        Assert.Equal("x10", storage[0].infoAmount.text);  // 20 owned, 10 in the deck
        Assert.Equal("x1", storage[1].infoAmount.text);   // 3 owned, 2 in the deck

        Click(storage[0]);  // deck full: refused
        Assert.Equal("x10", storage[0].infoAmount.text);
        Click(Shown<UI_Deck_Custom_DeckCard>(screen.deckParent)[0]);  // one red energy back to the owned cards
        Assert.Equal(new[] { "79", "39" }, new[] { screen.totalCurrent.text, screen.elementCurrent.text });
        Assert.Equal("x11", storage[0].infoAmount.text);
        Assert.False(screen.saveButton.interactable);

        Click(storage[1]);  // 40 spells already: refused
        Assert.Equal("79", screen.totalCurrent.text);
        Click(storage[0]);  // an energy card is still taken
        Assert.Equal(new[] { "80", "40", "40" }, new[] { screen.totalCurrent.text, screen.elementCurrent.text, screen.spellCurrent.text });
        Assert.Equal("x10", storage[0].infoAmount.text);
        Assert.True(screen.saveButton.interactable);
        Assert.Equal(new[] { 30, 30 }, screen.storageDeck.values.Take(2).Select(c => c.CardID));  // the owned cards keep their kind ids
    }

    [Fact]
    public void ADeckIsSavedOnTheServerAndAnotherSlotEquipped()
    {
        OpenMenu(s => Player.Decks[0] = DefaultDeck);
        UI_Deck_Custom screen = OpenDeckBuilding();
        Click(Shown<UI_Deck_Custom_DeckCard>(screen.deckParent)[5]);             // a red spell A out: 79
        Click(Shown<UI_Deck_Custom_StorageCard>(screen.storageParent)[0]);       // a red energy in: 80
        Click(screen.saveButton);
        Assert.True(RunUntil(() => Player.Decks[0] != DefaultDeck));
        int[] saved = Player.Decks[0].Split(',').Select(int.Parse).ToArray();
        Assert.Equal(80, saved.Length);
        Assert.Equal(11, saved.Count(code => code == 61));
        Assert.Equal(saved, DeckListObj.DeckToSave(DeckListObj.GetSlotFromSave(Scene.Library.Get_Int_List("deckSave"), 0)));
        Assert.False(screen.saveButton.interactable);

        Click(screen.slotButtonB);  // tab B: slot B holds no deck yet
        Assert.Equal("0", screen.totalCurrent.text);
        Click(screen.resetDefaults);  // the default deck, once the notice is answered yes
        NotificationMaster.instance.transform.Find("Notice(Clone)").GetChild(3).GetChild(0).GetComponent<UIButtonUWP>().baseAction.Invoke();
        Assert.True(RunUntil(() => Player.Decks.ContainsKey(1) && Player.Decks[1] == DefaultDeck));
        Assert.Equal("80", screen.totalCurrent.text);
        Click(screen.equipButton);
        Assert.True(RunUntil(() => Player.ActiveDeck == 1));
        Assert.Equal(1, Scene.Library.Get_Int("CurrentDeckSlot").value);
        Assert.True(screen.slotButtonB.transform.GetChild(1).gameObject.activeSelf);
        Assert.False(screen.slotButtonA.transform.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void SaveNeedsExactlyEightyCards()
    {
        OpenMenu(s => Player.Decks[0] = DefaultDeck + ",60,60");  // 82 cards held
        UI_Deck_Custom screen = OpenDeckBuilding();
        var deckCard = Shown<UI_Deck_Custom_DeckCard>(screen.deckParent)[0];
        Click(deckCard);
        Assert.Equal("81", screen.totalCurrent.text);
        Assert.False(screen.saveButton.interactable);
        Click(deckCard);
        Assert.True(screen.saveButton.interactable);
        Click(deckCard);
        Assert.Equal("79", screen.totalCurrent.text);
        Assert.False(screen.saveButton.interactable);
    }
}

// The deck save format (DeckListObj): each slot's deck in the saved list.
public class DeckFormatTests : EngineTest
{
    [Fact]
    public void TheSaveListKeepsEachSlotsDeck()
    {
        var save = new IntList_Reference { UseConstant = true, constantValue = new List<int>() };
        DeckListObj deck = DeckListObj.GenerateDefaultDeck(ScriptableObject.CreateInstance<DeckListObj>());
        Assert.Equal(80, deck.values.Count);
        Assert.Equal(40, deck.values.Count(c => c.CardType == 6));
        save.value = DeckListObj.GenerateDeckString(save, deck, 2);
        var small = ScriptableObject.CreateInstance<DeckListObj>();
        small.values = DeckListObj.SaveToDeck(new[] { 11, 25, 63, 84 });
        save.value = DeckListObj.GenerateDeckString(save, small, 0);
        Assert.Equal(new[] { 0, 11, 25, 63, 84, -1 }, save.value.Skip(82));

        DeckListObj back = DeckListObj.GetSlotFromSave(save, 0);
        Assert.Equal(new[] { (6, 3, 1), (6, 1, 5), (5, 1, 3), (5, 4, 4) }, back.values.Select(c => (c.CardType, c.CardSuit, c.SpellType)));
        Assert.Equal(new[] { 10, 4, 22, 38 }, back.values.Select(c => c.CardID));  // kinds as UnshuffledDeck numbers them
        Assert.Equal(DeckListObj.DeckToSave(deck), DeckListObj.DeckToSave(DeckListObj.GetSlotFromSave(save, 2)));
        Assert.Empty(DeckListObj.GetSlotFromSave(save, 1).values);

        small.values.RemoveAt(0);
        save.value = DeckListObj.GenerateDeckString(save, small, 2);  // replaced in place
        Assert.Equal(new[] { 2, 25, 63, 84, -1, 0, 11, 25, 63, 84, -1 }, save.value);
    }
}
