/*
 * Gives a notification prompt button its highlight: a black label on a colour parsed from a hex
 * string while hovered or selected, and a white label on black otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Localization.Settings;
using FMODUnity;

public class NotificationButtonControl : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{

    private bool isMoused;
    private bool isSelected;
    public bool isActive;

    private void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Highlight();
        isMoused = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving with the mouse keeps the highlight while the button still has focus.
        if (!isSelected)
            UnHighlight();
        isMoused = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        Highlight();
        isSelected = true;

    }

    /// <summary>
    /// Highlight is also called directly, so the look is set even when Select raises no select
    /// event, as when the button already has focus.
    /// </summary>
    public void MakeSelected()
    {
        gameObject.GetComponent<Button>().Select();
        Highlight();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        UnHighlight();
        isSelected = false;

    }

    private void Highlight()
    {
        
        transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
        Color c;
        ColorUtility.TryParseHtmlString("#E2BF68", out c);
        gameObject.GetComponent<Image>().color = c;
    }

    private void UnHighlight ()
    {
        transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;
        gameObject.GetComponent<Image>().color = Color.black;
    }

    public void OnClick ()
    {
        Vector2 pos = gameObject.GetComponent<RectTransform>().anchoredPosition;
    }
}
