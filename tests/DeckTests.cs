using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Deck building (issue 12): the deck customise screen as its prefab holds it, the deck save format.
public class DeckTests : EngineTest
{
    static readonly Type[] NodeParts = { typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(TextMeshProUGUI), typeof(Button), typeof(LayoutElement), typeof(Text_Resrouces) };

    // A UI object with the parts the screen's code fetches, and children of the same kind.
    public static GameObject Node(string name, Transform parent, int children = 0, int depth = 1)
    {
        var g = new GameObject(name, NodeParts);
        if (parent != null) g.transform.SetParent(parent, false);
        if (depth > 0) for (int i = 0; i < children; i++) Node(name + i, g.transform, children, depth - 1);
        return g;
    }

    // Points each empty object field of c at a new child node (the component of the field's type on it).
    public static T Fill<T>(T c, int children = 5) where T : Component
    {
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField));
            if (!serialized || f.GetValue(c) is UnityEngine.Object o && o != null) continue;
            if (f.FieldType == typeof(GameObject)) f.SetValue(c, Node(f.Name, c.transform, children));
            else if (typeof(Component).IsAssignableFrom(f.FieldType))
            {
                GameObject n = Node(f.Name, c.transform, children);
                f.SetValue(c, n.GetComponent(f.FieldType) ?? n.AddComponent(f.FieldType));
            }
        }
        return c;
    }

    public static List<CardData> Cards(params int[] codes) => DeckListObj.SaveToDeck(codes);

    // Owned cards: per element 20 energy and three of each spell A-E.
    public static DeckListObj Storage()
    {
        var storage = ScriptableObject.CreateInstance<DeckListObj>();
        for (int tens = 1; tens <= 4; tens++)
        {
            storage.values.AddRange(Cards(Enumerable.Repeat((tens + 4) * 10 + 1, 20).ToArray()));
            for (int spell = 1; spell <= 5; spell++) storage.values.AddRange(Cards(Enumerable.Repeat(tens * 10 + spell, 3).ToArray()));
        }
        return storage;
    }

    // The deck screen with slot A holding the default deck, open and loaded.
    public static UI_Deck_Custom OpenDeckScreen()
    {
        var library = new GameObject("Library").AddComponent<System_Scriptable_Data_Library>();
        library.Get_Int_List("deckSave").value = DeckListObj.GenerateDeckString(library.Get_Int_List("deckSave"),
            DeckListObj.GenerateDefaultDeck(ScriptableObject.CreateInstance<DeckListObj>()), 0);
        Resource_Master.trialCaching = false;
        var screen = Node("UI_Deck_Custom", null).AddComponent<UI_Deck_Custom>();
        screen.gameObject.AddComponent<Canvas>();
        screen.storageDeck = Storage();
        screen.storageParent = Node("storage", screen.transform, 1).GetComponent<RectTransform>();
        screen.deckParent = Node("deck", screen.transform).GetComponent<RectTransform>();
        screen.storageCardRef = Fill(Node("storageCard", screen.transform).AddComponent<UI_Deck_Custom_StorageCard>(), 0).gameObject;
        screen.storageCardRef.SetActive(false);
        screen.deckCardRef = Fill(Node("deckCard", screen.deckParent).AddComponent<UI_Deck_Custom_DeckCard>(), 0).gameObject;
        screen.deckCardRef.SetActive(false);
        foreach (string tab in new[] { "A", "B", "C" })
        {
            var button = Node("slot" + tab, screen.transform, 2).AddComponent<UI_Deck_Custom_Slot_Button>();
            button.parent = screen;
            button.slot = tab[0] - 'A';
            typeof(UI_Deck_Custom).GetField("slotButton" + tab).SetValue(screen, button);
        }
        screen.spellParent = Node("spell", screen.transform, 3, 2);
        Fill(screen);
        Engine.RunFor(3);
        return screen;
    }

    public static List<T> Shown<T>(RectTransform parent) where T : Component =>
        Enumerable.Range(1, parent.childCount - 1).Select(i => parent.GetChild(i).GetComponent<T>()).ToList();

    static void Click(Component c) { c.GetComponent<Button>().onClick.Invoke(); Engine.RunFor(1); }

    [Fact]
    public void CardsMoveBetweenStorageAndDeckWithinTheLimits()
    {
        UI_Deck_Custom screen = OpenDeckScreen();
        Assert.Equal(new[] { "80", "40", "40" }, new[] { screen.totalCurrent.text, screen.elementCurrent.text, screen.spellCurrent.text });
        var storage = Shown<UI_Deck_Custom_StorageCard>(screen.storageParent);
        Assert.Equal(6, storage.Count);  // red: the energy, then spells A-E
        Assert.Equal("x10", storage[0].infoAmount.text);
        Assert.Equal("x1", storage[1].infoAmount.text);

        Click(storage[0]);  // deck full: refused
        Assert.Equal("x10", storage[0].infoAmount.text);
        Click(Shown<UI_Deck_Custom_DeckCard>(screen.deckParent)[0]);  // one red energy back to storage
        Assert.Equal(new[] { "79", "39" }, new[] { screen.totalCurrent.text, screen.elementCurrent.text });
        Assert.Equal("x11", storage[0].infoAmount.text);
        Assert.False(screen.saveButton.interactable);

        Click(storage[1]);  // 40 spells already: refused
        Assert.Equal("79", screen.totalCurrent.text);
        Click(storage[0]);  // an energy card is still taken
        Assert.Equal(new[] { "80", "40", "40" }, new[] { screen.totalCurrent.text, screen.elementCurrent.text, screen.spellCurrent.text });
        Assert.Equal("x10", storage[0].infoAmount.text);
        Assert.True(screen.saveButton.interactable);
        Assert.Equal(new[] { 0, 1 }, screen.storageDeck.values.Take(2).Select(c => c.CardID));  // the owned cards keep their ids
    }
}
