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
    public static UI_Deck_Custom OpenDeckScreen(List<int> deckSave = null)
    {
        var library = System_Scriptable_Data_Library.instance;
        if (library == null) library = new GameObject("Library").AddComponent<System_Scriptable_Data_Library>();
        library.Get_Int_List("deckSave").value = deckSave ?? DeckListObj.GenerateDeckString(library.Get_Int_List("deckSave"),
            DeckListObj.GenerateDefaultDeck(ScriptableObject.CreateInstance<DeckListObj>()), 0);
        if (PacketMaker.me == null)
        {
            packets = ScriptableObject.CreateInstance<NetworKPacket_Queue_Data>();
            new GameObject("PacketMaker").AddComponent<PacketMaker>().data = packets;
        }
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

    static NetworKPacket_Queue_Data packets;

    static string Sent(PacketType type) =>
        packets.Value.Where(p => p.Type == type).Select(p => System.Text.Encoding.UTF8.GetString(p.Data.data)).LastOrDefault();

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
        Assert.Equal(new[] { 30, 30 }, screen.storageDeck.values.Take(2).Select(c => c.CardID));  // the owned cards keep their kind ids
    }

    [Fact]
    public void ADeckOfEightyIsSavedAndEquipped()
    {
        UI_Deck_Custom screen = OpenDeckScreen();
        var storage = Shown<UI_Deck_Custom_StorageCard>(screen.storageParent);
        Click(Shown<UI_Deck_Custom_DeckCard>(screen.deckParent)[5]);  // a red spell A out: 79
        Click(storage[0]);                                              // a red energy in: 80
        Click(screen.saveButton);
        int[] saved = Sent(PacketType.SaveDeck).Split('|')[1].Split(',').Select(int.Parse).ToArray();
        Assert.Equal("0", Sent(PacketType.SaveDeck).Split('|')[0]);
        Assert.Equal(80, saved.Length);
        Assert.Equal(11, saved.Count(code => code == 61));
        Assert.Equal(saved, DeckListObj.DeckToSave(DeckListObj.GetSlotFromSave(System_Scriptable_Data_Library.instance.Get_Int_List("deckSave"), 0)));
        Assert.False(screen.saveButton.interactable);

        screen.slotButtonB.Select();
        Engine.RunFor(2);
        Assert.Equal("0", screen.totalCurrent.text);
        Click(screen.equipButton);
        Assert.Equal("1", Sent(PacketType.SetActiveDeck));
        Assert.Equal(1, System_Scriptable_Data_Library.instance.Get_Int("CurrentDeckSlot").value);
        Assert.True(screen.slotButtonB.transform.GetChild(1).gameObject.activeSelf);
        Assert.False(screen.slotButtonA.transform.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void SaveNeedsExactlyEightyCards()
    {
        var save = new List<int> { 0 };
        save.AddRange(DeckListObj.DeckToSave(DeckListObj.GenerateDefaultDeck(ScriptableObject.CreateInstance<DeckListObj>())));
        save.AddRange(new[] { 60, 60, -1 });  // 82 cards held
        UI_Deck_Custom screen = OpenDeckScreen(save);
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

    [Fact]
    public void TheSaveListKeepsEachSlotsDeck()
    {
        var save = new IntList_Reference { UseConstant = true, constantValue = new List<int>() };
        DeckListObj deck = DeckListObj.GenerateDefaultDeck(ScriptableObject.CreateInstance<DeckListObj>());
        Assert.Equal(80, deck.values.Count);
        Assert.Equal(40, deck.values.Count(c => c.CardType == 6));
        save.value = DeckListObj.GenerateDeckString(save, deck, 2);
        var small = ScriptableObject.CreateInstance<DeckListObj>();
        small.values = Cards(11, 25, 63, 84);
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

// The deck screen against the stand-in server, signed in through the boot scene.
public class DeckServerTests : ServerTest
{
    [Fact]
    public void TheMenuLoadsTheServersDecksAndTheServerKeepsTheSavedOne()
    {
        GameServer.Account ann = null;
        string defaultDeck = string.Join(",", DeckListObj.DeckToSave(DeckListObj.GenerateDefaultDeck(ScriptableObject.CreateInstance<DeckListObj>())));
        StartServer(s => { ann = s.AddAccount("ann", "ann@example.com", "Password1", "token-1"); ann.Decks[1] = defaultDeck; });
        var stored = ScriptableObject.CreateInstance<PlayerSaveObj>();
        stored.loginToken.value = "token-1";
        stored.WriteFile();
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null && Scene.Library.UI_PlayerSave.isLoggedIn));
        IntList_Reference deckSave = Scene.Library.Get_Int_List("deckSave");
        var menu = SceneWiring.Build<MainMenu_Interface>("MainMenu", m =>  // its deck list is the saved decks' list
            typeof(MainMenu_Interface).GetField("deckLists", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(m, deckSave));
        var loaded = new Method_Processor_Syetem.ObjectEvent();
        loaded.AddListener(menu.LoadAllDecks);
        Scene.Replies.methodEvents.Add(new Method_Processor_Syetem.Method_Event { id = 24, name = "LoadAllDecks", someEvent = loaded });
        Assert.True(RunUntil(() => deckSave.value.Count > 0));
        Assert.Equal("1|" + defaultDeck, "1|" + string.Join(",", DeckListObj.DeckToSave(DeckListObj.GetSlotFromSave(deckSave, 1))));

        UI_Deck_Custom screen = DeckTests.OpenDeckScreen(deckSave.value);
        screen.slotButtonB.Select();
        Engine.RunFor(2);
        Assert.Equal("80", screen.totalCurrent.text);
        DeckTests.Shown<UI_Deck_Custom_DeckCard>(screen.deckParent)[0].GetComponent<Button>().onClick.Invoke();
        DeckTests.Shown<UI_Deck_Custom_StorageCard>(screen.storageParent)[0].GetComponent<Button>().onClick.Invoke();
        screen.saveButton.onClick.Invoke();
        List<int> saved = DeckListObj.DeckToSave(DeckListObj.GetSlotFromSave(deckSave, 1));
        Assert.True(RunUntil(() => ann.Decks[1] != defaultDeck));
        Assert.Equal(string.Join(",", saved), ann.Decks[1]);
        screen.equipButton.onClick.Invoke();
        Assert.True(RunUntil(() => ann.ActiveDeck == 1));
    }
}

// Hero skins and the artwork viewer (issue 12, job 3).
public class HeroSkinTests : EngineTest
{
    [Fact]
    public void TheViewerShowsTheChosenSkinsArtworkOnItsSide()
    {
        new GameObject("Library").AddComponent<System_Scriptable_Data_Library>();
        SceneWiring.Build<Camera>("Main Camera", c => c.gameObject.tag = "MainCamera");
        SceneWiring.Build<CameraManager>("UI Camera", m => m.gameObject.AddComponent<Camera>());
        var art = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        Engine.RegisterAsset(Resource_Master.Get_Hero_File(MainMenuHeroScoll.Heroes.base_krokos, 4), art);

        var viewer = SceneWiring.Build<UI_Deck_Artwork_View>("UI_Artwork_Viewer", v =>
        {
            v.gameObject.AddComponent<Text_Resrouces>();
            v.gameObject.AddComponent<CanvasScaleHelper>();
            for (int i = 0; i < 2; i++)
            {
                v.transform.GetChild(i).gameObject.AddComponent<Canvas>();
                DeckTests.Node("layer", v.transform.GetChild(i));
            }
        });
        viewer.Show_Menu_Deck(MainMenuHeroScoll.Heroes.base_krokos, false, 3);  // skin 1, dark side
        Engine.RunFor(2);
        var fields = BindingFlags.Instance | BindingFlags.NonPublic;
        Assert.Same(art, ((Image)typeof(UI_Deck_Artwork_View).GetField("heroCard", fields).GetValue(viewer)).sprite);
        Assert.Contains("'BASE_KROKOS_ARTIST_1'", ((TMP_Text)typeof(UI_Deck_Artwork_View).GetField("artist", fields).GetValue(viewer)).text);
    }
}
