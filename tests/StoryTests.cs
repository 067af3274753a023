using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using story;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The story scene over the boot scene: the storyMaster and the objects it holds, the save-slot replies in the table.</summary>
public abstract class StoryTest : ServerTest
{
    protected storyMaster Story;

    protected void Boot(bool server = true)
    {
        if (server) StartServer();
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null || !server && BootScene.ShownNotice() != null));
        SceneWiring.Build<Input_Master>("Input");
        // The loading screen's saving text is looked up through its Text_Resrouces.
        Engine.TryGetAsset("LoadingCanvas", out Object loading);
        ((GameObject)loading).AddComponent<Text_Resrouces>();
        Scene.Library.UI_PlayerSave.SetLocale(0);  // English, as the first run's language choice sets it
        // The story library: chapter 1 with C1-1 and C1-2 (opened by C1-1_Done); the interlude library: a topic opened by GateSeen.
        ChapterInfo chapter = Engine.CreateAsset<ChapterInfo>(c => { c.name = "Chapter1"; c.TitleKey = "CHAPTER_1"; });
        chapter.SubChapters = new[] { Sub("C1-1", "Chapter1/C1-1", "C1-1_Done", chapter), Sub("C1-2", "Chapter1/C1-2", "C1-2_Done", chapter, 0, "C1-1_Done") };
        Scene.Library.storyChapterLibrary.Chapters = new List<ChapterInfo> { chapter };
        ChapterInfo topics = Engine.CreateAsset<ChapterInfo>(c => c.name = "Interlude1");
        topics.SubChapters = new[] { Sub("Topic-1-1", "Interlude/Topic-1-1", "Topic-1-1", topics, 50, "GateSeen") };
        Scene.Library.interludeChapterLibrary.Chapters = new List<ChapterInfo> { topics };
        // The story scene is scene 3 of the build (the loading screen opens it by index).
        Engine.SceneBuilders["Story_Scene"] = () => BuildStory();
        Engine.SceneBuilders["MainMenu_Secene"] = () => BuildNetwork();
    }

    static SubChapterInfo Sub(string name, string file, string key, ChapterInfo parent, int cost = 0, params string[] unlock) => Engine.CreateAsset<SubChapterInfo>(s =>
    { s.name = name; s.ScriptFileName = "Scripts/" + file; s.onCompleteUnlockKey = key; s.parentChapter = parent; s.CostToUnlock = cost; s.UnlockKeys = unlock; s.TitleKey = name; });

    /// <summary>Opens a sub-chapter's scene as UI_Story_Begin leaves it: file, start flag and the save's current sub-chapter.</summary>
    protected storyMaster Play(string sub, string flag = "")
    {
        StorySave.currentSubChapter = sub;
        Scene.Library.Get_String("sceneFileName").value = Scene.Library.storyChapterLibrary.Chapters[0].SubChapters.First(s => s.name == sub).ScriptFileName;
        Scene.Library.Get_String("sceneStartFlag").value = flag;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Story_Scene");
        Engine.Step();
        return Story;
    }

    /// <summary>A scene's event system and network objects, the save-slot replies in its reply table.</summary>
    void BuildNetwork()
    {
        SceneWiring.Build<UnityEngine.EventSystems.EventSystem>("EventSystem");
        SceneWiring.Build<PacketMaker>("PacketMaker");
        SceneWiring.Build<SendPacket_System>("SendPacket");
        var setup = SceneWiring.Build<Sydavik_ClientSetup_Interface>("ClientSetup");
        var table = new List<Method_Processor_Syetem.Method_Event>();
        void On(int id, params Action<object>[] handlers)
        {
            var e = new Method_Processor_Syetem.ObjectEvent();
            foreach (Action<object> h in handlers) e.AddListener(o => h(o));
            table.Add(new Method_Processor_Syetem.Method_Event { id = id, someEvent = e });
        }
        On(39, o => setup.GetSaveSLotListReturn(o), o => setup.CheckSlotCount());
        On(40, o => setup.GetSaveSLotListReturn(o));
        On(41, o => setup.SaveSlotLoadReturn(o));
        On(42, o => setup.StorySavePushComplete());
        SceneWiring.Build<Method_Processor_Syetem>("MethodProcessor", p => p.methodEvents = table);
    }

    /// <summary>The story scene: its own event system and network objects (the save-slot replies in its reply table), and the storyMaster.</summary>
    void BuildStory()
    {
        BuildNetwork();
        Story = SceneWiring.Build<storyMaster>("Story", s =>
        {
            // The two UI canvases come first under the scene root; the background canvas holds its wide and narrow backgrounds.
            foreach (int i in new[] { 1, 0 }) Kids(s.transform, 1, typeof(CanvasScaler))[0].SetAsFirstSibling();
            s.gameObject.AddComponent<Text_Resrouces>();
            Field<GameObject>("backgroundCanvas", s).AddComponent<CanvasScaler>();
            Transform backgrounds = Kids(Field<GameObject>("backgroundCanvas", s).transform, 2)[0];
            // The background (its image first) sits in the background canvas, where a change stacks its copy beside it.
            Kids(Field<GameObject>("backgroundParentObj", s).transform, 1)[0].parent.SetParent(backgrounds, false);
            Kids(Field<GameObject>("characterParentObj", s).transform, 4);
            foreach (Transform notice in Kids(Field<GameObject>("actionParent", s).transform, 3, typeof(HorizontalLayoutGroup))) Kids(notice, 1, typeof(TextMeshProUGUI));
            foreach (string text in new[] { "sceneNameObj", "speakerNameObj", "dialogueLineObj", "newLineObj" }) Field<GameObject>(text, s).AddComponent<TextMeshProUGUI>();
            foreach (string wait in new[] { "waitIndicator", "autoNewineIndicator" })
            {
                // The glyph: the particle and its trail and second icon, each with its material.
                GameObject particle = Part(Field<UI_Story_WaitIndicator>(wait, s), "particle", typeof(ParticleSystemRenderer), typeof(ParticleSystem));
                Kids(particle.transform, 2, typeof(ParticleSystemRenderer));
                foreach (var r in particle.GetComponentsInChildren<ParticleSystemRenderer>(true)) r.sharedMaterial = r.trailMaterial = new Material((Shader)null);
            }
            SceneWiring.Shared[typeof(storyMaster)] = s;
            var decisions = SceneWiring.Wire(Field<GameObject>("decisionObj", s).AddComponent<DecisionMaster>());
            decisions.gameObject.AddComponent<ScrollRectEnsureVisible>();
            Part(decisions, "decisionText", typeof(TextMeshProUGUI));
            Kids(Part(decisions, "decisionGroup", typeof(VerticalLayoutGroup)).transform, 1);
            GameObject option = Part(decisions, "decisionObjectRef", typeof(Button), typeof(DecisionButtonController));
            Kids(Kids(option.transform, 1)[0], 1, typeof(TextMeshProUGUI));
            var full = SceneWiring.Wire(Field<GameObject>("fullScreenTextParent", s).AddComponent<UI_Story_FullscreenText>());
            foreach (string place in new[] { "centreParent", "leftParent", "rightParent", "trialParent" }) Kids(Part(full, place).transform, 2, typeof(TextMeshProUGUI));  // name, line
            var interlude = SceneWiring.Wire(Field<GameObject>("interludeParent", s).AddComponent<UI_Story_Interlude>());
            interlude.master = s;
            interlude.interludeLibrary = Scene.Library.interludeChapterLibrary;
            DeepFields(interlude);  // its panels are reached by child paths
            SceneWiring.Wire(Part(interlude, "topicButtonRef", typeof(Button)).AddComponent<UI_Story_Interlude_TopicButton>());
            interlude.mementosCount.text = "0";
            s.interludeLibrary = Scene.Library.interludeChapterLibrary;
            SceneWiring.Wire(Field<GameObject>("interludePopupParent", s).AddComponent<UI_Story_Interlude_Popup>());
            // The pause menu: its backdrop first, the exit and close buttons with their labels.
            var pause = Field<UI_Story_Pause>("pauseParent", s);
            Kids(pause.transform, 1)[0].SetAsFirstSibling();
            foreach (string button in new[] { "exitScene", "closeMenu" }) Kids(Kids(Part(pause, button, typeof(DecisionButtonController)).transform, 1)[0], 1, typeof(TextMeshProUGUI));
            // The log: its list (a first fixed row) in a viewport, and the entry it copies.
            var log = Field<UI_Story_Log>("logParent", s);
            Transform list = Part(log, "layoutParent").transform;
            list.SetParent(Kids(log.transform, 1)[0], false);
            Kids(list, 1);
            var entry = SceneWiring.Wire(Part(log, "entryRef", typeof(Button)).AddComponent<UI_Story_Log_Button>());
            // Each panel reads its texts from the tables through its own Text_Resrouces.
            foreach (string panel in new[] { "decisionObj", "fullScreenTextParent", "interludeParent", "interludePopupParent", "logParent", "pauseParent" })
                Part(s, panel, typeof(Text_Resrouces));
        });
    }

    /// <summary>n new children of parent, each with a canvas group, an image and the given parts.</summary>
    protected static Transform[] Kids(Transform parent, int n, params Type[] parts) => Enumerable.Range(0, n).Select(i =>
    {
        var go = new GameObject(parent.name + i, new[] { typeof(RectTransform), typeof(CanvasGroup) }.Concat(parts.Length > 0 ? parts : new[] { typeof(Image) }).ToArray());
        go.transform.SetParent(parent, false);
        return go.transform;
    }).ToArray();

    protected static void BeginParts(UI_Story_Begin b)
    {
        b.gameObject.AddComponent<Canvas>();
        b.gameObject.AddComponent<Text_Resrouces>();
        foreach (GameObject button in new[] { b.buttonA, b.buttonB, b.buttonC, b.buttonD, b.CloseButton }) { button.AddComponent<Button>(); Kids(button.transform, 1, typeof(TextMeshProUGUI)); }
    }

    /// <summary>Gives each object field of c nested rows of the plain UI parts.</summary>
    protected static void DeepFields(Component c)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))))
            if ((typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(GameObject)) && f.GetValue(c) is Object o && o && o.name == f.Name)
                Deep(Part(c, f.Name, typeof(Button), typeof(TextMeshProUGUI)).transform, 3);
    }

    protected static void Deep(Transform parent, int depth)
    {
        if (depth > 0) foreach (Transform kid in Kids(parent, depth == 3 ? 6 : 3, typeof(Image), typeof(TextMeshProUGUI), typeof(Button))) Deep(kid, depth - 1);
    }

    /// <summary>The object held in owner's field, given the parts the scene's object has.</summary>
    protected static GameObject Part(Component owner, string field, params Type[] parts)
    {
        object held = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
        GameObject go = held as GameObject ?? ((Component)held).gameObject;
        foreach (Type t in parts) if (go.GetComponent(t) == null) go.AddComponent(t);
        return go;
    }

    protected string Line => Text("dialogueLineObj");

    /// <summary>Clicks the advance button whenever it is shown, until done.</summary>
    protected bool ClickUntil(Func<bool> done, float seconds = 20) =>
        RunUntil(() => { if (Story && Field<GameObject>("advanceDialogueButton").activeSelf) Story.ButtonAdvanceText(); return done(); }, seconds);

    /// <summary>The decision buttons on show.</summary>
    protected DecisionButtonController[] Options => Field<GameObject>("decisionObj").GetComponentsInChildren<DecisionButtonController>().Where(b => b.name.EndsWith("(Clone)")).ToArray();

    protected GameObject Notice(int i) => Field<GameObject>("actionParent").transform.GetChild(i).gameObject;

    protected static void Press(KeyCode key) { Engine.PressKey(key); Engine.Step(); }

    protected T Field<T>(string name, storyMaster s = null) => (T)typeof(storyMaster).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s ?? Story);
    protected string Text(string name) => Field<GameObject>(name).GetComponent<TextMeshProUGUI>().text;
}


public class StoryPlayTests : StoryTest
{
    [Theory]
    [InlineData(1, "Onward!")]
    [InlineData(2, "Carefully then.")]
    public void TheSceneRunsItsRowsAndGoesOnFromTheChosenBranch(int choice, string after)
    {
        Boot();
        Play("C1-1");
        Assert.True(ClickUntil(() => Options.Length == 2));
        Assert.Equal("The Gate", Text("sceneNameObj"));
        Assert.Equal("(I must choose well.)", Line);
        Assert.Equal("Take the left path", Options[0].transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text);
        Options[choice - 1].Clicked();
        Assert.True(ClickUntil(() => Line == after));
        // The branch's flag is kept in the save slot: C1-1-left or C1-1-right; courage rose only on the left.
        Assert.True(StorySave.GetFlagExists("C1-1-" + (choice == 1 ? "left" : "right")));
        Assert.Equal(choice == 1, StorySave.GetFlagExists("courage"));
        Assert.Empty(Engine.Exceptions);
    }
}

public class StorySaveTests : StoryTest
{
    /// <summary>Slot 0's save string on the server: id|bookmark|persistent|game|count.</summary>
    string[] ServerSlot() { lock (Server.StorySlots) return Server.StorySlots.Values.Single()[0].Value.Split('|'); }

    [Fact]
    public void PlayingToTheLinkKeepsTheSlotOnTheServerAndOpensTheNextScene()
    {
        Boot();
        Play("C1-1");
        Assert.True(ClickUntil(() => Options.Length == 2));
        Options[0].Clicked();
        // The link opens the next scene (the scene builder holds its new storyMaster in Story).
        Assert.True(ClickUntil(() => Line == "Welcome to the hall.", 40));
        Assert.Equal("The Hall", Text("sceneNameObj"));
        // Persistent flags: unlocked (GateSeen), set then deleted (GateVisits), mementos, the scene's completion key.
        Assert.True(StorySave.GetPersistentExists("GateSeen") && StorySave.GetPersistentExists("C1-1_Done"));
        Assert.False(StorySave.GetPersistentExists("GateVisits"));
        Assert.Equal(25, StorySave.GetPersistentValue("Mementos"));
        string[] slot = ServerSlot();
        Assert.StartsWith("C1-2,-1,", slot[1]);  // the next scene's bookmark, from its top
        Assert.Contains("C1-1_Done,True", slot[2]);
        Assert.Contains("C1-1-left,True", slot[3]);
        Assert.Empty(Engine.Exceptions);
    }
}

public class StoryControlTests : StoryTest
{
    [Fact]
    public void AutoAdvancesTheLinesTheLogKeepsThemAndPauseSavesAndExits()
    {
        Boot();
        Play("C1-1");
        Assert.True(ClickUntil(() => Line == "Then we go in."));
        Press(KeyCode.A);
        Engine.ReleaseKey(KeyCode.A);
        Assert.True(storyMaster.auto && Notice(2).activeSelf);
        Assert.True(RunUntil(() => Line == "What was that?!" && Field<GameObject>("advanceDialogueButton").activeSelf));  // no clicks
        Story.Show_Log();
        Assert.True(storyMaster.menuLock);
        var entries = Object.FindObjectsOfType<UI_Story_Log_Button>().Where(b => b.name.EndsWith("(Clone)")).Select(b => b.GetComponentsInChildren<TextMeshProUGUI>(true)[1].text).ToList();
        Assert.Equal(new[] { "We have reached the gate.", "Then we go in.", "Quickly!", "What was that?!" }, entries);
        Assert.True(RunUntil(() => !storyMaster.auto));  // a menu ends auto mode
        Story.Show_Pause();  // closes the log
        Field<UI_Story_Pause>("pauseParent").GetComponentsInChildren<Button>()[0].onClick.Invoke();  // exit, saving
        // The bookmark reaches the server, its reply closes the saving screen and the main menu opens.
        Assert.True(RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu_Secene"));
        string bookmark; lock (Server.StorySlots) bookmark = Server.StorySlots.Values.Single()[0].Value.Split('|')[1];
        Assert.StartsWith("C1-1,10,", bookmark);  // the row on show
        Assert.Equal(1, Scene.Library.Get_Int("MainMenuPanel").value);
        // From the menu the sub-chapter offers to continue from the bookmark, which opens the scene at that row.
        var begin = SceneWiring.Build<UI_Story_Begin>("Begin", BeginParts);
        begin.Init(Scene.Library.storyChapterLibrary.Chapters[0].SubChapters[0], true);
        begin.buttonC.GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => Story && Line == "What was that?!"));
        Assert.Equal("10", Scene.Library.Get_String("sceneStartFlag").value);
        Assert.Empty(Engine.Exceptions);
    }
}

public class StoryRuleTests : StoryTest
{
    [Fact]
    public void WithoutTheServerThreeEmptySlotsAreUsedAfterThreeSeconds()
    {
        Boot(server: false);
        Play("C1-1");
        Engine.RunFor(2.9f);
        Assert.Null(StorySave.slotIDs);
        Engine.RunFor(0.2f);
        Assert.Equal(new string[3], StorySave.slotIDs);
        Assert.True(ClickUntil(() => Options.Length == 2));  // the scene plays on offline
    }

    [Fact]
    public void SkipIsRefusedUntilASaveHasFinishedTheScene()
    {
        Boot();
        Play("C1-1");
        // Once the slots have come from the server.
        Assert.True(RunUntil(() => typeof(StorySave).GetField("PersistentFlags", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) != null));
        Assert.True(ClickUntil(() => Line == "Then we go in."));
        Press(KeyCode.S);
        Assert.False(storyMaster.skip);
        Assert.True(Notice(0).activeSelf);  // "can't skip"
        Engine.ReleaseKey(KeyCode.S);
        StorySave.UnlockPersistent("C1-1_Done");
        Press(KeyCode.S);
        Assert.True(storyMaster.skip && Notice(1).activeSelf);
        Assert.True(RunUntil(() => Options.Length == 2));  // held, it runs on to the decision, which ends it
        Assert.False(storyMaster.skip);
        Engine.ReleaseKey(KeyCode.S);
        Assert.True(RunUntil(() => !Notice(1).activeSelf));
    }
}

public class StoryInterludeTests : StoryTest
{
    [Fact]
    public void ATopicOpenedByAFlagTakesMementosAndIsMarkedDoneOncePlayed()
    {
        Boot();
        Scene.Library.Get_String("sceneFileName").value = "Interlude";
        UnityEngine.SceneManagement.SceneManager.LoadScene("Story_Scene");
        Assert.True(RunUntil(() => typeof(StorySave).GetField("PersistentFlags", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) != null));
        StorySave.UnlockPersistent("GateSeen");
        StorySave.UnlockPersistent("Mementos");
        StorySave.SetPersistent("Mementos", 60);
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

public class StoryMenuTests : StoryTest
{
    [Fact]
    public void WithNoSaveAtAllTheMenuStartsTheFirstSubChapter()
    {
        Boot();
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu_Secene");
        Engine.Step();
        StorySave.Init();  // as the main menu loads the story save
        Assert.True(RunUntil(() => typeof(StorySave).GetField("PersistentFlags", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) != null));
        SceneWiring.Prefab<UI_Story_Begin>("UI_Story_Begin", BeginParts);
        SceneWiring.Build<ControlBarRemaster>("ControlBar");
        SceneWiring.Build<UI_Story_Chapter>("StoryMenu", menu =>
        {
            menu.chapterInfo = Scene.Library.storyChapterLibrary;
            DeepFields(menu);
            DeepFields(SceneWiring.Wire(Part(menu, "chapterButton").AddComponent<UI_Story_Chapter_Button>()));
            DeepFields(SceneWiring.Wire(Part(menu, "subChapterButton").AddComponent<UI_Story_SubChapter_Button>()));
            // The chapter and sub-chapter lists each sit in a scroll view.
            menu.chapterGroupParent.transform.GetChild(0).gameObject.AddComponent<ScrollRectEnsureVisible>();
            Transform view = Kids(menu.transform, 1, typeof(ScrollRectEnsureVisible))[0];
            menu.subChapterButtonParent.SetParent(view, false);
            foreach (var t in menu.GetComponentsInChildren<Transform>(true)) if (!t.GetComponent<Text_Resrouces>()) t.gameObject.AddComponent<Text_Resrouces>();
        });
        Assert.True(ClickUntil(() => Story && Line == "We have reached the gate."));
        Assert.Equal("C1-1", StorySave.currentSubChapter);
        Assert.Empty(Engine.Exceptions);
    }
}
