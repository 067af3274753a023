using System.Linq;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The account jobs through the AccountCanvas prefab, against the stand-in server: sign up, sign in and the
// forgotten password from the boot's splash; sign out and the e-mail and password changes from
// the manage tab of the main menu's settings.
public class AccountTests : MenuTest
{
    /// <summary>
    /// Set only by TakeCanvas. Part and Press(string) read it, so a test must open the canvas
    /// before using them.
    /// </summary>
    UI_Account_Canvas canvas;
    /// <summary>
    /// Created only in Boot, so it stays null in any test that never boots; Dispose guards for
    /// that.
    /// </summary>
    WebStandIn web;

    public override void Dispose()
    {
        web?.Dispose();
        base.Dispose();
    }

    /// <summary>Boots to the splash, signed out; the web pages stand-in serves the .php addresses.</summary>
    void Boot()
    {
        // The single account. Its e-mail, password and token are what the sign-in tests type and
        // expect, and the change tests read it back as Server.Accounts[0].
        StartServer(s => s.AddAccount("ann", "ann@example.com", "Password1", "token-1"));
        web = new WebStandIn(Address, server: Server);
        Scene = BootScene.Load(Address);
        Scene.UseWebPages(web.Url);
        // Assert.True fails the test if RunUntil reports that the splash never opened.
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null));
        Engine.RunFor(1);  // the splash shows at full alpha as it arrives; it opens (Open_Menu) half a second later
    }

    /// <summary>Boots and opens the account canvas from the splash's start button.</summary>
    UI_Account_Canvas OpenCanvas()
    {
        Boot();
        // The splash's start button is private to it, so it is read by reflection as a Button
        // field named startButton.
        Press(Field<Button>(BootScene.OpenSplash(), "startButton").gameObject);
        return TakeCanvas();
    }

    /// <summary>Opens the menu, its settings, their account tab and the manage tab's account button.</summary>
    UI_Account_Canvas OpenCanvasFromTheMenu()
    {
        OpenMenu();
        Settings_Master settings = SettingsScreen.Open(Menu);
        // The account tab is found by its child name "Account" under the tab parent, and the extra
        // half second lets it open before the manage tab is searched for.
        SettingsScreen.Press(settings.tabParent.transform.Find("Account"));
        Engine.RunFor(0.5f);
        Press(Object.FindObjectOfType<UI_Manage_Tab>().accountButton);
        return TakeCanvas();
    }

    UI_Account_Canvas TakeCanvas()
    {
        // The canvas publishes itself through its static instance, which is the only handle the
        // tests get on it.
        Assert.True(RunUntil(() => UI_Account_Canvas.instance != null));
        canvas = UI_Account_Canvas.instance;
        // Gives the canvas 0.6 simulated seconds before any of its fields are read or pressed.
        Engine.RunFor(0.6f);
        return canvas;
    }

    /// <summary>The save as written to the device; null when there is no file.</summary>
    static PlayerSaveObj Stored()
    {
        var stored = ScriptableObject.CreateInstance<PlayerSaveObj>();
        // Returns null when no file loads. The sign-in test reads the token through ?. for that
        // case, while the sign-out test dereferences it directly and so needs a file.
        return stored.TryLoadFromFile() ? stored : null;
    }

    /// <summary>
    /// Finds an instance field, public or not, by name. A wrong name makes GetField return null,
    /// which throws at GetValue.
    /// </summary>
    static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(owner);

    T Part<T>(string name) => Field<T>(canvas, name);

    /// <summary>Clicks a button as the pointer would: nothing happens while it is not interactable.</summary>
    static void Press(GameObject button) => button.GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));

    /// <summary>
    /// The default wait suits panel changes. Callers pass 0 when they go on to poll with RunUntil,
    /// so the result is caught as soon as it appears.
    /// </summary>
    void Press(string button, float wait = 0.6f)
    {
        // A button the canvas's code has no field for is one of the prefab's own.
        Press(typeof(UI_Account_Canvas).GetField(button, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null
            ? Part<GameObject>(button) : AccountCanvasPrefab.Extra(canvas, button));
        Engine.RunFor(wait);
    }

    /// <summary>Signs in as ann from the account canvas's login panel.</summary>
    void SignInWithEmail()
    {
        Press("acc_Log_In_Button");
        canvas.logIN_Email_Field.text = "ann@example.com";
        canvas.logIN_Password_Field.text = "Password1";
        // One frame runs between typing and pressing, so the press comes after that frame's
        // update.
        Engine.Step();
        Press("logIn_Button", 0);
    }

    static bool Usable(GameObject button) => button.GetComponent<Button>().interactable;

    /// <summary>
    /// A text whose CanvasGroup is at alpha 0 counts as not shown, so an expected null below means
    /// the error is hidden, not that its text is empty.
    /// </summary>
    static string Shown(GameObject text) => text.GetComponent<CanvasGroup>().alpha > 0 ? text.GetComponent<TMP_Text>().text : null;

    void FillSignUp(string email, string email2, string password, string password2, bool terms)
    {
        Press("acc_Sign_Up_Button");
        canvas.signUP_Email_Field.text = email;
        canvas.signUP_Email_Field_Confirm.text = email2;
        canvas.signUP_Password_Field.text = password;
        canvas.signUP_Password_Field_Confirm.text = password2;
        Part<Toggle>("signUP_Privacy_Toggle").isOn = terms;
        // The short run lets the sign-up panel react to the filled fields and the toggle before
        // the test reads its button and error text.
        Engine.RunFor(0.1f);
    }

    [Fact]
    public void SignUpMakesTheAccountAndSignsIn()
    {
        OpenCanvas();
        FillSignUp("bea@example.com", "bea@example.com", "Secret12", "Secret12", true);
        Press("signUP_Continue_Button");
        canvas.signUP2_Username_Field.text = "bea";
        Assert.True(RunUntil(() => Usable(Part<GameObject>("signUP2_Continue_Button"))));
        Press("signUP2_MakariSkin_Button");
        // The third icon under the profile parent. The assertion below expects the account's icon
        // to be "Profile_1_30".
        Press(Part<GameObject>("signUP2_ProfileParent").transform.GetChild(2).gameObject);
        Press("signUP2_Continue_Button", 0);

        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu_Secene"));
        Account made = Server.Accounts.Single(a => a.Username == "bea");
        // All five values are compared as one tuple, so a failure shows every field together.
        Assert.Equal(("bea@example.com", "Secret12", true, "Profile_1_30", true), (made.Email, made.Password, made.LightSkin, made.Icon, made.OptIn));
        Assert.True(Save.isLoggedIn);
        Assert.Equal(("bea", made.LoginToken), (Save.playerName.value, Save.loginToken.value));
        // The login's newSignUp value is expected to be 1 after a sign-up.
        Assert.Equal(1, Scene.Login.newSignUp.value);
    }

    [Theory]
    // A password pair that passes hides the e-mail error (the password check writes the same text), so these leave one out.
    [InlineData("bea@example", "bea@example", "Secret12", "", true, "Enter a valid e-mail address.")]
    [InlineData("bea@example.com", "bee@example.com", "Secret12", "", true, "The e-mail addresses do not match.")]
    [InlineData("bea@example.com", "bea@example.com", "secret12", "secret12", true, "The password needs a number and a capital letter.")]
    [InlineData("bea@example.com", "bea@example.com", "Secretxy", "Secretxy", true, "The password needs a number and a capital letter.")]
    [InlineData("bea@example.com", "bea@example.com", "Secret12", "Secret13", true, "The passwords do not match.")]
    [InlineData("bea@example.com", "bea@example.com", "Secret12", "Secret12", false, null)]
    [InlineData("bea@example.com", "bea@example.com", "Secret12", "", true, null)]
    public void EachSignUpRuleHoldsBackItsBadInput(string email, string email2, string password, string password2, bool terms, string error)
    {
        OpenCanvas();
        FillSignUp(email, email2, password, password2, terms);
        Assert.False(Usable(Part<GameObject>("signUP_Continue_Button")));
        Assert.Equal(error, Shown(Part<GameObject>("signUP_Error_Text")));
    }

    [Theory]
    [InlineData("ann", "This name is taken.")]
    [InlineData("", "Enter a name.")]
    public void ATakenOrEmptyNameIsRefused(string name, string error)
    {
        OpenCanvas();
        FillSignUp("bea@example.com", "bea@example.com", "Secret12", "Secret12", true);
        Press("signUP_Continue_Button");
        // The field goes through "x" first, so that setting the name is a change to the text even
        // when the name is empty.
        canvas.signUP2_Username_Field.text = "x";
        canvas.signUP2_Username_Field.text = name;
        Assert.True(RunUntil(() => Shown(Part<GameObject>("signUP2_Error_Text")) == error));
        Assert.False(Usable(Part<GameObject>("signUP2_Continue_Button")));
        // The last CheckUsername packet must carry the typed name, so the refusal comes from the
        // server's check.
        Assert.Equal(name, Server.Received.Last(p => p.Type == PacketKind.CheckUsername).Text);
    }

    [Fact]
    public void SignInWithEmailKeepsTheTokenAndLoadsTheMenu()
    {
        OpenCanvas();
        SignInWithEmail();
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu_Secene"));
        Assert.True(Save.isLoggedIn);
        Assert.Equal("token-1", Stored()?.loginToken.value);
        // The packet text is the e-mail with "@" URL-encoded as "%40", then "&", then the
        // password.
        Assert.Contains(Server.Received, p => p.Type == PacketKind.SignInWithEmail && p.Text == "ann%40example.com&Password1");
    }

    [Fact]
    public void SignInWithAWrongPasswordFails()
    {
        OpenCanvas();
        Press("acc_Log_In_Button");
        canvas.logIN_Email_Field.text = "ann@example.com";
        canvas.logIN_Password_Field.text = "Password2";
        Engine.Step();
        Press("logIn_Button", 0);
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null));
        Assert.False(Save.isLoggedIn);
        Assert.StartsWith("SIGN-IN FAILED:", BootScene.ShownNotice());
    }

    [Fact]
    public void SignOutFromTheMenuClearsTheSaveAndGoesBackToTheFirstScene()
    {
        OpenCanvasFromTheMenu();
        Press("acc_Log_Out_Button", 0);

        Assert.True(RunUntil(() => BootScene.OpenSplash() != null));
        Assert.False(Save.isLoggedIn);
        // The file forgets the player; the reloaded boot keeps only its language choice in it.
        Assert.Equal(("", ""), (Stored().loginToken.value, Stored().playerName.value));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.Logout);
        // The main menu's panel value reads -1 after the sign-out.
        Assert.Equal(-1, Scene.Library.Get_Int("MainMenuPanel").value);
        // Signed in again from the splash: the menu loads, and nothing threw on the way.
        Engine.RunFor(1);
        Press(Field<Button>(BootScene.OpenSplash(), "startButton").gameObject);
        TakeCanvas();
        SignInWithEmail();
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu_Secene" && Save.isLoggedIn));
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(UI_Account_Canvas.state.updateEmail, "Password1", "E-MAIL CHANGED")]
    [InlineData(UI_Account_Canvas.state.updateEmail, "Password9", "NOT CHANGED")]
    [InlineData(UI_Account_Canvas.state.updatePassword, "Password1", "PASSWORD CHANGED")]
    [InlineData(UI_Account_Canvas.state.updatePassword, "Password9", "NOT CHANGED")]
    public void ChangingTheEmailOrPasswordNeedsTheCurrentPassword(UI_Account_Canvas.state panel, string current, string notice)
    {
        OpenCanvasFromTheMenu();
        Press("acc_Manage_Button");
        // Names are built from a prefix. For e-mail, prefix + "Field" is updateEmail_Field; for
        // the password, the current-password field is named differently
        // (updatePassword_Old_Field).
        bool email = panel == UI_Account_Canvas.state.updateEmail;
        Press(email ? "Update Email Button" : "Update Password Button");
        string prefix = email ? "updateEmail_" : "updatePassword_", value = email ? "ann@example.org" : "Password2";
        Part<TMP_InputField>(prefix + "Field").text = value;
        Part<TMP_InputField>(prefix + "Verify_Field").text = value;
        Part<TMP_InputField>(email ? "updateEmail_Password_Field" : "updatePassword_Old_Field").text = current;
        Engine.Step();
        Press(prefix + "Continue_Button", 0);

        Assert.True(RunUntil(() => BootScene.ShownNotice() != null));
        Assert.StartsWith(notice + ":", BootScene.ShownNotice());
        Account ann = Server.Accounts[0];
        bool changed = notice != "NOT CHANGED";
        // For a changed notice, the stored e-mail or password must now equal the new value; for
        // "NOT CHANGED", it must still differ from it.
        Assert.Equal(changed, (email ? ann.Email : ann.Password) == value);
    }

    [Theory]
    [InlineData("ann@example.com", "E-MAIL SENT")]
    [InlineData("nobody@example.com", "E-MAIL NOT SENT")]
    public void AForgottenPasswordPostsTheResetRequest(string email, string notice)
    {
        OpenCanvas();
        Press("acc_Log_In_Button");
        Press("Forgot Password Button");
        Part<TMP_InputField>("forgot_Email_Field").text = email;
        Engine.Step();
        Press("forgot_Email_Button", 0);
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null));
        Assert.StartsWith(notice + ":", BootScene.ShownNotice());
        // Only an address the server knows gets its reset page posted; for the unknown address,
        // Sent must not hold that entry.
        Assert.Equal(notice == "E-MAIL SENT", web.Sent.Contains("request_pw_reset.php " + email));
    }

    [Fact]
    public void TheEmailConfirmationPostsTheSignUpAddress()
    {
        OpenCanvas();
        Press("acc_Sign_Up_Button");
        canvas.signUP_Email_Field.text = "ann@example.com";
        // The confirm button is one of the prefab's own, so it is reached through
        // AccountCanvasPrefab.Extra and its label is checked before pressing.
        Assert.Equal("Confirm Email", AccountCanvasPrefab.Extra(canvas, "Confirm Email Button").GetComponentInChildren<TMP_Text>().text);
        Press("Confirm Email Button");
        Assert.True(RunUntil(() => web.Sent.Contains("email_confirm.php ann@example.com")));
    }
}
