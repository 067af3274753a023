/*
 * Plays a short full-screen popup for starting an interlude, unlocking a topic or receiving
 * mementos. Start subscribes to two EventManager events that open the interludeStart and
 * topicUnlock variants, and OnDestroy removes those same delegates. Init resets the panel, fills
 * in localized text and plays a sound for each type, fades in the title and subtitles after 0.5 s,
 * and schedules HideAnim at 3 s. isOpen makes overlapping requests wait until the previous popup
 * has faded out.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class UI_Story_Interlude_Popup : MonoBehaviour
{
    public enum displayType
    {
        mementoUnlock,interludeStart,topicUnlock
    }

    public TextMeshProUGUI title;
    public TextMeshProUGUI subtitleA;
    public TextMeshProUGUI subtitleB;
    public CanvasGroup animParent;
    public CanvasGroup gradient;

    public CanvasGroup interludeIcon;
    public CanvasGroup mementoIcon;

    public CanvasGroup subtitleParent;

    /// <summary>
    /// True from Init until the fade-out in HideAnim completes. Later Init calls poll every 0.1 s
    /// until then.
    /// </summary>
    bool isOpen;

    /// <summary>
    /// Kept in fields so OnDestroy can unsubscribe the exact delegate instances registered in
    /// Start.
    /// </summary>
    UnityAction interludeStartListener;
    UnityAction interludeUnlockListener;
    // Start is called before the first frame update
    void Start()
    {
        interludeStartListener = () =>
        {
            Init(displayType.interludeStart, 0);
        };

        interludeUnlockListener = () =>
        {
            Init(displayType.topicUnlock, 0);
        };

        EventManager.StartListening("interludeStart", interludeStartListener);

        EventManager.StartListening("interludeUnlock", interludeUnlockListener);

    }

    /// <summary>
    /// value is shown only for mementoUnlock, as "+value"; both event listeners pass 0.
    /// </summary>
    public void Init(displayType type, int value)
    {
        // For example, an Init at 0 s starts hiding at 3 s and clears isOpen at about 4 s, so a
        // queued request runs on the first poll after that.
        if(isOpen)
        {
            LeanTween.delayedCall(gameObject, 0.1f, () =>
            {
                Init(type, value);
            });
            return;
        }
        // Set before any animation so that requests arriving during this popup queue up.
        isOpen = true;
        //Prepare variables
        LeanTween.cancel(animParent.gameObject);
        // Cancelling tweens on title.gameObject also stops the spacing tween from a previous
        // popup. Every element is then reset to hidden and slightly enlarged, so each showing
        // starts from the same state.
        LeanTween.cancel(title.gameObject);
        LeanTween.alphaCanvas(animParent, 1, 0.5f).setEaseOutExpo();
        gradient.alpha = 0;
        interludeIcon.alpha = 0;
        mementoIcon.alpha = 0;
        title.GetComponent<CanvasGroup>().alpha = 0;
        subtitleParent.alpha = 0;

        interludeIcon.GetComponent<RectTransform>().localScale = new Vector2(1.2f, 1.2f);
        mementoIcon.GetComponent<RectTransform>().localScale = new Vector2(1.2f, 1.2f);
        title.GetComponent<RectTransform>().localScale = new Vector2(1.1f, 1.1f);



        LeanTween.cancel(gradient.gameObject);

        subtitleA.gameObject.SetActive(false);
        subtitleB.gameObject.SetActive(false);

        // Input is blocked by default; only topicUnlock makes the panel clickable.
        animParent.interactable = false;
        animParent.blocksRaycasts = false;

        switch (type)
        {
            case displayType.mementoUnlock:
                LeanTween.scale(mementoIcon.GetComponent<RectTransform>(), Vector3.one, 2).setEaseOutExpo();
                LeanTween.alphaCanvas(mementoIcon, 1, 0.5f).setEaseOutExpo();

                GetComponent<Text_Resrouces>().Get_String("StoryText", "MEMENTO_RECEIVED_TITLE", title);
                subtitleA.text = "+"+value;
                GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_MEMENTOS", subtitleB);

                subtitleA.gameObject.SetActive(true);
                subtitleB.gameObject.SetActive(true);
         
                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_MementoReceived_Sound");

                break;

            case displayType.interludeStart:
                LeanTween.scale(interludeIcon.GetComponent<RectTransform>(), Vector3.one, 2).setEaseOutExpo();
                LeanTween.alphaCanvas(interludeIcon, 1, 0.5f).setEaseOutExpo();

                GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_INTRO_TITLE", title);
                GetComponent<Text_Resrouces>().Get_String("StoryText", "INTERLUDE_INTRO_SUBTITLE", subtitleA);

                subtitleA.gameObject.SetActive(true);
                AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_BeginInterlude_Sound");

                break;
            case displayType.topicUnlock:
                LeanTween.scale(mementoIcon.GetComponent<RectTransform>(), Vector3.one, 2).setEaseOutExpo();
                LeanTween.alphaCanvas(mementoIcon, 1, 0.5f).setEaseOutExpo();


                GetComponent<Text_Resrouces>().Get_String("StoryText", "MEMENTO_UNLOCK_TITLE", title);
                GetComponent<Text_Resrouces>().Get_String("StoryText", "MEMENTO_UNLOCK_SUBTITLE", subtitleA);

                subtitleA.gameObject.SetActive(true);

                animParent.interactable = true;
                animParent.blocksRaycasts = true;
                  AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_FocusMementosUnlockTopic_Sound");

                break;
        }
      
        PlayerSaveObj playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            LeanTween.alphaCanvas(gradient, 1, 0.5f).setEaseOutExpo();

            LeanTween.alphaCanvas(subtitleParent, 1, 0.5f).setEaseOutExpo();

            LeanTween.alphaCanvas(title.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            LeanTween.scale(title.GetComponent<RectTransform>(), Vector3.one, 2).setEaseOutExpo();

            // Locales 1 and 2 widen the title spacing from -5 to 30, and other locales to 15, over
            // 15 s. The tween outlives the 3 s display and is cancelled by the next Init.
            if (playerSave.GetLocale() == 1 || playerSave.GetLocale() == 2)
            {
                LeanTween.value(title.gameObject, UpdateTextSpacing, -5, 30, 15).setEaseOutExpo();
            }else
            {
                LeanTween.value(title.gameObject, UpdateTextSpacing, -5, 15, 15).setEaseOutExpo();
            }
        });

        // Hiding is scheduled on this object, 3 s after the show starts.
        LeanTween.delayedCall(gameObject, 3, HideAnim);

    }


    void UpdateTextSpacing(float value)
    {
        title.characterSpacing = value;
    }

    /// <summary>
    /// Fades the panel out over 1 s and clears isOpen only when the fade ends. Input is switched
    /// off at once.
    /// </summary>
    void HideAnim()
    {

        LeanTween.cancel(animParent.gameObject);

        LeanTween.alphaCanvas(animParent, 0, 1).setEaseOutExpo().setOnComplete(() =>
        {
            isOpen = false;
        });

        animParent.interactable = false;
        animParent.blocksRaycasts = false;
    }

    /// <summary>
    /// Unsubscribes the two listeners registered in Start, using the stored delegates.
    /// </summary>
    private void OnDestroy()
    {
        EventManager.StopListening("interludeStart", interludeStartListener);

        EventManager.StopListening("interludeUnlock", interludeUnlockListener);
    }
}
