using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The story's part of the main menu: the story menu (panel 1, UI_Story_Chapter) listing the chapters
/// of the story library, the panel that begins a sub-chapter (UI_Story_Begin) and the save slots' panel
/// (UI_Story_Save).
/// </summary>
public partial class MainMenuScene
{
    /// <summary>The story menu, begin and save panels, with the children their scripts reach by index.</summary>
    static void StoryPrefabs()
    {
        SceneWiring.Prefab<UI_Story_Chapter>("UI_Story_Chapter", StoryMenu);
        SceneWiring.Prefab<UI_Story_Begin>("UI_Story_Begin", StoryBegin);
        SceneWiring.Prefab<UI_Story_Save>("UI_Story_Save", StorySaveSlots);
    }

    /// <summary>The story save (slots, flags, bookmarks) starts loading with the menu, where the story menu reads it.</summary>
    void BuildStory()
    {
        story.StorySave.Init();
    }

    static void StoryMenu(UI_Story_Chapter menu)
    {
        menu.chapterInfo = System_Scriptable_Data_Library.instance.storyChapterLibrary;
        menu.gameObject.AddComponent<Text_Resrouces>();
        StoryScene.Node(menu.gameObject, "Canvas", typeof(Canvas)).transform.SetAsFirstSibling();
        StoryButton(menu.save_button.gameObject);
        // The continue group: chapter title, icon, sub-chapter title, then the continue button.
        GameObject continueGroup = menu.continueGroupParent;
        StoryScene.Node(continueGroup, "Chapter", typeof(TextMeshProUGUI));
        StoryScene.Node(continueGroup, "Icon");
        StoryScene.Node(continueGroup, "SubChapter", typeof(TextMeshProUGUI));
        StoryButton(StoryScene.Node(continueGroup, "Continue", typeof(Image), typeof(Button), typeof(UI_HoverOver_ColorShift)));
        StoryButton(menu.mementoButtonParent);
        menu.mementoCount.AddComponent<TextMeshProUGUI>();
        // The chapter list sits in a scroll view; the chapter button it copies.
        StoryScene.Node(StoryScene.Node(menu.chapterGroupParent, "Scroll", typeof(ScrollRectEnsureVisible)), "Content");
        GameObject chapter = menu.chapterButton;
        chapter.AddComponent<Button>();
        chapter.AddComponent<Text_Resrouces>();
        SceneWiring.Wire(chapter.AddComponent<UI_Story_Chapter_Button>());
        chapter.SetActive(false);
        // The sub-chapter list (a first fixed row) sits in a scroll view; the sub-chapter button it copies
        // (its frame first, its icon's image under the icon).
        GameObject view = StoryScene.Node(menu.subChapterGroupParent, "Scroll", typeof(ScrollRectEnsureVisible));
        menu.subChapterButtonParent.SetParent(view.transform, false);
        StoryScene.Node(menu.subChapterButtonParent.gameObject, "Fixed");
        GameObject sub = menu.subChapterButton;
        sub.AddComponent<Button>();
        sub.AddComponent<Text_Resrouces>();
        UI_Story_SubChapter_Button subButton = SceneWiring.Wire(sub.AddComponent<UI_Story_SubChapter_Button>());
        StoryScene.Node(sub, "Frame").transform.SetAsFirstSibling();
        StoryScene.Node(subButton.cmLogo, "Image");
        // Its cleared and new marks show only as Init picks one.
        StoryScene.AtRest(subButton.clearedText.gameObject);
        StoryScene.AtRest(subButton.newText.gameObject);
        sub.SetActive(false);
        // The background the menu copies for a sub-chapter: its image first.
        StoryScene.Node(menu.backgroundImageParent, "Image");
    }

    static void StoryBegin(UI_Story_Begin begin)
    {
        begin.gameObject.AddComponent<Canvas>();
        begin.gameObject.AddComponent<Text_Resrouces>();
        foreach (GameObject button in new[] { begin.buttonA, begin.buttonB, begin.buttonC, begin.buttonD, begin.CloseButton })
        {
            button.AddComponent<Button>();
            StoryScene.Node(button, "Text", typeof(TextMeshProUGUI));
        }
        // The start, restart, continue and replay buttons show only where the sub-chapter's state offers them.
        foreach (GameObject button in new[] { begin.buttonB, begin.buttonC, begin.buttonD })
            button.SetActive(false);
    }

    static void StorySaveSlots(UI_Story_Save save)
    {
        save.gameObject.AddComponent<Canvas>();
        save.gameObject.AddComponent<Text_Resrouces>();
        save.CloseButton.AddComponent<Button>();
        // The slot it copies: its load button's label first, its delete button a text.
        GameObject slot = save.slotRef;
        slot.AddComponent<Button>();
        slot.AddComponent<Text_Resrouces>();
        UI_Story_Save_Button button = SceneWiring.Wire(slot.AddComponent<UI_Story_Save_Button>());
        button.loadButton.AddComponent<Button>();
        StoryScene.Node(button.loadButton, "Text", typeof(TextMeshProUGUI));
        button.deleteButton.AddComponent<TextMeshProUGUI>();
        button.deleteButton.AddComponent<Button>();
        slot.SetActive(false);
    }

    /// <summary>A button with its icon first and its label second.</summary>
    static void StoryButton(GameObject button)
    {
        if (button.GetComponent<Button>() == null) button.AddComponent<Button>();
        StoryScene.Node(button, "Icon");
        StoryScene.Node(button, "Text", typeof(TextMeshProUGUI));
    }
}
