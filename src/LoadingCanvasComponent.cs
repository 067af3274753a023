/*
 * A loading overlay that animates in, can load a scene asynchronously, and then fades out and
 * destroys itself. Start_Loading resets every layer and plays staggered tweens chosen by the
 * display state and the saved skin; its overloads add text or a scene load. Load_Scene keeps the
 * overlay alive across the single-mode load and calls Finish_Loading itself unless told to wait.
 * In that case the FinishLoading event, subscribed in Start_Loading, triggers it instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using TMPro;

public class LoadingCanvasComponent : MonoBehaviour
{
    /// <summary>
    /// noBackground has no case in Start_Loading, so only the content, bars and stars appear.
    /// </summary>
    public enum state { noBackground , fullBackgrund , overlayBar };
       
    [SerializeField] CanvasGroup backgroundFull;
    [SerializeField] CanvasGroup gradientPartial;
    [SerializeField] CanvasGroup backgrounPartial;
    [SerializeField] CanvasGroup contentParent;
    [SerializeField] TextMeshProUGUI text;
    [SerializeField] CanvasGroup leftStar;
    [SerializeField] CanvasGroup rightStar;
    [SerializeField] CanvasGroup leftBar;
    [SerializeField] CanvasGroup rightBar;
    [SerializeField] Sprite godStar;
    [SerializeField] Sprite devilStar;

    public PlayerSaveObj playerSave;
    public UnityEvent loadEvent;

    /// <summary>
    /// When true, Load_Scene leaves the overlay up after the scene loads and waits for the
    /// FinishLoading event.
    /// </summary>
    bool sceneWaitToLoad = false;

    AsyncOperation asyncLoad;

    void Start()
    {
        

    }

    public void Start_Loading(state displayState)
    {
        System.GC.Collect ();

        EventManager.StartListening("FinishLoading", Finish_Loading);

        // Blocking raycasts and clearing the selection keep input from reaching the UI underneath
        // while loading.
        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = true;
        EventSystem.current.SetSelectedGameObject(null);
        backgroundFull.alpha = 0;
        gradientPartial.alpha = 0;
        backgrounPartial.alpha = 0;
        contentParent.alpha = 0;

        switch (displayState) {
            case state.fullBackgrund:
                LeanTween.alphaCanvas(backgroundFull, 1, 0.4f).setEaseOutExpo();
                break;

            case state.overlayBar:
                LeanTween.alphaCanvas(gradientPartial, 1, 0.4f).setEaseOutExpo();
                LeanTween.alphaCanvas(backgrounPartial, 1, 0.4f).setEaseOutExpo();
                backgrounPartial.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
                LeanTween.scale(backgrounPartial.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
                break;

            default: break;
        }

        LeanTween.alphaCanvas(contentParent, 1, 0.4f).setEaseOutExpo();
        // The content starts at scale 1.1 and settles to 1 over 0.5 seconds while it fades in over
        // 0.4 seconds.
        contentParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
        LeanTween.scale(contentParent.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();

        leftBar.alpha = 0;
        rightBar.alpha = 0;
        // The bars start offset by 1100. After 0.4 seconds they fade in over 0.5 seconds and slide
        // to 0 over 2 seconds through the helper callbacks.
        leftBar.GetComponent<RectTransform>().SetLeft(1100);
        rightBar.GetComponent<RectTransform>().SetRight(1100);
        LeanTween.delayedCall(gameObject, 0.4f, () => {
            LeanTween.alphaCanvas(leftBar, 1, 0.5f).setEaseOutExpo();
        });
        LeanTween.delayedCall(gameObject, 0.4f, () => {
            LeanTween.alphaCanvas(rightBar, 1, 0.5f).setEaseOutExpo();
        });
        LeanTween.delayedCall(gameObject, 0.4f, () => {
            LeanTween.value(leftBar.gameObject, leftBarAnimationHelper, 1100 , 0, 2).setEaseOutExpo();
        });
        LeanTween.delayedCall(gameObject, 0.4f, () => {
            LeanTween.value(rightBar.gameObject, rightBarAnimationHelper, 1100, 0, 2).setEaseOutExpo();
        });

        leftStar.alpha = 0;
        rightStar.alpha = 0;
        // The stars start at scale 1.2. After 0.3 seconds they fade in and shrink back to 1.
        leftStar.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1);
        rightStar.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1);
        LeanTween.delayedCall(gameObject, 0.3f, () => {
            LeanTween.alphaCanvas(leftStar, 1, 0.5f).setEaseOutExpo();
        });
        LeanTween.delayedCall(gameObject, 0.3f, () => {
            LeanTween.alphaCanvas(rightStar, 1, 0.5f).setEaseOutExpo();
        });
        LeanTween.delayedCall(gameObject, 0.3f, () => {
            LeanTween.scale(leftStar.GetComponent<RectTransform>(), Vector3.one, 0.3f).setEaseOutExpo();
        });
        LeanTween.delayedCall(gameObject, 0.3f, () => {
            LeanTween.scale(rightStar.GetComponent<RectTransform>(), Vector3.one, 0.3f).setEaseOutExpo();
        });

        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        Color bgColor;

        if (playerSave.lightSkin) {
            // The light skin uses godStar and the dark skin uses devilStar; the background color
            // also differs.
            ColorUtility.TryParseHtmlString("#230000", out bgColor);
            leftStar.GetComponent<Image>().sprite = godStar;
            rightStar.GetComponent<Image>().sprite = godStar;                 
        }
        else {
            ColorUtility.TryParseHtmlString("#231027", out bgColor);
            leftStar.GetComponent<Image>().sprite = devilStar;
            rightStar.GetComponent<Image>().sprite = devilStar;
        }

        // The full and partial backgrounds share the chosen color, so either display state matches
        // the skin.
        backgroundFull.GetComponent<Image>().color = bgColor;
        backgrounPartial.GetComponent<Image>().color = bgColor;
    }

    public void Start_Loading(state displayState, string localisationTable, string localisationKey) {
        Start_Loading(displayState);
        UpdateText(localisationTable, localisationKey);
    }

    /// <summary>
    /// Passing wait as true leaves the overlay up after loading until the FinishLoading event
    /// arrives.
    /// </summary>
    public void Start_Loading(state displayState, int sceneID, bool wait = false)
    {
        Start_Loading(displayState);
        sceneWaitToLoad = wait;
        StartCoroutine(Load_Scene(sceneID));
    }

    /// <summary>
    /// Starts a scene load without replaying the intro animation; the overlay's display stays as it
    /// is.
    /// </summary>
    public void Finish_Loading_Scene(int sceneID)
    {
        StartCoroutine(Load_Scene(sceneID)); 
    }

    /// <summary>
    /// Called on each update of the 1100-to-0 value tween with the current offset.
    /// </summary>
    void leftBarAnimationHelper(float value)
    {
        leftBar.GetComponent<RectTransform>().SetLeft(value);
    }

    void rightBarAnimationHelper(float value)
    {
        rightBar.GetComponent<RectTransform>().SetRight(value);
    }

    public void Finish_Loading()
    {
        // The listener is removed first because the object is destroyed 0.2 seconds later.
        EventManager.StopListening("FinishLoading", Finish_Loading);

        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = false;
        // Each bar jumps to an offset of 1157 on its opposite edge before the canvas fades out
        // over 0.2 seconds.
        leftBar.GetComponent<RectTransform>().SetRight(1157); rightBar.GetComponent<RectTransform>().SetLeft(1157);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();
        // loadEvent fires at 0.1 seconds, while the overlay is still fading, and the object is
        // destroyed at 0.2 seconds when the fade ends.
        if (loadEvent != null) {
            Debug.Log("invoke load method");
            LeanTween.delayedCall(gameObject, 0.1f, () => {
                loadEvent.Invoke();
            });
        }
        LeanTween.delayedCall(gameObject, 0.2f, () => {
            Destroy(gameObject);
        });
    }

    public void UpdateText(string localisationTable, string localisationKey)
    {
        gameObject.GetComponent<Text_Resrouces>().Get_String(localisationTable, localisationKey, text, true);
    }

    IEnumerator Load_Scene(int sceneID)
    {
        float totalTime = 0;
        // Keeps the overlay alive through the Single-mode load, which unloads the current scene.
        DontDestroyOnLoad(this.gameObject);
        // The 0.4-second wait lets the intro fades finish before assets are released and loading
        // starts.
        yield return new WaitForSeconds(0.4f);

        if (Resource_Master.trialCaching) {
            Resource_Master.Clear_Trial_Cache();
        }
        else {
            Resource_Master.Release_Assets();
        }

        asyncLoad = SceneManager.LoadSceneAsync(sceneID, LoadSceneMode.Single);

        // totalTime adds up frame times until the load reports that it is done.
        while (!asyncLoad.isDone) { 
            totalTime += Time.deltaTime;
            yield return null;
        }

        // A fast load gets one extra full second rather than being topped up to one second. For
        // example, a 0.3-second load keeps the overlay up for 1.3 seconds after the first
        // 0.4-second wait.
        if (totalTime < 1f) {
            yield return new WaitForSeconds(1f);
        }

        if (!sceneWaitToLoad) { Finish_Loading(); }
    }
}
