using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServer;
using story;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The story from the program: the main menu's story button opens the story menu (UI_Story_Chapter) over
/// the story library, a sub-chapter begins through UI_Story_Begin, and the code loads Story_Scene, which
/// StoryScene builds.
/// </summary>
public abstract class StoryTest : MenuTest
{
    protected storyMaster Story => StoryScene.Current?.Story;

    /// <summary>Opens the menu with ann's first slot holding save (bookmark|persistent|game|count, or none),
    /// waits for the story save and presses the story button.</summary>
    protected void OpenStory(string save = null, Action<StandInServer> set = null)
    {
        OpenMenu(s =>
        {
            if (save != null) s.StorySlots[Player] = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("s1", "s1|" + save), new KeyValuePair<string, string>("s2", "s2||||0"), new KeyValuePair<string, string>("s3", "s3||||0"),
            };
            set?.Invoke(s);
        });
        Assert.True(RunUntil(() => StorySave.slotIDs != null && (int)typeof(StorySave).GetField("LoadCount", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) <= 0
            && typeof(StorySave).GetField("PersistentFlags", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) != null));
        Menu.Buttons["UI_Story_Chapter"].onClick.Invoke();
    }

    protected static UI_Story_Chapter StoryMenu => Object.FindObjectOfType<UI_Story_Chapter>();

    /// <summary>The story scene, once the code has loaded it.</summary>
    protected bool InScene() => RunUntil(() => Story && SceneManager.GetActiveScene().name == StoryScene.Name, 30);

    /// <summary>Presses a button of the begin panel once it is open.</summary>
    protected void Begin(Func<UI_Story_Begin, GameObject> button)
    {
        UI_Story_Begin begin = null;
        Assert.True(RunUntil(() => (begin = Object.FindObjectOfType<UI_Story_Begin>()) != null));
        Assert.True(button(begin).activeSelf);
        button(begin).GetComponent<Button>().onClick.Invoke();
    }

    protected string Line => Text("dialogueLineObj");

    /// <summary>Clicks the dialogue area whenever it is shown, until done.</summary>
    protected bool ClickUntil(Func<bool> done, float seconds = 20) =>
        RunUntil(() => { if (Story && Field<GameObject>("advanceDialogueButton").activeSelf) Field<GameObject>("advanceDialogueButton").GetComponent<Button>().onClick.Invoke(); return done(); }, seconds);

    /// <summary>The decision buttons on show.</summary>
    protected DecisionButtonController[] Options => Field<GameObject>("decisionObj").GetComponentsInChildren<DecisionButtonController>().Where(b => b.name.EndsWith("(Clone)")).ToArray();

    protected GameObject Notice(int i) => Field<GameObject>("actionParent").transform.GetChild(i).gameObject;

    protected static void Press(KeyCode key) { Engine.PressKey(key); Engine.Step(); }

    /// <summary>Slot 0's save string on the server: id|bookmark|persistent|game|count.</summary>
    protected string[] ServerSlot() { lock (Server.StorySlots) return Server.StorySlots[Player][0].Value.Split('|'); }

    protected T Field<T>(string name) => SceneWiring.Get<T>(Story, name);
    protected string Text(string name) => Field<GameObject>(name).GetComponent<TextMeshProUGUI>().text;
}

public class StoryPlayTests : StoryTest
{
    [Theory]
    [InlineData(0, "Left it is.", "Onward!", "C1-1-left")]
    [InlineData(1, "Right it is.", "Carefully then.", "C1-1-right")]
    public void ANewPlayersStoryMenuBeginsTheFirstSceneWhichGoesOnFromTheChosenBranchToTheNextScene(int option, string chosen, string branch, string flag)
    {
        OpenStory();
        Assert.True(InScene());
        Assert.Equal("C1-1", StorySave.currentSubChapter);
        // The panels wait hidden until their scripts show them.
        Assert.Equal(0, Field<GameObject>("decisionObj").GetComponent<CanvasGroup>().alpha);
        Assert.False(Notice(0).activeSelf || Notice(1).activeSelf || Notice(2).activeSelf || Field<GameObject>("interludeParent").activeSelf);
        Assert.True(ClickUntil(() => Options.Length == 2));
        Assert.Equal("The Gate", Text("sceneNameObj"));
        Assert.Equal("(I must choose well.)", Line);
        Assert.Equal("Take the left path", Options[0].transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text);
        Options[option].GetComponent<Button>().onClick.Invoke();
        Assert.True(ClickUntil(() => Line == chosen));
        Assert.True(ClickUntil(() => Line == branch));
        // The branch's flag is kept in the save slot; courage rose on the left only.
        Assert.True(StorySave.GetFlagExists(flag));
        Assert.Equal(option == 0, StorySave.GetFlagExists("courage"));
        // The link opens the next scene (StoryScene builds its new storyMaster).
        Assert.True(ClickUntil(() => Line == "Welcome to the hall.", 40));
        Assert.Equal("The Hall", Text("sceneNameObj"));
        // Persistent flags: unlocked (GateSeen), set then deleted (GateVisits), mementos, the scene's completion key.
        Assert.True(StorySave.GetPersistentExists("GateSeen") && StorySave.GetPersistentExists("C1-1_Done"));
        Assert.False(StorySave.GetPersistentExists("GateVisits"));
        Assert.Equal(25, StorySave.GetPersistentValue("Mementos"));
        Assert.True(RunUntil(() => ServerSlot()[1].StartsWith("C1-2,-1,")));  // the next scene's bookmark, from its top
        string[] slot = ServerSlot();
        Assert.Contains("C1-1_Done,True", slot[2]);
        Assert.Contains(flag + ",True", slot[3]);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AFinishedSceneChosenInTheStoryMenuReplaysAndSkipsToTheDecision()
    {
        OpenStory("|C1-1_Done,True,0||1");
        // The chapter's list: C1-1 cleared, C1-2 opened by C1-1_Done.
        UI_Story_SubChapter_Button[] subs = null;
        Assert.True(RunUntil(() => (subs = Object.FindObjectsOfType<UI_Story_SubChapter_Button>().Where(b => b.name.EndsWith("(Clone)")).ToArray()).Length == 2));
        Assert.Equal(new[] { "C1-1", "C1-2" }, subs.Select(b => SceneWiring.Get<SubChapterInfo>(b, "data").name).OrderBy(n => n));
        subs.Single(b => SceneWiring.Get<SubChapterInfo>(b, "data").name == "C1-1").GetComponent<Button>().onClick.Invoke();
        Begin(b => b.buttonC);  // replay
        Assert.True(InScene());
        Assert.True(RunUntil(() => StorySave.slotIDs != null && Line == "We have reached the gate."));
        Press(KeyCode.S);
        Assert.True(storyMaster.skip && Notice(1).activeSelf);
        Assert.True(RunUntil(() => Options.Length == 2));  // held, it runs on to the decision, which ends it
        Assert.False(storyMaster.skip);
        Engine.ReleaseKey(KeyCode.S);
        Assert.True(RunUntil(() => !Notice(1).activeSelf));
        Assert.Empty(Engine.Exceptions);
    }
}

public class StoryControlTests : StoryTest
{
    [Fact]
    public void SkipIsRefusedAutoAdvancesTheLogKeepsTheLinesAndPauseSavesAndExitsToTheStoryMenuWhichContinues()
    {
        OpenStory();
        Assert.True(InScene());
        Assert.True(ClickUntil(() => Line == "Then we go in."));
        // No save has finished the scene: skip is refused with its notice.
        Press(KeyCode.S);
        Assert.False(storyMaster.skip);
        Assert.True(Notice(0).activeSelf);
        Engine.ReleaseKey(KeyCode.S);
        Press(KeyCode.A);
        Engine.ReleaseKey(KeyCode.A);
        Assert.True(storyMaster.auto);
        Assert.True(RunUntil(() => Notice(2).activeSelf));  // once the refusal's notice has shown
        Assert.True(RunUntil(() => Line == "What was that?!" && Field<GameObject>("advanceDialogueButton").activeSelf));  // no clicks
        Field<Button>("logButton").onClick.Invoke();
        Assert.True(storyMaster.menuLock);
        var entries = Object.FindObjectsOfType<UI_Story_Log_Button>().Where(b => b.name.EndsWith("(Clone)")).Select(b => b.GetComponentsInChildren<TextMeshProUGUI>(true)[1].text).ToList();
        Assert.Equal(new[] { "We have reached the gate.", "Then we go in.", "Quickly!", "What was that?!" }, entries);
        Assert.True(RunUntil(() => !storyMaster.auto));  // a menu ends auto mode
        Field<Button>("pauseButton").onClick.Invoke();  // closes the log, opens the pause menu
        Field<UI_Story_Pause>("pauseParent").GetComponentsInChildren<Button>()[0].onClick.Invoke();  // exit, saving
        // The bookmark reaches the server, its reply closes the saving screen and the main menu opens on the story menu.
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == MainMenuScene.Name && StoryMenu != null, 30));
        Assert.StartsWith("C1-1,10,", ServerSlot()[1]);  // the row on show
        // The story menu offers to continue from the bookmark, which opens the scene at that row.
        Assert.True(RunUntil(() => StoryMenu.continueGroupParent.activeSelf));
        StoryMenu.continueGroupParent.transform.GetChild(3).GetComponent<Button>().onClick.Invoke();
        Begin(b => b.buttonC);  // continue
        Assert.True(InScene());
        Assert.True(RunUntil(() => Line == "What was that?!"));
        Assert.Equal("10", Scene.Library.Get_String("sceneStartFlag").value);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheSaveSlotsPanelTakesAnEmptySlotAsTheStorysSlot()
    {
        OpenStory("|C1-1_Done,True,0||1");
        Assert.True(RunUntil(() => StoryMenu != null));
        StoryMenu.save_button.onClick.Invoke();
        UI_Story_Save_Button[] slots = null;
        Assert.True(RunUntil(() => (slots = Object.FindObjectsOfType<UI_Story_Save_Button>().Where(b => b.name.EndsWith("(Clone)")).ToArray()).Length == 3));
        slots.Single(b => b.SlotNumber.text == "2").loadButton.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1, StorySave.slot);
        Assert.True(RunUntil(() => Player.StorySlot == "1"));  // the chosen slot, kept on the server's profile
        // The slot is made by stamping its time, kept on the server; the panel is built again from the save.
        Assert.True(RunUntil(() => { lock (Server.StorySlots) return Server.StorySlots[Player][1].Value.Split('|')[1] != ""; }));
        Assert.True(RunUntil(() => Object.FindObjectsOfType<UI_Story_Save_Button>().Count(b => b.name.EndsWith("(Clone)") && b.bookmark.activeSelf && b.SlotNumber.text == "2") == 1));
        Assert.Empty(Engine.Exceptions);
    }
}

public class StoryRuleTests : StoryTest
{
    [Fact]
    public void WithoutTheServersSlotsThreeEmptySlotsAreUsedAfterThreeSecondsAndTheStoryPlaysOffline()
    {
        OpenMenu(s => s.Handlers.Remove(PacketKind.getSaveSlotList));
        Assert.Null(StorySave.slotIDs);
        Assert.True(RunUntil(() => StorySave.slotIDs != null));
        Assert.Equal(new string[3], StorySave.slotIDs);
        Menu.Buttons["UI_Story_Chapter"].onClick.Invoke();
        Assert.True(InScene());
        Assert.True(ClickUntil(() => Options.Length == 2));
    }

    [Fact]
    public void ASlotTheServerKeepsWithoutASaveCountStillLoads()
    {
        OpenStory("|UnlockInterlude,True,0,Mementos,True,60||");
        Assert.True(RunUntil(() => StoryMenu != null && StoryMenu.mementoButtonParent.activeSelf));
        Assert.Equal(60, StorySave.GetPersistentValue("Mementos"));
    }
}

public class StoryInterludeTests : StoryTest
{
    [Fact]
    public void ATopicOpenedByAFlagTakesMementosAndIsMarkedDoneOncePlayed()
    {
        OpenStory("|UnlockInterlude,True,0,GateSeen,True,0,Mementos,True,60||1");
        Assert.True(RunUntil(() => StoryMenu != null && StoryMenu.mementoButtonParent.activeSelf));
        StoryMenu.mementoButtonParent.GetComponent<Button>().onClick.Invoke();
        Assert.True(InScene());
        // The intro's INT row opens the interlude; the topic opened by GateSeen is listed and shown.
        Assert.True(ClickUntil(() => Object.FindObjectsOfType<UI_Story_Interlude_TopicButton>().Any(b => b.name.EndsWith("(Clone)"))));
        var interlude = Object.FindObjectOfType<UI_Story_Interlude>();
        Button action = interlude.actionButton.GetComponent<Button>();
        Engine.RunFor(1);
        int Mementos() => StorySave.GetPersistentValue("Mementos");
        int Progress() => StorySave.GetPersistentValue("Topic-1-1_Progress");
        action.onClick.Invoke();  // 25 spent
        Assert.Equal((35, 25), (Mementos(), Progress()));
        interlude.infoRefundButton.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.Equal((60, 0), (Mementos(), Progress()));
        action.onClick.Invoke();
        action.onClick.Invoke();  // the cost (50) is met: unlocked
        Assert.Equal((10, -2), (Mementos(), Progress()));
        Engine.RunFor(3.5f);
        action.onClick.Invoke();  // play
        Assert.True(ClickUntil(() => Line == "This map shows the gate."));
        Assert.True(ClickUntil(() => Progress() == -3));  // played through: done
        Assert.Empty(Engine.Exceptions);
    }
}
