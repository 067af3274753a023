using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

/// <summary>
/// What the boot scene holds, built as Unity would load it: the kept systems (data library, audio,
/// notices, cursor, client), the boot canvas and its login interfaces, the reply table that joins the
/// server's replies to their handlers, and the prefabs the boot instantiates. The start and the tests
/// build the same objects from here.
/// </summary>
public class BootScene
{
    /// <summary>The build number shipped in the boot scene's DevBuildNum; the server must report the same version.</summary>
    public const string BuildNumber = "1.0.0";
    /// <summary>Scenes in build order: SceneManager.LoadScene(int) and the loading canvas use these indices.</summary>
    /// The names are those the code compares against; the match scene (2) is named by nothing in the code.
    public static readonly string[] Scenes = { Sydavik_Client_System.BOOT_SCENE, "MainMenu_Secene", "Trial_Scene", "Story_Scene" };

    public System_Scriptable_Data_Library Library;
    public Sydavik_Client_System Client;
    public Sydavik_ClientSetup_Interface ClientSetup;
    public Method_Processor_Syetem Replies;
    public Login_Menu_Interface Login;
    public Boot_Login_Interface BootLogin;
    public Boot_Animation_Canvas BootCanvas;
    public NotificationMaster Notices;
    public UI_Account_Canvas AccountCanvas;

    /// <summary>Sets up the scene list and builds the boot scene, its client pointed at serverAddress.</summary>
    public static BootScene Load(string serverAddress)
    {
        Engine.BuildScenes.Clear();
        Engine.BuildScenes.AddRange(Scenes);
        var scene = new BootScene();
        Engine.SceneBuilders[Sydavik_Client_System.BOOT_SCENE] = () =>
        {
            scene.Build(serverAddress);
            // The scenes the code loads next, and the prefabs they instantiate, over the boot's kept
            // systems; registered before the cursor loads the core prefabs (the shop's panels among them).
            MainMenuScene.Register();
            StoryScene.Register();
            MatchScene.Register();
        };
        UnityEngine.SceneManagement.SceneManager.LoadScene(Sydavik_Client_System.BOOT_SCENE);
        Engine.Step();
        return scene;
    }

    void Build(string serverAddress)
    {
        // Kept across scenes: a second copy from a reloaded boot scene removes itself.
        Library = SceneWiring.Build<System_Scriptable_Data_Library>("Data Library");
        if (Library == System_Scriptable_Data_Library.instance)
        {
            // The menu asset's first value: the first main menu opens with the welcome panel.
            Library.Get_Int("MainMenuPanel").value = -1;
            // The error log the feedback form sends, kept with the data library.
            Library.gameObject.AddComponent<ErrorLogger>();
        }
        Library = System_Scriptable_Data_Library.instance;
        SceneWiring.Shared[typeof(PlayerSaveObj)] = Library.UI_PlayerSave;
        SceneWiring.Shared[typeof(LocalSave)] = Library.UI_LocalSave;
        SceneWiring.Shared[typeof(DevBuildNum)] = Library.buildNum;
        Library.buildNum.initialValue.value = BuildNumber;
        // The skin choice the account canvas keeps in slot 0 of the GodSkin list.
        if (Library.Get_Bool_List("GodSkin").value.Count == 0) Library.Get_Bool_List("GodSkin").value.Add(true);
        Client = SceneWiring.Asset<Sydavik_Client_System>("Network_Client");
        Client.serverAddress = serverAddress;
        SceneWiring.Shared[typeof(Sydavik_Client_System)] = Client;
        SceneWiring.Shared[typeof(NetworKPacket_Queue_Data)] = SceneWiring.Asset<NetworKPacket_Queue_Data>("PacketQueue");
        SceneWiring.Shared[typeof(MethodInfoQue_Data)] = SceneWiring.Asset<MethodInfoQue_Data>("MethodQueue");

        SceneWiring.Build<Camera>("Main Camera", c => c.gameObject.tag = "MainCamera");
        SceneWiring.Build<EventSystem>("EventSystem");
        SceneWiring.Build<UnityMainThreadDispatcher>("Dispatcher");
        SceneWiring.Build<AudioControlSystem>("Audio", a => SceneWiring.Set(a, "musicOnLoad", "event:/Music/Main Menu"));
        Notices = SceneWiring.Build<NotificationMaster>("Notifications", BuildNoticeParts);
        // The cursor's hold ring (child 0: its fill and fade) and the dot in it (child 0 of the ring).
        SceneWiring.Build<UI_Cursor>("Cursor", c => { GameObject ring = Node(c.gameObject, "Hold Ring"); ring.transform.SetAsFirstSibling(); Node(ring, "Dot"); });
        SceneWiring.Build<Input_Master>("Input");
        SceneWiring.Build<UI_Invite_Notification>("Invite Notification", BuildInviteParts);
        SceneWiring.Prefab<LoadingCanvasComponent>("LoadingCanvas", c => c.gameObject.AddComponent<Text_Resrouces>());
        // A core prefab the cursor loads with the loading canvas (Resource_Master.Load_Core_Assets): a news article's button.
        SceneWiring.Prefab<UI_Notice_Article>("UI_Notice_Article", a => a.gameObject.AddComponent<UnityEngine.UI.Button>());
        // The splash starts hidden: Open_Menu fades it in.
        SceneWiring.Prefab<SpashScreenCanvas>("SplashCanvas", s => s.transform.Find("group").GetComponent<CanvasGroup>().alpha = 0);
        AccountCanvas = AccountCanvasPrefab.Register();

        SceneWiring.Build<PacketMaker>("PacketMaker");
        SceneWiring.Build<SendPacket_System>("SendPacket");
        ClientSetup = SceneWiring.Build<Sydavik_ClientSetup_Interface>("ClientSetup");
        // The login panel takes an e-mail; sign-up sends the picture the account canvas keeps in Player_Profile;
        // a new account signs in with what was typed at sign-up.
        Login = SceneWiring.Build<Login_Menu_Interface>("Login", l =>
        {
            SceneWiring.Set(l, "loginWithEmail", true);
            SceneWiring.Set(l, "profilePic", Library.Get_String("Player_Profile"));
        });
        ClientSetup.signUpSuccessful.AddListener(Login.LoginWithSignupFields);
        BootLogin = SceneWiring.Build<Boot_Login_Interface>("BootLogin");
        Replies = SceneWiring.Build<Method_Processor_Syetem>("MethodProcessor", p => p.methodEvents = ReplyTable());
        BootCanvas = SceneWiring.Build<Boot_Animation_Canvas>("Boot Canvas");
        // The camera fits the screen; the first start on this device writes the default settings;
        // the language is set on start, after the boot canvas has read the stored save.
        MainMenuScene.FitToScreen(Camera.main);
        SceneWiring.Build<System_Save_Loader>("Save Loader", l => l.gameObject.AddComponent<Text_Resrouces>());
        SceneWiring.Build<LocalizationInitializer>("Localization");
    }

    /// <summary>Points the web pages the code posts to (.php) at the stand-in serving them at url.</summary>
    public void UseWebPages(string url)
    {
        Login.emailConfirmUrl = url + "email_confirm.php";
        AccountCanvas.passwordResetUrl = url + "request_pw_reset.php";
        MainMenuScene.UseFeedbackPage(url);
    }

    /// <summary>The boot scene's part of the reply table: the ids Sydavik_ClientSetup_Interface queues each reply under.</summary>
    List<Method_Processor_Syetem.Method_Event> ReplyTable()
    {
        var table = new List<Method_Processor_Syetem.Method_Event>();
        void On(int id, string name, params Action<object>[] handlers) => SceneWiring.Row(table, id, name, handlers);
        On(14, "SignUp", o => Login.SignUpCallback(o));
        On(16, "GetCloudSave", o => ClientSetup.ResyncTransactions(o));
        On(17, "SignInFailed", o => BootLogin.NotifyLoginError(o));
        On(18, "SignIn", o => Login.extractLoginToken(o), o => ClientSetup.InitLoadPlayerSave());
        On(20, "CheckVersion", o => Login.CheckVersionCallback(o));
        On(23, "CheckUsername", o => BootLogin.AcceptUsernameCheckCallback(o));
        On(25, "UpdatePassword", o => BootLogin.UpdatePasswordCallback(o));
        On(26, "UpdateEmail", o => BootLogin.UpdateEmailCallback(o));
        On(47, "GetWhitelists", o => Login.GetWhitelistCallback(o));
        return table;
    }

    /// <summary>The notice pieces NotificationMaster reaches by child index.</summary>
    internal static void BuildNoticeParts(NotificationMaster notices)
    {
        var fields = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        GameObject notice = Engine.NewPrefab("Notice", typeof(RectTransform));
        Node(notice, "Frame");
        Node(Node(Node(notice, "Heading"), "Bar"), "Text", typeof(TextMeshProUGUI));
        Node(notice, "Line", typeof(TextMeshProUGUI));
        GameObject buttons = Node(notice, "Buttons");
        foreach (string name in new[] { "Yes", "No" })
        {
            // Each with its highlight (NotificationButtonControl: the button's image and its label, child 0).
            GameObject button = Node(buttons, name, typeof(UIButtonUWP), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button), typeof(NotificationButtonControl));
            Node(button, "Text", typeof(TextMeshProUGUI));
            Node(button, "Icon");
            Node(button, "Picture", typeof(TextMeshProUGUI));
        }
        typeof(NotificationMaster).GetField("Notice", fields).SetValue(notices, notice);
        foreach (string name in new[] { "Push", "Verbrose", "ResourceCoin" })
        {
            var panel = (GameObject)typeof(NotificationMaster).GetField(name, fields).GetValue(notices);
            GameObject body = Node(panel, "Body");
            Node(Node(Node(body, "Bar"), "Scroll"), "Fill");
            for (int i = 1; i <= 3; i++) Node(body, "Text" + i, typeof(TextMeshProUGUI));
            panel.SetActive(false);
        }
    }

    /// <summary>The invitation's pieces reached by parent and child index: the picture in its frame, the timer bar's back and fill.</summary>
    static void BuildInviteParts(UI_Invite_Notification invite)
    {
        var fields = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        invite.gameObject.AddComponent<CanvasGroup>();
        invite.gameObject.AddComponent<Text_Resrouces>();
        var picture = (UnityEngine.UI.Image)typeof(UI_Invite_Notification).GetField("profilePic", fields).GetValue(invite);
        picture.transform.SetParent(Node(Node(invite.gameObject, "Frame"), "Picture").transform, false);
        var bar = (GameObject)typeof(UI_Invite_Notification).GetField("barParent", fields).GetValue(invite);
        Node(bar, "Back");
        Node(bar, "Fill");
    }

    static GameObject Node(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
        go.transform.SetParent(parent.transform, false);
        foreach (Type t in components) go.AddComponent(t);
        if (components.Length == 0) go.AddComponent<UnityEngine.UI.Image>();
        return go;
    }

    /// <summary>The splash, once it has faded in; null before.</summary>
    public static SpashScreenCanvas OpenSplash()
    {
        var splash = Object.FindObjectOfType<SpashScreenCanvas>();
        return splash != null && splash.transform.Find("group").GetComponent<CanvasGroup>().alpha >= 1f ? splash : null;
    }

    /// <summary>Presses the open splash's start button, as the player does.</summary>
    public static void PressStart() =>
        ((UnityEngine.UI.Button)typeof(SpashScreenCanvas).GetField("startButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .GetValue(OpenSplash())).onClick.Invoke();

    /// <summary>The notice on show: its heading and line, or null.</summary>
    public static string ShownNotice()
    {
        if (NotificationMaster.instance == null) return null;
        foreach (Transform child in NotificationMaster.instance.transform)
            if (child.name == "Notice(Clone)")
                return child.GetChild(1).GetChild(0).GetChild(0).GetComponent<TMP_Text>().text + ": " + child.GetChild(2).GetComponent<TMP_Text>().text;
        return null;
    }
}
