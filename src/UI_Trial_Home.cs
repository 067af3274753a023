/*
 * Runs the trial menu screen: a home panel and two mode panels (standard and takeover), a
 * breadcrumb trail with a return button, a background artwork that is resized to the screen, a
 * five-cell room code entry, and the buttons that start matchmaking or open other menus. Start
 * pulls shared data references, plays the open animation, adds the root crumb and shows the home
 * panel. After that, Update watches for resolution changes and repositions crumbs every frame.
 * Open_Panel fades every panel out, shows the chosen one and rewires the return button, so
 * back-navigation ends in RemoveLastBreadcrumb. With only the root crumb left, that calls
 * Close_Anim, which destroys the menu. Play and host buttons build preference strings from the
 * expansion lists, lock the panels and start a ten-second timeout notice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Globalization;
using UI_Menu_Trial_LogicReferences;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.Localization.Settings;
using System.Threading.Tasks;
using static InGame_References;
using Coffee.UISoftMask;

/// <summary>
/// Expects two children that each hold a Canvas, each with a first child carrying a CanvasGroup.
/// Under the second child's first child sit the home, standard and takeover panels at indexes 0, 1
/// and 2.
/// </summary>
public class UI_Trial_Home : MonoBehaviour
{
    /// <summary>
    /// Open_Panel maps home, standard and takeover to panel indexes 0, 1 and 2 under the background
    /// object.
    /// </summary>
    [System.Serializable]
    public enum menu_panel { home, standard, takeover };

    [Header("Background")]
    const float artwork_ratio = 2.5236843f;
    [SerializeField] private RectTransform background_mask;
    [SerializeField] private RectTransform background_art;
    [SerializeField] private RectTransform background_stone;

    /// <summary>
    /// Last screen size seen by Update; a mismatch with Screen.width or Screen.height triggers a
    /// relayout.
    /// </summary>
    Vector2 resolution;
    /// <summary>
    /// Kept so a second resize within the same frame window stops the earlier Res_Changed before
    /// starting a new one.
    /// </summary>
    Coroutine resChange;
    /// <summary>
    /// The first Animate_Artwork call sets the sprite on background_art directly; later calls
    /// cross-fade through a temporary copy.
    /// </summary>
    bool firstOpen = true;

    [Header("Breadcrumb")]
    [SerializeField] private RectTransform breadcrumbParent;
    [SerializeField] private GameObject breadcrumbRef;
    [SerializeField] private GameObject returnButton;
    /// <summary>
    /// Index 0 is the root crumb added in Start; RemoveLastBreadcrumb never removes it and closes
    /// the menu instead.
    /// </summary>
    List<GameObject> breadcrumbs;

    [Header("Room Code")]
    [SerializeField] private Button roomCode_search_button;
    [SerializeField] private TMP_InputField roomCode_input_field;
    [SerializeField] private RectTransform rooomCode_inputViewParent;
    [SerializeField] private TextMeshProUGUI roomCode_title;
    [SerializeField] private TextMeshProUGUI roomCode_description;

    [Header("Home Menu")]
    [SerializeField] private RectTransform titleParent;
    [SerializeField] private Button home_tutorial_button;
    [SerializeField] private Button home_rewards_button;
    [SerializeField] private Button home_friends_button;
    [SerializeField] private Button home_standard_trial;
    [SerializeField] private Button home_takeover_trial;
    [SerializeField] private TextMeshProUGUI home_friendsTag;

    [Header("Standard Menu")]
    [SerializeField] private Button standard_quick_play;
    [SerializeField] private Button standard_host;
    [SerializeField] private Button standard_Ranking;
    [SerializeField] private TextMeshProUGUI standard_expansion_title;
    [SerializeField] private TextMeshProUGUI standard_expansion_desc_a;
    [SerializeField] private TextMeshProUGUI standard_expansion_desc_b;
    [SerializeField] private TextMeshProUGUI standard_host_settings_text;
    [SerializeField] private GameObject standard_expansionParent;
    [SerializeField] private UI_Menu_Trial_Toggle standard_privacy_toggle;
    /// <summary>
    /// Starts false (public), matching the toggle side set in Start; Set_Privacy_Toggle flips it,
    /// and it picks both the host subtitle and the room type.
    /// </summary>
    private bool standard_isPrivate;

    [Header("Takeover Menu")]
    [SerializeField] private Button takeover_quick_play;
    [SerializeField] private Button takeover_host;
    [SerializeField] private Button takeover_Ranking;
    [SerializeField] private TextMeshProUGUI takeover_expansion_title;
    [SerializeField] private TextMeshProUGUI takeover_expansion_desc_a;
    [SerializeField] private TextMeshProUGUI takeover_expansion_desc_b;
    [SerializeField] private TextMeshProUGUI takeover_host_settings_text;
    [SerializeField] private GameObject takeover_expansionParent;
    [SerializeField] private UI_Menu_Trial_Toggle takeover_privacy_toggle;
    private bool takeover_isPrivate;


    private Coroutine artworkSwap;

    [Header("OTHER")]
    [SerializeField] private Int_Reference menuToOpen;
    private PacketMaker packetMaker;
    private Sydavik_ClientSetup_Interface clientSystem;

    /// <summary>
    /// Each list index is an expansion number; an entry equal to SEARCH_EXPANSION_SELECTED_VALUE
    /// marks that expansion as selected for ExpansionsToString.
    /// </summary>
    public IntList_Reference standardExpansionsSelected;
    public IntList_Reference takeoverExpansionsSelected;
    const int SEARCH_EXPANSION_SELECTED_VALUE = 1;

    private void OnEnable()
    {
        // Runs on every enable, not just the first, so re-enabling the menu switches the audio
        // parameter again.
        AudioControlSystem.ParameterSwitchBoard("ToLobby");
    }

    private void Start()
    {
        

        // Overwrites any inspector-assigned references with the shared library entries, so the
        // selections here are the same objects other menus edit.
        menuToOpen = System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel");
        standardExpansionsSelected = System_Scriptable_Data_Library.instance.Get_Int_List("Search_Standard_EXP");
        takeoverExpansionsSelected = System_Scriptable_Data_Library.instance.Get_Int_List("Search_Takeover_EXP");

        // Capturing the size now stops the first Update from running a second relayout; Open_Anim
        // below already calls Update_Resolution.
        resolution = new Vector2(Screen.width, Screen.height);
        // The list must exist before AddBreadcrumb and Open_Panel, which both read
        // breadcrumbs.Count.
        breadcrumbs = new List<GameObject>();
        packetMaker = PacketMaker.me;
        clientSystem = Sydavik_ClientSetup_Interface.instance;

        // Both toggles show the public side, agreeing with the default false values of the privacy
        // flags.
        standard_privacy_toggle.SetSide(false);
        takeover_privacy_toggle.SetSide(false);

        // Order matters: the root crumb must be added before Open_Panel(home), whose case only
        // removes a crumb when more than one exists, so the root survives.
        Open_Anim();
        AddBreadcrumb("MENU_TRIAL_HOME_TITLE");
        Open_Panel(menu_panel.home);

        // An external "LobbyOpen" event closes the menu without returning to the main menu; both
        // close paths stop listening again.
        EventManager.StartListening("LobbyOpen", ControledCLose);

        LeanTween.delayedCall(0.1f, () =>
        {
            ControlBarRemaster.instance.DisplayTitle("TRAILS_MENU");
            ControlBarRemaster.instance.ShowBar();
        });
    }

    private void Update()
    {
        // Compares the stored size each frame; on change it relayouts immediately and restarts the
        // one-frame mask refresh.
        if (resolution.x != Screen.width || resolution.y != Screen.height)
        {
            Update_Resolution();
            if (resChange != null)
            {
                StopCoroutine(resChange);
            }
            resChange = StartCoroutine(Res_Changed());
            resolution.x = Screen.width;
            resolution.y = Screen.height;
        }

        // Called every frame so crumbs slide into place once their localized text arrives and
        // their widths are known.
        UpdateCrumbPositions();
    }

    #region  Background

    /// <summary>
    /// Lays out the background and title from the main camera's pixel size. The artwork is full
    /// width and half as tall, and UI scale follows the longer axis against a 1920x1080 reference.
    /// For example, 2560x1440 is landscape, so the scale is 2560/1920 ≈ 1.333; a 1080x1920 portrait
    /// gives 1920/1080 ≈ 1.778.
    /// </summary>
    public void Update_Resolution()
    {
        float height = Camera.main.pixelHeight;
        float width = Camera.main.pixelWidth;

        background_art.sizeDelta = new Vector2(width, width / 2);
        // The stone strip is given an oversized height so it always extends past the screen bottom
        // regardless of resolution.
        background_stone.sizeDelta = new Vector2(width, 100000);


        background_mask.SetBottom(height / artwork_ratio + 500);

        float max = 1f;

        // Portrait (height greater than width) scales by height against 1080, otherwise by width
        // against 1920.
        if (height / width > 1)
        {
            max = height / 1080;
        }
        else
        {
            max = width / 1920;
        }

        
        titleParent.transform.parent.GetComponent<RectTransform>().SetBottom(height / artwork_ratio + 500);
        // Title offset scales with width only: at 1920 wide it sits at (-30, 30), at 3840 wide at
        // (-60, 60).
        float t = width / 1920; 
        titleParent.anchoredPosition = new Vector3(-30 * t, 30 * t);
        titleParent.transform.localScale = new Vector3(max, max, 1);
        breadcrumbParent.transform.localScale = new Vector3(max, max, 1);

        var f = height / 1080;
        // Stone offset scales with height: 230 at 1080, about 306.7 at 1440.
        background_stone.anchoredPosition = new Vector2(0, 230 * f);

        // Pins the art by its top-centre at the anchor first, then SetPivot switches to a centred
        // pivot without moving it. For a 1920x960 rect the pivot delta is (0, 0.5), so
        // localPosition drops by 480 and the top edge stays put.
        background_art.pivot = new Vector2(0.5f, 1);
        background_art.anchoredPosition = new Vector2(0, 0);

        SetPivot(background_art, new Vector2(0.5f, 0.5f));
        // Sibling index 1 under the art's parent is offset from the top by 450 at 1080 height,
        // scaled proportionally.
        background_art.transform.parent.GetChild(1).GetComponent<RectTransform>().SetTop(450 * f);
    }

    /// <summary>
    /// Changes a rect's pivot while keeping it visually in place. It moves localPosition back by
    /// the pivot change times the rect size. A null rect is ignored.
    /// </summary>
    public void SetPivot(RectTransform rectTransform, Vector2 pivot)
    {
        if (rectTransform == null) return;

        Vector2 size = rectTransform.rect.size;
        Vector2 deltaPivot = rectTransform.pivot - pivot;
        Vector3 deltaPosition = new Vector3(deltaPivot.x * size.x, deltaPivot.y * size.y);
        rectTransform.pivot = pivot;
        rectTransform.localPosition -= deltaPosition;
    }

    /// <summary>
    /// Hides the art and disables the soft mask for one frame after a resize, then restores both,
    /// so the mask is re-enabled against the new layout.
    /// </summary>
    IEnumerator Res_Changed()
    {
        background_mask.GetComponent<SoftMask>().enabled = false;
        background_art.GetComponent<CanvasGroup>().alpha = 0;

        yield return null;

        background_mask.GetComponent<SoftMask>().enabled = true;
        background_art.GetComponent<CanvasGroup>().alpha = 1;
    }

    #endregion

    #region animation
    /// <summary>
    /// Lays out and localizes first, then fades both canvas roots in from alpha 0 over 0.3 s and
    /// tweens them to scale one over 0.4 s. It enables input before the fade, so the menu is
    /// clickable while it appears.
    /// </summary>
    public void Open_Anim()
    {
        Update_Resolution();
        Set_Localisation();

        // Only the first canvas is checked; when it lacks a camera, both canvases are given
        // Camera.main.
        if (transform.GetChild(0).GetComponent<Canvas>().worldCamera == null)
        {
            transform.GetChild(0).GetComponent<Canvas>().worldCamera = Camera.main;
            transform.GetChild(1).GetComponent<Canvas>().worldCamera = Camera.main;
        }

        transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>().interactable = true;
        transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = true;

        transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>().interactable = true;
        transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = true;

        // Cancels any running open or close tweens on the roots so they do not fight the new ones.
        LeanTween.cancel(transform.GetChild(0).GetChild(0).gameObject);
        LeanTween.cancel(transform.GetChild(1).GetChild(0).gameObject);


        transform.GetChild(1).GetChild(0).GetComponent<RectTransform>().localScale = new(1.05f, 1.05f, 1f);
        transform.GetChild(1).GetChild(0).GetComponent<RectTransform>().localScale = new(1.05f, 1.05f, 1f);

        transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>().alpha = 0;
        transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>().alpha = 0;

        LeanTween.scale(transform.GetChild(0).GetChild(0).GetComponent<RectTransform>(), Vector3.one, 0.4f).setEaseOutExpo();
        LeanTween.alphaCanvas(transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();

        LeanTween.scale(transform.GetChild(1).GetChild(0).GetComponent<RectTransform>(), Vector3.one, 0.4f).setEaseOutExpo();
        LeanTween.alphaCanvas(transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
    }

    /// <summary>
    /// Closes the menu and hands control back to the main menu. Input is cut first so clicks during
    /// the fade are ignored. Both roots fade out over 0.3 s and grow to 1.05 over 0.4 s. The object
    /// is destroyed after 0.5 s, once those tweens have finished.
    /// </summary>
    public void Close_Anim()
    {
        transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>().interactable = false;
        transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = false;

        transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>().interactable = false;
        transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = false;

        LeanTween.cancel(transform.GetChild(0).GetChild(0).gameObject);
        LeanTween.cancel(transform.GetChild(1).GetChild(0).gameObject);

        LeanTween.scale(transform.GetChild(0).GetChild(0).GetComponent<RectTransform>(), new Vector3(1.05f, 1.05f, 1), 0.4f).setEaseOutExpo();
        LeanTween.alphaCanvas(transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();

        LeanTween.scale(transform.GetChild(1).GetChild(0).GetComponent<RectTransform>(), new Vector3(1.05f, 1.05f, 1), 0.4f).setEaseOutExpo();
        LeanTween.alphaCanvas(transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();

        // The delayed destroy is registered on this object, so a later LeanTween.cancel on the
        // root object also drops it.
        LeanTween.delayedCall(this.gameObject, 0.5f, () =>
        {
            Destroy(gameObject);
        });
        // These run immediately, not after destruction, so the main menu is told to open while
        // this one is still fading.
        menuToOpen.value = 0;
        EventManager.TriggerEvent("mainMenuOpen");
        EventManager.StopListening("LobbyOpen", ControledCLose);
    }

    /// <summary>
    /// Same fade-out and delayed destroy as Close_Anim, but leaves menuToOpen alone and fires no
    /// "mainMenuOpen"; it is the handler for the "LobbyOpen" event.
    /// </summary>
    public void ControledCLose()
    {
        transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>().interactable = false;
        transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = false;

        transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>().interactable = false;
        transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = false;

        LeanTween.cancel(transform.GetChild(0).GetChild(0).gameObject);
        LeanTween.cancel(transform.GetChild(1).GetChild(0).gameObject);

        LeanTween.scale(transform.GetChild(0).GetChild(0).GetComponent<RectTransform>(), new Vector3(1.05f, 1.05f, 1), 0.4f).setEaseOutExpo();
        LeanTween.alphaCanvas(transform.GetChild(0).GetChild(0).GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();

        LeanTween.scale(transform.GetChild(1).GetChild(0).GetComponent<RectTransform>(), new Vector3(1.05f, 1.05f, 1), 0.4f).setEaseOutExpo();
        LeanTween.alphaCanvas(transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();

        LeanTween.delayedCall(this.gameObject, 0.5f, () =>
        {
            Destroy(gameObject);
        });

        EventManager.StopListening("LobbyOpen", ControledCLose);
    }

    /// <summary>
    /// Switches the visible panel. Every panel fades out and loses input, the title fades out over
    /// 0.2 s, and the return button is rebuilt. The chosen case then fades its panel in, swaps the
    /// title text and adds its crumb.
    /// </summary>
    public void Open_Panel(menu_panel panelToOpen)
    {

        var background = transform.GetChild(1).GetChild(0).gameObject;

        // Loops over all panels, including the one about to be shown, so a panel switch always
        // starts from a known hidden state.
        for (int x = 0; x < background.transform.childCount; x++)
        {
            LeanTween.cancel(background.transform.GetChild(x).gameObject);
            LeanTween.alphaCanvas(background.transform.GetChild(x).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
            background.transform.GetChild(x).GetComponent<CanvasGroup>().interactable = false;
            background.transform.GetChild(x).GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        // Cancelling the title also drops any pending 0.2 s text-swap calls from a previous
        // switch, since those are registered on titleParent.
        LeanTween.cancel(titleParent.gameObject);
        LeanTween.alphaCanvas(titleParent.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();

        // Clearing first keeps listeners from piling up. Each press removes the last crumb and
        // plays the back component's click; the mode cases also add a jump home. On the home panel
        // only the crumb removal runs, so with just the root crumb it closes the menu.
        returnButton.GetComponent<Button>().onClick.RemoveAllListeners();
        returnButton.GetComponent<Button>().onClick.AddListener(RemoveLastBreadcrumb);
        returnButton.GetComponent<Button>().onClick.AddListener(returnButton.GetComponent<UI_Menu_Trial_Breadcrumb_Back>().OnClick);

        if (artworkSwap != null)
            StopCoroutine(artworkSwap);

        switch (panelToOpen)
        {
            default:
                break;
            case menu_panel.home: // HOME PANEL OPEN ANIM
                {
                    // Keeps the trail at most two long, root plus current panel. Going from
                    // standard to home: the return button drops the count to 1, so this check
                    // skips.
                    if (breadcrumbs.Count > 1) RemoveLastBreadcrumb();
                    LeanTween.cancel(background.transform.GetChild(0).gameObject);
                    LeanTween.alphaCanvas(background.transform.GetChild(0).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
                    background.transform.GetChild(0).GetComponent<CanvasGroup>().interactable = true;
                    background.transform.GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = true;

                    // The three calls wait 0.2 s, the same time as the title fade-out, so the text
                    // changes while the title is invisible and then fades back in.
                    LeanTween.delayedCall(titleParent.gameObject, 0.2f, () =>
                    {
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "MENU_TRIAL_HOME_TITLE", titleParent.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>());
                    });
                    LeanTween.delayedCall(titleParent.gameObject, 0.2f, () =>
                    {
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "MENU_TRIAL_HOME_DESCRIPTION", titleParent.transform.GetChild(1).GetComponent<TMPro.TextMeshProUGUI>());
                    });
                    LeanTween.delayedCall(titleParent.gameObject, 0.2f, () =>
                    {
                        LeanTween.alphaCanvas(titleParent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
                    });

                    // The panel pops from 0.9 to full scale over 0.5 s while fading in.
                    background.transform.GetChild(0).localScale = new Vector3(0.9f, 0.9f, 1);
                    LeanTween.scale(background.transform.GetChild(0).GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
                    // Listeners are cleared before re-adding because the home case runs on every
                    // return to home.
                    home_standard_trial.onClick.RemoveAllListeners();
                    home_takeover_trial.onClick.RemoveAllListeners();
                    home_standard_trial.onClick.AddListener(() => Open_Panel(menu_panel.standard));
                    home_takeover_trial.onClick.AddListener(() => Open_Panel(menu_panel.takeover));
                    home_standard_trial.onClick.AddListener(home_standard_trial.GetComponent<InterfaceSFXControl>().OnClick);
                    home_takeover_trial.onClick.AddListener(home_standard_trial.GetComponent<InterfaceSFXControl>().OnClick);

                    Animate_Artwork("TrialMenuBackground");
                    break;
                }
            case menu_panel.standard: // STANDARD PANEL OPEN ANIM
                {
                    // From home the count is 1, so nothing is removed and the new crumb makes it
                    // 2.
                    if (breadcrumbs.Count > 1) RemoveLastBreadcrumb();
                    LeanTween.cancel(background.transform.GetChild(1).gameObject);
                    LeanTween.alphaCanvas(background.transform.GetChild(1).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
                    background.transform.GetChild(1).GetComponent<CanvasGroup>().interactable = true;
                    background.transform.GetChild(1).GetComponent<CanvasGroup>().blocksRaycasts = true;

                    LeanTween.delayedCall(titleParent.gameObject, 0.2f, () =>
                    {
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "MENU_TRIAL_STANDARD_TITLE", titleParent.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>());
                    });
                    LeanTween.delayedCall(titleParent.gameObject, 0.2f, () =>
                    {
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "MENU_TRIAL_STANDARD_DESCRIPTION", titleParent.transform.GetChild(1).GetComponent<TMPro.TextMeshProUGUI>());
                    });
                    LeanTween.delayedCall(titleParent.gameObject, 0.2f, () =>
                    {
                        LeanTween.alphaCanvas(titleParent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
                    });

                    background.transform.GetChild(1).localScale = new Vector3(0.9f, 0.9f, 1);
                    LeanTween.scale(background.transform.GetChild(1).GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
                    AddBreadcrumb("MENU_TRIAL_STANDARD_TITLE");
                    // Added after the crumb-removal listener, so one press drops this panel's
                    // crumb and then reopens home.
                    returnButton.GetComponent<Button>().onClick.AddListener(() => Open_Panel(menu_panel.home));

                    Animate_Artwork("TrialMenuBackground2");
                    break;
                }
            case menu_panel.takeover: // TAKEOVER PANEL OPEN ANIM
                {
                    if (breadcrumbs.Count > 1) RemoveLastBreadcrumb();
                    LeanTween.cancel(background.transform.GetChild(2).gameObject);
                    LeanTween.alphaCanvas(background.transform.GetChild(2).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
                    background.transform.GetChild(2).GetComponent<CanvasGroup>().interactable = true;
                    background.transform.GetChild(2).GetComponent<CanvasGroup>().blocksRaycasts = true;

                    LeanTween.delayedCall(titleParent.gameObject, 0.2f, () =>
                    {
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "MENU_TRIAL_TAKEOVER_TITLE", titleParent.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>());
                    });
                    LeanTween.delayedCall(titleParent.gameObject, 0.2f, () =>
                    {
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "MENU_TRIAL_TAKEOVER_DESCRIPTION", titleParent.transform.GetChild(1).GetComponent<TMPro.TextMeshProUGUI>());
                    });
                    LeanTween.delayedCall(titleParent.gameObject, 0.2f, () =>
                    {
                        LeanTween.alphaCanvas(titleParent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
                    });

                    background.transform.GetChild(2).localScale = new Vector3(0.9f, 0.9f, 1);
                    LeanTween.scale(background.transform.GetChild(2).GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
                    AddBreadcrumb("MENU_TRIAL_TAKEOVER_TITLE");
                    returnButton.GetComponent<Button>().onClick.AddListener(() => Open_Panel(menu_panel.home));
                    
                    Animate_Artwork("TrialMenuBackground2");
                    break;
                }
        }
    }
    /// <summary>
    /// Loads a background sprite by id and shows it with a slow 1.1-to-1 zoom over 10 s. On the
    /// first call it sets the sprite directly and fades the colour from black to white. Later calls
    /// fade in a copy over 2 s, then hand the sprite and current scale back to the original.
    /// </summary>
    private async void Animate_Artwork(string artworkId)
    {
        if (!firstOpen)
        {
            // The await resumes on the main thread after loading, so several panel switches in a
            // row can each produce their own copy.
            var newArt = await Resource_Master.Get_Graphic(artworkId);
            GameObject newArtwork = Instantiate(background_art.gameObject);
            newArtwork.transform.SetParent(background_art.transform.parent, false);
            // After parenting, the copy is last; moving it to childCount - 2 places it just before
            // the final sibling, above the original art at index 0.
            newArtwork.transform.SetSiblingIndex(newArtwork.transform.parent.childCount - 2);
            newArtwork.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);

            LeanTween.cancel(newArtwork);
            LeanTween.scale(newArtwork.GetComponent<RectTransform>(), Vector3.one, 10).setEaseOutExpo();
            newArtwork.GetComponent<CanvasGroup>().alpha = 0;
            newArtwork.GetComponent<Image>().sprite = newArt;
            LeanTween.alphaCanvas(newArtwork.GetComponent<CanvasGroup>(), 1, 2).setEaseOutExpo();

            LeanTween.cancel(background_art.gameObject);
            LeanTween.delayedCall(background_art.gameObject, 2f, () =>
            {
                background_art.GetComponent<Image>().sprite = newArt;
                LeanTween.value(background_art.GetComponent<Image>().gameObject, 0, 1, 0.1f).setOnUpdate((float val) =>
                {
                    background_art.GetComponent<Image>().color = Color.Lerp(Color.black, Color.white, val);
                }).setEaseOutExpo();
                LeanTween.cancel(background_art);
                // The original takes over the copy's mid-zoom scale and continues the zoom, so the
                // swap is not visible as a jump.
                background_art.localScale = newArtwork.GetComponent<RectTransform>().localScale;
                LeanTween.scale(background_art.GetComponent<RectTransform>(), Vector3.one, 10).setEaseOutExpo();

                // Removes every sibling between index 1 and the last one, which are the copies;
                // Destroy is deferred to the end of the frame, so indexes stay valid during the
                // loop.
                for (int x = 1; x < background_art.transform.parent.childCount - 1; x++)
                {
                    LeanTween.cancel(background_art.transform.parent.GetChild(x).gameObject);
                    Destroy(background_art.transform.parent.GetChild(x).gameObject);
                }
            });
        }
        else
        {
            // Cleared before the await so a second call arriving while the first sprite loads
            // takes the cross-fade path.
            firstOpen = false;
            background_art.GetComponent<Image>().color = Color.black;
            var newArt = await Resource_Master.Get_Graphic(artworkId);
            background_art.GetComponent<Image>().sprite = newArt;

            background_art.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);

            LeanTween.cancel(background_art);
            LeanTween.scale(background_art.GetComponent<RectTransform>(), Vector3.one, 10).setEaseOutExpo();
            background_art.GetComponent<Image>().sprite = newArt;
            LeanTween.value(background_art.GetComponent<Image>().gameObject, 0, 1, 0.1f).setOnUpdate((float val) =>
            {
                background_art.GetComponent<Image>().color = Color.Lerp(Color.black, Color.white, val);
            }).setEaseOutExpo();
        }
    }
    #endregion

    /// <summary>
    /// Uppercases the entry and mirrors its first five characters into five display cells, clearing
    /// cells past the end. For "ab3" the cells show "A", "B", "3", "", "".
    /// </summary>
    public void OnRoomCodeUpdate()
    {
        var s = roomCode_input_field.text.ToUpper();

        roomCode_input_field.text = s;

        for (int x = 0; x < 5; x++)
        {
            if (x < s.Length)
            {
                rooomCode_inputViewParent.GetChild(x).GetChild(0).GetComponent<TextMeshProUGUI>().text = s[x].ToString();
            }
            else
            {
                rooomCode_inputViewParent.GetChild(x).GetChild(0).GetComponent<TextMeshProUGUI>().text = "";
            }
        }
    }

    public void RoomCodeShowInput(bool show)
    {
        // Cancels a running fade so quickly repeated show/hide calls end on the latest request.
        LeanTween.cancel(roomCode_input_field.gameObject);

        if (show)
        {
            LeanTween.alphaCanvas(roomCode_input_field.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
        }
        else
        {
            LeanTween.alphaCanvas(roomCode_input_field.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
        }
    }

    /// <summary>
    /// Flips the selected mode's flag rather than reading the toggle, so each call must match
    /// exactly one visual toggle change.
    /// </summary>
    public void Set_Privacy_Toggle(bool standard)
    {
        // True = Private
        // False = Public

        if (standard)
        {
            standard_isPrivate = !standard_isPrivate;
        }
        else
        {
            takeover_isPrivate = !takeover_isPrivate;
        }

        HostMatchPrivacySubtitleRefresh();
    }

    #region Breadcrumb
    /// <summary>
    /// Adds a crumb with localized text. While earlier crumbs exist, it starts at their total width
    /// minus 50 and at y -50. With one 300-wide crumb it starts at x 250, and UpdateCrumbPositions
    /// slides it to 300 once its text is set.
    /// </summary>
    public void AddBreadcrumb(string dictionaryKey)
    {
        var newCrumb = Instantiate(breadcrumbRef);
        newCrumb.transform.SetParent(breadcrumbParent, false);
        newCrumb.SetActive(true);
        // Text is filled by the localization component, possibly later, which is why positioning
        // waits on non-empty text.
        this.gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", dictionaryKey, newCrumb.transform.GetChild(0).GetChild(0).GetComponent<TMPro.TextMeshProUGUI>());

        float dist = 0;
        if (breadcrumbs.Count >= 1)
        {
            for (int x = 0; x < breadcrumbs.Count; x++)
            {
                dist += breadcrumbs[x].GetComponent<RectTransform>().sizeDelta.x;
            }
            dist -= 50;
        }
        newCrumb.GetComponent<RectTransform>().anchoredPosition = new Vector2(dist, -50);

        breadcrumbs.Add(newCrumb);
    }

    public void RemoveLastBreadcrumb()
    {
        // The root crumb is never removed; asking to remove it closes the menu instead.
        if (breadcrumbs.Count > 1)
        {
            GameObject oldCrumb = breadcrumbs[breadcrumbs.Count - 1];
            breadcrumbs.RemoveAt(breadcrumbs.Count - 1);
            LeanTween.cancel(oldCrumb);
            // Fades out over 0.3 s and destroys after 0.5 s; the crumb is already out of the list,
            // so layout ignores it during the fade.
            LeanTween.alphaCanvas(oldCrumb.GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
            LeanTween.delayedCall(0.5f, () =>
            {
                Destroy(oldCrumb);
            });
            UpdateReturnCrumb();
        }
        else
        {
            Close_Anim();
        }
    }

    /// <summary>
    /// Positions crumbs whose text has arrived. Crumbs with empty text are skipped so their unknown
    /// width doesn't shift the trail. The root only fades in. Each later crumb slides to the summed
    /// width of the ones before it. The tweens are cancelled and restarted on every call.
    /// </summary>
    public void UpdateCrumbPositions()
    {
        for (int x = 0; x < breadcrumbs.Count; x++)
        {
            if (breadcrumbs[x].transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text != "")
            {
                float dist = 0;
                if (x != 0)
                {
                    LeanTween.cancel(breadcrumbs[x]);
                    LeanTween.alphaCanvas(breadcrumbs[x].GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
                    for (int y = 0; y < x; y++)
                    {
                        dist += breadcrumbs[y].GetComponent<RectTransform>().sizeDelta.x;
                    }
                    LeanTween.moveX(breadcrumbs[x].GetComponent<RectTransform>(), dist, 0.5f).setEaseOutExpo();
                }
                else
                {
                    LeanTween.cancel(breadcrumbs[x]);
                    LeanTween.alphaCanvas(breadcrumbs[x].GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
                }
                UpdateReturnCrumb();
            }
        }
    }

    /// <summary>
    /// Places the return button right after the trail, at the summed width of all crumbs; with
    /// crumbs 300 and 200 wide it moves to x 500.
    /// </summary>
    public void UpdateReturnCrumb()
    {
        float dist = 0;
        for (int y = 0; y < breadcrumbs.Count; y++)
        {
            dist += breadcrumbs[y].GetComponent<RectTransform>().sizeDelta.x;
        }
        LeanTween.cancel(returnButton);
        LeanTween.alphaCanvas(returnButton.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.moveX(returnButton.GetComponent<RectTransform>(), dist, 0.5f).setEaseOutExpo();
    }
    #endregion

    #region Localisation
    /// <summary>
    /// Fills every static label through the localization component. Mode buttons keep their title
    /// at child 1 and description at child 2, and ranking buttons keep their label at child 0. The
    /// host subtitles are refreshed last so they match the current privacy flags.
    /// </summary>
    private void Set_Localisation()
    {
        var txResource = this.gameObject.GetComponent<Text_Resrouces>();

        txResource.Get_String("MenuStringTable", "MENU_TRIAL_RETURN_BUTTON", returnButton.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_STANDARD_TITLE", home_standard_trial.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_STANDARD_DESCRIPTION_BUTTON", home_standard_trial.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_TAKEOVER_TITLE", home_takeover_trial.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_TAKEOVER_DESCRIPTION_BUTTON", home_takeover_trial.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_BUTTON_TUTORIALS", home_tutorial_button.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_BUTTON_REWARDS", home_rewards_button.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_BUTTON_RC", roomCode_search_button.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_TITLE_RC", roomCode_title);
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_DESCRIPTION_RC", roomCode_description);
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_TEXT_FRIEND", home_friendsTag);
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_QUICK_PLAY", standard_quick_play.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_QUICK_PLAY_DESCRIPTION", standard_quick_play.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_HOST_MATCH", standard_host.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_BUTTON_LEVEL", standard_Ranking.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_EXPANSION_TITLE", standard_expansion_title);
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_EXPANSION_DESC_A", standard_expansion_desc_a);
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_EXPANSION_DESC_B", standard_expansion_desc_b);
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_HOST_SETTINGS_TEXT", standard_host_settings_text);
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_QUICK_PLAY", takeover_quick_play.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_QUICK_PLAY_DESCRIPTION", takeover_quick_play.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_HOST_MATCH", takeover_host.transform.GetChild(1).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_BUTTON_RANKING", takeover_Ranking.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_EXPANSION_TITLE", takeover_expansion_title);
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_EXPANSION_DESC_A", takeover_expansion_desc_a);
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_EXPANSION_DESC_B", takeover_expansion_desc_b);
        txResource.Get_String("MenuStringTable", "MENU_TRIAL_HOST_SETTINGS_TEXT", takeover_host_settings_text);
        HostMatchPrivacySubtitleRefresh();
    }

    private void HostMatchPrivacySubtitleRefresh()
    {
        // Names the host button's child layout; the subtitle text is child 2.
        Dictionary<string, int> indexes = new() { { "Image", 0 }, { "Title", 1 }, { "Subtitle", 2 } };
        // Maps a privacy flag to its subtitle key, so true shows the private text and false the
        // public one.
        Dictionary<bool, string> refNames = new() { { true, "MENU_TRIAL_HOST_MATCH_DESCRIPTION_PRIVATE" }, { false, "MENU_TRIAL_HOST_MATCH_DESCRIPTION_PUBLIC" } };


        TextMeshProUGUI st_ref = standard_host.transform.GetChild(indexes["Subtitle"]).GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI to_ref = takeover_host.transform.GetChild(indexes["Subtitle"]).GetComponent<TextMeshProUGUI>();

        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", refNames[standard_isPrivate], st_ref);
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", refNames[takeover_isPrivate], to_ref);
    }

    /// <summary>
    /// Blacks out the image only if it had no sprite, then after the task completes sets the sprite
    /// and fades the colour to white over 0.1 s.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        if (img.sprite == null)
        {
            img.color = Color.black;
        }

        img.sprite = await task;

        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val) =>
        {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }
    #endregion

    /// <summary>
    /// Joins the indexes whose value equals SEARCH_EXPANSION_SELECTED_VALUE as "EX" + index
    /// separated by "&amp;". For [0, 1, 0, 1] it returns "EX1&amp;EX3"; an empty list or no
    /// selections gives "", and a null list throws.
    /// </summary>
    public static string ExpansionsToString(List<int> expansions)
    {
        string s = "";
        for (int x = 0; x < expansions.Count; x++)
        {
            if (expansions[x] == SEARCH_EXPANSION_SELECTED_VALUE)
            {
                var ss = x;
                s += (!s.Equals("") ? "&" : "") + "EX" + ss.ToString();
            }
        }

        return s;
    }

    public static int StringToExpansion(string expansion)
    {
        // Drops the first two characters and parses the rest with en-US rules: "EX3" gives 3.
        // Input shorter than two characters makes Remove throw, and a non-numeric rest makes Parse
        // throw.
        return Int32.Parse(expansion.Remove(0, 2), new CultureInfo("en-US"));
    }

    public void QuickPlay(int numPlayers, GAME_TYPE gameType, List<int> expansions)
    {
        // 8&0&EX2
        string prefs = numPlayers.ToString() + "&" + ((int)gameType).ToString() + "&" + ExpansionsToString(expansions);
        Debug.Log("Prefrences: " + prefs);
        clientSystem.findFirstRoom(prefs);
    }

    /// <summary>
    /// Panels stop responding but still block raycasts, so clicks don't pass through to anything
    /// behind them while a room is sought.
    /// </summary>
    private void DisableButtons()
    {
        transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>().interactable = false;
        transform.GetChild(1).GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

    /// <summary>
    /// After 10 s shows notice 63, whose action reloads the "Boot" scene. The call is not bound to
    /// this object; if the menu was destroyed, reading gameObject fails or is null and the empty
    /// catch ends it quietly.
    /// </summary>
    void RoomTimeout()
    {
        LeanTween.delayedCall(10f, () => {
            try
            {
                if (this.gameObject != null)
                    NotificationMaster.instance.NewNotification(new NotificationMaster.notification(63, NotificationMaster.NotificationType.notice, -1, () =>
                    {
                        SceneManager.LoadScene("Boot");
                    }));
            }
            catch { }
        });
    }

    /// <summary>
    /// Standard quick play asks for 8 players; takeover uses 2.
    /// </summary>
    public void Click_Quick_Play_Standard()
    {
        QuickPlay(8, GAME_TYPE.STANDARD, standardExpansionsSelected.value);
        DisableButtons();
        RoomTimeout();
    }

    public void Click_Quick_Play_Takeover()
    {
        QuickPlay(2, GAME_TYPE.TAKEOVER, takeoverExpansionsSelected.value);
        DisableButtons();
        RoomTimeout();
    }

    public void Click_Host_Standard()
    {
        // The privacy flag chooses the room type; the same expansion string format as quick play
        // is sent.
        clientSystem.makeRoom(standard_isPrivate ? ROOM_TYPES.PRIVATE : ROOM_TYPES.PUBLIC, GAME_TYPE.STANDARD, 8, ExpansionsToString(standardExpansionsSelected.value));
        DisableButtons();
        RoomTimeout();

    }

    public void Click_Host_Takeover()
    {
        clientSystem.makeRoom(takeover_isPrivate ? ROOM_TYPES.PRIVATE : ROOM_TYPES.PUBLIC, GAME_TYPE.TAKEOVER, 2, ExpansionsToString(takeoverExpansionsSelected.value));
        DisableButtons();
        RoomTimeout();
    }

    /// <summary>
    /// The loaded prefab is instantiated and left to manage itself; no reference is kept here.
    /// </summary>
    public async void Open_Ranking_Standard()
    {
        var progress = Instantiate(await Resource_Master.Get_GameObject("UI_Level_Progress"));
    }

    public async void Open_Ranking_Takeover()
    {
        var progress = Instantiate(await Resource_Master.Get_GameObject("UI_Rank_Progress"));
    }

    /// <summary>
    /// Loads and instantiates the manual, then shows a loading overlay. When "UI_Manual_Open" fires
    /// it finishes the overlay and opens the manual at "1_1". The listener is registered before the
    /// flags request is sent, so the reply event has a handler waiting.
    /// </summary>
    public async void Open_Tutorial()
    {
        var manualExists = await Resource_Master.Get_GameObject("UI_Manual");
        var manual = Instantiate(manualExists);

        LoadingCanvasComponent loadingCanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas").GetComponent<LoadingCanvasComponent>());
        loadingCanvas.Start_Loading(LoadingCanvasComponent.state.overlayBar);

        EventManager.StartListening("UI_Manual_Open", () =>
        {
            // Unity's null check skips the opening if the loading canvas has since been destroyed.
            if (loadingCanvas != null)
            {
                loadingCanvas.Finish_Loading();
                manual.GetComponent<UI_Manual>().OpenMenu(true, "1_1" );
                manual.GetComponent<UI_Manual>().Open_Anim();
            }
        });
        // Requests the manual flags for the stored database id, sent as a string.
        packetMaker.makePacket(PacketType.GetManualFlags, 
           System_Scriptable_Data_Library.instance.Get_Int("DataBaseId").value.ToString());

    }

    public async void Open_Rewards()
    {
        var rewards = Instantiate(await Resource_Master.Get_GameObject("UI_Bonus_Unlock"));
    }

    public async void Open_Friends()
    {
        var friends = Instantiate(await Resource_Master.Get_GameObject("UI_Friends"));
        // The instantiated friends menu is explicitly activated after creation.
        friends.SetActive(true);
    }

    public void Search_With_Room_Code()
    {
        // Uppercases again so the searched code matches what the cells show even if
        // OnRoomCodeUpdate has not run.
        var s = roomCode_input_field.text.ToUpper();
        clientSystem.findRoomByID(s);
    }

}
