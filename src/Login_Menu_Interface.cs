/*
 * Runs the login and sign-up menu: on Start it connects through the client setup interface and,
 * where the platform supports it, creates an Apple authentication manager that either checks the
 * stored Apple user id or tries a quick login. Button handlers pass field text to the client setup
 * interface for sign-in, token sign-in and sign-up, or start WaitThenInvoke_System countdowns.
 * Server replies come back through the callback methods, which split pipe-separated strings to set
 * caps, mode flags and the monthly reward, or to show duplicate-account notices. The Apple user id
 * is shared between these paths through one PlayerPrefs key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using AppleAuth;
using AppleAuth.Enums;
using AppleAuth.Extensions;
using AppleAuth.Interfaces;
using AppleAuth.Native;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class Login_Menu_Interface: MonoBehaviour
{
    public Sydavik_ClientSetup_Interface clientSetupInterface;
    /// <summary>
    /// Set in Start, so each newly started menu replaces the previous one here.
    /// </summary>
    public static Login_Menu_Interface lastInstantiatedInterface;

    [Header("Input Fields")]
    [HideInInspector]
    public TMP_InputField usernameField;
    [HideInInspector]
    public TMP_InputField emailField;
    [HideInInspector]
    public TMP_InputField passwordField;
    /// <summary>
    /// Read by SignUpWrapper, LoginWithSignupFields, SendEmailConfirmationCall and
    /// CheckEmailFormat, so all of them work on what the user typed in the sign-up form.
    /// </summary>
    [HideInInspector]
    public TMP_InputField usernameSignUp, emailSignUp, passwordSignUp;
    [HideInInspector]
    public UnityEngine.UI.Toggle acceptsEmails;
    /// <summary>
    /// Sent to the server as "1" when true and "0" when false in SignUpWrapper.
    /// </summary>
    [HideInInspector]
    public bool godSkin;

    [Header("Dynamic Texts")]
    public TMP_Text usernameWarning;
    [Header("Data")]
    [SerializeField] BoolList_Reference godState;
    [SerializeField] PlayerSaveObj playerSave;
    [SerializeField] String_Reference profilePic;
    [SerializeField] DevBuildNum devBuildNum;
    [SerializeField] Int_Reference dailyPointsCap;
    [SerializeField] Int_Reference monthlyPointsCap;
    [SerializeField] Int_Reference storyModeEnabled;
    [SerializeField] Int_Reference trialModeEnabled;
    [SerializeField] Reward_Calendar monthlyPointsReward;

    /// <summary>
    /// Each of these is started as a coroutine by a matching start...Process or
    /// startServerConnection method.
    /// </summary>
    public WaitThenInvoke_System loginAnimation, CheckUserNameAnimation, SignUpAnimation, ServerAnimation;
    public UI_Animation_System UIAnimationSystem;
    public GameObject loadIcon, connectionBG, connectionLogoRing;
    public GameObject darkGod, LightGod;

    public UnityEvent emailWarning, emailWarningOff, passwordWarningOff;
    public UnityEvent onFinishSignup;
    /// <summary>
    /// Passed as the action of the duplicate username and duplicate email notices in
    /// SignUpCallback.
    /// </summary>
    [HideInInspector]
    public UnityAction reopenMenu;

    /// <summary>
    /// Decides whether loginWrapper reads emailField or usernameField.
    /// </summary>
    [Tooltip("Login with email vs login with username")]
    [SerializeField] bool loginWithEmail;
    public string emailConfirmUrl = "http://studio.example/email_confirm.php";

    /// <summary>
    /// The sign-up reply is compared to these strings exactly, so any change must match the server
    /// text.
    /// </summary>
    const string DUP_USERNAME_ERR_MSG = "Duplicate username";
    const string DUP_EMAIL_ERR_MSG = "Duplicate email";
    /// <summary>
    /// Compared with the first field of the version reply in CheckVersionCallback.
    /// </summary>
    const string MAINTENANCE_MSG = "MAINTENANCE";
    const string QUEUE_FULL_MSG = "QUEUE_FULL";

    /// <summary>
    /// Set to 1 only after a sign-up reply that is an empty string.
    /// </summary>
    public Int_Reference newSignUp;

    void Start()
    {
        // The server connection is started before any Apple sign-in work, and it runs whether or
        // not the platform supports Apple sign-in.
        clientSetupInterface.connectToServer();
        lastInstantiatedInterface = this;

        if (AppleAuthManager.IsCurrentPlatformSupported)
        {
            // Creates a default JSON deserializer, to transform JSON Native responses to C# instances
            var deserializer = new PayloadDeserializer();
            // Creates an Apple Authentication manager with the deserializer
            _appleAuthManager = new AppleAuthManager(deserializer);
        }
        else
        {
            Debug.Log("current platform not suported");
        }

        // The manager stays null on unsupported platforms, so this block is skipped there.
        if (_appleAuthManager != null)
        {
            Debug.Log("apple auth not null");
            // If at any point we receive a credentials revoked notification, we delete the stored User ID
            _appleAuthManager.SetCredentialsRevokedCallback(result =>
            {
                Debug.Log("Received revoked callback " + result);
                PlayerPrefs.DeleteKey(AppleUserIdKey);
            });

            // If we have an Apple User Id available, get the credential status for it
            if (PlayerPrefs.HasKey(AppleUserIdKey))
            {
                Debug.Log("trying has key trying check");
                var storedAppleUserId = PlayerPrefs.GetString(AppleUserIdKey);
                CheckCredentialStatusForUserId(storedAppleUserId);
            }
            else
            {
                Debug.Log("trying quick load");
                // If we do not have an stored Apple User Id, attempt a quick login
                AttemptQuickLogin();
            }
        }
        else
        {
            Debug.Log("error with apple auth");
        }

    }
    private void Update()
    {
        // Updates the AppleAuthManager instance to execute
        // pending callbacks invoked by the native plugin
        if (_appleAuthManager != null)
        {
            _appleAuthManager.Update();
        }
    }

    /// <summary>
    /// Only the Revoked and NotFound states remove the stored id; an Authorized user keeps it, and
    /// errors are only logged.
    /// </summary>
    private void CheckCredentialStatusForUserId(string appleUserId)
    {
        Debug.Log("try check");
        // If there is an apple ID available, we should check the credential state
        _appleAuthManager.GetCredentialState(
            appleUserId,
            state =>
            {
                switch (state)
                {
                    case CredentialState.Authorized:
                        Debug.Log("user is Authorized");
                        break;

                    // If it was revoked, or not found, discard previous apple user id
                    case CredentialState.Revoked:

                        Debug.Log("user is revoked or not found");
                        PlayerPrefs.DeleteKey(AppleUserIdKey);
                        break;
                    case CredentialState.NotFound:

                        Debug.Log("user is revoked or not found");
                        PlayerPrefs.DeleteKey(AppleUserIdKey);
                        break;
                }
            },
            error =>
            {
                var authorizationErrorCode = error.GetAuthorizationErrorCode();
                Debug.LogError("Error while trying to get credential state " + authorizationErrorCode.ToString() + " " + error.ToString());
            });
    }

    /// <summary>
    /// Runs only when no Apple user id is stored yet; on success the id is saved so the next Start
    /// goes through CheckCredentialStatusForUserId instead.
    /// </summary>
    private void AttemptQuickLogin()
    {
        Debug.Log("quick login");
        var quickLoginArgs = new AppleAuthQuickLoginArgs();

        _appleAuthManager.QuickLogin(
            quickLoginArgs,
            credential =>
            {
                // If it's an Apple ID credential, store its user id
                if(credential is IAppleIDCredential)
                {
                    PlayerPrefs.SetString(AppleUserIdKey, credential.User);
                }

                Debug.Log("quick login success");
                Debug.Log(credential.User);
            },
            error =>
            {
                var authorizationErrorCode = error.GetAuthorizationErrorCode();
                Debug.LogError("Quick Login Failed " + authorizationErrorCode.ToString() + " " + error.ToString());
            });
    }

    /// <summary>
    /// Requests email and full name, and always overwrites the stored Apple user id with the
    /// returned one.
    /// </summary>
    public void SignInWithApple()
    {
        var loginArgs = new AppleAuthLoginArgs(LoginOptions.IncludeEmail | LoginOptions.IncludeFullName);

        _appleAuthManager.LoginWithAppleId(
            loginArgs,
            credential =>
            {
                PlayerPrefs.SetString(AppleUserIdKey, credential.User);

                Debug.Log("apple sign in success");
                Debug.Log(credential);
            },
            error =>
            {
                // Something went wrong
                var authorizationErrorCode = error.GetAuthorizationErrorCode();
                Debug.LogError("Sign in with Apple failed " + authorizationErrorCode.ToString() + " " + error.ToString());
            });
    }

    /// <summary>
    /// Sends the password together with either the email or the username, chosen by loginWithEmail.
    /// </summary>
    public void loginWrapper()
    {
        if (clientSetupInterface != null)
        {
            if (loginWithEmail)
            {
                clientSetupInterface.SignInEmail(emailField.text, passwordField.text);
            }else{
                clientSetupInterface.SignIn(usernameField.text, passwordField.text);
            }

        }
        else
        {
            Debug.LogError("No client setup interface attached");
        }
    }

    /// <summary>
    /// Reuses the email and password just typed in the sign-up form, so a new user can sign in
    /// without typing them again.
    /// </summary>
    public void LoginWithSignupFields()
    {
        clientSetupInterface.SignInEmail(emailSignUp.text, passwordSignUp.text);
    }

    /// <summary>
    /// Signs in with the token kept in the player save instead of credentials.
    /// </summary>
    public void LoginWithToken()
    {
        LoginWithToken(playerSave.loginToken.value);
    }
    public void LoginWithToken(string token)
    {
        clientSetupInterface.SignIn(token);
    }

    public void startSignInProcess()
    {
        StartCoroutine(loginAnimation.StartCountDown());
    }

    public void startServerConnection()
    {
        StartCoroutine(ServerAnimation.StartCountDown());
    }

    public void SendEmailConfirmation()
    {
        StartCoroutine(SendEmailConfirmationCall());
    }

    /// <summary>
    /// Posts a form with the single field "email"; only network errors are logged and the response
    /// body is not read.
    /// </summary>
    public IEnumerator SendEmailConfirmationCall()
    {
        WWWForm form = new WWWForm();

        form.AddField("email", emailSignUp.text);

        using (UnityWebRequest webRequest = UnityWebRequest.Post(emailConfirmUrl, form))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest.isNetworkError)
            {
                Debug.Log("Error while sending email confirmation: " + webRequest.error);
            }
        }
    }

    public void LoginAnimationWrapper()
    {
    }

    public void connectionAnimation()
    {
    }

    public void GetWhitelists()
    {
        clientSetupInterface.GetWhitelists();
    }

    public void CheckVersion()
    {
        clientSetupInterface.CheckVersion();
    }

    void EndApplication()
    {
        Debug.LogError("EndApplication called");
        Application.Quit();
    }

    public void GetWhitelistCallback(System.Object o)
    {
        // The whole reply is passed on as text for the player save to parse.
        playerSave.ParseServerWhitelists(o.ToString());
    }

    /// <summary>
    /// Expects at least nine pipe-separated fields, since indices 0 to 8 are read. Field 0 is a
    /// status word or version, 1 to 3 are caps, 4 is the monthly skin reward, 5 and 6 are mode
    /// flags, and 7 and 8 are point exchange values.
    /// </summary>
    public void CheckVersionCallback(System.Object o)
    {
        string[] vals = ((string)o).Split('|');
        string s = vals[0];
        // Only the text before the first space of the build number is compared; for example "1.4.0
        // dev" becomes "1.4.0", which must equal field 0 of the reply to continue.
        string v = devBuildNum.initialValue.value.Split(' ')[0];
        if (s == MAINTENANCE_MSG)
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(44, NotificationMaster.NotificationType.notice, -1, EndApplication));
        }
        else if (s == QUEUE_FULL_MSG)
        {
            // The notice's action calls CheckVersion again, so a full queue leads to another
            // version request.
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(61, NotificationMaster.NotificationType.notice, -1, CheckVersion));
        }
        else if (v != s)
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(38, NotificationMaster.NotificationType.notice, -1, EndApplication));
        }
        else
        {
            //load scene
            FindObjectOfType<Boot_Animation_Canvas>().ConnectToServer();
        }

        // This local comes from the data library and hides the serialized playerSave field for the
        // rest of the method.
        PlayerSaveObj playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        int val;
        // A field that is not a number leaves the current value unchanged.
        if (int.TryParse(vals[1], out val))
        {
            System_Scriptable_Data_Library.instance.Get_Int("DailyMoneraCap").value = val;
        }
        if (int.TryParse(vals[2], out val))
        {
            System_Scriptable_Data_Library.instance.Get_Int("DailyRewardCap").value = val;
        }
        if (int.TryParse(vals[3], out val))
        {
            System_Scriptable_Data_Library.instance.Get_Int("MonthlyPointsCap").value = val;
        }

        DateTime currentDate = playerSave.GetTime();
        // The reward always has the skin type, with field 4 as its value, whatever that field
        // holds.
        Reward_Calendar.cal_reward reward = new Reward_Calendar.cal_reward();
        reward.reward = Reward_Calendar.rewardType.skin;
        reward.value = vals[4];
        // Indexed by the month number 1 to 12 of the player save time, so a March date writes
        // entries[3].
        System_Scriptable_Data_Library.instance.Get_Calendar_Data("MonthlyRewards").entries[currentDate.Month] = reward;

        // Trial and story flags go to the serialized references, not to the data library.
        if (int.TryParse(vals[5], out val))
        {
            trialModeEnabled.value = val;
        }
        if (int.TryParse(vals[6], out val))
        {
            storyModeEnabled.value = val;
        }

        if (int.TryParse(vals[7], out val))
        {
            System_Scriptable_Data_Library.instance.Get_Int("PointExchangeMinimum").value = val;
        }
        if (int.TryParse(vals[8], out val))
        {
            System_Scriptable_Data_Library.instance.Get_Int("PointExchangeReturn").value = val;
        }
    }

    /// <summary>
    /// Marks the player as logged in and hands the whole reply to ResyncWithServer.
    /// </summary>
    public void extractLoginToken(System.Object o)
    {
        string[] values = ((string)o).Split('|');
        playerSave.isLoggedIn = true;
        playerSave.ResyncWithServer(o.ToString());
    }


    /// <summary>
    /// The loading canvas is created at once, but loading of scene index i starts only after a one
    /// second LeanTween delay.
    /// </summary>
    public void loadScene(int i)
    {
        GameObject loadingcanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));
        LeanTween.delayedCall(1f, () => loadingcanvas.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.fullBackgrund, i));
    }

    public void SignUpWrapper()
    {
        // Sends the sign-up fields, the skin choice as "1" or "0", the profile picture value and
        // the email opt-in toggle.
        clientSetupInterface.SignUp(usernameSignUp.text, passwordSignUp.text, emailSignUp.text, godSkin ? "1" : "0", profilePic.value, acceptsEmails.isOn);
    }

    /// <summary>
    /// An empty reply means success; any reply other than the two duplicate messages does nothing.
    /// </summary>
    public void SignUpCallback(System.Object o)
    {
        string s = (string)o;
        if (s == "")
        {
            newSignUp.value = 1;
            clientSetupInterface.SignupSuccess();
            print("Message was successful!");
        }
        else if(s == DUP_USERNAME_ERR_MSG)
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(35, NotificationMaster.NotificationType.notice, -1, reopenMenu));
            EventManager.TriggerEvent("FinishLoading");
            // The notice and the FinishLoading event are raised before the throw, because the
            // throw ends the method.
            throw new Exception(DUP_USERNAME_ERR_MSG);
        }
        else if (s == DUP_EMAIL_ERR_MSG)
        {
            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(33, NotificationMaster.NotificationType.notice, -1, reopenMenu));
            EventManager.TriggerEvent("FinishLoading");
            throw new Exception(DUP_EMAIL_ERR_MSG);
        }
    }

    public void startSignUpProcess()
    {
        // Clears the password warning before the sign-up countdown starts.
        passwordWarningOff.Invoke();
        StartCoroutine(SignUpAnimation.StartCountDown());
    }

    public void startCheckUsernameProcess()
    {
        // A failed email check shows the warning and stops here, so the username countdown never
        // starts.
        if (!CheckEmailFormat())
        {
            emailWarning.Invoke();
            return;
        }
        else
        {
            emailWarningOff.Invoke();
        }

        StartCoroutine(CheckUserNameAnimation.StartCountDown());
    }

    public bool CheckEmailFormat()
    {
        // Only looks for both characters anywhere: "a@b." passes, while "name.example" fails for
        // lack of "@".
        return emailSignUp.text.Contains("@") && emailSignUp.text.Contains(".");
    }

    /// <summary>
    /// PlayerPrefs key shared by Start, the revoked callback, the credential check, quick login and
    /// SignInWithApple.
    /// </summary>
    private const string AppleUserIdKey = "AppleUserId";

    /// <summary>
    /// Null when the platform does not support Apple sign-in.
    /// </summary>
    private IAppleAuthManager _appleAuthManager;
}
