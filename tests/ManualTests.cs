/*
 * Seeds the server's read entries for the player, opens the manual through the trial home's
 * tutorial button, and reads the manual's private fields through MenuParts.Get to check the entry
 * shown, each entry's read mark and the AddManualFlag packets sent.
 */
using System.Linq;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MenuParts;

// The manual, opened from the trial home's tutorial button: its entries from Resources/Manual_Text, the entries read kept on the server.
public class ManualTests : MenuTest
{
    /// <summary>
    /// Set by OpenManual's wait; Entry, ShownRead and Shown all read it, so OpenManual must run
    /// first.
    /// </summary>
    UI_Manual manual;

    /// <summary>Opens the menu, the trial home and its tutorial button, the server holding the entries already read.</summary>
    protected virtual void OpenManual(params string[] flags)
    {
        OpenMenu(s => s.ManualFlags[Player.Id.ToString()] = flags.ToList());
        Menu.Buttons["UI_Trial_Home"].onClick.Invoke();
        UI_Trial_Home home = null;
        Assert.True(RunUntil(() => (home = Object.FindObjectOfType<UI_Trial_Home>()) != null));
        Engine.Step();
        Click(Get<Button>(home, "home_tutorial_button"));
        // Waiting for entry 1_1 too means the entry list is filled before a test reads it.
        Assert.True(RunUntil(() => (manual = Object.FindObjectOfType<UI_Manual>()) != null && Entry("1_1") != null));
    }

    UI_Manual_Entry_Button Entry(string id) =>
        Get<Transform>(manual, "entryList").GetComponentsInChildren<UI_Manual_Entry_Button>().FirstOrDefault(b => Get<string>(b, "value") == id);
    /// <summary>
    /// A read entry's readImg is exactly half-transparent black; any other colour counts as new.
    /// </summary>
    bool ShownRead(string id) => Get<Image>(Entry(id), "readImg").color == new Color(0, 0, 0, 0.5f);
    string Shown => Get<TMP_Text>(manual, "entryTitle").text;
    /// <summary>
    /// The player's id string keys Server.ManualFlags and starts each AddManualFlag text, as in
    /// Flags + "|1_1".
    /// </summary>
    string Flags => Player.Id.ToString();

    [Fact]
    public void TheTrialHomeOpensTheManualAtItsFirstEntryAndMarksItRead()
    {
        OpenManual();
        Assert.Equal("The Trial", Shown);
        Assert.StartsWith("A match is played in stages", Get<TMP_Text>(manual, "entryText").text);
        Assert.Equal(4, Get<Transform>(manual, "entryList").childCount);
        Assert.True(ShownRead("1_1"));
        Assert.True(RunUntil(() => Server.ManualFlags[Flags].Contains("1_1")));
        Engine.RunFor(0.5f);
        Assert.Equal(1f, Get<GameObject>(manual, "animationParent").GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void AnEntryIsNewUntilReadAndIsMarkedOnlyOnce()
    {
        OpenManual("1_3");
        Assert.True(ShownRead("1_3"));
        Assert.False(ShownRead("1_2"));
        Click(Entry("1_2"));
        Assert.Equal("Energy", Shown);
        Assert.True(ShownRead("1_2"));
        Click(Entry("1_3"));
        Assert.Equal("Heroes", Shown);
        Assert.True(RunUntil(() => Server.ManualFlags[Flags].Contains("1_2")));
        Engine.RunFor(1);
        // 1_3 was seeded as read, so clicking it sends nothing; only 1_1, marked on opening, and
        // 1_2 are sent.
        Assert.Equal(new[] { Flags + "|1_1", Flags + "|1_2" }, Server.Received.Where(p => p.Type == PacketKind.AddManualFlag).Select(p => p.Text));
    }
}
