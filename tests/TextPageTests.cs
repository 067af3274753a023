/*
 * Drives the settings' account tab from the main menu and checks the manage tab and the text pages
 * it opens. OpenManageTab builds the menu and settings, Press routes clicks through
 * SettingsScreen, and Shown finds the one open UI_Text_Display. Get reads that display's private
 * fields by reflection, so the checks stand on the field names as they are.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The manage tab of the settings and the text pages it opens (UI_Text_Display): credits, terms of use,
// privacy policy, and its web button.
public class TextPageTests : MenuTest
{
    /// <summary>Opens the menu, its settings and their account tab; the manage tab once it shows.</summary>
    UI_Manage_Tab OpenManageTab()
    {
        OpenMenu();
        Settings_Master settings = SettingsScreen.Open(Menu);
        SettingsScreen.Press(settings.tabParent.transform.Find("Account"));
        UI_Manage_Tab tab = Object.FindObjectOfType<UI_Manage_Tab>();
        Assert.NotNull(tab);
        // Opening the account tab hides the options list; the test's end checks that it comes
        // back.
        Assert.False(settings.listParent.activeSelf);
        Engine.RunFor(1f);
        return tab;
    }

    /// <summary>
    /// Null while no page is open; SingleOrDefault throws if two are open at once.
    /// </summary>
    static UI_Text_Display Shown() => Object.FindObjectsOfType<UI_Text_Display>().SingleOrDefault();

    /// <summary>
    /// A misspelled field name makes GetField return null, and the test then fails with a
    /// NullReferenceException.
    /// </summary>
    static T Get<T>(object o, string field) =>
        (T)o.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

    static string Text(UI_Text_Display d, string field) => Get<TMP_Text>(d, field).text;

    static void Press(UI_Manage_Tab tab, string button) => SettingsScreen.Press(tab.buttonParent.transform.Find(button));

    [Fact]
    public void TheManageTabOpensCreditsTermsAndPrivacyAndTheWebButtonItsAddress()
    {
        UI_Manage_Tab tab = OpenManageTab();
        Assert.Equal("ann<br>" + SpashScreenCanvas.ObfuscateEmail("ann@example.com"), tab.textField.text);
        Press(tab, "Credits");
        // The page can show before its count is filled, so the wait is for both.
        Assert.True(RunUntil(() => Shown() != null && Text(Shown(), "credits_count") != ""));
        UI_Text_Display credits = Shown();
        Transform list = Get<GameObject>(credits, "credits_listLayout").transform;
        Assert.Equal("1/2", Text(credits, "credits_count"));
        // Children from index 1 are the entries, so with four children the range gives indexes 1,
        // 2 and 3.
        Assert.Equal(new[] { "Game design", "Programming", "Art" }, Enumerable.Range(1, list.childCount - 1).Select(i => list.GetChild(i).GetChild(0).GetComponent<TMP_Text>().text));
        // The button is the parent of the credits_next text.
        SettingsScreen.Press(Get<TMP_Text>(credits, "credits_next").transform.parent);
        // One frame lets the second page fill in before it is read.
        Engine.Step();
        Assert.Equal("2/2", Text(credits, "credits_count"));
        Assert.Equal("Music and sound", list.GetChild(1).GetChild(0).GetComponent<TMP_Text>().text);
        SettingsScreen.Press(Get<Button>(credits, "closeButton"));
        Assert.True(RunUntil(() => Shown() == null));

        Press(tab, "Terms");
        Assert.True(RunUntil(() => Shown() != null));
        Assert.Equal("Terms of Use", Text(Shown(), "agreements_title"));
        Assert.StartsWith("By playing the game", Text(Shown(), "agreements_description"));
        SettingsScreen.Press(Get<Button>(Shown(), "closeButton"));
        Assert.True(RunUntil(() => Shown() == null));
        Press(tab, "Privacy");
        Assert.True(RunUntil(() => Shown() != null));
        Assert.Equal("Privacy Policy", Text(Shown(), "agreements_title"));

        // The Community button sits on the tab itself, not under its buttonParent.
        SettingsScreen.Press(tab.transform.Find("Community"));
        Assert.Equal(new[] { MainMenuScene.CommunityUrl }, Engine.OpenedUrls);

        // Another tab of the settings puts the options back in its place.
        Settings_Master settings = Object.FindObjectOfType<Settings_Master>();
        SettingsScreen.Press(settings.tabParent.GetComponentsInChildren<UI_Settings_Tab>().Last());
        Assert.False(tab.gameObject.activeSelf);
        Assert.True(settings.listParent.activeSelf);
    }
}
