using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The equipped deck in a match (issue 12, job 2).
public class DealTests : EngineTest
{
    [Fact]
    public void AMatchDealsTheEquippedDeck()
    {
        var library = new GameObject("Library").AddComponent<System_Scriptable_Data_Library>();
        IntList_Reference deckSave = library.Get_Int_List("deckSave");
        var equipped = ScriptableObject.CreateInstance<DeckListObj>();
        equipped.values = DeckTests.Cards(Enumerable.Repeat(61, 40).Concat(Enumerable.Repeat(25, 40)).ToArray());
        deckSave.value = DeckListObj.GenerateDeckString(deckSave, DeckListObj.GenerateDefaultDeck(ScriptableObject.CreateInstance<DeckListObj>()), 0);
        deckSave.value = DeckListObj.GenerateDeckString(deckSave, equipped, 1);
        library.Get_Int("CurrentDeckSlot").value = 1;
        var deck = SceneWiring.Build<Deck_System>("Deck", d => { d.loadedDecks = deckSave; d.isHost.value = 1; });
        Engine.Step();
        Assert.Equal(equipped.values.Select(c => (c.CardType, c.CardSuit, c.SpellType)), deck.cardDeck.value.Select(c => (c.CardType, c.CardSuit, c.SpellType)));
        Assert.Equal(Enumerable.Range(0, 80), deck.deckOrder.value.OrderBy(i => i));
    }
}

// A hero's panel in the deck menu, signed in through the boot scene.
public class HeroPanelTests : ServerTest
{
    static readonly BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic;

    // The panel as its prefab holds it: the menu frame first, the hero carousel inside it, the skin rows' template.
    static UI_Deck_Hero_Panel OpenHeroPanel()
    {
        return SceneWiring.Build<UI_Deck_Hero_Panel>("UI_Deck_Hero_Panel", panel =>
        {
            panel.gameObject.AddComponent<Canvas>();
            panel.gameObject.AddComponent<Text_Resrouces>();
            GameObject frame = DeckTests.Node("frame", panel.transform, 2);
            frame.transform.SetSiblingIndex(0);
            frame.AddComponent<MenuPanelAnimator>();
            var summon = DeckTests.Node("summon", frame.transform.GetChild(1)).AddComponent<UI_Trial_Summon>();
            summon.gameObject.AddComponent<GraphicRaycaster>();
            DeckTests.Node("group", summon.transform, 9);
            typeof(UI_Trial_Summon).GetField("locatorParent", Fields).SetValue(summon, DeckTests.Node("locators", summon.transform, 5));
            GameObject card = DeckTests.Node("card", summon.transform, 4, 3);
            card.SetActive(false);
            typeof(UI_Trial_Summon).GetField("cardRef", Fields).SetValue(summon, card);
            SceneWiring.Wire(card.AddComponent<UI_Trial_Summon_Card>());
            SceneWiring.Wire(summon);
            GameObject skins = DeckTests.Node("skins", panel.transform);
            GameObject row = DeckTests.Node("row", skins.transform, 2);
            SceneWiring.Wire(row.AddComponent<UI_Deck_Skin_Button>());
            row.SetActive(false);
            typeof(UI_Deck_Hero_Panel).GetField("skinListParent", Fields).SetValue(panel, skins);
        });
    }

    [Fact]
    public void ASkinChosenOnTheHerosPanelIsKept()
    {
        GameServer.Account ann = null;
        StartServer(s =>
        {
            ann = s.AddAccount("ann", "ann@example.com", "Password1", "token-1");
            ann.Unlocks.AddRange(new[] { "BASE_KROKOS_0", "BASE_KROKOS_1" });
            s.SkinWhitelist.Add("BASE_KROKOS_2");
        });
        var stored = ScriptableObject.CreateInstance<PlayerSaveObj>();
        stored.loginToken.value = "token-1";
        stored.WriteFile();
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null && Scene.Library.UI_PlayerSave.isLoggedIn));

        UI_Deck_Hero_Panel panel = OpenHeroPanel();
        Engine.RunFor(2);
        var skins = (GameObject)typeof(UI_Deck_Hero_Panel).GetField("skinListParent", Fields).GetValue(panel);
        var rows = DeckTests.Shown<UI_Deck_Skin_Button>((RectTransform)skins.transform);
        Assert.Equal(3, rows.Count);  // skins 0 and 1 unlocked, 2 whitelisted (shown locked), 3 left out
        Assert.Contains("'BASE_KROKOS_2'", rows[2].transform.GetChild(0).GetComponent<TMP_Text>().text);
        Assert.Equal(0.5f, rows[2].GetComponent<CanvasGroup>().alpha);
        rows[2].GetComponent<Button>().onClick.Invoke();
        Assert.Equal("SKIN_BASE_KROKOS_0", Scene.Library.UI_PlayerSave.GetHeroSkinUnlockKey(MainMenuHeroScoll.Heroes.base_krokos));

        EventSystem.current.SetSelectedGameObject(rows[1].gameObject);
        rows[1].GetComponent<Button>().onClick.Invoke();
        Engine.RunFor(1);
        panel.Change_Side();
        Engine.RunFor(1);
        Assert.NotEqual(Scene.Library.UI_PlayerSave.lightSkin, panel.currentSide);
        panel.Close_Menu();
        Assert.True(RunUntil(() => ann.SkinSettings.Count > 0));
        Assert.Equal(new[] { "SKIN_BASE_KROKOS_1" }, ann.SkinSettings);
        Assert.Equal(9, Scene.Library.Get_Int("MainMenuPanel").value);
        var reread = ScriptableObject.CreateInstance<PlayerSaveObj>();
        reread.Init();
        Assert.True(reread.CheckSkinSetting("SKIN_BASE_KROKOS_1"));
    }
}
