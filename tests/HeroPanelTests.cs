/*
 * Drives a hero's panel from the main menu's deck options and checks its skins, its side and its
 * artwork viewer. The setup unlocks two skins and whitelists a third, which is listed but shown
 * locked, while a fourth skin is not listed. Choosing the locked skin changes nothing; choosing
 * skin 1 and changing the side decides which artwork the viewer shows. Closing the panel sends the
 * chosen skin to the server and stores it in the player save.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// A hero's panel in the deck menu, from the main screen: its skins, its side and its artwork.
public class HeroPanelTests : MenuTest
{
    /// <summary>
    /// Reads a private instance field by name through reflection and casts it to T.
    /// </summary>
    static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    static void Press(Component panel, string button) => panel.transform.Find(button).GetComponent<Button>().onClick.Invoke();

    [Fact]
    public void ASkinChosenOnTheHerosPanelIsKeptAndItsArtworkShown()
    {
        OpenMenu(s =>
        {
            Player.Unlocks.AddRange(new[] { "BASE_KROKOS_0", "BASE_KROKOS_1" });
            s.SkinWhitelist.Add("BASE_KROKOS_2");
        });
        Menu.Buttons["UI_Deck_Options"].onClick.Invoke();
        UI_Deck_Options options = null;
        Assert.True(RunUntil(() => (options = Object.FindObjectOfType<UI_Deck_Options>()) != null));
        options.transform.Find("Hero Deck").GetComponent<Button>().onClick.Invoke();
        UI_Deck_Hero_Panel panel = null;
        Transform skins = null;
        // Rows are taken from children 1 to 3, so child 0 is skipped and four children means three
        // skin rows.
        Assert.True(RunUntil(() => (panel = Object.FindObjectOfType<UI_Deck_Hero_Panel>()) != null && (skins = Get<GameObject>(panel, "skinListParent").transform).childCount == 4));
        var rows = Enumerable.Range(1, 3).Select(i => skins.GetChild(i).GetComponent<UI_Deck_Skin_Button>()).ToList();
        // Skins 0 and 1 unlocked, 2 whitelisted (shown locked), 3 left out.
        Assert.Contains("'BASE_KROKOS_2'", rows[2].transform.GetChild(0).GetComponent<TMP_Text>().text);
        Assert.Equal(0.5f, rows[2].GetComponent<CanvasGroup>().alpha);
        rows[2].GetComponent<Button>().onClick.Invoke();
        // Pressing the locked skin leaves the stored skin key on skin 0.
        Assert.Equal("SKIN_BASE_KROKOS_0", Save.GetHeroSkinUnlockKey(MainMenuHeroScoll.Heroes.base_krokos));

        EventSystem.current.SetSelectedGameObject(rows[1].gameObject);
        rows[1].GetComponent<Button>().onClick.Invoke();
        Engine.RunFor(1);
        Press(panel, "Change Side");
        Engine.RunFor(1);
        // After changing the side, the panel is no longer on the light side.
        Assert.NotEqual(Save.lightSkin, panel.currentSide);

        Press(panel, "View Artwork");
        UI_Deck_Artwork_View viewer = null;
        Assert.True(RunUntil(() => (viewer = Object.FindObjectOfType<UI_Deck_Artwork_View>()) != null));
        Engine.RunFor(2);
        Assert.Empty(Engine.Exceptions);  // its own camera started too
        Assert.Equal(Resource_Master.Get_Hero_File(MainMenuHeroScoll.Heroes.base_krokos, 4), Get<Image>(viewer, "heroCard").sprite.name);  // skin 1, dark side
        Assert.Contains("'BASE_KROKOS_ARTIST_1'", Get<TMP_Text>(viewer, "artist").text);
        Get<GameObject>(viewer, "exitButton").GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => viewer == null));

        Press(panel, "Close");
        // Closing the panel sends the skin setting to the server, and only skin 1 is recorded.
        Assert.True(RunUntil(() => Player.SkinSettings.Count > 0));
        Assert.Equal(new[] { "SKIN_BASE_KROKOS_1" }, Player.SkinSettings);
        Assert.Equal(9, Scene.Library.Get_Int("MainMenuPanel").value);
        Assert.True(RunUntil(() => Object.FindObjectOfType<UI_Deck_Options>() != null));
        // A new save object, once Init has run, also has the setting, so it is kept outside the
        // panel's own save object.
        var reread = ScriptableObject.CreateInstance<PlayerSaveObj>();
        reread.Init();
        Assert.True(reread.CheckSkinSetting("SKIN_BASE_KROKOS_1"));
    }
}
