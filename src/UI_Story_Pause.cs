/*
 * Runs the story pause menu. Init gets shared references from System_Scriptable_Data_Library,
 * fills localized labels, rewires both buttons and animates the panel in. The exit button depends
 * on isInterlude. Story mode saves a bookmark and waits for "StorySavePushComplete" before calling
 * Exit_Game(false). Interlude mode calls Exit_Game(false) right away. An exit without saving flags
 * the main menu panel, clears the music queue and loads behind a loading canvas. Hide_Menu fades
 * the panel out and clears story.storyMaster.menuLock.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UI_Story_Pause : MonoBehaviour
{

    //UI Refs
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI scene;
    [SerializeField]
    private Button exitScene;
    [SerializeField]
    private Button closeMenu;
    [SerializeField]
    private TextMeshProUGUI tooltipA;
    [SerializeField]
    private TextMeshProUGUI tooltipB;
    /// <summary>
    /// Serialized, but Init and Exit_Game both replace it with the library's "MainMenuPanel"
    /// reference.
    /// </summary>
    [SerializeField]
    private Int_Reference mainMenuOpen;
    /// <summary>
    /// Replaced in Init; Show_Menu reads its lightSkin flag, so Init must run before the menu is
    /// shown.
    /// </summary>
    [SerializeField]
    private PlayerSaveObj playerSave;
    /// <summary>
    /// Not serialized; only Init and Exit_Game assign it.
    /// </summary>
    private String_Reference musicQueue;



    //Interlude vs Story Override
    public bool isInterlude;

    /// <summary>
    /// The title parameter is the scene name and goes into scene.text, while the title field gets
    /// the localized heading.
    /// </summary>
    public void Init(string title)
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        mainMenuOpen = System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel");
        musicQueue = System_Scriptable_Data_Library.instance.Get_String("MusicQueue");

        gameObject.GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "STORY_PAUSE", this.title);
        // Button labels sit two levels down, at child 0 of child 0.
        gameObject.GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "STORY_PAUSE_BUTTONB", closeMenu.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());
        gameObject.GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "STORY_PAUSE_TOOLTIPB", tooltipB);
        scene.text = title;


        //Close interlude
        closeMenu.onClick.RemoveAllListeners();
        // Listeners are cleared before adding so that repeated Init calls do not stack handlers.
        closeMenu.onClick.AddListener(Hide_Menu);


        exitScene.onClick.RemoveAllListeners();

        //DIFFERENT FUNCTIONALITY
        if (isInterlude)
        {
            //Exit Interlude
            gameObject.GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "STORY_PAUSE_BUTTONC", exitScene.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());
            gameObject.GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "STORY_PAUSE_TOOLTIPC", tooltipA);
            // The interlude exit passes false, so nothing is saved before leaving.
            exitScene.onClick.AddListener(() => { Exit_Game(false); });
        }
        else
        {
            //Story save Exit
            gameObject.GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "STORY_PAUSE_BUTTONA", exitScene.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>());
            gameObject.GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "STORY_PAUSE_TOOLTIPA", tooltipA);
            // The story exit passes true, which saves a bookmark first and only leaves once the
            // save completes.
            exitScene.onClick.AddListener(() => { Exit_Game(true); });
        }

        //Both

        //Buttons
        exitScene.GetComponent<DecisionButtonController>().Pause_Init(() => { tooltip(true,true); }, () => { tooltip(true, false); });
        // Hover callbacks map the exit button to tooltipA and the close button to tooltipB.
        closeMenu.GetComponent<DecisionButtonController>().Pause_Init(() => { tooltip(false, true); }, () => { tooltip(false, false); });

        //Dont repeat audio
        exitScene.GetComponent<DecisionButtonController>().playSound = false;

        //Select
        closeMenu.Select();

        //Start
        Show_Menu();
    }

    //Menu Behaviours
    private void Show_Menu()
    {
        //Animate
        LeanTween.cancel(gameObject);
        // The panel starts at 1.1 scale and shrinks to 1 over 0.2s while fading in over 0.3s.
        gameObject.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), Vector3.one, 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1f, 0.3f).setEaseOutExpo();

        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = true;
        gameObject.GetComponent<CanvasGroup>().interactable = true;


        //Colour Change
        Color bg;
        // The background tint of child 0 depends on the player's lightSkin setting.
        if (playerSave.lightSkin)
        {
            ColorUtility.TryParseHtmlString("#1A0000", out bg);
        }
        else
        {
            ColorUtility.TryParseHtmlString("#120814", out bg);
        }
        transform.GetChild(0).GetComponent<Image>().color = bg;
    }


    /// <summary>
    /// Reverses Show_Menu: grows back to 1.1 scale, fades out and stops taking input.
    /// </summary>
    public void Hide_Menu()
    {
        //Animate
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0f, 0.3f).setEaseOutExpo();

        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = false;
        gameObject.GetComponent<CanvasGroup>().interactable = false;

        // Clears the current selection so the hidden buttons do not keep navigation focus.
        EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);

        // Releases the story's menu lock so the story can proceed.
        story.storyMaster.menuLock = false;
    }


    //When you press the exit button
    public void Exit_Game(bool save)
    {
        // References are fetched again so this public method works even if Init has not set them.
        mainMenuOpen = System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel");
        musicQueue = System_Scriptable_Data_Library.instance.Get_String("MusicQueue");
        //save or not
        if (save)
        {
            // Save path: write the bookmark, show an overlay loading bar after a 1s delay, then
            // wait for the save event.
            story.storyMaster.SaveBookmark();
            GameObject loadingcanvasB = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
            LeanTween.delayedCall(1, () =>
            {
                loadingcanvasB.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.overlayBar, "StoryText", "SAVING_TITLE");
            });

            // SaveComplete unsubscribes itself and then calls Exit_Game(false), so the exit runs
            // once per completed save.
            EventManager.StartListening("StorySavePushComplete", SaveComplete);
        }
        else
        {
            //Do MainMenu I/O
            mainMenuOpen.value = 1;
            // An empty queue together with the main menu flag set to 1 is the state left behind
            // for the next scene.
            musicQueue.value = "";

            //Switch the scene behind a loading screen
            GameObject loadingcanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
            LeanTween.delayedCall(1, () =>
            {
                // Loading starts after a 1s delay, giving the fade and exit sound time to play.
                loadingcanvas.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.fullBackgrund, 1, false);
            });

            //Auido stop and exit sound start delay
            DelayExitSound();
        }
    }

    //Call of save compete event
    private void SaveComplete()
    {
        //Stop listening
        EventManager.StopListening("StorySavePushComplete", SaveComplete);

        //Close any loading canvas that were left open
        EventManager.TriggerEvent("FinishLoading");

        //Move along
        Exit_Game(false);
    }


    //Tooltips
    public void tooltip(bool optionA, bool show)
    {
        // The show flag becomes the alpha target: 1 to show, 0 to hide.
        int value = 0;
        if (show)
        {
            value = 1;
        }

        if (optionA)
        {
            LeanTween.cancel(tooltipA.gameObject);
            LeanTween.alphaCanvas(tooltipA.GetComponent<CanvasGroup>(), value, 0.5f).setEaseOutExpo();
        }
        else
        {
            LeanTween.cancel(tooltipB.gameObject);
            LeanTween.alphaCanvas(tooltipB.GetComponent<CanvasGroup>(), value, 0.5f).setEaseOutExpo();
        }

    }

    //Exit Audio delay
    public void DelayExitSound()
    {
        //Make Audiocomtrol cancel current audio like Delay func
        AudioControlSystem.FadeoutAll();
        // Other audio is faded out first, so this exit sound plays on its own.
        AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Decision_Select_Play", 0, -1);
    }
}
