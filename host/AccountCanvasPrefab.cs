using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The AccountCanvas prefab that the splash and the manage tab open: the account canvas with its
/// panels, fields, texts and buttons (the pieces its code reaches by field or child index), and the
/// calls its buttons make as the prefab's button events were set in the editor (AccountCanvasCalls).
/// </summary>
public static class AccountCanvasPrefab
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static UI_Account_Canvas Register() => SceneWiring.Prefab<UI_Account_Canvas>("AccountCanvas", Build);

    static void Build(UI_Account_Canvas canvas)
    {
        canvas.gameObject.AddComponent<Canvas>();
        canvas.gameObject.AddComponent<Text_Resrouces>();
        foreach (FieldInfo f in typeof(UI_Account_Canvas).GetFields(Fields))
        {
            if (!(f.GetValue(canvas) is GameObject go)) continue;
            if (f.Name.EndsWith("Button")) Button(go);
            if (f.Name.EndsWith("Text") || f.Name == "title" || f.Name == "tooltip" || f.Name == "userNameToolTip") go.AddComponent<TextMeshProUGUI>();
            if (f.Name.EndsWith("Skin_Button")) Node(go, "Label", typeof(TextMeshProUGUI));
        }
        // Six profile pictures: each a button holding its picture (child 0, 0) and its highlight (child 1).
        GameObject pictures = Get<GameObject>(canvas, "signUP2_ProfileParent");
        for (int i = 0; i < 6; i++)
        {
            GameObject picture = Node(pictures, "Profile" + i);
            Button(picture);
            Node(Node(picture, "Frame"), "Image", typeof(Image));
            Node(picture, "Highlight");
        }
        // The buttons that open the forgotten-password, update-e-mail and update-password panels, and the one that sends the e-mail confirmation.
        foreach ((string panel, string name) in Extras)
        {
            GameObject button = Node(Get<GameObject>(canvas, panel), name);
            Button(button);
            // Its label, the button's name as the prefab held it (e.g. "Confirm Email").
            Node(button, "Label", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = name.Replace(" Button", "");
        }
        canvas.gameObject.AddComponent<AccountCanvasCalls>();
    }

    /// <summary>The buttons the canvas's code has no field for, by panel and name.</summary>
    static readonly (string panel, string name)[] Extras =
    {
        ("LoginPanel", "Forgot Password Button"), ("managePanel", "Update Email Button"),
        ("managePanel", "Update Password Button"), ("SignUpPanel1", "Confirm Email Button")
    };

    /// <summary>One of those buttons.</summary>
    public static GameObject Extra(UI_Account_Canvas canvas, string name)
    {
        foreach ((string panel, string button) in Extras)
            if (button == name) return Get<GameObject>(canvas, panel).transform.Find(name).gameObject;
        return null;
    }

    static void Button(GameObject go)
    {
        go.AddComponent<Button>();
        go.AddComponent<InterfaceSFXControl>();
    }

    static GameObject Node(GameObject parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
        go.transform.SetParent(parent.transform, false);
        foreach (System.Type t in components) go.AddComponent(t);
        return go;
    }

    public static T Get<T>(UI_Account_Canvas canvas, string field) => (T)typeof(UI_Account_Canvas).GetField(field, Fields).GetValue(canvas);

    /// <summary>The prefab's button events: each button's call on the canvas.</summary>
    public class AccountCanvasCalls : MonoBehaviour
    {
        void Awake()
        {
            var c = GetComponent<UI_Account_Canvas>();
            void On(string button, UnityAction call) => Get<GameObject>(c, button).GetComponent<Button>().onClick.AddListener(call);
            On("acc_Sign_Up_Button", () => c.Open_Panel((int)UI_Account_Canvas.state.signUp1));
            On("acc_Log_In_Button", () => c.Open_Panel((int)UI_Account_Canvas.state.login));
            On("acc_Manage_Button", () => c.Open_Panel((int)UI_Account_Canvas.state.manageAccount));
            On("acc_Log_Out_Button", c.Logout);
            On("signUP_Continue_Button", c.ProgressSignUP);
            On("signUP2_MakariSkin_Button", c.SignUP2_SetGodSkin);
            On("signUP2_MukakiSkin_Button", c.SignUP2_SetDevilSkin);
            On("signUP2_Continue_Button", c.ProcessSignUP2);
            On("logIn_Button", c.ProcessLogin);
            On("forgot_Email_Button", c.ProcessForgotPassword);
            On("updateEmail_Continue_Button", c.ProcessUpdateEmail);
            On("updatePassword_Continue_Button", c.ProcessUpdatePassword);
            void Open(string button, UI_Account_Canvas.state panel) => Extra(c, button).GetComponent<Button>().onClick.AddListener(() => c.Open_Panel((int)panel));
            Open("Forgot Password Button", UI_Account_Canvas.state.forgotPassword);
            Open("Update Email Button", UI_Account_Canvas.state.updateEmail);
            Open("Update Password Button", UI_Account_Canvas.state.updatePassword);
            // The confirmation goes out from the boot's login interface, which holds the sign-up e-mail field.
            Extra(c, "Confirm Email Button").GetComponent<Button>().onClick.AddListener(() => FindObjectOfType<Login_Menu_Interface>().SendEmailConfirmation());
            Transform pictures = Get<GameObject>(c, "signUP2_ProfileParent").transform;
            for (int i = 0; i < 6; i++)
            {
                int index = i;
                pictures.GetChild(i).GetComponent<Button>().onClick.AddListener(() => c.SignUp2_SelectProfile(index));
            }
        }
    }
}
