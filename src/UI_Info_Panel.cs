/*
 * Fills a Unity popup's title, body, optional tooltip and up to two buttons from
 * "MenuStringTable", chosen by the requested menu kind and, for the game pass case, by the saved
 * pass state. It then plays an open animation, and on close it plays the reverse and destroys
 * itself. Init must run first, because it loads the save object and sign-up reference that
 * Open_Anim and Close_Menu read. Button listeners that set bind to 1 make Close_Menu skip the
 * sign-up check. Otherwise a pending sign-up flag spawns a purchase animation. Bind sends a packet
 * and shows a loading overlay that an event later dismisses.
 */
using TMPro;
using UnityEngine;

public class UI_Info_Panel : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI title, body, tooltip;
    /// <summary>
    /// Each button must have a TextMeshProUGUI as its first child, since Init writes the label
    /// there. animationParent must carry both a RectTransform and a CanvasGroup for the open and
    /// close tweens.
    /// </summary>
    [SerializeField] GameObject close_button, button_A, button_B, animationParent;

    [SerializeField] UnityEngine.UI.Image contentImage;
    [SerializeField] UnityEngine.UI.Image backgroundPanel;

    /// <summary>
    /// Set in Init; Open_Anim reads lightSkin from it, so it is null until Init has run.
    /// </summary>
    private PlayerSaveObj PlayerSave;

    /// <summary>
    /// Overwritten by Init from the data library, so a value assigned in the inspector does not
    /// survive.
    /// </summary>
    public Int_Reference newSignUp;

    /// <summary>
    /// 1 means the close was started by a listener that set it; Close_Menu skips the sign-up check
    /// and resets this to 0.
    /// </summary>
    private int bind=0;

    void Start()
    {
    }

    public enum menu
    {
        welcome,
        GamePass,
        GamePassPurchase,
        BindComplete
    }
    /// <summary>
    /// Each call adds listeners on top of any already on the buttons, so calling it twice on one
    /// panel makes a single click run each handler twice.
    /// </summary>
    public void Init(menu openType, UnityEngine.Events.UnityAction Action)
    {
        newSignUp = System_Scriptable_Data_Library.instance.Get_Int("SignUpState");

        PlayerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        switch (openType)
        {
            case menu.welcome:
                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TITLE_WELCOME", title);
                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TEXT_WELCOME", body);
                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_BUTTON_CONTINUE", button_A.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                // Listeners run in the order they were added, so bind is set before Close_Menu
                // reads it and Continue skips the sign-up check. Action runs after the close has
                // begun, while the object still exists until its tween ends.
                button_A.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { bind = 1; Close_Menu(); });
                button_A.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Action);
                button_A.SetActive(true);
                UpdateImageAsync(Resource_Master.Get_Graphic("EarlyAccess"), contentImage);
                break;
            case menu.GamePass:

                // If gpState matches none of these cases, no text, button or image is set, but the
                // panel still opens.
                switch (PlayerSave.gpState)
                {
                    case PlayerSaveObj.GamePass.bound:
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TITLE_GP", title);
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TEXT_GP_BOUND", body);
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_BUTTON_CLOSE", button_A.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                        button_A.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Close_Menu);
                        button_A.SetActive(true);
                        UpdateImageAsync(Resource_Master.Get_Graphic("GamePass"), contentImage);

                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TOOLTIP_GP", tooltip);
                        tooltip.gameObject.SetActive(true);
                        break;
                    case PlayerSaveObj.GamePass.unbound_valid:
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TITLE_GP", title);
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TEXT_GP_UNBOUND_VALID", body);
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_BUTTON_DECIDE", button_A.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                        button_A.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Close_Menu);
                        button_A.SetActive(true);
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_BUTTON_BIND", button_B.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                        // Bind is added before the delegate that sets bind and closes, so the
                        // packet is sent first and the sign-up check is skipped. The A button
                        // closes without setting bind, so it does run the check.
                        button_B.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Bind);
                        button_B.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { bind = 1; Close_Menu(); });
                        button_B.SetActive(true);
                        UpdateImageAsync(Resource_Master.Get_Graphic("GamePass"), contentImage);

                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TOOLTIP_GP", tooltip);
                        tooltip.gameObject.SetActive(true);
                        break;

                    case PlayerSaveObj.GamePass.unbound_invalid:
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TITLE_GP", title);
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TEXT_GP_UNBOUND_INVALID", body);
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_BUTTON_CLOSE", button_A.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                        button_A.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Close_Menu);
                        button_A.SetActive(true);
                        UpdateImageAsync(Resource_Master.Get_Graphic("GamePass"), contentImage);

                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TOOLTIP_GP", tooltip);
                        tooltip.gameObject.SetActive(true);
                        break;


                    case PlayerSaveObj.GamePass.unbound_steamFail:
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TITLE_GP", title);
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TEXT_GP_STEAM_FAIL", body);
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_BUTTON_CLOSE", button_A.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                        button_A.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Close_Menu);
                        button_A.SetActive(true);
                        UpdateImageAsync(Resource_Master.Get_Graphic("GamePass"), contentImage);

                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TOOLTIP_GP", tooltip);
                        tooltip.gameObject.SetActive(true);
                        break;
                    case PlayerSaveObj.GamePass.unbound_authFail:
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TITLE_GP", title);
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TEXT_GP_STEAM_AUTH_FAIL", body);
                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_BUTTON_CLOSE", button_A.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                        button_A.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Close_Menu);
                        button_A.SetActive(true);
                        UpdateImageAsync(Resource_Master.Get_Graphic("GamePass"), contentImage);

                        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TOOLTIP_GP", tooltip);
                        tooltip.gameObject.SetActive(true);
                        break;
                }

                break;
            case menu.GamePassPurchase:

                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TITLE_GP", title);
                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TEXT_GP_UNBOUND_PURCHASE", body);
                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_BUTTON_CONTINUE", button_A.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

                // Unlike the unbound_valid case, this B listener closes without setting bind, so
                // binding here still runs the sign-up check. Button A runs the caller's Action
                // before closing.
                button_B.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Bind);
                button_B.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Close_Menu);
                button_B.SetActive(true);
                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_BUTTON_BIND", button_B.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

                button_A.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Action);
                button_A.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Close_Menu);
                button_A.SetActive(true);

                UpdateImageAsync(Resource_Master.Get_Graphic("GamePass"), contentImage);
                break;
            case menu.BindComplete:
                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TITLE_GP_BIND_COMPLETE", title);
                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_TEXT_GP_BIND_COMPLETE", body);
                GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "POPUP_BUTTON_CONTINUE", button_A.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                button_A.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Close_Menu);
                button_A.SetActive(true);
                UpdateImageAsync(Resource_Master.Get_Graphic("GamePass"), contentImage);

                break;

        }
        // Runs for every menu kind, after the switch has chosen colours, text and buttons.
        Open_Anim();
    }

    /// <summary>
    /// The null check covers the overlay being destroyed before "purchaseLoadClose" fires; Unity's
    /// overloaded equality makes a destroyed object compare equal to null.
    /// </summary>
    public void Bind()
    {
        PacketMaker.me.makePacket(PacketType.BindSteamToUser, SteamTransactionHandler.playerSteamIDString);
        LoadingCanvasComponent LoadingCanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas").GetComponent<LoadingCanvasComponent>());
        LoadingCanvas.Start_Loading(LoadingCanvasComponent.state.overlayBar);
        EventManager.StartListening("purchaseLoadClose", delegate () { if (LoadingCanvas != null) { LoadingCanvas.Finish_Loading(); } });
    }

    void Open_Anim()
    {
        Color lightPanelColor;
        Color darkPanelColor;

        // The boolean results are ignored; both literals are valid hex colours, so the out values
        // are set.
        ColorUtility.TryParseHtmlString("#330000", out lightPanelColor);
        ColorUtility.TryParseHtmlString("#301D36", out darkPanelColor);

        if (PlayerSave.lightSkin == true)
        {
            backgroundPanel.GetComponent<UnityEngine.UI.Image>().color = lightPanelColor;
        }
        else
        {
            backgroundPanel.GetComponent<UnityEngine.UI.Image>().color = darkPanelColor;
        }
        // A Canvas in camera or world space needs a camera to render and receive clicks, so the
        // main camera fills in when none is assigned.
        if (GetComponent<Canvas>().worldCamera == null) { GetComponent<Canvas>().worldCamera = Camera.main; }
        // The panel starts at 110% scale and fully transparent. It eases to 100% over 0.3 s and to
        // full opacity over 0.2 s, so it settles inward while fading in.
        animationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        animationParent.GetComponent<CanvasGroup>().alpha = 0;
        LeanTween.scale(animationParent.GetComponent<RectTransform>(), new Vector3(1, 1, 1), 0.3f).setEaseOutExpo();

        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
    }

    public void Close_Menu()
    {
        // Reverses the opening: scale back to 110% over 0.3 s and fade out over 0.2 s. Destroy
        // waits for the scale tween, so the object lives about 0.3 s after the click.
        LeanTween.scale(animationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.3f).setEaseOutExpo().setOnComplete(() => { Destroy(this.gameObject); });
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
        // Input is cut off at once, so a second click during the fade cannot queue another close.
        animationParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
        animationParent.GetComponent<CanvasGroup>().interactable = false;
        if (bind != 1)
        {
            checkSingUp();
        }
        else
        {
            bind = 0;
        }
    }

    /// <summary>
    /// Async void, so exceptions from the awaited load are not returned to Close_Menu. The flag is
    /// cleared before the await, so a second call while the prefab loads sees 0 and spawns nothing.
    /// </summary>
    async void checkSingUp()
    {
        if (newSignUp.value == 1)
        {
            newSignUp.value = 0;

            // Six fixed keys are passed to the purchase animation in this order.
            var keys = new string[] { "BASE_MAKARI-HARI_0", "BASE_MUKAKI_0", "BASE_HERCLAUS_0", "BASE_CERKLES_0", "BASE_KROKOS_0", "BASE_ZERMES_0" };
            Instantiate(await Resource_Master.Get_GameObject("UI_PurchaseAnimation")).GetComponent<UIPurchaseAnimationController>().Initalise(keys);
        }
    }

    /// <summary>
    /// Works on any Image passed in. An image with no sprite yet turns black, so it does not show
    /// as a white box while the task loads.
    /// </summary>
    async void UpdateImageAsync(System.Threading.Tasks.Task<Sprite> task, UnityEngine.UI.Image img)
    {
        if (img.sprite == null) 
        { 
            img.color = Color.black; 
        }
        // Assigned only when the task completes; a faulted task throws here and the fade-in never
        // starts.
        img.sprite = await task;
        // Fades from black to white over 0.1 s. At val 0.5 the colour is (0.5, 0.5, 0.5, 1), and
        // an image that already had a sprite also jumps to black on the first frame.
        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val) => {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();

        // Starts slightly enlarged at 105%, then eases to normal size over a long 10 s tween.
        img.GetComponent<RectTransform>().localScale = new Vector3(1.05f, 1.05f, 1f);
        LeanTween.scale(img.GetComponent<RectTransform>(),Vector3.one,10f).setEaseOutExpo();
    }
}
