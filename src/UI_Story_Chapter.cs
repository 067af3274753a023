/*
 * Builds and drives the story chapter-select menu. Init reads the bookmark for the active save
 * slot, fills the continue panel, and spawns one button per unlocked chapter. It then either plays
 * OpenAnim or, when no bookmark is found and no slot holds any save data, starts the first
 * subchapter directly. Chapter buttons call Open_SubChapter, which fades out the current
 * subchapter list before rebuilding it, using the subChapterOpen and closing flags to order the
 * two phases. Background art is swapped through UpdateSubChapterBackground and the FinishUpdate
 * coroutine, which share CurrentImageParent; closing runs CloseAnim, which destroys the menu.
 */
using System.Collections;
using System.Collections.Generic;
using story;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_Story_Chapter : MonoBehaviour
{
    /// <summary>
    /// The inspector value has no effect at runtime because Start resets it to false. When true,
    /// the unlock-key checks for chapters and subchapters are bypassed.
    /// </summary>
    public bool Debug_UnlockAll;

    [Header("DATA")]
    public ChapterLibraryObj chapterInfo;
    [Header("UI COMPONENTS")]
    [SerializeField] Int_Reference menuToOpen;
    PlayerSaveObj PlayerSave;
    public Button button_exit;
    public Button save_button;
    public GameObject continueGroupParent;
    public GameObject chapterGroupParent;
    public GameObject subChapterGroupParent;
    public RectTransform animationParent;
    public GameObject chapterButton;
    public TextMeshProUGUI subChapterGroupTitle; 
    public TextMeshProUGUI subChapterGroupTooltip;
    public GameObject backgroundImageParent;
    public GameObject subChapterButton;
    public Transform subChapterButtonParent;
    public CanvasGroup subChapterButtonParentScroll;
    public GameObject mementoButtonParent;
    public GameObject mementoCount;
    public GameObject mementoIcon;
    public GameObject interludeNotice;
    #region Private Var
    /// <summary>
    /// Bookmark for the active save slot, read once in Init. A bookmarkPos of -1 keeps the bookmark
    /// marker off both chapter and subchapter buttons.
    /// </summary>
    public StorySave.BookmarkData currentBookmak;
    /// <summary>
    /// Subchapter whose name matches the bookmark. It stays null when nothing matches, which hides
    /// the continue panel and triggers the fresh-start check in Init.
    /// </summary>
    SubChapterInfo currentSubChapter;
    /// <summary>
    /// True while a subchapter list is shown; Open_SubChapter uses it to decide between fading the
    /// list out and building a new one.
    /// </summary>
    bool subChapterOpen;
    /// <summary>
    /// True for the 0.5 s fade-out of a list; open requests arriving then are deferred and retried.
    /// </summary>
    bool closing;
    GameObject CurrentImageParent;
    /// <summary>
    /// Key built from the background name plus position, used to skip a request for the image
    /// already shown or loading.
    /// </summary>
    string currentImageNamePos;
    /// <summary>
    /// The running FinishUpdate, stopped when a newer background is requested so an older load
    /// cannot place its image over the newer one.
    /// </summary>
    private Coroutine loadCoroutine;
    
    String_Reference sceneFileName;
    String_Reference sceneStartFlag;
    String_Reference musicQueue;
    #endregion

    void Start()
    {
        // Resets the debug flag before Init reads it, overriding whatever the inspector set.
        Debug_UnlockAll = false;
        Init();

        // A save reset closes this menu through CloseMenuReset, which writes a different
        // menuToOpen value than the exit button.
        EventManager.StartListening("ResetSave", CloseMenuReset);
    }
    //------------------------------------------------------------------
    //                      Initialisation
    //------------------------------------------------------------------
    public async void Init()
    {
        // Declared async void so the prefab await in the no-save branch can finish later;
        // everything up to that await runs synchronously inside Start.
        AudioControlSystem.MainMenuTransitionInitializer("story");

        PlayerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        menuToOpen = System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel");
        button_exit.onClick.AddListener(CloseMenuButton);
        
        //set bookmark
        currentBookmak = StorySave.GetBookmarkData(StorySave.slot);
        
        //fetch subchapter with bookmark
        for (int i = 0; i < chapterInfo.Chapters.Count; i++)
        {
            for (int j = 0; j < chapterInfo.Chapters[i].SubChapters.Length; j++)
            {
                // There is no break, so if several subchapters share the bookmarked name, the last
                // one in chapter order wins.
                if (currentBookmak.subChapterName == chapterInfo.Chapters[i].SubChapters[j].name)
                {
                    currentSubChapter = chapterInfo.Chapters[i].SubChapters[j];
                }
            }
        }
        
        //disable continue button if no bookmark
        if (currentSubChapter == null)
        {
            Debug.LogWarning("SubChapter from bookmark could not be found. Assuming no bookmark has been set.");
            // Without a matching subchapter there is nothing to resume, so the whole continue
            // panel is hidden.
            continueGroupParent.SetActive(false);
        }
        else
        {
            // The continue panel's children are addressed by index: child 0 shows the chapter
            // title, child 2 the subchapter title, and child 3 is the button that resumes through
            // OnContinue.
            base.GetComponent<Text_Resrouces>().Get_String("StoryText", currentSubChapter.parentChapter.TitleKey, continueGroupParent.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            base.GetComponent<Text_Resrouces>().Get_String("StoryText", currentSubChapter.TitleKey, continueGroupParent.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
            continueGroupParent.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(OnContinue);
        }
    
        //interlude memento button
        mementoButtonParent.GetComponent<Button>().onClick.AddListener(GoToInterlude);

        // Without a Mementos value, the counter text is set to 0 and both the counter and its icon
        // are hidden.
        if (StorySave.GetPersistentExists("Mementos"))
        {
            mementoCount.GetComponent<TextMeshProUGUI>().text = StorySave.GetPersistentValue("Mementos").ToString();
        }
        else
        {
            mementoCount.GetComponent<TextMeshProUGUI>().text = "0";
            mementoIcon.SetActive(false);
            mementoCount.SetActive(false);
        }

        // The interlude button appears only once the UnlockInterlude value exists in the
        // persistent save.
        if (StorySave.GetPersistentExists("UnlockInterlude"))
        {
            mementoButtonParent.SetActive(true);
        }
        else
        {
            mementoButtonParent.SetActive(false);
        }
        
        //populate chapters
        Button firstSelect = null;
        foreach (ChapterInfo chap in chapterInfo.Chapters)
        {
            //check if chapter unlocked
            bool canUnlock = true;
            // One unlock key with a negative persistent value locks the chapter, so a chapter
            // unlocks only if every key is zero or more; a chapter with no keys is unlocked.
            foreach (string key in chap.UnlockKeys)
            {
                if (StorySave.GetPersistentValue(key) < 0) canUnlock = false;
            }
            if (Debug_UnlockAll) canUnlock = true;
            
            //create chapter
            if (canUnlock)
            {
                bool hasBookmark = false; //check if this chapter has a bookmark
                // A chapter carries the bookmark marker when it owns the bookmarked subchapter and
                // the bookmark position is not -1.
                if (currentSubChapter != null && currentSubChapter.parentChapter.name == chap.name && currentBookmak.bookmarkPos != -1) hasBookmark = true;
                
                bool hasNew = false;
                // The new badge appears when at least one subchapter is available but its
                // completion key has never been written. For example, with three subchapters where
                // the first two have completion keys and the third is available without one,
                // hasNew is true.
                for(int i = 0; i < chap.SubChapters.Length; i++) //check if any of the subchapter have not been unlocked yet
                {
                    bool isSubAvailable = true; //check if this subchapter is available
                    foreach (string key in chap.SubChapters[i].UnlockKeys)
                    {
                        if (StorySave.GetPersistentValue(key) < 0) isSubAvailable = false;
                    }

                    if (isSubAvailable && !StorySave.GetPersistentExists(chap.SubChapters[i].onCompleteUnlockKey)) hasNew = true; //if so, set has new to true
                }
               
                
                GameObject go = Instantiate(chapterButton);
                go.SetActive(true);
                // The button is placed under the first child of the first child of
                // chapterGroupParent. Passing false keeps its layout local to that parent instead
                // of preserving its world position.
                go.transform.SetParent(chapterGroupParent.transform.GetChild(0).GetChild(0).transform, false);
                go.GetComponent<UI_Story_Chapter_Button>().Init(this, chap, hasBookmark, true, hasNew, PlayerSave.lightSkin);
                
                LeanTween.alphaCanvas(go.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
                
                // The first unlocked chapter is preselected, but any chapter holding the bookmark
                // replaces it.
                if (firstSelect == null) firstSelect = go.GetComponent<Button>();
                if (hasBookmark) firstSelect = go.GetComponent<Button>();
            }
        }
        // Selecting, highlighting and clicking the chosen button opens its subchapter list right
        // away, so the menu starts with a list shown.
        firstSelect.Select();
        firstSelect.GetComponent<UI_Story_Chapter_Button>().Highlight();
        firstSelect.GetComponent<UI_Story_Chapter_Button>().OnClilck();
        save_button.onClick.AddListener(OpenSave);
        
        // With no bookmark, every save slot is scanned; a slot holding either persistent values or
        // game flags counts as an active save.
        if(currentSubChapter == null)
        {
            bool hasActiveSave = false;
            for (int i = 0; i < StorySave.slotIDs.Length; i++)
            {
                if (StorySave.GetPersistentSave(i).Count > 0)
                {
                    hasActiveSave = true;
                }
                if (StorySave.GetGameSaveFlags(i).Count > 0)
                {
                    hasActiveSave = true;
                }
            }
            // When no slot has data, the first subchapter of the first chapter starts at once and
            // Init returns, so OpenAnim and the interlude notice are skipped.
            if (!hasActiveSave)
            {
                ControlBarRemaster.instance.HideBar();
                SubChapterInfo firstChapter = chapterInfo.Chapters[0].SubChapters[0];
                GameObject newStart = Instantiate(await Resource_Master.Get_GameObject("UI_Story_Begin"));
                newStart.SetActive(true);
                newStart.GetComponent<UI_Story_Begin>().Init(firstChapter, false);
                newStart.GetComponent<UI_Story_Begin>().StartStory();
                ControlBarRemaster.instance.HideBar();
                return;
            }
            else OpenAnim();
        }
        else OpenAnim();

        // The notice shows when CheckIfNewInterlude finds an interlude subchapter the player can
        // currently afford.
        if (CheckIfNewInterlude())
        {
            interludeNotice.SetActive(true);
        }
        else
        {
            interludeNotice.SetActive(false);
        }
    }

    public void Open_SubChapter(ChapterInfo chap)
    {
        // While the previous list is still fading out, this cancels any pending retry bound to
        // subChapterGroupParent and retries after 0.05 s. As a result, only the most recent
        // chapter choice gets built.
        if (closing)
        {
            LeanTween.cancel(subChapterGroupParent);
            LeanTween.delayedCall(subChapterGroupParent, 0.05f, () => { Open_SubChapter(chap); });
            return;
        }
        
        // An open list is first faded out over 0.5 s with input blocked, and then this method
        // reruns for the same chapter. If that rerun fires before closing is cleared, the closing
        // branch simply retries 0.05 s later.
        if (subChapterOpen)
        {
            subChapterGroupParent.GetComponent<CanvasGroup>().interactable = false;
            subChapterGroupParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
            LeanTween.cancel(subChapterGroupTitle.gameObject);
            LeanTween.cancel(subChapterGroupTooltip.gameObject);
            LeanTween.cancel(subChapterButtonParent.transform.parent.gameObject);
            LeanTween.cancel(subChapterButtonParentScroll.gameObject);
            
            LeanTween.alphaCanvas(subChapterGroupTitle.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(subChapterGroupTooltip.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(subChapterButtonParent.transform.parent.gameObject.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(subChapterButtonParentScroll.gameObject.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();
            closing = true;
            subChapterOpen = false;
            // This call is not bound to a GameObject, so cancelling subChapterGroupParent's tweens
            // does not stop closing from being cleared.
            LeanTween.delayedCall(0.5f, () => { closing = false; });
            LeanTween.delayedCall(subChapterGroupParent, 0.5f, () => { Open_SubChapter(chap); });
        }
        else
        {
            subChapterOpen = true;

            // Destroys every child except index 0. Iterating backwards keeps the indices of the
            // remaining children stable while they are removed.
            if (subChapterButtonParent.transform.childCount > 1)
            {
                for (int i = subChapterButtonParent.transform.childCount - 1; i > 0; i--)
                {
                    Destroy(subChapterButtonParent.transform.GetChild(i).gameObject);
                }
            }
            
            subChapterGroupParent.GetComponent<CanvasGroup>().interactable = true;
            subChapterGroupParent.GetComponent<CanvasGroup>().blocksRaycasts = true;
            // Running tweens are cancelled first so an unfinished fade-out does not fight the
            // fade-in that follows.
            LeanTween.cancel(subChapterGroupParent);
            LeanTween.cancel(subChapterGroupTitle.gameObject);
            LeanTween.cancel(subChapterGroupTooltip.gameObject);
            LeanTween.cancel(subChapterButtonParent.transform.parent.gameObject);
            LeanTween.cancel(subChapterButtonParentScroll.gameObject);
            
            LeanTween.alphaCanvas(subChapterGroupParent.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(subChapterGroupTitle.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(subChapterGroupTooltip.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(subChapterButtonParent.transform.parent.gameObject.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(subChapterButtonParentScroll.gameObject.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
            
            Button toSelect = null;
            for(int i = 0; i < chap.SubChapters.Length; i++) //instantiate subchapters
            {
                bool isAvailable = true; //check if is available
                // Uses the same rule as chapters: any negative unlock key hides the subchapter.
                foreach (string key in chap.SubChapters[i].UnlockKeys)
                {
                    if (StorySave.GetPersistentValue(key) < 0) isAvailable = false;
                }

                if (Debug_UnlockAll) isAvailable = true;

                if (isAvailable)
                {
                    bool hasBookmark = false; //check if this subchapter has a bookmark
                    bool isComplete = false;
                    if (currentSubChapter != null && chap.SubChapters[i].name == currentSubChapter.name && currentBookmak.bookmarkPos != -1) hasBookmark = true;
                    // A subchapter counts as complete once its completion key exists in the
                    // persistent save.
                    if(StorySave.GetPersistentExists(chap.SubChapters[i].onCompleteUnlockKey)) isComplete = true;
                    
                    GameObject go = Instantiate(subChapterButton);
                    go.SetActive(true);
                    go.transform.SetParent(subChapterButtonParent, false);
                    // The displayed number is the 1-based array position, so hidden subchapters
                    // still use up a number. For example, if the second is locked, the third
                    // button shows 3.
                    int j = i + 1;
                    go.GetComponent<UI_Story_SubChapter_Button>().Init(this, j, chap.SubChapters[i], isComplete, hasBookmark, PlayerSave.lightSkin);

                    // The first available subchapter becomes the selection.
                    if (toSelect == null) toSelect = go.GetComponent<Button>();
                }
            }
            if (toSelect != null)
            {
                toSelect.Select();
                toSelect.transform.GetComponent<UI_Story_SubChapter_Button>().Highlight();
            }
            GetComponent<Text_Resrouces>().Get_String("StoryText", chap.TitleKey, subChapterGroupTitle);
        }
    }

    public void UpdateSubChapterBackground(string name, int pos)
    {
        // Name and position are concatenated into one key. For example, a request for ("Hall", 2)
        // while "Hall2" is shown or still loading returns without doing anything.
        if (name + pos.ToString() == currentImageNamePos) return;
        
        currentImageNamePos = name + pos.ToString();
        if (CurrentImageParent != null)
        {
            // The image is copied to a local so the completion callback destroys this image even
            // after CurrentImageParent is reassigned. It fades out and grows to 1.1 over 1 s.
            GameObject fadeImg = CurrentImageParent;
            LeanTween.cancel(fadeImg);
            LeanTween.alphaCanvas(fadeImg.GetComponent<CanvasGroup>(), 0f, 1f).setEaseOutExpo();
            LeanTween.scale(fadeImg.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 1f).setEaseOutExpo().setOnComplete(() => { Destroy(fadeImg); });
            CurrentImageParent = null;
        }
        if (loadCoroutine != null)
        {
            // Stops the previous load so it cannot create its image after this newer request.
            StopCoroutine(loadCoroutine);
        }

        loadCoroutine = StartCoroutine(FinishUpdate(name, pos));
    }
    
    IEnumerator FinishUpdate(string name, int pos)
    {
        // Polls the load task once per frame instead of awaiting it, so StopCoroutine can abandon
        // a superseded load before any image is created.
        var sp = Resource_Master.Get_Graphic("Backgrounds/" + name);

        while (!sp.IsCompleted)
        {
            yield return null;
        }
        
        Sprite graph = sp.Result;
        GameObject BKimg = Instantiate(backgroundImageParent);
        BKimg.transform.SetParent(subChapterGroupParent.transform, false);
        // Placing the image as first sibling makes it render behind the rest of
        // subChapterGroupParent's contents.
        BKimg.transform.SetAsFirstSibling();
        BKimg.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = graph;
        // Position 1 moves the image's bottom edge and position 3 its top edge; any other position
        // keeps the prefab layout.
        if (pos == 1) BKimg.transform.GetChild(0).GetComponent<RectTransform>().SetBottom(-1300f);
        else if(pos == 3) BKimg.transform.GetChild(0).GetComponent<RectTransform>().SetTop(-1300f);
        
        LeanTween.cancel(BKimg);
        // The image starts at scale 1.1 and eases to 1 over 3 s, while its alpha rises from 0 to 1
        // over 0.5 s.
        BKimg.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        LeanTween.scale(BKimg.GetComponent<RectTransform>(), new Vector3(1f, 1f, 1f), 3f).setEaseOutExpo();
        BKimg.GetComponent<CanvasGroup>().alpha = 0f;
        LeanTween.alphaCanvas(BKimg.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
        CurrentImageParent = BKimg;
    }

    void OpenAnim()
    {
        // The canvas on the first child gets the main camera only if none was assigned.
        if (transform.GetChild(0).GetComponent<Canvas>().worldCamera == null)
        {
            transform.GetChild(0).GetComponent<Canvas>().worldCamera = Camera.main;
        }
        // Fills the localised labels for the continue, save, tooltip and interlude texts.
        GetComponent<Text_Resrouces>().Get_String("StoryText", "CONTINUE_BUTTON", continueGroupParent.transform.GetChild(3).GetChild(1).GetComponent<TextMeshProUGUI>());
        GetComponent<Text_Resrouces>().Get_String("StoryText", "SAVE_BUTTON", save_button.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        GetComponent<Text_Resrouces>().Get_String("StoryText", "SUBCHAPTER_TOOLTIP", subChapterGroupTooltip);
        GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_BUTTON", mementoButtonParent.transform.GetChild(1).GetComponent<TextMeshProUGUI>());

        
        // Input is enabled before the panel scales from 1.05 down to 1 and fades in.
        animationParent.GetComponent<CanvasGroup>().interactable = true;
        animationParent.GetComponent<CanvasGroup>().blocksRaycasts = true;
        LeanTween.cancel(animationParent.gameObject);
        animationParent.transform.localScale = new Vector3(1.05f, 1.05f, 1f);
        LeanTween.scale(animationParent, new Vector3(1f, 1f, 1f), 0.4f).setEaseOutExpo();
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 1f, 0.3f).setEaseOutExpo();
        Color col;
        // The continue button takes one of two colours depending on lightSkin. The colour is
        // written to both the hover component's base colour and the image, so hovering returns to
        // the same colour.
        if (PlayerSave.lightSkin)
        {
            ColorUtility.TryParseHtmlString("#330000", out col);
        }
        else
        {
            ColorUtility.TryParseHtmlString("#301D36", out col);
        }

        continueGroupParent.transform.GetChild(3).GetComponent<UI_HoverOver_ColorShift>().BaseColor = col;
        continueGroupParent.transform.GetChild(3).GetComponent<Image>().color = col;
    }

    public void CloseAnim()
    {
        // Mirrors OpenAnim by blocking input, scaling back up and fading out. The object is
        // destroyed 0.5 s later, after the 0.4 s and 0.3 s tweens have ended.
        animationParent.GetComponent<CanvasGroup>().interactable = false;
        animationParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
        LeanTween.cancel(animationParent.gameObject);
        LeanTween.scale(animationParent, new Vector3(1.05f, 1.05f, 1f), 0.4f).setEaseOutExpo();
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 0f, 0.3f).setEaseOutExpo();
        LeanTween.delayedCall(gameObject, 0.5f, () => { Destroy(gameObject); });
        // The main-menu event fires immediately, not after the destroy.
        EventManager.TriggerEvent("mainMenuOpen");
    }
    //--------------
    public void CloseMenuButton()
    {
        // menuToOpen is a shared int from the data library: the exit button writes 0 and a save
        // reset writes 1.
        menuToOpen.value = 0;
        CloseAnim();
    }

    public void CloseMenuReset()
    {
        menuToOpen.value = 1;
        CloseAnim();
    }
    //--------------
    public async void OpenSave ()
    {
        // Each click instantiates a new save panel from the loaded prefab.
        GameObject go = Instantiate(await Resource_Master.Get_GameObject("UI_Story_Save"));
        go.SetActive(true);
    }
    //------------
    void OnDestroy()
    {
        // Removes this menu's event handlers when it is destroyed.
        EventManager.StopListening("CloseOpen", CloseAnim);
        EventManager.StopListening("ResetSave", CloseMenuReset);
    }
    //------------
    private async void OnContinue()
    {
        // Resumes the bookmarked subchapter; UI_Story_Begin gets true here, whereas the fresh
        // start in Init passes false.
        GameObject go = Instantiate(await Resource_Master.Get_GameObject("UI_Story_Begin"));
        go.SetActive(true);
        go.GetComponent<UI_Story_Begin>().Init(currentSubChapter, true);
    }
    
    //Interlude scene particulars
    void GoToInterlude()
    {
        // The shared string references are fetched from the data library, and the scene name and
        // start flag are written into them.
        sceneFileName = System_Scriptable_Data_Library.instance.Get_String("sceneFileName");
        sceneStartFlag = System_Scriptable_Data_Library.instance.Get_String("sceneStartFlag");
        musicQueue = System_Scriptable_Data_Library.instance.Get_String("MusicQueue");
        
        sceneFileName.value = "Interlude";
        sceneStartFlag.value = "";
        // The current story subchapter is cleared before loading the interlude scene.
        StorySave.currentSubChapter = null;
        // Menu music stops immediately, with zero fade time.
        AudioControlSystem.StopAudioEvent(0f, "event:/Music/Main Menu");

        void Loading_NoCanvasDelayed()
        {
            // The loading canvas appears at once, while the loading start and the begin sound both
            // wait 1 s.
            GameObject loadingcanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
            LeanTween.delayedCall(1f, () =>
            {
                loadingcanvas.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.fullBackgrund, 3, false);
            });
            LeanTween.delayedCall(1f, () =>
            {
                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_BeginStory");
            });
        }
        
        Loading_NoCanvasDelayed();
    }

    /// <summary>
    /// Returns true when an available interlude subchapter is neither complete nor locked and the
    /// mementos owned cover its remaining cost. For example, cost 5, progress 2 and 3 mementos
    /// gives 3 &gt;= 5 - 2, so the result is true.
    /// </summary>
    bool CheckIfNewInterlude()
    {
        ChapterLibraryObj interludeChapterObj = System_Scriptable_Data_Library.instance.interludeChapterLibrary;
        bool retVal = false;
        int mementos = 0;
        
        if (StorySave.GetPersistentExists("Mementos"))
        {
            mementos = StorySave.GetPersistentValue("Mementos");
        }
        else
        {
            // Without a Mementos value nothing can be afforded, so the result is false.
            return false;
        }
        
        for (int i = interludeChapterObj.Chapters.Count - 1; i >= 0; i--)
        {
            for (int j = interludeChapterObj.Chapters[i].SubChapters.Length - 1; j >= 0; j--)
            {
                bool isAvailable = true; //check if is available
                foreach (string key in interludeChapterObj.Chapters[i].SubChapters[j].UnlockKeys)
                {
                    if (StorySave.GetPersistentValue(key) < 0) isAvailable = false;
                }

                if (isAvailable)
                {

                    int unlockProgress = 0;
                    int unlockCost = interludeChapterObj.Chapters[i].SubChapters[j].CostToUnlock;
                    bool isLocked = false;
                    bool isComplete = false;

                    // Progress is stored under the completion key plus "_Progress"; when that key
                    // is absent, progress counts as 0.
                    if (StorySave.GetPersistentExists(interludeChapterObj.Chapters[i].SubChapters[j].onCompleteUnlockKey + "_Progress"))
                    {
                        unlockProgress = StorySave.GetPersistentValue(interludeChapterObj.Chapters[i].SubChapters[j].onCompleteUnlockKey + "_Progress");
                    }

                    // A progress of -2 marks the subchapter complete and -3 marks it locked;
                    // neither counts as new.
                    if (unlockProgress == -2)
                    {
                        isComplete = true;
                    }

                    if (unlockProgress == -3)
                    {
                        isLocked = true;
                    }
                    
                    if (!isComplete && !isLocked && mementos >= unlockCost - unlockProgress)
                    {
                        retVal = true;
                    }
                }
            }
            
            return retVal;
        }

        return false;
    }
}
