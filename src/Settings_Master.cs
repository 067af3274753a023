/*
 * Runs the settings screen and defines SettingsObj, the asset behind each option. On Start,
 * Settings_Master reads the local save, builds a tab button for every tab with at least one option
 * not hidden on PC, opens the first one and fades the screen in. Each option keeps a live value
 * and a tempValue: outside a test tempValue holds the pending edit that ApplyChanges copies into
 * value, and during a test the two are swapped so tempValue keeps the old value for RevertChanges.
 * Tab and description changes fade the old content out and retry through LeanTween delayed calls,
 * and closing sets the main menu value to 0 and raises mainMenuOpen.
 */
using SoftMasking;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Manager_Quests;

[System.Serializable]
[CreateAssetMenu(fileName = "SettingsObj", menuName = "GameData/SettingsObj")]
public class SettingsObj : ScriptableObject
{
    [Header("Base Value")]
    public int value;
    public int defaultValue;
    /// <summary>
    /// Hidden from the Inspector because Settings_Master overwrites it from value whenever the
    /// screen opens, a test is kept or defaults are reset.
    /// </summary>
    [HideInInspector]
    public int tempValue;


    [Header("Setting Info")]
    public SettingType type;
    public UnityEngine.Events.UnityAction onChange;
    public UnityEngine.Events.UnityEvent onApply;


    /// <summary>
    /// titleKey and descKey are looked up in the SettingText table; titleKey also identifies which
    /// option the description pane is showing.
    /// </summary>
    [Header("Display Data")]
    public string titleKey;
    public string descKey;
    public List<string> displayList;


    /// <summary>
    /// Of these flags only hidePC is read by Settings_Master; it drops the option from tab counts
    /// and option lists.
    /// </summary>
    public bool hideMobile;
    public bool hideConsole;
    public bool hidePC;
    public bool testRequired;


    public enum SettingType
    {
        list, 
        slider,
        toggle,
        button
    }
}

public class Settings_Master : MonoBehaviour
{
    private LocalSave localSave;
    private PlayerSaveObj playerSave;

    /// <summary>
    /// Set to 0 on close just before mainMenuOpen is raised.
    /// </summary>
    private Int_Reference mainMenuVal;

    public RectTransform background_art;
    private Vector2 resolution;
    public RectTransform background_canvas;

    public RectTransform ui_canvas;

    public GameObject tabParent;
    public GameObject tabRef;

    public GameObject seperatorRef;


    public GameObject listParent;
    public GameObject listRef;

    public GameObject descriptionParent;


    public GameObject applyButton;
    public GameObject defaultButton;

    /// <summary>
    /// -1 means no tab is shown; setting it to -1 before SwitchTab forces a rebuild of the current
    /// tab, since SwitchTab returns early when the index is unchanged.
    /// </summary>
    private int currentTab = -1;
    /// <summary>
    /// titleKey of the option in the description pane, emptied when a tab switch fades the pane out
    /// so the same option can be shown again.
    /// </summary>
    private string descKey = "";


    /// <summary>
    /// Set by the AskChanges event; when true the next apply becomes a timed test instead of a
    /// direct commit.
    /// </summary>
    private bool askChanges;
    /// <summary>
    /// Whether the control bar was visible on open, so closing hides it only if it had been hidden
    /// before.
    /// </summary>
    private bool controlBarShown;



    private void Start()
    {
        // The saves are fetched first because Init reads localSave.tabs.
        localSave = System_Scriptable_Data_Library.instance.UI_LocalSave;
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        mainMenuVal = System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel");

        // The current screen size is stored so Update can detect later resizes.
        resolution = new Vector2(Screen.width, Screen.height);
        UpdateBackgroundScale();

        Init();

        OpenAnim();

        //this triggers on interaction as well as on change
        EventManager.StartListening("ChangeMade", ShowChangeMade);


        EventManager.StartListening("AskChanges", () => {

            askChanges = true;
        });


        EventManager.StartListening("switchLocale", UpdateText);

        EventManager.TriggerEvent("updateFonts");
    }

    public void Init()    // this is for tabs, makes pointless tabs not generate at all
        
    {
        AudioControlSystem.MainMenuTransitionInitializer("shop");
        // firstTab stays -1 when no tab is visible; SwitchTab(-1) then returns at once because
        // currentTab also starts at -1.
        int firstTab = -1;


        // Only hidePC is counted, so a tab with every option hidden on PC gets no button. Each
        // option's tempValue is reset to value here, whether or not the option is shown.
        for (int i = 0; i < localSave.tabs.Length; i++)
        {
            int optionCount = 0;
            //calculate option count using hide parameters
            for (int j = 0; j < localSave.tabs[i].options.Length; j++)
            {
                if (!localSave.tabs[i].options[j].hidePC)
                {
                    optionCount += 1;
                }

                localSave.tabs[i].options[j].tempValue = localSave.tabs[i].options[j].value;
                                        //save the values that are currently live -> theyll get overwritten as the player messes with em
            }  

            

            if (optionCount > 0)
            {
                //make the tab
                GameObject holder = Instantiate(tabRef);
                holder.transform.SetParent(tabParent.transform, false);

                //set the title of the tab
                GetComponent<Text_Resrouces>().Get_String
                    ("SettingText", localSave.tabs[i].titleKey, holder.transform.GetChild(0).
                    GetComponent<TextMeshProUGUI>());

                //make the seperator after
                GameObject holder2 = Instantiate(seperatorRef);
                // Each visible tab adds a tab and then a separator to tabParent.
                holder2.transform.SetParent(tabParent.transform, false);

                //display the nav things
                holder.SetActive(true); holder2.SetActive(true);


                //now make the event for tab switching
                int k = i;
                // k copies i because a C# for loop variable is shared by every iteration;
                // capturing i directly would make each tab switch to the final index.
                holder.GetComponent<UI_Settings_Tab>().Init(k, () => SwitchTab(k));

                
                //if this is our first tab, and we havent assigned previously
                if (firstTab == -1)
                {
                    // The first visible tab is marked selected here and opened by the SwitchTab
                    // call after the loop.
                    firstTab = i;
                    holder.GetComponent<UI_Settings_Tab>().Select();
                }   
            }
        }

        //now we happen on the first tab
        SwitchTab(firstTab);
        
    }

    public void SwitchTab(int index)
    {
        if (index == currentTab)
            return;

        // Cancelling tweens on this object also drops a pending delayed retry of SwitchTab, so
        // only the latest requested tab gets built.
        LeanTween.cancel(gameObject);

        bool desc = false;

        
        //kill off previous tab
        for (int i = 1; i < listParent.transform.childCount; i++)
        {
            // Child 0 of listParent is skipped and kept; every later child is made
            // non-interactive, faded out over 0.2 s and destroyed when the fade ends.
            listParent.transform.GetChild(i).GetComponent<CanvasGroup>().interactable = false;
            listParent.transform.GetChild(i).GetComponent<CanvasGroup>().blocksRaycasts = false;

            LeanTween.cancel(listParent.transform.GetChild(i).gameObject);
            LeanTween.alphaCanvas(listParent.transform.GetChild(i).GetComponent<CanvasGroup>(),
                0, 0.2f).setEaseOutExpo().setDestroyOnComplete(true);

            desc = true;

            // The description pane fades too, and clearing descKey lets DisplayDescription refill
            // it for any option on the new tab.
            LeanTween.cancel(descriptionParent);
            LeanTween.cancel(descriptionParent.transform.GetChild(0).gameObject);
            LeanTween.alphaCanvas(descriptionParent.GetComponent<CanvasGroup>(),
                0, 0.3f).setEaseOutExpo();

            descKey = "";
        }


        //if the previous tab is still fading out, wait for it
        if (desc)
        {
            // If any old row existed, the build is retried after 0.2 s, the length of the row
            // fade; currentTab is not updated until a build actually runs.
            LeanTween.delayedCall(gameObject, 0.2f, () => SwitchTab(index));
            return;
        }


        currentTab = index;

        bool highlight = false;
        //now generate buttons for option list
        for (int i = 0; i < localSave.tabs[index].options.Length; i++)
        {
            bool show = false;

            // Same hidePC rule as Init, so the rows match the counts that decided which tabs
            // exist.
            if (!localSave.tabs[index].options[i].hidePC)
            {
                show = true;
            }


            //now finally make a button
            if (show)
            {
                GameObject holder = Instantiate(listRef);
                holder.transform.SetParent(listParent.transform, false);

                holder.SetActive(true);

                // k pins the option index for the description callback; index is a parameter and
                // already fixed for this call.
                int k = i;
                holder.GetComponent<UI_Settings_Option>().Init(
                    localSave.tabs[index].options[k],
                    () => DisplayDescription(localSave.tabs[index].options[k]));


                // Only the first shown option is highlighted.
                if (!highlight)
                {
                    holder.GetComponent<UI_Settings_Option>().Highlight();
                    highlight = true;
                }

            }           
        }
    }

    public void DisplayDescription(SettingsObj option)
    {
        // Options are told apart by titleKey, so the one already on show, or another sharing its
        // titleKey, is not redrawn.
        if (option.titleKey == descKey)
            return;


        LeanTween.cancel(descriptionParent);
        LeanTween.cancel(descriptionParent.transform.GetChild(0).gameObject);


        // A pane with alpha of 0.1 or more counts as visible: it fades out over 0.3 s and this
        // method runs again afterwards. The retry is tied to the title text object, so the cancel
        // calls above drop a stale retry when another option is chosen first. For example alpha
        // 0.05 skips the fade and fills the text at once.
        if (descriptionParent.GetComponent<CanvasGroup>().alpha >= 0.1f)
        {
            LeanTween.alphaCanvas(descriptionParent.GetComponent<CanvasGroup>(),
                 0, 0.3f).setEaseOutExpo();

            LeanTween.delayedCall(descriptionParent.transform.GetChild(0).gameObject,
                0.3f, () => DisplayDescription(option));

            return;
        }

        // descKey is set before the text is filled, so repeated requests for this option return
        // early while it fades in.
        descKey = option.titleKey;


        GetComponent<Text_Resrouces>().Get_String
        ("SettingText", option.titleKey, descriptionParent.transform.GetChild(0)
        .GetComponent<TextMeshProUGUI>());

        GetComponent<Text_Resrouces>().Get_String
        ("SettingText", option.descKey, descriptionParent.transform.GetChild(1)
        .GetComponent<TextMeshProUGUI>());




        // Clears any tween left on the pane before the fade to full alpha starts.
        LeanTween.cancel(descriptionParent);


        


        LeanTween.alphaCanvas(descriptionParent.GetComponent<CanvasGroup>(),
             1, 0.3f).setEaseOutExpo();
    }



    private void ShowChangeMade()
    {
        // The apply button's active state doubles as the unsaved-changes flag that CloseAnim
        // checks.
        applyButton.SetActive(true);
    }

    public void ApplyChanges()
    {

        // With askChanges set, nothing is committed here; TestChanges swaps the values in and
        // starts the confirm timer.
        if (askChanges)
        {          
                TestChanges();

                return;     
        }


        for (int i = 0; i < localSave.tabs.Length; i++)
        {
            for (int j = 0; j < localSave.tabs[i].options.Length; j++)
            {
                // Outside a test, tempValue holds the pending edit, so it becomes the live value.
                localSave.tabs[i].options[j].value = localSave.tabs[i].options[j].tempValue;
            }
        }


        // Cancelling tweens on the apply button's first child also stops a pending 15 s revert
        // from TestChanges, which is attached to the same object.
        LeanTween.cancel(applyButton.transform.GetChild(0).gameObject);
        applyButton.SetActive(false);
        askChanges = false;

        localSave.ApplySettings();
        localSave.WriteFile();

        // Resetting currentTab to -1 makes SwitchTab rebuild the current tab so its rows show the
        // committed values.
        int tab = currentTab;
        currentTab = -1;
        SwitchTab(tab);

        AudioControlSystem.PlayClip("event:/SFX_Notification/Astatos_Sfx_Menu_NotificationAgree");
    }


    /// <summary>
    /// Swaps value and tempValue for every option: for example value 1 with a pending tempValue 2
    /// becomes value 2 live and tempValue 1 as backup. The new values are applied but not written
    /// to file unless the notice's callback WriteTest runs.
    /// </summary>
    private void TestChanges()
    {

        askChanges = false;
        //copy over settings from live emplacement to temp
        for (int i = 0; i < localSave.tabs.Length; i++)
        {
            for (int j = 0; j < localSave.tabs[i].options.Length; j++)
            {
                //swap values
                var temp = localSave.tabs[i].options[j].tempValue;
                var var = localSave.tabs[i].options[j].value;


                //overwrite temp
                localSave.tabs[i].options[j].tempValue = var;


                //overwrite live with past temp
                localSave.tabs[i].options[j].value = temp;
            }
        }


        localSave.ApplySettings();

        NotificationMaster.instance.NewNotification(new NotificationMaster.notification(
            43, NotificationMaster.NotificationType.notice, -1, WriteTest));


        // After 15 s RevertChanges restores the backups unless WriteTest or ApplyChanges cancels
        // this call first.
        LeanTween.delayedCall(applyButton.transform.GetChild(0).gameObject, 15, () => RevertChanges());
    }

    /// <summary>
    /// Keeps the tested values: copies value back into tempValue so both match, then writes the
    /// file. ApplySettings is not called again since TestChanges already applied these values.
    /// </summary>
    private void WriteTest()
    {
        LeanTween.cancel(applyButton.transform.GetChild(0).gameObject);
        applyButton.SetActive(false);
        askChanges = false;
        for (int i = 0; i < localSave.tabs.Length; i++)
        {
            for (int j = 0; j < localSave.tabs[i].options.Length; j++)
            {
                localSave.tabs[i].options[j].tempValue = localSave.tabs[i].options[j].value;
            }
        }



        localSave.WriteFile();
    }


    /// <summary>
    /// Runs when the 15 s test timer expires. tempValue still holds the pre-test values, so copying
    /// it into value restores them; in the TestChanges example value goes back to 1.
    /// </summary>
    private void RevertChanges()
    {
        LeanTween.cancel(applyButton.transform.GetChild(0).gameObject);
        applyButton.SetActive(false);
        askChanges = false;

        //copy over settings from live emplacement to temp
        for (int i = 0; i < localSave.tabs.Length; i++)
        {
            for (int j = 0; j < localSave.tabs[i].options.Length; j++)
            {
                localSave.tabs[i].options[j].value = localSave.tabs[i].options[j].tempValue;
            }
        }
        // Closes the confirm notice when the timer runs out. Its close runs the keep step
        // (WriteTest), so it comes after the old values are back.
        EventManager.TriggerEvent("NotificationDone");

        // The restored values are applied and written, then the tab is rebuilt to show them.
        localSave.ApplySettings();
        localSave.WriteFile();



        int tab = currentTab;
        currentTab = -1;
        SwitchTab(tab);
    }


    public void ResetDefaults()
    {
        // Asks for confirmation first; the confirm callback starts DoResetDefaults, and the cancel
        // callback does nothing.
        NotificationMaster.instance.NewNotification(new NotificationMaster.notification(
            22, NotificationMaster.NotificationType.notice, 0, 
            () => StartCoroutine(DoResetDefaults()), CancelResetDefaults));
    }


    /// <summary>
    /// Hides the apply button and clears any test state before localSave.ApplyDefaults resets the
    /// values.
    /// </summary>
    private IEnumerator DoResetDefaults()
    {
        LeanTween.cancel(applyButton.transform.GetChild(0).gameObject);
        applyButton.SetActive(false);
        askChanges = false;


        //apply the system defaults, but just for the base write distance
        localSave.ApplyDefaults();

        // After a 0.1 s pause, tempValue is aligned with the reset value so no stale pending edit
        // survives, and the tab is rebuilt.
        yield return new WaitForSeconds(0.1f);

        for (int i = 0; i < localSave.tabs.Length; i++)
        {
            for (int j = 0; j < localSave.tabs[i].options.Length; j++)
            {
                localSave.tabs[i].options[j].tempValue = localSave.tabs[i].options[j].value;
            }
        }


        int tab = currentTab;
        currentTab = -1;
        SwitchTab(tab);
    }
    public void CancelResetDefaults()
    {

    }

    private void Update()
    {
        

        // Screen size is polled every frame and the background is rescaled only when width or
        // height changes.
        if (resolution.x != Screen.width || resolution.y != Screen.height)
        {
            UpdateBackgroundScale();

            resolution.x = Screen.width;
            resolution.y = Screen.height;
        }
    }


    private void UpdateBackgroundScale()
    {
        // Height is the camera's pixel height: at 1080 the art is 3 × 1080 − 180 = 3060 tall, at
        // 720 it is 2160 − 120 = 2040. Width is fixed at 10000.
        float height = Camera.main.pixelHeight;
        background_art.sizeDelta = new Vector2(10000, (height * 3) - ((180) * (height / 1080)));
    }



    private void OpenAnim()
    {
        // Both canvases get the main camera only when the background canvas has none.
        if (background_canvas.GetComponent<Canvas>().worldCamera == null)
        {
            background_canvas.GetComponent<Canvas>().worldCamera = Camera.main;
            ui_canvas.GetComponent<Canvas>().worldCamera = Camera.main;
        }


        // Both canvas roots start at 1.1 scale and shrink to 1 over 0.4 s while fading to full
        // alpha over 0.3 s.
        background_canvas.GetChild(0).GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1.1f);
        ui_canvas.GetChild(0).GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1.1f);


        LeanTween.scale(background_canvas.GetChild(0).GetComponent<RectTransform>(),
            Vector2.one, 0.4f).setEaseOutExpo();

        LeanTween.scale(ui_canvas.GetChild(0).GetComponent<RectTransform>(),
            Vector2.one, 0.4f).setEaseOutExpo();


        LeanTween.alphaCanvas(background_canvas.GetChild(0).GetComponent<CanvasGroup>(),
            1, 0.3f).setEaseOutExpo();

        LeanTween.alphaCanvas(ui_canvas.GetChild(0).GetComponent<CanvasGroup>(),
            1, 0.3f).setEaseOutExpo();



        LoadArt();

        GetComponent<Text_Resrouces>().Get_String("SettingText", "BUTTON_APPLY",
            applyButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

        GetComponent<Text_Resrouces>().Get_String("SettingText", "BUTTON_DEFAULT",
            defaultButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());



        // The bar's visibility is recorded before ShowBar so CloseAnim can restore it.
        if (ControlBarRemaster.instance != null)
        {
            controlBarShown = ControlBarRemaster.instance.GetBarShown();


            ControlBarRemaster.instance.DisplayTitle("SETTINGS_MENU");
            ControlBarRemaster.instance.ShowBar();
        }
    }

    /// <summary>
    /// Async void: the rest of this method runs once the background graphic has loaded, fading its
    /// colour from black to white over 0.1 s and easing its parent from 1.1 to 1 scale over 5 s.
    /// </summary>
    private async void LoadArt()
    {
        var graphic = await Resource_Master.Get_Graphic("Backgrounds/Background7");
        background_art.GetComponent<Image>().sprite = graphic;
                
        LeanTween.value(background_art.GetComponent<Image>().gameObject, 0, 1, 0.1f)
            .setOnUpdate((float val)=> { 
                
                background_art.GetComponent<Image>().color = 
                Color.Lerp(Color.black, Color.white, val); })
            .setEaseOutExpo();


        background_art.transform.parent.GetComponent<RectTransform>().localScale =
                new Vector3(1.1f, 1.1f, 1);

        LeanTween.scale(background_art.transform.parent.GetComponent<RectTransform>(),
            Vector3.one, 5).setEaseOutExpo();
    }

    /// <summary>
    /// Confirm path of the close notice: hides the apply button, calls ApplySettings without
    /// copying tempValue into value, then calls CloseAnim, which now takes the closing branch.
    /// </summary>
    private void LeaveWithoutReply()
    {
        applyButton.SetActive(false);
        localSave.ApplySettings();
        CloseAnim();
    }

    private void CancelClose()
    {

    }


    public void CloseAnim()
    {

        // A visible apply button means uncommitted edits, so closing first asks through a notice;
        // cancelling it does nothing and the screen stays open.
        if (applyButton.activeInHierarchy)
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(
            20, NotificationMaster.NotificationType.notice, 0,
            LeaveWithoutReply, CancelClose));

        }
        else
        {
            LeanTween.cancel(background_canvas.GetChild(0).gameObject);

            LeanTween.scale(background_canvas.GetChild(0).GetComponent<RectTransform>(),
                new Vector3(1.05f, 1.05f, 1.05f), 0.4f).setEaseOutExpo();

            LeanTween.alphaCanvas(background_canvas.GetChild(0).GetComponent<CanvasGroup>(),
                0, 0.3f).setEaseOutExpo();


            LeanTween.cancel(ui_canvas.GetChild(0).gameObject);

            LeanTween.scale(ui_canvas.GetChild(0).GetComponent<RectTransform>(),
                new Vector3(1.05f, 1.05f, 1.05f), 0.4f).setEaseOutExpo();

            LeanTween.alphaCanvas(ui_canvas.GetChild(0).GetComponent<CanvasGroup>(),
                0, 0.3f).setEaseOutExpo();



            EventManager.StopListening("ChangeMade", ShowChangeMade);


            EventManager.StopListening("AskChanges", () => {

                askChanges = true;
            });


            EventManager.StopListening("switchLocale", UpdateText);

            // The main menu value is set to 0 before mainMenuOpen is raised.
            mainMenuVal.value = 0;
            EventManager.TriggerEvent("mainMenuOpen");



            // Input is blocked right away while the 0.4 s fade runs; the object is destroyed after
            // 0.5 s, once the tweens have finished.
            background_canvas.GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = false;
            background_canvas.GetChild(0).GetComponent<CanvasGroup>().interactable = false;

            ui_canvas.GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = false;
            ui_canvas.GetChild(0).GetComponent<CanvasGroup>().interactable = false;


            LeanTween.delayedCall(gameObject, 0.5f, () => Destroy(gameObject));

            if (ControlBarRemaster.instance != null)
            {
                // Hides the bar only if it was hidden when the screen opened.
                if (!controlBarShown)
                {
                    ControlBarRemaster.instance.HideBar();
                }
            }
        }
    }


    private void UpdateText()
    {
        // Relabels every second child of tabParent from index 3 on, skipping any without
        // UI_Settings_Tab, and looks up each title through the tab's stored index into
        // localSave.tabs.
        for (int i = 3; i < tabParent.transform.childCount; i+=2)
        {
            if (tabParent.transform.GetChild(i).GetComponent<UI_Settings_Tab>() != null)
            {
                int j = tabParent.transform.GetChild(i).GetComponent<UI_Settings_Tab>().index;

                GetComponent<Text_Resrouces>().Get_String
                ("SettingText", localSave.tabs[j].titleKey, tabParent.transform
                .GetChild(i).GetChild(0)
                .GetComponent<TextMeshProUGUI>());
            }
            
        }


        GetComponent<Text_Resrouces>().Get_String("SettingText", "BUTTON_APPLY", 
            applyButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

        GetComponent<Text_Resrouces>().Get_String("SettingText", "BUTTON_DEFAULT", 
            defaultButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

        // The screen title is refreshed as well when a control bar exists.
        if (ControlBarRemaster.instance != null)
        {
            ControlBarRemaster.instance.DisplayTitle("SETTINGS_MENU");
        }
    }
}
