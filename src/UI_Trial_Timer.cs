/*
 * Drives a trial's clock panel: a countdown number that swaps with a blank logo, a round label,
 * and a pair of turn images. Every visible change is a LeanTween fade, a 1.2-to-1 pop or a colour
 * tween. Most steps are chained with delayedCall on the object being animated, so cancelling that
 * object drops both its running tweens and its pending steps. The countdown is a Decrement_Timer
 * chain that reschedules itself on the time text's GameObject and ends in Stop_Timer and
 * OnTimeOut. Light_Turn and Dark_Turn switch which turn image is lit, and turnActive decides
 * whether the other side gets darkened.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_Trial_Timer : MonoBehaviour

{
    [SerializeField] private TextMeshProUGUI roundText;
    [SerializeField] private GameObject blankLogo;
    [SerializeField] private TextMeshProUGUI time;
    [SerializeField] private GameObject turnParent;
    /// <summary>
    /// True from Start_Timer until Stop_Timer. It sets the fade delays and decides whether
    /// Show_Clock pops the blank logo.
    /// </summary>
    private bool timerActive;
    /// <summary>
    /// Set by Light_Turn and Dark_Turn and cleared by Show_Turn and Hide_Turn. While it is set, the
    /// next Light or Dark call darkens the side that stops being lit.
    /// </summary>
    private bool turnActive;
    
    public int currentTime;
    public Int_Reference currentRound;
    
    public UnityEvent OnTimeOut;

    private void Start()
    {
        Show_Clock();

        // From here on, Set_Round and Advance_Round read and write this reference's value field.
        currentRound = System_Scriptable_Data_Library.instance.Get_Int("GameTurn");
    }

    private void Update()
    {
        Input_Master.instance.GetSelectButton();
        Input_Master.instance.GetCancelButton();
    }

    public void Show_Clock()
    {
        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        // The logo pop only plays while no countdown is running, since during a countdown the
        // number is shown instead.
        if (!timerActive)
        {
            blankLogo.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1f);
            LeanTween.scale(blankLogo.GetComponent<RectTransform>(), Vector3.one, 0.4f).setEaseOutExpo();

            LeanTween.alphaCanvas(blankLogo.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        }
    }

    public void Hide_Clock()
    {
        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
    }

    /// <summary>
    /// Both overloads fade the number and logo out, write and fade in the new number after a delay,
    /// and schedule the first tick one second after that. Cancelling time.gameObject first drops
    /// any tick chain from an earlier run, because every tick is scheduled on that object.
    /// </summary>
    public void Start_Timer(int seconds)
    {
        LeanTween.cancel(blankLogo.gameObject);
        LeanTween.cancel(time.gameObject);

        LeanTween.alphaCanvas(time.GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
        LeanTween.alphaCanvas(blankLogo.GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();

        // The delay is 0.3 s when a running countdown is being replaced or the logo is still
        // visible, and 0 otherwise. Example: with the logo shown, no timer running and seconds =
        // 10, the text reads 10 at 0.3 s and the first tick shows 9 at 1.3 s.
        float delay = 0f;
        if (timerActive)
        {
            delay += 0.3f;
        }
        if (blankLogo.GetComponent<CanvasGroup>().alpha >= 0.1f && !timerActive)
        {
            delay += 0.3f;
        }

        LeanTween.delayedCall(time.gameObject, delay, () =>
        {
            time.text = seconds.ToString();
        });
        LeanTween.delayedCall(time.gameObject, delay, () =>
        {
            LeanTween.alphaCanvas(time.gameObject.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
        });

        currentTime = seconds;

        timerActive = true;
        LeanTween.delayedCall(time.gameObject, delay + 1, Decrement_Timer);
    }

    public void Start_Timer(int seconds, UnityAction endEvent)
    {
        // RemoveAllListeners removes only listeners added in code, so handlers assigned in the
        // Inspector still run alongside endEvent.
        OnTimeOut.RemoveAllListeners();
        OnTimeOut.AddListener(() => { endEvent.Invoke(); });

        LeanTween.cancel(blankLogo.gameObject);
        LeanTween.cancel(time.gameObject);

        LeanTween.alphaCanvas(time.GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
        LeanTween.alphaCanvas(blankLogo.GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();

        float delay = 0f;
        if (timerActive)
        {
            delay += 0.3f;
        }
        if (blankLogo.GetComponent<CanvasGroup>().alpha >= 0.1f && !timerActive)
        {
            delay += 0.3f;
        }

        LeanTween.delayedCall(time.gameObject, delay, () =>
        {
            time.text = seconds.ToString();
        });
        LeanTween.delayedCall(time.gameObject, delay, () =>
        {
            LeanTween.alphaCanvas(time.gameObject.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
        });

        currentTime = seconds;

        timerActive = true;
        LeanTween.delayedCall(time.gameObject, delay + 1, Decrement_Timer);
    }

    public void Stop_Timer()
    {
        // Cancelling time.gameObject stops the tick chain, and clearing the flag makes Show_Clock
        // and Start_Timer treat the clock as idle.
        if (timerActive)
        {
            LeanTween.cancel(time.gameObject);
            timerActive = false;
        }

        float delay = 0f;

        LeanTween.cancel(blankLogo.gameObject);

        // The number fades out first only when it is visible, and the logo then waits that 0.3 s
        // before returning.
        if (time.GetComponent<CanvasGroup>().alpha >= 0.1f)
        {
            LeanTween.alphaCanvas(time.GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
            delay += 0.3f;
        }

        // The pop from 1.2 back to 1 plays only when the logo was hidden, so a logo already on
        // screen just fades to full without jumping.
        if (blankLogo.GetComponent<CanvasGroup>().alpha <= 0.1f)
        {
            LeanTween.delayedCall(blankLogo.gameObject, delay, () =>
            {
                blankLogo.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1f);
            });
            LeanTween.delayedCall(blankLogo.gameObject, delay, () =>
            {
                LeanTween.scale(blankLogo.GetComponent<RectTransform>(), Vector3.one, 0.4f).setEaseOutExpo();
            });
        }
        LeanTween.delayedCall(blankLogo.gameObject, delay, () =>
        {
            LeanTween.alphaCanvas(blankLogo.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
        });
    }

    public void Set_Round(int number)
    {
        float delay = 0f;

        currentRound.value = number;

        LeanTween.cancel(roundText.gameObject);

        if (roundText.GetComponent<CanvasGroup>().alpha >= 0.1f)
        {
            LeanTween.alphaCanvas(roundText.GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
            delay += 0.3f;
        }

        // The text is built inside the callback, so it shows currentRound.value as it stands when
        // the fade-out ends.
        LeanTween.delayedCall(roundText.gameObject, delay, () =>
        {
            roundText.text = "Round " + currentRound.value.ToString();
        });
        LeanTween.delayedCall(roundText.gameObject, delay, () =>
        {
            roundText.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1f);
        });
        LeanTween.delayedCall(roundText.gameObject, delay, () =>
        {
            LeanTween.scale(roundText.GetComponent<RectTransform>(), Vector3.one, 0.4f).setEaseOutExpo();
        });
        LeanTween.delayedCall(roundText.gameObject, delay, () =>
        {
            LeanTween.alphaCanvas(roundText.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
        });

        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_TimerFinalDing_Play");
    }

    public void Hide_Round()
    {
        LeanTween.cancel(roundText.gameObject);
        LeanTween.alphaCanvas(roundText.GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo();
    }

    public void Advance_Round()
    {
        // Set_Round writes the incremented value again and animates it. For example, round 2
        // becomes 3 and shows "Round 3".
        currentRound.value++;

        Set_Round(currentRound.value);
    }

    public void Add_Time(int uptime, int maxTime)
    {
        // The result is clamped to maxTime: with 8 left, uptime 5 and maxTime 10, the clock reads
        // 10. Tweens already on time.gameObject are not cancelled, so the tick chain keeps
        // running.
        currentTime += uptime;
        if (currentTime > maxTime)
        {
            currentTime = maxTime;
        }

        LeanTween.alphaCanvas(time.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();

        LeanTween.delayedCall(time.gameObject, 0.2f, () =>
        {
            LeanTween.alphaCanvas(time.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
        });
        LeanTween.delayedCall(time.gameObject, 0.2f, () =>
        {
            time.text = currentTime.ToString();
        });
        LeanTween.delayedCall(time.gameObject, 0.2f, () =>
        {
            time.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1f);
        });
        LeanTween.delayedCall(time.gameObject, 0.2f, () =>
        {
            LeanTween.scale(time.GetComponent<RectTransform>(), Vector3.one, 0.4f).setEaseOutExpo();
        });

        // The ding plays only when the new time is 5 or more, a range where Decrement_Timer's
        // low-time ding stays silent.
        if (currentTime >= 5)
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_TimerFinalDing_Play");
    }

    /// <summary>
    /// Each tick lowers currentTime, refreshes the number with a fade and pop, and schedules itself
    /// again one second later on time.gameObject. Zero stays on screen for a full second: starting
    /// from 3, the clock shows 2, 1 and 0, and the tick that reaches -1 takes the else branch.
    /// </summary>
    private void Decrement_Timer()
    {
        currentTime--;

        if (currentTime >= 0)
        {
            LeanTween.alphaCanvas(time.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();

            LeanTween.delayedCall(time.gameObject, 0.2f, () =>
            {
                LeanTween.alphaCanvas(time.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
            });
            LeanTween.delayedCall(time.gameObject, 0.2f, () =>
            {
                time.text = currentTime.ToString();
            });
            LeanTween.delayedCall(time.gameObject, 0.2f, () =>
            {
                time.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1f);
            });
            LeanTween.delayedCall(time.gameObject, 0.2f, () =>
            {
                LeanTween.scale(time.GetComponent<RectTransform>(), Vector3.one, 0.4f).setEaseOutExpo();
            });

            LeanTween.delayedCall(time.gameObject, 1, Decrement_Timer);

            // Ticks that leave 4, 3, 2, 1 or 0 play the countdown ding.
            if (currentTime < 5)
                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_TimerDing_Play");
        }
		else
        {
            // Listeners run after the clock resets, so they see currentTime as -1 and timerActive
            // false.
            Stop_Timer();
            OnTimeOut.Invoke();
        }
    }

    /// <summary>
    /// Brings both turn images to full alpha at 0.8 scale and white, so neither side is lit.
    /// Clearing turnActive makes the next Light or Dark call skip the darkening tween.
    /// </summary>
    public void Show_Turn()
    {
        LeanTween.cancel(turnParent);
        LeanTween.alphaCanvas(turnParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        LeanTween.cancel(turnParent.transform.GetChild(0).gameObject);
        LeanTween.cancel(turnParent.transform.GetChild(1).gameObject);

        LeanTween.alphaCanvas(turnParent.transform.GetChild(0).GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(turnParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();

        LeanTween.scale(turnParent.transform.GetChild(0).GetComponent<RectTransform>(), new Vector3(0.8f, 0.8f, 1f), 0.2f).setEaseOutExpo();
        LeanTween.scale(turnParent.transform.GetChild(1).GetComponent<RectTransform>(), new Vector3(0.8f, 0.8f, 1f), 0.2f).setEaseOutExpo();

        turnParent.transform.GetChild(0).GetComponent<Image>().color = Color.white;
        turnParent.transform.GetChild(1).GetComponent<Image>().color = Color.white;

        turnActive = false;
    }

    /// <summary>
    /// Fades the panel out while resetting both images to half alpha and unit scale.
    /// </summary>
    public void Hide_Turn()
    {
        LeanTween.cancel(turnParent);
        LeanTween.alphaCanvas(turnParent.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();

        LeanTween.cancel(turnParent.transform.GetChild(0).gameObject);
        LeanTween.cancel(turnParent.transform.GetChild(1).gameObject);

        LeanTween.alphaCanvas(turnParent.transform.GetChild(0).GetComponent<CanvasGroup>(), 0.5f, 0.2f).setEaseOutExpo();
        LeanTween.alphaCanvas(turnParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 0.5f, 0.2f).setEaseOutExpo();

        LeanTween.scale(turnParent.transform.GetChild(0).GetComponent<RectTransform>(), Vector2.one, 0.2f).setEaseOutExpo();
        LeanTween.scale(turnParent.transform.GetChild(1).GetComponent<RectTransform>(), Vector2.one, 0.2f).setEaseOutExpo();

        turnActive = false;
    }

    /// <summary>
    /// Lights child 0 at full alpha, full size and white, and dims child 1 to half alpha at 0.8
    /// scale. If a side was already lit, MukakiColourInactive also tweens child 1's Image from
    /// white to black.
    /// </summary>
    public void Light_Turn()
    {
        LeanTween.cancel(turnParent.transform.GetChild(1).gameObject);
        LeanTween.scale(turnParent.transform.GetChild(1).GetComponent<RectTransform>(), new Vector3(0.8f, 0.8f, 1f), 0.2f).setEaseOutExpo();
        if (turnActive)
        {
            // The colour tween is owned by child 1's first child, not by the image it recolours.
            // Cancelling that grandchild stops an earlier Light or Dark colour tween, but
            // cancelling child 0 or child 1 does not.
            LeanTween.cancel(turnParent.transform.GetChild(1).GetChild(0).gameObject);
            LeanTween.value(turnParent.transform.GetChild(1).GetChild(0).gameObject, MukakiColourInactive, 0f, 1f, 0.5f).setEaseOutExpo();
        }
        // Setting the newly lit side to white at once undoes any darkening left from an earlier
        // switch.
        turnParent.transform.GetChild(0).GetComponent<Image>().color = Color.white;
        LeanTween.alphaCanvas(turnParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 0.5f, 0.2f).setEaseOutExpo();

        LeanTween.cancel(turnParent.transform.GetChild(0).gameObject);
        LeanTween.alphaCanvas(turnParent.transform.GetChild(0).GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
        LeanTween.scale(turnParent.transform.GetChild(0).GetComponent<RectTransform>(), Vector2.one, 0.2f).setEaseOutExpo();

        Debug.Log("Makari-hari's turn");

        turnActive = true;
    }

    /// <summary>
    /// Works like Light_Turn with the two children swapped: it lights child 1, dims child 0, and
    /// darkens child 0's Image through MakariColourInactive when a side was already lit. It uses
    /// the same grandchild as tween owner, so switching sides cancels the other side's colour
    /// tween.
    /// </summary>
    public void Dark_Turn()
    {
        LeanTween.cancel(turnParent.transform.GetChild(0).gameObject);
        LeanTween.scale(turnParent.transform.GetChild(0).GetComponent<RectTransform>(), new Vector3(0.8f, 0.8f, 1f), 0.2f).setEaseOutExpo();
        if (turnActive)
        {
            LeanTween.cancel(turnParent.transform.GetChild(1).GetChild(0).gameObject);
            LeanTween.value(turnParent.transform.GetChild(1).GetChild(0).gameObject, MakariColourInactive, 0f, 1f, 0.5f).setEaseOutExpo();
        }
        turnParent.transform.GetChild(1).GetComponent<Image>().color = Color.white;
        LeanTween.alphaCanvas(turnParent.transform.GetChild(0).GetComponent<CanvasGroup>(), 0.5f, 0.2f).setEaseOutExpo();

        LeanTween.cancel(turnParent.transform.GetChild(1).gameObject);
        LeanTween.alphaCanvas(turnParent.transform.GetChild(1).GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
        LeanTween.scale(turnParent.transform.GetChild(1).GetComponent<RectTransform>(), Vector2.one, 0.2f).setEaseOutExpo();

        Debug.Log("Mukaki's turn");

        turnActive = true;
    }

    /// <summary>
    /// LeanTween.value calls this with eased progress from 0 to 1. It lerps child 1's Image from
    /// the parsed white to the parsed black and parses both strings again on every call.
    /// </summary>
    private void MukakiColourInactive(float value)
    {
        Color startCol;
        Color endCol;
        
        ColorUtility.TryParseHtmlString("#FFFFFF", out startCol);
        ColorUtility.TryParseHtmlString("#000000", out endCol);

        turnParent.transform.GetChild(1).GetComponent<Image>().color = Color.Lerp(startCol, endCol, value);
    }

    /// <summary>
    /// Same as MukakiColourInactive, except that it recolours child 0's Image, the side Dark_Turn
    /// dims.
    /// </summary>
    private void MakariColourInactive(float value)
    {
        Color startCol;
        Color endCol;

        ColorUtility.TryParseHtmlString("#FFFFFF", out startCol);
        ColorUtility.TryParseHtmlString("#000000", out endCol);

        turnParent.transform.GetChild(0).GetComponent<Image>().color = Color.Lerp(startCol, endCol, value);
    }
}
