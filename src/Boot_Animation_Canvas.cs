/*
 * Plays the start-up splash sequence, then hands off to login and the splash menu. Start fades out
 * any music and calls Boot_Animation_1, which schedules fades and calls Boot_Animation_2 after 4
 * seconds. Boot_Animation_2 calls Group2_Animation after 0.3 seconds; that method pulses the stars
 * and starts a loading canvas, which triggers the version and whitelist checks. ConnectToServer
 * goes straight to MoveToSplash when no login token is saved, and otherwise waits for the
 * "FinishLoggingIn" event. MoveToSplash fades this canvas out, instantiates the splash canvas and
 * destroys this object one second later.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class Boot_Animation_Canvas : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup background;
    [SerializeField]
    private CanvasGroup group1;
    [SerializeField]
    private CanvasGroup group2;

    [SerializeField]
    private CanvasGroup star1;
    [SerializeField]
    private CanvasGroup star2;
    [SerializeField]
    private CanvasGroup star3;
    [SerializeField]
    private CanvasGroup star4;
    [SerializeField]
    private CanvasGroup star5;

    [SerializeField]
    private PlayerSaveObj playerSave = null;

    [SerializeField]
    private Sprite godStar = null;
    [SerializeField]
    private Sprite devilStar = null;

    [SerializeField]
    private Image skLogo;
    [SerializeField]
    private Image skLogoFill;

    void Start()
    {
        // Fading out any music since this is the start of the game
        try
        {
            // Any exception thrown here is discarded so the boot sequence below still starts.
            AudioControlSystem.FadeoutAll();
        }
        catch { }
        Boot_Animation_1();
    }

    public void Boot_Animation_1()
    {
        // All three groups start invisible. Counting from this call, group1 and the logo fade in
        // at 1 s, the music starts at 3.5 s and the second stage begins at 4 s.
        background.alpha = 0;
        group1.alpha = 0;
        group2.alpha = 0;
        LeanTween.delayedCall(1.0f, () => { LeanTween.alphaCanvas(group1, 1f, 0.5f).setEaseOutExpo(); });//First background color transition


        LeanTween.delayedCall(1.0f, () => { LeanTween.alphaCanvas(skLogo.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo(); });
        LeanTween.delayedCall(3.5f, () => { AudioControlSystem.PlayMusic("event:/Music/m21 Splash Login"); });

        LeanTween.delayedCall(4f, () => { Boot_Animation_2(); });//Transition to Boot_Animation_2

        if (!playerSave.hasInitalised) { playerSave.Init(); } //make sure the file is initialised before pulling the light-dark val
        Color tintBG;
        // The skin is read synchronously while every fade is delayed, so the star sprites and tint
        // are in place before anything becomes visible. The same tint colors both the background
        // and the logo fill.
        if (playerSave.lightSkin)
        {
            ColorUtility.TryParseHtmlString("#230000", out tintBG);
            star1.GetComponent<Image>().sprite = godStar;
            star2.GetComponent<Image>().sprite = godStar;
            star3.GetComponent<Image>().sprite = godStar;
            star4.GetComponent<Image>().sprite = godStar;
            star5.GetComponent<Image>().sprite = godStar;
        }
        else
        {
            ColorUtility.TryParseHtmlString("#231027", out tintBG);

            star1.GetComponent<Image>().sprite = devilStar;
            star2.GetComponent<Image>().sprite = devilStar;
            star3.GetComponent<Image>().sprite = devilStar;
            star4.GetComponent<Image>().sprite = devilStar;
            star5.GetComponent<Image>().sprite = devilStar;
        }
        background.GetComponent<Image>().color = tintBG;
        skLogoFill.color = tintBG;
    }

    public void Boot_Animation_2()
    {
        // Fades out group1 and the logo while moving the logo, and fades in the filled logo.
        // Group2 appears 0.3 s later at 1.1 scale and shrinks back to 1.
        LeanTween.alphaCanvas(group1, 0f, 0.5f).setEaseOutExpo();

        LeanTween.alphaCanvas(skLogo.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseInExpo();
        LeanTween.moveY(skLogo.GetComponent<RectTransform>(), -55.0f, 0.5f).setEaseInExpo();
        LeanTween.alphaCanvas(skLogoFill.GetComponent<CanvasGroup>(), 1f, 0.4f).setEaseInExpo();
        LeanTween.moveZ(skLogo.GetComponent<RectTransform>(), -930f, 0.5f).setEaseInExpo();

        LeanTween.delayedCall(0.3f, () => { LeanTween.alphaCanvas(group2, 1f, 0.5f).setEaseOutExpo(); });//Delayed Star fade in and Unfade out of the Group 2
        // The scale is set inside a delayed call so group2 is enlarged only when it begins to fade
        // in.
        LeanTween.delayedCall(0.3f, () => { group2.GetComponent<RectTransform>().localScale = new Vector3(1.10f, 1.10f, 1f); });
        LeanTween.delayedCall(0.3f, () => { LeanTween.scale(group2.gameObject, Vector3.one, 0.3f).setEaseOutExpo(); });//Star scale transition

        LeanTween.delayedCall(0.3f, () => { Group2_Animation(); });//Transition to animation group 2
    }

    public void Group2_Animation()
    {
        LeanTween.alphaCanvas(background, 1f, 1f).setEaseOutExpo();

        //Stars have a animation of scaling down fading in and scaling up + fading out with another offset copy to look like a pulse
        star1.alpha = 0;
        star2.alpha = 0;
        star3.alpha = 0;
        star4.alpha = 0;
        star5.alpha = 0;
        star1.GetComponent<RectTransform>().localScale = new Vector3(0.70f, 0.70f, 1.00f);
        star2.GetComponent<RectTransform>().localScale = new Vector3(0.70f, 0.70f, 1.00f);
        star3.GetComponent<RectTransform>().localScale = new Vector3(0.70f, 0.70f, 1.00f);
        star4.GetComponent<RectTransform>().localScale = new Vector3(0.70f, 0.70f, 1.00f);
        star5.GetComponent<RectTransform>().localScale = new Vector3(0.70f, 0.70f, 1.00f);

        //Star fade in
        LeanTween.delayedCall(0.0f, () => { LeanTween.alphaCanvas(star1, 1f, 0.2f).setEaseOutExpo(); });
        LeanTween.delayedCall(0.1f, () => { LeanTween.alphaCanvas(star2, 1f, 0.2f).setEaseOutExpo(); });
        LeanTween.delayedCall(0.2f, () => { LeanTween.alphaCanvas(star3, 1f, 0.2f).setEaseOutExpo(); });

        //Star scale transition
        LeanTween.delayedCall(0.0f, () => { LeanTween.scale(star1.gameObject, Vector3.one, 0.3f).setEaseOutExpo(); });
        LeanTween.delayedCall(0.1f, () => { LeanTween.scale(star2.gameObject, Vector3.one, 0.3f).setEaseOutExpo(); });
        LeanTween.delayedCall(0.2f, () => { LeanTween.scale(star3.gameObject, Vector3.one, 0.3f).setEaseOutExpo(); });

        //Star unfade in
        LeanTween.delayedCall(0.4f, () => { LeanTween.alphaCanvas(star1, 0f, 0.3f).setEaseOutExpo(); });
        LeanTween.delayedCall(0.5f, () => { LeanTween.alphaCanvas(star2, 0f, 0.3f).setEaseOutExpo(); });
        LeanTween.delayedCall(0.6f, () => { LeanTween.alphaCanvas(star3, 0f, 0.3f).setEaseOutExpo(); });

        // The loading canvas is created now but started at 0.6 s, when star3 starts fading out. By
        // then the login interface that was last instantiated must exist, because the version and
        // whitelist calls go through it.
        GameObject loadingcanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas"));

        LeanTween.delayedCall(0.6f, () =>
        {
            loadingcanvas.GetComponent<LoadingCanvasComponent>().Start_Loading(LoadingCanvasComponent.state.noBackground);

            Login_Menu_Interface.lastInstantiatedInterface.CheckVersion();
            Login_Menu_Interface.lastInstantiatedInterface.GetWhitelists();
        });
    }

    public void ConnectToServer()
    {
        // An empty saved token skips login. Otherwise MoveToSplash is subscribed before the token
        // login starts, so it is listening when "FinishLoggingIn" fires.
        playerSave.TryLoadFromFile();
        if (playerSave.loginToken.value == "")
        {
            MoveToSplash();
            return;
        }
        EventManager.StartListening("FinishLoggingIn", MoveToSplash);

        Login_Menu_Interface.lastInstantiatedInterface.LoginWithToken(playerSave.loginToken.value);

    }

    public async void MoveToSplash()
    {
        // Removes itself from "FinishLoggingIn" so a later trigger does not run it again.
        EventManager.StopListening("FinishLoggingIn", MoveToSplash);
        EventManager.TriggerEvent("FinishLoading");
        LeanTween.alphaCanvas(background, 0f, 0.20f).setEaseOutExpo();
        LeanTween.alphaCanvas(group2, 0f, 0.20f).setEaseOutExpo();

        // The fades above run while the splash prefab loads. Both delayed calls are tied to this
        // object: the splash menu opens 0.5 s after the load finishes, and this canvas is
        // destroyed after 1 s.
        GameObject go = await Resource_Master.Get_GameObject("SplashCanvas");
        GameObject splash = Instantiate(go);
        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            splash.GetComponent<SpashScreenCanvas>().Open_Menu();
        });
        LeanTween.delayedCall(gameObject, 1f, () =>
        {
            Destroy(gameObject);
        });
    }



}
