/*
 * Drives an account menu on one canvas: a welcome screen, two sign-up steps, log-in, forgotten
 * password, account management, and email and password updates, each a child panel of one shared,
 * resizable account panel. Open_Menu fades the canvas in and hands off to Open_Panel, which fades
 * every panel out, resizes the shared panel, shows the chosen panel, links the close button and
 * starts that panel's validation coroutine. Each coroutine re-checks its input fields every frame
 * and enables or dims the continue button. That button's handler then hides the panel, sends a
 * packet or web request and shows a loading canvas. Server replies come back as EventManager
 * events, and the username lookup is debounced by a one-second timer whose work is passed to the
 * main thread.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Timers;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System;
using story;

/// <summary>
/// One instance is expected per scene; Awake publishes it through the static instance field so
/// other code can reach the live canvas.
/// </summary>
public class UI_Account_Canvas : MonoBehaviour
{
    //Dont need to serialize just used to see if logged in or not
    private bool loggedIn;
    private string username;
    private string email;
    /// <summary>
    /// Password typed in sign-up step one, held here across the switch to step two; Get_User resets
    /// it to an empty string each time the menu opens.
    /// </summary>
    private string tempPassword;
    private bool acceptsEmails;
    private bool aggressToPolicy;
    /// <summary>
    /// Sprite key of the chosen avatar, for example Profile_1_10 for the first slot; loaded from
    /// the save in Get_User and replaced by SignUp2_SelectProfile.
    /// </summary>
    private string profile;

    /// <summary>
    /// Values are numbered in declaration order from 0 (welcome) to 7 (updatePassword), which
    /// matters because Open_Panel(int) casts a raw int to this type.
    /// </summary>
    public enum state
    {
        welcome,
        signUp1,
        signUp2,
        login,
        forgotPassword,
        manageAccount,
        updateEmail,
        updatePassword
    }

    /// <summary>
    /// True for the god skin and false for the devil skin; set from the save in Get_User and
    /// changed during sign-up only through SignUP2_SelectSkin.
    /// </summary>
    [HideInInspector]
    public bool UIskin = true;
    //Sends packets to the server
    PacketMaker packetMaker;
    /// <summary>
    /// Debounce timer for the username lookup: Validate_Username restarts it on each keystroke, so
    /// the lookup runs one second after typing stops. Start replaces this instance with a new timer
    /// that carries the Elapsed handler.
    /// </summary>
    System.Timers.Timer usernameLookupDelay = new System.Timers.Timer(1000);
    LoadingCanvasComponent loadingCanvas;

    public static UI_Account_Canvas instance;

    [HeaderAttribute("SerializableObject references")]
    [SerializeField]
    PlayerSaveObj playerSave;

    [HeaderAttribute("UI Panels")]
    [SerializeField]
    GameObject WelcomePanel;
    [SerializeField]
    GameObject SignUpPanel1;
    [SerializeField]
    GameObject SignUpPanel2;
    [SerializeField]
    GameObject LoginPanel;
    [SerializeField]
    GameObject ForgotPasswordPanel;
    [SerializeField]
    GameObject managePanel;
    [SerializeField]
    GameObject UpdateEmailPanel;
    [SerializeField]
    GameObject UpdatePasswordPanel;

    [HeaderAttribute("Pernament Objects")]
    [SerializeField]
    GameObject CloseButton;
    [SerializeField]
    CanvasGroup backgroundBlocker;
    [SerializeField]
    GameObject title;
    [SerializeField]
    GameObject tooltip;
    [SerializeField]
    GameObject accountPanel;
    /// <summary>
    /// Fetched from this GameObject in Open_Menu; every title, tooltip and error label is filled
    /// through its Get_String with a key from MenuTextTable.
    /// </summary>
    Text_Resrouces textData;

    //WelcomePanel
    [HeaderAttribute("WelcomePanel")]
    [SerializeField]
    GameObject acc_Sign_Up_Button;
    [SerializeField]
    GameObject acc_Log_In_Button;
    [SerializeField]
    GameObject acc_Log_Out_Button;
    [SerializeField]
    GameObject acc_Manage_Button;

    //SignupPanel1
    [HeaderAttribute("Sign Up 1")]
    public TMP_InputField signUP_Email_Field;
    public TMP_InputField signUP_Password_Field;
    public TMP_InputField signUP_Email_Field_Confirm;
    public TMP_InputField signUP_Password_Field_Confirm;
    public Toggle signUP_Email_Toggle;
    [SerializeField]
    Toggle signUP_Privacy_Toggle;
    [SerializeField]
    GameObject signUP_Continue_Button;
    [SerializeField]
    GameObject signUP_Error_Text;

    //SignUpPanel2
    [HeaderAttribute("Sign Up 2")]
    public TMP_InputField signUP2_Username_Field;
    [SerializeField]
    GameObject userNameToolTip;
    [SerializeField]
    GameObject signUP2_MakariSkin_Button;
    [SerializeField]
    GameObject signUP2_MukakiSkin_Button;
    [SerializeField]
    GameObject signUP2_ProfileParent;
    [SerializeField]
    GameObject signUP2_Error_Text;
    public GameObject signUP2_Continue_Button;

    /// <summary>
    /// Element 0 mirrors the current skin; SetPanelColour writes it on every call, faded or not.
    /// </summary>
    [SerializeField]
    BoolList_Reference godState;
    /// <summary>
    /// Receives the chosen avatar key each time SignUp2_SelectProfile runs.
    /// </summary>
    [SerializeField]
    String_Reference profilePic;

    //loginPanel
    [HeaderAttribute("Log In")]
    public TMP_InputField logIN_Email_Field;
    public TMP_InputField logIN_Password_Field;
    public GameObject logIn_Error_Text;
    public GameObject logIn_Button;

    //forgotPasswordPanel
    [HeaderAttribute("Forgot Password")]
    [SerializeField]
    TMP_InputField forgot_Email_Field;
    [SerializeField]
    GameObject forgot_Email_Button;
    public string passwordResetUrl = "https://accounts.example/request_pw_reset.php";

    //Management panel
    [HeaderAttribute("Account Management")]
    [SerializeField]
    TextMeshProUGUI account_name_string;

    //Update email panel
    [HeaderAttribute("Update Email")]
    [SerializeField]
    TMP_InputField updateEmail_Field;
    [SerializeField]
    TMP_InputField updateEmail_Verify_Field;
    [SerializeField]
    TMP_InputField updateEmail_Password_Field;
    [SerializeField]
    GameObject updateEmail_Error_Text;
    [SerializeField]
    GameObject updateEmail_Continue_Button;

    //Update Password panel

    [HeaderAttribute("Update Password")]
    [SerializeField]
    TMP_InputField updatePassword_Field;
    [SerializeField]
    TMP_InputField updatePassword_Verify_Field;
    [SerializeField]
    TMP_InputField updatePassword_Old_Field;
    [SerializeField]
    GameObject updatePassword_Eror_Text;
    [SerializeField]
    GameObject updatePassword_Continue_Button;
    /// <summary>
    /// Set to true only by the server reply callback; any edit of the username field clears it
    /// until a new reply arrives.
    /// </summary>
    bool usernameGood = false;

    /// <summary>
    /// Handle of the running validation coroutine, kept so Open_Panel, Hide_Panel and Exit_Panel
    /// can stop it; the welcome and manage panels start none.
    /// </summary>
    Coroutine openMenuLogic;

    /// <summary>
    /// The library lookups replace whatever was assigned to these fields in the Inspector, and
    /// setting instance here makes it available before any Start runs.
    /// </summary>
    private void Awake()
    {
        instance = this;
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        godState = System_Scriptable_Data_Library.instance.Get_Bool_List("GodSkin");

        profilePic = System_Scriptable_Data_Library.instance.Get_String("Player_Profile");
    }

    private void Start()
    {
        // The canvas renders against whichever camera is tagged main at the moment this canvas
        // starts.
        this.gameObject.GetComponent<Canvas>().worldCamera = Camera.main;
        // Opened before packetMaker is assigned below; the welcome panel sends no packets, so the
        // order does not matter for it.
        Open_Menu(state.welcome);

        packetMaker = PacketMaker.me;
        // The Elapsed handler fires off the main thread; it hands the lookup to the main thread's
        // dispatcher, which reads the username field and sends the packet.
        usernameLookupDelay = new System.Timers.Timer(1000);
        usernameLookupDelay.Elapsed += Check_Username_Availability;
        // Username replies arrive as the usernameCheckPacket event; OnDestroy removes this
        // listener again.
        EventManager.StartListening("usernameCheckPacket", Check_Username_Availability_Callback);
        EventManager.TriggerEvent("AccountCanvasOpen");
    }

    //NOTE: Each GameObject take up a well defined purpose
    /*The game object this script is attacted to is the parent container to the ui panels. It mainly makes sure everything else is disabled and the
     * outer regions of the games is ideally set back to its default position.
    */
    //The first child of the parent contains all the panels that are will be opened at some point and close
    //The second child contains all pernament objects that must stay no matter what the state

    #region OPEN_CLOSE_MENU
    public void Open_Menu(state initialState)
    {
        // Reloads the cached account fields first so the welcome panel reflects the current login
        // state, and applies the skin colour at once, without a fade.
        Get_User();
        SetPanelColour(playerSave.lightSkin, false);
        // Stops any fades still running on the canvas, blocker, account panel and panel container,
        // so the fade-in below starts cleanly from zero.
        LeanTween.cancel(this.gameObject);
        LeanTween.cancel(backgroundBlocker.gameObject);
        LeanTween.cancel(accountPanel.gameObject);
        LeanTween.cancel(this.gameObject.transform.GetChild(0).gameObject);

        textData = this.gameObject.GetComponent<Text_Resrouces>();

        backgroundBlocker.alpha = 0;
        CloseButton.GetComponent<CanvasGroup>().alpha = 0;
        accountPanel.GetComponent<CanvasGroup>().alpha = 0;

        // The panel container starts at 110% scale and shrinks to 1 over 0.5 s while the blocker,
        // account panel and whole canvas fade to full alpha.
        this.gameObject.transform.GetChild(0).GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
        LeanTween.scale(this.gameObject.transform.GetChild(0).GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();

        LeanTween.alphaCanvas(backgroundBlocker, 1, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(accountPanel.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(this.gameObject.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        Open_Panel(initialState);
    }

    /// <summary>
    /// Switches the shared panel to one state. Every panel and the title and tooltip fade out over
    /// 0.25 s, the chosen panel is shown and fades in from 0.25 s, and the close button is linked
    /// to that state's way back.
    /// </summary>
    public void Open_Panel(state openState)
    {
        // Title and tooltip fade out over 0.25 s; each case sets their new text after the same
        // 0.25 s delay, once they are hidden.
        LeanTween.cancel(title);
        LeanTween.cancel(tooltip);
        LeanTween.alphaCanvas(title.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();
        LeanTween.alphaCanvas(tooltip.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();

        LeanTween.alphaCanvas(title.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();
        LeanTween.alphaCanvas(tooltip.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();

        // Each panel is deactivated 0.25 s from now by a delayed call registered on that panel's
        // own GameObject. The chosen case cancels the tweens on its panel, which also removes its
        // pending deactivation, and then reactivates it.
        LeanTween.delayedCall(WelcomePanel, 0.25f, () => { WelcomePanel.SetActive(false); });
        LeanTween.delayedCall(SignUpPanel1, 0.25f, () => { SignUpPanel1.SetActive(false); });
        LeanTween.delayedCall(SignUpPanel2, 0.25f, () => { SignUpPanel2.SetActive(false); });
        LeanTween.delayedCall(LoginPanel, 0.25f, () => { LoginPanel.SetActive(false); });
        LeanTween.delayedCall(ForgotPasswordPanel, 0.25f, () => { ForgotPasswordPanel.SetActive(false); });
        LeanTween.delayedCall(managePanel, 0.25f, () => { managePanel.SetActive(false); });
        LeanTween.delayedCall(UpdateEmailPanel, 0.25f, () => { UpdateEmailPanel.SetActive(false); });
        LeanTween.delayedCall(UpdatePasswordPanel, 0.25f, () => { UpdatePasswordPanel.SetActive(false); });

        //All of this is just to make sure things surpass their animation

        LeanTween.alphaCanvas(WelcomePanel.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();
        LeanTween.alphaCanvas(SignUpPanel1.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();
        LeanTween.alphaCanvas(SignUpPanel2.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();
        LeanTween.alphaCanvas(LoginPanel.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();
        LeanTween.alphaCanvas(ForgotPasswordPanel.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();
        LeanTween.alphaCanvas(managePanel.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();
        LeanTween.alphaCanvas(UpdateEmailPanel.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();
        LeanTween.alphaCanvas(UpdatePasswordPanel.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();
        // The shared panel stays non-interactable until AnimatePanel turns it back on 0.5 s later,
        // so clicks during the transition are blocked.
        accountPanel.GetComponent<CanvasGroup>().interactable = false;

        // Only one validation coroutine runs at a time; the old one is stopped before a case
        // starts its own.
        if (openMenuLogic != null)
        {
            StopCoroutine(openMenuLogic);
        }

        switch (openState)
        {
            case state.welcome:

                // Each case resizes the shared panel to its own size in pixels, here 900 by 300;
                // both sign-up steps use 1200 by 720.
                AnimatePanel(900, 300);

                LeanTween.cancel(WelcomePanel);

                WelcomePanel.SetActive(true);
                WelcomePanel.GetComponent<CanvasGroup>().alpha = 0;
                LeanTween.delayedCall(0.25f, () => { LeanTween.alphaCanvas(WelcomePanel.GetComponent<CanvasGroup>(), 1, 0.25f).setEaseOutExpo(); });

                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "WELCOME_TITLE", title.GetComponent <TextMeshProUGUI>(), true); });

                // When logged in, only manage and log out are offered and the tooltip shows the
                // username and email from Get_User; otherwise only sign up and log in are offered.
                if (loggedIn)
                {
                    acc_Sign_Up_Button.SetActive(false);
                    acc_Log_In_Button.SetActive(false);
                    acc_Manage_Button.SetActive(true);
                    acc_Log_Out_Button.SetActive(true);
                    tooltip.GetComponent<TextMeshProUGUI>().text = username + "\n" + email;

                    LeanTween.delayedCall(WelcomePanel, 0.25f, () => { LeanTween.alphaCanvas(tooltip.GetComponent<CanvasGroup>(), 1, 0.25f).setEaseOutExpo(); });
                }
                else
                {
                    acc_Sign_Up_Button.SetActive(true);
                    acc_Log_In_Button.SetActive(true);
                    acc_Manage_Button.SetActive(false);
                    acc_Log_Out_Button.SetActive(false);

                    LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "NOT_LOGGED_IN_TOOLTIP", tooltip.GetComponent<TextMeshProUGUI>(), true); });
                }


                // Closing the welcome panel leaves the whole menu through Exit_Panel; every other
                // panel's close button goes back one step instead.
                Show_Close_Button(Exit_Panel);
                break;

            case state.signUp1:

                AnimatePanel(1200, 720);

                LeanTween.cancel(SignUpPanel1);
                SignUpPanel1.SetActive(true);
                SignUpPanel1.GetComponent<CanvasGroup>().alpha = 0;
                LeanTween.delayedCall(0.25f, () => { LeanTween.alphaCanvas(SignUpPanel1.GetComponent<CanvasGroup>(), 1, 0.25f).setEaseOutExpo(); });

                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "SIGN_UP_TITLE", title.GetComponent<TextMeshProUGUI>(), true); });
                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "SIGN_UP_TOOLTIP", tooltip.GetComponent<TextMeshProUGUI>(), true); });

                // The fields are cleared on each entry, the email toggle defaults on and the
                // privacy toggle off, so the continue button stays disabled until the policy is
                // accepted.
                signUP_Email_Field.text = null;
                signUP_Password_Field.text = null;
                signUP_Email_Field_Confirm.text = null;
                signUP_Password_Field_Confirm.text = null;
                signUP_Email_Toggle.isOn = true;
                signUP_Privacy_Toggle.isOn = false;
                signUP_Error_Text.GetComponent<CanvasGroup>().alpha = 0;

                openMenuLogic = StartCoroutine(SignUp1Logic());

                //link closing action
                Show_Close_Button(() => { Open_Panel(state.welcome); });
                break;

            case state.signUp2:

                AnimatePanel(1200, 720);

                LeanTween.cancel(SignUpPanel2);

                SignUpPanel2.SetActive(true);
                SignUpPanel2.GetComponent<CanvasGroup>().alpha = 0;
                LeanTween.delayedCall(0.25f, () => { LeanTween.alphaCanvas(SignUpPanel2.GetComponent<CanvasGroup>(), 1, 0.25f).setEaseOutExpo(); });
                LeanTween.delayedCall(accountPanel, 0.5f, () => { accountPanel.GetComponent<CanvasGroup>().interactable = true; });


                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "SIGN_UP_TITLE", title.GetComponent<TextMeshProUGUI>(), true); });
                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "SIGNUP_TOOLTIP_2", tooltip.GetComponent<TextMeshProUGUI>(), true); });
                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "USERNAME_TOOLTIP", userNameToolTip.GetComponent<TextMeshProUGUI>(), true); });

                signUP2_Username_Field.text = null;
                signUP2_Error_Text.GetComponent<CanvasGroup>().alpha = 0;

                // Every edit of the username field now restarts the lookup timer through
                // Validate_Username.
                signUP2_Username_Field.onValueChanged.AddListener(Validate_Username);

                openMenuLogic = StartCoroutine(SignUp2Logic());
                // Step two has no close button; the only way forward is the continue button.
                Hide_Close_Button();
                break;

            case state.login:

                AnimatePanel(1200, 500);

                LeanTween.cancel(LoginPanel);
                LoginPanel.SetActive(true);
                LoginPanel.GetComponent<CanvasGroup>().alpha = 0;
                LeanTween.delayedCall(0.25f, () => { LeanTween.alphaCanvas(LoginPanel.GetComponent<CanvasGroup>(), 1, 0.25f).setEaseOutExpo(); });

                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "LOG_IN_TITLE", title.GetComponent<TextMeshProUGUI>(), true); });
                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "SIGN_UP_TOOLTIP", tooltip.GetComponent<TextMeshProUGUI>(), true); });

                logIN_Email_Field.text = "";
                logIN_Password_Field.text = "";
                logIn_Error_Text.GetComponent<CanvasGroup>().alpha = 0;

                openMenuLogic = StartCoroutine(LoginLogic());

                Show_Close_Button(() => { Open_Panel(state.welcome); });
                break;

            case state.forgotPassword:

                AnimatePanel(1200, 310);

                LeanTween.cancel(ForgotPasswordPanel);
                ForgotPasswordPanel.SetActive(true);
                ForgotPasswordPanel.GetComponent<CanvasGroup>().alpha = 0;
                LeanTween.delayedCall(0.25f, () => { LeanTween.alphaCanvas(ForgotPasswordPanel.GetComponent<CanvasGroup>(), 1, 0.25f).setEaseOutExpo(); });

                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "FORGOT_PASSWORD_TITLE", title.GetComponent<TextMeshProUGUI>(), true); });
                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "FORGOT_PASSWORD_TOOLTIP", tooltip.GetComponent<TextMeshProUGUI>(), true); });

                forgot_Email_Field.text = "";

                openMenuLogic = StartCoroutine(ForgotPasswordLogic());

                // Closing the forgot-password panel returns to the log-in panel rather than the
                // welcome panel.
                Show_Close_Button(() => { Open_Panel(state.login); });
                break;

            case state.manageAccount:

                AnimatePanel(1200, 400);

                LeanTween.cancel(managePanel);
                managePanel.SetActive(true);
                managePanel.GetComponent<CanvasGroup>().alpha = 0;
                LeanTween.delayedCall(0.25f, () => { LeanTween.alphaCanvas(managePanel.GetComponent<CanvasGroup>(), 1, 0.25f).setEaseOutExpo(); });

                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "ACCOUNT_MANAGEMENT_TITLE", title.GetComponent<TextMeshProUGUI>(), true); });
                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "UPDATE_ACCOUNT_TOOLTIP", tooltip.GetComponent<TextMeshProUGUI>(), true); });

                // Shows the username and the email in the form returned by the call made in
                // Get_User.
                account_name_string.GetComponent<TextMeshProUGUI>().text = username + "\n" + email;

                Show_Close_Button(() => { Open_Panel(state.welcome); });
                break;

            case state.updateEmail:

                AnimatePanel(1200, 550);

                LeanTween.cancel(UpdateEmailPanel);
                UpdateEmailPanel.SetActive(true);
                UpdateEmailPanel.GetComponent<CanvasGroup>().alpha = 0;
                LeanTween.delayedCall(0.25f, () => { LeanTween.alphaCanvas(UpdateEmailPanel.GetComponent<CanvasGroup>(), 1, 0.25f).setEaseOutExpo(); });

                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "UPDATE_EMAIL_ADDRESS_TITLE", title.GetComponent<TextMeshProUGUI>(), true); });
                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "UPDATE_ACCOUNT_TOOLTIP", tooltip.GetComponent<TextMeshProUGUI>(), true); });


                updateEmail_Field.text = "";
                updateEmail_Verify_Field.text = "";
                updateEmail_Password_Field.text = "";
                updateEmail_Error_Text.GetComponent<CanvasGroup>().alpha = 0;

                openMenuLogic = StartCoroutine(UpdateEmailLogic());

                // Both update panels close back to the management panel.
                Show_Close_Button(() => { Open_Panel(state.manageAccount); });
                break;

            case state.updatePassword:

                AnimatePanel(1200, 550);

                LeanTween.cancel(UpdatePasswordPanel);
                UpdatePasswordPanel.SetActive(true);
                UpdatePasswordPanel.GetComponent<CanvasGroup>().alpha = 0;
                LeanTween.delayedCall(0.25f, () => { LeanTween.alphaCanvas(UpdatePasswordPanel.GetComponent<CanvasGroup>(), 1, 0.25f).setEaseOutExpo(); });

                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "UPDATE_PASSWORD_TITLE", title.GetComponent<TextMeshProUGUI>(), true); });
                LeanTween.delayedCall(0.25f, () => { textData.Get_String("MenuTextTable", "UPDATE_ACCOUNT_TOOLTIP", tooltip.GetComponent<TextMeshProUGUI>(), true); });


                updatePassword_Field.text = "";
                updatePassword_Verify_Field.text = "";
                updatePassword_Old_Field.text = "";
                updatePassword_Eror_Text.GetComponent<CanvasGroup>().alpha = 0;

                openMenuLogic = StartCoroutine(UpdatePasswordLogic());

                Show_Close_Button(() => { Open_Panel(state.manageAccount); });
                break;
        }
    }

    /// <summary>
    /// Fades the shared panel to full alpha, then after 0.2 s tweens its size to x by y over 0.25
    /// s, so the resize begins while the old panel is still fading out. For example,
    /// AnimatePanel(1200, 310) gives the forgot-password layout. Interactivity returns at 0.5 s,
    /// after both the resize (ending at 0.45 s) and the new panel's fade-in (0.25 s to 0.5 s) have
    /// finished.
    /// </summary>
    public void AnimatePanel(int x, int y)
    {
        LeanTween.cancel(accountPanel);
        LeanTween.alphaCanvas(accountPanel.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.delayedCall(0.2f, () => { LeanTween.size(accountPanel.GetComponent<RectTransform>(), new Vector2(x, y), 0.25f).setEaseOutExpo(); });

        LeanTween.delayedCall(accountPanel, 0.5f, () => { accountPanel.GetComponent<CanvasGroup>().interactable = true; });
    }

    /// <summary>
    /// Int overload for button events wired in the Inspector, which cannot pass this enum. The int
    /// is cast by declaration order, so 4 opens forgotPassword and 7 opens updatePassword. A value
    /// outside 0 to 7 matches no case: every panel fades out, none opens, and the shared panel
    /// stays non-interactable.
    /// </summary>
    public void Open_Panel(int openState)
    {
        Open_Panel((state)openState);
    }
    #endregion

    

    /// <summary>
    /// Id of the most recent colour-fade tween started by SetPanelColour.
    /// </summary>
    int panelTween = -1;
    /// <summary>
    /// Colours the account panel for a skin. With fade, it tweens a value from 0 to 1 over 0.5 s,
    /// and AnimateGodSkin or AnimateDevilSkin lerps between the two colours; without fade, the
    /// colour is set at once. The god skin ends on the first parsed colour and the devil skin on
    /// the second. godState element 0 is written at the end of the call, before any fade has
    /// finished.
    /// </summary>
    public void SetPanelColour(bool isGod, bool fade)
    {
        Color lightSkinCol2;
        Color darkSkinCol2;

        // Both colours are parsed from hex strings on every call; the two animate methods parse
        // the same pair again on every tween step.
        ColorUtility.TryParseHtmlString("#230000", out lightSkinCol2);
        ColorUtility.TryParseHtmlString("#301D36", out darkSkinCol2);

        if (fade)
        {
            if (isGod)
            {
                panelTween = LeanTween.value(accountPanel, AnimateGodSkin, 0, 1, 0.5f).setEaseOutExpo().id;

            }
            else
            {
                panelTween = LeanTween.value(accountPanel, AnimateDevilSkin, 0, 1, 0.5f).setEaseOutExpo().id;

            }
        }
        else
        {
            if (isGod)
            {
                accountPanel.GetComponent<Image>().color = lightSkinCol2;
            }
            else
            {
                accountPanel.GetComponent<Image>().color = darkSkinCol2;
            }
        }
        godState.value[0] = isGod;
    }

    /// <summary>
    /// Tween step for a fade to the devil skin: as value runs from 0 to 1, the colour moves from
    /// the first parsed colour to the second, reaching the midpoint at 0.5.
    /// </summary>
    void AnimateDevilSkin(float value)
    {
        Color lightSkinCol2;
        Color darkSkinCol2;

        ColorUtility.TryParseHtmlString("#230000", out lightSkinCol2);
        ColorUtility.TryParseHtmlString("#301D36", out darkSkinCol2);

        accountPanel.GetComponent<Image>().color = Color.Lerp(lightSkinCol2, darkSkinCol2, value);
    }

    /// <summary>
    /// Mirror of AnimateDevilSkin: as value runs from 0 to 1, the colour moves from the second
    /// parsed colour back to the first.
    /// </summary>
    void AnimateGodSkin(float value)
    {
        Color lightSkinCol2;
        Color darkSkinCol2;

        ColorUtility.TryParseHtmlString("#230000", out lightSkinCol2);
        ColorUtility.TryParseHtmlString("#301D36", out darkSkinCol2);

        accountPanel.GetComponent<Image>().color = Color.Lerp(darkSkinCol2, lightSkinCol2, value);
    }

    #region CLOSE_MENU_METHODS

    //Shows the close button and links its action
    public void Show_Close_Button(UnityAction action)
    {

        // Clears earlier runtime listeners so a click runs only the newest action;
        // RemoveAllListeners leaves listeners set in the Inspector in place.
        CloseButton.GetComponent<Button>().onClick.RemoveAllListeners();
        // Re-enabled here because Hide_Close_Button turns the button off.
        CloseButton.GetComponent<Button>().interactable = true;
        CloseButton.GetComponent<Button>().onClick.AddListener(action);

        LeanTween.cancel(CloseButton);
        LeanTween.alphaCanvas(CloseButton.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
    }

    /// <summary>
    /// Fades the button back in without touching its listeners or its interactable flag, so it runs
    /// whatever action was linked last.
    /// </summary>
    public void Show_Close_Button()
    {
        LeanTween.cancel(CloseButton);
        LeanTween.alphaCanvas(CloseButton.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
    }

    //Hides the close button
    public void Hide_Close_Button()
    {
        // Unlinking and disabling the button first means a click during the 0.5 s fade-out runs no
        // action.
        CloseButton.GetComponent<Button>().onClick.RemoveAllListeners();
        CloseButton.GetComponent<Button>().interactable = false;
        LeanTween.cancel(CloseButton);
        LeanTween.alphaCanvas(CloseButton.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
    }

    //Hides the entire panel and cause to cancle all logic
    public void Hide_Panel()
    {
        // Hides only the shared account panel and leaves the canvas alive, so a later callback can
        // call Open_Menu or Open_Panel on it again; the loading-canvas flows rely on this.
        LeanTween.cancel(accountPanel);
        LeanTween.alphaCanvas(accountPanel.GetComponent<CanvasGroup>(), 0, 0.25f).setEaseOutExpo();
        accountPanel.GetComponent<CanvasGroup>().interactable = false;

        Hide_Close_Button();

        if (openMenuLogic != null)
        {
            StopCoroutine(openMenuLogic);
        }
    }

    //This method exit entire panel. Makes the game go back to normalish and destroys all non pernament instance of this object
    public void Exit_Panel()
    {
        print("Exit panel called");
        // The whole canvas fades out over 0.5 s and is destroyed by a delayed call at the same
        // moment; OnDestroy then disposes the timer and drops the username listener.
        LeanTween.cancel(this.gameObject);
        LeanTween.alphaCanvas(this.gameObject.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        this.gameObject.GetComponent<CanvasGroup>().interactable = false;
        if (openMenuLogic != null)
        {
            StopCoroutine(openMenuLogic);
        }

        LeanTween.delayedCall(0.5f, () => { UnityEngine.Object.Destroy(this.gameObject); });
    }
    #endregion

    #region SIGNUP_1
    /// <summary>
    /// Runs once per frame until it is stopped from outside, because run is never set to false.
    /// Each pass recomputes valid from scratch and sets the continue button to match.
    /// </summary>
    IEnumerator SignUp1Logic()
    {
        bool run = true;

        while (run)
        {
            bool valid = true;

            //LEVEL 0 VALIDATION

            //Checks for empty fields. 
            if (signUP_Email_Field.text == "")
            {
                valid = false;
            }

            if (signUP_Password_Field.text == "")
            {
                valid = false;
            }

            if (signUP_Email_Field_Confirm.text == "")
            {
                valid = false;
            }

            if (signUP_Password_Field_Confirm.text == "")
            {
                valid = false;
            }

            if (signUP_Privacy_Toggle.isOn == false)
            {
                valid = false;
            }

            //LEVEL 1 VALIDATION

            /*Checks if fields match each other and reads off appropriate errors
             */
            if (signUP_Email_Field.text != "" && signUP_Email_Field_Confirm.text != "")
            {
                if (!signUP_Email_Field.text.Equals(signUP_Email_Field_Confirm.text))
                {
                    valid = false;
                    signUP_Error_Text.GetComponent<CanvasGroup>().alpha = 1;
                    textData.Get_String("MenuTextTable", "EMAIL_CONFIRM_ERROR", signUP_Error_Text.GetComponent<TextMeshProUGUI>(), false);
                }
                else if (!signUP_Email_Field.text.Contains("@") || !signUP_Email_Field.text.Contains("."))
                {
                    valid = false;
                    signUP_Error_Text.GetComponent<CanvasGroup>().alpha = 1;
                    textData.Get_String("MenuTextTable", "EMAIL_ERROR", signUP_Error_Text.GetComponent<TextMeshProUGUI>(), false);
                }
                else
                {
                    signUP_Error_Text.GetComponent<CanvasGroup>().alpha = 0;
                }
            }

            // Passwords must match and contain at least one digit and one uppercase letter: Abc1
            // passes, abc1 fails for lack of an uppercase letter. Length is not checked.
            if (signUP_Password_Field.text != "" && signUP_Password_Field_Confirm.text != "")
            {
                if (!signUP_Password_Field.text.Equals(signUP_Password_Field_Confirm.text))
                {
                    valid = false;
                    signUP_Error_Text.GetComponent<CanvasGroup>().alpha = 1;
                    textData.Get_String("MenuTextTable", "PASSWORD_CONFIRM_ERROR", signUP_Error_Text.GetComponent<TextMeshProUGUI>(), false);
                }
                else if (!signUP_Password_Field.text.Any(char.IsDigit) || !signUP_Password_Field.text.Any(char.IsUpper))
                {
                    valid = false;
                    signUP_Error_Text.GetComponent<CanvasGroup>().alpha = 1;
                    textData.Get_String("MenuTextTable", "PASSWORD_ERROR", signUP_Error_Text.GetComponent<TextMeshProUGUI>(), false);
                }
                else
                {
                    signUP_Error_Text.GetComponent<CanvasGroup>().alpha = 0;
                }
            }

            if (valid)
            {

                signUP_Continue_Button.GetComponent<Button>().interactable = true;
                signUP_Continue_Button.GetComponent<CanvasGroup>().alpha = 1;
                // The InterfaceSFXControl Inactive flag is kept in step with the button's
                // interactable state.
                signUP_Continue_Button.GetComponent<InterfaceSFXControl>().Inactive = false;
            }
            else
            {

                signUP_Continue_Button.GetComponent<Button>().interactable = false;
                signUP_Continue_Button.GetComponent<CanvasGroup>().alpha = 0.5f;
                signUP_Continue_Button.GetComponent<InterfaceSFXControl>().Inactive = true;

            }

            // yield return null resumes on the next frame, so the checks follow typing within one
            // frame.
            yield return null;

        }
        yield break;
    }

    public void ProgressSignUP()
    {
        email = signUP_Email_Field.text.ToLower();
        tempPassword = signUP_Password_Field.text;
        acceptsEmails = signUP_Email_Toggle.isOn;
        aggressToPolicy = signUP_Privacy_Toggle.isOn;

        Open_Panel(state.signUp2);
    }
    #endregion

    #region SIGNUP_2
    /// <summary>
    /// Sets up step two once, then loops every frame, enabling continue only while usernameGood is
    /// true.
    /// </summary>
    IEnumerator SignUp2Logic()
    {
        bool run = true;

        // Cleared on entry so a result from an earlier visit cannot enable the button before the
        // name is checked again.
        usernameGood = false;

        SignUP2_SelectSkin(UIskin);

        // Applies the current skin's colour at once, without a fade.
        SetPanelColour(UIskin, false);

        // Slot 0 is preselected, so profile and profilePic hold Profile_1_10 until another slot is
        // picked.
        SignUp2_SelectProfile(0);

        while (run)
        {
            bool valid = true;

            //LEVEL 0 VALIDATION

            //Checks that the username was accepted. 

            if (!usernameGood)
            {
                valid = false;
            }
            else
            {
                signUP_Error_Text.GetComponent<CanvasGroup>().alpha = 0;
            }


            if (valid)
            {

                signUP2_Continue_Button.GetComponent<Button>().interactable = true;
                signUP2_Continue_Button.GetComponent<CanvasGroup>().alpha = 1;
                signUP2_Continue_Button.GetComponent<InterfaceSFXControl>().Inactive = false;

            }
            else
            {

                signUP2_Continue_Button.GetComponent<Button>().interactable = false;
                signUP2_Continue_Button.GetComponent<CanvasGroup>().alpha = 0.5f;
                signUP2_Continue_Button.GetComponent<InterfaceSFXControl>().Inactive = true;

            }

            yield return null;

        }
        yield break;
    }

    //Simple function to resent and start checking the validity of the username
    public void Validate_Username(string unused)
    {
        // Stop followed by Start resets the one-second countdown, so a burst of keystrokes
        // produces one lookup, one second after the last keystroke.
        usernameLookupDelay.Stop();
        usernameLookupDelay.Start();

        // Clears acceptance and shows the checking message at once, which disables continue until
        // the reply arrives.
        usernameGood = false;
        signUP2_Error_Text.GetComponent<CanvasGroup>().alpha = 1;
        textData.Get_String("MenuTextTable", "SIGNUP_USERNAME_CHECKING", signUP2_Error_Text.GetComponent<TextMeshProUGUI>(), false);
    }

    /// <summary>
    /// Timer callback, running on a worker thread; the lookup itself runs on the main thread.
    /// Stopping the timer makes the lookup fire once per pause, not every second.
    /// </summary>
    public void Check_Username_Availability(System.Object source, ElapsedEventArgs e)
    {

        usernameLookupDelay.Stop();
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            // The field is read when the lookup runs, not when the key was pressed, so the name
            // sent is the latest text; the same value is kept in username.
            username = signUP2_Username_Field.text;
            packetMaker.makePacket(PacketType.CheckUsername, username);
        });
    }

    // The canvas is gone: no lookup fires and no reply reaches it.
    private void OnDestroy()
    {
        usernameLookupDelay.Dispose();
        EventManager.StopListening("usernameCheckPacket", Check_Username_Availability_Callback);
    }

    //Callback for when the server returns with the username's availability
    public void Check_Username_Availability_Callback(System.Object o)
    {
        // An empty reply string means the name is free. Any other reply is used as the
        // MenuTextTable key of the message shown.
        string status = o.ToString();
        if (status == "")
        {
            usernameGood = true;
            signUP2_Error_Text.GetComponent<CanvasGroup>().alpha = 0;
        }
        else
        {
            usernameGood = false;
            signUP2_Error_Text.GetComponent<CanvasGroup>().alpha = 1;
            textData.Get_String("MenuTextTable", status, signUP2_Error_Text.GetComponent<TextMeshProUGUI>(), false);
        }
    }

    #region SKIN_SELECTOR

    /// <summary>
    /// While true, SignUP2_SelectSkin ignores further clicks; it is cleared by the delayed call
    /// whose id is kept below.
    /// </summary>
    bool skinSelectDelay = false;
    int skinSelectDelayTween = -1;

    public void SignUP2_SetGodSkin()
    {
        SignUP2_SelectSkin(true);
    }

    public void SignUP2_SetDevilSkin()
    {
        SignUP2_SelectSkin(false);
    }
    /// <summary>
    /// Ignores a request for the skin already shown, or one made within 0.51 s of the last switch,
    /// which is just past the 0.5 s colour fade, so fades never overlap. For example, if god and
    /// then devil are clicked 0.3 s apart, the skin switches once and the second click is dropped.
    /// </summary>
    public void SignUP2_SelectSkin(bool god)
    {

        if(UIskin == god || skinSelectDelay)
        {
            return;
        }

        // A pending unlock from an earlier switch is cancelled before a new one is scheduled.
        if (skinSelectDelayTween != -1) LeanTween.cancel(skinSelectDelayTween);
        skinSelectDelay = true;

        skinSelectDelayTween = LeanTween.delayedCall(0.51f, () =>
        {
            skinSelectDelay = false;
        }).id;

        // UIskin changes before the fade starts, so godState and later reads see the new skin at
        // once.
        UIskin = god;

        SetPanelColour(UIskin, true);

        Color lightSkinCol1;
        ColorUtility.TryParseHtmlString("#E3C068", out lightSkinCol1);

        // The selected skin's button gets the parsed highlight colour with black text, and the
        // other button turns black with white text.
        if (god)
        {
            signUP2_MukakiSkin_Button.GetComponent<Image>().color = Color.black;
            signUP2_MukakiSkin_Button.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;

            signUP2_MakariSkin_Button.GetComponent<Image>().color = lightSkinCol1;
            signUP2_MakariSkin_Button.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;


            // The six slots, children 0 to 5, get new art. The key is built by string
            // concatenation, so for i = 0 it is Profile_1_ plus 1 plus 0, giving Profile_1_10; i =
            // 5 gives Profile_1_60.
            for (int i = 0; i <= 5; i++)
            {
                SwapProfile(signUP2_ProfileParent.transform.GetChild(i).GetChild(0).GetChild(0).gameObject, "Profile_1_" + (i+ 1) + 0);
            }
        }
        else
        {
            signUP2_MukakiSkin_Button.GetComponent<Image>().color = lightSkinCol1;
            signUP2_MukakiSkin_Button.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;

            signUP2_MakariSkin_Button.GetComponent<Image>().color = Color.black;
            signUP2_MakariSkin_Button.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;


            for (int i = 0; i <= 5; i++)
            {
                SwapProfile(signUP2_ProfileParent.transform.GetChild(i).GetChild(0).GetChild(0).gameObject, "Profile_2_" + (i+1) + 0);
            }
        }
        

    }

    /// <summary>
    /// Maps slot 0 to 5 onto Profile_1_10 to Profile_1_60, shows only that slot's highlight (child
    /// 1), and stores the key in profilePic. An index outside 0 to 5 keeps the previous key and
    /// hides every highlight, since no slot matches.
    /// </summary>
    public void SignUp2_SelectProfile(int index)
    {
        switch (index)
        {
            case 0:
                profile = "Profile_1_10";
                break;
            case 1:
                profile = "Profile_1_20";
                break;
            case 2:
                profile = "Profile_1_30";
                break;
            case 3:
                profile = "Profile_1_40";
                break;
            case 4:
                profile = "Profile_1_50";
                break;
            case 5:
                profile = "Profile_1_60";
                break;
        }


        for (int i  = 0; i <= 5; i++)
        {
            if(i == index)
            {
                signUP2_ProfileParent.transform.GetChild(index).GetChild(1).GetComponent<CanvasGroup>().alpha = 1;
            }
            else
            {
                signUP2_ProfileParent.transform.GetChild(i).GetChild(1).GetComponent<CanvasGroup>().alpha = 0;
            }
        }

        profilePic.value = profile;
    }
    #endregion
    /// <summary>
    /// Cross-fades an avatar. A copy of the image is parented inside it, starts at alpha 0 and 130%
    /// scale, fades in and shrinks to 1 over 0.5 s, and is destroyed when its fade ends. The
    /// original gets the same sprite after 0.25 s, so when the copy disappears the image underneath
    /// already shows the new art.
    /// </summary>
    public void SwapProfile(GameObject image, string sprite)
    {
        GameObject newImage = UnityEngine.Object.Instantiate(image);
        newImage.transform.SetParent(image.transform, false);

        newImage.GetComponent<CanvasGroup>().alpha = 0;
        LeanTween.alphaCanvas(newImage.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo().setDestroyOnComplete(true);

        newImage.GetComponent<RectTransform>().localScale = new Vector3(1.3f, 1.3f, 1);
        LeanTween.scale(newImage.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();


        // The two images load through separate Get_Graphic calls, and each shows its sprite
        // whenever its own task completes.
        UpdateImageAsync(Resource_Master.Get_Graphic(sprite), newImage.GetComponent<Image>());

        LeanTween.delayedCall(image, 0.25f, () => { UpdateImageAsync(Resource_Master.Get_Graphic(sprite), image.GetComponent<Image>()); });
    }

    /// <summary>
    /// Hides the panel, writes the chosen skin to the player save, keeps the final username from
    /// the field, and shows a loading canvas in overlay-bar mode.
    /// </summary>
    public void ProcessSignUP2()
    {
        Hide_Panel();

        playerSave.lightSkin = UIskin;
        username = signUP2_Username_Field.text;

        GameObject loadingCan = UnityEngine.Object.Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
        loadingCan.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.overlayBar);
    }

    #endregion

    #region Login
    /// <summary>
    /// Same per-frame pattern as sign-up. Both fields must be non-empty, and once both are filled
    /// the email must contain an @ and a dot; the error is shown only in that last case.
    /// </summary>
    IEnumerator LoginLogic()
    {
        bool run = true;

        while (run)
        {
            bool valid = true;

            //LEVEL 0 VALIDATION

            //Checks for empty fields. 
            if (logIN_Email_Field.text == "")
            {
                valid = false;
            }

            //LEVEL 1 VALIDATION

            /*Checks if fields match each other and reads off appropriate errors
             */
            if (logIN_Email_Field.text != "" && logIN_Password_Field.text != "")
            {
                if (!logIN_Email_Field.text.Contains("@") || !logIN_Email_Field.text.Contains("."))
                {
                    valid = false;
                    logIn_Error_Text.GetComponent<CanvasGroup>().alpha = 1;
                    textData.Get_String("MenuTextTable", "EMAIL_ERROR", logIn_Error_Text.GetComponent<TextMeshProUGUI>(), false);

                }
                else
                {
                    logIn_Error_Text.GetComponent<CanvasGroup>().alpha = 0;
                }
            }

            if (logIN_Password_Field.text == "")
            {
                valid = false;
            }


            if (valid)
            {
                logIn_Button.GetComponent<Button>().interactable = true;
                logIn_Button.GetComponent<CanvasGroup>().alpha = 1;
                logIn_Button.GetComponent<InterfaceSFXControl>().Inactive = false;

            }
            else
            {
                logIn_Button.GetComponent<Button>().interactable = false;
                logIn_Button.GetComponent<CanvasGroup>().alpha = 0.5f;
                logIn_Button.GetComponent<InterfaceSFXControl>().Inactive = true;

            }

            yield return null;

        }
        yield break;
    }

    /// <summary>
    /// Hides the panel behind a loading canvas; when that canvas raises loadEvent, the log-in panel
    /// opens again on this canvas.
    /// </summary>
    public void ProcessLogin()
    {
        Hide_Panel();

        GameObject loadingCan = UnityEngine.Object.Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
        loadingCan.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.overlayBar);

        loadingCan.GetComponent<LoadingCanvasComponent>().loadEvent.AddListener(() => { Open_Panel(state.login); });
    }
    #endregion

    #region Logout Methods

    /// <summary>
    /// Tells the server first, then clears the player and story saves and raises Logout for other
    /// listeners. Outside the Boot scene it sets MainMenuPanel to -1 and loads build index 0; in
    /// Boot it reopens the welcome panel, whose Get_User call reads the save after ClearSave.
    /// </summary>
    public void Logout()
    {

        packetMaker.makePacket(PacketType.Logout, "");
        playerSave.ClearSave();
        StorySave.ClearData();
        EventManager.TriggerEvent("Logout");

        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Boot")
        {
            System_Scriptable_Data_Library.instance.Get_Int("MainMenuPanel").value = -1;
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        }
        else
        {
            Open_Menu(state.welcome);
        }
        
        

    }
    #endregion

    #region Update Email

    public void UpdateEmail()
    {
        packetMaker.makePacket(PacketType.UpdateEmail, System.Uri.EscapeDataString(updateEmail_Password_Field.text) + "&" + System.Uri.EscapeDataString(updateEmail_Field.text));
        loadingCanvas = UnityEngine.Object.Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas").GetComponent<LoadingCanvasComponent>());
        loadingCanvas.Start_Loading(LoadingCanvasComponent.state.overlayBar);

        // The reply arrives as the EmailCallback event and is handled by UpdateEmailCallback.
        EventManager.StartListening("EmailCallback", UpdateEmailCallback);
    }

    /// <summary>
    /// An empty reply means success: notification 26 is shown, and dismissing it raises
    /// FinishLoading and reopens the menu at the management panel. Any other reply shows
    /// notification 41 and reopens the update-email panel. loadingCanvas must already have been set
    /// by UpdateEmail.
    /// </summary>
    public void UpdateEmailCallback(System.Object o) {

        loadingCanvas.Finish_Loading();

        if (o.ToString() == "") {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(26, NotificationMaster.NotificationType.notice, -1, () => { EventManager.TriggerEvent("FinishLoading"); Open_Menu(state.manageAccount); }, null));
            
        }
        else
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(41, NotificationMaster.NotificationType.notice, -1, () => { EventManager.TriggerEvent("FinishLoading"); Open_Menu(state.updateEmail); }, null));
            
        }
    }

    #endregion

    #region Update Password

    public void UpdatePassword()
    {
        // Same encoding as UpdateEmail: old password and new password, each escaped and joined by
        // &.
        packetMaker.makePacket(PacketType.UpdatePassword, System.Uri.EscapeDataString(updatePassword_Old_Field.text) + "&" + System.Uri.EscapeDataString(updatePassword_Field.text));
        loadingCanvas = UnityEngine.Object.Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas").GetComponent<LoadingCanvasComponent>());
        loadingCanvas.Start_Loading(LoadingCanvasComponent.state.overlayBar);

        EventManager.StartListening("PasswordCallback", UpdatePasswordCallback);
    }

    /// <summary>
    /// An empty reply means success and shows notification 28, returning to the management panel;
    /// any other reply shows notification 41 and reopens the update-password panel. Both paths
    /// raise FinishLoading when dismissed.
    /// </summary>
    public void UpdatePasswordCallback(System.Object o)
    {
        loadingCanvas.Finish_Loading();

        if (o.ToString() == "")
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(28, NotificationMaster.NotificationType.notice, -1, () => { EventManager.TriggerEvent("FinishLoading"); Open_Menu(state.manageAccount); }, null));
            
        }
        else
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(41, NotificationMaster.NotificationType.notice, -1, () => { EventManager.TriggerEvent("FinishLoading"); Open_Menu(state.updatePassword); }, null));

        }
    }

    #endregion
    #region Forgot_password

    //Identation is superflous for forgetPassword logic. 
    public IEnumerator ForgotPasswordLogic()
    {
        // Only checks that the email field is non-empty; unlike the other panels, no format test
        // is made.
        bool run = true;

        while (run)
        {
            bool valid = true;

            //LEVEL 0 VALIDATION

            //Checks for empty fields. 
            if (forgot_Email_Field.text == "")
            {
                valid = false;
            }


            if (valid)
            {
                forgot_Email_Button.GetComponent<Button>().interactable = true;
                forgot_Email_Button.GetComponent<CanvasGroup>().alpha = 1;
                forgot_Email_Button.GetComponent<InterfaceSFXControl>().Inactive = false;

            }
            else
            {
                forgot_Email_Button.GetComponent<Button>().interactable = false;
                forgot_Email_Button.GetComponent<CanvasGroup>().alpha = 0.5f;
                forgot_Email_Button.GetComponent<InterfaceSFXControl>().Inactive = true;

            }

            yield return null;

        }
        yield break;
    }

    /// <summary>
    /// StartCoroutine runs SendForgotPasswordRequest up to its first yield at once, so the form is
    /// built from the field's text during this call.
    /// </summary>
    public void ProcessForgotPassword()
    {
        Hide_Panel();

        GameObject loadingCan = UnityEngine.Object.Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
        loadingCan.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.overlayBar);

        StartCoroutine(SendForgotPasswordRequest());
    }

    IEnumerator SendForgotPasswordRequest()
    {
        // Form-encoded POST to passwordResetUrl with a single email field.
        WWWForm sendJson = new WWWForm();
        sendJson.AddField("email", forgot_Email_Field.text);

        using (UnityWebRequest webRequest = UnityWebRequest.Post(passwordResetUrl, sendJson))
        {
            yield return webRequest.SendWebRequest();
            // FinishLoading is raised 2 s after the request ends, whatever its result.
            LeanTween.delayedCall(2, () => { EventManager.TriggerEvent("FinishLoading"); });
            // Any result other than Success is logged and shows notification 31; success shows
            // notification 30. Both reopen the forgot-password panel when dismissed, and the using
            // block disposes the request afterwards.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error while sending email confirmation: " + webRequest.error);

                NotificationMaster.instance.NewNotification(new NotificationMaster.notification(31, NotificationMaster.NotificationType.notice, -1, () => { Open_Menu(state.forgotPassword); }, null));
            }
            else
            {
                NotificationMaster.instance.NewNotification(new NotificationMaster.notification(30, NotificationMaster.NotificationType.notice, -1, () => { Open_Menu(state.forgotPassword); }, null));
            }
        }
    }


    #endregion
    #region UpdateEmail
    public IEnumerator UpdateEmailLogic()
    {
        bool run = true;

        while (run)
        {
            bool valid = true;

            //LEVEL 0 VALIDATION

            //Checks for empty fields. 
            if (updateEmail_Field.text == "")
            {
                valid = false;
            }

            if (updateEmail_Verify_Field.text == "")
            {
                valid = false;
            }


            //LEVEL 1 VALIDATION

            /*Checks if fields match each other and reads off appropriate errors
             */
            if (updateEmail_Verify_Field.text != "" && updateEmail_Field.text != "")
            {
                if (!updateEmail_Field.text.Contains("@") || !updateEmail_Field.text.Contains("."))
                {
                    valid = false;
                    updateEmail_Error_Text.GetComponent<CanvasGroup>().alpha = 1;
                    textData.Get_String("MenuTextTable", "EMAIL_ERROR", updateEmail_Error_Text.GetComponent<TextMeshProUGUI>(), false);

                }
                else if (!updateEmail_Field.text.Equals(updateEmail_Verify_Field.text))
                {
                    valid = false;
                    updateEmail_Error_Text.GetComponent<CanvasGroup>().alpha = 1;
                    textData.Get_String("MenuTextTable", "UPDATE_EMAIL_ERROR", updateEmail_Error_Text.GetComponent<TextMeshProUGUI>(), false);
                }
                else
                {
                    updateEmail_Error_Text.GetComponent<CanvasGroup>().alpha = 0;
                }
            }

            if (valid)
            {
                updateEmail_Continue_Button.GetComponent<Button>().interactable = true;
                updateEmail_Continue_Button.GetComponent<CanvasGroup>().alpha = 1;

            }
            else
            {
                updateEmail_Continue_Button.GetComponent<Button>().interactable = false;
                updateEmail_Continue_Button.GetComponent<CanvasGroup>().alpha = 0.5f;

            }

            yield return null;

        }
        yield break;
    }

    /// <summary>
    /// UpdateEmail sends the packet, subscribes to the reply and stores its own loading canvas in
    /// loadingCanvas, which the reply callback finishes; the loading canvas created here is a
    /// separate instance.
    /// </summary>
    public void ProcessUpdateEmail()
    {
        Hide_Panel();

        UpdateEmail();

        GameObject loadingCan = UnityEngine.Object.Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
        loadingCan.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.overlayBar);
    }

    #endregion

    #region UpdatePassword
    /// <summary>
    /// Requires a digit and an uppercase letter before comparing the two fields: pass1 shows
    /// PASSWORD_ERROR, and Pass1 against Pass2 shows UPDATE_PASSWORD_ERROR.
    /// </summary>
    IEnumerator UpdatePasswordLogic()
    {
        bool run = true;

        while (run)
        {
            bool valid = true;

            //LEVEL 0 VALIDATION

            //Checks for empty fields. 
            if (updatePassword_Field.text == "")
            {
                valid = false;
            }

            if (updatePassword_Verify_Field.text == "")
            {
                valid = false;
            }

            //LEVEL 1 VALIDATION

            /*Checks if fields match each other and reads off appropriate errors
             */
            if (updatePassword_Verify_Field.text != "" && updatePassword_Field.text != "")
            {
                if (!updatePassword_Field.text.Any(char.IsDigit) || !updatePassword_Field.text.Any(char.IsUpper))
                {
                    valid = false;
                    updatePassword_Eror_Text.GetComponent<CanvasGroup>().alpha = 1;
                    textData.Get_String("MenuTextTable", "PASSWORD_ERROR", updatePassword_Eror_Text.GetComponent<TextMeshProUGUI>(), false);
                }
                else if (!updatePassword_Field.text.Equals(updatePassword_Verify_Field.text))
                {
                    valid = false;
                    updatePassword_Eror_Text.GetComponent<CanvasGroup>().alpha = 1;
                    textData.Get_String("MenuTextTable", "UPDATE_PASSWORD_ERROR", updatePassword_Eror_Text.GetComponent<TextMeshProUGUI>(), false);
                }
                else
                {
                    updatePassword_Eror_Text.GetComponent<CanvasGroup>().alpha = 0;
                }
            }


            if (valid)
            {
                updatePassword_Continue_Button.GetComponent<Button>().interactable = true;
                updatePassword_Continue_Button.GetComponent<CanvasGroup>().alpha = 1;

            }
            else
            {
                updatePassword_Continue_Button.GetComponent<Button>().interactable = false;
                updatePassword_Continue_Button.GetComponent<CanvasGroup>().alpha = 0.5f;

            }

            yield return null;

        }
        yield break;
    }

    /// <summary>
    /// Same order as ProcessUpdateEmail: hide the panel, send through UpdatePassword, then show a
    /// further loading canvas.
    /// </summary>
    public void ProcessUpdatePassword()
    {
        Hide_Panel();

        UpdatePassword();

        GameObject loadingCan = UnityEngine.Object.Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
        loadingCan.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.overlayBar);
    }
    #endregion

    /// <summary>
    /// Loads the text-display prefab asynchronously and opens it on the TermsOfUse agreement; as
    /// the method is async void, the caller does not wait for it.
    /// </summary>
    public async void DisplayTOS()
    {
        GameObject TextDisplay = await Resource_Master.Get_GameObject("UI_Text_Display");
        Instantiate(TextDisplay).GetComponent<UI_Text_Display>().Open_Menu(UI_Text_Display.display.agreements, "TermsOfUse");
    }

    /// <summary>
    /// Same as DisplayTOS, but opens the PrivacyPolicy agreement.
    /// </summary>
    public async void DisplayPricavyPolicy()
    {
        GameObject TextDisplay = await Resource_Master.Get_GameObject("UI_Text_Display");
        Instantiate(TextDisplay).GetComponent<UI_Text_Display>().Open_Menu(UI_Text_Display.display.agreements, "PrivacyPolicy");
    }

    public void Get_User()
    {
        username = playerSave.playerName.value;
        email = SpashScreenCanvas.ObfuscateEmail(playerSave.playerEmail.value);
        tempPassword = "";
        acceptsEmails = true;
        aggressToPolicy = true;
        UIskin = playerSave.lightSkin;
        profile = playerSave.playerIcon.value;
        loggedIn = playerSave.isLoggedIn;
    }

    /// <summary>
    /// An image with no sprite turns black while its sprite loads. Once the task completes, the
    /// sprite is set and the colour tweens from black to white over 0.1 s. The tween runs in either
    /// case, so an image that already had a sprite snaps to near black on the first step and fades
    /// back.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        if(img.sprite == null)
        {
            img.color = Color.black;
        }
        img.sprite = await task;

        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val)=> {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }
}
