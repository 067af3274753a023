/*
 * Runs the profile tab: it shows the player's name and email, localises the platform label and
 * button captions, and animates the header between a resting layout and an expanded one. Opening
 * the account panel expands the header and disables the buttons. A coroutine polls until the panel
 * is destroyed and then restores the resting layout. The `buttonParent.interactable` flag records
 * which layout is active, and `OnEnable` reads it to resume polling.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class UI_Manage_Tab : MonoBehaviour
{
    public GameObject accountButton;
    public GameObject shadow;
    public RectTransform mask;
    public RectTransform image;
    public CanvasGroup gradient;
    public CanvasGroup buttonParent;
    public TextMeshProUGUI textField;
    public TextMeshProUGUI platformText;

    /// <summary>
    /// Cached in `Start` from the shared data library; read only there.
    /// </summary>
    private PlayerSaveObj playerSave;
    /// <summary>
    /// Set by `OpenAccountCanvas`. Once Unity destroys the panel it compares equal to null, and
    /// that is what ends `CheckCanvas`.
    /// </summary>
    private GameObject accountCanvas;

    void Start()
    {
        this.playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        accountButton.GetComponent<Button>().onClick.AddListener(() => OpenAccountCanvas());
        // When the saved email is empty, the field shows the name followed by an empty second
        // line.
        var email = "";
        if (playerSave.playerEmail.value != "")
        {
            email = SpashScreenCanvas.ObfuscateEmail(playerSave.playerEmail.value);
        }
        textField.text = playerSave.playerName.value + "<br>" + email;
        PlatformTextDisplay();
        ButtonsTextDisplay();
    }

    void OnEnable()
    {
        OpenMenu();
        // An account panel opened before the tab was disabled lost its watcher; resume it so the
        // tab is restored once the panel is gone.
        if (!buttonParent.interactable)
        {
            StartCoroutine(CheckCanvas());
        }
    }

    /// <summary>
    /// Snaps the shadow, mask and image to the same offsets `MinimiseMenu` animates towards, then
    /// fades everything in. The image also shrinks from 105% to full size over five seconds.
    /// </summary>
    void OpenMenu()
    {
        image.localScale = new Vector3(1.05f, 1.05f, 1);
        LeanTween.scale(image, Vector3.one, 5f).setEaseOutQuad();
        shadow.GetComponent<CanvasGroup>().alpha = 0;
        mask.GetComponent<CanvasGroup>().alpha = 0;
        buttonParent.GetComponent<CanvasGroup>().alpha = 0;
        LeanTween.alphaCanvas(shadow.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(mask.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(buttonParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        shadow.GetComponent<RectTransform>().SetTop(145);
        shadow.GetComponent<RectTransform>().SetBottom(295);
        mask.SetTop(150);
        mask.SetBottom(300);
        image.SetBottom(0);
    }

    /// <summary>
    /// Loading the prefab is awaited, so the layout only expands after the panel exists. Because
    /// this is async void, a failed load is not reported back to the button.
    /// </summary>
    public async void OpenAccountCanvas()
    {
        accountCanvas = Instantiate(await Resource_Master.Get_GameObject("AccountCanvas"));
        // Polling starts only after `accountCanvas` is assigned; otherwise the loop would see null
        // at once and minimise straight away.
        StartCoroutine(CheckCanvas());
        ExpandMenu();
    }

    public async void OpenCredits()
    {
        GameObject credits = Instantiate(await Resource_Master.Get_GameObject("UI_Text_Display"));
        credits.GetComponent<UI_Text_Display>().Open_Menu(UI_Text_Display.display.credits);
    }

    public async void DisplayTOS()
    {
        GameObject credits = Instantiate(await Resource_Master.Get_GameObject("UI_Text_Display"));
        credits.GetComponent<UI_Text_Display>().Open_Menu(UI_Text_Display.display.agreements, "TermsOfUse");
    }

    public async void DisplayPricavyPolicy()
    {
        GameObject credits = Instantiate(await Resource_Master.Get_GameObject("UI_Text_Display"));
        credits.GetComponent<UI_Text_Display>().Open_Menu(UI_Text_Display.display.agreements, "PrivacyPolicy");
    }

    /// <summary>
    /// Checks once per frame. For example, a panel closed after 90 frames yields 90 times before
    /// `MinimiseMenu` runs.
    /// </summary>
    IEnumerator CheckCanvas()
    {
        while (accountCanvas != null)
        {
            yield return null;
        }
        MinimiseMenu();
    }

    public void ExpandMenu()
    {
        Debug.Log(mask.GetBottom());
        // Stops any value tweens still running on this object so that opposing layout animations
        // never drive the same offsets at once.
        LeanTween.cancel(gameObject);
        LeanTween.value(this.gameObject, SetShadowTop, shadow.GetComponent<RectTransform>().GetTop(), -10f, 0.5f).setEaseOutExpo();
        LeanTween.value(this.gameObject, SetShadowBottom, shadow.GetComponent<RectTransform>().GetBottom(), 80f, 0.5f).setEaseOutExpo();
        LeanTween.value(this.gameObject, SetMaskTop, mask.GetTop(), -5, 0.5f).setEaseOutExpo();
        LeanTween.value(this.gameObject, SetMaskBottom, mask.GetBottom(), 80, 0.5f).setEaseOutExpo();
        LeanTween.value(this.gameObject, SetImageBottom, image.GetBottom(), 400f, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(gradient, 0, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(buttonParent, 0, 0.5f).setEaseOutExpo();
        // Cleared immediately rather than after the fade, so the buttons cannot be pressed again
        // while the panel is open.
        buttonParent.interactable = false;
    }

    /// <summary>
    /// The targets 145/295/150/300 and 0 must stay equal to those in `OpenMenu`, or the two resting
    /// layouts would differ. Layout tweens take one second, while the fades take half a second.
    /// </summary>
    public void MinimiseMenu()
    {
        Debug.Log(mask.GetTop());
        LeanTween.cancel(gameObject);
        LeanTween.value(this.gameObject, SetShadowTop, shadow.GetComponent<RectTransform>().GetTop(), 145, 1f).setEaseOutExpo();
        LeanTween.value(this.gameObject, SetShadowBottom, shadow.GetComponent<RectTransform>().GetBottom(), 295, 1f).setEaseOutExpo();
        LeanTween.value(this.gameObject, SetMaskTop, mask.GetTop(), 150, 1f).setEaseOutExpo();
        LeanTween.value(this.gameObject, SetMaskBottom, mask.GetBottom(), 300, 1f).setEaseOutExpo();
        LeanTween.value(this.gameObject, SetImageBottom, image.GetBottom(), 0f, 1f).setEaseOutExpo();
        LeanTween.alphaCanvas(gradient, 1, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(buttonParent, 1, 0.5f).setEaseOutExpo();
        buttonParent.interactable = true;
    }

    void OnDisable()
    {
    }

    /// <summary>
    /// These setters are `LeanTween.value` callbacks. Each one receives the interpolated offset
    /// every frame and applies it to one edge.
    /// </summary>
    void SetShadowTop(float value)
    {
        shadow.GetComponent<RectTransform>().SetTop(value);
    }

    void SetShadowBottom(float value)
    {
        shadow.GetComponent<RectTransform>().SetBottom(value);
    }

    void SetMaskTop(float value)
    {
        mask.GetComponent<RectTransform>().SetTop(value);
    }

    void SetMaskBottom(float value)
    {
        mask.GetComponent<RectTransform>().SetBottom(value);
    }

    void SetImageBottom(float value)
    {
        image.GetComponent<RectTransform>().SetBottom(value);
    }

    //Sets the labels of the buttons for account, credits, terms of use, privacy policy
    void ButtonsTextDisplay()
    {
        // Key i labels the child at index i of `buttonParent`. Reordering the buttons therefore
        // requires reordering these keys, and at least four children must exist.
        Dictionary<int, string> stringTable = new Dictionary<int, string>() {
            {0, "PROFILE_OPEN_ACCOUNT_PANEL"},
            {1, "PROFILE_CREDITS"},
            {2, "PROFILE_TERMS_OF_USE"},
            {3, "PROFILE_PRIVACY_POLICY"}
        };

        for (int i = 0; i <= 3; i++)
        {
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", stringTable[i], buttonParent.transform.GetChild(i).GetComponentInChildren<TextMeshProUGUI>(), false);
        }
    }

    void PlatformTextDisplay()
    {
        Dictionary<RuntimePlatform, string> platformStrings = new Dictionary<RuntimePlatform, string>
        {
            { RuntimePlatform.WindowsEditor, "PLATFORM_WIN" },
            { RuntimePlatform.WindowsPlayer, "PLATFORM_WIN" },
            { RuntimePlatform.OSXEditor, "PLATFORM_MAC" },
            { RuntimePlatform.OSXPlayer, "PLATFORM_MAC" },
            { RuntimePlatform.LinuxEditor, "PLATFORM_LINUX" },
            { RuntimePlatform.LinuxPlayer, "PLATFORM_LINUX" },
            { RuntimePlatform.Android, "PLATFORM_ANDROID" },
            { RuntimePlatform.IPhonePlayer, "PLATFORM_IOS" }
        };

        // Platforms missing from the table, such as WebGL, fall through with this text used as the
        // lookup key.
        string stringRefference = "Platform - Unknown";

        if (platformStrings.ContainsKey(Application.platform))
        { 
            stringRefference = platformStrings[Application.platform];
        }
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", stringRefference, platformText, false);
    }
}
