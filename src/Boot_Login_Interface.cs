/*
 * Connects the account canvas UI to the login menu and client setup, and relays server replies
 * about sign-in and sign-up as EventManager events. Start subscribes HookupAccountCanvas to
 * AccountCanvasOpen. When that event fires, the canvas's buttons and input fields are handed to
 * menuInterface, which runs the sign-up and login actions. A loaded save raises ExitSplash and a
 * successful sign-up closes the canvas panel. The public callbacks either show a notification or
 * forward their reply object under a named event.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

public class Boot_Login_Interface : MonoBehaviour
{
    #region Variables

    [SerializeField] BoolList_Reference SignInStatus;
    [SerializeField] Login_Menu_Interface menuInterface;
    [SerializeField] Sydavik_ClientSetup_Interface clientSetupInterface;
    [SerializeField] PlayerSaveObj playerSave;

    #endregion
    void Start()
    {
        EventManager.StartListening("AccountCanvasOpen", HookupAccountCanvas);   
    }
    public void HookupLoadSceneCallback()
    {
        var me = clientSetupInterface;
        me.saveLoaded.AddListener(() => {
            EventManager.TriggerEvent("ExitSplash");
        });
    }
    /// <summary>
    /// Listeners added here are never removed, so each raising of AccountCanvasOpen adds another
    /// set to the buttons and events.
    /// </summary>
    void HookupAccountCanvas()
    {
        //grab canvas
        var accountCanvas = UI_Account_Canvas.instance;
        //signup button
        var signupButton = accountCanvas.signUP2_Continue_Button.GetComponent<Button>();
        signupButton.onClick.AddListener(() =>
        {
            // The skin is assigned again at click time, so the value read from the canvas is
            // current when SignUpWrapper runs.
            menuInterface.godSkin = accountCanvas.UIskin;
            menuInterface.SignUpWrapper();
        });
        var loginButton = accountCanvas.logIn_Button.GetComponent<Button>();
        loginButton.onClick.AddListener(() =>
        {
            menuInterface.loginWrapper();
        });
        menuInterface.acceptsEmails = accountCanvas.signUP_Email_Toggle;
        menuInterface.usernameSignUp = accountCanvas.signUP2_Username_Field;
        menuInterface.passwordSignUp = accountCanvas.signUP_Password_Field;
        menuInterface.emailSignUp = accountCanvas.signUP_Email_Field;
        // Lets menuInterface return the canvas to its first sign-up state without holding a
        // reference to the canvas.
        menuInterface.reopenMenu = () => {
            accountCanvas.Open_Menu(UI_Account_Canvas.state.signUp1);
        };
        menuInterface.emailField = accountCanvas.logIN_Email_Field;
        menuInterface.passwordField = accountCanvas.logIN_Password_Field;
        menuInterface.godSkin = accountCanvas.UIskin;
        var clientSetup = menuInterface.clientSetupInterface;
        // This listener goes on the client setup owned by menuInterface, not on this component's
        // clientSetupInterface field.
        clientSetup.signUpSuccessful.AddListener(accountCanvas.Exit_Panel);
        var me = clientSetupInterface;
        me.saveLoaded.AddListener(() => {
            EventManager.TriggerEvent("ExitSplash");
        });
    }

    public void WipeSaveStatus()
    {
        playerSave.playerName.value = "";
        playerSave.isLoggedIn = false;
    }

    #region SIGN_UP_CALLBACKS
    public void NotifyLoginError(object o)
    {
        // The match is exact and case-sensitive on the reply's text. Both branches pass an action
        // that raises FinishLoading and differ only in the first notification argument.
        if (o.ToString() == "Player already signed in")
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(40, NotificationMaster.NotificationType.notice, -1f, () => EventManager.TriggerEvent("FinishLoading"), null));
        else
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(32, NotificationMaster.NotificationType.notice, -1f, () => EventManager.TriggerEvent("FinishLoading"), null));
    }
    /// <summary>
    /// These callbacks forward the reply object unchanged, so listeners must cast it themselves.
    /// </summary>
    public void AcceptUsernameCheckCallback(object o)
    {
        EventManager.TriggerEvent("usernameCheckPacket", o);
    }    
    public void UpdateEmailCallback(object o)
    {
        EventManager.TriggerEvent("EmailCallback", o);
    }    
    public void UpdatePasswordCallback(object o)
    {
        EventManager.TriggerEvent("PasswordCallback", o);
    }
    #endregion
}
