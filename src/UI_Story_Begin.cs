/*
 * Builds the begin panel for one story sub-chapter. Init reads the unlock, bookmark and completion
 * state from story.StorySave, fills the labels through the Text_Resrouces component, turns on and
 * wires a set of buttons that depends on that state, and can then play the open animation. The
 * buttons lead to StartStory, ContinueStory, OpenStore or CloseAnim. The first three write shared
 * String_Reference and Int_Reference values and then start a loading canvas or fire menu events.
 * Init must run before any handler, because data and every reference are assigned only there.
 * CloseAnim fades the panel out and destroys its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Threading.Tasks;

public class UI_Story_Begin : MonoBehaviour
{
    public bool Debug_UnlockAll;

    /// <summary>
    /// Init sets these flags from the sub-chapter data and the save state. Together they choose
    /// which labels and buttons appear.
    /// </summary>
    bool hasTrial;
    bool complete;
    bool bookmark;
    bool unlocked;

    SubChapterInfo data;
    PlayerSaveObj playerSave;

    /// <summary>
    /// Init fetches these shared values by name. StartStory and ContinueStory write them just
    /// before the loading canvas is created.
    /// </summary>
    String_Reference sceneFileName;
    String_Reference sceneStartFlag;
    String_Reference musicQueue;
    String_Reference skipLockLoad;

    /// <summary>
    /// Whatever is assigned in the inspector, Init replaces it with the "MainMenuPanel" reference.
    /// </summary>
    [SerializeField] Int_Reference menuToOpen;

    public GameObject animationParent;
    public GameObject background;
    public GameObject CMlogo;
    public TextMeshProUGUI chapterName;
    public TextMeshProUGUI subChapterIndex;
    public TextMeshProUGUI subChapterTitile;
    public TextMeshProUGUI clearTag;
    public TextMeshProUGUI descriptionA;
    public TextMeshProUGUI descriptionB;
    public TextMeshProUGUI descriptionC;

    public GameObject buttonA;
    public GameObject buttonB;
    public GameObject buttonC;
    public GameObject buttonD;
    public GameObject CloseButton;


    private void Awake()
    {
        Debug_UnlockAll = false;
    }

    public void Init(SubChapterInfo subData, bool openMenu)
    {
        Debug_UnlockAll = false;

        data = subData;
        hasTrial = data.HasTrial;

        // complete and unlocked start true, and the checks below can only clear them. bookmark
        // starts false and can only be set.
        complete = true;
        bookmark = false;
        unlocked = true;

        // A single key whose persistent value is below zero locks the sub-chapter. With no unlock
        // keys, it stays unlocked.
        foreach (string key in subData.UnlockKeys)
        {
            if(story.StorySave.GetPersistentValue(key) < 0)
            {
                unlocked = false;
            }
        }

        // The bookmark counts only when the current slot's bookmark names this sub-chapter and its
        // position is not -1.
        if(subData.name == story.StorySave.GetBookmarkData(story.StorySave.slot).subChapterName && story.StorySave.GetBookmarkData(story.StorySave.slot).bookmarkPos != -1)
        {
            bookmark = true;
        }

        // Completion depends only on whether onCompleteUnlockKey exists, not on its value.
        if (!story.StorySave.GetPersistentExists(data.onCompleteUnlockKey))
        {
            complete = false; 
        }

        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        sceneFileName = System_Scriptable_Data_Library.instance.Get_String(name:"sceneFileName");
        sceneStartFlag = System_Scriptable_Data_Library.instance.Get_String(name: "sceneStartFlag");
        musicQueue = System_Scriptable_Data_Library.instance.Get_String(name: "MusicQueue");
        skipLockLoad = System_Scriptable_Data_Library.instance.Get_String(name: "skipLockLoad");
        menuToOpen = System_Scriptable_Data_Library.instance.Get_Int(name: "MainMenuPanel");

        CloseButton.GetComponent<Button>().onClick.AddListener(CloseAnim);

        // Counts the unlocked sub-chapters up to and including this one, to get its shown index.
        // For [A, B locked, C] with data C, A gives 1, B is skipped and C gives 2 and breaks, so
        // the label reads ".2". If this sub-chapter is itself locked, the loop never breaks and
        // the count is the total number of unlocked sub-chapters.
        int subChapterNum = 0;
        for (int i = 0; i < data.parentChapter.SubChapters.Length; i++)
        {
            bool unlock = true;
            foreach (string key in data.parentChapter.SubChapters[i].UnlockKeys)
            {
                if (story.StorySave.GetPersistentValue(key) < 0)
                {
                    unlock = false;
                }
            }

            if (unlock)
            {
                subChapterNum++;
                if (data.parentChapter.SubChapters[i].name == data.name)
                {
                    break;
                }
            }
        }


        // The sprite is loaded asynchronously, and UpdateImageAsync keeps the logo hidden until it
        // arrives.
        UpdateImageAsync(Resource_Master.Get_Graphic(data.ImageKey), CMlogo.GetComponent<Image>());

        GetComponent<Text_Resrouces>().Get_String("StoryText", data.parentChapter.TitleKey, chapterName);
        subChapterIndex.text = "." + subChapterNum;
        GetComponent<Text_Resrouces>().Get_String("StoryText", data.TitleKey, subChapterTitile);
        

        if (!unlocked)
        {
            bool showStore = false;
            string storeReq = "";
            // After this loop storeReq holds only the last entry of storeRequirements, or "" when
            // the array is empty.
            for(int i = 0; i < data.storeRequirements.Length; i++)
            {
                storeReq = data.storeRequirements[i];
            }

            if (showStore)
            {
                GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_LOCKED", clearTag);

                GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_LOCKED_A", descriptionA);
                GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_LOCKED_B", descriptionC);

                // Only the values EX1 to EX4 fill descriptionB; any other value leaves it
                // unchanged.
                switch (storeReq)
                {
                    case "EX1":
                        GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "EXI_TEXT", descriptionB);
                        break;
                    case "EX2":
                        GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "EXII_TEXT", descriptionB);
                        break;
                    case "EX3":
                        GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "EXIII_TEXT", descriptionB);
                        break;
                    case "EX4":
                        GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "EXIV_TEXT", descriptionB);
                        break;
                }

                buttonB.SetActive(true);
                GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_BUTTON_STORE", buttonB.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                buttonB.GetComponent<Button>().onClick.AddListener(OpenStore);
            }
            else
            {
                GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_LOCKED", clearTag);
                GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_STORY_LOCKED", descriptionA);
                GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_STORY_LOCK_B", descriptionC);
            }
        }
        else
        {
            // Every unlocked case shows descriptionC as half-transparent white.
            Color c = Color.white;
            c.a = .5f;
            descriptionC.color = c;

            // Button layout by state: complete with a bookmark gives optional trial on B, restart
            // on C and continue on D. Complete without a bookmark gives optional trial on B and
            // replay on C. New with a bookmark gives restart on B and continue on C. New without a
            // bookmark gives start on B.
            if (complete)
            {

                GetComponent<Text_Resrouces>().Get_String("StoryText", "SUBCHAPTER_CLEARED_TITLE", clearTag);
                if (bookmark)
                {
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_COMPLETE_A", descriptionA);
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_NEW_C", descriptionC);

                    if (hasTrial)
                    {
                        buttonB.SetActive(true);
                        GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_BUTTON_REPLAY_A", buttonB.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                        buttonB.GetComponent<Button>().onClick.AddListener(StartTrial);
                    }

                    buttonC.SetActive(true);
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_BUTTON_RESTART", buttonC.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    buttonC.GetComponent<Button>().onClick.AddListener(StartStory);

                    buttonD.SetActive(true);
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_BUTTON_CONTINUE", buttonD.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    buttonD.GetComponent<Button>().onClick.AddListener(ContinueStory);

                }
                else
                {
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_COMPLETE_A", descriptionA);
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_COMPLETE_B", descriptionC);

                    if (hasTrial)
                    {
                        buttonB.SetActive(true);
                        GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_BUTTON_REPLAY_A", buttonB.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                        buttonB.GetComponent<Button>().onClick.AddListener(StartTrial);
                    }

                    buttonC.SetActive(true);
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_BUTTON_REPLAY_B", buttonC.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    buttonC.GetComponent<Button>().onClick.AddListener(StartStory);
                }
            }
            else
            {
                GetComponent<Text_Resrouces>().Get_String("StoryText", "SUBCHAPTER_NEW_TITLE", clearTag);
                if (bookmark)
                {
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_NEW_A", descriptionA);
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_NEW_C", descriptionC);

                    buttonB.SetActive(true);
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_BUTTON_RESTART", buttonB.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    buttonB.GetComponent<Button>().onClick.AddListener(StartStory);

                    buttonC.SetActive(true);
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_BUTTON_CONTINUE", buttonC.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    buttonC.GetComponent<Button>().onClick.AddListener(ContinueStory);
                    
                }
                else
                {
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_NEW_A", descriptionA);
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_NEW_B", descriptionC);

                    buttonB.SetActive(true);
                    GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_BUTTON_START", buttonB.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    buttonB.GetComponent<Button>().onClick.AddListener(StartStory);
                }
            }
            
        }

        // The return button A is turned on in every state and closes the panel.
        buttonA.SetActive(true);
        GetComponent<Text_Resrouces>().Get_String("StoryText", "CHAPTER_BEGIN_BUTTON_RETURN", buttonA.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        buttonA.GetComponent<Button>().onClick.AddListener(CloseAnim);

        // When openMenu is false, the panel keeps whatever scale, alpha and raycast settings it
        // already had.
        if (openMenu)
        {
            OpenAnim();
        }
    }


    /// <summary>
    /// Picks the background colour from playerSave.lightSkin: #330000 when it is true, #301D36
    /// otherwise. It then enables input and tweens the panel from 1.1 scale and zero alpha to full
    /// size over 0.3 s and full alpha over 0.2 s.
    /// </summary>
    void OpenAnim()
    {
        Color baseDarkCol;
        Color baseLightCol;
        
        ColorUtility.TryParseHtmlString("#330000", out baseDarkCol);
        ColorUtility.TryParseHtmlString("#301D36", out baseLightCol);

        if (playerSave.lightSkin)
        {
            background.GetComponent<Image>().color = baseDarkCol;
        }
        else
        {
            background.GetComponent<Image>().color = baseLightCol;
        }

        // Turns input back on; CloseAnim turns it off before it starts the fade.
        animationParent.transform.GetComponent<CanvasGroup>().interactable = true;
        animationParent.transform.GetComponent<CanvasGroup>().blocksRaycasts = true;

        animationParent.transform.GetComponent<CanvasGroup>().alpha = 0;

        // The canvas gets the main camera only when it has no camera assigned, so an existing
        // camera is kept.
        if (GetComponent<Canvas>().worldCamera == null)
        {
            GetComponent<Canvas>().worldCamera = Camera.main;
        }

        animationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
        animationParent.GetComponent<CanvasGroup>().alpha = 0;
        LeanTween.scale(animationParent.GetComponent<RectTransform>(), Vector3.one, .3f).setEaseOutExpo();
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 1, .2f).setEaseOutExpo();
    }

    /// <summary>
    /// Input is disabled first, so no button can fire during the fade. The GameObject is destroyed
    /// when the 0.3 s scale tween ends, which is after the 0.2 s alpha tween has finished.
    /// </summary>
    public void CloseAnim()
    {
        animationParent.transform.GetComponent<CanvasGroup>().interactable = false;
        animationParent.transform.GetComponent<CanvasGroup>().blocksRaycasts = false;
        LeanTween.scale(animationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), .3f).setEaseOutExpo().setOnComplete(()=>
        {
            Destroy(gameObject);
        });
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 0, .2f).setEaseOutExpo();
    }

    /// <summary>
    /// Hides the image by setting its CanvasGroup alpha to zero, waits for the sprite task, assigns
    /// the sprite and fades it in over 0.5 s. The Image's GameObject needs a CanvasGroup component.
    /// </summary>
    async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        img.transform.GetComponent<CanvasGroup>().alpha = 0;

        var handle = await task;

        img.sprite = handle;

        LeanTween.alphaCanvas(img.transform.GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();
    }


    /// <summary>
    /// Starts the sub-chapter from its own script start flag. skipLockLoad receives the text
    /// "False", which is what false.ToString() returns.
    /// </summary>
    public void StartStory()
    {
        sceneFileName.value = data.ScriptFileName;
        sceneStartFlag.value = data.ScriptStartFlag;
        skipLockLoad.value = false.ToString();

        // Records this sub-chapter as the current one before loading begins.
        story.StorySave.currentSubChapter = data.name;

        // The menu music stops at once. The loading canvas is created now, but its loading call
        // and the begin sound run only after a one second LeanTween delay.
        AudioControlSystem.StopAudioEvent(0, "event:/Music/Main Menu");

        GameObject loadingcanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
        LeanTween.delayedCall(1, () => {
            loadingcanvas.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.fullBackgrund, 3, false);
        });
        LeanTween.delayedCall(1, () => {
            AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_BeginStory", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        });

    }

    /// <summary>
    /// Resumes from the slot's bookmark. The start flag is the bookmark position as text, and the
    /// music queue and skipLockLoad also come from the bookmark. Unlike StartStory, this method
    /// also writes musicQueue.
    /// </summary>
    public void ContinueStory()
    {
        sceneFileName.value = data.ScriptFileName;
        sceneStartFlag.value = story.StorySave.GetBookmarkData(story.StorySave.slot).bookmarkPos.ToString() ;
        musicQueue.value = story.StorySave.GetBookmarkData(story.StorySave.slot).audioTrack.ToString();
        skipLockLoad.value = story.StorySave.GetBookmarkData(story.StorySave.slot).skipDecisionLock.ToString();

        story.StorySave.currentSubChapter = data.name;

        AudioControlSystem.StopAudioEvent(0, "event:/Music/Main Menu");

        // Uses the same loading sequence as StartStory: stop the menu music, create the canvas,
        // then start loading and play the sound after one second.
        GameObject loadingcanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
        LeanTween.delayedCall(1, () => {
            loadingcanvas.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.fullBackgrund, 3, false);
        });
        LeanTween.delayedCall(1, () => {
            AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_BeginStory", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        });
    }

    public void StartTrial()
    {

    }

    /// <summary>
    /// Writes 5 into the menu selection and then fires "CloseOpen" followed by "mainMenuOpen", so
    /// the value is in place before either event is handled.
    /// </summary>
    public void OpenStore()
    {
        menuToOpen.value = 5;
        EventManager.TriggerEvent("CloseOpen");
        EventManager.TriggerEvent("mainMenuOpen");

    }

    

}
