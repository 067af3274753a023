/*
 * Drives a single control bar that shows a localized title with a fade-and-slide, fades the whole
 * bar in and out, and tints it to one of two fixed colours chosen by a flag in the player save.
 * The static instance always points at the newest bar to wake. The bar's own camera is kept
 * stacked onto whichever camera is currently main. DisplayTitle keeps one step of title history
 * for DisplayLastTitle, and ReloadTitle redraws after a locale change.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering.Universal;

public class ControlBarRemaster : MonoBehaviour
{
    [SerializeField]
    private GameObject controlBar;

    [SerializeField]
    private TextMeshProUGUI title;

    [SerializeField]
    private TextMeshProUGUI subtitle;

    [SerializeField]
    private PlayerSaveObj playerSave;

    public static ControlBarRemaster instance;

    public Camera currentCam;

    private string currentTitle;
    private int currentLoc;
    private string lastTitle;

    private Color start;
    private Color end;

    private bool barShown;

    private void Awake()
    {
        // A second copy destroys the older copy's whole GameObject, so the most recently awoken
        // bar wins.
        if (instance != null)
        {
            Destroy(instance.gameObject);
        }
        instance = this;

        UpdateAccentBar();
        // Skin changes tween the colour, while the initial colour set just above is applied
        // instantly.
        EventManager.StartListening("updateSkin", delegate ()
        {
            UpdateBarColour(playerSave.lightSkin);
        });
    }

    // Update is called once per frame
    void Update()
    {
        // Runs only when the main camera changes, adding this object's Camera to the new main
        // camera's URP camera stack so the bar keeps rendering across camera switches.
        if (Camera.main != currentCam)
        {
            currentCam = Camera.main;

            var cameraData = currentCam.GetUniversalAdditionalCameraData();
            cameraData.cameraStack.Add(gameObject.GetComponent<Camera>());
        }
    }

    private void UpdateAccentBar()
    {
        Color tempColor;
        if (playerSave.lightSkin)
        {
            ColorUtility.TryParseHtmlString("#230000", out tempColor);
        }
        else
        {
            ColorUtility.TryParseHtmlString("#301D36", out tempColor);
        }
        controlBar.GetComponent<Image>().color = tempColor;
    }

    public void SetBarColour(bool isGod)
    {
        Color tempColor;
        if (isGod)
        {
            ColorUtility.TryParseHtmlString("#230000", out tempColor);
        }
        else
        {
            ColorUtility.TryParseHtmlString("#301D36", out tempColor);
        }
        controlBar.GetComponent<Image>().color = tempColor;
    }

    public void UpdateBarColour(bool isGod)
    {
        LeanTween.cancel(gameObject);

        // Starting from the current colour lets a skin change made during a running transition
        // continue from wherever the previous tween had got to.
        start = controlBar.GetComponent<Image>().color;

        if (isGod)
        {
            ColorUtility.TryParseHtmlString("#230000", out end);
        }
        else
        {
            ColorUtility.TryParseHtmlString("#301D36", out end);
        }

        LeanTween.value(this.gameObject, TransitionHelper, 0f, 1f, 0.2f).setEaseOutExpo();
    }

    private void TransitionHelper(float value)
    {
        controlBar.GetComponent<Image>().color = Color.Lerp(start, end, value);
    }

    public void DisplayTitle(string titleKey)
    {
        // The same key in the same locale is ignored, so ReloadTitle only redraws after the
        // language has changed.
        if (titleKey.Equals(currentTitle) && currentLoc == playerSave.locale.value)
        {
            return;
        }

        barShown = true;
        LeanTween.cancel(controlBar);

        LeanTween.alphaCanvas(controlBar.GetComponent<CanvasGroup>(), 1f, 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(title.GetComponent<CanvasGroup>(), 0f, 0.2f).setEaseOutExpo().setOnComplete(
            delegate
            {
                // Runs on the fade-out's completion, so the text changes only once the old title
                // is fully transparent.
                gameObject.GetComponent<Text_Resrouces>().Get_String("ControlBarText", titleKey, title, true);
            }
        );
        // At 0.2 s the title jumps to x = 130, then from 0.21 s it slides to x = 95, a 35-unit
        // move to the left.
        LeanTween.delayedCall(title.gameObject, 0.2f, delegate
        {
            title.GetComponent<RectTransform>().anchoredPosition = new Vector2(130f, 43f);
        });
        LeanTween.delayedCall(title.gameObject, 0.21f, delegate
        {
            LeanTween.moveX(title.GetComponent<RectTransform>(), 95f, 0.2f).setEaseOutExpo();
        });

        // Only one step of history is kept: after showing A then B, DisplayLastTitle shows A and
        // makes B the last title, so repeated calls alternate between the two.
        lastTitle = currentTitle;
        currentTitle = titleKey;
        currentLoc = playerSave.locale.value;
    }

    public void ReloadTitle()
    {
        DisplayTitle(currentTitle);
    }

    public void DisplayLastTitle()
    {
        if (lastTitle != null && lastTitle != "")
        {
            DisplayTitle(lastTitle);
        }
    }

    public void HideBar()
    {
        LeanTween.cancel(controlBar);

        LeanTween.alphaCanvas(controlBar.GetComponent<CanvasGroup>(), 0f, 0.2f).setEaseOutExpo();

        // The flag changes at once, not when the 0.2 s fade finishes.
        barShown = false;
    }

    public void ShowBar()
    {
        LeanTween.cancel(controlBar);
        LeanTween.alphaCanvas(controlBar.GetComponent<CanvasGroup>(), 1f, 0.2f).setEaseOutExpo();
        barShown = true;
    }

    public bool GetBarShown()
    {
        return barShown;
    }
}
