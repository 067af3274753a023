/*
 * Implements a two-sided slider switch. Each click moves SlidingImage 32 units left or right,
 * swaps the label between two localized keys and fires EventOnChange. Hover and selection scale
 * the whole object to 1.02. currentVal tracks the side: true is the left position (-32) with
 * startTextKey, and false is the right (+32) with endTextKey. SetSide lets other code place the
 * switch without raising the event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class UI_Menu_Trial_Toggle : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler 
{
    [SerializeField]
    private RectTransform SlidingImage;

    [SerializeField]
    private TextMeshProUGUI text;
    public string startTextKey = "MENU_TRIAL_TOGGLE_PRIVATE";
    public string endTextKey = "MENU_TRIAL_TOGGLE_PUBLIC";

    [SerializeField]
    private UnityEvent EventOnChange;

    private bool currentVal;

    private void Start()
    {
        // currentVal starts false and Slide(false) then flips it to true, so the switch begins on
        // the left with the start text and no event fired.
        currentVal = false;

        gameObject.GetComponent<Button>().onClick.AddListener(Slide);
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", startTextKey, text, false);
        Slide(false);
    }

    public void OnSelect(BaseEventData eventData)
    {
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, new Vector3(1.02f, 1.02f, 1.02f), 0.5f).setEaseOutExpo();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.5f).setEaseOutExpo();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, new Vector3(1.02f, 1.02f, 1.02f), 0.5f).setEaseOutExpo();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.one, 0.5f).setEaseOutExpo();
    }

    /// <summary>
    /// This overload takes no arguments so the Button's onClick can call it, and it slides with the
    /// change event enabled.
    /// </summary>
    private void Slide()
    {
        Slide(true);
    }

    private void Slide(bool invokeEvent)
    {
        currentVal = !currentVal;

        LeanTween.cancel(SlidingImage);

        if(currentVal)
        {
            LeanTween.moveX(SlidingImage, -32f, 0.5f).setEaseOutExpo();
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", startTextKey, text, false);
        }
        else
        {
            LeanTween.moveX(SlidingImage, 32f, 0.5f).setEaseOutExpo();
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", endTextKey, text, false);
        }

        if(invokeEvent)
        {
            EventOnChange.Invoke();
        }
    }

    public void SetSide(bool side)
    {
        // Stores the inverse of side to match Slide's convention: side false means left with the
        // start text, and side true means right with the end text.
        currentVal = !side;

        LeanTween.cancel(SlidingImage);

        if (!side)
        {
            // The position is set directly, so the switch jumps to its side instead of animating
            // there.
            SlidingImage.anchoredPosition = new Vector2(-32f, 0f);
            LeanTween.moveX(SlidingImage, -32f, 0.5f).setEaseOutExpo();
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", startTextKey, text, false);
        }
        else
        {
            SlidingImage.anchoredPosition = new Vector2(32f, 0f);
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", endTextKey, text, false);
        }
    }
}
