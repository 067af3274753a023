using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using story;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// What the story scene (Story_Scene, build index 3) holds, built each time the code loads it: its
/// systems (client set-up, packet maker, reply processor and its reply table) and the storyMaster with
/// what it drives (canvases, backgrounds, character slots, action notices, texts, decisions, full-screen
/// text, interlude and its popup, pause, log). The story's chapter libraries (StoryLibrary.json) and
/// the art its scripts name are made once, with the boot scene.
/// </summary>
public class StoryScene
{
    public const string Name = "Story_Scene";
    /// <summary>The story scene loaded last; null before the first load.</summary>
    public static StoryScene Current;
    /// <summary>The interlude intros the storyMaster picks from (storyMaster.interludeIntroLibrary).</summary>
    public static ChapterLibraryObj IntroLibrary;
    /// <summary>Blank art the story loads by key: the chapters' icon, the scripts' backgrounds and characters.</summary>
    static readonly string[] Art = { "CrownMageCircle", "Backgrounds/Gate", "Backgrounds/Hall", "Backgrounds/Camp", "Sprites/HeroNeutral", "Sprites/GuideSmile" };

    public System_Scriptable_Data_Library Library;
    public Sydavik_ClientSetup_Interface ClientSetup;
    public Method_Processor_Syetem Replies;
    public storyMaster Story;

    static StoryScene()
    {
        Engine.Resetting += () =>
        {
            Current = null;
            IntroLibrary = null;
        };
    }

    /// <summary>Makes the story's libraries and art and registers the scene's builder; called by BootScene.Load.</summary>
    public static void Register()
    {
        System_Scriptable_Data_Library library = System_Scriptable_Data_Library.instance;
        JObject data = JObject.Parse(Resources.Load<TextAsset>("StoryLibrary").text);
        Fill(library.storyChapterLibrary, data["storyChapterLibrary"]);
        Fill(library.interludeChapterLibrary, data["interludeChapterLibrary"]);
        IntroLibrary = Fill(Engine.CreateAsset<ChapterLibraryObj>(l => l.name = "interludeIntroLibrary"), data["interludeIntroLibrary"]);
        foreach (string key in Art)
            Engine.RegisterAsset(key, Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f)));
        Engine.SceneBuilders[Name] = () => (Current = new StoryScene()).Build();
    }

    /// <summary>A library's chapters from their data: each chapter and sub-chapter an asset named by its "name", its sub-chapters pointing back to it.</summary>
    static ChapterLibraryObj Fill(ChapterLibraryObj library, JToken chapters)
    {
        library.Chapters = new List<ChapterInfo>();
        foreach (JObject chapterData in chapters)
        {
            var fields = (JObject)chapterData.DeepClone();
            fields.Remove("SubChapters");
            ChapterInfo chapter = Engine.CreateAsset<ChapterInfo>(c =>
            {
                JsonUtility.FromJsonOverwrite(fields.ToString(), c);
                c.name = (string)chapterData["name"];
            });
            var subChapters = new List<SubChapterInfo>();
            foreach (JObject subData in chapterData["SubChapters"])
                subChapters.Add(Engine.CreateAsset<SubChapterInfo>(s =>
                {
                    JsonUtility.FromJsonOverwrite(subData.ToString(), s);
                    s.name = (string)subData["name"];
                    s.parentChapter = chapter;
                }));
            chapter.SubChapters = subChapters.ToArray();
            library.Chapters.Add(chapter);
        }
        return library;
    }

    void Build()
    {
        Library = System_Scriptable_Data_Library.instance;
        SceneWiring.Build<EventSystem>("EventSystem");
        SceneWiring.Build<PacketMaker>("PacketMaker");
        SceneWiring.Build<SendPacket_System>("SendPacket");
        ClientSetup = SceneWiring.Build<Sydavik_ClientSetup_Interface>("ClientSetup");
        Replies = SceneWiring.Build<Method_Processor_Syetem>("MethodProcessor", p => p.methodEvents = ReplyTable());
        Story = SceneWiring.Build<storyMaster>("Story", BuildParts);
    }

    /// <summary>
    /// The story scene's reply table: the save slots' replies (StorySave, through the client set-up) and
    /// a friend's invitation.
    /// </summary>
    List<Method_Processor_Syetem.Method_Event> ReplyTable()
    {
        var table = new List<Method_Processor_Syetem.Method_Event>();
        void On(int id, string name, params Action<object>[] handlers) => SceneWiring.Row(table, id, name, handlers);
        On(28, "InviteFriend", o => ClientSetup.OnPlayerInvite(o));
        On(39, "getSaveSlotList", o => ClientSetup.GetSaveSLotListReturn(o), o => ClientSetup.CheckSlotCount());
        On(40, "makeNewSaveSlot", o => ClientSetup.GetSaveSLotListReturn(o));
        On(41, "getSaveSlotData", o => ClientSetup.SaveSlotLoadReturn(o));
        On(42, "pushSaveSlotData", o => ClientSetup.StorySavePushComplete());
        return table;
    }

    /// <summary>What the storyMaster drives, with the children its scripts reach by index.</summary>
    void BuildParts(storyMaster s)
    {
        s.interludeLibrary = Library.interludeChapterLibrary;
        s.interludeIntroLibrary = IntroLibrary;
        s.gameObject.AddComponent<Text_Resrouces>();
        // The two UI canvases come first under the scene root.
        Node(s.gameObject, "Menu Canvas", typeof(CanvasScaler)).transform.SetAsFirstSibling();
        Node(s.gameObject, "Dialogue Canvas", typeof(CanvasScaler)).transform.SetAsFirstSibling();
        // The background canvas holds its wide and narrow backgrounds; the background (its image first)
        // sits in the wide one, where a change stacks its copy beside it.
        GameObject backgroundCanvas = SceneWiring.Get<GameObject>(s, "backgroundCanvas");
        backgroundCanvas.AddComponent<CanvasScaler>();
        GameObject wide = Node(backgroundCanvas, "Wide");
        Node(backgroundCanvas, "Narrow");
        GameObject background = SceneWiring.Get<GameObject>(s, "backgroundParentObj");
        Node(background, "Image");
        background.transform.SetParent(wide.transform, false);
        // The character slots: left, centre, right, off screen.
        GameObject characters = SceneWiring.Get<GameObject>(s, "characterParentObj");
        foreach (string slot in new[] { "Left", "Centre", "Right", "Off" })
            Node(characters, slot);
        // The action notices: can't skip, skip, auto, each with its text, hidden until shown.
        GameObject notices = SceneWiring.Get<GameObject>(s, "actionParent");
        foreach (string notice in new[] { "CantSkip", "Skip", "Auto" })
        {
            GameObject n = Node(notices, notice, typeof(HorizontalLayoutGroup));
            Node(n, "Text", typeof(TextMeshProUGUI));
            AtRest(n, false);
        }
        // The dialogue area: a click advances the line; it shows while a line waits.
        GameObject advance = SceneWiring.Get<GameObject>(s, "advanceDialogueButton");
        UnityEditor.Events.UnityEventTools.AddPersistentListener(advance.AddComponent<Button>().onClick, s.ButtonAdvanceText);
        advance.SetActive(false);
        foreach (string text in new[] { "sceneNameObj", "speakerNameObj", "dialogueLineObj", "newLineObj" })
            SceneWiring.Get<GameObject>(s, text).AddComponent<TextMeshProUGUI>();
        // The wait glyphs: the particle, then its trail and its second icon, each with its material.
        foreach (string wait in new[] { "waitIndicator", "autoNewineIndicator" })
        {
            GameObject particle = Part(SceneWiring.Get<UI_Story_WaitIndicator>(s, wait), "particle", typeof(ParticleSystemRenderer), typeof(ParticleSystem));
            Node(particle, "Trail", typeof(ParticleSystemRenderer));
            Node(particle, "Icon", typeof(ParticleSystemRenderer));
            foreach (ParticleSystemRenderer r in particle.GetComponentsInChildren<ParticleSystemRenderer>(true))
                r.sharedMaterial = r.trailMaterial = new Material((Shader)null);
        }
        SceneWiring.Shared[typeof(storyMaster)] = s;
        BuildDecisions(SceneWiring.Get<GameObject>(s, "decisionObj"));
        BuildFullScreenText(SceneWiring.Get<GameObject>(s, "fullScreenTextParent"));
        BuildInterlude(s);
        BuildPause(SceneWiring.Get<UI_Story_Pause>(s, "pauseParent"));
        BuildLog(SceneWiring.Get<UI_Story_Log>(s, "logParent"));
        // Each panel reads its texts from the tables through its own Text_Resrouces.
        foreach (string panel in new[] { "decisionObj", "fullScreenTextParent", "interludeParent", "interludePopupParent", "logParent", "pauseParent" })
            Part(s, panel, typeof(Text_Resrouces));
    }

    /// <summary>The decision panel: its question, its list (a first fixed row) and the option it copies (a label under a frame, a click choosing it).</summary>
    static void BuildDecisions(GameObject panel)
    {
        AtRest(panel);
        DecisionMaster decisions = SceneWiring.Wire(panel.AddComponent<DecisionMaster>());
        panel.AddComponent<ScrollRectEnsureVisible>();
        Part(decisions, "decisionText", typeof(TextMeshProUGUI));
        Node(Part(decisions, "decisionGroup", typeof(VerticalLayoutGroup)), "Fixed");
        GameObject option = Part(decisions, "decisionObjectRef", typeof(Button), typeof(DecisionButtonController));
        Node(Node(option, "Frame"), "Text", typeof(TextMeshProUGUI));
        UnityEditor.Events.UnityEventTools.AddPersistentListener(option.GetComponent<Button>().onClick, option.GetComponent<DecisionButtonController>().Clicked);
        option.SetActive(false);
    }

    /// <summary>The full-screen text: each place holds a name and a line.</summary>
    static void BuildFullScreenText(GameObject panel)
    {
        AtRest(panel);
        UI_Story_FullscreenText full = SceneWiring.Wire(panel.AddComponent<UI_Story_FullscreenText>());
        foreach (string place in new[] { "centreParent", "leftParent", "rightParent", "trialParent" })
        {
            GameObject parent = Part(full, place);
            Node(parent, "Name", typeof(TextMeshProUGUI));
            Node(parent, "Line", typeof(TextMeshProUGUI));
        }
    }

    /// <summary>The interlude with the children its panels reach by index, the topic and section rows it copies, and its popup.</summary>
    void BuildInterlude(storyMaster s)
    {
        GameObject root = SceneWiring.Get<GameObject>(s, "interludeParent");
        UI_Story_Interlude interlude = SceneWiring.Wire(root.AddComponent<UI_Story_Interlude>());
        interlude.master = s;
        interlude.interludeLibrary = Library.interludeChapterLibrary;
        // The topic list keeps its first two rows; the section row (its title) and the topic button (frame,
        // title, then its locked, unlocked, done and new marks) it copies start hidden.
        Node(interlude.topicListParent.gameObject, "Heading");
        Node(interlude.topicListParent.gameObject, "Spacer");
        Node(interlude.topicSectionRef, "Title", typeof(TextMeshProUGUI));
        interlude.topicSectionRef.SetActive(false);
        GameObject topic = interlude.topicButtonRef;
        Node(topic, "Frame");
        Node(topic, "Title", typeof(TextMeshProUGUI));
        foreach (string mark in new[] { "Locked", "Unlocked", "Done", "New" })
            Node(topic, mark);
        topic.AddComponent<Button>();
        SceneWiring.Wire(topic.AddComponent<UI_Story_Interlude_TopicButton>());
        topic.SetActive(false);
        // The toggle of finished topics and the action button (in its own group) with their labels.
        interlude.toggleCompletedButton.AddComponent<Button>();
        Node(interlude.toggleCompletedButton, "Text", typeof(TextMeshProUGUI));
        interlude.actionButton.transform.SetParent(Node(root, "Action").transform, false);
        AtRest(interlude.actionButton.transform.parent.gameObject);
        AtRest(interlude.infoGroupParent);
        interlude.actionButton.AddComponent<Button>();
        Node(interlude.actionButton, "Text", typeof(TextMeshProUGUI));
        interlude.mementosCount.text = "0";
        // The info panel: the refund button (its button and label), the bar (its fill, then the count and
        // its label), the completion group (unlocked, cleared, its text) and the original cost (label,
        // cost, mementos).
        Node(Node(interlude.infoRefundButton, "Button", typeof(Image), typeof(Button)), "Text", typeof(TextMeshProUGUI));
        GameObject fill = Node(interlude.infoBarParent.gameObject, "Fill");
        Node(fill, "Glow");
        GameObject count = Node(fill, "Count");
        Node(count, "Value", typeof(TextMeshProUGUI));
        Node(count, "Text", typeof(TextMeshProUGUI));
        Node(interlude.infoCompleteGroup.gameObject, "Unlocked");
        Node(interlude.infoCompleteGroup.gameObject, "Cleared");
        Node(interlude.infoCompleteGroup.gameObject, "Text", typeof(TextMeshProUGUI));
        foreach (string cost in new[] { "Label", "Cost", "Mementos" })
            Node(interlude.infoOrirginalCost, cost, typeof(TextMeshProUGUI));
        AtRest(SceneWiring.Wire(SceneWiring.Get<GameObject>(s, "interludePopupParent").AddComponent<UI_Story_Interlude_Popup>()).animParent.gameObject);
        AtRest(root, false);
    }

    /// <summary>The pause menu: its backdrop first, the exit and close buttons with their labels under a frame.</summary>
    static void BuildPause(UI_Story_Pause pause)
    {
        foreach (string hidden in new[] { "tooltipA", "tooltipB" })
            AtRest(Part(pause, hidden));
        AtRest(pause.gameObject);
        Node(pause.gameObject, "Backdrop").transform.SetAsFirstSibling();
        foreach (string button in new[] { "exitScene", "closeMenu" })
            Node(Node(Part(pause, button, typeof(DecisionButtonController)), "Frame"), "Text", typeof(TextMeshProUGUI));
    }

    /// <summary>The log: its list (a first fixed row) in a viewport, and the entry it copies.</summary>
    static void BuildLog(UI_Story_Log log)
    {
        AtRest(log.gameObject);
        GameObject list = Part(log, "layoutParent");
        list.transform.SetParent(Node(log.gameObject, "Viewport").transform, false);
        Node(list, "Fixed");
        SceneWiring.Wire(Part(log, "entryRef", typeof(Button)).AddComponent<UI_Story_Log_Button>());
    }

    /// <summary>A new child of parent with a canvas group and the given parts (an image when none).</summary>
    public static GameObject Node(GameObject parent, string name, params Type[] parts)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
        go.transform.SetParent(parent.transform, false);
        foreach (Type t in parts) go.AddComponent(t);
        if (parts.Length == 0) go.AddComponent<Image>();
        return go;
    }

    /// <summary>A panel as the scene holds it before its script first shows it: clear, taking no input, active or not.</summary>
    public static void AtRest(GameObject panel, bool active = true)
    {
        CanvasGroup group = panel.GetComponent<CanvasGroup>();
        group.alpha = 0;
        group.interactable = group.blocksRaycasts = false;
        panel.SetActive(active);
    }

    /// <summary>The object held in owner's field, given the parts the scene's object has.</summary>
    public static GameObject Part(Component owner, string field, params Type[] parts)
    {
        object held = SceneWiring.Get<object>(owner, field);
        GameObject go = held as GameObject ?? ((Component)held).gameObject;
        foreach (Type t in parts)
            if (go.GetComponent(t) == null) go.AddComponent(t);
        return go;
    }
}
