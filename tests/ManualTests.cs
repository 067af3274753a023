using System.Linq;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MenuParts;

public class ManualTests : ServerTest
{
    UI_Manual manual;

    /// <summary>Boots, then opens the manual from the trial home's tutorial button, the server holding flags already read.</summary>
    void OpenManual(params string[] flags)
    {
        StartServer(s => s.ManualFlags["0"] = flags.ToList());
        SceneWiring.Prefab<UI_Manual>("UI_Manual", m =>
        {
            UI_Manual_Entry_Button entry = Get<UI_Manual_Entry_Button>(m, "entryPrefab");
            entry.gameObject.AddComponent<Button>();
            entry.gameObject.AddComponent<Text_Resrouces>();
        });
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null));
        var processing = SceneWiring.Build<Sydavik_methodProcessing_Interface>("MethodProcessing");
        Reply(Scene, 32, processing.Recive_Manual);
        // The trial home's screen is not built: only the packet maker its Start takes (UI_Trial_Home:104).
        var home = new GameObject("Trial Home");
        home.SetActive(false);
        Set(home.AddComponent<UI_Trial_Home>(), "packetMaker", PacketMaker.me);
        home.GetComponent<UI_Trial_Home>().Open_Tutorial();
        Assert.True(RunUntil(() => (manual = Object.FindObjectOfType<UI_Manual>()) != null && Entry("1_1") != null));
    }

    UI_Manual_Entry_Button Entry(string id) =>
        Get<Transform>(manual, "entryList").GetComponentsInChildren<UI_Manual_Entry_Button>().FirstOrDefault(b => Get<string>(b, "value") == id);
    bool ShownRead(string id) => Get<Image>(Entry(id), "readImg").color == new Color(0, 0, 0, 0.5f);
    string Shown => Get<TMP_Text>(manual, "entryTitle").text;

    [Fact]
    public void TheTrialHomeOpensTheManualAtItsFirstEntryAndMarksItRead()
    {
        OpenManual();
        Assert.Equal("The Trial", Shown);
        Assert.StartsWith("A match is played in stages", Get<TMP_Text>(manual, "entryText").text);
        Assert.Equal(4, Get<Transform>(manual, "entryList").childCount);
        Assert.True(ShownRead("1_1"));
        Assert.True(RunUntil(() => Server.ManualFlags["0"].Contains("1_1")));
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
        Assert.True(RunUntil(() => Server.ManualFlags["0"].Contains("1_2")));
        Engine.RunFor(1);
        Assert.Equal(new[] { "0|1_1", "0|1_2" }, Server.Received.Where(p => p.Type == PacketKind.AddManualFlag).Select(p => p.Text));
    }
}
