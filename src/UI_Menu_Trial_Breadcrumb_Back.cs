/*
 * Swaps the colours of a breadcrumb back element between a highlighted look and a normal look when
 * it is hovered or selected, and plays menu sounds on hover and click. The two looks mirror each
 * other: highlighted gives the backgrounds the #E9C668 accent and turns the label and icon black,
 * while normal makes the backgrounds black and the label and icon the accent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class UI_Menu_Trial_Breadcrumb_Back : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    public void OnSelect(BaseEventData eventData)
    {
        Show_Anim();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Hide_Anim();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Only the pointer path plays the pass-by sound; selection through navigation changes
        // colours silently.
        AudioControlSystem.SFXSwitchBoard("Passby_Tab", "Menu");
        Show_Anim();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Hide_Anim();
    }

    public void OnClick()
    {
        // Plays the cancel sound whenever this public method is invoked.
        AudioControlSystem.SFXSwitchBoard("Cancel", "Menu");
    }

    public void Show_Anim()
    {
        Color col;
        ColorUtility.TryParseHtmlString("#E9C668", out col);
        // Children are found by fixed index. Child 0's first child is a frame image, and child 1
        // is a background image that holds the label (its child 0) and an icon nested under its
        // child 1.
        gameObject.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = col;
        gameObject.transform.GetChild(1).GetComponent<Image>().color = col;
        gameObject.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
        gameObject.transform.GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().color = Color.black;
    }

    public void Hide_Anim()
    {
        Color col;
        ColorUtility.TryParseHtmlString("#E9C668", out col);
        gameObject.transform.GetChild(0).GetChild(0).GetComponent<Image>().color = Color.black;
        gameObject.transform.GetChild(1).GetComponent<Image>().color = Color.black;
        gameObject.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().color = col;
        gameObject.transform.GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().color = col;
    }
}
