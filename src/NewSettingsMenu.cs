/*
 * Builds and runs the settings menu: it loads stored audio levels and the locale, clones one
 * template row per setting under a list, and gives each row a callback that records the new value
 * and shows the apply button. Labels come from a CSV text table read by row and locale column, and
 * the menu relabels itself when the language changes. Applying writes both save objects, but
 * graphics edits wait for a confirmation prompt and are rebuilt from saved values after five
 * seconds without it. Reverting or resetting destroys the cloned rows, waits a frame, then
 * rebuilds everything through Init. Closing with unsaved edits asks first, then reloads saved
 * values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.EventSystems;

/// <summary>
/// Serializable so the inspector can show and store these typed events.
/// </summary>
[System.Serializable] public class BoolUnityEvent : UnityEvent<bool> { }
[System.Serializable] public class ListUnityEvent : UnityEvent<List<int>> {}
[System.Serializable] public class IntUnityEvent : UnityEvent<int> { }

public class NewSettingsMenu : MonoBehaviour
{

    /// <summary>
    /// Menu text table read as [row, column]; the column used is the locale index plus one.
    /// </summary>
    private Csv ButtonText;
    [SerializeField] private GameObject itemList;
    [SerializeField] private GameObject firstOption;
    [SerializeField] private GameObject applyButton;
    public PlayerSaveObj playerSave;
    public LocalSave localSave;
    private List<string> resStrings;
    /// <summary>
    /// True while there are unsaved edits; Close_Menu asks for confirmation only when it is set.
    /// </summary>
    private bool optionChanged;
    /// <summary>
    /// Set by resolution, window and vsync edits; it sends AskApplyChanges down the timed
    /// confirmation path.
    /// </summary>
    private bool graphicOptionChanged;
    private float musicVolume;
    private float effectsVolume;
    private int localeNumber;
    /// <summary>
    /// Indexed 0 window mode, 1 resolution index, 2 vsync, 3 render scale, as the Update methods
    /// write them. These values live only in this component, and LoadPreferences re-applies
    /// whatever it holds.
    /// </summary>
    private List<int> graphicSetting = new List<int> { 0, 0, 0, 0 };
    private Resolution[] resolutions;
    /// <summary>
    /// Locale last used for the labels; UpdateTextLang compares against it to decide whether to
    /// relabel.
    /// </summary>
    private int initLang;
    /// <summary>
    /// True while the defaults prompt is open; it stops the cancel input in Update from closing the
    /// menu.
    /// </summary>
    private bool optionSelected;

    private void OnEnable()
    {
        AudioControlSystem.MusicSwitchBoard("MenuTransition", "Velocity", new List<string>() { "1", });
    }

    // Start is called before the first frame update
    void Start()
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        localSave = System_Scriptable_Data_Library.instance.UI_LocalSave;

        // Only fills in a camera when none is assigned, so a camera set in the scene is kept.
        if (gameObject.GetComponent<Canvas>().worldCamera == null)
        {
            gameObject.GetComponent<Canvas>().worldCamera = CameraManager.UICamera;
        }

        // Loads the menu text table before PopulateValues and Init, which read labels from it.
        Csv.TryReadFromFile(Resources.Load<TextAsset>("MenuText"), 6, out ButtonText);
        PopulateValues();
        Init();
    }

    /// <summary>
    /// LoadPreferences runs every Update method, and each one marks the menu as changed, so the
    /// flags are cleared right after it and a freshly loaded menu starts clean. Resolution strings
    /// are rebuilt from the list LoadPreferences fetched, e.g. a 1920 by 1080 mode becomes
    /// "1920x1080".
    /// </summary>
    private void PopulateValues()
    {
        LoadPreferences();
        SetOptionChanged(false);
        graphicOptionChanged = false;
        resStrings = new List<string>();
        foreach (Resolution r in resolutions)
        {
            resStrings.Add(r.width.ToString() + "x" + r.height.ToString());
        }
    }

    /// <summary>
    /// Reloads values itself, so RevertSettings and ResetDefaults can call it after removing the
    /// old rows. The music row is the template object itself; every other row is a clone of it
    /// added under itemList, and the licences row is added last.
    /// </summary>
    public void Init()
    {

        ControlBarRemaster.instance.DisplayTitle("SETTINGS_MENU");

        PopulateValues();

        if (initLang.ToString() == null)
        {
            initLang = LocalizationSettings.Instance.GetSelectedLocale().SortOrder;
        }

        // Locale 0 reads table column 1, locale 1 reads column 2, and so on.
        int lang = initLang + 1;

        #region BUILD ITEM LIST

        //SET THE CONFIRM BUTTON TEXT
        applyButton.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = ButtonText[80, lang];

        NewSettingsButton.settingBase musicSet = new NewSettingsButton.settingBase(ButtonText[16, lang], ButtonText[39, lang], 16, 39, NewSettingsButton.settingBase.settingType.slider);
        NewSettingsButton.settingBase effectSet = new NewSettingsButton.settingBase(ButtonText[17, lang], ButtonText[40, lang], 17, 40, NewSettingsButton.settingBase.settingType.slider);
        NewSettingsButton.settingBase localSet = new NewSettingsButton.settingBase(ButtonText[21, lang], ButtonText[43, lang], 21, 43, NewSettingsButton.settingBase.settingType.selection);
        NewSettingsButton.settingBase resSet = new NewSettingsButton.settingBase(ButtonText[34, lang], ButtonText[46, lang], 34, 46, NewSettingsButton.settingBase.settingType.list);
        NewSettingsButton.settingBase windowSet = new NewSettingsButton.settingBase(ButtonText[35, lang], ButtonText[49, lang], 35, 49, NewSettingsButton.settingBase.settingType.selection);
        NewSettingsButton.settingBase vsyncSet = new NewSettingsButton.settingBase(ButtonText[36, lang], ButtonText[68, lang], 36, 68, NewSettingsButton.settingBase.settingType.selection);
        NewSettingsButton.settingBase licencesButton = new NewSettingsButton.settingBase(ButtonText[65, lang], ButtonText[66, lang], 65, 66, NewSettingsButton.settingBase.settingType.button);
        NewSettingsButton.settingBase resetDefaults = new NewSettingsButton.settingBase(ButtonText[72, lang], ButtonText[73, lang], 72, 73, NewSettingsButton.settingBase.settingType.button);

        //EFFECTS SLIDER
        GameObject es = Instantiate(firstOption);
        // Parented with worldPositionStays false so the clone keeps its layout values rather than
        // its world position.
        es.transform.SetParent(itemList.transform, false);
        es.transform.GetChild(0).GetComponent<NewSettingsButton>().Init(effectSet, UpdateEffects, effectsVolume);

        //TEXT SELECT SLIDER
        List<string> l = new List<string> { ButtonText[29, lang], ButtonText[30, lang], ButtonText[31, lang], ButtonText[32, lang], };
        List<int> li = new List<int> { 29, 30, 31, 32, };

        GameObject ll = Instantiate(firstOption);
        ll.transform.SetParent(itemList.transform, false);
        ll.transform.GetChild(0).GetComponent<NewSettingsButton>().Init(localSet, UpdateTextLang, l, localeNumber, localeNumber, li);

        //SCREEN RESOLUTION SELECTOR
        List<int> mi = new List<int> { };
        Debug.Log("RES STRING COUNT: " + resStrings.Count);
        // Option ids are just positions 0 to count minus one, in the order of Screen.resolutions.
        for (int i = 0; i < resStrings.Count; i ++)
        {
            mi.Add(i);
        }

        GameObject lr = Instantiate(firstOption);
        lr.transform.SetParent(itemList.transform, false);
        lr.transform.GetChild(0).GetComponent<NewSettingsButton>().Init(resSet, UpdateResolution, resStrings, graphicSetting[1], graphicSetting[1], mi);

        //WINDOW MODE SELECTOR
        List<string> n = new List<string> { ButtonText[69, lang], ButtonText[70, lang], ButtonText[71, lang], };
        List<int> ni = new List<int> { 69, 70, 71, };

        GameObject ln = Instantiate(firstOption);
        ln.transform.SetParent(itemList.transform, false);
        ln.transform.GetChild(0).GetComponent<NewSettingsButton>().Init(windowSet, UpdateWindow, n, graphicSetting[0], graphicSetting[0], ni);

        //VSYNC SELECTOR
        List<string> o = new List<string> { ButtonText[67, lang], ButtonText[61, lang], ButtonText[60, lang], };
        List<int> oi = new List<int> { 67, 61, 60, };

        GameObject lo = Instantiate(firstOption);
        lo.transform.SetParent(itemList.transform, false);
        lo.transform.GetChild(0).GetComponent<NewSettingsButton>().Init(vsyncSet, UpdateVsync, o, graphicSetting[2], graphicSetting[2], oi);

        //RESET OPTIONS
        GameObject rd = Instantiate(firstOption);
        rd.transform.SetParent(itemList.transform, false);
        rd.transform.GetChild(0).GetComponent<NewSettingsButton>().Init(resetDefaults, AskDefaults);

        //ADD.... LICENCES PAGE
        GameObject ad = Instantiate(firstOption);
        ad.transform.SetParent(itemList.transform, false);
        ad.transform.GetChild(0).GetComponent<NewSettingsButton>().Init(licencesButton, DisplayLegal);

        //SET THE FIRST SLIDERS INFO
        firstOption.transform.GetChild(0).GetComponent<NewSettingsButton>().Init(musicSet, UpdateMusic, musicVolume);
        // Gives controller and keyboard navigation a starting focus on the music row.
        firstOption.transform.GetChild(0).GetComponent<Button>().Select();

        //ANIMATE THE MENU INTO VIEW
        float moveTimer = 0.0f;
        

        // Each row starts hidden and shifted 50 units right, then fades in and slides to x 0 over
        // 0.5 seconds.
        for (int i = 0; i < itemList.transform.childCount; i++)
        {
            // The loop variable is shared by every iteration, so the lambdas capture this copy;
            // with i they would all see the final count.
            int pos = i;

            // Stops tweens left from an earlier Init on the same rows before resetting them.
            LeanTween.cancel(itemList.transform.GetChild(pos).gameObject);
            LeanTween.cancel(itemList.transform.GetChild(pos).GetChild(0).gameObject);

            itemList.transform.GetChild(i).GetComponent<CanvasGroup>().alpha = 0.0f;

            Vector2 pp = itemList.transform.GetChild(i).GetChild(0).GetComponent<RectTransform>().anchoredPosition;
            pp.x = 50f;
            itemList.transform.GetChild(i).GetChild(0).GetComponent<RectTransform>().anchoredPosition = pp;

            LeanTween.delayedCall(itemList.transform.GetChild(pos).GetChild(0).gameObject, moveTimer, () =>
            {
                LeanTween.moveX(itemList.transform.GetChild(pos).GetChild(0).GetComponent<RectTransform>(), 0f, 0.5f).setEaseOutExpo();
            });

            LeanTween.delayedCall(itemList.transform.GetChild(pos).gameObject, moveTimer, () =>
            {
                LeanTween.alphaCanvas(itemList.transform.GetChild(pos).GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
            });

            // Staggers each row's start by 0.05 seconds, e.g. the fourth row (index 3) starts at
            // 0.15 seconds.
            moveTimer += 0.05f;
        }

        #endregion

    }

    /// <summary>
    /// Applies the level to both music VCAs on every call, but marks the menu changed only when the
    /// value differs from the stored one.
    /// </summary>
    private void UpdateMusic (float val)
    {
        AudioControlSystem.SetVCAVolume("Music Menu", val);
        AudioControlSystem.SetVCAVolume("Music Trial", val);

        if (val != musicVolume)
        {
            SetOptionChanged(true);
        }

        musicVolume = val;

    }

    /// <summary>
    /// Same pattern as UpdateMusic, across three sound VCAs.
    /// </summary>
    private void UpdateEffects (float val)
    {
        AudioControlSystem.SetVCAVolume("Sound Menu", val);
        AudioControlSystem.SetVCAVolume("Sound Trial", val);
        AudioControlSystem.SetVCAVolume("Sound Story", val);

        if (val != effectsVolume)
        {
            SetOptionChanged(true);
        }

        effectsVolume = val;
    }

    /// <summary>
    /// Relabels the menu only when the locale differs from initLang, then records it, so picking
    /// the same language again skips RefreshMenuText. Fonts are switched and the menu marked
    /// changed on every call, including the one LoadPreferences makes.
    /// </summary>
    private void UpdateTextLang (int val)
    {
        Debug.Log("SELECTED LOCALE = " + LocalizationSettings.AvailableLocales.Locales[val]);
        localeNumber = val;
        NotificationMaster.instance.settingMenuLocale = localeNumber;

        if (initLang != localeNumber)
        {
            initLang = localeNumber;
            RefreshMenuText();
        }

        Utility_FontSwitch.SwitchFontLocale(localeNumber, "SettingsMenu");
        EventManager.TriggerEvent("updateFonts");

        SetOptionChanged(true);
    }

    /// <summary>
    /// Graphics edits only store the chosen index; nothing is applied to the screen here, and the
    /// flag routes applying through the timed prompt.
    /// </summary>
    private void UpdateResolution (int val)
    {
        SetOptionChanged(true);
        graphicOptionChanged = true;
        graphicSetting[1] = val;
    }

    private void UpdateWindow (int val)
    {
        graphicSetting[0] = val;
        graphicOptionChanged = true;
        SetOptionChanged(true);
    }

    private void UpdateVsync (int val)
    {
        graphicSetting[2] = val;
        graphicOptionChanged = true;
        SetOptionChanged(true);
    }

    private void UpdateRenderScale (int val)
    {
        graphicSetting[3] = val;
        graphicOptionChanged = true;
        SetOptionChanged(true);
    }

    /// <summary>
    /// Loads the text display prefab asynchronously, opens it on the licences page, and sends
    /// "closeButton" after 0.1 seconds.
    /// </summary>
    async void DisplayLegal()
    {
        GameObject rh = Instantiate(await Resource_Master.Get_GameObject("UI_Text_Display"));
        rh.GetComponent<UI_Text_Display>().Open_Menu(UI_Text_Display.display.licenses);
        LeanTween.delayedCall(0.1f, () =>
        {
            EventManager.TriggerEvent("closeButton");
        });
        // Focus moves to the licences row, which is the last row.
        itemList.transform.GetChild(itemList.transform.childCount - 1).GetChild(0).GetComponent<Button>().Select();
    }

    /// <summary>
    /// Rewrites the apply label and each row's title and description from the ids each row stored,
    /// using the current localeNumber.
    /// </summary>
    void RefreshMenuText()
    {
        Utility_FontSwitch.SwitchFontLocale(localeNumber, "SettingsMenu");
        EventManager.TriggerEvent("updateFonts");

        int lang = localeNumber + 1;

        applyButton.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = ButtonText[80, lang];

        foreach (Transform child in itemList.transform)
        {
            int titleNo = child.GetChild(0).GetComponent<NewSettingsButton>().titleNo;
            int descriptionNo = child.GetChild(0).GetComponent<NewSettingsButton>().descriptionNo;

            TextMeshProUGUI titleText = child.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>();
            // Row layout: child 1 holds the title text, child 6 the description, child 4 the
            // option labels.
            TextMeshProUGUI descriptionText = child.GetChild(0).GetChild(6).GetComponent<TextMeshProUGUI>();

            titleText.text = ButtonText[titleNo, lang];
            descriptionText.text = ButtonText[descriptionNo, lang];

            // Only the window mode (35) and vsync (36) rows have their option labels relabelled;
            // each label object's name is its table row.
            if (titleNo == 35 || titleNo == 36)
            {
                int i;
                foreach (Transform selector in child.GetChild(0).GetChild(4))
                {
                    // A name that does not parse leaves i at 0, so that label reads table row 0.
                    int.TryParse(selector.name, out i);
                    selector.GetComponent<TextMeshProUGUI>().text = ButtonText[i, lang];
                }
            }
        }

    }

    private void CancelDelete ()
    {
        optionSelected = false;
        itemList.transform.GetChild(itemList.transform.childCount - 1).GetChild(0).GetComponent<Button>().Select();
    }

    /// <summary>
    /// Steps forward with wrap-around, e.g. with count 4, index 3 gives 0; an empty list gives 0.
    /// </summary>
    int GetNextWrappedIndex<T>(IList<T> collection, int currentIndex)
    {
        if (collection.Count < 1) { return 0; }
        return (currentIndex + 1) % collection.Count;
    }

    /// <summary>
    /// Steps back with wrap-around, e.g. with count 4, index 0 gives 3 and index 2 gives 1; an
    /// empty list gives 0.
    /// </summary>
    int GetPreviousWrappedIndex<T>(IList<T> collection, int currentIndex)
    {
        if (collection.Count < 1) { return 0; }
        if (currentIndex - 1 < 0) { return collection.Count - 1; }
        return (currentIndex - 1) % collection.Count;
    }

    // Update is called once per frame
    void Update()
    {
        // Cancel closes the menu only when no row submenu or prompt is open.
        if (Input_Master.instance.GetCancelButton() && NewSettingsButton.submenuIsActive == false && optionSelected == false)
        {
            Close_Menu();
        }
    }

    /// <summary>
    /// With graphics edits, shows prompt 43 whose confirm runs FinishApplyChanges, and starts a 5
    /// second timer that rebuilds the menu from saved values; confirming cancels that timer. Other
    /// edits are saved at once with a confirmation sound.
    /// </summary>
    public void AskApplyChanges()
    {

        if (graphicOptionChanged == true)
        {
            List<int> l = new List<int>();
            l.Add(Mathf.RoundToInt(musicVolume * 100));
            l.Add(Mathf.RoundToInt(effectsVolume * 100));
            NotificationMaster.instance.NewNotification(
                new NotificationMaster.notification(43, NotificationMaster.NotificationType.notice, -1,
                    FinishApplyChanges, null));

            // The timer is bound to the apply label object so FinishApplyChanges can cancel it
            // through that object.
            LeanTween.delayedCall(applyButton.transform.GetChild(0).GetChild(0).gameObject, 5f, () =>
            {
                StartCoroutine(RevertSettings());
            });
        }    
        else
        {
            AudioControlSystem.PlayClip("event:/SFX_Notification/Astatos_Sfx_Menu_NotificationAgree", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            FinishApplyChanges();
        }

        EventManager.TriggerEvent("closeButton");
    }

    public void FinishApplyChanges()
    {
        // Cancels the pending revert timer, if any, before saving.
        LeanTween.cancel(applyButton.transform.GetChild(0).GetChild(0).gameObject);
        SavePreferences();
        SetOptionChanged(false);
        graphicOptionChanged = false;
        EventManager.TriggerEvent("closeButton");

        LeanTween.delayedCall(0.2f, () => 
        {
            firstOption.transform.GetChild(0).GetComponent<Button>().Select();
        });
    }

    /// <summary>
    /// Throws away unconfirmed edits: restores the notification locale, removes the cloned rows and
    /// rebuilds the menu from saved values.
    /// </summary>
    IEnumerator RevertSettings()
    {
        EventManager.TriggerEvent("NotificationDone");

        NotificationMaster.instance.settingMenuLocale = localeNumber;
        // Starts at 1 so child 0 is kept while every later row is destroyed; Init then adds fresh
        // clones instead of duplicates.
        for (int i = 1; i < itemList.transform.childCount; i ++)
        {
            Destroy(itemList.transform.GetChild(i).gameObject);
        }
        // Destroy takes effect at the end of the frame, so waiting one frame keeps the destroyed
        // rows out of childCount when Init animates the list.
        yield return null;
        firstOption.transform.GetChild(0).GetChild(2).gameObject.SetActive(false);
        optionSelected = false;
        graphicOptionChanged = false;
        NewSettingsButton.submenuIsActive = false;

        SetOptionChanged(false);

        LoadPreferences();
        PopulateValues();

        Init();
    }

    /// <summary>
    /// Single place that records unsaved state and fades the apply button in or out over 0.3
    /// seconds, also toggling whether it can be clicked or hit.
    /// </summary>
    private void SetOptionChanged (bool value)
    {
        optionChanged = value;
        // Stops any fade still running on the button so a quick change in the other direction is
        // not overridden.
        LeanTween.cancel(applyButton);
        if (value == true)
        {
            LeanTween.alphaCanvas(applyButton.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
            applyButton.GetComponent<CanvasGroup>().interactable = true;
            applyButton.GetComponent<CanvasGroup>().blocksRaycasts = true;
        }
        else
        {
            LeanTween.alphaCanvas(applyButton.GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
            applyButton.GetComponent<CanvasGroup>().interactable = false;
            applyButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
        }
    }

    /// <summary>
    /// Blocks the cancel input, then shows prompt 22; confirming runs ResetDefaults, declining runs
    /// CancelDefaults.
    /// </summary>
    public void AskDefaults()
    {
        optionSelected = true;
        NewSettingsButton.submenuIsActive = true;
        NotificationMaster.instance.NewNotification(
            new NotificationMaster.notification(
                22,
                NotificationMaster.NotificationType.notice,
                0,
                () => { StartCoroutine(ResetDefaults()); },
                CancelDefaults));
    }

    void CancelDefaults()
    {
        optionSelected = false;
        EventManager.TriggerEvent("closeButton");
    }

    /// <summary>
    /// Resets and saves defaults first, then rebuilds the rows the same way RevertSettings does.
    /// </summary>
    IEnumerator ResetDefaults()
    {
        NotificationMaster.instance.settingMenuLocale = localeNumber;
        ResetPreferences();
        for (int i = 1; i < itemList.transform.childCount; i++)
        {
            Destroy(itemList.transform.GetChild(i).gameObject);
        }
        yield return null;
        firstOption.transform.GetChild(0).GetChild(2).gameObject.SetActive(false);
        optionSelected = false;
        graphicOptionChanged = false;
        NewSettingsButton.submenuIsActive = false;
        SetOptionChanged(false);
        Init();
    }

    /// <summary>
    /// Marks a submenu active so Update ignores further cancel presses while closing. Unsaved edits
    /// bring up prompt 20; confirming closes without saving, declining returns focus to the music
    /// row.
    /// </summary>
    public void Close_Menu()
    {
        NewSettingsButton.submenuIsActive = true;
        if (optionChanged == true)
        {
            NotificationMaster.instance.NewNotification(
                new NotificationMaster.notification(
                    20,
                    NotificationMaster.NotificationType.notice,
                    0,
                    Finish_And_Close,
                    CancelCLose));
        }
        else
        {
            Finish_And_Close();
        }
    }

    public void Finish_And_Close ()
    {
        // Reloads saved values so unsaved edits are dropped, then applies the saved locale before
        // closing.
        LoadPreferences();
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[localeNumber];
        NotificationMaster.instance.settingMenuLocale = localeNumber;
        gameObject.transform.GetChild(0).GetComponent<MenuPanelAnimator>().ClosePanel();
        gameObject.transform.GetChild(0).GetComponent<MenuPanelAnimator>().OpenPanel(0);

        // The object is destroyed 0.4 seconds after the panel animations above are started.
        LeanTween.delayedCall(0.4f, () =>
        {
            Destroy(gameObject);
        });
    }

    void CancelCLose()
    {
        EventManager.TriggerEvent("closeButton");
        firstOption.transform.GetChild(0).GetComponent<Button>().Select();
    } 

    /// <summary>
    /// Writes the audio levels to the local save and the locale to the player save, then broadcasts
    /// "switchLocale".
    /// </summary>
    public void SavePreferences()
    {
        List<int> settingList = new List<int>();
        // Worked example: 0.7 becomes 70 here and 7 after the integer division below; 0.75 becomes
        // 75 and also 7, since the division truncates.
        settingList.Add(Mathf.RoundToInt(musicVolume * 100));
        settingList.Add(Mathf.RoundToInt(effectsVolume * 100));
        // The local save keeps each volume as 0 to 10.
        localSave.GetSetting("SETTING_MUSIC").value = settingList[0] / 10;
        localSave.GetSetting("SETTING_SOUND").value = settingList[1] / 10;

        // Both save objects are written each time; the locale is set before the player save is
        // written, then the game switches to it ("switchLocale").
        localSave.WriteFile();
        playerSave.SetLocale(localeNumber);
        playerSave.WriteFile();
        EventManager.TriggerEvent("switchLocale");
    }

    /// <summary>
    /// Stored levels 0 to 10 become 0 to 1, e.g. 7 gives 0.7. Each value goes through its Update
    /// method so audio and fonts take effect right away, which also marks the menu changed.
    /// </summary>
    public void LoadPreferences()
    {
        musicVolume = localSave.GetAudioSetting(0) / 10f;
        effectsVolume = localSave.GetAudioSetting(1) / 10f;
        UpdateMusic(musicVolume);
        Debug.Log("MUSIC VOLUME GET: " + musicVolume);
        UpdateEffects(effectsVolume);
        localeNumber = playerSave.GetLocale();
        UpdateTextLang(localeNumber);
        resolutions = Screen.resolutions;
        // Graphics values are re-applied from what graphicSetting already holds.
        UpdateResolution(graphicSetting[1]);
        UpdateWindow(graphicSetting[0]);
        UpdateVsync(graphicSetting[2]);
    }

    /// <summary>
    /// Returns the local save to its initial values, applies them and saves them straight away.
    /// </summary>
    public void ResetPreferences()
    {
        localSave.Init();

        LoadPreferences();
        SavePreferences();
    }
}
