/*
 * Runs the trial result panel. Show_Anim fades the whole panel in, starts its video, fills both
 * result texts and animates only the winning side. Hide_Anim fades the panel out and then stops
 * the video. The isDisplayed flag blocks another Show_Anim until a hide's 0.5 second delayed
 * callback has run, so shows and hides must alternate. Tweens are keyed to this object, to the two
 * side objects and to the label at child 3 of child 1 of each side, which is why every show
 * cancels those first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

public class UI_Trial_Win : MonoBehaviour
{
    /// <summary>
    /// Each side needs a CanvasGroup and a RectTransform. Its child 1 must have at least four
    /// children, and the fourth needs a RectTransform and a TextMeshProUGUI.
    /// </summary>
    [SerializeField] GameObject god;
    [SerializeField] GameObject devil;

    [SerializeField] TextMeshProUGUI godText;
    [SerializeField] TextMeshProUGUI devilText;

    /// <summary>
    /// Set at the end of a show and cleared only inside Hide_Anim's delayed callback.
    /// </summary>
    bool isDisplayed;

    private void Update()
    {
    }

    public void Show_Anim(bool godWin)
    {
        if (isDisplayed)
        {
            Debug.LogWarning("Tried to call UI_Trial_Win to display multiple times.");
            return;
        }

        // Old tweens are cleared before both sides are reset to alpha 0, so a leftover fade or
        // scale cannot keep overwriting the new values.
        LeanTween.cancel(gameObject);
        LeanTween.cancel(god);
        LeanTween.cancel(devil);

        LeanTween.cancel(god.transform.GetChild(1).GetChild(3).gameObject);
        LeanTween.cancel(devil.transform.GetChild(1).GetChild(3).gameObject);

        god.GetComponent<CanvasGroup>().alpha = 0;
        devil.GetComponent<CanvasGroup>().alpha = 0;

        // The panel fades in over 0.5 seconds. Only the winning side gets its own fade below, so
        // the losing side stays at alpha 0.
        LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        GetComponent<VideoPlayer>().Play();

        // Both texts are filled on every show, even though only the winner's side becomes visible.
        GetComponent<Text_Resrouces>().Get_String("TrialText", "MUKAKI_WIN", devilText, false);
        GetComponent<Text_Resrouces>().Get_String("TrialText", "MAKARI_WIN", godText, false);

        // Clears the current UI selection while the panel comes up.
        EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);

        if (godWin)
        {
            LeanTween.alphaCanvas(god.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            // The scale is set above 1 and then tweened back so the side settles in. The frame
            // goes from 1.1 to 1 and its label from 1.3 to 1, each over one second.
            god.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
            LeanTween.scale(god.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
            god.transform.GetChild(1).GetChild(3).GetComponent<RectTransform>().localScale = new Vector3(1.3f, 1.3f, 1);
            LeanTween.scale(god.transform.GetChild(1).GetChild(3).GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
            // The label's character spacing runs from -5 to 10 over 5 seconds through
            // UpdateGodSpacing. The devil branch runs from -5 to 15 over 20 seconds instead.
            LeanTween.value(god, UpdateGodSpacing, -5, 10, 5f).setEaseOutExpo();
        }
        else 
        {
            LeanTween.alphaCanvas(devil.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            devil.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
            LeanTween.scale(devil.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
            devil.transform.GetChild(1).GetChild(3).GetComponent<RectTransform>().localScale = new Vector3(1.3f, 1.3f, 1);
            LeanTween.scale(devil.transform.GetChild(1).GetChild(3).GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
            LeanTween.value(devil, UpdateDevilSpacing, -5, 15, 20f).setEaseOutExpo();
        }

        // The timer stop waits 0.2 seconds and is keyed to this object, so a Hide_Anim within that
        // window cancels it.
        if (Trial_Timer_System.me != null) LeanTween.delayedCall(gameObject, 0.2f, 
            () => Trial_Timer_System.me.Stop_All_Timers(true));

        isDisplayed = true;
    }

    /// <summary>
    /// Same sequence as the other overload, then delayedEvent runs delayTime seconds after this
    /// call, in parallel with the animations.
    /// </summary>
    public void Show_Anim(bool godWin, float delayTime, UnityEngine.Events.UnityAction delayedEvent)
    {
        if (isDisplayed)
        {
            Debug.LogWarning("Tried to call UI_Trial_Win to display multiple times.");
            return;
        }

        LeanTween.cancel(gameObject);
        LeanTween.cancel(god);
        LeanTween.cancel(devil);

        LeanTween.cancel(god.transform.GetChild(1).GetChild(3).gameObject);
        LeanTween.cancel(devil.transform.GetChild(1).GetChild(3).gameObject);

        god.GetComponent<CanvasGroup>().alpha = 0;
        devil.GetComponent<CanvasGroup>().alpha = 0;

        LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        GetComponent<VideoPlayer>().Play();

        GetComponent<Text_Resrouces>().Get_String("TrialText", "MUKAKI_WIN", devilText, false);
        GetComponent<Text_Resrouces>().Get_String("TrialText", "MAKARI_WIN", godText, false);

        EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);

        if (godWin)
        {
            LeanTween.alphaCanvas(god.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            god.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
            LeanTween.scale(god.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
            god.transform.GetChild(1).GetChild(3).GetComponent<RectTransform>().localScale = new Vector3(1.3f, 1.3f, 1);
            LeanTween.scale(god.transform.GetChild(1).GetChild(3).GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
            LeanTween.value(god, UpdateGodSpacing, -5, 10, 5f).setEaseOutExpo();
        }
        else
        {
            LeanTween.alphaCanvas(devil.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            devil.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
            LeanTween.scale(devil.GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
            devil.transform.GetChild(1).GetChild(3).GetComponent<RectTransform>().localScale = new Vector3(1.3f, 1.3f, 1);
            LeanTween.scale(devil.transform.GetChild(1).GetChild(3).GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
            LeanTween.value(devil, UpdateDevilSpacing, -5, 15, 20f).setEaseOutExpo();
        }

        isDisplayed = true;

        if (Trial_Timer_System.me != null) LeanTween.delayedCall(gameObject, 0.2f,
            () => Trial_Timer_System.me.Stop_All_Timers(true));

        // This call is not keyed to gameObject, so Hide_Anim's cancel does not stop it.
        // delayedEvent still runs if the panel is hidden first.
        LeanTween.delayedCall(delayTime, delayedEvent.Invoke);
    }

    /// <summary>
    /// LeanTween calls this on every tween update with the current value, and the label is looked
    /// up again each time.
    /// </summary>
    void UpdateGodSpacing(float value)
    {
        god.transform.GetChild(1).GetChild(3).GetComponent<TextMeshProUGUI>().characterSpacing = value;
    }

    void UpdateDevilSpacing(float value)
    {
        devil.transform.GetChild(1).GetChild(3).GetComponent<TextMeshProUGUI>().characterSpacing = value;
    }

    /// <summary>
    /// Cancelling tweens on gameObject also drops a pending timer stop and any earlier hide's
    /// delayed callback, so a repeated hide restarts the 0.5 second wait.
    /// </summary>
    public void Hide_Anim()
    {
        LeanTween.cancel(gameObject);
        LeanTween.cancel(god);
        LeanTween.cancel(devil);

        LeanTween.alphaCanvas(this.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();

        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            isDisplayed = false;
            GetComponent<VideoPlayer>().Stop();
        });
    }

    /// <summary>
    /// endEvent runs in the same delayed callback, after the video stops. If another Hide_Anim
    /// comes within 0.5 seconds, this callback is cancelled and its endEvent never runs.
    /// </summary>
    public void Hide_Anim(UnityEngine.Events.UnityAction endEvent)
    {
        LeanTween.cancel(gameObject);
        LeanTween.cancel(god);
        LeanTween.cancel(devil);

        LeanTween.alphaCanvas(this.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();

        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            isDisplayed = false;
            GetComponent<VideoPlayer>().Stop();
            endEvent.Invoke();
        });
    }
}
